/*
 * Loads one goods record from MySQL into this editing control and keeps the form's panels, grid
 * columns and currency labels in step with the chosen spec mode and the system settings.
 * LoadGoodsInfoFromDB fills the text boxes and check boxes and also sets shared members such as
 * mstrCurCategoryID, mstrCurGroupID, the purchase-currency strings and the old initial totals,
 * which other handlers read later. SetVisibleTrackInventory, SetCurrencyForPurchasePrice and
 * SetCurrencyForSalesPrice branch on rdoSingleSpec, so the radio buttons must be set before they
 * are called. The key and mouse handlers turn GS1 scans into a GTIN or a batch number, fill prices
 * between the two units and open the cost tab in the hosting MainWindow. Most methods catch every
 * exception and report only its message in a MessageBox.
 */
using System.Linq;
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Management;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using MySqlConnector;
using seltalor.Util;
using static seltalor.Util.gVar;
using System.Windows.Controls.Primitives;


namespace seltalor.GoodsFolder
{
    public partial class GoodsEdit : System.Windows.Controls.UserControl
    {
        #region function
        /// <summary>
        /// Shows or hides the initial-stock inputs for the current spec mode, then the dual-unit
        /// controls, then the alert and batch-number controls. In single-spec mode one panel is
        /// toggled. In multi-spec mode two grid columns are toggled. The dual-unit section depends
        /// on chkTrackInventory rather than on the argument, so callers should set the check box to
        /// match before calling.
        /// </summary>
        private void SetVisibleTrackInventory(Boolean blnNeedTrackInventory)
        {
            try
            {
                // While the named panel is still null (before InitializeComponent has created it),
                // the method returns at once and changes nothing.
                if (spInitialDataSingleSpec == null)
                {
                    return;
                }
                if (blnNeedTrackInventory)
                {
                    if (rdoSingleSpec.IsChecked == true)
                    {
                        spInitialDataSingleSpec.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        // This grid column is addressed by a fixed position rather than a named
                        // constant, so adding or reordering columns in grdMSpec changes which
                        // column this line toggles.
                        grdMSpec.Columns[16].Visibility = System.Windows.Visibility.Visible;

                        // The initial unit cost column needs both inventory tracking and cost
                        // permission. With tracking on but no permission it is collapsed.
                        if (sysFun.CanViewCost() == true)
                        {
                            grdMSpec.Columns[INDEX_INITIAL_UNIT_COST].Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            grdMSpec.Columns[INDEX_INITIAL_UNIT_COST].Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }

                }
                else
                {
                    if (rdoSingleSpec.IsChecked == true)
                    {
                        spInitialDataSingleSpec.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        // When tracking is off, both columns are collapsed regardless of cost
                        // permission, so only the shown branch makes the permission check.
                        grdMSpec.Columns[16].Visibility = System.Windows.Visibility.Collapsed;
                        grdMSpec.Columns[INDEX_INITIAL_UNIT_COST].Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
                // Both the system-wide dual-unit setting and the tracking check box must be on
                // before the dual-unit option can appear. For example, with the setting on and the
                // box unchecked, control falls to the else branch.
                if (gVar.SysPara.EnabledDoubleUnits == true && chkTrackInventory.IsChecked == true)
                {
                    chkEnabledDualUnits.Visibility = System.Windows.Visibility.Visible;
                    if (chkEnabledDualUnits.IsChecked == true)
                    {
                        spDualUnits.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        spDualUnits.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
                else
                {
                    chkEnabledDualUnits.Visibility = System.Windows.Visibility.Collapsed;
                    // The check box is also cleared when it is hidden, so dual units cannot remain
                    // enabled while the user cannot see the option.
                    chkEnabledDualUnits.IsChecked = false;
                    spDualUnits.Visibility = System.Windows.Visibility.Collapsed;
                }
                // These two helpers run on every call, after every branch above, so alert and
                // batch-number visibility always follow the newly set state.
                SetVisibleForInventoryAlert();
                SetVisibleForBatchNoSingleSpec();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// While mblnIsFirstTimeLoading is true, date changes are ignored. Dates that are set by
        /// code while the form fills are therefore not copied into mlstInitial. Only later changes
        /// made by the user are copied.
        /// </summary>
        private void dateExpiration_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mblnIsFirstTimeLoading)
            {
                sysFun.UpdateDisplayedExpirationToLstInitial(sender as DatePicker, mlstInitial);
            }
        }

        /// <summary>
        /// Only Enter is handled, and only when GS1 DataBar Expanded Composite parsing is enabled.
        /// A blank box is ignored. If ParseGS1 returns null, the scanned text stays as typed.
        /// Otherwise it is replaced by the parsed GTIN.
        /// </summary>
        private void txtBarcode_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && gVar.SysPara.enabledGs1DatabarExpandedComposite)
            {
                string barcode = (sender as TextBox).Text.Trim();
                if (barcode.Length <= 0)
                {
                    return;
                }
                GS1Class gs1info = sysFun.ParseGS1(barcode);
                if (gs1info != null)
                {
                    (sender as TextBox).Text = gs1info.GTIN;
                }
            }
        }

        /// <summary>
        /// Opens the cost tab for one goods ID through the window that hosts this control.
        /// Window.GetWindow must return a MainWindow, otherwise the cast throws. The -1 and "1"
        /// arguments are passed to OpenTab unchanged.
        /// </summary>
        private void OpenCostPage(object sender, System.Windows.Input.MouseButtonEventArgs e, string strGoodsID)
        {
            MainWindow mainWindow = (MainWindow)System.Windows.Window.GetWindow(this);
            mainWindow.OpenTab(sender, e, (int)(gFun.MenuItemName.cost),
                                    -1, strGoodsID, "1");
        }

        /// <summary>
        /// Opens the cost tab for the goods currently being edited, using mstrCurGoodsID.
        /// </summary>
        private void imgViewCost_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenCostPage(mstrCurCategoryID, e, mstrCurGoodsID);
        }

        /// <summary>
        /// Each cost icon in the multi-spec grid carries its row index in Tag. An icon without a
        /// Tag does nothing. For example, Tag "2" opens the cost tab for mlstSpecSource[2].GoodsID.
        /// A Tag that is not numeric makes int.Parse throw, and nothing here catches that.
        /// </summary>
        private void imgViewCostMSpec_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ((sender as System.Windows.Controls.Image).Tag == null)
            {
                return;
            }
            int intIndex = int.Parse((sender as System.Windows.Controls.Image).Tag.ToString());
            string strGoodsID = mlstSpecSource[intIndex].GoodsID;
            OpenCostPage(mstrCurCategoryID, e, strGoodsID);
        }

        /// <summary>
        /// Works like the barcode handler, but the parsed batch number replaces the text. The text
        /// box's Tag gives the row in mlstInitial whose expiration date is then set from the same
        /// GS1 data. For example, Tag "0" with a successful parse updates the first initial-stock
        /// row.
        /// </summary>
        private void txtBatchNo_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && gVar.SysPara.enabledGs1DatabarExpandedComposite)
            {
                string barcode = (sender as TextBox).Text.Trim();
                if (barcode.Length <= 0)
                {
                    return;
                }
                GS1Class gs1info = sysFun.ParseGS1(barcode);
                if (gs1info != null)
                {
                    (sender as TextBox).Text = gs1info.BatchNo;
                    // Tag must hold an integer row index. It is read only after a successful
                    // parse, so a failed parse never touches mlstInitial.
                    int intIndex = int.Parse((sender as TextBox).Tag.ToString());
                    sysFun.UpdateExpirationDate(mlstInitial, intIndex, gs1info);
                }
            }
        }

