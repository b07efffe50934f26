using seltalor.Purchase;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Printing;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Excel = Microsoft.Office.Interop.Excel;
using seltalor.GoodsFolder;
using System.Collections.ObjectModel;
using System.Linq;

namespace seltalor.Util
{
    partial class ExcelHelper
    {
        /// <summary>
        /// Copies the supplier template to a path the user picks, fills one row per supplier from
        /// sheet row 9 down, saves, and leaves Excel open and visible. Returns false when no save
        /// path is given or when any step throws. In that case the Excel process it started is
        /// killed.
        /// </summary>
        public static async Task<bool> ExportSupplier(Supplier oUC, DataTable dataTable)
        {
            bool success = false;
            Excel.Application oExcel = null;
            Excel.Worksheet oSheet = null;
            object misValue = System.Reflection.Missing.Value;
            try
            {
                //读取模板文件
                string strFileName = gFun.ReadTextFromLanguage("20500") + gFun.GetCurTimeStr(false, false);
                string strTemplateFileName = "import_supplier.xlsx";

                // A null path ends the export before any file is copied or any Excel process is
                // started.
                string strSavePath = sysFun.SaveAsExcel((strFileName + ".xlsx"), null);
                if (strSavePath == null)
                {
                    return false;
                }

                // The overwrite flag replaces any existing file at the chosen path with a fresh
                // copy of the template, so earlier content there is lost.
                File.Copy(AppDomain.CurrentDomain.BaseDirectory.ToString() + "Resources\\Template\\" + GetPrintTemplateFolderName(false) + "\\" + strTemplateFileName, strSavePath, true);


                oExcel = new Excel.Application();
                Excel.Workbook oWorkbook = oExcel.Workbooks.Open(strSavePath);
                oSheet = oWorkbook.Sheets[1];

                int intRowCount = dataTable.Rows.Count;
                // Fourteen array columns map to sheet columns 1 to 14. Address and contact fields
                // use indices 8 to 13.
                int intColumnCount = 14;
                // Row 8 holds the header text set below and rows 2 to 6 are hidden, so data begins
                // on row 9.
                int intStartRowOfData = 9;

                // The array is sized exactly to the row count so the single block write fills
                // sheet rows 9 through 9 + n - 1.
                object[,] objData = new object[intRowCount, intColumnCount];


                ExcelTranslateClass.TranslateImportSupplier(oSheet, false, intRowCount);

                for (int intRow = 2; intRow <= 6; intRow++)
                {
                    oSheet.Rows[intRow].EntireRow.Hidden = true;
                }

                oSheet.Cells[intStartRowOfData - 1, 4].value = gFun.ReadTextFromLanguage("10174");




                #region handle for the template

                // Template handling is counted as the first 15 percent of the progress bar.
                await PrepareValidationForPurchase(oSheet, true);
                oUC.ShowProgressBar(15);

                #endregion



                int intIndex = 0;


                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    // The address table is read once and searched per supplier, rather than
                    // queried once per row.
                    DataTable dtAddress = await sysFun.GetDataTableCustomerSupplierAddress(conn, 2);

                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        objData[intIndex, 0] = dataTable.Rows[i]["cs_code"];
                        objData[intIndex, 1] = dataTable.Rows[i]["cs_name"];
                        objData[intIndex, 2] = dataTable.Rows[i]["currency_code"];
                        objData[intIndex, 3] = dataTable.Rows[i]["due_new"];

                        // Fills indices 8 to 13 of this array row from the first matching address
                        // row. The cells stay null when there is none.
                        GetAddrForSupplierExport(dataTable.Rows[i]["row_id"].ToString(), dtAddress, objData, intIndex);

                        objData[intIndex, 5] = dataTable.Rows[i]["category_name"];
                        objData[intIndex, 6] = dataTable.Rows[i]["payment_terms_note"];
                        objData[intIndex, 7] = dataTable.Rows[i]["description"];

                        intIndex += 1;

                        // The loop covers progress 15 to 95: 15 + (i + 1) / n * 80. With n = 4,
                        // the second row (i = 1) gives 15 + 0.5 * 80 = 55. The final 100 is set
                        // only after the block write.
                        double p = 15 + (Convert.ToDouble(i + 1) / Convert.ToDouble(intRowCount)) * 100 * 0.8;
                        oUC.ShowProgressBar(p);
                    }
                }

                // One Value2 assignment of the whole 2-D array writes every cell in a single COM
                // call. Array [0,0] lands on row 9, column 1.
                oSheet.Range[oSheet.Cells[intStartRowOfData, 1], oSheet.Cells[intStartRowOfData + intRowCount - 1, intColumnCount]].Value2 = objData;
                oUC.ShowProgressBar(100);

                SelectFirstCell(oSheet);



                oWorkbook.Save();

                oExcel.Visible = true;
                success = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Only the sheet reference is released here. On success the Excel instance stays
                // running so the user can work in the file.
                if (oSheet != null)
                {
                    Marshal.ReleaseComObject(oSheet);
                    oSheet = null;
                }


