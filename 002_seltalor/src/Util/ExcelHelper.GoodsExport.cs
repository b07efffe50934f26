/*
 * Builds an Excel goods-import workbook from the goods in a DataTable by copying a template,
 * opening the copy in a new Excel instance through COM interop, and writing every goods row to the
 * sheet in one block. The single method first gets a save path and copies the template there. It
 * then hides or shows columns and writes header captions, based on system parameters and the
 * current user's rights. Next it fills a two-dimensional value array, one row per goods record,
 * with extra column slots for warehouse data, and assigns the array to the sheet from row 10.
 * Progress goes to the passed-in goods control throughout; on success Excel is left open for the
 * user, and on failure its process is killed.
 */
using System;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using MySqlConnector;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using ZXing;
using Application = Microsoft.Office.Interop.Excel.Application;
using Window = System.Windows.Window;
using NPOI.SS.Formula.Functions;
using seltalor.GoodsFolder;
using System.Linq;
using System.Collections.ObjectModel;

namespace seltalor.Util
{
    internal partial class ExcelHelper
    {
        /// <summary>
        /// Returns true only when the workbook was saved and Excel was made visible, and false when
        /// no save path was obtained or any step threw. Each row of dataTable must carry the
        /// columns read below, and its flag columns must parse as integers.
        /// </summary>
        public async Task<bool> ExportGoodsImportFileByCollumn(GoodsFolder.Goods oUC, System.Data.DataTable dataTable)
        {
            // Used only for the early return when no path is chosen, so that return is always
            // false.
            var isOk = false;

            Application excelApp = null;
            Workbook workbook = null;
            Worksheet oSheet = null;
            // Missing.Value fills the optional second argument of get_Range, which selects a
            // single range given as "X:X".
            object objOpt = System.Reflection.Missing.Value;
            MySqlDataReader reader = null;

            int start_row;
            int row_count;
            // Serves both as the return value and as the switch in finally that decides whether
            // the Excel process is killed, so it is set to true only as the very last step of the
            // try block.
            Boolean bexcel_visible = false;

            // The file name is language text 10654 plus the current time string. A null result
            // stops the method before any file or Excel instance is created.
            var strSourceFile = sysFun.SaveAsExcel(gFun.ReadTextFromLanguage("10654") + gFun.GetCurTimeStr() + ".xlsx");

            //使用模板創立新文檔
            try
            {
                if (strSourceFile == null)
                {
                    // excelApp is still null here, so the finally block has nothing to kill.
                    return isOk;
                }

                // Copies the template from the application folder into the chosen path with
                // overwrite on, so choosing an existing file replaces it. The template folder
                // comes from GetPrintTemplateFolderName(false, 205).
                File.Copy(AppDomain.CurrentDomain.BaseDirectory.ToString() + @"Resources\Template\" + GetPrintTemplateFolderName(false, 205) + @"\import_items.xlsx", strSourceFile, true);
                // Progress advances in fixed steps (2, 5, 10) through setup, then in proportion to
                // rows processed, then jumps to 100.
                oUC.ShowProgressBar(2);

                // Starts a separate Excel instance that this method owns until it is made visible
                // or killed in finally.
                excelApp = new Application();

                workbook = excelApp.Workbooks.Open(strSourceFile);
                // Sheets is 1-based, so this is the first sheet; dynamic is used because the
                // indexer returns object.
                dynamic activeWorksheet = workbook.Sheets[1];
                oSheet = activeWorksheet;

                // Data starts at row 10 because row 9 holds the column captions that are
                // overwritten below, and the rows above it belong to the template.
                row_count = dataTable.Rows.Count;
                start_row = 10;
                ExcelTranslateClass.TranslateImportItems(oSheet, false, dataTable.Rows.Count);
                //處理列隱藏
                for (int k = 2; k <= 7; k++)
                {
                    // Hides template rows 2 to 7 so only the captions and the data stay in view.
                    oSheet.Rows[k].EntireRow.Hidden = true;
                }
                oUC.ShowProgressBar(5);

                if (gVar.SysPara.EnabledBarcode)
                {
                    oSheet.get_Range(COLUMN_BARCODE_RANGE_GOODS_IMPORT, objOpt).EntireColumn.Hidden = false;
                }
                else
                {
                    oSheet.get_Range(COLUMN_BARCODE_RANGE_GOODS_IMPORT, objOpt).EntireColumn.Hidden = true;
                }

                if (gVar.SysPara.EnabledBrand)
                {
                    oSheet.get_Range(COLUMN_BRAND_RANGE_GOODS_IMPORT, objOpt).EntireColumn.Hidden = false;
                }
                else
                {
                    oSheet.get_Range(COLUMN_BRAND_RANGE_GOODS_IMPORT, objOpt).EntireColumn.Hidden = true;
                }
                if (gVar.SysPara.EnabledModel)
                {
                    oSheet.get_Range(COLUMN_MODEL_RANGE_GOODS_IMPORT, objOpt).EntireColumn.Hidden = false;
                }
                else
                {
                    oSheet.get_Range(COLUMN_MODEL_RANGE_GOODS_IMPORT, objOpt).EntireColumn.Hidden = true;
                }
                // With spec enabled, the three multi-spec columns are hidden and the single spec
                // column keeps its template state; otherwise the single spec column is hidden and
                // the multi-spec columns are left as they are.
                if (gVar.SysPara.EnabledSpec)
                {
                    oSheet.get_Range(COLUMN_MULTI_SPEC1_RANGE_GOODS_IMPORT, objOpt).EntireColumn.Hidden = true;
                    oSheet.get_Range(COLUMN_MULTI_SPEC2_RANGE_GOODS_IMPORT, objOpt).EntireColumn.Hidden = true;
                    oSheet.get_Range(COLUMN_MULTI_SPEC3_RANGE_GOODS_IMPORT, objOpt).EntireColumn.Hidden = true;
                }
                else
                {
                    oSheet.get_Range(COLUMN_SPEC_RANGE_GOODS_IMPORT, objOpt).EntireColumn.Hidden = true;
                }

                //START TO FILL CONTENT
                var excel_unit = "T";
                // Big-unit price columns pair with the custom price columns: T with AB, U with AC,
                // V with AD, W with AE and X with AF, one pair per custom price type 1 to 5.
                var excel_lu1 = "AB:AB";
                var excel_lu2 = "AC:AC";
                var excel_lu3 = "AD:AD";
                var excel_lu4 = "AE:AE";
                var excel_lu5 = "AF:AF";
                var include_big_unit = false;
                // include_big_unit is reused below so that a big-unit custom price column or the
                // AG min-price column is shown only when double units and that column's own
                // condition are both enabled.
                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    include_big_unit = true;
                    oSheet.get_Range(COLUMN_RANGE_LU_GOODS_IMPORT, objOpt).EntireColumn.Hidden = false;
                    oSheet.get_Range(COLUMN_RANGE_PRICE_OF_LU_GOODS_IMPORT, objOpt).EntireColumn.Hidden = false;
                    // P is sheet column 16, which receives array index 15, the big-unit purchase
                    // price.
                    oSheet.get_Range("P:P", objOpt).EntireColumn.Hidden = false;
                }
                else
                {
                    include_big_unit = false;
                    oSheet.get_Range(COLUMN_RANGE_LU_GOODS_IMPORT, objOpt).EntireColumn.Hidden = true;
                    oSheet.get_Range(COLUMN_RANGE_PRICE_OF_LU_GOODS_IMPORT, objOpt).EntireColumn.Hidden = true;
                    oSheet.get_Range("P:P", objOpt).EntireColumn.Hidden = true;
                }

                if (gVar.SysPara.EnabledCustomPriceType1)
                {
                    // Row 9 is the caption row, so the configured custom price name replaces the
                    // template caption over both the normal-unit column and the matching big-unit
                    // column.
                    oSheet.Cells[9, excel_unit].value = gVar.SysPara.CustomPriceTypeName1;
                    oSheet.Cells[9, COLUMN_CUSTOM_PRICE1_LU_GOODS_IMPORT].value = gVar.SysPara.CustomPriceTypeName1;
                    oSheet.get_Range("T:T", objOpt).EntireColumn.Hidden = false;
                    if (include_big_unit)
                    {
                        oSheet.get_Range(excel_lu1, objOpt).EntireColumn.Hidden = false;
                    }
                    else
                    {
                        oSheet.get_Range(excel_lu1, objOpt).EntireColumn.Hidden = true;
                    }

                }
                else
                {
                    oSheet.get_Range("T:T", objOpt).EntireColumn.Hidden = true;
                    oSheet.get_Range(excel_lu1, objOpt).EntireColumn.Hidden = true;
                }
                if (gVar.SysPara.EnabledCustomPriceType2)
                {
                    oSheet.Cells[9, "U"].value = gVar.SysPara.CustomPriceTypeName2;
                    oSheet.Cells[9, COLUMN_CUSTOM_PRICE2_LU_GOODS_IMPORT].value = gVar.SysPara.CustomPriceTypeName2;
                    oSheet.get_Range("U:U", objOpt).EntireColumn.Hidden = false;
                    if (include_big_unit)
                    {
                        oSheet.get_Range(excel_lu2, objOpt).EntireColumn.Hidden = false;
                    }
                    else
                    {
                        oSheet.get_Range(excel_lu2, objOpt).EntireColumn.Hidden = true;
                    }
                }
                else
                {
                    oSheet.get_Range("U:U", objOpt).EntireColumn.Hidden = true;
                    oSheet.get_Range(excel_lu2, objOpt).EntireColumn.Hidden = true;
                }
                if (gVar.SysPara.EnabledCustomPriceType3)
                {
                    oSheet.Cells[9, "V"].value = gVar.SysPara.CustomPriceTypeName3;
                    oSheet.Cells[9, COLUMN_CUSTOM_PRICE3_LU_GOODS_IMPORT].value = gVar.SysPara.CustomPriceTypeName3;
                    oSheet.get_Range("V:V", objOpt).EntireColumn.Hidden = false;
                    if (include_big_unit)
                    {
                        oSheet.get_Range(excel_lu3, objOpt).EntireColumn.Hidden = false;
                    }
                    else
                    {
                        oSheet.get_Range(excel_lu3, objOpt).EntireColumn.Hidden = true;
                    }
                }
                else
                {
                    oSheet.get_Range("V:V", objOpt).EntireColumn.Hidden = true;
                    oSheet.get_Range(excel_lu3, objOpt).EntireColumn.Hidden = true;
                }
                if (gVar.SysPara.EnabledCustomPriceType4)
                {
                    oSheet.Cells[9, "W"].value = gVar.SysPara.CustomPriceTypeName4;
                    oSheet.Cells[9, COLUMN_CUSTOM_PRICE4_LU_GOODS_IMPORT].value = gVar.SysPara.CustomPriceTypeName4;
                    oSheet.get_Range("W:W", objOpt).EntireColumn.Hidden = false;
                    if (include_big_unit)
                    {
                        oSheet.get_Range(excel_lu4, objOpt).EntireColumn.Hidden = false;
                    }
                    else
                    {
                        oSheet.get_Range(excel_lu4, objOpt).EntireColumn.Hidden = true;
                    }
                }
                else
                {
                    oSheet.get_Range("W:W", objOpt).EntireColumn.Hidden = true;
                    oSheet.get_Range(excel_lu4, objOpt).EntireColumn.Hidden = true;
                }
                if (gVar.SysPara.EnabledCustomPriceType5)
                {
                    oSheet.Cells[9, "X"].value = gVar.SysPara.CustomPriceTypeName5;
                    oSheet.Cells[9, COLUMN_CUSTOM_PRICE5_LU_GOODS_IMPORT].value = gVar.SysPara.CustomPriceTypeName5;
                    oSheet.get_Range("X:X", objOpt).EntireColumn.Hidden = false;
                    if (include_big_unit)
                    {
                        oSheet.get_Range(excel_lu5, objOpt).EntireColumn.Hidden = false;
                    }
                    else
                    {
                        oSheet.get_Range(excel_lu5, objOpt).EntireColumn.Hidden = true;
                    }
                }
                else
                {
                    oSheet.get_Range("X:X", objOpt).EntireColumn.Hidden = true;
                    oSheet.get_Range(excel_lu5, objOpt).EntireColumn.Hidden = true;
                }

                // All UDF columns are hidden first and each enabled one is shown again, so when
                // EnabledGoodsUDF is off they stay hidden whatever the per-field flags say.
                oSheet.get_Range(COLUMN_RANGE_UDF_GOODS_IMPORT, objOpt).EntireColumn.Hidden = true;
                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    if (gVar.SysPara.EnabledGoodsUDF1)
                    {
                        oSheet.get_Range(COLUMN_RANGE_UDF1_GOODS_IMPORT, objOpt).EntireColumn.Hidden = false;
                        oSheet.Cells[9, COLUMN_UDF1_GOODS_IMPORT].value = gVar.SysPara.GoodsUDFName1;
                    }
                    if (gVar.SysPara.EnabledGoodsUDF2)
                    {
                        oSheet.get_Range(COLUMN_RANGE_UDF2_GOODS_IMPORT, objOpt).EntireColumn.Hidden = false;
                        oSheet.Cells[9, COLUMN_UDF2_GOODS_IMPORT].value = gVar.SysPara.GoodsUDFName2;
                    }
                    if (gVar.SysPara.EnabledGoodsUDF3)
                    {
                        oSheet.get_Range(COLUMN_RANGE_UDF3_GOODS_IMPORT, objOpt).EntireColumn.Hidden = false;
                        oSheet.Cells[9, COLUMN_UDF3_GOODS_IMPORT].value = gVar.SysPara.GoodsUDFName3;
                    }
                    if (gVar.SysPara.EnabledGoodsUDF4)
                    {
                        oSheet.get_Range(COLUMN_RANGE_UDF4_GOODS_IMPORT, objOpt).EntireColumn.Hidden = false;
                        oSheet.Cells[9, COLUMN_UDF4_GOODS_IMPORT].value = gVar.SysPara.GoodsUDFName4;
                    }
                    if (gVar.SysPara.EnabledGoodsUDF5)
                    {
                        oSheet.get_Range(COLUMN_RANGE_UDF5_GOODS_IMPORT, objOpt).EntireColumn.Hidden = false;
                        oSheet.Cells[9, COLUMN_UDF5_GOODS_IMPORT].value = gVar.SysPara.GoodsUDFName5;
                    }
                }

                if (gVar.SysPara.EnabledBatchNo)
                {
                    oSheet.get_Range(COLUMN_RANGE_ENABLE_BATCH_NO, objOpt).EntireColumn.Hidden = false;
                }
                else
                {
                    oSheet.get_Range(COLUMN_RANGE_ENABLE_BATCH_NO, objOpt).EntireColumn.Hidden = true;
                }

                // AQ appears only when inventory alerts are usable and set per warehouse. The
                // single minimum-stock value in the row loop is written only in the opposite case,
                // when the per-warehouse alert flag is off.
                if (sysFun.CanUseInventoryAlert() && gVar.SysPara.IsSubWarehouseAlert)
                {
                    oSheet.get_Range("AQ:AQ", objOpt).EntireColumn.Hidden = false;
                }
                else
                {
                    oSheet.get_Range("AQ:AQ", objOpt).EntireColumn.Hidden = true;
                }

                // Y holds the normal-unit minimum price and AG the big-unit one, and AG also needs
                // double units to be shown.
                if (gVar.gUser.CanViewMinPrice())
                {
                    oSheet.get_Range("Y:Y", objOpt).EntireColumn.Hidden = false;
                    if (include_big_unit)
                    {
                        oSheet.get_Range("AG:AG", objOpt).EntireColumn.Hidden = false;
                    }
                    else
                    {
                        oSheet.get_Range("AG:AG", objOpt).EntireColumn.Hidden = true;
                    }
                }
                else
                {
                    oSheet.get_Range("Y:Y", objOpt).EntireColumn.Hidden = true;
                    oSheet.get_Range("AG:AG", objOpt).EntireColumn.Hidden = true;
                }

                //處理幣別
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {

                    // Awaits the currency code list and adds validation to sheet column 14 (N)
                    // from row 10 onward. Column N is where array index 13, the purchase currency
                    // code, lands.
                    String arrCurrency = await CurrencyClass.GetDataSourceOfCurrencyCodeForValidation();
                    var index = 10;
                    AddValidation(oSheet, arrCurrency, 14, index);

                    oSheet.get_Range("N:N", objOpt).EntireColumn.Hidden = false;
                    oSheet.get_Range("Q:Q", objOpt).EntireColumn.Hidden = false;
                }
                else
                {
                    //隱藏
                    oSheet.get_Range("N:N", objOpt).EntireColumn.Hidden = true;
                    // Q is column 17, which receives array index 16, the purchase exchange rate,
                    // so it is hidden together with N.
                    oSheet.get_Range("Q:Q", objOpt).EntireColumn.Hidden = true;
                }

                //寫入Primary
                RepalceAllStrOnExcel(oSheet, FIELD_PRIMARY_CURRENCY, gVar.PrimaryCurrency.CurrencyCode);

                // AO is column 41, which receives array index 40, the item detail text, written
                // only when goods details are enabled.
                oSheet.get_Range("AO:AO", objOpt).EntireColumn.Hidden = !gVar.SysPara.EnabledGoodsDetails;
                oSheet.get_Range("AP:AP", objOpt).EntireColumn.Hidden = false;

                //1.1.產生表頭
                CreateInitialDataCollumn(oSheet, gVar.SysPara.EnabledDoubleUnits);

                //======================================
                ObservableCollection<WarehouseModel> tmpList = new ObservableCollection<WarehouseModel>();
                // The loaded warehouse list sets the array width and is passed unchanged to each
                // row's warehouse fill.
                await LoadWarehouseToCol(tmpList);
                oUC.ShowProgressBar(10);

                // The width is 44 base columns plus three per warehouse. With 2 warehouses that
                // gives 45 + 6 - 1 = 50 columns, which spans A to AX.
                int nCollumNumNo = 45 + tmpList.Count * 3 - 1;
                // Array slots that are never assigned stay null and come out as empty cells, so
                // disabled or unauthorised fields are blank rather than left over from the
                // template.
                object[,] objVals = new object[row_count, nCollumNumNo];
                // nI rises once per loop pass, so it always equals i and is the array row for the
                // current goods record.
                int nI = 0;

                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    var goods_id = dataTable.Rows[i]["goods_id"].ToString();
                    // int.Parse throws on empty or non-numeric text, and that exception goes to
                    // the catch block, which shows the message and kills Excel.
                    int enInvenAlert = int.Parse(dataTable.Rows[i]["enabled_inventory_alert"].ToString());
                    int trackInventory = int.Parse(dataTable.Rows[i]["track_inventory"].ToString());


                    // Array slot [nI, k] ends up in sheet row start_row + nI and column k + 1. For
                    // example, index 0 goes to column A and index 4 to column E.
                    objVals[nI, 0] = dataTable.Rows[i]["goods_code"].ToString();
                    if (gVar.SysPara.EnabledBarcode)
                    {
                        objVals[nI, 1] = dataTable.Rows[i]["barcode"].ToString();
                    }
                    objVals[nI, 2] = dataTable.Rows[i]["category_name"].ToString();
                    if (gVar.SysPara.EnabledBrand)
                    {
                        objVals[nI, 3] = dataTable.Rows[i]["brand_name"].ToString();
                    }
                    objVals[nI, 4] = dataTable.Rows[i]["goods_name"].ToString();
                    if (gVar.SysPara.EnabledModel)
                    {
                        objVals[nI, 5] = dataTable.Rows[i]["model"].ToString();
                    }

                    if (gVar.SysPara.EnabledSpec)
                    {
                        objVals[nI, 6] = dataTable.Rows[i]["spec"].ToString();
                    }

                    objVals[nI, 10] = dataTable.Rows[i]["small_unit_name"].ToString();

                    // Cost fields are left blank when the user cannot view cost, even if their
                    // columns are visible.
                    if (gVar.gUser.CanViewCost())
                    {
                        objVals[nI, 13] = dataTable.Rows[i]["currency_code_purchase"].ToString();
                        objVals[nI, 14] = dataTable.Rows[i]["purchase_price_new"].ToString();
                        objVals[nI, 16] = dataTable.Rows[i]["ex_rate_purchase"].ToString();
                    }
                    objVals[nI, 17] = dataTable.Rows[i]["retail_price_new"].ToString(); //零售價
                    objVals[nI, 18] = dataTable.Rows[i]["wholesale_price_new"].ToString(); //批發價
                    // Each custom price is written only when both the master custom-price flag and
                    // that type's own flag are on.
                    if (gVar.SysPara.EnabledCustomPriceType)
                    {
                        if (gVar.SysPara.EnabledCustomPriceType1)
                        {
                            objVals[nI, INDEX_WHOLESALE_PRICE_GOODS_IMPORT] = dataTable.Rows[i]["custom_price1"].ToString(); //自定義價格1
                        }
                        if (gVar.SysPara.EnabledCustomPriceType2)
                        {
                            objVals[nI, INDEX_CUSTOM_PRICE1_GOODS_IMPORT] = dataTable.Rows[i]["custom_price2"].ToString();//自定義價格2
                        }
                        if (gVar.SysPara.EnabledCustomPriceType3)
                        {
                            objVals[nI, INDEX_CUSTOM_PRICE2_GOODS_IMPORT] = dataTable.Rows[i]["custom_price3"].ToString();//自定義價格3
                        }
                        if (gVar.SysPara.EnabledCustomPriceType4)
                        {
                            objVals[nI, INDEX_CUSTOM_PRICE3_GOODS_IMPORT] = dataTable.Rows[i]["custom_price4"].ToString();//自定義價格4
                        }
                        if (gVar.SysPara.EnabledCustomPriceType5)
                        {
                            objVals[nI, INDEX_CUSTOM_PRICE4_GOODS_IMPORT] = dataTable.Rows[i]["custom_price5"].ToString();//自定義價格5
                        }

                    }



                    //檢查限價授權
                    if (gVar.gUser.CanViewMinPrice())
                    {
                        objVals[nI, INDEX_CUSTOM_PRICE5_GOODS_IMPORT] = dataTable.Rows[i]["limit_price_new"].ToString();//最低限價
                    }

                    //大單位=======================================

                    if (gVar.SysPara.EnabledDoubleUnits && int.Parse(dataTable.Rows[i]["enabled_double_units"].ToString()) == 1)
                    {
                        // Big-unit fields are filled only when double units are enabled
                        // system-wide and the record's own enabled_double_units is 1. Otherwise
                        // those slots stay empty.
                        objVals[nI, 11] = dataTable.Rows[i]["big_unit_name"].ToString();
                        objVals[nI, 12] = dataTable.Rows[i]["conversion_rate"].ToString();
                        if (gVar.gUser.CanViewCost())
                        {
                            objVals[nI, 15] = dataTable.Rows[i]["purchase_price_lu"].ToString();
                        }
                        objVals[nI, INDEX_LIMIT_PRICE_GOODS_IMPORT] = dataTable.Rows[i]["retail_price_lu"].ToString();//零售價
                        objVals[nI, INDEX_RETAIL_PRICE_LU_GOODS_IMPORT] = dataTable.Rows[i]["wholesale_price_lu"].ToString();//批發價
                        if (gVar.SysPara.EnabledCustomPriceType)
                        {
                            if (gVar.SysPara.EnabledCustomPriceType1)
                            {
                                objVals[nI, INDEX_WHOLESALE_PRICE_LU_GOODS_IMPORT] = dataTable.Rows[i]["custom_price1_lu"].ToString(); //自定義價格1
                            }
                            if (gVar.SysPara.EnabledCustomPriceType2)
                            {
                                objVals[nI, INDEX_CUSTOM_PRICE1_LU_GOODS_IMPORT] = dataTable.Rows[i]["custom_price2_lu"].ToString();//自定義價格2
                            }
                            if (gVar.SysPara.EnabledCustomPriceType3)
                            {
                                objVals[nI, INDEX_CUSTOM_PRICE2_LU_GOODS_IMPORT] = dataTable.Rows[i]["custom_price3_lu"].ToString();//自定義價格3
                            }
                            if (gVar.SysPara.EnabledCustomPriceType4)
                            {
                                objVals[nI, INDEX_CUSTOM_PRICE3_LU_GOODS_IMPORT] = dataTable.Rows[i]["custom_price4_lu"].ToString();//自定義價格4
                            }
                            if (gVar.SysPara.EnabledCustomPriceType5)
                            {
                                objVals[nI, INDEX_CUSTOM_PRICE4_LU_GOODS_IMPORT] = dataTable.Rows[i]["custom_price5_lu"].ToString();//自定義價格5
                            }
                        }

                        //檢查限價授權
                        if (gVar.gUser.CanViewMinPrice())
                        {
                            objVals[nI, INDEX_CUSTOM_PRICE5_LU_GOODS_IMPORT] = dataTable.Rows[i]["limit_price_lu"].ToString(); //最低限價
                        }

                    }
                    //商品INFO
                    objVals[nI, INDEX_LIMIT_PRICE_LU_GOODS_IMPORT] = dataTable.Rows[i]["remark"].ToString(); //備註
                    //進行批次管理
                    if (gVar.SysPara.EnabledBatchNo)
                    {
                        // The batch flag is exported as the text YES or NO instead of the stored 1
                        // or 0.
                        if (int.Parse(dataTable.Rows[i]["enabled_batch_no"].ToString()) == 1)
                        {
                            objVals[nI, INDEX_REMARK_GOODS_IMPORT] = "YES";
                        }
                        else
                        {
                            objVals[nI, INDEX_REMARK_GOODS_IMPORT] = "NO";
                        }
                    }
                    if (gVar.SysPara.EnabledGoodsUDF)
                    {
                        if (gVar.SysPara.EnabledGoodsUDF1)
                        {
                            objVals[nI, INDEX_ENABLE_BATCH_NO] = dataTable.Rows[i]["goods_udf1"].ToString();
                        }
                        if (gVar.SysPara.EnabledGoodsUDF2)
                        {
                            objVals[nI, INDEX_UDF1_GOODS_IMPORT] = dataTable.Rows[i]["goods_udf2"].ToString();
                        }
                        if (gVar.SysPara.EnabledGoodsUDF3)
                        {
                            objVals[nI, INDEX_UDF2_GOODS_IMPORT] = dataTable.Rows[i]["goods_udf3"].ToString();
                        }
                        if (gVar.SysPara.EnabledGoodsUDF4)
                        {
                            objVals[nI, INDEX_UDF3_GOODS_IMPORT] = dataTable.Rows[i]["goods_udf4"].ToString();
                        }
                        if (gVar.SysPara.EnabledGoodsUDF5)
                        {
                            objVals[nI, INDEX_UDF4_GOODS_IMPORT] = dataTable.Rows[i]["goods_udf5"].ToString();
                        }
                    }
                    // Only tracked items get minimum stock and warehouse data; untracked items are
                    // marked NO and their warehouse slots stay empty.
                    if (trackInventory == 1)
                    {
                        objVals[nI, INDEX_ITEM_DETAIL_GOODS_IMPORT] = "YES";
                        //檢查最低庫存授權 SINGLE 
                        if (sysFun.CanUseInventoryAlert() && !gVar.SysPara.IsSubWarehouseAlert)
                        {
                            // The single minimum stock is used only when alerts are not per
                            // warehouse, which matches AQ being hidden in that case.
                            objVals[nI, INDEX_TRACK_INVENTORY_GOODS_IMPORT] = dataTable.Rows[i]["min_stock_new"].ToString(); //最低庫存
                        }

                        // 處理倉庫內容
                        var itemDetail = dataTable.Rows[i]["initial_combination"] == null ? null : dataTable.Rows[i]["initial_combination"].ToString();
                        // Gets the same array, the row index and the warehouse list, so it can
                        // fill this row's warehouse slots. It is awaited row by row, so rows are
                        // processed one after another.
                        await GetInitialDataForGoodsExport(objVals, nI, tmpList, itemDetail, goods_id, enInvenAlert, trackInventory);
                    }
                    else
                    {
                        objVals[nI, INDEX_ITEM_DETAIL_GOODS_IMPORT] = "NO";
                    }

                    if (gVar.SysPara.EnabledGoodsDetails)
                    {
                        // Index 40 maps to column AO, whose visibility follows the same
                        // EnabledGoodsDetails flag.
                        objVals[nI, 40] = dataTable.Rows[i]["item_detail"].ToString();
                    }

                    nI++;
                    // Maps row progress onto the range 10 to 95. With 4 rows, after the second row
                    // (i = 1) the value is 10 + 0.5 * 100 * 0.85 = 52.5, and after the last row it
                    // is 95.
                    var val = 10 + (Convert.ToDouble(i + 1) / Convert.ToDouble(row_count) * 100)*0.85;
                    oUC.ShowProgressBar(val);
                }

