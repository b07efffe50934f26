/*
 * Exports the stock in/out summary grid to an Excel workbook copied from a template, then leaves
 * it open in Excel. ExportStockInOutSummaryExcel asks for a save path and copies the template
 * there. It opens the copy through Excel interop and shows or hides columns for optional goods
 * fields and cost permission. It then fills a 47-column array from the DataTable rows, writes the
 * array in one range assignment starting at row 8, and adds a totals row from strings the caller
 * has already computed. Progress goes to the user control along the way, and a single success flag
 * decides both the return value and whether the Excel process is killed in the finally block.
 */
using seltalor.Model;
using MaterialDesignThemes.Wpf;
using Microsoft.Office.Interop.Excel;
using MySqlConnector;
using System;
using System.Data;
using System.Drawing.Printing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using Excel = Microsoft.Office.Interop.Excel;
using Forms = System.Windows.Forms;
using Picture = Microsoft.Office.Interop.Excel.Picture;

namespace seltalor.Util
{
    partial class ExcelHelper
    {
        /// <summary>
        /// Returns true only when the workbook was filled, saved and made visible. It returns false
        /// when no save path was chosen or when any step threw.
        /// </summary>
        public static async Task<bool> ExportStockInOutSummaryExcel(string strDateFrom, string strDateTo,
            Inventory.StockInOutSummary oUC, DataTable dataTable, string strCurWarehouseName, string strTotalBeginQty,
            string strTotalPIQty, string strTotalPRQty, string strTotalSBQty, string strTotalSRQty, string strTotalISIQty,
            string strTotalISOQty, string strTotalTransInQty, string strTotalTransOutQty, string strTotalCountQty, string strTotalBalanceQty,
            string strTotalBeginAmount, string strTotalPIAmount, string strTotalPRAmount, string strTotalSBAmount, 
            string strTotalSRAmount, string strTotalIGRAmount, string strTotalIGIAmount, string strTotalTransInAmount,
            string strTotalTransOutAmount, string strTotalCountAmount, string strTotalBalanceAmount)
        {
            Excel.Application objExcel = null;
            Excel.Workbook objWorkbook = null;
            Excel.Worksheet objSheet = null;
            // Passed as the optional second argument of Range so that only the first address
            // string is used.
            object missingValue = Missing.Value;
            MySqlDataReader objMySQLReader = null;

            // Stays false until Excel is made visible, so every early exit or exception leads the
            // finally block to terminate Excel.
            bool bolAlreadySuccessfullyShowedExcelFile = false;

            try
            {
                // The same date-range text goes into the suggested file name and into the sheet
                // header translation below.
                string strDate = GetDateRange(strDateFrom, strDateTo);

                string excelFilePath = sysFun.SaveAsExcel(gFun.ReadTextFromLanguage("30347") + strDate + ".xlsx", null);
                // A null path from SaveAsExcel skips all Excel work, so nothing is opened and the
                // method returns false.
                if (excelFilePath != null)
                {
                    // The template is copied over the chosen path with overwrite enabled, so an
                    // existing file with that name is replaced before it is opened.
                    File.Copy(AppDomain.CurrentDomain.BaseDirectory.ToString()
                        + "Resources\\Template\\" + GetPrintTemplateFolderName(false, 362)
                        + "\\stock_in_out_summary.xlsx", excelFilePath, true);

                    oUC.ShowProgressBar(2);

                    // A new Excel instance starts hidden and stays hidden until the workbook has
                    // been filled and saved.
                    objExcel = new Excel.Application();
                    objWorkbook = objExcel.Workbooks.Open(excelFilePath);
                    // Interop sheet indexes are one-based, so this is the template's first
                    // worksheet.
                    objSheet = (Excel.Worksheet)objWorkbook.Sheets[1];

                    await SetCompanyOnExcel(objSheet, false);

                    oUC.ShowProgressBar(5);

                    // Data rows start at row 8, and the optional-field header labels are written
                    // two rows above, in row 6.
                    int iRealStartRow = 8;
                    // The numbers 3, 4, 6 and 7 are the one-based sheet columns that receive
                    // barcode, brand, model and spec, which come from array indexes 2, 3, 5 and 6
                    // below.
                    SetVisibleGridForItemBaseInfo(objSheet, 3, 4, 6, 7);
                    // The +1 turns goods_udf1's zero-based array index 7 into its one-based sheet
                    // column number 8, so the header and visibility match the data written later.
                    string strColumnLetter = NumberToExcelColLetter(7 + 1);
                    if (gVar.SysPara.EnabledGoodsUDF1)
                    {
                        objSheet.Range[strColumnLetter + ":" + strColumnLetter, missingValue].EntireColumn.Hidden = false; // 显示此列
                        // An enabled field's column gets the configured field name as its header,
                        // overwriting whatever the template had in that cell.
                        objSheet.Cells[iRealStartRow - 2, strColumnLetter].Value = gVar.SysPara.GoodsUDFName1;
                    }
                    else
                    {
                        objSheet.Range[strColumnLetter + ":" + strColumnLetter, missingValue].EntireColumn.Hidden = true; // 隐藏此列
                    }
                    strColumnLetter = NumberToExcelColLetter(8 + 1);
                    if (gVar.SysPara.EnabledGoodsUDF2)
                    {
                        objSheet.Range[strColumnLetter + ":" + strColumnLetter, missingValue].EntireColumn.Hidden = false; // 显示此列
                        objSheet.Cells[iRealStartRow - 2, strColumnLetter].Value = gVar.SysPara.GoodsUDFName2;
                    }
                    else
                    {
                        objSheet.Range[strColumnLetter + ":" + strColumnLetter, missingValue].EntireColumn.Hidden = true; // 隐藏此列
                    }
                    strColumnLetter = NumberToExcelColLetter(9 + 1);
                    if (gVar.SysPara.EnabledGoodsUDF3)
                    {
                        objSheet.Range[strColumnLetter + ":" + strColumnLetter, missingValue].EntireColumn.Hidden = false; // 显示此列
                        objSheet.Cells[iRealStartRow - 2, strColumnLetter].Value = gVar.SysPara.GoodsUDFName3;
                    }
                    else
                    {
                        objSheet.Range[strColumnLetter + ":" + strColumnLetter, missingValue].EntireColumn.Hidden = true; // 隐藏此列
                    }
                    strColumnLetter = NumberToExcelColLetter(10 + 1);
                    if (gVar.SysPara.EnabledGoodsUDF4)
                    {
                        objSheet.Range[strColumnLetter + ":" + strColumnLetter, missingValue].EntireColumn.Hidden = false; // 显示此列
                        objSheet.Cells[iRealStartRow - 2, strColumnLetter].Value = gVar.SysPara.GoodsUDFName4;
                    }
                    else
                    {
                        objSheet.Range[strColumnLetter + ":" + strColumnLetter, missingValue].EntireColumn.Hidden = true; // 隐藏此列
                    }
                    // The fifth optional field follows the same pattern, using array index 11 and
                    // sheet column 12, which is the last optional goods column before category and
                    // unit.
                    strColumnLetter = NumberToExcelColLetter(11 + 1);
                    if (gVar.SysPara.EnabledGoodsUDF5)
                    {
                        objSheet.Range[strColumnLetter + ":" + strColumnLetter, missingValue].EntireColumn.Hidden = false; // 显示此列
                        objSheet.Cells[iRealStartRow - 2, strColumnLetter].Value = gVar.SysPara.GoodsUDFName5;
                    }
                    else
                    {
                        objSheet.Range[strColumnLetter + ":" + strColumnLetter, missingValue].EntireColumn.Hidden = true; // 隐藏此列
                    }

                    // 检查是否有成本价查看权限
                    if (!gVar.gUser.CanViewCost())
                    {
                        // 没有相关权限则隐藏相关成本字段
                        objSheet.Range["P:Q", missingValue].EntireColumn.Hidden = true; // 单位成本、总成本
                        // The eleven hidden pairs are the unit-cost and total-cost columns that
                        // follow each quantity column, one pair per movement group from opening
                        // stock through balance. For example, P:Q follow O, where begin_qty lands.
                        objSheet.Range["S:T", missingValue].EntireColumn.Hidden = true; // 单位成本、总成本
                        objSheet.Range["V:W", missingValue].EntireColumn.Hidden = true; // 单位成本、总成本
                        objSheet.Range["Y:Z", missingValue].EntireColumn.Hidden = true; // 单位成本、总成本
                        objSheet.Range["AB:AC", missingValue].EntireColumn.Hidden = true; // 单位成本、总成本
                        objSheet.Range["AE:AF", missingValue].EntireColumn.Hidden = true; // 单位成本、总成本
                        objSheet.Range["AH:AI", missingValue].EntireColumn.Hidden = true; // 单位成本、总成本
                        objSheet.Range["AK:AL", missingValue].EntireColumn.Hidden = true; // 单位成本、总成本
                        objSheet.Range["AN:AO", missingValue].EntireColumn.Hidden = true; // 单位成本、总成本
                        objSheet.Range["AQ:AR", missingValue].EntireColumn.Hidden = true; // 单位成本、总成本
                        objSheet.Range["AT:AU", missingValue].EntireColumn.Hidden = true; // 单位成本、总成本
                    }

                    // Setup reports 2, 5 and then 10 percent. The row loop covers 10 to 95, and
                    // saving reports 100.
                    oUC.ShowProgressBar(10);

                    // 导出'库存管理-存货出入汇总表'Excel第1步：准备数据
                    int iDataRowsCount = dataTable.Rows.Count;
                    // 47 columns: indexes 0 to 13 hold goods information, and 11 movement groups
                    // of three columns each (quantity, unit cost, total cost) fill indexes 14 to
                    // 46.
                    int iColumnCount = 47;
                    // Cells that are never assigned stay null and become blank cells when the
                    // array is written to the sheet.
                    object[,] arr2DSIO = new object[iDataRowsCount, iColumnCount];

                    // Every row is copied, so this counter always equals i.
                    int iArrayRow = 0;

                    // The header translation runs before the rows are filled. It receives the row
                    // count, date range, warehouse name and primary currency code.
                    ExcelTranslateClass.TranslateStockInOut(objSheet, iDataRowsCount, strDate, strCurWarehouseName,
                        gVar.PrimaryCurrency.CurrencyCode);

                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        // The serial number is one-based and stored as text.
                        arr2DSIO[iArrayRow, 0] = (i + 1).ToString(); // 序号
                        arr2DSIO[iArrayRow, 1] = dataTable.Rows[i]["goods_code"]; // 商品编号
                        arr2DSIO[iArrayRow, 4] = dataTable.Rows[i]["goods_name"]; // 商品名称
                        // Optional fields are copied only when enabled, so a disabled field's
                        // column stays empty as well as hidden.
                        if (gVar.SysPara.EnabledBarcode)
                        {
                            arr2DSIO[iArrayRow, 2] = dataTable.Rows[i]["barcode"]; // 商品条码
                        }
                        if (gVar.SysPara.EnabledBrand)
                        {
                            arr2DSIO[iArrayRow, 3] = dataTable.Rows[i]["brand_name"]; // 品牌
                        }
                        if (gVar.SysPara.EnabledModel)
                        {
                            arr2DSIO[iArrayRow, 5] = dataTable.Rows[i]["model"]; // 型号
                        }
                        if (gVar.SysPara.EnabledSpec)
                        {
                            arr2DSIO[iArrayRow, 6] = dataTable.Rows[i]["spec"]; // 规格
                        }
                        // A custom field's value is copied only when both the general
                        // EnabledGoodsUDF switch and that field's own switch are on.
                        if (gVar.SysPara.EnabledGoodsUDF)
                        {
                            if (gVar.SysPara.EnabledGoodsUDF1)
                            {
                                arr2DSIO[iArrayRow, 7] = dataTable.Rows[i]["goods_udf1"];
                            }
                            if (gVar.SysPara.EnabledGoodsUDF2)
                            {
                                arr2DSIO[iArrayRow, 8] = dataTable.Rows[i]["goods_udf2"];
                            }
                            if (gVar.SysPara.EnabledGoodsUDF3)
                            {
                                arr2DSIO[iArrayRow, 9] = dataTable.Rows[i]["goods_udf3"];
                            }
                            if (gVar.SysPara.EnabledGoodsUDF4)
                            {
                                arr2DSIO[iArrayRow, 10] = dataTable.Rows[i]["goods_udf4"];
                            }
                            if (gVar.SysPara.EnabledGoodsUDF5)
                            {
                                arr2DSIO[iArrayRow, 11] = dataTable.Rows[i]["goods_udf5"];
                            }
                        }                        

                        arr2DSIO[iArrayRow, 12] = dataTable.Rows[i]["category_name"]; // 类别（一级、二级、、、）
                        arr2DSIO[iArrayRow, 13] = dataTable.Rows[i]["small_unit_name"]; // 单位

                        // Quantities sit at every third index from 14 to 44, so each quantity is
                        // followed directly by its unit cost and total cost.
                        arr2DSIO[iArrayRow, 14] = dataTable.Rows[i]["begin_qty"]; // 期初数量
                        arr2DSIO[iArrayRow, 17] = dataTable.Rows[i]["pi_qty"]; // 采购入库数量
                        arr2DSIO[iArrayRow, 20] = dataTable.Rows[i]["pr_qty"]; // 采购退货数量
                        arr2DSIO[iArrayRow, 23] = dataTable.Rows[i]["sb_qty"]; // 销售出库数量
                        arr2DSIO[iArrayRow, 26] = dataTable.Rows[i]["sr_qty"]; // 销售退货数量
                        arr2DSIO[iArrayRow, 29] = dataTable.Rows[i]["igr_qty"]; // 生产入库数量
                        arr2DSIO[iArrayRow, 32] = dataTable.Rows[i]["igi_qty"]; // 生产出库数量
                        arr2DSIO[iArrayRow, 35] = dataTable.Rows[i]["trans_in_qty"]; // 调拨入库数量
                        arr2DSIO[iArrayRow, 38] = dataTable.Rows[i]["trans_out_qty"]; // 调拨出库数量
                        arr2DSIO[iArrayRow, 41] = dataTable.Rows[i]["adjustment_qty"]; // 盘点数量
                        arr2DSIO[iArrayRow, 44] = dataTable.Rows[i]["balance_qty"]; // 结余数量

                        // 检查是否有成本价查看权限
                        if (gVar.gUser.CanViewCost())
                        {
                            // Without cost permission these indexes stay null, so the hidden cost
                            // columns hold no data either.
                            arr2DSIO[iArrayRow, 15] = dataTable.Rows[i]["begin_ucost"]; // 期初单位成本
                            arr2DSIO[iArrayRow, 16] = dataTable.Rows[i]["begin_cost"]; // 期初总成本

                            arr2DSIO[iArrayRow, 18] = dataTable.Rows[i]["pi_ucost"]; // 采购入库单位成本
                            arr2DSIO[iArrayRow, 19] = dataTable.Rows[i]["pi_cost"]; // 采购入库总成本

                            arr2DSIO[iArrayRow, 21] = dataTable.Rows[i]["pr_ucost"]; // 采购退货单位成本
                            arr2DSIO[iArrayRow, 22] = dataTable.Rows[i]["pr_cost"]; // 采购退货总成本

                            arr2DSIO[iArrayRow, 24] = dataTable.Rows[i]["sb_ucost"]; // 销售出库单位成本
                            arr2DSIO[iArrayRow, 25] = dataTable.Rows[i]["sb_cost"]; // 销售出库总成本

                            arr2DSIO[iArrayRow, 27] = dataTable.Rows[i]["sr_ucost"]; // 销售退货单位成本
                            arr2DSIO[iArrayRow, 28] = dataTable.Rows[i]["sr_cost"]; // 销售退货总成本

                            arr2DSIO[iArrayRow, 30] = dataTable.Rows[i]["igr_ucost"]; // 生产入库单位成本
                            arr2DSIO[iArrayRow, 31] = dataTable.Rows[i]["igr_cost"]; // 生产入库总成本

                            arr2DSIO[iArrayRow, 33] = dataTable.Rows[i]["igi_ucost"]; // 生产出库单位成本
                            arr2DSIO[iArrayRow, 34] = dataTable.Rows[i]["igi_cost"]; // 生产出库总成本

                            arr2DSIO[iArrayRow, 36] = dataTable.Rows[i]["trans_in_ucost"]; // 调拨入库单位成本
                            arr2DSIO[iArrayRow, 37] = dataTable.Rows[i]["trans_in_cost"]; // 调拨入库总成本

                            arr2DSIO[iArrayRow, 39] = dataTable.Rows[i]["trans_out_ucost"]; // 调拨出库单位成本
                            arr2DSIO[iArrayRow, 40] = dataTable.Rows[i]["trans_out_cost"]; // 调拨出库总成本

                            arr2DSIO[iArrayRow, 42] = dataTable.Rows[i]["adjustment_ucost"]; // 盘点单位成本
                            arr2DSIO[iArrayRow, 43] = dataTable.Rows[i]["adjustment_cost"]; // 盘点总成本

                            arr2DSIO[iArrayRow, 45] = dataTable.Rows[i]["balance_ucost"]; // 结余单位成本
                            arr2DSIO[iArrayRow, 46] = dataTable.Rows[i]["balance_cost"]; // 结余总成本
                        }

                        iArrayRow = iArrayRow + 1;

                        // This scales loop progress into the 10–95 range. For example, with 200
                        // rows, after row i = 99 the value is 10 + 100/200 × 100 × 0.85 = 52.5.
                        double iProcessValue = 10 + Convert.ToDouble((i + 1)) / Convert.ToDouble(iDataRowsCount) * 100 * 0.85;
                        oUC.ShowProgressBar(iProcessValue);
                    }

                    // The target block runs from row 8 to row 8 + n − 1 and from column 1 to
                    // column 47, matching the array's shape exactly. With 3 rows this is rows 8 to
                    // 10. A single Value2 write replaces one interop call per cell.
                    Excel.Range excelRange = objSheet.Range[objSheet.Cells[iRealStartRow, 1], objSheet.Cells[iRealStartRow + iDataRowsCount - 1, iColumnCount]];
                    excelRange.Value2 = arr2DSIO;

                    // The totals row sits directly under the last data row. With 3 data rows it is
                    // row 11.
                    int BeginRowNoAfter = iRealStartRow + iDataRowsCount;

                    SetRowBold(objSheet, BeginRowNoAfter, true);

                    // 设置合计单元格
                    objSheet.Cells[BeginRowNoAfter, 14].Value2 = gFun.ReadTextFromLanguage("10131"); // 合计
                    // Total columns are one more than the matching array index, so begin_qty's
                    // total (array 14) goes in column 15. Totals are written as the caller's
                    // strings, not recalculated from the rows.
                    objSheet.Cells[BeginRowNoAfter, 15].Value2 = strTotalBeginQty; // 期初数量
                    objSheet.Cells[BeginRowNoAfter, 18].Value2 = strTotalPIQty; // 采购入库数量
                    objSheet.Cells[BeginRowNoAfter, 21].Value2 = strTotalPRQty; // 采购退货数量
                    objSheet.Cells[BeginRowNoAfter, 24].Value2 = strTotalSBQty; // 销售出库数量
                    objSheet.Cells[BeginRowNoAfter, 27].Value2 = strTotalSRQty; // 销售退货数量
                    objSheet.Cells[BeginRowNoAfter, 30].Value2 = strTotalISIQty; // 生产入库数量
                    objSheet.Cells[BeginRowNoAfter, 33].Value2 = strTotalISOQty; // 生产出库数量
                    objSheet.Cells[BeginRowNoAfter, 36].Value2 = strTotalTransInQty; // 调拨入库数量
                    objSheet.Cells[BeginRowNoAfter, 39].Value2 = strTotalTransOutQty; // 调拨出库数量
                    objSheet.Cells[BeginRowNoAfter, 42].Value2 = strTotalCountQty; // 盘点数量
                    objSheet.Cells[BeginRowNoAfter, 45].Value2 = strTotalBalanceQty; // 结余数量

                    // 检查是否有成本价查看权限
                    if (gVar.gUser.CanViewCost())
                    {
                        // Cost totals go only under the total-cost columns (17 matches array 16,
                        // begin_cost). Unit-cost columns get no total, and without permission
                        // these cells stay empty.
                        objSheet.Cells[BeginRowNoAfter, 17].Value2 = strTotalBeginAmount; // 期初总成本
                        objSheet.Cells[BeginRowNoAfter, 20].Value2 = strTotalPIAmount; // 采购入库总成本
                        objSheet.Cells[BeginRowNoAfter, 23].Value2 = strTotalPRAmount; // 采购退货总成本
                        objSheet.Cells[BeginRowNoAfter, 26].Value2 = strTotalSBAmount; // 销售出库总成本
                        objSheet.Cells[BeginRowNoAfter, 29].Value2 = strTotalSRAmount; // 销售退货总成本
                        objSheet.Cells[BeginRowNoAfter, 32].Value2 = strTotalIGRAmount; // 生产入库总成本
                        objSheet.Cells[BeginRowNoAfter, 35].Value2 = strTotalIGIAmount; // 生产出库总成本
                        objSheet.Cells[BeginRowNoAfter, 38].Value2 = strTotalTransInAmount; // 调拨入库总成本
                        objSheet.Cells[BeginRowNoAfter, 41].Value2 = strTotalTransOutAmount; // 调拨出库总成本
                        objSheet.Cells[BeginRowNoAfter, 44].Value2 = strTotalCountAmount; // 盘点总成本
                        objSheet.Cells[BeginRowNoAfter, 47].Value2 = strTotalBalanceAmount; // 结余总成本
                    }

                    SelectFirstCell(objSheet, 1);

                    // The filled workbook is saved to the copied file before Excel is shown, so
                    // the chosen file already holds the finished report.
                    objWorkbook.Save();

                    oUC.ShowProgressBar(100);

                    // Excel is left running and visible for the user, and this flag keeps the
                    // finally block from killing it.
                    objExcel.Visible = true;
                    bolAlreadySuccessfullyShowedExcelFile = true;
                }
            }
            catch (Exception e)
            {
                // Any failure is reported only as a message box. The flag stays false, so the
                // finally block kills Excel and the method returns false.
                MessageBox.Show(e.Message);
            }
            finally
            {
                if (objMySQLReader != null)
                {
                    if (!objMySQLReader.IsClosed)
                    {
                        objMySQLReader.Close();
                    }
                    objMySQLReader = null;
                }
                // The worksheet's COM reference is released on every path, including success,
                // where Excel itself stays open.
                if (objSheet != null)
                {
                    Marshal.ReleaseComObject(objSheet);
                    objSheet = null;
                }
                // Excel is ended only when it was never shown, either because of an exception or
                // because setup failed part way, so no invisible Excel process is left behind.
                if (!bolAlreadySuccessfullyShowedExcelFile && objExcel != null)
                {
                    KillProcess(objExcel);
                }
            }
            // A caller can read false as either no file chosen or an error that has already been
            // shown to the user.
            return bolAlreadySuccessfullyShowedExcelFile;
        }
    }
}
