/*
 * Exports goods records from a DataTable into an Excel workbook built from the bundled import
 * template, using NPOI. ExportGoods copies the template to a path the user picks and loads it into
 * memory. It then labels the header rows, hides rows and columns to match the system settings, and
 * adds a column group for each warehouse with initial-stock headings read from the database. Next
 * it writes one sheet row per DataRow, reporting progress to the Goods control, saves over the
 * copy and opens it. The small cell and column helpers find columns by Excel letter, create cells
 * when they are missing, and catch their own exceptions, showing a message box so that the export
 * carries on.
 */
using seltalor.GoodsFolder;
using MaterialDesignThemes.Wpf;
using MySqlConnector;
using NPOI.SS.UserModel;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Windows;
using TextBox = System.Windows.Controls.TextBox;
using Border = System.Windows.Controls.Border;
using ComboBox = System.Windows.Controls.ComboBox;
using HorizontalAlignment = NPOI.SS.UserModel.HorizontalAlignment;
using VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using System.Threading.Tasks;
using System.Drawing;
using Microsoft.Win32;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using seltalor.Util;

namespace seltalor.Util
{
    /// <summary>
    /// Stateless helper class; every member is static and works only on the sheet or row passed in,
    /// plus the global settings in gVar.
    /// </summary>
    public class NPOIClass
    {
        #region export Goods
        /// <summary>
        /// Returns true only when the workbook has been written to the chosen path; on cancel or on
        /// an exception escaping this method it returns false and the file is not opened.
        /// </summary>
        public static async Task<bool> ExportGoods(Goods oUC,DataTable dataTable)
        {
            // Declared outside the try so that the finally block can close the workbook whichever
            // step fails.
            IWorkbook workbook = null;
            bool success = false;
            bool blnEnableCustomPriceType = false;
            double barnCounter;
            // This is used two ways: as a 1-based row number it points SetCellValueByRowNoColName
            // at sheet row 9 for header labels; as a 0-based index it puts the first data row at
            // sheet row 10.
            const int intStartRowIndexOfData = 9;
            int intRowCount;
            int intTrackInventory;
            string strColNameSU = "", strColNameLU = "";
            string strColName = "";
            string customerPriceTypeName = "";
            string strDstPath = null;

            try
            {
                // Builds the file name from a language text plus a timestamp string, so each
                // export suggests a fresh name.
                string strExcelFileSaveName = gFun.ReadTextFromLanguage("10654") + gFun.GetCurTimeStr(true, false) + ".xlsx";
                strDstPath = sysFun.SaveAsExcel(strExcelFileSaveName);
                // A null path means the save dialog gave no path, so nothing is copied and the
                // method returns false.
                if (strDstPath == null)
                {
                    return false;
                }
                // The template is copied over the target with overwrite set, so an existing file
                // at the chosen path is replaced before it is filled in.
                File.Copy(AppDomain.CurrentDomain.BaseDirectory + @"Resources\Template\" + ExcelHelper.GetPrintTemplateFolderName(false, 205) + @"\import_items.xlsx", strDstPath, true);
                // The stream is opened read-only and closed when the block ends; the workbook is
                // kept in memory so that the same path can later be reopened with FileMode.Create.
                using (var fs = new FileStream(strDstPath, FileMode.Open, FileAccess.Read))
                {
                    workbook = new XSSFWorkbook(fs);
                }
                ISheet sheet = workbook.GetSheetAt(0);

                // Read once and used for the title count text, the row loop bound and the progress
                // fraction.
                intRowCount = dataTable.Rows.Count;
                // Passing false selects the export title, which includes the record count; this
                // runs before CreateInitialDataCollumn, whose warehouse headings overwrite the
                // generic AR to AT labels on the same row.
                TranslateImportItems(sheet, false, intRowCount);
                // Progress values go 2, 5, 10, then rise with each data row toward 95, and reach
                // 100 after the save.
                oUC.ShowProgressBar(2);
                // Rows 2 to 7 are 1-based here, so the helper sets zero height on 0-based indexes
                // 1 to 6.
                SetRowsRangeHidden(sheet, 2, 7);
                oUC.ShowProgressBar(5);


                #region 设置列的隐藏状态

                // A column is hidden when its setting is off, and the row loop below skips filling
                // it for the same flag, so hidden and empty columns stay in step.
                SetColumnHidden(sheet, "B", !gVar.SysPara.EnabledBarcode);
                SetColumnHidden(sheet, "D", !gVar.SysPara.EnabledBrand);
                SetColumnHidden(sheet, "F", !gVar.SysPara.EnabledModel);
                SetColumnHidden(sheet, "G", !gVar.SysPara.EnabledSpec);

                // H to J are hidden unconditionally, and the row loop never writes to them.
                SetColumnsRangeHidden(sheet, "H", "J", true);

                // Read once so that the hidden state of L, M, P and Z to AG and the per-row
                // large-unit writes all follow the same value.
                bool blnEnableDoubleUnits = gVar.SysPara.EnabledDoubleUnits;


                SetColumnHidden(sheet, "L", !blnEnableDoubleUnits);
                SetColumnHidden(sheet, "M", !blnEnableDoubleUnits);
                SetColumnHidden(sheet, "P", !blnEnableDoubleUnits);
                // Z to AG hold the large-unit prices; the custom price loop below re-sets AB to AF
                // on its own rules, which also hide them when double units are off.
                SetColumnsRangeHidden(sheet, "Z", "AG", !blnEnableDoubleUnits);

                // When custom price types are on, each of the five types is handled separately;
                // otherwise both custom price blocks are hidden as a whole.
                if (gVar.SysPara.EnabledCustomPriceType)
                {
                    //自定义价格设置
                    for (int n = 1; n <= 5; n++)
                    {

                        // Maps n to its setting flag, its name and its column pair: 1 gives T and
                        // AB, 2 gives U and AC, through 5 giving X and AF.
                        switch (n)
                        {
                            case 1:
                                {
                                    blnEnableCustomPriceType = gVar.SysPara.EnabledCustomPriceType1;
                                    strColNameSU = "T";
                                    strColNameLU = "AB";
                                    customerPriceTypeName = gVar.SysPara.CustomPriceTypeName1;
                                }

                                break;
                            case 2:
                                {
                                    blnEnableCustomPriceType = gVar.SysPara.EnabledCustomPriceType2;
                                    strColNameSU = "U";
                                    strColNameLU = "AC";
                                    customerPriceTypeName = gVar.SysPara.CustomPriceTypeName2;
                                }

                                break;
                            case 3:
                                {
                                    blnEnableCustomPriceType = gVar.SysPara.EnabledCustomPriceType3;
                                    strColNameSU = "V";
                                    strColNameLU = "AD";
                                    customerPriceTypeName = gVar.SysPara.CustomPriceTypeName3;
                                }

                                break;
                            case 4:
                                {
                                    blnEnableCustomPriceType = gVar.SysPara.EnabledCustomPriceType4;
                                    strColNameSU = "W";
                                    strColNameLU = "AE";
                                    customerPriceTypeName = gVar.SysPara.CustomPriceTypeName4;
                                }

                                break;
                            case 5:
                                {
                                    blnEnableCustomPriceType = gVar.SysPara.EnabledCustomPriceType5;
                                    strColNameSU = "X";
                                    strColNameLU = "AF";
                                    customerPriceTypeName = gVar.SysPara.CustomPriceTypeName5;
                                }

                                break;
                        }
                        // An enabled type has its configured name written as the heading on sheet
                        // row 9 above its small-unit column, and above its large-unit column when
                        // double units are on.
                        if (blnEnableCustomPriceType)
                        {
                            SetCellValueByRowNoColName(sheet, intStartRowIndexOfData, strColNameSU, customerPriceTypeName);
                            if (blnEnableDoubleUnits)
                            {
                                SetCellValueByRowNoColName(sheet, intStartRowIndexOfData, strColNameLU, customerPriceTypeName);
                            }
                        }
                        // Setting hidden explicitly each time means a column visible in the
                        // template is hidden when its type is disabled.
                        SetColumnHidden(sheet, strColNameSU, !blnEnableCustomPriceType);
                        // A large-unit custom price column shows only when both its type and
                        // double units are on; for example, type 2 on with double units off shows
                        // U and hides AC.
                        SetColumnHidden(sheet, strColNameLU, !blnEnableCustomPriceType || !blnEnableDoubleUnits);


                    }
                }
                else
                {
                    // T to X and AB to AF are the same ten columns the loop above handles one pair
                    // at a time.
                    SetColumnsRangeHidden(sheet, "T", "X", true);
                    SetColumnsRangeHidden(sheet, "AB", "AF", true);
                }


                //自定义字符
                SetColumnsRangeHidden(sheet, "AJ", "AN", true);

                // AJ to AN were all hidden just before this; each enabled user-defined field is
                // shown again and gets its configured name as the row 9 heading.
                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    if (gVar.SysPara.EnabledGoodsUDF1)
                    {
                        SetColumnHidden(sheet, "AJ", false);
                        SetCellValueByRowNoColName(sheet, intStartRowIndexOfData, "AJ", gVar.SysPara.GoodsUDFName1);
                    }
                    if (gVar.SysPara.EnabledGoodsUDF2)
                    {
                        SetColumnHidden(sheet, "AK", false);
                        SetCellValueByRowNoColName(sheet, intStartRowIndexOfData, "AK", gVar.SysPara.GoodsUDFName2);
                    }
                    if (gVar.SysPara.EnabledGoodsUDF3)
                    {
                        SetColumnHidden(sheet, "AL", false);
                        SetCellValueByRowNoColName(sheet, intStartRowIndexOfData, "AL", gVar.SysPara.GoodsUDFName3);
                    }
                    if (gVar.SysPara.EnabledGoodsUDF4)
                    {
                        SetColumnHidden(sheet, "AM", false);
                        SetCellValueByRowNoColName(sheet, intStartRowIndexOfData, "AM", gVar.SysPara.GoodsUDFName4);
                    }
                    if (gVar.SysPara.EnabledGoodsUDF5)
                    {
                        SetColumnHidden(sheet, "AN", false);
                        SetCellValueByRowNoColName(sheet, intStartRowIndexOfData, "AN", gVar.SysPara.GoodsUDFName5);
                    }
                }
                // AI holds the batch number flag and AQ the minimum stock; both are hidden when
                // their feature is off, matching the per-row writes below.
                SetColumnHidden(sheet, "AI", !gVar.SysPara.EnabledBatchNo);
                SetColumnHidden(sheet, "AQ", !gVar.SysPara.EnabledInventoryAlert);

                // Y and AG hold the limit prices; they are hidden for users who may not view the
                // minimum price, and the row loop leaves them empty for such users.
                if (!gVar.gUser.CanViewMinPrice())
                {
                    SetColumnHidden(sheet, "Y", true);
                    SetColumnHidden(sheet, "AG", true);
                }

                // N and Q hold the purchase currency and the exchange rate, which are only shown
                // when purchasing in several currencies is enabled.
                if (!gVar.SysPara.EnableMCurrencyPurchase)
                {
                    SetColumnHidden(sheet, "N", true);
                    SetColumnHidden(sheet, "Q", true);
                }

                #endregion


                //根据系统中现有的仓库名称创建“期初库存数据”表格列
                await CreateInitialDataCollumn(sheet, intStartRowIndexOfData - 1, blnEnableDoubleUnits);



                #region 加载系统中所有数据
                // The warehouse list is used per row to place initial stock under the warehouse
                // column groups built just above, which follow the warehouse_id order of the
                // query; values line up with those headings only if this collection lists the same
                // warehouses in the same order.
                ObservableCollection<WarehouseModel> colWarehouse = new ObservableCollection<WarehouseModel>();
                await ExcelHelper.LoadWarehouseToCol(colWarehouse);
                oUC.ShowProgressBar(10);
                // DataRow i goes to 0-based sheet row 9 + i, so the first record lands on sheet
                // row 10, just under the row 9 headings.
                for (int i = 0; i < intRowCount; i++)
                {
                    DataRow oDataRow = dataTable.Rows[i];

                    // Rows already present in the template are reused so that their formatting
                    // stays; missing rows are created.
                    IRow row = sheet.GetRow(intStartRowIndexOfData + i);
                    if (row == null)
                    {
                        row = sheet.CreateRow(intStartRowIndexOfData + i);
                    }

                    // int.Parse throws on an empty or non-numeric value, which ends the whole
                    // export through the outer catch, so this column must always hold an integer.
                    intTrackInventory = int.Parse(oDataRow["track_inventory"].ToString());

                    // The DataTable must have every column named in this loop; a missing column
                    // throws and stops the export, and DBNull values become empty strings through
                    // ToString.
                    SetCellValueByRow(row, "A", oDataRow["goods_code"].ToString());
                    if (gVar.SysPara.EnabledBarcode)
                    {
                        SetCellValueByRow(row, "B", oDataRow["barcode"].ToString());
                    }
                    SetCellValueByRow(row, "C", oDataRow["category_name"].ToString());
                    if (gVar.SysPara.EnabledBrand)
                    {
                        SetCellValueByRow(row, "D", oDataRow["brand_name"].ToString());
                    }
                    SetCellValueByRow(row, "E", oDataRow["goods_name"].ToString());
                    if (gVar.SysPara.EnabledModel)
                    {
                        SetCellValueByRow(row, "F", oDataRow["model"].ToString());
                    }
                    if (gVar.SysPara.EnabledSpec)
                    {
                        SetCellValueByRow(row, "G", oDataRow["spec"].ToString());
                    }
                    SetCellValueByRow(row, "K", oDataRow["small_unit_name"].ToString());
                    // Purchase currency, purchase price and exchange rate are written only for
                    // users allowed to view cost, so N, O and Q stay empty for the others.
                    if (gVar.gUser.CanViewCost())
                    {
                        SetCellValueByRow(row, "N", oDataRow["currency_code_purchase"].ToString());
                        SetCellValueByRow(row, "O", oDataRow["purchase_price_new"].ToString());

                        SetCellValueByRow(row, "Q", oDataRow["ex_rate_purchase"].ToString());
                    }
                    SetCellValueByRow(row, "R", oDataRow["retail_price_new"].ToString());
                    SetCellValueByRow(row, "S", oDataRow["wholesale_price_new"].ToString());

                    //辅助单位
                    if (blnEnableDoubleUnits && int.Parse(oDataRow["enabled_double_units"].ToString()) == 1)
                    {
                        // Large-unit fields are written only when the system and this item both
                        // have double units enabled, so single-unit items leave L, M, P, Z, AA and
                        // AG blank.
                        SetCellValueByRow(row, "L", oDataRow["big_unit_name"].ToString());
                        SetCellValueByRow(row, "M", oDataRow["conversion_rate"].ToString());
                        if (gVar.gUser.CanViewCost())
                        {
                            SetCellValueByRow(row, "P", oDataRow["purchase_price_lu"].ToString());
                        }
                        SetCellValueByRow(row, "Z", oDataRow["retail_price_lu"].ToString());
                        SetCellValueByRow(row, "AA", oDataRow["wholesale_price_lu"].ToString());
                        if (gVar.gUser.CanViewMinPrice())
                        {
                            SetCellValueByRow(row, "AG", oDataRow["limit_price_lu"].ToString());
                        }
                    }

                    // Same n-to-column mapping as the header loop above; the values come from
                    // columns custom_price1 to custom_price5, and the large-unit values from the
                    // same names with the _lu suffix.
                    if (gVar.SysPara.EnabledCustomPriceType)
                    {
                        //自定义价格
                        for (int n = 1; n <= 5; n++)
                        {
                            // The names of the price types are not needed here, since the header
                            // loop already wrote them.
                            switch (n)
                            {
                                case 1:
                                    {
                                        blnEnableCustomPriceType = gVar.SysPara.EnabledCustomPriceType1;
                                        strColNameSU = "T";
                                        strColNameLU = "AB";
                                    }

                                    break;
                                case 2:
                                    {
                                        blnEnableCustomPriceType = gVar.SysPara.EnabledCustomPriceType2;
                                        strColNameSU = "U";
                                        strColNameLU = "AC";
                                    }

                                    break;
                                case 3:
                                    {
                                        blnEnableCustomPriceType = gVar.SysPara.EnabledCustomPriceType3;
                                        strColNameSU = "V";
                                        strColNameLU = "AD";
                                    }

                                    break;
                                case 4:
                                    {
                                        blnEnableCustomPriceType = gVar.SysPara.EnabledCustomPriceType4;
                                        strColNameSU = "W";
                                        strColNameLU = "AE";
                                    }

                                    break;
                                case 5:
                                    {
                                        blnEnableCustomPriceType = gVar.SysPara.EnabledCustomPriceType5;
                                        strColNameSU = "X";
                                        strColNameLU = "AF";
                                    }

                                    break;
                            }
                            // A disabled type is skipped, so its hidden columns stay empty.
                            if (blnEnableCustomPriceType)
                            {
                                SetCellValueByRow(row, strColNameSU, oDataRow[string.Format("custom_price{0}", n)].ToString());
                                if (blnEnableDoubleUnits)
                                {
                                    SetCellValueByRow(row, strColNameLU, oDataRow[string.Format("custom_price{0}_lu", n)].ToString());
                                }
                            }

                        }
                    }// 自定义价格设置


                    //自定义字符
                    if (gVar.SysPara.EnabledGoodsUDF)
                    {
                        // The custom price flag variable is reused here to hold each user-defined
                        // field flag; n from 1 to 5 maps to AJ to AN and to columns goods_udf1 to
                        // goods_udf5.
                        for (int n = 1; n <= 5; n++)
                        {

                            switch (n)
                            {
                                case 1:
                                    {
                                        blnEnableCustomPriceType = gVar.SysPara.EnabledGoodsUDF1;
                                        strColName = "AJ";
                                    }

                                    break;
                                case 2:
                                    {
                                        blnEnableCustomPriceType = gVar.SysPara.EnabledGoodsUDF2;
                                        strColName = "AK";
                                    }

                                    break;
                                case 3:
                                    {
                                        blnEnableCustomPriceType = gVar.SysPara.EnabledGoodsUDF3;
                                        strColName = "AL";
                                    }

                                    break;
                                case 4:
                                    {
                                        blnEnableCustomPriceType = gVar.SysPara.EnabledGoodsUDF4;
                                        strColName = "AM";
                                    }

                                    break;
                                case 5:
                                    {
                                        blnEnableCustomPriceType = gVar.SysPara.EnabledGoodsUDF5;

                                        strColName = "AN";
                                    }

                                    break;
                            }
                            // Only enabled fields are written, matching the columns left visible
                            // in the header section.
                            if (blnEnableCustomPriceType)
                            {
                                SetCellValueByRow(row, strColName, oDataRow[string.Format("goods_udf{0}", n)].ToString());
                            }

                        }
                    }


                    string strYesOrNo;
                    // The batch number flag is written as YES or NO text, and only when batch
                    // numbers are enabled system-wide; any value other than 1 gives NO.
                    if (gVar.SysPara.EnabledBatchNo)
                    {

                        if (int.Parse(oDataRow["enabled_batch_no"].ToString()) == 1)
                        {
                            strYesOrNo = "YES";
                        }
                        else
                        {
                            strYesOrNo = "NO";
                        }
                        SetCellValueByRow(row, "AI", strYesOrNo);
                    }

                    // Items that do not track inventory get NO in AP and no minimum stock or
                    // initial stock values.
                    if (intTrackInventory == 1)
                    {
                        strYesOrNo = "YES";
                        // AQ gets the item's minimum stock only when inventory alerts are usable,
                        // are not set per sub-warehouse, and the item has its own alert on; per
                        // sub-warehouse alerts go in the warehouse column groups instead.
                        if (sysFun.CanUseInventoryAlert() && !gVar.SysPara.IsSubWarehouseAlert
                            && int.Parse(oDataRow["enabled_inventory_alert"].ToString()) == 1)
                        {
                            SetCellValueByRow(row, "AQ", oDataRow["min_stock_new"].ToString());
                        }
                        // A DBNull value gives an empty string through ToString, so the length
                        // check skips items without initial stock data.
                        var strInitialCombination = oDataRow["initial_combination"]?.ToString();
                        if (strInitialCombination != null && strInitialCombination.Length > 0)
                        {
                            SetInitialDataForGoodsExport(row, colWarehouse, strInitialCombination, intTrackInventory);
                        }
                    }
                    else
                    {
                        strYesOrNo = "NO";
                    }

                    // Every row gets YES or NO in AP, whatever the visibility settings.
                    SetCellValueByRow(row, "AP", strYesOrNo);
                    // The limit prices are written only for users who may view the minimum price,
                    // matching the hidden Y and AG columns above.
                    if (gVar.gUser.CanViewMinPrice())
                    {
                        SetCellValueByRow(row, "Y", oDataRow["limit_price_new"].ToString());
                        if (blnEnableDoubleUnits)
                        {
                            SetCellValueByRow(row, "AG", oDataRow["limit_price_lu"].ToString());
                        }
                    }

                    // The remark in AH is always written; AO gets the item detail only when goods
                    // details are enabled.
                    SetCellValueByRow(row, "AH", oDataRow["remark"].ToString());

                    if (gVar.SysPara.EnabledGoodsDetails)
                    {
                        SetCellValueByRow(row, "AO", oDataRow["item_detail"].ToString());
                    }

                    // Progress moves from 10 toward 95 in proportion to rows done; for example,
                    // with 200 rows, row i = 99 gives 10 + (100 / 200) * 100 * 0.85 = 52.5. With
                    // zero rows the loop never runs, so there is no division by zero.
                    barnCounter = 10 + (Convert.ToDouble(i + 1) / Convert.ToDouble(intRowCount)) * 100 * 0.85;
                    oUC.ShowProgressBar(barnCounter);
                }

                // FileMode.Create truncates the copied template, and the whole in-memory workbook,
                // template content included, is written back.
                using (FileStream fs = new FileStream(strDstPath, FileMode.Create, FileAccess.Write))
                {
                    workbook.Write(fs);
                }
                // Set only after the write succeeds; the file is opened below only in that case.
                success = true;
                oUC.ShowProgressBar(100);
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception in this method is shown to the user and the method returns false;
                // exceptions inside the helpers are caught there, so they do not reach this point.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs on success and on failure, including failures before the workbook was
                // created, hence the null check.
                workbook?.Close();
            }

            // The saved file is opened only after the workbook has been closed by the finally
            // block.
            if (success)
            {
                if (strDstPath != null && strDstPath.Length > 0)
                    gFun.OpenFile(strDstPath);
            }

            return success;
        }

