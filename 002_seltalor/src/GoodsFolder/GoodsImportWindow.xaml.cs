/*
 * Builds a goods-import Excel template and imports the filled-in workbook into the goods tables
 * for the current owner (gVar.gstrOwnerID). btnDownload_Click copies a template, uses Excel
 * Interop to show or hide columns according to the system settings and user rights, and leaves the
 * workbook open for the user. btnImport_Click reads the chosen file into GoodsExcel rows,
 * validates them with IsValid and hands them to InsertProductToDB. That method inserts or updates
 * goods rows in batched SQL inside one transaction, then calls InsertOtherDataToDB for initial
 * inventory, inventory alerts and item details before committing or rolling back. The static flag
 * mblnIsImportingData and the global cancel flag gVar.gblnNeedToCancelImportGoods tie
 * Window_Closing to the running loops, and ShowProgressBar drives a 0–100 bar through all phases.
 */
using Microsoft.Win32;
using MySqlConnector;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using seltalor.Util;

namespace seltalor.GoodsFolder
{
    public partial class GoodsImportWindow : Window
    {
        /// <summary>
        /// Spec types loaded from goods_spec_type, kept in the same order as the dynamic checkboxes
        /// in spSpecType. The checkbox handlers record which entries are ticked, and both the
        /// template download and the checked-count limit read that flag. The collection is static,
        /// so every window instance shares it; LoadSpecTypeFromDB clears and refills it on each
        /// load.
        /// </summary>
        private static ObservableCollection<SpecTypeClass> mlstSpecType = new ObservableCollection<SpecTypeClass>();
        /// <summary>
        /// True only while btnImport_Click is running an import. Window_Closing reads it to decide
        /// whether closing the window has to ask the user and raise the global cancel flag. It is
        /// static, so it is shared by all instances of this window.
        /// </summary>
        private static bool mblnIsImportingData = false;
        /// <summary>
        /// Bound to progressBar.SetValue at the start of each import. ShowProgressBar invokes it
        /// through the dispatcher, so ShowProgressBar must not be called before btnImport_Click has
        /// assigned it.
        /// </summary>
        private static UpdateProgressBarDelegate mDelegateProgressBar;

        /// <summary>
        /// Matches the signature of DependencyObject.SetValue(DependencyProperty, object), so the
        /// progress bar's own SetValue method can be wrapped and passed to Dispatcher.Invoke.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, object value);

        public GoodsImportWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs once when the window has loaded: it sets up the controls, hides the progress bar,
        /// fills the spec-type checkboxes from the database and clears both import flags, so an
        /// earlier cancelled import cannot leave this window in a cancelled or busy state.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The wait cursor is set for the whole load, including the awaited database query,
                // and the finally block always restores it, even when InitCtrls or the query
                // throws.
                Mouse.OverrideCursor = Cursors.Wait;
                InitCtrls();
                SetVisibleProgrossBar(false);
                await LoadSpecTypeFromDB();
                mblnIsImportingData = false;
                // Cleared here because it is a global flag; a cancel requested while another
                // window was closing would otherwise stop the next import at its first check.
                gVar.gblnNeedToCancelImportGoods = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Shows or hides the progress bar. Collapsed is used instead of Hidden, so the bar takes
        /// no layout space while no import is running.
        /// </summary>
        private void SetVisibleProgrossBar(bool blnVisible)
        {
            if (blnVisible)
            {
                progressBar.Visibility = Visibility.Visible;
            }
            else
            {
                progressBar.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Sets the controls' initial state from the system parameters (gVar.SysPara) and the
        /// current user's rights (gVar.gUser). It runs before LoadSpecTypeFromDB, which may change
        /// the multi-spec checkbox again once it knows whether any spec types exist.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                txtVersionNo.Text = "V2.3";
                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    chkDoubleUnits.Visibility = Visibility.Visible;
                }
                else
                {
                    // Hidden rather than Collapsed keeps the checkbox's space in the layout, so
                    // the controls around it do not move when double units are turned off.
                    chkDoubleUnits.Visibility = Visibility.Hidden;
                }

                // Skip is the default for goods codes that already exist. The batch-modify choice
                // stays out of view below unless the user is an admin or has the
                // GoodsModifyInBatch right.
                rdoSkip.IsChecked = true;
                spModifyInBatch.Visibility = Visibility.Collapsed;
                popupModifyInBatch.Visibility = Visibility.Collapsed;
                // A value of 1 in either field grants access; any other value leaves the
                // batch-modify panel collapsed, so such users can only import new goods.
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.GoodsModifyInBatch == 1)
                {
                    spModifyInBatch.Visibility = Visibility.Visible;
                }

