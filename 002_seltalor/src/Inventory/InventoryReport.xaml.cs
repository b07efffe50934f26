/*
 * Builds a paged inventory report. LoadGoodsFromDB puts together a MySQL goods query from the
 * report filters, fills placeholder quantity and cost columns from InventoryClass lookups matched
 * on goods_id, can drop rows, and then UpdateData works out totals and big-unit text. RefreshGrid
 * drives that load, and ShowPaging cuts the shared mDataTable into one page for the grid; the
 * paging buttons and page-size changes only re-slice and never query again. InitAsync must run
 * before any refresh, because InitCtrls binds the progress-bar delegate that the load uses.
 * mblnIsFirstTimeLoading stops change handlers from writing settings back while InitCtrls applies
 * the restored values.
 */
using seltalor.GoodsFolder;
using seltalor.Util;
using MySqlConnector;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using seltalor.Sales;

namespace seltalor.Inventory
{
    public partial class InventoryReport : UserControl
    {
        /// <summary>
        /// Depth of the selected category. The value -1 is the start value and the one
        /// btnClear_Click restores; it means no category filter, because LoadGoodsFromDB only
        /// filters when the level is above 0.
        /// </summary>
        private int mintCurCategoryLevel = -1;
        /// <summary>
        /// 1-based number of the page shown. It also feeds the row numbers in grd_LoadingRow.
        /// </summary>
        private int mintCurPage = 1;
        /// <summary>
        /// Page size last applied by ShowPaging or by the page-size combo. It is used both to slice
        /// pages and to offset row numbers.
        /// </summary>
        private int mintPageSize = 10;
        /// <summary>
        /// True from InitAsync until the first Loaded event ends. While it is set, the hide-zero
        /// and page-size handlers ignore changes, so restoring saved values does not write them
        /// back.
        /// </summary>
        private bool mblnIsFirstTimeLoading = true;

        /// <summary>
        /// Positions of grid columns in grd whose visibility follows settings. They must match the
        /// column order defined for the grid.
        /// </summary>
        private const int INDEX_BARCODE = 2;
        private const int INDEX_BRAND = 3;
        private const int INDEX_MODEL = 5;
        private const int INDEX_SPEC = 6;
        private const int INDEX_UNIT_COST = 9;
        private const int INDEX_COST_AMOUNT = 10;
        private const int INDEX_MIN_INVENTORY = 13;
        private const int INDEX_LU = 14;
        private const int INDEX_UDF1 = 20;

        /// <summary>
        /// Full result of the last load after any row filtering. Every page, the summary totals and
        /// the export read from it.
        /// </summary>
        private DataTable mDataTable;
        private string mstrCurCategoryID;
        private string mstrCurCategoryName;
        /// <summary>
        /// Page count worked out by ShowPaging; btnLastPage_Click jumps to it.
        /// </summary>
        private int mintTotalPage;
        /// <summary>
        /// Copy of NeedShowCost taken at the start of each RefreshGrid. It keeps the query,
        /// UpdateData and the export in agreement on whether cost columns exist.
        /// </summary>
        private bool mblnNeedShowCost;
        /// <summary>
        /// goods_id of the selected grid row. grd_SelectionChanged sets it and leaves it null when
        /// nothing is selected.
        /// </summary>
        private string mstrGoodsID;

        private delegate void UpdateProgressBarDelegate(System.Windows.DependencyProperty dp, Object value);
        /// <summary>
        /// Bound to progressBar.SetValue in InitCtrls, so ShowProgressBar only works after that
        /// call. Because the field is static, it holds the binding made by the most recent
        /// InitCtrls call.
        /// </summary>
        private static UpdateProgressBarDelegate mDelegateProgressBar;
        public InventoryReport()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Prepares the control before it is shown: it resets the first-load flag, sets up the
        /// controls, hides the grid and bar, and loads the first page. Errors appear in a message
        /// box, and the wait cursor is cleared in every case.
        /// </summary>
        public async Task InitAsync()
        {
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                // Set before InitCtrls, so the Checked/Unchecked and page-size handlers raised by
                // restored settings skip their writes.
                mblnIsFirstTimeLoading = true;
                 InitCtrls();
                SetVisible(false);
                await RefreshGrid();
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
        /// WPF can raise Loaded each time the control enters the visual tree again. On the first
        /// raise this handler only focuses the keyword box, since InitAsync has already loaded
        /// data. On later raises it reloads only when gVar.NeedRefresh_InventoryReport is set;
        /// RefreshGrid clears that flag.
        /// </summary>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading)
                {
                    txtKeywords.Focus();
                }
                else
                {
                    if (gVar.NeedRefresh_InventoryReport)
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                        await RefreshGrid();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Clearing the flag here, after the first Loaded, is what turns on the settings
                // writes in the checkbox and page-size handlers.
                if (mblnIsFirstTimeLoading)
                {
                    mblnIsFirstTimeLoading = false;
                }
                Mouse.OverrideCursor = null;
            }
        }

        //alert progressbar
        public void ShowProgressBar(double dblProgress)
        {
            // Sends the bound SetValue through the dispatcher at Background priority, so callers
            // do not need to be on the UI thread. This control itself is passed to
            // CostClass.CaculateAllCost and ExcelHelper.ExportInventoryReport.
            this.Dispatcher.Invoke(mDelegateProgressBar, DispatcherPriority.Background, ProgressBar.ValueProperty, dblProgress);
        }

