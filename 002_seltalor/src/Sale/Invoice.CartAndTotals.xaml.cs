/*
 * Manages the line items and totals of a sales invoice, or of a sales return when mblnIsReturn is
 * set. Goods enter the shared mcolGoodsChose collection in three ways: sales-order detail rows
 * through AddMultipleSO and AddItemFromMultipleSO, single goods through AddToCart, and extra batch
 * rows through AddBatchNo. Rows whose GoodsID is null count as blank entry rows; every scan skips
 * them, and an incoming order row overwrites one found at the end. After rows change, UpdateTotal
 * re-sums the collection and rewrites the subtotal, tax, total, deposit and payment boxes, while
 * mintSN hands out row serial numbers until ClearData resets it. Most methods catch exceptions and
 * show them in a message box.
 */
using seltalor.Util;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySqlConnector;  // MySQL .NET Connector  
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using System.Threading.Tasks;

namespace seltalor.Sale
{
    /// <summary>
    /// Invoice.xaml 的交互逻辑
    /// </summary>
    public partial class Invoice : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Builds one GoodsChoseClass from row intIndex of an order-detail table and puts it in
        /// mcolGoodsChose. Returns true once the row is stored and false if any step throws. The
        /// grid-mode flags set at the start stay set even when a later parse fails.
        /// </summary>
        private bool AddItemFromMultipleSO(DataTable dataTable, int intIndex, int intIsTaxInclusive)
        {
            bool blnAddSuccessfully = false;
            try
            {
                //将dataGrid显示成为订单
                mblnIsMultipleSO = true;
                // Switches the grid into order mode first: order-quantity columns shown, the
                // inventory checkbox cleared, and mintSN advanced, so that mintSN 4 gives this row
                // SN and RowNo 5.
                SetGridOrderQtyVisible(true);
                chkShowInventory.IsChecked = false;
                mintSN = mintSN + 1;
                GoodsChoseClass o = new GoodsChoseClass();
                o.IsNewAdded = true;
                o.IsEnabled = true;
                o.SN = mintSN.ToString();
                o.RowNo = mintSN.ToString();
                o.SOID = dataTable.Rows[intIndex]["soid"].ToString();
                o.SONo = dataTable.Rows[intIndex]["so_no"].ToString();
                o.RowIDOfSODetail = dataTable.Rows[intIndex]["row_id_of_so_detail"].ToString();
                o.GoodsID = dataTable.Rows[intIndex]["goods_id"].ToString();
                // Brand, barcode, model and spec are copied only when the system turns them on, so
                // those columns need to exist in the table only in that case.
                if (gVar.SysPara.EnabledBrand)
                {
                    o.BrandName = dataTable.Rows[intIndex]["brand_name"].ToString();
                }
                o.GoodsCode = dataTable.Rows[intIndex]["goods_code"].ToString();
                if (gVar.SysPara.EnabledBarcode)
                {
                    o.Barcode = dataTable.Rows[intIndex]["barcode"].ToString();
                }
                o.GoodsName = dataTable.Rows[intIndex]["goods_name"].ToString();
                if (gVar.SysPara.EnabledModel)
                {
                    o.Model = dataTable.Rows[intIndex]["model"].ToString();
                }
                if (gVar.SysPara.EnabledSpec)
                {
                    o.Spec = dataTable.Rows[intIndex]["spec"].ToString();
                }
                o.Remark = dataTable.Rows[intIndex]["remark"].ToString();
                o.MaxLengthQty = sysFun.GetMaxLengthQty();
                o.MaxLengthPrice = sysFun.GetMaxLengthPrice();
                o.MaxLengthAmount = sysFun.GetMaxLengthAmount();

                o.UnitID = dataTable.Rows[intIndex]["unit_id"].ToString();
                o.UnitName = dataTable.Rows[intIndex]["unit_name_new"].ToString();
                // The big unit is used only when the system and this goods row both enable double
                // units. Otherwise the row has no big unit and a conversion rate of 1.
                if (gVar.SysPara.EnabledDoubleUnits && int.Parse(dataTable.Rows[intIndex]["enabled_double_units"].ToString()) == (int)gVar.YesNo.Yes)
                {
                    o.EnabledDoubleUnits = true;
                    o.BigUnitID = dataTable.Rows[intIndex]["big_unit_id"].ToString();
                    o.BigUnitName = dataTable.Rows[intIndex]["big_unit_name"].ToString();
                    o.UnitConversionRate = gFun.MyRound(decimal.Parse(dataTable.Rows[intIndex]["unit_conversion_rate"].ToString()), gVar.SysPara.ConversationRateDP);
                }
                else
                {
                    o.EnabledDoubleUnits = false;
                    o.BigUnitID = null;
                    o.BigUnitName = null;
                    o.UnitConversionRate = 1;
                }
                o.SmallUnitID = dataTable.Rows[intIndex]["small_unit_id"].ToString();
                o.SmallUnitName = dataTable.Rows[intIndex]["small_unit_name"].ToString();
                // Unit IDs are compared as integers. If the order line's unit is not the small
                // unit, the displayed unit name becomes the big unit's name.
                if (int.Parse(o.UnitID) == int.Parse(o.SmallUnitID))
                {
                    o.UsingSmallUnit = true;
                }
                else
                {
                    o.UnitName = o.BigUnitName;
                    o.UsingSmallUnit = false;
                }
                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    if (gVar.SysPara.EnabledGoodsUDF1)
                    {
                        // Each UDF value is copied only when the global switch, its own switch and
                        // a non-DBNull value all hold; otherwise the property keeps whatever the
                        // new object had.
                        if (!(dataTable.Rows[intIndex]["goods_udf1"] is System.DBNull))
                        {
                            o.UDF1 = dataTable.Rows[intIndex]["goods_udf1"].ToString();
                        }
                    }
                    if (gVar.SysPara.EnabledGoodsUDF2)
                    {
                        if (!(dataTable.Rows[intIndex]["goods_udf2"] is System.DBNull))
                        {
                            o.UDF2 = dataTable.Rows[intIndex]["goods_udf2"].ToString();
                        }
                    }
                    if (gVar.SysPara.EnabledGoodsUDF3)
                    {
                        if (!(dataTable.Rows[intIndex]["goods_udf3"] is System.DBNull))
                        {
                            o.UDF3 = dataTable.Rows[intIndex]["goods_udf3"].ToString();
                        }
                    }
                    if (gVar.SysPara.EnabledGoodsUDF4)
                    {
                        if (!(dataTable.Rows[intIndex]["goods_udf4"] is System.DBNull))
                        {
                            o.UDF4 = dataTable.Rows[intIndex]["goods_udf4"].ToString();
                        }
                    }
                    if (gVar.SysPara.EnabledGoodsUDF5)
                    {
                        if (!(dataTable.Rows[intIndex]["goods_udf5"] is System.DBNull))
                        {
                            o.UDF5 = dataTable.Rows[intIndex]["goods_udf5"].ToString();
                        }
                    }
                }
                // IsEnabled was set to true above, so in this path tax-rate editing depends only
                // on CanModifySalesTaxRate.
                if (o.IsEnabled && gVar.SysPara.CanModifySalesTaxRate)
                {
                    o.IsEnabledTaxRate = true;
                }
                else
                {
                    o.IsEnabledTaxRate = false;
                }
                o.IsVisibleForSwitchUnitIcon = false;
                o.EnabledBatchNo = false;
                // Batch numbers apply only when the system setting is on and the goods row's
                // enabled_batch_no equals Yes.
                if (gVar.SysPara.EnabledBatchNo && int.Parse(dataTable.Rows[intIndex]["enabled_batch_no"].ToString()) == (int)gVar.YesNo.Yes)
                {
                    o.EnabledBatchNo = true;
                }

                // Quantities are formatted with thousands separators to QtyDP places. Unshipped is
                // order minus shipped, so an order of 10 with 4 shipped gives 6.
                o.OrderQTY = gFun.Thousands(decimal.Parse(dataTable.Rows[intIndex]["order_qty_new"].ToString()), gVar.SysPara.QtyDP).ToString();
                o.ShippedQTY = gFun.Thousands(decimal.Parse(dataTable.Rows[intIndex]["shipped_qty_new"].ToString()), gVar.SysPara.QtyDP).ToString();
                o.UnShippedQTY = gFun.Thousands(decimal.Parse(dataTable.Rows[intIndex]["order_qty_new"].ToString()) - decimal.Parse(dataTable.Rows[intIndex]["shipped_qty_new"].ToString()), gVar.SysPara.QtyDP).ToString();
                
                // The quantity to ship starts as the unshipped remainder, 6 in the example above.
                string strQTY = o.UnShippedQTY;
                o.WarehouseID = WarehouseUtil.GetDefaultWarehouseID(INDEX_UNIT_PRICE, mcolGoodsChose).ToString();
                o.QTY = strQTY;
                o.UnitPrice = gFun.Thousands(decimal.Parse(dataTable.Rows[intIndex]["unit_price_new"].ToString()), gVar.SysPara.PriceDP).ToString();
                // With per-row discount, Off is the complement of the rate, so a discount rate of
                // 85 gives Off 15. Without it the row is at full price: rate 100, Off 0, and the
                // discounted price equal to the unit price.
                if (gVar.SysPara.EnabledSingleRowDiscount)
                {
                    o.DiscountRate = gFun.MyRound(decimal.Parse(dataTable.Rows[intIndex]["discount_rate"].ToString()), gVar.SysPara.DiscRateDP).ToString();
                    o.Off = gFun.MyRound(100 - decimal.Parse(dataTable.Rows[intIndex]["discount_rate"].ToString()), gVar.SysPara.DiscRateDP).ToString();
                    o.DiscPrice = gFun.Thousands(decimal.Parse(dataTable.Rows[intIndex]["price_after_discount"].ToString()), gVar.SysPara.PriceDP).ToString();
                }
                else
                {
                    o.DiscountRate = "100";
                    o.Off = "0";
                    o.DiscPrice = o.UnitPrice;
                }
                o.TaxRate = gFun.Thousands(decimal.Parse(dataTable.Rows[intIndex]["tax_rate"].ToString()), gVar.SysPara.TaxRateDP).ToString();
                o.Tax = gFun.Thousands(decimal.Parse(dataTable.Rows[intIndex]["tax_new"].ToString()), gVar.SysPara.AmountDP).ToString();
                o.TaxedPrice = gFun.Thousands(decimal.Parse(dataTable.Rows[intIndex]["taxed_price_new"].ToString()), gVar.SysPara.PriceDP).ToString();
                o.TaxedDiscPrice = gFun.Thousands(decimal.Parse(dataTable.Rows[intIndex]["taxed_disc_price_new"].ToString()), gVar.SysPara.PriceDP).ToString();
                // Amounts are computed here from quantity times discounted price instead of being
                // read from the table, so 6 at 12.50 gives 75.00. The taxed amount uses the taxed
                // discounted price in the same way.
                o.Amount = gFun.Thousands(decimal.Parse(o.QTY) * decimal.Parse(o.DiscPrice), gVar.SysPara.AmountDP);
                o.TaxedAmount = gFun.Thousands(decimal.Parse(o.QTY) * decimal.Parse(o.TaxedDiscPrice), gVar.SysPara.AmountDP);
                // The Displayed* fields take the taxed or the untaxed figures depending on
                // intIsTaxInclusive.
                if (intIsTaxInclusive == (int)gVar.YesNo.Yes)
                {
                    o.DisplayedAmount = o.TaxedAmount;
                    o.DisplayedPrice = o.TaxedPrice;
                    o.DisplayedDiscPrice = o.TaxedDiscPrice;
                }
                else
                {
                    o.DisplayedAmount = o.Amount;
                    o.DisplayedPrice = o.UnitPrice;
                    o.DisplayedDiscPrice = o.DiscPrice;
                }

                // Minimum-price limits are read only when min price is enabled, and the big-unit
                // limit only for double-unit rows.
                if (gVar.SysPara.EnabledMinPrice)
                {
                    o.LimitPriceSmallUnit = gFun.MyRound(decimal.Parse(dataTable.Rows[intIndex]["limit_price"].ToString()), gVar.SysPara.PriceDP).ToString();
                    if (o.EnabledDoubleUnits)
                    {
                        o.LimitPriceBigUnit = gFun.MyRound(decimal.Parse(dataTable.Rows[intIndex]["limit_price_big_unit"].ToString()), gVar.SysPara.PriceDP).ToString();
                    }
                }
                // Price-history icon, price editability and currency are applied after all prices
                // have been set on the row.
                sysFun.SetVisiblePriceHistoryIcon(o, (int)gVar.enumDocCategory.SALES);
                sysFun.SetEnabledPrice(o, (int)gVar.enumDocCategory.SALES);

                CurrencyClass.SetCurrencyToGoodsObject((int)seltalor.Util.gVar.enumDocCategory.SALES, o, moCSCurreny);

                // A trailing row with no GoodsID is replaced in place. Otherwise, and when the
                // list is empty, the new row is appended.
                if (mcolGoodsChose.Count > 0)
                {
                    if (mcolGoodsChose[mcolGoodsChose.Count - 1].GoodsID == null)
                    {
                        mcolGoodsChose[mcolGoodsChose.Count - 1] = o;
                    }
                    else
                    {
                        mcolGoodsChose.Add(o);
                    }
                }
                else
                {
                    mcolGoodsChose.Add(o);
                }

                blnAddSuccessfully = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnAddSuccessfully;
        }