        /// <summary>
        /// Fills prices between the two units. This button passes true to AutoSetPrice and the
        /// small-unit button passes false, which is the only difference between the two handlers.
        /// Both do nothing while dual units are unchecked.
        /// </summary>
        private void imgCaculateLUPrice_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (chkEnabledDualUnits.IsChecked == false)
            {
                return;
            }

            // A blank conversion rate stops the calculation, shows the localized message and moves
            // focus to the rate box. Only blankness is checked here. The text is not parsed at
            // this point.
            if (txtConversionRate.Text.Trim().ToString().Length <= 0)
            {
                MessageBox.Show(gFun.ReadTextFromLanguage("30035"));
                txtConversionRate.Focus();
                return;
            }
            AutoSetPrice(true);
        }

        /// <summary>
        /// Same checks as the large-unit handler, then AutoSetPrice(false).
        /// </summary>
        private void imgCaculateSmallUnitPrice_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (chkEnabledDualUnits.IsChecked == false)
            {
                return;
            }
            if (txtConversionRate.Text.Trim().ToString().Length <= 0)
            {
                MessageBox.Show(gFun.ReadTextFromLanguage("30035"));
                txtConversionRate.Focus();
                return;
            }
            AutoSetPrice(false);
        }

        /// <summary>
        /// Reports whether the spec row at intIndexNewData has the same three spec IDs as any row
        /// in mlstSpecSourceOldData. All three must compare equal, and the loop stops at the first
        /// match. string.Compare treats two nulls as equal, so a new row ("A","B",null) matches an
        /// old row ("A","B",null). An index outside mlstSpecSource raises an exception, which is
        /// shown, and the method then returns false.
        /// </summary>
        private Boolean ExistGoodsDataBefore(int intIndexNewData)
        {
            int i = 0;
            Boolean boolExist = false;
            try
            {
                string strSpecID1 = mlstSpecSource[intIndexNewData].SpecID1;
                string strSpecID2 = mlstSpecSource[intIndexNewData].SpecID2;
                string strSpecID3 = mlstSpecSource[intIndexNewData].SpecID3;

                for (i = 0; i < mlstSpecSourceOldData.Count; i++)
                {
                    string strSpecIDOld1 = mlstSpecSourceOldData[i].SpecID1;
                    string strSpecIDOld2 = mlstSpecSourceOldData[i].SpecID2;
                    string strSpecIDOld3 = mlstSpecSourceOldData[i].SpecID3;
                    // string.Compare with two arguments uses culture-sensitive comparison, not
                    // ordinal comparison.
                    if (string.Compare(strSpecIDOld1, strSpecID1) == 0 &&
                        string.Compare(strSpecIDOld2, strSpecID2) == 0 &&
                        string.Compare(strSpecIDOld3, strSpecID3) == 0)
                    {
                        boolExist = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return boolExist;
        }
        /// <summary>
        /// Puts the purchase currency code in its text box and then updates the currency labels for
        /// the current spec mode. Single-spec mode writes the combined code-and-symbol text into
        /// both the small-unit and large-unit labels. Multi-spec mode instead rebuilds the spec
        /// grid through InitDataForMSpec, forwarding blnResetUnit.
        /// </summary>
        private void SetCurrencyForPurchasePrice(string strCurrencyCodeAndSymbolPurchase,
            string strCurrencyCodePurchase,
            Boolean blnResetUnit = false)
        {
            try
            {
                txtCurrencyCodePurchase.Text = strCurrencyCodePurchase;
                if (rdoSingleSpec.IsChecked == true)
                {

                    txtCurrencyCodeSymbolPurchaseSU.Text = strCurrencyCodeAndSymbolPurchase;
                    txtCurrencyCodeSymbolPurchaseLU.Text = strCurrencyCodeAndSymbolPurchase;
                }
                else
                {
                    InitDataForMSpec(false, blnResetUnit,true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Sales prices always use the primary currency. If its code is null or empty, both
        /// currency panels are collapsed and the label texts are left as they were. Otherwise the
        /// code and the symbol are written to the labels for all eight price kinds, once for the
        /// small unit and once for the large unit.
        /// </summary>
        private void SetCurrencyForSalesPrice()
        {
            try
            {
                if (gVar.PrimaryCurrency.CurrencyCode == null || gVar.PrimaryCurrency.CurrencyCode.Length <= 0)
                {
                    spCurrencySalesPriceSU.Visibility = System.Windows.Visibility.Collapsed;
                    spCurrencySalesPriceLU.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    spCurrencySalesPriceSU.Visibility = System.Windows.Visibility.Visible;
                    spCurrencySalesPriceLU.Visibility = System.Windows.Visibility.Visible;

                    txtCurrencySalesPriceSU.Text = gVar.PrimaryCurrency.CurrencyCode;
                    txtCurrencySalesPriceLU.Text = gVar.PrimaryCurrency.CurrencyCode;

                    txtCurrencySymbolRetailPrice.Text = gVar.PrimaryCurrency.CurrencySymbol;
                    txtCurrencySymbolWholesalePrice.Text = gVar.PrimaryCurrency.CurrencySymbol;
                    txtCurrencySymbolCustomPrice1.Text = gVar.PrimaryCurrency.CurrencySymbol;
                    txtCurrencySymbolCustomPrice2.Text = gVar.PrimaryCurrency.CurrencySymbol;
                    txtCurrencySymbolCustomPrice3.Text = gVar.PrimaryCurrency.CurrencySymbol;
                    txtCurrencySymbolCustomPrice4.Text = gVar.PrimaryCurrency.CurrencySymbol;
                    txtCurrencySymbolCustomPrice5.Text = gVar.PrimaryCurrency.CurrencySymbol;
                    txtCurrencySymbolLimitPrice.Text = gVar.PrimaryCurrency.CurrencySymbol;

                    txtCurrencySymbolRetailPriceLU.Text = gVar.PrimaryCurrency.CurrencySymbol;
                    txtCurrencySymbolWholesalePriceLU.Text = gVar.PrimaryCurrency.CurrencySymbol;
                    txtCurrencySymbolCustomPrice1LU.Text = gVar.PrimaryCurrency.CurrencySymbol;
                    txtCurrencySymbolCustomPrice2LU.Text = gVar.PrimaryCurrency.CurrencySymbol;
                    txtCurrencySymbolCustomPrice3LU.Text = gVar.PrimaryCurrency.CurrencySymbol;
                    txtCurrencySymbolCustomPrice4LU.Text = gVar.PrimaryCurrency.CurrencySymbol;
                    txtCurrencySymbolCustomPrice5LU.Text = gVar.PrimaryCurrency.CurrencySymbol;
                    txtCurrencySymbolLimitPriceLU.Text = gVar.PrimaryCurrency.CurrencySymbol;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Reads the goods row and fills the form. Every join is a left join, so the goods row is
        /// returned even when the brand, category, unit, detail or picture row is missing. At most
        /// one row is read. If no row matches, the controls keep their values, and the category
        /// text is built from whatever category members are already set. After the reader closes,
        /// the category path is fetched and the tracking box is set, so both happen after all
        /// fields are filled.
        /// </summary>
        private async Task LoadGoodsInfoFromDB(string strGoodsID)
        {
            int intNeedTrackInventory = 0;
            try
            {
                // The aliases small_pic_new and goods_id_on_pic keep the picture-table columns
                // separate from the goods.* columns. The code reads them by these names below.
                string sql = "select goods.*,brand.brand_name,goods_category.level as category_level,"
                                + "goods_category.category_name, unit.unit_name,big_unit.unit_name as big_unit_name,"
                                + "goods_detail.detail, goods_pic.small_pic as small_pic_new,goods_pic.goods_id as goods_id_on_pic ";
                // The currency columns, the currency join and the reads further down all depend on
                // the same EnableMCurrencyPurchase flag and must stay in agreement. If the columns
                // were missing, reading them by name would fail. STRCMP is nonzero when code and
                // symbol differ, which gives for example "USD $". When they are equal, only the
                // code plus a trailing space is returned, for example "USD ".
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    sql = sql + ", currency.currency_symbol as currency_symbol_purchase,currency.currency_code as currency_code_purchase  ";
                    sql = sql + ",if(STRCMP(currency.currency_code,currency.currency_symbol), "
                                                + "Concat(currency.currency_code, ' ',currency.currency_symbol),Concat(currency.currency_code, ' ')) "
                                                + "as currency_code_and_symbol_purchase ";
                }
                sql = sql
                           + " from goods  "
                           + "left join goods_category on goods_category.category_id=goods.category_id "
                           + "left join brand on goods.brand_id=brand.brand_id "
                           + "left join unit on goods.small_unit_id=unit.unit_id "
                           + "left join goods_detail on goods_detail.goods_id=goods.goods_id "
                           + "left join unit as big_unit on goods.big_unit_id=big_unit.unit_id "
                           + "left join goods_pic on goods_pic.goods_id=goods.goods_id ";
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    sql = sql + " left join currency on goods.currency_id_purchase=currency.row_id ";
                }
                // The goods ID is bound as a parameter and not concatenated into the SQL text.
                sql = sql + " where goods.goods_id= @goods_id";

                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                {
                    // CommandTimeout is in seconds, so the query may run up to 100 seconds before
                    // it fails.
                    cmd.CommandTimeout = 100;
                    cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                    using (var dr = await cmd.ExecuteReaderAsync())
                    {
                        if (await dr.ReadAsync())
                        {
                            cboBrand.Text = dr["brand_name"].ToString();
                            txtGoodsName.Text = dr["goods_name"].ToString();
                            txtModel.Text = dr["model"].ToString();
                            mstrCurCategoryID = dr["category_id"].ToString();
                            mstrCurCategoryName = dr["category_name"].ToString();
                            // category_level comes from a left join. A goods row with no matching
                            // category gives an empty string, which int.Parse rejects. That ends
                            // the load at the message box with the remaining fields unset. The
                            // same holds for the other int.Parse and decimal.Parse calls on NOT
                            // NULL-less columns.
                            mintCurCategoryLevel = int.Parse(dr["category_level"].ToString());
                            intNeedTrackInventory = int.Parse(dr["track_inventory"].ToString());
                            int intIsMultiSpec = int.Parse(dr["is_multi_spec"].ToString());
                            int intUnit = int.Parse(dr["enabled_double_units"].ToString());
                            // A flag of zero turns dual units off. Any other value turns them on
                            // and loads the large-unit name and the conversion rate, rounded to
                            // ConversationRateDP places.
                            if (intUnit == 0)
                            {
                                chkEnabledDualUnits.IsChecked = false;
                            }
                            else
                            {
                                chkEnabledDualUnits.IsChecked = true;
                                cboLargeUnit.Text = dr["big_unit_name"].ToString();
                                txtLargeUnitNamePurchasePriceLU.Text = cboLargeUnit.Text;
                                txtConversionRate.Text = gFun.MyRound(decimal.Parse(dr["unit_conversion_rate"].ToString()), gVar.SysPara.ConversationRateDP).ToString();
                            }
                            // In single-spec mode the per-goods codes, prices and detail are
                            // loaded. The old initial quantity and amount are kept in members,
                            // rounded to QtyDP and AmountDP places.
                            if (intIsMultiSpec == 0)
                            {
                                mdecOldTotalInitQTY = gFun.MyRound(decimal.Parse(dr["initial_qty"].ToString()), gVar.SysPara.QtyDP);
                                mdecOldTotalInitAmount = gFun.MyRound(decimal.Parse(dr["initial_amount"].ToString()), gVar.SysPara.AmountDP);
                                rdoSingleSpec.IsChecked = true;
                                txtSingleSpec.Text = dr["spec"].ToString();
                                txtGoodsCode.Text = dr["goods_code"].ToString();
                                txtBarcode.Text = dr["barcode"].ToString();
                                // Every price field follows the same pattern: DBNull becomes an
                                // empty box, and any other value is rounded to PriceDP places.
                                // mdecOldPurchasePrice is parsed back from the rounded text, so it
                                // holds the displayed value and not the raw column value. A NULL
                                // price is recorded as 0.
                                if (dr["purchase_price"] is DBNull)
                                {
                                    txtPurchasePriceSingleSpecSU.Text = "";
                                    mdecOldPurchasePrice = 0;
                                }
                                else
                                {
                                    txtPurchasePriceSingleSpecSU.Text = gFun.MyRound(decimal.Parse(dr["purchase_price"].ToString()), gVar.SysPara.PriceDP).ToString();
                                    mdecOldPurchasePrice = decimal.Parse(txtPurchasePriceSingleSpecSU.Text);
                                }
                                if (dr["retail_price"] is DBNull)
                                {
                                    txtRetailPrice.Text = "";
                                }
                                else
                                {
                                    txtRetailPrice.Text = gFun.MyRound(decimal.Parse(dr["retail_price"].ToString()), gVar.SysPara.PriceDP).ToString();
                                }
                                if (dr["wholesale_price"] is DBNull)
                                {
                                    txtWholesalePrice.Text = "";
                                }
                                else
                                {
                                    txtWholesalePrice.Text = gFun.MyRound(decimal.Parse(dr["wholesale_price"].ToString()), gVar.SysPara.PriceDP).ToString();
                                }
                                // Custom prices are read only when custom price types are enabled.
                                // Otherwise those boxes keep whatever they held before.
                                if (gVar.SysPara.EnabledCustomPriceType)
                                {
                                    if (dr["udf_price1"] is DBNull)
                                    {
                                        txtCustomPrice1.Text = "";
                                    }
                                    else
                                    {
                                        txtCustomPrice1.Text = gFun.MyRound(decimal.Parse(dr["udf_price1"].ToString()), gVar.SysPara.PriceDP).ToString();
                                    }
                                    if (dr["udf_price2"] is DBNull)
                                    {
                                        txtCustomPrice2.Text = "";
                                    }
                                    else
                                    {
                                        txtCustomPrice2.Text = gFun.MyRound(decimal.Parse(dr["udf_price2"].ToString()), gVar.SysPara.PriceDP).ToString();
                                    }
                                    if (dr["udf_price3"] is DBNull)
                                    {
                                        txtCustomPrice3.Text = "";
                                    }
                                    else
                                    {
                                        txtCustomPrice3.Text = gFun.MyRound(decimal.Parse(dr["udf_price3"].ToString()), gVar.SysPara.PriceDP).ToString();
                                    }
                                    if (dr["udf_price4"] is DBNull)
                                    {
                                        txtCustomPrice4.Text = "";
                                    }
                                    else
                                    {
                                        txtCustomPrice4.Text = gFun.MyRound(decimal.Parse(dr["udf_price4"].ToString()), gVar.SysPara.PriceDP).ToString();
                                    }
                                    if (dr["udf_price5"] is DBNull)
                                    {
                                        txtCustomPrice5.Text = "";
                                    }
                                    else
                                    {
                                        txtCustomPrice5.Text = gFun.MyRound(decimal.Parse(dr["udf_price5"].ToString()), gVar.SysPara.PriceDP).ToString();
                                    }
                                }
                                // Large-unit prices are loaded only when the dual-unit flag is
                                // exactly 1.
                                if (intUnit == 1)
                                {
                                    //Enable 双重单位
                                    if (dr["purchase_price_big_unit"] is DBNull)
                                    {
                                        txtPurchasePriceSingleSpecLU.Text = "";
                                    }
                                    else
                                    {
                                        txtPurchasePriceSingleSpecLU.Text = gFun.MyRound(decimal.Parse(dr["purchase_price_big_unit"].ToString()), gVar.SysPara.PriceDP).ToString();
                                    }
                                    if (dr["retail_price_big_unit"] is DBNull)
                                    {
                                        txtRetailPriceLU.Text = "";
                                    }
                                    else
                                    {
                                        txtRetailPriceLU.Text = gFun.MyRound(decimal.Parse(dr["retail_price_big_unit"].ToString()), gVar.SysPara.PriceDP).ToString();
                                    }

                                    if (dr["wholesale_price_big_unit"] is DBNull)
                                    {
                                        txtWholesalePriceLU.Text = "";
                                    }
                                    else
                                    {
                                        txtWholesalePriceLU.Text = gFun.MyRound(decimal.Parse(dr["wholesale_price_big_unit"].ToString()), gVar.SysPara.PriceDP).ToString();
                                    }
                                    if (dr["udf_price1_big_unit"] is DBNull)
                                    {
                                        txtCustomPrice1LU.Text = "";
                                    }
                                    else
                                    {
                                        txtCustomPrice1LU.Text = gFun.MyRound(decimal.Parse(dr["udf_price1_big_unit"].ToString()), gVar.SysPara.PriceDP).ToString();
                                    }
                                    if (dr["udf_price2_big_unit"] is DBNull)
                                    {
                                        txtCustomPrice2LU.Text = "";
                                    }
                                    else
                                    {
                                        txtCustomPrice2LU.Text = gFun.MyRound(decimal.Parse(dr["udf_price2_big_unit"].ToString()), gVar.SysPara.PriceDP).ToString();
                                    }
                                    if (dr["udf_price3_big_unit"] is DBNull)
                                    {
                                        txtCustomPrice3LU.Text = "";
                                    }
                                    else
                                    {
                                        txtCustomPrice3LU.Text = gFun.MyRound(decimal.Parse(dr["udf_price3_big_unit"].ToString()), gVar.SysPara.PriceDP).ToString();
                                    }
                                    if (dr["udf_price4_big_unit"] is DBNull)
                                    {
                                        txtCustomPrice4LU.Text = "";
                                    }
                                    else
                                    {
                                        txtCustomPrice4LU.Text = gFun.MyRound(decimal.Parse(dr["udf_price4_big_unit"].ToString()), gVar.SysPara.PriceDP).ToString();
                                    }
                                    if (dr["udf_price5_big_unit"] is DBNull)
                                    {
                                        txtCustomPrice5LU.Text = "";
                                    }
                                    else
                                    {
                                        txtCustomPrice5LU.Text = gFun.MyRound(decimal.Parse(dr["udf_price5_big_unit"].ToString()), gVar.SysPara.PriceDP).ToString();
                                    }
                                }

                                // The limit price is shown only to users who may view minimum
                                // prices. For other users the boxes are not written at all. The
                                // large-unit limit price additionally requires the dual-unit flag
                                // to be 1.
                                if (gVar.gUser.CanViewMinPrice())
                                {
                                    if (dr["limit_price"] is DBNull)
                                    {
                                        txtLimitPrice.Text = "";
                                    }
                                    else
                                    {
                                        txtLimitPrice.Text = gFun.MyRound(decimal.Parse(dr["limit_price"].ToString()), gVar.SysPara.PriceDP).ToString();
                                    }
                                    if (intUnit == 1)
                                    {
                                        if (dr["limit_price_big_unit"] is DBNull)
                                        {
                                            txtLimitPriceLU.Text = "";
                                        }
                                        else
                                        {
                                            txtLimitPriceLU.Text = gFun.MyRound(decimal.Parse(dr["limit_price_big_unit"].ToString()), gVar.SysPara.PriceDP).ToString();
                                        }
                                    }
                                }
                                txtGoodsDetail.Text = dr["detail"].ToString();
                            }
                            else
                            {
                                // A multi-spec goods row loads only its group ID here. Its
                                // per-spec codes and prices are not read by this query.
                                rdoMultiSpec.IsChecked = true;
                                mstrCurGroupID = dr["group_id"].ToString();
                            }
                            // The purchase currency and exchange rate are loaded for both spec
                            // modes. The exchange rate is rounded to ExchangeRateDP places.
                            cboCurrency.SelectedValue = dr["currency_id_purchase"].ToString();
                            txtExRate.Text = gFun.MyRound(decimal.Parse(dr["ex_rate_purchase"].ToString()), gVar.SysPara.ExchangeRateDP).ToString();
                            if (gVar.SysPara.EnableMCurrencyPurchase)
                            {
                                // Each currency string is assigned only when the joined value is
                                // present. A goods row with no matching currency row leaves the
                                // members with their previous values.
                                if (!(dr["currency_symbol_purchase"] is DBNull))
                                {
                                    mstrCurrencySymbolPurchase = dr["currency_symbol_purchase"].ToString();
                                }
                                if (!(dr["currency_code_purchase"] is DBNull))
                                {
                                    mstrCurrencyCodePurchase = dr["currency_code_purchase"].ToString();
                                }
                                if (!(dr["currency_code_and_symbol_purchase"] is DBNull))
                                {
                                    mstrCurrencyCodeAndSymbolPurchae = dr["currency_code_and_symbol_purchase"].ToString();
                                }
                            }
                            else
                            {
                                // Without multi-currency purchasing, all three purchase-currency
                                // members fall back to the primary currency.
                                mstrCurrencySymbolPurchase = gVar.PrimaryCurrency.CurrencySymbol;
                                mstrCurrencyCodePurchase = gVar.PrimaryCurrency.CurrencyCode;
                                mstrCurrencyCodeAndSymbolPurchae = CurrencyClass.GetPrimaryCurrencyCodeAndSymbol();
                            }
                            if (int.Parse(dr["enabled_inventory_alert"].ToString()) == 1)
                            {
                                chkEnableInventoryAlert.IsChecked = true;
                            }
                            else
                            {
                                chkEnableInventoryAlert.IsChecked = false;
                            }
                            // A NULL or empty minimum stock is shown as "0". Any other value is
                            // rounded to QtyDP places.
                            if (!(dr["min_stock"] is DBNull) && (dr["min_stock"]).ToString().Length > 0)
                            {
                                txtMinStock.Text = gFun.MyRound(decimal.Parse(dr["min_stock"].ToString()), gVar.SysPara.QtyDP).ToString();
                            }
                            else
                            {
                                txtMinStock.Text = "0";
                            }
                            // The small-unit name is shown in the unit box and is also used as the
                            // label beside the purchase price and the minimum stock.
                            string strSmallUnitName = dr["unit_name"].ToString();
                            cboSmallUnit.Text = strSmallUnitName;
                            txtSmallUnitNamePurchasePrice.Text = strSmallUnitName;
                            txtUnitNameForMinStock.Text = strSmallUnitName;
                            if (int.Parse(dr["enabled_batch_no"].ToString()) == 0)
                            {
                                chkEnableBatchNo.IsChecked = false;
                            }
                            else
                            {
                                chkEnableBatchNo.IsChecked = true;
                            }

                            // Records whether the goods_pic join found a row for this goods. The
                            // flag is true when no picture row exists.
                            if (dr["goods_id_on_pic"] is DBNull)
                            {
                                mblnAddNewPicSSpec = true;
                            }
                            else
                            {
                                mblnAddNewPicSSpec = false;
                            }
                            if (!(dr["small_pic_new"] is DBNull))
                            {
                                byte[] myBytes = (byte[])dr["small_pic_new"];
                                if (myBytes != null)
                                {
                                    // The remove-picture icon appears only when a picture was
                                    // loaded and mintOpType is not 3. Without a picture, its
                                    // visibility is left unchanged.
                                    if (mintOpType != 3)
                                    {
                                        imgRemovePic.Visibility = System.Windows.Visibility.Visible;
                                    }
                                    else
                                    {
                                        imgRemovePic.Visibility = System.Windows.Visibility.Collapsed;
                                    }
                                    gFun.ShowPicFromByteArray(imgPic, myBytes);
                                }
                            }

                            string strRemark = dr["remark"].ToString();
                            txtRemark.Text = strRemark;

                            string strUdf1 = dr["udf1"].ToString();
                            txtCustomPropery1.Text = strUdf1;
                            string strUdf2 = dr["udf2"].ToString();
                            txtCustomPropery2.Text = strUdf2;
                            string strUdf3 = dr["udf3"].ToString();
                            txtCustomPropery3.Text = strUdf3;
                            string strUdf4 = dr["udf4"].ToString();
                            txtCustomPropery4.Text = strUdf4;
                            string strUdf5 = dr["udf5"].ToString();
                            txtCustomPropery5.Text = strUdf5;

                            if (int.Parse(dr["enabled_batch_no"].ToString()) == 1)
                            {
                                chkEnableBatchNo.IsChecked = true;
                            }
                            else
                            {
                                chkEnableBatchNo.IsChecked = false;
                            }
                        }
                    }
                }
                // Runs after the connection has been disposed. It builds the full category path
                // from the ID, name and level that were read above.
                txtCategory.Text = await GoodsClass.GetCategoryFullPath(mstrCurCategoryID, mstrCurCategoryName, mintCurCategoryLevel);
                txtCategory.Visibility = System.Windows.Visibility.Visible;
                // The tracking check box is set last, after the rest of the form has been filled.
                // A missing row leaves intNeedTrackInventory at 0, which unchecks the box.
                chkTrackInventory.IsChecked = (intNeedTrackInventory == 1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
    }
}
