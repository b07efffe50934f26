/*
 * Turns a decimal amount into words by rounding it to two places, splitting off the sign, the
 * whole part and the cents, and spelling each part. English words are built in groups of three
 * digits by EnglishInteger and EnglishUnder1000; the Chinese form is built in one method in groups
 * of four digits, inserting the zero digit where zeros lie between spoken digits.
 */
using System;

namespace seltalor.Util
{
    /// <summary>
    /// An amount in words for the [amount_in_words] fields of printed documents, rounded to cents:
    /// English ("ONE HUNDRED TWENTY THREE AND CENTS FORTY FIVE ONLY") or Chinese capital numerals
    /// ("壹佰贰拾叁元肆角伍分"), traditional characters for language ids 1 and 14.
    /// </summary>
    static class NumberToWords
    {
        private static readonly string[] marrOnes = { "ZERO", "ONE", "TWO", "THREE", "FOUR", "FIVE", "SIX", "SEVEN", "EIGHT", "NINE", "TEN",
            "ELEVEN", "TWELVE", "THIRTEEN", "FOURTEEN", "FIFTEEN", "SIXTEEN", "SEVENTEEN", "EIGHTEEN", "NINETEEN" };
        private static readonly string[] marrTens = { "", "", "TWENTY", "THIRTY", "FORTY", "FIFTY", "SIXTY", "SEVENTY", "EIGHTY", "NINETY" };
        private static readonly string[] marrThousands = { "", " THOUSAND", " MILLION", " BILLION", " TRILLION" };

        public static string ConvertToEnglishWords(decimal decAmount)
        {
            // Midpoint values round away from zero, so 2.345 becomes 2.35 before the cents are
            // taken.
            decAmount = Math.Round(decAmount, 2, MidpointRounding.AwayFromZero);
            string strSign = decAmount < 0 ? "MINUS " : "";
            decAmount = Math.Abs(decAmount);
            long lngInteger = (long)Math.Truncate(decAmount);
            // After rounding the fraction has at most two places, so multiplying by 100 gives the
            // exact cents: 12.30 gives 30.
            int intCents = (int)((decAmount - lngInteger) * 100);

            string strResult = strSign + EnglishInteger(lngInteger);
            if (intCents > 0)
            {
                strResult += " AND CENTS " + EnglishInteger(intCents);
            }
            return strResult + " ONLY";
        }

        private static string EnglishInteger(long lngNumber)
        {
            if (lngNumber == 0)
            {
                return marrOnes[0];
            }
            string strResult = "";
            // Each pass takes the lowest three digits and puts them, with their scale word, in
            // front of the text so far; an all-zero group adds nothing, so 1000005 gives "FIVE",
            // then a skipped group, then "ONE MILLION FIVE".
            for (int i = 0; lngNumber > 0; i++, lngNumber /= 1000)
            {
                int intGroup = (int)(lngNumber % 1000);
                if (intGroup > 0)
                {
                    strResult = (EnglishUnder1000(intGroup) + marrThousands[i] + " " + strResult).Trim();
                }
            }
            return strResult;
        }

        /// <summary>
        /// Works on 1 to 999: 123 gives "ONE HUNDRED", then "TWENTY", then "THREE"; 15 comes
        /// straight from marrOnes, since numbers under 20 never reach marrTens.
        /// </summary>
        private static string EnglishUnder1000(int intNumber)
        {
            string strResult = "";
            if (intNumber >= 100)
            {
                strResult = marrOnes[intNumber / 100] + " HUNDRED";
                intNumber %= 100;
            }
            if (intNumber >= 20)
            {
                strResult += " " + marrTens[intNumber / 10];
                intNumber %= 10;
            }
            if (intNumber > 0)
            {
                strResult += " " + marrOnes[intNumber];
            }
            return strResult.Trim();
        }

