/*
 * Loads and displays the goods-edit form's per-specification data. It reads opening stock rows for
 * every specification of a goods group into the spec list, and sets up the form's controls from
 * system parameters, licence and user permissions. It switches panels and grid columns between
 * single-spec and multi-spec layouts and between one and two units. It also builds spec-type and
 * spec checkboxes from the database while keeping the in-memory lists mlstSpecType and mlstSpec in
 * step with those checkboxes. Event handlers do nothing while mblnIsFirstTimeLoading is true.
 * Every method catches its own exceptions and shows the message in a message box instead of
 * passing it to the caller.
 */
using AutoUpdaterDotNET;
using seltalor.Util;
using MaterialDesignThemes.Wpf;
using MySqlConnector;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;

using TreeView = System.Windows.Controls.TreeView;
using System.Data.Common;
using System.Linq;

namespace seltalor.GoodsFolder
{
    public partial class GoodsEdit : UserControl
    {

        /// <summary>
        /// For each entry of mlstSpecSource, fills its colInitial collection with that goods'
        /// opening-stock rows and works out its total initial quantity and average unit cost.
        /// First, one cheap query checks whether any goods in the group has an initial row at all.
        /// If none has, the method returns before touching any entry, so existing colInitial
        /// contents and totals are left as they were.
        /// </summary>
        private async System.Threading.Tasks.Task LoadInitialDataMultiSpec(int intOpType, string strGroupID, string strSmallUnitName)
        {
            // These running totals are reset again for every spec entry inside the loop, so each
            // entry's totals cover only its own goods.
            decimal decTotalQTY;

            string strSQL;
            decimal decAvgUnitCost;
            string strItemIDS;
            decimal decTotalAmount;

            decTotalQTY = 0;
            decAvgUnitCost = 0;
            decTotalAmount = 0;

            try
            {
                using MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync();

                {

                    // The group's goods IDs come back as a list that is wrapped in parentheses to
                    // form the IN clause, e.g. "(a,b,c)".
                    strItemIDS = "(" + await GetAllGoodsIDByGroupID(conn, strGroupID) + ")";
                    //---------------------
                    strSQL = "select row_id from goods_initial " +
                             " where goods_id in " + strItemIDS + " limit 0, 1";

                    // "limit 0, 1" stops the existence test at the first matching row instead of
                    // counting them all.
                    bool blnExist = await MySqlUtil.ExistsAsync(strSQL,
                        null,
                        conn);

                    if (!blnExist)
                    {
                        return;
                    }

                    // The loop walks mlstSpecSource by index, and each entry is read with a
                    // separate query on the same open connection.
                    for (int i = 0; i < mlstSpecSource.Count; i++)
                    {
                        string strGoodsIDTmp;
                        strGoodsIDTmp = mlstSpecSource[i].GoodsID;

                        decTotalQTY = 0;
                        decAvgUnitCost = 0;
                        decTotalAmount = 0;

                        // The entry's rows are cleared before reading, so calling this again
                        // reloads the rows instead of appending duplicates.
                        mlstSpecSource[i].colInitial.Clear();
                        //----------------------------
                        strSQL = "select goods_initial.*,warehouse.warehouse_name";
                        // Batch columns are selected only when batch numbers are enabled, and
                        // expiration columns only when expiration dates are enabled as well. The
                        // reader further down checks the same two flags before reading those
                        // columns, so the select list and the reads must be changed together.
                        if (gVar.SysPara.EnabledBatchNo)
                        {
                            strSQL += ", goods_batch_no.batch_no";
                            if (gVar.SysPara.EnabledExpirationDate)
                            {
                                strSQL += ", goods_batch_no.expiration_date,goods_batch_no.displayed_expiration_date";
                            }
                        }
                        strSQL += " from goods_initial left join warehouse on warehouse.warehouse_id=goods_initial.warehouse_id ";
                        if (gVar.SysPara.EnabledBatchNo)
                        {
                            strSQL += " left join goods_batch_no on goods_batch_no.batch_id=goods_initial.batch_id ";
                        }

                        // The goods ID is passed as a parameter, and rows come back in row_id
                        // order so the list shows them in their stored order.
                        strSQL += " where goods_initial.goods_id=@goods_id order by row_id asc ";
                        using MySqlCommand cmd = new MySqlCommand(strSQL, conn);
                        // The command and reader are using declarations inside the loop body, so
                        // both are disposed at the end of each iteration. MySqlConnector allows
                        // only one open reader per connection, so the next iteration's query can
                        // run only after this reader is closed.
                        cmd.Parameters.AddWithValue("@goods_id", strGoodsIDTmp);
                        cmd.CommandTimeout = 100;
                        using MySqlDataReader dr = await cmd.ExecuteReaderAsync();

                        while (await dr.ReadAsync())
                        {
                            InitialClass clsInitialClass = new InitialClass();

                            // SN, RowNo and NumberForShowing are all set to the position of the
                            // spec entry plus one, not to the row's position within the reader.
                            clsInitialClass.RowID = int.Parse(dr["row_id"].ToString());
                            clsInitialClass.SN = i + 1;
                            clsInitialClass.RowNo = i + 1;

                            clsInitialClass.IsVisible = true;//20240107

                            clsInitialClass.WarehouseID = dr["warehouse_id"].ToString();
                            clsInitialClass.WarehouseName = dr["warehouse_name"].ToString();
                            // The unit name is set only when the caller supplies one, so a null
                            // leaves the class's default unit.
                            if (strSmallUnitName != null)
                            {
                                clsInitialClass.UnitName = strSmallUnitName;
                            }


                            // Quantity, unit cost and amount are each rounded to their own system
                            // decimal places, and each is stored as a string.
                            clsInitialClass.InitialQty = gFun.MyRound(decimal.Parse(dr["initial_qty"].ToString()), gVar.SysPara.QtyDP).ToString();
                            clsInitialClass.UnitCost = gFun.MyRound(decimal.Parse(dr["initial_unit_cost"].ToString()), gVar.SysPara.PriceDP).ToString();
                            clsInitialClass.Amount = gFun.MyRound(decimal.Parse(dr["initial_amount"].ToString()), gVar.SysPara.AmountDP).ToString();

                            if (gVar.SysPara.EnabledBatchNo)
                            {
                                clsInitialClass.BatchNo = dr["batch_no"].ToString();
                                if (gVar.SysPara.EnabledExpirationDate)
                                {
                                    // A NULL expiration date leaves ExpirationDate unset. The
                                    // displayed text is copied in either case, and a NULL there
                                    // becomes an empty string.
                                    if (!(dr["expiration_date"] is System.DBNull))
                                    {
                                        clsInitialClass.ExpirationDate = Convert.ToDateTime(dr["expiration_date"].ToString());
                                    }
                                    clsInitialClass.DisplayedExpirationDate = dr["displayed_expiration_date"].ToString();
                                }
                            }

                            // The totals add up the rounded strings parsed back to decimals, so
                            // they match the values shown in the rows.
                            decTotalQTY = decTotalQTY + decimal.Parse(clsInitialClass.InitialQty);
                            decTotalAmount = decTotalAmount + decimal.Parse(clsInitialClass.Amount);

                            clsInitialClass.NumberForShowing = i + 1;
                            mlstSpecSource[i].colInitial.Add(clsInitialClass);
                        }
                        // Average cost is total amount divided by total quantity. For example,
                        // rows of 2 at amount 10 and 3 at amount 20 give 30 / 5 = 6. When the
                        // total quantity is zero, which includes an entry with no rows, the
                        // average is set to 0 so no division by zero happens.
                        if (decTotalQTY != 0)
                        {
                            decAvgUnitCost = decTotalAmount / decTotalQTY;
                        }
                        else
                        {
                            decAvgUnitCost = 0;
                        }

                        // Both results are rounded and stored as strings on the spec entry, the
                        // quantity with QtyDP and the average with PriceDP.
                        mlstSpecSource[i].InitialTotalQty = gFun.MyRound(decTotalQTY, gVar.SysPara.QtyDP).ToString();
                        mlstSpecSource[i].AvgUnitCost = gFun.MyRound(decAvgUnitCost, gVar.SysPara.PriceDP).ToString();


                    }
                }


            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }


        /// <summary>
        /// Prepares the form's controls for a fresh edit. It empties the spec lists, shows or hides
        /// optional fields according to system switches, hides every spec panel and spec grid, and
        /// loads the brand, unit and currency combo boxes. Visibility of the spec and unit areas is
        /// decided later by SetVisibleForSpecAndUnit.
        /// </summary>
        private async System.Threading.Tasks.Task InitCtrls()
        {
            try
            {
                // The null-conditional calls let this run even if a list has not been created yet.
                mlstSpec?.Clear();
                mlstSpecChecked?.Clear();
                mlstSpecTypeTmp?.Clear();

                //---------------------

                if (gVar.SysPara.EnabledBarcode)
                {
                    txtBarcode.Visibility = Visibility.Visible;
                    chkAutoGenBarcode.Visibility = Visibility.Visible;

                    // Grid column 5 of the multi-spec grid follows the barcode switch, the same as
                    // the single-spec barcode box.
                    grdMSpec.Columns[5].Visibility = Visibility.Visible;
                }
                else
                {
                    txtBarcode.Visibility = Visibility.Collapsed;
                    chkAutoGenBarcode.Visibility = Visibility.Collapsed;

                    grdMSpec.Columns[5].Visibility = Visibility.Collapsed; // barcode
                }


                if (gVar.SysPara.EnabledBrand)
                {
                    cboBrand.Visibility = Visibility.Visible;
                }
                else
                {
                    cboBrand.Visibility = Visibility.Collapsed;
                }



                if (gVar.SysPara.EnabledModel)
                {
                    txtModel.Visibility = Visibility.Visible;
                }
                else
                {
                    txtModel.Visibility = Visibility.Collapsed;
                }

                // Batch-number visibility for the single-spec layout is set by a helper in another
                // part of the class.
                SetVisibleForBatchNoSingleSpec();




                // All three spec panels, the dual-unit panels and the multi-spec grid start
                // collapsed, along with grid columns 1 to 3.
                spSpec1.Visibility = Visibility.Collapsed;
                spSpec2.Visibility = Visibility.Collapsed;
                spSpec3.Visibility = Visibility.Collapsed;
                //--------------------------
                spDualUnits.Visibility = Visibility.Collapsed;
                spPriceForLU.Visibility = Visibility.Collapsed;

                grdMSpec.Visibility = Visibility.Collapsed;
                grdMSpec.Columns[1].Visibility = Visibility.Collapsed;
                grdMSpec.Columns[2].Visibility = Visibility.Collapsed;
                grdMSpec.Columns[3].Visibility = Visibility.Collapsed;
                //--------------------------
                await sysFun.cboLoadBrand(cboBrand);
                await sysFun.cboLoadUnit(cboSmallUnit);

                // The large-unit combo is filled only when double units are enabled system-wide,
                // so otherwise it stays empty.
                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    await sysFun.cboLoadUnit(cboLargeUnit);
                }

                //--------------------------

                //-------新增商品时，删除图片按钮及图片框不可见
                imgRemovePic.Visibility = Visibility.Collapsed; //20230717


                SetCheckBoxGroupWidth();

                // The remark box is 300 pixels narrower than the primary screen width, e.g. 1920
                // gives 1620.
                txtRemark.Width = SystemParameters.PrimaryScreenWidth - 300;



                // The small-unit and large-unit currency labels are shown only when a primary
                // currency code is set, and they then display that code.
                if (gVar.PrimaryCurrency.CurrencyCode != null)
                {
                    spCurrencySalesPriceSU.Visibility = Visibility.Visible;
                    spCurrencySalesPriceLU.Visibility = Visibility.Visible;
                    txtCurrencySalesPriceSU.Text = gVar.PrimaryCurrency.CurrencyCode;
                    txtCurrencySalesPriceLU.Text = gVar.PrimaryCurrency.CurrencyCode;
                }
                else
                {
                    spCurrencySalesPriceSU.Visibility = Visibility.Collapsed;
                    spCurrencySalesPriceLU.Visibility = Visibility.Collapsed;
                }

                // The currency combo is loaded only when multi-currency purchasing is enabled; the
                // primary currency code is passed in with it.
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    await sysFun.cboLoadCurrency(cboCurrency, true, gVar.PrimaryCurrency.CurrencyCode);
                }

                txtPrimaryCurrency.Text = gVar.PrimaryCurrency.CurrencyCode;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


        }





