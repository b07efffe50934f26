/*
 * Lists goods in a paged DataGrid, filtered by warehouse, status, keywords and the category tree,
 * and offers per-row and batch actions on them. InitAsync runs once and prepares the combos,
 * column visibility, permissions, the category tree and the first page. LoadGoodsFromDB builds one
 * SQL statement from system parameters and user rights, keeps it without its LIMIT clause in
 * mstrSqlWithoutLimit, and fetches one page. Paging and export reuse that stored statement. Each
 * fetched page is enriched by UpdateInventoryOfCurPage and then ShowGoodsForPaging before binding.
 * Dialogs are opened after clearing the global gVar.NeedRefresh flags, and those flags are read
 * again after the dialog closes to decide what to reload.
 */
using MySqlConnector;
using seltalor.Util;
using NPOI.HSSF.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// Interaction logic for Goods.xaml
    /// </summary>
    public partial class Goods : UserControl
    {
        /// <summary>
        /// One-based page number. RefreshDatagrid and a page-size change reset it to 1. The paging
        /// buttons move it. It drives both the LIMIT offset and the row-header numbering in
        /// grd_LoadingRow.
        /// </summary>
        private int mintCurPage = 1;
        /// <summary>
        /// Rows per page. InitCtrls replaces it with the saved combo value. The LIMIT offset is
        /// (page - 1) * size, so page 3 with size 10 gives "limit 20,10".
        /// </summary>
        private int mintPageSize = 10;
        /// <summary>
        /// Level of the selected category node. It stays -1 until a node is selected.
        /// LoadGoodsFromDB adds a category filter only when it is above 0, so both -1 and the root
        /// level 0 list goods from every category.
        /// </summary>
        private int mintCurLevelID = -1;
        /// <summary>
        /// Stays true until the first Loaded event finishes. While it is true, Loaded skips its
        /// reload, and the status and page-size handlers do nothing. Those handlers fire while
        /// InitCtrls fills the combos, before any SQL exists.
        /// </summary>
        private bool mblnIsFirstTimeLoading = true;
        /// <summary>
        /// Replaced on every page fetch and bound to grd through its DefaultView. Enable, disable
        /// and delete change its rows in place, and the is_checked column holds the batch checkbox
        /// state.
        /// </summary>
        private DataTable mDataTableCurPageGoods; // current page record list
        /// <summary>
        /// Filled only by btnExport_Click from mstrSqlWithoutLimit. LoadGoodsFromDB clears its rows
        /// rather than nulling it, so the next export sees zero rows and runs the query again with
        /// the current filter.
        /// </summary>
        private DataTable mDataTableAllGoods; // all record list
        /// <summary>
        /// The last full select, with joins, where clause and ordering but no LIMIT.
        /// BuildDataForPaging appends a page LIMIT to it. Export runs it as is to get every
        /// matching row.
        /// </summary>
        private string mstrSqlWithoutLimit;
        /// <summary>
        /// Filter values captured by the last LoadGoodsFromDB: warehouse id, category id list and
        /// is_valid status. UpdateInventoryOfCurPage and GetInitialDataTable reuse them so that
        /// stock and initial data match the listed rows. A null value means that filter is off.
        /// </summary>
        private string mstrWarehouseID;
        private string mstrAllCategoryID;
        private string mstrIsValidStatus;
        /// <summary>
        /// Page count derived in ShowGoodsForPaging from mintTotal. It is at least 1 even when
        /// nothing matches, and the Next and Last buttons rely on it.
        /// </summary>
        private int mintTotalPage;
        /// <summary>
        /// Distinct goods count from the last count query. It is recomputed only when
        /// LoadGoodsFromDB is asked for totals. Row deletions and status changes on the current
        /// page leave it unchanged.
        /// </summary>
        private int mintTotal;
        /// <summary>
        /// State of the selected tree node. mstrSelectedIDLevelSysFlag and mstrParentIDLevelSysFlag
        /// are '-' separated strings read with gFun.SeparateStr. Field 0 is the category id, field
        /// 1 the level and field 2 the system-node flag. The category menu handlers depend on this
        /// layout.
        /// </summary>
        private string mstrSelectedCategoryName;
        private string mstrSelectedIDLevelSysFlag;
        private string mstrCurCategoryID;
        private string mstrParentIDLevelSysFlag;
        /// <summary>
        /// goods_id of the row selected in grd, or null when no row is selected. It is kept by
        /// grd_SelectionChanged and read by the double-click handler.
        /// </summary>
        private string mstrGoodsID;

        /// <summary>
        /// Signature matching DependencyObject.SetValue, so a progress value can be posted through
        /// Dispatcher.Invoke. The static field is assigned in InitCtrls, so ShowProgressBar needs
        /// InitCtrls to have run first.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(System.Windows.DependencyProperty dp, Object value);
        private static UpdateProgressBarDelegate mDelegateProgressBar;

        /// <summary>
        /// Positions of columns in grd.Columns, as declared in the XAML. They must change together
        /// with the column order. The five custom price columns sit at INDEX_UDF_PRICE1 through
        /// INDEX_UDF_PRICE1 + 4 (20 to 24), just before INDEX_LIMIT_PRICE.
        /// </summary>
        private const int INDEX_CHECKBOX = 0;
        private const int INDEX_BARCODE = 4;
        private const int INDEX_BRAND = 5;
        private const int INDEX_MODEL = 7;
        private const int INDEX_SPEC = 8;
        private const int INDEX_UDF1 = 9;
        private const int INDEX_UNIT = 15;
        private const int INDEX_MIN_STOCK = 17;
        private const int INDEX_RETAIL_PRICE = 18;
        private const int INDEX_WHOLESALES_PRICE = 19;
        private const int INDEX_UDF_PRICE1 = 20;
        private const int INDEX_LIMIT_PRICE = 25;
        private const int INDEX_PURCHASE_PRICE = 26;


        /// <summary>
        /// Builds only the XAML tree. InitAsync must be awaited before the grid, combos or tree
        /// hold any data.
        /// </summary>
        public Goods()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The order of steps matters. InitCtrls sets the warehouse and page-size values that the
        /// SQL in RefreshDatagrid reads. The column and permission setup run before data arrives.
        /// The tree loads before the goods list. Any failure is shown in a message box, and the
        /// wait cursor is always released.
        /// </summary>
        public async Task InitAsync()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                InitCtrls();
                SetVisibleGrdColumns();
                Permission();
                await LoadCategory(true);
                await RefreshDatagrid(true);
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
        /// Runs every time the control is shown again, for example on returning to its tab. The
        /// first load is already done by InitAsync and is skipped. Later, a pending category
        /// refresh reloads both the tree and the grid, because goods lists depend on categories. A
        /// pending goods refresh reloads only the grid.
        /// </summary>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading == false)
                {
                    if (gVar.NeedRefreshCategory_Goods == true)
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                        await LoadCategory(true);
                        await RefreshDatagrid(true);
                    }
                    else if (gVar.NeedRefreshGoods_Goods == true)
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                        await RefreshDatagrid(true);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Clearing the flag here, after the first Loaded, is what turns on the combo
                // selection handlers and later Loaded reloads.
                if (mblnIsFirstTimeLoading)
                {
                    mblnIsFirstTimeLoading = false;
                }
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Opens the batch-number list tab for one goods item. The goods code is looked up in the
        /// current page table by goods_id. The selected warehouse value is passed along, or null
        /// when none is selected.
        /// </summary>
        private void OpenBatchNoList(object sender, RoutedEventArgs e, string strGoodsID)
        {
            string strWarehouseID = null;
            try
            {
                string strGoodsCode = sysFun.GetDstValueFromDataTable(mDataTableCurPageGoods, strGoodsID, "goods_id", "goods_code");

                if (cboWarehouse.SelectedValue != null)
                {
                    strWarehouseID = cboWarehouse.SelectedValue.ToString();
                }

                MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
                mainWindow.OpenTab(sender, e, (int)MsgId.BatchNoList, -1, strGoodsCode, strWarehouseID, null, null, null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Copies the clicked cell's content through sysFun.CopyGridCell.
        /// </summary>
        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        /// <summary>
        /// Prepares the combos before any query runs. The warehouse combo gets an "all" entry, then
        /// the selection saved per message id and user is restored. The page-size combo is filled
        /// and its selected value becomes mintPageSize.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                WarehouseUtil.cboLoadWarehousesWithTextAll(cboWarehouse, 0);
                // The saved value defaults to "-1". When that value, or a stale saved id, matches
                // no item, SelectedValue stays null and the next check falls back to the first
                // entry.
                cboWarehouse.SelectedValue = sysFun.ReadIniByMsgIDAndUser((int)MsgId.Goods, "DEF_WAREHOUSE_ID_CBO", "-1");

                if (cboWarehouse.SelectedValue == null) // 20150528 something wrong with DEF_WAREHOUSE_ID_CBO in ini
                {
                    cboWarehouse.SelectedIndex = 0;
                }

                sysFun.cboLoadGoodsStatus(this.cboStatus, 1);
                // The page-size combo is loaded with the saved size, or EnumColumn.PageSize when
                // nothing is saved, and EnumColumn.MaxPageSize as the last argument. The following
                // int.Parse requires a numeric value to be selected.
                sysFun.cboLoadPaging(this.cboPageSize, sysFun.ReadIniByMsgIDAndUser((int)MsgId.Goods, "PAGE_SIZE", ((int)EnumColumn.PageSize).ToString()), (int)EnumColumn.MaxPageSize);
                mintPageSize = int.Parse(this.cboPageSize.SelectedValue.ToString());
                // Binds the shared delegate to this control's progress bar. The bar stays hidden
                // until an export shows it.
                mDelegateProgressBar = new UpdateProgressBarDelegate(progressBar.SetValue);
                progressBar.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sets the progress value synchronously through the Dispatcher at Background priority, so
        /// it can be called from code that is not on the UI thread. It is public, and
        /// btnExport_Click passes this control to the export routines.
        /// </summary>
        public void ShowProgressBar(double dblProgress)
        {
            Dispatcher.Invoke(mDelegateProgressBar, System.Windows.Threading.DispatcherPriority.Background, new Object[] { ProgressBar.ValueProperty, dblProgress });
        }

        /// <summary>
        /// Showing the bar always resets it to 0. Hiding uses Collapsed, which releases its layout
        /// space, while the export path uses Hidden.
        /// </summary>
        public void SetProgressBarVisible(bool blnIsVisible)
        {
            if (blnIsVisible)
            {
                this.progressBar.Visibility = Visibility.Visible;
                ShowProgressBar(0);
            }
            else
            {
                this.progressBar.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Fills trvCategory through GoodsClass.LoadGoodsCategoryFromDB. The category refresh flag
        /// is cleared only after that call returns, so a failed load leaves the flag set for the
        /// next Loaded event.
        /// </summary>
        private async Task LoadCategory(bool blnReloadData)
        {
            try
            {
                await GoodsClass.LoadGoodsCategoryFromDB(this.trvCategory, blnReloadData);
                gVar.NeedRefreshCategory_Goods = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Depth-first, recursive search by the category_id of each item's DataRowView header,
        /// returning the first match. Only generated item containers are searched.
        /// ContainerFromIndex returns null for children whose containers do not exist yet, such as
        /// those under collapsed nodes, and those branches are skipped.
        /// </summary>
        private TreeViewItem FindTreeViewItem(TreeViewItem oContainer, string strId)
        {
            TreeViewItem item = null;
            try
            {
                if (oContainer == null) return null;

                if ((oContainer.Header as DataRowView)["category_id"].ToString().Equals(strId)) return oContainer;

                for (int i = 0; i < oContainer.Items.Count; i++)
                {
                    item = oContainer.ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;
                    if (item != null)
                    {
                        TreeViewItem subItem = FindTreeViewItem(item, strId);
                        if (subItem != null) return subItem;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Starts the search from the container of the tree's first item. Setting IsSelected raises
        /// TreeViewItem.Selected, which trvCategory_Selected reads, so a found item also reloads
        /// the goods list for that category.
        /// </summary>
        private void SelectTreeViewByID(string strId)
        {
            try
            {
                TreeViewItem itemRoot = trvCategory.ItemContainerGenerator.ContainerFromItem(trvCategory.Items[0]) as TreeViewItem;
                TreeViewItem itemCur = FindTreeViewItem(itemRoot, strId);
                if (itemCur != null)
                {
                    itemCur.IsSelected = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows or collapses commands by user right, and an administrator gets every command. Each
        /// category right controls both its toolbar image and its context menu item, because the
        /// images only forward to the menu items.
        /// </summary>
        private void Permission()
        {
            try
            {
                // CATEGORY ADD
                if ((gVar.gUser.IsAdmin == 1) || (gVar.gUser.GoodsCategoryAdd == 1)) 
                {
                    imgAddCategory.Visibility = Visibility.Visible;
                    mnuitemAddCategory.Visibility = Visibility.Visible;
                }
                else
                {
                    imgAddCategory.Visibility = Visibility.Collapsed;
                    mnuitemAddCategory.Visibility = Visibility.Collapsed;
                }

                // CATEGORY EDIT
                if ((gVar.gUser.IsAdmin == 1) || (gVar.gUser.GoodsCategoryEdit == 1)) 
                {
                    imgEditCategory.Visibility = Visibility.Visible;
                    mnuitemEditCategory.Visibility = Visibility.Visible;
                }
                else
                {
                    imgEditCategory.Visibility = Visibility.Collapsed;
                    mnuitemEditCategory.Visibility = Visibility.Collapsed;
                }

                // CATEGORY DELETE
                if ((gVar.gUser.IsAdmin == 1) || (gVar.gUser.GoodsCategoryDelete == 1)) 
                {
                    imgDeleteCategory.Visibility = Visibility.Visible;
                    mnuitemDeleteCategory.Visibility = Visibility.Visible;
                }
                else
                {
                    imgDeleteCategory.Visibility = Visibility.Collapsed;
                    mnuitemDeleteCategory.Visibility = Visibility.Collapsed;
                }

                // GOODS ADD
                if ((gVar.gUser.IsAdmin == 1) || (gVar.gUser.GoodsAdd == 1)) 
                {
                    btnAddNewGoods.Visibility = Visibility.Visible;
                }
                else
                {
                    btnAddNewGoods.Visibility = Visibility.Collapsed;
                }

                // GOODS IMPORT
                if ((gVar.gUser.IsAdmin == 1) || (gVar.gUser.GoodsImport == 1)) 
                {
                    btnImportGoods.Visibility = Visibility.Visible;
                }
                else
                {
                    btnImportGoods.Visibility = Visibility.Collapsed;
                }

                // GOODS EXPORT
                if ((gVar.gUser.IsAdmin == 1) || (gVar.gUser.GoodsExport == 1)) 
                {
                    btnExport.Visibility = Visibility.Visible;
                }
                else
                {
                    btnExport.Visibility = Visibility.Collapsed;
                }

                // Batch Actions ColumnVisibility
                if ((gVar.gUser.IsAdmin == 1) ||
                    ((gVar.gUser.GoodsDelete == 1) ||
                     (gVar.gUser.BarcodeAutoGen == 1) ||
                     (gVar.gUser.BarcodePrint == 1))) 
                { 
                    // Column 0 holds the row checkboxes. It and the batch panel appear when the
                    // user may run at least one batch action: delete, barcode generation or
                    // barcode printing.
                    grd.Columns[0].Visibility = Visibility.Visible;
                    spBatchActions.Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[0].Visibility = Visibility.Collapsed; // select all
                    spBatchActions.Visibility = Visibility.Collapsed;
                }

                // Each batch button starts collapsed and is shown only by its own right, so a user
                // with only barcode rights sees the panel without the delete button.
                btnDeleteInBatch.Visibility = Visibility.Collapsed;
                if ((gVar.gUser.IsAdmin == 1) || (gVar.gUser.GoodsDelete == 1)) 
                {
                    btnDeleteInBatch.Visibility = Visibility.Visible;
                }

                // Barcode buttons also need the barcode feature, checked through
                // sysFun.CanUseBarcode. The shared separator is shown when at least one barcode
                // button is visible.
                btnPrintBarcodeInBatch.Visibility = Visibility.Collapsed;
                btnAutoGenBarcode.Visibility = Visibility.Collapsed;
                sepBarcodeInBatch.Visibility = Visibility.Collapsed;

                if (sysFun.CanUseBarcode())
                {
                    if ((gVar.gUser.BarcodeAutoGen == 1) || (gVar.gUser.IsAdmin == 1))
                    {
                        btnAutoGenBarcode.Visibility = Visibility.Visible;
                        sepBarcodeInBatch.Visibility = Visibility.Visible;
                    }
                    if ((gVar.gUser.BarcodePrint == 1) || (gVar.gUser.IsAdmin == 1))
                    {
                        btnPrintBarcodeInBatch.Visibility = Visibility.Visible;
                        sepBarcodeInBatch.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sets price headers, and the tax suffix is chosen separately for sales and purchase
        /// prices. It also shows or hides optional columns by system parameters and user rights. It
        /// only changes column headers and visibility; the SQL in LoadGoodsFromDB decides which row
        /// values exist.
        /// </summary>
        private void SetVisibleGrdColumns()
        {
            try
            {
                string strPriceTax;
                string strTaxCost;

                // The sales tax mode sets the suffix for the retail, wholesale, custom and lowest
                // price headers. The purchase tax mode sets it only for the purchase price header.
                if (gVar.SysPara.IsSalesPriceTaxInclusive)
                {
                    strPriceTax = "(" + gFun.ReadTextFromLanguage("10571") + ")";   //(Inclusive Tax)
                }
                else
                {
                    strPriceTax = "(" + gFun.ReadTextFromLanguage("10572") + ")";   //(Exclusive Tax)
                }

                if (gVar.SysPara.IsPurchasePriceTaxInclusive)
                {
                    strTaxCost = "(" + gFun.ReadTextFromLanguage("10571") + ")";   //(Inclusive Tax)    
                }
                else
                {
                    strTaxCost = "(" + gFun.ReadTextFromLanguage("10572") + ")";   //(Exclusive Tax)
                }

                grd.Columns[INDEX_RETAIL_PRICE].Header = gFun.ReadTextFromLanguage("10017") + "\n" + strPriceTax; // Retail Price
                grd.Columns[INDEX_WHOLESALES_PRICE].Header = gFun.ReadTextFromLanguage("10018") + "\n" + strPriceTax; // Wholesales Price
                grd.Columns[INDEX_PURCHASE_PRICE].Header = gFun.ReadTextFromLanguage("10019") + "\n" + strTaxCost; // Purchase Price

                // The minimum-stock column needs inventory alerts and alerts kept per whole stock,
                // not per sub-warehouse. LoadGoodsFromDB adds min_stock_new under the same
                // condition, so the two checks must stay in step.
                grd.Columns[INDEX_MIN_STOCK].Visibility = Visibility.Collapsed;
                if ((sysFun.CanUseInventoryAlert()) && (gVar.SysPara.IsSubWarehouseAlert == false))
                {
                    grd.Columns[INDEX_MIN_STOCK].Visibility = Visibility.Visible;
                }

                // Cost hide or show base on permission
                if ((gVar.gUser.IsAdmin == 1) || (gVar.gUser.ViewCost == 1))
                {
                    grd.Columns[INDEX_PURCHASE_PRICE].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_PURCHASE_PRICE].Visibility = Visibility.Collapsed;
                }

                // GridColumn - Custom Price1
                int index = INDEX_UDF_PRICE1;
                // The five custom price types map to consecutive columns starting at
                // INDEX_UDF_PRICE1. Each is shown with its configured name plus the sales tax
                // suffix only when enabled. The index is incremented before each next block,
                // giving columns 20 through 24.
                if (gVar.SysPara.EnabledCustomPriceType1)
                {
                    grd.Columns[index].Visibility = Visibility.Visible;
                    grd.Columns[index].Header = gVar.SysPara.CustomPriceTypeName1 + "\n" + strPriceTax;
                }
                else
                {
                    grd.Columns[index].Visibility = Visibility.Collapsed;
                }

                // GridColumn - Custom Price2
                index++;
                if (gVar.SysPara.EnabledCustomPriceType2)
                {
                    grd.Columns[index].Visibility = Visibility.Visible;
                    grd.Columns[index].Header = gVar.SysPara.CustomPriceTypeName2 + "\n" + strPriceTax;
                }
                else
                {
                    grd.Columns[index].Visibility = Visibility.Collapsed;
                }

                // GridColumn - Custom Price3
                index++;
                if (gVar.SysPara.EnabledCustomPriceType3)
                {
                    grd.Columns[index].Visibility = Visibility.Visible;
                    grd.Columns[index].Header = gVar.SysPara.CustomPriceTypeName3 + "\n" + strPriceTax;
                }
                else
                {
                    grd.Columns[index].Visibility = Visibility.Collapsed;
                }

                // GridColumn - Custom Price4
                index++;
                if (gVar.SysPara.EnabledCustomPriceType4)
                {
                    grd.Columns[index].Visibility = Visibility.Visible;
                    grd.Columns[index].Header = gVar.SysPara.CustomPriceTypeName4 + "\n" + strPriceTax;
                }
                else
                {
                    grd.Columns[index].Visibility = Visibility.Collapsed;
                }

                // GridColumn - Custom Price5
                index++;
                if (gVar.SysPara.EnabledCustomPriceType5)
                {
                    grd.Columns[index].Visibility = Visibility.Visible;
                    grd.Columns[index].Header = gVar.SysPara.CustomPriceTypeName5 + "\n" + strPriceTax;
                }
                else
                {
                    grd.Columns[index].Visibility = Visibility.Collapsed;
                }

                // Init UDF Columns
                sysFun.InitGridUdf(grd, INDEX_UDF1);

                // Init Standard Columns
                sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE, INDEX_BRAND, INDEX_MODEL, INDEX_SPEC);

                // The lowest-price column follows CanViewMinPrice, the same check that decides
                // whether LoadGoodsFromDB selects limit_price_new.
                if (gVar.gUser.CanViewMinPrice())
                {
                    grd.Columns[INDEX_LIMIT_PRICE].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_LIMIT_PRICE].Visibility = Visibility.Collapsed;
                }

                // The header is set even when the column is collapsed, so it is already correct if
                // visibility changes later.
                grd.Columns[INDEX_LIMIT_PRICE].Header = gFun.ReadTextFromLanguage("11062") + "\n" + strPriceTax; // Valid Lowest Price
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Starts again from page 1 and clears the checkbox selection and its counter, because a
        /// new result set drops the old checks. Pass false to keep the previous mintTotal; callers
        /// do this after edits that do not change which goods match. LoadGoodsFromDB handles its
        /// own exceptions, so the goods refresh flag is cleared even when the load failed.
        /// </summary>
        public async Task RefreshDatagrid(bool blnNeedGetTotalRec = true)
        {
            try
            {
                mintCurPage = 1;
                chkSelectAll.IsChecked = false;
                txtTotalChecked.Text = "0";

                await LoadGoodsFromDB(blnNeedGetTotalRec);
                gVar.NeedRefreshGoods_Goods = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Disables the button during the reload so a second click cannot start an overlapping
        /// query. It is enabled again in finally.
        /// </summary>
        private async void btnSearchGoods_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                ((Button)sender).IsEnabled = false;
                await RefreshDatagrid();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                ((Button)sender).IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Builds and runs the list query for the current filters, then stores the statement
        /// without LIMIT and fetches the current page. When asked, it also counts every match. It
        /// fills stock for the page, formats the page rows and binds them, and saves the chosen
        /// warehouse. Feature flags and user rights add columns, while the where clause comes from
        /// the owner, keywords, status and category subtree.
        /// </summary>
        private async Task LoadGoodsFromDB(bool blnNeedGetTotalRec = true)
        {
            string sql;
            string strSqlLimit;
            string strWhere;
            string strWarehouseID = null;
            string strKeywords;
            string strSelect;
            string strStatus = null;
            string strFromTable;
            string strAllCategoryID = null;
            string strOrder;

            try
            {
                // Clears both tables before the query. The emptied all-goods table forces the next
                // export to fetch again under the new filter.
                if (mDataTableCurPageGoods != null)
                {
                    mDataTableCurPageGoods.Clear();
                }
                if (mDataTableAllGoods != null)
                {
                    mDataTableAllGoods.Clear();
                }

                // A selected value of 0 is treated the same as no selection, meaning every
                // warehouse. int.Parse requires the combo's values to be numeric.
                if (cboWarehouse.SelectedValue != null && int.Parse(cboWarehouse.SelectedValue.ToString()) != 0)
                {
                    strWarehouseID = cboWarehouse.SelectedValue.ToString();
                }
                else
                {
                    strWarehouseID = null;
                }
                mstrWarehouseID = strWarehouseID;

                strKeywords = this.txtKeywords.Text.Trim();

                // The distinct select removes identical result rows. The total query counts
                // distinct goods_id to match. is_updated_created_time starts at 0 so that
                // ShowGoodsForPaging reformats created_datetime_new exactly once per row.
                strSelect = "select distinct goods.goods_id,goods_code,barcode,goods_category.category_name,goods_name,goods.enabled_inventory_alert,  model,spec,tblsmall_unit.unit_name as small_unit_name,goods.remark,goods.enabled_batch_no, goods.is_valid,goods.ex_rate_purchase,goods.track_inventory ,0 as is_updated_created_time,DATE_FORMAT(goods.created_datetime,'%Y-%m-%d %H:%i:%s') as created_datetime_new";
                // Brand and detail columns are selected only when their features are on. The joins
                // added to strFromTable under the same flags must stay paired with these columns,
                // or the query refers to tables it never joined.
                if (gVar.SysPara.EnabledBrand)
                {
                    strSelect += ",brand.brand_name";
                }

                if (gVar.SysPara.EnabledGoodsDetails) // 20130331
                {
                    strSelect += ",goods_detail.detail as item_detail";
                }

                if (gVar.SysPara.EnabledBatchNo)
                {
                    strSelect += ",goods.enabled_batch_no as is_visible_view_batch_no";
                }
                else
                {
                    strSelect += ",0 as is_visible_view_batch_no";
                }
                // Inventory-report access is expressed per row as track_inventory. Users without
                // the right get a constant 0, so untracked goods never show the link even for
                // permitted users.
                if ((gVar.gUser.IsAdmin == 1) || (gVar.gUser.InventoryReportView == 1))
                {
                    strSelect += ",goods.track_inventory as can_view_inventory_report";
                }
                else
                {
                    strSelect += ",0 as can_view_inventory_report";
                }

                sql = strSelect;

                // Tag of the form goods id, '-', then 1 if a small picture exists or 0 if not. For
                // example, goods 57 with a picture gives "57-1". imgPic_MouseLeftButtonDown splits
                // it on '-' to choose between viewing and uploading.
                sql += ",concat_ws('-', goods.goods_id,if (isnull(goods_pic.small_pic),'0','1')) as goods_id_and_pic_tag";
                // The status note and its color are computed in SQL from is_valid. EnableGoods
                // writes the same localized texts and colors when it patches a row in place, so
                // both paths render identically.
                sql += ",goods_pic.small_pic, if (goods.is_valid=0,"
                    + gFun.SngQuote(gFun.ReadTextFromLanguage("10060")) // Disabled
                    + "," + gFun.SngQuote(gFun.ReadTextFromLanguage("10059")) + ")  as goods_status_note, " //Enabled
                    + "(CASE goods.is_valid  when 1 then 'Black'  else 'Red' end) as status_color";

                // Empty CHAR(50) text columns are reserved for values filled in memory.
                // inventory_qty_su is filled by UpdateInventoryOfCurPage, initial_combination by
                // the export, and inventory_big_unit by ShowGoodsForPaging. Casting makes them
                // string columns that can take that text.
                strSelect = ",CAST('' AS CHAR(50)) as inventory_qty_su " +
                            ",CAST('' AS CHAR(50)) as initial_combination" +
                            ",CAST('' AS CHAR(50)) as inventory_big_unit";

                // already_got_inventory_big_unit starts at 0 and is set to 1 once the big-unit
                // stock text is built. This stops the text from being rebuilt when the same table
                // is shown again.
                strSelect += ",0 as already_got_inventory_big_unit";
                // MySQL FORMAT returns locale-formatted text with a given number of decimals. For
                // a rate of 12 with big unit box and small unit pcs, the conversion text reads "1
                // box = 12.00 pcs" when ConversationRateDP is 2 and the locale uses '.'.
                // Single-unit goods get null text and a null big unit name.
                strSelect += ",enabled_double_units,unit_conversion_rate, " +
                             "FORMAT(unit_conversion_rate," + gVar.SysPara.QtyDP.ToString() + "," + gFun.GetMySQLLocale() + ") as conversion_rate," +
                             "if(enabled_double_units=0,null,CONCAT_WS(' ','1',tblbig_unit.unit_name,'=', FORMAT(unit_conversion_rate," + gVar.SysPara.ConversationRateDP.ToString() + "," + gFun.GetMySQLLocale() + "),tblsmall_unit.unit_name)) as conversion_rate_text,if(enabled_double_units=0,null,tblbig_unit.unit_name) as big_unit_name";

                // All prices arrive as formatted text, so the grid shows them without further
                // formatting. The primary-currency purchase price multiplies by ex_rate_purchase.
                // For example, 10 at a rate of 7.2 with PriceDP 2 gives "72.00".
                strSelect += ", FORMAT(retail_price," + gVar.SysPara.PriceDP.ToString() + "," + gFun.GetMySQLLocale() + ") as retail_price_new, " +
                             "FORMAT(wholesale_price," + gVar.SysPara.PriceDP.ToString() + "," + gFun.GetMySQLLocale() + ") as wholesale_price_new, " +
                             "FORMAT(purchase_price," + gVar.SysPara.PriceDP.ToString() + "," + gFun.GetMySQLLocale() + ") as purchase_price_new " +
                             ",FORMAT(purchase_price*ex_rate_purchase," + gVar.SysPara.PriceDP.ToString() + "," + gFun.GetMySQLLocale() + ") as purchase_price_pri_currency " +
                             ",FORMAT(purchase_price_big_unit*ex_rate_purchase," + gVar.SysPara.PriceDP.ToString() + "," + gFun.GetMySQLLocale() + ") as purchase_price_lu_pri_currency " +
                             ",FORMAT(udf_price1," + gVar.SysPara.PriceDP.ToString() + "," + gFun.GetMySQLLocale() + ") as custom_price1 " +
                             ",FORMAT(udf_price2," + gVar.SysPara.PriceDP.ToString() + "," + gFun.GetMySQLLocale() + ") as custom_price2 " +
                             ",FORMAT(udf_price3," + gVar.SysPara.PriceDP.ToString() + "," + gFun.GetMySQLLocale() + ") as custom_price3 " +
                             ",FORMAT(udf_price4," + gVar.SysPara.PriceDP.ToString() + "," + gFun.GetMySQLLocale() + ") as custom_price4 " +
                             ",FORMAT(udf_price5," + gVar.SysPara.PriceDP.ToString() + "," + gFun.GetMySQLLocale() + ") as custom_price5 " +
                             ",goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5" +
                             ",0 as is_checked";

                sql += strSelect;

                // Big-unit prices are empty strings for goods without double units, so those cells
                // stay blank instead of showing a number.
                strSelect = ",if(enabled_double_units=0,'',FORMAT(retail_price_big_unit," + gVar.SysPara.PriceDP.ToString() + "," + gFun.GetMySQLLocale() + ")) as retail_price_lu," +
                            "if(enabled_double_units=0,'',FORMAT(wholesale_price_big_unit," + gVar.SysPara.PriceDP.ToString() + "," + gFun.GetMySQLLocale() + ")) as wholesale_price_lu " +
                            ",if(enabled_double_units=0,'',FORMAT(purchase_price_big_unit," + gVar.SysPara.PriceDP.ToString() + "," + gFun.GetMySQLLocale() + ")) as purchase_price_lu" +
                            ",if(enabled_double_units=0,'',FORMAT(udf_price1_big_unit," + gVar.SysPara.PriceDP.ToString() + "," + gFun.GetMySQLLocale() + ")) as custom_price1_lu " +
                            ",if(enabled_double_units=0,'',FORMAT(udf_price2_big_unit," + gVar.SysPara.PriceDP.ToString() + "," + gFun.GetMySQLLocale() + ")) as custom_price2_lu" +
                            ",if(enabled_double_units=0,'',FORMAT(udf_price3_big_unit," + gVar.SysPara.PriceDP.ToString() + "," + gFun.GetMySQLLocale() + ")) as custom_price3_lu " +
                            ",if(enabled_double_units=0,'',FORMAT(udf_price4_big_unit," + gVar.SysPara.PriceDP.ToString() + "," + gFun.GetMySQLLocale() + ")) as custom_price4_lu " +
                            ",if(enabled_double_units=0,'',FORMAT(udf_price5_big_unit," + gVar.SysPara.PriceDP.ToString() + "," + gFun.GetMySQLLocale() + ")) as custom_price5_lu ";

                sql += strSelect;

                // The lowest price is selected only for users who may see it. Its big-unit form is
                // added only when double units are enabled system-wide. is_visible_limit_price
                // gives every row a 0 or 1 flag either way.
                if (gVar.gUser.CanViewMinPrice())
                {
                    sql += ", FORMAT(limit_price," + gVar.SysPara.PriceDP.ToString() + "," + gFun.GetMySQLLocale() + ") as limit_price_new ";
                    if (gVar.SysPara.EnabledDoubleUnits)
                    {
                        sql += ",if(enabled_double_units=0,null,FORMAT(limit_price_big_unit," + gVar.SysPara.PriceDP.ToString() + "," + gFun.GetMySQLLocale() + ")) as limit_price_lu ";
                    }
                    sql += ",1 as is_visible_limit_price ";
                }
                else
                {
                    sql += ",0 as is_visible_limit_price ";
                }

                // Tracked goods show their formatted minimum stock; untracked goods show the
                // literal 'N/A'.
                if (sysFun.CanUseInventoryAlert() && (gVar.SysPara.IsSubWarehouseAlert == false))
                {
                    sql += ",if(goods.track_inventory=1,";
                    sql += "FORMAT(min_stock," + gVar.SysPara.QtyDP.ToString() + "," + gFun.GetMySQLLocale() + ")";
                    sql += ",'N/A') as min_stock_new ";
                }

                // With multi-currency purchasing, the flag is 1 only when the goods' purchase
                // currency differs from the primary currency. STRCMP is nonzero when code and
                // symbol differ. A code of USD with symbol $ then reads "USD $", while equal
                // values give just the code and a space.
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    sql += ",if(currency_id_purchase=" + gVar.PrimaryCurrency.CurrencyID.ToString() + ",0,1) as is_visible_purchase_price_in_pri_currency " +
                           ",currency.currency_code as currency_code_purchase," +
                           "if(STRCMP(currency.currency_code,currency.currency_symbol), " +
                           "Concat(currency.currency_code, ' ',currency.currency_symbol),Concat(currency.currency_code, ' ')) as currency_code_and_symbol_purchase ";
                }
                else
                {
                    // Without multi-currency, every row gets the primary currency code and text as
                    // constants, so the same grid bindings still find these columns.
                    sql += ",0 as is_visible_purchase_price_in_pri_currency " +
                           "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_purchase " +
                           "," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol_purchase ";
                }
                sql += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as pri_currency_symbol " +
                       "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as pri_currency_code " +
                       "," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as pri_currency_code_and_symbol ";

                // The user's admin and edit flags are written into the SQL as numeric literals.
                // The CASE therefore gives the same has_right_edit value on every row of this
                // query.
                strSelect = ",(case when " + gVar.gUser.IsAdmin.ToString() + "=1 " +
                               " then 1 " +
                               " when " + gVar.gUser.GoodsEdit.ToString() + "=1 then 1 " +
                               " else 0 " +
                               " end) as has_right_edit";
                sql += strSelect;

                // has_right_inventory_alert is 1 only for editors when alerts are per
                // sub-warehouse. That is the opposite alert mode from the one that shows the
                // min-stock column.
                if ((gVar.gUser.IsAdmin == 1) || (gVar.gUser.GoodsEdit == 1))  // 20130819 modify
                {
                    if (sysFun.CanUseInventoryAlert() && (gVar.SysPara.IsSubWarehouseAlert == true))
                    {
                        sql += ",1 as  has_right_inventory_alert";
                    }
                    else
                    {
                        sql += ",0 as  has_right_inventory_alert";
                    }
                }
                else
                {
                    sql += ",0 as  has_right_inventory_alert";
                }

                if (sysFun.CanUseBarcode())
                {
                    if ((gVar.gUser.BarcodePrint == 1) || (gVar.gUser.IsAdmin == 1)) 
                    {
                        sql += ",1 as is_visible_print_barcode ";
                    }
                    else
                    {
                        sql += ",0 as is_visible_print_barcode ";
                    }
                }
                else
                {
                    sql += ",0 as is_visible_print_barcode ";
                }

                // For editors, each row offers only the opposite of its current state: enabled
                // goods get the disable action and disabled goods the enable action. Other users
                // get neither.
                if ((gVar.gUser.IsAdmin == 1) || (gVar.gUser.GoodsEdit == 1)) 
                {
                    sql += ",if (goods.is_valid = 1,0,1)  as is_visible_enabled_goods" +
                           ",if (goods.is_valid = 1,1,0)  as is_visible_disabled_goods";
                }
                else
                {
                    sql += ",0 as is_visible_enabled_goods" +
                           ",0 as is_visible_disabled_goods";
                }

                // is_dual_units_item is 1 only when the system and the goods both have double
                // units enabled.
                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    sql += ",if(enabled_double_units=1,1,0) as  is_dual_units_item";
                }
                else
                {
                    sql += " ,0 as  is_dual_units_item";
                }

                strSelect = ",(case when " + gVar.gUser.IsAdmin.ToString() + "=1 " +
                               " then 1 " +
                               " when " + gVar.gUser.GoodsDelete.ToString() + "=1 then 1 " +
                               " else 0 " +
                               " end) as has_right_delete ";

                sql += strSelect;

                // The from clause is kept in its own variable so the count query can reuse it,
                // together with strWhere, without the select list.
                strFromTable = " from goods " +
                               " left join goods_category on goods.category_id=goods_category.category_id ";
                strFromTable += " left join unit as tblsmall_unit on goods.small_unit_id=tblsmall_unit.unit_id " +
                                " left join unit as tblbig_unit on goods.big_unit_id=tblbig_unit.unit_id ";

                if (gVar.SysPara.EnabledBrand)
                {
                    strFromTable += " left join brand on goods.brand_id=brand.brand_id ";
                }

                if (gVar.SysPara.EnabledGoodsDetails)
                {
                    strFromTable += " left join goods_detail on goods.goods_id=goods_detail.goods_id ";
                }

                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    strFromTable += " left join currency on goods.currency_id_purchase=currency.row_id ";
                }
                sql += strFromTable;
                // The picture join is appended after strFromTable has been captured, so the count
                // query runs without goods_pic.
                sql += " left join goods_pic on goods_pic.goods_id=goods.goods_id";

                // Every query is limited to the current owner id. Keyword conditions come from
                // sysFun.GetWhereGoodsSearch and are appended only for non-blank input.
                strWhere = "  where goods.owner_id=" + gVar.gstrOwnerID;
                if (strKeywords.Length > 0)
                {
                    strWhere += sysFun.GetWhereGoodsSearch(strKeywords, gVar.SysPara.EnabledMultiProductPic);
                }
                // 20150210 add barcode for search

                if (cboStatus.SelectedIndex == 1) // Enabled
                {
                    // Status index 0 means all, 1 enabled and 2 disabled. strStatus becomes "1",
                    // "0" or null and is kept in mstrIsValidStatus for the stock and initial-data
                    // queries.
                    strWhere += " and goods.is_valid =1 ";
                    strStatus = "1";
                }
                else if (cboStatus.SelectedIndex == 2) // Disabled
                {
                    strWhere += " and goods.is_valid =0 ";
                    strStatus = "0"; // 20150211
                }
                else
                {
                    strStatus = null;
                }
                mstrIsValidStatus = strStatus;

                // The category filter applies only when a node below the root is selected.
                // GoodsClass.GetAllCategoryID supplies the selected node's subtree as the text
                // after "in", and an empty result adds no filter. The same text is kept for
                // UpdateInventoryOfCurPage.
                mstrAllCategoryID = null;
                if (mstrCurCategoryID != null && mintCurLevelID > 0)
                {
                    strAllCategoryID = await GoodsClass.GetAllCategoryID(mstrCurCategoryID, mintCurLevelID);
                    mstrAllCategoryID = strAllCategoryID;
                    if (strAllCategoryID.Length > 0)
                    {
                        strWhere += " and goods.category_id in " + strAllCategoryID;
                    }
                }

                sql += strWhere;

                // Ordering by goods code keeps row order stable between LIMIT windows, so moving
                // between pages neither repeats nor skips goods.
                strOrder = " order by goods.goods_code asc ";
                sql += strOrder;

                // Stored before the LIMIT is added, so BuildDataForPaging and the export can apply
                // their own window or none.
                mstrSqlWithoutLimit = sql;

                int startIndex = ((mintCurPage - 1) * mintPageSize);
                strSqlLimit = " limit " + startIndex.ToString() + "," + mintPageSize.ToString();
                sql = sql + strSqlLimit;

                mDataTableCurPageGoods = await MySqlUtil.GetDataTableAsync(sql);

                // The count runs only on request. Without it, mintTotal keeps its last value,
                // which also sets the page count in ShowGoodsForPaging.
                if (blnNeedGetTotalRec == true)
                {
                    string sqlTotalRec = "select count(distinct goods.goods_id) as total " + strFromTable + strWhere;
                    string strTotal = await MySqlUtil.GetSingleValueAsync(sqlTotalRec);
                    mintTotal = int.Parse(strTotal);
                }

                // Stock must be merged before ShowGoodsForPaging, because the big-unit text is
                // derived from inventory_qty_su.
                await UpdateInventoryOfCurPage();

                ShowGoodsForPaging(mDataTableCurPageGoods, mintCurPage);

                // Saves the warehouse choice only after the load gets this far, so InitCtrls
                // restores it next time.
                if (cboWarehouse.SelectedValue != null)
                {
                    sysFun.WriteIniByMsgIDAndUser((int)MsgId.Goods, "DEF_WAREHOUSE_ID_CBO", cboWarehouse.SelectedValue.ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Fetches base-unit stock for the goods on the current page only, using the same
        /// warehouse, category and status filters as the list. It then copies inventory_qty_su into
        /// the matching rows of mDataTableCurPageGoods by goods_id. The table is passed by ref, so
        /// the helper may replace the field's table reference.
        /// </summary>
        private async Task UpdateInventoryOfCurPage()
        {
            string strGoodsIDs = null;

            try
            {
                strGoodsIDs = sysFun.GetAllGoodsIDsInDataTable(mDataTableCurPageGoods, true);
                DataTable dt = await InventoryClass.GetInventoryQtyInBaseUnit(mstrWarehouseID, strGoodsIDs, null, null,
                                                                            null, null, mstrAllCategoryID, mstrIsValidStatus,
                                                                            "1", null, null);
                InventoryClass.UpdateFiledValueBetweenTwoDataTables(ref mDataTableCurPageGoods, dt, "goods_id",
                                                                    "inventory_qty_su", "inventory_qty_su",
                                                                    false, 2, true, null, null, false, 2);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Updates the totals and navigation, then formats the page rows and binds them. Pages are
        /// rounded up: 25 records with size 10 give 25 / 10 = 2, and the remainder 5 adds a page,
        /// so 3 pages. Zero records still give 1 page. intCurPage is clamped only locally, so
        /// mintCurPage itself is not changed here.
        /// </summary>
        private void ShowGoodsForPaging(DataTable dataTable, int intCurPage)
        {
            try
            {
                txtTotalRecords.Text = Convert.ToString(mintTotal);
                chkSelectAll.IsChecked = false;

                mintTotalPage = mintTotal / mintPageSize;

                if (mintTotal % mintPageSize > 0)
                {
                    mintTotalPage++;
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

                // Only one page hides all four buttons. On the first page only Next and Last
                // appear, on a middle page all four, and on the last page only First and Previous.
                if (mintTotalPage <= 1)
                {
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }
                else if (intCurPage == 1) // first page
                {
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;
                }
                else if ((intCurPage > 1) && (intCurPage < mintTotalPage)) // normal page
                {
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;
                }
                else // last page
                {
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }

                // Row processing runs only when rows exist. The created_datetime_new flag makes
                // date reformatting happen once per row, even when EnableGoods or a delete calls
                // this method again on the same table.
                if (mintTotal > 0 && dataTable != null && dataTable.Rows.Count > 0)
                {
                    int index, intBigUnitQty, intTrackInventory;
                    string strAlreadyGotBigUnitInventory;
                    string strQtySU;
                    decimal decSmallUnitQty = 0;
                    string strBigInventory = null;

                    for (index = 0; index < dataTable.Rows.Count; index++)
                    {
                        if (int.Parse(dataTable.Rows[index]["is_updated_created_time"].ToString()) == 0)
                        {
                            dataTable.Rows[index]["created_datetime_new"] = gFun.FoarmatDateTimeWithSysFormat(dataTable.Rows[index]["created_datetime_new"].ToString());
                            dataTable.Rows[index]["is_updated_created_time"] = 1;
                        }

                        // Builds the big-unit stock text for tracked double-unit goods, for
                        // example a conversion rate of 12 with 30 pcs in stock. 30 / 12 is
                        // truncated to 2, and 30 % 12 leaves 6, giving "2 box + 6pcs" with no
                        // space before the small unit name. A stock of 24 leaves no remainder and
                        // gives "2 box".
                        if (gVar.SysPara.EnabledDoubleUnits)
                        {
                            intTrackInventory = int.Parse(dataTable.Rows[index]["track_inventory"].ToString());
                            if ((int.Parse(dataTable.Rows[index]["enabled_double_units"].ToString()) == 1) && (intTrackInventory == 1))
                            {
                                strAlreadyGotBigUnitInventory = dataTable.Rows[index]["already_got_inventory_big_unit"].ToString();
                                if (int.Parse(strAlreadyGotBigUnitInventory) == 0)
                                {
                                    strBigInventory = null;
                                    decimal conversionRate = gFun.MyRound(decimal.Parse(dataTable.Rows[index]["unit_conversion_rate"].ToString()), gVar.SysPara.ConversationRateDP);
                                    // A rate that rounds to zero skips the division.
                                    // strBigInventory stays null, and null is stored with the row
                                    // marked as done.
                                    if (conversionRate != decimal.Zero)
                                    {
                                        strQtySU = dataTable.Rows[index]["inventory_qty_su"].ToString();
                                        // Empty stock text skips the row before its done flag is
                                        // set, so a later call tries again once stock is filled.
                                        if (string.IsNullOrWhiteSpace(strQtySU)) // 20150717 prevent runtime error convert Int32 because empty
                                        {
                                            continue;
                                        }
                                        decimal decQtySU = gFun.MyRound(decimal.Parse(strQtySU), gVar.SysPara.QtyDP);
                                        intBigUnitQty = (int)(decQtySU / conversionRate);
                                        decSmallUnitQty = decQtySU % conversionRate;
                                        if (decSmallUnitQty != decimal.Zero)
                                        {
                                            strBigInventory = intBigUnitQty.ToString() + " " +
                                                              dataTable.Rows[index]["big_unit_name"].ToString() +
                                                              " + " +
                                                              gFun.MyRound(decSmallUnitQty, gVar.SysPara.QtyDP).ToString() +
                                                              dataTable.Rows[index]["small_unit_name"].ToString();
                                        }
                                        else
                                        {
                                            strBigInventory = intBigUnitQty.ToString() + " " + dataTable.Rows[index]["big_unit_name"].ToString();
                                        }
                                    }

                                    dataTable.Rows[index]["inventory_big_unit"] = strBigInventory;
                                    dataTable.Rows[index]["already_got_inventory_big_unit"] = 1;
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
                // The grid is bound in finally, so rows already processed still appear after an
                // exception. A null table clears the grid.
                if (dataTable != null)
                {
                    grd.ItemsSource = dataTable.DefaultView;
                }
                else
                {
                    grd.ItemsSource = null;
                }
            }
        }

        /// <summary>
        /// Walks up the visual tree from source until it reaches an element whose runtime type is
        /// exactly T, not a subclass. Returns null when no ancestor matches.
        /// </summary>
        private static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            while (source != null && source.GetType() != typeof(T))
            {
                source = System.Windows.Media.VisualTreeHelper.GetParent(source);
            }
            return source;
        }

        /// <summary>
        /// Reads the selected node's header row and splits id_level_issys into the category id and
        /// the level. For example, "12-2-0" gives id "12" and level 2. The parent's value is stored
        /// for the edit menu, and the list is reloaded from page 1. All fields are set before the
        /// first await, so a caller that selects a node can read them as soon as IsSelected
        /// returns.
        /// </summary>
        private async void trvCategory_Selected(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                TreeViewItem tviCur = e.OriginalSource as TreeViewItem;
                DataRowView drvCur = tviCur.Header as DataRowView;

                mstrSelectedCategoryName = drvCur["category_name"].ToString();
                mstrSelectedIDLevelSysFlag = drvCur["id_level_issys"].ToString();
                mstrCurCategoryID = gFun.SeparateStr(mstrSelectedIDLevelSysFlag, 0, '-');
                mintCurLevelID = int.Parse(gFun.SeparateStr(mstrSelectedIDLevelSysFlag, 1, '-'));

                // The root node has no parent TreeViewItem, so the parent flag becomes null there.
                TreeViewItem tviParent = gFun.GetParentTreeViewItem(tviCur);
                if (tviParent != null)
                {
                    DataRowView drvParent = tviParent.Header as DataRowView;
                    mstrParentIDLevelSysFlag = drvParent["id_level_issys"].ToString();
                }
                else
                {
                    mstrParentIDLevelSysFlag = null;
                }

                await RefreshDatagrid();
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
        /// The image Tag holds the goods id, which is passed as the tab argument for the edit
        /// screen.
        /// </summary>
        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
                mainWindow.OpenTab(sender, e, (int)MsgId.EditGoods, -1, ((Image)sender).Tag.ToString(), null, null, null, null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// At or past the last page the handler only clamps the page number and skips the query.
        /// Otherwise it advances one page and fetches that window.
        /// </summary>
        private async void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                ((Button)sender).IsEnabled = false;

                if (mintCurPage >= mintTotalPage)
                {
                    mintCurPage = mintTotalPage;
                }
                else
                {
                    mintCurPage++;
                    await BuildDataForPaging(mintCurPage);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                ((Button)sender).IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Ignored during initialization and before any page exists. The new size restarts at page
        /// 1 using the stored SQL, so the filter and mintTotal are unchanged. A null selection
        /// falls back to EnumColumn.PageSize and is not saved to the INI.
        /// </summary>
        private async void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnIsFirstTimeLoading == false && mDataTableCurPageGoods != null)
            {
                mintCurPage = 1;
                if (cboPageSize.SelectedValue == null)
                {
                    mintPageSize = ((int)EnumColumn.PageSize);
                }
                else
                {
                    mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                    sysFun.WriteIniByMsgIDAndUser((int)MsgId.Goods, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
                }
                await BuildDataForPaging(mintCurPage);
            }
        }

        /// <summary>
        /// Selecting the root container raises the tree's selection handler. That handler fills the
        /// selected-category fields and reloads the list for every category.
        /// </summary>
        private void SelectFirstTreeViewItem()
        {
            try
            {
                TreeViewItem itemRoot = trvCategory.ItemContainerGenerator.ContainerFromItem(trvCategory.Items[0]) as TreeViewItem;
                if (itemRoot != null)
                {
                    itemRoot.IsSelected = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Fetches one LIMIT window of mstrSqlWithoutLimit, so page moves keep the filter of the
        /// last search even if the inputs have been edited since. Checks are cleared because the
        /// rows are replaced. Stock is filled before formatting, and the total count is not queried
        /// again.
        /// </summary>
        private async Task BuildDataForPaging(int intCurPage)
        {
            try
            {
                chkSelectAll.IsChecked = false;
                txtTotalChecked.Text = "0";

                string strSqlLimit;
                int startIndex = ((intCurPage - 1) * mintPageSize);
                strSqlLimit = " limit " + startIndex.ToString() + "," + mintPageSize.ToString();

                mDataTableCurPageGoods = await MySqlUtil.GetDataTableAsync(mstrSqlWithoutLimit + strSqlLimit);

                await UpdateInventoryOfCurPage();
                ShowGoodsForPaging(mDataTableCurPageGoods, mintCurPage);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                ((Button)sender).IsEnabled = false;

                // Jumping to page 1 or to the last page always queries, even when that page is
                // already shown.
                mintCurPage = 1;
                await BuildDataForPaging(mintCurPage);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                ((Button)sender).IsEnabled = true;
            }
        }

        private async void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                ((Button)sender).IsEnabled = false;

                mintCurPage = mintTotalPage;
                await BuildDataForPaging(mintCurPage);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                ((Button)sender).IsEnabled = true;
            }
        }

        /// <summary>
        /// Numbers rows across pages. Row index 0 on page 3 with size 10 gets 0 + 1 + 20 = 21.
        /// </summary>
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Set row header to sequence number
            e.Row.Header = e.Row.GetIndex() + 1 + ((mintCurPage - 1) * mintPageSize);
        }

        /// <summary>
        /// Stops when sysFun.IsOverRestrictedQtyOfGoods reports that one more goods item exceeds
        /// the limit. Otherwise it opens the add tab with the selected category id, name and level,
        /// which are null, null and "-1" when no node has been selected.
        /// </summary>
        private async void btnAddNewGoods_Click(object sender, RoutedEventArgs e)
        {
            if (await sysFun.IsOverRestrictedQtyOfGoods(1, true))
            {
                return;
            }
            MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
            // Tag = Categories
            mainWindow.OpenTab(sender, e, (int)MsgId.AddGoods, 1, mstrCurCategoryID, mstrSelectedCategoryName,
                                mintCurLevelID.ToString(), null, null, null);
        }

        /// <summary>
        /// Enter raises the search button's Click event, so it follows the same path as a mouse
        /// click, including disabling the button.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSearchGoods.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// The goods refresh flag is cleared before the import dialog opens, so only changes made
        /// by the dialog cause a reload afterward. The quota check returns early inside try, so
        /// finally still resets the cursor.
        /// </summary>
        private async void btnImportGoods_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                if (await sysFun.IsOverRestrictedQtyOfGoods(1, true))
                {
                    return;
                }

                gVar.NeedRefreshGoods_Goods = false;

                var oWindow = new GoodsImportWindow();
                oWindow.Owner = (MainWindow)Window.GetWindow(this);
                oWindow.ShowDialog();

                if (gVar.NeedRefreshCategory_Goods)
                {
                    await LoadCategory(true);
                }
                if (gVar.NeedRefreshGoods_Goods)
                {
                    await RefreshDatagrid();
                }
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
        /// Same flag pattern as import. Only the tree is reloaded after the category dialog, and
        /// the goods list is left as is.
        /// </summary>
        private async void btnGoodsCategorySettings_Click(object sender, RoutedEventArgs e)
        {
            gVar.NeedRefreshCategory_Goods = false;
            GoodsCategoryWindow oWindow = new GoodsCategoryWindow();
            oWindow.Owner = (MainWindow)Window.GetWindow(this);
            await oWindow.InitAsync((int)MsgId.Goods);
            oWindow.ShowDialog();
            if (gVar.NeedRefreshCategory_Goods)
            {
                await LoadCategory(true);
            }
        }

        /// <summary>
        /// Opens the read-only goods tab for the id held in the image Tag.
        /// </summary>
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
                mainWindow.OpenTab(sender, e, (int)MsgId.ViewGoods, -1, ((Image)sender).Tag.ToString(), null, null, null, null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the initial-data dialog for the goods id in the Tag, returning early when the Tag
        /// is empty. A reload passes false because editing initial data does not change how many
        /// goods match, so the count query is skipped.
        /// </summary>
        private async void imgInitialData_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strID = ((Image)sender).Tag.ToString();
                if (strID == null || strID.Length <= 0)
                {
                    return;
                }

                gVar.NeedRefreshGoods_Goods = false;
                GoodsInitialWindow oWindow = new GoodsInitialWindow();
                oWindow.Owner = (MainWindow)Window.GetWindow(this);
                await oWindow.InitAsync(strID);
                oWindow.ShowDialog();

                if (gVar.NeedRefreshGoods_Goods)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    await RefreshDatagrid(false);
                }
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
        /// Splits the "id-flag" tag built in SQL. With multiple pictures enabled, the multi-picture
        /// viewer always opens. Otherwise flag 1 opens the big picture viewer, and flag 0 opens the
        /// upload dialog only for editors; others get nothing. After viewing a single picture, only
        /// editors trigger a reload.
        /// </summary>
        private async void imgPic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strId_Tag = ((Image)sender).Tag.ToString();
                string strCurID;
                string strTag;
                strCurID = gFun.SeparateStr(strId_Tag, 0, '-');
                strTag = gFun.SeparateStr(strId_Tag, 1, '-');

                if (gVar.SysPara.EnabledMultiProductPic)
                {
                    var oWindow = new ShowBigPicMultiPics();
                    oWindow.Owner = (MainWindow)Window.GetWindow(this);
                    await oWindow.InitAsync(strCurID);
                    oWindow.ShowDialog();
                    if (gVar.NeedRefreshGoods_Goods)
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                        await RefreshDatagrid(false);
                    }
                }
                else
                {
                    if (int.Parse(strTag) == 1)
                    {
                        // View Big Picture
                        var oWindow = new ShowBigPic();
                        oWindow.Owner = (MainWindow)Window.GetWindow(this);
                        await oWindow.InitAsync(strCurID);
                        oWindow.ShowDialog();
                        if ((gVar.gUser.GoodsEdit == 1 || gVar.gUser.IsAdmin == 1) && gVar.NeedRefreshGoods_Goods)
                        {
                            Mouse.OverrideCursor = Cursors.Wait;
                            await RefreshDatagrid(false);
                        }
                    }
                    else
                    {
                        // Edit Picture
                        if (gVar.gUser.GoodsEdit == 1 || gVar.gUser.IsAdmin == 1)
                        {
                            var oWindow = new UploadPicsWindow();
                            oWindow.Owner = (MainWindow)Window.GetWindow(this);
                            await oWindow.InitAsync(strCurID, null);
                            oWindow.ShowDialog();
                            if (gVar.NeedRefreshGoods_Goods)
                            {
                                Mouse.OverrideCursor = Cursors.Wait;
                                await RefreshDatagrid(false);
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
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Returns true for administrators and users with the goods edit right, and false
        /// otherwise.
        /// </summary>
        private bool HasRightModify(string strId, bool blnShowMsg = true)
        {
            bool blnRight = false;
            try
            {
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.GoodsEdit == 1)
                {
                    blnRight = true;
                }
                else
                {
                    blnRight = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnRight;
        }

        /// <summary>
        /// Uses the id kept by grd_SelectionChanged and does nothing when no row is selected. Users
        /// who may modify get the edit tab, and others get the view tab.
        /// </summary>
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mstrGoodsID == null)
                {
                    return;
                }

                Mouse.OverrideCursor = Cursors.Wait;
                var mainWindow = (MainWindow)Window.GetWindow(this);

                if (HasRightModify(mstrGoodsID, false)) // Edit
                {
                    mainWindow.OpenTab(sender, e, (int)MsgId.EditGoods, 2, mstrGoodsID, null, null, null, null, null);
                }
                else // View Details Without Modify
                {
                    mainWindow.OpenTab(sender, e, (int)MsgId.ViewGoods, 3, mstrGoodsID, null, null, null, null, null);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Both images read the goods id from their Tag. Enabling runs at once, while the disable
        /// button elsewhere asks for confirmation first.
        /// </summary>
        private async void imgEnabled_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strGoodsID = ((Image)sender).Tag.ToString();
                await EnableGoods(strGoodsID, 1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void imgDisabled_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strGoodsID = ((Image)sender).Tag.ToString();
                await EnableGoods(strGoodsID, 0);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Writes is_valid to the database, then patches the current page instead of querying
        /// again. Under the "all" filter the row's status text and color are rewritten. Under the
        /// enabled or disabled filter the row is removed once it no longer matches. Any
        /// non-negative affected count is treated as success, and mintTotal is not adjusted.
        /// </summary>
        private async Task EnableGoods(string strGoodsID, int intIsEnable)
        {
            int index;
            string strValue;
            string strColor;
            try
            {
                string sql = "update goods set is_valid=" + intIsEnable.ToString() + " where goods_id=" + strGoodsID;
                if (await MySqlUtil.ExecuteNonQueryAsync(sql) >= 0)
                {
                    for (index = 0; index < mDataTableCurPageGoods.Rows.Count; index++)
                    {
                        if (mDataTableCurPageGoods.Rows[index]["goods_id"].ToString().Equals(strGoodsID))
                        {
                            // The texts and colors written here match the values the SQL computes
                            // for goods_status_note and status_color, so patched and freshly
                            // loaded rows look the same.
                            if (cboStatus.SelectedIndex == 0) // All
                            {
                                mDataTableCurPageGoods.Rows[index]["is_valid"] = intIsEnable.ToString();

                                if (intIsEnable == 1)
                                {
                                    strValue = gFun.ReadTextFromLanguage("10059");
                                    strColor = "Black";
                                }
                                else
                                {
                                    strValue = gFun.ReadTextFromLanguage("10060");
                                    strColor = "Red";
                                }
                                mDataTableCurPageGoods.Rows[index]["goods_status_note"] = strValue;
                                mDataTableCurPageGoods.Rows[index]["status_color"] = strColor;
                            }
                            else if (cboStatus.SelectedIndex == 1) // Enabled
                            {
                                if (intIsEnable == 0)
                                {
                                    // RemoveAt shifts later rows, but the loop ends with break
                                    // right after the redisplay, so no row is skipped.
                                    mDataTableCurPageGoods.Rows.RemoveAt(index);
                                }
                            }
                            else // Disabled
                            {
                                if (intIsEnable == 1)
                                {
                                    mDataTableCurPageGoods.Rows.RemoveAt(index);
                                }
                            }

                            ShowGoodsForPaging(mDataTableCurPageGoods, mintCurPage);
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

        /// <summary>
        /// Scans only the current page table and returns an empty string when the id is not on this
        /// page.
        /// </summary>
        private string GetGoodsCodeByGoodsID(string strGoodsID)
        {
            int index;
            string strRtn = "";
            try
            {
                for (index = 0; index < mDataTableCurPageGoods.Rows.Count; index++)
                {
                    if (mDataTableCurPageGoods.Rows[index]["goods_id"].ToString().Equals(strGoodsID))
                    {
                        strRtn = mDataTableCurPageGoods.Rows[index]["goods_code"].ToString();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strRtn;
        }

        /// <summary>
        /// After initialization, any status change reloads from page 1 with a new count. The new
        /// is_valid filter is applied in LoadGoodsFromDB.
        /// </summary>
        private async void cboStatus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (!mblnIsFirstTimeLoading)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    await RefreshDatagrid();
                }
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
        /// The category toolbar images forward to the context menu items, so the
        /// permission-controlled add, delete and edit logic exists only in the menu handlers.
        /// </summary>
        private void imgAddCategory_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mnuitemAddCategory.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        }

        private void imgDeleteCategory_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mnuitemDeleteCategory.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        }

        private void imgEditCategory_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mnuitemEditCategory.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        }

        /// <summary>
        /// With no node selected, the first node is selected, and its handler fills
        /// mstrSelectedIDLevelSysFlag before it returns, so the split below has data. Adding is
        /// refused under a system node at level 1, and under any node at level 4 or deeper. After a
        /// change the tree is reloaded and the parent node is selected again, which also reloads
        /// the list.
        /// </summary>
        private async void mnuitemAddCategory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mstrSelectedIDLevelSysFlag == null)
                {
                    SelectFirstTreeViewItem();
                }

                string strId = gFun.SeparateStr(mstrSelectedIDLevelSysFlag, 0, '-');
                string strLevel = gFun.SeparateStr(mstrSelectedIDLevelSysFlag, 1, '-');
                string strIsSys = gFun.SeparateStr(mstrSelectedIDLevelSysFlag, 2, '-');

                if (int.Parse(strIsSys) == 1 && int.Parse(strLevel) == 1)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30059")); // Sorry, you can not add product category in this level!
                    return;
                }

                if (int.Parse(strLevel) >= 4)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30047")); // Sorry, you can not add category under this level!
                    return;
                }

                CategoryEditWindow oWindow = new CategoryEditWindow();
                oWindow.InitAsync((int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD, strId, mstrSelectedCategoryName, strLevel, null, null);
                oWindow.Owner = (MainWindow)Window.GetWindow(this);
                oWindow.ShowDialog();

                if (gVar.NeedRefreshCategory_Goods)
                {
                    await LoadCategory(true);
                    SelectTreeViewByID(strId);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Editing needs a selected node and is refused for the root (level 0) and for system
        /// nodes. The dialog gets the parent's id and level, taken from the parent flag string kept
        /// at selection time, along with the node's own id and name. After a change the edited node
        /// is selected again.
        /// </summary>
        private async void mnuitemEditCategory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mstrSelectedIDLevelSysFlag == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("10686")); // no selected category for edit!
                    return;
                }

                string strSelectedID = gFun.SeparateStr(mstrSelectedIDLevelSysFlag, 0, '-');
                string strLevel = gFun.SeparateStr(mstrSelectedIDLevelSysFlag, 1, '-');
                string strIsSys = gFun.SeparateStr(mstrSelectedIDLevelSysFlag, 2, '-');

                if (int.Parse(strLevel) == 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30036")); // can not edit root node!
                    return;
                }

                if (int.Parse(strIsSys) == 1)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30045")); // can not edit system default node!
                    return;
                }

                string strParentID = gFun.SeparateStr(mstrParentIDLevelSysFlag, 0, '-');
                string strParentLevelID = gFun.SeparateStr(mstrParentIDLevelSysFlag, 1, '-');
                CategoryEditWindow oWindow = new CategoryEditWindow();
                oWindow.InitAsync((int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT, strParentID, null, strParentLevelID, strSelectedID, mstrSelectedCategoryName);
                oWindow.Owner = (MainWindow)Window.GetWindow(this);
                oWindow.ShowDialog();

                if (gVar.NeedRefreshCategory_Goods)
                {
                    await LoadCategory(true);
                    SelectTreeViewByID(strSelectedID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnAddCategory_Click(object sender, RoutedEventArgs e)
        {
            mnuitemAddCategory.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        }

        /// <summary>
        /// Deletion works on the whole subtree returned by GoodsClass.GetAllCategoryID. It is
        /// refused for the root, for system nodes, and when any goods row still uses a category in
        /// that subtree. After confirmation, every category in the subtree is deleted in one
        /// statement, then the tree and the list from page 1 are reloaded.
        /// </summary>
        private async void mnuitemDeleteCategory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mstrSelectedIDLevelSysFlag == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("10687")); // no selected category for delete!
                    return;
                }

                string strId = gFun.SeparateStr(mstrSelectedIDLevelSysFlag, 0, '-');
                string strLevel = gFun.SeparateStr(mstrSelectedIDLevelSysFlag, 1, '-');
                string strIsSys = gFun.SeparateStr(mstrSelectedIDLevelSysFlag, 2, '-');
                int intLevel = int.Parse(strLevel);

                if (intLevel == 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30037")); // can not delete root node!
                    return;
                }

                if (int.Parse(strIsSys) == 1)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30046")); // can not delete system default node!
                    return;
                }

                string strAllCategoryID = await GoodsClass.GetAllCategoryID(strId, intLevel);
                string sql = "select owner_id from goods where category_id in " + strAllCategoryID + " limit 0,1";
                if (await MySqlUtil.ExistsAsync(sql))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30060")); // sorry, there still have good in category!
                    return;
                }

                if (MessageBox.Show(gFun.ReadTextFromLanguage("30020") + "\n" + mstrSelectedCategoryName, "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    sql = "delete from  goods_category where category_id in " + strAllCategoryID;
                    if (await MySqlUtil.ExecuteNonQueryAsync(sql) > 0)
                    {
                        gVar.NeedRefreshCategory_Goods = false;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30018")); // delete successful!
                        await LoadCategory(true);
                        await RefreshDatagrid(true);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// For a DataTable source the selected item is a DataRowView, so goods_id is read from its
        /// underlying row. A cleared selection resets the id to null.
        /// </summary>
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (grd.SelectedItem != null) // For DataTable, SelectedItem is DataRowView
                {
                    DataRowView drv = (DataRowView)grd.SelectedItem;
                    mstrGoodsID = drv.Row["goods_id"].ToString();
                }
                else
                {
                    mstrGoodsID = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Recounts by scanning is_checked on every checkbox change instead of keeping a running
        /// total, so the counter always matches the table.
        /// </summary>
        private void chkSelect_Checked(object sender, RoutedEventArgs e)
        {
            txtTotalChecked.Text = GetTotalChecked().ToString();
        }

        private void chkSelect_Unchecked(object sender, RoutedEventArgs e)
        {
            txtTotalChecked.Text = GetTotalChecked().ToString();
        }

        /// <summary>
        /// Opens the per-goods inventory alert dialog for the id in the Tag. No reload follows,
        /// since the list does not change.
        /// </summary>
        private async void imgInventoryAlert_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strID = ((Image)sender).Tag.ToString();
                if (strID == null || strID.Length <= 0)
                {
                    return;
                }

                var oWindow = new InventoryAlertEditWindow();
                oWindow.Owner = (MainWindow)Window.GetWindow(this);
                await oWindow.InitAsync(strID);
                oWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Writes 1 or 0 to is_checked on every row of the current page only; other pages keep no
        /// check state. The counter is set straight to the row count or 0.
        /// </summary>
        private void CheckAll(bool blnIsCheck)
        {
            try
            {
                int index;
                int intValue;
                int intTotal;

                if (blnIsCheck)
                {
                    intValue = 1;
                    intTotal = mDataTableCurPageGoods.Rows.Count;
                }
                else
                {
                    intValue = 0;
                    intTotal = 0;
                }

                for (index = 0; index < mDataTableCurPageGoods.Rows.Count; index++)
                {
                    mDataTableCurPageGoods.Rows[index]["is_checked"] = intValue;
                }

                txtTotalChecked.Text = intTotal.ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Counts rows on the current page whose is_checked parses to 1.
        /// </summary>
        private int GetTotalChecked()
        {
            int i;
            int intTotalChecked = 0;
            try
            {
                for (i = 0; i < mDataTableCurPageGoods.Rows.Count; i++)
                {
                    if (int.Parse(mDataTableCurPageGoods.Rows[i]["is_checked"].ToString()) == 1)
                    {
                        intTotalChecked += 1;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return intTotalChecked;
        }

        /// <summary>
        /// Used before batch barcode printing. The first checked row without a barcode stops the
        /// check with a message naming its goods code. If no row is checked at all, it fails with
        /// the "no selected items" message.
        /// </summary>
        private bool IsValidBarcode()
        {
            int i;
            int intTotalRecord = 0;
            bool isValid = false;

            try
            {
                for (i = 0; i < mDataTableCurPageGoods.Rows.Count; i++)
                {
                    if (int.Parse(mDataTableCurPageGoods.Rows[i]["is_checked"].ToString()) == 1)
                    {
                        intTotalRecord += 1;
                        if (mDataTableCurPageGoods.Rows[i]["barcode"].ToString().Length <= 0)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11654") + // Barcode error!
                                            "\n" + gFun.ReadTextFromLanguage("30213") + mDataTableCurPageGoods.Rows[i]["goods_code"].ToString());
                            return false;
                        }
                    }
                }

                if (intTotalRecord == 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11087")); // sorry, no selected items! 
                    return false;
                }
                else
                {
                    isValid = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return isValid;
        }

        /// <summary>
        /// Batch delete of the checked rows on this page after confirmation. sysFun.GetUsedGoodsIds
        /// is asked once for all checked ids, and only ids not in its result are deleted. For
        /// example, 5 checked with 2 in use deletes 3, then the list reloads from page 1 and the
        /// message reports 3 deleted and 2 in use.
        /// </summary>
        private async void btnDeleteInBatch_Click(object sender, RoutedEventArgs e)
        {
            int i;
            int intTotalDel = 0;
            int intTotalChecked = 0;
            int intTotalGoodsUsed = 0;
            string strGoodsID;
            string strGoodsIDs = "";
            string strDeletableIds = "";
            string strToggle = "";

            try
            {
                intTotalChecked = GetTotalChecked();
                if (intTotalChecked <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11087")); // sorry, no selected items!
                    return;
                }

                if (MessageBox.Show(gFun.ReadTextFromLanguage("11088") + // Are you sure?
                                    "\n" + gFun.ReadTextFromLanguage("10160") + intTotalChecked.ToString(),
                                    gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Mouse.OverrideCursor = Cursors.Wait;

                    List<string> allIds = new List<string>();
                    for (i = 0; i < mDataTableCurPageGoods.Rows.Count; i++)
                    {
                        if (int.Parse(mDataTableCurPageGoods.Rows[i]["is_checked"].ToString()) == 1)
                        {
                            strGoodsID = mDataTableCurPageGoods.Rows[i]["goods_id"].ToString();
                            if (strGoodsIDs.Length > 0)
                            {
                                strGoodsIDs += ",";
                            }
                            strGoodsIDs += strGoodsID;
                            allIds.Add(strGoodsID);
                        }
                    }

                    // Reached only if no checked row yields an id, even though GetTotalChecked
                    // counted some.
                    if (strGoodsIDs.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11089")); // sorry no item of valid can be deleted!
                        return;
                    }

                    // Check once for all goods
                    var usedGoodsIds = await sysFun.GetUsedGoodsIds(strGoodsIDs, null);
                    intTotalGoodsUsed = usedGoodsIds.Count;

                    // Filter deletable IDs
                    List<string> deletableIds = new List<string>();
                    foreach (string goodsId in allIds)
                    {
                        if (!usedGoodsIds.Contains(goodsId))
                        {
                            deletableIds.Add(goodsId);
                        }
                    }

                    // Build comma-separated string for deletable IDs
                    foreach (string id in deletableIds)
                    {
                        if (strDeletableIds.Length > 0)
                        {
                            strDeletableIds += ",";
                        }
                        strDeletableIds += id;
                    }

                    // When every checked goods item is in use, nothing is deleted and the "none
                    // can be deleted" message is shown.
                    if (strDeletableIds.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11089")); // sorry no item of valid can be deleted!
                        return;
                    }

                    // The reload and the report happen only when DeleteClass.DeleteGoods reports
                    // success.
                    if (await DeleteClass.DeleteGoods(strDeletableIds))
                    {
                        await RefreshDatagrid();

                        intTotalDel = deletableIds.Count;
                        strToggle = gFun.ReadTextFromLanguage("11090") + intTotalDel.ToString();
                        if (intTotalGoodsUsed > 0)
                        {
                            strToggle += "\n" + gFun.ReadTextFromLanguage("11091") + intTotalGoodsUsed.ToString();
                        }
                        MessageBox.Show(strToggle);
                    }
                }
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
        /// Select-all toggles write through CheckAll to every row on the current page.
        /// </summary>
        private void chkSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            CheckAll(true);
        }

        private void chkSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckAll(false);
        }

        /// <summary>
        /// Closes the shared small tooltip when the pointer leaves the grid.
        /// </summary>
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Clone copies only the schema. Checked rows are then copied value by value into new rows,
        /// so the print window gets a separate table. A failure returns whatever rows were copied
        /// before it.
        /// </summary>
        private DataTable GetDataTableOfSelectedGoods()
        {
            int i;
            DataTable oDataTable = null;
            try
            {
                oDataTable = mDataTableCurPageGoods.Clone();

                for (i = 0; i < mDataTableCurPageGoods.Rows.Count; i++)
                {
                    if (int.Parse(mDataTableCurPageGoods.Rows[i]["is_checked"].ToString()) == 1)
                    {
                        DataRow newRow = oDataTable.NewRow();
                        newRow.ItemArray = mDataTableCurPageGoods.Rows[i].ItemArray;
                        oDataTable.Rows.Add(newRow);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return oDataTable;
        }

        /// <summary>
        /// Builds a one-row table for the goods whose id matches as an integer. It returns null,
        /// after a message, when that goods item has no barcode, so callers stop. It returns an
        /// empty table when the id is not on the current page.
        /// </summary>
        private DataTable GetDataTableForPrintOneBarcode(string strCurGoodsID)
        {
            int i;
            DataTable oDataTable = null;
            try
            {
                oDataTable = mDataTableCurPageGoods.Clone();
                for (i = 0; i < mDataTableCurPageGoods.Rows.Count; i++)
                {
                    if (int.Parse(mDataTableCurPageGoods.Rows[i]["goods_id"].ToString()) == Int32.Parse(strCurGoodsID))
                    {
                        if (mDataTableCurPageGoods.Rows[i]["barcode"].ToString().Length <= 0)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11657") + // The barcode is empty, can't print barcode!  
                                            "\n" + gFun.ReadTextFromLanguage("30213") + mDataTableCurPageGoods.Rows[i]["goods_code"].ToString());
                            return null;
                        }

                        var newRow = oDataTable.NewRow();
                        newRow.ItemArray = mDataTableCurPageGoods.Rows[i].ItemArray;
                        oDataTable.Rows.Add(newRow);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return oDataTable;
        }

        /// <summary>
        /// The barcode check runs first, so the print window only ever receives checked rows that
        /// all have barcodes. The second argument is true here and false in the single-goods print
        /// handler.
        /// </summary>
        private void btnPrintBarcodeInBatch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsValidBarcode())
                {
                    return;
                }

                DataTable dt = GetDataTableOfSelectedGoods();
                BarcodePrint oWindow = new BarcodePrint();
                oWindow.Owner = (MainWindow)Window.GetWindow(this);
                oWindow.ReceiverData(dt, true);
                oWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Button variant of the initial-data image handler: same flag reset, same dialog, and a
        /// reload without a count query.
        /// </summary>
        private async void btnInitialData_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strID = ((Button)sender).Tag.ToString();
                if (strID == null || strID.Length <= 0)
                {
                    return;
                }

                gVar.NeedRefreshGoods_Goods = false;
                GoodsInitialWindow oWindow = new GoodsInitialWindow();
                oWindow.Owner = (MainWindow)Window.GetWindow(this);
                await oWindow.InitAsync(strID);
                oWindow.ShowDialog();

                if (gVar.NeedRefreshGoods_Goods)
                {
                    await RefreshDatagrid(false);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Button variant of imgInventoryAlert_MouseLeftButtonDown.
        /// </summary>
        private async void InventoryAlert_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strID = ((Button)sender).Tag.ToString();
                if (strID == null || strID.Length <= 0)
                {
                    return;
                }

                var oWindow = new InventoryAlertEditWindow();
                oWindow.Owner = (MainWindow)Window.GetWindow(this);
                await oWindow.InitAsync(strID);
                oWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the location dialog for the goods id in the button Tag.
        /// </summary>
        private async void btnGoodsLocation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var oWindow = new GoodsLocationWindow();
                oWindow.Owner = (MainWindow)Window.GetWindow(this);
                await oWindow.InitAsync(((Button)sender).Tag.ToString());
                oWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Enabling needs no confirmation. Disabling first asks with the goods code looked up on
        /// the current page.
        /// </summary>
        private async void btnEnabledGoods_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strGoodsID = ((Button)sender).Tag.ToString();
                await EnableGoods(strGoodsID, 1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void btnDiabledGoods_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strGoodsID = ((Button)sender).Tag.ToString();
                string strGoodsCode = GetGoodsCodeByGoodsID(strGoodsID);

                if (MessageBox.Show(gFun.ReadTextFromLanguage("11656") + // disable goods confirmation
                                   "\n" + gFun.ReadTextFromLanguage("21500") + strGoodsCode, "", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    return;
                }

                await EnableGoods(strGoodsID, 0);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Prints one goods barcode. It does nothing when GetDataTableForPrintOneBarcode returns
        /// null for a missing barcode.
        /// </summary>
        private void btnPrintBarcode_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strCurGoodsID = ((Button)sender).Tag.ToString();
                DataTable dt = GetDataTableForPrintOneBarcode(strCurGoodsID);
                if (dt == null)
                {
                    return;
                }

                BarcodePrint oWindow = new BarcodePrint();
                oWindow.Owner = (MainWindow)Window.GetWindow(this);
                oWindow.ReceiverData(dt, false);
                oWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds the same one-row table and passes fixed layout and paper type values, plus a
        /// cancel flag passed by ref, to ExcelHelper.PrintBarcode. The button is disabled for the
        /// duration.
        /// </summary>
        private void btnPreviewBarcode_Click(object sender, RoutedEventArgs e)
        {
            int intBarcodeLayoutType = 212;
            int intBarcodePaperType = 2;
            string strCurGoodsID;
            bool blnIsCancelledPrinting = false;
            try
            {
                ((Button)sender).IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;
                strCurGoodsID = ((Button)sender).Tag.ToString();
                DataTable dt = GetDataTableForPrintOneBarcode(strCurGoodsID);
                if (dt == null)
                    return;

                ExcelHelper.PrintBarcode(intBarcodeLayoutType, intBarcodePaperType, dt, ref blnIsCancelledPrinting, 1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                ((Button)sender).IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Opens the inventory details tab for one goods item. When no warehouse is selected,
        /// EnumStatus.ALL is passed instead.
        /// </summary>
        private void ShowDetail(object sender, RoutedEventArgs e, string strGoodsID)
        {
            string strWarehouseID = null;
            try
            {
                if (cboWarehouse.SelectedValue == null)
                {
                    strWarehouseID = ((int)EnumStatus.ALL).ToString();
                }
                else
                {
                    strWarehouseID = cboWarehouse.SelectedValue.ToString();
                }

                MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
                mainWindow.OpenTab(sender, e, (int)MsgId.InventoryDetails, -1, strGoodsID, null, null, strWarehouseID, null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgViewInventoryDetails_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strGoodsID = ((Image)sender).Tag.ToString();
            ShowDetail(sender, e, strGoodsID);
        }

        /// <summary>
        /// Deletes one goods item after sysFun.GoodsIsUsed reports that it is not in use and the
        /// user confirms with its code. On success only the matching row is removed from the
        /// current page. The page is redrawn without a new count, so the total shown still includes
        /// the deleted goods.
        /// </summary>
        private async void btnDeleteGoods_Click(object sender, RoutedEventArgs e)
        {
            int index;
            string strGoodsID;
            string strGoodsCode;
            try
            {
                strGoodsID = ((Button)sender).Tag.ToString();
                strGoodsCode = sysFun.GetDstValueFromDataTable(mDataTableCurPageGoods, strGoodsID, "goods_id", "goods_code");

                if (await sysFun.GoodsIsUsed(strGoodsID, true, null))
                {
                    return;
                }

                if (MessageBox.Show(gFun.ReadTextFromLanguage("30020") + "\n" + gFun.ReadTextFromLanguage("21500") + strGoodsCode, "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    if (await DeleteClass.DeleteGoods(strGoodsID))
                    {
                        for (index = 0; index < mDataTableCurPageGoods.Rows.Count; index++)
                        {
                            if (mDataTableCurPageGoods.Rows[index]["goods_id"].ToString().CompareTo(strGoodsID) == 0)
                            {
                                mDataTableCurPageGoods.Rows.RemoveAt(index);
                                break;
                            }
                        }
                        ShowGoodsForPaging(mDataTableCurPageGoods, mintCurPage);
                        MessageBox.Show(gFun.ReadTextFromLanguage("30018"));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The batch-number and inventory-details buttons read the goods id from their Tag and
        /// reuse the helpers shared with the image handlers.
        /// </summary>
        private void btnViewBatchNo_Click(object sender, RoutedEventArgs e)
        {
            string strGoodsID = ((Button)sender).Tag.ToString();
            OpenBatchNoList(sender, e, strGoodsID);
        }

        private void btnViewInventoryDetails_Click(object sender, RoutedEventArgs e)
        {
            string strGoodsID = ((Button)sender).Tag.ToString();
            ShowDetail(sender, e, strGoodsID);
        }

        /// <summary>
        /// Opens the barcode generation dialog. The list reloads without a count query when the
        /// goods refresh flag is set afterward.
        /// </summary>
        private async void btnAutoGenBarcode_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var oWindow = new BarcodeGen();
                oWindow.Owner = (MainWindow)Window.GetWindow(this);
                oWindow.ShowDialog();

                if (gVar.NeedRefreshGoods_Goods)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    await RefreshDatagrid(false);
                }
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
        /// Exports every goods row matching the current filter. It is refused when the displayed
        /// total is 0. All rows are fetched only when the cached table is empty, then each row gets
        /// initial_combination merged by goods_id. The progress bar is hidden only when the chosen
        /// exporter returns true.
        /// </summary>
        private async void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (int.Parse(txtTotalRecords.Text) <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }

                Mouse.OverrideCursor = Cursors.Wait;
                ((Button)sender).IsEnabled = false;
                progressBar.Visibility = Visibility.Visible;
                ShowProgressBar(0);

                if (mDataTableAllGoods == null || mDataTableAllGoods.Rows.Count <= 0 || mDataTableAllGoods.Rows.Count <= 0)
                {
                    // Runs the stored statement without LIMIT, so the export covers all pages of
                    // the last search.
                    mDataTableAllGoods = await MySqlUtil.GetDataTableAsync(mstrSqlWithoutLimit);
                }

                DataTable dt = await GetInitialDataTable();
                InventoryClass.UpdateFiledValueBetweenTwoDataTables(ref mDataTableAllGoods, dt, "goods_id",
                                                                    "initial_combination", "initial_combination",
                                                                    false, 2, false, null, null, false, 2);

                // The local INI setting is -1 when unset. The first export then decides from
                // sysFun.IsDefaultExportGoodsByNPOI and saves the result, so later exports keep
                // the same exporter until the setting changes.
                int intExportGoodsByNpoi = gVar.giniLocal.ReadInt("settings", "EXPORT_GOODS_BY_NPOI", -1);
                if (intExportGoodsByNpoi < 0)
                {
                    if (sysFun.IsDefaultExportGoodsByNPOI())
                    {
                        intExportGoodsByNpoi = (int)gVar.YesNo.Yes;
                        gVar.giniLocal.WriteInt("settings", "EXPORT_GOODS_BY_NPOI", (int)gVar.YesNo.Yes);
                    }
                    else
                    {
                        intExportGoodsByNpoi = (int)gVar.YesNo.No;
                        gVar.giniLocal.WriteInt("settings", "EXPORT_GOODS_BY_NPOI", (int)gVar.YesNo.No);
                    }
                }

                if (intExportGoodsByNpoi == (int)gVar.YesNo.Yes)
                {
                    if (await NPOIClass.ExportGoods(this, mDataTableAllGoods))
                        progressBar.Visibility = Visibility.Hidden;
                }
                else
                {
                    if (await new ExcelHelper().ExportGoodsImportFileByCollumn(this, mDataTableAllGoods))
                        progressBar.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnExport.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Returns one row per goods item with its initial stock records joined into text. Each
        /// record is warehouse id, quantity and unit cost joined by commas, and records are
        /// separated by '|'. For example, two warehouses give "1,10,2.5|3,4,2.5". The warehouse,
        /// status and goods id filters follow the exported list. On error it returns the empty
        /// table created at the start.
        /// </summary>
        private async Task<DataTable> GetInitialDataTable()
        {
            string sql;
            string strGoodsIDs = null;
            DataTable dt = new DataTable();

            try
            {
                sql = "SELECT goods_initial.goods_id,GROUP_CONCAT(CONCAT_WS(',',goods_initial.warehouse_id,goods_initial.initial_qty,goods_initial.initial_unit_cost) SEPARATOR '|')  as initial_combination from goods_initial" +
                      "  inner join goods on goods.goods_id=goods_initial.goods_id" +
                      "  where  goods_initial.owner_id=" + gVar.gstrOwnerID;
                if (mstrWarehouseID != null && mstrWarehouseID.Length > 0)
                {
                    sql += " and goods_initial.warehouse_id=" + mstrWarehouseID;
                }

                if (mstrIsValidStatus != null && mstrIsValidStatus.Length > 0)
                {
                    sql += " and goods.is_valid=" + mstrIsValidStatus;
                }

                // Restricts the query to the ids in the exported table, so initial data outside
                // the listed goods is not fetched.
                strGoodsIDs = sysFun.GetAllGoodsIDsInDataTable(mDataTableAllGoods, true);
                if (strGoodsIDs != null && strGoodsIDs.Length > 0)
                {
                    sql += " and goods.goods_id in " + strGoodsIDs;
                }

                sql += " group by goods_initial.goods_id";
                dt = await MySqlUtil.GetDataTableAsync(sql);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return dt;
        }

        /// <summary>
        /// Moves back one page and queries only when the page is above 1. A page number below 1 is
        /// reset to 1 without a query.
        /// </summary>
        private async void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                ((Button)sender).IsEnabled = false;

                if (mintCurPage > 1)
                {
                    mintCurPage--;
                    await BuildDataForPaging(mintCurPage);
                }
                else if (mintCurPage < 1)
                {
                    mintCurPage = 1;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                ((Button)sender).IsEnabled = true;
            }
        }

        /// <summary>
        /// Opens a tab by message id only, with every other tab argument null.
        /// </summary>
        private void OpenTab(object sender, RoutedEventArgs e, int msgId)
        {
            MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
            mainWindow.OpenTab(sender, e, msgId, -1, null, null, null, null, null, null);
        }
    }
}