        public static string ConvertToChineseWords(decimal decAmount, int intLanguageID)
        {
            // Language ids 1 and 14 pick the traditional digits and large units, every other id
            // the simplified ones.
            bool blnTraditional = intLanguageID == 1 || intLanguageID == 14;
            string strDigits = blnTraditional ? "零壹貳參肆伍陸柒捌玖" : "零壹贰叁肆伍陆柒捌玖";
            string strUnits = "拾佰仟";
            string[] arrBigUnits = blnTraditional ? new[] { "", "萬", "億", "萬億" } : new[] { "", "万", "亿", "万亿" };

            decAmount = Math.Round(decAmount, 2, MidpointRounding.AwayFromZero);
            string strResult = decAmount < 0 ? (blnTraditional ? "負" : "负") : "";
            decAmount = Math.Abs(decAmount);
            long lngInteger = (long)Math.Truncate(decAmount);
            int intCents = (int)((decAmount - lngInteger) * 100);

            // The integer part is skipped only for amounts under one that have cents, so 0.05
            // gives just 伍分, while 0 gives 零元整.
            if (lngInteger > 0 || intCents == 0)
            {
                string strInteger = "";
                bool blnNeedZero = false;
                string strNumber = lngInteger.ToString();
                // Number of four-digit groups: 5 digits give 2, 9 digits give 3; group g is scaled
                // by 10000 to the power g and takes arrBigUnits[g].
                int intGroups = (strNumber.Length + 3) / 4;
                for (int g = intGroups - 1; g >= 0; g--)
                {
                    int intGroup = (int)(lngInteger / (long)Math.Pow(10000, g) % 10000);
                    if (intGroup == 0)
                    {
                        // An all-zero group writes nothing but, once digits exist, asks for one
                        // zero before the next non-zero group: 100000005 gives 壹亿零伍.
                        blnNeedZero = strInteger.Length > 0;
                        continue;
                    }
                    // A zero is also written when a later group has fewer than four digits, as in
                    // 10005 giving 壹万零伍.
                    if (blnNeedZero || (strInteger.Length > 0 && intGroup < 1000))
                    {
                        strInteger += strDigits[0];
                    }
                    bool blnPendingZero = false;
                    for (int p = 3; p >= 0; p--)
                    {
                        int d = intGroup / (int)Math.Pow(10, p) % 10;
                        if (d == 0)
                        {
                            // A zero digit sets a pending zero only when a non-zero digit stands
                            // above it in the group, so leading zeros add nothing; the pending
                            // zero is written only if another non-zero digit follows, so 1005
                            // gives 壹仟零伍 and 1000 gives 壹仟.
                            blnPendingZero = intGroup % (int)Math.Pow(10, p + 1) != intGroup;
                            continue;
                        }
                        if (blnPendingZero)
                        {
                            strInteger += strDigits[0];
                            blnPendingZero = false;
                        }
                        strInteger += strDigits[d] + (p > 0 ? strUnits[p - 1].ToString() : "");
                    }
                    strInteger += arrBigUnits[g];
                    blnNeedZero = false;
                }
                // An integer part of zero leaves no digits, so the zero digit stands alone before
                // 元.
                strResult += (strInteger.Length > 0 ? strInteger : strDigits[0].ToString()) + "元";
            }

            int intJiao = intCents / 10;
            int intFen = intCents % 10;
            if (intJiao > 0)
            {
                strResult += strDigits[intJiao] + "角";
            }
            if (intFen > 0)
            {
                // The zero before the fen is added only when there is an integer part and no jiao:
                // 10.05 gives 壹拾元零伍分, while 0.05 gives 伍分.
                if (intJiao == 0 && lngInteger > 0)
                {
                    strResult += strDigits[0];
                }
                strResult += strDigits[intFen] + "分";
            }
            else
            {
                // Without fen the text ends with 整, also after a jiao: 1.50 gives 壹元伍角整.
                strResult += "整";
            }
            return strResult;
        }
    }
}
