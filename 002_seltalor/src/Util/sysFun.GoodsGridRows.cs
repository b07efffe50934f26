/*
 * Static helpers on the partial sysFun class build and maintain an ObservableCollection of
 * GoodsChoseClass rows that back a WPF DataGrid of chosen goods. Goods rows are filled either from
 * a row of an in-memory DataTable (AddItemFromDataSet) or from a MySQL query by goods ID
 * (AddItemToListFromDB), and blank rows are appended, inserted, split by batch or removed around
 * them. A shared counter mintSN, passed by ref or handed back in a result tuple, gives each new
 * row a fresh SN, while RowNo is the on-screen position that UpdateAllRowNo rewrites after
 * structural changes. A trailing row whose GoodsID is null works as an entry slot: both add paths
 * overwrite it instead of appending. Most methods catch their own exceptions and show them in a
 * message box, so callers learn of failure only through a false flag or an unchanged list.
 */
using MySqlConnector;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.Util
{
    internal partial class sysFun
    {
        /// <summary>
        /// Copies row intIndexOfDataSet of dataTable into a new item and places it at the end of
        /// mcolGoodsChose. It returns true only when every step ran. The table must contain each
        /// column read here. A missing column or an unparsable flag throws, is shown, and yields
        /// false, but mintSN has already been incremented by then.
        /// </summary>
        public static bool AddItemFromDataSet(
            int msgId,
            DataTable dataTable,
            int intIndexOfDataSet,
            ObservableCollection<GoodsChoseClass> mcolGoodsChose,
            ref int mintSN)
        {
            bool success = false;

            try
            {
                GoodsChoseClass oGoods = new GoodsChoseClass();

                // SN and RowNo both take the incremented counter, so mintSN 4 on entry gives SN
                // "5" and RowNo "5". RowNo here is therefore not the list position, unlike in
                // AddEmptyGoodsItem.
                mintSN = mintSN + 1;

                oGoods.IsNewAdded = true;
                oGoods.IsEnabled = true;
                oGoods.SN = mintSN.ToString();
                oGoods.RowNo = mintSN.ToString();

                oGoods.GoodsID = dataTable.Rows[intIndexOfDataSet]["goods_id"].ToString();
                // brand_name is read only when brands are enabled, so the table may lack that
                // column otherwise.
                if (gVar.SysPara.EnabledBrand)
                {
                    oGoods.BrandName = dataTable.Rows[intIndexOfDataSet]["brand_name"].ToString();
                }

                oGoods.GoodsCode = dataTable.Rows[intIndexOfDataSet]["goods_code"].ToString();
                oGoods.Barcode = dataTable.Rows[intIndexOfDataSet]["barcode"].ToString();
                oGoods.GoodsName = dataTable.Rows[intIndexOfDataSet]["goods_name"].ToString();
                oGoods.Model = dataTable.Rows[intIndexOfDataSet]["model"].ToString();
                oGoods.Spec = dataTable.Rows[intIndexOfDataSet]["spec"].ToString();
                oGoods.Category = dataTable.Rows[intIndexOfDataSet]["category_name"].ToString();
                oGoods.Remark = dataTable.Rows[intIndexOfDataSet]["remark"].ToString();

                oGoods.SmallUnitID = dataTable.Rows[intIndexOfDataSet]["unit_id_su"].ToString();
                oGoods.SmallUnitName = dataTable.Rows[intIndexOfDataSet]["unit_name_su"].ToString();

                // Double units apply only when both the system setting and the row flag are on.
                // Because of the short-circuit, enabled_double_units is not read when the setting
                // is off. A DBNull flag turns into an empty string and makes int.Parse throw.
                if (gVar.SysPara.EnabledDoubleUnits && int.Parse(dataTable.Rows[intIndexOfDataSet]["enabled_double_units"].ToString()) == 1)
                {
                    oGoods.EnabledDoubleUnits = true;
                    oGoods.BigUnitID = dataTable.Rows[intIndexOfDataSet]["unit_id_lu"].ToString();
                    oGoods.BigUnitName = dataTable.Rows[intIndexOfDataSet]["unit_name_lu"].ToString();
                    // The raw rate is parsed and passed through gFun.MyRound with the
                    // ConversationRateDP setting before it is stored.
                    oGoods.UnitConversionRate = gFun.MyRound(decimal.Parse(dataTable.Rows[intIndexOfDataSet]["unit_conversion_rate"].ToString()), gVar.SysPara.ConversationRateDP);
                }
                else
                {
                    // Single-unit goods carry no big unit and a conversion rate of 1.
                    oGoods.EnabledDoubleUnits = false;
                    oGoods.BigUnitID = null;
                    oGoods.BigUnitName = null;
                    oGoods.UnitConversionRate = 1;
                }

                oGoods.DetailID = null;
                // Every item added here starts on its small unit, whatever the double-unit
                // setting.
                oGoods.UnitID = oGoods.SmallUnitID;
                oGoods.UnitName = oGoods.SmallUnitName;
                oGoods.UsingSmallUnit = true;

                // Each UDF column is read only when the master switch and its own switch are both
                // on and the value is not DBNull. Otherwise that UDF property keeps its default.
                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    if (gVar.SysPara.EnabledGoodsUDF1 && !(dataTable.Rows[intIndexOfDataSet]["goods_udf1"] is DBNull))
                    {
                        oGoods.UDF1 = dataTable.Rows[intIndexOfDataSet]["goods_udf1"].ToString();
                    }

                    if (gVar.SysPara.EnabledGoodsUDF2 && !(dataTable.Rows[intIndexOfDataSet]["goods_udf2"] is DBNull))
                    {
                        oGoods.UDF2 = dataTable.Rows[intIndexOfDataSet]["goods_udf2"].ToString();
                    }

                    if (gVar.SysPara.EnabledGoodsUDF3 && !(dataTable.Rows[intIndexOfDataSet]["goods_udf3"] is DBNull))
                    {
                        oGoods.UDF3 = dataTable.Rows[intIndexOfDataSet]["goods_udf3"].ToString();
                    }

                    if (gVar.SysPara.EnabledGoodsUDF4 && !(dataTable.Rows[intIndexOfDataSet]["goods_udf4"] is DBNull))
                    {
                        oGoods.UDF4 = dataTable.Rows[intIndexOfDataSet]["goods_udf4"].ToString();
                    }

                    if (gVar.SysPara.EnabledGoodsUDF5 && !(dataTable.Rows[intIndexOfDataSet]["goods_udf5"] is DBNull))
                    {
                        oGoods.UDF5 = dataTable.Rows[intIndexOfDataSet]["goods_udf5"].ToString();
                    }
                }

                oGoods.IsEnabled = true;

                // IsEnabled is true at this point, so the switch-unit icon effectively shows
                // exactly when the goods use double units.
                if (oGoods.EnabledDoubleUnits && oGoods.IsEnabled)
                {
                    oGoods.IsVisibleForSwitchUnitIcon = true;
                }
                else
                {
                    oGoods.IsVisibleForSwitchUnitIcon = false;
                }

                oGoods.EnabledBatchNo = false;

                // This uses the same short-circuit as the double-unit flag: enabled_batch_no is
                // read only when batch numbers are enabled system-wide.
                if (gVar.SysPara.EnabledBatchNo && int.Parse(dataTable.Rows[intIndexOfDataSet]["enabled_batch_no"].ToString()) == 1)
                {
                    oGoods.EnabledBatchNo = true;
                }

                // Only msgId 352 and 365 set QTYStockCount. 352 starts it at "0", 365 copies
                // actual_qty, and any other msgId leaves it unset.
                switch (msgId)
                {
                    case 352:
                        oGoods.QTYStockCount = "0";
                        break;
                    case 365:
                        oGoods.QTYStockCount = dataTable.Rows[intIndexOfDataSet]["actual_qty"].ToString();
                        break;
                }

                //如果列表最后一行为空，则替换之
                if (mcolGoodsChose.Count > 0 && mcolGoodsChose[mcolGoodsChose.Count - 1].GoodsID == null)
                {
                    // The new item takes over the blank slot's position. Its RowNo still comes
                    // from mintSN, not from the slot it replaces.
                    mcolGoodsChose[mcolGoodsChose.Count - 1] = oGoods;

                }
                else
                {
                    mcolGoodsChose.Add(oGoods);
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
        /// Returns a fragment beginning with " and", meant to be appended after an existing WHERE
        /// condition. true gives the track_inventory=1 filter. false gives an empty string, which
        /// leaves the query unchanged.
        /// </summary>
        public static string GetWhereForTrackInventory(bool blnHideTrackingInvenotryGoods)
        {
            string strWhereForTrackInventory = "";

            try
            {
                if (blnHideTrackingInvenotryGoods)
                {
                    strWhereForTrackInventory = " and goods.track_inventory=1";
                }
            }
            catch (Exception loe)
            {
                MessageBox.Show(loe.Message);
            }

            return strWhereForTrackInventory;
        }

        /// <summary>
        /// Removes every row whose GoodsID is null but never empties the list completely of a lone
        /// blank row. For example, [A, blank, blank] becomes [A], while [blank, blank] becomes
        /// [blank]. Row numbers are rewritten only if at least one row was removed.
        /// </summary>
        public static void RemoveEmptyRows(ObservableCollection<GoodsChoseClass> mcolGoodsChose)
        {
            int intI = 0;
            bool blnHasRemovedEmptyRow = false;
            try
            {
                // intI advances only past a kept row, because RemoveAt shifts the following row
                // into the same index.
                while (intI < mcolGoodsChose.Count)
                {
                    if (mcolGoodsChose[intI].GoodsID == null)
                    {
                        if (mcolGoodsChose.Count == 1)//只有一行，为空的情况
                        {
                            // When the single remaining row is blank, the loop stops so the grid
                            // keeps one entry slot.
                            break;
                        }
                        mcolGoodsChose.RemoveAt(intI);
                        if (blnHasRemovedEmptyRow == false)
                        {
                            blnHasRemovedEmptyRow = true;
                        }
                    }
                    else
                    {
                        intI += 1;
                    }
                }

                if (blnHasRemovedEmptyRow)
                {
                    // Removals leave gaps in RowNo, so the remaining rows are renumbered to match
                    // their positions.
                    UpdateAllRowNo(mcolGoodsChose);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Appends intTotoalToAdd blank rows, each with GoodsID left null, to the end of the list.
        /// Each row gets the next SN and a RowNo equal to its one-based position at the moment it
        /// is added. For example, 3 existing rows, mintSN 7 and a count of 2 give RowNo "4","5" and
        /// SN "8","9". A count of 0 or less adds nothing.
        /// </summary>
        public static void AddEmptyGoodsItem(
            ObservableCollection<GoodsChoseClass> mcolGoodsChose,
            ref int mintSN,
            int intDocCategory,
            TextBlock txtTotalRows,
            int intTotoalToAdd = 1,
            bool blnIsReturn = false)
        {
            try
            {
                //增加空列(为了用户可以方便地通过条码枪一个一个的扫条码，而不用每次都通过焦点控制到Goods列来增加新的空白行)
                for (int i = 0; i < intTotoalToAdd; i++)
                {
                    mintSN = mintSN + 1;
                    GoodsChoseClass oGoods = new GoodsChoseClass();

                    oGoods.IsNewAdded = true;
                    oGoods.IsEnabled = true;
                    oGoods.IsVisibleRemove = true;

                    oGoods.RowNo = (mcolGoodsChose.Count + 1).ToString();
                    oGoods.SN = mintSN.ToString();
                    // SetEnabledPrice reads IsEnabled, which is why IsEnabled is assigned before
                    // this call.
                    SetEnabledPrice(oGoods, intDocCategory);

                    mcolGoodsChose.Add(oGoods);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Inserts a blank row beside the row whose SN is strCurSN. It then renumbers all rows,
        /// refreshes the optional total label and moves focus into the text box named
        /// strTextBoxName in the new row. A non-numeric strCurSN throws here, and the exception is
        /// shown.
        /// </summary>
        public static void InsertRow(
            DataGrid grd,
            ObservableCollection<GoodsChoseClass> mcolGoodsChose,
            string strCurSN,
            ref int mintSN,
            int intDocCategory,
            string strTextBoxName,
            TextBlock txtTotalRows,
            string strQty = "1")
        {
            int intIndexHasChose, intIndexToInsert;
            bool blnMoveDown = true;

            try
            {
                int intSNHasChose = int.Parse(strCurSN);
                // Looks up the list position of the row carrying that SN.
                intIndexHasChose = GetIndexOfmcolGoods(mcolGoodsChose, strCurSN);

                // The user is asked only when the chosen row is the first row and already holds
                // goods. Yes inserts below it, No inserts above it at index 0, and Cancel returns
                // with nothing changed. In every other case the new row goes directly below, so a
                // choice at index 2 inserts at 3.
                if (intIndexHasChose == 0 && mcolGoodsChose[intIndexHasChose].GoodsID != null)
                {
                    MessageBoxResult dr =
                        MessageBox.Show(
                            gFun.ReadTextFromLanguage("11617") + "\n"
                                + gFun.ReadTextFromLanguage("11625") + "\n"
                                + gFun.ReadTextFromLanguage("11626"),
                            gFun.ReadTextFromLanguage("30021"),
                            MessageBoxButton.YesNoCancel);

                    if (dr == MessageBoxResult.Yes)
                    {
                        blnMoveDown = true;
                    }
                    else if (dr == MessageBoxResult.No)
                    {
                        blnMoveDown = false;
                    }
                    else
                    {
                        return;
                    }
                }

                GoodsChoseClass oGoods = new GoodsChoseClass();
                oGoods.IsNewAdded = true;
                oGoods.IsEnabled = true;
                oGoods.IsVisibleRemove = true;

                // The counter is bumped only after the dialog, so Cancel leaves mintSN untouched.
                mintSN = mintSN + 1;
                oGoods.SN = mintSN.ToString();
                SetEnabledPrice(oGoods, intDocCategory);

                if (blnMoveDown)
                {
                    intIndexToInsert = intIndexHasChose + 1;
                }
                else
                {
                    intIndexToInsert = intIndexHasChose;
                }

                // Insert shifts later rows down by one, so UpdateAllRowNo must follow to bring
                // every RowNo back in line with its position.
                mcolGoodsChose.Insert(intIndexToInsert, oGoods);

                UpdateAllRowNo(mcolGoodsChose);

                if (txtTotalRows != null)
                {
                    txtTotalRows.Text = GetTotalRows(mcolGoodsChose).ToString();
                }

                // FocusTextBoxOnGrid is async void and not awaited, so focusing may finish after
                // this method has returned.
                FocusTextBoxOnGrid(grd, intIndexToInsert, strTextBoxName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Copies the visible text of the grid's current cell through CopyAndShowTooltip. A plain
        /// TextBlock cell is read directly. Any other cell content is searched for a TextBlock with
        /// GridClass.FindVisualChild. Nothing is copied when no current cell exists or no text is
        /// found.
        /// </summary>
        public static async void CopyGridCell(RoutedEventArgs e, DataGrid grd)
        {
            string strText = null;
            try
            {
                // Handled is set before the first await. An async void handler hands control back
                // to the routing system at that await, so setting it later would be too late to
                // stop the event.
                e.Handled = true;

                // Any open small tooltip is closed before a new copy is made.
                gVar.SmallTooltip.IsOpen = false;
                DataGridCellInfo dataGridCellInfo = grd.CurrentCell;

                if (dataGridCellInfo.Column == null)
                    return;

                FrameworkElement element = dataGridCellInfo.Column.GetCellContent(dataGridCellInfo.Item);

                if (element is TextBlock)
                {
                    strText = ((TextBlock)dataGridCellInfo.Column.GetCellContent(dataGridCellInfo.Item)).Text;
                }
                else
                {
                    TextBlock txt = await GridClass.FindVisualChild<TextBlock>(element, 5, "", false);
                    if (txt != null)
                        strText = txt.Text;
                }

                // A null text means no TextBlock was found. An empty string is still copied.
                if (strText != null)
                {
                    CopyAndShowTooltip(strText);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Focuses the named TextBox inside the row at intIndex and selects its text. An index past
        /// the last item returns quietly. ContainerFromIndex gives null for a row the grid has not
        /// generated yet, and in that case nothing is focused.
        /// </summary>
        public static async void FocusTextBoxOnGrid(DataGrid grd, int intIndex, string strTextBoxName)
        {
            try
            {
                if (intIndex > grd.Items.Count - 1)
                    return;

                DataGridRow oRow = grd.ItemContainerGenerator.ContainerFromIndex(intIndex) as DataGridRow;

                if (oRow != null)
                {
                    TextBox txt = await GridClass.FindVisualChild<TextBox>(oRow, 0, strTextBoxName, true);
                    if (txt != null)
                    {
                        txt.Focus();
                        // Selecting all lets the next keystroke or scan replace the existing text
                        // instead of appending to it.
                        txt.SelectAll();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Finds the first row whose SN equals strSN numerically, so "007" matches "7". It copies
        /// the batch number and both expiration fields from oGS1 into that row. It returns false
        /// for a null strSN, when no row matches, or when an SN fails to parse before a match is
        /// found.
        /// </summary>
        public static bool UpdateBatchNoAndExpiration(ObservableCollection<GoodsChoseClass> mcolGoodsChose, GS1Class oGS1, string strSN)
        {
            int intI, intSN;
            bool success = false;

            try
            {
                if (strSN == null)
                {
                    return false;
                }

                intSN = int.Parse(strSN);

                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (intSN == int.Parse(mcolGoodsChose[intI].SN))
                    {
                        mcolGoodsChose[intI].BatchNo = oGS1.BatchNo;
                        mcolGoodsChose[intI].ExpirationDate = oGS1.ExpirationDate;
                        mcolGoodsChose[intI].DisplayedExpirationDate = oGS1.DisplayedExpirationDate;
                        success = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Spreads the checked batches (is_checked = 1) of dataTable over the goods row at
        /// intIndexOfmcolGoodsChose. The first checked batch fills that row, and each further one
        /// fills a copy inserted right after the previous one. For example, index 4 with three
        /// checked batches fills rows 4, 5 and 6 and raises mintSN by 2. The counter comes back in
        /// the tuple because async methods cannot take ref parameters.
        /// </summary>
        public static async Task<(bool success, int intMintSN)> HandleSelectBatchNo(ObservableCollection<GoodsChoseClass> mcolGoodsChose, int intIndexOfmcolGoodsChose, DataTable dataTable, int mintSN)
        {
            bool success = false;
            int intCount = 0;
            GoodsChoseClass oCloneGoods = null;

            try
            {
                for (int intI = 0; intI < dataTable.Rows.Count; intI++)
                {
                    if (int.Parse(dataTable.Rows[intI]["is_checked"].ToString()) == 1)
                    {
                        intCount += 1;

                        int intIndex;

                        if (intCount == 1)
                        {
                            intIndex = intIndexOfmcolGoodsChose;
                        }
                        else
                        {
                            // The second checked batch lands at index + 1, the third at index + 2,
                            // and so on, which keeps the copies in table order under the source
                            // row.
                            intIndex = intIndexOfmcolGoodsChose + intCount - 1;

                            mintSN += 1;

                            // The serialize-and-deserialize round trip yields a separate object
                            // graph. Later edits to the copy therefore do not reach the source
                            // row. The source already carries the first batch's values, which are
                            // overwritten just below.
                            MemoryStream ms = new MemoryStream();
                            BinaryFormatter bf = new BinaryFormatter();
                            bf.Serialize(ms, mcolGoodsChose[intIndexOfmcolGoodsChose]);
                            ms.Position = 0;

                            oCloneGoods = (GoodsChoseClass)bf.Deserialize(ms);

                            // The copy needs its own SN so that SN-based lookups such as
                            // UpdateBatchNoAndExpiration can tell it apart from the source row.
                            oCloneGoods.SN = mintSN.ToString();

                            mcolGoodsChose.Insert(intIndex, oCloneGoods);
                        }

                        mcolGoodsChose[intIndex].BatchID = dataTable.Rows[intI]["batch_id"].ToString();
                        mcolGoodsChose[intIndex].BatchNo = dataTable.Rows[intI]["batch_no"].ToString();

                        // Stock is read per row for this row's goods, warehouse, unit and newly
                        // set BatchID, then stored as BatchNoInventory.
                        string strBatchQty = await InventoryClass.ReadInventory(mcolGoodsChose[intIndex].GoodsID, mcolGoodsChose[intIndex].WarehouseID, mcolGoodsChose[intIndex].UsingSmallUnit, null, null, mcolGoodsChose[intIndex].BatchID, null, null);
                        mcolGoodsChose[intIndex].BatchNoInventory = strBatchQty;

                        if (gVar.SysPara.EnabledExpirationDate)
                        {
                            // A DBNull expiration date leaves ExpirationDate unchanged, but
                            // displayed_expiration_date is copied whenever expiration dates are
                            // enabled.
                            if (dataTable.Rows[intI]["expiration_date"] != DBNull.Value)
                            {
                                mcolGoodsChose[intIndex].ExpirationDate =
                                    Convert.ToDateTime(dataTable.Rows[intI]["expiration_date"].ToString());
                            }

                            mcolGoodsChose[intIndex].DisplayedExpirationDate = dataTable.Rows[intI]["displayed_expiration_date"].ToString();
                        }
                    }
                }

                success = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return (success, mintSN);
        }

        /// <summary>
        /// Builds a SELECT for one goods ID, reads the first matching row into a new item, and
        /// applies the quantity, tax and price rules of the document category. The item is then
        /// written over row intIndexGoodsSearch for popup calls, or otherwise over a trailing blank
        /// row or appended. If no row matches, the list is untouched, mintSN comes back unchanged
        /// and success is still true.
        /// </summary>
        public static async Task<(bool success, int intMintSN)> AddItemToListFromDB(
            int msgId,
            ObservableCollection<GoodsChoseClass> mcolGoodsChose,
            string strGoodsID,
            int mintSN,
            CSClass moCS,
            CurrencyClass moCSCurreny,
            DataGrid grd,
            string strTaxRateForDocument,
            bool blnShowInventory,
            bool blnIsReturn = false,
            bool blnIsFromPopup = false,
            int intIndexGoodsSearch = -1,
            decimal decQtyToAdd = 1,
            bool blnSpecifyUnit = false,
            int intIsUsingSU = 1,
            GS1Class oGS1 = null,
            int intIsTaxInclusive = 0)
        {
            bool success = false;
            bool blnIsSalePurchase = false;

            try
            {
                // For popup calls, a quantity already typed in the row being replaced overrides
                // decQtyToAdd. For example, a QTY of "3" adds 3 instead of the default 1.
                if (blnIsFromPopup && mcolGoodsChose.Count > 0 && intIndexGoodsSearch >= 0 && mcolGoodsChose[intIndexGoodsSearch].QTY != null && mcolGoodsChose[intIndexGoodsSearch].QTY.Length > 0
                        && gFun.IsDecimal(mcolGoodsChose[intIndexGoodsSearch].QTY))
                {
                    decQtyToAdd = decimal.Parse(mcolGoodsChose[intIndexGoodsSearch].QTY);
                }

                // Optional columns are appended below only when their feature is on. Any code
                // reading dr must therefore apply the same setting test before touching one of
                // those columns.
                string sql = "select goods.goods_id,goods_code,barcode,goods_name,model,spec,brand.brand_name,goods_category.category_name,goods.remark,small_unit_id,enabled_double_units,retail_price,goods.track_inventory";
                sql += ",unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name";

                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    sql += " ,unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name,unit_conversion_rate ";
                }

                if (gVar.SysPara.EnabledBatchNo)
                {
                    sql += ",enabled_batch_no";
                }

                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    if (gVar.SysPara.EnabledGoodsUDF1)
                    {
                        sql += ",udf1 as goods_udf1";
                    }

                    if (gVar.SysPara.EnabledGoodsUDF2)
                    {
                        sql += ",udf2 as goods_udf2";
                    }

                    if (gVar.SysPara.EnabledGoodsUDF3)
                    {
                        sql += ",udf3 as goods_udf3";
                    }

                    if (gVar.SysPara.EnabledGoodsUDF4)
                    {
                        sql += ",udf4 as goods_udf4";
                    }

                    if (gVar.SysPara.EnabledGoodsUDF5)
                    {
                        sql += ",udf5 as goods_udf5";
                    }
                }

                // Categories 1 and 2 mark blnIsSalePurchase, which later triggers the
                // displayed-price refresh for the new row.
                int intDocCategory = GetDocCateogry(msgId);
                blnIsSalePurchase = (intDocCategory == 1 || intDocCategory == 2);

                switch (intDocCategory)
                {
                    case 1:
                        // Price level 3 adds no price column, because HandleSalesModule then
                        // fetches the price through ReadPeronalizedPriceFromDB. Any other level
                        // needs GetFieldNamesOfPriceSULU to supply the price_su and price_lu
                        // columns that HandleSalesModule reads.
                        if (moCS.price_level_id != 3)
                        {
                            sql = sql + "," + SalesClass.GetFieldNamesOfPriceSULU(moCS.price_level_id);
                        }

                        if (gVar.SysPara.EnabledMinPrice)
                        {
                            sql += ",limit_price";

                            if (gVar.SysPara.EnabledDoubleUnits)
                            {
                                sql += ",limit_price_big_unit";
                            }
                        }
                        break;
                    case 2:
                        sql += ",purchase_price";
                        if (gVar.SysPara.EnabledDoubleUnits)
                        {
                            sql += ",purchase_price_big_unit";
                        }

                        if (gVar.SysPara.EnableMCurrencyPurchase)
                        {
                            sql += ",currency_id_purchase,ex_rate_purchase";
                        }
                        break;
                    default:
                        break;
                }

                sql += " from  goods  left join unit as unit_s on unit_s.unit_id=goods.small_unit_id ";

                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    sql += " left join unit as unit_b on unit_b.unit_id=goods.big_unit_id ";
                }
                // The goods ID is bound as the @goods_id parameter and never concatenated into the
                // SQL text.
                sql += " left join brand on brand.brand_id=goods.brand_id  left join goods_category on goods_category.category_id=goods.category_id  where goods_id=@goods_id";

                if (intDocCategory == 3)
                {
                    // Category 3 appends the track_inventory=1 filter. Goods that do not track
                    // inventory therefore return no row, and nothing is added.
                    sql += GetWhereForTrackInventory(true);
                }

                // Field length limits are computed once, before the connection opens, and passed
                // on to SetGoodsBaseInfoFromDR.
                int intMaxLengthQty = GetMaxLengthQty();
                int intMaxLengthPrice = GetMaxLengthPrice();
                int intMaxLengthAmount = GetMaxLengthAmount();
                GoodsChoseClass oGoods = null;

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@goods_id", strGoodsID);

                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            // Only the first returned row is used.
                            if (await dr.ReadAsync())
                            {
                                // The counter is bumped only when a goods row was found.
                                mintSN = mintSN + 1;
                                oGoods = new GoodsChoseClass();
                                CurrencyClass.SetCurrencyToGoodsObject(intDocCategory, oGoods, moCSCurreny);
                                SetGoodsBaseInfoFromDR(intDocCategory, msgId, oGoods, dr, 1, mintSN, intMaxLengthQty, intMaxLengthPrice, intMaxLengthAmount, blnSpecifyUnit, intIsUsingSU, -1);

                                switch (intDocCategory)
                                {
                                    case 1:
                                        // HandleSalesModule closes dr before awaiting its price
                                        // lookup. Nothing in this branch or in the GS1 block below
                                        // reads dr after this call.
                                        await HandleSalesModule(msgId, oGoods, mcolGoodsChose, moCS, moCSCurreny, dr, strTaxRateForDocument, blnIsReturn, decQtyToAdd, blnIsFromPopup, intIndexGoodsSearch, intIsTaxInclusive);
                                        break;
                                    case 2:
                                        if (blnIsReturn)
                                        {
                                            // Purchase returns always get a negative quantity, so
                                            // 2 and -2 both become -2.
                                            oGoods.QTY = gFun.Thousands(-Math.Abs(decQtyToAdd), gVar.SysPara.QtyDP);
                                        }
                                        else
                                        {
                                            oGoods.QTY = gFun.Thousands(decQtyToAdd, gVar.SysPara.QtyDP);
                                        }

                                        // The first row takes the per-supplier TAX_RATE_PURCHASE
                                        // setting, defaulting to "0". Later rows copy the last
                                        // row's rate. If that rate is null or empty, as it can be
                                        // for a blank entry slot, PurchaseTaxRate is used instead.
                                        if (mcolGoodsChose.Count == 0)
                                        {
                                            oGoods.TaxRate = ReadIniByIDAndUser("TAX_RATE_PURCHASE", moCS.id, "0");
                                        }
                                        else
                                        {
                                            oGoods.TaxRate = mcolGoodsChose[mcolGoodsChose.Count - 1].TaxRate;
                                        }

                                        if (oGoods.TaxRate == null || oGoods.TaxRate.Length <= 0)
                                        {
                                            oGoods.TaxRate = gVar.SysPara.PurchaseTaxRate;
                                        }


                                        string strPurchasePrice;

                                        // The price column matches the unit the item starts on, as
                                        // set by SetGoodsBaseInfoFromDR.
                                        if (oGoods.UsingSmallUnit)
                                        {
                                            strPurchasePrice = dr["purchase_price"].ToString();
                                        }
                                        else
                                        {
                                            strPurchasePrice = dr["purchase_price_big_unit"].ToString();
                                        }

                                        int intCurrencyID;
                                        if (gVar.SysPara.EnableMCurrencyPurchase)
                                        {
                                            intCurrencyID = int.Parse(dr["currency_id_purchase"].ToString());
                                            // A stored currency of -1 is replaced by the primary
                                            // currency ID before the price is set.
                                            if (intCurrencyID == -1)
                                            {
                                                intCurrencyID = gVar.PrimaryCurrency.CurrencyID;
                                            }
                                        }
                                        else
                                        {
                                            intCurrencyID = gVar.PrimaryCurrency.CurrencyID;
                                        }

                                        PurchaseClass.SetPurchasePrice(oGoods, moCS, moCSCurreny, intCurrencyID, strPurchasePrice, intIsTaxInclusive);

                                        break;

                                    case 3:
                                        // For msgId 352, a counted quantity already entered in the
                                        // popup row carries over to the new item. Other category-3
                                        // messages set QTY from decQtyToAdd instead.
                                        if (msgId == 352)
                                        {
                                            if (blnIsFromPopup && mcolGoodsChose[intIndexGoodsSearch].QTYStockCount != null)
                                            {
                                                oGoods.QTYStockCount = mcolGoodsChose[intIndexGoodsSearch].QTYStockCount;
                                            }
                                        }
                                        else
                                        {
                                            oGoods.QTY = gFun.Thousands(decQtyToAdd, gVar.SysPara.QtyDP);
                                        }
                                        break;
                                    default:
                                        break;
                                }

                                // Scanned GS1 batch and expiry data are applied only when scan
                                // data was passed and both the GS1 and batch-number features are
                                // on.
                                if (oGS1 != null
                                    && gVar.SysPara.enabledGs1DatabarExpandedComposite
                                    && gVar.SysPara.EnabledBatchNo)
                                {
                                    oGoods.BatchNo = oGS1.BatchNo;
                                    oGoods.DisplayedExpirationDate = oGS1.DisplayedExpirationDate;
                                    oGoods.ExpirationDate = oGS1.ExpirationDate;
                                }
                            }
                        }
                        if (oGoods != null)
                        {
                            // msgId 1 and 352 leave WarehouseID unset. All others take the default
                            // warehouse and, when blnShowInventory is true, read stock for the new
                            // item.
                            switch (msgId)
                            {
                                case 1:
                                case 352:
                                    break;
                                default:
                                    oGoods.WarehouseID = WarehouseUtil.GetDefaultWarehouseID(msgId, mcolGoodsChose).ToString();

                                    if (blnShowInventory)
                                    {
                                        if (oGoods.WarehouseID != null)
                                        {
                                            await InventoryClass.ReadInventoryForChoseGoods(oGoods, true);
                                        }
                                    }
                                    break;
                            }

                            int intSNOfAddNewGoods;
                            // intSNOfAddNewGoods holds a list index, not an SN. The popup path
                            // replaces the row in place and does not renumber, while the other
                            // path renumbers after adding.
                            if (blnIsFromPopup)
                            {
                                intSNOfAddNewGoods = intIndexGoodsSearch;
                                if (intIndexGoodsSearch >= 0)
                                {
                                    mcolGoodsChose[intIndexGoodsSearch] = oGoods;
                                }
                            }
                            else
                            {
                                if (mcolGoodsChose.Count > 0 && mcolGoodsChose[mcolGoodsChose.Count - 1].GoodsID == null)
                                {
                                    mcolGoodsChose[mcolGoodsChose.Count - 1] = oGoods;
                                }
                                else
                                {
                                    mcolGoodsChose.Add(oGoods);
                                }

                                // Count - 1 is the new item's index whether it replaced the blank
                                // slot or was appended.
                                intSNOfAddNewGoods = mcolGoodsChose.Count - 1;

                                UpdateAllRowNo(mcolGoodsChose);
                            }

                            // Displayed prices are refreshed only for categories 1 and 2 and only
                            // for a valid index. A popup call with index -1 therefore skips the
                            // refresh.
                            if (blnIsSalePurchase && intSNOfAddNewGoods >=0)
                            {
                                DispalyedPriceClass.UpdateDisplayedDataFromRealData(mcolGoodsChose, intIsTaxInclusive, intDocCategory, intSNOfAddNewGoods);
                            }
                        }
                    }
                }
                success = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The scroll runs in finally, so even after a failure a non-popup call brings the
                // last row into view.
                if (blnIsFromPopup == false && mcolGoodsChose.Count > 0)
                {
                    DatagridScrollIntoRow(grd, mcolGoodsChose.Count - 1
                        , false);
                }
            }

            return (success, mintSN);
        }

        /// <summary>
        /// The caller awaits this, so the caller's code after the call runs only after an awaited
        /// step here finishes, such as the personalized price lookup. Exceptions
        /// are only shown in the message box here and never reach the caller.
        /// </summary>
        private static async Task HandleSalesModule(
                int msgId, GoodsChoseClass oGoods,
                ObservableCollection<GoodsChoseClass> mcolGoodsChose,
                CSClass moCS,
                CurrencyClass moCSCurreny,
                MySqlDataReader dr,
                string strTaxRateForDocument,
                bool blnIsReturn,
                decimal decQtyToAdd,
                bool blnIsFromPopup = false,
                int intIndexGoodsSearch = -1,
                int intIsTaxInclusive = 0)
        {
            // Fills in the quantity, tax rate and primary-currency sales price of oGoods from the
            // open reader, then converts prices through the customer's exchange rate.
            string strTaxRate;
            string strRetailPrice = "0";

            try
            {
                // msgId 3 stamps the ship date with the current time. msgId 10 forces the quantity
                // sign from blnIsReturn. Every other msgId keeps decQtyToAdd exactly as given.
                switch (msgId)
                {
                    case 3:
                        oGoods.ShipDate = DateTime.Now;
                        break;
                    case 10:
                        if (blnIsReturn)
                        {
                            decQtyToAdd = -Math.Abs(decQtyToAdd);
                        }
                        else
                        {
                            decQtyToAdd = Math.Abs(decQtyToAdd);
                        }
                        break;
                    default:
                        break;
                }

                oGoods.QTY = gFun.Thousands(decQtyToAdd, gVar.SysPara.QtyDP);

                // The price string must be read here, while dr is still open. With price level 3
                // it stays "0" and is not used.
                if (moCS.price_level_id != 3) //不是个性化价格
                {
                    if (oGoods.UsingSmallUnit)
                    {
                        strRetailPrice = dr["price_su"].ToString();
                    }
                    else
                    {
                        strRetailPrice = dr["price_lu"].ToString();
                    }
                }

                if (oGoods.IsEnabled && gVar.SysPara.CanModifySalesTaxRate)
                {
                    oGoods.IsEnabledTaxRate = true;
                }
                else
                {
                    oGoods.IsEnabledTaxRate = false;
                }

                strTaxRate = "0";

                // With taxed prices enabled, a non-null rate on the last row wins, even an empty
                // one, and otherwise the default sales rate is used. Without taxed prices, a
                // non-empty document rate is used, falling back to "0".
                if (gVar.SysPara.EnabledSalesTaxedPrice)
                {
                    if (mcolGoodsChose.Count > 0 && mcolGoodsChose[mcolGoodsChose.Count - 1].TaxRate != null)
                    {
                        strTaxRate = mcolGoodsChose[mcolGoodsChose.Count - 1].TaxRate;
                    }
                    else
                    {
                        strTaxRate = GetDefaultSalesTaxRate();
                    }
                }
                else if (strTaxRateForDocument != null && strTaxRateForDocument.Length > 0)
                {
                    strTaxRate = strTaxRateForDocument;
                }

                oGoods.TaxRate = strTaxRate;

                // Reading finishes here, and the reader is closed before the personalized price
                // lookup is awaited.
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                }

                decimal decCalculatedPrice;

                if (moCS.price_level_id == 3)//个性化价格
                {
                    decCalculatedPrice = await SalesClass.ReadPeronalizedPriceFromDB(oGoods.GoodsID, moCS.id, oGoods.UsingSmallUnit, moCS.price_level_for_not_set, moCS.discount_rate);
                }
                else
                {
                    // For example, price_su "100" and discount_rate 0.9 give 90, passed through
                    // MyRound with PriceDP. An empty price string makes decimal.Parse throw, and
                    // the exception is shown.
                    decCalculatedPrice = gFun.MyRound(decimal.Parse(strRetailPrice) * moCS.discount_rate, gVar.SysPara.PriceDP);
                }

                // Only the price of the unit in use is set. UpdateCurGoodsPricesByExRate then
                // derives the remaining prices using moCSCurreny.ExRate.
                if (oGoods.UsingSmallUnit)
                {
                    oGoods.SalesPriceSUPriCurrency = decCalculatedPrice;
                }
                else
                {
                    oGoods.SalesPriceLUPriCurrency = decCalculatedPrice;
                }

                await SalesClass.UpdateCurGoodsPricesByExRate(oGoods, moCS, moCSCurreny.ExRate, intIsTaxInclusive);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// For category 1, the price is editable only when the user's EditSalesPrices equals 1 and
        /// the row is enabled. For other categories it simply follows IsEnabled, so IsEnabled must
        /// be set before this is called.
        /// </summary>
        public static void SetEnabledPrice(GoodsChoseClass oGoods, int intDocCategory)
        {
            try
            {
                if (intDocCategory == 1)
                {
                    oGoods.IsEnabledPrice = (gVar.gUser.EditSalesPrices == 1 && oGoods.IsEnabled);
                }
                else
                {
                    oGoods.IsEnabledPrice = oGoods.IsEnabled;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Both history icons are hidden first, and at most one is then shown. The condition is
        /// category 1, an edition type of 5 or an unexpired online trial, and sales-detail view
        /// rights or admin. The taxed-price setting chooses between the tax-inclusive icon and the
        /// unit-price icon.
        /// </summary>
        public static void SetVisiblePriceHistoryIcon(GoodsChoseClass oGoods, int intDocCategory)
        {
            try
            {
                oGoods.IsVisibleUnitPriceHistoryIcon = false;
                oGoods.IsVisibleTaxInclusivePriceHistoryIcon = false;

                if (intDocCategory == 1)
                {
                    if (gVar.gLicense.EditionType == 5 || (gVar.gblnIsUsingOnlineTrial && !gVar.gblnHasExpired))
                    {
                        if (gVar.gUser.SalesDetailsView == 1 || gVar.gUser.IsAdmin == 1)
                        {
                            if (gVar.SysPara.EnabledSalesTaxedPrice)
                            {
                                oGoods.IsVisibleTaxInclusivePriceHistoryIcon = true;
                            }
                            else
                            {
                                oGoods.IsVisibleUnitPriceHistoryIcon = true;
                            }
                        }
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
