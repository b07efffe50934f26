/*
 * Writes warehouse header columns into an Excel worksheet and provides a helper that sets one
 * cell's horizontal alignment. AppendBranchNameArray reads the owner's valid warehouses from MySQL
 * in warehouse_id order and gives each one a block of three columns, starting at column 44. Row 8
 * holds the merged warehouse name, and row 9 holds three bold sub-headers. The third column of
 * each block is hidden unless both the inventory alert and the sub-warehouse alert are enabled.
 * Both methods catch exceptions and show the message in a message box instead of passing them on.
 */
using Microsoft.Office.Interop.Excel;
using MySqlConnector;
using System;
using System.Drawing;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Windows;

namespace seltalor.Util
{
    internal partial class ExcelHelper
    {
        /// <summary> 
        /// 函数名:HorizontalAlignment 
        /// 描    述:所选区域水平对齐方式 
        /// 参    数:oSheet 工作表,intRow 行, intCol 列，intHorizontalAlignment 对齐方式，1为左对齐，2为居中，3为右对齐 
        /// 返    回:无 
        /// </summary> 
        private static void HorizontalAlignment(Microsoft.Office.Interop.Excel.Worksheet oSheet, int intRow, int intCol, int intHorizontalAlignment)
        {
            try
            {
                // Only codes 1, 2 and 3 are mapped; any other value leaves the cell's alignment
                // unchanged.
                switch (intHorizontalAlignment)
                {
                    case 1:
                        oSheet.Cells[intRow, intCol].HorizontalAlignment = XlHAlign.xlHAlignLeft;
                        break;
                    case 2:
                        oSheet.Cells[intRow, intCol].HorizontalAlignment = XlHAlign.xlHAlignCenter;
                        break;
                    case 3:
                        oSheet.Cells[intRow, intCol].HorizontalAlignment = XlHAlign.xlHAlignRight;
                        break;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show( ex.Message);
            }
        }
        /// <summary>
        /// Because the method is async void, callers cannot await it, and they get no exception
        /// back; failures appear only in the message box.
        /// </summary>
        public async void AppendBranchNameArray(Microsoft.Office.Interop.Excel.Worksheet oSheet, bool blnDoubleUnits)
        {
            int intColIndex;
            string strUnitText;

            try
            {
                string strSQL;
                // Passed as the optional second argument of get_Range when the column is hidden.
                object colIndex = System.Reflection.Missing.Value;

                // The ascending warehouse_id order decides the left-to-right order of the
                // warehouse blocks.
                strSQL = "select warehouse_name from warehouse where is_valid=1 and owner_id=@owner_id order by warehouse_id asc";

                var myConnection = await MySqlUtil.GetOpenConnectionAsync();
                try
                {
                    var myCommand = new MySqlCommand(strSQL, myConnection);
                    try
                    {
                        // The owner filter comes from global state, so gVar.gstrOwnerID must be
                        // set before this runs.
                        myCommand.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                        myCommand.CommandTimeout = 100;
                        var myReader = await myCommand.ExecuteReaderAsync();
                        try
                        {
                            // Each warehouse takes three columns: the first takes 44 to 46, the
                            // second 47 to 49, and so on.
                            intColIndex = 44;
                            while (await myReader.ReadAsync())
                            {
                                strUnitText = myReader["warehouse_name"].ToString();
            
                                // The name goes only in the first cell, because after merging
                                // Excel shows just the top-left value of the range.
                                oSheet.Cells[8, intColIndex] = strUnitText;
                                //기초재고 단위병합표식
                                
                                Range oRange = oSheet.Range[oSheet.Cells[8, intColIndex], oSheet.Cells[8, intColIndex + 2]];
                                // DisplayAlerts is an application-wide setting. Turning it off
                                // stops Excel from asking for confirmation when a merge would
                                // discard data.
                                oRange.Application.DisplayAlerts = false;	//merge conflict에 대한 Confirmation Off
                                oRange.MergeCells = true;
                                oRange.HorizontalAlignment = XlHAlign.xlHAlignCenter;

                                // The first sub-header is the opening-stock quantity. With double
                                // units, a second line is added under it.
                                strUnitText = gFun.ReadTextFromLanguage("10544");		//기초재고
                                                                                        
                                if (blnDoubleUnits == true)
                                {
                                    strUnitText = strUnitText + "\n" + gFun.ReadTextFromLanguage("21161"); //감축
                                }
                                oSheet.Cells[9, intColIndex] = strUnitText;
                                oSheet.Cells[9, intColIndex].Font.Bold = true;
                                intColIndex++;

                                // The second sub-header adds the primary currency code in
                                // parentheses on its own line.
                                strUnitText = gFun.ReadTextFromLanguage("21135") + "\n(" + gVar.PrimaryCurrency.CurrencyCode + ")";
                                oSheet.Cells[9, intColIndex] = strUnitText;
                                oSheet.Cells[9, intColIndex].Font.Bold = true;
                                intColIndex++;

                                // The third sub-header is the opening-stock amount. It uses the
                                // same double-units suffix as the first.
                                strUnitText = gFun.ReadTextFromLanguage("10911");            //기초재고금액
                                if (blnDoubleUnits == true)
                                {
                                    strUnitText = strUnitText + "\n" + gFun.ReadTextFromLanguage("21161"); //감축
                                }
                                oSheet.Cells[9, intColIndex] = strUnitText;
                                oSheet.Cells[9, intColIndex].Font.Bold = true;

                                //재고관리가 사용되는 매장만 열을 보여주기
                                if (!sysFun.CanUseInventoryAlert() || (sysFun.CanUseInventoryAlert() && gVar.SysPara.IsSubWarehouseAlert==false))
                                {
                                    //표머리 열을 보이지 않게 한다.									
                                    string strChar = NumberToExcelColLetter((int)intColIndex);
                                    ((Microsoft.Office.Interop.Excel._Worksheet)oSheet).get_Range(strChar + ":" + strChar, colIndex).EntireColumn.Hidden = true;
                                }
                                // This advances to the first column of the next warehouse block,
                                // three columns after this block began.
                                intColIndex++;
                            }
                        }
                        finally
                        {
                            // The reader, command and connection are disposed in reverse order of
                            // creation, even when an exception occurs.
                            myReader.Dispose();
                        }
                    }
                    finally
                    {
                        myCommand.Dispose();
                    }
                }
                finally
                {
                    myConnection.Dispose();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
