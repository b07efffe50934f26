/*
 * Writes a table of gross-profit rows into an Excel workbook through COM interop, starting from a
 * template copied to the path the user picks. ExportGrossProfit sets column visibility from system
 * settings, fills a zero-based object array row by row from named DataTable columns, and writes
 * that array into the sheet in one range assignment. It then adds a bold totals row from the
 * caller's pre-formatted strings. The caller's control gets progress updates of 3, then 5, then up
 * to 95 across the rows, then 100. On success the workbook is saved and Excel is left visible; on
 * an exception the message is shown and the Excel process is ended.
 */
using System;
using System.Data;
using System.IO;
using System.Windows;
using System.Printing;
using Microsoft.Office.Interop.Excel;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using MySqlConnector;
using System.Windows.Input;
using seltalor.Finance;

namespace seltalor.Util
{
    partial class ExcelHelper
    {
        #region Excel导出方法

        /// <summary>
        /// Returns true only when the workbook was written, saved and made visible, and false when
        /// no save path is chosen or any step throws. The total strings are written exactly as
        /// given, and blnShowDetail decides whether the per-item columns are filled or hidden.
        /// </summary>
        public static bool ExportGrossProfit(GrossProfit oUC, System.Data.DataTable dataTable,
        string strTotalDoc, string strTotalRows, string strDateFrom, string strDateTo,
        string strTotalSalesRevenue, string strTotalCost, string strTotalGrossProfit,
        string strTotalGrossProfitRate, string strTotalTax, string strTotalShipping,
        string strTotalOtherFees, string strGrandTotalAfterDisc, string strTotalPaid,
        bool blnShowDetail)
        {
            Microsoft.Office.Interop.Excel.Application excelApplication = null;
            Microsoft.Office.Interop.Excel.Workbook workBook = null;
            Microsoft.Office.Interop.Excel.Worksheet workSheet = null;

            bool ret = false;

            string strPath;

            // These are reused: i is the data row index in the loop and later the totals row
            // number, and j holds the column of the totals label.
            int i, j;

            string strSales_Order_List_Sheet_1 = "";
            string strDateRange = "";

            bool blnIsPriCurrency;
            string strTemp = "", strMasterSymbol;

            try
            {
                strSales_Order_List_Sheet_1 = gFun.ReadTextFromLanguage("20430");
                // The date range text becomes part of the suggested file name, after the localized
                // sheet title.
                strDateRange = GetDateRange(strDateFrom, strDateTo);

                strPath = sysFun.SaveAsExcel(strSales_Order_List_Sheet_1 + strDateRange + ".xlsx", null);
                // A null path means no file was chosen. Returning here happens before the cursor
                // or progress bar is changed, so the finally block only resets the cursor.
                if (strPath == null) return false;

                //设置等待光标
                Mouse.OverrideCursor = Cursors.Wait;

                //显示进度条
                oUC.SetProgressBarVisible(true);

                //创建一个新的工作簿
                File.Copy(AppDomain.CurrentDomain.BaseDirectory.ToString() + "Resources\\Template\\"
                + GetPrintTemplateFolderName(false, 281) + "\\gross_profit.xlsx"
                , strPath, true);

                // Excel opens the template copy at strPath, which has overwritten any file already
                // there. The template's formatting, header rows and column layout therefore carry
                // into the output.
                excelApplication = new Microsoft.Office.Interop.Excel.Application();
                workBook = excelApplication.Workbooks.Open(strPath);
                // Sheets is a one-based COM collection, so index 1 is the template's first sheet.
                workSheet = workBook.Sheets[1];

                // Data starts at worksheet row 7, and row 6 (g_intStartRow - 1) is the header row
                // where the goods UDF names are written.
                int g_intStartRow = 7;

                //隐藏相关列
                ColumnVisibleByColNumber(workSheet, 11, gVar.SysPara.EnabledAdjustment);
                // These calls take one-based worksheet column numbers, and the flag decides each
                // column's visibility. For example, column 16 holds the tax that the loop stores
                // at array index 15.
                ColumnVisibleByColNumber(workSheet, 16, gVar.SysPara.EnabledSalesTax);
                ColumnVisibleByColNumber(workSheet, 17, gVar.SysPara.EnabledShippingInSales);
                ColumnVisibleByColNumber(workSheet, 9, gVar.SysPara.EnableMCurrencySales);

                if (blnShowDetail)
                {
                    SetVisibleGridForItemBaseInfo(workSheet
                    , INDEX_CUSTOM_PRICE5_GOODS_IMPORT
                    , INDEX_LIMIT_PRICE_GOODS_IMPORT
                    , INDEX_WHOLESALE_PRICE_LU_GOODS_IMPORT
                    , INDEX_CUSTOM_PRICE1_LU_GOODS_IMPORT);

                    ColumnVisibleByColNumber(workSheet, INDEX_CUSTOM_PRICE2_LU_GOODS_IMPORT, gVar.SysPara.EnabledGoodsUDF1);
                    ColumnVisibleByColNumber(workSheet, INDEX_CUSTOM_PRICE3_LU_GOODS_IMPORT, gVar.SysPara.EnabledGoodsUDF2);
                    ColumnVisibleByColNumber(workSheet, INDEX_CUSTOM_PRICE4_LU_GOODS_IMPORT, gVar.SysPara.EnabledGoodsUDF3);
                    ColumnVisibleByColNumber(workSheet, INDEX_CUSTOM_PRICE5_LU_GOODS_IMPORT, gVar.SysPara.EnabledGoodsUDF4);
                    ColumnVisibleByColNumber(workSheet, INDEX_LIMIT_PRICE_LU_GOODS_IMPORT, gVar.SysPara.EnabledGoodsUDF5);
                    // Custom header text is written only for UDF slots that are individually
                    // enabled while the overall UDF switch is on. Otherwise the template's header
                    // text remains.
                    if (gVar.SysPara.EnabledGoodsUDF)
                    {
                        if (gVar.SysPara.EnabledGoodsUDF1)
                            workSheet.Cells[g_intStartRow - 1, INDEX_CUSTOM_PRICE2_LU_GOODS_IMPORT].value = gVar.SysPara.GoodsUDFName1;
                        if (gVar.SysPara.EnabledGoodsUDF2)
                            workSheet.Cells[g_intStartRow - 1, INDEX_CUSTOM_PRICE3_LU_GOODS_IMPORT].value = gVar.SysPara.GoodsUDFName2;
                        if (gVar.SysPara.EnabledGoodsUDF3)
                            workSheet.Cells[g_intStartRow - 1, INDEX_CUSTOM_PRICE4_LU_GOODS_IMPORT].value = gVar.SysPara.GoodsUDFName3;
                        if (gVar.SysPara.EnabledGoodsUDF4)
                            workSheet.Cells[g_intStartRow - 1, INDEX_CUSTOM_PRICE5_LU_GOODS_IMPORT].value = gVar.SysPara.GoodsUDFName4;
                        if (gVar.SysPara.EnabledGoodsUDF5)
                            workSheet.Cells[g_intStartRow - 1, INDEX_LIMIT_PRICE_LU_GOODS_IMPORT].value = gVar.SysPara.GoodsUDFName5;
                    }
                    ColumnVisibleByColNumber(workSheet, INDEX_ENABLE_BATCH_NO, gVar.SysPara.EnabledBatchNo);
                }
                else
                {
                    // Without detail, every item column from INDEX_CUSTOM_PRICE3_GOODS_IMPORT
                    // through INDEX_MIN_STOCK_GOODS_IMPORT is hidden. The + 1 turns each
                    // zero-based array index into its one-based worksheet column.
                    for (i = INDEX_CUSTOM_PRICE3_GOODS_IMPORT; i <= INDEX_MIN_STOCK_GOODS_IMPORT; i++)
                    {
                        ColumnVisibleByColNumber(workSheet, i + 1, false);
                    }
                }

                //display progress bar
                oUC.ShowProgressBar(3);

                //导出标题
                ExcelTranslateClass.TranslateGrossProfit(workSheet, strDateRange, strTotalDoc, int.Parse(strTotalRows));

                //display progress bar
                oUC.ShowProgressBar(5);

                // iii is the number of data rows, so it is both the array height and the number of
                // worksheet rows written.
                int iii = dataTable.Rows.Count;

                int ii;
                // ii is the array width and the last worksheet column written. It is 44 with
                // detail, and otherwise covers only the positions before the first item column,
                // where goods_code would go.
                if (blnShowDetail)
                {
                    ii = 44;
                }
                else
                {
                    ii = INDEX_CUSTOM_PRICE3_GOODS_IMPORT;
                }

                // 创建安全数组对象
                object[,] saNames_1 = new object[iii, ii];

                // The whole grid is built in memory and assigned once, which avoids one COM call
                // per cell. Array column n lands in worksheet column n + 1, so revenue at array
                // position 11 lines up with the revenue total written to column 12 later.
                for (i = 0; i < dataTable.Rows.Count; i++)
                {
                    // Rows in the primary currency show a single amount, while other rows also
                    // show the primary-currency figure. int.Parse throws on an empty or
                    // non-numeric currency_id, which aborts the whole export through the catch
                    // block.
                    blnIsPriCurrency = int.Parse(dataTable.Rows[i]["currency_id"].ToString()) == gVar.PrimaryCurrency.CurrencyID;
                    strMasterSymbol = dataTable.Rows[i]["currency_symbol_new"].ToString();
                    strTemp = dataTable.Rows[i]["currency_code_and_symbol"].ToString();

                    saNames_1[i, 0] = dataTable.Rows[i]["sn"].ToString();
                    saNames_1[i, 1] = dataTable.Rows[i]["voucher_date_new"].ToString();
                    saNames_1[i, 2] = dataTable.Rows[i]["doc_type"].ToString();
                    saNames_1[i, 3] = dataTable.Rows[i]["doc_no"].ToString();
                    saNames_1[i, 4] = dataTable.Rows[i]["cs_code"].ToString();
                    saNames_1[i, 5] = dataTable.Rows[i]["customer_name"].ToString();
                    saNames_1[i, 6] = dataTable.Rows[i]["total_qty_new"].ToString();
                    saNames_1[i, 7] = dataTable.Rows[i]["currency_code_new"].ToString();
                    saNames_1[i, 8] = dataTable.Rows[i]["ex_rate_note"].ToString();
                    // Amount and people columns are filled only when is_visible_view_icon is 1;
                    // otherwise those cells stay null and appear empty. The identifying positions
                    // 0 to 8 are filled for every row.
                    if (int.Parse(dataTable.Rows[i]["is_visible_view_icon"].ToString()) == 1)
                    {
                        saNames_1[i, 9] = strMasterSymbol + dataTable.Rows[i]["subtotal_new"].ToString();
                        saNames_1[i, 10] = strMasterSymbol + dataTable.Rows[i]["adjustment_new"].ToString();
                        saNames_1[i, 11] = strMasterSymbol + dataTable.Rows[i]["revenue_cc"].ToString();
                        strTemp = strMasterSymbol + dataTable.Rows[i]["sales_cost_cc"].ToString();
                        // For a foreign-currency row, the primary amount goes on a second line in
                        // parentheses. For example, symbol "€", sales_cost_cc "100.00", primary
                        // symbol "$" and sales_cost_pri "110.00" give "€100.00\n($110.00)".
                        if (!blnIsPriCurrency)
                        {
                            strTemp = strTemp + "\n(" + gVar.PrimaryCurrency.CurrencySymbol + dataTable.Rows[i]["sales_cost_pri"].ToString() + ")";
                        }
                        saNames_1[i, 12] = strTemp;
                        strTemp = strMasterSymbol + dataTable.Rows[i]["gross_profit_cc"].ToString();
                        if (!blnIsPriCurrency)
                        {
                            strTemp = strTemp + "\n(" + gVar.PrimaryCurrency.CurrencySymbol + dataTable.Rows[i]["gross_profit_pri"].ToString() + ")";
                        }
                        saNames_1[i, 13] = strTemp;
                        saNames_1[i, 14] = dataTable.Rows[i]["gross_profit_rate"].ToString();
                        saNames_1[i, INDEX_WHOLESALE_PRICE_GOODS_IMPORT] = strMasterSymbol + dataTable.Rows[i]["total_paid_new"].ToString();

                        // Tax and shipping stay empty when their features are off, which matches
                        // worksheet columns 16 and 17 set by the same settings earlier.
                        if (gVar.SysPara.EnabledSalesTax)
                        {
                            saNames_1[i, 15] = strMasterSymbol + dataTable.Rows[i]["tax_new"].ToString();
                        }
                        if (gVar.SysPara.EnabledShippingInSales)
                        {
                            saNames_1[i, 16] = strMasterSymbol + dataTable.Rows[i]["shipping_new"].ToString();
                        }
                        saNames_1[i, 17] = strMasterSymbol + dataTable.Rows[i]["other_fees_new"].ToString();
                        saNames_1[i, 18] = strMasterSymbol + dataTable.Rows[i]["total_amount_after_disc_new"].ToString();
                        saNames_1[i, INDEX_CUSTOM_PRICE1_GOODS_IMPORT] = dataTable.Rows[i]["sales_name"].ToString();
                        saNames_1[i, INDEX_CUSTOM_PRICE2_GOODS_IMPORT] = dataTable.Rows[i]["created_by_name"].ToString();
                    }
                    // Item fields do not depend on is_visible_view_icon, so in detail mode item
                    // amounts such as unit price and item cost are filled for every row.
                    if (blnShowDetail)
                    {
                        saNames_1[i, INDEX_CUSTOM_PRICE3_GOODS_IMPORT] = dataTable.Rows[i]["goods_code"].ToString();
                        // Barcode, UDF and batch cells stay null when their settings are off,
                        // which leaves blanks in those columns.
                        if (gVar.SysPara.EnabledBarcode)
                        {
                            saNames_1[i, INDEX_CUSTOM_PRICE4_GOODS_IMPORT] = dataTable.Rows[i]["barcode"].ToString();
                        }

                        saNames_1[i, INDEX_CUSTOM_PRICE5_GOODS_IMPORT] = dataTable.Rows[i]["brand_name"].ToString();
                        saNames_1[i, INDEX_LIMIT_PRICE_GOODS_IMPORT] = dataTable.Rows[i]["goods_name"].ToString();
                        saNames_1[i, INDEX_RETAIL_PRICE_LU_GOODS_IMPORT] = dataTable.Rows[i]["model"].ToString();
                        saNames_1[i, INDEX_WHOLESALE_PRICE_LU_GOODS_IMPORT] = dataTable.Rows[i]["spec"].ToString();
                        if (gVar.SysPara.EnabledGoodsUDF)
                        {
                            if (gVar.SysPara.EnabledGoodsUDF1)
                            {
                                saNames_1[i, INDEX_CUSTOM_PRICE1_LU_GOODS_IMPORT] = dataTable.Rows[i]["goods_udf1"].ToString();
                            }
                            if (gVar.SysPara.EnabledGoodsUDF2)
                            {
                                saNames_1[i, INDEX_CUSTOM_PRICE2_LU_GOODS_IMPORT] = dataTable.Rows[i]["goods_udf2"].ToString();
                            }
                            if (gVar.SysPara.EnabledGoodsUDF3)
                            {
                                saNames_1[i, INDEX_CUSTOM_PRICE3_LU_GOODS_IMPORT] = dataTable.Rows[i]["goods_udf3"].ToString();
                            }
                            if (gVar.SysPara.EnabledGoodsUDF4)
                            {
                                saNames_1[i, INDEX_CUSTOM_PRICE4_LU_GOODS_IMPORT] = dataTable.Rows[i]["goods_udf4"].ToString();
                            }
                            if (gVar.SysPara.EnabledGoodsUDF5)
                            {
                                saNames_1[i, INDEX_CUSTOM_PRICE5_LU_GOODS_IMPORT] = dataTable.Rows[i]["goods_udf5"].ToString();
                            }
                        }

                        saNames_1[i, INDEX_LIMIT_PRICE_LU_GOODS_IMPORT] = dataTable.Rows[i]["warehouse_name"].ToString();
                        if (gVar.SysPara.EnabledBatchNo)
                        {
                            saNames_1[i, INDEX_REMARK_GOODS_IMPORT] = dataTable.Rows[i]["batch_no"].ToString();
                        }
                        saNames_1[i, INDEX_ENABLE_BATCH_NO] = dataTable.Rows[i]["unit_name"].ToString();
                        saNames_1[i, INDEX_UDF1_GOODS_IMPORT] = dataTable.Rows[i]["qty_new"].ToString();
                        saNames_1[i, INDEX_UDF2_GOODS_IMPORT] = strMasterSymbol + dataTable.Rows[i]["unit_price_new"].ToString();
                        saNames_1[i, INDEX_UDF3_GOODS_IMPORT] = strMasterSymbol + dataTable.Rows[i]["amount_new"].ToString();
                        strTemp = strMasterSymbol + dataTable.Rows[i]["avg_unit_cost_cc"].ToString();
                        if (!blnIsPriCurrency)
                        {
                            strTemp = strTemp + "\n(" + gVar.PrimaryCurrency.CurrencySymbol + dataTable.Rows[i]["avg_unit_cost_pri"].ToString() + ")";
                        }
                        saNames_1[i, INDEX_UDF4_GOODS_IMPORT] = strTemp;
                        saNames_1[i, 40] = strMasterSymbol + dataTable.Rows[i]["item_cost_cc"].ToString();
                        saNames_1[i, INDEX_ITEM_DETAIL_GOODS_IMPORT] = strMasterSymbol + dataTable.Rows[i]["item_gross_profit_cc"].ToString();
                        saNames_1[i, INDEX_TRACK_INVENTORY_GOODS_IMPORT] = dataTable.Rows[i]["item_gross_profit_rate"].ToString();
                        saNames_1[i, INDEX_MIN_STOCK_GOODS_IMPORT] = dataTable.Rows[i]["remark"].ToString();

                    }

                    //display progress bar
                    double d = 5 + Convert.ToDouble(i + 1) / Convert.ToDouble(dataTable.Rows.Count) * 100 * 0.9;
                    // The rows move the bar from 5 to 95. With 200 rows, i = 99 gives 5 + 100 /
                    // 200 * 100 * 0.9 = 50, and the last row gives 95.
                    oUC.ShowProgressBar(d);
                }

                // 选取矩形的区域。
                Range r = workSheet.Range[
                        workSheet.Cells[g_intStartRow, 1]
                        , workSheet.Cells[g_intStartRow + iii - 1, ii]];

                // 写入安全数组中的值。
                r.Value2 = saNames_1;

                //为相关区域加粗赋值
                if (gVar.SysPara.EnabledAdjustment)
                {
                    // The totals label goes in column 11 when adjustment is enabled, otherwise in
                    // column 7.
                    j = 11;
                }
                else
                {
                    j = 7;
                }
                // The totals row sits directly under the data. For example, 10 rows written to
                // rows 7 to 16 put the totals in row 17.
                i = g_intStartRow + iii;
                SetRowBold(workSheet, i, true);
                workSheet.Cells[i, j].Value2 = gFun.ReadTextFromLanguage("11080");
                // Worksheet columns 12 to 18 are the columns that hold array positions 11 to 17
                // filled above, so each total sits under its per-row amounts.
                workSheet.Cells[i, 12].Value2 = strTotalSalesRevenue;
                workSheet.Cells[i, 13].Value2 = strTotalCost;
                workSheet.Cells[i, 14].Value2 = strTotalGrossProfit;
                workSheet.Cells[i, 15].Value2 = strTotalGrossProfitRate;
                workSheet.Cells[i, 16].Value2 = strTotalTax;
                workSheet.Cells[i, 17].Value2 = strTotalShipping;
                workSheet.Cells[i, 18].Value2 = strTotalOtherFees;
                workSheet.Cells[i, INDEX_WHOLESALE_PRICE_GOODS_IMPORT].Value2 = strGrandTotalAfterDisc;
                workSheet.Cells[i, INDEX_CUSTOM_PRICE1_GOODS_IMPORT].Value2 = strTotalPaid;

                //display progress bar
                oUC.ShowProgressBar(100);

                SelectFirstCell(workSheet, 1);

                //保存excel文件后打开excel
                workBook.Save();
                // The file is saved before Excel is made visible, so the user sees a workbook
                // already written to disk.
                excelApplication.Visible = true;

                oUC.SetProgressBarVisible(false);

                ret = true;
            }
            catch (System.Exception vErr)
            {
                // Any failure ends here with ret still false, whether from a bad number in a row,
                // the template copy or an Excel call.
                MessageBox.Show(vErr.Message);
            }
            finally
            {
                if (workSheet != null)
                {
                    // Releases the worksheet's COM reference on both the success and the failure
                    // path.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(workSheet);
                    workSheet = null;
                }
                // The Excel process is ended only when the export failed. A successful export
                // stays open in Excel for the user.
                if (!ret && excelApplication != null)
                {
                    KillProcess(excelApplication);
                }
                //恢复光标
                Mouse.OverrideCursor = null;
            }

            return ret;
        }

        #endregion
    }
}
