using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.TextFormatting;
using Microsoft.Office.Interop.Excel;
using MySqlConnector;
using Microsoft.Win32;
using Task = System.Threading.Tasks.Task;
using System.Reflection;

namespace seltalor.Util
{
    internal partial class ExcelHelper
    {
        //check whether the PC has installed Ms Office or not
        public static bool HasInstalledMsOffice()
        {
            Boolean boolHasInstalled = false;

            Object xlApp = null;

            try
            {
                //Try to get the Type for a well-known Excel ProgId
                Type type = Type.GetTypeFromProgID("Excel.Application");
                //Returns null if you don't have office installed otherwise it returns its type
                if (type == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30200")); //Excel is not installed. Please install it first!
                    return false;
                }

                //Actually create the instance
                xlApp = Activator.CreateInstance(type);
                if (xlApp == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30201")); //Fail to create the Excel instance. Please dig this issue!
                    return false;
                }

                //Get the installed version, but if its, let me say, 11.1.1 the version number will be 11
                Int32 installedVersion = Convert.ToInt32(gFun.SeparateStr(xlApp.GetType().InvokeMember(

                    "Version",
                    BindingFlags.GetProperty,
                    null,
                    xlApp,
                    null

                ).ToString(), 0, '.'));

                // The major version is the part before the first dot, e.g. "16.0" gives 16; a
                // result of 0 is treated as a failed instance.
                if (installedVersion == 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30201")); //Fail to create the Excel instance. Please dig this issue!
                    return false;
                }

                //Check the version
                if (installedVersion >= 11)
                    boolHasInstalled = true;
                else
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30202")); //Excel version is too old. Please upgrade it!
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                // After an exception the method returns false, because boolHasInstalled is only
                // set after the version check passes.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                //Try to release the xlApp variable to release RCW.
                if (xlApp != null) xlApp.GetType().InvokeMember("Quit", BindingFlags.InvokeMethod, null, xlApp, null);
                xlApp = null;
                GC.Collect();
            }

            // True only when the major version is 11 or higher.
            return boolHasInstalled;
        }

