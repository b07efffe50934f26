/*
 * Lets the user change the currency assigned to one customer or supplier record. The caller
 * creates the window and must await InitAsync, which stores the record's type, id, name and
 * current currency, then fills the labels and the currency list. Saving writes the chosen currency
 * id to the customer_supplier row for the current owner. It then raises global refresh flags so
 * other screens reload. Each step shows exceptions in a message box instead of passing them on.
 */
using System;
using System.Windows;
using System.Windows.Input;
using seltalor.Util;

namespace seltalor.Settings
{
    /// <summary>
    /// CurrencyCSEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CurrencyCSEditWindow : Window
    {
        /// <summary>
        /// Type 2 selects the supplier wording and the supplier refresh flags; any other value is
        /// handled as a customer.
        /// </summary>
        private int mintCSType;
        private int mintCurrencyID;
        /// <summary>
        /// Row id of the customer_supplier record that the save updates.
        /// </summary>
        private string mstrCSID;
        private string mstrCSName;

        public CurrencyCSEditWindow()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Must run before the user saves, because btnSave_Click reads the fields set here; the
        /// wait cursor is cleared in finally even when loading fails.
        /// </summary>
        public async System.Threading.Tasks.Task InitAsync(int intCSType, string strCSID, string strCSName, int intCurrencyID)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                mintCSType = intCSType;
                mstrCSID = strCSID;
                mstrCSName = strCSName;
                mintCurrencyID = intCurrencyID;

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
            try
            {
                string strMsgTitle;
                string strMsgText;
                // Title and caption texts are language-table keys, chosen by record type.
                if (mintCSType == 2)
                {
                    strMsgTitle = gFun.ReadTextFromLanguage("11402");
                    strMsgText = gFun.ReadTextFromLanguage("10859");
                }
                else
                {
                    strMsgTitle = gFun.ReadTextFromLanguage("11406");
                    strMsgText = gFun.ReadTextFromLanguage("10849");
                }
                Title = strMsgTitle;
                txtCSTitle.Text = strMsgText;
                txtCSName.Text = mstrCSName;
                cboCurrency.SelectedValue = mintCurrencyID;
                await sysFun.cboLoadCurrency(cboCurrency, false);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With nothing selected there is no currency to save, so the user is prompted and
                // the window stays open.
                if (cboCurrency.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11379"));
                    return;
                }
                string strCurrencyID = cboCurrency.SelectedValue.ToString();
                // The displayed text rather than the id goes into the confirmation, so the user
                // sees the currency code.
                string strCurrencyCode = cboCurrency.Text;

                // 6. 保存数据前确认
                if (MessageBox.Show(gFun.ReadTextFromLanguage("11408") + "\n" + strCurrencyCode, gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }

                string sql = "update customer_supplier set currency_id=@currency_id"
                           + " where owner_id=@owner_id and row_id=@row_id";
                int result = await MySqlUtil.ExecuteNonQueryAsync(sql, null, null,
                    new MySqlConnector.MySqlParameter("@currency_id", strCurrencyID),
                    new MySqlConnector.MySqlParameter("@owner_id", gVar.gstrOwnerID),
                    new MySqlConnector.MySqlParameter("@row_id", mstrCSID));
                // Any non-negative result takes the success path; the window is not closed here,
                // so the user closes it after the confirmation message.
                if (result >= 0)
                {
                    // These flags and the SetFlag calls mark the currency editor and the matching
                    // customer or supplier list for reload.
                    gVar.NeedRefreshCurrency_EditCS = true;
                    if (mintCSType == 2)
                    {
                        gVar.NeedRefreshSupplier_Supplier = true;
                        sysFun.SetFlagOfSupplier(true);
                    }
                    else
                    {
                        gVar.NeedRefreshCustomer_Customer = true;
                        sysFun.SetFlagOfCustomer(true);
                    }
                    MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }
    }
}
