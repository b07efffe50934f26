/*
 * Builds a customer account statement in a WPF grid: the user picks a customer and a date range,
 * and LoadDataFromDB reads that customer's money_io rows in date order and turns each one into a
 * statement row with debit, credit and a running balance. An opening-balance row can come first,
 * and goods lines can follow each sales bill. The running balance is chained through
 * GetPrevBalanceOfDocument, which reads the Balance of the latest non-goods row already in
 * mcolStatementItems, so rows must be appended in query order. UpdateTotal then sums the rows into
 * the footer text boxes, and HandlePrint passes the same collection and totals to ExcelHelper to
 * print, preview or export. The user's choices are kept in per-user ini settings under id 264, and
 * mblnIsFirstTimeLoading stops the checkbox handlers from writing them back while they are being
 * applied.
 */
using Microsoft.VisualBasic.FileIO;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.Util;
using MySqlConnector;
using System.Windows.Controls.Primitives;

namespace seltalor.Finance
{
    /// <summary>
    /// Interaction logic for CustomerStatement.xaml
    /// </summary>
    public partial class CustomerStatement : UserControl
    {
        /// <summary>
        /// Rows bound to grd. Voucher header rows have a null GoodsCode and carry Debit, Credit and
        /// Balance; goods lines from AddSalesBillDetail always have a non-null GoodsCode. Every
        /// other method tells the two kinds apart by that test.
        /// </summary>
        private ObservableCollection<StatementItemClass> mcolStatementItems = new ObservableCollection<StatementItemClass>();
        /// <summary>
        /// Running serial number for header rows only. LoadDataFromDB resets it to 0, and it is
        /// incremented only when a header row is actually added; goods lines get no SN.
        /// </summary>
        private int mintSN = 0;
        /// <summary>
        /// Stays true until the first UserControl_Loaded finishes. While true, the checkbox
        /// handlers skip their ini writes and dateFrom_SelectedDateChanged does nothing, so
        /// settings applied in code are not saved back as user edits.
        /// </summary>
        private bool mblnIsFirstTimeLoading = true;
        /// <summary>
        /// Local copy of the customer list, filled by LoadCustomers from the global collection. It
        /// is used both as the combo box source and for the type-ahead search.
        /// </summary>
        private ObservableCollection<CSClass> mcolCustomers = new ObservableCollection<CSClass>();
        /// <summary>
        /// Currency of the selected customer. HandlecboCustomerSelectionChange keeps it current,
        /// and HandlePrint passes it to ExcelHelper.PrintDoc.
        /// </summary>
        private CurrencyClass moCSCurreny = new CurrencyClass();
        /// <summary>
        /// Copied from chkShowGoodsDetail only after a successful load, so printing follows the
        /// rows actually in the grid even if the checkbox has been toggled since.
        /// </summary>
        bool mblnShowDocumentDetail = false;
        /// <summary>
        /// Customer name, filled through a ref argument by
        /// CurrencyClass.ShowCurrencyCodeOnTextBlock. It is used as the customer name on printed
        /// and exported statements.
        /// </summary>
        private string mstrCurCSName = "";
        /// <summary>
        /// Positions of columns in grd, used by ShowGoodsDetail and the helper calls. They must
        /// match the column order in the XAML, or the wrong columns are shown or hidden.
        /// </summary>
        const int INDEX_BARCODE = 9;
        const int INDEX_BRAND = 10;
        const int INDEX_MODEL = 12;
        const int INDEX_SPEC = 13;
        const int INDEX_UNIT_PRICE = 16;
        const int INDEX_AMOUNT = 17;
        const int INDEX_TAX_RATE = 18;
        const int INDEX_TAX = 19;
        const int INDEX_UDF1 = 20;
        /// <summary>
        /// INDEX_GOODS_BEGIN through INDEX_GOODS_END is the block of goods-line columns that is
        /// hidden as a whole when goods detail is off.
        /// </summary>
        const int INDEX_GOODS_BEGIN = 8; //Goods Code
        const int INDEX_GOODS_END = 25;
        /// <summary>
        /// True while either date picker has keyboard focus. While it is set, a date-range type
        /// change leaves the pickers alone, and dateFrom edits switch the range type to the custom
        /// value.
        /// </summary>
        bool mblnGotFocusDate = false;
        /// <summary>
        /// Last key event seen by cboCustomer_KeyUp. cboCustomer_PreviewMouseLeftButtonDown replays
        /// it once to redo the text search on click.
        /// </summary>
        KeyEventArgs mLastKeyEventSearch = null;

        public CustomerStatement()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Entry point for opening the statement with preset values. Controls and permissions are
        /// set up first; if strCustomerID is given, the customer is selected, the dates are applied
        /// and the data is loaded at once. Date strings must be parseable by Convert.ToDateTime, or
        /// the catch shows the error.
        /// </summary>
        public async Task InitAsync(string strCustomerID, string strDateFrom,
           string strDateTo)
        {
            try
            {
                await InitCtrls();

                // Sets up the user-defined field columns of grd starting at INDEX_UDF1.
                sysFun.InitGridUdf(this.grd, INDEX_UDF1);

                // Results stay hidden until LoadDataFromDB succeeds.
                SetCtrlsVisible(false);
                Permission();
                if (strCustomerID != null)
                {
                    // The customer list must be bound before SelectedValue is set, otherwise the
                    // id matches no item and the selection stays null.
                    await SetcboCustomerItemsSource();
                    this.cboCustomer.SelectedValue = strCustomerID;
                    // Called directly so the currency and customer name are set even if the
                    // SelectionChanged event does not fire.
                    HandlecboCustomerSelectionChange();

                    // Picks the range type whose value equals INDEX_UDF1.
                    // cboDateRangeType_SelectionChanged leaves the pickers alone for that value,
                    // so the dates set next are not overwritten. The range type must be set before
                    // the dates for this to hold.
                    cboDateRangeType.SelectedValue = INDEX_UDF1;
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
        /// Context-menu action that forces the customer list to reload from the database, showing
        /// the wait cursor while it runs.
        /// </summary>
        private async void mnuitemRefreshCS_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            await LoadCustomers(true, true);
        }

        /// <summary>
        /// The four focus handlers keep mblnGotFocusDate true only while a date picker has focus.
        /// </summary>
        private void dateFrom_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            mblnGotFocusDate = true;
        }

        private void dateFrom_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            mblnGotFocusDate = false;
        }

        private void dateTo_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            mblnGotFocusDate = true;
        }

