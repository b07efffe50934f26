using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using seltalor.Util.ExcelPerf;
using ZXing;

namespace seltalor.Util
{
    internal partial class ExcelHelper
    {
        /// <summary>
        /// Prints one label per row of dt from the template for msgId. Placeholders are replaced
        /// from the row's columns and a generated barcode picture is inserted. Returns false when
        /// dt is empty, a template copy path is null, the barcode_pic placeholder is missing, a
        /// barcode cannot be rendered, printing fails, or blnIsCancelledPrinting becomes true.
        /// </summary>
        public static bool PrintBarcode(int msgId, int intPrintType, DataTable dt, ref bool blnIsCancelledPrinting, int intCopies = 1)
        {
            Microsoft.Office.Interop.Excel.Application app = null;
            Microsoft.Office.Interop.Excel.Range range = null;
            Microsoft.Office.Interop.Excel.Range cell = null;
            object missing = System.Reflection.Missing.Value;
            string templateName;
            bool blnPrintResult = false;
            bool blnIsFirstLoop = true;
            string currFilePath = null;

            double left = 0;
            double top = 0;
            double width = 0;
            double height = 0;
            int widthInt = 0;
            int heightInt = 0;
            int rowBarCodeInt = 0;
            int colBarCodeInt = 0;
            int colBarCodeStartInt = 0;
            int irow;
            int intRows = 0;
            int intCols = 0;
            object[,] mobjRange;
            string goods_code;
            string goods_name;
            string model;
            string spec;
            string category_name;
            string barcode;
            string barcodePicFilePath;

            seltalor.GoodsFolder.BarcodePrint oBarcodePrintForm = null;

            #region [StopPerformanceOptimization]
            ExcelState excelState = null;
            #endregion [StopPerformanceOptimization]

            try
            {
                #region loop windows to find the exist window

                #region 首先在程序打开的窗口中先判断.
                // Progress is reported only for print type 1, and only when a BarcodePrint window
                // is already open. Otherwise no progress is shown.
                if (intPrintType == 1)
                {
                    foreach (System.Windows.Window window in System.Windows.Application.Current.Windows)
                    {
                        if (window.GetType() == typeof(seltalor.GoodsFolder.BarcodePrint))
                        {
                            oBarcodePrintForm = ((seltalor.GoodsFolder.BarcodePrint)window);
                            break;
                        }
                    }
                }
                #endregion 首先在程序打开的窗口中先判断.

                #endregion loop windows to find the exist window

                #region Filename

                templateName = ExcelHelper.GetPrintTemplateName(msgId);

                // Barcode images share this folder across runs, and it is created on first use.
                string currTempDir = sysFun.GetTempDir() + "barcode\\";
                if (!Directory.Exists(currTempDir))
                {
                    Directory.CreateDirectory(currTempDir);
                }

                #endregion Filename

                // One Excel instance serves all rows, and fast mode is started for it once, before
                // the loop.
                app = new Microsoft.Office.Interop.Excel.Application();

                #region [StopPerformanceOptimization]
                excelState = ExcelPerformanceHelper.BeginFastMode(app);
                #endregion [StopPerformanceOptimization]

                #region loop goods doc print
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    #region file path
                    // Each row opens its own path returned here. A null path ends the run with
                    // false.
                    currFilePath = GetNewTempalteFilePath(msgId, templateName);
                    if (currFilePath == null)
                    {
                        return false;
                    }

                    // Cancellation is checked here, for every cell during replacement, and again
                    // before saving. The flag is passed by ref, so each check reads the caller's
                    // variable as it is at that moment.
                    if (blnIsCancelledPrinting)
                    {
                        //如果用户取消打印,则跳出循环.
                        return false;
                    }

                    #endregion file path

                    Workbook wb = null;
                    Worksheet sheet = null;

                    try
                    {
                        wb = app.Workbooks.Open(currFilePath, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing);
                        // Only the first worksheet is filled and printed.
                        sheet = wb.Sheets[1];

                        #region first print, locate barcode field
                        // Layout is measured only on the first row. The barcode position, pixel
                        // size and used range are reused for every later row, which holds only
                        // while every row opens a copy of the same template.
                        if (blnIsFirstLoop)
                        {
                            #region search code and replace it with barcode
                            cell = FoundStr(sheet, ExcelHelper.FIELD_BARCODE_PIC);
                            if (cell == null)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("11653") + "\n[barcode_pic]");
                                return false;
                            }

                            colBarCodeInt = cell.Column; //单元格的列索引
                            colBarCodeStartInt = colBarCodeInt;
                            rowBarCodeInt = cell.Row; //单元格的行索引

                            #region 找到合并的单元格
                            // Extends the barcode area rightwards across merged cells, stopping at
                            // the first unmerged cell or at column
                            // INDEX_RETAIL_PRICE_LU_GOODS_IMPORT, so the image covers the whole
                            // merged span.
                            for (int col = colBarCodeInt + 1; col <= ExcelHelper.INDEX_RETAIL_PRICE_LU_GOODS_IMPORT; col++)
                            {
                                string col_spec = NumberToExcelColLetter(col);
                                cell = sheet.Range[col_spec + rowBarCodeInt.ToString()];
                                if (cell.MergeCells != true)
                                {
                                    break;
                                }
                                colBarCodeInt = col;
                            }

                            var barCodeRange = sheet.Range[sheet.Cells[rowBarCodeInt, colBarCodeStartInt], sheet.Cells[rowBarCodeInt, colBarCodeInt]];
                            ExcelHelper.GetSizeInPixelsOfRange(barCodeRange, ref width, ref height);

                            // The pixel size is truncated toward zero, so 151.8 becomes 151.
                            widthInt = (int)width;
                            heightInt = (int)height;
                            #endregion 找到合并的单元格

                            #region used range
                            intRows = sheet.UsedRange.Row - 1 + sheet.UsedRange.Rows.Count;
                            // This is the index of the last used column, not a count. A used range
                            // starting at column C (3) and spanning 5 columns gives 3 - 1 + 5 = 7.
                            // It is capped at 40 so the scanned block stays bounded.
                            intCols = sheet.UsedRange.Column - 1 + sheet.UsedRange.Columns.Count;
                            if (intCols > 40)
                            {
                                intCols = 40;
                            }
                            #endregion used range

                            left = (double)barCodeRange.Left;
                            top = (double)barCodeRange.Top;
                            blnIsFirstLoop = false;
                            #endregion 查找代码.
                        }
                        #endregion first print, locate barcode field

                        #region fields

                        #region clear barcode field

                        // Cleared before the block is read in the next step, so the placeholder is
                        // blank in the written-back values and does not print beneath the picture.
                        sheet.Cells[rowBarCodeInt, colBarCodeStartInt] = "";

                        #endregion clear barcode field

                        #region read template values
                        range = sheet.Range[sheet.Cells[1, 1], sheet.Cells[intRows, intCols]];

                        // For a multi-cell range this is a 1-based two-dimensional array, which
                        // matches the 1-based row and column loops below.
                        mobjRange = range.Value;

                        goods_code = dt.Rows[i]["goods_code"].ToString();
                        goods_name = dt.Rows[i]["goods_name"].ToString();
                        model = dt.Rows[i]["model"].ToString();
                        spec = dt.Rows[i]["spec"].ToString();
                        category_name = dt.Rows[i]["category_name"].ToString();
                        barcode = dt.Rows[i]["barcode"].ToString();

                        int intEnabledDoubleUnits = int.Parse(dt.Rows[i]["enabled_double_units"].ToString());
                        #endregion read template values

                        #region 替换字段

                        #region 替换单元格内容
                        for (irow = 1; irow <= intRows; irow++)
                        {
                            for (int j = 1; j <= intCols; j++)
                            {
                                if (blnIsCancelledPrinting)
                                {
                                    //如果用户取消打印,则跳出循环
                                    return false;
                                }

                                // Empty cells are skipped. The value is trimmed before
                                // replacement, but a cell whose text gets no replacement keeps its
                                // original, untrimmed value.
                                if (mobjRange[irow, j] != null && mobjRange[irow, j].ToString().Length > 0)
                                {
                                    string currVal = mobjRange[irow, j].ToString().Trim();

                                    string oldVal = currVal;

                                    if (currVal.Contains(ExcelHelper.FIELD_GOODS_NAME))
                                    {
                                        currVal = currVal.Replace(ExcelHelper.FIELD_GOODS_NAME, goods_name);
                                    }
                                    if (currVal.Contains(ExcelHelper.FIELD_MODEL))
                                    {
                                        currVal = currVal.Replace(ExcelHelper.FIELD_MODEL, model);
                                    }
                                    if (currVal.Contains(ExcelHelper.FIELD_SPEC))
                                    {
                                        currVal = currVal.Replace(ExcelHelper.FIELD_SPEC, spec);
                                    }
                                    if (currVal.Contains(ExcelHelper.FIELD_GOODS_CODE))
                                    {
                                        currVal = currVal.Replace(ExcelHelper.FIELD_GOODS_CODE, goods_code);
                                    }
                                    if (currVal.Contains(ExcelHelper.FIELD_CATEGORY))
                                    {
                                        currVal = currVal.Replace(ExcelHelper.FIELD_CATEGORY, category_name);
                                    }
                                    // UDF placeholders are replaced only when both the global
                                    // switch and the per-field switch are on. Otherwise the
                                    // placeholder text stays in the cell as written.
                                    if (gVar.SysPara.EnabledGoodsUDF)
                                    {
                                        if (gVar.SysPara.EnabledGoodsUDF1)
                                        {
                                            if (currVal.Contains(ExcelHelper.FIELD_UDF1))
                                            {
                                                currVal = currVal.Replace(ExcelHelper.FIELD_UDF1, dt.Rows[i]["goods_udf1"].ToString());
                                            }
                                        }

                                        if (gVar.SysPara.EnabledGoodsUDF2)
                                        {
                                            if (currVal.Contains(ExcelHelper.FIELD_UDF2))
                                            {
                                                currVal = currVal.Replace(ExcelHelper.FIELD_UDF2, dt.Rows[i]["goods_udf2"].ToString());
                                            }
                                        }

                                        if (gVar.SysPara.EnabledGoodsUDF3)
                                        {
                                            if (currVal.Contains(ExcelHelper.FIELD_UDF3))
                                            {
                                                currVal = currVal.Replace(ExcelHelper.FIELD_UDF3, dt.Rows[i]["goods_udf3"].ToString());
                                            }
                                        }

                                        if (gVar.SysPara.EnabledGoodsUDF4)
                                        {
                                            if (currVal.Contains(ExcelHelper.FIELD_UDF4))
                                            {
                                                currVal = currVal.Replace(ExcelHelper.FIELD_UDF4, dt.Rows[i]["goods_udf4"].ToString());
                                            }
                                        }

                                        if (gVar.SysPara.EnabledGoodsUDF5)
                                        {
                                            if (currVal.Contains(ExcelHelper.FIELD_UDF5))
                                            {
                                                currVal = currVal.Replace(ExcelHelper.FIELD_UDF5, dt.Rows[i]["goods_udf5"].ToString());
                                            }
                                        }
                                    }
                                    if (currVal.Contains(ExcelHelper.FIELD_BARCODE))
                                    {
                                        currVal = currVal.Replace(ExcelHelper.FIELD_BARCODE, barcode);
                                    }
                                    if (currVal.Contains(ExcelHelper.FIELD_CURRENCY_SYMBOL))
                                    {
                                        currVal = currVal.Replace(ExcelHelper.FIELD_CURRENCY_SYMBOL, gVar.PrimaryCurrency.CurrencySymbol);
                                    }
                                    if (currVal.Contains(ExcelHelper.FIELD_CURRENCY_CODE))
                                    {
                                        currVal = currVal.Replace(ExcelHelper.FIELD_CURRENCY_CODE, gVar.PrimaryCurrency.CurrencyCode);
                                    }
                                    if (currVal.Contains(ExcelHelper.FIELD_RETAIL_PRICE))
                                    {
                                        currVal = currVal.Replace(ExcelHelper.FIELD_RETAIL_PRICE, dt.Rows[i]["retail_price_new"].ToString());
                                    }
                                    if (currVal.Contains(ExcelHelper.FIELD_WHOLESALE_PRICE))
                                    {
                                        currVal = currVal.Replace(ExcelHelper.FIELD_WHOLESALE_PRICE, dt.Rows[i]["wholesale_price_new"].ToString());
                                    }
                                    // FIELD_UNIT and FIELD_SMALL_UNIT both take the small unit
                                    // name.
                                    if (currVal.Contains(ExcelHelper.FIELD_UNIT))
                                    {
                                        currVal = currVal.Replace(ExcelHelper.FIELD_UNIT, dt.Rows[i]["small_unit_name"].ToString());
                                    }
                                    if (currVal.Contains(ExcelHelper.FIELD_SMALL_UNIT))
                                    {
                                        currVal = currVal.Replace(ExcelHelper.FIELD_SMALL_UNIT, dt.Rows[i]["small_unit_name"].ToString());
                                    }
                                    // Large-unit names and large-unit prices are replaced only
                                    // when double units are enabled. The same switch gates the
                                    // large-unit custom prices below.
                                    if (gVar.SysPara.EnabledDoubleUnits)
                                    {
                                        if (currVal.Contains(ExcelHelper.FIELD_LARGE_UNIT))
                                        {
                                            currVal = currVal.Replace(ExcelHelper.FIELD_LARGE_UNIT, dt.Rows[i]["big_unit_name"].ToString());
                                        }

                                        if (currVal.Contains(ExcelHelper.FIELD_RETAIL_PRICE_LU))
                                        {
                                            currVal = currVal.Replace(ExcelHelper.FIELD_RETAIL_PRICE_LU, dt.Rows[i]["retail_price_lu"].ToString());
                                        }

                                        if (currVal.Contains(ExcelHelper.FIELD_WHOLESALE_PRICE_LU))
                                        {
                                            currVal = currVal.Replace(ExcelHelper.FIELD_WHOLESALE_PRICE_LU, dt.Rows[i]["wholesale_price_lu"].ToString());
                                        }
                                    }
                                    if (gVar.SysPara.EnabledCustomPriceType)
                                    {
                                        if (gVar.SysPara.EnabledCustomPriceType1)
                                        {
                                            if (currVal.Contains(ExcelHelper.FIELD_CUSTOM_PRICE1))
                                            {
                                                currVal = currVal.Replace(ExcelHelper.FIELD_CUSTOM_PRICE1, dt.Rows[i]["custom_price1"].ToString());
                                            }

                                            if (gVar.SysPara.EnabledDoubleUnits)
                                            {
                                                if (currVal.Contains(ExcelHelper.FIELD_CUSTOM_PRICE1_LU))
                                                {
                                                    currVal = currVal.Replace(ExcelHelper.FIELD_CUSTOM_PRICE1_LU, dt.Rows[i]["custom_price1_lu"].ToString());
                                                }
                                            }
                                        }

                                        if (gVar.SysPara.EnabledCustomPriceType2)
                                        {
                                            if (currVal.Contains(ExcelHelper.FIELD_CUSTOM_PRICE2))
                                            {
                                                currVal = currVal.Replace(ExcelHelper.FIELD_CUSTOM_PRICE2, dt.Rows[i]["custom_price2"].ToString());
                                            }

                                            if (gVar.SysPara.EnabledDoubleUnits)
                                            {
                                                if (currVal.Contains(ExcelHelper.FIELD_CUSTOM_PRICE2_LU))
                                                {
                                                    currVal = currVal.Replace(ExcelHelper.FIELD_CUSTOM_PRICE2_LU, dt.Rows[i]["custom_price2_lu"].ToString());
                                                }
                                            }
                                        }

                                        if (gVar.SysPara.EnabledCustomPriceType3)
                                        {
                                            if (currVal.Contains(ExcelHelper.FIELD_CUSTOM_PRICE3))
                                            {
                                                currVal = currVal.Replace(ExcelHelper.FIELD_CUSTOM_PRICE3, dt.Rows[i]["custom_price3"].ToString());
                                            }

                                            if (gVar.SysPara.EnabledDoubleUnits)
                                            {
                                                if (currVal.Contains(ExcelHelper.FIELD_CUSTOM_PRICE3_LU))
                                                {
                                                    currVal = currVal.Replace(ExcelHelper.FIELD_CUSTOM_PRICE3_LU, dt.Rows[i]["custom_price3_lu"].ToString());
                                                }
                                            }
                                        }

                                        if (gVar.SysPara.EnabledCustomPriceType4)
                                        {
                                            if (currVal.Contains(ExcelHelper.FIELD_CUSTOM_PRICE4))
                                            {
                                                currVal = currVal.Replace(ExcelHelper.FIELD_CUSTOM_PRICE4, dt.Rows[i]["custom_price4"].ToString());
                                            }

                                            if (gVar.SysPara.EnabledDoubleUnits)
                                            {
                                                if (currVal.Contains(ExcelHelper.FIELD_CUSTOM_PRICE4_LU))
                                                {
                                                    currVal = currVal.Replace(ExcelHelper.FIELD_CUSTOM_PRICE4_LU, dt.Rows[i]["custom_price4_lu"].ToString());
                                                }
                                            }
                                        }

                                        if (gVar.SysPara.EnabledCustomPriceType5)
                                        {
                                            if (currVal.Contains(ExcelHelper.FIELD_CUSTOM_PRICE5))
                                            {
                                                currVal = currVal.Replace(ExcelHelper.FIELD_CUSTOM_PRICE5, dt.Rows[i]["custom_price5"].ToString());
                                            }

                                            if (gVar.SysPara.EnabledDoubleUnits)
                                            {
                                                if (currVal.Contains(ExcelHelper.FIELD_CUSTOM_PRICE5_LU))
                                                {
                                                    currVal = currVal.Replace(ExcelHelper.FIELD_CUSTOM_PRICE5_LU, dt.Rows[i]["custom_price5_lu"].ToString());
                                                }
                                            }
                                        }
                                    }

                                    //如果字符串和原来不一样,才再次给单元格赋值.
                                    if (!oldVal.Equals(currVal))
                                    {
                                        mobjRange[irow, j] = currVal;
                                    }
                                }
                            }
                        }
                        #endregion 替换单元格内容

                        #region write back values
                        //写回单元格
                        sheet.Range[sheet.Cells[1, 1], sheet.Cells[intRows, intCols]].Value2 = mobjRange;
                        #endregion

                        #endregion 替换字段
                        #endregion fields

                        #region paste barcode
                        // Image files are named by the 1-based row number in the shared temp
                        // folder. The third row writes "3.png" and overwrites any file of that
                        // name from an earlier run.
                        barcodePicFilePath = currTempDir + (i + 1).ToString() + ".png";

                        // The barcode is rendered as CODE_128 at the pixel size of the merged
                        // span. A failed render ends the whole run with false.
                        if (!BarcodeGenerator.GenerateBarcode(barcode, BarcodeFormat.CODE_128, widthInt, heightInt, barcodePicFilePath))
                        {
                            return false;
                        }

                        // The picture is placed at the top-left corner of the merged span measured
                        // on the first row.
                        Microsoft.Office.Interop.Excel.Picture barCodePic = sheet.Pictures(Type.Missing).Insert(barcodePicFilePath, Type.Missing);
                        barCodePic.Left = left;
                        barCodePic.Top = top;
                        #endregion [end]

                        if (blnIsCancelledPrinting)
                        {
                            //如果用户取消打印,则跳出循环.
                            return false;
                        }

                        // The filled copy is saved before printing, so the file on disk matches
                        // what is printed.
                        wb.Save();

                        blnPrintResult = HandlePrint(app, sheet, wb, msgId, intPrintType, intCopies, excelState);
                        if (!blnPrintResult)
                        {
                            return false;
                        }

                        // For print type 1 the workbook is closed unsaved and released right after
                        // printing. Nulling the references keeps the finally block from closing it
                        // a second time. Other print types leave the workbook open.
                        if (intPrintType == 1)
                        {
                            if (wb != null)
                            {
                                wb.Close(false);
                                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(wb);
                                wb = null;
                            }
                            if (sheet != null)
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(sheet);
                                sheet = null;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception on one row is shown and the loop moves on to the next row.
                        // blnPrintResult keeps the value from the last row that reached
                        // HandlePrint.
                        MessageBox.Show(ex.Message);
                    }
                    finally
                    {

                        #region [StopPerformanceOptimization]
                        ExcelPerformanceHelper.EndFastMode(app, excelState);
                        #endregion [StopPerformanceOptimization]

                        if (intPrintType == 1)
                        {
                            if (wb != null)
                            {
                                wb.Close(false);
                                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(wb);
                                wb = null;
                            }
                            if (sheet != null)
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(sheet);
                                sheet = null;
                            }
                        }
                    }


