/*
 * Fills a picking sheet through Excel automation. It opens a workbook, replaces header
 * placeholders, and writes the checked rows of the caller's table two per sheet row. It then
 * queries per-goods quantity totals for those same documents and writes them as a second list.
 * Both lists grow by copying a template row found by its marker text, filling the copy's marker
 * cells, and deleting the leftover template row at the end. The sbid values gathered while writing
 * the first list are the parameters of the goods query, so the two sections must run in this
 * order; progress is reported to the control throughout.
 */
using seltalor.Util;
using MySqlConnector;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using excel = Microsoft.Office.Interop.Excel;

namespace seltalor.Util
{
    partial class ExcelHelper
    {
        /// <summary>
        /// Returns true only when the output switch is reached; an early exit, a missing printer or
        /// an exception gives false. Print type 1 prints to the configured printer, 2 shows Excel's
        /// print preview, 3 works on strSaveFilePath and just shows Excel; other values are saved
        /// but not shown. strTotalQty and strTotalAmount are written as given, not computed here.
        /// </summary>
        public static async Task<bool> PrintPicking(int intPrintType, string strSaveFilePath, Sale.Picking oUC, string strDateFrom, string strDateTo, string strLicensePlateNo, string strRoute, string strTotalChecked, DataTable dataTable, string strTotalQty, string strTotalAmount)
        {
            excel.Application xlApp = null;
            excel.Workbook xlWorkBook = null;
            excel.Worksheet xlWorkSheet = null;
            // Passed as the optional second argument of the Range lookups below.
            object misValue = System.Reflection.Missing.Value;

            int r;
            int intHouseDataStart;
            int c;
            string str;
            string strText;
            string strTemp;
            bool boolAddedRow;
            bool outputFlag = false;
            // One parameter per checked row, named @sbid0, @sbid1 and so on in the order rows are
            // met, with @owner_id appended later; together they supply the IN list of the goods
            // query.
            List<MySqlParameter> listParams = new List<MySqlParameter>();

            try
            {
                string filePath;
                // Type 3 edits the caller's own file; every other type opens the path returned for
                // template 13 with the picking file name.
                if (intPrintType == 3)
                {
                    filePath = strSaveFilePath;
                }
                else
                {
                    string fileName = "picking.xlsx";
                    filePath = ExcelHelper.GetNewTempalteFilePath(13, fileName);
                }

                // Excel has not been started yet, so returning here leaves nothing for the finally
                // block to release.
                if (filePath == null)
                    return false;

                //---- 开启输出excel ---------------

                xlApp = new excel.Application();
                xlWorkBook = xlApp.Workbooks.Open(filePath, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                                                Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                                                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                // Only the first sheet of the workbook is filled.
                xlWorkSheet = xlWorkBook.Sheets[1];
                oUC.ShowProgressBar(1);

                //日期范围
                string str_date_new;
                // Equal dates print once, e.g. "2024-01-05"; different ones print as "2024-01-05
                // TO 2024-01-07".
                if (strDateFrom.Equals(strDateTo))
                {
                    str_date_new = strDateFrom;
                }
                else
                {
                    str_date_new = strDateFrom + " TO " + strDateTo;
                }
                RepalceAllStrOnExcel(xlWorkSheet, FIELD_DELIVERY_DATE, str_date_new, false);

                //车牌号
                if (strLicensePlateNo == null)
                {
                    // A null plate becomes empty so the marker is still replaced, with a blank.
                    strLicensePlateNo = "";
                }
                RepalceAllStrOnExcel(xlWorkSheet, FIELD_LICENSE_PLATE_NO, strLicensePlateNo, false);
                //路线
                RepalceAllStrOnExcel(xlWorkSheet, FIELD_ROUTE, strRoute, false);
                //车数
                RepalceAllStrOnExcel(xlWorkSheet, FIELD_TOTAL, strTotalChecked, false);


                //查找表格数据起始位置
                int intHouseDataStart2 = xlWorkSheet.UsedRange.Row;
                int intEmptyRowHouse2 = xlWorkSheet.UsedRange.Rows.Count;
                // Last used column number: a used range starting at column B (2) and spanning 5
                // columns gives 2 - 1 + 5 = 6.
                int intTotalCol2 = xlWorkSheet.UsedRange.Column - 1 + xlWorkSheet.UsedRange.Columns.Count;
                // The marker scan of each inserted row stops at column 40 however wide the used
                // range is.
                int colNoEnd = 40;
                if (intTotalCol2 > colNoEnd)
                {
                    intTotalCol2 = colNoEnd;
                }

                oUC.ShowProgressBar(2);

                //---- 2.房夫明细 -----------------
                intHouseDataStart = GetStartRowNoOfDataGrid(xlWorkSheet, FIELD_CUSTOMER_NAME1, true);

                // A template without the customer marker yields false; the finally block then ends
                // Excel because outputFlag is still false.
                if (intHouseDataStart <= 0)
                    return false;

                r = intHouseDataStart;

                str = "";
                boolAddedRow = false;
                int i = 0;
                // Checked rows are paired into one sheet row: with rows 0, 2 and 3 checked out of
                // 4, the first pass takes 0 (left) and 2 (right) and jumps to i = 3, the second
                // takes 3 alone with an empty right half and sets i = 5, which ends the loop.
                while (i < dataTable.Rows.Count)
                {
                    // is_checked must parse as an integer; any other text throws and lands in the
                    // catch below.
                    if (int.Parse(dataTable.Rows[i]["is_checked"].ToString()) == 1)
                    {
                        int indexStart = i;

                        if (str.Length > 0)
                        {
                            str = str + ",";
                        }
                        string strParamName = "@sbid" + listParams.Count.ToString();
                        str = str + strParamName;
                        listParams.Add(new MySqlParameter(strParamName, dataTable.Rows[indexStart]["sbid"]));

                        // Rows.Count here means "no right partner", which the right-half branches
                        // test for.
                        int indexEnd = dataTable.Rows.Count;
                        for (int n = indexStart + 1; n < dataTable.Rows.Count; n++)
                        {
                            if (int.Parse(dataTable.Rows[n]["is_checked"].ToString()) == 1)
                            {
                                indexEnd = n;

                                if (str.Length > 0)
                                {
                                    str = str + ",";
                                }
                                strParamName = "@sbid" + listParams.Count.ToString();
                                str = str + strParamName;
                                listParams.Add(new MySqlParameter(strParamName, dataTable.Rows[indexEnd]["sbid"]));

                                // Only the nearest following checked row becomes the partner;
                                // later ones start the next pair.
                                break;
                            }
                        }

                        excel.Range newRow = xlWorkSheet.Range[String.Concat("A", r.ToString()), Type.Missing].EntireRow;
                        // Inserts a copy of the template row above it, so row r holds fresh
                        // markers to overwrite and the template shifts down to r + 1, ready for
                        // the next pair.
                        newRow.Insert(excel.XlInsertShiftDirection.xlShiftDown, newRow.Copy(Type.Missing));

                        if (!boolAddedRow)
                            boolAddedRow = true;

                        //--- 替换数据 ---
                        for (c = 1; c <= intTotalCol2; c++)
                        {
                            //---- 9月2号添加excel某些列隐藏时，导出报错，跳过隐藏列不进行导出操作 -------

                            string strXLabel = NumberToExcelColLetter(c);
                            // Hidden columns are skipped entirely, so their markers stay
                            // unreplaced.
                            if (xlWorkSheet.Range[strXLabel + ":" + strXLabel, misValue].EntireColumn.Hidden == true)
                                continue;

                            //---- 添加excel某些列隐藏时，导出报错，跳过隐藏列不进行导出操作 -------

                            if (xlWorkSheet.Cells[r, c].Value2 != null)
                            {
                                strText = xlWorkSheet.Cells[r, c].Value2.ToString().Trim();
                            }
                            else
                            {
                                strText = null;
                            }

                            // Empty or blank cells carry no marker and are left as copied.
                            if (strText != null && strText.Length > 0)
                            {
                                // The first matching marker in this else-if order wins when a
                                // cell's text contains several of them, so changing the order
                                // changes which value a cell gets.
                                if (strText.Contains(FIELD_DOCUMENT_NO1))
                                {
                                    xlWorkSheet.Cells[r, c].Value2 = dataTable.Rows[indexStart]["invoice_no"].ToString();
                                }
                                else if (strText.Contains(FIELD_CUSTOMER_NAME1))
                                {
                                    xlWorkSheet.Cells[r, c].Value2 = dataTable.Rows[indexStart]["customer_name"].ToString();
                                }
                                else if (strText.Contains(FIELD_QTY1))
                                {
                                    xlWorkSheet.Cells[r, c].Value2 = dataTable.Rows[indexStart]["total_qty_new"].ToString();
                                }
                                else if (strText.Contains(FIELD_ADJUSTMENT))
                                {
                                    xlWorkSheet.Cells[r, c].Value2 = dataTable.Rows[indexStart]["adjustment_new"].ToString();
                                }
                                else if (strText.Contains(FIELD_AMOUNT1))
                                {
                                    xlWorkSheet.Cells[r, c].Value2 = dataTable.Rows[indexStart]["total_amount_after_discount_new"].ToString();
                                }
                                else if (strText.Contains(FIELD_DOCUMENT_NO2))
                                {
                                    // Without a partner row the right half is written as an empty
                                    // string rather than left holding the marker.
                                    if (indexEnd < dataTable.Rows.Count)
                                    {
                                        strTemp = dataTable.Rows[indexEnd]["invoice_no"].ToString();
                                    }
                                    else
                                    {
                                        strTemp = "";
                                    }

                                    xlWorkSheet.Cells[r, c].Value2 = strTemp;
                                }
                                else if (strText.Contains(FIELD_CUSTOMER_NAME2))
                                {
                                    if (indexEnd < dataTable.Rows.Count)
                                    {
                                        strTemp = dataTable.Rows[indexEnd]["customer_name"].ToString();
                                    }
                                    else
                                    {
                                        strTemp = "";
                                    }

                                    xlWorkSheet.Cells[r, c].Value2 = strTemp;
                                }
                                else if (strText.Contains(FIELD_QTY2))
                                {
                                    if (indexEnd < dataTable.Rows.Count)
                                    {
                                        strTemp = dataTable.Rows[indexEnd]["total_qty_new"].ToString();
                                    }
                                    else
                                    {
                                        strTemp = "";
                                    }

                                    xlWorkSheet.Cells[r, c].Value2 = strTemp;
                                }
                                else if (strText.Contains(FIELD_AMOUNT2))
                                {
                                    if (indexEnd < dataTable.Rows.Count)
                                    {
                                        strTemp = dataTable.Rows[indexEnd]["total_amount_after_discount_new"].ToString();
                                    }
                                    else
                                    {
                                        strTemp = "";
                                    }

                                    xlWorkSheet.Cells[r, c].Value2 = strTemp;
                                }
                            }
                        }

                        // Row height is checked once the row is filled, using the same template
                        // number 13.
                        CheckIfSetAutoRowHeight(13, xlWorkSheet, r);

                        r = r + 1;
                        // Searching resumes after the right partner, so a paired row is never
                        // written twice.
                        i = indexEnd + 1;
                    }
                    else
                    {
                        i++;
                    }

                    // Spreads the first list over the band after 2; e.g. i = 1 of 4 rows gives 2 +
                    // 2/4 × 100 × 0.48 = 26.
                    double persent = 2 + Convert.ToDouble(i + 1) / Convert.ToDouble(dataTable.Rows.Count) * 100.0 * 0.48; //计算进度

                    oUC.ShowProgressBar(persent);
                }


                // The template row now sits at r, below the last filled row, and is removed so no
                // marker row remains in the output.
                if (boolAddedRow)
                {
                    //Remove every last empty rows
                    xlWorkSheet.Rows[r, misValue].Delete(excel.XlDeleteShiftDirection.xlShiftUp);
                }
                //---- 房夫明细 -----------------

                //Had no data
                if (str.Length <= 0)
                    return false;

                // Wraps the placeholder list for the IN clause, e.g. "(@sbid0,@sbid1,@sbid2)";
                // values go only through the parameters.
                str = "(" + str + ")";
                //获取汇总数据
                RepalceAllStrOnExcel(xlWorkSheet, FIELD_TOTAL_QTY, strTotalQty, false);
                RepalceAllStrOnExcel(xlWorkSheet, FIELD_TOTAL_AMOUNT, strTotalAmount, false);

                //查找表格数据起始位置
                intHouseDataStart = GetStartRowNoOfDataGrid(xlWorkSheet, FIELD_GOODS_NAME, true);
                if (intHouseDataStart <= 0)
                    return false;

                // The goods list starts at the row holding the goods-name marker, found after the
                // first list has already pushed rows down.
                r = intHouseDataStart;

                listParams.Add(new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                // Sums the absolute stock_io quantity per goods and unit for voucher type 3 of the
                // current owner and the chosen documents, ordered by category, brand and goods
                // code; each result row becomes one sheet line.
                string sql = "select distinct sum(abs(stock_io.qty)) as total_qty,   goods.goods_code,goods.goods_name,goods.model,goods.spec, unit.unit_name,goods.category_id,goods.brand_id  from stock_io  inner join goods on goods.goods_id=stock_io.goods_id  left join unit on unit.unit_id=stock_io.unit_id  where stock_io.voucher_type_id=3 and stock_io.owner_id=@owner_id and stock_io.voucher_id in " + str + " group by stock_io.goods_id,stock_io.unit_id  order by goods.category_id asc,goods.brand_id asc,goods.goods_code asc";

                DataTable dt = await MySqlUtil.GetDataTableAsync(sql, null, null, listParams.ToArray());

                // With zero goods rows the loop is skipped and the template row is left in place,
                // since boolAddedRow stays false.
                int iLoopNum = dt.Rows.Count;
                boolAddedRow = false;
                for (i = 0; i < iLoopNum; i++)
                {
                    // Same copy-and-insert step as the first list: row r gets a fresh copy of the
                    // goods template row.
                    excel.Range newRow = xlWorkSheet.Range[String.Concat("A", r.ToString()), Type.Missing].EntireRow;
                    newRow.Insert(excel.XlInsertShiftDirection.xlShiftDown, newRow.Copy(Type.Missing));

                    if (!boolAddedRow)
                        boolAddedRow = true;

                    //--- 替换数据 ---
                    for (c = 1; c <= intTotalCol2; c++)
                    {
                        string strXLabel = NumberToExcelColLetter(c);
                        if (xlWorkSheet.Range[strXLabel + ":" + strXLabel, misValue].EntireColumn.Hidden == true)
                            continue;

                        if (xlWorkSheet.Cells[r, c].Value2 != null)
                        {
                            strText = xlWorkSheet.Cells[r, c].Value2.ToString().Trim();
                        }
                        else
                        {
                            strText = null;
                        }

                        if (strText != null && strText.Length > 0)
                        {
                            if (strText.Contains(FIELD_SN))
                            {
                                // Serial numbers are 1-based and follow the query's sort order.
                                xlWorkSheet.Cells[r, c].Value2 = (i + 1).ToString();
                            }
                            else if (strText.Contains(FIELD_GOODS_CODE))
                            {
                                xlWorkSheet.Cells[r, c].Value2 = dt.Rows[i]["goods_code"].ToString();
                            }
                            else if (strText.Contains(FIELD_GOODS_NAME))
                            {
                                strTemp = dt.Rows[i]["goods_name"].ToString();

                                // A goods-name cell that also holds the model or spec marker gets
                                // them appended, separated by spaces, e.g. "Bolt M8 50mm".
                                if (strText.Contains(FIELD_MODEL))
                                {
                                    strTemp = strTemp + " " + dt.Rows[i]["model"].ToString();
                                }

                                if (strText.Contains(FIELD_SPEC))
                                {
                                    strTemp = strTemp + " " + dt.Rows[i]["spec"].ToString();
                                }

                                xlWorkSheet.Cells[r, c].Value2 = strTemp;
                            }
                            else if (strText.Contains(FIELD_MODEL))
                            {
                                xlWorkSheet.Cells[r, c].Value2 = dt.Rows[i]["model"].ToString();
                            }
                            else if (strText.Contains(FIELD_SPEC))
                            {
                                xlWorkSheet.Cells[r, c].Value2 = dt.Rows[i]["spec"].ToString();
                            }
                            else if (strText.Contains(FIELD_QTY))
                            {
                                // The quantity is formatted by gFun.Thousands with the system's
                                // quantity decimal places, and the unit name is appended when the
                                // same cell holds the unit marker.
                                strTemp = gFun.Thousands(decimal.Parse(dt.Rows[i]["total_qty"].ToString()), gVar.SysPara.QtyDP);

                                if (strText.Contains(FIELD_UNIT))
                                {
                                    strTemp = strTemp + " " + dt.Rows[i]["unit_name"].ToString();
                                }

                                xlWorkSheet.Cells[r, c].Value2 = strTemp;
                            }
                            else if (strText.Equals(FIELD_UNIT))
                            {
                                xlWorkSheet.Cells[r, c].Value2 = dt.Rows[i]["unit_name"].ToString();
                            }
                        }
                    }

                    CheckIfSetAutoRowHeight(13, xlWorkSheet, r);

                    // Maps the goods rows onto 50–100, e.g. 4 rows give 62.5, 75, 87.5 and 100.
                    double persent = 50 + Convert.ToDouble(i + 1) / iLoopNum * 50.0; //计算进度

                    oUC.ShowProgressBar(persent);
                    r = r + 1;
                }

                // Removes the leftover goods template row only when at least one goods row was
                // inserted.
                if (boolAddedRow)
                {
                    //Remove every last empty rows
                    xlWorkSheet.Rows[r, misValue].Delete(excel.XlDeleteShiftDirection.xlShiftUp);
                }

                // Runs after both lists are written, with the same worksheet the rows were added
                // to.
                await SetCompanyOnExcel(xlWorkSheet, true);

                //---- 输出 -----------------
                xlWorkBook.Save();

                // Excel stays hidden unless this switch makes it visible in case 2 or 3.
                switch (intPrintType)
                {
                    case 2:
                        xlApp.Visible = true;
                        xlApp.Dialogs[excel.XlBuiltInDialog.xlDialogPrintPreview].Show(Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                                                                                                Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                                                                                                Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                                                                                                Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                                                                                                Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                                                                                                Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                                                                                                Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                                                                                                Type.Missing, Type.Missing);
                        break;
                    case 1:
                        string strPrinter;

                        //获取激活的打印机
                        strPrinter = gVar.giniLocal.ReadString("active_printer", "13", "");

                        if (strPrinter.Length > 0)
                        {
                            xlWorkBook.PrintOut(Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                                                                     strPrinter, Type.Missing, Type.Missing, Type.Missing);
                        }
                        else if (strPrinter.Length <= 0)
                        {
                            // With no printer configured the user is told and false is returned;
                            // the finally block then ends Excel.
                            MessageBox.Show(gFun.ReadTextFromLanguage("30030"));
                            return false;
                        }

                        break;
                    case 3:
                        xlApp.Visible = true;
                        break;
                }
                // Only reaching this point counts as success for the caller and for the finally
                // block.
                outputFlag = true;

                oUC.ShowProgressBar(100);
                //---- 输出 -----------------
            }
            catch (Exception e)
            {
                // Any failure, including a parse or COM error, is shown to the user and the method
                // returns false.
                MessageBox.Show(e.Message);
            }
            finally
            {
                // Excel is closed after direct printing or on any failure; after a successful
                // preview or show it stays open for the user.
                if (intPrintType == 1 || !outputFlag)
                {
                    if (xlWorkSheet != null) Marshal.ReleaseComObject(xlWorkSheet);
                    if (xlApp != null) KillProcess(xlApp);
                }
            }

            return outputFlag;
        }

    }
}
