/*
 * Exports a gross-profit detail list to Excel. It copies an .xlsx template to a path the user
 * picks, opens the copy through Excel COM interop and fills it before saving. The header is
 * translated first, then all item rows are written as one block starting at row 7, then an
 * optional discount row and a totals row go directly below the data. On success Excel stays open
 * and visible for the user; on failure the Excel process is killed. SetVisibleGridForItemBaseInfo
 * sets the barcode, brand, model and spec columns from system parameter flags.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Microsoft.Office.Interop.Excel;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using seltalor.Class;
using _Excel = Microsoft.Office.Interop.Excel;

namespace seltalor.Util
{
    partial class ExcelHelper
    {
        // 导出毛利润详情列表
        public static bool ExportGrossProfitDetail(System.Data.DataTable dataTable, CurrencyClass moCSCurrency, string strDocNo, string strDate, string strCustomerCode, 
            string strCustomerName, string strTotalDiscount, string strTotalRevenue, string strTotalCost, string strTotalGrossProfit, string strTotalGrossProfitRate)
        {
            _Excel.Application xlApp = null;
            _Excel.Workbook xlWorkBook = null;
            _Excel.Worksheet xlWorkSheet = null;
            int r=0;
            int start=0,irow=0,icol =0;
            string sPath=null,sCost=null;
            int PrimaryDecimals = 0;
            bool blnOpen = false;
            
            try
            {
                // A null path ends the export with false before any file is copied or Excel is
                // started.
                sPath = sysFun.SaveAsExcel(gFun.ReadTextFromLanguage("11100")+ strDocNo + ".xlsx", null);
                if (sPath == null) { return false; }

                // The template is copied over any existing file at the chosen path, so only the
                // copy is opened and filled.
                File.Copy(System.AppDomain.CurrentDomain.BaseDirectory.ToString() + @"Resources\Template\" + GetPrintTemplateFolderName(false, 282) + @"\gross_profit_details.xlsx", sPath, true);

                xlApp = new _Excel.Application();
                xlWorkBook = xlApp.Workbooks.Open(sPath);

                xlWorkSheet = (_Excel.Worksheet)xlWorkBook.Sheets[1];

                start = 7;
                // Columns 3, 4, 6 and 7 hold barcode, brand, model and spec, which are array
                // indices 2, 3, 5 and 6 in the body below.
                SetVisibleGridForItemBaseInfo(xlWorkSheet, 3, 4, 6, 7);

                // Header
                ExcelTranslateClass.TranslateGrossProfitDetail(xlWorkSheet, strDocNo, strDate, strCustomerCode, strCustomerName, dataTable.Rows.Count);

                irow = dataTable.Rows.Count;
                // The 15 columns match array indices 0 to 14, which map to worksheet columns 1 to
                // 15.
                icol = 15;

                // Body
                object[,] values = new object[irow, icol];

                if (dataTable.Rows.Count > 0)
                {
                    // The flag is read from the first row only and applies to every row. Any
                    // non-numeric value makes int.Parse throw, which the catch below handles.
                    PrimaryDecimals = int.Parse(dataTable.Rows[0]["is_visible_pri_currency"].ToString());
                }
                
                for (r = 0; r < dataTable.Rows.Count; r++)
                {
                    values[r, 0] = r + 1;
                    values[r, 1] = dataTable.Rows[r]["goods_code"].ToString();

                    // When barcodes are disabled, this cell stays null and the column's visibility
                    // was set from the same flag above.
                    if (gVar.SysPara.EnabledBarcode)
                    {
                        values[r, 2] = dataTable.Rows[r]["barcode"].ToString();
                    }

                    values[r, 3] = dataTable.Rows[r]["brand_name"].ToString();
                    values[r, 4] = dataTable.Rows[r]["goods_name"].ToString();
                    values[r, 5] = dataTable.Rows[r]["model"].ToString();
                    values[r, 6] = dataTable.Rows[r]["spec"].ToString();
                    values[r, 7] = dataTable.Rows[r]["unit_name"].ToString();
                    values[r, 8] = dataTable.Rows[r]["qty_new"].ToString();
                    values[r, 9] = moCSCurrency.CurrencySymbol + dataTable.Rows[r]["unit_price_new"].ToString();
                    values[r, 10] = moCSCurrency.CurrencySymbol + dataTable.Rows[r]["amount_new"].ToString();
                    values[r, 8] = dataTable.Rows[r]["qty_new"].ToString();

                    // With the flag at 1, each cost cell holds two lines, such as the
                    // document-currency amount, a newline, then the primary-currency amount in
                    // parentheses.
                    sCost = moCSCurrency.CurrencySymbol + dataTable.Rows[r]["avg_unit_cost_cc"].ToString();
                    if (PrimaryDecimals == 1)
                    {
                        sCost = sCost + "\n" + "(" + gVar.PrimaryCurrency.CurrencySymbol + dataTable.Rows[r]["avg_unit_cost_pri"].ToString() + ")";
                    }
                    values[r, 11] = sCost;

                    sCost = moCSCurrency.CurrencySymbol + dataTable.Rows[r]["item_cost_cc"].ToString();
                    if (PrimaryDecimals == 1)
                    {
                        sCost = sCost + "\n" + "(" + gVar.PrimaryCurrency.CurrencySymbol + dataTable.Rows[r]["item_cost_pri"].ToString() + ")";
                    }
                    values[r, 12] = sCost;

                    sCost = moCSCurrency.CurrencySymbol + dataTable.Rows[r]["item_gross_profit_cc"].ToString();
                    if (PrimaryDecimals == 1)
                    {
                        sCost = sCost + "\n" + "(" + gVar.PrimaryCurrency.CurrencySymbol + dataTable.Rows[r]["item_gross_profit_pri"].ToString() + ")";
                    }
                    values[r, 13] = sCost;

                    values[r, 14] = dataTable.Rows[r]["item_gross_profit_rate"].ToString();
                }

                // The whole array is written in a single COM call. For 3 rows the range spans
                // cells (7,1) to (9,15).
                xlWorkSheet.Range[xlWorkSheet.Cells[start, 1], xlWorkSheet.Cells[start + irow -1, icol]].Value2 = values;

                // 合计
                int istart = 10, iend = start + irow;

                // 单据折扣
                if (gVar.SysPara.EnabledAdjustment)
                {
                    // The discount row goes on the first row after the data, with its label in
                    // column 10 and its value in column 11. For 3 data rows that is row 10, which
                    // pushes the totals row to 11.
                    xlWorkSheet.Cells[iend, istart].Value2 = gFun.ReadTextFromLanguage("11115");
                    xlWorkSheet.Cells[iend, 11].Value2 = strTotalDiscount;
                    iend++;
                };

                // 合计
                xlWorkSheet.Cells[iend, istart].Value2 = gFun.ReadTextFromLanguage("11080");
                // Totals go in the revenue, cost, profit and rate columns, so column 12, the unit
                // cost column, stays empty.
                xlWorkSheet.Cells[iend, 11].Value2 = strTotalRevenue;
                xlWorkSheet.Cells[iend, 13].Value2 = strTotalCost;
                xlWorkSheet.Cells[iend, 14].Value2 = strTotalGrossProfit;
                xlWorkSheet.Cells[iend, 15].Value2 = strTotalGrossProfitRate;

                SelectFirstCell(xlWorkSheet, 1);

                xlWorkBook.Save();

                // Once Excel is visible, blnOpen is set so the finally block does not kill the
                // process the user is now using.
                xlApp.Visible = true;

                blnOpen = true;

                
                return true;
            }
            catch (Exception ex)
            {
                // After the message is shown, control falls through to the final return false.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The worksheet reference is released whether the export succeeds or fails.
                if (xlWorkSheet != null)
                {
                    Marshal.ReleaseComObject(xlWorkSheet);
                    xlWorkSheet = null;
                }
                // Excel is killed only when the export did not reach the visible, saved state.
                if (!blnOpen)
                {
                    if (xlApp != null) KillProcess(xlApp);
                }
            }

            return false;
        }

        /// <summary>
        /// 设置列表格中基本信息的列
        /// </summary>
        private static void SetVisibleGridForItemBaseInfo(_Excel.Worksheet oSheet, int intIndexBarcode, int intIndexBrand, int intIndexModel, int intIndexSpec)
        {
            try
            {
                // Each column number is paired with its matching system flag. Any exception shows
                // a message but does not stop the export that called this method.
                ColumnVisibleByColNumber(oSheet, intIndexBarcode, gVar.SysPara.EnabledBarcode);
                ColumnVisibleByColNumber(oSheet, intIndexBrand, gVar.SysPara.EnabledBrand);
                ColumnVisibleByColNumber(oSheet, intIndexModel, gVar.SysPara.EnabledModel);
                ColumnVisibleByColNumber(oSheet, intIndexSpec, gVar.SysPara.EnabledSpec);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
