/*
 * Builds a net profit statement for the owner and the chosen date range, shown as grid rows with a
 * grand total. A search click, or a later Loaded event while the global refresh flag is set, runs
 * LoadData. LoadData first calls CostClass.CaculateAllCost with this control. It then opens one
 * MySQL connection and runs a chain of aggregate queries over sales, stock movements and income
 * and expense records. Each figure becomes a NetProfitClass row, appended in display order to
 * mcolNetProfit and numbered by the shared counter mintSN, while the progress bar moves through
 * fixed steps. The exclude-stock-count option is read from and written to a per-user INI entry,
 * and export passes the rows already built to ExcelHelper.
 */
using MySqlConnector;
using seltalor.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace seltalor.Finance
{
    /// <summary>
    /// NetProfit.xaml 的交互逻辑
    /// </summary>
    public partial class NetProfit : UserControl
    {
        /// <summary>
        /// Running serial number for the rows of the statement being built. LoadData resets it to
        /// 0, and each added row, section headers included, takes the next value, so SN runs 1, 2,
        /// 3 in display order.
        /// </summary>
        private int mintSN;
        /// <summary>
        /// Bound to the grid only by InitCtrls, while still empty; LoadData later points the grid
        /// at mcolNetProfit instead.
        /// </summary>
        ObservableCollection<GrossProfitClass> mcolGrossProfit = new ObservableCollection<GrossProfitClass>();
        /// <summary>
        /// Rows of the last statement built. LoadData clears it before the cost step, and export
        /// reads it as it stands, so an empty collection blocks export.
        /// </summary>
        ObservableCollection<NetProfitClass> mcolNetProfit = new ObservableCollection<NetProfitClass>();
        /// <summary>
        /// Lets the first Loaded event pass without searching. WPF raises Loaded again each time
        /// the control re-enters the visual tree, and only those later events may trigger a
        /// refresh.
        /// </summary>
        private bool mblnIsFirstTimeLoading = true;

        public NetProfit()
        {
            try
            {
                InitializeComponent();
                
                // Results stay hidden until a search fills them; the progress bar is shown
                // separately by LoadData.
                InitCtrls();
                SetVisible(false);
            }
            catch (Exception e1)
            {
                MessageBox.Show(e1.Message);
            }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading)
                {
                    //第一次全面加载所有资源，以后尽量不要再重复加载
                    mblnIsFirstTimeLoading = false;
                }
                else
                {
                    //判断是否需要刷新    
                    if (gVar.NeedRefreshNetProfit)
                    {
                        // Replays a click on the search button, so the same disable and
                        // wait-cursor handling in btnSearch_Click wraps the refresh. LoadData
                        // clears NeedRefreshNetProfit only after a complete build.
                        btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                    }
                }
            }
            catch (Exception e1)
            {
                MessageBox.Show(e1.Message);
            }
            finally
            {
                // Ensures the flag is false after every path, so any later Loaded counts as a
                // return visit.
                if (mblnIsFirstTimeLoading) mblnIsFirstTimeLoading = false;

                // Drops any override cursor so the normal pointer shows once the control has
                // loaded.
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// 设定是否可见
        /// </summary>
        /// <param name="blnIsVisible"></param>
        private void SetVisible(bool blnIsVisible)
        {
            try
            {
                if (blnIsVisible)
                {
                    spTotalAmount.Visibility = Visibility.Visible;
                    grd.Visibility = Visibility.Visible;
                }
                else
                {
                    // Hidden rather than Collapsed keeps the layout space reserved, so the view
                    // does not shift when results appear.
                    spTotalAmount.Visibility = Visibility.Hidden;
                    grd.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception e1)
            {
                MessageBox.Show(e1.Message);
            }
        }
    
       
        /// <summary>
        /// Invokes a SetValue-style call through the dispatcher for ShowProgressBar.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, Object value);
        /// <summary>
        /// Static, so it is shared by every instance and targets the progress bar of whichever
        /// instance ran InitCtrls last.
        /// </summary>
        private static UpdateProgressBarDelegate mDelegateProgressBar;

        /// <summary>
        /// 初始化控件
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                // Binds the shared delegate to this instance's progress bar; ShowProgressBar
                // depends on this having run.
                mDelegateProgressBar = new UpdateProgressBarDelegate(progressBar.SetValue);

                // Per-user option stored under id 280 with default "0". A value of 1 checks
                // "exclude stock count" and any other integer leaves it unchecked. A non-numeric
                // value throws, and the catch shows the message.
                int intVal = int.Parse(sysFun.ReadIniByMsgIDAndUser(280, "EXCLUDE_INVENTORY_COUNT", "0"));
                if (intVal == 1)
                {
                    chkExcludeIC.IsChecked = true;
                }
                else
                {
                    chkExcludeIC.IsChecked = false;
                }

                // First day of the current month with today's time of day: on the 17th, AddDays(1
                // - 17) is AddDays(-16), which gives the 1st.
                dateFrom.SelectedDate = (DateTime)DateTime.Now.AddDays(1 - DateTime.Now.Day);
                dateTo.SelectedDate = Convert.ToDateTime(DateTime.Now);

                mcolGrossProfit.Clear();
                grd.ItemsSource = null;
                // Clearing ItemsSource first drops any earlier binding before the empty collection
                // is attached.
                grd.ItemsSource = mcolGrossProfit;
            }
            catch (Exception e1)
            {
                MessageBox.Show(e1.Message);
            }
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button stays disabled for the whole await, so a second click cannot start an
                // overlapping LoadData on the shared collection and counter. The finally block
                // re-enables it and restores the cursor even if LoadData throws.
                btnSearch.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;
                await LoadData();

            }
            catch (Exception e1)
            {
                MessageBox.Show(e1.Message);
            }
            finally
            {
                btnSearch.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// 导出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Nothing built yet, or the last build emptied the rows: message 30022 is shown
                // and export is skipped.
                if (mcolNetProfit.Count <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }

                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                // SelectedDate is cast directly, so an empty picker throws here; the catch shows
                // the message and the finally still re-enables the button. The dates are read now,
                // and may differ from the range used when the rows were built.
                string strDateFrom = ((DateTime)dateFrom.SelectedDate).ToShortDateString();
                string strDateTo = ((DateTime)dateTo.SelectedDate).ToShortDateString();

                // The total passed is the already formatted text shown on screen, not a number.
                ExcelHelper.ExportNetProfit(mcolNetProfit, strDateFrom, strDateTo, txtTotalNetProfit.Text);
            }
            catch (Exception e1)
            {
                MessageBox.Show(e1.Message);
            }
            finally
            {
                btnExport.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// 新开标签
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <param name="msgId"></param>
        private void OpenTab(object sender, RoutedEventArgs e, int msgId)
        {
            // The cast assumes the host window is MainWindow, which performs the actual tab
            // opening.
            MainWindow window = (MainWindow)Window.GetWindow(this);

            window.OpenTab(sender, e, msgId);
        }

        
        public void ShowProgressBar(double dblProgress)
        {

            // A synchronous Invoke at Background priority makes the dispatcher first handle
            // pending higher-priority work, such as layout and rendering. The bar therefore
            // repaints before the caller continues, even though the caller runs on the UI thread.
            this.Dispatcher.Invoke(mDelegateProgressBar, DispatcherPriority.Background, RangeBase.ValueProperty, dblProgress);
        }

        /// <summary>
        /// 生成查询参数
        /// </summary>
        /// <param name="strDateFrom"></param>
        /// <param name="strDateTo"></param>
        /// <returns></returns>
        private MySqlParameter[] CreateParams(string strDateFrom, string strDateTo)
        {
            // A fresh array is built on each call, so every command gets its own parameter
            // objects. A null date becomes DBNull; voucher_date compared with NULL is never true,
            // so the sums come back NULL and the category queries return no rows.
            return new MySqlParameter[]
            {
                new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                new MySqlParameter("@date_from", (object)strDateFrom ?? DBNull.Value),
                new MySqlParameter("@date_to", (object)strDateTo ?? DBNull.Value)
            };
        }

        /// <summary>
        /// 读取数据
        /// </summary>
        /// <param name="blnShowMsg"></param>
        /// <returns></returns>
        private async Task<bool> LoadData(bool blnShowMsg = true)
        {
            decimal decTotalSubtotal = 0;
            decimal decTotalAdjustment = 0;
            decimal decTotalCost = 0;
            decimal decTotalExpence = 0;
            decimal decTotalIncome = 0;
            decimal decTotalRevenue;
            double dblProgress;
            string strSQL;
            string strResult;
            decimal decTotalNetProfit = 0;
            decimal decTotalPL = 0;

            string strDateFrom = null;
            string strDateTo = null;
            bool success = false;

            decimal decTotalSalesShipping = 0;
            decimal decTotalSalesOtherFees = 0;

            MySqlConnection conn = null;
            try
            {
                // Numbering restarts at 1 for every build.
                mintSN = 0;


                // Hides the previous result while the new one is built. It stays hidden if the
                // build stops early or fails.
                SetVisible(false);

                //检查输入值是否正确
                if (dateFrom.SelectedDate != null && dateTo.SelectedDate != null)
                {
                    // Checked only when both dates are set. A reversed range shows message 30023
                    // and returns before anything is cleared.
                    if (dateFrom.SelectedDate > dateTo.SelectedDate)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30023"));
                        return false;
                    }
                }

                //作格式转换
                if (dateFrom.SelectedDate != null)
                {
                    strDateFrom = gFun.FormatDateTime((DateTime)dateFrom.SelectedDate);
                }
                if (dateTo.SelectedDate != null)
                {
                    strDateTo = gFun.FormatDateTime((DateTime)dateTo.SelectedDate, true);
                }


                progressBar.Visibility = Visibility.Visible;
                dblProgress = 0;
                ShowProgressBar(dblProgress);

                //读取数据
                mcolNetProfit.Clear();

                // Costs are recomputed before any figure is read, with this control passed in. If
                // that step reports false, the method returns before any query and the grid stays
                // hidden.
                if (await CostClass.CaculateAllCost(280, this, false, null, null) == false) return false;

                // One connection serves every query below; the finally block disposes it on every
                // exit path.
                conn = await MySqlUtil.GetOpenConnectionAsync();

                //销售额
                strSQL = "select sum(subtotal*ex_rate) as total_subtoal,sum(adjustment*ex_rate) as total_adjustment ,sum(shipping*ex_rate) as total_shipping ,sum(other_fees*ex_rate) as total_other_fees  from sb "
                    + " where owner_id=@owner_id and voucher_date>=@date_from and voucher_date<=@date_to";
                
                // Each sales line is converted by its ex_rate before summing. The aggregate always
                // yields one row, and with no matching sales each sum is NULL, so the matching
                // total stays 0.
                using (var cmd = new MySqlCommand(strSQL, conn))
                {
                    cmd.CommandTimeout = 100;
                    cmd.Parameters.AddRange(CreateParams(strDateFrom, strDateTo));
                    using (var dr = await cmd.ExecuteReaderAsync())
                    {
                        decTotalSubtotal = 0;
                        if (await dr.ReadAsync())
                        {
                            if ((dr["total_subtoal"] is DBNull) == false)
                            {
                                // Each sum is parsed from its string form and rounded to AmountDP
                                // decimals.
                                decTotalSubtotal = gFun.MyRound(decimal.Parse(dr["total_subtoal"].ToString()), gVar.SysPara.AmountDP);
                            }

                            if ((dr["total_adjustment"] is DBNull) == false)
                            {
                                decTotalAdjustment = gFun.MyRound(decimal.Parse(dr["total_adjustment"].ToString()), gVar.SysPara.AmountDP);
                            }

                            if (dr["total_shipping"] is DBNull == false)
                            {
                                decTotalSalesShipping = gFun.MyRound(decimal.Parse(dr["total_shipping"].ToString()), gVar.SysPara.AmountDP);
                            }

                            if (dr["total_other_fees"] is DBNull == false)
                            {
                                decTotalSalesOtherFees = gFun.MyRound(decimal.Parse(dr["total_other_fees"].ToString()), gVar.SysPara.AmountDP);
                            }
                        }
                    }
                }
                // Revenue is subtotal plus adjustment, rounded again: 1000.00 + (-25.50) gives
                // 974.50. Shipping and other fees are kept apart and added later as extra income.
                decTotalRevenue = gFun.MyRound(decTotalSubtotal + decTotalAdjustment, gVar.SysPara.AmountDP);

                //成本从库存移动表 stock_io 里统计出来（这样可以反映出预付与实际之间的差异，而不只是用那一笔销售发票的成本）
                strSQL = "select sum( round(avg_unit_cost_su*(-qty_small_unit)," + gVar.SysPara.AmountDP.ToString() + ")) as total_cost from stock_io "
                    + " where owner_id=@owner_id and voucher_date>=@date_from and voucher_date<=@date_to"
                    + " and voucher_type_id in (" + ((int)gVar.VoucherType.Invoice).ToString() + "," + ((int)gVar.VoucherType.Return).ToString() + ")";

                // Each invoice or return row in stock_io adds round(avg_unit_cost_su ×
                // -qty_small_unit) in SQL. A row with qty -3 at cost 10 adds 30, and a row with
                // qty +3 at cost 10 subtracts 30.
                strResult = await MySqlUtil.GetSingleValueAsync(strSQL, null, conn, CreateParams(strDateFrom, strDateTo));
                // A null result means no value, and cost stays 0.
                if (strResult != null)
                {
                    decTotalCost = decimal.Parse(strResult);
                }

                //显示内容

                NetProfitClass oNetProfit = new NetProfitClass();
                // Section header row with a blank amount. The rows under it start with eight
                // spaces so they show indented.
                mintSN++;

                oNetProfit.SN = mintSN.ToString();
                oNetProfit.Desc = gFun.ReadTextFromLanguage("10610");
                oNetProfit.Amount = "";
                mcolNetProfit.Add(oNetProfit);

                oNetProfit = new NetProfitClass();
                mintSN++;
                oNetProfit.SN = mintSN.ToString();
                oNetProfit.Desc = "        " + gFun.ReadTextFromLanguage("10611");
                oNetProfit.Amount = gVar.PrimaryCurrency.CurrencySymbol + gFun.Thousands(decTotalRevenue, gVar.SysPara.AmountDP);
                mcolNetProfit.Add(oNetProfit);

                oNetProfit = new NetProfitClass();
                mintSN++;
                oNetProfit.SN = mintSN.ToString();
                oNetProfit.Desc = "        " + gFun.ReadTextFromLanguage("10612");
                oNetProfit.Amount = gVar.PrimaryCurrency.CurrencySymbol + gFun.Thousands(decTotalCost, gVar.SysPara.AmountDP);
                mcolNetProfit.Add(oNetProfit);

                oNetProfit = new NetProfitClass();
                mintSN++;
                oNetProfit.SN = mintSN.ToString();
                oNetProfit.Desc = gFun.ReadTextFromLanguage("10613");
                // Gross profit is computed only for display: 974.50 - 600.00 shows 374.50.
                oNetProfit.Amount = gVar.PrimaryCurrency.CurrencySymbol + gFun.Thousands(decTotalRevenue - decTotalCost, gVar.SysPara.AmountDP);
                mcolNetProfit.Add(oNetProfit);


                // Progress jumps to fixed percentages; the stretch from 0 to 85 is left to the
                // earlier cost and sales steps.
                dblProgress = 85;
                ShowProgressBar(dblProgress);

                #region 盘点调整
                decTotalPL = 0;
                // IsChecked is bool?, so only an explicit false adds the stock count row. A null
                // state behaves like checked, and the adjustment stays 0 in the net total.
                if (chkExcludeIC.IsChecked == false)
                {
                    oNetProfit = new NetProfitClass();
                    mintSN++;

                    oNetProfit.SN = mintSN.ToString();
                    oNetProfit.Desc = gFun.ReadTextFromLanguage("10614");

                    strSQL = "select sum(qty_small_unit*avg_unit_cost_su) as total_pl  from stock_io "
                        + " where owner_id=@owner_id and voucher_date>=@date_from and voucher_date<=@date_to"
                        + " and voucher_type_id=" + ((int)gVar.VoucherType.StockCount).ToString();

                    // Unlike cost, stock count rows are summed without negation. A count that
                    // raised qty by 2 at cost 5 adds 10, and a shortfall of 2 subtracts 10. A null
                    // or empty result leaves 0.
                    strResult = await MySqlUtil.GetSingleValueAsync(strSQL, null, conn, CreateParams(strDateFrom, strDateTo));
                    if (strResult != null && strResult.Length > 0)
                    {
                        decTotalPL = decimal.Parse(strResult);
                    }
                    oNetProfit.Amount = gVar.PrimaryCurrency.CurrencySymbol + gFun.Thousands(decTotalPL, gVar.SysPara.AmountDP);
                    mcolNetProfit.Add(oNetProfit);
                }
                
                #endregion

                dblProgress = 90;
                ShowProgressBar(dblProgress);

                #region 额外收入
                decTotalIncome = 0;
                // Header for the extra income section. A null Amount shows as a blank cell.
                NetProfitClass oMiscIncome = new NetProfitClass();
                mintSN++;
                oMiscIncome.SN = mintSN.ToString();
                oMiscIncome.Desc = gFun.ReadTextFromLanguage("20704");
                oMiscIncome.Amount = null;
                mcolNetProfit.Add(oMiscIncome);

                // The shipping row is added only when shipping in sales is enabled, while the
                // other fees row is always added. Both figures come from the sales query.
                if (gVar.SysPara.EnabledShippingInSales)
                {
                    oNetProfit = new NetProfitClass();
                    mintSN++;
                    oNetProfit.SN = mintSN.ToString();
                    oNetProfit.Desc = "        " + gFun.ReadTextFromLanguage("11116");
                    oNetProfit.Amount = gVar.PrimaryCurrency.CurrencySymbol + gFun.Thousands(decTotalSalesShipping, gVar.SysPara.AmountDP);
                    mcolNetProfit.Add(oNetProfit);
                }

                oNetProfit = new NetProfitClass();
                mintSN++;
                oNetProfit.SN = mintSN.ToString();
                oNetProfit.Desc = "        " + gFun.ReadTextFromLanguage("11117");
                oNetProfit.Amount = gVar.PrimaryCurrency.CurrencySymbol + gFun.Thousands(decTotalSalesOtherFees, gVar.SysPara.AmountDP);
                mcolNetProfit.Add(oNetProfit);


                strSQL = "select distinct income_category.category_id,income_category.category_name,sum(paid) as total_paid  from money_io "
                    + " inner join income_category on income_category.category_id =money_io.income_expense_category_id "
                    + " where money_io.voucher_type_id=" + ((int)gVar.VoucherType.Income).ToString() + " and money_io.owner_id=@owner_id"
                    + " and money_io.voucher_date>=@date_from and money_io.voucher_date<=@date_to"
                    + " group by money_io.income_expense_category_id "
                    + " order by income_category.category_id";

                // One result row per income category that had income vouchers in the range, in
                // category id order, with the sum of paid. Categories with no movement do not
                // appear.
                int intI = 0;
                using (var cmd = new MySqlCommand(strSQL, conn))
                {
                    cmd.CommandTimeout = 100;
                    cmd.Parameters.AddRange(CreateParams(strDateFrom, strDateTo));
                    using (var dr = await cmd.ExecuteReaderAsync())
                    {
                        while (await dr.ReadAsync())
                        {
                            oNetProfit = new NetProfitClass();
                            mintSN++;
                            oNetProfit.SN = mintSN.ToString();
                            oNetProfit.Desc = "        " + dr["category_name"].ToString();
                            oNetProfit.Amount = gVar.PrimaryCurrency.CurrencySymbol + gFun.Thousands(decimal.Parse(dr["total_paid"].ToString()), gVar.SysPara.AmountDP);
                            mcolNetProfit.Add(oNetProfit);
                            // The income total accumulates the unrounded sums, while each row
                            // shows its own formatted amount.
                            decTotalIncome = decTotalIncome + decimal.Parse(dr["total_paid"].ToString());

                            intI = intI + 1;
                        }
                    }
                }
                #endregion

                #region 支出
                decTotalExpence = 0;
                // Header for the expense section, built the same way as the income section.
                NetProfitClass oMiscExpsence = new NetProfitClass();
                mintSN++;
                oMiscExpsence.SN = mintSN.ToString();
                oMiscExpsence.Desc = gFun.ReadTextFromLanguage("20706");
                oMiscExpsence.Amount = null;
                mcolNetProfit.Add(oMiscExpsence);

                strSQL = "select distinct expense_category.category_id,expense_category.category_name,sum(paid) as total_paid  from money_io "
                    + " inner join expense_category on expense_category.category_id =money_io.income_expense_category_id "
                    + " where money_io.voucher_type_id=" + ((int)gVar.VoucherType.Expense).ToString() + " and money_io.owner_id=@owner_id"
                    + " and money_io.voucher_date>=@date_from and money_io.voucher_date<=@date_to"
                    + " group by money_io.income_expense_category_id "
                    + " order by expense_category.category_id";

                // Same shape as the income query, but for expense vouchers joined to
                // expense_category. The total gathered here is subtracted in the net figure.
                intI = 0;
                using (var cmd = new MySqlCommand(strSQL, conn))
                {
                    cmd.CommandTimeout = 100;
                    cmd.Parameters.AddRange(CreateParams(strDateFrom, strDateTo));
                    using (var dr = await cmd.ExecuteReaderAsync())
                    {
                        while (await dr.ReadAsync())
                        {
                            oNetProfit = new NetProfitClass();
                            mintSN++;
                            oNetProfit.SN = mintSN.ToString();
                            oNetProfit.Desc = "        " + dr["category_name"].ToString();
                            oNetProfit.Amount = gVar.PrimaryCurrency.CurrencySymbol + gFun.Thousands(decimal.Parse(dr["total_paid"].ToString()), gVar.SysPara.AmountDP);
                            mcolNetProfit.Add(oNetProfit);
                            decTotalExpence = decTotalExpence + decimal.Parse(dr["total_paid"].ToString());

                            intI = intI + 1;
                        }
                    }
                }
                #endregion

                dblProgress = 95;
                ShowProgressBar(dblProgress);

                #region 共计
                // Labels the total with the primary currency code; every amount was converted with
                // ex_rate or stored in that currency.
                txtCurrencyCodeTotal.Text = gVar.PrimaryCurrency.CurrencyCode;

                // Net profit is revenue - cost + stock count adjustment + income + shipping +
                // other fees - expenses. For example, 974.50 - 600 + 0 + 50 + 20 + 5 - 100 gives
                // 349.50.
                decTotalNetProfit = decTotalRevenue - decTotalCost + decTotalPL + decTotalIncome +
                    decTotalSalesShipping + decTotalSalesOtherFees - decTotalExpence;
                txtTotalNetProfit.Text = gVar.PrimaryCurrency.CurrencySymbol + gFun.Thousands(decTotalNetProfit, gVar.SysPara.AmountDP);

                #endregion


                // Switches the grid from the empty initial collection to the statement rows.
                grd.ItemsSource = mcolNetProfit;

                dblProgress = 100;
                ShowProgressBar(dblProgress);
                // Results appear and the bar hides only after a complete build. After an exception
                // the grid stays hidden and the bar stays visible.
                SetVisible(true);
                progressBar.Visibility = Visibility.Hidden;

                //设置不再强制刷新
                gVar.NeedRefreshNetProfit = false;
            }
            catch (Exception e1)
            {
                MessageBox.Show(e1.Message);
            }
            finally
            {
                // Runs on every exit, including the early returns after the cost step.
                if (conn != null) conn.Dispose();
            }

            return success;
        }

        /// <summary>
        /// 排除盘点调整盈亏
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkExcludeIC_Checked(object sender, RoutedEventArgs e)
        {
            // Only stores the option; the figures change at the next search.
            SaveINI(1);
        }

        /// <summary>
        /// 保存配置文件
        /// </summary>
        /// <param name="intIsCheck"></param>
        private void SaveINI(int intIsCheck)
        {
            try
            {
                // Same id 280 and key that InitCtrls reads at startup. A write failure is shown
                // but does not undo the checkbox change.
                sysFun.WriteIniByMsgIDAndUser(280, "EXCLUDE_INVENTORY_COUNT", intIsCheck.ToString());
            }
            catch (Exception e1)
            {
                MessageBox.Show(e1.Message);
            }
        }

        /// <summary>
        /// 全部考虑
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkExcludeIC_Unchecked(object sender, RoutedEventArgs e)
        {
            // Stores 0, which InitCtrls reads back as unchecked next time.
            SaveINI(0);
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            // Copying is delegated to sysFun.CopyGridCell, which receives the menu event and the
            // grid.
            sysFun.CopyGridCell(e, grd);
        }
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Closes the application-wide small tooltip when the pointer leaves the grid.
            gVar.SmallTooltip.IsOpen = false;
        }
    }
}