                if (gVar.SysPara.EnabledMultipleSpec)
                {
                    chkMultiSpec.Visibility = Visibility.Visible;
                }
                else
                {
                    // The checkbox is unchecked before it is hidden, so btnDownload_Click, which
                    // reads IsChecked, never builds a multi-spec template while the option is off
                    // in the settings.
                    chkMultiSpec.IsChecked = false;
                    chkMultiSpec.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Runs only when multiple specs are enabled. It queries the owner's spec types ordered by
        /// spec_type_id, and for each row adds a checkbox to spSpecType and a matching
        /// SpecTypeClass to mlstSpecType, keeping the two in the same order. If no spec types
        /// exist, the multi-spec option is hidden, because such a template would have no spec
        /// columns to fill. The optional parameter is not read by the shown code.
        /// </summary>
        private async Task LoadSpecTypeFromDB(bool blnNeedKeepOldCheck = false)
        {
            try
            {
                if (gVar.SysPara.EnabledMultipleSpec)
                {
                    DataTable oTable = new DataTable();
                    oTable = await MySqlUtil.GetDataTableAsync("select * from goods_spec_type where owner_id=" + gVar.gstrOwnerID + " order by spec_type_id");
                    // Both the visible checkboxes and the static list are cleared before the
                    // refill, so a reload cannot leave duplicate checkboxes or stale ticked
                    // entries in mlstSpecType.
                    spSpecType.Children.Clear();
                    mlstSpecType.Clear();
                    if (oTable.Rows.Count > 0)
                    {
                        chkMultiSpec.Visibility = Visibility.Visible;
                        foreach (DataRow dr in oTable.Rows)
                        {
                            CheckBox chkNew = new CheckBox();
                            chkNew.Checked += chkSpecType_Checked;
                            chkNew.Unchecked += chkSpecType_Unchecked;
                            // The Tag holds the spec_type_id as a string. The Checked and
                            // Unchecked handlers match it against SpecTypeID to find the list
                            // entry that belongs to the clicked box.
                            chkNew.Tag = dr["spec_type_id"].ToString();
                            chkNew.Content = dr["spec_type_name"].ToString();
                            chkNew.FontSize = 15;
                            chkNew.Margin = new Thickness(10, 0, 0, 0);
                            // Each box starts unchecked, and the matching SpecTypeClass entry is
                            // created fresh with its IsChecked not set to true, so the UI and the
                            // list start out in agreement.
                            chkNew.IsChecked = false;
                            spSpecType.Children.Add(chkNew);
                            SpecTypeClass oSpecTypeClass = new SpecTypeClass();
                            oSpecTypeClass.SpecTypeID = dr["spec_type_id"].ToString();
                            oSpecTypeClass.SpecTypeName = dr["spec_type_name"].ToString();
                            mlstSpecType.Add(oSpecTypeClass);
                        }
                    }
                    else
                    {
                        chkMultiSpec.Visibility = Visibility.Hidden;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Counts the entries in mlstSpecType whose IsChecked is true. With no spec types loaded it
        /// returns 0, which btnDownload_Click reports as "nothing selected".
        /// </summary>
        private int GetTotalCheckedSpecType()
        {
            int intI;
            int intTotalSpecType = 0;
            for (intI = 0; intI < mlstSpecType.Count; intI++)
            {
                if (mlstSpecType[intI].IsChecked == true)
                {
                    intTotalSpecType++;
                }
            }
            return intTotalSpecType;
        }

        private void chkSpecType_Checked(object sender, RoutedEventArgs e)
        {
            int intI;
            CheckBox chk = sender as CheckBox;
            string strTag = chk.Tag.ToString();
            if (GetTotalCheckedSpecType() >= 3)
            {
                MessageBox.Show(gFun.ReadTextFromLanguage("30075"));
                // Setting IsChecked back to false raises chkSpecType_Unchecked for this box.
                // Because this box was never marked in the list, that handler just sets an
                // already-false flag again.
                chk.IsChecked = false;
                return;
            }
            for (intI = 0; intI < mlstSpecType.Count; intI++)
            {
                if (String.Compare(mlstSpecType[intI].SpecTypeID, strTag) == 0)
                {
                    mlstSpecType[intI].IsChecked = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Clears the IsChecked flag of the list entry whose SpecTypeID equals the box's Tag. Only
        /// the first match is changed; if no entry matches, nothing changes.
        /// </summary>
        private void chkSpecType_Unchecked(object sender, RoutedEventArgs e)
        {
            int intI;
            CheckBox chk = sender as CheckBox;
            string strTag = chk.Tag.ToString();
            for (intI = 0; intI < mlstSpecType.Count; intI++)
            {
                if (String.Compare(mlstSpecType[intI].SpecTypeID, strTag) == 0)
                {
                    mlstSpecType[intI].IsChecked = false;
                    break;
                }
            }
        }

        /// <summary>
        /// Shows the spec-type checkbox panel only while the multi-spec option is ticked.
        /// Unchecking hides it but keeps each spec type's ticked state, so those choices still
        /// apply if the option is ticked again.
        /// </summary>
        private void chkMultiSpec_Checked(object sender, RoutedEventArgs e)
        {
            spMultiSpec.Visibility = Visibility.Visible;
        }

        private void chkMultiSpec_Unchecked(object sender, RoutedEventArgs e)
        {
            spMultiSpec.Visibility = Visibility.Hidden;
        }

        private void SetMultiSpecName(Microsoft.Office.Interop.Excel.Worksheet oSheet)
        {
            int intI;
            int intTotalColumn = 1;
            try
            {
                Object missing = System.Reflection.Missing.Value;
                for (intI = 0; intI < mlstSpecType.Count; intI++)
                {
                    if (mlstSpecType[intI].IsChecked == true)
                    {
                        // intTotalColumn starts at 1 and is only incremented for ticked entries,
                        // so unticked types leave no gaps between the filled header columns.
                        switch (intTotalColumn)
                        {
                            case 1:
                                oSheet.Cells[9, "H"].value = mlstSpecType[intI].SpecTypeName;
                                break;
                            case 2:
                                oSheet.Cells[9, "I"].value = mlstSpecType[intI].SpecTypeName;
                                break;
                            case 3:
                                oSheet.Cells[9, "J"].value = mlstSpecType[intI].SpecTypeName;
                                break;
                        }
                        intTotalColumn++;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns the comma-separated list used as a two-value drop-down source for the yes/no
        /// columns of the template. The try/catch cannot be reached by the constant assignment.
        /// </summary>
        private static string GetDataSourceOfYesNoForValidation()
        {
            string strDataSource = "";
            try
            {
                strDataSource = "YES,NO";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strDataSource;
        }

        /// <summary>
        /// Builds a new import template for the user. It checks that Office is installed and that
        /// the spec-type selection is valid, asks where to save, copies the template file there,
        /// and opens it with Excel Interop. It then translates the headings, shows or hides columns
        /// and writes header names in row 9 from the current settings, adds drop-down validation
        /// from row 10 down, saves the file, and makes Excel visible. Every early return still runs
        /// the finally block, which re-enables the button, resets the cursor and kills an Excel
        /// process that was never shown.
        /// </summary>
        private async void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            bool blnOneHeader = false;
            int intTotalSpecType = 0;
            string strTemplateName = null;
            string strTemplateFullPath = null;
            string strSaveFileName = null;
            string strSourceFile = null;
            bool blnShowMessage = false;
            bool blnExcelOpened = false;
            Microsoft.Office.Interop.Excel.Application oXL = null;
            Microsoft.Office.Interop.Excel.Workbook oWB = null;
            Microsoft.Office.Interop.Excel.Worksheet oSheet = null;

            try
            {
                btnDownload.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;
                // The return leaves before any Excel object exists, so oXL is still null and the
                // finally block has no process to kill.
                if (!ExcelHelper.HasInstalledMsOffice())
                {
                    return;
                }

                // In multi-spec mode the single spec column G is replaced by one column per ticked
                // spec type, so between one and three types must be ticked; zero or more than
                // three stops the download with a localized message.
                if (chkMultiSpec.IsChecked == true)
                {
                    blnOneHeader = true;
                    intTotalSpecType = GetTotalCheckedSpecType();
                    if (intTotalSpecType > 3)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30075"));
                        return;
                    }
                    else if (intTotalSpecType == 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30076"));
                        return;
                    }
                }
                else
                {
                    blnOneHeader = false;
                }

                // blnShowMessage is true when the double-units box is ticked. Below it decides
                // whether the big-unit, conversion-rate and big-unit price columns stay visible.
                if (chkDoubleUnits.IsChecked == true)
                {
                    blnShowMessage = true;
                }
                else
                {
                    blnShowMessage = false;
                }

                // A null template name stops the download quietly, before the save dialog is
                // shown.
                strTemplateName = ExcelHelper.GetImportTemplateName(4); if (strTemplateName == null) { return; }
                // The template is read from Resources\Template under the application's base
                // directory, in a subfolder whose name ExcelHelper chooses.
                strTemplateFullPath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "Resources\\Template\\" + ExcelHelper.GetPrintTemplateFolderName(false, 204) + "\\" + strTemplateName;
                strSaveFileName = ExcelHelper.GetSaveNameForImportTemplate(4);
                // The current time string is appended to the suggested file name, so repeated
                // downloads propose different names.
                strSaveFileName += gFun.GetCurTimeStr(true, false) + ".xlsx";
                Microsoft.Win32.SaveFileDialog saveFileDialog1 = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog1.Title = gFun.ReadTextFromLanguage("10543");
                saveFileDialog1.FileName = strSaveFileName;
                saveFileDialog1.DefaultExt = ".xlsx";
                saveFileDialog1.Filter = "Excel|*.xlsx";
                if (saveFileDialog1.ShowDialog() == true)
                {
                    strSourceFile = saveFileDialog1.FileName.ToString();
                }
                else
                {
                    return;
                }

                // The template is copied over the chosen path, replacing any file already there,
                // and only the copy is opened and changed; the template itself is never written
                // to.
                System.IO.File.Copy(strTemplateFullPath, strSourceFile, true);

                oXL = new Microsoft.Office.Interop.Excel.Application();
                // DisplayAlerts is turned off so Excel shows no prompts while the sheet is changed
                // and saved.
                oXL.Application.DisplayAlerts = false;
                object missing = System.Reflection.Missing.Value;
                oWB = oXL.Workbooks.Open(strSourceFile, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                Microsoft.Office.Interop.Excel.Sheets oSheets = (Microsoft.Office.Interop.Excel.Sheets)oWB.Worksheets;
                // Interop collections start at 1, so index 1 is the first worksheet, which holds
                // the import layout.
                oSheet = (Microsoft.Office.Interop.Excel.Worksheet)(oSheets[1]);
                // Column headings are translated before the setting-specific header names are
                // written to row 9, so those later writes replace the translated text in the
                // columns they touch.
                ExcelTranslateClass.TranslateImportItems(oSheet, true, 0);
                // Display / Hidden Columns according settings

                // 8. Enabled Barcode:  Col B
                if (gVar.SysPara.EnabledBarcode)
                    oSheet.Range["B:B", missing].EntireColumn.Hidden = false;
                else
                    oSheet.Range["B:B", missing].EntireColumn.Hidden = true;

                // 9. Enabled Brand   Col D
                if (gVar.SysPara.EnabledBrand)
                    oSheet.Range["D:D", missing].EntireColumn.Hidden = false;
                else
                    oSheet.Range["D:D", missing].EntireColumn.Hidden = true;

                // 10. Enabled Model: Col F
                if (gVar.SysPara.EnabledModel)
                    oSheet.Range["F:F", missing].EntireColumn.Hidden = false;
                else
                    oSheet.Range["F:F", missing].EntireColumn.Hidden = true;

                // 11. Enabled Spec:  Col G, multiple spec Col H~J
                if (gVar.SysPara.EnabledSpec)
                {
                    if (!blnOneHeader)
                    {
                        oSheet.Range["G:G", missing].EntireColumn.Hidden = false;
                        oSheet.Range["H:J", missing].EntireColumn.Hidden = true;
                    }
                    else
                    {
                        oSheet.Range["G:G", missing].EntireColumn.Hidden = true;

                        switch (intTotalSpecType)
                        {
                            case 1:
                                oSheet.Range["H:H", missing].EntireColumn.Hidden = false;
                                oSheet.Range["I:I", missing].EntireColumn.Hidden = true;
                                oSheet.Range["J:J", missing].EntireColumn.Hidden = true;
                                break;
                            case 2:
                                oSheet.Range["H:H", missing].EntireColumn.Hidden = false;
                                oSheet.Range["I:I", missing].EntireColumn.Hidden = false;
                                oSheet.Range["J:J", missing].EntireColumn.Hidden = true;
                                break;
                            case 3:
                                oSheet.Range["H:H", missing].EntireColumn.Hidden = false;
                                oSheet.Range["I:I", missing].EntireColumn.Hidden = false;
                                oSheet.Range["J:J", missing].EntireColumn.Hidden = false;
                                break;
                            default:
                                // The earlier validation keeps the count between 1 and 3, so this
                                // branch stops without saving; the finally block then kills the
                                // Excel process because it was never made visible.
                                return;
                        }
                        SetMultiSpecName(oSheet);
                    }
                }
                else
                {
                    // With specs turned off, the single spec column and all three multi-spec
                    // columns are hidden together.
                    oSheet.Range["G:J", missing].EntireColumn.Hidden = true;
                }

                // 12. Enabled DoubleUnits: Col:Big Unit, Big Rate, 5 Price
                // Purchase Price , RetailPrice  , WholesalePrice   , PurchasePriceBigUnit , RetailPriceBigUnit  , WholesalePriceBigUnit    , 
                // Custom Price1    ,Custom Price2, Custom Price3   , Custom Price4        , Custom Price5
                // Custom Price1 BigUnit, Custom Price2 BigUnit, Custom Price3 BigUnit, Custom Price4 BigUnit, Custom Price5 BigUnit

                if (blnShowMessage == true)
                {
                    // Without double units, column P, columns L and M and the block Z to AG are
                    // hidden. The custom-price and limit-price rules below may hide single columns
                    // in that block again.
                    oSheet.Range["P:P", missing].EntireColumn.Hidden = false; // Big unit
                    oSheet.Range["L:M", missing].EntireColumn.Hidden = false;
                    oSheet.Range["Z:AG", missing].EntireColumn.Hidden = false; //big price
                }
                else
                {
                    oSheet.Range["P:P", missing].EntireColumn.Hidden = true; // Big unit
                    oSheet.Range["L:M", missing].EntireColumn.Hidden = true;
                    oSheet.Range["Z:AG", missing].EntireColumn.Hidden = true; //big price
                }

                // 13. Custom Price Type: CustomPrice1~CustomPrice 5 ; Big Unit Cust Price1~CustomPrice5 ; 
                bool blnNeedToHideColumn;
                // For each of the five custom price types, the configured name is written into row
                // 9 of both its small-unit column (T to X) and its big-unit column (AB to AF). A
                // disabled type hides both columns.
                if (gVar.SysPara.EnabledCustomPriceType1)
                {
                    blnNeedToHideColumn = false;
                    oSheet.Cells[9, "T"].value = gVar.SysPara.CustomPriceTypeName1;
                    oSheet.Cells[9, "AB"].value = gVar.SysPara.CustomPriceTypeName1;
                }
                else
                {
                    blnNeedToHideColumn = true;
                }

                oSheet.Range["T:T", missing].EntireColumn.Hidden = blnNeedToHideColumn;
                // A big-unit custom price column needs both its price type enabled and double
                // units ticked. Example: type 1 enabled but double units off leaves T visible and
                // hides AB.
                oSheet.Range["AB:AB", missing].EntireColumn.Hidden = (blnNeedToHideColumn || !blnShowMessage);

                if(gVar.SysPara.EnabledCustomPriceType2)
                {
                    blnNeedToHideColumn = false;
                    oSheet.Cells[9, "U"].value = gVar.SysPara.CustomPriceTypeName2;
                    oSheet.Cells[9, "AC"].value = gVar.SysPara.CustomPriceTypeName2;
                }
                else
                {
                    blnNeedToHideColumn = true;
                }
                oSheet.Range["U:U", missing].EntireColumn.Hidden = blnNeedToHideColumn;
                oSheet.Range["AC:AC", missing].EntireColumn.Hidden = (blnNeedToHideColumn || !blnShowMessage);

                if (gVar.SysPara.EnabledCustomPriceType3)
                {
                    blnNeedToHideColumn = false;
                    oSheet.Cells[9, "V"].value = gVar.SysPara.CustomPriceTypeName3;
                    oSheet.Cells[9, "AD"].value = gVar.SysPara.CustomPriceTypeName3;
                }
                else
                {
                    blnNeedToHideColumn = true;
                }
                oSheet.Range["V:V", missing].EntireColumn.Hidden = blnNeedToHideColumn;
                oSheet.Range["AD:AD", missing].EntireColumn.Hidden = (blnNeedToHideColumn || !blnShowMessage);

                if (gVar.SysPara.EnabledCustomPriceType4)
                {
                    blnNeedToHideColumn = false;
                    oSheet.Cells[9, "W"].value = gVar.SysPara.CustomPriceTypeName4;
                    oSheet.Cells[9, "AE"].value = gVar.SysPara.CustomPriceTypeName4;
                }
                else
                {
                    blnNeedToHideColumn = true;
                }
                oSheet.Range["W:W", missing].EntireColumn.Hidden = blnNeedToHideColumn;
                oSheet.Range["AE:AE", missing].EntireColumn.Hidden = (blnNeedToHideColumn || !blnShowMessage);

                if (gVar.SysPara.EnabledCustomPriceType5)
                {
                    blnNeedToHideColumn = false;
                    oSheet.Cells[9, "X"].value = gVar.SysPara.CustomPriceTypeName5;
                    oSheet.Cells[9, "AF"].value = gVar.SysPara.CustomPriceTypeName5;
                }
                else
                {
                    blnNeedToHideColumn = true;
                }
                oSheet.Range["X:X", missing].EntireColumn.Hidden = blnNeedToHideColumn;
                oSheet.Range["AF:AF", missing].EntireColumn.Hidden = (blnNeedToHideColumn || !blnShowMessage);

                // 14. Enabled Limit Price
                if(gVar.gUser.CanViewMinPrice())
                {
                    // Limit-price columns depend on the user's right to view minimum prices.
                    // Column Y is the small-unit column; AG, the big-unit column, also needs
                    // double units ticked.
                    oSheet.Range["Y:Y", missing].EntireColumn.Hidden = false;
                    if(blnShowMessage)
                    {
                        oSheet.Range["AG:AG", missing].EntireColumn.Hidden = false;
                    }
                    else
                    {
                        oSheet.Range["AG:AG", missing].EntireColumn.Hidden = true;
                    }
                }
                else
                {
                    oSheet.Range["Y:Y", missing].EntireColumn.Hidden = true;
                    oSheet.Range["AG:AG", missing].EntireColumn.Hidden = true;
                }

                // 15. Goods UDF
                oSheet.Range["AJ:AN", missing].EntireColumn.Hidden = true;
                // All five UDF columns AJ to AN were hidden first. Each one is shown again and
                // given its configured name in row 9 only if the UDF feature and that UDF are both
                // enabled.
                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    if (gVar.SysPara.EnabledGoodsUDF1)
                    {
                        oSheet.Range["AJ:AJ", missing].EntireColumn.Hidden = false;
                        oSheet.Cells[9, "AJ"].value = gVar.SysPara.GoodsUDFName1;
                    }

                    if (gVar.SysPara.EnabledGoodsUDF2)
                    {
                        oSheet.Range["AK:AK", missing].EntireColumn.Hidden = false;
                        oSheet.Cells[9, "AK"].value = gVar.SysPara.GoodsUDFName2;
                    }

                    if (gVar.SysPara.EnabledGoodsUDF3)
                    {
                        oSheet.Range["AL:AL", missing].EntireColumn.Hidden = false;
                        oSheet.Cells[9, "AL"].value = gVar.SysPara.GoodsUDFName3;
                    }

                    if (gVar.SysPara.EnabledGoodsUDF4)
                    {
                        oSheet.Range["AM:AM", missing].EntireColumn.Hidden = false;
                        oSheet.Cells[9, "AM"].value = gVar.SysPara.GoodsUDFName4;
                    }

                    if (gVar.SysPara.EnabledGoodsUDF5)
                    {
                        oSheet.Range["AN:AN", missing].EntireColumn.Hidden = false;
                        oSheet.Cells[9, "AN"].value = gVar.SysPara.GoodsUDFName5;
                    }
                }

                // 16. Enabled Batch No:

                string strValidatonStr = GetDataSourceOfYesNoForValidation();
                // Data rows start at row 10, just below header row 9, so validations are applied
                // from there down.
                const int intSmallRowNumber = 10;
                // Column numbers are 1-based, so column 35 is AI, the batch-number column shown or
                // hidden just below, and it gets the yes/no drop-down.
                ExcelHelper.AddValidation(oSheet, strValidatonStr, 35, intSmallRowNumber);
                if (gVar.SysPara.EnabledBatchNo)
                    oSheet.Range["AI:AI", missing].EntireColumn.Hidden = false;
                else
                    oSheet.Range["AI:AI", missing].EntireColumn.Hidden = true;

                // 16. Track Item Detail
                oSheet.Range["AO:AO", missing].EntireColumn.Hidden = !(gVar.SysPara.EnabledGoodsDetails);
                // The same yes/no list is applied to column 42, from the same first data row.
                ExcelHelper.AddValidation(oSheet, strValidatonStr, 42, intSmallRowNumber);

                // 17. Track Inventory
                oSheet.Range["AP:AP", missing].EntireColumn.Hidden = true;

                // 18. Inventory Alert
                if (sysFun.CanUseInventoryAlert() && !gVar.SysPara.IsSubWarehouseAlert)
                    oSheet.Range["AQ:AQ", missing].EntireColumn.Hidden = false;
                else
                    oSheet.Range["AQ:AQ", missing].EntireColumn.Hidden = true;

                // 19. CurrencyID_Purchase
                if(gVar.SysPara.EnableMCurrencyPurchase)
                {
                    // With multi-currency purchasing, the currency codes for column 14 (N) are
                    // loaded from the database and added as a drop-down. The exchange-rate column
                    // Q is shown alongside it.
                    strValidatonStr = await CurrencyClass.GetDataSourceOfCurrencyCodeForValidation();
                    const int baseRowNumber = 10;
                    ExcelHelper.AddValidation(oSheet, strValidatonStr, 14, baseRowNumber); //currency_id_purchase
                    oSheet.Range["N:N", missing].EntireColumn.Hidden = false; //currency_id_purchase
                    oSheet.Range["Q:Q", missing].EntireColumn.Hidden = false; //ex_rate_purchase

                }
                else
                {
                    oSheet.Range["N:N", missing].EntireColumn.Hidden = true; //currency_id_purchase
                    oSheet.Range["Q:Q", missing].EntireColumn.Hidden = true; //ex_rate_purchase
                }


                // Last: Initial Data
                ExcelHelper.CreateInitialDataCollumn(oSheet, blnShowMessage);
                // The initial-data columns are created last, after every other column has its
                // final visibility; the double-units flag is passed on to that helper.
                ExcelHelper.SelectFirstCell(oSheet);
                // The workbook is saved to the chosen path before Excel is shown, so the file on
                // disk already holds the prepared layout even if the user closes Excel without
                // saving.
                oWB.Save();
                oXL.Visible = true;
                // Set only after Excel has been made visible. From here on the user owns the Excel
                // process, and the finally block leaves it running.
                blnExcelOpened = true;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnDownload.IsEnabled = true;
                Mouse.OverrideCursor = null;
                // If Excel was started but not shown, whether because of an exception or an early
                // return, its background process is killed so no hidden Excel instance stays open.
                if (oXL != null && !blnExcelOpened)
                {
                    ExcelHelper.KillProcess(oXL);
                }
            }
        }

        /// <summary>
        /// Lets the user pick the workbook to import. A null path, returned when the dialog is
        /// cancelled, leaves the current text unchanged.
        /// </summary>
        private void btnSelectFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strFullFile = ExcelHelper.OpenExcelDialog();
                if (strFullFile != null)
                {
                    txtFilePath.Text = strFullFile;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs an import. It checks that a path was entered, asks for confirmation in batch-modify
        /// mode, marks the import as running and wires up the progress bar. It then reads the rows
        /// from Excel, checks them against the goods quota and IsValid, and writes them with
        /// InsertProductToDB. The bar moves through 0, 25, 25 to 50 (goods rows), 50 to 90 (other
        /// data) and 100. The finally block always clears the cancel and running flags and
        /// re-enables the button, whichever way the method exits.
        /// </summary>
        private async void btnImport_Click(object sender, RoutedEventArgs e)
        {
            ObservableCollection<GoodsExcel> colGoods;
            try
            {
                string strFullFileName = txtFilePath.Text;
                // An empty path is rejected with a localized message before any UI state changes,
                // so the button and flags are untouched.
                if (strFullFileName.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30077")); return;
                }

                // Batch-modify mode overwrites existing goods, so the user must answer Yes to a
                // localized confirmation before anything runs.
                if (rdoModfiyInBatch.IsChecked == true)
                {
                    // need to modify the data in batch
                    if (MessageBox.Show(gFun.ReadTextFromLanguage("11704"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                    {
                        return;
                    }
                }

                Mouse.OverrideCursor = Cursors.Wait;
                btnImport.IsEnabled = false;
                // From here on a close request goes through the confirmation in Window_Closing,
                // which can set the cancel flag that the import loops check.
                mblnIsImportingData = true;
                // The delegate is created before the first ShowProgressBar call, which would
                // otherwise invoke a null delegate.
                mDelegateProgressBar = new UpdateProgressBarDelegate(progressBar.SetValue); // for show progress bar
                ShowProgressBar(0);
                SetVisibleProgrossBar(true);

                // A null result means the read itself did not succeed; the method stops without a
                // message of its own. An empty collection means the file held no data rows and
                // gets a localized message.
                colGoods = await ExcelHelper.ReadGoodsDataFromExcelAsync(strFullFileName);
                if (colGoods == null)
                {
                    ShowProgressBar(0); 
                    return;
                }

                if (colGoods.Count <= 0)
                {
                    ShowProgressBar(0);
                    MessageBox.Show(gFun.ReadTextFromLanguage("30078"));
                    return;
                }

                // Stops when importing this many rows would exceed the allowed number of goods;
                // the true argument is passed on to that check.
                if (await sysFun.IsOverRestrictedQtyOfGoods(colGoods.Count, true))
                {
                    return;
                }

                // IsValid shows its own message for the first bad row, so this branch only resets
                // the bar.
                if (!IsValid(colGoods))
                {
                    ShowProgressBar(0);
                    return;
                }
                
                // 25 marks the end of reading and validation. InsertProductToDB moves the bar from
                // 25 to 50 while it builds goods rows, and InsertOtherDataToDB from 50 to 90.
                ShowProgressBar(25);

                // On success the bar is hidden and both goods-refresh flags are raised so other
                // views reload goods. On failure the transaction has already been rolled back and
                // the bar is reset to 0.
                if (await InsertProductToDB(colGoods))
                {
                    SetVisibleProgrossBar(false);
                    gVar.NeedRefreshGoods_Goods = true;
                    gVar.NeedRefreshGoods_dtAllGoods = true;
                }
                else
                {
                    ShowProgressBar(0);
                }

                // Checked after InsertProductToDB returns, because a cancel raised during the
                // import makes that method roll back and return false; the user is then told the
                // import was cancelled.
                if (gVar.gblnNeedToCancelImportGoods == true)
                {
                    ShowProgressBar(0);
                    MessageBox.Show(gFun.ReadTextFromLanguage("30079"));
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Cleared in finally, so a cancel request only affects the import that was running
                // when it was made.
                gVar.gblnNeedToCancelImportGoods = false;
                mblnIsImportingData = false;
                Mouse.OverrideCursor = null;
                mblnIsImportingData = false;
                btnImport.IsEnabled = true;
            }
        }

        /// <summary>
        /// Creates one goods_group row for the owner and assigns its ID to colGoods[intStartIndex]
        /// through colGoods[intEndIndex], both ends included. The ID is read back as the owner's
        /// highest group_id inside the same transaction. If the insert reports no affected row, the
        /// rows keep a null GroupID, which InsertProductToDB later turns into -1.
        /// </summary>
        private async Task UpdateGroupID(MySqlTransaction tran, ObservableCollection<GoodsExcel> colGoods, 
            int intStartIndex, int intEndIndex,string strGoodName)
        {
            int intI;
            string strGroupID = null;
            try
            {
                // The group remark is the goods code and name passed in by the caller, run through
                // gFun.SngQuote before it goes into the SQL text.
                if( await MySqlUtil.ExecuteNonQueryAsync("insert into goods_group(owner_id,remark) values(" + gVar.gstrOwnerID + "," + gFun.SngQuote(strGoodName) + ")",tran)>0)
                {
                    strGroupID = await MySqlUtil.GetSingleValueAsync("select max(group_id)  as max_id from goods_group where owner_id=" + gVar.gstrOwnerID, tran);
                    for(intI=intStartIndex;intI<=intEndIndex;intI++)
                    {
                        colGoods[intI].GroupID = strGroupID;
                    }
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async Task HandelGroupID(MySqlTransaction tran,ObservableCollection<GoodsExcel> colGoods)
        {
            // 1. Tag all goods which have the same name and model
            string strFirstGoodsName;
            string strFirstModel;
            string strGoodsName;
            string strModel;
            int intI=1;
            int intStartIndex = 0;
            int intEndIndex = 0;
            int intTotalSame = 1;
            // Whether grouping runs at all is decided by the first row's IsMultiSpec alone; if it
            // is not 1, no row gets a GroupID here. The caller ensures the list is not empty,
            // because index 0 is read unguarded.
            try
            {
                // 0. Identify whether need to handel the groupID
                if (int.Parse(colGoods[0].IsMultiSpec) != 1)
                {
                    return;
                }

                // 1. initial data
                strFirstGoodsName = colGoods[0].GoodsName;
                strFirstModel = colGoods[0].Model;

                // 2. Compare
                while(intI< colGoods.Count)
                {
                    // Rows are grouped in runs of adjacent rows with the same name and model, so
                    // variants of one product must be next to each other in the sheet. Example
                    // with rows [A/m, A/m, B/m, B/m]: at index 1 the row matches, so the end index
                    // becomes 1. At index 2 the row differs, so rows 0 to 1 are grouped and the
                    // start moves to 2. Index 3 matches and is the last row, so rows 2 to 3 are
                    // grouped.
                    strGoodsName = colGoods[intI].GoodsName;
                    strModel = colGoods[intI].Model;
                    if (String.Compare(strFirstGoodsName, strGoodsName) == 0
                        && String.Compare(strFirstModel, strModel) == 0)
                    {
                        intEndIndex = intI;
                        intTotalSame++;
                        // Need to update if at the end of the list
                        if (intI == colGoods.Count - 1)
                        {
                            await UpdateGroupID(tran, colGoods,intStartIndex,intEndIndex, colGoods[intI].GoodsCode + "/"
                                + colGoods[intI].GoodsName);
                        }
                    }
                    else
                    {
                        // A change of name or model closes the current run before the compare
                        // values and both indexes are reset to the current row, which starts the
                        // next run.
                        await UpdateGroupID(tran, colGoods, intStartIndex, intEndIndex, colGoods[intI].GoodsCode + "/"
                                + colGoods[intI].GoodsName);
                        // Reset the variable to compare
                        strFirstGoodsName = strGoodsName;
                        strFirstModel = strModel;
                        intStartIndex = intI;
                        intEndIndex = intI;
                        intTotalSame = 1;
                    }
                    intI++;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Checks every row in order and stops at the first problem, showing a localized message
        /// for it. A goods code and a small unit name are required, and a big unit needs a
        /// conversion rate. After that pass, non-empty barcodes must be unique within the file. A
        /// cancel request found during the loop also returns false.
        /// </summary>
        private bool IsValid(ObservableCollection<GoodsExcel> colGoods)
        {
            int intI;
            bool success = true;
            bool blnNeedToCheckBarcode = false;

            try
            {
                for (intI = 0; intI < colGoods.Count; intI++)
                {
                    if (gVar.gblnNeedToCancelImportGoods == true)
                    {
                        success = false;
                        break;
                    }
                    // Both null and an empty string count as a missing goods code.
                    if (colGoods[intI].GoodsCode == null || colGoods[intI].GoodsCode.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30065"));
                        success = false;
                        break;
                    }

                    if (colGoods[intI].SmallUnitName == null || colGoods[intI].SmallUnitName.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30067"));
                        success = false;
                        break;
                    }

                    // A big unit name with a null conversion rate is rejected. A conversion rate
                    // with no big unit is allowed; InsertProductToDB later sets null rates to 1.
                    if (colGoods[intI].BigUnitName != null && colGoods[intI].ConversionRate == null)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30069"));
                        success = false;
                        break;
                    }

                    // The duplicate-barcode pass below runs only if at least one row has a
                    // non-null barcode, which saves a second loop for files without barcodes.
                    if (blnNeedToCheckBarcode == false && colGoods[intI].Barcode != null)
                    {
                        blnNeedToCheckBarcode = true;
                    }
                }

                if (blnNeedToCheckBarcode == true)
                {
                    // check whether Barcode is dumplicated
                    Hashtable htable = new Hashtable();
                    for (intI = 0; intI < colGoods.Count; intI++)
                    {
                        // Empty barcodes are skipped, so many rows without a barcode never count
                        // as duplicates. Example: rows with barcodes "123", "", "123" fail at the
                        // third row, and the message includes "123".
                        if (colGoods[intI].Barcode != null && colGoods[intI].Barcode.Length > 0)
                        {
                            if (htable.Contains(colGoods[intI].Barcode))
                            {
                                success = false;
                                MessageBox.Show(gFun.ReadTextFromLanguage("30080") + "\n" + colGoods[intI].Barcode);
                                break;
                            }
                            else
                            {
                                htable.Add(colGoods[intI].Barcode, colGoods[intI].Barcode);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return success;
        }
        /// <summary>
        /// Registers 42 typed parameters on a command. All are VarChar except the two picture
        /// parameters, which are MediumBlob. The numbers in the trailing comments give the order in
        /// which they are added.
        /// </summary>
        private void AddCmdParameters(MySqlCommand cmd)
        {
            try
            {
                cmd.Parameters.Add("@goods_name", MySqlDbType.VarChar);      //1
                cmd.Parameters.Add("@goods_code", MySqlDbType.VarChar);      //2
                cmd.Parameters.Add("@barcode", MySqlDbType.VarChar);        //3
                cmd.Parameters.Add("@model", MySqlDbType.VarChar);          //4
                cmd.Parameters.Add("@category_id", MySqlDbType.VarChar);    //5
                cmd.Parameters.Add("@production_place_id", MySqlDbType.VarChar); //6
                cmd.Parameters.Add("@grade_id", MySqlDbType.VarChar);      //7
                cmd.Parameters.Add("@purchase_price", MySqlDbType.VarChar);       //8
                cmd.Parameters.Add("@retail_price", MySqlDbType.VarChar);         //9
                cmd.Parameters.Add("@wholesale_price", MySqlDbType.VarChar);      //10
                cmd.Parameters.Add("@small_unit_id", MySqlDbType.VarChar);   //11
                cmd.Parameters.Add("@big_unit_id", MySqlDbType.VarChar);     //12
                cmd.Parameters.Add("@unit_conversion_rate", MySqlDbType.VarChar); //13
                cmd.Parameters.Add("@min_stock", MySqlDbType.VarChar);           //14
                cmd.Parameters.Add("@max_stock", MySqlDbType.VarChar);           //15
                cmd.Parameters.Add("@remark", MySqlDbType.VarChar);              //16
                cmd.Parameters.Add("@supplier_id", MySqlDbType.VarChar);         //17
                cmd.Parameters.Add("@other", MySqlDbType.VarChar);               //18
                cmd.Parameters.Add("@udf1", MySqlDbType.VarChar);               //19
                cmd.Parameters.Add("@udf2", MySqlDbType.VarChar);               //20
                cmd.Parameters.Add("@udf3", MySqlDbType.VarChar);               //21
                cmd.Parameters.Add("@udf4", MySqlDbType.VarChar);               //22
                cmd.Parameters.Add("@udf5", MySqlDbType.VarChar);               //23
                cmd.Parameters.Add("@is_multi_spec", MySqlDbType.VarChar);      //24
                cmd.Parameters.Add("@spec", MySqlDbType.VarChar);               //25
                cmd.Parameters.Add("@enabled_double_units", MySqlDbType.VarChar); //26
                cmd.Parameters.Add("@purchase_price_big_unit", MySqlDbType.VarChar); //27
                cmd.Parameters.Add("@retail_price_big_unit", MySqlDbType.VarChar); //28
                cmd.Parameters.Add("@wholesale_price_big_unit", MySqlDbType.VarChar); //29
                cmd.Parameters.Add("@small_pic", MySqlDbType.MediumBlob);          //30
                cmd.Parameters.Add("@big_pic", MySqlDbType.MediumBlob); //31
                cmd.Parameters.Add("@group_id", MySqlDbType.VarChar);           //32
                cmd.Parameters.Add("@has_spec_id_1", MySqlDbType.VarChar);           //33
                cmd.Parameters.Add("@spec_type_id_1", MySqlDbType.VarChar);            //34
                cmd.Parameters.Add("@spec_id_1", MySqlDbType.VarChar);            //35
                cmd.Parameters.Add("@has_spec_id_2", MySqlDbType.VarChar);           //36
                cmd.Parameters.Add("@spec_type_id_2", MySqlDbType.VarChar);            //37
                cmd.Parameters.Add("@spec_id_2", MySqlDbType.VarChar);            //38
                cmd.Parameters.Add("@has_spec_id_3", MySqlDbType.VarChar);           //39
                cmd.Parameters.Add("@spec_type_id_3", MySqlDbType.VarChar);            //40
                cmd.Parameters.Add("@spec_id_3", MySqlDbType.VarChar);            //41  
                cmd.Parameters.Add("@brand_id", MySqlDbType.VarChar);             //42  
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns true only when inventory alerts can be used and at least one initial-data row of
        /// this goods has EnabledInventoryAlert equal to 1. The loop stops at the first such row.
        /// </summary>
        private bool IsEnabledInventoryAlertOfCurGoods(GoodsExcel oGoods)
        {
            int intI;
            bool blnResult = false;
            try
            {
                if (sysFun.CanUseInventoryAlert())
                {
                    for (intI = 0; intI < oGoods.InitialData.Count; intI++)
                    {
                        if (oGoods.InitialData[intI].EnabledInventoryAlert == 1)
                        {
                            blnResult = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnResult;
        }

        /// <summary>
        /// Turns a value into SQL integer text: it is converted to a string with the invariant
        /// culture, parsed as a long and printed again. Example: "007" becomes "7" and " -12 "
        /// becomes "-12". A null value becomes an empty string, and non-integer text throws
        /// FormatException, so only a plain integer can reach the SQL string built from the result.
        /// </summary>
        private static string SqlInteger(object value)
        {
            return long.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Same as SqlInteger but for decimals. NumberStyles.Float allows a sign, a decimal point,
        /// an exponent and surrounding spaces. Example: "1.5E2" becomes "150" and "2.50" becomes
        /// "2.50"; anything else that is not a number throws FormatException.
        /// </summary>
        private static string SqlDecimal(object value)
        {
            return decimal.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Finds the ID for a name in a cache list, ignoring case through ToLower on both sides,
        /// and returns the first match or null. Example: a list with {7, "Box"} gives "7" for
        /// "box". A null strName throws inside the try, shows the message and returns null.
        /// </summary>
        private string GetIDFromList(List<IDTextClass> lst, string strName)
        {
            int intI;
            string strID = null;
            try
            {
                for (intI = 0; intI < lst.Count; intI++)
                {
                    if (lst[intI].text.ToLower().Equals(strName.ToLower()))
                    {
                        strID = lst[intI].id;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strID;
        }

        /// <summary>
        /// Returns the goods_id of the first row whose goods_code equals strGoodsCode exactly
        /// (case-sensitive), or null if there is no match or the table is null. The scan is linear,
        /// so each call costs one pass over the table.
        /// </summary>
        private string ExistGoodsCodeInDataTable(DataTable oTable, string strGoodsCode)
        {
            int intI;
            string strGoodsID = null;
            try
            {
                if (oTable == null)
                {
                    return null;
                }

                for (intI = 0; intI < oTable.Rows.Count; intI++)
                {
                    if (oTable.Rows[intI]["goods_code"].ToString() .Equals(strGoodsCode))
                    {
                        strGoodsID = oTable.Rows[intI]["goods_id"].ToString();
                        break;
                    }
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strGoodsID;
        }

        /// <summary>
        /// Writes every goods row in one transaction on one connection. Lookup tables (root and
        /// "other" category, existing barcodes, existing goods codes) are read first. Inside the
        /// transaction it assigns group IDs, then for each row resolves category, units, brand and
        /// spec IDs (creating missing ones), defaults null fields and rounds prices. It then adds
        /// an INSERT tuple or an UPDATE statement to a batch that is flushed every 500 rows.
        /// Finally it runs InsertOtherDataToDB and commits only if every step succeeded. On success
        /// it reports the counts and raises refresh flags.
        /// </summary>
        private async Task<bool> InsertProductToDB(ObservableCollection<GoodsExcel> colGoods)
        {
            // need to import data in blocks, otherwise it will cause following error: 
            // Data size too large maximum transaction packet size is 65535

            int intTotalImported = 0;
            int intTotalUpdated = 0;
            int intResult;
            int intI;
            int intCurrentProgress;
            string strBigUnitID = null;
            bool success = true;
            bool blnExistGoods;
            string strExistedGoodsID;
            bool blnExistBarcode = false;
            bool blnSkipRemaining = false;
            string strSqlTmp;
            string strCategoryID;
            string strOtherCategoryID;
            string strRootCategoryID;
            string strSmallUnitID;
            bool blnEnabledDualUnits = false;
            string strHasSpec1; string strHasSpec2; string strHasSpec3; string strSpecID1; string strSpecID2;
            string strSpecID3; 
            string strAllItemCode = "";
            string strMessage;
            int intEnableInventoryAlert;
            bool blnNeedRefershGoodsCategory = false;

            // for bulk insert
            string strSqlInsertHead;
            string strSqlInsert = "";
            int intCountInsert = 0;
            string strSqlUpdate = "";
            int intCountUpdate = 0;

            bool blnNeedModfiyGoodsInBatch = false; 

            try
            {
                // Read once before the loop; this decides whether rows whose goods code already
                // exists are updated or skipped.
                if (rdoModfiyInBatch.IsChecked == true)
                {
                    blnNeedModfiyGoodsInBatch = true;
                }
                else
                {
                    blnNeedModfiyGoodsInBatch = false;
                }

                // Per-import caches of name-to-ID pairs. They save one database lookup for each
                // repeated category, unit or brand name in the file. The unit cache is shared by
                // small and big units.
                List<IDTextClass> lstCategory = new List<IDTextClass>();
                List<IDTextClass> lstUnit = new List<IDTextClass>();
                List<IDTextClass> lstBrand = new List<IDTextClass>();

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    // The root category is the parent for categories created below. The "other"
                    // category is used for rows with no category name.
                    strRootCategoryID = await GoodsClass.GetRootCategoryID(gVar.gstrOwnerID, conn);
                    strOtherCategoryID = await GoodsClass.GetOtherCategoryID(gVar.gstrOwnerID, null, conn);

                    // Both snapshots are read before the transaction starts and are not refreshed,
                    // so barcodes and codes added by this import are not in them. Duplicates
                    // within the file were already rejected by IsValid.
                    DataTable oTableBarcode = await MySqlUtil.GetDataTableAsync("SELECT distinct goods_id,barcode FROM goods WHERE isnull(barcode)=0 and owner_id=" + gVar.gstrOwnerID + " order by barcode asc", null, conn);
                    DataTable oTableGoodsCode = await MySqlUtil.GetDataTableAsync("SELECT distinct goods_id,goods_code FROM goods WHERE owner_id=" + gVar.gstrOwnerID, null, conn);
                    // Everything from here to the commit runs in this transaction. Any exception
                    // rolls it back in the inner catch and is then rethrown to the outer catch,
                    // which reports it.
                    using (MySqlTransaction tran = conn.BeginTransaction())
                    {
                        // HandelGroupID runs first, so every row's GroupID is either set or still
                        // null before the loop turns null values into -1 and writes them.
                        try 
                        {
                            // Handel GroupID
                            await HandelGroupID(tran, colGoods);

                            // The column list fixes the order of every VALUES tuple built below.
                            // Adding or moving a column means changing the tuple in the same
                            // place.
                            strSqlInsertHead = "insert into goods(owner_id, goods_name, goods_code, barcode, model, category_id, purchase_price,"
                            + "retail_price,wholesale_price,udf_price1,udf_price2,udf_price3,udf_price4,udf_price5,udf_price1_big_unit,udf_price2_big_unit,"
                            + "udf_price3_big_unit,udf_price4_big_unit,udf_price5_big_unit,small_unit_id,big_unit_id,unit_conversion_rate,remark,is_multi_spec,spec,"
                            + "enabled_double_units,purchase_price_big_unit,retail_price_big_unit,wholesale_price_big_unit,group_id,has_spec_id_1,spec_type_id_1,spec_id_1,"
                            + "has_spec_id_2,spec_type_id_2,spec_id_2,has_spec_id_3,spec_type_id_3,spec_id_3,brand_id,udf1,udf2,udf3,udf4,udf5,enabled_batch_no,"
                            + "enabled_inventory_alert,min_stock,limit_price,limit_price_big_unit,currency_id_purchase,ex_rate_purchase,track_inventory)VALUES";
                            
                            // Rows are handled in file order, and the 500-row batch counters and
                            // progress updates depend on intI, so the loop must not skip indexes
                            // out of order.
                            for (intI = 0; intI < colGoods.Count; intI++)
                            {
                                // A cancel found at the start of a row stops the loop with success
                                // false. Any statements still in a batch are then flushed below,
                                // but the final rollback undoes them.
                                if (gVar.gblnNeedToCancelImportGoods == true)
                                {
                                    success = false;
                                    break;
                                }
                                #region Process barcode/category/unit/brand/specID

                                // check whether the goods code exists
                                strExistedGoodsID = ExistGoodsCodeInDataTable(oTableGoodsCode, colGoods[intI].GoodsCode);
                                // A matching code makes the row an update target and stores the
                                // existing ID in GoodsID. InsertOtherDataToDB later uses IsNew and
                                // GoodsID to decide which old initial data to delete.
                                if (strExistedGoodsID != null)
                                {
                                    blnExistGoods = true;
                                    colGoods[intI].IsNew = false;
                                    colGoods[intI].GoodsID = strExistedGoodsID;
                                }
                                else
                                {
                                    blnExistGoods = false;
                                    colGoods[intI].IsNew = true;
                                }

                                // Existing goods in skip mode get none of the work below: no
                                // lookups, no SQL and no progress update. Only new rows, or every
                                // row in batch-modify mode, are processed.
                                if (!blnExistGoods || blnNeedModfiyGoodsInBatch)
                                {
                                    // Add goods code to the list
                                    if (strAllItemCode.Length > 0)
                                    {
                                        strAllItemCode += ",";
                                    }

                                    // The quoted codes collected here form the IN (...) list that
                                    // InsertOtherDataToDB uses to read back the goods IDs after
                                    // the inserts.
                                    strAllItemCode += gFun.SngQuote(colGoods[intI].GoodsCode);

                                    if (gVar.SysPara.EnabledBarcode)
                                    {
                                        blnExistBarcode = false;

                                        if (colGoods[intI].Barcode != null && colGoods[intI].Barcode.Length > 0)
                                        {
                                            // Every existing barcode is compared with the row's
                                            // barcode. A match on the same goods being updated is
                                            // allowed, and the scan continues. A match on any
                                            // other goods, or any match for a new goods row, shows
                                            // a localized message and stops the import with
                                            // success false, which leads to a rollback.
                                            for (intResult = 0; intResult < oTableBarcode.Rows.Count; intResult++)
                                            {
                                                if (String.Compare(colGoods[intI].Barcode, oTableBarcode.Rows[intResult]["barcode"].ToString()) == 0)
                                                {
                                                    // Example: updating goods 15 whose barcode "123"
                                                    // already belongs to goods 15 continues, but the
                                                    // same barcode on goods 16 fails.
                                                    if (blnExistGoods)
                                                    {
                                                        int intExistedGoodsID = int.Parse(oTableBarcode.Rows[intResult]["goods_id"].ToString());
                                                        if (int.Parse(strExistedGoodsID) == intExistedGoodsID)
                                                        {
                                                            //Same record, continue comparing
                                                            continue;
                                                        }
                                                        else
                                                        {
                                                            success = false;
                                                            blnExistBarcode = true;
                                                            MessageBox.Show(gFun.ReadTextFromLanguage("30080") + "\n" + colGoods[intI].Barcode);
                                                            break;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        success = false;
                                                        blnExistBarcode = true;
                                                        MessageBox.Show(gFun.ReadTextFromLanguage("30080") + "\n" + colGoods[intI].Barcode);
                                                        break;
                                                    }
                                                }
                                            }
                                            // Leaves the row loop as well, not just the barcode
                                            // scan. blnSkipRemaining is not set, but success is
                                            // already false, so the transaction is rolled back at
                                            // the end.
                                            if (blnExistBarcode == true)
                                            {
                                                break;
                                            }
                                        }

                                    }

                                    // Category --- Start
                                    if (colGoods[intI].CategoryName == null || colGoods[intI].CategoryName.Length <= 0)
                                    {
                                        // Rows without a category name go into the owner's "other"
                                        // category.
                                        strCategoryID = strOtherCategoryID;
                                    }
                                    else
                                    {
                                        strCategoryID = GetIDFromList(lstCategory, colGoods[intI].CategoryName);
                                        if (strCategoryID == null)
                                        {
                                            // A name not yet in the cache is looked up or created
                                            // under the root category. A null ID stops the import.
                                            // A true second value sets the flag that asks the
                                            // goods category view to refresh after a successful
                                            // import.
                                            var oResult = await GoodsClass.GetCategoryID(colGoods[intI].CategoryName, strRootCategoryID, tran);
                                            if (oResult.Item1 == null)
                                            {
                                                success = false;
                                                blnSkipRemaining = true;
                                                break;
                                            }
                                            strCategoryID = oResult.Item1;
                                            if (oResult.Item2 == true && blnNeedRefershGoodsCategory == false)
                                            {
                                                blnNeedRefershGoodsCategory = true;
                                            }
                                            lstCategory.Add(new IDTextClass() { id = strCategoryID, text = colGoods[intI].CategoryName });
                                        }
                                        // CategoryName is overwritten with the resolved ID, so
                                        // after this point the row object holds an ID in a field
                                        // named for the name.
                                        colGoods[intI].CategoryName = strCategoryID;
                                    }
                                    if (strCategoryID == null)
                                    {
                                        // -1 is written when no category ID was resolved, so the
                                        // SQL always gets a number instead of an empty value.
                                        strCategoryID = (-1).ToString();
                                    }

                                    // Category --- End
                                    // Unit --- Start
                                    // Handle Small Unit
                                    strSmallUnitID = null;
                                    // The small unit is looked up in the cache, then in the unit
                                    // table for this owner, and inserted if it is missing. After
                                    // an insert the same SELECT is run again to get the new ID.
                                    // The result is cached even when it is null.
                                    if (colGoods[intI].SmallUnitName != null && colGoods[intI].SmallUnitName.Length > 0)
                                    {
                                        strSmallUnitID = GetIDFromList(lstUnit, colGoods[intI].SmallUnitName);
                                        if (strSmallUnitID == null)
                                        {
                                            strSqlTmp = "select unit_id from unit where unit_name=" + gFun.SngQuote(colGoods[intI].SmallUnitName) + " and owner_id=" + gVar.gstrOwnerID;
                                            strSmallUnitID = await MySqlUtil.GetSingleValueAsync(strSqlTmp, tran);
                                            if (strSmallUnitID == null)
                                            {
                                                intResult = await MySqlUtil.ExecuteNonQueryAsync("insert into unit(owner_id,unit_name) values(" + gVar.gstrOwnerID + "," + gFun.SngQuote(colGoods[intI].SmallUnitName) + ")", tran);
                                                if (intResult > 0)
                                                {
                                                    //success
                                                    strSmallUnitID = await MySqlUtil.GetSingleValueAsync(strSqlTmp, tran);
                                                }
                                            }
                                            lstUnit.Add(new IDTextClass() { id = strSmallUnitID, text = colGoods[intI].SmallUnitName });
                                        }
                                    }

                                    if (colGoods[intI].EnabledDoubleUnits == null)
                                    {
                                        colGoods[intI].EnabledDoubleUnits = "0";
                                    }
                                    blnEnabledDualUnits = false;
                                    // A row uses dual units only if the system enables them and
                                    // the row's flag parses to 1; a null flag has just been set to
                                    // "0". Text that is not an integer makes int.Parse throw, and
                                    // the whole import is rolled back.
                                    if (gVar.SysPara.EnabledDoubleUnits == true && int.Parse(colGoods[intI].EnabledDoubleUnits)== 1)
                                    {
                                        blnEnabledDualUnits = true;
                                    }

                                    strBigUnitID = null;
                                    // The big unit is resolved the same way as the small unit, but
                                    // only for dual-unit rows. Every other row keeps -1 as its big
                                    // unit ID.
                                    if (blnEnabledDualUnits == true)
                                    {
                                        // Handle Big Unit
                                        strBigUnitID = null;
                                        if (colGoods[intI].BigUnitName != null && colGoods[intI].BigUnitName.Length > 0)
                                        {
                                            strBigUnitID = GetIDFromList(lstUnit, colGoods[intI].BigUnitName);
                                            if (strBigUnitID == null)
                                            {
                                                strSqlTmp = "select unit_id from unit where unit_name=" + gFun.SngQuote(colGoods[intI].BigUnitName) + " and owner_id=" + gVar.gstrOwnerID;
                                                strBigUnitID = await MySqlUtil.GetSingleValueAsync(strSqlTmp, tran);
                                                if (strBigUnitID == null)
                                                {
                                                    intResult = await MySqlUtil.ExecuteNonQueryAsync("insert into unit(owner_id,unit_name) values(" + gVar.gstrOwnerID + "," + gFun.SngQuote(colGoods[intI].BigUnitName) + ")", tran);
                                                    if (intResult > 0)
                                                    {
                                                        //success
                                                        strBigUnitID = await MySqlUtil.GetSingleValueAsync(strSqlTmp, tran);
                                                    }
                                                }
                                                lstUnit.Add(new IDTextClass() { id = strBigUnitID, text = colGoods[intI].BigUnitName });
                                            }
                                        }
                                    }
                                    if (strBigUnitID == null)
                                    {
                                        strBigUnitID = (-1).ToString();
                                    }

                                    // Rows without a rate get 1, which IsValid allows when no big
                                    // unit name is given.
                                    if (colGoods[intI].ConversionRate == null)
                                    {
                                        colGoods[intI].ConversionRate = "1";
                                    }
                                    // Unit --- End
                                    // Brand --- Start
                                    colGoods[intI].BrandID = (-1).ToString();
                                    // The brand ID starts at -1 and is looked up only when brands
                                    // are enabled and the row names one. The lookup runs through
                                    // GoodsClass.GetBrandID, not through this transaction, and its
                                    // result is cached by name.
                                    if (gVar.SysPara.EnabledBrand && colGoods[intI].BrandName != null && colGoods[intI].BrandName.Length > 0)
                                    {
                                        strSqlTmp = GetIDFromList(lstBrand, colGoods[intI].BrandName);
                                        if (strSqlTmp == null)
                                        {
                                            strSqlTmp = await GoodsClass.GetBrandID(colGoods[intI].BrandName);
                                            lstBrand.Add(new IDTextClass() { id = strSqlTmp, text = colGoods[intI].BrandName });
                                        }
                                        colGoods[intI].BrandID = strSqlTmp;
                                    }
                                    // Brand --- End

                                    // Spec --- Start
                                    strHasSpec1 = "0"; // default 0 for has no spec
                                    // Each of the three spec slots is filled only for multi-spec
                                    // rows with a name in that slot. The spec is looked up by
                                    // type, name and owner, inserted if missing and read back. Its
                                    // has-spec flag becomes "1"; empty slots keep "0" and a spec
                                    // ID of -1.
                                    if (int.Parse(colGoods[intI].IsMultiSpec) == 1 && colGoods[intI].SpecName1 != null)
                                    {
                                        strHasSpec1 = "1";
                                        strSqlTmp = "select spec_id from goods_spec where spec_type_id=" + colGoods[intI].SpecTypeID1 + " and spec_name=" + gFun.SngQuote(colGoods[intI].SpecName1) + " and owner_id=" + gVar.gstrOwnerID;
                                        strSpecID1 = await MySqlUtil.GetSingleValueAsync(strSqlTmp, tran);
                                        if (strSpecID1 == null)
                                        {
                                            intResult = await MySqlUtil.ExecuteNonQueryAsync("insert into goods_spec(owner_id,spec_type_id,spec_name) values(" + gVar.gstrOwnerID + "," + colGoods[intI].SpecTypeID1 + "," + gFun.SngQuote(colGoods[intI].SpecName1) + ")", tran);
                                            if (intResult > 0)
                                            {
                                                // success
                                                strSpecID1 = await MySqlUtil.GetSingleValueAsync(strSqlTmp, tran);
                                            }
                                        }
                                        colGoods[intI].SpecID1 = strSpecID1;
                                    }
                                    // Slots that were not resolved above get -1, so the SQL always
                                    // receives a number for every spec ID.
                                    if (colGoods[intI].SpecID1 == null)
                                    {
                                        colGoods[intI].SpecID1 = (-1).ToString();
                                    }

                                    strHasSpec2 = "0"; // default 0 for has no spec
                                    if (int.Parse(colGoods[intI].IsMultiSpec) == 1 && colGoods[intI].SpecName2 != null)
                                    {
                                        strHasSpec2 = "1";
                                        strSqlTmp = "select spec_id from goods_spec where spec_type_id=" + colGoods[intI].SpecTypeID2 + " and spec_name=" + gFun.SngQuote(colGoods[intI].SpecName2) + " and owner_id=" + gVar.gstrOwnerID;
                                        strSpecID2 = await MySqlUtil.GetSingleValueAsync(strSqlTmp, tran);
                                        if (strSpecID2 == null)
                                        {
                                            intResult = await MySqlUtil.ExecuteNonQueryAsync("insert into goods_spec(owner_id,spec_type_id,spec_name) values(" + gVar.gstrOwnerID + "," + colGoods[intI].SpecTypeID2 + "," + gFun.SngQuote(colGoods[intI].SpecName2) + ")", tran);
                                            if (intResult > 0)
                                            {
                                                // success
                                                strSpecID2 = await MySqlUtil.GetSingleValueAsync(strSqlTmp, tran);
                                            }
                                        }
                                        colGoods[intI].SpecID2 = strSpecID2;
                                    }
                                    if (colGoods[intI].SpecID2 == null)
                                    {
                                        colGoods[intI].SpecID2 = (-1).ToString();
                                    }

                                    strHasSpec3 = "0"; // default 0 for has no spec
                                    if (int.Parse(colGoods[intI].IsMultiSpec) == 1 && colGoods[intI].SpecName3 != null)
                                    {
                                        strHasSpec3 = "1";
                                        strSqlTmp = "select spec_id from goods_spec where spec_type_id=" + colGoods[intI].SpecTypeID3 + " and spec_name=" + gFun.SngQuote(colGoods[intI].SpecName3) + " and owner_id=" + gVar.gstrOwnerID;
                                        strSpecID3 = await MySqlUtil.GetSingleValueAsync(strSqlTmp, tran);
                                        if (strSpecID3 == null)
                                        {
                                            intResult = await MySqlUtil.ExecuteNonQueryAsync("insert into goods_spec(owner_id,spec_type_id,spec_name) values(" + gVar.gstrOwnerID + "," + colGoods[intI].SpecTypeID3 + "," + gFun.SngQuote(colGoods[intI].SpecName3) + ")", tran);
                                            if (intResult > 0)
                                            {
                                                // success
                                                strSpecID3 = await MySqlUtil.GetSingleValueAsync(strSqlTmp, tran);
                                            }
                                        }
                                        colGoods[intI].SpecID3 = strSpecID3;
                                    }
                                    if (colGoods[intI].SpecID3 == null)
                                    {
                                        colGoods[intI].SpecID3 = (-1).ToString();
                                    }
                                    // Spec --- End
                                    #endregion

                                    #region Handle price & Null Values
                                    if (colGoods[intI].Barcode == null)
                                    {
                                        // Nulls become empty strings or "0" in this region so
                                        // every SQL value below is present. Prices that are given
                                        // are parsed as decimals and rounded to SysPara.PriceDP
                                        // places; text that is not a number throws and rolls back
                                        // the import.
                                        colGoods[intI].Barcode = "";
                                    }
                                    if (colGoods[intI].Model == null)
                                    {
                                        colGoods[intI].Model = "";
                                    }
                                    if (colGoods[intI].PurchasingPrice == null)
                                    {
                                        colGoods[intI].PurchasingPrice = "0";
                                    }
                                    else
                                    {
                                        // Example: with PriceDP 2, "12.345" passes through
                                        // gFun.MyRound with 2 places before being stored back as a
                                        // string.
                                        colGoods[intI].PurchasingPrice = gFun.MyRound(Decimal.Parse(colGoods[intI].PurchasingPrice), gVar.SysPara.PriceDP).ToString();
                                    }

                                    if (colGoods[intI].PurchasingPriceBigUnit == null)
                                    {
                                        colGoods[intI].PurchasingPriceBigUnit = "0";
                                    }
                                    else
                                    {
                                        colGoods[intI].PurchasingPriceBigUnit = gFun.MyRound(Decimal.Parse(colGoods[intI].PurchasingPriceBigUnit), gVar.SysPara.PriceDP).ToString();
                                    }

                                    if (colGoods[intI].RetailPrice == null)
                                    {
                                        colGoods[intI].RetailPrice = "0";
                                    }
                                    else
                                    {
                                        colGoods[intI].RetailPrice = gFun.MyRound(Decimal.Parse(colGoods[intI].RetailPrice), gVar.SysPara.PriceDP).ToString();
                                    }

                                    if (colGoods[intI].WholesalePrice == null)
                                    {
                                        colGoods[intI].WholesalePrice = "0";
                                    }
                                    else
                                    {
                                        colGoods[intI].WholesalePrice = gFun.MyRound(Decimal.Parse(colGoods[intI].WholesalePrice), gVar.SysPara.PriceDP).ToString();
                                    }

                                    // Custom prices treat an empty string like null and store "0".
                                    // The main prices above only check for null.
                                    if (colGoods[intI].CustomPrice1 == null || colGoods[intI].CustomPrice1.Length <= 0)
                                    {
                                        colGoods[intI].CustomPrice1 = "0";
                                    }
                                    else
                                    {
                                        colGoods[intI].CustomPrice1 = gFun.MyRound(Decimal.Parse(colGoods[intI].CustomPrice1), gVar.SysPara.PriceDP).ToString();
                                    }

                                    if (colGoods[intI].CustomPrice2 == null || colGoods[intI].CustomPrice2.Length <= 0)
                                    {
                                        colGoods[intI].CustomPrice2 = "0";
                                    }
                                    else
                                    {
                                        colGoods[intI].CustomPrice2 = gFun.MyRound(Decimal.Parse(colGoods[intI].CustomPrice2), gVar.SysPara.PriceDP).ToString();
                                    }

                                    if (colGoods[intI].CustomPrice3 == null || colGoods[intI].CustomPrice3.Length <= 0)
                                    {
                                        colGoods[intI].CustomPrice3 = "0";
                                    }
                                    else
                                    {
                                        colGoods[intI].CustomPrice3 = gFun.MyRound(Decimal.Parse(colGoods[intI].CustomPrice3), gVar.SysPara.PriceDP).ToString();
                                    }

                                    if (colGoods[intI].CustomPrice4 == null || colGoods[intI].CustomPrice4.Length <= 0)
                                    {
                                        colGoods[intI].CustomPrice4 = "0";
                                    }
                                    else
                                    {
                                        colGoods[intI].CustomPrice4 = gFun.MyRound(Decimal.Parse(colGoods[intI].CustomPrice4), gVar.SysPara.PriceDP).ToString();
                                    }
                                    if (colGoods[intI].CustomPrice5 == null || colGoods[intI].CustomPrice5.Length <= 0)
                                    {
                                        colGoods[intI].CustomPrice5 = "0";
                                    }
                                    else
                                    {
                                        colGoods[intI].CustomPrice5 = gFun.MyRound(Decimal.Parse(colGoods[intI].CustomPrice5), gVar.SysPara.PriceDP).ToString();
                                    }

                                    if (colGoods[intI].ConversionRate == null)
                                    {
                                        colGoods[intI].ConversionRate = "1";
                                    }

                                    if (colGoods[intI].Remark == null)
                                    {
                                        colGoods[intI].Remark = "";
                                    }
                                    if (colGoods[intI].Spec == null)
                                    {
                                        colGoods[intI].Spec = "";
                                    }

                                    if (colGoods[intI].RetailPriceBigUnit == null)
                                    {
                                        colGoods[intI].RetailPriceBigUnit = "0";
                                    }
                                    else
                                    {
                                        colGoods[intI].RetailPriceBigUnit = gFun.MyRound(Decimal.Parse(colGoods[intI].RetailPriceBigUnit), gVar.SysPara.PriceDP).ToString();
                                    }

                                    if (colGoods[intI].WholesalePriceBigUnit == null)
                                    {
                                        colGoods[intI].WholesalePriceBigUnit = "0";
                                    }
                                    else
                                    {
                                        colGoods[intI].WholesalePriceBigUnit = gFun.MyRound(Decimal.Parse(colGoods[intI].WholesalePriceBigUnit), gVar.SysPara.PriceDP).ToString();
                                    }

                                    if (colGoods[intI].CustomPrice1BigUnit == null || colGoods[intI].CustomPrice1BigUnit.Length <= 0)
                                    {
                                        colGoods[intI].CustomPrice1BigUnit = "0";
                                    }
                                    else
                                    {
                                        colGoods[intI].CustomPrice1BigUnit = gFun.MyRound(Decimal.Parse(colGoods[intI].CustomPrice1BigUnit), gVar.SysPara.PriceDP).ToString();
                                    }

                                    if (colGoods[intI].CustomPrice2BigUnit == null || colGoods[intI].CustomPrice2BigUnit.Length <= 0)
                                    {
                                        colGoods[intI].CustomPrice2BigUnit = "0";
                                    }
                                    else
                                    {
                                        colGoods[intI].CustomPrice2BigUnit = gFun.MyRound(Decimal.Parse(colGoods[intI].CustomPrice2BigUnit), gVar.SysPara.PriceDP).ToString();
                                    }

                                    if (colGoods[intI].CustomPrice3BigUnit == null || colGoods[intI].CustomPrice3BigUnit.Length <= 0)
                                    {
                                        colGoods[intI].CustomPrice3BigUnit = "0";
                                    }
                                    else
                                    {
                                        colGoods[intI].CustomPrice3BigUnit = gFun.MyRound(Decimal.Parse(colGoods[intI].CustomPrice3BigUnit), gVar.SysPara.PriceDP).ToString();
                                    }

                                    if (colGoods[intI].CustomPrice4BigUnit == null || colGoods[intI].CustomPrice4BigUnit.Length <= 0)
                                    {
                                        colGoods[intI].CustomPrice4BigUnit = "0";
                                    }
                                    else
                                    {
                                        colGoods[intI].CustomPrice4BigUnit = gFun.MyRound(Decimal.Parse(colGoods[intI].CustomPrice4BigUnit), gVar.SysPara.PriceDP).ToString();
                                    }
                                    if (colGoods[intI].CustomPrice5BigUnit == null || colGoods[intI].CustomPrice5BigUnit.Length <= 0)
                                    {
                                        colGoods[intI].CustomPrice5BigUnit = "0";
                                    }
                                    else
                                    {
                                        colGoods[intI].CustomPrice5BigUnit = gFun.MyRound(Decimal.Parse(colGoods[intI].CustomPrice5BigUnit), gVar.SysPara.PriceDP).ToString();
                                    }
                                    // A null GroupID, meaning not grouped by HandelGroupID or a
                                    // group insert that failed, becomes -1.
                                    if (colGoods[intI].GroupID == null)
                                    {
                                        colGoods[intI].GroupID =(-1).ToString();
                                    }

                                    if (gVar.SysPara.EnabledMultipleSpec)
                                    {
                                        if (colGoods[intI].SpecID1 == null)
                                        {
                                            colGoods[intI].SpecID1 = (-1).ToString();
                                        }
                                        if (colGoods[intI].SpecID2 == null)
                                        {
                                            colGoods[intI].SpecID2 = (-1).ToString();
                                        }
                                        if (colGoods[intI].SpecID3 == null)
                                        {
                                            colGoods[intI].SpecID3 = (-1).ToString();
                                        }
                                    }

                                    if (colGoods[intI].BrandID == null)
                                    {
                                        colGoods[intI].BrandID = (-1).ToString();
                                    }

                                    if (colGoods[intI].UDF1 == null)
                                    {
                                        colGoods[intI].UDF1 = "";
                                    }
                                    if (colGoods[intI].UDF2 == null)
                                    {
                                        colGoods[intI].UDF2 = "";
                                    }
                                    if (colGoods[intI].UDF3 == null)
                                    {
                                        colGoods[intI].UDF3 = "";
                                    }
                                    if (colGoods[intI].UDF4 == null)
                                    {
                                        colGoods[intI].UDF4 = "";
                                    }
                                    if (colGoods[intI].UDF5 == null)
                                    {
                                        colGoods[intI].UDF5 = "";
                                    }

                                    intEnableInventoryAlert = 0;
                                    if (sysFun.CanUseInventoryAlert() == true)
                                    {
                                        // The row's own inventory-alert flag is used only when the
                                        // feature is available; otherwise 0 is written.
                                        intEnableInventoryAlert = colGoods[intI].IsEnabledInventoryAlert;
                                    }

                                    if (colGoods[intI].MinStock == null)
                                    {
                                        colGoods[intI].MinStock = "0";
                                    }
                                    #endregion

                                    #region Execut sql

                                    // Existing goods (reached only in batch-modify mode) add an
                                    // UPDATE statement to strSqlUpdate, separated by ";". New
                                    // goods add a VALUES tuple to strSqlInsert.
                                    if (blnExistGoods)
                                    {
                                        intCountUpdate++;
                                        if (strSqlUpdate.Length > 0)
                                        {
                                            strSqlUpdate += ";";
                                        }
                                        strSqlUpdate += "UPDATE goods set goods_name=" + gFun.SngQuote(colGoods[intI].GoodsName)
                                            + ",category_id=" + strCategoryID;
                                        // Cost fields (currency, exchange rate, purchase prices)
                                        // are only written for users allowed to view cost, so
                                        // other users' imports cannot overwrite them.
                                        if (gVar.gUser.CanViewCost())
                                        {
                                            strSqlUpdate += ",currency_id_purchase=" + gFun.StandardSQLNumber(colGoods[intI].CurrencyIDPurchase.ToString())
                                                + ",ex_rate_purchase=" + gFun.StandardSQLNumber(colGoods[intI].ExRate.ToString())
                                                + ",purchase_price=" + gFun.StandardSQLNumber(colGoods[intI].PurchasingPrice);
                                            if (blnEnabledDualUnits == true)
                                            {
                                                strSqlUpdate += ",purchase_price_big_unit=" + gFun.StandardSQLNumber(colGoods[intI].PurchasingPriceBigUnit);
                                            }
                                        }
                                        strSqlUpdate += ",retail_price=" + gFun.StandardSQLNumber(colGoods[intI].RetailPrice)
                                            + ",wholesale_price=" + gFun.StandardSQLNumber(colGoods[intI].WholesalePrice);
                                        if (gVar.gUser.CanViewMinPrice())
                                        {
                                            strSqlUpdate += ",limit_price=" + gFun.StandardSQLNumber(colGoods[intI].LimitPriceSmallUnit);
                                            if (blnEnabledDualUnits == true)
                                            {
                                                strSqlUpdate += ",limit_price_big_unit = " + gFun.StandardSQLNumber(colGoods[intI].LimitPriceBigUnit);
                                            }
                                        }
                                        // Fields tied to an optional feature (barcode, brand,
                                        // spec, custom prices, UDFs, multi-spec) are set only when
                                        // that feature is enabled, so a disabled feature's stored
                                        // values are kept.
                                        if (gVar.SysPara.EnabledBarcode)
                                        {
                                            strSqlUpdate += ",barcode=" + gFun.SngQuote(colGoods[intI].Barcode);
                                        }

                                        if (gVar.SysPara.EnabledBrand)
                                        {
                                            strSqlUpdate += ",brand_id=" + colGoods[intI].BrandID;
                                        }
                                        strSqlUpdate += ",model=" + gFun.SngQuote(colGoods[intI].Model);

                                        if (gVar.SysPara.EnabledSpec)
                                        {
                                            strSqlUpdate += ",spec=" + gFun.SngQuote(colGoods[intI].Spec);
                                        }

                                        if (gVar.SysPara.EnabledCustomPriceType)
                                        {
                                            strSqlUpdate += ",udf_price1 = " + gFun.StandardSQLNumber(colGoods[intI].CustomPrice1)
                                                + ",udf_price2=" + gFun.StandardSQLNumber(colGoods[intI].CustomPrice2)
                                                + ",udf_price3=" + gFun.StandardSQLNumber(colGoods[intI].CustomPrice3)
                                                + ",udf_price4=" + gFun.StandardSQLNumber(colGoods[intI].CustomPrice4)
                                                + ",udf_price5=" + gFun.StandardSQLNumber(colGoods[intI].CustomPrice5);
                                        }
                                        
                                        // Big-unit prices, big unit ID and conversion rate are
                                        // updated only for dual-unit rows. Other rows keep their
                                        // stored big-unit data.
                                        if (blnEnabledDualUnits == true)
                                        {
                                            strSqlUpdate += ",retail_price_big_unit=" + gFun.StandardSQLNumber(colGoods[intI].RetailPriceBigUnit)
                                                + ",wholesale_price_big_unit=" + gFun.StandardSQLNumber(colGoods[intI].WholesalePriceBigUnit);
                                            if (gVar.SysPara.EnabledCustomPriceType)
                                            {
                                                strSqlUpdate += ",udf_price1_big_unit=" + gFun.StandardSQLNumber(colGoods[intI].CustomPrice1BigUnit)
                                                    + ",udf_price2_big_unit=" + gFun.StandardSQLNumber(colGoods[intI].CustomPrice2BigUnit)
                                                    + ",udf_price3_big_unit=" + gFun.StandardSQLNumber(colGoods[intI].CustomPrice3BigUnit)
                                                    + ",udf_price4_big_unit=" + gFun.StandardSQLNumber(colGoods[intI].CustomPrice4BigUnit)
                                                    + ",udf_price5_big_unit=" + gFun.StandardSQLNumber(colGoods[intI].CustomPrice5BigUnit);
                                            }
                                            strSqlUpdate += ",big_unit_id=" + strBigUnitID + ",unit_conversion_rate=" + gFun.StandardSQLNumber(colGoods[intI].ConversionRate);
                                        }

                                        if (gVar.SysPara.EnabledGoodsUDF)
                                        {
                                            strSqlUpdate += ",udf1=" + gFun.SngQuote(colGoods[intI].UDF1) + ",udf2=" + gFun.SngQuote(colGoods[intI].UDF2)
                                                + ",udf3=" + gFun.SngQuote(colGoods[intI].UDF3) + ",udf4=" + gFun.SngQuote(colGoods[intI].UDF4) + ",udf5=" + gFun.SngQuote(colGoods[intI].UDF5);
                                        }


                                        if (gVar.SysPara.EnabledMultipleSpec)
                                        {
                                            strSqlUpdate += ",group_id=" + colGoods[intI].GroupID + ",has_spec_id_1=" + strHasSpec1 + ",spec_type_id_1=" + colGoods[intI].SpecTypeID1
                                            + ",spec_id_1=" + colGoods[intI].SpecID1 + ",has_spec_id_2=" + strHasSpec2 + ",spec_type_id_2=" + colGoods[intI].SpecTypeID2
                                            + ",spec_id_2=" + colGoods[intI].SpecID2 + ",has_spec_id_3=" + strHasSpec3 + ",spec_type_id_3=" + colGoods[intI].SpecTypeID3
                                            + ",spec_id_3=" + colGoods[intI].SpecID3;
                                        }

                                        // These fields are always written. SqlInteger turns the
                                        // flag fields into plain integer text, and the WHERE
                                        // clause limits the update to this goods ID within the
                                        // current owner.
                                        strSqlUpdate += ",small_unit_id=" + strSmallUnitID + ",remark=" + gFun.SngQuote(colGoods[intI].Remark)
                                            + ",is_multi_spec=" + SqlInteger(colGoods[intI].IsMultiSpec) + ",enabled_double_units=" + SqlInteger(colGoods[intI].EnabledDoubleUnits)
                                            + ",enabled_batch_no=" + SqlInteger(colGoods[intI].EnableBatcnNo) + ",enabled_inventory_alert=" + intEnableInventoryAlert
                                            + ",track_inventory=" + SqlInteger(colGoods[intI].TrackInventory)
                                            + ",min_stock=" + gFun.StandardSQLNumber(colGoods[intI].MinStock) + " WHERE goods_id=" + strExistedGoodsID
                                            + " AND owner_id=" + gVar.gstrOwnerID;

                                        // Every 500 updates the joined statements run in one call.
                                        // A negative result stops the import. Otherwise the
                                        // counter adds the 500 statements and both the count and
                                        // the text are reset for the next batch.
                                        if (intCountUpdate >= 500)
                                        {
                                            intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlUpdate, tran);
                                            if (intResult < 0)
                                            {
                                                success = false;
                                                blnSkipRemaining = true;
                                                break;
                                            }
                                            intTotalUpdated += intCountUpdate;
                                            intCountUpdate = 0;
                                            strSqlUpdate = "";
                                        }
                                    }
                                    else
                                    {
                                        // The first tuple of a batch starts with the INSERT head;
                                        // later tuples are added after a comma, giving one
                                        // multi-row INSERT.
                                        if (strSqlInsert.Length <= 0)
                                        {
                                            strSqlInsert = strSqlInsertHead;
                                        }
                                        else
                                        {
                                            strSqlInsert += ",";
                                        }
                                        // The values follow the column order of strSqlInsertHead
                                        // exactly, from owner_id at the start to track_inventory
                                        // at the end.
                                        strSqlInsert += " (" + gVar.gstrOwnerID + "," + gFun.SngQuote(colGoods[intI]
                                            .GoodsName) + "," + gFun.SngQuote(colGoods[intI].GoodsCode) + "," + gFun.SngQuote(colGoods[intI].Barcode)
                                            + "," + gFun.SngQuote(colGoods[intI].Model) + "," + strCategoryID + "," + gFun.StandardSQLNumber(colGoods[intI].PurchasingPrice)
                                            + "," + gFun.StandardSQLNumber(colGoods[intI].RetailPrice) + "," + gFun.StandardSQLNumber(colGoods[intI].WholesalePrice)
                                            + "," + gFun.StandardSQLNumber(colGoods[intI].CustomPrice1) + "," + gFun.StandardSQLNumber(colGoods[intI].CustomPrice2)
                                            + "," + gFun.StandardSQLNumber(colGoods[intI].CustomPrice3) + "," + gFun.StandardSQLNumber(colGoods[intI].CustomPrice4) + "," + gFun.StandardSQLNumber(colGoods[intI].CustomPrice5)
                                            + "," + gFun.StandardSQLNumber(colGoods[intI].CustomPrice1BigUnit) + "," + gFun.StandardSQLNumber(colGoods[intI].CustomPrice2BigUnit) + "," + gFun.StandardSQLNumber(colGoods[intI].CustomPrice3BigUnit)
                                            + "," + gFun.StandardSQLNumber(colGoods[intI].CustomPrice4BigUnit) + "," + gFun.StandardSQLNumber(colGoods[intI].CustomPrice5BigUnit)
                                            + "," + strSmallUnitID + "," + strBigUnitID + "," + gFun.StandardSQLNumber(colGoods[intI].ConversionRate) + "," + gFun.SngQuote(colGoods[intI].Remark)
                                            + "," + SqlInteger(colGoods[intI].IsMultiSpec) + "," + gFun.SngQuote(colGoods[intI].Spec) + "," + SqlInteger(colGoods[intI].EnabledDoubleUnits)
                                            + "," + gFun.StandardSQLNumber(colGoods[intI].PurchasingPriceBigUnit) + "," + gFun.StandardSQLNumber(colGoods[intI].RetailPriceBigUnit) + "," + gFun.StandardSQLNumber(colGoods[intI].WholesalePriceBigUnit)
                                            + "," + colGoods[intI].GroupID
                                            + "," + strHasSpec1 + "," + colGoods[intI].SpecTypeID1 + "," + colGoods[intI].SpecID1 + "," + strHasSpec2 + "," + colGoods[intI].SpecTypeID2
                                            + "," + colGoods[intI].SpecID2 + "," + strHasSpec3 + "," + colGoods[intI].SpecTypeID3 + "," + colGoods[intI].SpecID3 + "," + colGoods[intI].BrandID
                                            + "," + gFun.SngQuote(colGoods[intI].UDF1) + "," + gFun.SngQuote(colGoods[intI].UDF2) + "," + gFun.SngQuote(colGoods[intI].UDF3)
                                            + "," + gFun.SngQuote(colGoods[intI].UDF4) + "," + gFun.SngQuote(colGoods[intI].UDF5)
                                            + "," + SqlInteger(colGoods[intI].EnableBatcnNo) + "," + intEnableInventoryAlert + "," + gFun.StandardSQLNumber(colGoods[intI].MinStock)
                                            + "," + gFun.StandardSQLNumber(colGoods[intI].LimitPriceSmallUnit) + "," + gFun.StandardSQLNumber(colGoods[intI].LimitPriceBigUnit)
                                            + "," + gFun.StandardSQLNumber(colGoods[intI].CurrencyIDPurchase.ToString()) + "," + gFun.StandardSQLNumber(colGoods[intI].ExRate.ToString())
                                            + "," + SqlInteger(colGoods[intI].TrackInventory) + ")";

                                        intCountInsert++;

                                        // A batch is sent when it reaches 500 rows or when the
                                        // last row is an insert. The cancel flag is checked first,
                                        // so a cancel stops before more rows are written.
                                        if (intCountInsert == 500 || intI == (colGoods.Count - 1))
                                        {
                                            if (gVar.gblnNeedToCancelImportGoods == true)
                                            {
                                                success = false;
                                                blnSkipRemaining = true;
                                                break;
                                            }
                                            // The affected-row count is added to the import total.
                                            // Zero or a negative result stops the loop, and the
                                            // transaction is rolled back.
                                            intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlInsert, tran);
                                            intTotalImported += intResult;
                                            if (intResult <= 0)
                                            {
                                                success = false;
                                                blnSkipRemaining = true;
                                                break;
                                            }
                                            strSqlInsert = "";
                                            intCountInsert = 0;
                                        }
                                    }
                                    #endregion
                                    // Show Progress:
                                    intCurrentProgress = (int)((float)(intI+1) / (float)colGoods.Count * 25f) + 20 + 5;
                                    // Maps this phase onto 25–50 of the bar. Example: row index 99
                                    // of 200 gives (100/200)×25 = 12.5, cut to 12, plus 25 = 37.
                                    ShowProgressBar(intCurrentProgress);
                                }
                            }

                            // For remaining data in batch
                            if (!blnSkipRemaining && strSqlInsert.Length > 0)
                            {
                                // Sends the insert tuples left over when the loop ended before a
                                // 500-row flush, for example because the last row was an update or
                                // skipped.
                                intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlInsert, tran);
                                if (intResult <= 0)
                                {
                                    success = false;
                                    blnSkipRemaining = true;
                                }
                                else
                                {
                                    intTotalImported += intResult;
                                }
                            }

                            // The remaining updates run as one call, and the result it returns is
                            // added to the update total.
                            if (!blnSkipRemaining && strSqlUpdate.Length > 0)
                            {
                                intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlUpdate, tran);
                                if (intResult < 0)
                                {
                                    success = false;
                                    blnSkipRemaining = true;
                                }
                                else
                                {
                                    intTotalUpdated += intResult;
                                }
                            }

                            // update Initial inventory, goods_detail, inventory alert
                            if (!blnSkipRemaining && success && gVar.gblnNeedToCancelImportGoods == false)
                            {
                                // Initial inventory, alerts and item details are written only if
                                // everything so far succeeded and no cancel was requested. They
                                // run in the same transaction, so a failure there also undoes the
                                // goods rows.
                                success = await InsertOtherDataToDB(colGoods, tran, strAllItemCode, blnNeedModfiyGoodsInBatch);
                            }

                            // A single commit or rollback ends the transaction, so either every
                            // statement of this import takes effect or none does.
                            if (success)
                            {
                                await tran.CommitAsync();
                            }
                            else
                            {
                                await tran.RollbackAsync();
                            }
                        }
                        catch
                        {
                            // Rolls back before rethrowing, so the outer catch can report the
                            // error without partial data left in an open transaction.
                            await tran.RollbackAsync();
                            throw;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a rethrown one, marks the import as failed, so the
                // finally block skips the success message and flags.
                success = false;
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The success report uses the totals from above. In batch mode the message also
                // gives the update count; otherwise it adds a different localized line.
                if (success)
                {
                    ShowProgressBar(100);
                    if (blnNeedRefershGoodsCategory)
                    {
                        gVar.NeedRefreshCategory_Goods = true;
                    }
                    gVar.NeedRefreshGoods_Goods = true;
                    strMessage = gFun.ReadTextFromLanguage("30311") + intTotalImported.ToString();
                    if (blnNeedModfiyGoodsInBatch)
                    {
                        strMessage = strMessage + "\n" + gFun.ReadTextFromLanguage("11701") + intTotalUpdated.ToString();
                    }
                    else
                    {
                        strMessage = strMessage + "\n" + gFun.ReadTextFromLanguage("30312");
                    }
                    MessageBox.Show(strMessage);
                }
            }
            return success;
        }

        /// <summary>
        /// Returns the goods_id of the first row whose goods_code equals the trimmed code, or null.
        /// Only the input is trimmed, so a code stored with spaces is not matched.
        /// </summary>
        private string GetGoodsIDFromCode(DataTable tblAllItemCode, string strGoodsCode)
        {
            string strGoodsIID = null;
            try
            {
                if (strGoodsCode != null)
                {
                    strGoodsCode = strGoodsCode.Trim();
                }
                for (int intI = 0; intI < tblAllItemCode.Rows.Count; intI++)
                {
                    // The cell value is compared with Object.Equals, so it matches only if the
                    // column holds strings with exactly the same text.
                    if (tblAllItemCode.Rows[intI]["goods_code"].Equals(strGoodsCode))
                    {
                        strGoodsIID = tblAllItemCode.Rows[intI]["goods_id"].ToString();
                        break;
                    }
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strGoodsIID;
        }

        /// <summary>
        /// Writes the data that needs goods IDs: initial inventory per warehouse, inventory alerts
        /// and item details. It runs in the caller's transaction after the goods rows exist. Each
        /// kind goes into its own batch, flushed at 500 and once more after the loop. Returns true
        /// only if every step succeeds; any false makes the caller roll back everything.
        /// </summary>
        private async Task<bool> InsertOtherDataToDB(ObservableCollection<GoodsExcel> colGoods,
            MySqlTransaction tran, string strAllItemCode, bool blnNeedModfiyGoodsInBatch)
        {
            bool success = false;
            bool blnNeedModifyInitalData = false;
            bool blnNeedModifyItemDetail = false;

            string strSqlUpdateInitInventory = "";
            string strAllGoodsIDsToDelete = "";
            DataTable tblItemDetails = null;
            decimal decTotalQty = 0;
            decimal decTotalAvgCost = 0;
            decimal decTotalAmount = 0;

            string strSqlBatchInitData = "";
            int intCountInitData = 0;
            string strSqlBatchMinInventory = "";
            int intCountMinInventory = 0;
            string strSqlInsertItemDetail = "";
            string strSqlBatchUpdateItemDetail = "";
            string strSqlHeadItemDetail = "";
            string strSqlHeadMinInventory = "";
            string strSqlHeadInitData = "";
            int intCountInsertItemDetail = 0;
            int intCountUpdateItemDetail = 0;
            int intCountUpdate = 0;
            string strGoodsID;
            DataTable tblAllItemCode;
            int intCurrentProgress;
            int intI;


            try
            {
                // An empty code list means no row was new or selected for change, so there is
                // nothing to write and the import still counts as successful.
                if (strAllItemCode.Length <= 0)
                {
                    return true;
                }

                if (gVar.gblnNeedToCancelImportGoods == true)
                {
                    return false;
                }

                // In batch mode initial inventory is replaced only for users allowed to view cost
                // who ticked that menu option. Item details are updated whenever goods details are
                // enabled, and the goods that already have a detail row are read first.
                if (blnNeedModfiyGoodsInBatch)
                {
                    if (gVar.gUser.CanViewCost() && menuBatchModifyInitialInventory.IsChecked)
                    {
                        blnNeedModifyInitalData = true;
                    }
                    if (gVar.SysPara.EnabledGoodsDetails)
                    {
                        blnNeedModifyItemDetail = true;
                        tblItemDetails = await MySqlUtil.GetDataTableAsync("select distinct goods.goods_id,goods.goods_code from goods_detail "
                            + " inner join goods on goods.goods_id=goods_detail.goods_id "
                            + " where goods.owner_id=" + gVar.gstrOwnerID + " and goods.goods_code in (" + strAllItemCode + ")", tran);
                    }
                }

                // Initial inventory
                tblAllItemCode = await MySqlUtil.GetDataTableAsync("select distinct goods_id,goods_code from goods where owner_id=" + gVar.gstrOwnerID + " and goods_code in (" + strAllItemCode + ")", tran);

                // The ID table above is read inside the transaction after the goods inserts, so it
                // includes the goods just created. When initial data is replaced, the old rows of
                // every updated goods are deleted first.
                if (blnNeedModifyInitalData)
                {
                    // Delete Old Inital Data and inventory alert
                    for (intI = 0; intI < colGoods.Count; intI++)
                    {
                        // Only existing goods with a known ID are deleted. New goods have no old
                        // initial data.
                        if (colGoods[intI].IsNew == false && colGoods[intI].GoodsID != null)
                        {
                            if (strAllGoodsIDsToDelete.Length > 0)
                            {
                                strAllGoodsIDsToDelete += ",";
                            }
                            strAllGoodsIDsToDelete += colGoods[intI].GoodsID;
                        }
                    }
                    if (strAllGoodsIDsToDelete.Length > 0)
                    {
                        if (await MySqlUtil.ExecuteNonQueryAsync("delete from goods_initial where goods_id in ("
                            + strAllGoodsIDsToDelete + ") and owner_id=" + gVar.gstrOwnerID, tran) < 0)
                        {
                            return false;
                        }

                        // The totals on the goods rows are reset to zero, so goods that have no
                        // initial data in the file do not keep stale totals.
                        if (await MySqlUtil.ExecuteNonQueryAsync("update goods set initial_qty=0,initial_unit_cost=0,initial_amount=0 where goods_id in ("
                            + strAllGoodsIDsToDelete + ") and owner_id=@owner_id", tran, null, new MySqlParameter("@owner_id", gVar.gstrOwnerID)) < 0)
                        {
                            return false;
                        }

                        if (gVar.SysPara.EnabledInventoryAlert)
                        {
                            if (await MySqlUtil.ExecuteNonQueryAsync("delete from goods_inventory_alert where goods_id in ("
                           + strAllGoodsIDsToDelete + ") and owner_id=" + gVar.gstrOwnerID, tran) < 0)
                            {
                                return false;
                            }
                        }

                    }

                }

                // Heads of the three multi-row INSERT batches; each batch starts with its head
                // when its first tuple is added.
                strSqlHeadInitData = "insert into goods_initial(owner_id,goods_id,warehouse_id,initial_qty,"
                    + "initial_qty_small_unit,initial_unit_cost,initial_amount) values ";

                strSqlHeadMinInventory = "insert into goods_inventory_alert(owner_id,goods_id,warehouse_id,min_qty_small_unit) values ";

                strSqlHeadItemDetail = "insert into goods_detail(goods_id, owner_id, detail) values ";


                for (intI = 0; intI < colGoods.Count; intI++)
                {
                    if (gVar.gblnNeedToCancelImportGoods == true)
                    {
                        return false;
                    }
                    // New goods always get initial data and details. Existing goods are handled
                    // only if one of the batch-modify options applies.
                    if (colGoods[intI].IsNew || blnNeedModifyInitalData || blnNeedModifyItemDetail)
                    {
                        // A code not found after the inserts shows a localized message with the
                        // code and fails the whole import.
                        strGoodsID = GetGoodsIDFromCode(tblAllItemCode, colGoods[intI].GoodsCode);
                        if (strGoodsID == null)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11218") + "\n" + gFun.ReadTextFromLanguage("30213") + colGoods[intI].GoodsCode);
                            return false;
                        }
                        // Import Inital Inventory
                        if (colGoods[intI].IsNew || blnNeedModifyInitalData)
                        {
                            decTotalQty = 0;
                            decTotalAmount = 0;

                            if (colGoods[intI].InitialData != null && colGoods[intI].InitialData.Count > 0)
                            {
                                for (int intJ = 0; intJ < colGoods[intI].InitialData.Count; intJ++)
                                {
                                    // Each warehouse amount is quantity × cost rounded to
                                    // SysPara.AmountDP. Example: 3 at 2.5 gives 7.5 and 1 at 4.5
                                    // gives 4.5, so the goods gets quantity 4, amount 12 and
                                    // average cost 12 / 4 = 3.
                                    decimal decAmount = gFun.MyRound(decimal.Parse(colGoods[intI].InitialData[intJ].InitialQTY) * decimal.Parse(colGoods[intI].InitialData[intJ].InitialCost), gVar.SysPara.AmountDP);
                                    if (strSqlBatchInitData.Length <= 0)
                                    {
                                        strSqlBatchInitData = strSqlHeadInitData;
                                    }
                                    else
                                    {
                                        strSqlBatchInitData += ",";
                                    }
                                    strSqlBatchInitData += "(" + gVar.gstrOwnerID + "," + strGoodsID + "," + SqlInteger(colGoods[intI].InitialData[intJ].WarehouseID) + "," + gFun.StandardSQLNumber(colGoods[intI].InitialData[intJ].InitialQTY) + "," + gFun.StandardSQLNumber(colGoods[intI].InitialData[intJ].InitialQTY) + "," + gFun.StandardSQLNumber(colGoods[intI].InitialData[intJ].InitialCost) + "," + gFun.StandardSQLNumber(decAmount.ToString()) + ")";
                                    intCountInitData++;
                                    // The full 500-row batch must report exactly 500 affected
                                    // rows; any other count fails the import. A cancel request is
                                    // checked before the batch is sent.
                                    if (intCountInitData == 500)
                                    {
                                        // need to cancle importing
                                        if (gVar.gblnNeedToCancelImportGoods == true)
                                        {
                                            return false;
                                        }
                                        if (await MySqlUtil.ExecuteNonQueryAsync(strSqlBatchInitData, tran) != 500)
                                        {
                                            success = false;
                                            return false;
                                        }
                                        strSqlBatchInitData = "";
                                        intCountInitData = 0;
                                    }
                                    // Totals for this goods add up the quantities and rounded
                                    // amounts of all its warehouses. They feed the goods-row
                                    // update below.
                                    decTotalQty += decimal.Parse(colGoods[intI].InitialData[intJ].InitialQTY);
                                    decTotalAmount += decAmount;
                                    // Min inventory
                                    if (sysFun.CanUseInventoryAlert()
                                        && colGoods[intI].InitialData[intJ].EnabledInventoryAlert == 1)
                                    {
                                        // An alert row is added for each warehouse whose flag is
                                        // 1, while alerts are available. Its minimum quantity goes
                                        // through SqlDecimal, so non-numeric text throws and the
                                        // import is rolled back.
                                        if (strSqlBatchMinInventory.Length <= 0)
                                        {
                                            strSqlBatchMinInventory = strSqlHeadMinInventory;
                                        }
                                        else
                                        {
                                            strSqlBatchMinInventory += ",";
                                        }
                                        strSqlBatchMinInventory += "(" + gVar.gstrOwnerID + "," + strGoodsID
                                        + "," + SqlInteger(colGoods[intI].InitialData[intJ].WarehouseID) + "," + SqlDecimal(colGoods[intI].InitialData[intJ].MinQty) + ")";
                                        intCountMinInventory++;

                                        if (intCountMinInventory == 500)
                                        {
                                            if (await MySqlUtil.ExecuteNonQueryAsync(strSqlBatchMinInventory, tran) != 500)
                                            {
                                                return false;
                                            }
                                            strSqlBatchMinInventory = "";
                                            intCountMinInventory = 0;
                                        }
                                    }
                                }

                                // A zero total quantity gives an average cost of zero, which
                                // avoids dividing by zero.
                                if (decTotalQty != decimal.Zero)
                                {
                                    decTotalAvgCost = decTotalAmount / decTotalQty;
                                }
                                else
                                {
                                    decTotalAvgCost = decimal.Zero;
                                }

                                if (strSqlUpdateInitInventory.Length > 0)
                                {
                                    strSqlUpdateInitInventory += ";";
                                }
                                // One UPDATE per goods writes the totals. The statements are
                                // joined with ";" and sent together.
                                strSqlUpdateInitInventory += "update goods set initial_qty=" + gFun.StandardSQLNumber(decTotalQty.ToString()) + ",initial_unit_cost=" + gFun.StandardSQLNumber(decTotalAvgCost.ToString())
                                    + ",initial_amount=" + gFun.StandardSQLNumber(decTotalAmount.ToString()) + " where goods_id=" + strGoodsID;
                                intCountUpdate++;

                                // The batch is sent at 500 statements or at the last row. A result
                                // of zero or less fails the import.
                                if (intCountUpdate == 500 || intI == colGoods.Count - 1)
                                {
                                    if (await MySqlUtil.ExecuteNonQueryAsync(strSqlUpdateInitInventory, tran) <= 0)
                                    {
                                        return false;
                                    }
                                    strSqlUpdateInitInventory = "";
                                    intCountUpdate = 0;
                                }
                            }
                        }

                        // Import goods item description
                        if ((gVar.SysPara.EnabledGoodsDetails || blnNeedModifyItemDetail)
                            && colGoods[intI].ItemDetail != null && colGoods[intI].ItemDetail.Trim().Length > 0)
                        {
                            // A detail row is inserted for new goods and for goods with no
                            // existing detail row. tblItemDetails is null outside batch mode, and
                            // ExistGoodsCodeInDataTable then returns null, so an insert is chosen.
                            if (colGoods[intI].IsNew || ExistGoodsCodeInDataTable(tblItemDetails, colGoods[intI].GoodsCode) == null)
                            {
                                if (strSqlInsertItemDetail.Length <= 0)
                                {
                                    strSqlInsertItemDetail = strSqlHeadItemDetail;
                                }
                                else
                                {
                                    strSqlInsertItemDetail += ",";
                                }
                                strSqlInsertItemDetail += "(" + strGoodsID + "," + gVar.gstrOwnerID 
                                    + "," + gFun.SngQuote(colGoods[intI].ItemDetail.Trim()) + ")";
                                intCountInsertItemDetail++;
                                if (intCountInsertItemDetail == 500)
                                {
                                    if (await MySqlUtil.ExecuteNonQueryAsync(strSqlInsertItemDetail, tran) != 500)
                                    {
                                        success = false;
                                        return false;
                                    }
                                    strSqlInsertItemDetail = "";
                                    intCountInsertItemDetail = 0;
                                }
                                
                            }
                            else
                            {
                                // Update in Batch
                                if (blnNeedModifyItemDetail)
                                {
                                    // Existing details are replaced only in batch mode, each with
                                    // its own UPDATE limited to this goods and owner.
                                    if (strSqlBatchUpdateItemDetail.Length > 0)
                                    {
                                        strSqlBatchUpdateItemDetail += ";";
                                    }
                                    strSqlBatchUpdateItemDetail += "update goods_detail set detail=" + 
                                        gFun.SngQuote(colGoods[intI].ItemDetail.Trim()) + " where goods_id=" + strGoodsID + " and owner_id=" + gVar.gstrOwnerID;
                                    intCountUpdateItemDetail++;
                                    if (intCountUpdateItemDetail == 500)
                                    {
                                        if (await MySqlUtil.ExecuteNonQueryAsync(strSqlBatchUpdateItemDetail, tran) != 500)
                                        {
                                            success = false;
                                            return false;
                                        }
                                        strSqlBatchUpdateItemDetail = "";
                                        intCountUpdateItemDetail = 0;
                                    }
                                }
                            }
                        }
                    }
                    // Progress
                    intCurrentProgress =(int)( (float)(intI+1)/ (float)colGoods.Count * 40f) + 20 + 5 + 25;
                    // Maps this phase onto 50–90 of the bar. Example: the last of 200 rows gives
                    // (200/200)×40 + 50 = 90.
                    ShowProgressBar(intCurrentProgress);
                }
                
                // Sends whatever is left in each batch. All but the detail-update batch treat zero
                // affected rows as a failure; the detail update accepts zero.
                if (strSqlBatchInitData.Length > 0)
                {
                    if (await MySqlUtil.ExecuteNonQueryAsync(strSqlBatchInitData, tran) <= 0)
                    {
                        return false;
                    }
                }

                if (strSqlUpdateInitInventory.Length > 0)
                {
                    if (await MySqlUtil.ExecuteNonQueryAsync(strSqlUpdateInitInventory, tran) <= 0)
                    {
                        return false;
                    }
                }

                if (strSqlBatchMinInventory.Length > 0)
                {
                    if (await MySqlUtil.ExecuteNonQueryAsync(strSqlBatchMinInventory, tran) <= 0)
                    {
                        return false;
                    }
                }

                if (strSqlInsertItemDetail.Length > 0)
                {
                    if (await MySqlUtil.ExecuteNonQueryAsync(strSqlInsertItemDetail, tran) <= 0)
                    {
                        return false;
                    }
                }

                if(strSqlBatchUpdateItemDetail.Length>0)
                {
                    if (await MySqlUtil.ExecuteNonQueryAsync(strSqlBatchUpdateItemDetail, tran) < 0)
                    {
                        return false;
                    }
                }

                // Reached only after every batch succeeded. An exception skips this line, so the
                // method returns false.
                success = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return success;
        }

        /// <summary>
        /// Sets the bar's Value through the dispatcher at Background priority, with the delegate
        /// set in btnImport_Click. Values are on the 0–100 scale the import phases use.
        /// </summary>
        public void ShowProgressBar(double dblProgress)
        {
            this.Dispatcher.Invoke(mDelegateProgressBar, System.Windows.Threading.DispatcherPriority.Background, new object[] { System.Windows.Controls.Primitives.RangeBase.ValueProperty, dblProgress });
        }

        /// <summary>
        /// Writes the initial data of one goods row by row on its own connection, outside any
        /// transaction, and then updates its totals and qty_in_stock. Unlike InsertOtherDataToDB it
        /// does not round the amounts. A failed statement returns false.
        /// </summary>
        private async Task<bool> InsertInitialData(GoodsExcel oGoods, string strGoodsID)
        {
            decimal decTotalQty = 0;
            decimal decTotalAvgCost = 0;
            decimal decTotalAmount = 0;
            bool success = true;

            try
            {
                if (oGoods.InitialData != null && oGoods.InitialData.Count > 0)
                {
                    using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                    {
                        for (int intI = 0; intI < oGoods.InitialData.Count; intI++)
                        {
                            // Example: quantity 2 at cost 1.25 gives amount 2.50, which is stored
                            // unrounded and added to the totals.
                            decimal decAmount = decimal.Parse(oGoods.InitialData[intI].InitialQTY) * decimal.Parse(oGoods.InitialData[intI].InitialCost);
                            if(await MySqlUtil.ExecuteNonQueryAsync("insert into goods_initial(owner_id,goods_id,"
                                + "warehouse_id,initial_qty,initial_qty_small_unit,initial_unit_cost,initial_amount) values("
                                + gVar.gstrOwnerID + "," + strGoodsID + "," + SqlInteger(oGoods.InitialData[intI].WarehouseID) + ","
                                + gFun.StandardSQLNumber(oGoods.InitialData[intI].InitialQTY) + "," +
                                gFun.StandardSQLNumber(oGoods.InitialData[intI].InitialQTY)
                                + "," + gFun.StandardSQLNumber(oGoods.InitialData[intI].InitialCost) + "," 
                                + gFun.StandardSQLNumber(decAmount.ToString()) + ")", null, conn) <= 0)
                            {
                                return false;
                            }
                            decTotalQty += decimal.Parse(oGoods.InitialData[intI].InitialQTY);
                            decTotalAmount += decAmount;
                        }
                        if(decTotalQty != decimal.Zero)
                        {
                            decTotalAvgCost = decTotalAmount / decTotalQty;
                        }
                        else
                        {
                            decTotalAvgCost = decimal.Zero;
                        }

                        // qty_in_stock is set to the same total as initial_qty, and the average
                        // cost is amount / quantity, or zero when the quantity is zero.
                        if (await MySqlUtil.ExecuteNonQueryAsync("update goods set initial_qty=" + gFun.StandardSQLNumber(decTotalQty.ToString())
                            + ",initial_unit_cost=" + gFun.StandardSQLNumber(decTotalAvgCost.ToString())
                            + ",initial_amount=" + gFun.StandardSQLNumber(decTotalAmount.ToString())
                            + ",qty_in_stock=" + gFun.StandardSQLNumber(decTotalQty.ToString())
                            + " where goods_id=" + strGoodsID, null,conn) <= 0)
                        {
                            return false;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Inserts one alert row per warehouse whose flag is 1, on its own connection outside any
        /// transaction. Returns true when every insert affected a row or there was no initial data,
        /// and false on a failed insert or an exception.
        /// </summary>
        private async Task<bool> InsertInventoryAlert(GoodsExcel oGoods,string strGoodsID)
        {
            bool success = false;
            try
            {
                if (oGoods.InitialData != null && oGoods.InitialData.Count > 0)
                {
                    using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                    {
                        for (int intI = 0; intI < oGoods.InitialData.Count; intI++)
                        {
                            if (oGoods.InitialData[intI].EnabledInventoryAlert == 1)
                            {
                                if(await MySqlUtil.ExecuteNonQueryAsync("insert into goods_inventory_alert(owner_id,goods_id,warehouse_id"
                                + ",min_qty_small_unit) values(" + gVar.gstrOwnerID + "," + strGoodsID + "," + SqlInteger(oGoods.InitialData[intI].WarehouseID) + "," + SqlDecimal(oGoods.InitialData[intI].MinQty) + ")", null,conn) <= 0)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
                success = true;
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return success;
        }

        /// <summary>
        /// Closing during an import asks for confirmation. Yes lets the window close and raises the
        /// global cancel flag that the import loops check. No cancels the close. When no import is
        /// running, the window closes without asking.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (mblnIsImportingData == true)
            {
                if (MessageBox.Show(gFun.ReadTextFromLanguage("30082"), "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    e.Cancel = false;
                    // The window closes while the import is still unwinding; the loops stop at
                    // their next cancel check and the transaction is rolled back.
                    gVar.gblnNeedToCancelImportGoods = true;
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// The two radio buttons are kept mutually exclusive by hand. The popup with batch-modify
        /// options appears only for users allowed to view cost, and the item-detail menu entry is
        /// always collapsed.
        /// </summary>
        private void rdoModfiyInBatch_Checked(object sender, RoutedEventArgs e)
        {
            rdoSkip.IsChecked = false;
            if(gVar.gUser.CanViewCost())
            {
                popupModifyInBatch.Visibility = Visibility.Visible;
            }
            menuBatchModifyItemDetail.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Choosing skip unticks batch modify and hides its options popup, so InsertOtherDataToDB
        /// does not replace initial data or details for existing goods.
        /// </summary>
        private void rdoSkip_Checked(object sender, RoutedEventArgs e)
        {
            rdoModfiyInBatch.IsChecked = false;
            popupModifyInBatch.Visibility = Visibility.Collapsed;
        }

        private void menuBatchModifyItemDetail_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void menuBatchModifyInitialInventory_Click(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
