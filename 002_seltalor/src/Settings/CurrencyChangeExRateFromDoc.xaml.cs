/*
 * Asks for the exchange rate between a customer or supplier currency and the primary currency, and
 * can also reprice a list of chosen goods and store the rate as that currency's default. InitAsync
 * must be called first: it stores the message id, currency, customer or supplier, goods collection
 * and tax-inclusive flag, then fills the text boxes. The message id decides whether the repricing
 * checkbox is offered. On save the typed rate is parsed and the optional repricing and
 * default-rate updates run in that order. Only if neither returns false is the rate written into
 * the currency object and the window closed.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.Util;

namespace seltalor.Settings
{
    /// <summary>
    /// CurrencyChangeExRateFromDoc.xaml 的交互逻辑
    /// </summary>
    public partial class CurrencyChangeExRateFromDoc : Window
    {

        /// <summary>
        /// Goods lines handed to the repricing routine when the recalc box is visible and ticked.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsChose;
        private CurrencyClass moCSCurrency;
        private CSClass moCS;
        private int mintIsTaxInclusive;

        public CurrencyChangeExRateFromDoc()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs synchronously and returns once the controls are filled; the wait cursor is reset in
        /// finally.
        /// </summary>
        public void InitAsync(int msgId, CurrencyClass oCSCurrency, CSClass oCS, ObservableCollection<GoodsChoseClass> colGoodsChose, int intIsTaxInclusive = 0)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                mintMsgID = msgId;
                moCSCurrency = oCSCurrency;
                moCS = oCS;
                mcolGoodsChose = colGoodsChose;
                mintIsTaxInclusive = intIsTaxInclusive;
                LoadDataAsync();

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

        private decimal mdecOldExchangeRate = -1;

        private int mintMsgID = -1;
        private void LoadDataAsync()
        {
            try
            {
                // 根据消息设置界面上的控件是否显示
                SetVisible(mintMsgID);

                // 设置界面字符
                txtCSCurrencyCode.Text = moCSCurrency.CurrencyCode;
                txtPrimaryCurrency.Text = gVar.PrimaryCurrency.CurrencyCode;
                mdecOldExchangeRate = moCSCurrency.ExRate;
                // A zero rate is shown as an empty box, so the user must type a value; saving an
                // empty box is refused with a prompt.
                if (moCSCurrency.ExRate == 0)
                {
                    txtExRate.Text = "";
                }
                else
                {
                    txtExRate.Text = moCSCurrency.ExRate.ToString();
                }

                // Focusing and selecting the text lets a typed rate replace the current one
                // directly.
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

        private void SetVisible(int msgId)
        {
            try
            {
                // 根据状态决定哪些控件显示
                switch (msgId)
                {
                    // For these messages repricing is not offered: the box is unchecked as well as
                    // hidden, so btnSave_Click skips repricing; any other id shows it.
                    case 121:   // 改变客户或供应商货币
                    case 250:	// 改变供应商货币
                    case 252:	// 改变客户货币
                        chkRecalPrice.IsChecked = false;
                        chkRecalPrice.Visibility = Visibility.Hidden;
                        break;
                    default:
                        chkRecalPrice.Visibility = Visibility.Visible;
                        break;
                }

                return;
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
                decimal decNewExRate = decimal.Parse(strValue);

                // Text that is not a valid decimal makes decimal.Parse throw, which lands in the
                // catch and leaves the window open. Repricing runs only when the box is both
                // visible and ticked.
                if (chkRecalPrice.Visibility == Visibility.Visible)  // 更新模式下才显示此控件（判断控件是否显示的值）
                {
                    if (chkRecalPrice.IsChecked == true)          // 选中状态下为确认更新(判断是否选中的值）
                    {
                        if (await SalesClass.UpdateAllPricesByExRate(mcolGoodsChose, moCS, decNewExRate, mintIsTaxInclusive) == false)
                            return;
                    }
                }

                // If repricing already ran and this update returns false, the method returns with
                // prices updated but the new rate not stored on the currency object.
                if (chkSetDefaultExRate.IsChecked == true)
                {
                    if (await CurrencyClass.UpdateDefaultExRateToDB(moCSCurrency.CurrencyID, decNewExRate)==false)
                        return;
                }

                // Reached only when both optional steps succeeded or were skipped.
                moCSCurrency.ExRate = decNewExRate;

                Close();
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private void txtExRate_KeyDown(object sender, KeyEventArgs e)
        {
            // The helper's result decides whether the key is swallowed, limiting input to decimals
            // with ExchangeRateDP places; Enter then takes the same path as clicking Save.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.ExchangeRateDP, false);
            if (e.Key == Key.Return)
                btnSave.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }
    }
}
