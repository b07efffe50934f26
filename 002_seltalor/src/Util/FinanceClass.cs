using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.Util
{
    /// <summary>
    /// Customer due (AR) and supplier due (AP): balances and the total bar.
    /// </summary>
    public class FinanceClass
    {
        /// <summary>
        /// balance = beginning + debit - credit for every row; balance_pri likewise from the _pri
        /// columns when the set has them (multi-currency on).
        /// </summary>
        public static void CalculateBalanceARAP(bool blnIsCustomer, DataTable dataTable)
        {
            CalculateBalanceARAP(dataTable, gVar.SysPara.AmountDP);
        }

        public static void CalculateBalanceARAP(DataTable dataTable, int intAmountDP)
        {
            decimal decBalance;
            bool blnHasPri = dataTable.Columns.Contains("balance_pri");
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                DataRow dr = dataTable.Rows[i];
                decBalance = decimal.Parse(dr["beginning"].ToString()) + decimal.Parse(dr["debit"].ToString())
                    - decimal.Parse(dr["credit"].ToString());
                dr["balance"] = gFun.Thousands(decBalance, intAmountDP);
                if (blnHasPri)
                {
                    decBalance = decimal.Parse(dr["beginning_pri"].ToString()) + decimal.Parse(dr["debit_pri"].ToString())
                        - decimal.Parse(dr["credit_pri"].ToString());
                    dr["balance_pri"] = gFun.Thousands(decBalance, intAmountDP);
                }
            }
        }

        /// <summary>
        /// Totals of all rows. When the rows hold several currencies, the _pri columns (primary
        /// currency) are summed and the primary currency code is shown.
        /// </summary>
        public static void ShowTotalBarOnARAP(bool blnIsCustomer, DataTable dataTable, TextBlock txtBeginning, TextBlock txtDebit,
            TextBlock txtCredit, TextBlock txtClosing, TextBlock txtCurrencyCode)
        {
            try
            {
                if (dataTable == null)
                {
                    return;
                }
                CurrencyClass oCurrency = new CurrencyClass();
                bool blnMCurrency = blnIsCustomer ? gVar.SysPara.EnableMCurrencySales : gVar.SysPara.EnableMCurrencyPurchase;
                if (blnMCurrency)
                {
                    CurrencyClass.GetUnifiedCurrencyFromDataSet(ref oCurrency, dataTable);
                }
                else
                {
                    oCurrency = gVar.PrimaryCurrency;
                }

                decimal[] arrTotal = SumARAP(dataTable, blnMCurrency && oCurrency.HasMultiCurrenciesInQuery);
                txtCurrencyCode.Text = oCurrency.CurrencyCode;
                txtBeginning.Text = oCurrency.CurrencySymbol + gFun.Thousands(arrTotal[0], gVar.SysPara.AmountDP);
                txtDebit.Text = oCurrency.CurrencySymbol + gFun.Thousands(arrTotal[1], gVar.SysPara.AmountDP);
                txtCredit.Text = oCurrency.CurrencySymbol + gFun.Thousands(arrTotal[2], gVar.SysPara.AmountDP);
                txtClosing.Text = oCurrency.CurrencySymbol + gFun.Thousands(arrTotal[3], gVar.SysPara.AmountDP);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sums of beginning, debit, credit and balance (or their _pri columns).
        /// </summary>
        public static decimal[] SumARAP(DataTable dataTable, bool blnUsePri)
        {
            string[] arrCol = { "beginning", "debit", "credit", "balance" };
            decimal[] arrTotal = new decimal[4];
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                for (int j = 0; j < arrCol.Length; j++)
                {
                    arrTotal[j] += decimal.Parse(dataTable.Rows[i][arrCol[j] + (blnUsePri ? "_pri" : "")].ToString());
                }
            }
            return arrTotal;
        }
    }
}
