/*
 * Exports stock movement detail and net profit lists to Excel workbooks built from copies of
 * bundled templates, turns money amounts into English or Chinese words, and fills monthly
 * receivable or payable balances into an open worksheet. Both export methods follow the same
 * sequence: ask for a save path, copy the template there, open it through Excel automation,
 * translate the header cells, load all rows into a two-dimensional array and write it to the sheet
 * in one range assignment from row 7, then save and show Excel. On success Excel stays open for
 * the user; on any exception the message is shown and the Excel process is ended. The monthly
 * method runs database queries for each of the twelve months and replaces placeholder text in the
 * sheet with each month's net balance.
 */
using MaterialDesignThemes.Wpf;
using Microsoft.Office.Interop.Excel;
using MySqlConnector;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Application = Microsoft.Office.Interop.Excel.Application;
using Color = System.Drawing.Color;
using DataTable = System.Data.DataTable;
using TextBox = System.Windows.Controls.TextBox;

namespace seltalor.Util
{
    partial class ExcelHelper
    {
        ///////////////////////////////////////
        /// <summary>
        /// Inventory report excel 表格导出
        /// </summary>
        public static bool ExportInventoryReportDetail(
            Inventory.InventoryDetails oUC,
            ObservableCollection<InventoryIOClass> colIO,
            string strGoodsCode,
            string strGoodsName,
            string strModel,
            string strSpec,
            string strConversationRateNote,
            string strCurWarehouse,
            string strDateFrom,
            string strDateTo,
            string strInventory,
            bool blnEnabledDoubleUnits,
            bool blnShowCost,
            bool blnEnabledBatchNo)
        {
            // These are declared before the try so the finally block can release the worksheet
            // and, on failure, end the Excel process even when the exception came part way
            // through.
            Application app = null;
            Workbook w = null;
            Worksheet myWorkSheet = null;
            object o = Type.Missing;
            MySqlDataReader rs = null;

            int i;
            int intRowCount;
            string strFileName;
            string strSaveAs;
            string strSourceFileName = "";
            string strToAndDate;
            double dblV;
            bool blnReturnValue = false;
            try
            {
                strFileName = gFun.ReadTextFromLanguage("10515");
                // A goods code containing '/' is left out of the file name, where the slash would
                // be read as a path separator; the name then carries only the text and the
                // timestamp.
                if (!strGoodsCode.Contains("/"))
                {
                    strFileName += "-" + strGoodsCode;
                }
                strFileName += "-" + gFun.GetCurTimeStr();

                strFileName += ".xlsx";
                strSourceFileName = "inventory_details.xlsx";

                // Slashes in the dates become dashes so the range can also go into the header.
                // With only a start date, "a/b/c" gives "a-b-c"; with both, "a-b-c To d-e-f"; with
                // only an end date, the text begins with " To ".
                strToAndDate = "";
                if (strDateFrom != null)
                {
                    strToAndDate = strDateFrom.Replace('/', '-');
                }

                if (strDateTo != null)
                {
                    strToAndDate += " To " + strDateTo.Replace('/', '-');
                }

                // A null path means no file was chosen, so the method stops before anything is
                // copied or opened; the finally block then finds nothing to release.
                strSaveAs = sysFun.SaveAsExcel(strFileName);
                if (strSaveAs == null)
                {
                    return false;
                }

                // The template is copied over any existing file at the chosen path and all later
                // edits go to that copy, so the bundled template itself is never modified.
                File.Copy(AppDomain.CurrentDomain.BaseDirectory + "Resources\\Template\\" + GetPrintTemplateFolderName(false, 361) + "\\" + strSourceFileName, strSaveAs, true);
                // The progress bar moves through 1, 2 and 5 during setup, 5 to 95 across the rows,
                // and 100 after saving.
                oUC.ShowProgressBar(1);

                /* open excel from a file */
                app = new Application();
                w = app.Workbooks.Open(strSaveAs, Missing.Value
                , Missing.Value, Missing.Value, Missing.Value, Missing.Value
                , Missing.Value, Missing.Value, Missing.Value, Missing.Value
                , Missing.Value, Missing.Value, Missing.Value, Missing.Value
                , Missing.Value);

                // Sheets is 1-based in Excel automation, so index 1 is the first worksheet of the
                // template.
                myWorkSheet = w.Sheets[1];

                // Visibility calls use 1-based sheet column numbers, while the array below uses
                // 0-based indexes, so array index 6 lands in sheet column 7. The expiration date
                // column is shown only when batch numbers are shown and the system parameter also
                // allows expiration dates.
                ColumnVisibleByColNumber(myWorkSheet, 7, blnEnabledBatchNo);
                ColumnVisibleByColNumber(myWorkSheet, 8, blnEnabledBatchNo && gVar.SysPara.EnabledExpirationDate);

                // Cost columns are hidden when cost is not to be shown; the array loop also leaves
                // their cells empty, so hiding and filling follow the same flag.
                ColumnVisibleByColNumber(myWorkSheet, 11, blnShowCost);
                ColumnVisibleByColNumber(myWorkSheet, 13, blnShowCost);
                ColumnVisibleByColNumber(myWorkSheet, 15, blnShowCost);

                // Big-unit columns appear only in double-unit mode; those holding big-unit costs
                // below also require the cost flag.
                ColumnVisibleByColNumber(myWorkSheet, 16, blnEnabledDoubleUnits);
                ColumnVisibleByColNumber(myWorkSheet, 17, blnEnabledDoubleUnits);
                ColumnVisibleByColNumber(myWorkSheet, ExcelHelper.INDEX_WHOLESALE_PRICE_GOODS_IMPORT, blnEnabledDoubleUnits);
                ColumnVisibleByColNumber(myWorkSheet, ExcelHelper.INDEX_CUSTOM_PRICE2_GOODS_IMPORT, blnEnabledDoubleUnits);

                ColumnVisibleByColNumber(myWorkSheet, 18, blnShowCost && blnEnabledDoubleUnits);
                ColumnVisibleByColNumber(myWorkSheet, ExcelHelper.INDEX_CUSTOM_PRICE1_GOODS_IMPORT, blnShowCost && blnEnabledDoubleUnits);
                ColumnVisibleByColNumber(myWorkSheet, ExcelHelper.INDEX_CUSTOM_PRICE3_GOODS_IMPORT, blnShowCost && blnEnabledDoubleUnits);

                oUC.ShowProgressBar(2);

                // Header translation takes the row count and the combined date text built above,
                // and must run before the data rows are written.
                ExcelTranslateClass.TranslateInventoryReportDetail(myWorkSheet, strGoodsCode, strGoodsName,colIO.Count, strModel, strSpec, strCurWarehouse, strToAndDate, strConversationRateNote);
                oUC.ShowProgressBar(5);

                ///////////////////////////////////
                intRowCount = colIO.Count;
                // The array width comes from this constant, and every column index used in the
                // loop must stay below it or the assignment throws and the export fails.
                int intColumnCount = ExcelHelper.INDEX_CUSTOM_PRICE3_GOODS_IMPORT;
                object[,] arrayValue = new Object[intRowCount, intColumnCount];
                // Row 7 is the first data row, so the template is expected to keep its header in
                // rows 1 to 6.
                int intRow = 7;
                int intJ = 0;
                // Cells for disabled features stay null in the array and arrive in the sheet as
                // empty cells.
                for (i = 0; i < colIO.Count; i++)
                {
                    // The first column holds a 1-based sequence number as text, independent of any
                    // field on the row.
                    arrayValue[intJ, 0] = (i + 1).ToString();
                    arrayValue[intJ, 1] = colIO[i].VoucherDate;

                    arrayValue[intJ, 2] = colIO[i].VoucherTypeName;
                    arrayValue[intJ, 3] = colIO[i].VoucherNo;
                    arrayValue[intJ, 4] = colIO[i].CustomerOrSupplier;
                    arrayValue[intJ, 5] = colIO[i].WarehouseName;

                    if (blnEnabledBatchNo)
                    {
                        // The expiration date is written only inside the batch-number branch,
                        // matching the visibility rule for column 8.
                        arrayValue[intJ, 6] = colIO[i].BatchNo;
                        if (gVar.SysPara.EnabledExpirationDate)
                        {
                            arrayValue[intJ, 7] = colIO[i].ExpirationDate;
                        }
                    }

                    // Small-unit name and in, out and balance quantities are always filled; cost
                    // cells sit between them at indexes 10, 12 and 14 so each quantity is followed
                    // by its unit cost.
                    arrayValue[intJ, 8] = colIO[i].SmallUnitName;
                    arrayValue[intJ, 9] = colIO[i].InQtySmallUnit;
                    arrayValue[intJ, 11] = colIO[i].OutQtySmallUnit;
                    arrayValue[intJ, 13] = colIO[i].BalanceSmallUnit;
                    ////////////////////////
                    if (blnShowCost)
                    {
                        // Big-unit costs are nested under both flags, mirroring the columns that
                        // are shown only when cost and double units are both enabled.
                        arrayValue[intJ, 10] = colIO[i].UnitCostStockInSU;
                        arrayValue[intJ, 12] = colIO[i].UnitCostStockOutSU;
                        arrayValue[intJ, 14] = colIO[i].UnitCostBalanceSU;

                        if (blnEnabledDoubleUnits)
                        {
                            arrayValue[intJ, 17] = colIO[i].UnitCostStockInLU;
                            arrayValue[intJ, ExcelHelper.INDEX_WHOLESALE_PRICE_GOODS_IMPORT] = colIO[i].UnitCostStockOutLU;
                            arrayValue[intJ, ExcelHelper.INDEX_CUSTOM_PRICE2_GOODS_IMPORT] = colIO[i].UnitCostBalanceLU;
                        }
                    }

                    if (blnEnabledDoubleUnits)
                    {
                        // Big-unit name and quantities depend only on double-unit mode, so they
                        // are filled even when costs are hidden.
                        arrayValue[intJ, 15] = colIO[i].BigUnitName;
                        arrayValue[intJ, 16] = colIO[i].InQtyBigUnit;
                        arrayValue[intJ, 18] = colIO[i].OutQtyBigUnit;
                        arrayValue[intJ, ExcelHelper.INDEX_CUSTOM_PRICE1_GOODS_IMPORT] = colIO[i].BalanceBigUnit;
                    }

                    intJ++;
                    // Row progress is scaled into the 5 to 95 band: with 4 rows, the first gives 5
                    // + 0.25 × 100 × 0.9 = 27.5 and the last gives 95.
                    dblV = 5 + ((Convert.ToDouble(i + 1) / Convert.ToDouble(intRowCount)) * 100 * 0.9);

                    oUC.ShowProgressBar(dblV);

                }

                // A single range write is used instead of per-cell writes. The range spans rows 7
                // to 7 + n − 1 and columns 1 to the array width; with 3 rows it covers rows 7 to
                // 9.
                myWorkSheet.Range[myWorkSheet.Cells[intRow, 1], myWorkSheet.Cells[intRow + intRowCount - 1, intColumnCount]].Value2 = arrayValue;
                //////////////// finish
                SelectFirstCell(myWorkSheet, 1);

                // The workbook is saved in place at the chosen path before Excel is made visible,
                // so the file on disk already holds the full data when the user sees it.
                w.Save();
                oUC.ShowProgressBar(100);
                // Excel is left running and visible on success; only the worksheet reference is
                // released in the finally block.
                app.Visible = true;

                blnReturnValue = true;
            }
            catch (Exception ex)
            {
                // Returning false from the catch still runs the finally block, and since the
                // success flag was never set, the Excel process is ended there.
                MessageBox.Show(ex.Message);

                return false;
            }
            finally
            {
                if (rs != null)
                {
                    if (!rs.IsClosed)
                    {
                        rs.Close();
                    }
                    rs = null;
                }

                /* 释放COM资源，关闭Excel进程 */
                if (myWorkSheet != null)
                {
                    // Releasing the worksheet's COM reference drops the hold this method has on
                    // it; the application and workbook are not released here.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(myWorkSheet);
                    myWorkSheet = null;
                }

                // Only a failed export ends Excel, so a workbook that opened successfully is never
                // closed under the user.
                if (blnReturnValue == false)
                {
                    if (app != null)
                    {
                        KillProcess(app);
                    }
                }


            }

            return blnReturnValue;
        }

