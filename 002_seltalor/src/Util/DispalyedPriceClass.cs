using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Controls;
using MySqlConnector;

namespace seltalor.Util
{
    /// <summary>
    /// The grid shows DisplayedPrice, DisplayedDiscPrice and DisplayedAmount: the taxed figures
    /// when the document is tax-inclusive (1), the untaxed ones otherwise. The real figures
    /// (UnitPrice, DiscPrice, Amount, TaxedPrice, TaxedDiscPrice, TaxedAmount, Tax) are worked
    /// out from the displayed ones and the line's tax rate. Document category 1 is sales (with
    /// the per-line discount), 2 is purchase (no discount: the discounted price is the price).
    /// The cell handlers take the TextBox as sender; its Tag is the line SN.
    /// </summary>
    public static class DispalyedPriceClass
    {
        // set while a cell handler updates lines, so the text changes it causes in other cells
        // (same quantity / discount on every line, rate and off of one line) do not run it again
        private static bool mblnIsChanging = false;

        /// <summary>
        /// Adds "(tax inclusive)" or "(tax exclusive)" under the headers of the price, discounted
        /// price and amount columns; an index of -1 is skipped.
        /// </summary>
        public static void ChangeGridTitleForIsTaxInclusive(int intDocCategory, DataGrid grd, int intIndexPrice, int intIndexDiscPrice, int intIndexAmount, int intIsTaxInclusive)
        {
            bool blnEnabledTax = intDocCategory == 1 ? gVar.SysPara.EnabledSalesTax : gVar.SysPara.EnabledPurchaseTax;
            string strTax = "";
            if (blnEnabledTax)
            {
                strTax = "\n(" + gFun.ReadTextFromLanguage(intIsTaxInclusive == 1 ? "10571" : "10572") + ")";
            }

            foreach (int intIndex in new int[] { intIndexPrice, intIndexDiscPrice, intIndexAmount })
            {
                if (intIndex >= 0 && grd.Columns[intIndex].Header != null)
                {
                    grd.Columns[intIndex].Header = grd.Columns[intIndex].Header.ToString().Split('\n')[0] + strTax;
                }
            }
        }

        /// <summary>
        /// is_tax_inclusive of the document that the detail loader reads (msgId as in
        /// sysFun.LoadDocDetailsFromDB); 0 when the document is not found.
        /// </summary>
        public static async Task<int> GetIsTaxInclusiveFromDB(int msgId, string strDocID)
        {
            string strTable;
            string strPk;
            switch (msgId)
            {
                case 1:
                case 6:
                    strTable = "sq";
                    strPk = "sqid";
                    break;
                case 3:
                case 14:
                    strTable = "so";
                    strPk = "soid";
                    break;
                case 10:
                case 11:
                    strTable = "sb";
                    strPk = "sbid";
                    break;
                case 101:
                case 108:
                    strTable = "po";
                    strPk = "poid";
                    break;
                case 105:
                case 106:
                    strTable = "pi";
                    strPk = "piid";
                    break;
                default:
                    return 0;
            }

            string strValue = await MySqlUtil.GetSingleValueAsync("select is_tax_inclusive from " + strTable + " where " + strPk + "=@doc_id",
                null, null, new MySqlParameter("@doc_id", strDocID));
            if (strValue == null || strValue.Length <= 0)
            {
                return 0;
            }
            return int.Parse(strValue);
        }

        /// <summary>
        /// intIndex is the list index of the line.
        /// </summary>
        public static void UpdateDisplayedDataFromRealData(ObservableCollection<GoodsChoseClass> mcolGoodsChose, int intIsTaxInclusive, int intDocCategory, int intIndex)
        {
            GoodsChoseClass oGoods = mcolGoodsChose[intIndex];
            if (intIsTaxInclusive == 1)
            {
                oGoods.DisplayedPrice = oGoods.TaxedPrice;
                oGoods.DisplayedDiscPrice = oGoods.TaxedDiscPrice;
                oGoods.DisplayedAmount = oGoods.TaxedAmount;
            }
            else
            {
                oGoods.DisplayedPrice = oGoods.UnitPrice;
                oGoods.DisplayedDiscPrice = oGoods.DiscPrice;
                oGoods.DisplayedAmount = oGoods.Amount;
            }
        }

