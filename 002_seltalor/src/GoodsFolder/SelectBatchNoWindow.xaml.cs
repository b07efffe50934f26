/*
 * Shows the stock held for one goods item, per warehouse and batch, and passes the rows the user
 * ticks back to the document control that opened the window. InitAsync fills the filters from the
 * goods item and then goes through RefreshData, which rebuilds the whole DataTable from the
 * initial quantities and stock movements in the database (LoadGoodsFromDB). It then shows one page
 * of that table (ShowGoodsForPaging). Ticks are stored in the table's is_checked column, and
 * btnOK_Click hands the whole table to the caller's AddBatchNo, which it picks by page code. Every
 * page move or filter change reloads the table, so ticks and the counter start again from zero.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using seltalor.Sale;
using seltalor.Util;
using seltalor.Purchase;
using MySqlConnector;
using seltalor.Inventory;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// Interaction logic for SelectBatchNoWindow.xaml
    /// </summary>
    public partial class SelectBatchNoWindow : Window
    {
        /// <summary>
        /// Holds every batch row for the goods, not just the visible page; is_checked, total_qty
        /// and is_updated_qty_big_unit are edited in place, and the whole table is passed to
        /// AddBatchNo.
        /// </summary>
        private DataTable mDataTable = null;
        private int mintTotalPage = 0;
        private int mintTotal = 0;
        /// <summary>
        /// Count of ticked rows shown in txtTotalChecked; Check keeps it between 0 and the row
        /// count, and RefreshData resets it.
        /// </summary>
        private int mintTotalChecked = 0;
        private UserControl moFromUC;
        /// <summary>
        /// True from InitVar until Window_Loaded, so the combo SelectionChanged handlers skip
        /// reloads while InitCtrls and InitAsync are still filling the combos.
        /// </summary>
        private bool mblnIsFirstTimeLoading = false;
        private string mstrGoodsID;
        private string mstrUnitName;
        private string mstrSmallUnitName;
        /// <summary>
        /// Positions in grd.Columns of the two expiry columns that SetVisible shows or hides; they
        /// must match the column order of the grid.
        /// </summary>
        private const int INDEX_EXPIRATION_DATE = 2;
        private const int INDEX_DAYS_UNTIL_EXPIRATION = 3;

        /// <summary>
        /// One-based page number; the paging buttons change it before calling RefreshData.
        /// </summary>
        private int mintCurPage = 1;
        private int mintPageSize = 10;
        /// <summary>
        /// 来自哪个窗口
        /// </summary>
        private int mintFromPage = -1;
        /// <summary>
        /// Warehouse and batch of the grid's selected row, set by grd_SelectionChanged; -1 means no
        /// selection, and grd_MouseDoubleClick then does nothing.
        /// </summary>
        private int mintSelectedBatchID = -1;
        private int mintSelectedWarehouseID = -1;
        /// <summary>
        /// Index of the goods line in the calling control, passed back unchanged to AddBatchNo.
        /// </summary>
        private int mintIndexOfGoodsChose = -1;
        /// <summary>
        /// When false, ShowGoodsForPaging rewrites each quantity as big units plus a remainder,
        /// using mdecUnitConversionRate as the number of small units per big unit.
        /// </summary>
        private bool mblnUsingSmallUnit = true;
        private decimal mdecUnitConversionRate = 1;

        public SelectBatchNoWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets up the window for one goods item and loads its batches. InitVar runs first, so the
        /// first-load flag is already set when InitCtrls fills the combos. The goods item's own
        /// warehouse takes priority over strWarehouseID; if both are null the combo stays on index
        /// 0, which LoadGoodsFromDB treats as no warehouse filter. Any exception is shown in a
        /// message box rather than thrown to the caller.
        /// </summary>
        public async Task InitAsync(UserControl oFromUC, int intFromPage, int intIndex, GoodsChoseClass oGoods, string strWarehouseID = null)
        {
            string strGoodsInfo = "";
            try
            {
                InitVar();
                InitCtrls();
                SetVisible();

                mintFromPage = intFromPage;
                moFromUC = oFromUC;
                mintIndexOfGoodsChose = intIndex;

                mstrGoodsID = oGoods.GoodsID;
                txtGoodsCode.Text = oGoods.GoodsCode;

                strGoodsInfo = oGoods.GoodsName;

                // Null or empty parts are skipped; for example name "Bolt", model "M6" and an
                // empty spec give "Bolt M6".
                if (oGoods.Model != null && oGoods.Model.Length > 0)
                {
                    strGoodsInfo += " " + oGoods.Model;
                }
                if (oGoods.Spec != null && oGoods.Spec.Length > 0)
                {
                    strGoodsInfo += " " + oGoods.Spec;
                }

                txtGoodsInfo.Text = strGoodsInfo;

                if(oGoods.WarehouseID != null)
                {
                    cboWarehouse.SelectedValue = oGoods.WarehouseID;
                }
                else if(strWarehouseID != null)
                {
                    cboWarehouse.SelectedValue = strWarehouseID;
                }

                // Unit settings must be stored before RefreshData, because ShowGoodsForPaging and
                // the query's unit_name column read them.
                mblnUsingSmallUnit = oGoods.UsingSmallUnit;
                mstrUnitName = oGoods.UnitName;
                mdecUnitConversionRate = oGoods.UnitConversionRate;
                mstrSmallUnitName = oGoods.SmallUnitName;

                await RefreshData();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void SetVisible()
        {
            try
            {
                // Matches LoadGoodsFromDB, which selects the expiry columns only under the same
                // setting.
                if (gVar.SysPara.EnabledExpirationDate == true)
                {
                    grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_DAYS_UNTIL_EXPIRATION].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_DAYS_UNTIL_EXPIRATION].Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void InitVar()
        {
            mintTotalChecked = 0;
            mblnIsFirstTimeLoading = true;
        }

        private void InitCtrls()
        {
            try
            {
                txtTotalChecked.Text = "0";

                // Index 0 of this combo is treated by LoadGoodsFromDB as "no warehouse filter".
                WarehouseUtil.cboLoadWarehousesWithTextAll(cboWarehouse, 0);

                // Page size choices come from a saved per-user setting under 364/PAGE_SIZE, with
                // "10" as default; cboPageSize_SelectionChanged writes the same key.
                sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(364, "PAGE_SIZE", 10.ToString()), 500);
                mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reloads the full table from the database and shows page mintCurPage; this is the single
        /// path for paging, page-size and warehouse changes. The wait cursor is cleared in finally
        /// even if loading fails.
        /// </summary>
        public async Task RefreshData()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                mintTotalChecked = 0;
                txtTotalChecked.Text = mintTotalChecked.ToString();

                await LoadGoodsFromDB();
                ShowGoodsForPaging(mintCurPage);//刷新数据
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

        /// <summary>
        /// Builds stock per warehouse and batch as the sum of goods_initial.initial_qty and
        /// stock_io.qty_small_unit for the goods. The HAVING clause keeps only positive totals and
        /// batch ids of 0 or more. Goods id, unit name and warehouse are passed as parameters. On
        /// an exception a message is shown and mDataTable keeps its previous contents.
        /// </summary>
        private async Task LoadGoodsFromDB()
        {
            try
            {
                List<MySqlParameter> lstParams = new List<MySqlParameter>();
                string strSQL = "SELECT b.warehouse_id,warehouse.warehouse_name,b.batch_id,goods_batch_no.batch_no";


                if (gVar.SysPara.EnabledExpirationDate == true)
                {
                    // days_until_expiration is negative for batches that have already expired,
                    // since DATEDIFF subtracts today's date from the expiry date.
                    strSQL += ",goods_batch_no.displayed_expiration_date,goods_batch_no.expiration_date,DATEDIFF(goods_batch_no.expiration_date, CURDATE()) as days_until_expiration";
                }

                // Constant columns: unit_name is the same for every row, is_checked starts at 0,
                // and warehouse_id_batch_id has the "warehouse-batch" form that Check splits on
                // '-'.
                strSQL += ",@unit_name as unit_name,0 as is_checked " +
                    ",CONCAT_WS('-', b.warehouse_id, b.batch_id) as warehouse_id_batch_id";
                lstParams.Add(new MySqlParameter("@unit_name", mstrUnitName ?? ""));

                // FORMAT returns text rounded to QtyDP decimals in the given locale, so total_qty
                // is a string; is_updated_qty_big_unit = 0 marks rows that ShowGoodsForPaging has
                // not converted yet.
                strSQL += ", FORMAT(sum(new_small_qty)," + gVar.SysPara.QtyDP + "," + gFun.GetMySQLLocale() +") as total_qty " +
                   ",0 as is_updated_qty_big_unit ";

                strSQL += " FROM " +
                        " (select warehouse_id, batch_id, initial_qty as new_small_qty from goods_initial " +
                            "where goods_initial.goods_id = @goods_id" +
                        " UNION all " +
                        " select  warehouse_id, batch_id, stock_io.qty_small_unit as new_small_qty from stock_io " +
                            "where stock_io.goods_id = @goods_id" +
                        ") AS b " +
                        " left join goods_batch_no on b.batch_id = goods_batch_no.batch_id " +
                        " left join warehouse on warehouse.warehouse_id=b.warehouse_id " +
                        " GROUP BY b.warehouse_id,b.batch_id " +
                        " HAVING total_qty > 0 and b.batch_id>=0";
                lstParams.Add(new MySqlParameter("@goods_id", mstrGoodsID));

                // The filter is added after HAVING, so it starts with "and" and applies to the
                // grouped warehouse_id.
                if (int.Parse(cboWarehouse.SelectedIndex.ToString()) != 0)
                {
                    strSQL += " and b.warehouse_id=@warehouse_id";
                    lstParams.Add(new MySqlParameter("@warehouse_id", cboWarehouse.SelectedValue.ToString()));
                }


                if (gVar.SysPara.EnabledExpirationDate == true)
                {
                    // With expiry dates on, the earliest-expiring batches are listed first.
                    strSQL += " order by goods_batch_no.expiration_date asc,goods_batch_no.batch_no asc,b.warehouse_id asc ";
                }
                else
                {
                    strSQL += " order by goods_batch_no.batch_no asc,b.warehouse_id asc ";
                }

                mDataTable = await MySqlUtil.GetDataTableAsync(strSQL, null, null, lstParams.ToArray());
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Works out the page count, clamps the page and sets the navigation buttons. It converts
        /// only the rows on the shown page to big units and binds that page to the grid. For
        /// example, 23 rows with page size 10 give 2 full pages plus 3 rows, so 3 pages; 0 rows
        /// still count as 1 page. The clamped page is a local value, and mintCurPage is not
        /// changed.
        /// </summary>
        private void ShowGoodsForPaging(int intCurPage)
        {
            try
            {
                mintTotal = mDataTable.Rows.Count;
                txtTotalRecords.Text = mintTotal.ToString();

                //计算总页码
                mintTotalPage = mintTotal / mintPageSize;
                if (mintTotal % mintPageSize > 0)
                {
                    mintTotalPage += 1;
                }
                if (mintTotalPage <= 0)
                {
                    mintTotalPage = 1;
                }

                if (intCurPage < 1)
                {
                    intCurPage = 1;
                }
                else if (intCurPage > mintTotalPage)
                {
                    intCurPage = mintTotalPage;
                }

                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();

                // Only the buttons that lead somewhere are visible: none on a single page,
                // Next/Last on the first page, First/Prev on the last page.
                if (mintTotalPage <= 1)
                {
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }
                else if (intCurPage == 1)
                {
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;
                }
                else if (intCurPage > 1 && intCurPage < mintTotalPage)
                {
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;
                }
                else
                {
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }

                if (mDataTable.Rows.Count > 0)
                {
                    // Conversion covers only the current page's rows, and the flag stops a row
                    // from being converted twice when the page is shown again. For example, with
                    // rate 12 and quantity 30 the result is 2 big units and 6 left over, giving
                    // "2" + unit name + "6" + small unit name. Quantity 24 gives just "2".
                    if (mblnUsingSmallUnit == false)
                    {
                        int intStart = (intCurPage - 1) * mintPageSize;
                        int intEnd = (intCurPage * mintPageSize) - 1;

                        if (intEnd > mDataTable.Rows.Count - 1)
                        {
                            intEnd = mDataTable.Rows.Count - 1;
                        }

                        for (int i = intStart; i <= intEnd; i++)
                        {
                            if (int.Parse(mDataTable.Rows[i]["is_updated_qty_big_unit"].ToString()) == 0)
                            {
                                decimal decQty = decimal.Parse(mDataTable.Rows[i]["total_qty"].ToString());

                                int intBigNum = 0;
                                int intSmallNum = 0;
                                intBigNum = (int)(decQty / mdecUnitConversionRate);
                                string strTotalQty = intBigNum.ToString();
                                intSmallNum = (int)(decQty % mdecUnitConversionRate);

                                if (intSmallNum != 0)
                                {
                                    strTotalQty += mstrUnitName + intSmallNum + mstrSmallUnitName;
                                }

                                mDataTable.Rows[i]["total_qty"] = strTotalQty;
                                mDataTable.Rows[i]["is_updated_qty_big_unit"] = 1;
                            }

                        }
                    }

                    // Passes the start row (page 3 with size 10 starts at row 20) and the row
                    // count to gFun.DataTablePaging.
                    grd.ItemsSource = gFun.DataTablePaging(mDataTable, (intCurPage - 1) * mintPageSize, mintPageSize).DefaultView;
                }
                else
                {
                    grd.ItemsSource = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// On the last page it only clamps the page number and does not reload.
        /// </summary>
        private async void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
            }
            else
            {
                mintCurPage++;

                await RefreshData();
            }
        }

        /// <summary>
        /// Ignored during the first load. A new size returns to page 1 and is saved for this user;
        /// a null selection falls back to 10 without saving.
        /// </summary>
        private async void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(mblnIsFirstTimeLoading == false && mDataTable != null)
            {
                mintCurPage = 1;
                if (cboPageSize.SelectedValue == null)
                {
                    mintPageSize = 10;
                }
                else
                {
                    mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());

                    sysFun.WriteIniByMsgIDAndUser(364, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
                }
                await RefreshData();
            }
        }

        private async void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;
            await RefreshData();
        }

        private async void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = mintTotalPage;
            await RefreshData();
        }

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Numbers rows across pages; for example, the first row of page 3 with size 10 gets
            // header 21.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private async void cboWarehouse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changing the warehouse reloads from the database but keeps the current page number,
            // which ShowGoodsForPaging clamps if the filtered result has fewer pages.
            if(mblnIsFirstTimeLoading == false)
            {
                
                await RefreshData();
            }
        }

        /// <summary>
        /// 添加批次号
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Counts the ticked rows over the whole table, and stops with a message when there are
            // none. It then calls the AddBatchNo of the calling control, chosen by page code, with
            // the goods line index, the count and the full table. The window closes only when that
            // call returns true. An unknown code, or a control of another type (the "as" cast
            // gives null and the call throws into the catch), leaves the window open.
            int i = 0;
            int intNewRows = 0;
            bool success = false;
            try
            {
                //1.处理已经选中的行

                for (i = 0, intNewRows = 0; i < mDataTable.Rows.Count; i++)
                {
                    if (int.Parse(mDataTable.Rows[i]["is_checked"].ToString()) == 1)
                    {
                        intNewRows++;
                    }
                }

                if (intNewRows == 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("10699"));
                    return;
                }

                switch (mintFromPage)
                {
                    case 10:
                        success = await (moFromUC as Invoice).AddBatchNo(mintIndexOfGoodsChose, intNewRows, mDataTable);
                        break;
                    case 105:
                        success = await (moFromUC as PurchaseReceipt).AddBatchNo(mintIndexOfGoodsChose, intNewRows, mDataTable);
                        break;
                    case 354:
                        success = await (moFromUC as InternalGoodsReceipt).AddBatchNo(mintIndexOfGoodsChose, intNewRows, mDataTable);
                        break;
                    case 356:
                        success = await (moFromUC as InternalGoodsIssue).AddBatchNo(mintIndexOfGoodsChose, intNewRows, mDataTable);
                        break;
                    case 350:
                        success =  await (moFromUC as InventoryTransfer).AddBatchNo(mintIndexOfGoodsChose, intNewRows, mDataTable);
                        break;
                    case 352:
                        success = await(moFromUC as InventoryAdjustment).AddBatchNo(mintIndexOfGoodsChose, intNewRows, mDataTable);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (success)
                {
                    Close();
                }
            }
        }

        private void chkSelect_Checked(object sender, RoutedEventArgs e)
        {
            Check(sender, 1);
        }
        /// <summary>
        /// Marks the row whose warehouse and batch match the checkbox Tag, for example "1-11233".
        /// It then adjusts the tick counter within 0 and the row count. The loop stops at the first
        /// match, since the query groups rows by warehouse and batch.
        /// </summary>
        private void Check(object sender, int intIsCheck)
        {
            try
            {
                string strTag = (sender as CheckBox).Tag.ToString();//1-11233
                string strWarehouseId = gFun.SeparateStr(strTag, 0, '-');
                string strBatchId = gFun.SeparateStr(strTag, 1, '-');

                for (int i = 0; i < mDataTable.Rows.Count; i++)
                {
                    if (strWarehouseId.Equals(mDataTable.Rows[i]["warehouse_id"].ToString()) == true && strBatchId.Equals(mDataTable.Rows[i]["batch_id"].ToString()))
                    {
                        //是否选中
                        mDataTable.Rows[i]["is_checked"] = intIsCheck;

                        if (intIsCheck == 1)
                        {
                            mintTotalChecked++;
                            if (mintTotalChecked > mDataTable.Rows.Count)
                            {
                                mintTotalChecked = mDataTable.Rows.Count;
                            }
                        }
                        else
                        {
                            mintTotalChecked--;
                            if (mintTotalChecked < 0)
                            {
                                mintTotalChecked = 0;
                            }
                        }

                        txtTotalChecked.Text = mintTotalChecked.ToString();
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void chkSelect_Unchecked(object sender, RoutedEventArgs e)
        {
            Check(sender, 0);
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            int i = 0;
            try
            {
                // Double-clicking ticks the selected row in the table and raises btnOK's Click, so
                // the batch goes through the same AddBatchNo path as the OK button.
                if (mintSelectedBatchID != -1 && mintSelectedWarehouseID != -1)
                {
                    for (i = 0; i < mDataTable.Rows.Count; i++)
                    {
                        if (int.Parse(mDataTable.Rows[i]["batch_id"].ToString()) == mintSelectedBatchID && int.Parse(mDataTable.Rows[i]["warehouse_id"].ToString()) == mintSelectedWarehouseID)
                        {
                            mDataTable.Rows[i]["is_checked"] = 1;
                            btnOK.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (grd.SelectedItem != null)
                {
                    // Grid items are DataRowView objects from the paged DataView; the ids are kept
                    // so a double-click can find the same row in mDataTable.
                    DataRowView oSelectedRow = (DataRowView)grd.SelectedItem;
                    mintSelectedBatchID = int.Parse(oSelectedRow.Row["batch_id"].ToString());
                    mintSelectedWarehouseID = int.Parse(oSelectedRow.Row["warehouse_id"].ToString()); 
                }
                else
                {
                    mintSelectedBatchID = -1;
                    mintSelectedWarehouseID = -1;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Drops the table and the caller reference when the window closes.
            if (mDataTable != null)
            {
                mDataTable = null;
            }
            moFromUC = null;
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // From here on, combo selection changes reload the data.
            mblnIsFirstTimeLoading = false;
        }

        private async void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // Moves back one page and reloads; below page 1 it only resets to 1.
            if (mintCurPage > 1)
            {
                mintCurPage--;
                await RefreshData();
            }
            else if (mintCurPage < 1)
            {
                mintCurPage = 1;
            }
        }
    }
}
