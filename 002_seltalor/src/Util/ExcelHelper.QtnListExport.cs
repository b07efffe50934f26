/*
 * Exports a quotation list to an Excel workbook. It copies a template to a path the user picks,
 * opens the copy through Excel COM interop and shows or hides columns according to system
 * parameters. Each DataTable row is mapped into a 27-column object array, and the whole array is
 * written with one Range assignment starting at worksheet row 7. After the headers are translated,
 * a totals row and optional per-currency summary rows are added under the data. The workbook is
 * then saved and Excel is shown. On any exception the message is displayed, the worksheet COM
 * object is released and the Excel application is passed to KillProcess.
 */
using seltalor.Model;
using MaterialDesignThemes.Wpf;
using MySqlConnector;
using NPOI.HSSF.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Windows;
using Excel = Microsoft.Office.Interop.Excel;

namespace seltalor.Util
{
    partial class ExcelHelper
    {
        /// <summary>
        /// 导出报价单列表
        /// </summary>
        /// <returns></returns>
        public static bool ExportQtnList(Sale.QtnList oUC, System.Data.DataTable dataTable, CurrencyClass oCurrency,  
           string strDateFrom, string strDateTo, string strTotalQty , string strTotalAmount, List<SalesSummaryModel> lstSummaryByCurrency)
        {
            // These COM references are declared outside the try so the finally block can release
            // them, or shut Excel down, whichever step failed.
            Excel.Application xlApp = null;
            Excel.Workbook xlWorkBook = null;
            Excel.Worksheet xlWorkSheet = null;
            MySqlDataReader mdr = null;
            // Missing.Value fills every optional parameter of Workbooks.Open that is left at its
            // default.
            object missValue = Missing.Value;

            // This stays false until the workbook has been saved and shown, and the finally block
            // uses it to decide whether the Excel instance must be ended.
            bool isSucceed = false;

            int xRow;
            int dataCols;
            try
            {
                // The suggested name is a language string followed by the current time string. A
                // null result means the user cancelled, so the method returns false before Excel
                // is started.
                string strFileName = sysFun.SaveAsExcel(gFun.ReadTextFromLanguage("11760") + gFun.GetCurTimeStr(false, false) + ".xlsx");
                if (strFileName == null) { return false; }

                

                // The template overwrites the chosen file (overwrite is true), so any existing
                // file at that path is replaced before it is opened.
                File.Copy(AppDomain.CurrentDomain.BaseDirectory.ToString() + "Resources\\Template\\" + GetPrintTemplateFolderName(false) +  "\\qtn_list.xlsx", strFileName, true);

                xlApp = new Excel.Application();
                xlWorkBook = xlApp.Workbooks.Open(strFileName, missValue, missValue, missValue, missValue, missValue,
                                 missValue, missValue, missValue, missValue, missValue, missValue,
                                 missValue, missValue, missValue);
                // Worksheet indexes in Excel interop start at 1, so this is the first sheet of the
                // template.
                xlWorkSheet = xlWorkBook.Sheets[1];
                string strCurrency;

                xRow = 7;//6从0开始计数表格的第7行

                // These are 1-based worksheet column numbers, one higher than the dataArray
                // indexes below. For example, sheet column 6 shows array index 5 (payment terms),
                // and a hidden column matches an array slot left null.
                ColumnVisibleByColNumber(xlWorkSheet, 6, gVar.SysPara.EnabledSalesPaymentTerms);
                ColumnVisibleByColNumber(xlWorkSheet, 7, gVar.SysPara.EnabledDeliveryWay);

                // Sheet column 14 (tax rate) is shown only when tax is on and taxed-price mode is
                // off. Column 15 (tax amount) is shown whenever tax is on. Columns 13 (untaxed
                // subtotal) and 16 (taxed subtotal) are never visible together.
                ColumnVisibleByColNumber(xlWorkSheet, 14, gVar.SysPara.EnabledSalesTax && !gVar.SysPara.EnabledSalesTaxedPrice);
                ColumnVisibleByColNumber(xlWorkSheet, 15, gVar.SysPara.EnabledSalesTax);
                ColumnVisibleByColNumber(xlWorkSheet, 13, !gVar.SysPara.EnabledSalesTaxedPrice);
                ColumnVisibleByColNumber(xlWorkSheet, 16, gVar.SysPara.EnabledSalesTaxedPrice);
                ColumnVisibleByColNumber(xlWorkSheet, 17, gVar.SysPara.EnabledShippingInSales);
                ColumnVisibleByColNumber(xlWorkSheet, 18, gVar.SysPara.EnabledOtherFeesSales);
                ColumnVisibleByColNumber(xlWorkSheet, 19, gVar.SysPara.EnabledAdjustment);

                ColumnVisibleByColNumber(xlWorkSheet, 12, gVar.SysPara.EnableMCurrencySales);

                ColumnVisibleByColNumber(xlWorkSheet, 21, gVar.SysPara.EnabledQtnCustomFileds && gVar.SysPara.EnabledQtnCustomFiled1);
                ColumnVisibleByColNumber(xlWorkSheet, 22, gVar.SysPara.EnabledQtnCustomFileds && gVar.SysPara.EnabledQtnCustomFiled2);
                ColumnVisibleByColNumber(xlWorkSheet, 23, gVar.SysPara.EnabledQtnCustomFileds && gVar.SysPara.EnabledQtnCustomFiled3);
                ColumnVisibleByColNumber(xlWorkSheet, 24, gVar.SysPara.EnabledQtnCustomFileds && gVar.SysPara.EnabledQtnCustomFiled4);
                ColumnVisibleByColNumber(xlWorkSheet, 25, gVar.SysPara.EnabledQtnCustomFileds && gVar.SysPara.EnabledQtnCustomFiled5);

                int dataRows = dataTable.Rows.Count;

                dataCols = 27;
                object[,] dataArray = new object[dataRows, dataCols];

                // This counter always equals i, because every DataTable row produces exactly one
                // array row.
                int iRowArray = 0;
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    string strCurrencySymbol;

                    strCurrencySymbol = dataTable.Rows[i]["currency_symbol_new"].ToString();
                    strCurrency = dataTable.Rows[i]["currency_code_and_symbol"].ToString();

                    // The serial number is 1-based and stored as a string, so the first quotation
                    // shows "1".
                    dataArray[iRowArray, 0] = (i+1).ToString();
                    dataArray[iRowArray, 1] = dataTable.Rows[i]["voucher_date_new"];
                    dataArray[iRowArray, 2] = dataTable.Rows[i]["voucher_no"];
                    dataArray[iRowArray, 3] = dataTable.Rows[i]["cs_code"];
                    dataArray[iRowArray, 4] = dataTable.Rows[i]["customer_name"];

                    if ( gVar.SysPara.EnabledSalesPaymentTerms)
                    {
                        dataArray[iRowArray, 5] = dataTable.Rows[i]["payment_terms_note"];
                    }
                    if ( gVar.SysPara.EnabledDeliveryWay)
                    {
                        dataArray[iRowArray, 6] = dataTable.Rows[i]["delivery_way_note"];
                    }
                    // Index 8 (description) is filled before index 7 (status). In the sheet,
                    // status therefore lands in column 8 and description in column 9.
                    dataArray[iRowArray, 8] = dataTable.Rows[i]["desc_new"];
                    dataArray[iRowArray, 7] = dataTable.Rows[i]["status_name"].ToString();

                    dataArray[iRowArray, 9] = dataTable.Rows[i]["total_qty_new"].ToString();
                    dataArray[iRowArray, 10] = dataTable.Rows[i]["currency_code_new"].ToString();

                    if (gVar.SysPara.EnableMCurrencySales)
                    {
                        dataArray[iRowArray, 11] = dataTable.Rows[i]["ex_rate_new"].ToString();
                    }
                    // Money values are built by prefixing the row's currency symbol to the
                    // formatted value, so "$" and "120.00" give "$120.00".
                    if (!gVar.SysPara.EnabledSalesTaxedPrice) { 
                        string strValue = dataTable.Rows[i]["subtotal_new"].ToString();
                        dataArray[iRowArray, 12] = strCurrencySymbol + strValue;
                    }
                    if ( gVar.SysPara.EnabledSalesTax)
                    {
                        dataArray[iRowArray, 13] = dataTable.Rows[i]["tax_rate_note"];

                        string strValue = dataTable.Rows[i]["tax_new"].ToString();
                        dataArray[iRowArray, 14] = strCurrencySymbol + strValue;
                    }
                    if (gVar.SysPara.EnabledSalesTaxedPrice)
                    {
                        string strValue = dataTable.Rows[i]["taxed_subtotal_new"].ToString();
                        dataArray[iRowArray, 15] = strCurrencySymbol + strValue;
                    }
                    if (gVar.SysPara.EnabledShippingInSales)
                    {
                        string strValue = dataTable.Rows[i]["shipping_new"].ToString();
                        dataArray[iRowArray, 16] = strCurrencySymbol + strValue;
                    }

                    //和销售退货单不一样，销售单其他费用和调整仍然单独列出，因为销售单一般需要打印给客户看
                    {
                        // This slot is filled even when other fees are disabled. Only the
                        // visibility of sheet column 18 decides whether the value is seen.
                        string strValue = dataTable.Rows[i]["other_fees_new"].ToString();
                        dataArray[iRowArray, 17] = strCurrencySymbol + strValue;
                    }

                    if (gVar.SysPara.EnabledAdjustment)
                    {
                        dataArray[iRowArray, 18] = strCurrencySymbol + dataTable.Rows[i]["adjustment_new"].ToString();
                    }

                    {
                        // The total after discount goes to sheet column 20, which is never hidden,
                        // so every row shows its total.
                        string strValue = dataTable.Rows[i]["total_amount_after_discount_new"].ToString();
                        dataArray[iRowArray, 19] = strCurrencySymbol + strValue;
                    }

                    // A custom field needs both the master switch and its own switch, matching the
                    // visibility rules for sheet columns 21 to 25.
                    if (gVar.SysPara.EnabledQtnCustomFileds)
                    {
                        if (gVar.SysPara.EnabledQtnCustomFiled1)
                        {
                            dataArray[iRowArray, 20] = dataTable.Rows[i]["custom_field1"];
                        }
                        if (gVar.SysPara.EnabledQtnCustomFiled2)
                        {
                            dataArray[iRowArray, 21] = dataTable.Rows[i]["custom_field2"];
                        }
                        if (gVar.SysPara.EnabledQtnCustomFiled3)
                        {
                            dataArray[iRowArray, 22] = dataTable.Rows[i]["custom_field3"];
                        }
                        if (gVar.SysPara.EnabledQtnCustomFiled4)
                        {
                            dataArray[iRowArray, 23] = dataTable.Rows[i]["custom_field4"];
                        }
                        if (gVar.SysPara.EnabledQtnCustomFiled5)
                        {
                            dataArray[iRowArray, 24] = dataTable.Rows[i]["custom_field5"];
                        }
                    }

                    dataArray[iRowArray, 25] = dataTable.Rows[i]["sales_name"];
                    dataArray[iRowArray, 26] = dataTable.Rows[i]["prepared_by_name"];


                    iRowArray++;
                }
                // The range runs from (row 7, column 1) to (row 6 + dataRows, column 27). With 10
                // rows it covers rows 7 to 16 and columns A to AA, and a single Value2 assignment
                // writes all the cells in one COM call.
                var s = xlWorkSheet.Range[xlWorkSheet.Cells[xRow, 1], xlWorkSheet.Cells[xRow + dataRows - 1, dataCols]];
                s.Value2 =  dataArray;

                string strDateRange = GetDateRange(strDateFrom, strDateTo);

                // Translation runs after the data is written and receives the row count.
                ExcelTranslateClass.TranslateQtnList(xlWorkSheet, strDateRange, dataRows);


                //create a empty row 
                int xRowBlank = xRow + dataRows;

                // The totals row is the first row below the data. With 10 data rows it is row 17.
                SetRowBold(xlWorkSheet, xRowBlank, true);

                int iCol = 9;

                // The label goes in column 9, the quantity total in column 10 and the report
                // currency code in column 11, so the totals sit under the matching data columns.
                xlWorkSheet.Cells[xRowBlank, iCol].Value2 =  gFun.ReadTextFromLanguage("10131");
                HorizontalAlignment(xlWorkSheet, xRowBlank, iCol, 3);

                xlWorkSheet.Cells[xRowBlank, 11].Value2 = oCurrency.CurrencyCode;
                xlWorkSheet.Cells[xRowBlank, 10].Value2 = strTotalQty;

                int xCol;
                // xCol picks the last visible column of these before column 20, where the
                // per-currency labels go. For example, with adjustment off and other fees on it is
                // 18; with tax on and taxed price off it falls through to 15.
                if ( gVar.SysPara.EnabledAdjustment)
                {
                    xCol = 19;
                }else if ( gVar.SysPara.EnabledOtherFeesSales)
                {
                    xCol = 18;
                } else if ( gVar.SysPara.EnabledShippingInSales)
                {
                    xCol = 17;

                }
                else
                {
                    if ( gVar.SysPara.EnabledSalesTaxedPrice)
                    {
                        xCol = 16;
                    } else if ( gVar.SysPara.EnabledSalesTax && !gVar.SysPara.EnabledSalesTaxedPrice) {
                        xCol = 15;
                    }
                    else
                    {
                        xCol = 13;

                    }
                }

                // The grand total uses the report currency symbol and sits in column 20, under the
                // per-row totals.
                xlWorkSheet.Cells[xRowBlank, 20].Value2 = oCurrency.CurrencySymbol + strTotalAmount;

                // The summary block is written only when the list has entries: one heading row,
                // then one row per currency. With 10 data rows and two currencies, the heading is
                // on row 18 and the currencies on rows 19 and 20.
                if (lstSummaryByCurrency.Count > 0)
                {

                    xRowBlank ++;
                    xlWorkSheet.Cells[xRowBlank, xCol].Value2 = gFun.ReadTextFromLanguage("11756");

                    HorizontalAlignment(xlWorkSheet, xRowBlank, xCol, 3);

                    for (int i = 0; i < lstSummaryByCurrency.Count; i++)
                    {
                        xRowBlank++;
                        xlWorkSheet.Cells[xRowBlank, xCol].Value2 = lstSummaryByCurrency[i].CurrencyCode;
                        HorizontalAlignment(xlWorkSheet, xRowBlank, xCol, 3);
                        xlWorkSheet.Cells[xRowBlank, 20].Value2 = lstSummaryByCurrency[i].CurrencySymbol + lstSummaryByCurrency[i].TotalAmount;
                    }
                }

                // The workbook is saved before Excel is made visible, and the application is left
                // running so the user can work with the result.
                SelectFirstCell(xlWorkSheet);
                xlWorkBook.Save();
                xlApp.Visible = true;

                isSucceed = true;

            }
            catch (Exception ex)
            {
                // The exception is not rethrown. It is shown to the user and the method returns
                // false.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                //each time you have to release the connection
                if (mdr != null)
                {
                    if (!mdr.IsClosed) mdr.Close();
                    mdr = null;
                }

                if (xlWorkSheet != null)
                {
                    // The worksheet reference is released on every path, whether or not the export
                    // succeeded.
                    Marshal.ReleaseComObject(xlWorkSheet);
                    xlWorkSheet = null;
                }

                // Only a failed export ends the Excel instance. After a success the instance
                // belongs to the visible window the user is working in.
                if (!isSucceed)
                {
                    if (xlApp != null) {
                        // 一个残留的excel 进程无法关闭，当用户退出程序
                        KillProcess(xlApp);

                    }
                }
            }
            // This is true only when every step through the save and showing Excel has finished.
            return isSucceed;
        }


    }
}