                    if (intPrintType == 1 && oBarcodePrintForm != null)
                    {
                        // Float arithmetic avoids integer division. The third of eight rows gives
                        // 3 / 8 * 100 = 37.5, shown as 37.
                        float fltPercentage = i + 1;
                        fltPercentage = fltPercentage / dt.Rows.Count * 100;
                        oBarcodePrintForm.ShowProgressBar((int)fltPercentage, i);
                    }
                }
                #endregion loop goods doc print

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Excel is always quit for print type 1. For other types it is quit only when the
                // last recorded print result is false, so a successful run of another type leaves
                // the Excel process and its opened copies running.
                if (intPrintType == 1 || !blnPrintResult)
                {
                    if (app != null)
                    {
                        app.Quit();
                        KillProcess(app);
                    }
                }
            }

            return blnPrintResult;
        }

        /// <summary>
        /// Methods for Doc-Handle.
        /// </summary>
        public static async Task<bool> PrintDoc(int msgId, ObservableCollection<GoodsChoseClass> colGoodsChose, string strDocID, int intPrintType, CurrencyClass moCSCurreny, string strDocNo = null, string strCodeToFind = "[goods_name]", ObservableCollection<StatementItemClass> colStatementItems = null, StatementClass oStatementInfo = null, CurrencyClass moCurrencyFreight = null)
        {
            return await ExcelPreOrPrintAsync(msgId, intPrintType, strDocNo, strCodeToFind, colStatementItems, oStatementInfo, colGoodsChose, moCSCurreny, strDocID, moCurrencyFreight);
#if OUT_OF_BUILD // fills the fields through handleDocFields, which exists nowhere; ExcelPreOrPrintAsync (ExcelHelper.DocPrint.cs) does the whole job
            // Fills the first sheet of a template copy with the document fields and prints one
            // copy. Excel is always closed in the finally block whatever the print type, and any
            // exception is shown and returns false.
            Microsoft.Office.Interop.Excel.Application oXL = null;
            Workbook wbRes = null;

            #region [StopPerformanceOptimization]
            ExcelState excelState = null;
            #endregion [StopPerformanceOptimization]

            try
            {
                bool blnPrintResult = false;

                #region Filename
                string templateName = GetPrintTemplateName(msgId);

                var filePath = GetNewTempalteFilePath(msgId, templateName);
                if (filePath == null)
                {
                    return false;
                }

                #endregion Filename

                oXL = new Microsoft.Office.Interop.Excel.Application();

                #region [StopPerformanceOptimization]
                excelState = ExcelPerformanceHelper.BeginFastMode(oXL);
                #endregion [StopPerformanceOptimization]

                wbRes = oXL.Workbooks.Open(filePath);
                var sheet = wbRes.Sheets[1];

                // Field filling runs on a thread-pool thread and is awaited. Any result other than
                // 1 is reported as a missing item zone for strCodeToFind.
                int intResult = await Task<int>.Factory.StartNew(() => handleDocFields(sheet, colGoodsChose, strDocID, msgId, moCSCurreny, strDocNo, strCodeToFind, colStatementItems, oStatementInfo));
                if (intResult != 1)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11653") + "\n[doc_item_zone]" + strCodeToFind);

                    return false;
                }

                // Saved before printing. The workbook is later closed without saving, so only what
                // is saved here stays in the file.
                wbRes.Save();
                blnPrintResult = HandlePrint(oXL, sheet, wbRes, msgId, intPrintType, 1, excelState);

                return blnPrintResult;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
            finally
            {

                #region [StopPerformanceOptimization]
                // Runs on every exit path, including the early return after the item-zone check.
                ExcelPerformanceHelper.EndFastMode(oXL, excelState);
                #endregion [StopPerformanceOptimization]

                if (wbRes != null)
                {
                    wbRes.Close(false, Type.Missing, Type.Missing);
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(wbRes);
                    wbRes = null;
                }

                if (oXL != null)
                {
                    oXL.Quit();
                    KillProcess(oXL);
                }
            }
#endif
        }
    }
}