        /// <summary>
        /// Returns true when any non-blank row in mcolGoodsChose already carries this order-detail
        /// row ID. Rows with a null GoodsID or RowIDOfSODetail are skipped. If a stored ID fails to
        /// parse, the message is shown and false is returned.
        /// </summary>
        private bool ExistRowIDOfSODetail(int intRowIDOfSODetail)
        {
            bool blnExist = false;
            try
            {
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null)
                    {
                        if(mcolGoodsChose[i].RowIDOfSODetail != null)
                        { 
                            if (int.Parse(mcolGoodsChose[i].RowIDOfSODetail) == intRowIDOfSODetail)
                            {
                                blnExist = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnExist;
        }

        /// <summary>
        /// Adds order-detail rows and returns how many were added. With blnAddAll every table row
        /// is tried. Otherwise only intIndex is added, checked against intRowIDOfSODetail. Totals
        /// are not recomputed here; mblnNeedToRefreshTotalQTY is raised instead.
        /// </summary>
        public int AddMultipleSO(DataTable dataTable, bool blnAddAll, int intRowIDOfSODetail = -1, int intIndex = -1)
        {
            int i, intRowIDOfSODetail2;
            int intGetValue = 0;
            int intExist = 0;
            try
            {
                
                if (blnAddAll)
                {
                    for (i = 0; i < dataTable.Rows.Count; i++)
                    {
                        intRowIDOfSODetail2 = int.Parse(dataTable.Rows[i]["row_id_of_so_detail"].ToString());
                        // Rows already in the list are counted, not added. A failed add stops the
                        // loop and returns the count so far.
                        if (!ExistRowIDOfSODetail(intRowIDOfSODetail2))
                        {
                            if (AddItemFromMultipleSO(dataTable, i, mintIsTaxInclusive))
                            {
                                intGetValue = intGetValue + 1;
                            }
                            else
                            {
                                return intGetValue;
                            }
                            if (!mblnNeedToRefreshTotalQTY)
                            {
                                mblnNeedToRefreshTotalQTY = true;
                            }
                        }
                        else
                        {
                            intExist = intExist + 1;
                        }
                    }
                    // The notice appears only when the table is non-empty and every row was
                    // already present. With three rows of which two exist, one is added, 1 is
                    // returned and nothing is shown.
                    if (intExist == dataTable.Rows.Count && intExist > 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11521"));
                    }
                }
                else
                {
                    // In single mode a duplicate shows a notice and returns 0 before anything is
                    // added.
                    if (ExistRowIDOfSODetail(intRowIDOfSODetail))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11519"));
                        return intGetValue;
                    }
                    if (AddItemFromMultipleSO(dataTable, intIndex, mintIsTaxInclusive))
                    {
                        intGetValue = intGetValue + 1;
                        mblnNeedToRefreshTotalQTY = true;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return intGetValue;
        }

        /// <summary>
        /// Adds a goods item to the list and returns whether it got through. Depending on settings
        /// it may be refused, merged into an existing row, copied from the linked sales order, or
        /// loaded from the database by sysFun.AddItemToListFromDB.
        /// </summary>
        public async Task<bool> AddToCart(string strGoodsID, decimal decQtyToAdd = 1, bool blnSpecifyUnit = false, int intIsUsingSU = (int)gVar.YesNo.Yes, bool blnCheckIfAlreadyAdded = true, bool blnShowMsgIfExist = true, string strWarehouseIDFromSelectGoods = null, bool blnIsFromPopup = false, int intSNPopup = -1, GS1Class oGS1 = null)
        {
            int i, intGoodsID;
            int intIndexInSO = -1, intIndexInSelected = -1;
            bool blnSuccess = false;
            bool blnExist = false;
            try
            {
                //销售订单下推的有前缀部门设置，必须按照订单上的货号来添加
                if (IsValidSOID() && gVar.SysPara.EnabledProhibitNonOrderItem)
                {
                    // When the document comes from a valid order and non-order items are
                    // prohibited, the goods must match a line in mcolGoodsSO. The index found is
                    // kept for copying later, and a miss refuses the add.
                    intGoodsID = int.Parse(strGoodsID);
                    blnExist = false;
                    for (i = 0; i < mcolGoodsSO.Count; i++)
                    {
                        if (int.Parse(mcolGoodsSO[i].GoodsID) == intGoodsID)
                        {
                            intIndexInSO = i;
                            blnExist = true;
                            break;
                        }
                    }
                    if (!blnExist)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11371"));
                        return false;
                    }
                }
                if (blnCheckIfAlreadyAdded)
                {
                    for (i = 0; i < mcolGoodsChose.Count; i++)
                    {
                        // Only the first row with the same GoodsID is considered.
                        if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].GoodsID.Equals(strGoodsID))
                        {
                            // If duplicates are allowed, the user may be asked to confirm.
                            // Answering No aborts; otherwise the loop stops and a new row is added
                            // below.
                            if (gVar.SysPara.AllowSameItemOnList)
                            {
                                if (blnShowMsgIfExist)
                                {
                                    if (MessageBox.Show(gFun.ReadTextFromLanguage("30212") + "\n"  //添加的货号已在上一行，请问是否确定添加该商品？
                                    + gFun.ReadTextFromLanguage("30213") + mcolGoodsChose[i].GoodsCode + "\n"  //货号：
                                    + gFun.ReadTextFromLanguage("10072") + mcolGoodsChose[i].GoodsName,
                                    gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.No)
                                    {
                                        return false;
                                    }
                                }
                                break;
                            }
                            else
                            {
                                // If duplicates are not allowed, a popup add is refused, while a
                                // normal add merges into the existing row and returns without
                                // adding a row.
                                if(blnIsFromPopup)
                                {
                                    MessageBox.Show(gFun.ReadTextFromLanguage("11628"));
                                    return false;
                                }
                                if (mcolGoodsChose[i].QTY != null && mcolGoodsChose[i].QTY.Length > 0)
                                {
                                    // The merged quantity is built from the absolute value. For a
                                    // return it is kept negative, so -2 plus 1 gives -3; for a
                                    // sale 2 plus 1 gives 3. A row with an empty quantity is left
                                    // as it is, but totals still refresh.
                                    decimal dec = Math.Abs(decimal.Parse(mcolGoodsChose[i].QTY));
                                    if (mblnIsReturn)
                                    {
                                        dec = -dec - decQtyToAdd;
                                    }
                                    else
                                    {
                                        dec = dec + decQtyToAdd;
                                    }
                                    mcolGoodsChose[i].QTY = dec.ToString();
                                    SalesClass.UpdateAmount(ref mcolGoodsChose, i, true);
                                }
                                UpdateTotal();
                                return true;
                            }

                        }
                    }
                }
                // For a popup add, the row to replace is found by its serial number. It stays -1
                // when intSNPopup is negative or no row matches.
                if(blnIsFromPopup)
                {
                    if (intSNPopup >= 0)
                    {
                        intIndexInSelected = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, intSNPopup.ToString());
                    }
                }
                // With an order restriction and a matched order line, the row is copied from that
                // line. A popup replaces its row only when one was found; otherwise the copy is
                // appended.
                if (IsValidSOID() && gVar.SysPara.EnabledProhibitNonOrderItem && intIndexInSO >= 0)
                {
                    GoodsChoseClass o = CopyGoodFromSO(mcolGoodsSO[intIndexInSO]);

                    if (blnIsFromPopup)
                    {
                        if (intIndexInSelected >= 0)
                        {
                            mcolGoodsChose[intIndexInSelected] = o;
                        }
                    }
                    else
                    {
                        mcolGoodsChose.Add(o);

                    }
                }
                else
                {
                    (blnSuccess, mintSN) = await sysFun.AddItemToListFromDB(INDEX_UNIT_PRICE, mcolGoodsChose, strGoodsID,
                        mintSN, moCS, moCSCurreny, grd, txtTaxRate.Text.Trim(), chkShowInventory.IsChecked == true,
                        mblnIsReturn,
                        blnIsFromPopup,
                        intIndexInSelected,
                        decQtyToAdd, blnSpecifyUnit, intIsUsingSU, oGS1, mintIsTaxInclusive
                    );
                }

                // Every path that reaches this point without throwing returns true, because
                // blnSuccess is set after the totals and batch-number visibility are refreshed.
                UpdateTotal();
                SetVisibleBatchNo();
                mblnNeedToRefreshTotalQTY = true;
                blnSuccess = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnSuccess;
        }
        /// <summary>
        /// Attaches a LayoutUpdated handler that scrolls scrMain to the end the next time layout
        /// runs while mblnNeedScrollToEnd is set. It then clears the flag, so later layouts do not
        /// scroll again until the flag is raised.
        /// </summary>
        private void ScrollToBottom()
        {
            scrMain.LayoutUpdated += new EventHandler(delegate (object s, EventArgs e)
            {
                if (mblnNeedScrollToEnd)
                {
                    scrMain.ScrollToEnd();
                    mblnNeedScrollToEnd = false;
                }
            });
        }
        /// <summary>
        /// Passes the chosen batch rows to sysFun.HandleSelectBatchNo and keeps the serial number
        /// it returns, so the next row numbering continues from there.
        /// </summary>
        public async Task<bool> AddBatchNo(int intIndex, int intTotalChecked, DataTable dataTable)
        {
            bool blnSuccess = false;
            try
            {
                (var intIndex2LastBatch, int new_mintSN) = await sysFun.HandleSelectBatchNo(mcolGoodsChose, intIndex, dataTable, mintSN);
                mintSN = new_mintSN;

                // When two or more batches are checked, the row count, the row numbers and the
                // scroll position to the last row are refreshed here.
                if (intTotalChecked >= 2)
                {
                    //选择了多个批号
                    txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
                    sysFun.UpdateAllRowNo(mcolGoodsChose);
                    sysFun.DatagridScrollIntoRow(grd, mcolGoodsChose.Count - 1);
                }

                blnSuccess = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnSuccess;
        }

        private async void btnSaveAndNew_Click(object sender, RoutedEventArgs e)
        {
            await Save(sender, true, true, true);
        }


        /// <summary>
        /// Resets the invoice entry area. The customer is cleared when the current customer has the
        /// retail price level or when the caller asks for it.
        /// </summary>
        private void ClearData(bool blnNeedClearCustomer = false)
        {
            try
            {
                if ((moCS != null && moCS.price_level_id == (int)gVar.enumPriceLevel.PRICE_RETAIL) | blnNeedClearCustomer)
                {
                    cboCustomer.SelectedIndex = -1;
                }
                txtCustomerPONo.Text = "";
                spOrderVoucherNo.Visibility = Visibility.Hidden;

                // The serial counter is reset before clearing, so AddEmptyGoodsItem, which takes
                // mintSN by ref, starts numbering from zero. A blank entry row is added only while
                // a customer is still selected.
                mintSN = 0;
                mcolGoodsChose.Clear();
                if (cboCustomer.SelectedValue != null)
                {
                    sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, (int)gVar.enumDocCategory.SALES, txtTotalRows, (int)gVar.enumDocCategory.SALES,mblnIsReturn);
                }

                // This runs after AddEmptyGoodsItem, so the total-rows box ends up blank even
                // though that call was handed it.
                txtTotalRows.Text = "";
                txtTotalQty.Text = "";
                txtSubtotal.Text = "";
                txtTotalTax.Text = "";
                txtTaxedSubtotal.Text = "";
                // Shipping and other fees go back to "0" instead of empty because UpdateTotal
                // parses these boxes as decimals. UpdateTotal uses the adjustment only when
                // gFun.IsDecimal accepts it.
                txtShipping.Text = "0";
                txtOtherFees.Text = "0";
                txtTotalAmount.Text = "";
                txtAdjustment.Text = "-";
                txtTotalAmountAfterDiscount.Text = "";
                txtTotalPaid.Text = "";
                txtBalanceDue.Text = "";
                txtThisPayment.Text = "";
                txtPaymentReceived.Text = "";
                txtSmallChange.Text = "";
                txtDesc.Text = "";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        private void txtPrice_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {

        }


        /// <summary>
        /// Loads customers from the database into cboCustomer and mcolCustomers, showing a wait
        /// cursor if asked. The finally block always restores the cursor.
        /// </summary>
        private async Task<bool> LoadCustomers(bool blnShowWaitCursors, bool blnReload)
        {
            bool blnSuccess = false;
            try
            {
                if (blnShowWaitCursors) Mouse.OverrideCursor = Cursors.Wait;

                // Only a successful load copies the customers and clears the refresh flag for the
                // current mode, return or invoice. The method still returns true when the load
                // reports false, as long as nothing threw.
                if (await sysFun.LoadCSToCollectionFromDB(true, blnReload))
                {
                    sysFun.CopyCSFromGlobal(cboCustomer, ref mcolCustomers,true,true,false,true);

                    if(mblnIsReturn)
                    {
                        gVar.NeedRefreshCustomer_SalesReturn = false;
                    }
                    else
                    {
                        gVar.NeedRefreshCustomer_Invoice = false;
                    }
                }
                
                blnSuccess = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (blnShowWaitCursors) Mouse.OverrideCursor = null;
            }
            return blnSuccess;

        }

        /// <summary>
        /// Recomputes all totals from mcolGoodsChose and writes them to the summary boxes,
        /// including the deposit deduction and the prefilled payment.
        /// </summary>
        private async void UpdateTotal(bool blnNeedUpdateAmount = false)
        {
            int i;
            decimal decTotalQTY = 0;
            decimal decTotalTaxAmount = 0;
            decimal decTotalAmount = 0;
            decimal decTotalTaxedAmount = 0;
            decimal decTaxRate, dec_taxed_subtotal, dec_shipping, dec_other_fee, dec_total_amount, dec_temp_adjustment;
            try
            {
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    // Blank rows are skipped. A quantity is summed only when it passes
                    // gFun.IsDecimal, so a half-typed value does not stop the total.
                    if (mcolGoodsChose[i].GoodsID != null)
                    { 
                        if ( mcolGoodsChose[i].QTY != null && mcolGoodsChose[i].QTY.Trim().Length > 0 && gFun.IsDecimal(mcolGoodsChose[i].QTY))
                        {
                            decTotalQTY = decTotalQTY + decimal.Parse(mcolGoodsChose[i].QTY);
                        }
                        // When asked, and not during the first load, each row's amounts are
                        // checked before they are read below, so the sums use the corrected
                        // values.
                        if (!mblnIsFirstTimeLoading & blnNeedUpdateAmount)
                        {
                            DispalyedPriceClass.CheckDisplayedAmountIsCorrect(mcolGoodsChose, i, (int)gVar.enumDocCategory.SALES, mintIsTaxInclusive);
                            DispalyedPriceClass.CheckAmountIsCorrect(mcolGoodsChose, i, (int)gVar.enumDocCategory.SALES, mintIsTaxInclusive);
                            DispalyedPriceClass.CheckTaxedAmountIsCorrect(mcolGoodsChose, i, (int)gVar.enumDocCategory.SALES, mintIsTaxInclusive);
                        }

                        if (mcolGoodsChose[i].Amount != null && mcolGoodsChose[i].Amount.Length > 0)
                        {
                            decTotalAmount = decTotalAmount + decimal.Parse(mcolGoodsChose[i].Amount);
                        }
                        if (mcolGoodsChose[i].TaxedAmount != null && mcolGoodsChose[i].TaxedAmount.Length > 0)
                        {
                            decTotalTaxedAmount = decTotalTaxedAmount + decimal.Parse(mcolGoodsChose[i].TaxedAmount);
                        }

                        // Per-row tax is summed only in taxed-price mode. Otherwise, with sales
                        // tax on, tax comes from the header rate applied to the untaxed total: 200
                        // at rate 13 gives 26.
                        if (gVar.SysPara.EnabledSalesTaxedPrice)
                        {

                            if (mcolGoodsChose[i].Tax != null && mcolGoodsChose[i].Tax.Length > 0 && gFun.IsDecimal(mcolGoodsChose[i].Tax))
                            {
                                decTotalTaxAmount = decTotalTaxAmount + decimal.Parse(mcolGoodsChose[i].Tax);
                            }

                        }

                    }
                }
                if (gVar.SysPara.EnabledSalesTax)
                {
                    if (!gVar.SysPara.EnabledSalesTaxedPrice)
                    {
                        string strTaxRate = txtTaxRate.Text.Trim();
                        if (strTaxRate.Length <= 0) strTaxRate = "0";
                        decTaxRate = decimal.Parse(strTaxRate) / 100;
                        decTotalTaxAmount = gFun.MyRound(decTotalAmount *  decTaxRate, gVar.SysPara.AmountDP);
                    }
                }
                else
                {
                    decTotalTaxAmount = 0;
                }
                txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
                txtTotalQty.Text = gFun.Thousands(decTotalQTY, gVar.SysPara.QtyDP);
                if (gVar.SysPara.EnabledShippingInSales)
                {
                    if (txtShipping.Text.Trim().Length <= 0) txtShipping.Text = "0";
                    dec_shipping = gFun.MyRound(decimal.Parse(txtShipping.Text.Trim()), gVar.SysPara.AmountDP);
                }
                else
                {
                    dec_shipping = 0;
                }
                if (txtOtherFees.Text.Trim().Length <= 0) txtOtherFees.Text = "0";
                dec_other_fee = gFun.MyRound(decimal.Parse(txtOtherFees.Text.Trim()), gVar.SysPara.AmountDP);
                
                // Tax-inclusive mode derives the subtotal from the taxed total (226 - 26 = 200).
                // Tax-exclusive mode derives the taxed total (200 + 26 = 226).
                if (mintIsTaxInclusive == (int)gVar.YesNo.Yes)
                {
                    decTotalAmount = decTotalTaxedAmount - decTotalTaxAmount;
                }
                else
                {
                    decTotalTaxedAmount = decTotalAmount + decTotalTaxAmount;
                }

                // Grand total adds shipping, when enabled, and other fees: 226 + 10 + 4 = 240.
                // Blank fee boxes are first written back as "0".
                dec_total_amount = decTotalTaxedAmount + dec_shipping + dec_other_fee;

                txtSubtotal.Text = gFun.Thousands(decTotalAmount, gVar.SysPara.AmountDP);
                txtTotalTax.Text = gFun.Thousands(decTotalTaxAmount, gVar.SysPara.AmountDP);
                txtTaxedSubtotal.Text = gFun.Thousands(decTotalTaxedAmount, gVar.SysPara.AmountDP);
                txtTotalAmount.Text = gFun.Thousands(dec_total_amount, gVar.SysPara.AmountDP);

                // The adjustment counts only when enabled and numeric, and it is added as rounded,
                // so -5 turns 240 into 235.
                dec_temp_adjustment = 0;
                if(gVar.SysPara.EnabledAdjustment)
                {
                    string strAdjustment = txtAdjustment.Text.Trim();
                    if (strAdjustment.Length > 0 && gFun.IsDecimal(strAdjustment))
                    {
                        dec_temp_adjustment = gFun.MyRound(decimal.Parse(strAdjustment), gVar.SysPara.AmountDP);
                    }
                }
                txtTotalAmountAfterDiscount.Text = gFun.Thousands(dec_total_amount + dec_temp_adjustment, gVar.SysPara.AmountDP).ToString();

                // For documents from an order with a deposit, the deduction is the smaller of the
                // deposit balance and the adjusted total. A balance of 100 against 235 deducts
                // 100; against 80 it deducts 80.
                if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_FROM_ORDER && mdecOrderDeposit>0)
                {
                    decimal temp_balance_after_adjustment = decimal.Parse(txtTotalAmountAfterDiscount.Text);
                    if (temp_balance_after_adjustment >= mdecDepositBalance)
                    {
                        txtDepositDeduction.Text = gFun.Thousands(mdecDepositBalance, gVar.SysPara.AmountDP);
                    }
                    else
                    {
                        txtDepositDeduction.Text = gFun.Thousands(temp_balance_after_adjustment, gVar.SysPara.AmountDP);
                    }

                }

                // Runs after the totals are written, because it is handed no amounts and the
                // payment fields depend on them.
                await ShowAmountReceived(mintOpType, false ,false);

                // Prefills this payment as the total after adjustment minus the deposit deduction
                // (when the order has a deposit), e.g. 240 - 100 = 140. This happens only when small
                // change is off and either full payment is the default or the customer is reserved.
                if (gVar.SysPara.EnabledSmallChange == false)
                {
                    if(gVar.SysPara.DefaultFullPaymentForSaleBill || mblnIsReservedCustomer)
                    {
                        txtThisPayment.Text = gFun.Thousands(decimal.Parse(txtTotalAmountAfterDiscount.Text) - (mdecOrderDeposit > 0 ? decimal.Parse(txtDepositDeduction.Text) : 0), gVar.SysPara.AmountDP);
                    }
                }

                SetVisiblePaymentBtns(mintOpType);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reacts to a warehouse change in a grid row, whose serial number sits in the combo box's
        /// Tag. It returns early during the first load, when the combo box has no focus flag or no
        /// selection, while a unit switch is running, or when there is no Tag.
        /// </summary>
        private async void cboWarehouseGrd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string strWarehouseID, strSN;
            int i;
            bool blnIsNeedToRead = false;
            try
            {
                if (mblnIsFirstTimeLoading)
                {
                    return;
                }

                if (!mblnFocuscboWarehouse)
                {
                    return;
                }
                if ((sender as ComboBox).SelectedItem == null)
                {
                    return;
                }

                if (mblnIsSwitchingUnit)
                {
                    return;
                }

                strWarehouseID = ((WarehouseModel)((sender as ComboBox).SelectedItem)).WarehouseID;

                if ((sender as ComboBox).Tag != null)
                {
                    strSN = (sender as ComboBox).Tag.ToString();
                }
                else
                {
                    return;
                }

                // With warehouse sync on, every other enabled, non-blank row with a different
                // warehouse takes the new one. The row whose SN equals the Tag is skipped.
                if (chkSynWarehouse.IsChecked == true)
                {

                    for (i = 0; i < mcolGoodsChose.Count; i++)
                    {
                        if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].IsEnabled && !mcolGoodsChose[i].SN.Equals(strSN) && mcolGoodsChose[i].WarehouseID != strWarehouseID)
                        {
                            if (!blnIsNeedToRead)
                            {
                                blnIsNeedToRead = true;
                            }
                            mcolGoodsChose[i].WarehouseID = strWarehouseID;
                        }
                    }

                    // A background read of all rows' inventory starts only if some row changed and
                    // no read is already running.
                    if (!mblnIsThreadRunning && blnIsNeedToRead)
                    {
                        //需要读取所有明细行的库存
                        BeginThreadDelegateReadInventory();

                    }
                }
                else
                {
                    // Without sync, only the changed row's inventory is read, and only when
                    // inventory display is on and no background read is running.
                    if (chkShowInventory.IsChecked == true)
                    {
                        if (!mblnIsThreadRunning)
                        {
                            //只需要读取当前行的库存
                            if (mcolGoodsChose != null)
                            {

                                for (i = 0; i < mcolGoodsChose.Count; i++)
                                {
                                    if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].SN.Equals(strSN))
                                    {

                                        await InventoryClass.ReadInventoryForChoseGoods(mcolGoodsChose[i], true);

                                        return;
                                    }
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
        }


    }

}
