/*
 * Exports two Excel workbooks through Office interop: a batch-number inventory list and a customer
 * list. Each method asks for a save path, copies a template workbook there, opens it in a new
 * Excel instance, and fills an in-memory object array from the DataTable. It writes that array
 * into the sheet in one range assignment, then saves and leaves Excel visible for the user. Both
 * share the same cleanup in finally: the sheet COM reference is released, and KillProcess runs on
 * the Excel application only when the export did not succeed.
 */
using Microsoft.Win32;
using Excel = Microsoft.Office.Interop.Excel;
using System;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Data;
using System.Windows;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.Util;
using seltalor.Sales;
using System.Windows.Controls;
using MySqlConnector;
using Excel2 = Microsoft.Office.Interop.Excel;

namespace seltalor.Util
{
    partial class ExcelHelper
    {
        /// <summary>
        /// Returns true once the workbook is saved and shown. Returns false when no save path is
        /// chosen or when any step throws, after showing the exception message.
        /// </summary>
        public static bool ExportBatchNoList(DataTable dataTable, string strDate,  string strCurWarehouseName)
        {//import_batch_no_list
            Excel.Application excel = null;
            Excel.Workbook workBook = null;
            Excel.Worksheet sheet = null;
            object miss = Missing.Value;

            MySqlDataReader myReader = null; ;

            int row, myRowStart;
            int rowcount, num, colnum;
            string strFilePath;
            string strExportFileName;
            bool result = false;

            try
            {
                // The suggested file name is a language text, then the current time string, then
                // ".xlsx".
                strExportFileName = gFun.ReadTextFromLanguage("10703") + gFun.GetCurTimeStr(false, false) + ".xlsx";
                strFilePath = sysFun.SaveAsExcel(strExportFileName, null);

                // A null path ends the export before the template is copied or Excel is started.
                if (strFilePath == null)
                {
                    return false;
                }

                string strFileName = "export_batch_no_list.xlsx";

                // Copies the template to the chosen path with overwrite enabled, so an existing
                // file at that path is replaced; all later edits go to the copy.
                File.Copy(AppDomain.CurrentDomain.BaseDirectory.ToString() + @"Resources\Template\" + GetPrintTemplateFolderName(false, 363) + @"\" + strFileName, strFilePath, true);//将模板文件拷贝出来

                excel = new Excel.Application();
                workBook = excel.Workbooks.Open(strFilePath);
                sheet = (Excel.Worksheet)workBook.Sheets[1];

                // Data rows start at row 7; the header row that receives the user-defined field
                // names is row 6 (myRowStart - 1).
                myRowStart = 7;

                SetVisibleGridForItemBaseInfo(sheet, 3, 5, 7, 8);

                //备用
                if (gVar.SysPara.EnabledGoodsUDF1)
                {
                    // Each user-defined field flag shows or hides its own column. When a flag is
                    // on, the configured display name is written into that column's header cell:
                    // I6, J6, K6, L6 or M6 for fields 1 to 5.
                    sheet.Columns[COLUMN_MULTI_SPEC2_RANGE_GOODS_IMPORT, miss].EntireColumn.Hidden = false;
                    sheet.Cells[myRowStart - 1, "I"].value = gVar.SysPara.GoodsUDFName1;
                }
                else
                {
                    sheet.Columns[COLUMN_MULTI_SPEC2_RANGE_GOODS_IMPORT, miss].EntireColumn.Hidden = true;
                }

                if (gVar.SysPara.EnabledGoodsUDF2)
                {
                    sheet.Columns[COLUMN_MULTI_SPEC3_RANGE_GOODS_IMPORT, miss].EntireColumn.Hidden = false;
                    sheet.Cells[myRowStart - 1, "J"].value = gVar.SysPara.GoodsUDFName2;
                }
                else
                {
                    sheet.Columns[COLUMN_MULTI_SPEC3_RANGE_GOODS_IMPORT, miss].EntireColumn.Hidden = true;
                }

                if (gVar.SysPara.EnabledGoodsUDF3)
                {
                    sheet.Columns["K:K", miss].EntireColumn.Hidden = false;
                    sheet.Cells[myRowStart - 1, "K"].value = gVar.SysPara.GoodsUDFName3;
                }
                else
                {
                    sheet.Columns["K:K", miss].EntireColumn.Hidden = true;
                }

                if (gVar.SysPara.EnabledGoodsUDF4)
                {
                    sheet.Columns["L:L", miss].EntireColumn.Hidden = false;
                    sheet.Cells[myRowStart - 1, "L"].value = gVar.SysPara.GoodsUDFName4;
                }
                else
                {
                    sheet.Columns["L:L", miss].EntireColumn.Hidden = true;
                }

                if (gVar.SysPara.EnabledGoodsUDF5)
                {
                    sheet.Columns["M:M", miss].EntireColumn.Hidden = false;
                    sheet.Cells[myRowStart - 1, "M"].value = gVar.SysPara.GoodsUDFName5;
                }
                else
                {
                    sheet.Columns["M:M", miss].EntireColumn.Hidden = true;
                }

                if (gVar.SysPara.EnabledExpirationDate)
                {
                    // Columns Q:R are sheet columns 17 and 18, which receive array indices 16 and
                    // 17: the displayed expiration date and the days until expiration.
                    sheet.Columns["Q:R", miss].EntireColumn.Hidden = false;
                }
                else
                {
                    sheet.Columns["Q:R", miss].EntireColumn.Hidden = true;
                }

                //多单位
                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    // Columns U:W are sheet columns 21 to 23, hidden together when double units
                    // are off.
                    sheet.Columns["U:W", miss].EntireColumn.Hidden = false;
                }
                else
                {
                    sheet.Columns["U:W", miss].EntireColumn.Hidden = true;
                }

                rowcount = dataTable.Rows.Count;
                // The array width, and so the last written column, comes from this constant. The
                // header visibility above assumes the template's column layout matches the array
                // indices used below.
                colnum = INDEX_CUSTOM_PRICE4_GOODS_IMPORT;

                //将数据放到一个数组里，然后一次性导出EXCEL,这样性能比循环导出EXECL性能高
                object[,] dArr = new object[rowcount, colnum];

                num = 0;

                for (row = 0; row < dataTable.Rows.Count; row++)
                {
                    // num and row advance together, so num always equals row. The first column
                    // holds a 1-based sequence number, e.g. 1, 2, 3 for three rows.
                    dArr[num, 0] = row + 1;
                    dArr[num, 1] = dataTable.Rows[row]["goods_code"].ToString();
                    dArr[num, 2] = dataTable.Rows[row]["barcode"].ToString();
                    dArr[num, 3] = dataTable.Rows[row]["category_name"].ToString();

                    //品牌
                    if (gVar.SysPara.EnabledBrand)
                    {
                        // When brands are disabled, index 4 stays null and that cell gets no
                        // value.
                        dArr[num, 4] = dataTable.Rows[row]["brand_name"].ToString();
                    }

                    dArr[num, 5] = dataTable.Rows[row]["goods_name"].ToString();
                    dArr[num, 6] = dataTable.Rows[row]["model"].ToString();
                    dArr[num, 7] = dataTable.Rows[row]["spec"].ToString();

                    //自定义
                    if (gVar.SysPara.EnabledGoodsUDF)
                    {
                        // These five values are filled under the single EnabledGoodsUDF flag,
                        // while the column visibility above follows the per-field flags
                        // EnabledGoodsUDF1 to EnabledGoodsUDF5.
                        dArr[num, 8] = dataTable.Rows[row]["goods_udf1"].ToString();
                        dArr[num, 9] = dataTable.Rows[row]["goods_udf2"].ToString();
                        dArr[num, 10] = dataTable.Rows[row]["goods_udf3"].ToString();
                        dArr[num, 11] = dataTable.Rows[row]["goods_udf4"].ToString();
                        dArr[num, 12] = dataTable.Rows[row]["goods_udf5"].ToString();
                    }

                    dArr[num, 13] = dataTable.Rows[row]["remark"].ToString();
                    dArr[num, 14] = dataTable.Rows[row]["warehouse_name"].ToString();
                    dArr[num, 15] = dataTable.Rows[row]["batch_no"].ToString();

                     if (gVar.SysPara.EnabledExpirationDate)
                    {
                        // Filled only with expiration dates enabled, matching the Q:R visibility
                        // switch above; otherwise both elements stay null.
                        dArr[num, 16] = dataTable.Rows[row]["displayed_expiration_date"].ToString();
                        dArr[num, 17] = dataTable.Rows[row]["days_until_expiration"].ToString();
                    }

                    dArr[num, 18] = dataTable.Rows[row]["small_unit_name"].ToString();
                    dArr[num, INDEX_WHOLESALE_PRICE_GOODS_IMPORT] = dataTable.Rows[row]["batch_no_inventory_small_unit"].ToString();

                    //多单位
                    if (gVar.SysPara.EnabledDoubleUnits)
                    {
                        // The big-unit name, big-unit stock and conversion rate are set only with
                        // double units enabled; otherwise these elements stay null.
                        dArr[num,  INDEX_CUSTOM_PRICE1_GOODS_IMPORT] = dataTable.Rows[row]["big_unit_name"].ToString();
                        dArr[num, INDEX_CUSTOM_PRICE2_GOODS_IMPORT] = dataTable.Rows[row]["batch_no_inventory_big_unit"].ToString();
                        dArr[num, INDEX_CUSTOM_PRICE3_GOODS_IMPORT] = dataTable.Rows[row]["new_unit_conversion_rate"].ToString();
                    }

                    num++;
                }

                // Writes the whole array in one call. For example, 3 data rows fill rows 7 to 9,
                // from column 1 to column colnum.
                sheet.Range[sheet.Cells[myRowStart, 1], sheet.Cells[myRowStart + rowcount - 1, colnum]].Value2 = dArr;//向表格内写入数值
                // Runs after the data write and receives rowcount along with the date and
                // warehouse name.
                ExcelTranslateClass.TranslateBatchNoList(sheet, strDate, strCurWarehouseName, rowcount);

                SelectFirstCell(sheet, 1);
                // Saved before Excel is made visible, so the file on disk already holds the
                // exported data when the user sees it.
                workBook.Save();

                // On success Excel keeps running and visible; the finally block does not kill it
                // because result is true.
                excel.Visible = true;
                result = true;
            }
            catch (Exception objEx)
            {
                // After this return, finally still runs with result false, so the started Excel
                // instance is passed to KillProcess.
                System.Windows.MessageBox.Show(objEx.Message);
                return false;
            }
            finally
            {
                if (myReader != null)
                {
                    if (!myReader.IsClosed)
                    {
                        myReader.Close();
                    }
                    myReader = null;
                }

                if (sheet != null)
                {
                    // Releases the worksheet's COM reference whether or not the export succeeded.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(sheet);
                    sheet = null;
                }


                // Only a failed export tears down Excel; a successful one hands the open workbook
                // to the user.
                if (!result)
                {
                    if (excel != null)
                    {
                        KillProcess(excel);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Async because the validation setup and the per-row contact lookup are awaited. Progress
        /// is reported through oUC.ShowProgressBar: 15 after setup, rising with each row to 95,
        /// then 100 after the sheet write.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> ExportCustomer(Customer oUC, DataTable dataTable)
        {//import_customer
            Excel.Application excel = null;
            Excel.Workbook workBook = null;
            Excel.Worksheet sheet = null;
            object miss = Missing.Value;

            MySqlDataReader myReader = null;
            int rowcount, num, i, col, myRowStart;
            string strFilePath;
            string strFileName;
            string strExportFileName;
            bool result = false;

            try
            {
                // The name is kept without an extension; ".xlsx" is appended only when it is
                // passed to the save dialog.
                strExportFileName = gFun.ReadTextFromLanguage("10652") + gFun.GetCurTimeStr(false, false);
                strFileName = "import_customer.xlsx";
                strFilePath = sysFun.SaveAsExcel(strExportFileName + ".xlsx", null);

                if (strFilePath == null)
                {
                    return false;
                }

                File.Copy(AppDomain.CurrentDomain.BaseDirectory.ToString() + @"Resources\Template\" + GetPrintTemplateFolderName(false, INDEX_CUSTOM_PRICE3_LU_GOODS_IMPORT) + @"\" + strFileName, strFilePath, true);//将模板文件拷贝出来

                excel = new Excel.Application();
                workBook = excel.Workbooks.Open(strFilePath);
                sheet = (Excel.Worksheet)workBook.Sheets[1];

                // Data starts at row 9 and spans 18 columns (A to R); row 8 is the header row.
                myRowStart = 9;
                rowcount = dataTable.Rows.Count;
                col = 18;

                //将数据放到一个数组里，然后一次性导出EXCEL,这样性能比循环导出EXECL性能高
                object[,] dArr = new object[rowcount, col];

                // Translation runs before the data is placed and before rows 2 to 6 are hidden.
                ExcelTranslateClass.TranslateImportCustomer(sheet, false, rowcount);

                for (i = 2; i <= 6; i++)
                {
                    // Hides template rows 2 through 6 of the exported sheet.
                    sheet.Rows[i, miss].EntireRow.Hidden = true;
                }

                // Overwrites the header cell in column E of row 8 (myRowStart - 1) with a language
                // text.
                sheet.Cells[myRowStart - 1, 5].value = gFun.ReadTextFromLanguage("10782");

                // Awaited before the row loop, so the validation setup is complete before any data
                // is prepared.
                await PrepareValidationForSales(sheet, true);
                oUC.ShowProgressBar(15);

                num = 0;
                for (i = 0; i < dataTable.Rows.Count; i++)
                {
                    // Most fields are copied as raw cell objects rather than strings; description
                    // and delivery way are converted with ToString.
                    dArr[num, 0] = dataTable.Rows[i]["cs_code"];
                    dArr[num, 1] = dataTable.Rows[i]["cs_name"];
                    dArr[num, 2] = dataTable.Rows[i]["price_level_name"];
                    dArr[num, 3] = dataTable.Rows[i]["currency_code"];
                    dArr[num, 4] = dataTable.Rows[i]["due_new"];
                    dArr[num, 6] = dataTable.Rows[i]["category_name"];

                    if (gVar.SysPara.EnabledSalesPaymentTerms)
                    {
                        // Index 7 stays null when sales payment terms are disabled, leaving that
                        // cell empty.
                        dArr[num, 7] = dataTable.Rows[i]["payment_terms_note"];
                    }

                    dArr[num, 8] = dataTable.Rows[i]["invoice_tax_no"];
                    dArr[num, 9] = dataTable.Rows[i]["description"].ToString();

                    // Receives the shared array and the current index num, and looks up contact
                    // data by the row's row_id so it can write into that same array row.
                    await SetContactAddreeForCustomerExport(dArr, num, dataTable.Rows[i]["row_id"].ToString());

                    if (gVar.SysPara.EnabledDeliveryWay)
                    {
                        // Delivery way goes to index 16 (column Q) only when the feature is
                        // enabled.
                        dArr[num, 16] = dataTable.Rows[i]["delivery_way_note"].ToString();
                    }

                    num++;
                    // Maps loop progress onto the range 15 to 95. With 4 rows, after the second
                    // row (i = 1) the value is 15 + 2/4 × 100 × 0.8 = 55, and after the last row
                    // it is 95.
                    oUC.ShowProgressBar(15 + Convert.ToDouble(i + 1) / Convert.ToDouble(rowcount) * 100 * 0.8);
                }

                // One range write from A9 down to row 9 + rowcount − 1 in column 18. For example,
                // 2 customers fill A9:R10.
                sheet.Range[sheet.Cells[myRowStart, 1], sheet.Cells[myRowStart + rowcount - 1, col]].Value2 = dArr;//向表格内写入数值
                oUC.ShowProgressBar(100);

                SelectFirstCell(sheet, 1);
                workBook.Save();
                excel.Visible = true;
                result = true;
            }
            catch (Exception objEx)
            {
                // Returning here still runs finally with result false, so KillProcess is called on
                // the Excel instance if one was created.
                System.Windows.MessageBox.Show(objEx.Message);
                return false;
            }
            finally
            {
                if (myReader != null)
                {
                    if (!myReader.IsClosed)
                    {
                        myReader.Close();
                    }
                    myReader = null;
                }

                if (sheet != null)
                {
                    // The sheet reference is released on both success and failure paths.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(sheet);
                    sheet = null;
                }


                // As in the batch-number export, Excel is torn down only when the export failed;
                // on success it stays open for the user.
                if (!result)
                {
                    if (excel != null)
                    {
                        KillProcess(excel);
                    }
                }
            }

            return result;
        }
    }
}
