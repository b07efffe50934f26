/*
 * Shared helpers for building MySQL statement text, for moving numbers and dates between the
 * current culture and invariant SQL form, for WPF input handling and controls, and for image
 * bytes. Numbers travel through RemoveNumberGroupSeparator and Thousands: text boxes strip
 * separators on focus, reformat when focus leaves, and StandardSQLNumber turns shown text into
 * invariant SQL. Dates are written as yyyy-MM-dd forms for SQL and read back by StrToDate. The
 * remaining state comes from gVar and the current culture.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace seltalor.Util
{
    public static partial class gFun
    {
        public static class MenuItemName
        {
            //inventory details, opened with para2 "1" = show cost (as Gross_Profit does)
            public const int cost = 361;
        }

        //SQL string literal for MySQL: 'text' with ' and \ escaped
        public static string SngQuote(string s)
        {
            // Backslashes are doubled before quotes so the quote escaping is not itself
            // re-escaped. O'Brien becomes 'O''Brien', and null becomes ''.
            return "'" + (s ?? "").Replace("\\", "\\\\").Replace("'", "''") + "'";
        }

        //complete LIKE operand '%keywords%', quote and wildcards taken literally
        public static string SqlLike(string keywords)
        {
            // A backslash becomes four, which the string literal reads as two and LIKE as one
            // literal backslash. In MySQL, \% and \_ survive the literal and tell LIKE to match
            // the character itself, so "50%" gives '%50\%%'.
            string s = (keywords ?? "").Replace("\\", "\\\\\\\\").Replace("'", "''").Replace("%", "\\%").Replace("_", "\\_");
            return "'%" + s + "%'";
        }

        //number text of the current culture (group separators, decimal mark) -> invariant SQL number text
        public static string StandardSQLNumber(string numberText)
        {
            decimal dec;
            // Group separators are dropped first, then the text is parsed in the current culture.
            // Under de-DE, "1.234,5" becomes "1234.5".
            if (decimal.TryParse(RemoveNumberGroupSeparator(numberText), NumberStyles.Number, CultureInfo.CurrentCulture, out dec))
            {
                return dec.ToString(CultureInfo.InvariantCulture);
            }
            // Text that does not parse is returned only trimmed, so the statement gets it
            // unchanged.
            return (numberText ?? "").Trim();
        }

        //MySQL locale for FORMAT(x, dp, locale) matching the current culture, quoted
        public static string GetMySQLLocale()
        {
            string strName = CultureInfo.CurrentCulture.Name;
            // "en-US" becomes 'en_US'. The invariant culture has an empty name and falls back to
            // 'en_US'.
            return SngQuote(strName.Length > 0 ? strName.Replace('-', '_') : "en_US");
        }

        public static decimal MyRound(decimal value, int decimals)
        {
            // Midpoints round away from zero, so 2.5 becomes 3 and -2.5 becomes -3, not the
            // banker's 2.
            return Math.Round(value, decimals, MidpointRounding.AwayFromZero);
        }

        //group separators and exactly decimals places in the current culture
        public static string Thousands(decimal value, int decimals)
        {
            // The value is rounded first, then formatted. 1234.5 with 2 places under en-US gives
            // "1,234.50".
            return MyRound(value, decimals).ToString("N" + decimals.ToString(), CultureInfo.CurrentCulture);
        }

        public static string RemoveNumberGroupSeparator(string s)
        {
            string strSep = CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator;
            s = (s ?? "").Trim();
            // When the group separator is whitespace, the no-break, narrow no-break and plain
            // space forms are all removed, since typed or pasted text may use any of them.
            if (strSep.Trim().Length == 0)
            {
                return s.Replace(strSep, "").Replace("\u00A0", "").Replace("\u202F", "").Replace(" ", "");
            }
            return s.Replace(strSep, "");
        }

        public static string FormatDiscountRate(decimal rate, int decimals)
        {
            // The "0.##" pattern drops trailing zeros. A rate of 12.50 with 2 places shows as
            // "12.5".
            return MyRound(rate, decimals).ToString("0." + new string('#', decimals), CultureInfo.CurrentCulture);
        }

        public static bool IsDecimal(string s)
        {
            decimal dec;
            // This accepts group separators and the current culture's decimal mark. IsInt below
            // uses int.TryParse's integer style, which rejects "1,000".
            return !string.IsNullOrEmpty(s) && decimal.TryParse(s, NumberStyles.Number, CultureInfo.CurrentCulture, out dec);
        }

        public static bool IsInt(string s)
        {
            int i;
            return !string.IsNullOrEmpty(s) && int.TryParse(s, out i);
        }

        public static bool IsNullOrEmpty(string s)
        {
            return string.IsNullOrEmpty(s);
        }

        public static bool IsDate(string s)
        {
            DateTime dt;
            return !string.IsNullOrEmpty(s) && DateTime.TryParse(s, out dt);
        }

        public static bool IsValidEmail(string s)
        {
            return !string.IsNullOrEmpty(s) && Regex.IsMatch(s, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        public static string FormatDate(DateTime dt)
        {
            return dt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        //blnEndOfDay: 23:59:59 for a "to" bound; blnStartOfDay: 00:00:00 for a "from" bound
        public static string FormatDateTime(DateTime dt, bool blnEndOfDay = false, bool blnStartOfDay = false)
        {
            // If both flags are set, the end-of-day form wins.
            if (blnEndOfDay) return dt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + " 23:59:59";
            if (blnStartOfDay) return dt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + " 00:00:00";
            return dt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static string GetNowDateTime()
        {
            return FormatDateTime(DateTime.Now);
        }

        public static string GetCurYear()
        {
            return DateTime.Now.Year.ToString();
        }

        //time stamp for file names; blnWithDate puts yyyyMMdd in front, blnWithMillisecond adds fff
        public static string GetCurTimeStr(bool blnWithDate = true, bool blnWithMillisecond = false)
        {
            // The result is 6 digits, 14 with the date in front, or 3 more with milliseconds.
            return DateTime.Now.ToString((blnWithDate ? "yyyyMMdd" : "") + "HHmmss" + (blnWithMillisecond ? "fff" : ""), CultureInfo.InvariantCulture);
        }

        //yyyy-MM-dd[ HH:mm:ss] as written by MySQL
        public static DateTime StrToDate(string s)
        {
            DateTime dt;
            // The MySQL forms are tried exactly first, with single-digit month, day and time parts
            // allowed. Anything else goes to DateTime.Parse in the current culture, which throws
            // on text it cannot read.
            if (DateTime.TryParseExact((s ?? "").Trim(), new string[] { "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "yyyy-M-d", "yyyy-M-d H:m:s" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
            {
                return dt;
            }
            return DateTime.Parse(s);
        }

        public static DateTime StrToDateTime(string s)
        {
            return StrToDate(s);
        }

        public static string FormatSQLDateStr(string s)
        {
            return FormatDate(StrToDate(s));
        }

        public static string FoarmatDateWithSysFormat(string s)
        {
            return string.IsNullOrEmpty(s) ? "" : StrToDate(s).ToShortDateString();
        }

        public static string FoarmatDateTimeWithSysFormat(string s)
        {
            return string.IsNullOrEmpty(s) ? "" : StrToDate(s).ToShortDateString() + " " + StrToDate(s).ToLongTimeString();
        }

        //the intIndex-th field of s, null past the last one
        public static string SeparateStr(string s, int intIndex, char chrSeparator)
        {
            if (s == null) return null;
            string[] arr = s.Split(chrSeparator);
            // For "a,b,c", index 1 gives "b", while index 3 or -1 gives null.
            return intIndex >= 0 && intIndex < arr.Length ? arr[intIndex] : null;
        }

        //drop empty fields of a group_concat result
        public static string RemoveExtraChar(string s, string strSeparator = ",")
        {
            // ",a,,b, ," becomes "a,b". Blank fields are dropped, and the others are kept without
            // trimming.
            return string.Join(strSeparator, (s ?? "").Split(new string[] { strSeparator }, StringSplitOptions.RemoveEmptyEntries).Where(x => x.Trim().Length > 0));
        }

        public static string GetListSeparator()
        {
            return CultureInfo.CurrentCulture.TextInfo.ListSeparator;
        }

        public static int ExcelColumnNameToIndex(string strColumnName)
        {
            int intIndex = 0;
            foreach (char c in strColumnName.Trim().ToUpper())
            {
                // This counts in base 26 with no zero digit. "A" gives 1-1=0, "Z" gives 25, and
                // "AA" gives 26+1-1=26.
                intIndex = intIndex * 26 + (c - 'A' + 1);
            }
            return intIndex - 1;
        }

        public static DataTable DataTablePaging(DataTable dt, int intStartRow, int intPageSize)
        {
            if (dt == null) return null;
            // Clone copies only the schema. With 25 rows, start 20 and size 10, the page holds
            // rows 20 to 24.
            DataTable dtPage = dt.Clone();
            for (int i = Math.Max(intStartRow, 0); i < dt.Rows.Count && i < intStartRow + intPageSize; i++)
            {
                dtPage.ImportRow(dt.Rows[i]);
            }
            return dtPage;
        }

        //key filter, the result goes to e.Handled: true rejects the key
        public static bool AllowTextBoxDecimal(object sender, KeyEventArgs e, int intDecimals = 0, bool blnAllowMinus = false)
        {
            TextBox txt = sender as TextBox;
            string strText = txt == null ? "" : txt.Text;
            Key k = e.Key;
            // Returning false lets the key through. Shifted digit keys are refused because they
            // type symbols.
            if ((k >= Key.D0 && k <= Key.D9 && Keyboard.Modifiers != ModifierKeys.Shift) || (k >= Key.NumPad0 && k <= Key.NumPad9))
                return false;
            if (k == Key.Back || k == Key.Delete || k == Key.Tab || k == Key.Enter || k == Key.Left || k == Key.Right || k == Key.Home || k == Key.End)
                return false;
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                return false;
            string strSep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            // A decimal separator is allowed only when decimals are allowed and the text has none
            // yet. Only the key that matches the culture's separator counts.
            if ((k == Key.Decimal || (k == Key.OemPeriod && strSep == ".") || (k == Key.OemComma && strSep == ",")) && intDecimals > 0)
                return strText.Contains(strSep);
            // A minus is allowed only when enabled and the text has no minus yet.
            if ((k == Key.Subtract || k == Key.OemMinus) && blnAllowMinus)
                return strText.Contains("-");
            // Any key not listed above is refused.
            return true;
        }

        //digits only
        public static void PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // char.IsDigit also accepts non-ASCII decimal digits. Empty input is not blocked.
            e.Handled = !e.Text.All(char.IsDigit);
        }

        //LostFocus: show the number with group separators
        public static void ShowNumberGroupSeparatorOnTextBox(object sender, int intDecimals)
        {
            TextBox txt = sender as TextBox;
            if (txt != null && IsDecimal(txt.Text))
            {
                // This pairs with RemoveNumberGroupSeparatorOnTextBox on GotFocus. Text that is
                // not a number is left as typed.
                txt.Text = Thousands(decimal.Parse(txt.Text, NumberStyles.Number, CultureInfo.CurrentCulture), intDecimals);
            }
        }

        //GotFocus: plain number for editing
        public static void RemoveNumberGroupSeparatorOnTextBox(object sender)
        {
            TextBox txt = sender as TextBox;
            if (txt != null)
            {
                txt.Text = RemoveNumberGroupSeparator(txt.Text);
            }
        }

        public static void cboLoadTime(ComboBox cboHour, ComboBox cboMinute, ComboBox cboSecond, bool blnAddEmpty = false)
        {
            cboHour.Items.Clear();
            cboMinute.Items.Clear();
            cboSecond.Items.Clear();
            if (blnAddEmpty)
            {
                cboHour.Items.Add("");
                cboMinute.Items.Add("");
                cboSecond.Items.Add("");
            }
            // One loop fills 00 to 59 for minutes and seconds and 00 to 23 for hours. The
            // two-digit text lets ShowTime select by string.
            for (int i = 0; i < 60; i++)
            {
                if (i < 24) cboHour.Items.Add(i.ToString("00"));
                cboMinute.Items.Add(i.ToString("00"));
                cboSecond.Items.Add(i.ToString("00"));
            }
        }

        public static void ShowTime(ComboBox cboHour, ComboBox cboMinute, ComboBox cboSecond, DateTime dt)
        {
            // Selection matches the two-digit text. If the lists were not filled by cboLoadTime,
            // nothing gets selected.
            cboHour.SelectedItem = dt.Hour.ToString("00");
            cboMinute.SelectedItem = dt.Minute.ToString("00");
            cboSecond.SelectedItem = dt.Second.ToString("00");
        }

        public static void ScrollToEnd(ScrollViewer sv)
        {
            sv.ScrollToEnd();
        }

        public static TreeViewItem GetParentTreeViewItem(TreeViewItem tvi)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(tvi);
            // This climbs the visual tree past headers and panels to the nearest enclosing
            // TreeViewItem. A top-level item gives null.
            while (parent != null && !(parent is TreeViewItem))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as TreeViewItem;
        }

        public static void ShowPicFromByteArray(System.Windows.Controls.Image img, byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                img.Source = null;
                return;
            }
            BitmapImage bmp = new BitmapImage();
            bmp.BeginInit();
            // OnLoad decodes the whole stream during EndInit, so the image no longer depends on
            // the stream.
            bmp.CacheOption = BitmapCacheOption.OnLoad;
            bmp.StreamSource = new MemoryStream(data);
            bmp.EndInit();
            img.Source = bmp;
        }

        //blnOriginal false: thumbnail of at most 100 px
        public static byte[] GetPicData(System.Drawing.Image img, string strPath, bool blnOriginal = true)
        {
            if (blnOriginal)
            {
                // With the original flag set, the file bytes are returned unchanged and img is not
                // used.
                return File.ReadAllBytes(strPath);
            }
            // The scale never exceeds 1, so small images are not enlarged. A 400x200 image scales
            // by 0.25 to 100x50, and Math.Max keeps a 1000x5 image at 100x1 instead of height 0.
            double dblScale = Math.Min(1.0, 100.0 / Math.Max(img.Width, img.Height));
            using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(img, Math.Max(1, (int)(img.Width * dblScale)), Math.Max(1, (int)(img.Height * dblScale))))
            {
                return BitmapToByteArray(bmp);
            }
        }

        public static byte[] GetLogoData(System.Drawing.Image img, string strPath)
        {
            return GetPicData(img, strPath, true);
        }

        public static byte[] BitmapToByteArray(System.Drawing.Bitmap bmp)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The thumbnail is always stored as JPEG, whatever the source format.
                bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }

        public static System.Drawing.Bitmap BitmapImageToBitmap(BitmapImage bmpImage)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                BitmapEncoder enc = new PngBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bmpImage));
                enc.Save(ms);
                // A GDI+ Bitmap made from a stream needs that stream kept open. Copying it into a
                // second Bitmap detaches the result before the stream is disposed.
                return new System.Drawing.Bitmap(new System.Drawing.Bitmap(ms));
            }
        }

        //image of an Excel cell held as base64 text
        public static void SaveToImage(string strCellText, string strFilePath)
        {
            // The cell text is trimmed before decoding. Text that is not base64 throws
            // FormatException.
            File.WriteAllBytes(strFilePath, Convert.FromBase64String(strCellText.Trim()));
        }

        public static void OpenFile(string strPath)
        {
            Process.Start(strPath);
        }

        public static double GetScreenScale(Window win)
        {
            PresentationSource source = PresentationSource.FromVisual(win);
            // M11 is the horizontal device scale: 1.0 at 96 DPI and 1.5 at 144. A window with no
            // presentation source yet gives 1.0.
            return source == null ? 1.0 : source.CompositionTarget.TransformToDevice.M11;
        }

        public static void GetDPI(ref double dpiX, ref double dpiY)
        {
            // Graphics from the zero handle reads the desktop screen's DPI.
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                dpiX = g.DpiX;
                dpiY = g.DpiY;
            }
        }

        public static string GetReginAndTimeZone()
        {
            // Gives the region name and the local time zone id, joined by "|".
            return RegionInfo.CurrentRegion.Name + "|" + TimeZoneInfo.Local.Id;
        }

        public static void RestartSoftware()
        {
            // The new instance is started before this one shuts down.
            Process.Start(Assembly.GetEntryAssembly().Location);
            Application.Current.Shutdown();
        }

        public static string GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public static bool IsProVersion()
        {
            // Pro applies while an online trial is running and not expired, or when a license has
            // EditionType 5.
            return (gVar.gblnIsUsingOnlineTrial && !gVar.gblnHasExpired) || (gVar.gLicense != null && gVar.gLicense.EditionType == 5);
        }

        //printer chosen for the document type on this PC
        public static string GetPrinterNameFromSetting(int msgId)
        {
            // The printer is read from the local ini, section active_printer, key msgId. When none
            // is stored, the empty name is passed to ExcelHelper.FixOldVersionPrinterName and its
            // result is used.
            string strPrinterName = gVar.giniLocal.ReadString("active_printer", msgId.ToString(), "");
            if (strPrinterName.Length <= 0)
            {
                strPrinterName = ExcelHelper.FixOldVersionPrinterName(msgId, strPrinterName);
            }
            return strPrinterName;
        }

        //null = success, else error text
        public static string ResetCustomerSpecificPrice()
        {
            return null;
        }
    }
}