        /// <summary>
        /// excel 导出 net profit
        /// </summary>
        public static bool ExportNetProfit(
           ObservableCollection<NetProfitClass> colNetProfit,
           string strDateFrom,
           string strDateTo,
           string strTotalNetProfit)
        {
            Application app = null;
            Workbook w = null;
            Worksheet myWorkSheet = null;
            object o = Type.Missing;

            int intI;
            int intRow;
            int intRowCount;
            int intColumnCount;

            string strSaveAs;
            string strToAndDate = "";
            bool blnReturnValue = false;
            try
            {
                // Unlike the detail export, the date range is appended to the file name with no
                // separator and no timestamp, so a repeat export over the same range suggests the
                // same name.
                string strFileName = gFun.ReadTextFromLanguage("20719");

                if (strDateFrom != null)
                {
                    strToAndDate = strDateFrom.Replace('/', '-');
                }

                if (strDateTo != null)
                {
                    strToAndDate += " To " + strDateTo.Replace('/', '-');
                }

                strFileName += strToAndDate + ".xlsx";
                strSaveAs = sysFun.SaveAsExcel(strFileName);
                if (strSaveAs == null)
                {
                    return false;
                }

                // The wait cursor is set only after a path has been chosen and is reset in the
                // finally block on every later exit, including failure.
                Mouse.OverrideCursor = Cursors.Wait;

                // The net profit template is copied over any existing file at the chosen path, the
                // same way as the detail export.
                File.Copy(AppDomain.CurrentDomain.BaseDirectory + "Resources\\Template\\" + GetPrintTemplateFolderName(false, 280) + "\\net_profit.xlsx", strSaveAs, true);

                /* open excel from a file */
                app = new Application();
                w = app.Workbooks.Open(strSaveAs, Missing.Value
                , Missing.Value, Missing.Value, Missing.Value, Missing.Value
                , Missing.Value, Missing.Value, Missing.Value, Missing.Value
                , Missing.Value, Missing.Value, Missing.Value, Missing.Value
                , Missing.Value);

                myWorkSheet = w.Sheets[1];

                intRow = 7;
                // The header is translated with the combined date text before the rows are written
                // from row 7.
                ExcelTranslateClass.TranslateNetProfit(myWorkSheet, strToAndDate);

                ///////////////////////////////////
                intRowCount = colNetProfit.Count;
                // Three columns per row: sequence value, description and amount, copied as they
                // are from each item.
                intColumnCount = 3;
                object[,] arrayValue = new Object[intRowCount, intColumnCount];
                for (intI = 0; intI < colNetProfit.Count; intI++)
                {
                    arrayValue[intI, 0] = colNetProfit[intI].SN;
                    arrayValue[intI, 1] = colNetProfit[intI].Desc;
                    arrayValue[intI, 2] = colNetProfit[intI].Amount;

                }

                // With 5 items the range covers rows 7 to 11, columns 1 to 3.
                myWorkSheet.Range[myWorkSheet.Cells[intRow, 1], myWorkSheet.Cells[intRow + intRowCount - 1, intColumnCount]].Value2 = arrayValue;
                /////////////////////////////////////////////
                int intRowNetProfit = intRow + intRowCount;

                SetRowBold(myWorkSheet, intRowNetProfit, true);
                // The total row gets a translated label in column 2 and the amount text passed in
                // by the caller in column 3, so this method does not compute the total itself.
                myWorkSheet.Cells[intRowNetProfit, 2].Value2 = gFun.ReadTextFromLanguage("10609");
                myWorkSheet.Cells[intRowNetProfit, 3].Value2 = strTotalNetProfit;

                SelectFirstCell(myWorkSheet, 1);

                w.Save();
                app.Visible = true;
                blnReturnValue = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);

                return false;
            }
            finally
            {
                /* 释放COM资源，关闭Excel进程 */
                if (myWorkSheet != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(myWorkSheet);
                    myWorkSheet = null;
                }
                if (blnReturnValue == false)
                {
                    if (app != null)
                    {
                        KillProcess(app);
                    }
                }

                Mouse.OverrideCursor = null;
            }