                // On failure the Excel process is killed so no hidden instance is left behind with
                // the half-filled file open.
                if (!success)
                {
                    if (oExcel != null)
                    {
                        KillProcess(oExcel);
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Writes contact, tel, fax, email, remark and address of the first address row whose
        /// customer_supplier_id matches. It returns with the cells untouched when the table is
        /// null, empty or has no match. Any error is shown in a message box and not rethrown.
        /// </summary>
        private static void GetAddrForSupplierExport(string strCSID, DataTable dtAddress, object[,] objData, int intIndex)
        {
            try
            {
                if (dtAddress == null || dtAddress.Rows.Count == 0)
                {
                    return;
                }

                DataRow[] rows = dtAddress.Select("customer_supplier_id = '" + strCSID + "'");

                if (rows.Length == 0)
                {
                    return;
                }

                // Only the first matching row is used. Its position in the table, not a default
                // flag, decides which address is exported.
                DataRow myRow = rows[0];

                // The target indices are not in field order. Contact goes to 8, tel to 9, fax to
                // 10, email to 11, remark to 12, and the address to the last column, 13.
                objData[intIndex, 8] = myRow["contact"]?.ToString();  //联系人
                objData[intIndex, 9] = myRow["tel"]?.ToString();  //电话
                objData[intIndex, 13] = myRow["address"]?.ToString();  //联系地址
                objData[intIndex, 11] = myRow["email"]?.ToString();  //电邮
                objData[intIndex, 10] = myRow["fax"]?.ToString();  //传真
                objData[intIndex, 12] = myRow["remark"]?.ToString();  //备注



            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens its own connection and collects every address and route note, then every contact,
        /// tel, fax, email and remark of one customer or supplier. Each field is joined with ";"
        /// and written into indices 10 to 15 and 17 of the given row. The row needs at least 18
        /// columns.
        /// </summary>
        private static async Task SetContactAddreeForCustomerExport(object[,] objData, int intIndex, string strCSID)
        {
            string strAddr = "";
            string strRoute = "";
            string strContact = "";
            string strTel = "";
            string strFax = "";
            string strEmail = "";
            string strRemark = "";

            try
            {

                // is_default desc puts the default address first in the joined text, and
                // address_id then keeps the rest in a stable order.
                string sql = "select customer_supplier_addr.address,route.note as route_note from customer_supplier_addr " +
                " left join route on route.row_id=customer_supplier_addr.route_id " +
                " where customer_supplier_addr.owner_id=@owner_id and customer_supplier_addr.customer_supplier_id=@customer_supplier_id order by customer_supplier_addr.is_default desc,customer_supplier_addr.address_id asc " +
                " ";
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    MySqlCommand cmd = new MySqlCommand(sql, conn);
                    try
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                        cmd.Parameters.AddWithValue("@customer_supplier_id", strCSID);

                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            while (await dr.ReadAsync())
                            {
                                // Empty values are skipped and kept values are trimmed, so no
                                // doubled separators appear. For example, "A ", "" and "B" join to
                                // "A;B".
                                if (dr["address"] != null && dr["address"].ToString().Length > 0)
                                {
                                    if (strAddr.Length > 0)
                                    {
                                        strAddr = strAddr + ";";
                                    }


                                    strAddr = strAddr + dr["address"].ToString().Trim();
                                }

                                if (dr["route_note"] != null && dr["route_note"].ToString().Length > 0)
                                {
                                    if (strRoute.Length > 0)
                                    {
                                        strRoute = strRoute + ";";
                                    }

                                    strRoute = strRoute + dr["route_note"].ToString().Trim();
                                }

                            }
                        }
                    }
                    finally
                    {
                        cmd?.Dispose();
                    }



                    // Written after the reader is closed. Index 16 is not set by this method.
                    objData[intIndex, 15] = strAddr;
                    objData[intIndex, 17] = strRoute;

                    // Contacts are ordered the same way as addresses: the default first, then by
                    // row_id.
                    sql = "select * from customer_supplier_contact where owner_id=@owner_id and customer_supplier_id=@customer_supplier_id order by is_default desc,row_id asc " +
                    " ";
                    cmd = new MySqlCommand(sql, conn);
                    try
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                        cmd.Parameters.AddWithValue("@customer_supplier_id", strCSID);

                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            while (await dr.ReadAsync())
                            {
                                if (dr["contact"] != null && dr["contact"].ToString().Length > 0)
                                {
                                    if (strContact.Length > 0)
                                    {
                                        strContact = strContact + ";";
                                    }


                                    strContact = strContact + dr["contact"].ToString().Trim();
                                }

                                if (dr["tel"] != null && dr["tel"].ToString().Length > 0)
                                {
                                    if (strTel.Length > 0)
                                    {
                                        strTel = strTel + ";";
                                    }


                                    strTel = strTel + dr["tel"].ToString().Trim();
                                }
                                if (dr["fax"] != null && dr["fax"].ToString().Length > 0)
                                {
                                    if (strFax.Length > 0)
                                    {
                                        strFax = strFax + ";";
                                    }


                                    strFax = strFax + dr["fax"].ToString().Trim();
                                }
                                if (dr["email"] != null && dr["email"].ToString().Length > 0)
                                {
                                    if (strEmail.Length > 0)
                                    {
                                        strEmail = strEmail + ";";
                                    }


                                    strEmail = strEmail + dr["email"].ToString().Trim();
                                }

                                if (dr["remark"] != null && dr["remark"].ToString().Length > 0)
                                {
                                    if (strRemark.Length > 0)
                                    {
                                        strRemark = strRemark + ";";
                                    }


                                    strRemark = strRemark + dr["remark"].ToString().Trim();
                                }

                            }
                        }
                    }
                    finally
                    {
                        cmd?.Dispose();
                    }


                    objData[intIndex, 10] = strContact;
                    objData[intIndex, 11] = strTel;
                    objData[intIndex, 12] = strFax;
                    objData[intIndex, 13] = strEmail;
                    objData[intIndex, 14] = strRemark;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// For each warehouse, in collection order, writes three adjacent cells starting at
        /// INDEX_MIN_STOCK_GOODS_IMPORT: opening quantity, opening unit cost and alert quantity.
        /// With two warehouses and start c, these are c to c+2 and c+3 to c+5. Errors are shown in
        /// a message box.
        /// </summary>
        private static async Task GetInitialDataForGoodsExport(object[,] objData, int intIndex, ObservableCollection<WarehouseModel> colWarehouse,
            string strInitialCombanation, string strGoodsID, int intEnabledInventoryAlertOfCurGoods, int intTrackInventory)
        {
            string strWarehouseID;
            string strQty = null;
            string strUnitCost = null;
            string aryInitial;
            string strTemp;

            string strQtyAlert = null;


            try
            {

                object misValue = System.Reflection.Missing.Value;




                int intColIndex = INDEX_MIN_STOCK_GOODS_IMPORT;

                for (int i = 0; i < colWarehouse.Count; i++)
                {
                    strWarehouseID = colWarehouse[i].WarehouseID;


                    // Reset for each warehouse so a value found for the previous warehouse is
                    // never carried into the next block.
                    strQty = null;
                    strUnitCost = null;
                    strQtyAlert = null;




                    if (intTrackInventory == 1)
                    {
                        #region initial qty  and initial unit cost



                        // The combination string holds "|"-separated segments of
                        // "warehouseID,qty,unitCost". The first segment whose ID matches wins, and
                        // only as many segments are scanned as there are warehouses. With
                        // "W1,5,2.5|W2,3", warehouse W2 gets quantity 3 and no cost.
                        for (int j = 0; j < colWarehouse.Count; j++)
                        {
                            aryInitial = gFun.SeparateStr(strInitialCombanation, j, '|');
                            strTemp = gFun.SeparateStr(aryInitial, 0, ',');

                            if (strWarehouseID.Equals(strTemp))
                            {
                                strQty = gFun.SeparateStr(aryInitial, 1, ',');
                                if (strQty != null)
                                {
                                    // decimal.Parse uses the current culture and throws on
                                    // non-numeric text. That lands in the catch below and stops
                                    // the remaining warehouses for this row.
                                    strQty = gFun.Thousands(decimal.Parse(strQty), gVar.SysPara.QtyDP).ToString();
                                }

                                strUnitCost = gFun.SeparateStr(aryInitial, 2, ',');
                                // A missing cost part ends the scan with the quantity kept and the
                                // cost left empty.
                                if (strUnitCost == null)
                                {
                                    break;
                                }

                                strUnitCost = gFun.Thousands(decimal.Parse(strUnitCost), gVar.SysPara.UnitCostDP).ToString();


                                break;
                            }
                        }

                        #endregion


                        #region qty alert






                        // The alert is read only when alerts are available, per-warehouse alerts
                        // are on, and this goods has alerts enabled. It costs one query per goods
                        // per warehouse.
                        if (sysFun.CanUseInventoryAlert()
                            && gVar.SysPara.IsSubWarehouseAlert
                            && intEnabledInventoryAlertOfCurGoods == 1)
                        {
                            strQtyAlert = await MySqlUtil.GetSingleValueAsync("select min_qty_small_unit from goods_inventory_alert where owner_id=@owner_id and goods_id =@goods_id and warehouse_id =@warehouse_id", null, null,
                                new MySqlParameter[] { new MySqlParameter("@owner_id", gVar.gstrOwnerID), new MySqlParameter("@goods_id", strGoodsID), new MySqlParameter("@warehouse_id", strWarehouseID) });
                            // An empty or null result leaves the alert cell blank instead of
                            // reaching decimal.Parse.
                            if (strQtyAlert != null && strQtyAlert.Length > 0)
                            {
                                strQtyAlert = gFun.Thousands(decimal.Parse(strQtyAlert), gVar.SysPara.QtyDP);
                            }

                        }


                        #endregion


                    }
                    else
                    {
                        // Goods without inventory tracking show "N/A" as quantity, and their cost
                        // and alert cells stay empty.
                        strQty = "N/A";
                    }



                    objData[intIndex, intColIndex] = strQty;
                    // Without cost rights the unit cost cell stays null, so the hidden column
                    // carries no value either.
                    if (gVar.gUser.CanViewCost())
                    {
                        objData[intIndex, intColIndex + 1] = strUnitCost;
                    }
                    objData[intIndex, intColIndex + 2] = strQtyAlert;
                    // Each warehouse takes exactly three columns. The header and hiding code in
                    // ExportGoods counts on this step.
                    intColIndex += 3;
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }



        /// <summary>
        /// Clears the collection and refills it with the owner's valid warehouses sorted by
        /// warehouse_id. This order fixes the order of the per-warehouse column blocks. On error
        /// the collection may be left empty or partly filled.
        /// </summary>
        public static async Task LoadWarehouseToCol(ObservableCollection<WarehouseModel> colWarehouse)
        {



            try
            {
                if (colWarehouse.Count > 0)
                {
                    colWarehouse.Clear();
                }



                string sql = "select * from warehouse where owner_id=@owner_id and is_valid=1 order by warehouse_id asc ";
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);

                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            while (await dr.ReadAsync())
                            {
                                WarehouseModel item = new WarehouseModel();
                                item.WarehouseID = dr["warehouse_id"].ToString();
                                item.WarehouseName = dr["warehouse_name"].ToString();


                                colWarehouse.Add(item);

                            }
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

#if OUT_OF_BUILD // written for another product (gVar.gSettings, ExcelConstants.HEADER_*, sys_para columns that do not exist); the goods export is ExportGoodsImportFileByCollumn in ExcelHelper.GoodsExport.cs
        /// <summary>
        /// Copies the goods template to a user-chosen path and fills one row per goods from row 9.
        /// Cost columns are hidden from users without rights. Per-warehouse column blocks and
        /// supplier, cost and label headers are laid out from settings, then the file is saved and
        /// shown. Failure kills the Excel process and returns false.
        /// </summary>
        public static async Task<bool> ExportGoods(Goods oUC, DataTable dataTable)
        {
            bool success = false;
            Excel.Application oExcel = null;
            Excel.Worksheet oSheet = null;
            object misValue = System.Reflection.Missing.Value;
            ObservableCollection<WarehouseModel> colWarehouse = new ObservableCollection<WarehouseModel>();
            try
            {
                //读取模板文件
                string strFileName = gFun.ReadTextFromLanguage("20500") + gFun.GetCurTimeStr(false, false);
                // The template file name comes from the language text, so each language can point
                // to its own template file.
                string strTemplateFileName = gFun.ReadTextFromLanguage("20516");

                string strSavePath = sysFun.SaveAsExcel((strFileName + ".xlsx"), null);
                if (strSavePath == null)
                {
                    return false;
                }

                File.Copy(AppDomain.CurrentDomain.BaseDirectory.ToString() + "Resources\\Template\\" + GetPrintTemplateFolderName(false) + "\\" + strTemplateFileName, strSavePath, true);


                // Warehouses must be loaded before any column position is computed, because every
                // position after the fixed columns shifts by 3 per warehouse.
                await LoadWarehouseToCol(colWarehouse);



                oExcel = new Excel.Application();
                Excel.Workbook oWorkbook = oExcel.Workbooks.Open(strSavePath);
                oSheet = oWorkbook.Sheets[1];

                int intRowCount = dataTable.Rows.Count;
                // The 41 fixed columns are indices 0 to 40. Supplier display mode 0, 1 or 2 adds
                // 5, 6 or 8. Cost rights add 3 more, then the cost count below. For mode 2 with
                // rights and no hide flags: 41 + 8 + 3 + 7 = 59.
                int intColumnCount = 41;
                switch (gVar.gSettings.supplier.display_mode)
                {
                    case 0:
                        intColumnCount = intColumnCount + 3 + 1 + 1;
                        break;
                    case 1:
                        intColumnCount = intColumnCount + 3 + 1 + 2;
                        break;
                    case 2:
                        intColumnCount = intColumnCount + 3 + 1 + 4;
                        break;
                    default:
                        break;
                }

                if (gVar.gUser.CanViewCost())
                {
                    intColumnCount += 3;
                }
                int intStartRowOfData = 9;

                // Starts from seven cost columns. Manual currency rate removes one, a hidden net
                // profit removes two, a hidden PGSM one and a hidden withholding tax one, so the
                // count ranges from 2 to 7. With net profit and PGSM hidden it is 4.
                int intCostColumnCount = 7;
                if (gVar.SysPara.AllowManualChangeCurrencyRateOfGoodsPricing)
                {
                    intCostColumnCount--;
                }
                if (gVar.SysPara.IsHideNetProfit)
                {
                    intCostColumnCount--;
                    intCostColumnCount--;
                }
                if (gVar.SysPara.HidePGSM)
                {
                    intCostColumnCount--;
                }
                if (gVar.SysPara.IsHideWhTax)
                {
                    intCostColumnCount--;
                }

                intColumnCount += intCostColumnCount;

                object[,] objData = new object[intRowCount, intColumnCount + (3 * colWarehouse.Count)];


                ExcelTranslateClass.TranslateExportGoods(oSheet, false, intRowCount);

                // Rows 2 to 6 of the template are hidden from view. Row 8 gets the header text set
                // below.
                for (int intRow = 2; intRow <= 6; intRow++)
                {
                    oSheet.Rows[intRow].EntireRow.Hidden = true;
                }

                oSheet.Cells[intStartRowOfData - 1, 4].value = gFun.ReadTextFromLanguage("10174");




                #region handle for the template



                // Sheet columns 6 to 8, 28 to 34 and 49 to 51 of the template hold cost figures
                // and are hidden for users without cost rights.
                if (!gVar.gUser.CanViewCost())
                {
                    oSheet.Columns[6].EntireColumn.Hidden = true;
                    oSheet.Columns[7].EntireColumn.Hidden = true;
                    oSheet.Columns[8].EntireColumn.Hidden = true;

                    oSheet.Columns[28].EntireColumn.Hidden = true;
                    oSheet.Columns[29].EntireColumn.Hidden = true;
                    oSheet.Columns[30].EntireColumn.Hidden = true;
                    oSheet.Columns[31].EntireColumn.Hidden = true;
                    oSheet.Columns[32].EntireColumn.Hidden = true;
                    oSheet.Columns[33].EntireColumn.Hidden = true;
                    oSheet.Columns[34].EntireColumn.Hidden = true;

                    oSheet.Columns[49].EntireColumn.Hidden = true;
                    oSheet.Columns[50].EntireColumn.Hidden = true;
                    oSheet.Columns[51].EntireColumn.Hidden = true;

                }
                else
                {
                    // With manual currency rates, column 29 gets the CLP cost header in rows 1 to
                    // 3. Without them, columns 28 and 33 are hidden.
                    if (gVar.SysPara.AllowManualChangeCurrencyRateOfGoodsPricing)
                    {
                        oSheet.Cells[1, 29].value = ExcelConstants.HEADER_COST_CLP;
                        oSheet.Cells[2, 29].value = ExcelConstants.HEADER_COST_CLP;
                        oSheet.Cells[3, 29].value = ExcelConstants.HEADER_COST_CLP;
                    }
                    else
                    {
                        oSheet.Columns[33].EntireColumn.Hidden = true;
                        oSheet.Columns[28].EntireColumn.Hidden = true;
                    }
                    if (gVar.SysPara.HidePGSM)
                    {
                        oSheet.Columns[30].EntireColumn.Hidden = true;
                    }
                    if (gVar.SysPara.IsHideWhTax)
                    {
                        oSheet.Columns[31].EntireColumn.Hidden = true;
                    }
                    if (gVar.SysPara.IsHideNetProfit)
                    {
                        oSheet.Columns[32].EntireColumn.Hidden = true;
                        oSheet.Columns[34].EntireColumn.Hidden = true;
                    }
                }

                // Supplier columns sit after the warehouse blocks at 43 + 3n + k. With n = 2, mode
                // 0 hides 50 to 52 and 54 to 58, leaving 53. Mode 1 hides 52 and 55 to 58. Mode 2
                // hides none.
                switch (gVar.gSettings.supplier.display_mode)
                {
                    case 0:
                        {
                            oSheet.Columns[43 + (3 * colWarehouse.Count) + 1].EntireColumn.Hidden = true;
                            oSheet.Columns[43 + (3 * colWarehouse.Count) + 2].EntireColumn.Hidden = true;
                            oSheet.Columns[43 + (3 * colWarehouse.Count) + 3].EntireColumn.Hidden = true;

                            oSheet.Columns[43 + (3 * colWarehouse.Count) + 5].EntireColumn.Hidden = true;
                            oSheet.Columns[43 + (3 * colWarehouse.Count) + 6].EntireColumn.Hidden = true;
                            oSheet.Columns[43 + (3 * colWarehouse.Count) + 7].EntireColumn.Hidden = true;
                            oSheet.Columns[43 + (3 * colWarehouse.Count) + 8].EntireColumn.Hidden = true;
                            oSheet.Columns[43 + (3 * colWarehouse.Count) + 9].EntireColumn.Hidden = true;
                            break;
                        }
                    case 1:
                        {

                            oSheet.Columns[43 + (3 * colWarehouse.Count) + 3].EntireColumn.Hidden = true;

                            oSheet.Columns[43 + (3 * colWarehouse.Count) + 6].EntireColumn.Hidden = true;
                            oSheet.Columns[43 + (3 * colWarehouse.Count) + 7].EntireColumn.Hidden = true;
                            oSheet.Columns[43 + (3 * colWarehouse.Count) + 8].EntireColumn.Hidden = true;
                            oSheet.Columns[43 + (3 * colWarehouse.Count) + 9].EntireColumn.Hidden = true;
                            break;
                        }

                    case 2:
                        {
                            break;
                        }

                    default:
                        break;
                }

                // Template handling is counted as the first 15 percent of the progress bar.
                oUC.ShowProgressBar(15);

                #endregion



                int intIndex = 0;

                int intEnabledInventoryAlertOfCurGoods;
                int intTrackInventory;


                for (int i = 0; i < dataTable.Rows.Count; i++)
                {

                    objData[intIndex, 0] = dataTable.Rows[i]["gbarcode"];

                    // Language code 1 reads the plain columns, 0 the "2" columns and 2 the "93"
                    // columns. Any other code leaves indices 1 to 5 null.
                    switch (sysFun.GetInterfaceDisplayLangCode())    //获取输出界面显示语言
                    {
                        case 1:
                            objData[intIndex, 1] = dataTable.Rows[i]["ggoods_name"];
                            objData[intIndex, 2] = dataTable.Rows[i]["categoryName"];
                            objData[intIndex, 3] = dataTable.Rows[i]["brand_name"];
                            objData[intIndex, 4] = dataTable.Rows[i]["gextra_desc"];
                            objData[intIndex, 5] = dataTable.Rows[i]["gspecification"];
                            break;
                        case 0:
                            objData[intIndex, 1] = dataTable.Rows[i]["ggoods_name"]; //繁体中文
                            objData[intIndex, 2] = dataTable.Rows[i]["category_name2"];
                            objData[intIndex, 3] = dataTable.Rows[i]["brand_name2"];
                            objData[intIndex, 4] = dataTable.Rows[i]["gextra_desc2"];
                            objData[intIndex, 5] = dataTable.Rows[i]["gspecification2"];
                            break;
                        case 2:
                            objData[intIndex, 1] = dataTable.Rows[i]["ggoods_name93"];
                            objData[intIndex, 2] = dataTable.Rows[i]["category_name93"];
                            objData[intIndex, 3] = dataTable.Rows[i]["brand_name93"];
                            objData[intIndex, 4] = dataTable.Rows[i]["gextra_desc93"];
                            objData[intIndex, 5] = dataTable.Rows[i]["gspecification93"];
                            break;
                    }


                    objData[intIndex, 6] = dataTable.Rows[i]["purchase_price"];
                    objData[intIndex, 7] = dataTable.Rows[i]["cost_price"];
                    objData[intIndex, 8] = dataTable.Rows[i]["wholesale_price"];
                    objData[intIndex, 9] = dataTable.Rows[i]["unit_price"];
                    objData[intIndex, 10] = dataTable.Rows[i]["promote_price"];
                    objData[intIndex, 11] = dataTable.Rows[i]["preferential_price"];
                    objData[intIndex, 12] = dataTable.Rows[i]["agent_price"];
                    objData[intIndex, 13] = dataTable.Rows[i]["bulk_price"];
                    objData[intIndex, 14] = dataTable.Rows[i]["retail_price"];
                    objData[intIndex, 15] = dataTable.Rows[i]["price_a1"];
                    objData[intIndex, 16] = dataTable.Rows[i]["price_a2"];
                    objData[intIndex, 17] = dataTable.Rows[i]["price_a3"];
                    objData[intIndex, 18] = dataTable.Rows[i]["price_b1"];
                    objData[intIndex, 19] = dataTable.Rows[i]["price_b2"];
                    objData[intIndex, 20] = dataTable.Rows[i]["price_b3"];
                    objData[intIndex, 21] = dataTable.Rows[i]["price_c1"];
                    objData[intIndex, 22] = dataTable.Rows[i]["price_c2"];
                    objData[intIndex, 23] = dataTable.Rows[i]["price_c3"];
                    objData[intIndex, 24] = dataTable.Rows[i]["price_d1"];
                    objData[intIndex, 25] = dataTable.Rows[i]["price_d2"];
                    objData[intIndex, 26] = dataTable.Rows[i]["price_d3"];
                    objData[intIndex, 27] = dataTable.Rows[i]["price_custom_1"];
                    objData[intIndex, 28] = dataTable.Rows[i]["price_custom_2"];
                    objData[intIndex, 29] = dataTable.Rows[i]["price_custom_3"];
                    objData[intIndex, 30] = dataTable.Rows[i]["price_custom_4"];
                    objData[intIndex, 31] = dataTable.Rows[i]["price_custom_5"];
                    objData[intIndex, 32] = dataTable.Rows[i]["markup"];
                    objData[intIndex, 33] = dataTable.Rows[i]["ppgst"];
                    objData[intIndex, 34] = dataTable.Rows[i]["min_stock_qty"];
                    objData[intIndex, 35] = dataTable.Rows[i]["lead_time_days"];
                    // These flags are inverted: a stored 0 exports "Y" and any other value "N".
                    // Convert.ToInt32 throws on a DBNull value, which ends the whole export
                    // through the catch.
                    if (Convert.ToInt32(dataTable.Rows[i]["track_batch_no_expiry_date"]) == 0)
                    {
                        objData[intIndex, 36] = "Y";
                    }
                    else
                    {
                        objData[intIndex, 36] = "N";
                    }

                    if (Convert.ToInt32(dataTable.Rows[i]["show_stock"]) == 0)
                    {
                        objData[intIndex, 37] = "Y";
                    }
                    else
                    {
                        objData[intIndex, 37] = "N";
                    }
                    if (Convert.ToInt32(dataTable.Rows[i]["show_price_level"]) == 0)
                    {
                        objData[intIndex, 38] = "Y";
                    }
                    else
                    {
                        objData[intIndex, 38] = "N";
                    }
                    objData[intIndex, 39] = dataTable.Rows[i]["remark"];

                    if (Convert.ToInt32(dataTable.Rows[i]["is_favourited"]) == 0)
                    {
                        objData[intIndex, 40] = "Y";
                    }
                    else
                    {
                        objData[intIndex, 40] = "N";
                    }





                    intEnabledInventoryAlertOfCurGoods = Convert.ToInt32(dataTable.Rows[i]["enabled_inventory_alert"]);
                    intTrackInventory = Convert.ToInt32(dataTable.Rows[i]["track_inventory"]);
                    await GetInitialDataForGoodsExport(objData, intIndex, colWarehouse, dataTable.Rows[i]["initial_combination"].ToString(),
                        dataTable.Rows[i]["goods_id"].ToString(), intEnabledInventoryAlertOfCurGoods, intTrackInventory);

                    // Supplier and cost fields start after the 41 fixed columns and the warehouse
                    // blocks. With 2 warehouses this is index 47.
                    int intColumnIndex = 41 + (3 * colWarehouse.Count);
                    switch (gVar.gSettings.supplier.display_mode)
                    {
                        case 0:
                            {
                                // Mode 0 writes only the supplier code, at offset 2. Modes 1 and 2
                                // write the code at offset 3 and the name at offset 4.
                                objData[intIndex, intColumnIndex + 2] = dataTable.Rows[i]["csupplier"];//供应商编号
                                break;
                            }
                        case 1:
                            {
                                objData[intIndex, intColumnIndex + 3] = dataTable.Rows[i]["csupplier"];//供应商编号
                                objData[intIndex, intColumnIndex + 4] = dataTable.Rows[i]["csupplier_name"];//供应商名称
                                break;
                            }
                        // Mode 2 also exports the supplier's own goods code and description,
                        // choosing the description language like the name.
                        case 2:
                            {
                                objData[intIndex, intColumnIndex + 3] = dataTable.Rows[i]["csupplier"];//供应商编号
                                switch (sysFun.GetInterfaceDisplayLangCode())    //获取输出界面显示语言
                                {
                                    case 1:
                                        objData[intIndex, intColumnIndex + 4] = dataTable.Rows[i]["csupplier_name"];//供应商名称
                                        break;
                                    case 0:
                                        objData[intIndex, intColumnIndex + 4] = dataTable.Rows[i]["csupplier_name2"];//供应商名称 繁体中文
                                        break;
                                    case 2:
                                        objData[intIndex, intColumnIndex + 4] = dataTable.Rows[i]["csupplier_name93"];//供应商名称93文字
                                        break;
                                }
                                objData[intIndex, intColumnIndex + 5] = dataTable.Rows[i]["supplier_goods_code"];//供应商货品编号
                                switch (sysFun.GetInterfaceDisplayLangCode())    //获取输出界面显示语言
                                {
                                    case 1:
                                        objData[intIndex, intColumnIndex + 6] = dataTable.Rows[i]["supplier_goods_name"];//供应商货品描述
                                        break;
                                    case 0:
                                        objData[intIndex, intColumnIndex + 6] = dataTable.Rows[i]["supplier_goods_name2"];//供应商货品描述
                                        break;
                                    case 2:
                                        objData[intIndex, intColumnIndex + 6] = dataTable.Rows[i]["supplier_goods_name93"];//供应商货品描述
                                        break;
                                }
                                break;
                            }
                        default:
                            break;
                    }

                    // Cost fields use offsets from the same start: cost +0, currency +1, and rate
                    // +2 only with manual rates. PGSM, withholding tax, rebate and net profit are
                    // counted back from +intCostColumnCount, and show_cost sits at
                    // +intCostColumnCount. With start 47 and count 7 these are 47, 48, 49, 50, 51,
                    // 52, 53 and 54.
                    if (gVar.gUser.CanViewCost())
                    {
                        objData[intIndex, intColumnIndex] = dataTable.Rows[i]["goods_cost_price"];//成本价
                        objData[intIndex, intColumnIndex + 1] = dataTable.Rows[i]["goods_currency_code"];//成本货币
                        if (gVar.SysPara.AllowManualChangeCurrencyRateOfGoodsPricing)
                        {
                            objData[intIndex, intColumnIndex + 2] = dataTable.Rows[i]["goods_currency_rate"];
                        }
                        if (!gVar.SysPara.HidePGSM)
                        {
                            objData[intIndex, intColumnIndex + intCostColumnCount - 4] = dataTable.Rows[i]["suggest_wholesale_price"];//毛益百分比
                        }

                        if (!gVar.SysPara.IsHideWhTax)
                        {
                            objData[intIndex, intColumnIndex + intCostColumnCount - 3] = dataTable.Rows[i]["wht_rate"];//预提税
                        }
                        objData[intIndex, intColumnIndex + intCostColumnCount - 2] = dataTable.Rows[i]["has_spot_rebate"];//现金回扣返点
                        if (!gVar.SysPara.IsHideNetProfit)
                        {
                            objData[intIndex, intColumnIndex + intCostColumnCount - 1] = dataTable.Rows[i]["suggest_retail_price"];//净利润
                        }

                        objData[intIndex, intColumnIndex + intCostColumnCount] = dataTable.Rows[i]["show_cost"];//隐藏成本价

                    }

                    intIndex += 1;

                    // Same progress mapping as the supplier export: the loop spans 15 to 95.
                    double p = 15 + ((Convert.ToDouble(i + 1) / Convert.ToDouble(intRowCount)) * 100) * 0.8;
                    oUC.ShowProgressBar(p);
                }





                // Writes header rows 1 to 3 for each warehouse block starting at column 44 + 3i:
                // 44 to 46, then 47 to 49. Row 1 is cleared, row 2 holds the name, and row 3 the
                // ID or a localized label. Mode 2 falls into the default branch and labels all
                // three columns.
                int intI = 0;
                while (intI < colWarehouse.Count)
                {
                    switch (gVar.gSettings.supplier.display_mode)
                    {
                        case 0:
                            {
                                oSheet.Cells[1, 43 + (3 * intI) + 1].value = "";
                                oSheet.Cells[2, 43 + (3 * intI) + 1].value = colWarehouse[intI].WarehouseName;
                                oSheet.Cells[3, 43 + (3 * intI) + 1].value = colWarehouse[intI].WarehouseID;
                                break;
                            }
                        case 1:
                            {
                                oSheet.Cells[1, 43 + (3 * intI) + 1].value = "";
                                oSheet.Cells[1, 43 + (3 * intI) + 2].value = "";
                                oSheet.Cells[2, 43 + (3 * intI) + 1].value = colWarehouse[intI].WarehouseName;
                                oSheet.Cells[2, 43 + (3 * intI) + 2].value = colWarehouse[intI].WarehouseName;
                                switch (sysFun.GetInterfaceDisplayLangCode())    //获取输出界面显示语言
                                {
                                    case 1:
                                        oSheet.Cells[3, 43 + (3 * intI) + 1].value = gFun.ReadTextFromLanguage("20592");
                                        oSheet.Cells[3, 43 + (3 * intI) + 2].value = gFun.ReadTextFromLanguage("20288");
                                        break;
                                    case 0:
                                        oSheet.Cells[3, 43 + (3 * intI) + 1].value = gFun.ReadTextFromLanguage("20294");
                                        oSheet.Cells[3, 43 + (3 * intI) + 2].value = gFun.ReadTextFromLanguage("20292");
                                        break;
                                    case 2:
                                        oSheet.Cells[3, 43 + (3 * intI) + 1].value = gFun.ReadTextFromLanguage("20603");
                                        oSheet.Cells[3, 43 + (3 * intI) + 2].value = gFun.ReadTextFromLanguage("20298");
                                        break;
                                }
                                break;
                            }
                        default:
                            oSheet.Cells[1, 43 + (3 * intI) + 1].value = "";
                            oSheet.Cells[1, 43 + (3 * intI) + 2].value = "";
                            oSheet.Cells[1, 43 + (3 * intI) + 3].value = "";
                            oSheet.Cells[2, 43 + (3 * intI) + 1].value = colWarehouse[intI].WarehouseName;
                            oSheet.Cells[2, 43 + (3 * intI) + 2].value = colWarehouse[intI].WarehouseName;
                            oSheet.Cells[2, 43 + (3 * intI) + 3].value = colWarehouse[intI].WarehouseName;
                            switch (sysFun.GetInterfaceDisplayLangCode())    //获取输出界面显示语言
                            {
                                case 1:
                                    oSheet.Cells[3, 43 + (3 * intI) + 1].value = gFun.ReadTextFromLanguage("20592");
                                    oSheet.Cells[3, 43 + (3 * intI) + 2].value = gFun.ReadTextFromLanguage("20288");
                                    oSheet.Cells[3, 43 + (3 * intI) + 3].value = gFun.ReadTextFromLanguage("20521");
                                    break;
                                case 0:
                                    oSheet.Cells[3, 43 + (3 * intI) + 1].value = gFun.ReadTextFromLanguage("20294");
                                    oSheet.Cells[3, 43 + (3 * intI) + 2].value = gFun.ReadTextFromLanguage("20292");
                                    oSheet.Cells[3, 43 + (3 * intI) + 3].value = gFun.ReadTextFromLanguage("20522");
                                    break;
                                case 2:
                                    oSheet.Cells[3, 43 + (3 * intI) + 1].value = gFun.ReadTextFromLanguage("20603");
                                    oSheet.Cells[3, 43 + (3 * intI) + 2].value = gFun.ReadTextFromLanguage("20298");
                                    oSheet.Cells[3, 43 + (3 * intI) + 3].value = gFun.ReadTextFromLanguage("20604");
                                    break;
                            }
                            break;
                    }




                    intI++;
                }
                if (!gVar.gUser.CanViewCost())
                {
                    // Hides column 44 + 3m for each warehouse, that is 44, 47, 50 for three
                    // warehouses.
                    int intIndexOfFirstWH = 43; //首个仓库的数量列的列号
                    for (int intM = 0; intM < colWarehouse.Count; intM++)
                    {
                        oSheet.Columns[intIndexOfFirstWH + 1 + (3 * intM)].EntireColumn.Hidden = true;
                    }
                }
                if (intRowCount <= 0)
                {
                    if (!gVar.gUser.CanViewCost())
                    {
                        #region 隐藏田车的库存单价
                        int intIndexOfFirstWH = 43; //首个仓库的数量列的列号
                        for (int intM = 0; intM < colWarehouse.Count; intM++)
                        {
                            oSheet.Columns[intIndexOfFirstWH + 1 + (3 * intM)].EntireColumn.Hidden = true;
                        }
                        #endregion
                    }
                }
                else
                {
                    #region 价格选项卡添加
                    // The labels are collected in a fixed order and written left to right into row
                    // 1, from column 43 + 3n + 3 onward. With n = 2 and five labels that is 52 to
                    // 56.
                    var list = new List<string>();
                    if (gVar.SysPara.IsUsePGSM)
                    {
                        list.Add(ExcelConstants.HEADER_PROFIT);
                        list.Add(ExcelConstants.HEADER_AUTO_PRICING);
                    }

                    if (gVar.SysPara.IsUseWht)
                    {
                        list.Add(ExcelConstants.HEADER_AUTO_WHT);
                    }

                    if (gVar.SysPara.IsUseAllowanceRebateReturnPoint)
                    {
                        list.Add(ExcelConstants.HEADER_REBATE);
                    }

                    if (!gVar.SysPara.IsHideNetProfit)
                    {
                        list.Add(ExcelConstants.HEADER_NET_PROFIT);
                    }
                    if (!gVar.SysPara.HidePGSM)
                    {
                        list.Add(gFun.ReadTextFromLanguage("20959"));
                    }
                    if (!gVar.SysPara.IsHideWhTax)
                    {
                        list.Add(gFun.ReadTextFromLanguage("24132"));
                    }
                    if (!gVar.SysPara.IsHideNetProfit)
                    {
                        list.Add(gFun.ReadTextFromLanguage("24133"));
                    }
                    #endregion
                    // True only for display modes 0 to 2. Other modes leave these headers as the
                    // template has them.
                    if (gVar.gSettings.supplier.display_mode == 0 || gVar.gSettings.supplier.display_mode == 1 ||
                        gVar.gSettings.supplier.display_mode == 2)
                    {
                        oSheet.Cells[1, 43 + (3 * colWarehouse.Count) + 1].value = "";
                        oSheet.Cells[1, 43 + (3 * colWarehouse.Count) + 2].value = "";
                        oSheet.Cells[2, 43 + (3 * colWarehouse.Count) + 1].value = gFun.ReadTextFromLanguage("20520");
                        oSheet.Cells[2, 43 + (3 * colWarehouse.Count) + 2].value = gFun.ReadTextFromLanguage("20092");
                        oSheet.Cells[3, 43 + (3 * colWarehouse.Count) + 1].value = gFun.ReadTextFromLanguage("20102");
                        oSheet.Cells[3, 43 + (3 * colWarehouse.Count) + 2].value = gFun.ReadTextFromLanguage("20290");
                        #region 处理批量
                        // The labels go into a single-row array so the range can be filled in one
                        // call.
                        object[,] arrayValues = new object[1, list.Count];
                        for (int j = 0; j < list.Count; j++)
                        {
                            arrayValues[0, j] = list[j];
                        }
                        Excel.Range range = oSheet.Range[oSheet.Cells[1, 43 + (3 * colWarehouse.Count) + 3],
                            oSheet.Cells[1, list.Count + 43 + (3 * colWarehouse.Count) + 2]];
                        range.Value2 = arrayValues;
                        #endregion
                    }

                    // The trailing four labels are placed relative to the end of the computed
                    // column count. With cost rights each label takes a pair of columns.
                    if (gVar.gSettings.create_enquiry_doc.insert_empty_line_after_profit_article)
                    {
                        list.Clear();
                        list.Add(gFun.ReadTextFromLanguage("20097"));
                        list.Add(gFun.ReadTextFromLanguage("20098"));
                        list.Add(ExcelConstants.HEADER_CERTIFICATION);
                        list.Add(gFun.ReadTextFromLanguage("20102"));
                        if (gVar.gUser.CanViewCost())
                        {
                            for (int i = 0; i < list.Count; i++)
                            {
                                // For a column count C, the pairs land at C - 12 / C - 11, C - 10
                                // / C - 9, C - 8 / C - 7 and C - 6 / C - 5.
                                oSheet.Cells[1, intColumnCount - 14 + (2 * (i + 1))].value = gFun.ReadTextFromLanguage("20520");
                                oSheet.Cells[2, intColumnCount - 14 + (2 * (i + 1))].value = gFun.ReadTextFromLanguage("20091");
                                oSheet.Cells[3, intColumnCount - 14 + (2 * (i + 1))].value = list[i];

                                oSheet.Cells[1, intColumnCount - 14 + (2 * (i + 1)) + 1].value = gFun.ReadTextFromLanguage("20520");
                                oSheet.Cells[2, intColumnCount - 14 + (2 * (i + 1)) + 1].value = gFun.ReadTextFromLanguage("20092");
                                oSheet.Cells[3, intColumnCount - 14 + (2 * (i + 1)) + 1].value = list[i];
                            }
                        }
                        else
                        {
                            for (int i = 0; i < list.Count; i++)
                            {
                                // Without cost rights each label takes one column: C - 7, C - 6, C
                                // - 5 and C - 4.
                                oSheet.Cells[1, intColumnCount - 8 + i + 1].value = gFun.ReadTextFromLanguage("20520");
                                oSheet.Cells[2, intColumnCount - 8 + i + 1].value = gFun.ReadTextFromLanguage("20098");
                                oSheet.Cells[3, intColumnCount - 8 + i + 1].value = list[i];
                            }
                        }
                    }
                    else
                    {
                        list.Clear();
                        list.Add(gFun.ReadTextFromLanguage("20097"));
                        list.Add(gFun.ReadTextFromLanguage("20098"));
                        list.Add(ExcelConstants.HEADER_CERTIFICATION);
                        list.Add(gFun.ReadTextFromLanguage("20102"));

                        if (gVar.gUser.CanViewCost())
                        {
                            for (int i = 0; i < list.Count; i++)
                            {
                                // Without the empty line the pairs move right by 7: C - 5 / C - 4,
                                // C - 3 / C - 2, C - 1 / C and C + 1 / C + 2.
                                oSheet.Cells[1, intColumnCount - 7 + (2 * (i + 1))].value = gFun.ReadTextFromLanguage("20520");
                                oSheet.Cells[2, intColumnCount - 7 + (2 * (i + 1))].value = gFun.ReadTextFromLanguage("20091");
                                oSheet.Cells[3, intColumnCount - 7 + (2 * (i + 1))].value = list[i];

                                oSheet.Cells[1, intColumnCount - 7 + (2 * (i + 1)) + 1].value = gFun.ReadTextFromLanguage("20520");
                                oSheet.Cells[2, intColumnCount - 7 + (2 * (i + 1)) + 1].value = gFun.ReadTextFromLanguage("20092");
                                oSheet.Cells[3, intColumnCount - 7 + (2 * (i + 1)) + 1].value = list[i];
                            }
                        }
                        else
                        {
                            for (int i = 0; i < list.Count; i++)
                            {
                                // Single columns C - 1 to C + 2.
                                oSheet.Cells[1, intColumnCount - 1 + i].value = gFun.ReadTextFromLanguage("20520");
                                oSheet.Cells[2, intColumnCount - 1 + i].value = gFun.ReadTextFromLanguage("20098");
                                oSheet.Cells[3, intColumnCount - 1 + i].value = list[i];
                            }
                        }
                    }


                }

                oUC.ShowProgressBar(100);

                SelectFirstCell(oSheet);



                // Saved to the copied path before Excel is shown, so the file on disk already
                // holds the export if the user closes without saving.
                oWorkbook.Save();

                // Excel is made visible and not quit. The user takes over the instance from here.
                oExcel.Visible = true;
                success = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (oSheet != null)
                {
                    Marshal.ReleaseComObject(oSheet);
                    oSheet = null;
                }

                // Only a failed export kills Excel. A successful one hands the running instance to
                // the user.
                if (!success)
                {
                    if (oExcel != null)
                    {
                        KillProcess(oExcel);
                    }
                }
            }

            return success;
        }
#endif


    }
}