        private void dateTo_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            mblnGotFocusDate = false;
        }

        /// <summary>
        /// Shows the print, preview and export button panel to administrators and to users whose
        /// CustomerStatementExport flag is 1; everyone else gets it collapsed.
        /// </summary>
        private void Permission()
        {
            try
            {
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.CustomerStatementExport == 1)
                {
                    this.spButtons.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.spButtons.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Hidden is used rather than Collapsed, so the grid and footer keep their layout space
        /// while empty. Called with false on customer change so results for the previous customer
        /// are not left on view.
        /// </summary>
        private void SetCtrlsVisible(bool blnVisible)
        {
            try
            {
                if (blnVisible)
                {
                    this.grd.Visibility = Visibility.Visible;
                    this.spBottom.Visibility = Visibility.Visible;
                }
                else
                {
                    this.grd.Visibility = Visibility.Hidden;
                    this.spBottom.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Restores the user's saved choices into the controls and binds an empty collection to
        /// grd. It runs while mblnIsFirstTimeLoading is still true, so setting the checkboxes here
        /// does not write the ini back. A non-numeric saved value makes int.Parse throw, and the
        /// catch shows the message.
        /// </summary>
        private async Task InitCtrls()
        {
            int intShowCSOP = 0;

            try
            {
                // A pending reload request is never cleared here; the check only runs when no
                // reload is already flagged.
                if (!gVar.NeedReloadCustomerComboBox)
                {
                    gVar.NeedReloadCustomerComboBox = await sysFun.NeedReloadCS(true);
                }


                //========1.2======remember user's select
                if (int.Parse(sysFun.ReadIniByMsgIDAndUser( 264, "SHOW_ITEM_DETAIL", "0")) == 1)
                {
                    this.chkShowGoodsDetail.IsChecked = true;
                }
                else
                {
                    this.chkShowGoodsDetail.IsChecked = false;
                }

                // With the international software installed, the opening balance is always shown
                // and the checkbox is hidden. Otherwise the saved choice is used, and it defaults
                // to shown ("1").
                if (gVar.gblnIsInstalledInternationalSW)
                {
                    intShowCSOP = 1;
                    this.chkShowInitialData.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.chkShowInitialData.Visibility = Visibility.Visible;
                    intShowCSOP = int.Parse(sysFun.ReadIniByMsgIDAndUser( 264, "SHOW_OPENNING_BALANCE", "1"));
                }
                if (intShowCSOP == 1)
                {
                    this.chkShowInitialData.IsChecked = true;
                }
                else
                {
                    this.chkShowInitialData.IsChecked = false;
                }
                //========1.2======================================

                //========1.3======set date range by codepara=============
                sysFun.cboLoadDateRangeForStatement(cboDateRangeType, 1);
                //========1.3======set date range by codepara=============

                //========1.2======remember user's select
                int intDateRangeType = int.Parse(sysFun.ReadIniByMsgIDAndUser(264, "DATE_RANGE_TYPE", 9.ToString()));

                // The saved range type may no longer be in the list the line above filled. If
                // SelectedValue stays null, type 9 is used both in the combo box and for computing
                // the dates.
                cboDateRangeType.SelectedValue = intDateRangeType.ToString();
                if (cboDateRangeType.SelectedValue == null)
                {
                    cboDateRangeType.SelectedValue = 9;
                    intDateRangeType = 9;
                }
                sysFun.GetDateRangeByTypeForStatement(264, intDateRangeType,
                    dateFrom, dateTo);
                //========1.2======================================

                mcolStatementItems.Clear();
                // Resetting ItemsSource to null first makes grd rebind to the collection.
                grd.ItemsSource = null;
                grd.ItemsSource = mcolStatementItems;

                ChangeGridPriceAmountTitle();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Retitles the unit price and amount columns for tax-inclusive display. The condition
        /// matches the one AddSalesBillDetail uses to choose between the taxed and untaxed price
        /// and amount, so the titles fit the values shown.
        /// </summary>
        private void ChangeGridPriceAmountTitle()
        {
            int intIsTaxInclusive = 0;
            if (gVar.SysPara.EnabledSalesTax && gVar.SysPara.IsSalesPriceTaxInclusive)
            {
                intIsTaxInclusive = 1;
            }

            DispalyedPriceClass.ChangeGridTitleForIsTaxInclusive(1, grd, INDEX_UNIT_PRICE, -1, INDEX_AMOUNT, intIsTaxInclusive);

        }
        /// <summary>
        /// The button stays disabled and the wait cursor stays on until LoadDataFromDB finishes, so
        /// a second click cannot start an overlapping load. The finally block restores both even
        /// after an error.
        /// </summary>
        private async void btnSearch_Click(System.Object sender, System.Windows.RoutedEventArgs e)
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
        /// Enter with text that matches a customer runs the search button. Enter with no match or
        /// no selection, or any key when the text is empty, runs the type-ahead search over
        /// mcolCustomers. Other keys with text present do nothing here.
        /// </summary>
        private async void cboCustomer_KeyUp(object sender, KeyEventArgs e)
        {
            bool blnNeedSearch = false;
            // Stored before anything else so the mouse-down handler can replay the search with
            // this event.
            this.mLastKeyEventSearch = e;
            try
            {
                if (e.Key == Key.Enter)
                {
                    // cboCSTextMatch is computed before the null-selection test so both conditions
                    // can be checked together.
                    bool blnTextMatch = sysFun.cboCSTextMatch(sender, this.mcolCustomers);
                    if ((sender as ComboBox).SelectedValue == null ||
                        !blnTextMatch)
                    {

                        blnNeedSearch = true;
                    }
                    else if (blnTextMatch)
                    {
                        // Raising the Click event reuses btnSearch_Click, including its button
                        // disabling and wait cursor.
                        this.btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                        return;
                    }
                }
                else if ((sender as ComboBox).Text.Trim().Length <= 0)
                {
                    blnNeedSearch = true;
                }
                else
                {
                    blnNeedSearch = false;
                }

                if (blnNeedSearch )
                {
                    // The customer list is loaded lazily, the first time a search needs it.
                    if (this.mcolCustomers.Count == 0)
                    {
                        await LoadCustomers(true,gVar.NeedReloadCustomerComboBox);
                    }

                    if (this.mcolCustomers.Count > 0)
                    {
                        sysFun.SearchCustomerSupplierOnComboBox(sender, e, this.mcolCustomers);
                    }
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Print type 3 is the export path in HandlePrint; 1 is print and 2 is preview.
        /// </summary>
        private async void btnExport_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            await HandlePrint(sender, e, 3);
        }


        /// <summary>
        /// Assumes the hosting window is MainWindow; the cast throws for any other window.
        /// </summary>
        private void OpenTab(object sender, RoutedEventArgs e, int msgId)
        {
            MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
            mainWindow.OpenTab(sender, e, msgId);
        }

        /// <summary>
        /// Fills a bill header row from the sb table and appends it. SN is assigned and the row
        /// added only if the bill is found. The result tells LoadDataFromDB whether to go on and
        /// add goods lines; on a missing bill or an error it returns false and nothing is added.
        /// </summary>
        private async Task<bool> AddSalesBillInfoAsync(StatementItemClass oVoucher, string strSalesBillID)
        {
            MySqlDataReader dr;
            string sql;
            bool success = false;
            try
            {
                sql = "select voucher_no,invoice_no,customer_po_no,is_return,description from sb where sbid=@sbid";

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@sbid", strSalesBillID);
                        using (dr = await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                mintSN += 1;
                                oVoucher.SN = mintSN.ToString();
                                // With the international software installed, rows whose is_return
                                // is 0 show invoice_no as the voucher number; all other rows show
                                // voucher_no.
                                if (gVar.gblnIsInstalledInternationalSW &&
                                    int.Parse(dr["is_return"].ToString()) == 0)
                                {
                                    oVoucher.VoucherNo = dr["invoice_no"].ToString();
                                }
                                else
                                {
                                    oVoucher.VoucherNo = dr["voucher_no"].ToString();
                                }
                                oVoucher.Desc = dr["description"].ToString();
                                oVoucher.CustomerPONO = dr["customer_po_no"].ToString();
                                mcolStatementItems.Add(oVoucher);
                                success = true;
                            }
                        }
                    }
                    return success;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return success;
        }

        /// <summary>
        /// Returns the running balance to build the next row on: the Balance of the last row when
        /// goods detail is off, otherwise the Balance of the last row with a null GoodsCode. The
        /// result is 0 when the collection is empty or no header row is found. Balance is stored as
        /// formatted text and parsed back here, so every header row must have a parseable Balance.
        /// </summary>
        private decimal GetPrevBalanceOfDocument()
        {
            int i = 0;
            decimal decBalance = default(decimal);

            try
            {
                if (mcolStatementItems.Count == 0)
                {
                    decBalance = 0;
                }
                else
                {

                    // With detail off, every row is a header row, so the last row is enough. With
                    // detail on, goods lines may follow the last header, so the loop walks back
                    // past them.
                    if (chkShowGoodsDetail.IsChecked == false)
                    {
                        decBalance = gFun.MyRound(decimal.Parse(mcolStatementItems[mcolStatementItems.Count - 1].Balance), gVar.SysPara.AmountDP);
                    }
                    else
                    {
                        for (i = mcolStatementItems.Count - 1; i >= 0; i--)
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
        /// Appends one goods line per valid stock_io row of the bill, in row_id order, directly
        /// after the bill's header row. Its success value is true whenever the query completes,
        /// even with no rows.
        /// </summary>
        private async Task<bool> AddSalesBillDetail(StatementItemClass oVoucher, string strVoucherTypeID, string strSalesBillID)
        {
            MySqlDataReader dr;
            string sql;
            bool success = false;

            try
            {
                sql = "select goods.*, unit.unit_name,brand.brand_name"
                    + ",  goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5"
                    + ", abs(stock_io.qty) qty_abs,stock_io.remark as bill_remark ";

                //price_after_discount,amount
                sql += ",stock_io.price_after_discount,stock_io.amount ";

                //tax_rate,tax,taxed_price,taxed_amount
                sql += ",stock_io.tax_rate,stock_io.tax,stock_io.taxed_price,stock_io.taxed_amount";


                 // Inner join on goods drops stock rows without a goods record. Left joins keep
                 // rows that have no unit or brand, and the missing names then come through as
                 // empty text.
                 sql += " from stock_io inner join goods on goods.goods_id=stock_io.goods_id "
                    + " left join unit on unit.unit_id=stock_io.unit_id "
                    + " left join brand on brand.brand_id =goods.brand_id "
                    + "  where stock_io.voucher_id=@voucher_id and stock_io.owner_id=@owner_id"
                    + " and stock_io.voucher_type_id=@voucher_type_id"
                    + " and stock_io.is_valid=1  order by stock_io.row_id asc";
                 

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@voucher_id", strSalesBillID);
                        cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                        cmd.Parameters.AddWithValue("@voucher_type_id", strVoucherTypeID);
                        using (dr = await cmd.ExecuteReaderAsync())
                        {
                            while (await dr.ReadAsync())
                            {
                                StatementItemClass o_stme_dtl = new StatementItemClass();

                                // ToString on a database null gives an empty string, so GoodsCode
                                // is never null for these rows. That is what marks them as goods
                                // lines for the other methods.
                                o_stme_dtl.GoodsCode = dr["goods_code"].ToString();
                                o_stme_dtl.Barcode = dr["barcode"].ToString();

                                if (gVar.SysPara.EnabledBrand)
                                {
                                    o_stme_dtl.BrandName = dr["brand_name"].ToString();
                                }

                                o_stme_dtl.GoodsName = dr["goods_name"].ToString();

                                o_stme_dtl.Model = dr["model"].ToString();
                                o_stme_dtl.Spec = dr["spec"].ToString();

                                o_stme_dtl.Remark = dr["bill_remark"].ToString();

                                //UDF
                                if (gVar.SysPara.EnabledGoodsUDF)
                                {
                                    // Each UDF is copied only when both the global and the
                                    // per-field switch are on and the value is not null. Otherwise
                                    // the property keeps its default.
                                    if (gVar.SysPara.EnabledGoodsUDF1 && !(dr["goods_udf1"] is DBNull))
                                    {
                                        o_stme_dtl.UDF1 = dr["goods_udf1"].ToString();
                                    }

                                    if (gVar.SysPara.EnabledGoodsUDF2 && !(dr["goods_udf2"] is DBNull))
                                    {
                                        o_stme_dtl.UDF2 = dr["goods_udf2"].ToString();
                                    }

                                    if (gVar.SysPara.EnabledGoodsUDF3 && !(dr["goods_udf3"] is DBNull))
                                    {
                                        o_stme_dtl.UDF3 = dr["goods_udf3"].ToString();
                                    }

                                    if (gVar.SysPara.EnabledGoodsUDF4 && !(dr["goods_udf4"] is DBNull))
                                    {
                                        o_stme_dtl.UDF4 = dr["goods_udf4"].ToString();
                                    }

                                    if (gVar.SysPara.EnabledGoodsUDF5 && !(dr["goods_udf5"] is DBNull))
                                    {
                                        o_stme_dtl.UDF5 = dr["goods_udf5"].ToString();
                                    }
                                }
                           

                                o_stme_dtl.UnitName = dr["unit_name"].ToString();
                                // The query returns abs(qty), so the sign is set here. Voucher
                                // type 4 gets a leading minus sign, and every other type shows a
                                // positive quantity.
                                o_stme_dtl.Qty = gFun.Thousands(decimal.Parse(dr["qty_abs"].ToString()), gVar.SysPara.QtyDP);
                                if (int.Parse(strVoucherTypeID) == 4)
                                {
                                    o_stme_dtl.Qty = "-" + o_stme_dtl.Qty;
                                }

                                // Goods lines take their currency from the header row, so price
                                // cells show the bill's currency.
                                o_stme_dtl.CurrencySymbol = oVoucher.CurrencySymbol;
                                o_stme_dtl.CurrencyCodeAndSymbol = oVoucher.CurrencyCodeAndSymbol;

                                o_stme_dtl.UnitPrice = gFun.Thousands(decimal.Parse(dr["price_after_discount"].ToString()), gVar.SysPara.PriceDP);
                                o_stme_dtl.Amount = gFun.Thousands(decimal.Parse(dr["amount"].ToString()), gVar.SysPara.AmountDP);

                                // Tax rate is rounded and then given a percent sign. For example,
                                // a stored 13 with TaxRateDP 2 is formatted by MyRound and then
                                // shown with "%" appended.
                                o_stme_dtl.TaxRate = gFun.MyRound(decimal.Parse(dr["tax_rate"].ToString()), gVar.SysPara.TaxRateDP).ToString() + "%";
                                o_stme_dtl.Tax = gFun.Thousands(decimal.Parse(dr["tax"].ToString()), gVar.SysPara.AmountDP);
                                o_stme_dtl.AfterTaxPrice = gFun.Thousands(decimal.Parse(dr["taxed_price"].ToString()), gVar.SysPara.PriceDP);
                                o_stme_dtl.AfterTaxAmount = gFun.Thousands(decimal.Parse(dr["taxed_amount"].ToString()), gVar.SysPara.AmountDP);

                                // Chooses which price and amount pair the grid shows. The
                                // condition is the same one ChangeGridPriceAmountTitle uses to set
                                // the column titles.
                                if (gVar.SysPara.EnabledSalesTax && gVar.SysPara.IsSalesPriceTaxInclusive)
                                {
                                    o_stme_dtl.DiplayedPrice = o_stme_dtl.AfterTaxPrice;
                                    o_stme_dtl.DiplayedAmount = o_stme_dtl.AfterTaxAmount;
                                }
                                else
                                {
                                    o_stme_dtl.DiplayedPrice = o_stme_dtl.UnitPrice;
                                    o_stme_dtl.DiplayedAmount = o_stme_dtl.Amount;
                                }

                                mcolStatementItems.Add(o_stme_dtl);

                            }
                        }
                    }
                    success = true;
                    return success;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Fills a receipt row from the receipt table and appends it. SN is assigned and the row
        /// added only if the receipt is found; otherwise it returns false and the row is dropped.
        /// </summary>
        private async Task<bool> AddReceipt(StatementItemClass oVoucher, string strReceiptID)
        {
            MySqlDataReader dr;
            string sql;
            bool success = false;
            try
            {
                sql = "select voucher_no,description from receipt where receipt_id=@receipt_id";

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@receipt_id", strReceiptID);
                        using (dr = await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                mintSN += 1;
                                oVoucher.SN = mintSN.ToString();
                                oVoucher.VoucherNo = dr["voucher_no"].ToString();


                                // The money_io remark set by LoadDataFromDB wins; the receipt
                                // description is used only when that remark is null or empty.
                                if (oVoucher.Desc == null || oVoucher.Desc.Length <= 0)
                                {
                                    oVoucher.Desc = dr["description"].ToString();
                                }
                                mcolStatementItems.Add(oVoucher);
                                success = true;
                            }
                        }
                    }
                    return success;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Sums the Debit and Credit of header rows and marks which currency cells each row shows.
        /// Header rows show currency on debit, credit and balance; goods lines show it only on
        /// price. An empty collection leaves the footer unchanged.
        /// </summary>
        private void UpdateTotal()
        {
            int i = 0;
            decimal decBeginningBalance = default(decimal);
            decimal decDebit = default(decimal);
            decimal decCredit = default(decimal);
            decimal decClosingBalance = default(decimal);

            try
            {
                if (mcolStatementItems.Count <= 0)
                {
                    return;
                }
                string strCurCode = null;
                string strCurSymbol = null;

                // Currency and opening figure come from the first row. That is the opening-balance
                // row when chkShowInitialData is checked, otherwise the first voucher, whose
                // Balance already includes its own amount.
                strCurCode = mcolStatementItems[0].CurrencyCode;
                strCurSymbol = mcolStatementItems[0].CurrencySymbol;
                decBeginningBalance = gFun.MyRound(decimal.Parse(mcolStatementItems[0].Balance), gVar.SysPara.AmountDP);
                for (i = 0; i < mcolStatementItems.Count; i++)
                {
                    mcolStatementItems[i].IsVisibleCurrencyForDebit = 0;
                    mcolStatementItems[i].IsVisibleCurrencyForCredit = 0;
                    mcolStatementItems[i].IsVisibleCurrencyForBalance = 0;
                    mcolStatementItems[i].IsVisibleCurrencyForPrice = 0;
                    // A null Debit or Credit means that side does not apply to the row, so it is
                    // neither summed nor given a currency symbol.
                    if (mcolStatementItems[i].GoodsCode == null)
                    {
                        if (mcolStatementItems[i].Debit != null)
                        {
                            mcolStatementItems[i].IsVisibleCurrencyForDebit = 1;
                            decDebit += gFun.MyRound(decimal.Parse(mcolStatementItems[i].Debit), gVar.SysPara.AmountDP);
                        }
                        if (mcolStatementItems[i].Credit != null)
                        {
                            mcolStatementItems[i].IsVisibleCurrencyForCredit = 1;
                            decCredit += gFun.MyRound(decimal.Parse(mcolStatementItems[i].Credit), gVar.SysPara.AmountDP);
                        }
                        mcolStatementItems[i].IsVisibleCurrencyForBalance = 1;
                    }
                    else
                    {
                        mcolStatementItems[i].IsVisibleCurrencyForPrice = 1;
                    }
                }

                txtTotalBeginningBalance.Text = gFun.Thousands(decBeginningBalance, gVar.SysPara.AmountDP);
                txtTotalDebit.Text = gFun.Thousands(decDebit, gVar.SysPara.AmountDP);
                txtTotalCredit.Text = gFun.Thousands(decCredit, gVar.SysPara.AmountDP);

                // The closing balance is the running balance of the last header row, not beginning
                // plus debit minus credit. Example: opening 100, one bill debit 50, one receipt
                // credit 30 gives rows 150 and 120, so the closing total is 120.
                decClosingBalance = GetPrevBalanceOfDocument();
                txtTotalClosingBalance.Text = gFun.Thousands(decClosingBalance, gVar.SysPara.AmountDP);
                txtCurrencyCodeTotal.Text = strCurCode;
                txtCurrencyCodeAndSymbol1.Text = strCurSymbol;
                txtCurrencyCodeAndSymbol2.Text = strCurSymbol;
                txtCurrencyCodeAndSymbol3.Text = strCurSymbol;
                txtCurrencyCodeAndSymbol4.Text = strCurSymbol;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the whole statement for the selected customer and dates. After validating the
        /// inputs it saves the date range, sets the column layout, optionally adds an
        /// opening-balance row, and then walks the money_io rows in order, adding rows by voucher
        /// type with running balances. Finally it fills the totals and shows the grid. The refresh
        /// flag is cleared in every case, including early returns and errors.
        /// </summary>
        private async Task LoadDataFromDB()
        {
            string strDateFrom = null;
            string strDateTo = null;
            string strCustomerID = null;
            string strSQL = null;
            DataTable oDatatable = null;

            string strVoucherID = null;
            string strVoucherTypeID = null;
            int intVoucherTypeID = 0;
            string strVoucherDate = null;
            string strVoucherTypeName = null;
            StatementItemClass oVoucher = default(StatementItemClass);
            decimal decPaid = default(decimal);
            decimal decBalance = default(decimal);
            decimal decDeposite = default(decimal);
            try
            {
                // SN numbering starts again on every load.
                mintSN = 0;

                if (cboCustomer.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30034"));
                    return;
                }
                strCustomerID = cboCustomer.SelectedValue.ToString();

                // The order check runs only when both dates are set; either date may be empty to
                // leave that end of the range open.
                if (dateFrom.SelectedDate != null && dateTo.SelectedDate != null)
                {
                    if (dateFrom.SelectedDate > dateTo.SelectedDate)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30023"));
                        return;
                    }
                }

                if (dateFrom.SelectedDate != null)
                {
                    strDateFrom = gFun.FormatDateTime(dateFrom.SelectedDate.Value, false, true);
                }

                if (dateTo.SelectedDate != null)
                {
                    strDateTo = gFun.FormatDateTime(dateTo.SelectedDate.Value, true, false);
                }

                //========1.2======remember user's select
                sysFun.WriteIniDateRange(264, cboDateRangeType.SelectedValue.ToString(), strDateFrom, strDateTo);
                //========1.2======================================
                ChangeGridPriceAmountTitle();
                // Column visibility follows the checkbox at load time, matching the rows about to
                // be built.
                ShowGoodsDetail();

                //********Load openning balance******************
                if (chkShowInitialData.IsChecked == true)
                {
                    // The opening balance is computed as of dateFrom, so it cannot be shown
                    // without a start date. This return happens before the collection is cleared,
                    // so the previous results stay in place.
                    if (dateFrom.SelectedDate == null)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30237"));
                        return;
                    }

                    mcolStatementItems.Clear();
                    // The balance string is stored as the row's Balance as returned.
                    // GetPrevBalanceOfDocument parses it back as the starting point of the running
                    // balance.
                    string strOpBalance = await CSClass.GetStatementInitialBalance(strCustomerID, strDateFrom);

                    StatementItemClass oOpeningBalance = new StatementItemClass();

                    mintSN += 1;
                    oOpeningBalance.SN = mintSN.ToString();
                    // This row's date cell holds a language text label instead of a date.
                    oOpeningBalance.VoucherDate = gFun.ReadTextFromLanguage("10545");
                    oOpeningBalance.VoucherTypeID = 1.ToString();
                    oOpeningBalance.VoucherTypeName = "";
                    oOpeningBalance.Balance = strOpBalance;
                    CurrencyClass oCSCurrency = new CurrencyClass();
                    CurrencyClass.GetCSCurrencyFromComboBox(1, this.cboCustomer, ref oCSCurrency);
                    oOpeningBalance.CurrencySymbol = oCSCurrency.CurrencySymbol;
                    oOpeningBalance.CurrencyCode = oCSCurrency.CurrencyCode;
                    oOpeningBalance.CurrencyCodeAndSymbol = CurrencyClass.GetCSCurrencyCodeAndSymbol(oCSCurrency, false);

                    mcolStatementItems.Add(oOpeningBalance);
                }
                else
                {
                    mcolStatementItems.Clear();
                }

                //***************************************************

                strSQL = "select distinct money_io.* , date(voucher_date) as voucher_date_new ";

                if (gVar.SysPara.EnableMCurrencySales)
                {
                    // STRCMP returns 0 when the currency code equals the symbol, so in that case
                    // only the code followed by a space is shown; otherwise the code and symbol
                    // are joined with a space.
                    strSQL += ", currency.currency_symbol as currency_symbol_new,currency.currency_code as currency_code_new,"
                        + " if(STRCMP(currency.currency_code,currency.currency_symbol), Concat(currency.currency_code, ' ',currency.currency_symbol),Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";
                }
                else
                {
                    // With multi-currency sales off, every row gets the primary currency as quoted
                    // literals, under the same column names the join would give.
                    strSQL += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new "
                        + "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new "
                        + "," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol";
                }

                strSQL += " from  money_io ";
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    strSQL += " left join currency on money_io.currency_id=currency.row_id ";
                }

                // Owner and customer are bound as parameters. The set of voucher types comes from
                // CSClass.GetAllVoucherTypeForCustomerStatement, and any type it returns must be
                // handled by the switch below.
                strSQL += " where money_io.owner_id=@owner_id and money_io.customer_supplier_id=@customer_id and money_io.is_valid=1 "
                    + " and money_io.voucher_type_id in " + CSClass.GetAllVoucherTypeForCustomerStatement();

                // Dates are added to the SQL text as quoted strings. strDateFrom and strDateTo
                // were formatted from the pickers above.
                if (dateFrom.SelectedDate != null)
                {
                    strSQL += " and voucher_date>=" + gFun.SngQuote(strDateFrom);
                }

                if (dateTo.SelectedDate != null)
                {
                    strSQL += " and voucher_date<=" + gFun.SngQuote(strDateTo);
                }

                // Date, then row_id, fixes the order the running balance is built in; it must not
                // change, or balances are chained in a different order.
                strSQL += " order by money_io.voucher_date asc,money_io.row_id asc ";
                //money_io contains bills and receipt data


                oDatatable = await MySqlUtil.GetDataTableAsync(strSQL, null, null,
                    new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                    new MySqlParameter("@customer_id", strCustomerID));

                for (int intI = 0; intI < oDatatable.Rows.Count; intI++)
                {
                    oVoucher = new StatementItemClass();
                    strVoucherID = oDatatable.Rows[intI]["voucher_id"].ToString();
                    strVoucherDate = (gFun.StrToDate(oDatatable.Rows[intI]["voucher_date_new"].ToString())).ToShortDateString();
                    strVoucherTypeID = oDatatable.Rows[intI]["voucher_type_id"].ToString();
                    intVoucherTypeID = int.Parse(strVoucherTypeID);
                    oVoucher.VoucherDate = strVoucherDate;
                    oVoucher.CurrencySymbol = oDatatable.Rows[intI]["currency_symbol_new"].ToString();
                    oVoucher.CurrencyCode = oDatatable.Rows[intI]["currency_code_new"].ToString();
                    oVoucher.CurrencyCodeAndSymbol = oDatatable.Rows[intI]["currency_code_and_symbol"].ToString();

                    // Types 3 and 4 add Debit through AddSalesBillInfoAsync. Type 20 adds Credit
                    // through AddReceipt. Type 23 adds Credit from a nonzero paid amount. Each new
                    // Balance is the previous header balance from GetPrevBalanceOfDocument plus or
                    // minus this row's amount.
                    switch (intVoucherTypeID)
                    {
                        case 3:
                        case 4:
                            // Type 4 always gets its own label. Type 3 gets one label with the
                            // international software installed and another without.
                            if (intVoucherTypeID == 4)
                            {
                                strVoucherTypeName = gFun.ReadTextFromLanguage("20416");
                            }
                            else if (gVar.gblnIsInstalledInternationalSW)
                            {
                                strVoucherTypeName = gFun.ReadTextFromLanguage("10820");
                            }
                            else
                            {
                                strVoucherTypeName = gFun.ReadTextFromLanguage("20414");
                            }
                            oVoucher.VoucherTypeName = strVoucherTypeName;

                            oVoucher.Credit = null;
                            oVoucher.Debit = gFun.Thousands(decimal.Parse(oDatatable.Rows[intI]["due_added"].ToString()), gVar.SysPara.AmountDP);
                            // Debit is formatted first and then parsed back, so the balance adds
                            // the same rounded figure that is displayed. Example: previous balance
                            // 100 and due_added 50 give Balance 150.
                            oVoucher.Balance = gFun.Thousands(GetPrevBalanceOfDocument() + gFun.MyRound(decimal.Parse(oVoucher.Debit), gVar.SysPara.AmountDP), gVar.SysPara.AmountDP);



                            // Goods lines are added only when the bill header was found and added,
                            // so they always follow their own header.
                            if (await AddSalesBillInfoAsync(oVoucher, strVoucherID))
                            {
                                if (chkShowGoodsDetail.IsChecked == true)
                                {
                                    await AddSalesBillDetail(oVoucher, strVoucherTypeID, strVoucherID);
                                }

                            }

                            break;
                        case 20:
                            oVoucher.Amount = null;

                            strVoucherTypeName = gFun.ReadTextFromLanguage("20700");
                            oVoucher.VoucherTypeName = strVoucherTypeName;
                            // The receipt reduces the balance by paid. Example: previous balance
                            // 150 and paid 30 give 120.
                            decPaid = decimal.Parse(oDatatable.Rows[intI]["paid"].ToString());
                            decBalance = GetPrevBalanceOfDocument() - decPaid;
                            oVoucher.Credit = gFun.Thousands(decPaid, gVar.SysPara.AmountDP);
                            oVoucher.Balance = gFun.Thousands(decBalance, gVar.SysPara.AmountDP);

                            oVoucher.Desc = oDatatable.Rows[intI]["remark"].ToString();
                            // The result is ignored; a receipt that is not found in the receipt
                            // table produces no row, and the next row builds on the previous
                            // balance.
                            await AddReceipt(oVoucher, strVoucherID);

                            break;
                        case 23:
                            decDeposite = gFun.MyRound(decimal.Parse(oDatatable.Rows[intI]["paid"].ToString()), gVar.SysPara.AmountDP);
                            // A zero deposit adds no row and uses no serial number.
                            if (decDeposite != 0)
                            {
                                strVoucherTypeName = gFun.ReadTextFromLanguage("20412");
                                oVoucher.VoucherTypeName = strVoucherTypeName;
                                oVoucher.Desc = gFun.ReadTextFromLanguage("10152");
                                mintSN += 1;
                                oVoucher.SN = mintSN.ToString();
                                strSQL = "select voucher_no from so where soid=@soid";
                                // The voucher number comes from the so table by this row's
                                // voucher_id; the row is added even if no number is found.
                                oVoucher.VoucherNo = await MySqlUtil.GetSingleValueAsync(strSQL, null, null,
                                    new MySqlParameter("@soid", strVoucherID));

                                oVoucher.Credit = gFun.Thousands(decDeposite, gVar.SysPara.AmountDP);
                                oVoucher.Balance = gFun.Thousands(GetPrevBalanceOfDocument() - gFun.MyRound(decimal.Parse(oVoucher.Credit), gVar.SysPara.AmountDP), gVar.SysPara.AmountDP);
                                mcolStatementItems.Add(oVoucher);
                            }
                            break;
                        default:
                            // An unlisted voucher type stops the load here. Rows added so far stay
                            // in the collection, but totals are not updated and the grid stays
                            // hidden.
                            MessageBox.Show(gFun.ReadTextFromLanguage("30238") + "\nID:" + strVoucherTypeID);
                            return;
                    }
                }

                UpdateTotal();

                SetCtrlsVisible(true);
                this.grd.ItemsSource = mcolStatementItems;
                // Records what the loaded rows contain, so HandlePrint matches them rather than
                // the current checkbox state.
                if (this.chkShowGoodsDetail.IsChecked == true)
                {
                    this.mblnShowDocumentDetail = true;
                }
                else
                {
                    this.mblnShowDocumentDetail = false;
                }

                // The grid is still shown when there are no rows; the message only tells the user
                // the result is empty.
                if (mcolStatementItems.Count <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30239"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                gVar.NeedRefreshStatement_CustomerStatement = false;
            }
        }

        /// <summary>
        /// Loads customers into the shared global collection and copies them into mcolCustomers and
        /// the combo box. blnReloadData is passed through to force a database reload. The refresh
        /// flag is cleared only when the load reports success, and the wait cursor is reset only if
        /// this method set it.
        /// </summary>
        private async Task LoadCustomers(bool blnShowWaitCursors, bool blnReloadData = false)
        {
            try
            {
                if (blnShowWaitCursors)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                }
                if (await sysFun.LoadCSToCollectionFromDB( true,blnReloadData))
                {

                    sysFun.CopyCSFromGlobal(this.cboCustomer, ref mcolCustomers, true, false, false, true);
                    gVar.NeedRefreshCustomer_CustomerStatement = false;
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
        /// Loaded fires again each time the control re-enters the visual tree, such as when its tab
        /// is shown again. The first time it just focuses the customer box; later it reruns the
        /// search when another part of the program has flagged this statement for refresh.
        /// </summary>
        private void UserControl_Loaded(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading)
                {
                    this.cboCustomer.Focus();
                }
                else
                {
                    if (gVar.NeedRefreshStatement_CustomerStatement)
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
                // From here on, checkbox changes are treated as user edits and saved.
                if (mblnIsFirstTimeLoading)
                {
                    mblnIsFirstTimeLoading = false;
                }
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Hides the whole goods-column block when detail is off. When detail is on, it shows
        /// columns INDEX_GOODS_BEGIN up to just before INDEX_UDF1, then sets the base item, UDF,
        /// price, amount and tax columns from the system switches. The column indexes must exist in
        /// grd, or the catch shows the error.
        /// </summary>
        private void ShowGoodsDetail()
        {
            try
            {
                for (int i = INDEX_GOODS_BEGIN; i <= INDEX_GOODS_END; i++)
                {
                    if (chkShowGoodsDetail.IsChecked == true)
                    {
                        // UDF columns are skipped in the loop because each has its own switch
                        // below.
                        if (!(i >= INDEX_UDF1 && i <= INDEX_GOODS_END))
                        {
                            grd.Columns[i].Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        grd.Columns[i].Visibility = Visibility.Collapsed;
                    }
                }

                if (chkShowGoodsDetail.IsChecked == true)
                {
                    // Applies the system-wide settings for the barcode, brand, model and spec
                    // columns.
                    sysFun.SetVisibleGridForItemBase(grd,  INDEX_BARCODE, INDEX_BRAND, INDEX_MODEL, INDEX_SPEC);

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
                    grd.Columns[INDEX_UNIT_PRICE].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_AMOUNT].Visibility = Visibility.Visible;
                    if (gVar.SysPara.EnabledSalesTax)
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
        /// The four checkbox handlers save each user change under id 264; they skip saving during
        /// first loading, when InitCtrls sets the checkboxes from the saved values.
        /// </summary>
        private void chkShowGoodsDetail_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading)
                {
                    return;
                }
                sysFun.WriteIniByMsgIDAndUser(264, "SHOW_ITEM_DETAIL", "1");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void chkShowGoodsDetail_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading)
                {
                    return;
                }
                sysFun.WriteIniByMsgIDAndUser(264, "SHOW_ITEM_DETAIL", "0");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Hides old results, shows the new customer's currency code and refreshes mstrCurCSName.
        /// It then sets moCSCurreny from the combo box, or blanks it with CurrencyID -1 when no
        /// customer is selected.
        /// </summary>
        private void HandlecboCustomerSelectionChange()
        {
            try
            {
                SetCtrlsVisible(false);
                CurrencyClass.ShowCurrencyCodeOnTextBlock(cboCustomer, txtCSCurrencyCode, ref mstrCurCSName);
                if (cboCustomer.SelectedValue == null)
                {
                    moCSCurreny.CurrencyID = -1;
                    moCSCurreny.CurrencyCode = "";
                    moCSCurreny.CurrencySymbol = "";

                }
                else
                {
                    CurrencyClass.GetCSCurrencyFromComboBox(1, this.cboCustomer, ref moCSCurreny);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void cboCustomer_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                HandlecboCustomerSelectionChange();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Lets the caller check whether this open statement already shows the given customer and
        /// dates. A null strCustomerID skips the customer test, and the dates are compared only
        /// when both strings are given. Any mismatch returns false; everything else, including an
        /// exception after its message is shown, returns true.
        /// </summary>
        public bool IsSameCustomerAndDate(string strCustomerID, string strDateFrom, string strDateTo)
        {
            try
            {

                if (strCustomerID != null)
                {
                    if (cboCustomer.SelectedValue == null)
                    {
                        return false;
                    }
                    if (!strCustomerID.Equals(cboCustomer.SelectedValue.ToString()))
                    {
                        return false;
                    }
                }

                if (!((strDateFrom == null) || (strDateTo == null)))
                {
                    if (dateFrom.SelectedDate == null)
                    {
                        return false;
                    }
                    else if (gFun.StrToDate(strDateFrom) != dateFrom.SelectedDate)
                    {
                        return false;
                    }
                    else if (dateTo.SelectedDate == null)
                    {
                        return false;
                    }
                    else if (gFun.StrToDate(strDateTo) != dateTo.SelectedDate)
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
        /// Opens the printer setup dialog for id 264 as a modal child of the main window.
        /// HandlePrint reads the chosen printer back from the local ini under the same id.
        /// </summary>
        private void btnPrinterSettings_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MainWindow o_mi = (MainWindow)Window.GetWindow(this);
            seltalor.Settings.PrinterSetupWindow o_psw = new seltalor.Settings.PrinterSetupWindow();
            o_psw.Owner = o_mi;
            o_psw.ReceiverData(264);
            o_psw.ShowDialog();
        }

        /// <summary>
        /// Print type 1 in HandlePrint.
        /// </summary>
        private async void btnPrint_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            await HandlePrint(sender, e, 1);
        }

        /// <summary>
        /// Sends the loaded rows and footer totals to ExcelHelper.PrintDoc: type 1 prints, 2
        /// previews and 3 exports. There must be rows, a selected customer and both dates; a
        /// missing date makes .Value throw and the catch shows the message. The buttons are
        /// disabled during the call and re-enabled in finally.
        /// </summary>
        private async Task HandlePrint(object sender, RoutedEventArgs e, int intPrintType)
        {
            bool blnNotYetSetPrinter = false;
            string strReportSheetName = null;
            try
            {
                if (mcolStatementItems.Count <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }
                Mouse.OverrideCursor = Cursors.Wait;
                btnPrint.IsEnabled = false;
                btnPreview.IsEnabled = false;
                btnExport.IsEnabled = false;
                string strCustomerName = mstrCurCSName;
                string strCustomerID = cboCustomer.SelectedValue.ToString();
                string strDateFrom = dateFrom.SelectedDate.Value.ToShortDateString();
                string strDateTo = dateTo.SelectedDate.Value.ToShortDateString();


                if (intPrintType == 1)
                {
                    // Printing needs a printer saved for id 264 that still exists on this machine.
                    // Either failure returns early, and finally then opens the printer settings.
                    strReportSheetName = gVar.giniLocal.ReadString("active_printer", 264.ToString(), "");


                    if (strReportSheetName.Length <= 0)
                    {
                        blnNotYetSetPrinter = true;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30030"));
                        return;
                    }

                    if (!PrinterClass.ExistedPrinterName(strReportSheetName))
                    {
                        blnNotYetSetPrinter = true;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30031"));
                        return;
                    }
                }
                string strSheetTitle = null;
                if (intPrintType == 3)
                {
                    // The export sheet title is built from a language text, the customer name and
                    // the date range. Slashes in the name become spaces and slashes in the dates
                    // become dashes, with " To " between the two dates.
                    strSheetTitle = gFun.ReadTextFromLanguage("20428") + "(" + strCustomerName.Replace("/", " ");
                    string strDateRange = strDateFrom.Replace("/", "-") + " To " + strDateTo.Replace("/", "-");
                    strSheetTitle += " " + strDateRange;
                    strSheetTitle += ")";
                }
                StatementClass oStatement = new StatementClass();
                oStatement.ShowDocDetail = mblnShowDocumentDetail;
                oStatement.CSID = strCustomerID;
                oStatement.CSName = strCustomerName;
                oStatement.DateFrom = strDateFrom;
                oStatement.DateTo = strDateTo;
                // Footer totals are taken as the text already shown, so they match what
                // UpdateTotal displayed.
                oStatement.OpenningBalance = txtTotalBeginningBalance.Text;
                oStatement.TotalDebit = txtTotalDebit.Text;
                oStatement.TotalCredit = txtTotalCredit.Text;
                oStatement.ClosingBalance = txtTotalClosingBalance.Text;

                await ExcelHelper.PrintDoc(264, null, null, intPrintType, moCSCurreny, strSheetTitle, "[debit]",
                     mcolStatementItems, oStatement, null);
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
                if ((intPrintType == 1))
                {
                    if (blnNotYetSetPrinter)
                    {
                        // The settings dialog is opened through the dispatcher only after the
                        // buttons and cursor have been restored.
                        btnPrint.Dispatcher.Invoke(new Action(() => {
                            this.btnPrinterSettings.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        }));
                    }
                }
            }
        }


        /// <summary>
        /// Print type 2 in HandlePrint.
        /// </summary>
        private async void btnPreview_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            await HandlePrint(sender, e, 2);
        }

        private void chkShowInitialData_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading)
                {
                    return;
                }
                sysFun.WriteIniByMsgIDAndUser(264, "SHOW_OPENNING_BALANCE", "1");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void chkShowInitialData_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading)
                {
                    return;
                }
                sysFun.WriteIniByMsgIDAndUser(264, "SHOW_OPENNING_BALANCE", "0");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reloads customers when either list is empty or a refresh or reload flag is set. The
        /// combo box is bound to mcolCustomers only when it has no source, or has no items and no
        /// typed text, so an existing binding is otherwise left in place.
        /// </summary>
        private async Task SetcboCustomerItemsSource()
        {
            try
            {
                if(gVar.gcolCustomers.Count == 0 || this.mcolCustomers.Count == 0
                    || gVar.NeedRefreshCustomer_CustomerStatement || gVar.NeedReloadCustomerComboBox)
                {
                    await LoadCustomers(true, gVar.NeedReloadCustomerComboBox);
                }
                if(this.cboCustomer.ItemsSource == null
                    || (this.cboCustomer.Items.Count	== 0 && this.cboCustomer.Text.Trim().Length <= 0))
                {
                    this.cboCustomer.ItemsSource = this.mcolCustomers;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Recomputes dateFrom and dateTo for the chosen range type. It does nothing while a date
        /// picker has focus, when nothing is selected, or for the type equal to INDEX_UDF1, which
        /// keeps the dates the user entered.
        /// </summary>
        private void cboDateRangeType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

            try
            {
                if (mblnGotFocusDate)
                {
                    return;
                }
                if (this.cboDateRangeType.SelectedValue == null)
                {
                    return;
                }
                int intDateRangeType = int.Parse(this.cboDateRangeType.SelectedValue.ToString());
                if(intDateRangeType != INDEX_UDF1)
                {
                    sysFun.GetDateRangeByTypeForStatement(264,intDateRangeType, this.dateFrom, this.dateTo);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            }
        /// <summary>
        /// Copies the clicked grid cell through the shared helper.
        /// </summary>
        private void mnuitemCopyCell_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        /// <summary>
        /// Closes the shared small tooltip when the pointer leaves the grid.
        /// </summary>
        private void grd_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Typing in the customer box opens its drop-down so the search results are visible.
        /// </summary>
        private void cboCustomer_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            if ((sender as ComboBox).IsDropDownOpen == false)
            {
                (sender as ComboBox).IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// Only a date the user picked while the picker has focus switches the range type to the
        /// INDEX_UDF1 value. Dates set in code, during first loading or by a range-type change do
        /// not.
        /// </summary>
        private void dateFrom_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (mblnIsFirstTimeLoading)
            {
                return;
            }
            if (!mblnGotFocusDate)
            {
                return;
            }
            this.cboDateRangeType.SelectedValue = INDEX_UDF1;
        }

        /// <summary>
        /// On click, binds the customer list if needed and, when nothing is selected and the last
        /// key was not Return, reruns the type-ahead search with that key event. The event is then
        /// cleared so the replay happens only once per key.
        /// </summary>
        private void cboCustomer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.SetcboCustomerItemsSource();
                
                if (this.cboCustomer.SelectedValue == null
                    && mLastKeyEventSearch != null
                    && mLastKeyEventSearch.Key != Key.Return)
                {
                    sysFun.SearchCustomerSupplierOnComboBox(sender, mLastKeyEventSearch, this.mcolCustomers);
                    mLastKeyEventSearch = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