        /// <summary>
        /// Showing the bar also resets it to 0, so a new run does not start from the old value.
        /// Hiding leaves the value as it is.
        /// </summary>
        public void SetProgressBarVisible(bool blnIsVisible)
        {
            if (blnIsVisible)
            {
                progressBar.Visibility = Visibility.Visible;
                ShowProgressBar(0);
            }
            else
            {
                progressBar.Visibility = Visibility.Hidden;
            }
        }

      
        /// <summary>
        /// Reloads from the database and shows page 1. The cost choice is fixed here before the
        /// load, so the cost columns and total-cost panel match the query LoadGoodsFromDB builds.
        /// The boolean LoadGoodsFromDB returns is not checked, and ShowPaging runs with whatever
        /// mDataTable holds. The finally block clears the refresh flag even when the load fails.
        /// </summary>
        public async Task RefreshGrid()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                mintCurPage = 1;
                mblnNeedShowCost = NeedShowCost();
                // Cleared here because UpdateData only rewrites it when cost is shown.
                txtTotalCost.Text = "";
                if (mblnNeedShowCost)
                {
                    grd.Columns[INDEX_UNIT_COST].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_COST_AMOUNT].Visibility = Visibility.Visible;
                    spTotalCost.Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_UNIT_COST].Visibility = Visibility.Hidden;
                    grd.Columns[INDEX_COST_AMOUNT].Visibility = Visibility.Hidden;
                    spTotalCost.Visibility = Visibility.Hidden;
                }

                await LoadGoodsFromDB();
                ShowPaging(mintCurPage);

                SetVisible(true);

                
                // The warehouse is saved after the load, so it records any value LoadGoodsFromDB
                // forced, which is 0 when only alert products are shown. InitCtrls reads it back
                // as the default next time.
                if (cboWarehouse.SelectedValue != null )
                {
                    sysFun.WriteIniByMsgIDAndUser(Convert.ToInt32(MsgId.InventoryReport), "DEF_WAREHOUSE_ID_CBO", cboWarehouse.SelectedValue.ToString());
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                gVar.NeedRefresh_InventoryReport = false;
                Mouse.OverrideCursor = null;
            }
        }
        /// <summary>
        /// Sets up the controls once from user rights and system settings, restores saved per-user
        /// choices, and binds the progress-bar delegate. The cost columns start hidden here;
        /// RefreshGrid later shows or hides them.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                sysFun.cboLoadGoodsStatus(cboStatus, 1);

                SetProgressBarVisible(false);
                txtCurrencyCodeSummary.Text = gVar.PrimaryCurrency.CurrencyCode;
                txtSymbolTotalCost.Text = gVar.PrimaryCurrency.CurrencySymbol;

                // Export is offered to users who have the export right or the admin flag.
                if (gVar.gUser.InventoryReportExport == 1 || gVar.gUser.IsAdmin == 1)
                {
                    btnExport.Visibility = Visibility.Visible;
                }
                else
                {
                    btnExport.Visibility = Visibility.Hidden;
                }

                if (sysFun.CanUseInventoryAlert())
                {
                    grd.Columns[INDEX_MIN_INVENTORY].Visibility = Visibility.Visible;
                       chkOnlyShowInventoryAlertProducts.Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_MIN_INVENTORY].Visibility = Visibility.Hidden;
                    chkOnlyShowInventoryAlertProducts.Visibility = Visibility.Hidden;
                }


                // Columns 14 to 18 hold the double-unit values and are shown or hidden together.
                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    grd.Columns[INDEX_LU].Visibility = Visibility.Visible;
                    grd.Columns[15].Visibility = Visibility.Visible;
                    grd.Columns[16].Visibility = Visibility.Visible;
                    grd.Columns[17].Visibility = Visibility.Visible;
                    grd.Columns[18].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_LU].Visibility = Visibility.Hidden;
                    grd.Columns[15].Visibility = Visibility.Hidden;
                    grd.Columns[16].Visibility = Visibility.Hidden;
                    grd.Columns[17].Visibility = Visibility.Hidden;
                    grd.Columns[18].Visibility = Visibility.Hidden;
                }

                sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE, INDEX_BRAND, INDEX_MODEL, INDEX_SPEC);
                sysFun.InitGridUdf(grd, INDEX_UDF1);

                // The cost checkbox is offered only to users who can view cost. NeedShowCost
                // checks that right again, so a checked box alone is not enough.
                chkShowCost.Visibility = Visibility.Hidden;
                grd.Columns[INDEX_UNIT_COST].Visibility = Visibility.Hidden;
                grd.Columns[INDEX_COST_AMOUNT].Visibility = Visibility.Hidden;
                spTotalCost.Visibility = Visibility.Hidden;

                if (gVar.gUser.CanViewCost())
                {
                    chkShowCost.Visibility = Visibility.Visible;
                }

               

                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    imgTooltipSmallUnit.Visibility = Visibility.Visible;
                }
                else
                {
                    imgTooltipSmallUnit.Visibility = Visibility.Hidden;
                }





                dateInventory.SelectedDate = null;

                // Restores the saved page size, with "20" as the default.
                sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(Convert.ToInt32(MsgId.InventoryReport), "PAGE_SIZE", "20"), 500);

                WarehouseUtil.cboLoadWarehousesWithTextAll(cboWarehouse, 0); 
                // The saved warehouse ID defaults to "-1". If no item matches and SelectedValue
                // ends up null, the first item is selected instead.
                cboWarehouse.SelectedValue = sysFun.ReadIniByMsgIDAndUser(Convert.ToInt32(MsgId.InventoryReport), "DEF_WAREHOUSE_ID_CBO", "-1");
                  if (cboWarehouse.SelectedValue==null)
                {
                    cboWarehouse.SelectedIndex = 0;
                }

                // A saved value of 1 checks the box and any other integer clears it. The
                // first-load flag is set, so the Checked/Unchecked handlers do not write the value
                // back.
                if (int.Parse(sysFun.ReadIniByMsgIDAndUser(Convert.ToInt32(MsgId.InventoryReport), "HIDE_ZERO_INVENTORY", "0")) == 1)
                {
                    chkHideZeroInventory.IsChecked = true;
                }
                else
                {
                    chkHideZeroInventory.IsChecked = false;
                }

                // The delegate is bound before the ShowProgressBar call below. The earlier
                // SetProgressBarVisible(false) does not call ShowProgressBar, so it does not need
                // the delegate.
                mDelegateProgressBar = new UpdateProgressBarDelegate(progressBar.SetValue);
                SetProgressBarVisible(false);
                ShowProgressBar(0);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }



       

        /// <summary>
        /// Reloads with the current filters. Pressing Enter in the keyword box raises this handler
        /// as well.
        /// </summary>
        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                await RefreshGrid();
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
        /// Exports the whole mDataTable, not only the current page, together with the summary
        /// totals already on screen. An empty table shows a message and stops. The button is
        /// disabled during the export and enabled again in finally. The progress bar is hidden only
        /// when the export reports success.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string strSQLDate = null;
            string strWarehouse = null;
            try
            {
                // mDataTable is set by a load, so this check depends on RefreshGrid having run.
                if (mDataTable.Rows.Count <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }


                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;
                progressBar.Visibility = Visibility.Visible;
                ShowProgressBar(0);

                if (dateInventory.SelectedDate != null)
                {
                    strSQLDate = gFun.FormatDate(dateInventory.SelectedDate.Value);
                }
                else
                {
                    strSQLDate = null;
                }

                // With no warehouse selected, a language text is used as the warehouse label;
                // otherwise the combo's display text is used.
                if (cboWarehouse.SelectedValue == null)
                {
                    strWarehouse = gFun.ReadTextFromLanguage("10061");
                }
                else
                {
                    strWarehouse = cboWarehouse.Text;
                }

              

                if (ExcelHelper.ExportInventoryReport(this, mDataTable, strSQLDate, strWarehouse,txtTotalQty.Text, txtTotalQtyBeingPurchased.Text, mblnNeedShowCost, txtTotalCost.Text))
                {
                    SetProgressBarVisible(false);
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

        private void OpenTab(object sender, RoutedEventArgs e, int msgId)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, msgId);
        }

        /// <summary>
        /// Cost is shown only when the user has the view-cost right and the checkbox is ticked;
        /// both are required.
        /// </summary>
        private bool NeedShowCost()
        {
            if (gVar.gUser.CanViewCost() == true && chkShowCost.IsChecked == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds and runs the goods query, fills quantities and cost from separate lookups,
        /// filters rows and works out display values, moving the progress bar along the way. It
        /// returns true once the goods query has run. It returns false if cost calculation fails
        /// first or the goods query throws. Exceptions go to a message box instead of to
        /// RefreshGrid.
        /// </summary>
        private async Task<bool> LoadGoodsFromDB()
        {
            string strAllGoodsIDs = null;
            string strGoodsStatus = null;
            string strAllCategoryID = null;
            string strWarehouseID = null;
            string strDate = null;
            bool blnSussess = false;
            string sql, strFromTable, strWhere;
            bool blnNeedGetGoodsIDs = false;

            try
            {
                //if needed, calculate cost first
                if (mblnNeedShowCost)
                {
                    SetProgressBarVisible(true);
                    // When cost is shown, all costs are recalculated first. If that fails, nothing
                    // is loaded, mDataTable stays as it was and the method returns false.
                    if (! await CostClass.CaculateAllCost(Convert.ToInt32(MsgId.InventoryReport) , this)) { return false; }
                }
                else
                {
                    ShowProgressBar(0);
                }


                if (chkOnlyShowInventoryAlertProducts.IsChecked == true)
                {
                    // The alert-only view always covers all warehouses. Forcing the combo to 0
                    // makes the next check pass null as the warehouse ID.
                    cboWarehouse.SelectedValue = 0;
                }
                // A value of 0 means all warehouses and becomes a null ID for the lookups below.
                if (cboWarehouse.SelectedValue != null && int.Parse(cboWarehouse.SelectedValue.ToString()) != 0)
                {
                    strWarehouseID = cboWarehouse.SelectedValue.ToString();
                }
                else
                {
                    strWarehouseID = null;
                }

                if (dateInventory.SelectedDate != null)
                {
                    strDate = gFun.FormatDateTime(dateInventory.SelectedDate.Value, true, false);
                }

                // Base columns. goods_status_note picks one of two language texts by is_valid, and
                // status_color is Black when is_valid is 1 and Red otherwise.
                sql = "select distinct goods.owner_id,goods.goods_id,goods_code,goods.category_id,goods_category.category_name,goods_name,tblsmall_unit.unit_name as small_unit_name,goods.remark,goods.is_valid,goods.enabled_inventory_alert,goods.min_stock,if (goods.is_valid=0," + gFun.SngQuote(gFun.ReadTextFromLanguage("10060")) + "," + gFun.SngQuote(gFun.ReadTextFromLanguage("10059")) + ")  as goods_status_note ,(CASE goods.is_valid  when 1 then 'Black'  else 'Red' end) as status_color";
                // Optional columns are added only when their feature is enabled, which matches the
                // grid columns set up by sysFun.SetVisibleGridForItemBase and sysFun.InitGridUdf.
                if (gVar.SysPara.EnabledBarcode)
                {
                    sql += ",barcode";
                }
                if (gVar.SysPara.EnabledBrand)
                {
                    sql += ",brand.brand_name";
                }
                if (gVar.SysPara.EnabledModel)
                {
                    sql += ",model";
                }
                if (gVar.SysPara.EnabledSpec)
                {
                    sql += ",spec";
                }

                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    // new_unit_conversion_rate joins "1", the big unit name, "=", the rate
                    // formatted to ConversationRateDP decimals, and the small unit name, with no
                    // separator. Both extra texts are null for goods without double units.
                    sql = sql + ",enabled_double_units,unit_conversion_rate,if(enabled_double_units=0,null,CONCAT_WS('','1',tblbig_unit.unit_name,'=', FORMAT(unit_conversion_rate," + gVar.SysPara.ConversationRateDP.ToString() + "),tblsmall_unit.unit_name)) as new_unit_conversion_rate,if(enabled_double_units=0,null,tblbig_unit.unit_name) as big_unit_name";
                }

                ////udf
                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    if (gVar.SysPara.EnabledGoodsUDF1)
                    {
                        sql += ",goods.udf1 as goods_udf1";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF2)
                    {
                        sql += ",goods.udf2 as goods_udf2";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF3)
                    {
                        sql += ",goods.udf3 as goods_udf3";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF4)
                    {
                        sql += ",goods.udf4 as goods_udf4";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF5)
                    {
                        sql += ",goods.udf5 as goods_udf5";
                    }
                }

                // Placeholder columns. The decimal zeros are overwritten by the InventoryClass
                // lookups below, and the empty text columns are filled by UpdateData. The flags
                // start at 0 so that UpdateData computes each row once.
                sql += ",CONVERT(0,DECIMAL(16,6)) as inventory_qty_su,CONVERT(0,DECIMAL(16,6)) as in_transit_qty_su,CONVERT(0,DECIMAL(16,6)) as total_qty,0 as is_updated_total_qty ";
                sql += ",CAST('' AS CHAR(50)) as inventory_qty_lu,CAST('' AS CHAR(50)) as in_transit_qty_lu,0 as updated_inventory_qty_lu,CAST('' AS CHAR(50)) as total_qty_lu";

                if (mblnNeedShowCost)
                {
                    // Present only when cost is shown. The currency columns carry the primary
                    // currency with an exchange rate of 1.
                    sql += ",CAST('' AS CHAR(50)) as unit_cost, CAST('' AS CHAR(50)) as cost_amount";
                    sql = sql + "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new " + ",1" + " as ex_rate_new " + "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new " + "," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol ";
                }


                // min_stock_new is min_stock rounded to QtyDP. It is added only when inventory
                // alerts can be used, matching the column InitCtrls shows.
                if (sysFun.CanUseInventoryAlert())
                {
                    sql = sql + " ,round(goods.min_stock," + gVar.SysPara.QtyDP.ToString() + ") as min_stock_new ";
                }

                //from
                strFromTable = " from goods ";
                // Left joins keep goods that have no category, unit or brand row.
                strFromTable += " left join goods_category on goods.category_id=goods_category.category_id " + " left join unit as tblsmall_unit on goods.small_unit_id=tblsmall_unit.unit_id ";
                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    strFromTable += " left join unit as tblbig_unit on goods.big_unit_id=tblbig_unit.unit_id ";
                }

                if (gVar.SysPara.EnabledBrand)
                {
                    strFromTable += " left join brand on goods.brand_id=brand.brand_id ";
                }

                //where
                strWhere = " where goods.owner_id=" + gVar.gstrOwnerID;
                // Only goods of the current owner that track inventory are listed.
                strWhere += " and goods.track_inventory=1";

                // Keywords are trimmed and lower-cased before sysFun.GetWhereGoodsSearch builds
                // the condition. Setting blnNeedGetGoodsIDs makes the quantity lookups receive the
                // matching goods IDs.
                string strKeyWords = txtKeywords.Text.Trim().ToLower();
                if (strKeyWords.Length > 0)
                {
                    blnNeedGetGoodsIDs = true;
                    strWhere += sysFun.GetWhereGoodsSearch(strKeyWords);
                    
                }

                // Index 1 keeps valid goods, index 2 keeps invalid ones, and any other index
                // applies no status filter. The same choice reaches the lookups as "1", "0" or
                // null.
                if (cboStatus.SelectedIndex == 1)
                {
                    strWhere += " and goods.is_valid =1 ";
                    strGoodsStatus = "1";
                }
                else if (cboStatus.SelectedIndex == 2)
                {
                    strWhere += " and goods.is_valid =0 ";
                    strGoodsStatus = "0";
                }
                else
                {
                    strGoodsStatus = null;
                }

                // The goods-code filter reuses strKeyWords, trimmed but not lower-cased, and
                // matches it through gFun.SqlLike.
                strKeyWords = txtGoodsCode.Text.Trim();
                if (strKeyWords.Length > 0)
                {
                    blnNeedGetGoodsIDs = true;
                    strWhere += " and goods.goods_code like  " + gFun.SqlLike(strKeyWords);
                }



                // Filters by the selected category and every ID GoodsClass.GetAllCategoryID
                // returns for it. With no selection, or a level of 0 or below, no category filter
                // is applied. The same string is passed to the lookups.
                if ((! (mstrCurCategoryID == null)) && mintCurCategoryLevel > 0)
                {
                    strAllCategoryID = await GoodsClass.GetAllCategoryID(mstrCurCategoryID, mintCurCategoryLevel);
                    if (strAllCategoryID.Length > 0)
                    {
                        strWhere += " and goods.category_id in " + strAllCategoryID;
                    }
                }

                sql += strFromTable;
                sql += strWhere;
                // Ordering by goods code keeps page contents stable between reloads.
                sql = sql + " order by goods.goods_code";
                mDataTable = await MySqlUtil.GetDataTableAsync(sql);
                blnSussess = true;

                // Goods IDs are gathered only when a keyword or code filter narrowed the rows.
                // Otherwise strAllGoodsIDs stays null, and the lookups get only the warehouse,
                // date, category and status filters.
                if (blnNeedGetGoodsIDs)
                {
                    strAllGoodsIDs = sysFun.GetAllGoodsIDsInDataTable(mDataTable, true);
                }



                //update qty columns(inventory_qty_su,in_transit_qty_su)
                DataTable dtInventoryQty = null;
                // Each lookup fills one column of mDataTable by matching goods_id.
                dtInventoryQty = await InventoryClass.GetInventoryQtyInBaseUnit(strWarehouseID, strAllGoodsIDs, null, null, null, strDate, strAllCategoryID, strGoodsStatus, "1");
                InventoryClass.UpdateFiledValueBetweenTwoDataTables(ref mDataTable, dtInventoryQty, "goods_id", "inventory_qty_su", "inventory_qty_su");

                DataTable dtPurchaseQty=null;
                dtPurchaseQty = await InventoryClass.GetPurchaseInTransitQtyInBaseUnit(strWarehouseID, strAllGoodsIDs, strDate, strAllCategoryID,strGoodsStatus);
                InventoryClass.UpdateFiledValueBetweenTwoDataTables(ref mDataTable, dtPurchaseQty, "goods_id", "in_transit_qty_su", "in_transit_qty_su");


                //update cost columns(unit_cost)
                if (mblnNeedShowCost)
                {
                    DataTable dtUnitCost = null;
                    dtUnitCost = await InventoryClass.GetLatestUnitCostInBaseUnit(strWarehouseID, strAllGoodsIDs, strDate, strAllCategoryID, strGoodsStatus);
                    InventoryClass.UpdateFiledValueBetweenTwoDataTables(ref mDataTable, dtUnitCost, "goods_id", "unit_cost", "unit_cost", true, gVar.SysPara.UnitCostDP);
                }

                // Row filters run after the quantities are filled, because they test
                // inventory_qty_su and in_transit_qty_su. They run before UpdateData, so the
                // totals cover only the rows that remain.
                if (chkHideZeroInventory.IsChecked == true || chkOnlyShowInventoryAlertProducts.IsChecked == true)
                {
                    RemoveRowsInDataTable(mDataTable, chkHideZeroInventory.IsChecked == true, chkOnlyShowInventoryAlertProducts.IsChecked == true);
                }

                
                ShowProgressBar(80);
                if (blnSussess)
                {
                    // UpdateData works over all rows of mDataTable, not one page.
                    UpdateData();
                    ShowProgressBar(100);
                }

                SetProgressBarVisible(false);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnSussess;
        }

        /// <summary>
        /// Removes rows in place, walking from the last row down so RemoveAt does not shift rows
        /// not yet visited. Zero hiding takes precedence: when blnHideTotalQtyZero is true, the
        /// alert filter is not applied even if requested. An error goes to a message box and leaves
        /// the table partly filtered.
        /// </summary>
        public static void RemoveRowsInDataTable(DataTable dtOriginal,bool blnHideTotalQtyZero, bool blnShowOnlyLowStockAlert = false)
        {
            try
            {
                for (int intRow = dtOriginal.Rows.Count - 1 ; intRow >= 0; intRow--)
                {
                    
                    if (blnHideTotalQtyZero)
                    {
                        decimal decInventoryQty = decimal.Parse(dtOriginal.Rows[intRow]["inventory_qty_su"].ToString());
                        decimal decInTransitQty = decimal.Parse(dtOriginal.Rows[intRow]["in_transit_qty_su"].ToString());
                        // Example: 0 in stock and 0 in transit removes the row. So do -2 and 2,
                        // since they also sum to 0.
                        if (decInventoryQty + decInTransitQty == 0)
                        {
                          
                            dtOriginal.Rows.RemoveAt(intRow);
                        }
                    }
                    else if (blnShowOnlyLowStockAlert && gVar.SysPara.EnabledInventoryAlert)
                    {
                        // The alert filter also needs inventory alerts enabled in system settings.
                        // It keeps only goods with alerts turned on, a min_stock value, and stock
                        // plus in-transit at or below min_stock. With a min_stock of 5, stock 3
                        // plus 2 in transit stays, while 4 plus 2 is removed.
                        if (int.Parse(dtOriginal.Rows[intRow]["enabled_inventory_alert"].ToString()) == 1)
                        {
                            if (dtOriginal.Rows[intRow]["min_stock"] == DBNull.Value)
                            {
                                dtOriginal.Rows.RemoveAt(intRow);
                            }
                            else
                            {
                                decimal decInventoryQty = decimal.Parse(dtOriginal.Rows[intRow]["inventory_qty_su"].ToString());
                                decimal decInTransitQty = decimal.Parse(dtOriginal.Rows[intRow]["in_transit_qty_su"].ToString());
                                decimal decMinStock = decimal.Parse(dtOriginal.Rows[intRow]["min_stock"].ToString());
                                if (decInventoryQty + decInTransitQty > decMinStock)
                                {
                                    dtOriginal.Rows.RemoveAt(intRow);
                                }
                            }
                        }
                        else
                        {
                            dtOriginal.Rows.RemoveAt(intRow);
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
        /// Shows one page of mDataTable in the grid and sets the page label and paging buttons,
        /// without querying. The page size comes from the combo, or 10 when nothing is selected.
        /// Example: 45 rows at 20 per page gives 45 / 20 = 2, plus 1 for the remainder of 5, so 3
        /// pages; page 2 starts at row 20.
        /// </summary>
        private void ShowPaging(int intCurPage)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                int intStart;
                int intPageSize;
                int intTotalRecords;

                if (cboPageSize.SelectedValue == null)
                {
                    intPageSize = 10;
                }
                else
                {
                    intPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                }
                mintPageSize = intPageSize;

                intTotalRecords = mDataTable.Rows.Count;
                txtTotalRecords.Text = Convert.ToString(intTotalRecords);

                mintTotalPage = intTotalRecords / intPageSize;
                if (intTotalRecords % intPageSize > 0)
                {
                    mintTotalPage += 1;
                }
                // An empty table gives 0 pages, which is raised to 1 so the label reads "1 / 1".
                if (mintTotalPage <= 0)
                {
                    mintTotalPage = 1;
                }

                // Values below 1 are displayed as page 1; mintCurPage itself is not changed here.
                if (intCurPage < 1)
                {
                    intCurPage = 1;
                }
                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();

                // With one page all buttons are hidden. Page 1 hides first and previous, a middle
                // page shows all four, and any other page, the last or beyond, hides next and
                // last.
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
                    intStart = (intCurPage - 1) * mintPageSize;

                    DataTable dt = null;
                    // gFun.DataTablePaging gives the page's rows starting at intStart. A null
                    // result empties the grid.
                    dt = gFun.DataTablePaging(mDataTable, intStart, mintPageSize);
                    if (dt != null)
                    {
                        grd.ItemsSource = dt.DefaultView;
                    }
                    else
                    {
                        grd.ItemsSource = null;
                    }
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
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// For every row of mDataTable, works out the total quantity, the cost amount and the
        /// big-unit texts, then sets the summary totals. Quantities are rounded to QtyDP before
        /// summing, so the totals match the rounded row values.
        /// </summary>
        private void UpdateData(int intCurPage = 1)
        {
            int intRow;
            int i;
            decimal decQty = 0;
            decimal decQty2 = 0;
            decimal decUnitCost = default(decimal);
            decimal decCostAmountCurrentRow = default(decimal);
            decimal decTotalQty = 0;
            decimal decTotalQty2 = 0;
            decimal decTotalCost = 0;
            string strQty = null;

            try
            {
                if (mDataTable.Rows.Count > 0)
                {
                    for (intRow = 0, i = mDataTable.Rows.Count - 1; intRow <= i; intRow++)
                    {


                        //inventory_qty_su 
                        decQty = gFun.MyRound(decimal.Parse(mDataTable.Rows[intRow]["inventory_qty_su"].ToString()), gVar.SysPara.QtyDP);
                        // The totals add up all rows in mDataTable, not only the page on screen.
                        decTotalQty += decQty;

                        //in_transit_qty_su 
                        decQty2 = gFun.MyRound(decimal.Parse(mDataTable.Rows[intRow]["in_transit_qty_su"].ToString()), gVar.SysPara.QtyDP);
                        decTotalQty2 += decQty2;


                        //total_qty
                        if (int.Parse(mDataTable.Rows[intRow]["is_updated_total_qty"].ToString()) == 0)
                        {
                            mDataTable.Rows[intRow]["total_qty"] = gFun.MyRound(decQty + decQty2, gVar.SysPara.QtyDP);
                            mDataTable.Rows[intRow]["is_updated_total_qty"] = 1;
                        }

                        //cost
                        if (mblnNeedShowCost)
                        {
                            // A goods with no cost record keeps an empty unit_cost, which counts as 0.
                            decUnitCost = mDataTable.Rows[intRow]["unit_cost"].ToString().Length > 0 ? gFun.MyRound(decimal.Parse(mDataTable.Rows[intRow]["unit_cost"].ToString()), gVar.SysPara.UnitCostDP) : 0;
                            // The cost amount uses only inventory_qty_su, not the in-transit
                            // quantity. Example: 5 units at a unit cost of 2.5 gives 12.5, rounded
                            // to AmountDP, added to the total and written to the row as
                            // thousands-separated text. It must be computed before decQty is
                            // reused below.
                            decCostAmountCurrentRow = gFun.MyRound(decQty * decUnitCost, gVar.SysPara.AmountDP);
                            decTotalCost += decCostAmountCurrentRow;
                            mDataTable.Rows[intRow]["cost_amount"] = gFun.Thousands(decCostAmountCurrentRow, gVar.SysPara.AmountDP);
                        }

                        //updated_inventory_qty_lu
                        if (gVar.SysPara.EnabledDoubleUnits && int.Parse(mDataTable.Rows[intRow]["enabled_double_units"].ToString()) == 1)
                        {
                            if (int.Parse(mDataTable.Rows[intRow]["updated_inventory_qty_lu"].ToString()) == 0)
                            {
                                strQty = null;
                                decimal r = gFun.MyRound(decimal.Parse(mDataTable.Rows[intRow]["unit_conversion_rate"].ToString()), gVar.SysPara.ConversationRateDP);
                               
                                // A zero rate leaves the big-unit texts empty.
                                if (r != 0)
                                {
                                    //inventory_qty_lu 
                                    decQty = gFun.MyRound(decimal.Parse(mDataTable.Rows[intRow]["inventory_qty_su"].ToString()), gVar.SysPara.QtyDP);
                                    // The whole part is cut to an int and the remainder stays in
                                    // small units. Example: 30 with a rate of 12 gives 2 and 30 %
                                    // 12 = 6, so "2 <big unit> + 6 <small unit>". A quantity of 24
                                    // gives just "2 <big unit>".
                                    string strDecQtyBigUnit = gFun.Thousands((int)(decQty / r), gVar.SysPara.QtyDP);
                                    decimal decQtySmallUnit = decQty % r;
                                    if (decQtySmallUnit != 0)
                                    {
                                        strQty = strDecQtyBigUnit + " " + mDataTable.Rows[intRow]["big_unit_name"].ToString() + " + " + gFun.Thousands(decQtySmallUnit, gVar.SysPara.QtyDP) + " " + mDataTable.Rows[intRow]["small_unit_name"].ToString();
                                    }
                                    else
                                    {
                                        strQty = strDecQtyBigUnit + " " + mDataTable.Rows[intRow]["big_unit_name"].ToString();
                                    }
                                mDataTable.Rows[intRow]["inventory_qty_lu"] = strQty;

                                //in_transit_qty_lu 
                                decQty = gFun.MyRound(decimal.Parse(mDataTable.Rows[intRow]["in_transit_qty_su"].ToString()), gVar.SysPara.QtyDP);
                                strDecQtyBigUnit = gFun.Thousands((int)(decQty / r), gVar.SysPara.QtyDP);
                                decQtySmallUnit = decQty % r;
                                if (decQtySmallUnit != 0)
                                {
                                    strQty = strDecQtyBigUnit + " " + mDataTable.Rows[intRow]["big_unit_name"].ToString() + " + " + gFun.Thousands(decQtySmallUnit, gVar.SysPara.QtyDP) + " " + mDataTable.Rows[intRow]["small_unit_name"].ToString();
                                }
                                else
                                {
                                    strQty = strDecQtyBigUnit + " " + mDataTable.Rows[intRow]["big_unit_name"].ToString();
                                }
                                mDataTable.Rows[intRow]["in_transit_qty_lu"] = strQty;

                                //total_qty_lu
                                decQty = gFun.MyRound(decimal.Parse(mDataTable.Rows[intRow]["total_qty"].ToString()), gVar.SysPara.QtyDP);
                                strDecQtyBigUnit = gFun.Thousands((int)(decQty / r), gVar.SysPara.QtyDP);
                                decQtySmallUnit = decQty % r;
                                if (decQtySmallUnit != 0)
                                {
                                    strQty = strDecQtyBigUnit + " " + mDataTable.Rows[intRow]["big_unit_name"].ToString() + " + " + gFun.Thousands(decQtySmallUnit, gVar.SysPara.QtyDP) + " " + mDataTable.Rows[intRow]["small_unit_name"].ToString();
                                }
                                else
                                {
                                    strQty = strDecQtyBigUnit + " " + mDataTable.Rows[intRow]["big_unit_name"].ToString();
                                }
                                mDataTable.Rows[intRow]["total_qty_lu"] = strQty;
                                }

                                // Set even when the rate is 0, so such rows are not handled again.
                                mDataTable.Rows[intRow]["updated_inventory_qty_lu"] = 1;
                            }

                        }

                    }
                }

                // Written even when the table is empty, which shows the formatted zero.
                txtTotalQty.Text = gFun.Thousands(decTotalQty, gVar.SysPara.QtyDP);

                txtTotalQtyBeingPurchased.Text = gFun.Thousands(decTotalQty2, gVar.SysPara.QtyDP);

                // When cost is hidden, txtTotalCost keeps the empty text RefreshGrid set.
                if (mblnNeedShowCost)
                {
                    txtTotalCost.Text = gFun.Thousands(decTotalCost, gVar.SysPara.AmountDP);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Enter in the keyword box starts a search by raising the search button's Click event.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// Opens the details for the row grd_SelectionChanged recorded. Nothing happens when no row
        /// is selected.
        /// </summary>
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!(mstrGoodsID == null))
                {
                    ShowDetail(sender, e, mstrGoodsID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Closes the shared tooltip in gVar when the pointer leaves the grid.
        /// </summary>
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Double-clicking the category text opens the category picker by raising its button's
        /// Click event.
        /// </summary>
        private void txtCategory_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
           txtCategory.Dispatcher.Invoke(() =>
           {
               btnSelectCategory.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            } );

        }

        /// <summary>
        /// The page buttons only change mintCurPage and re-slice mDataTable; they do not reload.
        /// </summary>
        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;
            ShowPaging(mintCurPage);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // Uses the page count from the last ShowPaging call.
            mintCurPage = mintTotalPage;
            ShowPaging(mintCurPage);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ShowPaging hides this button on page 1.
                mintCurPage = mintCurPage - 1;
                if (mintCurPage < 0)
                {
                    mintCurPage = 1;
                }
                ShowPaging(mintCurPage);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The header shows the row's number across all pages. Example: on page 3 at 20 per page,
        /// the row at index 0 gets 0 + 1 + 40 = 41.
        /// </summary>
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // for index column, row header
            e.Row.Header = e.Row.GetIndex() + 1 + ((mintCurPage - 1) * mintPageSize);
        }

        /// <summary>
        /// Opens the inventory details tab for one goods, using the current warehouse and date.
        /// With no warehouse selected it passes "0", and with no date it passes null. The date is
        /// formatted with gFun.FormatDate, unlike the gFun.FormatDateTime call the load uses.
        /// </summary>
        private void ShowDetail(object sender, MouseButtonEventArgs e, string strGoodsID)
        {
            string strWarehouseID = null;
            string strCheckDate = null;
            try
            {
                if (cboWarehouse.SelectedValue == null)
                {
                    strWarehouseID = 0.ToString();
                }
                else
                {
                    strWarehouseID = cboWarehouse.SelectedValue.ToString();
                }
                if (dateInventory.SelectedDate != null)
                {
                    strCheckDate = gFun.FormatDate(dateInventory.SelectedDate.Value);
                }
                else
                {
                    strCheckDate = null;
                }
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, Convert.ToInt32(MsgId.InventoryDetails) , -1, strGoodsID, null, strCheckDate, strWarehouseID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strGoodsID = null;
            // The image's Tag carries the goods ID of its row.
            strGoodsID = (sender as Image).Tag.ToString();
            ShowDetail(sender, e, strGoodsID);
        }

        private void cboStatus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

  

      

        /// <summary>
        /// Copies the clicked cell through sysFun.CopyGridCell.
        /// </summary>
        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        /// <summary>
        /// The grid and bar stay hidden from InitAsync until RefreshGrid has loaded data.
        /// </summary>
        private void SetVisible(bool blnIsVisible)
        {
            try
            {
                if (blnIsVisible)
                {

                    grd.Visibility = Visibility.Visible;
                    spBar.Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Visibility = Visibility.Hidden;
                    spBar.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Only the picker's visibility changes; its date is kept.
        /// </summary>
        private void SetVisibleInventoryDate(bool blnIsVisible)
        {
            try
            {
                if (blnIsVisible)
                {
                    dateInventory.Visibility = Visibility.Visible;
                }
                else
                {
                    dateInventory.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Hiding the picker does not clear its date. LoadGoodsFromDB, the export and ShowDetail
        /// all use the date whenever one is set.
        /// </summary>
        private void chkSpecifyInventoryDate_Checked(object sender, RoutedEventArgs e)
        {
            SetVisibleInventoryDate(true);
        }

        private void chkSpecifyInventoryDate_Unchecked(object sender, RoutedEventArgs e)
        {
            SetVisibleInventoryDate(false);
        }

        /// <summary>
        /// Resets the keywords, category and date, but not the status, warehouse, goods code or
        /// checkboxes, and does not reload; the next search uses the cleared values. Level -1 turns
        /// off the category filter.
        /// </summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                txtKeywords.Text = "";
                txtCategory.Text = "";
                mstrCurCategoryID = null;
                mstrCurCategoryName = null;
                mintCurCategoryLevel = -1;
                dateInventory.SelectedDate = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Saves the choice per user as "1" or "0", except during the first load, so restoring the
        /// saved value does not write it back. The change takes effect on the next reload.
        /// </summary>
        private void chkHideZeroInventory_Checked(object sender, RoutedEventArgs e)
        {
            if (mblnIsFirstTimeLoading)
            {
                return;
            }
            sysFun.WriteIniByMsgIDAndUser(Convert.ToInt32(MsgId.InventoryReport), "HIDE_ZERO_INVENTORY", "1");
        }

        private void chkHideZeroInventory_Unchecked(object sender, RoutedEventArgs e)
        {
            if (mblnIsFirstTimeLoading)
            {
                return;
            }
            sysFun.WriteIniByMsgIDAndUser(Convert.ToInt32(MsgId.InventoryReport), "HIDE_ZERO_INVENTORY", "0");
        }

        private void txtDocNo_KeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// Opens the category dialog modally. After it closes, the choice is read from
        /// gVar.CategoryID, CategoryName and CategoryLevel. When a name is present, the box shows
        /// the full path from GoodsClass.GetCategoryFullPath. The grid is not reloaded.
        /// </summary>
        private async void btnSelectCategory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GoodsCategoryWindow oWindow = new GoodsCategoryWindow() { Owner = (MainWindow)Window.GetWindow(this) };
                await oWindow.InitAsync(Convert.ToInt32(MsgId.InventoryReport));
                oWindow.ShowDialog();

                mstrCurCategoryID = gVar.CategoryID;

                mstrCurCategoryName = gVar.CategoryName;
                mintCurCategoryLevel = gVar.CategoryLevel;
                if (!(mstrCurCategoryName == null))
                {
                    
                    txtCategory.Text = await GoodsClass.GetCategoryFullPath(mstrCurCategoryID, mstrCurCategoryName, mintCurCategoryLevel);
                    txtCategory.Visibility = Visibility.Visible;
                }
                else
                {
                    txtCategory.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Closes the shared tooltip and records the selected row's goods_id for the double-click
        /// details. The grid's items are DataRowView rows from pages of mDataTable.
        /// </summary>
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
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
        /// ShowPaging hides this button on the last page.
        /// </summary>
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = mintCurPage + 1;
            ShowPaging(mintCurPage);
        }

        /// <summary>
        /// Ignored during the first load, so filling the combo from saved settings neither resets
        /// the page nor saves. Otherwise it returns to page 1, saves the new size per user and
        /// re-slices without reloading; ShowPaging reads the size from the combo again.
        /// </summary>
        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnIsFirstTimeLoading == false)
            {
                mintCurPage = 1;
                if (cboPageSize.SelectedValue == null)
                {
                    mintPageSize = 10;
                }
                else
                {
                    mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                    sysFun.WriteIniByMsgIDAndUser(Convert.ToInt32(MsgId.InventoryReport), "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
                }
                ShowPaging(mintCurPage);
            }
        }
    }
}
