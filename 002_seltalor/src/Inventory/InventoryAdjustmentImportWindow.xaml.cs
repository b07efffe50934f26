/*
 * Lets the user download an Excel template listing the owner's valid, inventory-tracked goods,
 * optionally narrowed to a chosen category, and import a filled-in copy back as inventory
 * adjustment lines. InitAsync must be called after construction: it stores the calling user
 * control, warehouse name and cut-off. The download passes the warehouse and cut-off to the
 * template, and the import casts the stored control to InventoryAdjustment and hands it the rows.
 * Import reads the file through ExcelHelper, reloads the matching goods from MySQL by goods code,
 * copies each row's actual quantity from the file, and passes the table to AddInBatch. Import
 * state lives in static fields and a global cancel flag, which Window_Closing sets and
 * btnImport_Click reports and resets.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using MySqlConnector;
using seltalor.Util;

namespace seltalor.Inventory
{
    public partial class InventoryAdjustmentImportWindow : Window
    {
        /// <summary>
        /// -1 means no category has been picked. The download applies a category filter only when a
        /// category ID is set and this level is above zero. btnSelectCategory_Click overwrites it
        /// from gVar.CategoryLevel.
        /// </summary>
        private int mintCurCategoryLevel = -1;

        public InventoryAdjustmentImportWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs synchronously despite its name. It must be called before the window is used,
        /// because the download reads the stored warehouse name and cut-off and the import casts
        /// the stored control to InventoryAdjustment.
        /// </summary>
        public void InitAsync(UserControl oFromUC, string strWarehoueName, string strCutOff)
        {
            moFromUC = oFromUC;
            mstrWarehouseName = strWarehoueName;
            mstrCutOff = strCutOff;

            InitCtrls();
            // Hidden rather than Collapsed, so the bar keeps its layout space while not shown.
            SetVisibleProgrossBar(false);
        }

        private void SetVisibleProgrossBar(bool blnVisible)
        {
            if (blnVisible == true)
            {
                progressBar.Visibility = Visibility.Visible;
            }
            else
            {
                progressBar.Visibility = Visibility.Hidden;
            }
        }

        private void InitCtrls()
        {
            try
            {
                // The version label shown to the user is fixed here rather than read from the
                // template.
                txtVersionNo.Text = "V2.5";

                mblnIsImportingData = false;
                // Clears the shared cancel flag so that a request left over from an earlier import
                // does not carry into this window.
                gVar.gblnNeedToCancelImportInventoryAdjustment = false;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        /// <summary>
        /// Copies the template to a path the user chooses, fills it with goods rows and leaves
        /// Excel open showing the result. If Excel was started but the method did not reach the
        /// end, finally kills that process. On success the process is left running because it is
        /// now visible to the user.
        /// </summary>
        private async void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            //下载  
            Microsoft.Office.Interop.Excel.Application xlApp = null;
            bool blnSucceeded = false;
            try
            {
                btnDownload.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                // Returns with no message here when no Office install is found.
                if (!ExcelHelper.HasInstalledMsOffice())
                {
                    return;
                }

                string strTemplateName = ExcelHelper.GetImportTemplateName((int)gVar.INDEX_INV_ADJUSTMENT);
                if (strTemplateName == null)
                {
                    return;
                }

                // Built under the application base directory. The folder name comes from the
                // InventoryCount message id, while the template file name comes from the
                // adjustment index.
                string strTemplatePath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "Resources\\Template\\" + ExcelHelper.GetPrintTemplateFolderName(false, (int)MsgId.InventoryCount) + "\\" + strTemplateName;

                //弹出窗口,设置保存路径  
                string strSaveFilePath = null;
                string strSaveFileName = ExcelHelper.GetSaveNameForImportTemplate((int)gVar.INDEX_INV_ADJUSTMENT);
                // Appending the current time string keeps repeated downloads from proposing the
                // same file name.
                strSaveFileName = strSaveFileName + gFun.GetCurTimeStr(true, false) + ".xlsx";

                SaveFileDialog dlg = new SaveFileDialog();
                dlg.Title = gFun.ReadTextFromLanguage("10543"); //另存为  
                dlg.FileName = strSaveFileName;
                dlg.DefaultExt = ".xlsx";
                dlg.Filter = "Excel|*.xlsx";

                // ShowDialog returns bool?. A cancelled dialog returns false, and the method exits
                // before Excel is started.
                if ((bool)dlg.ShowDialog())
                {
                    strSaveFilePath = dlg.FileName.ToString();
                }
                else
                {
                    return;
                }

                //复制文件到新文件夹  
                System.IO.File.Copy(strTemplatePath, strSaveFilePath, true);
                xlApp = new Microsoft.Office.Interop.Excel.Application();
                // Turns off Excel prompts so that Save below does not stop to ask the user.
                xlApp.Application.DisplayAlerts = false;
                object missing = System.Reflection.Missing.Value;
                Microsoft.Office.Interop.Excel.Workbook mWorkbook = xlApp.Workbooks.Open(strSaveFilePath, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing);
                Microsoft.Office.Interop.Excel.Sheets mSheets = mWorkbook.Worksheets;
                Microsoft.Office.Interop.Excel.Worksheet mWorksheet = (Microsoft.Office.Interop.Excel.Worksheet)mSheets.get_Item(1);
                // The warehouse name and cut-off stored by InitAsync are handed to
                // ExcelTranslateClass together with the first sheet, before any data rows are
                // written.
                ExcelTranslateClass.TranslateImportInventoryAdjustment(mWorksheet, mstrWarehouseName, mstrCutOff);

                //隐藏一些列  
                string strColLetterTmp;
                // Sheet columns 3, 5 and 6 line up with array indexes 2, 4 and 5 below (barcode,
                // model and spec). Each is hidden when its system setting is off.
                strColLetterTmp = ExcelHelper.NumberToExcelColLetter(3);
                mWorksheet.get_Range(strColLetterTmp + ":" + strColLetterTmp, missing).EntireColumn.Hidden = !gVar.SysPara.EnabledBarcode;
                strColLetterTmp = ExcelHelper.NumberToExcelColLetter(5);
                mWorksheet.get_Range(strColLetterTmp + ":" + strColLetterTmp, missing).EntireColumn.Hidden = !gVar.SysPara.EnabledModel;
                strColLetterTmp = ExcelHelper.NumberToExcelColLetter(6);
                mWorksheet.get_Range(strColLetterTmp + ":" + strColLetterTmp, missing).EntireColumn.Hidden = !gVar.SysPara.EnabledSpec;


                //生成默认的   
                string strSQL = "select goods.goods_id,goods_code,goods_category.category_name,goods_name,barcode,model,spec,unit_s.unit_name as unit_name_su";
                strSQL = strSQL + " from goods " +
                            " left join goods_category on goods.category_id=goods_category.category_id " +
                            " left join unit as unit_s on unit_s.unit_id=goods.small_unit_id " +
                            "";
                strSQL = strSQL + " where goods.owner_id=@owner_id and goods.is_valid=1 and goods.track_inventory=1 ";
                // The filter applies only after a category with a positive level has been chosen.
                // GetAllCategoryID's result is appended as-is after "in", and an empty result
                // leaves every category included.
                if (mstrCurCategoryID != null && mintCurCategoryLevel > 0)
                {
                    string strAllCategoryIds = await GoodsClass.GetAllCategoryID(mstrCurCategoryID, mintCurCategoryLevel);
                    if (strAllCategoryIds.Length > 0)
                    {
                        strSQL = strSQL + " and goods.category_id in " + strAllCategoryIds;
                    }
                }
                strSQL += " order by goods.goods_code asc ";


                // Only the owner ID is bound as a parameter in this query.
                DataTable dataTable = await MySqlUtil.GetDataTableAsync(strSQL, null, null, new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                // Eight columns: serial number, code, barcode, name, model, spec, category and
                // small-unit name. The array layout must match the template's column order
                // starting at column A.
                int columnNum = 8;
                int rowNum = dataTable.Rows.Count;
                // Data starts at the template's fixed start row for inventory adjustment, below
                // its header rows.
                int rowIndex = (int)ExcelHelper.StartRowForReadyImportTemplate.InventoryAdjustment;


                //先建立个二维数组  
                object[,] dataArray = new object[rowNum, columnNum];
                int intRecordCount = 0;
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    // Column 0 is a 1-based serial number, so the first goods row gets 1.
                    dataArray[intRecordCount, 0] = intRecordCount + 1;

                    dataArray[intRecordCount, 1] = dataTable.Rows[i]["goods_code"].ToString();
                    dataArray[intRecordCount, 3] = dataTable.Rows[i]["goods_name"].ToString();

                    // Fields whose setting is off stay null, so their hidden columns are written
                    // empty.
                    if (gVar.SysPara.EnabledBarcode)
                    {
                        dataArray[intRecordCount, 2] = dataTable.Rows[i]["barcode"].ToString();
                    }
                    if (gVar.SysPara.EnabledModel)
                    {
                        dataArray[intRecordCount, 4] = dataTable.Rows[i]["model"].ToString();
                    }
                    if (gVar.SysPara.EnabledSpec)
                    {
                        dataArray[intRecordCount, 5] = dataTable.Rows[i]["spec"].ToString();
                    }

                    dataArray[intRecordCount, 6] = dataTable.Rows[i]["category_name"].ToString();
                    dataArray[intRecordCount, 7] = dataTable.Rows[i]["unit_name_su"].ToString();

                    intRecordCount++;
                }

                //写入Excel，这个的写入速度是很快的  
                if (rowNum > 0)
                {
                    // Covers rowIndex through rowIndex + rowNum - 1. For example, with a start row
                    // of 5 and 3 goods, rows 5 to 7 across columns A to H are filled. Skipping
                    // when rowNum is 0 avoids a range that ends above its start.
                    mWorksheet.Range[mWorksheet.Cells[rowIndex, 1], mWorksheet.Cells[rowIndex + rowNum - 1, columnNum]].Value2 = dataArray;
                }

                //光标第一个单元格  
                ExcelHelper.SelectFirstCell(mWorksheet);

                // Saves to the copied path, because the workbook was opened from there.
                mWorkbook.Save();
                // Makes Excel visible to hand the workbook to the user. blnSucceeded then keeps
                // finally from killing this process.
                xlApp.Visible = true;
                blnSucceeded = true;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                btnDownload.IsEnabled = true;
                Mouse.OverrideCursor = null;
                if (xlApp != null && !blnSucceeded)
                {
                    ExcelHelper.KillProcess(xlApp);
                }
            }
        }

        /// <summary>
        /// 打开excel文件
        /// </summary>
        private void btnSelectFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A null result, as when the dialog is cancelled, leaves the previously shown path
                // unchanged.
                string strFilePath = ExcelHelper.OpenExcelDialog();
                if (strFilePath != null)
                {
                    txtFilePath.Text = strFilePath;
                }
            }
            catch (Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// 将actual_qty更新到dataTable
        /// </summary>
        private DataTable UpdateActualQty(DataTable dataTable, ObservableCollection<InventoryAdjustmentExcel> colGoods)
        {
            // Returns the input unchanged when the table is null or empty or the collection is
            // null.
            if (dataTable == null || dataTable.Rows.Count == 0 || colGoods == null)
            {
                return dataTable;
            }

            foreach (DataRow row in dataTable.Rows)
            {
                var goodsCode = row["goods_code"].ToString();
                // Searches the imported items for each table row, so cost grows with rows times
                // items. If the file repeats a goods code, the first entry's quantity is used.
                var importExcelItem = colGoods.FirstOrDefault(c => c.GoodsCode == goodsCode);
                if (importExcelItem != null)
                {
                    // Replaces the '0' placeholder that LoadGoodsFromDB selects as actual_qty.
                    row["actual_qty"] = importExcelItem.ActualQty;
                }
            }

            return dataTable;
        }

        /// <summary>
        /// Selects the columns used by AddInBatch for each imported goods code, limited to the
        /// owner's valid, tracked goods, then fills actual_qty from the file. If the query throws,
        /// it shows the message and returns null.
        /// </summary>
        private async Task<DataTable> LoadGoodsFromDB(ObservableCollection<InventoryAdjustmentExcel> colGoods)
        {
            DataTable dataTable = null;
            try
            {
                string strSQL = "select goods.goods_id,goods_code,barcode,goods_category.category_name,goods_name"
                            + ",model,spec,goods.remark,goods.is_valid,enabled_double_units,enabled_batch_no"
                            + ",goods.track_inventory,CONCAT_WS('|', goods.goods_id, goods.goods_code) as goods_id_and_code"
                            + ",unit_s.unit_id as unit_id_su,unit_s.unit_name as unit_name_su"
                            + ",'0' as actual_qty";
                if (gVar.SysPara.EnabledBrand)
                {
                    strSQL += " ,brand.brand_name ";
                }

                // With double units off, the big-unit columns are left out and
                // is_visible_switch_unit is 0 for every row.
                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    strSQL += ",goods.big_unit_id as unit_id_lu,unit_b.unit_name as unit_name_lu,goods.unit_conversion_rate";
                    strSQL += ",if(goods.enabled_double_units=1,1,0) as is_visible_switch_unit";
                }
                else
                {
                    strSQL += ",0 as is_visible_switch_unit";
                }
                // Each row starts on the small unit as its current unit, with is_using_su set to
                // 1.
                strSQL += ",unit_s.unit_id as unit_id_current,unit_s.unit_name as unit_name_current,1 as is_using_su";

                //String UDF (文字自定义栏)
                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    // Each UDF column is selected only when both the master UDF switch and its own
                    // switch are on.
                    if (gVar.SysPara.EnabledGoodsUDF1)
                    {
                        strSQL += ",udf1 as goods_udf1";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF2)
                    {
                        strSQL += ",udf2 as goods_udf2";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF3)
                    {
                        strSQL += ",udf3 as goods_udf3";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF4)
                    {
                        strSQL += ",udf4 as goods_udf4";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF5)
                    {
                        strSQL += ",udf5 as goods_udf5";
                    }
                }

                string from = " from goods "
                            + " left join goods_category on goods.category_id=goods_category.category_id "
                            + " left join unit as unit_s on unit_s.unit_id=goods.small_unit_id ";
                // Joins are added under the same settings as the columns above that need them, so
                // the select list and the from clause stay in step.
                if (gVar.SysPara.EnabledBrand)
                {
                    from += " left join brand on goods.brand_id=brand.brand_id ";
                }
                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    from += " left join unit as unit_b on unit_b.unit_id=goods.big_unit_id ";
                }
                strSQL += from;

                var parameters = new List<MySqlParameter>();
                parameters.Add(new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                var where = " where goods.owner_id=@owner_id and goods.is_valid=1 and goods.track_inventory=1 ";
                // Creates one parameter per imported row. For example, three items give
                // @goods_code0, @goods_code1 and @goods_code2, and the clause becomes "in
                // (@goods_code0,@goods_code1,@goods_code2)". btnImport_Click returns before
                // calling this when the collection is empty.
                var goodsCodeParams = colGoods.Select((g, i) => new MySqlParameter("@goods_code" + i, g.GoodsCode)).ToList();
                parameters.AddRange(goodsCodeParams);
                var goodsCodes = string.Join(",", goodsCodeParams.Select(p => p.ParameterName));
                where += $" and goods.goods_code in ({goodsCodes})";
                strSQL += where;
                
                strSQL += " order by goods.goods_code asc ";

                dataTable = await MySqlUtil.GetDataTableAsync(strSQL, null, null, parameters.ToArray());
                // Codes in the file that match no valid, tracked goods produce no row, so the
                // table can be shorter than the file.
                dataTable = UpdateActualQty(dataTable, colGoods);
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);
            }

            return dataTable;
        }

        /// <summary>
        /// Runs the import: validate the path, read the Excel rows, reload the goods from the
        /// database, add them in one batch, then report completion or cancellation.
        /// </summary>
        private async void btnImport_Click(object sender, RoutedEventArgs e)
        {
            //导入商品  
            try
            {
                string strFilePath = txtFilePath.Text;

                // An empty text box means no file has been chosen yet.
                if (strFilePath.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30077"));//你还没选择要导入的文件   
                    return;
                }

                //将鼠标设为等待  
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                btnImport.IsEnabled = false;
                mblnIsImportingData = true;

                // Stored in a static field so that ShowProgressBar can invoke progressBar.SetValue
                // through the dispatcher. It must be set before the first ShowProgressBar call
                // below.
                mDelegateProgressBar = new UpdateProgressBarDelegate(progressBar.SetValue);

                ShowProgressBar(0);

                SetVisibleProgrossBar(true);

                // A null result returns with no message here, while an empty collection gets the
                // no-data message below.
                ObservableCollection<InventoryAdjustmentExcel> colGoods = ExcelHelper.ImportInventoryAdjustmentFromExcel(strFilePath);
                if (colGoods == null)
                {
                    ShowProgressBar(0);
                    return;
                }
                if (colGoods.Count <= 0)
                {
                    ShowProgressBar(0);
                    MessageBox.Show(gFun.ReadTextFromLanguage("30078"));//Excel文档里面没有数据 
                    return;
                }

                //======= 从数据库下载对应的数据
                DataTable dt = await LoadGoodsFromDB(colGoods);

                // Returns with no message of its own when no imported code matched a goods row or
                // the load failed.
                if (dt == null || dt.Rows.Count == 0)
                {
                    ShowProgressBar(0);
                    return;
                }

                // Progress moves only in steps: 40 after the database load and 100 after
                // AddInBatch succeeds.
                ShowProgressBar(40);

                // 添加到库存调整
                if ((moFromUC as InventoryAdjustment).AddInBatch(dt, (int)MsgId.InventoryCount))
                {
                    ShowProgressBar(100);
                    MessageBox.Show(gFun.ReadTextFromLanguage("11843") + dt.Rows.Count.ToString());//  Import completed 导入完成  
                }

                //如果用户要求取消  
                if (gVar.gblnNeedToCancelImportInventoryAdjustment == true)
                {
                    // Reached when Window_Closing set the cancel flag during the import. The flag
                    // is checked only here, after AddInBatch has returned, so it reports the
                    // request rather than stopping work midway.
                    ShowProgressBar(0);
                    MessageBox.Show(gFun.ReadTextFromLanguage("30079"));//用户要求取消导入  
                }
                return;
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);
                return;
            }
            finally
            {
                // Runs on every exit, including the early returns, so the cancel flag, busy flag,
                // cursor and button are always restored.
                gVar.gblnNeedToCancelImportInventoryAdjustment = false;
                mblnIsImportingData = false;
                Mouse.OverrideCursor = null;

                mblnIsImportingData = false;
                btnImport.IsEnabled = true;
            }
        }

        /// <summary>
        /// The signature matches DependencyObject.SetValue(DependencyProperty, object), which lets
        /// progressBar.SetValue be bound to it.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(System.Windows.DependencyProperty dp, Object value);

        /// <summary>
        /// Static, so the busy state is shared by all instances of this window.
        /// </summary>
        private static bool mblnIsImportingData;

        private static UpdateProgressBarDelegate mDelegateProgressBar;

        private string mstrCurCategoryID;
        private string mstrCurCategoryName;
        private string mstrWarehouseName;
        private string mstrCutOff;

        private System.Windows.Controls.UserControl moFromUC;

        /// <summary>
        /// Invokes the stored delegate on this window's dispatcher at Background priority, setting
        /// the bar's Value to the given percentage.
        /// </summary>
        public void ShowProgressBar(double dblProgress)
        {
            Dispatcher.Invoke(
                     mDelegateProgressBar,
                     DispatcherPriority.Background,
                     new object[] { ProgressBar.ValueProperty, dblProgress });
        }

        /// <summary>
        /// Closes without asking when no import is running. During an import, Yes sets the cancel
        /// flag and lets the window close, while No cancels the close.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (mblnIsImportingData == true)
            {
                if (MessageBox.Show(gFun.ReadTextFromLanguage("30082"), "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {//你确定要停止导入?   
                    e.Cancel = false;
                    gVar.gblnNeedToCancelImportInventoryAdjustment = true;
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }

        private void txtCategory_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Forwards the double-click to the select button, so both open the same category
            // picker.
            txtCategory.Dispatcher.Invoke(() =>
            {
                btnSelectCategory.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            });
        }

        /// <summary>
        /// Opens the category picker modally, then reads the selection from the global fields the
        /// picker leaves behind.
        /// </summary>
        private async void btnSelectCategory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                seltalor.GoodsFolder.GoodsCategoryWindow oWindow = new seltalor.GoodsFolder.GoodsCategoryWindow();
                //设置新窗口的父窗口为当前窗口和关闭父窗口新窗口跟着关闭  
                oWindow.Owner = Window.GetWindow(this);
                await oWindow.InitAsync((int)MsgId.InventoryCount);
                oWindow.ShowDialog();

                // Read from gVar after the dialog closes. Whatever those globals hold becomes the
                // filter for the next download.
                mstrCurCategoryID = gVar.CategoryID;
                mstrCurCategoryName = gVar.CategoryName;
                mintCurCategoryLevel = gVar.CategoryLevel;

                // Shows the full category path only when a name is present. Otherwise the text box
                // is just made visible.
                if (mstrCurCategoryName != null)
                {
                    txtCategory.Text = await GoodsClass.GetCategoryFullPath(mstrCurCategoryID, mstrCurCategoryName, mintCurCategoryLevel);
                    txtCategory.Visibility = Visibility.Visible;
                }
                else
                {
                    txtCategory.Visibility = Visibility.Visible;
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }
    }
}
