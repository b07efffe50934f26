/*
 * Edits the stored exchange rate of one currency row belonging to the current owner. The caller
 * awaits InitAsync with the currency row id. LoadDataAsync then shows the primary currency code,
 * reads currency_code and ex_rate for that row, and displays the rate rounded to ExchangeRateDP
 * places. Saving parses the typed rate, writes it with the current time into ex_rate and
 * updated_date_ex_rate, sets the currency-list refresh flag and closes. Errors at any stage are
 * shown in a message box and leave the window open.
 */
using System;
using System.Data.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.Util;

namespace seltalor.Settings
{
    /// <summary>
    /// CurrencyEditExRate.xaml 的交互逻辑
    /// </summary>
    public partial class CurrencyEditExRate : Window
    {
        /// <summary>
        /// Row id used both to read and to update the currency; when it is null, saving does
        /// nothing.
        /// </summary>
        private string mstrCurrencyID;

        public CurrencyEditExRate()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be awaited so the text boxes are filled before editing; the wait cursor is cleared
        /// in finally.
        /// </summary>
        public async System.Threading.Tasks.Task InitAsync(string strCurrencyID)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                mstrCurrencyID = strCurrencyID;
                await LoadDataAsync();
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

        private async System.Threading.Tasks.Task LoadDataAsync()
        {
            string strValue = "";
            try
            {
                // 设置界面字符
                InitCtrls();

                string sql = "select currency_code,ex_rate from currency "
                          + " where owner_id=@owner_id and row_id=@row_id";
                // The using blocks dispose the connection, command and reader even when reading
                // throws.
                using (MySqlConnector.MySqlConnection conn = await Util.MySqlUtil.GetOpenConnectionAsync())
                using (MySqlConnector.MySqlCommand cmd = new MySqlConnector.MySqlCommand(sql, conn))
                {
                    cmd.CommandTimeout = 100;
                    cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                    cmd.Parameters.AddWithValue("@row_id", mstrCurrencyID);
                    using (DbDataReader dr = await cmd.ExecuteReaderAsync())
                    {
                        // Only the first matching row is read; when none matches, the code and
                        // rate boxes are left unchanged.
                        if (await dr.ReadAsync())
                        {
                            txtCSCurrencyCode.Text = dr["currency_code"].ToString();
                            // The rate is parsed from its string form and rounded to the
                            // configured exchange-rate decimal places before display; a rate of
                            // zero is shown as an empty box.
                            decimal decValue = gFun.MyRound(decimal.Parse(dr["ex_rate"].ToString()), gVar.SysPara.ExchangeRateDP);
                            if (decValue == 0)
                                strValue = "";
                            else
                                strValue = decValue.ToString();
                            txtExRate.Text = strValue;
                        }
                    }
                }
                txtExRate.Focus();
                txtExRate.SelectAll();
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void InitCtrls()
        {
            try
            {
                txtPrimaryCurrency.Text = gVar.PrimaryCurrency.CurrencyCode;

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 如果没有输入，则提示并返回
                string strValue = txtExRate.Text.Trim();
                if (strValue.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11382"));
                    return;
                }

                // 检查数字是否合法
                decimal decValue = decimal.Parse(strValue);

                // Without a row id from InitAsync there is no row to update, so the click returns
                // silently.
                if (mstrCurrencyID == null)
                    return;

                string sql = "update currency set ex_rate=@ex_rate,"
                            + "updated_date_ex_rate=@updated_date_ex_rate"
                            + " where row_id=@row_id"
                            + " and owner_id=@owner_id";
                // The row is matched on both row id and owner id, so only the current owner's
                // currency can change.
                int result = await MySqlUtil.ExecuteNonQueryAsync(sql, null, null,
                    new MySqlConnector.MySqlParameter("@ex_rate", decValue),
                    new MySqlConnector.MySqlParameter("@updated_date_ex_rate", gFun.GetNowDateTime()),
                    new MySqlConnector.MySqlParameter("@row_id", mstrCurrencyID),
                    new MySqlConnector.MySqlParameter("@owner_id", gVar.gstrOwnerID));
                // Any non-negative result counts as success, including zero rows updated; the
                // currency list is then marked for reload and the window closes.
                if (result >= 0)
                {
                    gVar.NeedRefreshCurrency_Currency = true;
                    Close();
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private void txtExRate_KeyDown(object sender, KeyEventArgs e)
        {
            // The helper decides whether to block the key, limiting input to decimals, and Enter
            // runs Save.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.ExchangeRateDP, false);
            if (e.Key == Key.Return)
                btnSave.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }
    }
}