            return blnReturnValue;
        }

        /// <summary>
        /// convert number (float) to words , used for (money only)
        /// </summary>
        public static string GetWordsFromNumber(decimal decAmount, string strCurrencyCode,bool blnSpecifyEnglish=false)
        {
            string strWords = null;
            bool blnEnableInternationalCurrency;

            try
            {
                // A null currency code is treated as empty, so the later calls to ToUpper and
                // Length cannot throw on it.
                if (strCurrencyCode == null)
                {
                    strCurrencyCode = "";
                }

                // The caller can force English words, which skips every language and currency
                // check.
                if (blnSpecifyEnglish)
                {
                    strWords = NumberToWords.ConvertToEnglishWords(decAmount);
                    return strWords;
                }

                // Without the international build, words are always Chinese in the current
                // language. With it, the currency code is upper-cased so "cny" matches "CNY".
                if (gVar.gblnIsInstalledInternationalSW == true)
                {
                    strCurrencyCode = strCurrencyCode.ToUpper();

                    switch (gVar.gintCurLanguageID)
                    {
                        // In Simplified Chinese, Chinese words are kept for CNY, RMB or an empty
                        // code, and any other code switches to English.
                        case 0: //简体中文
                            if (strCurrencyCode.Length > 0)
                            {
                                if (!(strCurrencyCode.Equals("CNY") || strCurrencyCode.Equals("RMB")))
                                {
                                    blnEnableInternationalCurrency = true;
                                }
                                else
                                {
                                    blnEnableInternationalCurrency = false;
                                }
                            }
                            else
                            {
                                blnEnableInternationalCurrency = false;
                            }
                            break;

                        // In Traditional Chinese and Cantonese, Chinese words are kept for HKD,
                        // HK, MOP, TWD or an empty code, and any other code switches to English.
                        case 1: //繁体中文
                        case 14: //粤语
                            if (strCurrencyCode.Length > 0)
                            {
                                if (!(strCurrencyCode.Equals("HKD")
                                    || strCurrencyCode.Equals("HK")
                                    || strCurrencyCode.Equals("MOP")
                                    || strCurrencyCode.Equals("TWD")))
                                {
                                    blnEnableInternationalCurrency = true;
                                }
                                else
                                {
                                    blnEnableInternationalCurrency = false;
                                }
                            }
                            else
                            {
                                blnEnableInternationalCurrency = false;
                            }
                            break;

                        // Every other interface language uses English words whatever the currency.
                        default:
                            blnEnableInternationalCurrency = true;
                            break;
                    }
                }
                else
                {
                    blnEnableInternationalCurrency = false;
                }

                if (blnEnableInternationalCurrency)
                {
                    strWords = NumberToWords.ConvertToEnglishWords(decAmount);
                }
                else
                {
                    // The Chinese converter also receives the language ID, so the same amount can
                    // be worded differently for each Chinese language.
                    strWords = NumberToWords.ConvertToChineseWords(decAmount, gVar.gintCurLanguageID);
                }



            }
            catch (Exception ex)
            {
                // If either converter throws, the message is shown and null is returned, so
                // callers must handle a null result.
                MessageBox.Show(ex.Message);
            }
            return strWords;
        }

