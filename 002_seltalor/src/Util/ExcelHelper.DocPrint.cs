/*
 * Fills an Excel template with one business document or statement, then hands the workbook to
 * HandlePrint to print, preview or export it. The method first picks a workbook path, either
 * chosen by the user for export or a template copy otherwise. It opens that file in a fast-mode
 * Excel instance and finds the goods-table row by a marker code. After inserting one row block per
 * item, it reads the whole used range into an array and replaces codes in two passes: the
 * goods-table template rows first, then every other cell. Customer or supplier data is looked up
 * according to msgId. The array is written back in one call, and the finally block restores Excel
 * and closes it when printing or on failure.
 */
using seltalor;
using seltalor.Util.ExcelPerf;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Reflection;
using System.Threading.Tasks;

namespace seltalor.Util
{
    internal partial class ExcelHelper
    {
        /// <summary>
        /// Returns true only when HandlePrint reports success; early exits, exceptions and a
        /// cancelled export all return false.
        /// </summary>
        public static async Task<bool> ExcelPreOrPrintAsync(int msgId, int intPrintType, string strDocNo, string strCodeToFind,
          ObservableCollection<StatementItemClass> colStatementItems, StatementClass oStatementInfo,
          ObservableCollection<GoodsChoseClass> colGoodsChose, CurrencyClass moCSCurreny, string strDocID, CurrencyClass moCurrencyFreight)
        {
            Application? oXL = null;
            Workbook? oWB = null;
            Worksheet? oSheet = null;
            Missing oMissing = System.Reflection.Missing.Value;

            // The same row number is later copied into iStartColGoodsTable, which holds a row
            // despite its name.
            int iStartRow = 0;    // 起始行数		
            int iEndRow;
            // Number of template rows scanned for goods codes: 2 for delivery notes, 1 otherwise.
            int iPage = 1;        // 改成一张纸上打印的份数 从1开始

            int iGoodsRowCount = 0; // 实际产品行数，产品表中的产品实际行数
            int iColCount;          // 实际表格列数
            int j, i;

            int iPara2 = 0;        // 固定行数
            int iPara3 = 0;        // 插入空白行
            int iPara4 = 0;        // 原模板行数
            int iPara5 = 1;        // 是否自动行高
            int iStartColGoodsTable;

            bool blIsStatement = false;

            bool blReturn = false;

            string strDocTempalte = null;
            System.Data.DataTable myDataTable;
            System.Data.DataTable? myDataTableDefaultContactCompanyAddress = null;
            System.Data.DataTable? myDataTableDefaultAddress = null;

            object[,] objArray = null;

            string? strCustomerID = null;
            string? strSupplierID = null;
            string? strFilePath = null;

            ExcelState excelState = null;

            try
            {
                // Delivery notes lay out each item over two sheet rows, so they use a separate
                // row-insertion routine.
                bool blIsSplitOnePage = msgId == (int)MsgId.DeliveryNote;
                if (intPrintType == (int)gVar.ENUM_PRINT_TYPES.PRINT_TYPE_EXPORT)
                {
                    // A null path means the save dialog produced no file, and the method ends
                    // below.
                    strFilePath = SaveFileDialogForExportExcel(msgId, strDocNo);
                    if (strFilePath != null)
                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                }
                else
                {
                    strDocTempalte = GetPrintTemplateName(msgId);
                    strFilePath = GetNewTempalteFilePath(msgId, strDocTempalte);
                }

                // Returning here still runs the finally block.
                if (strFilePath == null) return false;
                oXL = new Microsoft.Office.Interop.Excel.Application();
                // Correct way to set Excel into batch mode for writing
                excelState =  seltalor.Util.ExcelPerf.ExcelPerformanceHelper.BeginFastMode(oXL);
                oWB = oXL.Workbooks.Open(strFilePath, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                oSheet = oWB.Sheets[1];
                // Last used column number, not the count: a used range starting in column 3 with 5
                // columns gives 3 - 1 + 5 = 7, and the value is capped at 40.
                iColCount = oSheet.UsedRange.Column - 1 + oSheet.UsedRange.Columns.Count;
                if (iColCount > 40) iColCount = 40;

                // Row holding strCodeToFind; zero or less means the marker was not found and
                // nothing is printed.
                iStartRow = GetStartRowNoOfDataGrid(oSheet, strCodeToFind, true);
                if (iStartRow <= 0) return false;
                iStartColGoodsTable = iStartRow;

                blIsStatement = IsStatement(msgId);
                if (blIsStatement)
                {
                    iGoodsRowCount = colStatementItems.Count;
                    SetVisibleColumneStatement(oSheet, msgId, oStatementInfo.ShowDocDetail);
                }
                else
                    iGoodsRowCount = colGoodsChose.Count;
 
                var paraColsAndHeights = await GetPrintParaOfPage(msgId);
                iPara2 = paraColsAndHeights.IsFixRows;
                iPara4 = paraColsAndHeights.NumberOfRowsOrginal;
                iPara3 = paraColsAndHeights.IsInsertBlankRows;
                iPara5 = paraColsAndHeights.IsAutoFitRowHeight;

                if (blIsSplitOnePage)
                {
                    iPage = 2;
                    // Two rows per item: with the table at row 10 and 3 items, iEndRow = 10 + 1 +
                    // 2 * 2 = 15, covering rows 10 to 15.
                    iEndRow = iStartColGoodsTable + 1 + (iGoodsRowCount - 1) * 2;

                    if (!InsertGoodsRowsForPos(oSheet, iGoodsRowCount, iColCount, iStartColGoodsTable, iEndRow))
                        return false;
                }
                else
                {
                    // One row per item: with the table at row 10 and 3 items, iEndRow = 12.
                    iEndRow = iStartColGoodsTable + iGoodsRowCount - 1;
                    if (!InsertGoodsRows(oSheet, iGoodsRowCount, iPara2, iPara3, iPara4,
                        iColCount, iStartColGoodsTable, iEndRow))
                        return false;
                }

                // Recomputed after insertion so that the array below includes the added rows.
                int iRowsCount = oSheet.UsedRange.Row - 1 + oSheet.UsedRange.Rows.Count;
                Microsoft.Office.Interop.Excel.Range oRg;

                oRg = (Microsoft.Office.Interop.Excel.Range)oSheet.Range[oSheet.Cells[1, 1], oSheet.Cells[iRowsCount, iColCount]];// 找要替换的数据区域
                // get_Value on a multi-cell range returns a 1-based array, so objArray[row, col]
                // matches the sheet's row and column numbers.
                objArray = (object[,])oRg.get_Value(Type.Missing);   // 进行代码替换前，先保存成数组
                // Only the template rows at the top of the goods table are scanned; each code
                // found there goes to the replacer together with the iStartRow..iEndRow span.
                for (int iPageOrder = 0; iPageOrder < iPage; iPageOrder++)
                {
                    int k = iPageOrder + iStartColGoodsTable; // 一页行数

                    for (j = 1; j <= iColCount; j++)
                    {
                        if (objArray[k, j] != null) // 该格有值时 判断是否为代码
                        {
                            string find = objArray[k, j].ToString().Trim();
                            if (blIsStatement)
                                ReplaceStatementItemCodes(msgId, ref objArray, colStatementItems, moCSCurreny, j, find, iStartRow, iEndRow);
                            else
                                ReplaceItemCodesByCol(j, msgId, ref objArray, colGoodsChose, find, iStartRow, iEndRow, moCSCurreny);
                        }
                    }
                }

                // Company info is loaded on demand when the global has not been filled yet.
                if (gVar.gMyCompany == null)
                    await sysFun.LoadCompanyInfo();

                if (blIsStatement)  // 合计，帐龄
                {
                    // For statements the document key becomes the statement's CSID before the
                    // header table is fetched.
                    strDocID = oStatementInfo.CSID;
                    await GetMonthlyArApNew(oSheet, msgId, oStatementInfo);
                }
                myDataTable = await GetDataTableOfDoc(msgId, strDocID);
                // Sales documents load both the default contact and the address, purchase
                // documents only the supplier address, and statements key on CSID. Rows[0]
                // requires at least one header row; an empty table throws and ends in the catch
                // block.
                switch (msgId)
                {
                    case (int)MsgId.SalesOrder:
                    case (int)MsgId.DeliveryNote:
                    case (int)MsgId.BillOfSale:
                    case (int)MsgId.Receipt:
                    case (int)MsgId.CashSale:
                    case (int)MsgId.Quotation:
                    case (int)MsgId.SaleReturn:
                        strCustomerID = myDataTable.Rows[0]["customer_id"].ToString();
                        myDataTableDefaultContactCompanyAddress = await GetDataTableOfDefaultCustomerContact(strCustomerID);
                        myDataTableDefaultAddress = await GetDataTableOfDefaultCSAddress(msgId, strCustomerID);
                        break;
                    case (int)MsgId.PurchaseOrder:
                    case (int)MsgId.WarehouseReceipt:
                    case (int)MsgId.PurchaseReturn:
                        strSupplierID = myDataTable.Rows[0]["supplier_id"].ToString();
                        myDataTableDefaultAddress = await GetDataTableOfDefaultCSAddress(msgId, strSupplierID);
                        break;
                    case (int)MsgId.SupplierStatement:
                        strCustomerID = oStatementInfo.CSID;
                        myDataTableDefaultContactCompanyAddress = await GetDataTableOfDefaultCustomerContact(strCustomerID);
                        myDataTableDefaultAddress = await GetDataTableOfDefaultCSAddress(msgId, strCustomerID);
                        break;
                    case (int)MsgId.CustomerStatement:
                        strCustomerID = oStatementInfo.CSID;
                        myDataTableDefaultAddress = await GetDataTableOfDefaultCSAddress(msgId, strCustomerID);
                        break;
                    default:
                        break;
                }

                for (i = 1; i <= iRowsCount; i++)
                {
                    // Goods rows were already handled by the loop above.
                    if (i >= iStartRow && i <= iEndRow) continue;

                    for (j = 1; j <= iColCount; j++)
                    {
                        if (objArray[i, j] != null)
                        {
                            string strValue = objArray[i, j].ToString().Trim();
                            if ((strValue != null) && strValue.Length > 0 && IsCode(strValue))
                            {
                                string strNewValue;
                                if (blIsStatement)
                                    strNewValue = ReplaceCodeStatement(msgId, strValue, oStatementInfo, moCSCurreny, myDataTable);
                                else
                                    strNewValue = ReplaceCodeDocs(msgId, strValue, myDataTable, moCSCurreny, moCurrencyFreight);
                                // A value left unchanged, or one that still looks like a code,
                                // gets a second, document-specific pass; any other result of the
                                // first pass is taken as final.
                                if (strValue.Equals(strNewValue) || IsCode(strNewValue))// 提供更多的代码替换 宏替换
                                {
                                    strValue = strNewValue;
                                    switch (msgId)
                                    {
                                        case (int)MsgId.SalesOrder:
                                        case (int)MsgId.DeliveryNote:
                                        case (int)MsgId.BillOfSale:
                                        case (int)MsgId.Receipt:
                                        case (int)MsgId.CashSale:
                                        case (int)MsgId.Quotation:
                                        case (int)MsgId.SaleReturn:
                                            strNewValue = ReplaceCustomerDefaultContactAddr(msgId, strValue, myDataTableDefaultContactCompanyAddress, myDataTableDefaultAddress);
                                            // When contact and address give no match on sales
                                            // documents, the totals codes are filled from the
                                            // chosen goods.
                                            if (strValue.Equals(strNewValue))
                                            {
                                                if (strValue.Contains(FIELD_TOTAL_ORIGINAL_AMOUNT))
                                                    strValue = strValue.Replace(FIELD_TOTAL_ORIGINAL_AMOUNT, GetTotalOriginalAmountFromCol(colGoodsChose));

                                                if (strValue.Contains(FIELD_TOTAL_DISCOUNT))
                                                    strValue = strValue.Replace(FIELD_TOTAL_DISCOUNT, GetTotalDiscountFromCol(colGoodsChose));
                                            }
                                            else
                                                strValue = strNewValue;
                                            break;
                                        case (int)MsgId.PurchaseOrder:
                                        case (int)MsgId.WarehouseReceipt:
                                        case (int)MsgId.PurchaseReturn:
                                            strValue = ReplaceSupplierAddrByCode(strValue, myDataTableDefaultAddress);
                                            break;
                                        case (int)MsgId.CustomerStatement:
                                        case (int)MsgId.SupplierStatement:
                                            strValue = ReplaceCustomerDefaultContactAddr(msgId, strValue, myDataTableDefaultContactCompanyAddress, myDataTableDefaultAddress);
                                            break;
                                    }
                                }
                                else
                                    strValue = strNewValue; // 宏替换生成的值

                                // Only changed cells are overwritten, so untouched cells keep
                                // their original typed values instead of becoming trimmed strings.
                                if (strValue.Equals(objArray[i, j].ToString().Trim()) == false) objArray[i, j] = strValue;
                            }
                        }
                    }
                }

                // 替换代码之后，更新到Excel中
                oRg = (Microsoft.Office.Interop.Excel.Range)oSheet.Range[oSheet.Cells[1, 1], oSheet.Cells[iRowsCount, iColCount]];
                // One bulk write of the whole range instead of per-cell writes.
                oRg.Value2 = objArray;  // 代码替换后数值更新到Excel中
                // Row heights are fitted only across the goods rows.
                if (iPara5 == 1)
                {
                    oRg = (Microsoft.Office.Interop.Excel.Range)oSheet.Range[oSheet.Cells[iStartColGoodsTable, 1], oSheet.Cells[iEndRow, iColCount]];
                    oRg.EntireRow.AutoFit();
                }

                // Page breaks apply only for fixed-row layouts with a known template row count.
                if (iPara2 == 1 && iPara4 > 0)
                    PageBreak(oSheet, iStartColGoodsTable, iEndRow, iPara2, iPara4);

                // The workbook is saved before HandlePrint uses it.
                oWB.Save();
                blReturn = HandlePrint(oXL, oSheet, oWB, msgId, intPrintType, 1, excelState);
            }
            catch (Exception ex)
            {
                // Errors are reported to the user, and blReturn keeps whatever value it had, false
                // unless HandlePrint already succeeded.
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                 // Runs on every exit path, including the early returns inside try.
                 seltalor.Util.ExcelPerf.ExcelPerformanceHelper.EndFastMode(oXL, excelState);
                // After a successful non-printer action the Excel instance is left open.
                if (intPrintType == (int)gVar.ENUM_PRINT_TYPES.PRINT_TYPE_PRINTER || !blReturn)
                    KillExcel(oXL, oWB, oSheet);
            }

            return blReturn;
        }
    }
}