        /// <summary>
        /// Fills the initial stock columns of one data row: three columns per warehouse, starting
        /// where the first warehouse group begins.
        /// </summary>
        private static void SetInitialDataForGoodsExport(IRow row, ObservableCollection<WarehouseModel> colWarehouse
            , string strInitialCombanation, int intTrackInventory)
        {
            string strID;
            string strItem;
            try
            {
                _ = System.Reflection.Missing.Value;
                // This fixed index must point to the same column that CreateInitialDataCollumn
                // finds from the name AR, or values and headings drift apart.
                int intColIndex = 43;

                string strQty;
                string strTotalCost;
                string strTotalCostOfBU;
                // Each warehouse, in collection order, takes three adjacent columns: quantity,
                // total cost, and a third column that is always left null here.
                for (int j = 0; j < colWarehouse.Count; j++)
                {
                    strID = colWarehouse[j].WarehouseID;
                    strQty = null;
                    strTotalCost = null;
                    strTotalCostOfBU = null;
                    // The caller only calls this for tracked items; an untracked item would get
                    // N/A in the quantity column instead.
                    if (intTrackInventory == 1)
                    {
                        // The combination string holds '|'-separated items of the form
                        // id,qty,totalcost; only the first colWarehouse.Count items are examined
                        // in the search for this warehouse's id.
                        for (int k = 0; k < colWarehouse.Count; k++)
                        {
                            // For example, with "3,10,55.5|7,2,8" and warehouse id "7", k = 0
                            // gives id 3 and no match, and k = 1 gives item "7,2,8" with quantity
                            // 2 and total cost 8.
                            strItem = gFun.SeparateStr(strInitialCombanation, k, '|');
                            string id = gFun.SeparateStr(strItem, 0, ',');
                            // A warehouse with no matching item keeps null quantity and cost for
                            // its columns.
                            if (strID.Equals(id))
                            {
                                strQty = gFun.SeparateStr(strItem, 1, ',');
                                if (strQty != null)
                                {
                                    // A quantity that decimal.Parse cannot read throws, and the
                                    // catch below shows it and skips the remaining warehouses of
                                    // this row only.
                                    strQty = gFun.Thousands(decimal.Parse(strQty), gVar.SysPara.QtyDP).ToString();
                                }


                                // If an item has no cost part, the quantity is kept and the loop
                                // ends without a cost.
                                strTotalCost = gFun.SeparateStr(strItem, 2, ',');
                                // Breaking here still leaves the formatted quantity in place, so
                                // it is written below.
                                if (strTotalCost == null) break;
                                // Costs are formatted with the system unit-cost decimal places,
                                // quantities above with the quantity decimal places.
                                strTotalCost = gFun.Thousands(decimal.Parse(strTotalCost),
                                    gVar.SysPara.UnitCostDP).ToString();
                               
                                break;
                            }
                        }
                    }
                    else
                    {
                        strQty = "N/A";
                    }

                    // The quantity is always written, null included, so every warehouse group gets
                    // a cell in this row.
                    SetCellValueByRowColIndex(row, intColIndex, strQty);
                    // The cost column is filled only for users allowed to view cost.
                    if (gVar.gUser.CanViewCost())
                    {
                        SetCellValueByRowColIndex(row, intColIndex + 1, strTotalCost);
                    }

                    // This third column lies under the per-warehouse inventory alert heading and
                    // always receives null.
                    SetCellValueByRowColIndex(row, intColIndex + 2, strTotalCostOfBU);
                    // Moves to the next warehouse group; for example, the second warehouse starts
                    // at 46.
                    intColIndex += 3;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }



        /// <summary>
        /// Hides or shows every column from the start letter to the end letter inclusive; if the
        /// start comes after the end, nothing changes.
        /// </summary>
        private static void SetColumnsRangeHidden(ISheet sheet, string strStartColumnName, string strEndColumnName, bool hidden)
        {
            try
            {
                int startColumnName = gFun.ExcelColumnNameToIndex(strStartColumnName);
                int endColumnName = gFun.ExcelColumnNameToIndex(strEndColumnName);
                // For example, "T" to "X" covers five columns.
                for (int i = startColumnName; i <= endColumnName; i++)
                {
                    sheet.SetColumnHidden(i, hidden);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

        }

        /// <summary>
        /// Converts the Excel letter to the index used by NPOI and sets the hidden state; errors
        /// are shown and swallowed, so the export goes on.
        /// </summary>
        private static void SetColumnHidden(ISheet sheet, string strColumnName, bool hidden)
        {
            try
            {
                int columnName = gFun.ExcelColumnNameToIndex(strColumnName);
                sheet.SetColumnHidden(columnName, hidden);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

        }

        /// <summary>
        /// Takes 1-based, inclusive row numbers and sets zero height on each existing row between
        /// them; rows the sheet does not contain are skipped, not created.
        /// </summary>
        private static void SetRowsRangeHidden(ISheet sheet, int intStartRowNo, int intEndRowNo)
        {
            try
            {
                // The bounds are moved to 0-based indexes: rows 2 to 7 become indexes 1 to 6.
                for (int i = intStartRowNo - 1; i <= intEndRowNo - 1; i++)
                {
                    var rowHaha = sheet.GetRow(i);
                    if (rowHaha != null)
                        rowHaha.ZeroHeight = true;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

        }
        ///指定行号，按普通Excel列名，定位某cell
        private static void SetCellValueByRowNoColName(ISheet sheet, int intRowNo, string strColumnName, string strValue)
        {
            // intRowNo is 1-based and the row must already exist in the sheet; a missing row makes
            // GetRow return null, and the resulting exception is shown in a message box and the
            // value is lost.
            try
            {
                int intColName = gFun.ExcelColumnNameToIndex(strColumnName);

                // The existing cell is reused so that the template's formatting stays; a new cell
                // is created only when there is none.
                ICell oCell = sheet.GetRow(intRowNo - 1).GetCell(intColName) ??
                              sheet.GetRow(intRowNo - 1).CreateCell(intColName);

                oCell.SetCellValue(strValue);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

        }
        /// <summary>
        /// 指定行对象，按普通Excel的列名，定位某Cell并赋值
        /// </summary>
        private static void SetCellValueByRow(IRow row, string strColumnName, string strValue)
        {
            // Used for data rows, where the caller has already got or created the row; the value
            // is always written as a string cell.
            try
            {
                int intColName = gFun.ExcelColumnNameToIndex(strColumnName);

                // Reuses the cell if it exists so that template formatting is kept.
                ICell cell = row.GetCell(intColName) ??
                             (row.CreateCell(intColName));

                cell.SetCellValue(strValue);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

        }

        /// <summary>
        /// Same as SetCellValueByRow but takes a 0-based column index, used where columns are
        /// counted rather than named.
        /// </summary>
        private static void SetCellValueByRowColIndex(IRow row, int intColIndex, string strValue)
        {
            try
            {
                // A null row makes this throw; the exception is shown and the value skipped.
                ICell cell = row.GetCell(intColIndex) ??
                             (row.CreateCell(intColIndex));

                cell.SetCellValue(strValue);

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

        }


        /// <summary>
        /// Replaces the cell's whole style with a new one that has only the chosen options, so any
        /// earlier border or format on the cell is lost; the callers apply borders afterwards for
        /// that reason.
        /// </summary>
        public static void SetCellStyle(ICell cell, bool blnBold, bool blnHorizontalAlignment = false, bool blnVerticalAlignment = false, bool blnColor = false, short color = 0)
        {
            // A null cell is ignored without error.
            if (cell == null)
            {
                return;
            }
            ICellStyle style;
            var workbook = cell.Sheet.Workbook;
            // A new font and style are created on every call rather than shared between cells.
            IFont font = workbook.CreateFont();
            // The font is always bold, but it only takes effect when blnBold is set; the colour is
            // put on the font, so it also needs blnBold to show.
            font.IsBold = true;
            if (blnColor)
            {
                font.Color = color;
            }
            style = workbook.CreateCellStyle();
            // Without blnBold no font is set, so the colour argument has no effect.
            if (blnBold)
            {
                style.SetFont(font);
            }

            if (blnHorizontalAlignment)
            {
                style.Alignment = HorizontalAlignment.Center;
            }

            if (blnVerticalAlignment)
            {
                style.VerticalAlignment = VerticalAlignment.Center;
            }

            // Assigning the style here drops the cell's old style entirely.
            cell.CellStyle = style;

        }

        /// <summary>
        /// Takes 0-based, inclusive bounds and draws borders both on the region edges and on each
        /// cell inside it, creating rows and cells where needed.
        /// </summary>
        public static void SetRegionAndCellBorder(ISheet sheet, int firstRow, int lastRow, int firstCol, int lastCol,
                                                  BorderStyle borderStyle = BorderStyle.Thin)
        {
            try
            {
                IWorkbook workbook = sheet.Workbook;

                // The RegionUtil calls draw only the outer edge of the region; the loop below adds
                // borders inside it too.
                CellRangeAddress region = new CellRangeAddress(firstRow, lastRow, firstCol, lastCol);
                RegionUtil.SetBorderTop(borderStyle, region, sheet);
                RegionUtil.SetBorderBottom(borderStyle, region, sheet);
                RegionUtil.SetBorderLeft(borderStyle, region, sheet);
                RegionUtil.SetBorderRight(borderStyle, region, sheet);

                // Every row and cell in the range is created if missing, so the range always ends
                // up as real cells.
                for (int i = firstRow; i <= lastRow; i++)
                {
                    IRow row = sheet.GetRow(i) ?? sheet.CreateRow(i);
                    for (int j = firstCol; j <= lastCol; j++)
                    {
                        ICell cell = row.GetCell(j) ?? row.CreateCell(j);
                        // The cell's current style is changed in place; a new style is created
                        // only when the cell has none.
                        ICellStyle cellStyle = cell.CellStyle ?? (workbook.CreateCellStyle());
                        cellStyle.BorderTop = borderStyle;
                        cellStyle.BorderBottom = borderStyle;
                        cellStyle.BorderLeft = borderStyle;
                        cellStyle.BorderRight = borderStyle;

                        cell.CellStyle = cellStyle;
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

        }

        /// <param name="blnIsImport">标频出来的是导入商品模版，还是导出商品记录</param>
        private static void TranslateImportItems(ISheet sheet, bool blnIsImport, int intRowCount = 0)
        {
            // Writes localized labels into the template's header area using 1-based row numbers:
            // titles in rows 1 to 3, section headings in row 8, column headings in row 9.
            try
            {
                string strSalesTaxInclusive;
                // One language text or another is chosen by whether sales prices include tax, and
                // the result is put into price headings below.
                if (gVar.SysPara.IsSalesPriceTaxInclusive)
                {
                    strSalesTaxInclusive = gFun.ReadTextFromLanguage("10571");
                }
                else
                {
                    strSalesTaxInclusive = gFun.ReadTextFromLanguage("10572");
                }

                string strPurTaxInclusive;
                if (gVar.SysPara.IsPurchasePriceTaxInclusive)
                {
                    strPurTaxInclusive = gFun.ReadTextFromLanguage("10571");
                }
                else
                {
                    strPurTaxInclusive = gFun.ReadTextFromLanguage("10572");
                }


                string strTemplateName;
                // Import uses a plain template title; export adds the record count, for example
                // the export title followed by the count text and 25 for 25 rows.
                if (blnIsImport)
                {
                    strTemplateName = gFun.ReadTextFromLanguage("21450");
                }
                else
                {
                    strTemplateName = gFun.ReadTextFromLanguage("10654") + " (" + gFun.ReadTextFromLanguage("10030") + intRowCount + ")";
                }
                // Rows 1 to 3 must exist in the template, since the cell helper does not create
                // rows.
                SetCellValueByRowNoColName(sheet, 1, "A", strTemplateName);
                // The version placeholder in the language text is replaced with a fixed version
                // string.
                SetCellValueByRowNoColName(sheet, 2, "A", gFun.ReadTextFromLanguage("11523").Replace("[version_no]", "V2.3"));
                SetCellValueByRowNoColName(sheet, 3, "A", gFun.ReadTextFromLanguage("11524"));

                ///商品信息
                SetCellValueByRowNoColName(sheet, 8, "H", gFun.ReadTextFromLanguage("20804").ToUpper());

                ///计量单位
                SetCellValueByRowNoColName(sheet, 8, "K", gFun.ReadTextFromLanguage("10016").ToUpper());

                //采购价（primary currency）
                SetCellValueByRowNoColName(sheet, 8, "N", gFun.ReadTextFromLanguage("11453").ToUpper() + "(" + strPurTaxInclusive + ")");

                ///零售价
                SetCellValueByRowNoColName(sheet, 8, "R", gFun.ReadTextFromLanguage("11526").ToUpper()
                    + "(" + gFun.ReadTextFromLanguage("11380") + gVar.PrimaryCurrency.CurrencyCode + "," + strSalesTaxInclusive + ")");

                ///主计量单位价格
                SetCellValueByRowNoColName(sheet, 8, "Z", gFun.ReadTextFromLanguage("11527").ToUpper() + "(" + gFun.ReadTextFromLanguage("11380") + gVar.PrimaryCurrency.CurrencyCode + "," + strSalesTaxInclusive + ")");

                ///自定义字符
                SetCellValueByRowNoColName(sheet, 8, "AJ", gFun.ReadTextFromLanguage("21137").ToUpper());

                ///库存预警
                SetCellValueByRowNoColName(sheet, 8, "AQ", gFun.ReadTextFromLanguage("10911").ToUpper());




                ///行9
                SetCellValueByRowNoColName(sheet, 9, "A", "*" + gFun.ReadTextFromLanguage("10008") + "\n" + gFun.ReadTextFromLanguage("11528"));
                // A leading asterisk marks required columns, as on A, E, K, N and Q.
                SetCellValueByRowNoColName(sheet, 9, "B", gFun.ReadTextFromLanguage("10010"));
                SetCellValueByRowNoColName(sheet, 9, "C", gFun.ReadTextFromLanguage("10011"));
                SetCellValueByRowNoColName(sheet, 9, "D", gFun.ReadTextFromLanguage("10012"));
                SetCellValueByRowNoColName(sheet, 9, "E", "*" + gFun.ReadTextFromLanguage("10013"));
                SetCellValueByRowNoColName(sheet, 9, "F", gFun.ReadTextFromLanguage("10014"));
                SetCellValueByRowNoColName(sheet, 9, "G", gFun.ReadTextFromLanguage("10015"));

                // K is the base unit; L and M are the large unit and its conversion rate, which
                // ExportGoods hides when double units are off.
                SetCellValueByRowNoColName(sheet, 9, "K", "*" + gFun.ReadTextFromLanguage("11529"));
                SetCellValueByRowNoColName(sheet, 9, "L", gFun.ReadTextFromLanguage("10021"));
                SetCellValueByRowNoColName(sheet, 9, "M", gFun.ReadTextFromLanguage("10023") + "\n" + gFun.ReadTextFromLanguage("11530"));

                SetCellValueByRowNoColName(sheet, 9, "N", "*" + gFun.ReadTextFromLanguage("11531"));

                // The O heading adds a note on the base-unit unit price only when double units are
                // enabled.
                string ConStr = gFun.ReadTextFromLanguage("11453") + "\n(" + strPurTaxInclusive;
                if (gVar.SysPara.EnabledDoubleUnits == true)
                {
                    ConStr += "," + gFun.ReadTextFromLanguage("11482");//含主计量单位单价
                }
                ConStr += ")";
                SetCellValueByRowNoColName(sheet, 9, "O", ConStr);


                // The P heading, for the large-unit purchase price, always has that note added.
                ConStr = gFun.ReadTextFromLanguage("11453") + "\n(" + strPurTaxInclusive;
                ConStr += "," + gFun.ReadTextFromLanguage("11483");
                ConStr += ")";
                SetCellValueByRowNoColName(sheet, 9, "P", ConStr);

                // The primary currency code replaces the placeholder so that the exchange-rate
                // heading names the currency.
                SetCellValueByRowNoColName(sheet, 9, "Q", "*" + gFun.ReadTextFromLanguage("11349") + "\n" + gFun.ReadTextFromLanguage("11534").Replace("[primary_currency]", gVar.PrimaryCurrency.CurrencyCode));
                // This note goes into row 5, inside the 2 to 7 range that ExportGoods hides.
                SetCellValueByRowNoColName(sheet, 5, "Q", "*" + gFun.ReadTextFromLanguage("11349")
                                                         + "\n" + gFun.ReadTextFromLanguage("11533"));


                SetCellValueByRowNoColName(sheet, 9, "R", gFun.ReadTextFromLanguage("10017"));



                // Writes the same R heading as two statements earlier; the result does not change.
                SetCellValueByRowNoColName(sheet, 9, "R", gFun.ReadTextFromLanguage("10017"));
                SetCellValueByRowNoColName(sheet, 9, "S", gFun.ReadTextFromLanguage("10018"));

                SetCellValueByRowNoColName(sheet, 9, "Y", gFun.ReadTextFromLanguage("11062"));

                SetCellValueByRowNoColName(sheet, 9, "Z", gFun.ReadTextFromLanguage("10017"));
                SetCellValueByRowNoColName(sheet, 9, "AA", gFun.ReadTextFromLanguage("10018"));
                SetCellValueByRowNoColName(sheet, 9, "AG", gFun.ReadTextFromLanguage("11062"));

                SetCellValueByRowNoColName(sheet, 9, "AH", gFun.ReadTextFromLanguage("10027"));
                SetCellValueByRowNoColName(sheet, 9, "AI", gFun.ReadTextFromLanguage("11535"));
                SetCellValueByRowNoColName(sheet, 9, "AO", gFun.ReadTextFromLanguage("11049"));//详细信息（仅限V2.4或以后的版本可用）

                SetCellValueByRowNoColName(sheet, 9, "AP", gFun.ReadTextFromLanguage("11579"));

                SetCellValueByRowNoColName(sheet, 9, "AQ", gFun.ReadTextFromLanguage("10911") + "\n" + gFun.ReadTextFromLanguage("11536"));

                //期初库存数据
                SetCellValueByRowNoColName(sheet, 9, "AR", gFun.ReadTextFromLanguage("10043") + "\n" + gFun.ReadTextFromLanguage("21161"));
                // AR to AT get generic initial-stock headings; when at least one warehouse exists,
                // CreateInitialDataCollumn later writes over them from AR onward.
                SetCellValueByRowNoColName(sheet, 9, "AS", gFun.ReadTextFromLanguage("21135") + "\n(" + gVar.PrimaryCurrency.CurrencyCode + ")");
                SetCellValueByRowNoColName(sheet, 9, "AT", gFun.ReadTextFromLanguage("10911") + "\n" + gFun.ReadTextFromLanguage("21161"));


            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

        }

        /// <summary>
        /// 根据所有仓库的数量，创建相应个数的 “期初库存数据”表格列
        /// </summary>
        /// <param name="intRowIndexOfTitle">"商品名称","单位"，"结存数量"等标签的行索引。如果有辅助单位，则标签名加上"主计量单位"文样</param>
        /// <param name="blnDoubleUnits"></param>
        private static async Task CreateInitialDataCollumn(ISheet sheet, int intRowIndexOfTitle, bool blnDoubleUnits)
        {
            // Adds a three-column group per valid warehouse starting at AR: the warehouse name on
            // the row above the title row, and quantity, total cost and inventory alert headings
            // on the title row.
            string sql;
            try
            {
                //初期库存控件区块开始列索引
                int intFirstColIndex;
                //初期库存总数量，总成本控件列索引
                int intColIndex;
                _ = System.Reflection.Missing.Value;
                // Only warehouses that are valid and belong to the current owner are listed, in
                // ascending warehouse_id order; the owner id is passed as a parameter.
                sql = "select warehouse_name from warehouse where is_valid=1 and owner_id=@owner_id order by warehouse_id asc";
                // The group starts at AR, the same place where SetInitialDataForGoodsExport begins
                // writing values at its fixed index.
                intFirstColIndex = gFun.ExcelColumnNameToIndex("AR");
                intColIndex = intFirstColIndex;
                // With the title row at index 8, the warehouse names go on index 7, sheet row 8;
                // both rows must exist in the template.
                int intRowIndexOfWarehouseName = intRowIndexOfTitle - 1;
                // Connection, command and reader are disposed by their using blocks even when an
                // error ends the loop early.
                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        // CommandTimeout is in seconds.
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            // Each warehouse adds three columns, so the index grows by 3 per row
                            // read: the first warehouse uses AR, AS and AT, and the second starts
                            // right after.
                            while (await dr.ReadAsync())
                            {
                                string strName;
                                string strWarehouseName = dr["warehouse_name"].ToString();
                                // The name is written above the first column of the group;
                                // MergeCells later spreads that cell across the three columns.
                                SetCellValueByRowColIndex(sheet.GetRow(intRowIndexOfWarehouseName), intColIndex, strWarehouseName);

                                strName = gFun.ReadTextFromLanguage("10544");//结存数量
                                if (blnDoubleUnits)
                                {
                                    strName += "\n" + gFun.ReadTextFromLanguage("21161");
                                }
                                // When double units are on, the quantity heading gets an extra
                                // line from the same language text used in the AR and AT headings.
                                SetCellValueByRowColIndex(sheet.GetRow(intRowIndexOfTitle), intColIndex, strName);
                                // The style is set after the value and before the borders are
                                // added at the end; a later SetCellStyle would wipe out those
                                // borders.
                                SetCellStyle(sheet.GetRow(intRowIndexOfTitle).GetCell(intColIndex), true, true, true);
                                // Moves to the total cost column, whose heading names the primary
                                // currency.
                                intColIndex += 1;

                                SetCellValueByRowColIndex(sheet.GetRow(intRowIndexOfTitle), intColIndex, gFun.ReadTextFromLanguage("21135") + "\n(" + gVar.PrimaryCurrency.CurrencyCode + ")");
                                SetCellStyle(sheet.GetRow(intRowIndexOfTitle).GetCell(intColIndex), true, true, true);
                                intColIndex += 1;
                                strName = gFun.ReadTextFromLanguage("10911");//10911 库存预警
                                if (blnDoubleUnits)
                                {
                                    strName += "\n" + gFun.ReadTextFromLanguage("21161");
                                }
                                SetCellValueByRowColIndex(sheet.GetRow(intRowIndexOfTitle), intColIndex, strName);
                                SetCellStyle(sheet.GetRow(intRowIndexOfTitle).GetCell(intColIndex), true, true, true);
                                // The per-warehouse alert column is shown only when inventory
                                // alerts are usable and set per sub-warehouse; in every other case
                                // it is hidden, while AQ carries the single minimum stock.
                                if (!sysFun.CanUseInventoryAlert() || (sysFun.CanUseInventoryAlert() && !gVar.SysPara.IsSubWarehouseAlert))
                                {
                                    sheet.SetColumnHidden(intColIndex, true);
                                }

                                //合并单元格并加粗
                                MergeCells(sheet, intRowIndexOfWarehouseName, intRowIndexOfWarehouseName, intColIndex - 2, intColIndex);
                                // The name cell sits at the group's first column, intColIndex - 2,
                                // and gets bold, centred red text.
                                SetCellStyle(sheet.GetRow(intRowIndexOfWarehouseName).GetCell(intColIndex - 2), true, true, true, true, IndexedColors.Red.Index);

                                // Moves to the first column of the next warehouse group.
                                intColIndex += 1;
                            }
                        }
                    }
                }





                //将上面刚创建的所有标签加框。
                SetRegionAndCellBorder(sheet, intRowIndexOfWarehouseName, intRowIndexOfTitle, intFirstColIndex,
                    intColIndex - 1);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Merges a 0-based inclusive range unless the sheet already has a merged region with
        /// exactly the same bounds.
        /// </summary>
        public static void MergeCells(ISheet sheet, int firstRow, int lastRow, int firstCol, int lastCol)
        {
            try
            {
                // Used for the warehouse name cells, so running the column setup twice does not
                // add the same merge again.
                CellRangeAddress range = new CellRangeAddress(firstRow, lastRow, firstCol, lastCol);

                // Only exact matches are skipped; a region that just overlaps the new one does not
                // stop the merge.
                for (int i = 0; i < sheet.NumMergedRegions; i++)
                {
                    CellRangeAddress r = sheet.GetMergedRegion(i);
                    if (r.FirstRow == range.FirstRow
                        && r.LastRow == range.LastRow
                        && r.FirstColumn == range.FirstColumn
                        && r.LastColumn == range.LastColumn)
                    {
                        return;
                    }
                }
                // Errors from adding the region are caught below and shown, and the rest of the
                // export goes on.
                sheet.AddMergedRegion(range);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }


        }
        #endregion
    }
}
