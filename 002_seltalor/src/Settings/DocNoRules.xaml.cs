/*
 * Shows and saves the per-owner numbering rules for vouchers: a start-letter prefix for each
 * voucher type, a four- or two-digit year, whether month and day are included, an optional
 * separator sign and a minimum serial-number width. InitAsync is the entry point. InitCtrls fills
 * the separator and minimum-digit combo boxes, LoadData then reads the owner's
 * voucher_no_start_letter row into the controls, and Permition decides whether the save button is
 * shown. btnSave_Click writes the controls back to that same row and reloads the start-letter data
 * through sysFun. Errors are shown in a message box rather than passed to the caller.
 */
using seltalor.Util;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Settings
{
    /// <summary>
    /// Interaction logic for DocNoRules.xaml
    /// </summary>
    public partial class DocNoRules : UserControl
    {
        /// <summary>
        /// Holds the start letters accepted by Add; InitCtrls empties it, and Add searches it to
        /// reject a prefix that is already present.
        /// </summary>
        private readonly ObservableCollection<string> mcolStartLetters = new ObservableCollection<string>();
        /// <summary>
        /// True until the first Loaded event, which sets it to false.
        /// </summary>
        private bool mblnIsFirstTimeLoading = true;

        public DocNoRules()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Callers await this after construction. InitCtrls must run before LoadData, because
        /// LoadData selects stored values in combo boxes that only have items once InitCtrls has
        /// filled them; Permition runs last. The wait cursor is cleared in finally even when
        /// loading fails.
        /// </summary>
        public async Task InitAsync()
        {
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                InitCtrls();
                await LoadData();
                Permition();
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Does no work beyond clearing the first-load flag and removing any override cursor once
        /// the control is loaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
            }
            finally
            {
                if (mblnIsFirstTimeLoading)
                {
                    mblnIsFirstTimeLoading = false;
                }
                Mouse.OverrideCursor = null;
            }
        }

        private void InitCtrls()
        {
            List<IDTextClass> lst = new List<IDTextClass>();

            try
            {
                mcolStartLetters.Clear();

                // The invoice prefix row appears only on an international installation; Permition
                // repeats this same check.
                if (gVar.gblnIsInstalledInternationalSW)
                {
                    spInvoice.Visibility = Visibility.Visible;
                }
                else
                {
                    spInvoice.Visibility = Visibility.Collapsed;
                }

                lst.Clear();
                // Only dash and dot are offered; index 0 (dash) is the default, so the combo has a
                // selection even if LoadData finds no row.
                lst.Add(new IDTextClass { id = "-", text = "-" });
                lst.Add(new IDTextClass { id = ".", text = "." });
                cboSeparatorSign.ItemsSource = lst;
                cboSeparatorSign.SelectedIndex = 0;

                List<IDTextClass> lstMinNum = new List<IDTextClass>();
                lstMinNum.Clear();
                // Offers widths 3 through 10 inclusive, eight entries, each with the same number
                // as id and text.
                for (var i = 3; i <= 10; i++)
                {
                    lstMinNum.Add(new IDTextClass { id = i.ToString(), text = i.ToString() });
                }
                cboMinNumOfdigitsForSN.ItemsSource = lstMinNum;
                // Default width; LoadData replaces it with the stored value when a row exists.
                cboMinNumOfdigitsForSN.SelectedValue = 4;
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private void Permition()
        {
            try
            {
                // Either flag must equal exactly 1; for any other value the save button is
                // collapsed and the page cannot be saved.
                if (gVar.gUser.VoucherStartLettlersEdit == 1 || gVar.gUser.IsAdmin == 1)
                {
                    btnSave.Visibility = Visibility.Visible;
                }
                else
                {
                    btnSave.Visibility = Visibility.Collapsed;
                }

                if (gVar.gblnIsInstalledInternationalSW)
                {
                    spInvoice.Visibility = Visibility.Visible;
                }
                else
                {
                    spInvoice.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Does a linear search using string.Equals, which is ordinal and case-sensitive, so with
        /// "SO" stored, "so" is not treated as a duplicate. Returns true only when the prefix was
        /// appended. A duplicate shows message 30283 followed by the prefix and returns false, and
        /// an exception also leaves the result false.
        /// </summary>
        private bool Add(string strStartLetters)
        {
            bool blnIsNewRecord = false;
            bool blnIsExisted = false;

            try
            {
                //Chk exist
                for (var i = 0; i < mcolStartLetters.Count; i++)
                {
                    if (mcolStartLetters[i].Equals(strStartLetters))
                    {
                        blnIsExisted = true;
                        break;
                    }
                }

                if (blnIsExisted)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30283") + "\n" + strStartLetters);
                }
                else
                {
                    mcolStartLetters.Add(strStartLetters);
                    blnIsNewRecord = true;
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }

            return blnIsNewRecord;
        }

        /// <summary>
        /// Reads the format options from the controls, then updates every prefix and option column
        /// of the owner's row in one statement.
        /// </summary>
        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string strIsIncluded = "0";
            string strSeparatorSign;
            int intNumberOfDigitsForYear;
            int intIncludeMonthAndDay = 0;
            int intIncludeSeparatorSign = 0;
            string strMinNumOfDigitsForSN;

            try
            {
                // is_included_time is written as 0 on every save.
                strIsIncluded = "0";
                // Any state other than the four-digit radio being checked, including neither being
                // checked, stores 2.
                if (rdo4DigitsForYear.IsChecked == true)
                {
                    intNumberOfDigitsForYear = 4;
                }
                else
                {
                    intNumberOfDigitsForYear = 2;
                }
                if (chkIncludeMonthDay.IsChecked == true)
                {
                    intIncludeMonthAndDay = 1;
                }
                else
                {
                    intIncludeMonthAndDay = 0;
                }

                // With the separator enabled, a selection is required and the method returns
                // before any database write if there is none; with it disabled, an empty separator
                // string is stored.
                if (chkIncludeSeparatorSign.IsChecked == true)
                {
                    intIncludeSeparatorSign = 1;

                    if (cboSeparatorSign.SelectedValue == null)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11046")); //Please select seperator
                        return;
                    }
                    strSeparatorSign = cboSeparatorSign.SelectedValue.ToString();
                }
                else
                {
                    intIncludeSeparatorSign = 0;
                    strSeparatorSign = "";
                }

                // Stored as the selected value's string form, for example "4".
                strMinNumOfDigitsForSN = cboMinNumOfdigitsForSN.SelectedValue.ToString();

                // The four numeric options are concatenated into the SQL text because they can
                // only be values computed just above (0, 1, 2 or 4); all user-typed prefixes go
                // through parameters, each trimmed and upper-cased, so " so " is saved as "SO".
                // Any result of zero or more is treated as success.
                if (await MySqlUtil.ExecuteNonQueryAsync(@"update voucher_no_start_letter set sale_order=@sale_order" +
                                                ",sq=@sq" +
                                                ",sale_bill=@sale_bill" +
                                                ",sale_bill_return=@sale_bill_return" +
                                                ",invoice=@invoice" +
                                                ",po=@po" +
                                                ",pi=@pi" +
                                                ",pi_return=@pi_return" +
                                                ",receipt=@receipt" +
                                                ",payment_bill=@payment_bill" +
                                                ",expense=@expense" +
                                                ",income=@income" +
                                                ",goods_transfer=@goods_transfer" +
                                                ",stock_count=@stock_count" +
                                                ",internal_stockin=@internal_stockin" +
                                                ",internal_stockout=@internal_stockout" +
                                                ",is_included_time=" + strIsIncluded +
                                                ",number_of_digits_for_the_year=" + intNumberOfDigitsForYear.ToString() +
                                                ",include_month_and_day=" + intIncludeMonthAndDay.ToString() +
                                                ",include_separator_sign=" + intIncludeSeparatorSign.ToString() +
                                                ",separator_sign=@separator_sign" +
                                                ",min_num_of_digits_for_sn=@min_num_of_digits_for_sn" +
                                                          " where owner_id=@owner_id",
                                                null, null,
                                                new MySqlParameter("@sale_order", txtSalesOrder.Text.Trim().ToUpper()),
                                                new MySqlParameter("@sq", txtQuotation.Text.Trim().ToUpper()),
                                                new MySqlParameter("@sale_bill", txtSalesBill.Text.Trim().ToUpper()),
                                                new MySqlParameter("@sale_bill_return", txtSalesReturn.Text.Trim().ToUpper()),
                                                new MySqlParameter("@invoice", txtInvoice.Text.Trim().ToUpper()),
                                                new MySqlParameter("@po", txtPO.Text.Trim().ToUpper()),
                                                new MySqlParameter("@pi", txtPI.Text.Trim().ToUpper()),
                                                new MySqlParameter("@pi_return", txtPIReturn.Text.Trim().ToUpper()),
                                                new MySqlParameter("@receipt", txtReceipt.Text.Trim().ToUpper()),
                                                new MySqlParameter("@payment_bill", txtPayment.Text.Trim().ToUpper()),
                                                new MySqlParameter("@expense", txtOtherExpense.Text.Trim().ToUpper()),
                                                new MySqlParameter("@income", txtOtherIncome.Text.Trim().ToUpper()),
                                                new MySqlParameter("@goods_transfer", txtGoodsTransfer.Text.Trim().ToUpper()),
                                                new MySqlParameter("@stock_count", txtStockCount.Text.Trim().ToUpper()),
                                                new MySqlParameter("@internal_stockin", txtInternalStockIn.Text.Trim().ToUpper()),
                                                new MySqlParameter("@internal_stockout", txtInternalStockOut.Text.Trim().ToUpper()),
                                                new MySqlParameter("@separator_sign", strSeparatorSign),
                                                new MySqlParameter("@min_num_of_digits_for_sn", strMinNumOfDigitsForSN),
                                                new MySqlParameter("@owner_id", gVar.gstrOwnerID)) >= 0)
                {
                    // If this reload throws, control jumps to the catch, so the success message
                    // below is shown only after both the update and the reload complete.
                    await sysFun.LoadVoucherNoStartLetterToDataTable();//for Refresh Data
                    MessageBox.Show(gFun.ReadTextFromLanguage("30014"));//登錄成功
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Reads only the first row for gVar.gstrOwnerID; when there is none, the controls keep the
        /// defaults set by InitCtrls. An exception is shown in a message box and leaves any fields
        /// not yet filled unchanged.
        /// </summary>
        public async Task LoadData()
        {
            string sql;

            try
            {
                sql = "select * from voucher_no_start_letter where owner_id=@owner_id";
                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (var cmd = new MySqlCommand(sql, conn))
                    {
                        // MySqlCommand.CommandTimeout is in seconds.
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                        using (var dr = await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                txtQuotation.Text = dr["sq"].ToString();
                                txtSalesOrder.Text = dr["sale_order"].ToString();
                                txtSalesBill.Text = dr["sale_bill"].ToString();
                                txtSalesReturn.Text = dr["sale_bill_return"].ToString();
                                txtInvoice.Text = dr["invoice"].ToString();
                                txtPO.Text = dr["po"].ToString();
                                txtPI.Text = dr["pi"].ToString();
                                txtPIReturn.Text = dr["pi_return"].ToString();
                                txtReceipt.Text = dr["receipt"].ToString();
                                txtPayment.Text = dr["payment_bill"].ToString();
                                txtOtherExpense.Text = dr["expense"].ToString();
                                txtOtherIncome.Text = dr["income"].ToString();
                                txtGoodsTransfer.Text = dr["goods_transfer"].ToString();
                                txtStockCount.Text = dr["stock_count"].ToString();
                                txtInternalStockIn.Text = dr["internal_stockin"].ToString();
                                txtInternalStockOut.Text = dr["internal_stockout"].ToString();
                                // Any stored value other than 4 selects the two-digit option.
                                if (int.Parse(dr["number_of_digits_for_the_year"].ToString()) == 4)
                                {
                                    rdo4DigitsForYear.IsChecked = true;
                                }
                                else
                                {
                                    rdo2DigitsForYear.IsChecked = true;
                                }

                                if (int.Parse(dr["include_month_and_day"].ToString()) == 1)
                                {
                                    chkIncludeMonthDay.IsChecked = true;
                                }
                                else
                                {
                                    chkIncludeMonthDay.IsChecked = false;
                                }

                                // Setting IsChecked also raises the Checked or Unchecked handler,
                                // which sets the same visibility; the separator value is applied
                                // only when the flag is 1.
                                if (int.Parse(dr["include_separator_sign"].ToString()) == 1)
                                {
                                    chkIncludeSeparatorSign.IsChecked = true;
                                    cboSeparatorSign.SelectedValue = dr["separator_sign"].ToString();
                                    cboSeparatorSign.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    chkIncludeSeparatorSign.IsChecked = false;
                                    // Hidden, not Collapsed, keeps the combo's layout space so the
                                    // surrounding controls do not shift.
                                    cboSeparatorSign.Visibility = Visibility.Hidden;
                                }

                                // The stored width string is matched against the item ids added by
                                // InitCtrls.
                                cboMinNumOfdigitsForSN.SelectedValue = dr["min_num_of_digits_for_sn"].ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Marking the Copy, Cut or Paste command handled in the preview phase stops it from
        /// executing in the text boxes that use this handler; any other command passes through.
        /// </summary>
        private void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            //Disable Copy Paste
            if (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        private void txt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
        }

        /// <summary>
        /// Shows the separator choice while the separator option is checked.
        /// </summary>
        private void chkIncludeSeparatorSign_Checked(object sender, RoutedEventArgs e)
        {
            cboSeparatorSign.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Uses Hidden, as LoadData does, so the layout does not change when the option is turned
        /// off.
        /// </summary>
        private void chkIncludeSeparatorSign_Unchecked(object sender, RoutedEventArgs e)
        {
            cboSeparatorSign.Visibility = Visibility.Hidden;
        }
    }
}
