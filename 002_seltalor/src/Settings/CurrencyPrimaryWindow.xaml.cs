/*
 * Lets the user choose the owner's primary currency. On load it fills the combo box with
 * currencies and preselects the current primary one. After confirmation, saving runs three steps
 * in one transaction: it clears is_primary on all of the owner's currencies, marks the chosen one
 * primary with an exchange rate of 1, and calls UpdateOldDataToPrimaryCurrency. The transaction
 * commits only when all three succeed. The global primary currency is then reloaded and other
 * windows are told to refresh.
 */
using System;
using System.Windows;
using System.Windows.Input;
using seltalor.Util;
using MySqlConnector;

namespace seltalor.Settings
{
    /// <summary>
    /// CurrencyPrimaryWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CurrencyPrimaryWindow : Window
    {
        public CurrencyPrimaryWindow()
        {
            InitializeComponent();
        }
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                await sysFun.cboLoadCurrency(cboPrimaryCurrency, false);
                // Selection is set after the list is loaded so the value matches an existing item.
                cboPrimaryCurrency.SelectedValue = gVar.PrimaryCurrency.CurrencyID;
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

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Declared outside try so the finally block can tell whether the transaction
            // committed.
            bool blIsSuccess = false;
            try
            {
                if (cboPrimaryCurrency.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11365"));
                    return;
                }
                string strId = cboPrimaryCurrency.SelectedValue.ToString();
                string strCurrencyCode = cboPrimaryCurrency.Text;

                // 6. 保存数据前确认
                if (MessageBox.Show(gFun.ReadTextFromLanguage("11393") + "\n" + strCurrencyCode, gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }

                using (MySqlConnection conn = await Util.MySqlUtil.GetOpenConnectionAsync())
                using (MySqlTransaction tran = conn.BeginTransaction())
                {
                    try
                    {
                        // Clearing every row first leaves exactly one primary currency once the
                        // next statement marks the chosen row.
                        string sql = "update currency set is_primary=0 "
                                    + " where owner_id=@owner_id";
                        int result = await MySqlUtil.ExecuteNonQueryAsync(sql, tran, null,
                            new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                        if (result >= 0)
                        {
                            // The primary currency's rate against itself is 1.
                            sql = "update currency set is_primary=1 ,ex_rate=1 "
                                + " where owner_id=@owner_id and row_id=@row_id";
                            result = await MySqlUtil.ExecuteNonQueryAsync(sql, tran, null,
                                new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                                new MySqlParameter("@row_id", strId));
                            if (result >= 0)
                            {
                                // Runs on the same transaction, so a false result rolls back the
                                // flag changes as well.
                                bool blResult = await CurrencyClass.UpdateOldDataToPrimaryCurrency(tran, strId);
                                if (blResult)
                                {
                                    blIsSuccess = true;
                                }
                            }
                        }
                        // Each step must succeed for blIsSuccess to become true; otherwise nothing
                        // is committed.
                        if (blIsSuccess)
                            await tran.CommitAsync();
                        else
                            await tran.RollbackAsync();
                    }
                    catch
                    {
                        // An exception rolls the transaction back and is rethrown to the outer
                        // catch, which shows its message.
                        await tran.RollbackAsync(); throw;
                    }
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            finally
            {
                // The finally also runs after the early returns and after errors, but blIsSuccess
                // is true only after a commit, so only then is the in-memory primary currency
                // reloaded and the window closed.
                if (blIsSuccess)
                {
                    await CurrencyClass.LoadPrimaryCurrencyFromDB();
                    gVar.NeedRefreshCurrency_Currency = true;
                    MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                    Close();
                }
            }
        }
    }
}