        public static void UpdateAllDisplayedDataFromRealData(ObservableCollection<GoodsChoseClass> mcolGoodsChose, int intIsTaxInclusive, int intDocCategory)
        {
            for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
            {
                if (mcolGoodsChose[intI].GoodsID != null)
                {
                    UpdateDisplayedDataFromRealData(mcolGoodsChose, intIsTaxInclusive, intDocCategory, intI);
                }
            }
        }

        /// <summary>
        /// After the tax-inclusive switch the figures shown stay, and the real ones follow them.
        /// </summary>
        public static void UpdateAllRealDataFromDisplayedData(ObservableCollection<GoodsChoseClass> mcolGoodsChose, int intIsTaxInclusive, int intDocCategory = 1)
        {
            for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
            {
                if (mcolGoodsChose[intI].GoodsID != null)
                {
                    UpdateRealDataFromDisplayedData(mcolGoodsChose[intI], intIsTaxInclusive, intDocCategory, gVar.SysPara.PriceDP, gVar.SysPara.AmountDP);
                }
            }
        }

        /// <summary>
        /// The displayed amount must be the displayed discounted price times the quantity, up to
        /// the rounding of the price; otherwise it is recalculated, and the real figures with it.
        /// </summary>
        public static void CheckDisplayedAmountIsCorrect(ObservableCollection<GoodsChoseClass> mcolGoodsChose, int intI, int intDocCategory, int intIsTaxInclusive)
        {
            GoodsChoseClass oGoods = mcolGoodsChose[intI];
            string strAmount = GetCorrectAmount(GetDisplayedDiscPrice(oGoods, intDocCategory), oGoods.QTY, oGoods.DisplayedAmount, gVar.SysPara.PriceDP, gVar.SysPara.AmountDP);
            if (strAmount != null)
            {
                oGoods.DisplayedAmount = strAmount;
                UpdateRealDataFromDisplayedData(oGoods, intIsTaxInclusive, intDocCategory, gVar.SysPara.PriceDP, gVar.SysPara.AmountDP);
            }
        }

        public static void CheckAmountIsCorrect(ObservableCollection<GoodsChoseClass> mcolGoodsChose, int intI, int intDocCategory, int intIsTaxInclusive)
        {
            GoodsChoseClass oGoods = mcolGoodsChose[intI];
            string strAmount = GetCorrectAmount(oGoods.DiscPrice, oGoods.QTY, oGoods.Amount, gVar.SysPara.PriceDP, gVar.SysPara.AmountDP);
            if (strAmount != null)
            {
                oGoods.Amount = strAmount;
            }
        }

        public static void CheckTaxedAmountIsCorrect(ObservableCollection<GoodsChoseClass> mcolGoodsChose, int intI, int intDocCategory, int intIsTaxInclusive)
        {
            GoodsChoseClass oGoods = mcolGoodsChose[intI];
            string strAmount = GetCorrectAmount(oGoods.TaxedDiscPrice, oGoods.QTY, oGoods.TaxedAmount, gVar.SysPara.PriceDP, gVar.SysPara.AmountDP);
            if (strAmount != null)
            {
                oGoods.TaxedAmount = strAmount;
            }
        }

        public static void txtDiplayedPrice_TextChanged(object sender, ref ObservableCollection<GoodsChoseClass> mcolGoodsChose, int intIsTaxInclusive, int intDocCategory)
        {
            EditOneLine(sender, mcolGoodsChose, (oGoods, strValue) =>
            {
                oGoods.DisplayedPrice = strValue;
                UpdateDisplayedDiscPriceFromPrice(oGoods, intDocCategory);
                UpdateDisplayedAmountFromDiscPrice(oGoods, intDocCategory, ToDecimal(oGoods.QTY), gVar.SysPara.AmountDP);
                UpdateRealDataFromDisplayedData(oGoods, intIsTaxInclusive, intDocCategory, gVar.SysPara.PriceDP, gVar.SysPara.AmountDP);
            });
        }

        /// <summary>
        /// The line of the sender (its Tag is the line's SN) takes the number typed, unless another edit is
        /// still being applied or the text is not a number.
        /// </summary>
        private static void EditOneLine(object sender, ObservableCollection<GoodsChoseClass> mcolGoodsChose, Action<GoodsChoseClass, string> edit)
        {
            if (mblnIsChanging)
            {
                return;
            }
            mblnIsChanging = true;
            try
            {
                TextBox txt = sender as TextBox;
                string strValue = txt.Text.Trim();
                int intI = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, txt.Tag.ToString());
                if (intI >= 0 && gFun.IsDecimal(strValue))
                {
                    edit(mcolGoodsChose[intI], strValue);
                }
            }
            finally
            {
                mblnIsChanging = false;
            }
        }

