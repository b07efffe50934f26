/*
 * Shows, in a WPF user control, each salesperson's total sales over a chosen date range, with
 * export to Excel and a detail tab per salesperson. InitAsync sets the default dates and the
 * export permission, hides the results, then raises the search button's click. That click runs
 * LoadDataFromDB, which queries MySQL, refills mcol, binds it to the grid and shows the totals.
 * Selecting a grid row stores its employee ID for double-click, while the view image carries the
 * ID in its Tag. Both paths go through ViewDetail, which asks the main window for a detail tab.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Data.Common;
using MySqlConnector;
using seltalor.Util;

namespace seltalor.Sale
{
    /// <summary>
    /// SalesBySalesperson.xaml 的交互逻辑
    /// </summary>
    public partial class SalesBySalesperson : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The one collection bound to the grid and read by export; LoadDataFromDB clears and
        /// refills this same instance instead of replacing it.
        /// </summary>
        ObservableCollection<SalesPerformanceClass> mcol = new ObservableCollection<SalesPerformanceClass>();
        /// <summary>
        /// Employee ID of the selected grid row, kept in step by grd_SelectionChanged; it is null
        /// when nothing is selected, and double-click then does nothing.
        /// </summary>
        string mstrEmployeeID = null;

        public SalesBySalesperson()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs synchronously; the raised click starts the async search handler, and control comes
        /// back here once that handler reaches its first await, so the load can still be running
        /// when this method returns.
        /// </summary>
        public void InitAsync()
        {
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                InitCtrls();
                Permission();
                // The grid and bottom bar stay hidden until LoadDataFromDB reaches
                // SetVisible(true) after filling the data, so a failed first load leaves them
                // hidden.
                SetVisible(false);

                btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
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

        private void SetVisible(Boolean blnIsVisible)
        {
            try
            {
                if (blnIsVisible)
                {
                    grd.Visibility = Visibility.Visible;
                    spBottom.Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Visibility = Visibility.Collapsed;
                    spBottom.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message); 
            }
        }

        private void Permission()
        {
            try
            {
                // Either flag equal to 1 is enough to show export; any other value in both hides
                // the button.
                if (gVar.gUser.SalesPerformanceExport == 1 || gVar.gUser.IsAdmin == 1)
                {
                    btnExport.Visibility = Visibility.Visible;
                }
                else
                {
                    btnExport.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message); 
            }
        }

        private void InitCtrls()
        {
            try
            {
                // Moves back to day 1 of the current month, keeping the current time of day: on
                // the 17th, 1 - 17 = -16 days, giving the 1st.
                dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day);
                dateTo.SelectedDate = DateTime.Now;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message); 
            }
        }

        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Disabling the button stops a second search from starting while one is running,
                // since both would clear and refill mcol.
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

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            String strDateFrom = null, strDateTo = null;

            try
            {
                // Export works only on rows already loaded into mcol; an empty list shows a
                // message looked up by key in the language resources.
                if (mcol.Count <= 0)
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }

                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                // A date left unpicked is passed to the export as null.
                if (dateFrom.SelectedDate != null)
                {
                    strDateFrom = gFun.FormatDate(dateFrom.SelectedDate.Value);
                }

                if (dateTo.SelectedDate != null)
                {
                    strDateTo = gFun.FormatDate(dateTo.SelectedDate.Value);
                }

                // The total is passed as its displayed text, which already includes the currency
                // symbol added in LoadDataFromDB.
                ExcelHelper.ExportSalesPerformance(mcol, strDateFrom, strDateTo, txtTotalAmount.Text);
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

        private void OpenTab(object sender, RoutedEventArgs e, Int32 msgId)
        {
            // The cast expects the hosting window to be MainWindow.
            MainWindow wd = (MainWindow)Window.GetWindow(this);
            wd.OpenTab(sender, e, msgId);
        }

        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            String strEmployeeID = null;

            try
            {
                // The image's Tag holds the employee ID, so an image without a Tag opens nothing.
                if ((sender as Image).Tag == null)
                {
                    return;
                }

                strEmployeeID = (sender as Image).Tag.ToString();
                ViewDetail(sender, e, strEmployeeID);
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

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // The tooltip is shared through gVar, so it is closed whenever the pointer leaves the
            // grid or the selection changes.
            gVar.SmallTooltip.IsOpen = false;
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mstrEmployeeID == null)
                {
                    return;
                }

                ViewDetail(sender, e, mstrEmployeeID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    SalesPerformanceClass mSalesPerformanceClass = (SalesPerformanceClass)grd.SelectedItem;
                    mstrEmployeeID = mSalesPerformanceClass.EmployeeID;
                }
                else
                {
                    mstrEmployeeID = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        private async Task LoadDataFromDB()
        {
            String strSaleDateFilter = "";
            String strDateFrom = null, strDateTo = null;
            Int32 intI = 0;
            decimal decTotal = 0;

            try
            {
                // On later loads the grid is already bound to mcol, so clearing it empties the
                // grid at once, before the new query returns.
                mcol.Clear();

                // The left join keeps salespeople with no matching sales; their sum comes back
                // NULL and is read as 0 further down. The amounts are multiplied by ex_rate, so
                // every row is in one currency.
                String sql = @"SELECT distinct employee.row_id as sales_id,employee.fullname, sum(sb.total_amount_after_discount*sb.ex_rate) as total_pri " +
                    " FROM employee left join sb on employee.row_id=sb.sales_id " +
                    " where employee.owner_id=@owner_id" +
                    " and employee.is_salesperson=1 ";

                // The date conditions go into the join condition only when a date is picked. The
                // matching parameters are added further down under the same null checks, so
                // placeholders and parameters always pair up.
                if (dateFrom.SelectedDate != null)
                {
                    strDateFrom = gFun.FormatDateTime(dateFrom.SelectedDate.Value, false, false);
                    strSaleDateFilter = strSaleDateFilter + " and sb.voucher_date>=@date_from";
                }

                if (dateTo.SelectedDate != null)
                {
                    strDateTo = gFun.FormatDateTime(dateTo.SelectedDate.Value, true, false);
                    strSaleDateFilter = strSaleDateFilter + " and sb.voucher_date<=@date_to";
                }

                if (strSaleDateFilter.Length > 0)
                {
                    // The filter is spliced in just before the where clause, so it ends up in the
                    // join's ON condition. With both dates the join reads: on
                    // employee.row_id=sb.sales_id and sb.voucher_date>=@date_from and
                    // sb.voucher_date<=@date_to. A salesperson with no sales in the range still
                    // gets a row. In WHERE, such salespeople would be dropped.
                    sql = sql.Replace(" where employee.owner_id", strSaleDateFilter + " where employee.owner_id");
                }

                // In MySQL, NULL sorts lowest, so with desc the salespeople who have no sales come
                // last.
                sql += " group by employee.row_id order by total_pri desc";

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                        if (strDateFrom != null)
                        {
                            cmd.Parameters.AddWithValue("@date_from", strDateFrom);
                        }
                        if (strDateTo != null)
                        {
                            cmd.Parameters.AddWithValue("@date_to", strDateTo);
                        }
                        // CommandTimeout is in seconds.
                        cmd.CommandTimeout = 100;
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            while (await dr.ReadAsync())
                            {
                                SalesPerformanceClass mSalesPerformanceClass = new SalesPerformanceClass();
                                // Row numbers start at zero, so the first row's SN is "0".
                                mSalesPerformanceClass.SN = intI.ToString();
                                mSalesPerformanceClass.EmployeeID = dr["sales_id"].ToString();
                                mSalesPerformanceClass.EmployeeName = dr["fullname"].ToString();

                                // Each amount is rounded to AmountDP before it is added to
                                // decTotal, so the total is the sum of the rounded row values
                                // shown in the grid.
                                decimal decAmount = dr["total_pri"] == DBNull.Value ? 0 : gFun.MyRound(decimal.Parse(dr["total_pri"].ToString()), gVar.SysPara.AmountDP);
                                mSalesPerformanceClass.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                                mSalesPerformanceClass.SalesAmount = gFun.Thousands(decAmount, gVar.SysPara.AmountDP);

                                decTotal = decTotal + decAmount;

                                mcol.Add(mSalesPerformanceClass);
                                intI++;
                            }
                        }
                    }
                }

                // Set only after the loop. On the first load the grid gets its source once the
                // rows are in; on later loads this reassigns the same instance.
                grd.ItemsSource = mcol;
                txtTotalRecords.Text = mcol.Count.ToString();
                txtCurrencyCodeTotal.Text = gVar.PrimaryCurrency.CurrencyCode;
                // The total uses the primary currency's symbol and code, the same symbol set on
                // each row above.
                txtTotalAmount.Text = gVar.PrimaryCurrency.CurrencySymbol + gFun.Thousands(decTotal, gVar.SysPara.AmountDP);
                SetVisible(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reads the date pickers when called, not the values used by the last search. If the dates
        /// were changed without searching again, the detail tab gets the new range while the grid
        /// still shows the old one.
        /// </summary>
        private void ViewDetail(object sender, MouseButtonEventArgs e, String strEmployeeID)
        {
            String strFromDateFilter = null, strToDateFilter = null;

            try
            {
                if (dateFrom.SelectedDate != null)
                {
                    strFromDateFilter = gFun.FormatDate(dateFrom.SelectedDate.Value);
                }

                if (dateTo.SelectedDate != null)
                {
                    strToDateFilter = gFun.FormatDate(dateTo.SelectedDate.Value);
                }

                MainWindow wd = (MainWindow)Window.GetWindow(this);
                // The employee ID and both dates go to the main window's OpenTab. A date that is
                // not picked is passed as null.
                wd.OpenTab(sender, e, 12, -1, strEmployeeID, strFromDateFilter, strToDateFilter);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
