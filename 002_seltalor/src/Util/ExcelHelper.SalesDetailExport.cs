/*
 * Builds a sales-detail Excel report from a DataTable of sales rows. It copies an .xlsx template
 * to a path the user picks and opens it through Excel interop. Columns are shown or hidden from
 * the global system settings in gVar.SysPara, then every data row is packed into one object array
 * and written in a single range assignment starting at row 7. A grand-total row comes next,
 * followed by an optional block of per-currency subtotals. On success the workbook is saved and
 * left open in a visible Excel window; on failure the Excel process is ended.
 */
using System;
using System.Data;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using Excel = Microsoft.Office.Interop.Excel;
using MySqlConnector;
using seltalor.Model;
using System.Linq.Expressions;
using static seltalor.Util.gFun;
using System.Runtime.Remoting.Messaging;
using System.Collections.Generic;

namespace seltalor.Util
{
    internal partial class ExcelHelper
    {
        /// <summary>
        /// Export Sales Details
        /// </summary>
        public static bool ExportSalesDetail(
            DataTable dataTable, string strDateFrom, string strDateTo, string strTotalQty, string strCurrencyCodeTotal, string strCurrencySymbolTotal, string strTotalAmount, string strTotalTaxedAmount,
            string strTotalTax, bool blnShowCurrencySymbol, List<SalesSummaryModel> lstSummaryByCurrency)
        {
            // The interop handles start as null so the finally block can tell how far setup got
            // before releasing the sheet or ending Excel.
            Excel.Application oXL = null;
            Excel.Workbook oWB = null;
            Excel.Worksheet oSheet = null;
            object misValue = Missing.Value;
            // Set only after the workbook is saved and shown; the finally block reads it to decide
            // whether Excel must be ended.
            bool blnExcelCreated = false;
            string strDateRange = "";
            try
            {
                string strTitle = gFun.ReadTextFromLanguage("11174");
                strDateRange = GetDateRange(strDateFrom, strDateTo);
                // The default file name is the translated title plus the date range. When no path
                // comes back, nothing is copied or opened, and the method returns false.
                string strPath = sysFun.SaveAsExcel(strTitle + strDateRange + ".xlsx");
                if (strPath == null)
                {
                    return false;
                }

                /*********************to change cursor to Hour Glass***************************/
                Mouse.OverrideCursor = Cursors.Wait;


                // Copies the template with overwrite set to true, so an existing file at the
                // chosen path is replaced. All later edits go to the copy, never to the template
                // under Resources\Template.
                System.IO.File.Copy(AppDomain.CurrentDomain.BaseDirectory.ToString() + "Resources\\Template\\" + GetPrintTemplateFolderName(false) + "\\sales_details.xlsx", strPath, true);

                oXL = new Excel.Application();
                oWB = oXL.Workbooks.Open(strPath);
                // Interop sheet indexes are 1-based, so this is the first worksheet of the
                // template.
                oSheet = oWB.Sheets[1];

                int i = 0;
                int intStartRow, intStartColumn = 1;

                // Data rows start at row 7, and row 6 (intStartRow - 1) holds the column headings
                // that the UDF names overwrite below.
                intStartRow = 7;

                //1. item BaseInfo (brand & model & spec) ------------------------
                SetVisibleGridForItemBaseInfo(oSheet, 8, 9, 11, 12);

                //1.4 UDF
                ColumnVisibleByColNumber(oSheet, INDEX_RETAIL_PRICE_LU_GOODS_IMPORT, gVar.SysPara.EnabledGoodsUDF1);
                // Each goods UDF column is hidden or shown by its own flag. The heading text below
                // is written only when the master EnabledGoodsUDF flag is also on.
                ColumnVisibleByColNumber(oSheet, INDEX_WHOLESALE_PRICE_LU_GOODS_IMPORT, gVar.SysPara.EnabledGoodsUDF2);
                ColumnVisibleByColNumber(oSheet, INDEX_CUSTOM_PRICE1_LU_GOODS_IMPORT, gVar.SysPara.EnabledGoodsUDF3);
                ColumnVisibleByColNumber(oSheet, INDEX_CUSTOM_PRICE2_LU_GOODS_IMPORT, gVar.SysPara.EnabledGoodsUDF4);
                ColumnVisibleByColNumber(oSheet, INDEX_CUSTOM_PRICE3_LU_GOODS_IMPORT, gVar.SysPara.EnabledGoodsUDF5);

                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    if (gVar.SysPara.EnabledGoodsUDF1)
                    {
                        oSheet.Cells[intStartRow - 1, INDEX_RETAIL_PRICE_LU_GOODS_IMPORT].value = gVar.SysPara.GoodsUDFName1;
                    }

                    if (gVar.SysPara.EnabledGoodsUDF2)
                    {
                        oSheet.Cells[intStartRow - 1, INDEX_WHOLESALE_PRICE_LU_GOODS_IMPORT].value = gVar.SysPara.GoodsUDFName2;
                    }

                    if (gVar.SysPara.EnabledGoodsUDF3)
                    {
                        oSheet.Cells[intStartRow - 1, INDEX_CUSTOM_PRICE1_LU_GOODS_IMPORT].value = gVar.SysPara.GoodsUDFName3;
                    }

                    if (gVar.SysPara.EnabledGoodsUDF4)
                    {
                        oSheet.Cells[intStartRow - 1, INDEX_CUSTOM_PRICE2_LU_GOODS_IMPORT].value = gVar.SysPara.GoodsUDFName4;
                    }

                    if (gVar.SysPara.EnabledGoodsUDF5)
                    {
                        oSheet.Cells[intStartRow - 1, INDEX_CUSTOM_PRICE3_LU_GOODS_IMPORT].value = gVar.SysPara.GoodsUDFName5;
                    }

                }

                ColumnVisibleByColNumber(oSheet, INDEX_CUSTOM_PRICE5_LU_GOODS_IMPORT, gVar.SysPara.EnabledBatchNo);
                ColumnVisibleByColNumber(oSheet, INDEX_LIMIT_PRICE_LU_GOODS_IMPORT, gVar.SysPara.EnabledExpirationDate);

                //2.2 base-info
                if ((gVar.PrimaryCurrency.CurrencyCode != null) && (gVar.PrimaryCurrency.CurrencyCode.Length > 0))
                {
                    ColumnVisibleByColNumber(oSheet, 15, true);
                }
                else
                {
                    ColumnVisibleByColNumber(oSheet, 15, false);
                }

                // Sheet column 16 receives the exchange-rate slot, and column 18 the discount
                // slot. Each column is hidden together with the setting that fills it.
                ColumnVisibleByColNumber(oSheet, 16, gVar.SysPara.EnableMCurrencySales);

                ColumnVisibleByColNumber(oSheet, 18, gVar.SysPara.EnabledSingleRowDiscount);

                ColumnVisibleByColNumber(oSheet, INDEX_WHOLESALE_PRICE_GOODS_IMPORT, gVar.SysPara.EnabledSingleRowDiscount);

                // The four tax-related columns share the single EnabledSalesTax flag, so they are
                // always hidden or shown together.
                ColumnVisibleByColNumber(oSheet, INDEX_CUSTOM_PRICE2_GOODS_IMPORT, gVar.SysPara.EnabledSalesTax);
                ColumnVisibleByColNumber(oSheet, INDEX_CUSTOM_PRICE3_GOODS_IMPORT, gVar.SysPara.EnabledSalesTax);
                ColumnVisibleByColNumber(oSheet, INDEX_CUSTOM_PRICE4_GOODS_IMPORT, gVar.SysPara.EnabledSalesTax);
                ColumnVisibleByColNumber(oSheet, INDEX_CUSTOM_PRICE5_GOODS_IMPORT, gVar.SysPara.EnabledSalesTax);


                ExcelTranslateClass.TranslateSalesDetails(oSheet, dataTable.Rows.Count);

                // These are zero-based slots in the row array. Slot k is written to sheet column
                // intStartColumn + k, which is k + 1. For example, DISPLAY_QTY_PI 13 lands in
                // column 14, where the total quantity is also written.
                int DISPLAY_BARCODE_PI = 7;
                int DISPLAY_BRAND_NAME_PI = 8;
                int DISPLAY_GOODSNAME_PI = 9;
                int DISPLAY_MODEL_PI = 10;
                int DISPLAY_SPEC_PI = 11;
                int DISPLAY_UOM_PI = 12;
                int DISPLAY_QTY_PI = 13;

                int DISPLAY_CURRENCY_CODE_PI = 14;
                int DISPLAY_EX_RATE_PI = 15;
                int DISPLAY_UPRICE_PI = 16;
                int DISPLAY_DPRICE_PI = 17;

                int DISPLAY_DISCPRICE_PI = 18;

                // Export Data
                int rowCnt = dataTable.Rows.Count;

                string strCurrencySymbol, strCurrencyNew;

                //BY ROW
                int colCnt = INDEX_UDF2_GOODS_IMPORT;
                // The array has one row per DataTable row and INDEX_UDF2_GOODS_IMPORT columns.
                // Slots that a disabled setting skips stay null and arrive in Excel as empty
                // cells.
                object[,] arr = new object[rowCnt, colCnt];
                for (i = 0; i < dataTable.Rows.Count; i++)
                {
                    

                    // Each row carries its own currency symbol, which is prefixed to every money
                    // value in that row. When blnShowCurrencySymbol is false it is blanked, so the
                    // amounts are written as plain numbers.
                    strCurrencySymbol = dataTable.Rows[i]["currency_symbol_new"].ToString();
                    if (blnShowCurrencySymbol == false)
                    {
                        strCurrencySymbol = "";
                    }
                    
                    strCurrencyNew = dataTable.Rows[i]["currency_code_and_symbol"].ToString();
                    //SNo
                    arr[i, 0] = (i + 1).ToString();
                    // Doc Date	
                    arr[i, 1] = dataTable.Rows[i]["voucher_date_new"].ToString();
                    // Doc No
                    arr[i, 2] = dataTable.Rows[i]["doc_no"].ToString();
                    // Cust Code
                    arr[i, 3] = dataTable.Rows[i]["cs_code"].ToString();
                    // Cust Name
                    arr[i, 4] = dataTable.Rows[i]["customer_name"].ToString();

                    // Cust PO
                    if (gVar.SysPara.EnabledCustomerPONo)
                    {
                        // Slot 5 is filled only when customer PO numbers are enabled. Otherwise it
                        // stays null.
                        arr[i, 5] = dataTable.Rows[i]["customer_po_no"].ToString();
                    }

                    // Product ID
                    arr[i, 6] = dataTable.Rows[i]["goods_code"].ToString();

                    //2.4 fields -- depend on BASE INFO --------------------------
                    if (gVar.SysPara.EnabledBarcode)
                    {
                        arr[i, DISPLAY_BARCODE_PI] = dataTable.Rows[i]["barcode"].ToString();
                    }

                    if (gVar.SysPara.EnabledBrand)
                    {
                        arr[i, DISPLAY_BRAND_NAME_PI] = dataTable.Rows[i]["brand_name"].ToString();
                    }

                    //Product Name
                    arr[i, DISPLAY_GOODSNAME_PI] = dataTable.Rows[i]["goods_name"].ToString();

                    if (gVar.SysPara.EnabledModel)
                    {
                        arr[i, DISPLAY_MODEL_PI] = dataTable.Rows[i]["model"].ToString();
                    }

                    if (gVar.SysPara.EnabledSpec)
                    {
                        arr[i, DISPLAY_SPEC_PI] = dataTable.Rows[i]["spec"].ToString();
                    }

                    if (gVar.SysPara.EnabledGoodsUDF)
                    {
                        if (gVar.SysPara.EnabledGoodsUDF1)
                        {
                            arr[i, INDEX_LIMIT_PRICE_GOODS_IMPORT] = dataTable.Rows[i]["goods_udf1"].ToString();
                        }

                        if (gVar.SysPara.EnabledGoodsUDF2)
                        {
                            arr[i, INDEX_RETAIL_PRICE_LU_GOODS_IMPORT] = dataTable.Rows[i]["goods_udf2"].ToString();
                        }

                        if (gVar.SysPara.EnabledGoodsUDF3)
                        {
                            arr[i, INDEX_WHOLESALE_PRICE_LU_GOODS_IMPORT] = dataTable.Rows[i]["goods_udf3"].ToString();
                        }

                        if (gVar.SysPara.EnabledGoodsUDF4)
                        {
                            arr[i, INDEX_CUSTOM_PRICE1_LU_GOODS_IMPORT] = dataTable.Rows[i]["goods_udf4"].ToString();
                        }

                        if (gVar.SysPara.EnabledGoodsUDF5)
                        {
                            arr[i, INDEX_CUSTOM_PRICE2_LU_GOODS_IMPORT] = dataTable.Rows[i]["goods_udf5"].ToString();
                        }

                    }

                    // Warehouse
                    arr[i, INDEX_CUSTOM_PRICE3_LU_GOODS_IMPORT] = dataTable.Rows[i]["warehouse_name"].ToString();
                    // The batch slot depends on EnabledBatchNo. The expiry-date slot needs both
                    // EnabledBatchNo and EnabledExpirationDate, so expiry dates are never written
                    // without batch numbers.
                    if (gVar.SysPara.EnabledBatchNo)
                    {
                        // Batch
                        arr[i, INDEX_CUSTOM_PRICE4_LU_GOODS_IMPORT] = dataTable.Rows[i]["batch_no"].ToString();

                        // Expiry Date
                        if (gVar.SysPara.EnabledExpirationDate)
                        {
                            arr[i, INDEX_CUSTOM_PRICE5_LU_GOODS_IMPORT] = dataTable.Rows[i]["displayed_expiration_date"].ToString();
                        }

                    }

                    // UOM
                    arr[i, DISPLAY_UOM_PI] = dataTable.Rows[i]["unit_name_new"].ToString();

                    // Qty
                    arr[i, DISPLAY_QTY_PI] = dataTable.Rows[i]["qty_new"].ToString();

                    // Curr
                    if ((gVar.PrimaryCurrency.CurrencyCode != null) && (gVar.PrimaryCurrency.CurrencyCode.Length > 0))
                    {
                        arr[i, DISPLAY_CURRENCY_CODE_PI] = dataTable.Rows[i]["currency_code_new"].ToString();
                    }

                    if (gVar.SysPara.EnableMCurrencySales)
                    {
                        arr[i, DISPLAY_EX_RATE_PI] = dataTable.Rows[i]["ex_rate_new"].ToString();
                    }

                    // Unit Price
                    arr[i, DISPLAY_UPRICE_PI] = strCurrencySymbol + dataTable.Rows[i]["unit_price_new"].ToString();

                    if (gVar.SysPara.EnabledSingleRowDiscount)
                    {
                        // Disc %
                        arr[i, DISPLAY_DPRICE_PI] = dataTable.Rows[i]["discount_rate_new"].ToString();

                        // Discount
                        arr[i, DISPLAY_DISCPRICE_PI] = strCurrencySymbol + dataTable.Rows[i]["disc_price_new"].ToString();

                    }
                    // Amount
                    arr[i, INDEX_WHOLESALE_PRICE_GOODS_IMPORT] = strCurrencySymbol + dataTable.Rows[i]["amount_new"].ToString();

                    if (gVar.SysPara.EnabledSalesTax)
                    {
                        // All four tax values come from the same row and are written only when
                        // sales tax is enabled. This matches the column visibility set above.
                        arr[i, INDEX_CUSTOM_PRICE1_GOODS_IMPORT] = dataTable.Rows[i]["tax_rate_new"].ToString();
                        arr[i, INDEX_CUSTOM_PRICE2_GOODS_IMPORT] = strCurrencySymbol + dataTable.Rows[i]["taxed_price_new"].ToString();
                        arr[i, INDEX_CUSTOM_PRICE4_GOODS_IMPORT] = strCurrencySymbol + dataTable.Rows[i]["tax_new"].ToString();
                        arr[i, INDEX_CUSTOM_PRICE3_GOODS_IMPORT] = strCurrencySymbol + dataTable.Rows[i]["taxed_amount_new"].ToString();
                    }

                    // Remark  
                    arr[i, INDEX_CUSTOM_PRICE5_GOODS_IMPORT] = dataTable.Rows[i]["remark"].ToString();

                    // Ref SO
                    arr[i, INDEX_LIMIT_PRICE_LU_GOODS_IMPORT] = dataTable.Rows[i]["so_no"].ToString();

                    // Salesperson
                    arr[i, INDEX_REMARK_GOODS_IMPORT] = dataTable.Rows[i]["sales_name"].ToString();

                    // Prepared By
                    arr[i, INDEX_ENABLE_BATCH_NO] = dataTable.Rows[i]["prepared_by_name"].ToString();

                    // Doc Type
                    arr[i, INDEX_UDF1_GOODS_IMPORT] = dataTable.Rows[i]["doc_type"].ToString();

                }


                Excel.Range writeToRange;
                // The target range covers intStartRow through intStartRow + rowCnt - 1 and columns
                // 1 through colCnt, so its shape equals the array. Assigning Value2 once sends
                // every cell in a single interop call rather than one call per cell.
                writeToRange = oSheet.Range[oSheet.Cells[intStartRow, intStartColumn], oSheet.Cells[intStartRow + rowCnt - 1, colCnt]];
                writeToRange.Value2 = arr;

                // The total row sits directly under the last data row. For example, with 10 rows
                // the data fills rows 7 to 16 and the totals go on row 17.
                int intTotalRow = intStartRow + rowCnt;
                SetRowBold(oSheet, intTotalRow, true);
                // The translated total label goes in column 13, the same column as the UOM slot.
                // The quantity total lands in column 14, matching DISPLAY_QTY_PI.
                oSheet.Cells[intTotalRow, 13].Value2 = gFun.ReadTextFromLanguage("10131");

                HorizontalAlignment(oSheet, intTotalRow, 13, 3);

                oSheet.Cells[intTotalRow, 15].Value2 = strCurrencyCodeTotal;
                oSheet.Cells[intTotalRow, 14].Value2 = strTotalQty;
                // The totals use 1-based sheet column numbers directly. They carry the
                // caller-supplied total symbol rather than any row's symbol.
                oSheet.Cells[intTotalRow, INDEX_CUSTOM_PRICE1_GOODS_IMPORT].Value2 = strCurrencySymbolTotal + strTotalAmount;

                if (gVar.SysPara.EnabledSalesTax)
                {
                    // The tax totals are written only under the same EnabledSalesTax setting that
                    // shows those columns.
                    oSheet.Cells[intTotalRow, INDEX_CUSTOM_PRICE4_GOODS_IMPORT].Value2 = strCurrencySymbolTotal + strTotalTaxedAmount;
                    oSheet.Cells[intTotalRow, INDEX_CUSTOM_PRICE5_GOODS_IMPORT].Value2 = strCurrencySymbolTotal + strTotalTax;

                }


                SetRowBold(oSheet, intTotalRow, true);


                //Summary By Currency
                if (lstSummaryByCurrency.Count > 0)
                {
                    int intColumnOffset;
                    // The heading column depends on EnabledSingleRowDiscount. Column 17 is used
                    // when the discount columns are off.
                    if (gVar.SysPara.EnabledSingleRowDiscount)
                    {
                        intColumnOffset = INDEX_WHOLESALE_PRICE_GOODS_IMPORT;
                    }
                    else
                    {
                        intColumnOffset = 17;
                    }

                    // The summary starts one row below the totals, with a heading row and then one
                    // row per currency. In the 10-row example, the heading is on row 18 and two
                    // currencies go on rows 19 and 20.
                    intTotalRow += 1;
                    oSheet.Cells[intTotalRow, intColumnOffset].Value2 = gFun.ReadTextFromLanguage("11756");
                    HorizontalAlignment(oSheet, intTotalRow, intColumnOffset, 3);

                    for (i = 0; i < lstSummaryByCurrency.Count; i++)
                    {
                        intTotalRow += 1;
                        oSheet.Cells[intTotalRow, intColumnOffset].Value2 = lstSummaryByCurrency[i].CurrencyCode;
                        HorizontalAlignment(oSheet, intTotalRow, intColumnOffset, 3);
                        // Each currency row uses its own symbol and amounts from the list entry,
                        // in the same columns as the grand totals.
                        oSheet.Cells[intTotalRow, INDEX_CUSTOM_PRICE1_GOODS_IMPORT].Value2 = lstSummaryByCurrency[i].CurrencySymbol + lstSummaryByCurrency[i].TotalAmount;

                        if (gVar.SysPara.EnabledSalesTax)
                        {
                            oSheet.Cells[intTotalRow, INDEX_CUSTOM_PRICE4_GOODS_IMPORT].Value2 = lstSummaryByCurrency[i].CurrencySymbol + lstSummaryByCurrency[i].TotalTaxedAmount;
                            oSheet.Cells[intTotalRow, INDEX_CUSTOM_PRICE5_GOODS_IMPORT].Value2 = lstSummaryByCurrency[i].CurrencySymbol + lstSummaryByCurrency[i].TotalTax;
                        }
                    }

                }

                // Reset Cursor
                SelectFirstCell(oSheet, 1);

                // The workbook is saved to the copied path before Excel is made visible, so the
                // file on disk already holds the full report when the user sees it.
                oWB.Save();

                oXL.Visible = true;

                // The flag is set only after Save and Visible succeed. It keeps the finally block
                // from closing the Excel window that is now handed to the user.
                blnExcelCreated = true;
                return true;

            }
            catch (Exception e)
            {
                // Any failure, including from file copy, interop or a missing DataTable column, is
                // shown to the user as a message box, and the method returns false.
                MessageBox.Show(e.Message);
                return false;
            }
            finally
            {
                if (oSheet != null)
                {
                    // The sheet's COM reference is released on every path, whether the export
                    // succeeded or failed.
                    Marshal.ReleaseComObject(oSheet);
                    oSheet = null;
                }
                if ((blnExcelCreated == false) && (oXL != null))
                {
                    // Excel is ended only when the export did not finish and an Excel instance was
                    // started. A successful export leaves it running for the user.
                    KillProcess(oXL);
                }

                /*********************to change cursor back to Arrow***************************/
                Mouse.OverrideCursor = null;

            }
        }

    }
}