        /// <summary>
        /// With blnSynQty every line with goods takes the quantity typed.
        /// </summary>
        public static void txtQty_TextChanged(object sender, ref ObservableCollection<GoodsChoseClass> mcolGoodsChose, bool blnSynQty, bool blnIsReturn, int intIsTaxInclusive, int intDocCategory)
        {
            if (mblnIsChanging)
            {
                return;
            }
            mblnIsChanging = true;
            try
            {
                TextBox txt = sender as TextBox;
                string strValue = txt.Text.Trim();
                string strSN = txt.Tag.ToString();
                if (!gFun.IsDecimal(strValue))
                {
                    return;
                }

                decimal decQty = decimal.Parse(strValue);
                for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null && (blnSynQty || mcolGoodsChose[intI].SN.Equals(strSN)))
                    {
                        mcolGoodsChose[intI].QTY = strValue;
                        HandleQtyChange(decQty, mcolGoodsChose[intI].SN, ref mcolGoodsChose, blnIsReturn, intIsTaxInclusive, intDocCategory);
                    }
                }
            }
            finally
            {
                mblnIsChanging = false;
            }
        }

        /// <summary>
        /// The line's QTY is already set; its amounts follow the new quantity.
        /// </summary>
        public static void HandleQtyChange(decimal decQty, string strSN, ref ObservableCollection<GoodsChoseClass> mcolGoodsChose, bool blnIsReturn, int intIsTaxInclusive, int intDocCategory)
        {
            int intI = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, strSN);
            if (intI < 0)
            {
                return;
            }

            GoodsChoseClass oGoods = mcolGoodsChose[intI];
            UpdateDisplayedAmountFromDiscPrice(oGoods, intDocCategory, decQty, gVar.SysPara.AmountDP);
            UpdateRealDataFromDisplayedData(oGoods, intIsTaxInclusive, intDocCategory, gVar.SysPara.PriceDP, gVar.SysPara.AmountDP);
        }

        /// <summary>
        /// Discount rate in percent of the price (90 = 10% off); Off is its complement.
        /// </summary>
        public static void txtDiscountRate_TextChanged(object sender, ref ObservableCollection<GoodsChoseClass> mcolGoodsChose, bool blnSynDiscountRate, int intIsTaxInclusive, int intDocCategory = 1)
        {
            HandleDiscountChange(sender, mcolGoodsChose, blnSynDiscountRate, false, intIsTaxInclusive, intDocCategory);
        }

        public static void txtOff_TextChanged(object sender, ref ObservableCollection<GoodsChoseClass> mcolGoodsChose, bool blnSynDiscountRate, int intIsTaxInclusive, int intDocCategory = 1)
        {
            HandleDiscountChange(sender, mcolGoodsChose, blnSynDiscountRate, true, intIsTaxInclusive, intDocCategory);
        }

        public static void txtDisplayedDiscPrice_TextChanged(object sender, ref ObservableCollection<GoodsChoseClass> mcolGoodsChose, int intIsTaxInclusive, int intDocCategory)
        {
            EditOneLine(sender, mcolGoodsChose, (oGoods, strValue) =>
            {
                oGoods.DisplayedDiscPrice = strValue;
                UpdateDiscountRateFromDiscPrice(oGoods, intDocCategory);
                UpdateDisplayedAmountFromDiscPrice(oGoods, intDocCategory, ToDecimal(oGoods.QTY), gVar.SysPara.AmountDP);
                UpdateRealDataFromDisplayedData(oGoods, intIsTaxInclusive, intDocCategory, gVar.SysPara.PriceDP, gVar.SysPara.AmountDP);
            });
        }

        /// <summary>
        /// The discounted price becomes amount / quantity (kept positive on a return, whose
        /// quantity and amount are negative); a zero quantity leaves the prices.
        /// </summary>
        public static void txtDisplayedAmount_TextChanged(object sender, ref ObservableCollection<GoodsChoseClass> mcolGoodsChose, bool blnIsReturn, int intIsTaxInclusive, int intDocCategory)
        {
            EditOneLine(sender, mcolGoodsChose, (oGoods, strValue) =>
            {
                oGoods.DisplayedAmount = strValue;
                decimal decQty = ToDecimal(oGoods.QTY);
                if (decQty != 0)
                {
                    decimal decDiscPrice = decimal.Parse(strValue) / decQty;
                    if (blnIsReturn)
                    {
                        decDiscPrice = Math.Abs(decDiscPrice);
                    }
                    oGoods.DisplayedDiscPrice = gFun.Thousands(decDiscPrice, gVar.SysPara.PriceDP);
                    UpdateDiscountRateFromDiscPrice(oGoods, intDocCategory);
                }
                UpdateRealDataFromDisplayedData(oGoods, intIsTaxInclusive, intDocCategory, gVar.SysPara.PriceDP, gVar.SysPara.AmountDP);
            });
        }

        /// <summary>
        /// The line of the sender takes the rate typed; then the real figures of every line
        /// follow its own rate (callers with "same tax rate" set the other lines' rates first).
        /// </summary>
        public static void txtItemTaxRate_TextChanged(object sender, ref ObservableCollection<GoodsChoseClass> mcolGoodsChose, int intIsTaxInclusive, int intDocCategory)
        {
            ObservableCollection<GoodsChoseClass> colGoods = mcolGoodsChose;
            EditOneLine(sender, colGoods, (oGoods, strValue) =>
            {
                oGoods.TaxRate = strValue;
                UpdateAllRealDataFromDisplayedData(colGoods, intIsTaxInclusive, intDocCategory);
            });
        }

        private static void HandleDiscountChange(object sender, ObservableCollection<GoodsChoseClass> mcolGoodsChose, bool blnSynDiscountRate, bool blnIsOff, int intIsTaxInclusive, int intDocCategory)
        {
            if (mblnIsChanging)
            {
                return;
            }
            mblnIsChanging = true;
            try
            {
                TextBox txt = sender as TextBox;
                string strValue = txt.Text.Trim();
                string strSN = txt.Tag.ToString();
                if (!gFun.IsDecimal(strValue))
                {
                    return;
                }

                decimal decValue = decimal.Parse(strValue);
                string strOther = gFun.FormatDiscountRate(100 - decValue, gVar.SysPara.DiscRateDP);
                for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    GoodsChoseClass oGoods = mcolGoodsChose[intI];
                    if (oGoods.GoodsID != null && (blnSynDiscountRate || oGoods.SN.Equals(strSN)))
                    {
                        oGoods.DiscountRate = blnIsOff ? strOther : strValue;
                        oGoods.Off = blnIsOff ? strValue : strOther;
                        UpdateDisplayedDiscPriceFromPrice(oGoods, intDocCategory);
                        UpdateDisplayedAmountFromDiscPrice(oGoods, intDocCategory, ToDecimal(oGoods.QTY), gVar.SysPara.AmountDP);
                        UpdateRealDataFromDisplayedData(oGoods, intIsTaxInclusive, intDocCategory, gVar.SysPara.PriceDP, gVar.SysPara.AmountDP);
                    }
                }
            }
            finally
            {
                mblnIsChanging = false;
            }
        }

        private static void UpdateDisplayedDiscPriceFromPrice(GoodsChoseClass oGoods, int intDocCategory)
        {
            if (intDocCategory == 1 && gVar.SysPara.EnabledSingleRowDiscount)
            {
                oGoods.DisplayedDiscPrice = gFun.Thousands(ToDecimal(oGoods.DisplayedPrice) * (100 - ToDecimal(oGoods.Off)) / 100, gVar.SysPara.PriceDP);
            }
            else
            {
                oGoods.DisplayedDiscPrice = oGoods.DisplayedPrice;
            }
        }

        /// <summary>
        /// With the per-line discount the rate follows the discounted price; without it the
        /// price is the discounted price.
        /// </summary>
        private static void UpdateDiscountRateFromDiscPrice(GoodsChoseClass oGoods, int intDocCategory)
        {
            if (intDocCategory == 1 && gVar.SysPara.EnabledSingleRowDiscount)
            {
                decimal decPrice = ToDecimal(oGoods.DisplayedPrice);
                if (decPrice != 0)
                {
                    decimal decRate = ToDecimal(oGoods.DisplayedDiscPrice) / decPrice * 100;
                    oGoods.DiscountRate = gFun.FormatDiscountRate(decRate, gVar.SysPara.DiscRateDP);
                    oGoods.Off = gFun.FormatDiscountRate(100 - decRate, gVar.SysPara.DiscRateDP);
                }
            }
            else
            {
                oGoods.DisplayedPrice = oGoods.DisplayedDiscPrice;
            }
        }

        private static void UpdateDisplayedAmountFromDiscPrice(GoodsChoseClass oGoods, int intDocCategory, decimal decQty, int intAmountDP)
        {
            oGoods.DisplayedAmount = gFun.Thousands(ToDecimal(GetDisplayedDiscPrice(oGoods, intDocCategory)) * decQty, intAmountDP);
        }

        private static string GetDisplayedDiscPrice(GoodsChoseClass oGoods, int intDocCategory)
        {
            return intDocCategory == 1 ? oGoods.DisplayedDiscPrice : oGoods.DisplayedPrice;
        }

        /// <summary>
        /// Tax-inclusive: the displayed figures are the taxed ones and the tax is backed out
        /// (113 at 13% gives 100 and tax 13). Otherwise they are the untaxed ones and the tax is
        /// added (100 at 13% gives 113).
        /// </summary>
        internal static void UpdateRealDataFromDisplayedData(GoodsChoseClass oGoods, int intIsTaxInclusive, int intDocCategory, int intPriceDP, int intAmountDP)
        {
            decimal decTaxRate = ToDecimal(oGoods.TaxRate) / 100;
            decimal decPrice = ToDecimal(oGoods.DisplayedPrice);
            decimal decDiscPrice = ToDecimal(GetDisplayedDiscPrice(oGoods, intDocCategory));
            decimal decAmount = ToDecimal(oGoods.DisplayedAmount);
            decimal decTax;

            if (intIsTaxInclusive == 1)
            {
                decTax = gFun.MyRound(decAmount / (1 + decTaxRate) * decTaxRate, intAmountDP);
                oGoods.TaxedPrice = gFun.Thousands(decPrice, intPriceDP);
                oGoods.TaxedDiscPrice = gFun.Thousands(decDiscPrice, intPriceDP);
                oGoods.TaxedAmount = gFun.Thousands(decAmount, intAmountDP);
                oGoods.UnitPrice = gFun.Thousands(decPrice / (1 + decTaxRate), intPriceDP);
                oGoods.DiscPrice = gFun.Thousands(decDiscPrice / (1 + decTaxRate), intPriceDP);
                oGoods.Amount = gFun.Thousands(decAmount - decTax, intAmountDP);
            }
            else
            {
                decTax = gFun.MyRound(decAmount * decTaxRate, intAmountDP);
                oGoods.UnitPrice = gFun.Thousands(decPrice, intPriceDP);
                oGoods.DiscPrice = gFun.Thousands(decDiscPrice, intPriceDP);
                oGoods.Amount = gFun.Thousands(decAmount, intAmountDP);
                oGoods.TaxedPrice = gFun.Thousands(decPrice * (1 + decTaxRate), intPriceDP);
                oGoods.TaxedDiscPrice = gFun.Thousands(decDiscPrice * (1 + decTaxRate), intPriceDP);
                oGoods.TaxedAmount = gFun.Thousands(decAmount + decTax, intAmountDP);
            }
            oGoods.Tax = gFun.Thousands(decTax, intAmountDP);
        }

        /// <summary>
        /// null when strAmount equals price × quantity within the rounding of the price, else
        /// the right amount.
        /// </summary>
        internal static string GetCorrectAmount(string strPrice, string strQty, string strAmount, int intPriceDP, int intAmountDP)
        {
            decimal decQty = ToDecimal(strQty);
            decimal decAmount = gFun.MyRound(ToDecimal(strPrice) * decQty, intAmountDP);
            decimal decTolerance = Math.Abs(decQty) / (decimal)Math.Pow(10, intPriceDP) + 1 / (decimal)Math.Pow(10, intAmountDP);
            if (Math.Abs(decAmount - ToDecimal(strAmount)) <= decTolerance)
            {
                return null;
            }
            return gFun.Thousands(decAmount, intAmountDP);
        }

        private static decimal ToDecimal(string strValue)
        {
            if (!gFun.IsDecimal(strValue))
            {
                return 0;
            }
            return decimal.Parse(gFun.RemoveNumberGroupSeparator(strValue));
        }
    }
}
