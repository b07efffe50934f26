/*
 * Code-behind handlers for the goods edit form. They keep opening-stock rows, per-spec prices and
 * the purchase-currency display in step as the user types. For single-spec goods, the rows in
 * mlstInitial are matched by their SN, which is carried in each editor's Tag; each row's Amount is
 * recomputed from InitialQty × UnitCost. For multi-spec goods, the rows in mlstSpecSource and
 * their colInitial entries are updated in bulk. Currency selection, exchange rate and purchase
 * price edits all end in UpdatePurchasePriceInPrimaryCurrency, which writes the primary-currency
 * labels. Decimal places come from gVar.SysPara (QtyDP, PriceDP, AmountDP, ExchangeRateDP), and
 * any exception is shown in a message box instead of being rethrown.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using seltalor.Util;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// Interaction logic for GoodsEdit.xaml
    /// </summary>
    public partial class GoodsEdit : UserControl
    {
        #region 期初库存管理 < 绑定 操作单价/金额 >

        /// <summary>
        /// Recomputes Amount for the single-spec row whose SN equals this TextBox's Tag. Example:
        /// quantity "5" with a row UnitCost of "2.5" gives 12.5, which is passed with AmountDP to
        /// gFun.Thousands. The result is stored as the row's Amount. If no row has that SN, nothing
        /// changes. A quantity that decimal.Parse rejects falls into the catch and shows the parse
        /// message.
        /// </summary>
        private void txtInitialQty_TextChanged(object sender, TextChangedEventArgs e)
        {
            int i = 0;

            try
            {
                string strInitQty = (sender as TextBox).Text.Trim().ToString();
                // Empty text returns early, so clearing the quantity leaves the row's previous
                // Amount in place.
                if (strInitQty.Length <= 0) return;

                // The Tag holds the row's SN rather than its list index. Removed rows stay in
                // mlstInitial (only hidden), so an index would not identify the row.
                int intSN = int.Parse((sender as TextBox).Tag.ToString());
                decimal decInitQty = decimal.Parse(strInitQty);
                decimal decUnitCost = 0;
                decimal decAmount = 0;

                for (i = 0; i < mlstInitial.Count; i++)
                {
                    if (intSN == mlstInitial[i].SN)
                    {
                        // A blank unit cost is written back to the row as "0", so the amount
                        // becomes 0 instead of the parse failing.
                        if (mlstInitial[i].UnitCost == null || mlstInitial[i].UnitCost.Length <= 0)
                        {
                            mlstInitial[i].UnitCost = "0";
                        }

                        decUnitCost = decimal.Parse(mlstInitial[i].UnitCost);
                        decAmount = decInitQty * decUnitCost;
                        mlstInitial[i].Amount = gFun.Thousands(decAmount, gVar.SysPara.AmountDP);

                        // SN is expected to be unique, so the loop stops at the first match.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reformats the quantity with group separators at QtyDP decimals when focus leaves. It
        /// pairs with txtInitialQty_GotFocus, which strips the separators for editing.
        /// </summary>
        private void txtInitialQty_LostFocus(object sender, RoutedEventArgs e)
        {
            gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.QtyDP);
        }

        /// <summary>
        /// Recomputes amounts after a unit cost edit. The typed cost is first rounded by
        /// gFun.MyRound to PriceDP, so amounts use the rounded cost even though the TextBox still
        /// shows what was typed. With chkSameCostSingleSpec checked, every row in mlstInitial gets
        /// this cost and a new Amount, hidden rows included. Otherwise only the row whose SN
        /// matches the Tag is updated. Example: cost 3 and row quantity 4 give an amount of 12.
        /// </summary>
        private void txtInitialUnitCost_TextChanged(object sender, TextChangedEventArgs e)
        {
            int i = 0;

            try
            {
                TextBox curTextBox = sender as TextBox; ;

                string strUnitCost = curTextBox.Text.Trim().ToString();
                if (strUnitCost.Length <= 0) return;

                decimal decUnitCost = gFun.MyRound(decimal.Parse(strUnitCost), gVar.SysPara.PriceDP);
                int intSN = int.Parse(curTextBox.Tag.ToString());
                decimal decInitQty = 0;
                decimal decAmount = 0;

                for (i = 0; i < mlstInitial.Count; i++)
                {
                    // The checkbox is re-read on every pass, so both branches use its state at the
                    // moment of this edit.
                    if (chkSameCostSingleSpec.IsChecked == true)
                    {
                        // The edited row is skipped here, so its UnitCost keeps the text as typed;
                        // only the other rows receive the rounded value.
                        if (intSN != mlstInitial[i].SN)
                        {
                            mlstInitial[i].UnitCost = decUnitCost.ToString();
                        }

                        // A blank quantity is stored as "0" so decimal.Parse below succeeds and
                        // the amount becomes 0.
                        if (mlstInitial[i].InitialQty == null || mlstInitial[i].InitialQty.Length <= 0)
                        {
                            mlstInitial[i].InitialQty = "0";
                        }

                        decInitQty = decimal.Parse(mlstInitial[i].InitialQty);
                        decAmount = decInitQty * decUnitCost;
                        mlstInitial[i].Amount = gFun.Thousands(decAmount, gVar.SysPara.AmountDP);
                    }
                    else
                    {
                        // In per-row mode, every row except the one tagged with this SN is
                        // skipped.
                        if (intSN != mlstInitial[i].SN) continue;

                        if (mlstInitial[i].InitialQty == null || mlstInitial[i].InitialQty.Length <= 0)
                        {
                            mlstInitial[i].InitialQty = "0";
                        }

                        decInitQty = decimal.Parse(mlstInitial[i].InitialQty);
                        decAmount = decInitQty * decUnitCost;
                        mlstInitial[i].Amount = gFun.Thousands(decAmount, gVar.SysPara.AmountDP);

                        break;

                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// gFun.AllowTextBoxDecimal's result becomes e.Handled, so a true result suppresses the
        /// key. PriceDP is passed as the decimal-place limit for unit cost input.
        /// </summary>
        private void txtInitialUnitCost_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.PriceDP, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region 修改期初库存信息 < 多规格 >< 打开 GoodsInitialMultiSpecWindow 窗口 >
        /// <summary>
        /// Opens GoodsInitialMultiSpecWindow modally without calling InitAsync. This differs from
        /// imgModifyInitialDataMultiSpec_MouseLeftButtonDown, which passes the spec data in first.
        /// </summary>
        private void imgModifyInitialMultiSpec_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GoodsInitialMultiSpecWindow winGoodsInitialMultiSpec = new GoodsInitialMultiSpecWindow();
            winGoodsInitialMultiSpec.ShowDialog();
        }
        #endregion

        #region 修改期初库存信息 < 多规格 >< 打开 GoodsInitialMultiSpecWindow 窗口 >

        /// <summary>
        /// Opens the multi-spec opening-stock window for the spec row whose SN is in the Image's
        /// Tag. An empty tag shows message 30072 and stops. The batch-number checkbox is mapped to
        /// 1 or 0 before being passed. InitAsync receives the operation type, the shared
        /// mlstSpecSource list, the SN and the current small unit, brand, name and model texts.
        /// ShowDialog then blocks until the window closes.
        /// </summary>
        private void imgModifyInitialDataMultiSpec_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strSN = (sender as Image).Tag.ToString();

                if (strSN == null || strSN.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30072"));
                    return;
                }

                int intEnableBatchNo;
                if (this.chkEnableBatchNo.IsChecked == true)
                {
                    intEnableBatchNo = 1;
                }
                else
                {
                    intEnableBatchNo = 0;
                }

                // A Tag that is not an integer throws here and is reported by the catch.
                int intSN = int.Parse(strSN);

                GoodsInitialMultiSpecWindow winGoodsInitialMultiSpec = new GoodsInitialMultiSpecWindow();
                winGoodsInitialMultiSpec.InitAsync(this.mintOpType, this.mlstSpecSource, intSN, this.cboSmallUnit.Text.Trim(), this.cboBrand.Text, this.txtGoodsName.Text, this.txtModel.Text, intEnableBatchNo);
                winGoodsInitialMultiSpec.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region 设置同一期初库存价格 < 多规格 >

        /// <summary>
        /// Applies txtSameUnitCost to every opening-stock entry of every spec row, then sets each
        /// row's AvgUnitCost. Each entry's amount is rounded to AmountDP, and the average is total
        /// amount ÷ total quantity, left unrounded. Example: entries with quantities 2 and 3 at
        /// cost 1.5 give amounts 3.0 and 4.5, so the average is 7.5 / 5 = 1.5. A blank InitialQty
        /// makes decimal.Parse throw. Rows already processed keep their new values, and the error
        /// is shown.
        /// </summary>
        private void btnSameUnitCost_MultiSpecs_Click(object sender, RoutedEventArgs e)
        {
            int i = 0;
            int j = 0;
            decimal decQtyTotal = 0;
            decimal decAvgPrice = 0;
            decimal decAmount = 0;
            decimal decAmountTotal = 0;

            try
            {
                // An empty common cost shows message 30073 and changes nothing.
                if (this.txtSameUnitCost.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30073"));
                    return;
                }

                decimal decSameUnitCost = gFun.MyRound(decimal.Parse(this.txtSameUnitCost.Text.Trim()), gVar.SysPara.PriceDP);

                for (i = 0; i < mlstSpecSource.Count; i++)
                {
                    // Totals restart for each spec row, because the average is per spec, not
                    // across all specs.
                    decQtyTotal = 0;
                    decAmountTotal = 0;

                    for (j = 0; j < mlstSpecSource[i].colInitial.Count; j++)
                    {
                        mlstSpecSource[i].colInitial[j].UnitCost = decSameUnitCost.ToString();
                        decAmount = gFun.MyRound(decSameUnitCost * decimal.Parse(mlstSpecSource[i].colInitial[j].InitialQty), gVar.SysPara.AmountDP);
                        mlstSpecSource[i].colInitial[j].Amount = decAmount.ToString();

                        decQtyTotal += decimal.Parse(mlstSpecSource[i].colInitial[j].InitialQty);
                        decAmountTotal += decAmount;
                    }

                    // A spec with zero total quantity would divide by zero, so its average is set
                    // to 0 instead.
                    if (decQtyTotal != 0)
                    {
                        decAvgPrice = decAmountTotal / decQtyTotal;
                    }
                    else
                    {
                        decAvgPrice = 0;
                    }
                    mlstSpecSource[i].AvgUnitCost = decAvgPrice.ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion

        #region 更新期初库存单 < 单规格 >
        /// <summary>
        /// Renumbers SN as 1..n in list order, including hidden rows. Any TextBox Tag holding an
        /// old SN must be rebound after this, or the handlers above will match the wrong row.
        /// </summary>
        private void UpdateAllSNSingleSpec()
        {
            int i = 0;

            try
            {
                for (i = 0; i < mlstInitial.Count; i++)
                {
                    mlstInitial[i].SN = i + 1;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region 删除期初库存单 < 单规格 >

        /// <summary>
        /// Removes a single-spec opening-stock row by setting IsVisible to false instead of
        /// deleting it. Other rows therefore keep their SNs and stay matched to their tagged
        /// editors. The displayed numbers are then recomputed. Example: rows with SN 1, 2 and 3,
        /// with SN 2 removed, show as 1 and 2 while keeping SN 1 and 3.
        /// </summary>
        private void RemoveBeginningInventorySingleSpec(int intSN)
        {
            int i = 0;
            try
            {
                for (i = 0; i < mlstInitial.Count; i++)
                {
                    if (mlstInitial[i].SN == intSN)
                    {
                        mlstInitial[i].IsVisible = false;
                        break;
                    }
                }

                // This runs even when no row matched the SN, which just recomputes the same
                // numbering.
                this.UpdateNumberForInitInventory();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Asks for confirmation before removing. The prompt joins language texts 10694 and 30089
        /// with the row's SN, and only a Yes answer removes the row.
        /// </summary>
        private void imgRemoveInitDataSSpec_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strTag = (sender as Image).Tag.ToString();
                if (strTag == null) return;

                if (MessageBox.Show(gFun.ReadTextFromLanguage("10694") + "\n" + gFun.ReadTextFromLanguage("30089") + strTag, "",
                    MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    RemoveBeginningInventorySingleSpec(int.Parse(strTag));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region 选择期初库存的仓库 < 单规格 >
        private void cboWarehouseGrdSingleSpec_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        #endregion

        #region 强制启用批号/有效期管理 < 单规格 >
        /// <summary>
        /// Both the Checked and Unchecked handlers call SetVisibleForBatchNoSingleSpec, which reads
        /// the checkbox's current state itself.
        /// </summary>
        private void chkEnableBatchNo_Checked(object sender, RoutedEventArgs e)
        {
            this.SetVisibleForBatchNoSingleSpec();
        }

        private void chkEnableBatchNo_Unchecked(object sender, RoutedEventArgs e)
        {
            this.SetVisibleForBatchNoSingleSpec();
        }

        /// <summary>
        /// Sets the batch-number checkbox and grid columns 3 and 4 (by position in
        /// grdInitDataSSpec) from system settings and checkbox states. Both columns are collapsed
        /// first, then re-shown only when every condition holds. Column 3 needs EnabledBatchNo,
        /// chkTrackInventory and chkEnableBatchNo all on. Column 4 additionally needs
        /// EnabledExpirationDate. Reordering the grid's columns changes which columns this affects.
        /// </summary>
        private void SetVisibleForBatchNoSingleSpec()
        {
            try
            {
                this.grdInitDataSSpec.Columns[3].Visibility = Visibility.Collapsed;
                this.grdInitDataSSpec.Columns[4].Visibility = Visibility.Collapsed;

                if (gVar.SysPara.EnabledBatchNo == true && this.chkTrackInventory.IsChecked == true)
                {
                    chkEnableBatchNo.Visibility = Visibility.Visible;

                    if (this.chkEnableBatchNo.IsChecked == true)
                    {
                        this.grdInitDataSSpec.Columns[3].Visibility = Visibility.Visible;

                        if (gVar.SysPara.EnabledExpirationDate == true)
                        {
                            this.grdInitDataSSpec.Columns[4].Visibility = Visibility.Visible;
                        }
                    }
                }
                else
                {
                    // Hiding chkEnableBatchNo does not change its IsChecked value.
                    chkEnableBatchNo.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region 启用商品库存预警 < 单规格 >
        /// <summary>
        /// The Checked handler here and the Unchecked handler below both call
        /// SetVisibleForInventoryAlert.
        /// </summary>
        private void chkEnableInventoryAlert_Checked(object sender, RoutedEventArgs e)
        {
            SetVisibleForInventoryAlert();
        }
        #endregion

        #region 新增规格类别 < MouseLeftButtonDown 事件 >
        /// <summary>
        /// Opens the spec category editor modally, with the hosting MainWindow as owner, and
        /// reloads spec types afterwards if needed. The flag is cleared before the dialog opens, so
        /// only a value set while the dialog is open causes LoadSpecTypeFromDB(true). The flag is
        /// then reset. If the hosting window is not a MainWindow, the cast throws and the catch
        /// shows the message.
        /// </summary>
        private async void imgAddSpecType_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                gVar.NeedRefreshSpecType_GoodsEdit = false;

                SpecCategoryEditWindow win = new SpecCategoryEditWindow { Owner = (MainWindow)System.Windows.Window.GetWindow(this) };
                win.InitAsync(1, null, null);
                win.ShowDialog();

                if (gVar.NeedRefreshSpecType_GoodsEdit == true)
                {
                    await LoadSpecTypeFromDB(true);
                    gVar.NeedRefreshSpecType_GoodsEdit = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region 新增 规格名称 < 规格 1 >

        /// <summary>
        /// The three AddSpec handlers differ only in the spec slot number they pass: 1, 2 or 3.
        /// </summary>
        private void imgAddSpec1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AddSpec(sender, 1);
        }
        #endregion

        #region 新增 规格名称 < 规格 2 >

        private void imgAddSpec2_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AddSpec(sender, 2);
        }
        #endregion

        #region 新增 规格名称 < 规格 3 >

        private void imgAddSpec3_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AddSpec(sender, 3);
        }
        #endregion

        #region 启用商品库存预警 < 多规格 >
        /// <summary>
        /// Mirrors chkEnableInventoryAlert_Checked so both state changes refresh the alert
        /// controls.
        /// </summary>
        private void chkEnableInventoryAlert_Unchecked(object sender, RoutedEventArgs e)
        {
            SetVisibleForInventoryAlert();
        }

        #endregion

        #region 设置同一商品库存预警值 < 多规格 >
        /// <summary>
        /// While chkSameMinStock is checked, copies the typed minimum stock text unchanged to
        /// MinStock on every spec row, including the row being edited. Because the test is "==
        /// false", an indeterminate (null) checkbox state also propagates. Empty text is ignored,
        /// so clearing the box does not blank the other rows.
        /// </summary>
        private void txtMinStockMultiSpec_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (chkSameMinStock.IsChecked == false) return;

                string strMinStock = (sender as TextBox).Text.Trim();

                if (strMinStock.Length <= 0) return;

                for (int i = 0; i < mlstSpecSource.Count; i++)
                {
                    mlstSpecSource[i].MinStock = strMinStock;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion

        #region 启用外币采购
        #region 币种更改，变更采购相关的数据 
        private void cboCurrency_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            HandleCurrencyChange();
        }

        /// <summary>
        /// Loads the chosen purchase currency into the form fields and refreshes the dependent
        /// price displays.
        /// </summary>
        private void HandleCurrencyChange()
        {
            try
            {
                // With no currency selected, the three currency fields are cleared and the method
                // returns. Labels and visibility are left as they were.
                if (cboCurrency.SelectedValue == null)
                {
                    mstrCurrencyCodePurchase = null;
                    mstrCurrencySymbolPurchase = null;
                    mstrCurrencyCodeAndSymbolPurchae = null;

                    return;
                }

                DataRowView row = (DataRowView)cboCurrency.SelectedItem;
                mstrCurrencyCodePurchase = row["currency_code"].ToString();
                mstrCurrencySymbolPurchase = row["currency_symbol"].ToString();

                // Setting txtExRate.Text raises txtExRate_TextChanged, so primary-currency prices
                // are recalculated with the new rate at this point. The code and symbol fields
                // were already updated just above.
                txtExRate.Text = row["ex_rate"].ToString();
                txtCurrencyCodePurchase.Text = mstrCurrencyCodePurchase;

                // The combined code-and-symbol string is built before SetCurrencyForPurchasePrice,
                // which receives it along with the plain code.
                mstrCurrencyCodeAndSymbolPurchae = CurrencyClass.CombineCurrencyCodeAndSymbol(mstrCurrencyCodePurchase, mstrCurrencySymbolPurchase);

                this.SetCurrencyForPurchasePrice(mstrCurrencyCodeAndSymbolPurchae, mstrCurrencyCodePurchase, false);

                // Visibility is set last. It can overwrite txtExRate with "1" for the primary
                // currency, which raises the recalculation again.
                SetVisibleForPurchaseMCurrency();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region 设置启用外币采购后，去掉本位币的币种，汇率和本位币的显示 < 单规格 & 多规格 >
        /// <summary>
        /// Shows the exchange rate panel and the primary-currency price labels only for a foreign
        /// purchase currency. All three are collapsed first. They stay collapsed when
        /// multi-currency purchase is disabled or no currency is selected. Otherwise they are shown
        /// when the selected currency ID differs from gVar.PrimaryCurrency.CurrencyID. The
        /// large-unit label is shown only when dual units are enabled.
        /// </summary>
        private void SetVisibleForPurchaseMCurrency()
        {
            int intSelectValue = -1;

            try
            {
                //说明： 单规格： 原采购价：14.10美元/个， (本位币 RMB：96.84) 代表本位币金额
                //       多规格： 采购小单位 ： 14.12美元/个， 本位币 RMB 97.12 代表本位币金额

                //---本位币金额是只读的--
                spExRateAndEdit.Visibility = Visibility.Collapsed;
                txtPurchasePriceSUInPrimaryCurrency.Visibility = Visibility.Collapsed;
                txtPurchasePriceLUInPrimaryCurrency.Visibility = Visibility.Collapsed;

                if (gVar.SysPara.EnableMCurrencyPurchase == false)
                {
                    return;
                }

                if (cboCurrency.SelectedValue == null)
                {
                    return;
                }
                // SelectedValue is expected to be an integer currency ID; any other value throws
                // and is reported by the catch.
                intSelectValue = int.Parse(cboCurrency.SelectedValue.ToString());

                if (gVar.SysPara.EnableMCurrencyPurchase == true)
                {
                    if (intSelectValue != gVar.PrimaryCurrency.CurrencyID)
                    {
                        spExRateAndEdit.Visibility = Visibility.Visible;
                        txtPurchasePriceSUInPrimaryCurrency.Visibility = Visibility.Visible;

                        if (this.chkEnabledDualUnits.IsChecked == true)
                        {
                            txtPurchasePriceLUInPrimaryCurrency.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        //如果是本位币
                        txtExRate.Text = "1";
                    }
                }
                else
                {
                    txtExRate.Text = "1";
                }
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region 汇率 进行自动计算
        //限制 只能输入数字和小数点
        private void txtExRate_KeyDown(object sender, KeyEventArgs e)
        {
            // Limits exchange rate input to ExchangeRateDP decimal places by suppressing rejected
            // keys.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.ExchangeRateDP, false);
        }
        #endregion

        #region 新增 初始库存信息 - MouseLeftButtonDown 事件< 单规格 >
        /// <summary>
        /// Appends a single-spec opening-stock row and scrolls the grid to it.
        /// </summary>
        private void imgNewRowInitInventory_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                int intSN;
                if (mlstInitial.Count > 0)
                {
                    // The new SN is the last row's SN + 1, and hidden rows still count. Example:
                    // SNs 1, 2, 3 with row 2 removed give a new SN of 4, so SNs are not reused.
                    intSN = mlstInitial[mlstInitial.Count - 1].SN + 1;
                }
                else
                {
                    intSN = 1;
                }

                NewRowBeginningInventorySingleSpec(intSN);
                // Scrolls to the last list index, which is the row just added if
                // NewRowBeginningInventorySingleSpec appends to mlstInitial.
                sysFun.DatagridScrollIntoRow(grdInitDataSSpec, mlstInitial.Count - 1, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region 更新期初用的序号
        /// <summary>
        /// Numbers only visible rows as 1, 2, 3… in list order into NumberForShowing. Hidden rows
        /// keep whatever number they had before.
        /// </summary>
        private void UpdateNumberForInitInventory()
        {
            try
            {
                int i;
                int intNumber = 0;

                for (i = 0; i < mlstInitial.Count; i++)
                {
                    if (mlstInitial[i].IsVisible == true)
                    {
                        intNumber = intNumber + 1;
                        mlstInitial[i].NumberForShowing = intNumber;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        #region 采购价格根据汇率，变化 < 单规格/ 多规格 >
        #region 汇率 进行自动计算
        private void txtExRate_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdatePurchasePriceInPrimaryCurrency();
        }

        /// <summary>
        /// Returns price × rate as a string, formatted by gFun.Thousands to PriceDP. Example: "10"
        /// at rate "7.2" gives the Thousands form of 72. Empty price or rate returns null. A parse
        /// error also returns null after the message box is shown.
        /// </summary>
        private string CalculatePurchasePricePrimaryCurrency(string strPurchasePrice, string strExRate)
        {
            string strPurchasePriceM = null; ;
            decimal decExRate;

            try
            {
                if (strPurchasePrice.Length <= 0)
                {
                    return null;
                }

                if (strExRate.Length <= 0)
                {
                    return null;
                }

                decExRate = decimal.Parse(strExRate);
                strPurchasePriceM = gFun.Thousands((decimal.Parse(strPurchasePrice) * decExRate), gVar.SysPara.PriceDP).ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strPurchasePriceM;
        }

        /// <summary>
        /// Refreshes prices in the primary currency after a rate or purchase price change. An empty
        /// rate stops everything. For single spec, the small-unit label is built as "(" + primary
        /// code + " " + price × rate + ")". The large-unit label is built the same way, but only
        /// with dual units enabled. An empty small-unit price returns before the large-unit label
        /// is touched, so that label keeps its old text. Multi spec is handed to
        /// InitDataForMSpec(false, false, true).
        /// </summary>
        private void UpdatePurchasePriceInPrimaryCurrency()
        {
            try
            {
                string strExRate = txtExRate.Text.Trim();
                if (strExRate.Length <= 0) return;

                string str;
                decimal decExRate = decimal.Parse(strExRate);
                decimal decPurchasePriceSU, decPurchasePriceLU;

                if (this.rdoSingleSpec.IsChecked == true) //单规格
                {
                    str = txtPurchasePriceSingleSpecSU.Text.Trim();
                    if (str.Length <= 0) return;
                    decPurchasePriceSU = decimal.Parse(str);

                    txtPurchasePriceSUInPrimaryCurrency.Text = "(" + gVar.PrimaryCurrency.CurrencyCode + " " + gFun.Thousands(decPurchasePriceSU * decExRate, gVar.SysPara.PriceDP) + ")";

                    if (this.chkEnabledDualUnits.IsChecked == true)
                    {
                        str = txtPurchasePriceSingleSpecLU.Text.Trim();
                        if (str.Length <= 0) return;

                        decPurchasePriceLU = decimal.Parse(str);
                        txtPurchasePriceLUInPrimaryCurrency.Text = "(" + gVar.PrimaryCurrency.CurrencyCode + " " + gFun.Thousands(decPurchasePriceLU * decExRate, gVar.SysPara.PriceDP) + ")";
                    }
                }
                else //多规格                    
                {
                    this.InitDataForMSpec(false, false, true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region 采购价发生变化 < 单规格 >
        private void txtPurchasePriceSingleSpecSU_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdatePurchasePriceInPrimaryCurrency();
        }

        private void txtPurchasePriceSingleSpecLU_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdatePurchasePriceInPrimaryCurrency();
        }
        #endregion

        #region 大单位采购价 到 小单位采购价
        /// <summary>
        /// For every spec row, multiplies each of the nine small-unit prices (purchase, retail,
        /// wholesale, custom 1–5, limit) by the conversion rate. The result is rounded to PriceDP
        /// and written to the matching LU field. Example: rate 12 and retail price 1.25 give
        /// RetailPriceLU 15. Blank small-unit prices leave their LU fields unchanged.
        /// </summary>
        private void imgCaculateLUPriceMSpec_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                int i;

                string strConversionRate = txtConversionRate.Text.Trim().ToString();
                // Without a conversion rate, message 30049 is shown and focus moves to the rate
                // box so it can be entered.
                if (strConversionRate.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30049"));
                    txtConversionRate.Focus();
                    return;
                }

                decimal decConversionRate = decimal.Parse(strConversionRate);

                for (i = 0; i < mlstSpecSource.Count; i++)
                {
                    if (mlstSpecSource[i].PurchasePrice != null && mlstSpecSource[i].PurchasePrice.Length > 0)
                    {
                        mlstSpecSource[i].PurchasePriceLU = gFun.MyRound(decimal.Parse(mlstSpecSource[i].PurchasePrice) * decConversionRate, gVar.SysPara.PriceDP).ToString();
                    }

                    if (mlstSpecSource[i].RetailPrice != null && mlstSpecSource[i].RetailPrice.Length > 0)
                    {
                        mlstSpecSource[i].RetailPriceLU = gFun.MyRound(decimal.Parse(mlstSpecSource[i].RetailPrice) * decConversionRate, gVar.SysPara.PriceDP).ToString();
                    }

                    if (mlstSpecSource[i].WholeSalePrice != null && mlstSpecSource[i].WholeSalePrice.Length > 0)
                    {
                        mlstSpecSource[i].WholeSalePriceLU = gFun.MyRound(decimal.Parse(mlstSpecSource[i].WholeSalePrice) * decConversionRate, gVar.SysPara.PriceDP).ToString();
                    }

                    if (mlstSpecSource[i].CustomPrice1 != null && mlstSpecSource[i].CustomPrice1.Length > 0)
                    {
                        mlstSpecSource[i].CustomPrice1LU = gFun.MyRound(decimal.Parse(mlstSpecSource[i].CustomPrice1) * decConversionRate, gVar.SysPara.PriceDP).ToString();
                    }

                    if (mlstSpecSource[i].CustomPrice2 != null && mlstSpecSource[i].CustomPrice2.Length > 0)
                    {
                        mlstSpecSource[i].CustomPrice2LU = gFun.MyRound(decimal.Parse(mlstSpecSource[i].CustomPrice2) * decConversionRate, gVar.SysPara.PriceDP).ToString();
                    }

                    if (mlstSpecSource[i].CustomPrice3 != null && mlstSpecSource[i].CustomPrice3.Length > 0)
                    {
                        mlstSpecSource[i].CustomPrice3LU = gFun.MyRound(decimal.Parse(mlstSpecSource[i].CustomPrice3) * decConversionRate, gVar.SysPara.PriceDP).ToString();
                    }

                    if (mlstSpecSource[i].CustomPrice4 != null && mlstSpecSource[i].CustomPrice4.Length > 0)
                    {
                        mlstSpecSource[i].CustomPrice4LU = gFun.MyRound(decimal.Parse(mlstSpecSource[i].CustomPrice4) * decConversionRate, gVar.SysPara.PriceDP).ToString();
                    }

                    if (mlstSpecSource[i].CustomPrice5 != null && mlstSpecSource[i].CustomPrice5.Length > 0)
                    {
                        mlstSpecSource[i].CustomPrice5LU = gFun.MyRound(decimal.Parse(mlstSpecSource[i].CustomPrice5) * decConversionRate, gVar.SysPara.PriceDP).ToString();
                    }

                    if (mlstSpecSource[i].LimitPrice != null && mlstSpecSource[i].LimitPrice.Length > 0)
                    {
                        mlstSpecSource[i].LimitPriceLU = gFun.MyRound(decimal.Parse(mlstSpecSource[i].LimitPrice) * decConversionRate, gVar.SysPara.PriceDP).ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region 大单位售价 到 小单位售价
        /// <summary>
        /// The inverse of the button above: each non-blank LU price is divided by the conversion
        /// rate and rounded to PriceDP into the small-unit field. Example: 15 / 12 gives 1.25. A
        /// rate of 0 throws DivideByZeroException on the first non-blank price. Rows already
        /// converted keep their new values.
        /// </summary>
        private void imgCaculateSmallUnitPriceMSpec_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                int i;

                string strConversionRate = txtConversionRate.Text.Trim().ToString();
                if (strConversionRate.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30049"));
                    txtConversionRate.Focus();
                    return;
                }

                decimal decConversionRate = decimal.Parse(strConversionRate);

                for (i = 0; i < mlstSpecSource.Count; i++)
                {
                    if (mlstSpecSource[i].PurchasePriceLU != null && mlstSpecSource[i].PurchasePriceLU.Length > 0)
                    {
                        mlstSpecSource[i].PurchasePrice = gFun.MyRound(decimal.Parse(mlstSpecSource[i].PurchasePriceLU) / decConversionRate, gVar.SysPara.PriceDP).ToString();
                    }

                    if (mlstSpecSource[i].RetailPriceLU != null && mlstSpecSource[i].RetailPriceLU.Length > 0)
                    {
                        mlstSpecSource[i].RetailPrice = gFun.MyRound(decimal.Parse(mlstSpecSource[i].RetailPriceLU) / decConversionRate, gVar.SysPara.PriceDP).ToString();
                    }

                    if (mlstSpecSource[i].WholeSalePriceLU != null && mlstSpecSource[i].WholeSalePriceLU.Length > 0)
                    {
                        mlstSpecSource[i].WholeSalePrice = gFun.MyRound(decimal.Parse(mlstSpecSource[i].WholeSalePriceLU) / decConversionRate, gVar.SysPara.PriceDP).ToString();
                    }

                    if (mlstSpecSource[i].CustomPrice1LU != null && mlstSpecSource[i].CustomPrice1LU.Length > 0)
                    {
                        mlstSpecSource[i].CustomPrice1 = gFun.MyRound(decimal.Parse(mlstSpecSource[i].CustomPrice1LU) / decConversionRate, gVar.SysPara.PriceDP).ToString();
                    }

                    if (mlstSpecSource[i].CustomPrice2LU != null && mlstSpecSource[i].CustomPrice2LU.Length > 0)
                    {
                        mlstSpecSource[i].CustomPrice2 = gFun.MyRound(decimal.Parse(mlstSpecSource[i].CustomPrice2LU) / decConversionRate, gVar.SysPara.PriceDP).ToString();
                    }

                    if (mlstSpecSource[i].CustomPrice3LU != null && mlstSpecSource[i].CustomPrice3LU.Length > 0)
                    {
                        mlstSpecSource[i].CustomPrice3 = gFun.MyRound(decimal.Parse(mlstSpecSource[i].CustomPrice3LU) / decConversionRate, gVar.SysPara.PriceDP).ToString();
                    }

                    if (mlstSpecSource[i].CustomPrice4LU != null && mlstSpecSource[i].CustomPrice4LU.Length > 0)
                    {
                        mlstSpecSource[i].CustomPrice4 = gFun.MyRound(decimal.Parse(mlstSpecSource[i].CustomPrice4LU) / decConversionRate, gVar.SysPara.PriceDP).ToString();
                    }

                    if (mlstSpecSource[i].CustomPrice5LU != null && mlstSpecSource[i].CustomPrice5LU.Length > 0)
                    {
                        mlstSpecSource[i].CustomPrice5 = gFun.MyRound(decimal.Parse(mlstSpecSource[i].CustomPrice5LU) / decConversionRate, gVar.SysPara.PriceDP).ToString();
                    }

                    if (mlstSpecSource[i].LimitPriceLU != null && mlstSpecSource[i].LimitPriceLU.Length > 0)
                    {
                        mlstSpecSource[i].LimitPrice = gFun.MyRound(decimal.Parse(mlstSpecSource[i].LimitPriceLU) / decConversionRate, gVar.SysPara.PriceDP).ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        #endregion
        #endregion

        #region 使多规格，零售价设置为勾选时候，批发价相同
        /// <summary>
        /// The TextBox Tag holds the row index, which is passed on to MultiSpecsSamePrice. A
        /// TextBox without a Tag is ignored.
        /// </summary>
        private void txtRetailPriceMSpec_TextChanged(object sender, TextChangedEventArgs e)
        {
            if ((sender as TextBox).Tag != null)
            {
                int intIndex = int.Parse((sender as TextBox).Tag.ToString());
                this.MultiSpecsSamePrice(sender, intIndex);
            }

        }
        #endregion

        #region 如果采购价发生变化， 则 本位币采购价相应更新
        /// <summary>
        /// The Tag is used directly as an index into mlstSpecSource.
        /// PurchasePriceLUInPrimaryCurrency is updated only when chkPurchasePriceSame is not
        /// checked, multi-currency purchase is on, and both the price and the rate are non-empty.
        /// The value is price × rate, formatted to PriceDP.
        /// </summary>
        private void txtPurchasePriceLUMSpec_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (((sender as TextBox).Tag) != null)
                {
                    string str;
                    int intIndex = int.Parse((sender as TextBox).Tag.ToString());

                    str = (sender as TextBox).Text.Trim();
                    if (this.chkPurchasePriceSame.IsChecked == false)
                    {
                        if (gVar.SysPara.EnableMCurrencyPurchase)
                        {
                            if (str != null && str.Length > 0 && this.txtExRate.Text.Trim().Length > 0)
                            {
                                decimal decExRate = decimal.Parse(this.txtExRate.Text);

                                mlstSpecSource[intIndex].PurchasePriceLUInPrimaryCurrency = gFun.Thousands((decimal.Parse(str) * decExRate), gVar.SysPara.PriceDP);
                            }
                        }
                    }

                    // MultiSpecsSamePrice is called with a fixed 9 rather than the row index, and
                    // runs whether or not the primary-currency value was updated.
                    this.MultiSpecsSamePrice(sender, 9);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region 大单位与小单位折算
        /// <summary>
        /// Copies the large unit's name into the large-unit purchase price label. The name comes
        /// from the selected row's unit_name, or from the typed text when nothing is selected. The
        /// spec rows are then refreshed with UpdateUnitMSpec(false).
        /// </summary>
        private void cboLargeUnit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboLargeUnit.SelectedItem != null)
            {
                DataRowView rowDataview = cboLargeUnit.SelectedItem as DataRowView;
                txtLargeUnitNamePurchasePriceLU.Text = rowDataview["unit_name"].ToString();
            }
            else
            {
                txtLargeUnitNamePurchasePriceLU.Text = cboLargeUnit.Text.Trim();
            }

            UpdateUnitMSpec(false);
        }
        #endregion

        #region 单位折算率 < 任何一个发生变动时 关联更新相应的 小单位金额 >
        private void txtConversionRate_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Passes true, unlike the unit selection handler, so UpdateUnitMSpec can tell a rate
            // change from a unit change.
            UpdateUnitMSpec(true);
        }
        #endregion

        #region 修改主界面滚动鼠标时候的a bug
        /// <summary>
        /// Forwards the mouse wheel from the spec grid to the outer ScrollViewer srcMain. Handling
        /// the tunnelling preview event also marks the paired bubbling event handled, so the grid's
        /// own scrolling never runs. The new event is raised on srcMain, which is outside the grid,
        /// so it does not come back through this handler.
        /// </summary>
        private void grdMSpec_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            //阻止 DataGrid 的默认滚动行为
            e.Handled = true;

            // 将 MouseWheel 事件传递给外部 ScrollViewer (srcMain)
            var newEvent = new MouseWheelEventArgs(
                e.MouseDevice,
                e.Timestamp,
                e.Delta)
            {
                RoutedEvent = MouseWheelEvent,
                Source = sender
            };

            // 触发外部 ScrollViewer 的 MouseWheel 事件
            srcMain.RaiseEvent(newEvent);
        }
        #endregion

        /// <summary>
        /// Typing a unit name without choosing an item does not raise SelectionChanged, so the
        /// typed text is copied to the label when focus leaves.
        /// </summary>
        private void cboLargeUnit_LostFocus(object sender, RoutedEventArgs e)
        {
            if (cboLargeUnit.SelectedValue == null)
            {
                txtLargeUnitNamePurchasePriceLU.Text = cboLargeUnit.Text.Trim();
            }
        }


        #region 初始数量防止数值过大溢出，去掉分组分隔符，提高用户体验
        private void txtInitialQty_GotFocus(object sender, RoutedEventArgs e)
        {
            // Strips group separators on entry so the raw number can be edited; the LostFocus
            // handler adds them back.
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
        }

        //添加千分位分隔符
        private void txtInitialUnitCost_LostFocus(object sender, RoutedEventArgs e)
        {
            // Regroups the unit cost at PriceDP decimals when focus leaves the field.
            gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.PriceDP);
        }
        #endregion

        #region 跟踪库存变化情况
        private void chkTrackInventory_Checked(object sender, RoutedEventArgs e)
        {
            // The Checked and Unchecked handlers pass the new state explicitly to
            // SetVisibleTrackInventory.
            SetVisibleTrackInventory(true);
        }

        private void chkTrackInventory_Unchecked(object sender, RoutedEventArgs e)
        {
            SetVisibleTrackInventory(false);
        }
        #endregion
    }
}
