/*
 * Shows a per-line gross profit breakdown for one sales voucher: its invoice and return stock
 * movements, with cost, profit and profit rate in both the primary currency and the voucher's
 * currency. InitAsync fills the header, then LoadDetail runs one SQL query over stock_io joined to
 * goods, brand, unit and sb, and binds the resulting DataTable to the grid. CalTotal then fills
 * the empty placeholder columns of each row and writes the summary totals into the text boxes.
 * mDataTable and moCurrency are shared state, read later by the export and search handlers, so
 * LoadDetail must have succeeded before those handlers can find any rows.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySqlConnector;
using Cursors = System.Windows.Input.Cursors;
using DataRowView = System.Data.DataRowView;
using seltalor.Util;

namespace seltalor.Finance
{
    /// <summary>
    /// Interaction logic for GrossProfitDetails.xaml
    /// </summary>
    public partial class GrossProfitDetails : Window
    {
        /// <summary>
        /// Currency used for the totals and the export; CalTotal replaces it with either the
        /// unified currency found in the rows or the primary currency object.
        /// </summary>
        CurrencyClass moCurrency = new CurrencyClass();

        /// <summary>
        /// Grid column indexes passed to sysFun.SetVisibleGridForItemBase, which decides which of
        /// these item columns are shown.
        /// </summary>
        const int INDEX_BARCODE = 1;
        const int INDEX_BRAND = 2;
        const int INDEX_MODEL = 4;
        const int INDEX_SPEC = 5;

        /// <summary>
        /// Stays null until LoadDetail completes; CalTotal writes formatted strings into its
        /// placeholder columns, and the export and search handlers read it.
        /// </summary>
        private DataTable mDataTable = null;
        private string mstrSbid = "";

        public GrossProfitDetails()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Call after construction. Runs InitCtrls, stores the sbid, fills the header fields, then
        /// awaits LoadDetail; any exception is shown in a message box rather than passed to the
        /// caller.
        /// </summary>
        public async System.Threading.Tasks.Task InitAsync(string strSbid, string strDocNo, string strDate, string strCustomerCode, string strCustomerName)
        {
            try
            {
                InitCtrls();

                mstrSbid = strSbid;

                this.txtDocNo.Text = strDocNo;
                this.Title = this.Title + " " + strDocNo;
                this.txtDocDate.Text = strDate;
                this.txtCustomerCode.Text = strCustomerCode;
                this.txtCustomerName.Text = strCustomerName;

                await LoadDetail(strSbid);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 取得SBID
        /// </summary>
        /// <returns></returns>
        public string GetSBID()
        {
            // Returns the sbid stored by InitAsync, or an empty string if InitAsync has not run.
            return mstrSbid;
        }

        private void InitCtrls()
        {
            try
            {
                // Sizes the window to 80% of the primary screen width and 70% of its height, for
                // example 1536 by 756 on a 1920 by 1080 screen.
                double width = SystemParameters.PrimaryScreenWidth;
                double height = SystemParameters.PrimaryScreenHeight;

                Width = width * 0.8;
                Height = height * 0.7;

                sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE, INDEX_BRAND, INDEX_MODEL, INDEX_SPEC);

                // This only hides or shows the adjustment panel; CalTotal adds the adjustment to
                // revenue in either case.
                if (gVar.SysPara.EnabledAdjustment)
                {
                    spAdjustment.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    spAdjustment.Visibility = System.Windows.Visibility.Collapsed;
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

       private async System.Threading.Tasks.Task LoadDetail(string strSbid)
        {
            try
            {


                // Selecting stock_io.row_id with distinct keeps one grid row for each stock
                // movement row, even if a join repeats it.
                string strSQL = "SELECT distinct stock_io.row_id,stock_io.goods_id ";

                strSQL = strSQL + " ,goods.goods_code,goods.barcode,brand.brand_name,goods.goods_name ,goods.model,goods.spec";
                strSQL = strSQL + " ,unit.unit_name ";
                // The quantity is negated before formatting, so a stored qty of -3 shows as 3. The
                // FORMAT values come back as locale-formatted text, and CalTotal parses them again
                // with decimal.Parse, so that text must be readable by decimal.Parse.
                strSQL = strSQL + " ,format(-stock_io.qty," + gVar.SysPara.QtyDP + "," + gFun.GetMySQLLocale() + ") as qty_new ";
                strSQL = strSQL + " ,format(stock_io.price_after_discount," + gVar.SysPara.PriceDP + "," + gFun.GetMySQLLocale() + ") as unit_price_new ";
                strSQL = strSQL + " ,format(stock_io.amount," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as amount_new  ";

                // avg_unit_cost_su is used as is when the row is in the small unit, and is
                // otherwise multiplied by unit_conversion_rate; for example 2.5 with a rate of 12
                // gives 30.
                strSQL = strSQL + " ,(case when stock_io.is_small_unit=1 then "
                                + " format(stock_io.avg_unit_cost_su," + gVar.SysPara.UnitCostDP + "," + gFun.GetMySQLLocale() + ") "
                                + " else " +
                                  "format(stock_io.avg_unit_cost_su*goods.unit_conversion_rate," + gVar.SysPara.UnitCostDP + "," + gFun.GetMySQLLocale() + ") " 
                                + " end) as avg_unit_cost_pri ";

                // Empty CHAR(50) columns give the DataTable writable string columns, which
                // CalTotal fills row by row.
                strSQL = strSQL + ",CAST('' AS CHAR(50)) as avg_unit_cost_cc ";
                strSQL = strSQL + ",CAST('' AS CHAR(50)) as item_cost_pri";
                strSQL = strSQL + ",CAST('' AS CHAR(50)) as item_cost_cc ";
                strSQL = strSQL + ",CAST('' AS CHAR(50)) as item_gross_profit_pri ";
                strSQL = strSQL + ",CAST('' AS CHAR(50)) as item_gross_profit_cc ";
                strSQL = strSQL + ",CAST('' AS CHAR(50)) as item_gross_profit_rate ";


                strSQL = strSQL + " ,adjustment ";
                // ex_rate is read for each row in CalTotal whenever the unified currency is not
                // the primary one.
                strSQL = strSQL + " ,sb.currency_id,sb.ex_rate ";

                //多币种，外币
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    strSQL = strSQL + ", currency.currency_symbol as currency_symbol_new ";
                    strSQL = strSQL + ",currency.currency_code as currency_code_new  ";
                    // Empty when the voucher is already in the primary currency; otherwise text of
                    // the form "1 <code> = <rate> <primary code>", with the rate shown to
                    // ExchangeRateDP places.
                    strSQL = strSQL + ",if(sb.currency_id=" + gVar.PrimaryCurrency.CurrencyID + ",'',Concat('1 ',currency.currency_code,' = ', FORMAT(sb.ex_rate, " + gVar.SysPara.ExchangeRateDP + ", " + gFun.GetMySQLLocale() + "),' '," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + ")) as ex_rate_new ";
                    // STRCMP returns 0 when code and symbol are equal, so the symbol is appended
                    // only when it differs from the code.
                    strSQL = strSQL + ",if(STRCMP(currency.currency_code,currency.currency_symbol), Concat(currency.currency_code, ' ',currency.currency_symbol),Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";
                }
                else
                {
                    // Without multi-currency sales, every currency column is a constant taken from
                    // the primary currency, and the exchange rate is 1.
                    strSQL = strSQL + "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new ";
                    strSQL = strSQL + ",1 as ex_rate_new ";
                    strSQL = strSQL + "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new ";
                    strSQL = strSQL + "," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol";
                }
               
                //本位币
                strSQL = strSQL + ",(if(sb.currency_id="+ gVar.PrimaryCurrency.CurrencyID+",0,1) ) as is_visible_pri_currency";
                // The primary currency columns are added in both modes; the
                // is_visible_pri_currency flag just above is 0 when the voucher's currency is the
                // primary one and 1 otherwise.
                strSQL = strSQL + "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_pri "
                                         + "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_pri " 
                                         + "," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol_pri ";

                // The inner join drops stock rows without a matching goods record, while the left
                // joins keep rows that have no brand, unit or sb match.
                strSQL = strSQL + " from goods  inner join stock_io on goods.goods_id=stock_io.goods_id "
                                + " left join brand on brand.brand_id=goods.brand_id "
                                + " left join unit on unit.unit_id=stock_io.unit_id "
                                + " left join sb on sb.sbid=stock_io.voucher_id ";
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    strSQL = strSQL + " left join currency on sb.currency_id=currency.row_id ";
                }
                // Owner and voucher id are bound as parameters; only invoice and return movements
                // are kept, with their type ids embedded as integers.
                string strWHERE = " where stock_io.owner_id=@owner_id " +
                                  " and stock_io.voucher_id=@sbid "  +
                                  " and  (stock_io.voucher_type_id=" + (int)gVar.VoucherType.Invoice + " or stock_io.voucher_type_id=" + (int)gVar.VoucherType.Return +")";
                strSQL = strSQL + strWHERE;

                strSQL = strSQL + " order by stock_io.row_id ";

                // Binding DefaultView lets the values that CalTotal later writes into mDataTable
                // appear in the grid.
                mDataTable = await MySqlUtil.GetDataTableAsync(strSQL, null, null, new MySqlParameter("@owner_id", gVar.gstrOwnerID), new MySqlParameter("@sbid", strSbid));
                grd.ItemsSource = mDataTable.DefaultView;
                txtTotalRows.Text = mDataTable.Rows.Count.ToString();

                if (mDataTable.Rows.Count>0)
                {
                    // Every row belongs to the same sb record, so the currency code is read from
                    // the first row only.
                    txtCurrencyCode.Text = mDataTable.Rows[0]["currency_code_new"].ToString();
                }

                // CalTotal has to run after the table is bound, because it both reads and writes
                // mDataTable.
                CalTotal();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);

            }
        }

        /// <summary>
        /// Turns each row's primary unit cost, voucher amount and exchange rate into cost, profit
        /// and rate in both currencies, then adds the rows up into totals. An exception stops the
        /// work at that row and shows the message.
        /// </summary>
        private void CalTotal()
        {
            int i;
            decimal decTotalQty = 0;
            decimal decTotalAmount = 0, decTotalAmountExchanged = 0;
            decimal decTotalRevenue = 0, decTotalCost = 0;
            decimal decTotalGrossProfit, decTotalGrossProfitRate;

            decimal decAdjustment = 0;
            decimal decDummyExchangeRate = 1;
            decimal decExchangeRate;

            decimal decDummyQty;

            decimal decDummyAmount;
            decimal decDummyAmountExchanged;
            string strSymbol;

            decimal decDummyCost = 0;
            decimal decDummyCostExchanged = 0;
            decimal decDummyUnitCost = 0;
            decimal decDummyUniteCostExchanged = 0;

            decimal decGrossProfitByPC;
            decimal decGrossProfitByCurrency;

            decimal decDummyGrossProfitRate;

            bool blIsPriCurrency = false;
            bool blHasMultiCryptoCurrenciesInQuery = false;
            try
            {
                // The adjustment is taken from the first row only; an empty table leaves it at 0.
                if (mDataTable.Rows.Count > 0)
                {
                    decAdjustment = decimal.Parse(mDataTable.Rows[0]["adjustment"].ToString());
                }

                // In multi-currency mode, GetUnifiedCurrencyFromDataSet fills moCurrency from the
                // rows, and its HasMultiCurrenciesInQuery flag chooses which values the totals add
                // up below.
                if (gVar.SysPara.EnableMCurrencySales)
                {

                    CurrencyClass.GetUnifiedCurrencyFromDataSet(ref moCurrency, mDataTable);
                    blHasMultiCryptoCurrenciesInQuery = moCurrency.HasMultiCurrenciesInQuery;
                    strSymbol = moCurrency.CurrencySymbol;
                    string strCurrencyCodeAndSymbol = moCurrency.CurrencyCodeAndSymbol;

                    if (moCurrency.CurrencyID == gVar.PrimaryCurrency.CurrencyID)
                    {
                        blIsPriCurrency = true;
                    }
                    else
                    {

                        blIsPriCurrency = false;
                    }
                }
                else
                {
                    // In single-currency mode everything is in the primary currency, so the
                    // exchange rate stays 1 and no row's ex_rate is read.
                    moCurrency = gVar.PrimaryCurrency;
                    strSymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    string strCurrencyCodeAndSymbol = gVar.PrimaryCurrency.CurrencyCodeAndSymbol;
                    blIsPriCurrency = true;

                    blHasMultiCryptoCurrenciesInQuery = false;
                }

                for (i = 0; i < mDataTable.Rows.Count; i++)
                {
                    // With a rate of 1, each _pri column equals its _cc counterpart.
                    if (blIsPriCurrency)
                    {
                        decDummyExchangeRate = 1;
                    }
                    else
                    {
                        decDummyExchangeRate = decimal.Parse(mDataTable.Rows[i]["ex_rate"].ToString());
                    }

                    // The quantity is parsed back from its formatted text and rounded to QtyDP.
                    decimal decQty = gFun.MyRound(decimal.Parse(mDataTable.Rows[i]["qty_new"].ToString()), gVar.SysPara.QtyDP);

                    decimal decUnitCost = decimal.Parse(mDataTable.Rows[i]["avg_unit_cost_pri"].ToString());
                    // Unit cost in the voucher currency is the primary cost divided by the rate:
                    // 71 at a rate of 7.1 gives 10.
                    decDummyUnitCost = gFun.MyRound(decUnitCost / decDummyExchangeRate, gVar.SysPara.UnitCostDP);
                    mDataTable.Rows[i]["avg_unit_cost_cc"] = gFun.Thousands(decDummyUnitCost, gVar.SysPara.UnitCostDP);

                    decimal decAmount = decimal.Parse(mDataTable.Rows[i]["amount_new"].ToString());
                    // The amount is in the voucher currency, so multiplying by the rate converts
                    // it to the primary currency: 100 at a rate of 7.1 gives 710.
                    decDummyAmountExchanged = gFun.MyRound(decAmount * decDummyExchangeRate, gVar.SysPara.AmountDP);
                    // Cost comes from unit cost times quantity in each currency, rounded to
                    // AmountDP: with a quantity of 3 this gives 213 in the primary currency and 30
                    // in the voucher currency.
                    decDummyCost = gFun.MyRound(decUnitCost * decQty, gVar.SysPara.AmountDP);//按合计数量求金额
                    decDummyCostExchanged = gFun.MyRound(decDummyUnitCost * decQty, gVar.SysPara.AmountDP);//按合计数量求金额

                    mDataTable.Rows[i]["item_cost_pri"] = gFun.Thousands(decDummyCost, gVar.SysPara.AmountDP); 
                    mDataTable.Rows[i]["item_cost_cc"] = gFun.Thousands(decDummyCostExchanged, gVar.SysPara.AmountDP);

                    // Continuing the example, profit is 710 - 213 = 497 in the primary currency
                    // and 100 - 30 = 70 in the voucher currency.
                    decGrossProfitByPC = decDummyAmountExchanged - decDummyCost;
                    decGrossProfitByCurrency = decAmount - decDummyCostExchanged;
                    mDataTable.Rows[i]["item_gross_profit_pri"] = gFun.Thousands(decGrossProfitByPC, gVar.SysPara.AmountDP);
                    mDataTable.Rows[i]["item_gross_profit_cc"] = gFun.Thousands(decGrossProfitByCurrency, gVar.SysPara.AmountDP);

                    // The rate uses the voucher-currency figures, so 70 / 100 * 100 gives 70%; a
                    // zero amount gives 0% instead of dividing by zero.
                    if (decAmount != 0)
                    {
                        decDummyGrossProfitRate = gFun.MyRound(decGrossProfitByCurrency / decAmount * 100, 2);
                    }
                    else
                    {
                        decDummyGrossProfitRate = 0;
                    }
                    mDataTable.Rows[i]["item_gross_profit_rate"] = decDummyGrossProfitRate.ToString() + "%";

                    decTotalQty = decTotalQty + decQty;

                    // When the query has several currencies, the totals add up primary-currency
                    // amounts and costs; otherwise they add up voucher-currency figures.
                    if (blHasMultiCryptoCurrenciesInQuery==true)
                    {
                        decTotalAmountExchanged = decTotalAmountExchanged + decDummyAmountExchanged;
                        decTotalCost = decTotalCost + decDummyCost;
                    }
                    else
                    {
                        decTotalAmountExchanged = decTotalAmountExchanged + decAmount;
                        decTotalCost = decTotalCost + decDummyCostExchanged;
                    }

                  
                }
                // Revenue is the subtotal plus the adjustment. For a subtotal of 100, an
                // adjustment of -5 and a cost of 30, revenue is 95, profit is 65 and the rate is
                // 68.42% after rounding on display.
                decTotalRevenue = decTotalAmountExchanged + decAdjustment;
                decTotalGrossProfit = decTotalRevenue - decTotalCost;


                if (decTotalRevenue != 0)
                {
                    decTotalGrossProfitRate = decTotalGrossProfit / decTotalRevenue * 100;
                }
                else
                {
                    decTotalGrossProfitRate = 0;
                }

                this.txtTotalQty.Text = gFun.Thousands(decTotalQty, gVar.SysPara.QtyDP);
                this.txtSubtotal.Text = strSymbol + gFun.Thousands(decTotalAmountExchanged, gVar.SysPara.AmountDP);
                txtAdjustment.Text = strSymbol + gFun.Thousands(decAdjustment, gVar.SysPara.AmountDP);
                this.txtTotalRevenue.Text = strSymbol + gFun.Thousands(decTotalRevenue, gVar.SysPara.AmountDP);
                this.txtTotalCost.Text = strSymbol + gFun.Thousands(decTotalCost, gVar.SysPara.AmountDP);
                this.txtTotalGrossProfit.Text = strSymbol + gFun.Thousands(decTotalGrossProfit, gVar.SysPara.AmountDP);
                this.txtGrossProfitRate.Text = gFun.MyRound(decTotalGrossProfitRate, 2).ToString() + "%";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

       /// <summary>
       /// Shows a 1-based row number in the row header.
       /// </summary>
       private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = e.Row.GetIndex() + 1;
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        private void grd_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // Closes the shared small tooltip whenever the grid selection changes.
                gVar.SmallTooltip.IsOpen = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
          try
            {
                // With no rows, shows the text stored under id 10638 and returns before the button
                // is disabled.
                if (mDataTable.Rows.Count <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("10638"));
                    return;
                }
                // The export runs synchronously, so the button is disabled and the wait cursor
                // set; the finally block restores both after success or failure.
                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                // The totals are passed as their displayed text, so the export carries the same
                // formatting as the window.
                ExcelHelper.ExportGrossProfitDetail(mDataTable, moCurrency, txtDocNo.Text, txtDocDate.Text, txtCustomerCode.Text, txtCustomerName.Text, txtAdjustment.Text, txtTotalRevenue.Text, txtTotalCost.Text, txtTotalGrossProfit.Text, txtGrossProfitRate.Text);
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                btnExport.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        private void grd_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        private void txtGoodsCode_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    // Pressing Enter in the goods code box runs the search button's click handler.
                    this.btnSearchGoods.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnSearchGoods_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int i;
                // The key is trimmed and lower-cased for a case-insensitive substring match; an
                // empty key does nothing.
                string strKey = this.txtGoodsCode.Text.Trim().ToLower();
                if (strKey.Length <= 0)
                {
                    return;
                }
                // Only the first matching row is scrolled into view, so repeating the same search
                // lands on the same row.
                for (i = 0; i < mDataTable.Rows.Count; i++)
                {
                    if (mDataTable.Rows[i]["goods_code"].ToString().ToLower().Contains(strKey))
                    {
                        sysFun.DatagridScrollIntoRow(grd, i);
                        break;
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
