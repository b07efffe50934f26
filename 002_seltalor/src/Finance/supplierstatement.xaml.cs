/*
 * Builds a supplier account statement in a WPF user control: the user picks a supplier and a date
 * range, and LoadDataFromDB reads that supplier's money_io entries in date order. Each entry
 * becomes a StatementItemClass row with a running balance, optionally followed by the goods lines
 * of its purchase or freight voucher. Balances chain through GetPrevBalanceOfDocument, which reads
 * the balance of the last voucher row already in mcolStatementItems, so rows must be appended in
 * order and each balance is computed before its row is added. UpdateTotal then fills the opening,
 * debit, credit and closing totals, and HandlePrint passes the same collection and totals to
 * ExcelHelper for printing, preview or export. Per-user ini settings keep the detail checkbox and
 * date range, and flags in gVar tell the control when the supplier list or the statement needs
 * reloading.
 */
using seltalor.Util;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;


namespace seltalor.Finance
{
    public partial class SupplierStatement : UserControl
    {
        /// <summary>
        /// Fixed positions in grd.Columns, so the XAML column order must match them. Columns 8
        /// through 25 form the goods-detail block that ShowGoodsDetail shows or hides as a group,
        /// and the UDF2 to UDF5 columns at 21 to 24 are addressed by literal index. INDEX_UDF1 is
        /// also the first UDF column for sysFun.InitGridUdf, and it is the date range type value
        /// that marks dates picked by hand.
        /// </summary>
        private const int INDEX_BARCODE = 9;
        private const int INDEX_BRAND = 10;
        private const int INDEX_MODEL = 12;
        private const int INDEX_SPEC = 13;
        private const int INDEX_UNIT_PRICE = 16;
        private const int INDEX_AMOUNT = 17;
        private const int INDEX_TAX_RATE = 18;
        private const int INDEX_TAX = 19;
        private const int INDEX_UDF1 = 20;
        private const int INDEX_GOODS_BEGIN = 8;
        private const int INDEX_GOODS_END = 25;
        /// <summary>
        /// Grid source and print data in one list. Each voucher row leaves GoodsCode null. When
        /// goods detail is on, it is followed by its goods rows, which have GoodsCode set.
        /// GetPrevBalanceOfDocument and UpdateTotal use that null test to tell the two kinds apart.
        /// </summary>
        private ObservableCollection<StatementItemClass> mcolStatementItems = new ObservableCollection<StatementItemClass>();
        /// <summary>
        /// Row number given only to voucher rows; LoadDataFromDB resets it to 0 and each loader
        /// increments it just before appending a voucher row, so goods rows get no number.
        /// </summary>
        private int mintSN = 0;
        /// <summary>
        /// True until the first Loaded event. While it is set, the checkbox and dateFrom handlers
        /// ignore changes, so values pushed into controls during setup are neither written back to
        /// the ini store nor turned into a hand-picked date range.
        /// </summary>
        private bool mblnIsFirstTimeLoading = true;
        private ObservableCollection<CSClass> mcolSuppliers = new ObservableCollection<CSClass>();
        /// <summary>
        /// Copy of the goods-detail checkbox taken after a completed load, so printing follows the
        /// layout of the rows actually loaded even if the box is toggled later.
        /// </summary>
        private bool mblnShowDocumentDetail = false;
        /// <summary>
        /// Currency of the selected supplier, refreshed on every supplier change and passed to
        /// ExcelHelper.PrintDoc. When nothing is selected it is reset to ID -1 with empty code and
        /// symbol.
        /// </summary>
        private CurrencyClass moCSCurreny = new CurrencyClass();
        /// <summary>
        /// Display name of the selected supplier, filled by reference in
        /// HandlecboSupplierSelectionChange and used as the supplier name on printed and exported
        /// statements.
        /// </summary>
        private string mstrCSName = "";
        /// <summary>
        /// Set while either date picker has keyboard focus. It separates dates the user edits,
        /// which switch the range type to the hand-picked value, from dates written by the range
        /// combo, which must not.
        /// </summary>
        private bool mblnGotFocusDate = false;
        /// <summary>
        /// Last key event seen in the supplier combo. It is kept so a mouse press on the combo can
        /// rerun the supplier search for text typed earlier, and it is cleared after that replay.
        /// </summary>
        private KeyEventArgs mLastKeyEventSearch=null;
        public SupplierStatement()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets up the controls and, when a supplier ID is given, selects that supplier and applies
        /// the given dates. The range type is set to INDEX_UDF1, the one value for which
        /// cboDateRangeType_SelectionChanged leaves the date pickers unchanged, so the passed dates
        /// are kept. The statement then loads at once.
        /// </summary>
        public async Task InitAsync(string strSupplierID,string strDateFrom,string strDateTo)
        {
            try
            {

                // Must run before the supplier and dates are applied, because InitCtrls fills both
                // date pickers from the saved range type and would otherwise overwrite the dates
                // passed in.
                await InitCtrls();
                sysFun.InitGridUdf(grd, INDEX_UDF1);
                // The grid and footer stay hidden until LoadDataFromDB reaches its
                // SetCtrlsVisible(true) call.
                SetCtrlsVisible(false);
                Permission();
                if (strSupplierID != null)
                {
                    // The combo needs its items before SelectedValue can match the supplier ID.
                    await SetcboSupplierItemsSource();
                    // The value must match a supplier ID in mcolSuppliers. Otherwise SelectedValue
                    // stays null, and LoadDataFromDB below stops with its no-supplier message.
                    cboSupplier.SelectedValue = strSupplierID;
                    // Called directly so the currency label, mstrCSName and moCSCurreny match the
                    // new selection before loading.
                    HandlecboSupplierSelectionChange();
                    cboDateRangeType.SelectedValue = INDEX_UDF1;
                    // Convert.ToDateTime parses with the current culture, so the strings must be
                    // in a format it accepts; a parse failure ends in the message box below.
                    dateFrom.SelectedDate = Convert.ToDateTime(strDateFrom);
                    dateTo.SelectedDate = Convert.ToDateTime(strDateTo);
                    await LoadDataFromDB();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Forces a fresh supplier list from the database and shows the wait cursor while it loads.
        /// </summary>
        private async void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            await LoadSuppliers(true, true);
        }

        /// <summary>
        /// Hides the grid and totals whenever the supplier changes, so figures for the previous
        /// supplier do not stay on screen. It then refreshes the currency label and mstrCSName from
        /// the combo. Finally it either resets moCSCurreny or reads the new supplier's currency
        /// into it.
        /// </summary>
        private void HandlecboSupplierSelectionChange()
        {
            try
            {
                SetCtrlsVisible(false);
                CurrencyClass.ShowCurrencyCodeOnTextBlock(cboSupplier, txtCSCurrencyCode, ref mstrCSName);
                if (cboSupplier.SelectedValue == null)
                {
                    //nothing selected
                    moCSCurreny.CurrencyID = -1;
                    moCSCurreny.CurrencyCode = "";
                    moCSCurreny.CurrencySymbol = "";
                }
                else
                {
                   
                    // The leading 2 is passed through unchanged. The supplier's currency is
                    // written into moCSCurreny through the ref parameter.
                    CurrencyClass.GetCSCurrencyFromComboBox(2, cboSupplier, ref moCSCurreny);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Switches the range type to the hand-picked value only for edits made while a date picker
        /// has focus. During first loading, or when the range combo itself writes the date, the
        /// type is left as it is.
        /// </summary>
        private void dateFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if(this.mblnIsFirstTimeLoading)
            {
                return;
            }
            if (!this.mblnGotFocusDate)
            {
                return;
            }
            cboDateRangeType.SelectedValue = INDEX_UDF1;
        }

        /// <summary>
        /// Paired with the LostFocus handlers, so the flag is true only between a date picker
        /// gaining and losing focus.
        /// </summary>
        private void dateFrom_GotFocus(object sender, RoutedEventArgs e)
        {
            this.mblnGotFocusDate = true;
        }

        private void dateFrom_LostFocus(object sender, RoutedEventArgs e)
        {
            this.mblnGotFocusDate = false;
        }

        private void dateTo_GotFocus(object sender, RoutedEventArgs e)
        {
            this.mblnGotFocusDate = true;
        }

        private void dateTo_LostFocus(object sender, RoutedEventArgs e)
        {
            this.mblnGotFocusDate = false;
        }
        /// <summary>
        /// Shows the print, preview and export buttons only to admins or to users with the
        /// supplier-statement export right. Otherwise the whole panel is collapsed and takes no
        /// space.
        /// </summary>
        private void Permission()
        {
            try
            {
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.SupplierStatementExport == 1)
                {
                    spButtons.Visibility = Visibility.Visible;
                }
                else
                {
                    spButtons.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Stores the detail choice per user so InitCtrls restores it next time. It is ignored
        /// during first loading, so InitCtrls setting IsChecked from the stored value does not
        /// write it straight back.
        /// </summary>
        private void chkShowGoodsDetail_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading)
                {
                    return;
                }
                sysFun.WriteIniByMsgIDAndUser(MsgId.SupplierStatement, "SHOW_ITEM_DETAIL", "1");
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Uses Hidden rather than Collapsed, so the grid and bottom totals keep their layout space
        /// while hidden and the page does not reflow.
        /// </summary>
        private void SetCtrlsVisible(bool blnVisible)
        {
            try
            {
                if (blnVisible)
                {
                    grd.Visibility = Visibility.Visible;
                    spBottom.Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Visibility = Visibility.Hidden;
                    spBottom.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Refreshes the shared supplier cache through sysFun.LoadCSToCollectionFromDB. Only when
        /// that reports success does it copy the cache into mcolSuppliers for this combo. The wait
        /// cursor, when requested, is restored in finally even if loading throws.
        /// </summary>
        private async Task LoadSuppliers(bool blnShowWaitCursors, bool blnReloadData = false)
        {
            try
            {
                if (blnShowWaitCursors)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                }
                if (await sysFun.LoadCSToCollectionFromDB(false, blnReloadData))
                {
                    sysFun.CopyCSFromGlobal(cboSupplier, ref mcolSuppliers, false, false, false, true);
                    // Cleared only after a successful copy, so a load that reports failure leaves
                    // the flag set and SetcboSupplierItemsSource tries again on the next click.
                    gVar.NeedRefreshSupplier_SupplierStatement = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (blnShowWaitCursors)
                {
                    Mouse.OverrideCursor = null;
                }
            }
        }

        /// <summary>
        /// Reads the saved per-user settings into the controls, derives the date range from the
        /// saved range type, and binds an empty collection to the grid.
        /// </summary>
        private async Task InitCtrls()
        {
            try
            {
                // The server is asked only when no reload is already pending, so this check cannot
                // clear an earlier reload request.
                if (!gVar.NeedReloadSupplier)
                {
                    gVar.NeedReloadSupplier = await sysFun.NeedReloadCS(false);
                }
                
                //Show goods details or not
                if (int.Parse(sysFun.ReadIniByMsgIDAndUser(MsgId.SupplierStatement, "SHOW_ITEM_DETAIL", "-1")) == 1)
                {
                    // Any stored value other than 1, including the -1 default used when nothing is
                    // saved, leaves the box unchecked. A value that is not an integer makes
                    // int.Parse throw, and the rest of setup is skipped after the message.
                    chkShowGoodsDetail.IsChecked = true;
                }
                else
                {
                    chkShowGoodsDetail.IsChecked = false;
                }
                
                //load date range from local
                sysFun.cboLoadDateRangeForStatement(cboDateRangeType, 1);

                // The saved range type defaults to 9 when nothing is stored.
                int intDateRangeType = int.Parse(sysFun.ReadIniByMsgIDAndUser(MsgId.SupplierStatement, "DATE_RANGE_TYPE", "9"));

                // SelectedValue is set as a string. If no combo item matches it, SelectedValue
                // stays null, and both the combo and the date calculation fall back to type 8.
                cboDateRangeType.SelectedValue = intDateRangeType.ToString();
                if (cboDateRangeType.SelectedValue == null)
                {
                    cboDateRangeType.SelectedValue = 8;
                    intDateRangeType = 8;
                }

                // Fills dateFrom and dateTo from the chosen range type; InitAsync or the user may
                // replace them afterwards.
                sysFun.GetDateRangeByTypeForStatement(MsgId.SupplierStatement, intDateRangeType, dateFrom, dateTo);
                mcolStatementItems.Clear();
                // Setting null before reassigning makes the grid rebind even when the same
                // collection instance is assigned again.
                grd.ItemsSource = null;
                grd.ItemsSource = mcolStatementItems;
                txtCSCurrencyCode.Text = "";
                ChangeGridPriceAmountTitle();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Disables the button while loading, so repeated clicks do not start overlapping loads
        /// that clear and refill mcolStatementItems at the same time. The finally block re-enables
        /// it and clears the wait cursor whatever the outcome.
        /// </summary>
        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btnSearch.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;
                await LoadDataFromDB();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnSearch.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Export takes the same HandlePrint path as printing and preview and differs only in the
        /// print type.
        /// </summary>
        private async void btnExport_Click(object sender, RoutedEventArgs e)
        {
            await HandlePrint(sender, e, (int)gVar.ENUM_PRINT_TYPES.PRINT_TYPE_EXPORT);
        }

        /// <summary>
        /// Asks the hosting MainWindow to open another tab; the cast throws if the control sits in
        /// any other window type.
        /// </summary>
        private void OpenTab(object sender, RoutedEventArgs e, int msgId)
        {
            MainWindow win = (MainWindow)Window.GetWindow(this);
            win.OpenTab(sender, e, msgId);
        }

        /// <summary>
        /// Fills in a freight row's voucher number from the pi record with the same ID and appends
        /// the row with the next serial number. It returns false without adding anything when the
        /// lookup yields null or throws, and LoadDataFromDB then stops the whole load.
        /// </summary>
        private async Task<bool> LoadPIFreight(StatementItemClass oVoucher, string strPIID)
        {
            bool success = false;
            try
            {
                string strSQL;
                string strVoucherNo;

                strSQL = "select voucher_no from pi " +
                    " where piid=@piid";
                strVoucherNo = await MySqlUtil.GetSingleValueAsync(strSQL, null, null, new MySqlParameter("@piid", strPIID));
                if (strVoucherNo != null)
                {
                    // The serial number is taken only after the voucher number is found, so a
                    // failed lookup leaves no gap in the numbering.
                    mintSN++;
                    oVoucher.SN = mintSN.ToString();
                    oVoucher.VoucherNo = strVoucherNo;
                    mcolStatementItems.Add(oVoucher);
                    success = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return success;
        }

        /// <summary>
        /// Completes a purchase or purchase-return row with its pi voucher number and description,
        /// then appends it. The caller has already set the balance, so it was computed before this
        /// row joined the collection. A false result, from no matching pi row or from an error,
        /// makes LoadDataFromDB abandon the rest of the statement.
        /// </summary>
        private async Task<bool> LoadPI(StatementItemClass oVoucher, string strPIID)
        {
            bool success = false;
            string strSQL;
            try
            {
                strSQL = "select voucher_no,description " +
                    " from pi " +
                    " where piid=@piid";
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(strSQL, conn))
                    {
                        // Timeout of 100 seconds for this query.
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@piid", strPIID);
                        using (MySqlDataReader dr = (MySqlDataReader)await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                mintSN++;
                                oVoucher.SN = mintSN.ToString();
                                oVoucher.VoucherNo = dr["voucher_no"].ToString();
                                oVoucher.Desc = dr["description"].ToString();
                                mcolStatementItems.Add(oVoucher);
                                success = true;
                            }
                        }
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
        /// Appends one goods row per valid stock_io line of the voucher, in row_id order, directly
        /// after the voucher row the caller just added. For ordinary vouchers it filters on the
        /// given type and reads discounted prices and amounts. For freight it accepts lines of
        /// either purchase or purchase-return type and reads the freight unit price and amount
        /// instead.
        /// </summary>
        private async Task<bool> LoadPIDetail(StatementItemClass oVoucher, string strVoucherTypeID, string strPIID, bool blnIsFreight = false)
        {
            bool success = false;
            string strSQL;
            try
            {
                strSQL = "select goods.*, unit.unit_name,brand.brand_name, " +
                    " goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3," +
                    " goods.udf4 as goods_udf4,goods.udf5 as goods_udf5, " +
                    " abs(stock_io.qty) qty_abs,stock_io.price_after_discount, stock_io.amount,stock_io.remark as voucher_remark, stock_io.unit_price_freight,stock_io.amount_freight";

                strSQL = strSQL + ",stock_io.tax_rate,stock_io.tax,stock_io.taxed_price,stock_io.taxed_amount";

                strSQL = strSQL + " from stock_io inner join goods on goods.goods_id=stock_io.goods_id " +
                    " left join unit on unit.unit_id=stock_io.unit_id " +
                    " left join brand on brand.brand_id =goods.brand_id " +
                    " where stock_io.voucher_id=@voucher_id";

                if (!blnIsFreight)
                {
                    strSQL = strSQL + " and stock_io.voucher_type_id =@voucher_type_id";
                }
                else
                {
                    // Both type IDs are formatted into the SQL text. Only the non-freight branch
                    // below binds @voucher_type_id, which keeps the parameters and placeholders in
                    // step.
                    strSQL = strSQL + " and stock_io.voucher_type_id in (" + gVar.VoucherType.Purchase.ToString() + "," + gVar.VoucherType.PurchaseReturn.ToString() + ")";
                }
                //记录为0的也打印出來
                strSQL = strSQL + " and stock_io.is_valid=1 " +
                    " and stock_io.owner_id=@owner_id" +
                    " order by stock_io.row_id asc";

                string strUnitPrice;
                string strAmount;
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(strSQL, conn))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@voucher_id", strPIID);
                        cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                        if (!blnIsFreight)
                        {
                            cmd.Parameters.AddWithValue("@voucher_type_id", strVoucherTypeID);
                        }
                        using (MySqlDataReader dr = (MySqlDataReader)await cmd.ExecuteReaderAsync())
                        {
                            while (await dr.ReadAsync())
                            {
                                StatementItemClass oItem = new StatementItemClass();

                                oItem.GoodsCode = dr["goods_code"].ToString();
                                oItem.Barcode = dr["barcode"].ToString();
                                // Brand is read only when brands are enabled in system settings;
                                // otherwise BrandName keeps its default.
                                if (gVar.SysPara.EnabledBrand)
                                {
                                    oItem.BrandName = dr["brand_name"].ToString();
                                }

                                oItem.GoodsName = dr["goods_name"].ToString();
                                oItem.Model = dr["model"].ToString();
                                oItem.Spec = dr["spec"].ToString();
                                oItem.Remark = dr["voucher_remark"].ToString();
                                // NULL UDF values are skipped, which leaves those properties at
                                // their defaults instead of the empty string that DBNull.ToString
                                // would give.
                                if (!(dr["goods_udf1"] is System.DBNull))
                                {
                                    oItem.UDF1 = dr["goods_udf1"].ToString();
                                }
                                if (!(dr["goods_udf2"] is System.DBNull))
                                {
                                    oItem.UDF2 = dr["goods_udf2"].ToString();
                                }
                                if (!(dr["goods_udf3"] is System.DBNull))
                                {
                                    oItem.UDF3 = dr["goods_udf3"].ToString();
                                }

                                if (!(dr["goods_udf4"] is System.DBNull))
                                {
                                    oItem.UDF4 = dr["goods_udf4"].ToString();
                                }
                                if (!(dr["goods_udf5"] is System.DBNull))
                                {
                                    oItem.UDF5 = dr["goods_udf5"].ToString();
                                }
                                oItem.UnitName = dr["unit_name"].ToString();


                                // Quantity is read as an absolute value and signed as text. For a
                                // purchase return, a stored quantity of -5 gives "5" and then
                                // "-5". The freight call in LoadDataFromDB passes the purchase
                                // type, so freight quantities stay unsigned.
                                oItem.Qty = gFun.Thousands(decimal.Parse(dr["qty_abs"].ToString()), gVar.SysPara.QtyDP);
                                if (int.Parse(strVoucherTypeID) == gVar.VoucherType.PurchaseReturn)
                                {
                                    oItem.Qty = "-" + oItem.Qty;
                                }

                                if (!blnIsFreight)
                                {
                                    // Prices and amounts are kept only as formatted strings, using
                                    // the configured price and amount decimal places.
                                    strUnitPrice = gFun.Thousands(decimal.Parse(dr["price_after_discount"].ToString()), gVar.SysPara.PriceDP);
                                    strAmount = gFun.Thousands(decimal.Parse(dr["amount"].ToString()), gVar.SysPara.AmountDP);

                                }
                                else
                                {
                                    strUnitPrice = gFun.Thousands(decimal.Parse(dr["unit_price_freight"].ToString()), gVar.SysPara.PriceDP);
                                    strAmount = gFun.Thousands(decimal.Parse(dr["amount_freight"].ToString()), gVar.SysPara.AmountDP);

                                }
                                oItem.UnitPrice = strUnitPrice;
                                oItem.Amount = strAmount;

                                // The rate goes through gFun.MyRound with TaxRateDP places and
                                // gets a percent sign appended, so a stored 13 becomes text such
                                // as "13%".
                                oItem.TaxRate = gFun.MyRound(decimal.Parse(dr["tax_rate"].ToString()),gVar.SysPara.TaxRateDP).ToString() + "%";
                                oItem.Tax = gFun.Thousands(decimal.Parse(dr["tax"].ToString()),gVar.SysPara.AmountDP);
                                oItem.AfterTaxPrice = gFun.Thousands(decimal.Parse(dr["taxed_price"].ToString()), gVar.SysPara.PriceDP);
                                oItem.AfterTaxAmount = gFun.Thousands(decimal.Parse(dr["taxed_amount"].ToString()), gVar.SysPara.AmountDP);
                                // Goods rows copy the voucher's currency, so every line of a
                                // voucher shows the same symbol in the grid and in print.
                                oItem.CurrencySymbol = oVoucher.CurrencySymbol;
                                oItem.CurrencyCodeAndSymbol = oVoucher.CurrencyCodeAndSymbol;
                                // Displayed price and amount are the tax-inclusive figures only
                                // when purchase tax is enabled and purchase prices are
                                // tax-inclusive. This is the same test ChangeGridPriceAmountTitle
                                // uses for the column titles.
                                if (gVar.SysPara.EnabledPurchaseTax && gVar.SysPara.IsPurchasePriceTaxInclusive)
                                {
                                    oItem.DiplayedPrice = oItem.AfterTaxPrice;
                                    oItem.DiplayedAmount = oItem.AfterTaxAmount;
                                }
                                else
                                {
                                    oItem.DiplayedPrice = oItem.UnitPrice;
                                    oItem.DiplayedAmount = oItem.Amount;
                                }
                                mcolStatementItems.Add(oItem);
                            }
                            // Set after the loop, so a voucher with no matching lines still counts
                            // as loaded.
                            success = true;
                        }
                    }
                }

                return success;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return success;
        }

        /// <summary>
        /// Completes a payment row from payment_bill and appends it with the next serial number. A
        /// non-empty description set by the caller is kept; the bill's own description is used only
        /// when that is null or empty.
        /// </summary>
        private async Task<bool> LoadPaymentBill(StatementItemClass oVoucher, string strPaymentID)
        {
            bool success = false;
            string strSQL;
            try
            {
                strSQL = "select voucher_no, description from payment_bill" +
                    " where payment_id=@payment_id";


                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(strSQL, conn))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@payment_id", strPaymentID);
                        using (MySqlDataReader dr = (MySqlDataReader)await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                mintSN++;
                                oVoucher.SN = mintSN.ToString();
                                oVoucher.VoucherNo = dr["voucher_no"].ToString();
                                if (oVoucher.Desc == null || oVoucher.Desc.Length <= 0)
                                {
                                    oVoucher.Desc = dr["description"].ToString();
                                }
                                mcolStatementItems.Add(oVoucher);
                                success = true;
                            }
                        }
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
        /// Returns the running balance so far, taken from the last voucher row in
        /// mcolStatementItems. An empty list gives 0, as does a detail list with no voucher row.
        /// Example: with rows [opening 1,000.00, purchase 1,250.00, goods, goods] and detail on,
        /// the loop skips both goods rows and returns 1250.00 from the purchase row.
        /// </summary>
        private decimal GetPrevBalanceOfDocument()
        {
            int i = 0;
            decimal decBalance;
            decBalance = 0;
            try
            {
                if (mcolStatementItems.Count == 0)
                {
                    decBalance = 0;
                }
                else
                {
                    if (chkShowGoodsDetail.IsChecked == false)
                    {
                        // Without goods detail every row is a voucher row, so the last row is used
                        // directly; the stored text is parsed and rounded to AmountDP again.
                        decBalance = gFun.MyRound(decimal.Parse(mcolStatementItems[mcolStatementItems.Count - 1].Balance), gVar.SysPara.AmountDP);
                    }
                    else
                    {
                        for (i = mcolStatementItems.Count - 1; i >=0 ; i--)
                        {
                            if (mcolStatementItems[i].GoodsCode == null)
                            {
                                decBalance = gFun.MyRound(decimal.Parse(mcolStatementItems[i].Balance), gVar.SysPara.AmountDP);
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
            return decBalance;
        }

        /// <summary>
        /// Recomputes the footer totals and which cells show a currency symbol. The beginning
        /// balance is the first row's balance, which is the opening balance row when
        /// chkShowInitialData is on. The closing balance is the last voucher row's balance, read
        /// through GetPrevBalanceOfDocument. Example: debits 250 and 100 and one credit of 300 give
        /// totals 350.00 and 300.00.
        /// </summary>
        private void UpdateTotal()
        {
            int i = 0;
            decimal decBalance;
            decBalance = 0;
            decimal decTotalDebit;
            decTotalDebit = 0;
            decimal decTotalCredit;
            decTotalCredit = 0;
            decimal decClosingBalance;
            decClosingBalance = 0;
            string strCurrencySymbol = "";
            try
            {
                if (mcolStatementItems.Count <= 0)
                {
                    // With no rows the footer keeps its previous text.
                    return;
                }
                strCurrencySymbol = mcolStatementItems[0].CurrencySymbol;
                txtCurrencyCodeTotal.Text = mcolStatementItems[0].CurrencyCode;
                decBalance = gFun.MyRound(decimal.Parse(mcolStatementItems[0].Balance), gVar.SysPara.AmountDP);

                // Every row's flags are first cleared and then set by row kind. Voucher rows show
                // the symbol on balance and on whichever of debit or credit is set, while goods
                // rows show it only on price.
                for (i = 0; i < mcolStatementItems.Count; i++)
                {
                    //不显示货币
                    mcolStatementItems[i].IsVisibleCurrencyForDebit = 0;
                    mcolStatementItems[i].IsVisibleCurrencyForCredit = 0;
                    mcolStatementItems[i].IsVisibleCurrencyForBalance = 0;
                    mcolStatementItems[i].IsVisibleCurrencyForPrice = 0;

                    if (mcolStatementItems[i].GoodsCode == null)
                    {
                        // In the shown loaders a voucher row gets either Debit or Credit, never
                        // both, so the null check decides which total it feeds. The opening row
                        // has neither and adds nothing.
                        if (mcolStatementItems[i].Debit != null)
                        {
                            mcolStatementItems[i].IsVisibleCurrencyForDebit = 1;
                            decTotalDebit = decTotalDebit + gFun.MyRound(decimal.Parse(mcolStatementItems[i].Debit), gVar.SysPara.AmountDP);
                        }
                        if (mcolStatementItems[i].Credit != null)
                        {
                            mcolStatementItems[i].IsVisibleCurrencyForCredit = 1;
                            decTotalCredit = decTotalCredit + gFun.MyRound(decimal.Parse(mcolStatementItems[i].Credit), gVar.SysPara.AmountDP);
                        }

                        
                        mcolStatementItems[i].IsVisibleCurrencyForBalance = 1;
                      
                    }
                    else
                    {
                        mcolStatementItems[i].IsVisibleCurrencyForPrice = 1;


                    }


                }

                this.txtBeginningBalance.Text = gFun.Thousands(decBalance, gVar.SysPara.AmountDP);

                this.txtTotalDebit.Text = gFun.Thousands(decTotalDebit, gVar.SysPara.AmountDP);
                this.txtTotalCredit.Text = gFun.Thousands(decTotalCredit, gVar.SysPara.AmountDP);

                // The closing figure is read from the last voucher row rather than derived from
                // beginning balance and totals.
                decClosingBalance = GetPrevBalanceOfDocument();
                this.txtClosingBalance.Text = gFun.Thousands(decClosingBalance, gVar.SysPara.AmountDP);

                // All four footer currency labels show the first row's symbol.
                this.txtCurrencyCodeAndSymbol1.Text = strCurrencySymbol;
                this.txtCurrencyCodeAndSymbol2.Text = strCurrencySymbol;
                this.txtCurrencyCodeAndSymbol3.Text = strCurrencySymbol;
                this.txtCurrencyCodeAndSymbol4.Text = strCurrencySymbol;
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Shows or hides the goods-detail columns to match the checkbox before rows are loaded.
        /// With the box cleared, every column from 8 to 25 is collapsed. With it checked, the loop
        /// opens columns 8 to 19 and column 25, and the code below decides the rest.
        /// </summary>
        private void ShowGoodsDetail()
        {
            try
            {
                for (int i = INDEX_GOODS_BEGIN; i <= INDEX_GOODS_END; i++)
                {
                    if (chkShowGoodsDetail.IsChecked == true)
                    {
                        // Inside this loop, only columns before INDEX_UDF1 and Remark are turned on. The UDF
                        // columns are set one by one below, according to the system settings.
                        if(i< INDEX_UDF1 || i>=INDEX_GOODS_END)
                        {
                            grd.Columns[i].Visibility = Visibility.Visible;
                        }
                        
                    }
                    else
                    {
                        grd.Columns[i].Visibility = Visibility.Collapsed;
                    }

                }

                // Price, amount, tax rate and tax lie inside the 8 to 19 range the loop opened, so
                // they are collapsed again here and reopened only under the conditions below.
                grd.Columns[INDEX_UNIT_PRICE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_AMOUNT].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_TAX].Visibility = Visibility.Collapsed;
                if (chkShowGoodsDetail.IsChecked == true)
                {
                    // Called after the loop, so any visibility it sets for the barcode, brand,
                    // model and spec columns is not replaced by the loop.
                    sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE, INDEX_BRAND, INDEX_MODEL, INDEX_SPEC);

                    if (gVar.SysPara.EnabledGoodsUDF1)
                    {
                        grd.Columns[INDEX_UDF1].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        grd.Columns[INDEX_UDF1].Visibility = Visibility.Collapsed;
                    }
                    if (gVar.SysPara.EnabledGoodsUDF2)
                    {
                        grd.Columns[21].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        grd.Columns[21].Visibility = Visibility.Collapsed;
                    }
                    if (gVar.SysPara.EnabledGoodsUDF3)
                    {
                        grd.Columns[22].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        grd.Columns[22].Visibility = Visibility.Collapsed;
                    }
                    if (gVar.SysPara.EnabledGoodsUDF4)
                    {
                        grd.Columns[23].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        grd.Columns[23].Visibility = Visibility.Collapsed;
                    }
                    if (gVar.SysPara.EnabledGoodsUDF5)
                    {
                        grd.Columns[24].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        grd.Columns[24].Visibility = Visibility.Collapsed;
                    }


                    // Price and amount are shown whenever detail is on; tax rate and tax appear
                    // only with purchase tax enabled.
                    grd.Columns[INDEX_UNIT_PRICE].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_AMOUNT].Visibility = Visibility.Visible;
                    if(gVar.SysPara.EnabledPurchaseTax)
                    {
                        grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Visible;
                        grd.Columns[INDEX_TAX].Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Retitles the price and amount columns according to whether purchase prices include tax.
        /// Both settings must be true for the tax-inclusive titles. -1 is passed in the slot
        /// between the price and amount column indexes.
        /// </summary>
        private void ChangeGridPriceAmountTitle()
        {
            int intIsTaxInclusive = 0;

            if (gVar.SysPara.EnabledPurchaseTax && gVar.SysPara.IsPurchasePriceTaxInclusive)
            {
                intIsTaxInclusive = 1;
            }

            DispalyedPriceClass.ChangeGridTitleForIsTaxInclusive(2, grd,INDEX_UNIT_PRICE,-1, INDEX_AMOUNT, intIsTaxInclusive);

        }


        /// <summary>
        /// Rebuilds the statement for the selected supplier and dates. It validates input, saves
        /// the date range, optionally adds an opening balance row, and reads the supplier's valid
        /// money_io entries in date order. Each entry becomes one row with a running balance. A
        /// failed voucher lookup or an unknown voucher type stops the loop early, which skips
        /// UpdateTotal and the grid reveal at the end.
        /// </summary>
        private async Task LoadDataFromDB()
        {
            string strSQL;
            MySqlDataReader dr=null;
            string strVoucherID;
            string strVoucherTypeID;
            DataTable oDatatable;
            string strDateTo = null;
            string strDateFrom = null;
            string strSupplierID;
            string strVoucherDate;
            string strVoucherTypeName;

            try
            {
                // Serial numbers restart for each load.
                mintSN = 0;
                if (cboSupplier.SelectedValue == null)
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30039"));
                    return;
                }
                strSupplierID = cboSupplier.SelectedValue.ToString();


                if (dateFrom.SelectedDate != null && dateTo.SelectedDate != null)
                {
                    if (dateFrom.SelectedDate > dateTo.SelectedDate)
                    {
                        System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30023"));
                        return;
                    }
                }

                if (dateFrom.SelectedDate != null)
                {
                    // The two bounds are formatted with different flags. The same strings go both
                    // to the ini store and into the query parameters.
                    strDateFrom = gFun.FormatDateTime(dateFrom.SelectedDate.Value, false, false);
                }
                if (dateTo.SelectedDate != null)
                {
                    strDateTo = gFun.FormatDateTime(dateTo.SelectedDate.Value, true, false);
                }

                // The range is saved before the query runs, so it is kept even if the load fails
                // later. A null range type here makes ToString throw, and the load ends in the
                // message box.
                sysFun.WriteIniDateRange(MsgId.SupplierStatement, cboDateRangeType.SelectedValue.ToString(), strDateFrom, strDateTo);

                // Column titles and visibility are set before rows arrive, so the grid shows the
                // new layout when it is revealed.
                ChangeGridPriceAmountTitle();
                ShowGoodsDetail();

                // An opening row needs a start date, because its balance is the supplier's balance
                // as of that date. The list is cleared only after this check, so a refused load
                // keeps the previous rows.
                if (chkShowInitialData.IsChecked == true)
                {
                    if (dateFrom.SelectedDate == null)
                    {
                        System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30237"));
                        return;
                    }
                    mcolStatementItems.Clear();
                    // The opening balance arrives as a string and is stored unchanged as the row's
                    // Balance; GetPrevBalanceOfDocument parses it when the first entry is added.
                    string strBalance = await CSClass.GetStatementInitialBalance(strSupplierID, strDateFrom);
                    StatementItemClass oVoucher = new StatementItemClass();
                    mintSN++;
                    oVoucher.SN = mintSN.ToString();
                    // The opening row carries a localised label in the date column and the opening
                    // balance type ID, with an empty type name and neither Debit nor Credit.
                    oVoucher.VoucherDate = gFun.ReadTextFromLanguage("10545");
                    oVoucher.VoucherTypeID = gVar.VoucherType.OpeningBalance.ToString();
                    oVoucher.VoucherTypeName = "";
                    oVoucher.Balance = strBalance;

                    // The opening row's currency comes from the selected supplier through a fresh
                    // CurrencyClass, leaving moCSCurreny untouched.
                    CurrencyClass oCSCurreny = new CurrencyClass();
                    CurrencyClass.GetCSCurrencyFromComboBox(2, cboSupplier, ref oCSCurreny);
                    oVoucher.CurrencySymbol = oCSCurreny.CurrencySymbol;
                    oVoucher.CurrencyCode = oCSCurreny.CurrencyCode;
                    oVoucher.CurrencyCodeAndSymbol = CurrencyClass.GetCSCurrencyCodeAndSymbol(oCSCurreny);
                    this.mcolStatementItems.Add(oVoucher);
                }
                else
                {
                    mcolStatementItems.Clear();
                }




                // DISTINCT over every money_io column plus a date-only voucher_date_new. The
                // currency columns use fixed aliases, so the loop reads the same names in both
                // branches below.
                strSQL = "select distinct money_io.* ,date(voucher_date) as voucher_date_new ";
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    // With multi-currency purchases each entry uses its own currency. STRCMP
                    // returns 0 for equal strings, so code USD with symbol $ gives "USD $", while
                    // a code equal to its symbol gives the code followed by a space.
                    strSQL = strSQL + ", currency.currency_symbol as currency_symbol_new"
                    + ",currency.currency_code as currency_code_new  "
                    + ",if(STRCMP(currency.currency_code,currency.currency_symbol), Concat(currency.currency_code, ' ',currency.currency_symbol),Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";
                }
                else
                {
                    // Without multi-currency, every row gets the primary currency as string
                    // literals quoted by gFun.SngQuote.
                    strSQL = strSQL + "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new ";
                    strSQL = strSQL + "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new ";
                    strSQL = strSQL + "," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol";
                }



                strSQL = strSQL + " from  money_io ";

                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    strSQL = strSQL + " left join currency on money_io.currency_id=currency.row_id ";
                }

                List<MySqlParameter> lstParams = new List<MySqlParameter>();
                // Only valid entries of the current owner and supplier are read, and only of the
                // voucher types listed by PurchaseClass; that list is appended to the SQL as text.
                strSQL = strSQL + " where money_io.owner_id=@owner_id"
                    + " and money_io.customer_supplier_id=@supplier_id"
                    + " and money_io.is_valid=1 "
                    + " and money_io.voucher_type_id in "
                     + PurchaseClass.GetAllVoucherTypeForSupplierStatement();
                lstParams.Add(new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                lstParams.Add(new MySqlParameter("@supplier_id", strSupplierID));

                // Each date bound is applied only when set, so a missing date leaves that side of
                // the range open.
                if (dateFrom.SelectedDate != null)
                {
                    strSQL = strSQL + " and money_io.voucher_date>=@date_from";
                    lstParams.Add(new MySqlParameter("@date_from", strDateFrom));
                }
                if (dateTo.SelectedDate != null)
                {
                    strSQL = strSQL + " and money_io.voucher_date<=@date_to";
                    lstParams.Add(new MySqlParameter("@date_to", strDateTo));
                }
                // Running balances depend on this order: entries are processed by date and, within
                // one date, by row_id.
                strSQL = strSQL + " order by money_io.voucher_date asc,money_io.row_id asc ";


                oDatatable = await MySqlUtil.GetDataTableAsync(strSQL, null, null, lstParams.ToArray());

                for (int i = 0; i < oDatatable.Rows.Count; ++i)
                {
                    StatementItemClass oVoucher = new StatementItemClass();
                    // voucher_id names the document in pi, payment_bill or po, depending on the
                    // voucher type handled below.
                    strVoucherID = oDatatable.Rows[i]["voucher_id"].ToString();
                    strVoucherDate = gFun.StrToDate(oDatatable.Rows[i]["voucher_date_new"].ToString()).ToShortDateString();

                    strVoucherTypeID = oDatatable.Rows[i]["voucher_type_id"].ToString();
                    // A voucher type that is not an integer makes int.Parse throw, and the load
                    // ends in the message box.
                    int intVoucherType = int.Parse(strVoucherTypeID);

                    oVoucher.VoucherDate = strVoucherDate;
                    oVoucher.CurrencySymbol = oDatatable.Rows[i]["currency_symbol_new"].ToString();
                    oVoucher.CurrencyCode = oDatatable.Rows[i]["currency_code_new"].ToString();
                    oVoucher.CurrencyCodeAndSymbol = oDatatable.Rows[i]["currency_code_and_symbol"].ToString();
                    switch (intVoucherType)
                    {
                        case gVar.VoucherType.Purchase:
                        case gVar.VoucherType.PurchaseReturn:
                            if (intVoucherType == gVar.VoucherType.Purchase)
                            {
                                strVoucherTypeName = gFun.ReadTextFromLanguage("20506");
                            }
                            else
                            {
                                strVoucherTypeName = gFun.ReadTextFromLanguage("20508");
                            }
                            oVoucher.VoucherTypeName = strVoucherTypeName;
                            // Purchases and returns both add due_added as a debit. The balance is
                            // taken from the previous voucher row before LoadPI appends this one.
                            // Example: a previous balance of 1,000.00 and due_added 250 give Debit
                            // 250.00 and Balance 1,250.00.
                            oVoucher.Debit = gFun.Thousands(decimal.Parse(oDatatable.Rows[i]["due_added"].ToString()), gVar.SysPara.AmountDP);
                            oVoucher.Balance = gFun.Thousands(this.GetPrevBalanceOfDocument() + gFun.MyRound(decimal.Parse(oVoucher.Debit), gVar.SysPara.AmountDP), gVar.SysPara.AmountDP);
                            // A false result from LoadPI or LoadPIDetail ends the whole load here.
                            // The rows added so far stay, and the totals are not computed.
                            if (!await LoadPI(oVoucher, strVoucherID))
                            {
                                return;
                            }
                            // Goods rows follow their voucher row immediately, which
                            // GetPrevBalanceOfDocument relies on when it walks back to the last
                            // voucher row.
                            if (chkShowGoodsDetail.IsChecked == true)
                            {
                                if (!await LoadPIDetail(oVoucher, strVoucherTypeID, strVoucherID))
                                {
                                    return;
                                }
                            }
                            break;
                        // Freight entries debit like purchases, but they use the money_io remark
                        // as description and take their voucher number from pi. Their goods lines
                        // use the freight price and amount.
                        case gVar.VoucherType.Freight:
                            strVoucherTypeName = gFun.ReadTextFromLanguage("10776");
                            oVoucher.VoucherTypeName = strVoucherTypeName;
                            oVoucher.Debit = gFun.Thousands(decimal.Parse(oDatatable.Rows[i]["due_added"].ToString()), gVar.SysPara.AmountDP);
                            oVoucher.Balance = gFun.Thousands(this.GetPrevBalanceOfDocument() + gFun.MyRound(decimal.Parse(oVoucher.Debit), gVar.SysPara.AmountDP), gVar.SysPara.AmountDP);
                            oVoucher.Desc = oDatatable.Rows[i]["remark"].ToString();
                            if (!await LoadPIFreight(oVoucher, strVoucherID))
                            {
                                return;
                            }
                            if (chkShowGoodsDetail.IsChecked == true)
                            {
                                if (!await LoadPIDetail(oVoucher, gVar.VoucherType.Purchase.ToString(), strVoucherID, true))
                                {
                                    return;
                                }
                            }




                            break;
                        //供应商付款单 
                        case gVar.VoucherType.Payment:
                            strVoucherTypeName = gFun.ReadTextFromLanguage("20702");
                            oVoucher.VoucherTypeName = strVoucherTypeName;
                            // Payments are credits. Paid 300 after a balance of 1,250.00 gives
                            // Credit 300.00 and Balance 950.00, computed from the paid value as
                            // read.
                            decimal decPaid = decimal.Parse(oDatatable.Rows[i]["paid"].ToString());
                            oVoucher.Credit = gFun.Thousands(decPaid, gVar.SysPara.AmountDP);
                            decimal decDisplayBalance = this.GetPrevBalanceOfDocument() - decPaid;
                            oVoucher.Balance = gFun.Thousands(decDisplayBalance, gVar.SysPara.AmountDP);
                            // This remark wins in LoadPaymentBill, which falls back to the bill
                            // description only when the remark is empty.
                            oVoucher.Desc = oDatatable.Rows[i]["remark"].ToString();
                            await LoadPaymentBill(oVoucher, strVoucherID);
                            break;
                        case gVar.VoucherType.PODeposit:


                            // Deposit entries with zero paid are skipped entirely and take no
                            // serial number.
                            if (decimal.Parse(oDatatable.Rows[i]["paid"].ToString()) != 0)
                            {

                                strVoucherTypeName = gFun.ReadTextFromLanguage("20504");
                                oVoucher.VoucherTypeName = strVoucherTypeName;
                                oVoucher.Desc = gFun.ReadTextFromLanguage("10152");
                                mintSN++;
                                oVoucher.SN = mintSN.ToString();
                                // strSQL is reused for a one-off voucher number lookup on po; the
                                // main query has already run.
                                strSQL = "select voucher_no from po where poid=@poid";

                                oVoucher.VoucherNo = await MySqlUtil.GetSingleValueAsync(strSQL, null, null, new MySqlParameter("@poid", strVoucherID));
                                // The absolute paid amount is the credit, so the balance is
                                // reduced by it whatever sign paid is stored with.
                                oVoucher.Credit = gFun.Thousands( Math.Abs(decimal.Parse(oDatatable.Rows[i]["paid"].ToString())),gVar.SysPara.AmountDP);
                                oVoucher.Balance = gFun.Thousands(GetPrevBalanceOfDocument() - gFun.MyRound(decimal.Parse(oVoucher.Credit), gVar.SysPara.AmountDP), gVar.SysPara.AmountDP);
                                this.mcolStatementItems.Add(oVoucher);
                            }
    

                            break;
                        default:
                            // An unexpected voucher type stops the load and reports the type ID.
                            // Rows already added stay in the collection, and no totals are
                            // computed.
                            System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30238")+"\nID:" + strVoucherTypeID);
                            return;



                    }






                }


                // Totals are computed only after every entry has loaded, and the grid is then
                // revealed and rebound.
                UpdateTotal();
                SetCtrlsVisible(true);
                grd.ItemsSource = mcolStatementItems;

                // Records the layout used by this load for HandlePrint.
                if (chkShowGoodsDetail.IsChecked == true)
                {
                    mblnShowDocumentDetail = true;
                }
                else
                {
                    mblnShowDocumentDetail = false;
                }


                // An empty result is reported after the grid is shown. With no rows, UpdateTotal
                // leaves the footer's earlier text in place.
                if (mcolStatementItems.Count <= 0)
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30239"));
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Cleared on every exit, including validation returns and errors, so the Loaded
                // handler does not rerun the search until the flag is set again.
                gVar.NeedRefreshStatement_SupplierStatement = false;
                if (dr != null)
                {
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }
                    dr = null;
                }
            }
        }

        /// <summary>
        /// Counterpart of chkShowGoodsDetail_Checked that stores 0. InitCtrls treats any stored
        /// value other than 1 as unchecked.
        /// </summary>
        private void chkShowGoodsDetail_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading)
                {
                    return;
                }
                sysFun.WriteIniByMsgIDAndUser(MsgId.SupplierStatement, "SHOW_ITEM_DETAIL", "0");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Loaded can fire again each time the control re-enters the visual tree. The first time it
        /// focuses the supplier combo. Later times rerun the search when gVar asks for a statement
        /// refresh, raising Click so btnSearch_Click's button disabling and wait cursor apply.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading)
                {
                    mblnIsFirstTimeLoading = false;
                    cboSupplier.TabIndex = 0;
                    cboSupplier.Focus();
                }
                else
                {
                    if (gVar.NeedRefreshStatement_SupplierStatement)
                    {
                        btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));


                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The first-load flag is cleared here as well, so an exception while focusing
                // still ends setup mode.
                if (mblnIsFirstTimeLoading)
                {
                    mblnIsFirstTimeLoading = false;
                }
                Mouse.OverrideCursor = null;
            }

        }

        /// <summary>
        /// Makes sure the combo has its supplier list before it drops down. When nothing is
        /// selected yet, it also replays the last typed key into the supplier search, unless that
        /// key was Return, which cboSupplier_KeyUp already handles.
        /// </summary>
        private void cboSupplier_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            { 
                SetcboSupplierItemsSource();
                if (cboSupplier.SelectedValue == null&&this.mLastKeyEventSearch!=null)
                {
                    if (this.mLastKeyEventSearch.Key != Key.Return)
                    {
                        // The stored key event is passed as if it had just happened, then dropped
                        // so it is replayed only once.
                        sysFun.SearchCustomerSupplierOnComboBox(sender, this.mLastKeyEventSearch, this.mcolSuppliers);
                        this.mLastKeyEventSearch = null;
                    }        
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void cboSupplier_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            HandlecboSupplierSelectionChange();
        }

        /// <summary>
        /// Collects the supplier, date range, currency and footer totals into a StatementClass and
        /// passes it with the rows to ExcelHelper.PrintDoc for the chosen output. Printing needs a
        /// configured printer that still exists, and export builds a save name from a localised
        /// prefix, the supplier name and the dates. The buttons and cursor are restored in finally.
        /// </summary>
        private async Task HandlePrint(object sender, RoutedEventArgs e, int intPrintType)
        {
            bool blnNotYetSetPrinter = false;
            string strSupplierName;
            string strSupplierID;
            string strDateFrom;
            string strDateTo;
            string strBlockSaveAddress = null;
            string strBlockSaveFileName = null;
            try
            {
                // Nothing is output without loaded rows, which also covers the state before any
                // search.
                if (mcolStatementItems.Count <= 0)
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }
                // Buttons are disabled during output, so repeated clicks do not start a second
                // output.
                Mouse.OverrideCursor = Cursors.Wait;
                btnPrint.IsEnabled = false;
                btnPreview.IsEnabled = false;
                btnExport.IsEnabled = false;


                strSupplierName = this.mstrCSName;
                // The supplier and both dates must still be set. A null selection or date throws
                // here, and the message box reports it instead of printing.
                strSupplierID = cboSupplier.SelectedValue.ToString();
                strDateFrom = dateFrom.SelectedDate.Value.ToShortDateString();
                strDateTo = dateTo.SelectedDate.Value.ToShortDateString();
                switch (intPrintType)
                {
                    //print
                    case gVar.ENUM_PRINT_TYPES.PRINT_TYPE_PRINTER:
                        // The active printer name is read from the local ini under the statement's
                        // message ID. An empty name, or a name no longer installed, stops printing
                        // and marks the printer setup to open in finally.
                        string strActulePrinterName = gVar.giniLocal.ReadString("active_printer", MsgId.SupplierStatement.ToString(), "");
                        if (strActulePrinterName.Length <= 0)
                        {
                            blnNotYetSetPrinter = true;
                            System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30030"));
                            return;
                        }

                        if (!PrinterClass.ExistedPrinterName(strActulePrinterName))
                        {
                            blnNotYetSetPrinter = true;
                            System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30031"));
                            return;
                        }
                        break;
                    //export
                    case gVar.ENUM_PRINT_TYPES.PRINT_TYPE_EXPORT:
                        // Slashes in the supplier name become spaces and those in the dates become
                        // dashes. Supplier "A/B Ltd" gives the prefix followed by "(A B Ltd <from>
                        // To <to>)", with dashed dates.
                        strBlockSaveAddress = gFun.ReadTextFromLanguage("20514") + "(" + strSupplierName.Replace("/", " ");
                        strBlockSaveFileName = strDateFrom.Replace("/", "-") + " To " + strDateTo.Replace("/", "-");
                        strBlockSaveAddress = strBlockSaveAddress + " " + strBlockSaveFileName;
                        strBlockSaveAddress = strBlockSaveAddress + ")";
                        break;
                    default:

                        break;
                }
                StatementClass oStatement = new StatementClass();
                // The layout recorded at load time decides whether the output includes goods rows.
                // Footer totals are copied as the already formatted text.
                oStatement.ShowDocDetail = this.mblnShowDocumentDetail;
                oStatement.CSID = strSupplierID;
                oStatement.CSName = strSupplierName;
                oStatement.DateFrom = strDateFrom;
                oStatement.DateTo = strDateTo;

                oStatement.OpenningBalance = txtBeginningBalance.Text;
                oStatement.TotalDebit = txtTotalDebit.Text;
                oStatement.TotalCredit = txtTotalCredit.Text;
                oStatement.ClosingBalance = txtClosingBalance.Text;

                // Passes moCSCurreny, the save name (null unless exporting) and the live row
                // collection.
                await ExcelHelper.PrintDoc(MsgId.SupplierStatement,null, null, intPrintType, moCSCurreny, strBlockSaveAddress, "[debit]", this.mcolStatementItems, oStatement,null);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {

                btnPrint.IsEnabled = true;
                btnPreview.IsEnabled = true;
                btnExport.IsEnabled = true;
                Mouse.OverrideCursor = null;
                if (intPrintType == gVar.ENUM_PRINT_TYPES.PRINT_TYPE_PRINTER)
                {
                    // The printer setup opens in finally, after the buttons and cursor are
                    // restored; the click is raised through the button's Dispatcher.
                    if (blnNotYetSetPrinter)
                    {
                        //open printer setup windows
                        btnPrint.Dispatcher.Invoke(new Action(() => {
                            btnPrinterSettings.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        }));
                    }
                }
            }
        }

        private async void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            await HandlePrint(sender, e, gVar.ENUM_PRINT_TYPES.PRINT_TYPE_PRINTER);
        }

        private async void btnPreview_Click(object sender, RoutedEventArgs e)
        {
           await  HandlePrint(sender, e, gVar.ENUM_PRINT_TYPES.PRINT_TYPE_PREVIEW);
        }

        /// <summary>
        /// Opens the printer setup as a modal dialog owned by the main window, scoped to this
        /// statement's message ID.
        /// </summary>
        private void btnPrinterSettings_Click(object sender, RoutedEventArgs e)
        {
            Settings.PrinterSetupWindow oSetup = new Settings.PrinterSetupWindow();
            oSetup.Owner = (MainWindow)Window.GetWindow(this);
            oSetup.ReceiverData(MsgId.SupplierStatement);
            oSetup.ShowDialog();
        }

        /// <summary>
        /// Tells a caller whether this control already shows the given supplier and range. A null
        /// supplier ID skips the supplier check, and the dates are compared only when both are
        /// given. Each value given must equal the current selection; errors are shown and the
        /// method still returns true.
        /// </summary>
        public bool IsSameCustomerAndDate(string strSupplierID, string strDateFrom, string strDateTo)
        {
            try
            {
                if (strSupplierID != null)
                {
                    if (cboSupplier.SelectedValue == null)
                    {
                        return false;
                    }
                    if (!strSupplierID.Equals(cboSupplier.SelectedValue.ToString()))
                    {
                        return false;
                    }
                }
                if (strDateFrom != null && strDateTo != null)
                {
                    if (dateFrom.SelectedDate == null)
                    {
                        return false;
                    }

                    if (gFun.StrToDate(strDateFrom) != dateFrom.SelectedDate)
                    {
                        return false;
                    }

                    if (dateTo.SelectedDate == null)
                    {
                        return false;
                    }
                    if (gFun.StrToDate(strDateTo) != dateTo.SelectedDate)
                    {
                        return false;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }



            return true;
        }
        /// <summary>
        /// Reloads suppliers when either list is empty or a refresh or reload is pending. It binds
        /// mcolSuppliers only when the combo has no source, or has no items and no typed text, so
        /// an empty combo holding typed text is not rebound.
        /// </summary>
        private async Task SetcboSupplierItemsSource()
        {
            try
            {
                if (gVar.gcolSuppliers.Count == 0 || this.mcolSuppliers.Count == 0 || gVar.NeedRefreshSupplier_SupplierStatement|| gVar.NeedReloadSupplier)
                {
                    await LoadSuppliers(true,gVar.NeedReloadSupplier);
                }

                if ((cboSupplier.ItemsSource == null) || ((cboSupplier.Items.Count == 0) && (cboSupplier.Text.Trim().Length <= 0)))
                {
                    cboSupplier.ItemsSource = mcolSuppliers;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {

            sysFun.CopyGridCell(e, grd);
        }

        /// <summary>
        /// Closes the shared small tooltip when the pointer leaves the grid, so it does not stay
        /// open over other controls.
        /// </summary>
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Typing into the supplier combo opens its drop-down, so matches are visible while
        /// searching.
        /// </summary>
        private void cboSupplier_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!((sender as ComboBox).IsDropDownOpen))
            {
                (sender as ComboBox).IsDropDownOpen = true;
            }

        }

        /// <summary>
        /// Recomputes both dates from the chosen range type. The current dates are kept when a date
        /// picker has focus, meaning the change came from dateFrom_SelectedDateChanged, or when the
        /// type is INDEX_UDF1, the value used for hand-picked dates.
        /// </summary>
        private void cboDateRangeType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {

                if(mblnGotFocusDate)
                {
                    return;
                }
                if (cboDateRangeType.SelectedValue == null)
                {
                    return;
                }

                int intDateRangeType = int.Parse(cboDateRangeType.SelectedValue.ToString());
                if (intDateRangeType != INDEX_UDF1)
                {
                    sysFun.GetDateRangeByTypeForStatement(MsgId.SupplierStatement, intDateRangeType, dateFrom, dateTo);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Drives supplier search from the keyboard. Return with a selection whose text matches
        /// starts the statement search. Return without a match or selection, or any key that leaves
        /// the text empty, runs the supplier search instead. The event is stored for
        /// cboSupplier_PreviewMouseLeftButtonDown to replay.
        /// </summary>
        private async void cboSupplier_KeyUp(object sender, KeyEventArgs e)
        {
            bool blnToKeyIn = false;
            try
            {
                this.mLastKeyEventSearch = e;
                if (e.Key == Key.Return)
                {

                    bool blnMatch = sysFun.cboCSTextMatch((sender as ComboBox), mcolSuppliers);
                    if ((sender as ComboBox).SelectedValue == null || blnMatch == false)
                    {

                        blnToKeyIn = true;

                    }
                    else if (blnMatch == true)
                    {
                        // Raising Click goes through btnSearch_Click, so the button disabling and
                        // wait cursor apply to keyboard-started searches too.
                        this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        return;
                    }


                }
                else
                {      
                    //BackSpace 钥匙可能会响应到这里
                    if ((sender as ComboBox).Text.Trim().Length <= 0)
                    {

                        blnToKeyIn = true;
                    }
                    else
                    {
                        blnToKeyIn = false;
                    }
                }

                if (blnToKeyIn == true)
                {

                    // Suppliers are loaded on demand if this combo's list is still empty; if it
                    // stays empty, the search is skipped.
                    if (this.mcolSuppliers.Count == 0)
                    {
                        await LoadSuppliers(true, gVar.NeedReloadSupplier);
                    }
                    //如果为空，说明和没从服务器重新下载，直接搜索其他combox下载下来的。
                    if (this.mcolSuppliers.Count > 0)
                    {
                        sysFun.SearchCustomerSupplierOnComboBox(sender, e, this.mcolSuppliers);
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
