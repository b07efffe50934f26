/*
 * Provides a dialog for setting the owner's primary currency. On load it reads the row with
 * is_primary=1 into the fields and hides the common-currency picker. If there is no such row, it
 * shows the picker so a common currency can be copied into the fields. Save runs in one
 * transaction: an existing primary row is rewritten in place, otherwise the row with the entered
 * code is promoted or a new primary row is inserted and
 * CurrencyClass.UpdateOldDataToPrimaryCurrency runs with that row's id. The transaction commits
 * only when the last step of the chosen path reports success, after which the cached currencies
 * are cleared and the primary currency is reloaded.
 */
using seltalor.Util;

using System;
using System.Data;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using MySqlConnector;

namespace seltalor.Settings
{
    public partial class CurrencyPrimaryForPROWindow : Window
    {
        public CurrencyPrimaryForPROWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The wait cursor covers the awaited primary lookup. The picker fill started inside it is
        /// not awaited, so the cursor can reset before the list is ready.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                await LoadPrimaryCurrency();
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

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Shares gVar.dtblCommonCurrency with other windows. The query and the blank leading row
        /// happen only when that cache is null or empty.
        /// </summary>
        private async void cboLoadCommonCurrency()
        {
            try
            {
                if (gVar.dtblCommonCurrency == null || gVar.dtblCommonCurrency.Rows.Count <= 0)
                {
                    gVar.dtblCommonCurrency = await MySqlUtil.GetDataTableAsync("select distinct row_id,currency_code,concat_ws(' ',currency_code,currency_symbol,'-',currency_name) as text from common_currency " +
                        " order by currency_code asc ");
                    DataRow rw = gVar.dtblCommonCurrency.NewRow();
                    gVar.dtblCommonCurrency.Rows.InsertAt(rw, 0);
                }

                this.cboCode.ItemsSource = gVar.dtblCommonCurrency.DefaultView;          

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Reads only the first row with is_primary=1 for this owner. blnFound then decides between
        /// hiding the picker (a primary exists) and showing and filling it.
        /// </summary>
        private async Task LoadPrimaryCurrency()
        {
            Boolean blnFound = false;
            String sql;

            try
            {
               
                sql = "select * from currency where is_primary=1  and owner_id=" + gVar.gstrOwnerID;
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                {
                    cmd.CommandTimeout = 100;
                    using (var dr = await cmd.ExecuteReaderAsync())
                    {
                        if (await dr.ReadAsync())
                        {
                            blnFound = true;

                            txtCode.Text = dr["currency_code"].ToString();
                            txtSymbol.Text = dr["currency_symbol"].ToString();
                            txtName.Text = dr["currency_name"].ToString();
                        }
                    }
                }
                if (blnFound)
                {
                    this.cboCode.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    this.cboCode.Visibility = System.Windows.Visibility.Visible;
                    cboLoadCommonCurrency();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Copies code, symbol and name of the chosen common_currency row into the fields. No
        /// number format is read here.
        /// </summary>
        private async void GetCommonCurrency(String strId)
        {
            String sql;

            try
            {
                if (strId == null || strId.Length <= 0)
                {
                    return;
                }

                sql = "select * from common_currency where row_id=@row_id";
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                {
                    cmd.CommandTimeout = 100;
                    cmd.Parameters.AddWithValue("@row_id", strId);
                    using (var dr = await cmd.ExecuteReaderAsync())
                    {
                        if (await dr.ReadAsync())
                        {
                            txtCode.Text = dr["currency_code"].ToString();
                            txtSymbol.Text = dr["currency_symbol"].ToString();
                            txtName.Text = dr["currency_name"].ToString();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// A null selection loads nothing.
        /// </summary>
        private void cboCode_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (cboCode.SelectedValue == null)
            {
                return;
            }

            GetCommonCurrency(cboCode.SelectedValue.ToString());
        }

        private void txtCode_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // The pattern is anchored only at the start, so input beginning with a letter
                // passes. Handled ends up true, blocking the input, exactly when the text does not
                // match.
                var regex = new Regex("^[A-Za-z]");
                if (e.Handled = regex.IsMatch(e.Text))
                {
                    e.Handled = false;
                }
                else
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            
        }
        /// <summary>
        /// Runs a statement on the given connection inside tran, so its effect is undone if the
        /// save rolls back. It returns the affected-row count.
        /// </summary>
        private static async Task<int> ExecuteAsync(MySqlConnection conn, MySqlTransaction tran, String sql, params MySqlParameter[] parameters)
        {
            using (MySqlCommand cmd = new MySqlCommand(sql, conn, tran))
            {
                cmd.Parameters.AddRange(parameters);
                return await cmd.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Returns the first column of the first row as text. It gives null when there is no row or
        /// the value is SQL NULL, so callers only test for null or empty.
        /// </summary>
        private static async Task<String> GetScalarAsync(MySqlConnection conn, MySqlTransaction tran, String sql, params MySqlParameter[] parameters)
        {
            using (MySqlCommand cmd = new MySqlCommand(sql, conn, tran))
            {
                cmd.Parameters.AddRange(parameters);
                object value = await cmd.ExecuteScalarAsync();
                return value == null || value == DBNull.Value ? null : value.ToString();
            }
        }

        /// <summary>
        /// Errors are passed on to the caller, so a failed check stops the save and rolls it back
        /// instead of taking the path for a missing primary.
        /// </summary>
        private async Task<Boolean> ExistPrimaryCurrency(MySqlTransaction tran)
        {
            Boolean blnExist = false;

            try
            {
                blnExist = await MySqlUtil.ExistsAsync("select row_id from currency where owner_id=" + gVar.gstrOwnerID + " and is_primary=1 ",tran); 
            }
            catch (Exception)
            {
                throw;
            }

            return blnExist;
        }

        /// <summary>
        /// Validates code and name, then sets the primary currency inside one transaction. success
        /// is assigned only by the last step of each path, so a failing step leaves it false and
        /// the transaction is rolled back.
        /// </summary>
        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Boolean success = false;
            string strCode, strSymbol, strName;
            string strRowIDOfCurrency;

            try
            {
                // The code is trimmed and upper-cased, e.g. ' eur ' becomes 'EUR', before lookups
                // and writes.
                strCode = txtCode.Text.Trim().ToUpper();
                if (strCode.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11360"));
                    return;
                }

                strSymbol = txtSymbol.Text.Trim();

                strName = txtName.Text.Trim();
                if (strName.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11390"));
                    return;
                }
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                using (MySqlTransaction tran = conn.BeginTransaction())
                {
                    try
                    {
                        // With a primary row present, that row is overwritten with the entered
                        // values and ex_rate=1. Its row_id stays the same, and this path does not
                        // call UpdateOldDataToPrimaryCurrency.
                        if (await ExistPrimaryCurrency(tran))
                        {
                            success = await ExecuteAsync(conn, tran, "update currency set currency_code=@currency_code,currency_symbol=@currency_symbol,currency_name=@currency_name,ex_rate=1  where is_primary=1  and owner_id=" + gVar.gstrOwnerID, new MySqlParameter("@currency_code", strCode), new MySqlParameter("@currency_symbol", strSymbol), new MySqlParameter("@currency_name", strName)) >= 0;
                        }
                        else
                        {
                            Boolean blnReady;

                            // Without a primary, this looks for an existing row of this owner with
                            // the entered code, so that row is promoted rather than a second row
                            // being inserted.
                            strRowIDOfCurrency = await GetScalarAsync(conn, tran, "select row_id from currency where owner_id=" + gVar.gstrOwnerID + " and currency_code=@currency_code", new MySqlParameter("@currency_code", strCode));

                            if (strRowIDOfCurrency != null && strRowIDOfCurrency.Length > 0)
                            {
                                // Promotion marks the found row primary and resets its rate to 1.
                                // The row_id found above is the one passed on.
                                blnReady = await ExecuteAsync(conn, tran, "update currency set  currency_symbol=@currency_symbol,currency_name=@currency_name,is_primary=1,ex_rate=1  where currency_code=@currency_code and owner_id=" + gVar.gstrOwnerID, new MySqlParameter("@currency_symbol", strSymbol), new MySqlParameter("@currency_name", strName), new MySqlParameter("@currency_code", strCode)) >= 0;
                            }
                            else
                            {
                                blnReady = await ExecuteAsync(conn, tran, "insert into currency(owner_id,currency_code,currency_symbol,currency_name,is_primary,ex_rate) values(" + gVar.gstrOwnerID + ",@currency_code,@currency_symbol,@currency_name,1,1)", new MySqlParameter("@currency_code", strCode), new MySqlParameter("@currency_symbol", strSymbol), new MySqlParameter("@currency_name", strName)) >= 0;

                                if (blnReady)
                                {
                                    // After the insert, the new row's id is read back through
                                    // is_primary=1 within the same transaction. An empty result
                                    // stops the save.
                                    strRowIDOfCurrency = await MySqlUtil.GetSingleValueAsync("select row_id from currency where owner_id=" + gVar.gstrOwnerID + " and is_primary=1 ",tran);
                                    blnReady = strRowIDOfCurrency != null && strRowIDOfCurrency.Length > 0;
                                }
                            }
                                                       
                            if (blnReady)
                            {
                                // Runs with the primary row's id inside the same transaction, and
                                // its result decides between commit and rollback.
                                success = await CurrencyClass.UpdateOldDataToPrimaryCurrency(tran, strRowIDOfCurrency);
                            }
                        }

                        if (success)
                        {
                            await tran.CommitAsync();
                        }
                        else
                        {
                            await tran.RollbackAsync();
                        }
                    }
                    catch
                    {
                        // Any exception after the transaction starts rolls it back. It is then
                        // rethrown to the outer handler, which shows the message.
                        await tran.RollbackAsync();
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally {
                // Runs only after a commit. Early returns and failures leave success false. It
                // clears gVar.dtCurrencies and reloads the primary currency from the database
                // before the success message.
                if (success) {
                    gVar.dtCurrencies = null;
                    await CurrencyClass.LoadPrimaryCurrencyFromDB();
                    MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                }
			}
        }

        /// <summary>
        /// The radio handlers can fire before cboCode is assigned while the XAML loads, hence the
        /// null check. They only toggle the picker's visibility and never load its items.
        /// </summary>
        private void rdoList_Checked(object sender, RoutedEventArgs e)
        {
            if (this.cboCode == null)
            {
                return;
            }
            this.cboCode.Visibility = System.Windows.Visibility.Visible;
        }

        private void rdoInput_Checked(object sender, RoutedEventArgs e)
        {
            if (this.cboCode == null)
            {
                return;
            }
            this.cboCode.Visibility = System.Windows.Visibility.Hidden;
        }
    }
}
