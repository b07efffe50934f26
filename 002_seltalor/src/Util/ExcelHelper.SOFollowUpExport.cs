/*
 * Exports sales order follow-up rows to a new Excel workbook through COM interop. The user first
 * picks a save path, and a bundled template is copied over it. Excel then opens the copy, and
 * columns are shown or hidden from the global gVar.SysPara switches and the price flag. Header
 * keywords are replaced, and all data rows are packed into one object array and written in a
 * single range assignment starting at row 7, followed by a bold totals row. The workbook is then
 * saved and shown. The method returns true only when that whole sequence finishes; any exception
 * is reported in a message box and yields false.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace seltalor.Util
{
    partial class ExcelHelper
    {
        #region 销售跟单

        /// <summary>
        /// intIsShowPrice is compared only with 1, so any other value hides the price columns and
        /// skips filling them. The three total strings are written as given, not computed from the
        /// table.
        /// </summary>
        public static bool ExportSOFollowUp(System.Data.DataTable dataTable, string strTotalOrderQty, string strTotalShippedQty, string strTotalUnshippedQty, int intIsShowPrice)
        {
            Microsoft.Office.Interop.Excel.Application excelApp = null;
            Microsoft.Office.Interop.Excel.Workbook workBook = null;
            Microsoft.Office.Interop.Excel.Worksheet workSheet = null;
            // Missing.Value fills every optional COM parameter of Workbooks.Open below.
            object missing = Missing.Value;

            // Stays false until the workbook has been saved and shown; the finally block reads it
            // to decide whether the Excel instance is handed to KillProcess.
            bool bolResult = false;
            try
            {
                //弹出文件保存位置选择框
                String fileName = sysFun.SaveAsExcel(gFun.ReadTextFromLanguage("11511") + gFun.GetCurTimeStr(false, false) + ".xlsx");
                // A null path leaves the method before the wait cursor is set or Excel is started.
                // The finally block still runs, but it finds nothing to release.
                if (fileName == null)
                {
                    return false;
                }
                Mouse.OverrideCursor = Cursors.Wait;

                //复制模板到保存文件
                File.Copy(AppDomain.CurrentDomain.BaseDirectory.ToString() + @"Resources\Template\" + GetPrintTemplateFolderName(false, 5) + @"\sales_order_follow_up.xlsx", fileName, true);
                // From here on a running Excel instance exists, so any later exception must go
                // through the finally block's cleanup.
                excelApp = new Microsoft.Office.Interop.Excel.Application();
                // Opens the copied file, so Save later writes straight to the path the user chose.
                workBook = excelApp.Workbooks.Open(fileName, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing);
                // Sheets is 1-based, so this takes the template's first sheet.
                workSheet = workBook.Sheets[1];



                // Data starts on row 7, and row 6 (iRowIndex - 1) is the header row that receives
                // the custom field names further down.
                int iRowIndex = 7;
                #region 是否显示列

                ColumnVisibleByColNumber(workSheet, 7, gVar.SysPara.EnabledCustomerPONo); //客户参考号

                // Columns 9, 10, 12 and 13 are where array indices 8, 9, 11 and 12 land: barcode,
                // brand, model and spec, the fields filled below only when their settings are on.
                SetVisibleGridForItemBaseInfo(workSheet, 9, 10, 12, 13);
                if (intIsShowPrice == 1)
                {
                    ColumnVisibleByColNumber(workSheet, INDEX_CUSTOM_PRICE3_GOODS_IMPORT, gVar.SysPara.EnabledSingleRowDiscount);
                    ColumnVisibleByColNumber(workSheet, INDEX_CUSTOM_PRICE4_GOODS_IMPORT, gVar.SysPara.EnabledSingleRowDiscount);
                    ColumnVisibleByColNumber(workSheet, INDEX_LIMIT_PRICE_GOODS_IMPORT, gVar.SysPara.EnabledSalesTax);
                    ColumnVisibleByColNumber(workSheet, INDEX_RETAIL_PRICE_LU_GOODS_IMPORT, gVar.SysPara.EnabledSalesTax);
                    ColumnVisibleByColNumber(workSheet, INDEX_WHOLESALE_PRICE_LU_GOODS_IMPORT, gVar.SysPara.EnabledSalesTax);
                    ColumnVisibleByColNumber(workSheet, INDEX_CUSTOM_PRICE1_GOODS_IMPORT, gVar.SysPara.EnableMCurrencySales);

                }
                else
                {
                    // Without prices, columns 19 up to INDEX_RETAIL_PRICE_LU_GOODS_IMPORT + 1 are
                    // hidden. That is the block holding array indices 18 (currency) through
                    // INDEX_RETAIL_PRICE_LU_GOODS_IMPORT (taxed amount), since index k is written
                    // to column k + 1.
                    for (int i = 18; i <= INDEX_RETAIL_PRICE_LU_GOODS_IMPORT; i++)
                    {
                        ColumnVisibleByColNumber(workSheet, i + 1, false);
                    }
                }

                ColumnVisibleByColNumber(workSheet, INDEX_CUSTOM_PRICE2_LU_GOODS_IMPORT, gVar.SysPara.EnabledGoodsUDF1);
                ColumnVisibleByColNumber(workSheet, INDEX_CUSTOM_PRICE3_LU_GOODS_IMPORT, gVar.SysPara.EnabledGoodsUDF2);
                ColumnVisibleByColNumber(workSheet, INDEX_CUSTOM_PRICE4_LU_GOODS_IMPORT, gVar.SysPara.EnabledGoodsUDF3);
                ColumnVisibleByColNumber(workSheet, INDEX_CUSTOM_PRICE5_LU_GOODS_IMPORT, gVar.SysPara.EnabledGoodsUDF4);
                ColumnVisibleByColNumber(workSheet, INDEX_LIMIT_PRICE_LU_GOODS_IMPORT, gVar.SysPara.EnabledGoodsUDF5);

                //是否显示客户参考号
                ColumnVisibleByColNumber(workSheet, 7, gVar.SysPara.EnabledCustomerPONo);


                // A custom field name reaches the header only when both the master switch and that
                // field's own switch are on; otherwise the template's header text stays.
                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    if (gVar.SysPara.EnabledGoodsUDF1)
                    {
                        workSheet.Cells[iRowIndex - 1, ExcelHelper.INDEX_CUSTOM_PRICE2_LU_GOODS_IMPORT].value = gVar.SysPara.GoodsUDFName1;
                    }
                    if (gVar.SysPara.EnabledGoodsUDF2)
                    {
                        workSheet.Cells[iRowIndex - 1, ExcelHelper.INDEX_CUSTOM_PRICE3_LU_GOODS_IMPORT].value = gVar.SysPara.GoodsUDFName2;
                    }
                    if (gVar.SysPara.EnabledGoodsUDF3)
                    {
                        workSheet.Cells[iRowIndex - 1, ExcelHelper.INDEX_CUSTOM_PRICE4_LU_GOODS_IMPORT].value = gVar.SysPara.GoodsUDFName3;
                    }
                    if (gVar.SysPara.EnabledGoodsUDF4)
                    {
                        workSheet.Cells[iRowIndex - 1, ExcelHelper.INDEX_CUSTOM_PRICE5_LU_GOODS_IMPORT].value = gVar.SysPara.GoodsUDFName4;
                    }
                    if (gVar.SysPara.EnabledGoodsUDF5)
                    {
                        workSheet.Cells[iRowIndex - 1, ExcelHelper.INDEX_LIMIT_PRICE_LU_GOODS_IMPORT].value = gVar.SysPara.GoodsUDFName5;
                    }
                }

                #endregion 是否显示列

                #region 替换第四、五行中的所有关键词

                ExcelTranslateClass.TranslateSalesOrderFollowUp(workSheet, dataTable.Rows.Count);

                #endregion 替换第四、五行中的所有关键词
                // Zero rows still works for the totals: iRowIndex stays at 7 and the totals go on
                // row 7.
                int DataTotalRows = dataTable.Rows.Count;
                int ColTotalColumns = ExcelHelper.INDEX_REMARK_GOODS_IMPORT;
                // Sized rows by INDEX_REMARK_GOODS_IMPORT, which sets how many template columns
                // the bulk write below covers. Slots left unset stay null, so those cells come out
                // empty.
                object[,] DataObjectArray = new object[DataTotalRows, ColTotalColumns];


                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    // The row number is 1-based, so the first data row on sheet row 7 shows 1.
                    DataObjectArray[i, 0] = (i+1).ToString(); //序号
                    DataObjectArray[i, 1] = dataTable.Rows[i]["ship_date_new"].ToString();  //指定日期
                    DataObjectArray[i, 2] = dataTable.Rows[i]["voucher_date_new"].ToString(); //订单日期
                    DataObjectArray[i, 3] = dataTable.Rows[i]["so_no"].ToString(); //销售单号
                    DataObjectArray[i, 4] = dataTable.Rows[i]["cs_code"].ToString(); //客户编码
                    DataObjectArray[i, 5] = dataTable.Rows[i]["customer_name"].ToString();//客户名称
                    if (gVar.SysPara.EnabledCustomerPONo) {
                        // Index 6 is column 7, the customer reference column whose visibility is
                        // set from the same switch above.
                        DataObjectArray[i, 6] = dataTable.Rows[i]["customer_po_no"].ToString();//客户参考号
                    }
                    DataObjectArray[i, 7] = dataTable.Rows[i]["goods_code"].ToString();//商品编码
                    DataObjectArray[i, 10] = dataTable.Rows[i]["goods_name"].ToString();//商品全名
                    if (gVar.SysPara.EnabledBarcode)
                    {
                        DataObjectArray[i, 8] = dataTable.Rows[i]["barcode"].ToString();//条码
                    }
                    if (gVar.SysPara.EnabledBrand)
                    {
                        DataObjectArray[i, 9] = dataTable.Rows[i]["brand_name"].ToString();//品牌
                    }
                    if (gVar.SysPara.EnabledModel)
                    {
                        DataObjectArray[i, 11] = dataTable.Rows[i]["model"].ToString();//型号
                    }

                    if (gVar.SysPara.EnabledSpec)
                    {
                        DataObjectArray[i, 12] = dataTable.Rows[i]["spec"].ToString();//规格
                    }
                    
                    DataObjectArray[i, 13] = dataTable.Rows[i]["unit_name_new"].ToString();//单位
                    DataObjectArray[i, 14] = dataTable.Rows[i]["order_qty_new"].ToString(); //订货数量
                    DataObjectArray[i, 15] = dataTable.Rows[i]["shipped_qty_new"].ToString(); //已发货量
                    DataObjectArray[i, 16] = dataTable.Rows[i]["unshipped_qty_new"].ToString(); //未发货量
                    DataObjectArray[i, 17] = dataTable.Rows[i]["status_name"].ToString();//状态

                    if (intIsShowPrice == 1)
                    {
                        int currency_id = int.Parse(dataTable.Rows[i]["currency_id"].ToString());
                        string currency_symbol = dataTable.Rows[i]["currency_symbol_new"].ToString();
                        string currency_code_and_symbol = dataTable.Rows[i]["currency_code_and_symbol"].ToString();
                        DataObjectArray[i, 18] = dataTable.Rows[i]["currency_code_new"].ToString();//币别
                        DataObjectArray[i, INDEX_WHOLESALE_PRICE_GOODS_IMPORT] = dataTable.Rows[i]["ex_rate_new"].ToString(); // 汇率
                        // The currency symbol is glued to the number as text; for example, symbol
                        // "$" and unit price "12.50" give "$12.50" in the cell.
                        DataObjectArray[i, INDEX_CUSTOM_PRICE1_GOODS_IMPORT] = currency_symbol + dataTable.Rows[i]["unit_price_new"].ToString();//单价
                        if (gVar.SysPara.EnabledSingleRowDiscount)
                        {
                            // Discount fields are filled only when per-row discount is on,
                            // matching the visibility switches applied above for the discount
                            // columns.
                            DataObjectArray[i, INDEX_CUSTOM_PRICE2_GOODS_IMPORT] = dataTable.Rows[i]["discount_rate_new"].ToString(); // 行折扣%
                            DataObjectArray[i, INDEX_CUSTOM_PRICE3_GOODS_IMPORT] = currency_symbol + dataTable.Rows[i]["disc_price_new"].ToString(); // 折扣后单价
                        }
                        DataObjectArray[i, INDEX_CUSTOM_PRICE4_GOODS_IMPORT] = currency_symbol + dataTable.Rows[i]["amount_new"].ToString(); //金额
                        if (gVar.SysPara.EnabledSalesTax)
                        {
                            DataObjectArray[i, INDEX_CUSTOM_PRICE5_GOODS_IMPORT] = dataTable.Rows[i]["tax_rate_new"].ToString(); // 税率%
                            DataObjectArray[i, INDEX_LIMIT_PRICE_GOODS_IMPORT] = currency_symbol + dataTable.Rows[i]["taxed_price_new"].ToString(); //含税单价
                            DataObjectArray[i, INDEX_RETAIL_PRICE_LU_GOODS_IMPORT] = currency_symbol + dataTable.Rows[i]["taxed_amount_new"].ToString(); //含税金额
                        }
                    }

                    // The remark is written to every row, whatever the price or custom field
                    // settings are.
                    DataObjectArray[i, INDEX_WHOLESALE_PRICE_LU_GOODS_IMPORT] = dataTable.Rows[i]["remark"].ToString();   // 备注
                    //单品自定义信息
                    if (gVar.SysPara.EnabledGoodsUDF)
                    {
                        if (gVar.SysPara.EnabledGoodsUDF1)
                        {
                            DataObjectArray[i, INDEX_CUSTOM_PRICE1_LU_GOODS_IMPORT] = dataTable.Rows[i]["goods_udf1"].ToString();
                        }
                        if (gVar.SysPara.EnabledGoodsUDF2)
                        {
                            DataObjectArray[i, INDEX_CUSTOM_PRICE2_LU_GOODS_IMPORT] = dataTable.Rows[i]["goods_udf2"].ToString();
                        }
                        if (gVar.SysPara.EnabledGoodsUDF3)
                        {
                            DataObjectArray[i, INDEX_CUSTOM_PRICE3_LU_GOODS_IMPORT] = dataTable.Rows[i]["goods_udf3"].ToString();
                        }
                        if (gVar.SysPara.EnabledGoodsUDF4)
                        {
                            DataObjectArray[i, INDEX_CUSTOM_PRICE4_LU_GOODS_IMPORT] = dataTable.Rows[i]["goods_udf4"].ToString();
                        }
                        if (gVar.SysPara.EnabledGoodsUDF5)
                        {
                            DataObjectArray[i, INDEX_CUSTOM_PRICE5_LU_GOODS_IMPORT] = dataTable.Rows[i]["goods_udf5"].ToString();
                        }
                    }
                    // The salesperson is written last on every row, after the custom field slots.
                    DataObjectArray[i, INDEX_LIMIT_PRICE_LU_GOODS_IMPORT] = dataTable.Rows[i]["sales_name"].ToString();//业务员
                }
                // A single range assignment sends the whole array to Excel in one COM call. For
                // example, 3 rows and ColTotalColumns columns fill row 7 to row 9, from column 1
                // to column ColTotalColumns.
                workSheet.Range[workSheet.Cells[iRowIndex, 1], workSheet.Cells[iRowIndex + DataTotalRows - 1, ColTotalColumns]].Value2 = DataObjectArray;
                // Moves to the row just below the data; with 3 rows that is row 10, which becomes
                // the totals row.
                iRowIndex = iRowIndex + DataTotalRows;

                //将列合计设置为粗体
                SetRowBold(workSheet, iRowIndex, true);
                // Column 14 holds the unit (array index 13), so the label sits directly to the
                // left of the three quantity totals in columns 15 to 17, which match order,
                // shipped and unshipped quantities at indices 14 to 16.
                workSheet.Cells[iRowIndex, 14].Value2 = gFun.ReadTextFromLanguage("11080"); //合计
                workSheet.Cells[iRowIndex, 15].Value2 = strTotalOrderQty; //Total_Order_Qty
                workSheet.Cells[iRowIndex, 16].Value2 = strTotalShippedQty; //Total_Shipped_Qty
                workSheet.Cells[iRowIndex, 17].Value2 = strTotalUnshippedQty; //Total_Unshipped_Qty

                //选中第一个单元格
                SelectFirstCell(workSheet, 1);

                // Saving comes before showing Excel, so the file on disk already holds the filled
                // data when the user sees it.
                workBook.Save();
                // On success Excel is left running and visible for the user, so the finally block
                // does not hand it to KillProcess.
                excelApp.Visible = true;
                bolResult = true;
            }
            catch (Exception ex)
            {
                // Errors are shown to the user instead of being rethrown, so callers see only the
                // false result.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (workSheet != null)
                {
                    // Only the worksheet reference is released here; the workbook and application
                    // references are not passed to ReleaseComObject in this method.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(workSheet);
                    workSheet = null;
                }
                if (bolResult == false)
                {
                    // The null check covers failures before Excel was created, such as a failed
                    // template copy.
                    if (excelApp != null)
                    {
                        KillProcess(excelApp);
                    }
                }
                // Clears the wait cursor on every path, including the early return when the dialog
                // was cancelled.
                Mouse.OverrideCursor = null;
            }
            return bolResult;
        }
        #endregion
    }
}