        //get import template name
        public static string GetImportTemplateName(int intTemplateImportTypeID)
        {
            // Null tells the caller the type is unknown; the message has already been shown, so
            // callers just stop.
            string strResult = null;

            try
            {
                switch (intTemplateImportTypeID)
                {
                    case gVar.INDEX_CUSTOMER:
                        strResult = "import_customer.xlsx";
                        break;
                    case gVar.INDEX_SUPPLIER:
                        strResult = "import_supplier.xlsx";
                        break;
                    case gVar.INDEX_PERSONALISED_PRICE:
                        strResult = "import_personalised_price.xlsx";
                        break;
                    case gVar.INDEX_ITEMS:
                        strResult = "import_items.xlsx";
                        break;
                    case gVar.INDEX_INV_ADJUSTMENT:
                        strResult = "import_inventory_adjustment.xlsx";
                        break;
                    default:
                        MessageBox.Show(gFun.ReadTextFromLanguage("30203")); //Unknown import template type. Exit
                        return null;
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strResult;
        }

        //get save name for import template
        public static string GetSaveNameForImportTemplate(int intTemplateImportTypeID)
        {
            // The prefix comes from the language table, so the suggested file name follows the
            // user's language; the caller appends the time and extension.
            string strResult = null;

            try
            {
                switch (intTemplateImportTypeID)
                {
                    case gVar.INDEX_ITEMS:
                        strResult = gFun.ReadTextFromLanguage("10741");   //import_items_
                        break;

                    case gVar.INDEX_CUSTOMER:
                        strResult = gFun.ReadTextFromLanguage("10742");   //import_customer_
                        break;

                    case gVar.INDEX_SUPPLIER:
                        strResult = gFun.ReadTextFromLanguage("10743");   //import_supplier_
                        break;

                    case gVar.INDEX_PERSONALISED_PRICE:
                        strResult = gFun.ReadTextFromLanguage("10744");   //import_personalised_price_
                        break;

                    case gVar.INDEX_INV_ADJUSTMENT:
                        strResult = gFun.ReadTextFromLanguage("11840");   //import_inventory_adjustment_
                        break;

                    default:
                        MessageBox.Show(gFun.ReadTextFromLanguage("30203")); //Unknown import template type. Exit
                        return null;
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strResult;
        }

#if OUT_OF_BUILD // bodies written for another schema (tables grp/category/supplier, gVar.ConstStr); the templates use PrepareValidationForSales/Purchase in ExcelHelper.PaymentPrintAndImportValidation.cs
        //handle customer template
        private static async void HandleCustomerTemplate(Worksheet oSheet, bool blnIsExport = false)
        {
            try
            {
                // Row 1 holds the column headers; data entry starts at row 2.
                int intStartRowNo = 2;

                //1. [Company Name]
                AddValidation(oSheet, "customer,vendor,customer&vendor", 1, intStartRowNo);

                //2. [Title]
                AddValidation(oSheet, "Mr.,Mrs.,Ms.,Dr.,Prof.", 2, intStartRowNo);

                //13. [Payment Method]
                AddValidation(oSheet, "EFTPOS,MasterCard,Visa", 13, intStartRowNo);

                //16. [Unit]
                string strUnit = gFun.RemoveExtraChar(await MySqlUtil.GetSingleValueAsync(" select group_concat(unit_name separator " + gFun.SngQuote(gFun.GetListSeparator()) + ") from unit  where owner_id=@owner_id order by unit_name asc ", null, null, new MySqlParameter[] { new MySqlParameter("@owner_id", gVar.gstrOwnerID) }), gFun.GetListSeparator());
                // Units, groups, categories and goods are read for the current owner only, joined
                // with the list separator that Formula1 uses.
                AddValidation(oSheet, strUnit, 16, intStartRowNo);

                //19. [Group]
                string strGroup = gFun.RemoveExtraChar(await MySqlUtil.GetSingleValueAsync(" select group_concat(grp_name separator " + gFun.SngQuote(gFun.GetListSeparator()) + ") from grp  where owner_id=@owner_id order by grp_name asc ", null, null, new MySqlParameter[] { new MySqlParameter("@owner_id", gVar.gstrOwnerID) }), gFun.GetListSeparator());
                AddValidation(oSheet, strGroup, 19, intStartRowNo);

                //20. [Category]
                string strCategory = gFun.RemoveExtraChar(await MySqlUtil.GetSingleValueAsync(" select group_concat(category_name separator " + gFun.SngQuote(gFun.GetListSeparator()) + ") from category  where owner_id=@owner_id order by category_name asc ", null, null, new MySqlParameter[] { new MySqlParameter("@owner_id", gVar.gstrOwnerID) }), gFun.GetListSeparator());
                AddValidation(oSheet, strCategory, 20, intStartRowNo);

                //21. [Free Goods]
                string strGoods = gFun.RemoveExtraChar(await MySqlUtil.GetSingleValueAsync(" select group_concat(goods_no separator " + gFun.SngQuote(gFun.GetListSeparator()) + ") from goods  where owner_id=@owner_id order by goods_no asc ", null, null, new MySqlParameter[] { new MySqlParameter("@owner_id", gVar.gstrOwnerID) }), gFun.GetListSeparator());
                AddValidation(oSheet, strGoods, 21, intStartRowNo);

                //45. [Display Policy]
                AddValidation(oSheet, gVar.gstrDisplayPolicyCompany+gVar.ConstStr("chrComma")+gVar.gstrDisplayPolicyUser, 44, intStartRowNo);


                //add validation for [Currency], [Discount vs Custom Price], [Price Automation Points No]
                string strPriceType = ExcelHelper.GetDataSourceOfPriceTypeForValidation();
                // Fetched once before the loop so the database is queried only a single time per
                // template.
                string strCurrencies = await ExcelHelper.GetDataSourceOfCurrenciesForValidation();
                for (int i = 2; i <= 30; i++)   //30000 is too big a number. Excel will notify me "Unable to set the Formula1 property of the DataValidation class"
                {
                    //3. [Currency]
                    if (!blnIsExport)
                    {
                        // Currency only gets a drop-down in an import template.
                        ExcelHelper.AddValidation(oSheet, strCurrencies, 3, intStartRowNo);
                    }

                    //15. [Price Type No]
                    ExcelHelper.AddValidation(oSheet, strPriceType, 15, intStartRowNo);
                    //17. [Delivery Charge Type]
                    ExcelHelper.AddValidation(oSheet, gFun.RemoveExtraChar(gVar.ConstStr("strDeliveryTypeDataSource")), 17, intStartRowNo);
                    //18. [Terms Of Payment]
                    ExcelHelper.AddValidation(oSheet, gFun.RemoveExtraChar(gVar.ConstStr("strTermsOfPaymentDataSource")), 18, intStartRowNo);
                    //31. [Package Type]
                    ExcelHelper.AddValidation(oSheet, gFun.RemoveExtraChar(gVar.ConstStr("strPackageTypeDataSource")), 31, intStartRowNo);
                    //34. [Delivery Goods Type]
                    ExcelHelper.AddValidation(oSheet, gFun.RemoveExtraChar(gVar.ConstStr("strDeliveryGoodsTypeDataSource")), 34, intStartRowNo);
                    //41. [Client/Direct Batch Price Overwrite]
                    ExcelHelper.AddValidation(oSheet, gFun.RemoveExtraChar(gVar.ConstStr("strClientDirectBatchOverwriteDataSource")), 41, intStartRowNo);
                    //44. [Customer Type]
                    ExcelHelper.AddValidation(oSheet, gFun.RemoveExtraChar(gVar.ConstStr("strCustomerTypeDataSource")), 44, intStartRowNo);
                    //52. [Deliver To Different Address]
                    ExcelHelper.AddValidation(oSheet, gVar.ConstStr("blnYesOrNoDataSource"), 52, intStartRowNo);
                    //57. [Discount vs Custom Price]
                    ExcelHelper.AddValidation(oSheet, gFun.RemoveExtraChar(gVar.ConstStr("strDiscountVsCustomPriceDataSource")), 57, intStartRowNo);
                    // Column 58 only gets a drop-down in an import template; in an export it is
                    // skipped.
                    if (!blnIsExport)
                    {
                        //58. [Price Automation Points No]
                        ExcelHelper.AddValidation(oSheet, gFun.RemoveExtraChar(gVar.ConstStr("strPriceAutomationPointsDataSource")), 58, intStartRowNo);
                    }
                }

                // Only the pro version gets a drop-down on the INDEX_CUSTOM_PRICE5_LU_GOODS_IMPORT
                // column, filled with the same price type list as column 15.
                if (gFun.IsProVersion())
                {
                    //[Custom Price 5]
                    for (var i2 = 2; i2 <= 30; i2++)
                        ExcelHelper.AddValidation(oSheet, GetDataSourceOfPriceTypeForValidation(), INDEX_CUSTOM_PRICE5_LU_GOODS_IMPORT, intStartRowNo);
                }

                if (blnIsExport)
                {
                    // In an export, column 58 stays visible, and it gets no drop-down because that
                    // validation is only added when blnIsExport is false.
                    oSheet.Columns["BG"].EntireColumn.Hidden = true;
                }
                else
                {
                    //58. [Price Automation Points No]
                    oSheet.Columns["BF"].EntireColumn.Hidden = true;
                    // BF is column 2*26+6 = 58 ([Price Automation Points No]) and BG is 59; for an
                    // import template both are hidden, for an export only BG.
                    oSheet.Columns["BG"].EntireColumn.Hidden = true;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            
        }
        
        //handle supplier template
        private static async void HandleSupplierTemplate(Worksheet oSheet, bool blnIsExport = false)
        {
            try
            {
                int intStartRowNo = 2;

                //1. [Company Name]
                AddValidation(oSheet, "customer,vendor,customer&vendor", 1, intStartRowNo);

                //2. [Title]
                AddValidation(oSheet, "Mr.,Mrs.,Ms.,Dr.,Prof.", 2, intStartRowNo);

                //13. [Payment Method]
                AddValidation(oSheet, "渠道付款,现金付款,FPX/网银付款", 13, intStartRowNo);

                //15. [Supplier]
                string strSupplier = gFun.RemoveExtraChar(await MySqlUtil.GetSingleValueAsync(" select group_concat(supplier_no separator " + gFun.SngQuote(gFun.GetListSeparator()) + ") from supplier  where owner_id=@owner_id order by supplier_no asc ", null, null, new MySqlParameter[] { new MySqlParameter("@owner_id", gVar.gstrOwnerID) }), gFun.GetListSeparator());
                AddValidation(oSheet, strSupplier, 15, intStartRowNo);

                //23. [Deliver To Different Address]
                AddValidation(oSheet, gVar.ConstStr("blnYesOrNoDataSource"), 23, intStartRowNo);

                //add validation for [Currency], [Supplier Type]
                string strSupplierType = gFun.RemoveExtraChar(gVar.ConstStr("strSupplierTypeDataSource"));
                // One yes/no source is shared by the [Export Narration] and [Thank You Note]
                // columns.
                string strYesOrNo = gFun.RemoveExtraChar(gVar.ConstStr("strExportFullWidthNarrationDataSource"));
                string strCurrencies = await ExcelHelper.GetDataSourceOfCurrenciesForValidation();
                for (int i = 2; i <= 30; i++)   //30000 is too big a number. Excel will notify me "Unable to set the Formula1 property of the DataValidation class"
                {
                    //3. [Currency]
                    if (!blnIsExport)
                    {
                        AddValidation(oSheet, strCurrencies, 3, intStartRowNo);
                    }
                    //2. [Supplier Type]
                    AddValidation(oSheet, strSupplierType, 2, intStartRowNo);
                    //19. [Export Narration]
                    AddValidation(oSheet, strYesOrNo, 19, intStartRowNo);
                    //20. [Thank You Note]
                    AddValidation(oSheet, strYesOrNo, 20, intStartRowNo);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            
        }
#endif

        //get data source of price type for validation
        private static string GetDataSourceOfPriceTypeForValidation()
        {
            // Starts empty so that the separator test below only adds a separator once there is an
            // item to follow.
            string strDataSource = "";
            try
            {
                string strListSeparator = gFun.GetListSeparator();
                int i;
                for (i = 0; i < gVar.lstPriceType.Count; i++)
                {
                    // Price types whose id is null are skipped, so they never appear in the
                    // drop-down.
                    if (gVar.lstPriceType[i].id == null)
                    {
                        continue;
                    }
                    // The separator is only placed between items, e.g. texts "A" and "B" with ";"
                    // give "A;B", and an empty list gives "".
                    if (strDataSource.Length > 0)
                    {
                        strDataSource += strListSeparator;
                    }
                    strDataSource += gVar.lstPriceType[i].text;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            // Returns "" when there are no price types or on error, never null.
            return strDataSource;
        }

        //get data source for currencies for validation
        private static async Task<string> GetDataSourceOfCurrenciesForValidation()
        {
            string strDataSource = "";
            try
            {
                string strListSeparator = gFun.GetListSeparator();
                // Distinct keeps each currency code once even if it is stored several times for
                // the owner.
                strDataSource = gFun.RemoveExtraChar(await MySqlUtil.GetSingleValueAsync(" select group_concat(distinct currency_code separator " + gFun.SngQuote(strListSeparator) + ") from currency " + " where owner_id=@owner_id" + " " + " order by currency_code asc ", null, null, new MySqlParameter[] { new MySqlParameter("@owner_id", gVar.gstrOwnerID) }), strListSeparator);
                // A null result, as group_concat returns when the owner has no currencies, is
                // turned into "" so callers never get null.
                if (strDataSource == null)
                {
                    strDataSource = "";
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strDataSource;
        }




        //add validation
        public static void AddValidation(Worksheet oSheet, string strDataSource, int intColNo, int intStartRowNo)
        {
            try
            {
                Range range = (Range)(oSheet.Columns[intColNo]);
                // Existing validation is deleted before adding, so each call replaces any list set
                // earlier on the same column and the last call for a column wins.
                range.Validation.Delete();
                // Formula1 holds every choice as one delimited string; an empty string still
                // reaches Add, and any exception here is shown in a message box rather than passed
                // to the caller.
                range.Validation.Add(XlDVType.xlValidateList, AlertStyle: XlDVAlertStyle.xlValidAlertStop, Operator: XlFormatConditionOperator.xlNotBetween, Formula1: strDataSource);
                range.Validation.InCellDropdown = true;
                range.Validation.IgnoreBlank = true;

                //after adding the custom column, excel will incorrectly add a validation from intStartRowNo to the last row of the customer column. We must remove it
                if (intStartRowNo > 1)
                {
                    // With intStartRowNo = 2 this clears row 1 only, so the header keeps no
                    // drop-down and the list applies from row 2 to the bottom of the column.
                    oSheet.Range[oSheet.Cells[1, intColNo], oSheet.Cells[(intStartRowNo - 1), intColNo]].Validation.Delete();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //download excel template
        public static void DownloadExcelTemplate(int intTemplateTypeID)
        {
            // Kept null until Excel is started, so the finally block can tell whether there is a
            // process to end.
            Microsoft.Office.Interop.Excel.Application xlApp = null;
            Microsoft.Office.Interop.Excel.Workbook xlWorkBook;
            Microsoft.Office.Interop.Excel.Sheets xlWorkSheets;
            Microsoft.Office.Interop.Excel.Worksheet xlWorkSheet;
            string strSaveAsFilePath = null;
            string strTemplateFileName = null;
            string strTemplateFilePath = null;
            string strTemplateName = null;
            bool blnSuccess = false;
            try
            {
                // Every exit path below resets the cursor, either directly or through the finally
                // block.
                Mouse.OverrideCursor = Cursors.Wait;

                //get import template name
                strTemplateFileName = GetImportTemplateName(intTemplateTypeID);
                if (strTemplateFileName == null)
                {
                    Mouse.OverrideCursor = null;
                    return;
                }

                //get excel app instance
                xlApp = new Microsoft.Office.Interop.Excel.Application();
                // The instance is created hidden, so any prompt raised before it is made visible
                // could not be answered by the user.
                xlApp.Application.DisplayAlerts = false; //ignore alert
                object misValue = System.Reflection.Missing.Value;

                //get template file path
                strTemplateFilePath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "Resources\\Template\\" + GetPrintTemplateFolderName(false, INDEX_CUSTOM_PRICE5_LU_GOODS_IMPORT) + "\\" + strTemplateFileName;

                //get save name for the template
                strTemplateName = GetSaveNameForImportTemplate(intTemplateTypeID); //template name
                // Appending the current time gives each download its own default file name instead
                // of reusing the previous one.
                strTemplateName = strTemplateName + gFun.GetCurTimeStr(true, false) + ".xlsx"; //append curtime in the template file name

                //get save path for the template
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Title = gFun.ReadTextFromLanguage("10543");
                saveFileDialog.FileName = strTemplateName;
                saveFileDialog.DefaultExt = ".xlsx";
                saveFileDialog.Filter = "Excel|*.xlsx";
                if (saveFileDialog.ShowDialog() == true)
                {
                    strSaveAsFilePath = saveFileDialog.FileName.ToString();
                }
                else
                {
                    Mouse.OverrideCursor = null;
                    return;
                }

                //copy template to path
                File.Copy(strTemplateFilePath, strSaveAsFilePath, true);
                

                //open the template
                xlWorkBook = xlApp.Workbooks.Open(strSaveAsFilePath
                                                , Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                //work at the first Sheet
                xlWorkSheets = xlWorkBook.Worksheets;
                // Worksheet indexes in Excel are 1-based, so Item[1] is the first sheet.
                xlWorkSheet = (Microsoft.Office.Interop.Excel.Worksheet)xlWorkSheets.Item[1];

                //different template has different behavior
                int intColNoToDeleteAfter = 9;
                // Only the customer, supplier and personalised price types are handled; any other
                // type shows the unknown-type message and leaves through the finally block.
                switch (intTemplateTypeID)
                {
                    //customer template
                    case gVar.INDEX_CUSTOMER:
                        ExcelTranslateClass.TranslateImportCustomer(xlWorkSheet, true, 0);
                        PrepareValidationForSales(xlWorkSheet, false);
                        intColNoToDeleteAfter = 9;
                        break;

                    //supplier template
                    case gVar.INDEX_SUPPLIER:
                        ExcelTranslateClass.TranslateImportSupplier(xlWorkSheet, true, 0);
                        PrepareValidationForPurchase(xlWorkSheet, false);
                        intColNoToDeleteAfter = 9;
                        break;

                    //customer personalised price template
                    case gVar.INDEX_PERSONALISED_PRICE:
                        ExcelTranslateClass.TranslateImportCustomerPersonalisedPrice(xlWorkSheet);
                        intColNoToDeleteAfter = 4;
                        break;

                    default:
                        MessageBox.Show(gFun.ReadTextFromLanguage("30203")); //Unknown import template type. Exit
                        Mouse.OverrideCursor = null;
                        return;
                }

                // The column argument is 9 for customer and supplier templates and 4 for the
                // personalised price template, as set in the switch above.
                SelectFirstCell(xlWorkSheet, intColNoToDeleteAfter);

                //save the template again
                xlWorkBook.Save();

                //make Excel visible to the user
                xlApp.Visible = true;

                blnSuccess = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                // The finally block still runs after this return, so the wait cursor is reset and
                // the Excel process is ended.
                return;
            }
            finally
            {
                // Excel is ended only on failure; on success it stays open and visible, and the
                // user takes over the saved workbook.
                if (!blnSuccess)
                {
                    //exit
                    if (xlApp != null)
                    {
                        KillProcess(xlApp);
                    }
                }

                Mouse.OverrideCursor = null;
                
            }

            
        }

        //Open Excel File (.xlsx).
        //Return Excel file path, otherwise, return null.
        public static string OpenExcelDialog()
        {
            // Returns null both when the user cancels and when the dialog fails.
            string strOpenFileFullPath = null;
            try
            {
                //Only xlsx files are allowed to import.
                var openFile = new OpenFileDialog();
                openFile.Filter = "Excel|*.xlsx";
                if (openFile.ShowDialog() == true)
                {
                    //get open file full path
                    strOpenFileFullPath = openFile.FileName;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }


            return strOpenFileFullPath;
        }
    }
}
