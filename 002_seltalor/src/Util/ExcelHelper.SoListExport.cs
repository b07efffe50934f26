/*
 * Exports a sales-order list to an .xlsx file built from a template. The user picks a save path,
 * the template is copied there, and Excel is driven through COM to open it. Template columns are
 * shown or hidden by system settings, the table rows are written as one block, template tags are
 * replaced, and total and per-currency summary rows are added. On success the workbook is saved
 * and Excel is left open and visible. On failure Excel is closed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using Excel = Microsoft.Office.Interop.Excel;
using System.Reflection;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using System.IO;

namespace seltalor.Util
{
    partial class ExcelHelper
    {
        /// <summary>
        /// Returns true only after the workbook has been saved and shown. It returns false if the
        /// user cancels the save dialog or if any step throws; in that case the message is shown in
        /// a box rather than rethrown. The totals arrive as ready-made strings and are written as
        /// given.
        /// </summary>
        public static bool ExportSoList(seltalor.Sale.SoList oUC, DataTable dataTable, CurrencyClass oCurrency,
            string strDateFrom, string strDateTo, string strTotalQty, string strTotalShippedQty, string strTotalUnshippedQty,
            string strTotalAmount, string strTotalDeposit, List<Model.SalesSummaryModel> lstSummaryByCurrency)
        {
            // The COM references are declared outside the try so the finally block can release or
            // close them after a failure partway through.
            Excel.Application exlApp = null;
            Excel.Workbook workBook = null;
            Excel.Worksheet workSheet = null;
            object missValue = Missing.Value;


            MySqlConnector.MySqlDataReader Mydr = null;
            bool hasExportFlag = false;

            try
            {
                // A null name means the save dialog was cancelled. The method then returns before
                // any COM object exists, and the finally block finds nothing to release.
                string strExcelFileName = sysFun.SaveAsExcel(gFun.ReadTextFromLanguage("11757") + gFun.GetCurTimeStr() + ".xlsx");
                if (strExcelFileName == null)
                {
                    return false;
                }

                // The template overwrites any existing file at the chosen path, because the third
                // argument is true. The copy is then opened and edited in place, so the later Save
                // writes straight to the user's file.
                System.IO.File.Copy(AppDomain.CurrentDomain.BaseDirectory.ToString() + "Resources\\Template\\" + GetPrintTemplateFolderName(false) + "\\so_list.xlsx", strExcelFileName, true);

                //Create COM Objects
                exlApp = new Excel.Application();
                workBook = exlApp.Workbooks.Open(strExcelFileName);
                workSheet = workBook.Sheets[1];


                // Data rows start at sheet row 7, below the header block that the template
                // supplies.
                int start_row = 7;
                // Sheet columns here are 1-based, while the array below is 0-based. Array index k
                // lands in column k+1, so column 6 shows the value stored at data[,5].
                ColumnVisibleByColNumber(workSheet, 6, gVar.SysPara.EnabledCustomerPONo);
                ColumnVisibleByColNumber(workSheet, 7, gVar.SysPara.EnabledSalesPaymentTerms);
                ColumnVisibleByColNumber(workSheet, 8, gVar.SysPara.EnabledDeliveryWay);
                // The separate tax column is shown only when tax is enabled and prices are not
                // entered tax-inclusive.
                ColumnVisibleByColNumber(workSheet, 18, gVar.SysPara.EnabledSalesTax && gVar.SysPara.EnabledSalesTaxedPrice == false);
                ColumnVisibleByColNumber(workSheet, INDEX_WHOLESALE_PRICE_GOODS_IMPORT, gVar.SysPara.EnabledSalesTax);
                ColumnVisibleByColNumber(workSheet, 17, !gVar.SysPara.EnabledSalesTaxedPrice);
                ColumnVisibleByColNumber(workSheet, INDEX_CUSTOM_PRICE1_GOODS_IMPORT, gVar.SysPara.EnabledSalesTaxedPrice);
                ColumnVisibleByColNumber(workSheet, INDEX_CUSTOM_PRICE2_GOODS_IMPORT, gVar.SysPara.EnabledShippingInSales);
                ColumnVisibleByColNumber(workSheet, INDEX_CUSTOM_PRICE3_GOODS_IMPORT, gVar.SysPara.EnabledOtherFeesSales);
                ColumnVisibleByColNumber(workSheet, INDEX_CUSTOM_PRICE4_GOODS_IMPORT, gVar.SysPara.EnabledAdjustment);
                ColumnVisibleByColNumber(workSheet, 16, gVar.SysPara.EnableMCurrencySales);
                ColumnVisibleByColNumber(workSheet, INDEX_WHOLESALE_PRICE_LU_GOODS_IMPORT, gVar.SysPara.EnabledSbCustomFileds && gVar.SysPara.EnabledSbCustomFiled1);
                ColumnVisibleByColNumber(workSheet, INDEX_CUSTOM_PRICE1_LU_GOODS_IMPORT, gVar.SysPara.EnabledSbCustomFileds && gVar.SysPara.EnabledSbCustomFiled2);
                ColumnVisibleByColNumber(workSheet, INDEX_CUSTOM_PRICE2_LU_GOODS_IMPORT, gVar.SysPara.EnabledSbCustomFileds && gVar.SysPara.EnabledSbCustomFiled3);
                ColumnVisibleByColNumber(workSheet, INDEX_CUSTOM_PRICE3_LU_GOODS_IMPORT, gVar.SysPara.EnabledSbCustomFileds && gVar.SysPara.EnabledSbCustomFiled4);
                ColumnVisibleByColNumber(workSheet, INDEX_CUSTOM_PRICE4_LU_GOODS_IMPORT, gVar.SysPara.EnabledSbCustomFileds && gVar.SysPara.EnabledSbCustomFiled5);


                //Transfer the datatable to array
                int row_count = dataTable.Rows.Count;

                    // This sets both the array width and the width of the written range. Every
                    // column index used in the loop must be below it, or the assignment throws
                    // IndexOutOfRangeException.
                    int COL_COUNT = INDEX_ENABLE_BATCH_NO;


                // The whole table is filled into one array and written to the sheet in a single
                // Range assignment, which avoids a COM call per cell. Cells left null in the
                // array, such as disabled optional fields, come out empty.
                object[,] data = new object[row_count, COL_COUNT];
                int index = 0;
                string strCurrencySymbol;
                string strCurrencyCode;
                string strAmount;
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    // The symbol is prefixed to every amount column in this row, so each amount
                    // shows in the order's own currency.
                    strCurrencySymbol = dataTable.Rows[i]["currency_symbol_new"].ToString();
                    strCurrencyCode = dataTable.Rows[i]["currency_code_and_symbol"].ToString();

                    // This is a 1-based running number rather than a database id. Because index
                    // always equals i, the row written here is row i.
                    data[index, 0] = (i + 1).ToString();
                    data[index, 1] = dataTable.Rows[i]["voucher_date_new"];
                    data[index, 2] = dataTable.Rows[i]["voucher_no"];
                    data[index, 3] = dataTable.Rows[i]["cs_code"];
                    data[index, 4] = dataTable.Rows[i]["customer_name"];
                    // Each optional value is written only under the same setting that shows its
                    // column, so hidden columns stay empty.
                    if (gVar.SysPara.EnabledCustomerPONo)
                    {
                        data[index, 5] = dataTable.Rows[i]["customer_po_no"];
                    }
                    if (gVar.SysPara.EnabledSalesPaymentTerms)
                    {
                        data[index, 6] = dataTable.Rows[i]["payment_terms_note"];
                    }
                    if (gVar.SysPara.EnabledDeliveryWay)
                    {
                        data[index, 7] = dataTable.Rows[i]["delivery_way_note"];
                    }
                    data[index, 8] = dataTable.Rows[i]["ship_date_new"];
                    data[index, 9] = dataTable.Rows[i]["desc_new"];

                    data[index, 11] = dataTable.Rows[i]["total_order_qty_new"].ToString();
                    data[index, 12] = dataTable.Rows[i]["total_shiped_qty_new"].ToString();
                    data[index, 13] = dataTable.Rows[i]["unshipped_qty_new"].ToString();
                    data[index, 10] = dataTable.Rows[i]["status_name"].ToString();
                        
                    data[index, 14] = dataTable.Rows[i]["currency_code_new"].ToString();
                    if (gVar.SysPara.EnableMCurrencySales)
                    {
                        data[index, 15] = dataTable.Rows[i]["ex_rate_new"].ToString();
                    }
                    // Exactly one of the untaxed subtotal and the taxed subtotal is written,
                    // depending on EnabledSalesTaxedPrice.
                    if (!gVar.SysPara.EnabledSalesTaxedPrice)
                    {
                        strAmount = dataTable.Rows[i]["subtotal_new"].ToString();
                        data[index, 16] = strCurrencySymbol + strAmount; ;
                    }
                    if (gVar.SysPara.EnabledSalesTax)
                    {
                        data[index, 17] = dataTable.Rows[i]["tax_rate_note"];
                        strAmount = dataTable.Rows[i]["tax_new"].ToString();
                        data[index, 18] = strCurrencySymbol + strAmount; ;
                    }
                    if (gVar.SysPara.EnabledSalesTaxedPrice)
                    {
                        strAmount = dataTable.Rows[i]["taxed_subtotal_new"].ToString();
                        data[index, INDEX_WHOLESALE_PRICE_GOODS_IMPORT] = strCurrencySymbol + strAmount; ;
                    }
                    if (gVar.SysPara.EnabledShippingInSales)
                    {
                        strAmount = dataTable.Rows[i]["shipping_new"].ToString();
                        data[index, INDEX_CUSTOM_PRICE1_GOODS_IMPORT] = strCurrencySymbol + strAmount; ;
                    }
                    // Other fees are written whether or not EnabledOtherFeesSales is set. Only the
                    // column's visibility depends on that setting.
                    strAmount = dataTable.Rows[i]["other_fees_new"].ToString();
                    data[index, INDEX_CUSTOM_PRICE2_GOODS_IMPORT] = strCurrencySymbol + strAmount; ;
                    if (gVar.SysPara.EnabledAdjustment)
                    {
                        data[index, INDEX_CUSTOM_PRICE3_GOODS_IMPORT] = strCurrencySymbol + dataTable.Rows[i]["adjustment_new"].ToString();
                    }
                    strAmount = dataTable.Rows[i]["total_amount_after_discount_new"].ToString();
                    data[index, INDEX_CUSTOM_PRICE4_GOODS_IMPORT] = strCurrencySymbol + strAmount;

                    strAmount = dataTable.Rows[i]["deposit_new"].ToString();
                    data[index, INDEX_CUSTOM_PRICE5_GOODS_IMPORT] = strCurrencySymbol + strAmount;
                    data[index, INDEX_LIMIT_PRICE_GOODS_IMPORT] = dataTable.Rows[i]["payment_method_note"].ToString();
                    // Values need both the master switch and each field's own switch, as the
                    // visibility calls above do.
                    if (gVar.SysPara.EnabledSbCustomFileds)
                    {
                        if (gVar.SysPara.EnabledSbCustomFiled1)
                        {
                            data[index, INDEX_RETAIL_PRICE_LU_GOODS_IMPORT] = dataTable.Rows[i]["custom_field1"];
                        }
                        if (gVar.SysPara.EnabledSbCustomFiled2)
                        {
                            data[index, INDEX_WHOLESALE_PRICE_LU_GOODS_IMPORT] = dataTable.Rows[i]["custom_field2"];
                        }
                        if (gVar.SysPara.EnabledSbCustomFiled3)
                        {
                            data[index, INDEX_CUSTOM_PRICE1_LU_GOODS_IMPORT] = dataTable.Rows[i]["custom_field3"];
                        }
                        if (gVar.SysPara.EnabledSbCustomFiled4)
                        {
                            data[index, INDEX_CUSTOM_PRICE2_LU_GOODS_IMPORT] = dataTable.Rows[i]["custom_field4"];
                        }
                        if (gVar.SysPara.EnabledSbCustomFiled5)
                        {
                            data[index, INDEX_CUSTOM_PRICE3_LU_GOODS_IMPORT] = dataTable.Rows[i]["custom_field5"];
                        }
                    }
                    // Salesperson, quotation number, preparer and creation time are always
                    // written, with no setting check.
                    data[index, INDEX_CUSTOM_PRICE4_LU_GOODS_IMPORT] = dataTable.Rows[i]["sales_name"];
                    data[index, INDEX_LIMIT_PRICE_LU_GOODS_IMPORT] = dataTable.Rows[i]["qtn_no"];
                    data[index, INDEX_CUSTOM_PRICE5_LU_GOODS_IMPORT] = dataTable.Rows[i]["prepared_by_name"];
                    data[index, INDEX_REMARK_GOODS_IMPORT] = dataTable.Rows[i]["created_datetime_new"];
                    index++;
                }

                //write the array into excel
                workSheet.Range[workSheet.Cells[start_row, 1], workSheet.Cells[start_row + row_count - 1, COL_COUNT]].Value2 = data;



                // The date range must be built before the translate call, which fills the
                // template's tags with it and with the row count.
                string strDateRange = GetDateRange(strDateFrom, strDateTo);

                //read template content and replace tags with actual data
                ExcelTranslateClass.TranslateSoList(workSheet, strDateRange, row_count);

                // The totals row sits directly below the data. For example, with 3 rows the data
                // fills rows 7–9 and the totals go in row 10.
                int row_sum_index = start_row + row_count;
                SetRowBold(workSheet, row_sum_index, true);

                // Column 10 holds the totals label. The quantity totals go in columns 12–14 and
                // the currency code in column 15, matching data indexes 11–14.
                int col_index_tmp = 10;

                workSheet.Cells[row_sum_index, col_index_tmp].Value2 = gFun.ReadTextFromLanguage("10131");
                HorizontalAlignment(workSheet, row_sum_index, col_index_tmp, 3);
                workSheet.Cells[row_sum_index, 15].Value2 = oCurrency.CurrencyCode;                //货币
                workSheet.Cells[row_sum_index, 12].Value2 = strTotalQty;                  //数量
                workSheet.Cells[row_sum_index, 13].Value2 = strTotalShippedQty;           //已发货
                workSheet.Cells[row_sum_index, 14].Value2 = strTotalUnshippedQty;         //未发货
                // This picks the column that holds the per-currency labels. The first enabled
                // setting in the chain wins. For example, with adjustment off and other fees on,
                // the labels go in the INDEX_CUSTOM_PRICE3_GOODS_IMPORT column. If none are set,
                // column 17 is used.
                int index_total_amount;
                if (gVar.SysPara.EnabledAdjustment)
                {
                    index_total_amount = INDEX_CUSTOM_PRICE4_GOODS_IMPORT;
                }
                else if (gVar.SysPara.EnabledOtherFeesSales)
                {
                    index_total_amount = INDEX_CUSTOM_PRICE3_GOODS_IMPORT;
                }
                else if (gVar.SysPara.EnabledShippingInSales)
                {
                    index_total_amount = INDEX_CUSTOM_PRICE2_GOODS_IMPORT;
                }
                else if (gVar.SysPara.EnabledSalesTaxedPrice)
                {
                    index_total_amount = INDEX_CUSTOM_PRICE1_GOODS_IMPORT;
                }
                else if (gVar.SysPara.EnabledSalesTax && !gVar.SysPara.EnabledSalesTaxedPrice)
                {
                    index_total_amount = INDEX_WHOLESALE_PRICE_GOODS_IMPORT;
                }
                else
                {
                    index_total_amount = 17;
                }
                // The grand total amount and deposit are prefixed with the report currency's
                // symbol, not a per-row symbol.
                workSheet.Cells[row_sum_index, INDEX_CUSTOM_PRICE5_GOODS_IMPORT].Value2 = oCurrency.CurrencySymbol + strTotalAmount; //金额
                workSheet.Cells[row_sum_index, INDEX_LIMIT_PRICE_GOODS_IMPORT].Value2 = oCurrency.CurrencySymbol + strTotalDeposit; //金额

                // A header row comes first, then one row per currency. For example, with totals in
                // row 10 and two currencies, the header goes in row 11 and the currencies in rows
                // 12 and 13. A null list throws here and ends in the catch.
                if (lstSummaryByCurrency.Count > 0)
                {
                    row_sum_index += 1;
                    workSheet.Cells[row_sum_index, index_total_amount].Value2 = gFun.ReadTextFromLanguage("11756"); //货币
                    HorizontalAlignment(workSheet, row_sum_index, index_total_amount, 3);
                    for (int i = 0; i < lstSummaryByCurrency.Count; i++)
                    {
                        row_sum_index += 1;
                        workSheet.Cells[row_sum_index, index_total_amount].Value2 = lstSummaryByCurrency[i].CurrencyCode; //货币
                        HorizontalAlignment(workSheet, row_sum_index, index_total_amount, 3);
                        workSheet.Cells[row_sum_index, INDEX_CUSTOM_PRICE5_GOODS_IMPORT].Value2 = lstSummaryByCurrency[i].CurrencySymbol + lstSummaryByCurrency[i].TotalAmount; //金额
                        workSheet.Cells[row_sum_index, INDEX_LIMIT_PRICE_GOODS_IMPORT].Value2 = lstSummaryByCurrency[i].CurrencySymbol + lstSummaryByCurrency[i].TotalDeposit; //金额

                    }
                }

                // The selection is moved to the first cell so the saved and displayed workbook
                // opens at the top.
                SelectFirstCell(workSheet, 1);

                //save
                workBook.Save();


                // Excel is shown only after saving. The application and workbook are left running
                // for the user, so they are not released below.
                exlApp.Visible = true;

                hasExportFlag = true;
            }
            catch (Exception ex)
            {
                // Any failure, including a locked target file during the copy, ends here. The
                // method then returns false.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (Mydr != null)
                {
                    if (!Mydr.IsClosed)
                    {
                        Mydr.Close();
                    }
                    Mydr = null;
                }

                // The worksheet COM reference is released on every path, success or failure.
                if (workSheet != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(workSheet);
                    workSheet = null;
                }

                // Only a failed export closes Excel. A successful one must stay open, because it
                // was just made visible to the user.
                if (!hasExportFlag)
                {
                    if (exlApp != null)
                    {
                        KillProcess(exlApp);
                    }
                }
            }

            // This is true only if execution reached the end of the try block.
            return hasExportFlag;
        }
    }
}