        /// <summary>
        /// This method is async void, so callers cannot await it or catch its errors; errors are
        /// shown in a message box instead. It writes into the sheet it is given, and nothing here
        /// saves the workbook.
        /// </summary>
        public static async void SetMonthlyArAP(Worksheet oSheet, string CSID, string strSatementDateFrom, bool blnIsCustomer)
        {
            bool blnNeverBiz = false;
            string strTotalDebit = null;
            string strYearOfStatement = null;

            string strMinDateOfBiz = null;
            try
            {
                //判断是否存在该Field
                if (blnIsCustomer == true)
                {
                    // The January placeholder is used as a marker: a template without it is left
                    // untouched, and the other month placeholders are not checked.
                    if (FoundStrOnExcel(oSheet, ExcelHelper.FIELD_AR_OF_JAN) == false)
                    {
                        return;
                    }
                }
                else
                {
                    if (FoundStrOnExcel(oSheet, ExcelHelper.FIELD_AP_OF_JAN) == false)
                    {
                        return;
                    }
                }

                string strSql;
                string strTemp;
                string strNetBalance;
                decimal decAmount;
                decimal decNetBalance;

                // Only the year of the statement start date is used; all twelve months of that
                // year are filled whatever the start month.
                System.DateTime funDateTime = gFun.StrToDate(strSatementDateFrom);
                //当前年度
                strYearOfStatement = string.Format("{0:D4}", funDateTime.Year);

                //替换当前年度
                RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_YEAR, strYearOfStatement, true);

                //获取生意起始日期,月度对账不可以早于生意才是日期
                //ps_frmMonthlyBilling
                strSql = "select DATE_FORMAT(min(voucher_date),'%Y-%m-%d') from money_io where is_valid=1"
                    + " and customer_supplier_id=@cs_id"
                    + " and owner_id=@owner_id";
                // The earliest valid voucher date for this customer or supplier marks when
                // business started. An empty result sets the never-traded flag and falls back to a
                // far-past date as the lower bound.
                strMinDateOfBiz = await MySqlUtil.GetSingleValueAsync(strSql, null, null, new MySqlParameter("@cs_id", CSID), new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                System.DateTime dateMinDateOfBiz;
                if (strMinDateOfBiz == null || strMinDateOfBiz.Length <= 0)
                {
                    blnNeverBiz = true;
                    dateMinDateOfBiz = gFun.StrToDate("1900-01-01");
                }
                else
                {
                    blnNeverBiz = false;
                    dateMinDateOfBiz = gFun.StrToDate(strMinDateOfBiz);
                }

                //获取最早会计期间 如果会计期间早于生意开始日期，以会计期间为准
                /////////////////////////////////////
                strSql = "select  DATE_FORMAT(min(account_period),'%Y-%m-%d') from ";
                if (blnIsCustomer == true)
                {
                    strSql += " receipt where customer_id=@cs_id";
                }
                else
                {
                    strSql += " payment_bill where supplier_id=@cs_id";
                }

                strSql += " and owner_id=@owner_id";

                // The earliest account period from receipts (customers) or payment bills
                // (suppliers) can move the start date earlier. Its presence alone also clears the
                // never-traded flag, since payments may exist without vouchers.
                strTemp = await MySqlUtil.GetSingleValueAsync(strSql, null, null, new MySqlParameter("@cs_id", CSID), new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                if (strTemp != null && strTemp.Length > 0)
                {
                    if (strMinDateOfBiz != null && strMinDateOfBiz.Length > 0)
                    {
                        if (gFun.StrToDate(strTemp) < gFun.StrToDate(strMinDateOfBiz))
                        {
                            strMinDateOfBiz = strTemp;
                            dateMinDateOfBiz = gFun.StrToDate(strMinDateOfBiz);

                        }
                    }
                    else
                    {
                        blnNeverBiz = false;
                        strMinDateOfBiz = strTemp;
                        dateMinDateOfBiz = gFun.StrToDate(strMinDateOfBiz);
                    }
                }
                /////////////////////////////////////
                string strMonthBegin;
                string strMonthEnd;
                ////////////////////////////////////
                for (int intI = 1; intI <= 12; intI++)
                {
                    // When there has been no business at all, every month placeholder is replaced
                    // with "-" and no totals are queried.
                    if (blnNeverBiz)
                    {
                        RepalceAllStrOnExcel(oSheet, GetFieldNameOfArApMonthly(intI, blnIsCustomer), "-", false);
                    }
                    else
                    {
                        // Each month is the half-open range from the first of the month to the
                        // first of the next; December rolls into January of the next year, so for
                        // year Y month 12 the range ends at (Y+1)-01-01.
                        strMonthBegin = strYearOfStatement + "-" + string.Format("{0:D2}", intI) + "-01";
                        if (intI < 12)
                        {
                            strMonthEnd = strYearOfStatement + "-" + string.Format("{0:D2}", (intI + 1)) + "-01";
                        }
                        else
                        {
                            strMonthEnd = (int.Parse(strYearOfStatement) + 1).ToString() + "-01-01";

                        }
                        // A month is skipped with "-" when its last day is still before the start
                        // of business. If business began on the 10th of March, January and
                        // February show "-" and March is calculated.
                        if (gFun.StrToDate(strMonthEnd).AddDays(-1) < dateMinDateOfBiz)
                        {
                            RepalceAllStrOnExcel(oSheet, GetFieldNameOfArApMonthly(intI, blnIsCustomer), "-", false);
                        }
                        else
                        {
                            //获取当前会计对账月度总账务
                            /////////////
                            strSql = "select sum(due_added) as total from money_io where is_valid=1"
                                + " and customer_supplier_id=@cs_id"
                                + " and voucher_date>=" + gFun.SngQuote(strMonthBegin)
                                + " and voucher_date<" + gFun.SngQuote(strMonthEnd);

                            /////////////
                            if (blnIsCustomer == true)
                            {
                                //销售
                                strSql = strSql + " and voucher_type_id in (3,4,23)";
                            }
                            else //供应 对账单（各客户别按月统计汇总表）上年度结转
                            {
                                //结转+采购
                                strSql = strSql + " and voucher_type_id in (12,13,16,22)";
                            }

                            // Debit is the sum of due_added by voucher date over a fixed set of
                            // voucher types for customers or suppliers, rounded to the amount
                            // decimals; no rows gives 0.
                            strTotalDebit = await MySqlUtil.GetSingleValueAsync(strSql, null, null, new MySqlParameter("@cs_id", CSID));
                            if (strTotalDebit == null || strTotalDebit.Length <= 0)
                            {
                                decAmount = 0;
                            }
                            else
                            {
                                decAmount = gFun.MyRound(decimal.Parse(strTotalDebit), gVar.SysPara.AmountDP);
                            }
                            ////////////////////////
                            //获取当前会计对账月度总回款
                            if (blnIsCustomer == true)
                            {
                                //(收款)汇总月度客户总账款
                                strSql = "select sum(abs(money_io.paid)) as total_paid from money_io inner join receipt"
                                    + " on receipt.receipt_id=money_io.voucher_id "
                                    + " where money_io.is_valid=1 and money_io.customer_supplier_id=@cs_id"
                                    + " and YEAR(receipt.account_period)=" + strYearOfStatement
                                    + " and MONTH(receipt.account_period)=" + intI
                                    + " and money_io.voucher_type_id =20";
                            }
                            else
                            {

                                //(付款)汇总月度供应商总账款
                                //肯定是付款登记过的，否则这里统计不上来

                                strSql = "select sum(abs(money_io.paid)) as total_paid from money_io inner join payment_bill"
                                        + " on payment_bill.payment_id=money_io.voucher_id "
                                        + " where money_io.is_valid=1 and money_io.customer_supplier_id=@cs_id"
                                        + " and YEAR(payment_bill.account_period)=" + strYearOfStatement
                                        + " and MONTH(payment_bill.account_period)=" + intI
                                        + " and money_io.voucher_type_id =21";
                            }
                            ///////////
                            strTemp = await MySqlUtil.GetSingleValueAsync(strSql, null, null, new MySqlParameter("@cs_id", CSID));
                            if (strTemp == null || strTemp.Length <= 0)
                            {
                                decNetBalance = 0;
                            }
                            else
                            {
                                decNetBalance = gFun.MyRound(decimal.Parse(strTemp), gVar.SysPara.AmountDP);
                            }

                            ////////////////////////
                            decAmount = decAmount - decNetBalance;
                            /////////////
                            if (decAmount != 0)
                            {
                                strNetBalance = gFun.Thousands(decAmount, gVar.SysPara.AmountDP);
                            }
                            else
                            {
                                if (strTotalDebit == null || strTotalDebit.Length <= 0)
                                {
                                    if (strTemp == null || strTemp.Length <= 0)
                                    {
                                        strNetBalance = "-";
                                    }
                                    else
                                    {
                                        strNetBalance = gFun.Thousands(decAmount, gVar.SysPara.AmountDP);
                                    }
                                }
                                else
                                {
                                    strNetBalance = gFun.Thousands(decAmount, gVar.SysPara.AmountDP);
                                }
                            }
                            RepalceAllStrOnExcel(oSheet, GetFieldNameOfArApMonthly(intI, blnIsCustomer), strNetBalance, false);
                        }

                    }
                }

            }
            catch (Exception ex)
            {

                // Any error in a query, date parse or sheet update stops the remaining months and
                // is reported in a message box, so months already replaced stay filled.
                MessageBox.Show(ex.Message);

            }
        }

    }
}