                // Writes the whole array with one COM assignment instead of one call per cell. The
                // range runs from (start_row, 1) to (start_row + row_count - 1, nCollumNumNo). For
                // example, 3 rows and 50 columns give A10:AX12.
                oSheet.Range[oSheet.Cells[start_row, 1], oSheet.Cells[start_row + row_count - 1, nCollumNumNo]].Value2 = objVals;

                SelectFirstCell(oSheet, 1);

                // Saves before Excel is made visible, so the file on disk already holds the data
                // when the user sees it.
                workbook.Save();

                oUC.ShowProgressBar(100);

                // Making Excel visible hands the instance to the user. The finally block then
                // leaves it running because bexcel_visible is true.
                excelApp.Visible = true;

                bexcel_visible = true;
            }
            catch (Exception er)
            {
                // Any failure from the copy onward ends here. The method then returns false and
                // the finally block kills Excel.
                MessageBox.Show(er.Message);
            }
            finally
            {
                if (reader != null)
                {
                    if (!reader.IsClosed)
                        reader.Close();
                    reader = null;
                }

                if (oSheet != null)
                {
                    // Releases this method's COM reference to the worksheet, whatever the outcome.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(oSheet);
                    oSheet = null;
                }

                // When Excel was not handed to the user, whether after an exception or before it
                // was shown, its process is killed so no hidden instance keeps running.
                if (bexcel_visible == false)
                {
                    if (excelApp != null)
                    {
                        KillProcess(excelApp);
                    }
                }
            }
            // True only after a successful save and display.
            return bexcel_visible;
        }
    }
}
