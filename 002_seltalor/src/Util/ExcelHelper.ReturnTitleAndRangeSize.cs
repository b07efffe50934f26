/*
 * Uses Excel interop for two static helpers. The first opens a workbook, checks that its first
 * sheet has a data grid with a quantity header, finds a title row within the used range, writes
 * the given title into column A and saves. Errors are shown in a message box, and the Excel
 * process is released afterwards. The second converts a range's size from points to pixels using
 * the screen DPI.
 */
using System;
using System.Windows;

using Excel = Microsoft.Office.Interop.Excel;

namespace seltalor.Util
{
    partial class ExcelHelper
    {
        #region Ribben问题

        /// <summary>
        /// 原始退货模板的 Title 是固定的，需要时改为传入的标题
        /// </summary>
        /// <param name="strPath"></param>
        /// <param name="strTitle">要写入的标题</param>
        public static void ChangeTitleOfOldReturnTemplate(string strPath, string strTitle)
        {
            Excel.Application oAppExcel = null;
            Excel.Workbook oBook = null;
            Excel.Worksheet oSheet = null;

            try
            {
                oAppExcel = new Excel.Application();
                oBook = oAppExcel.Workbooks.Open(strPath);
                oSheet = oBook.Sheets[1];

                // UsedRange may not begin at row 1, so the last used row is its start row minus
                // one plus its row count; for example, start row 3 with 10 rows gives 12.
                int iRows = oSheet.UsedRange.Row - 1 + oSheet.UsedRange.Rows.Count;
                int iCols = oSheet.UsedRange.Column - 1 + oSheet.UsedRange.Columns.Count;
                iCols = iCols <= 40 ? iCols : 40;  //最多搜索40列

                //没有找到，则返回退出
                int iRow = GetStartRowNoOfDataGrid(oSheet, FIELD_QTY /*[qty]*/, true);

                // Without a quantity header row, the workbook is left unchanged and unsaved.
                if (iRow <= 0)
                    return;

                iRow = FindRowNoOfTitle(oSheet, iRows, iCols);
                if (iRow > 0)
                {
                    oSheet.Cells[iRow, "A"].value = strTitle;
                    oBook.Save();
                }

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                //释放资源，避免残留Excel进程
                if (oAppExcel != null)
                {
                    // This runs on every exit, including the early return, because that return is
                    // inside the try block.
                    KillExcel(oAppExcel, oBook, oSheet);
                }
            }
        }

        #endregion

        #region 图片PanelItem 相关
        public static void GetSizeInPixelsOfRange(Microsoft.Office.Interop.Excel.Range cellRange, ref double dblWidthInPixels, ref double dblHeightInPixels)
        {
            //缺省 96DPI
            double dtX = 96, dtY = 96;

            // If an exception occurs before the assignments, both ref outputs keep the caller's
            // values.
            try
            {
                //excel里面的尺寸为point
                double dblWidthInPoints = cellRange.Width;
                double dblHeightInPoints = cellRange.Height;
                gFun.GetDPI(ref dtX, ref dtY);   //改成横向 纵向DPI解决

                //转换单位,pixel/point
                dblWidthInPixels = dblWidthInPoints * (dtX / 72);
                // Excel measures in points at 72 per inch, so at 96 DPI a 72-point height becomes
                // 96 pixels.
                dblHeightInPixels = dblHeightInPoints * (dtY / 72);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        #endregion
    }
}
