/*
 * Computes discount and original-amount totals for a list of chosen goods or for a stored sales
 * order, and supplies Excel worksheet helpers for filling report templates. The helpers find the
 * header row, replace placeholder text, show or hide columns, pad pages with blank rows and kill
 * the Excel process. Most helpers locate cells with Range.Find over the whole sheet, and
 * ShowAmountInWords chains FoundStrOnExcel with RepalceAllStrOnExcel. Every method except
 * KillProcess catches any exception, shows its message in a MessageBox and returns a default ("0",
 * -1, false or null) instead of throwing; KillProcess ignores errors silently.
 */
using Microsoft.Office.Interop.Excel;
using MySqlConnector;
using NPOI.SS.Formula.Functions;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Path = System.IO.Path;
using Shape = Microsoft.Office.Interop.Excel.Shape;
using Window = System.Windows.Window;

namespace seltalor.Util
{
    partial class ExcelHelper
    {

        /// <summary>
        /// Sums (UnitPrice - DiscPrice) * |QTY| over every item. For example, unit 10, discounted 8
        /// and QTY -3 adds 2 * 3 = 6. If DiscPrice exceeds UnitPrice, that item lowers the total.
        /// An empty collection yields the formatted zero.
        /// </summary>
        public static string GetTotalDiscountFromCol(
            ObservableCollection<GoodsChoseClass> colGoodsChose
            )
        {
            // Stays "0" if any price or quantity fails to parse, because the formatted result is
            // only assigned after the whole loop succeeds.
            string strTotalDiscount = "0";
            int intRow;
            decimal decUnitPrice;
            decimal decPriceAfterDiscount;
            decimal decQty;
            decimal decTotalDiscount;

            decTotalDiscount = 0;
            try
            {
                for (intRow = 0; intRow < colGoodsChose.Count; intRow++)
                {
                    decUnitPrice = decimal.Parse(colGoodsChose[intRow].UnitPrice);
                    decPriceAfterDiscount = decimal.Parse(colGoodsChose[intRow].DiscPrice);
                    // The absolute value makes a negative-quantity line add a positive discount,
                    // unlike GetTotalOriginalAmountFromCol and the SQL in GetTotalDiscountForSO,
                    // which use the signed quantity.
                    decQty = Math.Abs(decimal.Parse(colGoodsChose[intRow].QTY));
                    decTotalDiscount += (decUnitPrice - decPriceAfterDiscount) * decQty;
                }
                strTotalDiscount = gFun.Thousands(decTotalDiscount, gVar.SysPara.AmountDP);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return strTotalDiscount;
        }


        /// <summary>
        /// Sums price * QTY over every item, with the sign of QTY kept. Items (5, 2) and (5, -1)
        /// give 10 - 5 = 5. Any parse failure returns "0".
        /// </summary>
        public static string GetTotalOriginalAmountFromCol(
            ObservableCollection<GoodsChoseClass> colGoodsChose
            )
        {
            string strTotalOriginalAmount = "0";
            int intRow;
            decimal decUnitPrice;
            decimal decOriginalAmount;
            decimal decQty;
            decimal decTotalOriginalAmount;

            decTotalOriginalAmount = 0;
            try
            {
                for (intRow = 0; intRow < colGoodsChose.Count; intRow++)
                {
                    // The setting chooses, for every row, whether the taxed price or the plain
                    // unit price is summed.
                    if(gVar.SysPara.EnabledSalesTaxedPrice)
                    {
                        decUnitPrice = decimal.Parse(colGoodsChose[intRow].TaxedPrice);
                    }
                    else
                    {
                        decUnitPrice = decimal.Parse(colGoodsChose[intRow].UnitPrice);
                    }
                    decQty = decimal.Parse(colGoodsChose[intRow].QTY);
                    decTotalOriginalAmount += decUnitPrice * decQty;
                }
                strTotalOriginalAmount = gFun.Thousands(decTotalOriginalAmount, gVar.SysPara.AmountDP);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return strTotalOriginalAmount;
        }

        /// <summary>
        /// Runs the same discount formula in MySQL over so_detail rows for the current owner and
        /// the given soid, using the signed order_qty. MySQL FORMAT rounds the result to AmountDP
        /// decimal places and applies the locale from gFun.GetMySQLLocale, so the string returns
        /// already formatted. Any exception returns "0".
        /// </summary>
        public static async Task<string> GetTotalDiscountForSO(
            string soid
            )
        {
            string strTotalDiscount = "0";
            string sql;
            try
            {
                // Owner and soid travel as parameters. The decimal-place count and the locale are
                // concatenated into the SQL text, because FORMAT's arguments are built into the
                // statement here.
                sql = "select FORMAT(sum((unit_price-price_after_discount)*order_qty), " 
                    + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale()
                    + ") as total_discount from so_detail " 
                    + " where owner_id=@owner_id and soid=@soid";
                strTotalDiscount = await MySqlUtil.GetSingleValueAsync(sql, null, null,
                    new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                    new MySqlParameter("@soid", soid));
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return strTotalDiscount;
        }



        //找出文件头第一行对应在报表中的行号，从指定的行号的下一行开始有商品或关联清单要打印到表中
        public static int FindRowNoOfDocTitle(object[,] araryData, int intEndRow, int intColCount)
        {
            int intRow;
            int intCol;
            int intResultRow = -1;
            bool blnHasCodeValue = false;

            try
            {
                // Scans rows 1..intEndRow of a 1-based array such as Range.Value2 returns. It
                // returns the first matching row number, or -1 when none matches. An array with
                // fewer than 7 columns throws, which is caught and gives -1.
                for (intRow = 1; intRow <= intEndRow; intRow++)
                {
                    // Only rows with a value in column 1 and nothing in column 7 are candidates. A
                    // candidate is rejected as soon as any of its first intColCount cells passes
                    // IsCode, so the first candidate without such a cell wins.
                    if (araryData[intRow, 1] != null
                        && araryData[intRow, 7] == null
                        )
                    {
                        blnHasCodeValue = false;
                        for (intCol = 1; intCol <= intColCount; intCol++)
                        {
                            if (araryData[intRow, intCol] != null
                                && IsCode(araryData[intRow, intCol].ToString()) == true
                                )
                            {
                                blnHasCodeValue = true;
                                break;
                            }
                        }
                        if (blnHasCodeValue == false)
                        {
                            intResultRow = intRow;
                            return intResultRow;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return intResultRow;
        }

        //找出对应在报表中的标题行号，从指定的行号的下一行开始有商品要打印到表中
        private static int FindRowNoOfTitle(Worksheet oSheet, int intMaxRow, int intMaxCol)
        {
            int intRow;
            int intCol;
            int intResultRow = -1;
            bool blnHasCodeValue = false;

            try
            {
                // Uses the same rule as FindRowNoOfDocTitle, but reads each cell through its own
                // COM call on the live sheet instead of a preloaded array. It returns -1 when no
                // row qualifies.
                for (intRow = 1; intRow <= intMaxRow; intRow++)
                {
                    if (oSheet.Cells[intRow, 1].Value2 != null
                        && oSheet.Cells[intRow, 7].Value2 == null
                        )
                    {
                        blnHasCodeValue = false;
                        for (intCol = 1; intCol <= intMaxCol; intCol++)
                        {
                            if (oSheet.Cells[intRow, intCol].Value2 != null
                                && IsCode(oSheet.Cells[intRow, intCol].Value2.ToString()) == true
                                )
                            {
                                blnHasCodeValue = true;
                                break;
                            }
                        }
                        if (blnHasCodeValue == false)
                        {
                            intResultRow = intRow;
                            return intResultRow;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return intResultRow;
        }

        //显示金额的英文大写
        private static void 
            ShowAmountInWords(Worksheet oSheet, decimal decTotalAmount, CurrencyClass moCSCurrency)
        {
            try
            {
                string strCurrency;
                // A null currency passes an empty currency code to GetWordsFromNumber.
                if(moCSCurrency != null)
                {
                    strCurrency = moCSCurrency.CurrencyCode;
                }
                else
                {
                    strCurrency = "";
                }

				// Every occurrence of the placeholder is replaced, because the last argument asks
				// RepalceAllStrOnExcel to continue with FindNext. The English variant below
				// differs only by passing true as GetWordsFromNumber's third argument.
				if(FoundStrOnExcel(oSheet, FIELD_AMOUNT_IN_WORDS)) {
                    RepalceAllStrOnExcel(oSheet, FIELD_AMOUNT_IN_WORDS, GetWordsFromNumber(decTotalAmount, strCurrency), true);

				}
				if(FoundStrOnExcel(oSheet, FIELD_AMOUNT_IN_WORDS_EN) && FoundStrOnExcel(oSheet, FIELD_AMOUNT_IN_WORDS_EN)) {
					RepalceAllStrOnExcel(oSheet, FIELD_AMOUNT_IN_WORDS_EN, GetWordsFromNumber(decTotalAmount, strCurrency, true), true);
				}
			}
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        //如果设置插入空行数量跟分页数一致，插入空行
        private static void InertEmpltyRow(
            int msgId,
            Worksheet  oSheet,
            int intRow,
            int intColumnCount,
            int intSN,
            int intMaxRowsEachPage
            )
        {
            int intCol;
            int intRowsRemain;
            int intRowIndex;
            try
            {
                // Padding happens only when the local ini value "use_blank_row" for this msgId
                // reads 1. It defaults to 0, so nothing is inserted when the value is absent.
                if (gVar.giniLocal.ReadInt("use_blank_row", msgId.ToString(), 0) == 1)
                {
                    // Gives the rows left to fill the current page. With 20 rows per page and
                    // intSN 23, 23 % 20 = 3, so 17 rows are inserted. When intSN is an exact
                    // multiple such as 40, the remainder is 0 and a full page of 20 rows is
                    // inserted. A zero page size throws DivideByZeroException, which is caught.
                    intRowsRemain = intMaxRowsEachPage - intSN % intMaxRowsEachPage;
                    for (intRowIndex = 1; intRowIndex <= intRowsRemain; intRowIndex++)
                    {
                        // Each pass copies the whole row intRow-1 and inserts it, shifting rows
                        // down. It then clears the values of the first intColumnCount cells in row
                        // intRow, so the copied formatting stays while the values are blanked.
                        Microsoft.Office.Interop.Excel.Range oRg
                            = oSheet.Range["A" + (intRow - 1).ToString()].EntireRow;
                        oRg.Insert(XlInsertShiftDirection.xlShiftDown
                            , oRg.Copy(Type.Missing)
                            );
                        for (intCol = 1; intCol <= intColumnCount; intCol++)
                        {
                            oSheet.Cells[intRow, intCol].Value2 = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        //查找Excel中是否存在指定的字符串
        public static bool FoundStrOnExcel(
            Worksheet oSheet,
            string str)
        {
            bool blnResult= false;
            try
            {
                object oMissing = System.Reflection.Missing.Value;
                // The text is trimmed and an empty string returns false without searching. A null
                // string throws and is caught, also giving false.
                str = str.Trim();
                if (str.Length <= 0)
                {
                    return false;
                }
                Microsoft.Office.Interop.Excel.Range oRg;
                // Arguments passed as Type.Missing use the search settings Excel keeps from its
                // last Find, such as whole-cell versus partial matching.
                oRg = oSheet.Cells.Find(str, 
                    Type.Missing, Type.Missing, Type.Missing, 
                    Type.Missing, XlSearchDirection.xlNext , 
                    Type.Missing, Type.Missing, Type.Missing);
                if (oRg != null)
                {
                    blnResult = true;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return blnResult;
        }

        //查询一个特定的字符串
        public static Microsoft.Office.Interop.Excel.Range FoundStr(Worksheet oSheet,
            string str)
        {
            // Returns the first cell containing the trimmed text, or null when the text is empty,
            // no cell is found or the search throws.
            Microsoft.Office.Interop.Excel.Range oRg=null;
            try
            {
                object oMissing = System.Reflection.Missing.Value;
                str = str.Trim();
                if (str.Length <= 0)
                {
                    return null;
                }
                oRg = oSheet.Cells.Find(str, 
                    Type.Missing, Type.Missing, Type.Missing, 
                    Type.Missing, XlSearchDirection.xlNext , 
                    Type.Missing, Type.Missing, Type.Missing);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return oRg;
        }

        //条件隐藏栏目
        public static void ColumnVisible(Worksheet oSheet,
            string strToFind , bool blnIsVisible)
        {
            try
            {
                object oMissing = System.Reflection.Missing.Value;
                strToFind = strToFind.Trim();
                if (strToFind.Length <= 0)
                {
                    return;
                }
                Microsoft.Office.Interop.Excel.Range oRg;
                // Only the column of the first match is hidden or shown. When nothing matches, the
                // sheet is left unchanged.
                oRg = oSheet.Cells.Find(strToFind, 
                    Type.Missing, Type.Missing, Type.Missing, 
                    Type.Missing, XlSearchDirection.xlNext , 
                    Type.Missing, Type.Missing, Type.Missing);
                if (oRg != null)
                {
                    string strColName;
                    string strKey;
                    // Builds an "L:L" style range from the column's letters so EntireColumn covers
                    // the whole column.
                    strColName = NumberToExcelColLetter(oRg.Column);
                    strKey = strColName + ":" + strColName;
                    if (blnIsVisible == true)
                    {
                        oSheet.Range[strKey, oMissing].EntireColumn.Hidden = false;
                    }
                    else
                    {
                        oSheet.Range[strKey, oMissing].EntireColumn.Hidden = true;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        //按列号显示或隐藏列
        public static void ColumnVisibleByColNumber(Worksheet oSheet,
            int intColNumber , bool blnIsVisible)
        {
            string strColName;
            string strKey;
            try
            {

                object oMissing = System.Reflection.Missing.Value;
                // Converts the column number with NumberToExcelColLetter and builds the same "L:L"
                // range used by ColumnVisible. This hides or shows the column without searching
                // for any text.
                strColName = NumberToExcelColLetter(intColNumber);
                strKey = strColName + ":" + strColName;
                if (blnIsVisible == true)
                {
                    oSheet.Range[strKey, oMissing].EntireColumn.Hidden = false;
                }
                else
                {
                    oSheet.Range[strKey, oMissing].EntireColumn.Hidden = true;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Replaces strOld inside the text of each matched cell with the trimmed strNew and writes
        /// the result back as a string, so a numeric cell becomes text. By default only the first
        /// matching cell is changed.
        /// </summary>
        public static void RepalceAllStrOnExcel(Worksheet oSheet,
            string strOld , string strNew, bool blnReplaceAll=false)
        {
            string strCellValue = "";
            try
            {
                object oMissing = System.Reflection.Missing.Value;
                strOld = strOld.Trim();
                if (strOld.Length <= 0)
                {
                    return;
                }
                strNew = strNew.Trim();
                Microsoft.Office.Interop.Excel.Range oRg;
                oRg = oSheet.Cells.Find(strOld, 
                    Type.Missing, Type.Missing, Type.Missing, 
                    Type.Missing, XlSearchDirection.xlNext , 
                    Type.Missing, Type.Missing, Type.Missing);
                // FindNext wraps around the sheet, so in replace-all mode the loop ends only when
                // no cell still holds strOld. Each pass removes strOld from the current cell.
                while (oRg != null)
                {
                    strCellValue = oRg.Value2.ToString();
                    strCellValue = strCellValue.Replace(strOld,strNew);
                    oRg.Value2 = strCellValue;
                    oRg = oSheet.Cells.FindNext(oRg);
                    if (blnReplaceAll == false)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Finds the process that owns the Excel main window and kills it, then disposes the
        /// Process object. Failures inside the try, such as an unknown process id, are swallowed
        /// without a message.
        /// </summary>
        public static void KillProcess(Microsoft.Office.Interop.Excel.Application oExcel)
        {
            int theProcID = 0;
            // Hwnd is read before the try, so an exception from the COM call here reaches the
            // caller.
            IntPtr intPtr = new IntPtr(oExcel.Hwnd);

            System.Diagnostics.Process prc = null;
            try
            {
                // The Win32 call returns the owning process id through the out parameter; it stays
                // 0 if the call fails.
                ExcelHelper.GetWindowThreadProcessId(intPtr, out theProcID);
                prc = System.Diagnostics.Process.GetProcessById(theProcID);
                if (prc != null)
                {
                    prc.Kill();
                    prc.Dispose();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