        /// <summary>
        /// Gives all three spec checkbox groups the same width, 400 pixels less than the primary
        /// screen width. For example, a 1920-pixel screen gives 1520 for each group. Groups 2 and 3
        /// copy group 1's width, so group 1 must be set first.
        /// </summary>
        private void SetCheckBoxGroupWidth()
        {
            try
            {
                double dblWidth;


                dblWidth = SystemParameters.PrimaryScreenWidth - 400;

                //---wpCheckBoxGroup1
                wpCheckBoxGroup1.Width = dblWidth;

                //---wpCheckBoxGroup2
                wpCheckBoxGroup2.Width = wpCheckBoxGroup1.Width;
                //---wpCheckBoxGroup3
                wpCheckBoxGroup3.Width = wpCheckBoxGroup1.Width;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }





        /// <summary>
        /// Runs when the single-spec option is chosen. Outside of first loading, it resets the
        /// user-defined fields and then recomputes the layout.
        /// </summary>
        private void rdoSingleSpec_Checked(object sender, RoutedEventArgs e)
        {
            // Skipped while the form is first loading, so initial data binding does not reset
            // fields or recompute the layout early.
            if (mblnIsFirstTimeLoading == true)
            {
                return;
            }

            //20231014
            InitUdf();              //初始化自定义字段


            SetVisibleForSpecAndUnit();
        }




        /// <summary>
        /// Does the same as the single-spec handler. The layout method reads which radio button is
        /// checked, so one shared routine serves both modes.
        /// </summary>
        private void rdoMultiSpec_Checked(object sender, RoutedEventArgs e)
        {
            if (mblnIsFirstTimeLoading == true)
            {
                return;
            }

            //20231014
            InitUdf();              //初始化自定义字段

            SetVisibleForSpecAndUnit();
        }


        /// <summary>
        /// Recomputes which panels, price fields and grid columns are visible from the current mode
        /// (single or multi spec), the dual-unit and track-inventory checkboxes, system parameters,
        /// licence and user permissions. Inventory-alert and minimum-price visibility are handled
        /// at the end, so they always follow the outcome of the mode branch.
        /// </summary>
        private void SetVisibleForSpecAndUnit()
        {

                // WPF can raise Checked events while the XAML is still being built, before later
                // named elements have been assigned. Returning when these are null avoids
                // null-reference errors in that phase.
                try
                {
                    //只有在各控件初始化后，才处理
                    if (spBarcode == null)
                    {
                        return;
                    }
            if (spMultiSpec == null)
            {
                return;
            }


                    // Both purchase-price panels are collapsed first and reopened below only when
                    // the user may view cost, so no earlier visible state is left behind.
                    spPurchasePrice.Visibility = Visibility.Collapsed;
                    spPurchasePriceLU.Visibility = Visibility.Collapsed;

                    //-----------------------------
                    if (rdoSingleSpec.IsChecked == true)
                    {

                        // In single-spec mode the picture panel is hidden when the licence allows
                        // multiple product pictures, and shown otherwise.
                        if (gVar.gLicense != null && gVar.gLicense.CanUseMultiProductPic == 1)
                        {
                            spPic.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            spPic.Visibility = Visibility.Visible;
                        }
                        //--------单一规格时----
                        spBarcode.Visibility = Visibility.Visible;
                        txtSingleSpec.Visibility = Visibility.Visible;
                        gridGoodsDetail.Visibility = Visibility.Visible;

                        spRemark.Visibility = Visibility.Visible;

                        // The single-spec opening-stock panel appears only when inventory tracking
                        // is ticked.
                        if (chkTrackInventory.IsChecked == true)
                        {
                            spInitialDataSingleSpec.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            spInitialDataSingleSpec.Visibility = Visibility.Collapsed;
                        }

                        //--------启用多规格时----
                        spMultiSpec.Visibility = Visibility.Collapsed;

                        //------初始化成本---

                        if (gVar.gUser.CanViewCost() == true)
                        {
                            spPurchasePrice.Visibility = Visibility.Visible;

                            // The large-unit purchase price needs both dual units and inventory
                            // tracking to be ticked.
                            if (chkEnabledDualUnits.IsChecked == true && chkTrackInventory.IsChecked == true)
                            {
                                spPurchasePriceLU.Visibility = Visibility.Visible;
                            }

                        }

                        //------------------
                        if (gVar.SysPara.EnabledCustomPriceType1 == true)
                        {
                            spCustomPrice1.Visibility = Visibility.Visible;
                            spCustomPrice1LU.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            spCustomPrice1.Visibility = Visibility.Collapsed;
                            spCustomPrice1LU.Visibility = Visibility.Collapsed;
                        }

                        //-----------------
                        if (gVar.SysPara.EnabledCustomPriceType2 == true)
                        {
                            spCustomPrice2.Visibility = Visibility.Visible;
                            spCustomPrice2LU.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            spCustomPrice2.Visibility = Visibility.Collapsed;
                            spCustomPrice2LU.Visibility = Visibility.Collapsed;
                        }

                        //-----------------
                        if (gVar.SysPara.EnabledCustomPriceType3 == true)
                        {
                            spCustomPrice3.Visibility = Visibility.Visible;
                            spCustomPrice3LU.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            spCustomPrice3.Visibility = Visibility.Collapsed;
                            spCustomPrice3LU.Visibility = Visibility.Collapsed;
                        }

                        //-----------------
                        if (gVar.SysPara.EnabledCustomPriceType4 == true)
                        {
                            spCustomPrice4.Visibility = Visibility.Visible;
                            spCustomPrice4LU.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            spCustomPrice4.Visibility = Visibility.Collapsed;
                            spCustomPrice4LU.Visibility = Visibility.Collapsed;
                        }


                        //-----------------
                        if (gVar.SysPara.EnabledCustomPriceType5 == true)
                        {
                            spCustomPrice5.Visibility = Visibility.Visible;
                            spCustomPrice5LU.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            spCustomPrice5.Visibility = Visibility.Collapsed;
                            spCustomPrice5LU.Visibility = Visibility.Collapsed;
                        }

                        //-----------------
                        //-----------------
                        if (chkEnabledDualUnits.IsChecked == true && gVar.SysPara.EnabledDoubleUnits && chkTrackInventory.IsChecked == true)
                        {
                            txtHintForSmallUnit.Visibility = Visibility.Visible;
                            HintAssist.SetHint(cboSmallUnit, gFun.ReadTextFromLanguage("10659"));


                            //----单一规格下，需支持双计量单位---
                            spDualUnits.Visibility = Visibility.Visible;

                            spPriceForSmallUnit.Visibility = Visibility.Visible; //小单位成本
                            spPriceForLU.Visibility = Visibility.Visible; //大单位成本

                            // The price-calculation icons need edit or admin rights and are not
                            // shown when mintOpType is 3.
                            if (gVar.gUser.GoodsEdit == 1 || gVar.gUser.IsAdmin == 1)
                            {
                                if (mintOpType != 3)
                                {
                                    //需要检查自己是否有修改成本价的权限 20230602
                                    imgCaculateLUPrice.Visibility = Visibility.Visible;
                                    imgCaculateSmallUnitPrice.Visibility = Visibility.Visible;
                                }
                            }

                        }
                        else
                        {
                            //---单一规格下，不支持--双计量单位---
                            txtHintForSmallUnit.Visibility = Visibility.Collapsed;
                            HintAssist.SetHint(cboSmallUnit, gFun.ReadTextFromLanguage("21110"));
                            //------------------
                            spDualUnits.Visibility = Visibility.Hidden;

                            spPriceForSmallUnit.Visibility = Visibility.Visible; //小单位成本
                            spPriceForLU.Visibility = Visibility.Collapsed; //大单位成本

                            imgCaculateLUPrice.Visibility = Visibility.Collapsed;
                            imgCaculateSmallUnitPrice.Visibility = Visibility.Collapsed;

                        }

                        //---------------------
                    }
                    else
                    {
                        //--------启用多规格时----
                        spBarcode.Visibility = Visibility.Collapsed;
                        txtSingleSpec.Visibility = Visibility.Collapsed;



                        // This branch checks cost rights through sysFun.CanViewCost, while the
                        // single-spec branch uses gVar.gUser.CanViewCost.
                        if (sysFun.CanViewCost() == true)
                        {

                            if (!gVar.SysPara.EnableMCurrencyPurchase)
                            {
                                //20240109 在备用采购货币价未开启的情况下显示隐藏主货币或币种
                                spPurchasePriceTitle.Visibility = Visibility.Collapsed;
                            }

                        }

                        gridGoodsDetail.Visibility = Visibility.Collapsed;

                        spRemark.Visibility = Visibility.Collapsed;
                        spInitialDataSingleSpec.Visibility = Visibility.Collapsed;

                        //---------------
                        spMultiSpec.Visibility = Visibility.Visible;

                        spPic.Visibility = Visibility.Collapsed;
                        // Grid column 0 is the opposite of the single-spec picture rule: it is
                        // hidden when the licence allows multiple product pictures, and shown
                        // otherwise.
                        if (gVar.gLicense !=null && gVar.gLicense.CanUseMultiProductPic == 1)
                        {
                            grdMSpec.Columns[0].Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            grdMSpec.Columns[0].Visibility = Visibility.Visible;
                        }

                        // Column 7 is collapsed first and then shown only for admins or users with
                        // cost-view rights.
                        grdMSpec.Columns[7].Visibility = Visibility.Collapsed;
                        // 多规格下，表格里的归属的供应商--------------------
                        if (gVar.gUser.IsAdmin == 1 || gVar.gUser.ViewCost == 1)
                        {
                            grdMSpec.Columns[7].Visibility = Visibility.Visible;
                        }


                        // Column 15 and the "same limit price" checkbox follow the minimum-price
                        // permission.
                        if (gVar.gUser.CanViewMinPrice() == true)
                        {
                            chkSameLimitPrice.Visibility = Visibility.Visible;
                            grdMSpec.Columns[15].Visibility = Visibility.Visible;
                        }
                        else
                        {
                            chkSameLimitPrice.Visibility = Visibility.Collapsed;
                            grdMSpec.Columns[15].Visibility = Visibility.Collapsed;
                        }


                        // Unlike single-spec mode, multi-spec dual units do not depend on
                        // inventory tracking. Per-spec costs are entered in the grid, so the
                        // single-spec cost panels stay collapsed in both cases.
                        if (chkEnabledDualUnits.IsChecked == true && gVar.SysPara.EnabledDoubleUnits)
                        {
                            spDualUnits.Visibility = Visibility.Visible;

                            spPriceForSmallUnit.Visibility = Visibility.Collapsed;// 多规格下，小单位成本不显示-单个规格的

                            spPriceForLU.Visibility = Visibility.Collapsed; // 多规格下，大单位成本不显示-单个规格的

                            imgCaculateLUPriceMSpec.Visibility = Visibility.Visible;
                            imgCaculateSmallUnitPriceMSpec.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            spDualUnits.Visibility = Visibility.Hidden;
                            //------------------
                            spPriceForSmallUnit.Visibility = Visibility.Collapsed; // 多规格下，小单位成本不显示-单个规格的

                            spPriceForLU.Visibility = Visibility.Collapsed; // 多规格下，大单位成本不显示-单个规格的

                            imgCaculateLUPriceMSpec.Visibility = Visibility.Collapsed;
                            imgCaculateSmallUnitPriceMSpec.Visibility = Visibility.Collapsed;
                        }

                        //---------------------
                    }

                    //****************************************20231002

                    SetVisibleForInventoryAlert();


                    #region   =================  最低售价  ==================
                    //---------------------
                    spLimitPrice.Visibility = Visibility.Collapsed;
                    // The minimum-price fields are reset to collapsed and reopened only when the
                    // user may see minimum prices. The large-unit field also needs dual units to
                    // be ticked.
                    spLimitPriceLU.Visibility = Visibility.Collapsed;

                    if (gVar.gUser.CanViewMinPrice() == true)
                    {
                        if (rdoSingleSpec.IsChecked == true)
                        {
                            spLimitPrice.Visibility = Visibility.Visible;
                            if (chkEnabledDualUnits.IsChecked == true)
                            {
                                spLimitPriceLU.Visibility = Visibility.Visible;
                            }
                        }
                        else
                        {
                            grdMSpec.Columns[15].Visibility = Visibility.Visible; //minprice 多规格下，表格里的minprice
                        }

                    }
                    //--------------------------
                    #endregion
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }

        }





        /// <summary>
        /// Shows the inventory-alert controls only when every condition holds: the feature is
        /// available, inventory tracking is ticked, alerts are not set per sub-warehouse, and
        /// alerts are enabled on the form. The minimum-stock input then appears as a single field
        /// in single-spec mode, or as a grid column plus a "same for all" checkbox in multi-spec
        /// mode.
        /// </summary>
        private void SetVisibleForInventoryAlert()
        {
            try
            {
                #region   =================  库存预警  ==================
                // Everything starts collapsed, so each failed condition below only has to leave
                // things as they are.
                spInventoryAlert.Visibility = Visibility.Collapsed;
                spMinStock.Visibility = Visibility.Collapsed;
                chkSameMinStock.Visibility = Visibility.Collapsed;
                grdMSpec.Columns[INDEX_MIN_STOCK].Visibility = Visibility.Collapsed; //minstock 多规格下

                if (sysFun.CanUseInventoryAlert() == true)
                {
                    if (chkTrackInventory.IsChecked == true)
                    {
                        spInventoryAlert.Visibility = Visibility.Visible;

                        //------------------------- 
                        if (gVar.SysPara.IsSubWarehouseAlert == false)
                        {
                            if (chkEnableInventoryAlert.IsChecked == true)
                            {
                                //------------------------- 
                                if (rdoSingleSpec.IsChecked == true)
                                {
                                    spMinStock.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    chkSameMinStock.Visibility = Visibility.Visible;
                                    grdMSpec.Columns[INDEX_MIN_STOCK].Visibility = Visibility.Visible; //minstock 多规格下
                                }
                                //------------------------- 

                            }
                            else
                            {
                                //------------------------- 
                                //不显示
                                //-------------------------

                            }


                        }
                        else
                        {
                            //------------------------- 
                            //不显示
                            //-------------------------

                        }









                    }
                    else
                    {
                        //------------------------- 
                        //不显示
                        //------------------------- 

                    }
                }
                else
                {
                    //------------------------- 
                    //不显示
                    //-------------------------
                }
                #endregion
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


        }







        /// <summary>
        /// Reads the category name and ID from the selected tree item. Selected bubbles up from the
        /// item, so OriginalSource is the TreeViewItem, and its Header is the DataRowView it was
        /// bound to.
        /// </summary>
        private void trvCategory_Selected(object sender, RoutedEventArgs e)
        {
            TreeViewItem item;
            DataRowView rowView;


            item = (e.OriginalSource) as TreeViewItem;

            rowView = item.Header as DataRowView;
            //--------
            string strCategoryName, strCategoryID;
            strCategoryName = rowView["category_name"].ToString();
            strCategoryID = rowView["category_id"].ToString();
        }




        /// <summary>
        /// Only multi-spec mode has a grid to rebuild when units change, so single-spec mode does
        /// nothing here. The optional flag is passed on to decide whether currency is reset as
        /// well.
        /// </summary>
        private void UpdateUnitMSpec(bool blnResetCurrency = false)
        {
            if (rdoMultiSpec.IsChecked == true)
            {
                InitDataForMSpec(false, true, blnResetCurrency); //选择了小单位换成大单位时，需要把成本也处理 20230603 地方20
            }

        }




        /// <summary>
        /// Turning dual units on first recomputes the layout and then rebuilds the multi-spec grid
        /// data, so the grid is refreshed after the layout has been set.
        /// </summary>
        private void chkEnabled2Units_Checked(object sender, RoutedEventArgs e)
        {
            if (mblnIsFirstTimeLoading == true)
            {
                return;
            }

            SetVisibleForSpecAndUnit();
            UpdateUnitMSpec();
        }


        /// <summary>
        /// Turning dual units off follows the same order as turning them on.
        /// </summary>
        private void chkEnabled2Units_Unchecked(object sender, RoutedEventArgs e)
        {
            if (mblnIsFirstTimeLoading == true)
            {
                return;
            }

            SetVisibleForSpecAndUnit();
            UpdateUnitMSpec();
        }




        //================================================
        private bool IsCheckedSpecType(ObservableCollection<SpecTypeClass> lstSpecType, string strId)
        {
            // Returns the checked state of the first spec type whose ID equals strId, or false if
            // none matches. IDs are compared as integers, so "07" matches "7", and an ID that is
            // not numeric throws a FormatException.
            bool blnChecked;

            blnChecked = false;

            for (int i = 0; i < lstSpecType.Count; i++)
            {
                if (int.Parse(lstSpecType[i].SpecTypeID) == int.Parse(strId))
                {
                    blnChecked = lstSpecType[i].IsChecked;
                    break;
                }

            }

            return blnChecked;
        }
        //----------------------


        //------------------------
        private void CopyAllSpecType()
        {
            // Replaces mlstSpecTypeTmp with a snapshot of mlstSpecType made of new objects. Later
            // changes to the live entries' checked state or column numbers therefore do not alter
            // the snapshot.
            mlstSpecTypeTmp.Clear();

            for (int i = 0; i < mlstSpecType.Count; i++)
            {
                SpecTypeClass clsSpecType = new SpecTypeClass();

                clsSpecType.SpecTypeID = mlstSpecType[i].SpecTypeID;
                clsSpecType.SpecTypeName = mlstSpecType[i].SpecTypeName;
                clsSpecType.IsChecked = mlstSpecType[i].IsChecked;
                clsSpecType.GridColNo = mlstSpecType[i].GridColNo;
                //---------------------
                mlstSpecTypeTmp.Add(clsSpecType);
            }

        }

        /// <summary>
        /// Joins every spec-type ID into one comma-separated string, with no separator before the
        /// first ID. For example, IDs 3, 5 and 8 give "3,5,8", and an empty list gives an empty
        /// string.
        /// </summary>
        private string GetAllSpecTypeID()
        {
            string strAllSpecTypeID;

            strAllSpecTypeID = string.Empty;

            try
            {
                for (int i = 0; i < mlstSpecType.Count; i++)
                {
                    if (i > 0)
                    {
                        strAllSpecTypeID += ",";
                    }
                    strAllSpecTypeID += mlstSpecType[i].SpecTypeID;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strAllSpecTypeID;

        }


        /// <summary>
        /// 从数据库加载规格类型
        /// </summary>
        private async System.Threading.Tasks.Task LoadSpecTypeFromDB(bool blnNeedKeepOldData = false)
        {
            // Builds one checkbox per spec type of the current owner, keeping mlstSpecType in the
            // same order as the checkboxes. When multi-spec is disabled, the method returns
            // without touching either the panel or the list.
            try
            {

                if (!gVar.SysPara.EnabledMultipleSpec)
                {
                    return;
                }

                string strSQL;
                string strAllSpecTypeID;

                DataTable dt = new DataTable();
                strSQL = "select * from goods_spec_type where owner_id=@owner_id";

                // In keep-old-data mode, types already in the list are excluded from the query.
                // For example, existing IDs 1 and 2 add "and spec_type_id not in (1,2)", so only
                // new types are appended. If the list is empty, no filter is added.
                if (blnNeedKeepOldData)
                {
                    strAllSpecTypeID = GetAllSpecTypeID(); //取出所有已经存在的规格类型ID

                    if (strAllSpecTypeID.Length > 0)
                    {
                        strAllSpecTypeID = "(" + strAllSpecTypeID + ")";
                        strSQL = strSQL + " and spec_type_id  not in " + strAllSpecTypeID;
                    }
                }

                strSQL += " order by spec_type_id";
                //----------------------
                dt = await MySqlUtil.GetDataTableAsync(strSQL, null, null,
                    new MySqlParameter("@owner_id", gVar.gstrOwnerID));

                // In normal mode the panel and list are cleared only after the query has
                // succeeded. If the query throws, the old checkboxes therefore stay on screen.
                if (!blnNeedKeepOldData)
                {
                    spSpecType.Children.Clear();
                    mlstSpecType.Clear();
                }

                if (dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {

                        CheckBox chk = new CheckBox();
                        // The checkbox Tag holds the spec-type ID, which the checked and unchecked
                        // handlers can use to find the matching type.
                        chk.Tag = dt.Rows[i]["spec_type_id"].ToString();
                        chk.Content = dt.Rows[i]["spec_type_name"].ToString();
                        chk.FontSize = 15;
                        chk.Margin = new Thickness(10, 0, 0, 0);
                        chk.Checked += chkSpecType_Checked; //20230601
                        chk.Unchecked += chkSpecType_Unchecked; 


                        // A new CheckBox is already unchecked, so setting false changes nothing
                        // and raises no Unchecked event, even though the handlers are already
                        // attached.
                        chk.IsChecked = false;
                        spSpecType.Children.Add(chk);


                        SpecTypeClass clsClass;
                        clsClass = new SpecTypeClass();

                        clsClass.SpecTypeID = dt.Rows[i]["spec_type_id"].ToString();
                        clsClass.SpecTypeName = dt.Rows[i]["spec_type_name"].ToString();
                        clsClass.IsChecked = chk.IsChecked.Value;
                        // GridColNo starts at 0 for every newly loaded type.
                        clsClass.GridColNo = 0;

                        mlstSpecType.Add(clsClass);


                    }

                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


        }

        /// <summary>
        /// 从数据库加载规格
        /// </summary>
        /// <param name="wpCheckBoxGroup">checkbox分组</param>
        /// <param name="strSpecTypeID">规格类型ID</param>
        /// <param name="strSpecTypeName">规格类型名称</param>
        private async System.Threading.Tasks.Task LoadSpecFromDB(WrapPanel wpCheckBoxGroup, string strSpecTypeID, string strSpecTypeName)
        {
            // Replaces the contents of one checkbox group with the specs of a single spec type for
            // the current owner, and appends a matching SpecClass to mlstSpec for each spec. The
            // group's Tag is set to the spec-type ID so the group can be traced back to its type.
            try
            {
                DataTable dt = new DataTable();

                dt = await MySqlUtil.GetDataTableAsync("select * from goods_spec" +
                                      "  where owner_id=@owner_id and spec_type_id=@spec_type_id  order by spec_id",
                                      null, null,
                                      new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                                      new MySqlParameter("@spec_type_id", strSpecTypeID));

                wpCheckBoxGroup.Children.Clear();
                wpCheckBoxGroup.Tag = strSpecTypeID; //20230616

                if (dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        string strSpecID;

                        strSpecID = dt.Rows[i]["spec_id"].ToString();


                        CheckBox chk = new CheckBox();
                        chk.Checked += chkSpec_Checked;
                        chk.Unchecked += chkSpec_Unchecked;

                        // The spec checkbox Tag combines type and spec IDs with a hyphen, e.g.
                        // type 3 and spec 12 give "3-12".
                        chk.Tag = strSpecTypeID + "-" + dt.Rows[i]["spec_id"].ToString();
                        chk.Content = dt.Rows[i]["spec_name"].ToString();
                        chk.FontSize = 15;
                        chk.Margin = new Thickness(20, 0, 0, 0);
                        wpCheckBoxGroup.Children.Add(chk);



                        //---------------
                        SpecClass clsClass;

                        clsClass = new SpecClass();

                        clsClass.SpecTypeID = strSpecTypeID;
                        clsClass.SpecTypeName = strSpecTypeName;
                        clsClass.SpecID = dt.Rows[i]["spec_id"].ToString();
                        clsClass.SpecName = dt.Rows[i]["spec_name"].ToString();
                        clsClass.IsChecked = false;

                        // Entries are appended to mlstSpec without removing any earlier entries
                        // for the same type.
                        mlstSpec.Add(clsClass);
                        //--------------------
                    }

                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }



        /// <summary>
        /// Adds checkboxes and list entries only for specs of this type that are not yet in
        /// mlstSpec. The group is not cleared, so existing checkboxes keep their checked state.
        /// This query filters by spec type only, with no owner condition.
        /// </summary>
        private async System.Threading.Tasks.Task RefreshSpec(WrapPanel wpCheckBoxGroup, string strSpecTypeID, string strSpecTypeName)
        {
            try
            {
                string strSpecID;

                DataTable dt = new DataTable();

                dt = await MySqlUtil.GetDataTableAsync("select * from goods_spec" +
                                      "  where spec_type_id=@spec_type_id  order by spec_id",
                                      null, null,
                                      new MySqlParameter("@spec_type_id", strSpecTypeID));

                if (dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        strSpecID = dt.Rows[i]["spec_id"].ToString();

                        // Specs are matched by ID alone across the whole mlstSpec list, not only
                        // within this type.
                        if (!ExistSpec(strSpecID))
                        {


                            CheckBox chk = new CheckBox();
                            chk.Checked += chkSpec_Checked;
                            chk.Unchecked += chkSpec_Unchecked;
                            chk.Tag = strSpecTypeID + "-" + dt.Rows[i]["spec_id"].ToString();
                            chk.Content = dt.Rows[i]["spec_name"].ToString();
                            chk.FontSize = 15;
                            chk.Margin = new Thickness(20, 0, 0, 0);
                            wpCheckBoxGroup.Children.Add(chk);
                            //----------------
                            SpecClass clsClass;

                            clsClass = new SpecClass();

                            clsClass.SpecTypeID = strSpecTypeID;
                            clsClass.SpecTypeName = strSpecTypeName;
                            clsClass.SpecID = dt.Rows[i]["spec_id"].ToString();
                            clsClass.SpecName = dt.Rows[i]["spec_name"].ToString();
                            clsClass.IsChecked = false;

                            mlstSpec.Add(clsClass);
                            //--------------------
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
        /// Returns true as soon as an mlstSpec entry has the same spec ID, otherwise false.
        /// string.Compare here is case-sensitive and uses the current culture.
        /// </summary>
        private bool ExistSpec(string strSpecID)
        {
            bool blnExist;

            blnExist = false;

            try
            {

                for (int i = 0; i < mlstSpec.Count; i++)
                {
                    if (string.Compare(mlstSpec[i].SpecID, strSpecID) == 0)
                    {
                        blnExist = true;
                        break;
                    }
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnExist;
        }



    }





}
