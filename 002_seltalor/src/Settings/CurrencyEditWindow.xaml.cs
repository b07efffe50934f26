/*
 * Provides a dialog that adds a currency (mode 1) or edits one (mode 2) in the currency table for
 * the current owner. InitAsync must be called after construction. It stores the mode and shows the
 * common-currency picker only when adding. It then either fills that picker from a shared cached
 * table or loads the existing row into the text boxes. Picking a common currency copies its code,
 * symbol, name and format into the fields. Save checks code and name, rejects a code already used
 * by another row of the same owner, inserts or updates the row, flags the currency list for
 * refresh and reloads the primary currency when the edited row is the primary one.
 */
using seltalor.Util;

using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Data;
using MySqlConnector;

namespace seltalor.Settings
{
    public partial class CurrencyEditWindow : Window
    {

        /// <summary>
        /// Operation mode set by InitAsync: 1 adds and 2 edits. The -1 default matches neither, so
        /// Save takes the update branch if InitAsync was never called.
        /// </summary>
        private int mintOpType = -1;
        /// <summary>
        /// row_id of the currency being edited. It is set only in mode 2 and feeds both the
        /// duplicate check and the update's where clause.
        /// </summary>
        String mstrID;
        /// <summary>
        /// is_primary value read from the edited row. It stays 0 when adding, so only saving an
        /// edit of the primary currency triggers the primary reload.
        /// </summary>
        private int mintIsPrimaryCurrecy;

        public CurrencyEditWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Configures the window for a mode. strId is used only in mode 2. Any other mode leaves
        /// the title and fields untouched, while SetVisible still hides the picker.
        /// </summary>
        public async Task InitAsync(int intOpType, String strId = null)
        {
            try
            {
                mintOpType = intOpType;

                SetVisible(intOpType);

                if (mintOpType == 1)
                {
                    this.Title = gFun.ReadTextFromLanguage("11354");
                    // This call is not awaited because the method is async void, so InitAsync can
                    // return before the picker is filled. Errors from it are shown by that method
                    // itself.
                    cboLoadCommonCurrency();
                }
                else if (mintOpType == 2)
                {
                    this.Title = gFun.ReadTextFromLanguage("11355");

                    mstrID = strId;

                    await LoadCurCurrency(strId);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The picker is shown only for mode 1. Every other mode hides it, since an edit works on
        /// the stored row.
        /// </summary>
        private void SetVisible(int intOpType)
        {
            try
            {
                if (intOpType == 1)
                {
                    this.cboCode.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.cboCode.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Fills the picker from gVar.dtblCommonCurrency. It queries common_currency only when that
        /// shared table is null or empty, so later windows reuse the same rows.
        /// </summary>
        private async void cboLoadCommonCurrency()
        {
            try
            {
                if (gVar.dtblCommonCurrency == null || gVar.dtblCommonCurrency.Rows.Count <= 0)
                {
                    gVar.dtblCommonCurrency = await MySqlUtil.GetDataTableAsync("select distinct row_id,currency_code,concat_ws(' ',currency_code,currency_symbol,'-',currency_name) as text from common_currency " +
                        " order by currency_code asc ");
                    // A blank row is put at index 0 of the cached table, so the list begins with
                    // an empty entry. Because the table is then non-empty, this happens once per
                    // cache load.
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
        /// Reads this owner's currency row with the given row_id into the fields and remembers
        /// is_primary. A null or empty id, or no matching row, leaves the fields as they are.
        /// </summary>
        private async Task LoadCurCurrency(String strId)
        {
            String sql;

            try
            {
                if (strId == null || strId.Length <= 0)
                {
                    return;
                }

                sql = "select * from currency where row_id=@row_id and owner_id=" + gVar.gstrOwnerID;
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

                            cboNumberFormat.SelectedValue = dr["format_id"].ToString();

                            // int.Parse throws on a null or non-numeric is_primary. The catch
                            // below then shows the message, after the text fields have already
                            // been filled.
                            mintIsPrimaryCurrecy = int.Parse(dr["is_primary"].ToString());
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
        /// Copies one common_currency row, including its format, into the input fields so it can be
        /// saved as the owner's currency. Being async void, it is not awaited by the selection
        /// handler.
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
                            cboNumberFormat.SelectedValue = dr["format_id"].ToString(); 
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
        /// A null selection, such as the one left by clearing the picker after an add, loads
        /// nothing.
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
                
                // The pattern is anchored only at the start, so any input beginning with a letter
                // matches. The assignment in the condition is replaced in both branches, leaving
                // Handled true exactly when the text does not match, which blocks that input.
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

        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string strCode, strSymbol, strName, strNumFormat;

            try
            {
                // Codes are trimmed and upper-cased before the check and the write, e.g. ' usd '
                // becomes 'USD'.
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
                // When no format is chosen, the text '0' is saved as format_id.
                if (cboNumberFormat.SelectedValue == null)
                {
                    strNumFormat = Convert.ToString(0);
                }
                else {
                    strNumFormat = cboNumberFormat.SelectedValue.ToString();
                }
                string strSql;
                if (mintOpType == 1)
                {
                    // Adding: any existing row of this owner with the same code blocks the insert.
                    strSql = "select row_id from currency where owner_id=" + gVar.gstrOwnerID + " and currency_code=@currency_code";
                    if (await MySqlUtil.ExistsAsync(strSql, null, null, new MySqlParameter("@currency_code", strCode)))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11362"));
                        return;
                    }
                    strSql = "insert into currency(owner_id,currency_code,currency_symbol,currency_name,format_id) values(" + gVar.gstrOwnerID + ",@currency_code,@currency_symbol,@currency_name,@format_id)";
                }
                else
                {
                    // Editing: the current row is excluded by row_id, so keeping the same code is
                    // allowed while taking another row's code is not.
                    strSql = "select row_id from currency where owner_id=" + gVar.gstrOwnerID + " and currency_code=@currency_code and row_id!=@row_id";
                    if (await MySqlUtil.ExistsAsync(strSql, null, null, new MySqlParameter("@currency_code", strCode), new MySqlParameter("@row_id", mstrID)))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11362"));
                        return;
                    }

                    strSql = "update currency set currency_code=@currency_code,currency_symbol=@currency_symbol,currency_name=@currency_name,format_id=@format_id where row_id=@row_id and owner_id=" + gVar.gstrOwnerID;
                }

                // Both statements receive all five parameters, and the insert simply does not
                // reference @row_id. Any non-negative count is treated as saved, including an
                // update that matched no row.
                if (await MySqlUtil.ExecuteNonQueryAsync(strSql, null, null, new MySqlParameter("@currency_code", strCode), new MySqlParameter("@currency_symbol", strSymbol), new MySqlParameter("@currency_name", strName), new MySqlParameter("@format_id", strNumFormat), new MySqlParameter("@row_id", mstrID)) >= 0)
                {
                    // After an add the fields are cleared for the next entry, while an edit keeps
                    // them.
                    if (mintOpType == 1)
                    {
                        cboCode.SelectedValue = null;
                        txtCode.Text = "";
                        txtName.Text = "";
                        txtSymbol.Text = "";
                    }

                    // Marks the shared currency list as needing a reload.
                    gVar.NeedRefreshCurrency_Currency = true;

                    if (mintIsPrimaryCurrecy == 1)
                    {
                        await CurrencyClass.LoadPrimaryCurrencyFromDB();
                    }

                    MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
