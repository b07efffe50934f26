using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Excel = Microsoft.Office.Interop.Excel;
using System.Collections.ObjectModel;

namespace seltalor.Util
{
    partial class ExcelHelper
    {
        /// <summary>
        /// Converts a 1-based column number to letters. INDEX_RETAIL_PRICE_LU_GOODS_IMPORT serves
        /// as the radix and 65 ('A') as the lowest digit, so column 1 gives "A". On an exception
        /// the message is shown and the letters built so far are returned.
        /// </summary>
        public static string NumberToExcelColLetter(int intColNumber)
        {
            List<string> lstColletter = new List<string>();
            try
            {

                // Shifting to 0-based makes the lowest digit start at 'A'. The extra decrement for
                // each later digit does the same for the higher digits, since this numbering has
                // no zero digit. An input of 0 gives "@".
                intColNumber--;
                do
                {
                    if (lstColletter.Count > 0) intColNumber--;
                    // The remainder yields the lowest digit first, so each new letter is inserted
                    // at the front.
                    lstColletter.Insert(0, ((char)((intColNumber % INDEX_RETAIL_PRICE_LU_GOODS_IMPORT) + 65)).ToString());
                    intColNumber = (intColNumber - (intColNumber % INDEX_RETAIL_PRICE_LU_GOODS_IMPORT)) / INDEX_RETAIL_PRICE_LU_GOODS_IMPORT;
                }
                while (intColNumber > 0);

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            return string.Join(string.Empty, lstColletter.ToArray());
        }
        public async static void CreateInitialDataCollumn(Excel.Worksheet oSheet, bool blnDoubleUnits)
        {
        }
        /// <summary>
        /// Linear, case-sensitive ordinal search. A null collection or an item with a null code
        /// throws; the message is shown and the result is false.
        /// </summary>
        private static bool ExistGoodsCode(ObservableCollection<GoodsExcel> colGoods, string strGoodsCode)
        {
            bool result = false;
            try
            {

                for (int i = 0; i < colGoods.Count; i++)
                {
                    if (colGoods[i].GoodsCode.Equals(strGoodsCode))
                    {
                        result = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return result;
        }
        /// <summary>
        /// A null or empty barcode never counts as existing, and goods without a barcode are passed
        /// over. The comparison is ordinal and case-sensitive.
        /// </summary>
        private static bool ExistBarcode(ObservableCollection<GoodsExcel> colGoods, string strBarcode)
        {
            bool result = false;
            try
            {
                if (strBarcode != null && strBarcode.Length > 0)
                {
                    for (int i = 0; i < colGoods.Count; i++)
                    {
                        if (colGoods[i].Barcode != null && strBarcode.Equals(colGoods[i].Barcode))
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return result;
        }


        private static bool bln1AllRows;

        /// <summary>
        /// Reads stock count adjustments from the first sheet of a "V2.5" template. The goods code
        /// comes from column 2 and the actual quantity from column 9, starting at sheet row 5. Rows
        /// with an empty code are skipped. Returns null on a wrong template, on cancellation, on a
        /// non-numeric quantity, or when no row pass completes.
        /// </summary>
        public static ObservableCollection<InventoryAdjustmentExcel> ImportInventoryAdjustmentFromExcel(string strExcelFilePath)
        {
            ObservableCollection<InventoryAdjustmentExcel> lstInventoryAdjustment = null;
            Excel.Application oExcel = null;
            Excel._Workbook oWB = null;
            Excel.Worksheet oSheet = null;
            Excel.Range oUsedRange = null;
            bln1AllRows = false;
            // Same offset as the goods import: x = 1 is sheet row 5, so messages show x + 4.
            int intRowNumberExtraInf = 5;

            try
            {
                lstInventoryAdjustment = new ObservableCollection<InventoryAdjustmentExcel>();

                // Open the Workbook: 
                oExcel = (Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
                oWB = oExcel.Workbooks.Open(strExcelFilePath, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                // WorkSheet - the actual page which will be open containing the relevant data: 
                oSheet = oWB.Sheets[1];
                oUsedRange = oSheet.UsedRange;
                // A template without the marker is rejected before any data is read, and the
                // caller gets null.
                if (!FoundStrOnExcel(oSheet, "V2.5"))
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11020"));//Please select correct import template file!
                    return null;
                }

                int iRows = oUsedRange.Rows.Count;
                int iCols = oUsedRange.Columns.Count;
                // Rows above 5 are never read. The end cell uses the used range's row and column
                // counts as coordinates. get_Value on a multi-cell range gives a 1-based
                // object[,], which the loop indexes from 1.
                dynamic oRange = oSheet.Range[oSheet.Cells[5, 1], oSheet.Cells[iRows, iCols]];

                // Get values from range: 
                var dynVals = oRange.get_Value();
                // Cast to object[,]: 
                object[,] arrVals = dynVals;
                // A block of one cell comes back from get_Value as a single value, not an array.
                // The cast then throws and the outer catch reports it.
                for (int x = 1; x <= arrVals.GetLength(0); x++)
                {
                    // Cancellation is checked once per row and returns null without a message.
                    if (gVar.gblnNeedToCancelImportInventoryAdjustment == true) return null;
                    if (arrVals[x, 2] != null && arrVals[x, 2].ToString().Length > 0)
                    {
                        if (arrVals[x, 2] == null || arrVals[x, 2].ToString().Length <= 0)
                        {
                            System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30090") + "\n" + gFun.ReadTextFromLanguage("30106") + (x + intRowNumberExtraInf - 1));//Please input right goods code.  Row Number:
                            return null;
                        }
                        string strActualQty;
                        // An empty actual quantity counts as 0 rather than being rejected. A
                        // non-numeric one stops the import and names its sheet row.
                        if (arrVals[x, 9] == null || arrVals[x, 9].ToString().Length <= 0)
                        {
                            strActualQty = "0";
                        }
                        else
                        {
                            strActualQty = arrVals[x, 9].ToString();
                            if (!gFun.IsDecimal(strActualQty))
                            {
                                System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11842") + "\n" + gFun.ReadTextFromLanguage("30106")/*row num*/ + (x + intRowNumberExtraInf - 1));
                                return null;
                            }
                        }
                        var item = new InventoryAdjustmentExcel();
                        item.GoodsCode = arrVals[x, 2].ToString();
                        item.ActualQty = strActualQty;
                        lstInventoryAdjustment.Add(item);

                        // Same progress formula as the goods import: the fraction of used rows,
                        // scaled by INDEX_CUSTOM_PRICE1_GOODS_IMPORT.
                        double iPosition = ((double)(x + 1) / Convert.ToDouble(iRows)) * Convert.ToDouble(INDEX_CUSTOM_PRICE1_GOODS_IMPORT);

                        // Only the first open InventoryAdjustmentImportWindow is updated, matched
                        // by exact type. If none is open, nothing is shown.
                        foreach (System.Windows.Window window in System.Windows.Application.Current.Windows)
                        {
                            if (window.GetType() == typeof(seltalor.Inventory.InventoryAdjustmentImportWindow))
                            {
                                (window as seltalor.Inventory.InventoryAdjustmentImportWindow).ShowProgressBar(iPosition);
                                break;
                            }
                        }

                    }
                    // The flag is set at the end of every pass, including passes for rows with an
                    // empty goods code. With zero data rows it stays false, so an empty template
                    // yields null. An exception after the first pass still returns the rows
                    // collected so far, because the finally block only nulls the list while the
                    // flag is false.
                    bln1AllRows = true;
                }
                if (lstInventoryAdjustment.Count > 0)
                {
                    // For duplicate goods codes only the first row is kept, in order of first
                    // appearance. For example, rows A=5, B=2, A=7 give A=5, B=2. Codes are
                    // compared case-sensitively.
                    lstInventoryAdjustment = new ObservableCollection<InventoryAdjustmentExcel>(lstInventoryAdjustment.GroupBy(g => g.GoodsCode).Select(g => g.First()).ToList());
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                // This nulls the list only when no row pass completed. A return null inside try
                // has already fixed the result, so it does not change those paths.
                if (!bln1AllRows)
                {
                    lstInventoryAdjustment = null;
                }
                // COM references are released from the range outward. The workbook is closed
                // before KillProcess receives the application.
                if (oUsedRange != null) { Marshal.ReleaseComObject(oUsedRange); oUsedRange = null; }
                if (oSheet != null) { Marshal.ReleaseComObject(oSheet); oSheet = null; }
                if (oWB != null) { oWB.Close(Missing.Value, Missing.Value, Missing.Value); Marshal.ReleaseComObject(oWB); }
                if (oExcel != null) KillProcess(oExcel);
            }
            return lstInventoryAdjustment;
        }
#if OUT_OF_BUILD // body written for another schema (Global.*, GoodsImageBLL, marker "V2.1"); the goods import is ReadGoodsDataFromExcelAsync in ExcelHelper.GoodsImport.cs
        /// <summary>
        /// Reads goods rows from the first sheet of a "V2.1" template into GoodsExcel objects,
        /// checking each row, optionally importing pictures, and reporting progress. Returns null
        /// on a wrong template, on cancellation, on a row that fails a check, or when no row pass
        /// completes. In finally, the workbook is closed and KillProcess gets the application on
        /// every path once it was created.
        /// </summary>
        public async static System.Threading.Tasks.Task<ObservableCollection<GoodsExcel>> ImportGoodsFromExcel(string strExcelFilePath)
        {
            ObservableCollection<GoodsExcel> lstGoods = new ObservableCollection<GoodsExcel>();
            Excel.Application oExcel = null;
            Excel._Workbook oWB = null;
            Excel.Worksheet oSheet = null;
            Excel.Range oUsedRange = null;
            // bln1AllRows is a class field shared with the stock adjustment import, and each
            // import resets it at its start. This method yields at every await, so the two imports
            // must not overlap.
            bln1AllRows = false;
            // Data starts at sheet row 5 and arrVals is 1-based, so the sheet row is x +
            // intRowNumberExtraInf - 1. For example, x = 1 is row 5 and x = 12 is row 16.
            int intRowNumberExtraInf = 5;
            try
            {


                // Open the Workbook: 
                oExcel = (Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
                oWB = oExcel.Workbooks.Open(strExcelFilePath, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                // WorkSheet - the actual page which will be open containing the relevant data: 
                oSheet = oWB.Sheets[1];
                oUsedRange = oSheet.UsedRange;
                // Templates are told apart by their marker text: goods import expects "V2.1" and
                // stock adjustment expects "V2.5". The check runs before any row is read.
                if (!FoundStrOnExcel(oSheet, "V2.1"))
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11020"));//Please select correct import template file!
                    return null;
                }

                int iRows = oUsedRange.Rows.Count;
                int iCols = oUsedRange.Columns.Count;
                dynamic oRange = oSheet.Range[oSheet.Cells[5, 1], oSheet.Cells[iRows, iCols]];

                // Get values from range: 
                var dynVals = oRange.get_Value();
                // Cast to object[,]: 
                object[,] arrVals = dynVals;
                for (int x = 1; x <= arrVals.GetLength(0); x++)
                {
                    // The cancel flag is checked once per row, so a request takes effect at the
                    // next row. The rows read so far are dropped and null is returned without a
                    // message.
                    if (gVar.gblnNeedToCancelImportGoods == true) return null;
                    if (arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsCode)] != null && arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsCode)].ToString().Length > 0)
                    {
                        // Outside goods-import mode, a row whose goods code already exists in
                        // gVar.gGoods is skipped silently. In import mode the code is not checked;
                        // instead a row whose barcode already exists is reported and skipped. An
                        // empty barcode never counts as a duplicate.
                        if (!gVar.gblnIsImportingGoods)
                        {
                            if (ExistGoodsCode(gVar.gGoods, arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsCode)].ToString()))
                            {
                                continue;
                            }
                        }
                        else if (ExistBarcode(gVar.gGoods, arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.Barcode)] != null ? arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.Barcode)].ToString() : null))
                        {
                            string strErrorMsg = gFun.ReadTextFromLanguage("30060");
                            // The number shown here is the array index x. The row messages below
                            // add intRowNumberExtraInf - 1 to give the sheet row.
                            System.Windows.MessageBox.Show(strErrorMsg + "\n" + gFun.ReadTextFromLanguage("11841") + x + "\n" + gFun.ReadTextFromLanguage("11800") + " : " + arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsCode)].ToString());
                            continue;
                        }

                        // A missing name stops the whole import and returns null, whereas the
                        // duplicate checks above only skip their row.
                        if (arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.Name)] == null || arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.Name)].ToString().Length <= 0)
                        {
                            System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11804") + "\n" + gFun.ReadTextFromLanguage("30106") + (x + intRowNumberExtraInf - 1));// Goods name is empty.  Row Number : 
                            return null;
                        }
                        string strPurchasePrice;
                        // An empty purchase price, quantity or stock limit is taken as "0". A
                        // value that gFun.IsDecimal rejects stops the import.
                        if (arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.PurchasePrice)] == null || arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.PurchasePrice)].ToString().Length <= 0)
                        {
                            strPurchasePrice = "0";
                        }
                        else
                        {
                            strPurchasePrice = arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.PurchasePrice)].ToString();

                            if (!gFun.IsDecimal(strPurchasePrice))
                            {
                                System.Windows.MessageBox.Show( gFun.ReadTextFromLanguage("11842") + "\n" + gFun.ReadTextFromLanguage("30106")/*row num*/ + (x + intRowNumberExtraInf - 1));
                                return null;
                            }
                        }

                        string strActualQty;
                        if (arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.Qty)] == null || arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.Qty)].ToString().Length <= 0)
                        {
                            strActualQty = "0";
                        }
                        else
                        {
                            strActualQty = arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.Qty)].ToString();

                            if (!gFun.IsDecimal(strActualQty))
                            {
                                System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11842") + "\n" + gFun.ReadTextFromLanguage("30106")/*row num*/ + (x + intRowNumberExtraInf - 1));
                                return null;
                            }
                        }

                        string strInventoryLowerLimit;
                        if (arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.InventoryLowerLimit)] == null || arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.InventoryLowerLimit)].ToString().Length <= 0)
                        {
                            strInventoryLowerLimit = "0";
                        }
                        else
                        {
                            strInventoryLowerLimit = arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.InventoryLowerLimit)].ToString();

                            if (!gFun.IsDecimal(strInventoryLowerLimit))
                            {
                                System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11842") + "\n" + gFun.ReadTextFromLanguage("30106"));
                                return null;
                            }
                        }

                        string strInventoryUperLimit;
                        if (arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.InventoryUperLimit)] == null || arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.InventoryUperLimit)].ToString().Length <= 0)
                        {
                            strInventoryUperLimit = "0";
                        }
                        else
                        {
                            strInventoryUperLimit = arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.InventoryUperLimit)].ToString();

                            if (!gFun.IsDecimal(strInventoryUperLimit))
                            {
                                System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11842") + "\n" + gFun.ReadTextFromLanguage("30106")/*row num*/ + (x + intRowNumberExtraInf - 1));
                                return null;
                            }
                        }
                        // The array and the switch below cover exactly nine pictures. A
                        // Global.gintMaxGoodsImageCount above 9 would index past the array and end
                        // the import through the outer catch.
                        string[] strGoodsImages = new string[9];
                        strCurImportingGoodsCode = arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsCode)].ToString();
                        string strImageFirstNo = strCurImportingGoodsCode + "_1";
                        string strFileFullPath;
                        for (int iImage = 0; iImage < Global.gintMaxGoodsImageCount; iImage++)
                        {
                            strGoodsImages[iImage] = string.Empty;
                            if (gblnImportGoodsImage)
                            {
                                // Picture columns come in pairs: the image code sits at
                                // GoodsPicture_1 + iImage * 2 and its data in the next column.
                                // Each case below reads GoodsPicture_n directly, so the enum must
                                // keep GoodsPicture_n equal to GoodsPicture_1 + (n - 1) * 2. For
                                // iImage = 2 this check reads GoodsPicture_1 + 4, which must be
                                // the GoodsPicture_3 column.
                                if (arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_1) + iImage * 2] != null)
                                {
                                    long lngGoodsImageId = 0;
                                    switch (iImage)
                                    {
                                        case 0:
                                            strGoodsImages[iImage] = arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_1)].ToString();
                                            // EditGoodsImage is called only when the cell holds a
                                            // code other than the default "<goods code>_1". For
                                            // goods code A100, "A100_1" is left alone, while "P77"
                                            // is sent with GoodsId 0. The comparison is
                                            // case-sensitive.
                                            if (!string.IsNullOrEmpty(strGoodsImages[iImage]) && string.Compare(strCurImportingGoodsCode + "_1", strGoodsImages[iImage]) != 0)
                                            {
                                                lngGoodsImageId = await new GoodsImageBLL().EditGoodsImage(new GoodsImage()
                                                {
                                                    ImageCode = strGoodsImages[iImage],
                                                    GoodsId = 0,
                                                    OldImageBase64Str = arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_1) + 1].ToString(),
                                                });
                                            }


                                            // The data cell beside a filled image-code cell must
                                            // not be empty. ToString on a null cell throws, and
                                            // the outer catch then ends the whole import.
                                            if (!string.IsNullOrWhiteSpace(arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_1) + 1].ToString()))
                                            {
                                                strFileFullPath = $"{gVar.GoodsImageDirectory}{Global.ConvertImageCodeToFileName(strImageFirstNo)}.jpg";
                                                gFun.SaveToImage(arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_1) + 1].ToString(),
                                                    strFileFullPath);
                                                // The cell text is written to a .jpg under
                                                // gVar.GoodsImageDirectory and read back from that
                                                // file. The bytes held are therefore whatever
                                                // gFun.SaveToImage produced.
                                                arrBytesGoodsImage1 = Excel_ClickToChangeImageBox.ImageFileToByte(strFileFullPath);
                                            }
                                            else
                                            {
                                                // The arrBytesGoodsImage fields belong to the class
                                                // and outlast the row. Clearing them here keeps the
                                                // previous row's bytes from staying in the field.
                                                arrBytesGoodsImage1 = null;
                                            }
                                            break;
                                        case 1:
                                            strGoodsImages[iImage] = arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_2)].ToString();
                                            if (!string.IsNullOrEmpty(strGoodsImages[iImage]) && string.Compare(strCurImportingGoodsCode + "_2", strGoodsImages[iImage]) != 0)
                                            {
                                                lngGoodsImageId = await new GoodsImageBLL().EditGoodsImage(new GoodsImage()
                                                {
                                                    ImageCode = strGoodsImages[iImage],
                                                    GoodsId = 0,
                                                    OldImageBase64Str = arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_2) + 1].ToString(),
                                                });
                                            }

                                            if (!string.IsNullOrWhiteSpace(arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_2) + 1].ToString()))
                                            {
                                                strFileFullPath = $"{gVar.GoodsImageDirectory}{Global.ConvertImageCodeToFileName(strCurImportingGoodsCode + "_2")}.jpg";
                                                gFun.SaveToImage(arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_2) + 1].ToString(),
                                                    strFileFullPath);
                                                arrBytesGoodsImage2 = Excel_ClickToChangeImageBox.ImageFileToByte(strFileFullPath);
                                            }
                                            else
                                            {
                                                arrBytesGoodsImage2 = null;
                                            }
                                            break;
                                        case 2:
                                            strGoodsImages[iImage] = arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_3)].ToString();
                                            if (!string.IsNullOrEmpty(strGoodsImages[iImage]) && string.Compare(strCurImportingGoodsCode + "_3", strGoodsImages[iImage]) != 0)
                                            {
                                                lngGoodsImageId = await new GoodsImageBLL().EditGoodsImage(new GoodsImage()
                                                {
                                                    ImageCode = strGoodsImages[iImage],
                                                    GoodsId = 0,
                                                    OldImageBase64Str = arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_3) + 1].ToString(),
                                                });
                                            }

                                            if (!string.IsNullOrWhiteSpace(arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_3) + 1].ToString()))
                                            {
                                                strFileFullPath = $"{gVar.GoodsImageDirectory}{Global.ConvertImageCodeToFileName(strCurImportingGoodsCode + "_3")}.jpg";
                                                gFun.SaveToImage(arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_3) + 1].ToString(),
                                                    strFileFullPath);
                                                arrBytesGoodsImage3 = Excel_ClickToChangeImageBox.ImageFileToByte(strFileFullPath);
                                            }
                                            else
                                            {
                                                arrBytesGoodsImage3 = null;
                                            }
                                            break;
                                        case 3:
                                            strGoodsImages[iImage] = arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_4)].ToString();
                                            if (!string.IsNullOrEmpty(strGoodsImages[iImage]) && string.Compare(strCurImportingGoodsCode + "_4", strGoodsImages[iImage]) != 0)
                                            {
                                                lngGoodsImageId = await new GoodsImageBLL().EditGoodsImage(new GoodsImage()
                                                {
                                                    ImageCode = strGoodsImages[iImage],
                                                    GoodsId = 0,
                                                    OldImageBase64Str = arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_4) + 1].ToString(),
                                                });
                                            }

                                            if (!string.IsNullOrWhiteSpace(arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_4) + 1].ToString()))
                                            {
                                                strFileFullPath = $"{gVar.GoodsImageDirectory}{Global.ConvertImageCodeToFileName(strCurImportingGoodsCode + "_4")}.jpg";
                                                gFun.SaveToImage(arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_4) + 1].ToString(),
                                                    strFileFullPath);
                                                arrBytesGoodsImage4 = Excel_ClickToChangeImageBox.ImageFileToByte(strFileFullPath);
                                            }
                                            else
                                            {
                                                arrBytesGoodsImage4 = null;
                                            }
                                            break;
                                        case 4:
                                            strGoodsImages[iImage] = arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_5)].ToString();
                                            if (!string.IsNullOrEmpty(strGoodsImages[iImage]) && string.Compare(strCurImportingGoodsCode + "_5", strGoodsImages[iImage]) != 0)
                                            {
                                                lngGoodsImageId = await new GoodsImageBLL().EditGoodsImage(new GoodsImage()
                                                {
                                                    ImageCode = strGoodsImages[iImage],
                                                    GoodsId = 0,
                                                    OldImageBase64Str = arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_5) + 1].ToString(),
                                                });
                                            }

                                            if (!string.IsNullOrWhiteSpace(arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_5) + 1].ToString()))
                                            {
                                                strFileFullPath = $"{gVar.GoodsImageDirectory}{Global.ConvertImageCodeToFileName(strCurImportingGoodsCode + "_5")}.jpg";
                                                gFun.SaveToImage(arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_5) + 1].ToString(),
                                                    strFileFullPath);
                                                arrBytesGoodsImage5 = Excel_ClickToChangeImageBox.ImageFileToByte(strFileFullPath);
                                            }
                                            else
                                            {
                                                arrBytesGoodsImage5 = null;
                                            }
                                            break;
                                        case 5:
                                            strGoodsImages[iImage] = arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_6)].ToString();
                                            if (!string.IsNullOrEmpty(strGoodsImages[iImage]) && string.Compare(strCurImportingGoodsCode + "_6", strGoodsImages[iImage]) != 0)
                                            {
                                                lngGoodsImageId = await new GoodsImageBLL().EditGoodsImage(new GoodsImage()
                                                {
                                                    ImageCode = strGoodsImages[iImage],
                                                    GoodsId = 0,
                                                    OldImageBase64Str = arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_6) + 1].ToString(),
                                                });
                                            }

                                            if (!string.IsNullOrWhiteSpace(arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_6) + 1].ToString()))
                                            {
                                                strFileFullPath = $"{gVar.GoodsImageDirectory}{Global.ConvertImageCodeToFileName(strCurImportingGoodsCode + "_6")}.jpg";
                                                gFun.SaveToImage(arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_6) + 1].ToString(),
                                                    strFileFullPath);
                                                arrBytesGoodsImage6 = Excel_ClickToChangeImageBox.ImageFileToByte(strFileFullPath);
                                            }
                                            else
                                            {
                                                arrBytesGoodsImage6 = null;
                                            }
                                            break;
                                        case 6:
                                            strGoodsImages[iImage] = arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_7)].ToString();
                                            if (!string.IsNullOrEmpty(strGoodsImages[iImage]) && string.Compare(strCurImportingGoodsCode + "_7", strGoodsImages[iImage]) != 0)
                                            {
                                                lngGoodsImageId = await new GoodsImageBLL().EditGoodsImage(new GoodsImage()
                                                {
                                                    ImageCode = strGoodsImages[iImage],
                                                    GoodsId = 0,
                                                    OldImageBase64Str = arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_7) + 1].ToString(),
                                                });
                                            }

                                            if (!string.IsNullOrWhiteSpace(arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_7) + 1].ToString()))
                                            {
                                                strFileFullPath = $"{gVar.GoodsImageDirectory}{Global.ConvertImageCodeToFileName(strCurImportingGoodsCode + "_7")}.jpg";
                                                gFun.SaveToImage(arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_7) + 1].ToString(),
                                                    strFileFullPath);
                                                arrBytesGoodsImage7 = Excel_ClickToChangeImageBox.ImageFileToByte(strFileFullPath);
                                            }
                                            else
                                            {
                                                arrBytesGoodsImage7 = null;
                                            }
                                            break;
                                        case 7:
                                            strGoodsImages[iImage] = arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_8)].ToString();
                                            if (!string.IsNullOrEmpty(strGoodsImages[iImage]) && string.Compare(strCurImportingGoodsCode + "_8", strGoodsImages[iImage]) != 0)
                                            {
                                                lngGoodsImageId = await new GoodsImageBLL().EditGoodsImage(new GoodsImage()
                                                {
                                                    ImageCode = strGoodsImages[iImage],
                                                    GoodsId = 0,
                                                    OldImageBase64Str = arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_8) + 1].ToString(),
                                                });
                                            }

                                            if (!string.IsNullOrWhiteSpace(arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_8) + 1].ToString()))
                                            {
                                                strFileFullPath = $"{gVar.GoodsImageDirectory}{Global.ConvertImageCodeToFileName(strCurImportingGoodsCode + "_8")}.jpg";
                                                gFun.SaveToImage(arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_8) + 1].ToString(),
                                                    strFileFullPath);
                                                arrBytesGoodsImage8 = Excel_ClickToChangeImageBox.ImageFileToByte(strFileFullPath);
                                            }
                                            else
                                            {
                                                arrBytesGoodsImage8 = null;
                                            }
                                            break;
                                        case 8:
                                            strGoodsImages[iImage] = arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_9)].ToString();
                                            if (!string.IsNullOrEmpty(strGoodsImages[iImage]) && string.Compare(strCurImportingGoodsCode + "_9", strGoodsImages[iImage]) != 0)
                                            {
                                                lngGoodsImageId = await new GoodsImageBLL().EditGoodsImage(new GoodsImage()
                                                {
                                                    ImageCode = strGoodsImages[iImage],
                                                    GoodsId = 0,
                                                    OldImageBase64Str = arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_9) + 1].ToString(),
                                                });
                                            }

                                            if (!string.IsNullOrWhiteSpace(arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_9) + 1].ToString()))
                                            {
                                                strFileFullPath = $"{gVar.GoodsImageDirectory}{Global.ConvertImageCodeToFileName(strCurImportingGoodsCode + "_9")}.jpg";
                                                gFun.SaveToImage(arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_9) + 1].ToString(),
                                                    strFileFullPath);
                                                arrBytesGoodsImage9 = Excel_ClickToChangeImageBox.ImageFileToByte(strFileFullPath);
                                            }
                                            else
                                            {
                                                arrBytesGoodsImage9 = null;
                                            }
                                            break;
                                    }
                                }

                            }
                            else
                            {
                                // Without image import, only the codes are kept, and only when
                                // gblnEnableCanFuncModuleByMemoryCountConfig is set. With
                                // gblnUpdateCurrRow set, a code matching an image in
                                // gVar.gGoodsImage with GoodsId 0 (case ignored) is renamed to
                                // "<goods code>_<slot>". For example, goods A100 with "p77" in
                                // slot 3 becomes "A100_3".
                                if (gVar.gblnEnableCanFuncModuleByMemoryCountConfig)
                                {
                                    if (arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_1) + iImage * 2] != null)
                                    {
                                        switch (iImage)
                                        {
                                            case 0:
                                                strGoodsImages[iImage] = arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_1)].ToString();
                                                if (gblnUpdateCurrRow)
                                                {
                                                    var foundImage = gVar.gGoodsImage.Where(img => string.Compare(img.ImageCode, strGoodsImages[iImage], StringComparison.OrdinalIgnoreCase) == 0 && img.GoodsId == 0);

                                                    if (foundImage.FirstOrDefault() != null)
                                                    {
                                                        strGoodsImages[iImage] = strCurImportingGoodsCode + "_" + (iImage + 1);
                                                    }
                                                }
                                                break;
                                            case 1:
                                                strGoodsImages[iImage] = arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_2)].ToString();
                                                if (gblnUpdateCurrRow)
                                                {
                                                    var foundImage = gVar.gGoodsImage.Where(img => string.Compare(img.ImageCode, strGoodsImages[iImage], StringComparison.OrdinalIgnoreCase) == 0 && img.GoodsId == 0);

                                                    if (foundImage.FirstOrDefault() != null)
                                                    {
                                                        strGoodsImages[iImage] = strCurImportingGoodsCode + "_" + (iImage + 1);
                                                    }
                                                }
                                                break;
                                            case 2:
                                                strGoodsImages[iImage] = arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_3)].ToString();
                                                if (gblnUpdateCurrRow)
                                                {
                                                    var foundImage = gVar.gGoodsImage.Where(img => string.Compare(img.ImageCode, strGoodsImages[iImage], StringComparison.OrdinalIgnoreCase) == 0 && img.GoodsId == 0);

                                                    if (foundImage.FirstOrDefault() != null)
                                                    {
                                                        strGoodsImages[iImage] = strCurImportingGoodsCode + "_" + (iImage + 1);
                                                    }
                                                }
                                                break;
                                            case 3:
                                                strGoodsImages[iImage] = arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_4)].ToString();
                                                if (gblnUpdateCurrRow)
                                                {
                                                    var foundImage = gVar.gGoodsImage.Where(img => string.Compare(img.ImageCode, strGoodsImages[iImage], StringComparison.OrdinalIgnoreCase) == 0 && img.GoodsId == 0);

                                                    if (foundImage.FirstOrDefault() != null)
                                                    {
                                                        strGoodsImages[iImage] = strCurImportingGoodsCode + "_" + (iImage + 1);
                                                    }
                                                }
                                                break;
                                            case 4:
                                                strGoodsImages[iImage] = arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_5)].ToString();
                                                if (gblnUpdateCurrRow)
                                                {
                                                    var foundImage = gVar.gGoodsImage.Where(img => string.Compare(img.ImageCode, strGoodsImages[iImage], StringComparison.OrdinalIgnoreCase) == 0 && img.GoodsId == 0);

                                                    if (foundImage.FirstOrDefault() != null)
                                                    {
                                                        strGoodsImages[iImage] = strCurImportingGoodsCode + "_" + (iImage + 1);
                                                    }
                                                }
                                                break;
                                            case 5:
                                                strGoodsImages[iImage] = arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_6)].ToString();
                                                if (gblnUpdateCurrRow)
                                                {
                                                    var foundImage = gVar.gGoodsImage.Where(img => string.Compare(img.ImageCode, strGoodsImages[iImage], StringComparison.OrdinalIgnoreCase) == 0 && img.GoodsId == 0);

                                                    if (foundImage.FirstOrDefault() != null)
                                                    {
                                                        strGoodsImages[iImage] = strCurImportingGoodsCode + "_" + (iImage + 1);
                                                    }
                                                }
                                                break;
                                            case 6:
                                                strGoodsImages[iImage] = arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_7)].ToString();
                                                if (gblnUpdateCurrRow)
                                                {
                                                    var foundImage = gVar.gGoodsImage.Where(img => string.Compare(img.ImageCode, strGoodsImages[iImage], StringComparison.OrdinalIgnoreCase) == 0 && img.GoodsId == 0);

                                                    if (foundImage.FirstOrDefault() != null)
                                                    {
                                                        strGoodsImages[iImage] = strCurImportingGoodsCode + "_" + (iImage + 1);
                                                    }
                                                }
                                                break;
                                            case 7:
                                                strGoodsImages[iImage] = arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_8)].ToString();
                                                if (gblnUpdateCurrRow)
                                                {
                                                    var foundImage = gVar.gGoodsImage.Where(img => string.Compare(img.ImageCode, strGoodsImages[iImage], StringComparison.OrdinalIgnoreCase) == 0 && img.GoodsId == 0);

                                                    if (foundImage.FirstOrDefault() != null)
                                                    {
                                                        strGoodsImages[iImage] = strCurImportingGoodsCode + "_" + (iImage + 1);
                                                    }
                                                }
                                                break;
                                            case 8:
                                                strGoodsImages[iImage] = arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsPicture_9)].ToString();
                                                if (gblnUpdateCurrRow)
                                                {
                                                    var foundImage = gVar.gGoodsImage.Where(img => string.Compare(img.ImageCode, strGoodsImages[iImage], StringComparison.OrdinalIgnoreCase) == 0 && img.GoodsId == 0);

                                                    if (foundImage.FirstOrDefault() != null)
                                                    {
                                                        strGoodsImages[iImage] = strCurImportingGoodsCode + "_" + (iImage + 1);
                                                    }
                                                }
                                                break;
                                        }

                                    }
                                }
                            }
                        }
                        // Convert.ToDecimal(string) parses with the current culture. A string that
                        // passed gFun.IsDecimal but fails here throws and ends the import through
                        // the outer catch.
                        var goodsRow = new GoodsExcel()
                        {
                            GoodsCode = arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.GoodsCode)].ToString(),
                            GoodsName = arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.Name)].ToString(),
                            PurchaseCost = Convert.ToDecimal(strPurchasePrice),
                            Qty = Convert.ToDecimal(strActualQty),
                            InventoryLowerLimit = Convert.ToDecimal(strInventoryLowerLimit),
                            InventoryUperLimit = Convert.ToDecimal(strInventoryUperLimit),
                            GoodsImages = strGoodsImages,
                        };

                        // gVar.intFindPriceMethod decides which price column is required. 1 fills
                        // RetailPriceL and 2 fills UnitRetailPriceL. 3 to 6 read custom price 1 to
                        // 4, but all of them store into UnitRetailPriceL. Any other value reads no
                        // price column. An empty required price stops the import; text that is not
                        // a number throws in Convert.ToDecimal and ends the import through the
                        // outer catch.
                        if (gVar.intFindPriceMethod == 1)
                        {
                            if (arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.RetailPriceL)] == null || arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.RetailPriceL)].ToString().Length == 0)
                            {
                                System.Windows.MessageBox.Show(gVar.gclsLoginBLL.strLanguageCodeValue[42]); //Retail price (L) can't be empty! 
                                return null;
                            }
                            else
                            {
                                goodsRow.RetailPriceL = Convert.ToDecimal(arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.RetailPriceL)]);
                            }
                        }
                        else if (gVar.intFindPriceMethod == 2)
                        {
                            if (arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.UnitRetailPriceL)] == null || arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.UnitRetailPriceL)].ToString().Length == 0)
                            {
                                System.Windows.MessageBox.Show(gVar.gclsLoginBLL.strLanguageCodeValue[61]); // Unit Retail price (L) can't be empty!
                                return null;
                            }
                            else
                            {
                                goodsRow.UnitRetailPriceL = Convert.ToDecimal(arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.UnitRetailPriceL)]);
                            }
                        }
                        else if (gVar.intFindPriceMethod == 3)
                        {
                            if (arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.CustomPrice1_Product)] == null || arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.CustomPrice1_Product)].ToString().Length == 0)
                            {
                                System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11866"));// "Custom price 1 - product can't be empty!"
                                return null;
                            }
                            else
                            {
                                goodsRow.UnitRetailPriceL = Convert.ToDecimal(arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.CustomPrice1_Product)]);
                            }
                        }
                        else if (gVar.intFindPriceMethod == 4)
                        {
                            if (arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.CustomPrice2_Product)] == null || arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.CustomPrice2_Product)].ToString().Length == 0)
                            {
                                System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11867")); // Custom price 2 - product can't be empty!
                                return null;
                            }
                            else
                            {
                                goodsRow.UnitRetailPriceL = Convert.ToDecimal(arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.CustomPrice2_Product)]);
                            }
                        }
                        else if (gVar.intFindPriceMethod == 5)
                        {
                            if (arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.CustomPrice3_Product)] == null || arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.CustomPrice3_Product)].ToString().Length == 0)
                            {
                                System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11868"));// Custom price 3 - product can't be empty!
                                return null;
                            }
                            else
                            {
                                goodsRow.UnitRetailPriceL = Convert.ToDecimal(arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.CustomPrice3_Product)]);
                            }
                        }
                        else if (gVar.intFindPriceMethod == 6)
                        {
                            if (arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.CustomPrice4_Product)] == null || arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.CustomPrice4_Product)].ToString().Length == 0)
                            {
                                System.Windows.MessageBox.Show("Custom price 4 - product can't be empty!");
                                return null;
                            }
                            else
                            {
                                goodsRow.UnitRetailPriceL = Convert.ToDecimal(arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.CustomPrice4_Product)]);
                            }
                        }

                        // In ComputingExpress mode the dimensions are read without a prior check.
                        // Convert.ToDecimal(object) turns an empty cell (null) into 0, and
                        // non-numeric text throws.
                        if (gVar.gWorkMode == WorkMode.ComputingExpress)
                        {
                            goodsRow.Width = Convert.ToDecimal(arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.Width)]);
                            goodsRow.Length = Convert.ToDecimal(arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.Length)]);
                            goodsRow.Height = Convert.ToDecimal(arrVals[x, Convert.ToInt32(Global.GoodsImportColIndex.Height)]);
                        }

                        lstGoods.Add(goodsRow);
                        // Progress is (x + 1) / iRows scaled by INDEX_CUSTOM_PRICE1_GOODS_IMPORT.
                        // With x = 9 and iRows = 20, that is half of the constant. iRows counts
                        // the whole used range, including the rows above 5.
                        double iPosition = ((double)(x + 1) / Convert.ToDouble(iRows)) * Convert.ToDouble(INDEX_CUSTOM_PRICE1_GOODS_IMPORT);

                        // Only the first open GoodsImportWindow gets the value, matched by exact
                        // type. With no such window open, nothing is shown and the import carries
                        // on.
                        foreach (System.Windows.Window window in System.Windows.Application.Current.Windows)
                        {
                            if (window.GetType() == typeof(seltalor.Goods.GoodsImportWindow))
                            {
                                (window as seltalor.Goods.GoodsImportWindow).ShowProgressBar(iPosition);
                                break;
                            }
                        }
                    }
                    // Rows that leave through continue above never reach this line. If every data
                    // row is skipped as a duplicate, the flag stays false and the method returns
                    // null instead of an empty collection. An exception on any row returns null
                    // through the catch below.
                    bln1AllRows = true;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(gVar.gclsLoginBLL.strLanguageCodeValue[141] + "\n" + ex.Message);//"Error import Goods. "
                lstGoods = null;
            }
            finally
            {
                if (!bln1AllRows)
                {
                    lstGoods = null;
                }
                if (oUsedRange != null) { Marshal.ReleaseComObject(oUsedRange); oUsedRange = null; }
                if (oSheet != null) { Marshal.ReleaseComObject(oSheet); oSheet = null; }
                if (oWB != null) { oWB.Close(Missing.Value, Missing.Value, Missing.Value); Marshal.ReleaseComObject(oWB); }
                if (oExcel != null) KillProcess(oExcel);
            }
            return lstGoods;
        }
#endif
        /// <summary>
        /// The listed document types return false, and GetPrintTemplateFolderName then picks
        /// "CustomTemplate" for them. Every other id, including InventoryCount and the default -1,
        /// returns true and maps to "FixedTemplate".
        /// </summary>
        public static bool IsFixedTemplate(int msgId)
        {
            bool result = false;
            try
            {
                switch (msgId)
                {
                    case (int)MsgId.Quotation:
                    case (int)MsgId.SalesOrder:
                    case (int)MsgId.Receipt:
                    case (int)MsgId.BillOfSale:
                    case (int)MsgId.SaleReturn:
                    case (int)MsgId.Picking:
                    case (int)MsgId.DeliveryNote:
                    case (int)MsgId.CashSale:
                    case (int)MsgId.PurchaseOrder:
                    case (int)MsgId.WarehouseReceipt:
                    case (int)MsgId.PurchaseReturn:
                    case (int)MsgId.SupplierStatement:
                    case (int)MsgId.Barcode:
                    case (int)MsgId.ReceivePayment:
                    case (int)MsgId.MakePayment:
                    case (int)MsgId.CustomerStatement:
                    case (int)MsgId.InventoryTransfer:
                    case (int)MsgId.EmployeeReturnsGoods:
                    case (int)MsgId.GoodsRequisition:
                        result = false;
                        break;
                    default:
                        result = true;
                        break;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return result;
        }
        /// <summary>
        /// For the local directory the folder follows gVar.gintCurLanguageID alone and msgId is
        /// ignored. For the bundled resources it follows msgId through IsFixedTemplate.
        /// </summary>
        public static string GetPrintTemplateFolderName(bool blnIsForLocalDir, int msgId = -1)
        {
            string strFolderName = null;
            try
            {
                if (blnIsForLocalDir)
                {
                    // IDs 1 and 14 share the Traditional Chinese folder. Any ID not listed, such
                    // as 2, 10 or 13, falls back to English.
                    switch (gVar.gintCurLanguageID)
                    {
                        case 0:
                            strFolderName = "PrintTemplateSimplifiedChinese";
                            break;
                        case 1:
                        case 14:
                            strFolderName = "PrintTemplateTraditionalChinese";
                            break;
                        case 3:
                            strFolderName = "PrintTemplateIndonesian";
                            break;
                        case 4:
                            strFolderName = "PrintTemplateThai";
                            break;
                        case 5:
                            strFolderName = "PrintTemplateVietnamese";
                            break;
                        case 12:
                            strFolderName = "PrintTemplateJapanese";
                            break;
                        case 11:
                            strFolderName = "PrintTemplateRussian";
                            break;
                        case 9:
                            strFolderName = "PrintTemplateGerman";
                            break;
                        case 6:
                            strFolderName = "PrintTemplateFrench";
                            break;
                        case 7:
                            strFolderName = "PrintTemplateSpanish";
                            break;
                        case 8:
                            strFolderName = "PrintTemplatePortuguese";
                            break;
                        default:
                            strFolderName = "PrintTemplateEnglish";
                            break;
                    }
                }
                else if (IsFixedTemplate(msgId))
                {
                    strFolderName = "FixedTemplate";
                }
                else
                {
                    strFolderName = "CustomTemplate";
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            return strFolderName;
        }
        /// <summary>
        /// Returns the template file name for a document type, or null for any type not listed. The
        /// _v2 and _v3 suffixes are part of the file names.
        /// </summary>
        public static string GetPrintTemplateName(int msgId)
        {
            string strPrintTemplateName = null;

            try
            {
                switch (msgId)
                {
                    case (int)MsgId.Quotation:
                        strPrintTemplateName = "quotation_v2.xlsx";
                        break;
                    case (int)MsgId.CashSale:
                        strPrintTemplateName = "invoice.xlsx";
                        break;
                    case (int)MsgId.BillOfSale:
                        strPrintTemplateName = "bill_of_sale.xlsx";
                        break;
                    case (int)MsgId.SaleReturn:
                        strPrintTemplateName = "sales_return.xlsx";
                        break;
                    case (int)MsgId.DeliveryNote:
                        strPrintTemplateName = "delivery_note.xlsx";
                        break;
                    case (int)MsgId.Receipt:
                        strPrintTemplateName = "receipt.xlsx";
                        break;
                    case (int)MsgId.SalesOrder:
                        strPrintTemplateName = "sales_order_v2.xlsx";
                        break;
                    case (int)MsgId.PurchaseOrder:
                        strPrintTemplateName = "purchase_order.xlsx";
                        break;
                    case (int)MsgId.WarehouseReceipt:
                        strPrintTemplateName = "warehouse_receipt.xlsx";
                        break;
                    case (int)MsgId.PurchaseReturn:
                        strPrintTemplateName = "purchase_return.xlsx";
                        break;
                    case (int)MsgId.ReceivePayment:
                        strPrintTemplateName = "receive_payment.xlsx";
                        break;
                    case (int)MsgId.MakePayment:
                        strPrintTemplateName = "make_payment.xlsx";
                        break;
                    case (int)MsgId.CustomerStatement:
                        strPrintTemplateName = "customer_statement_v3.xlsx";
                        break;
                    case (int)MsgId.SupplierStatement:
                        strPrintTemplateName = "supplier_statement_v3.xlsx";
                        break;
                    case (int)MsgId.InventoryTransfer:
                        strPrintTemplateName = "inventory_transfer.xlsx";
                        break;
                    case (int)MsgId.GoodsRequisition:
                        strPrintTemplateName = "goods_requisition.xlsx";
                        break;
                    case (int)MsgId.EmployeeReturnsGoods:
                        strPrintTemplateName = "employee_returns_goods.xlsx";
                        break;
                    case (int)MsgId.InventoryCount:
                        strPrintTemplateName = "inventory_count.xlsx";
                        break;
                    case (int)MsgId.Picking:
                        strPrintTemplateName = "picking.xlsx";
                        break;
                    case (int)MsgId.Barcode:
                        strPrintTemplateName = "barcode.xlsx";
                        break;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return strPrintTemplateName;
        }
        /// <summary>
        /// Returns true only when both Win32 calls return nonzero. ShowWindow's result reports
        /// whether the window was visible before the call, not whether restoring worked. Windows
        /// may also refuse SetForegroundWindow to a process that is not in the foreground.
        /// </summary>
        public static bool BringExcelToFront(Microsoft.Office.Interop.Excel.Application oExcel)
        {
            if (oExcel == null)
            {
                return false;
            }

            // Hwnd is the main window handle as an int; 0 means there is no window to activate.
            IntPtr hWnd = new IntPtr(oExcel.Hwnd);

            if (hWnd == IntPtr.Zero)
            {
                return false;
            }

            bool restored = ShowWindow(hWnd, 9);      // SW_RESTORE
            bool focused = SetForegroundWindow(hWnd);
            return restored && focused;
        }

        /// <summary>
        /// Looks for fullPath among the workbooks of the Excel instance that GetActiveObject
        /// returns. When several instances run, only that one is searched. excelApp is null only
        /// when no instance is running; on the other false returns it still holds the instance.
        /// </summary>
        public static bool TryActivateOpenWorkbook(string fullPath, out Microsoft.Office.Interop.Excel.Application excelApp)
        {
            excelApp = null;

            try
            {
                // GetActiveObject throws COMException when no Excel instance is registered as
                // running, which is the ordinary case of the file not being open.
                excelApp = (Microsoft.Office.Interop.Excel.Application)Marshal.GetActiveObject("Excel.Application");
            }
            catch (COMException)
            {
                excelApp = null;
                return false;
            }

            try
            {
                foreach (object item in excelApp.Workbooks)
                {
                    Microsoft.Office.Interop.Excel.Workbook wb = item as Microsoft.Office.Interop.Excel.Workbook;

                    if (wb == null)
                    {
                        continue;
                    }

                    bool isSameFile = false;

                    try
                    {
                        // fullPath must be absolute and in the same form Excel reports in
                        // FullName. Only case is ignored, so a relative path or another drive
                        // mapping of the same file does not match.
                        isSameFile = string.Equals(wb.FullName, fullPath, StringComparison.InvariantCultureIgnoreCase);
                    }
                    catch (COMException)
                    {
                        // A workbook whose name cannot be read is skipped rather than ending the
                        // search.
                        continue;
                    }

                    if (isSameFile)
                    {
                        try
                        {
                            // The workbook is activated first, and then the instance is made
                            // visible, since an instance running under automation may be hidden.
                            // True is returned once activation succeeds, whatever
                            // BringExcelToFront reports.
                            wb.Activate();
                            excelApp.Visible = true;
                            BringExcelToFront(excelApp);
                            return true;
                        }
                        catch (COMException)
                        {
                            // If the matching workbook cannot be activated, the search ends here
                            // and no other workbook is tried.
                            return false;
                        }
                    }
                }
            }
            catch (COMException)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Opens the user's local copy of a print template, creating it from the bundled resources
        /// on first use. Every call first saves a time-stamped copy in Backup\ before opening.
        /// Returns false when the bundled file is absent or anything throws.
        /// </summary>
        public static bool OpenPrintTemplate(string strTemplateFileName, int msgId)
        {
            bool blnSuccess = false;
            try
            {
                //Directory path
                string strLocalFileDir = sysFun.GetLocalDir();

                // The local folder depends on the UI language, so each language keeps its own
                // edited templates.
                strLocalFileDir = strLocalFileDir + GetPrintTemplateFolderName(true, msgId) + @"\";
                if (!Directory.Exists(strLocalFileDir))
                {
                    Directory.CreateDirectory(strLocalFileDir);
                }


                // The bundled source folder depends only on msgId: FixedTemplate or CustomTemplate
                // under Resources\Template.
                string strServerFileDir = GetPrintTemplateFolderName(false, msgId);
                string strLocalFileDirForBackup;

                strLocalFileDirForBackup = strLocalFileDir + @"Backup\";
                if (!Directory.Exists(strLocalFileDirForBackup))
                {
                    Directory.CreateDirectory(strLocalFileDirForBackup);
                }

                //Set Original Excel file path
                string strOriginalFileFullPath;
                strOriginalFileFullPath = strLocalFileDir + strTemplateFileName;
                // The copy and the translation run only when no local copy exists, so later user
                // edits are never overwritten or translated again.
                if (!File.Exists(strOriginalFileFullPath))
                {
                    string strFromFileFullPath = AppDomain.CurrentDomain.BaseDirectory.ToString() + @"Resources\Template\" + strServerFileDir + @"\" + strTemplateFileName;
                    if (!File.Exists(strFromFileFullPath))
                    {
                        System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30104") + "\n" + strTemplateFileName);
                        return false;
                    }
                    File.Copy(strFromFileFullPath, strOriginalFileFullPath, true);
                    // Translation works on the new local copy, never on the bundled file.
                    ExcelTranslateClass.TranslateCustomTempalte(msgId, strOriginalFileFullPath);
                }

                //Set new print Excel file path and backup old file for user customize template
                string strCurTime = gFun.GetCurTimeStr(true, false);
                string strFileNameForBackupOld;
                string strNewFileFullPathForModify;
                // The name must contain a dot. Otherwise LastIndexOf returns -1, Substring throws,
                // and the method returns false. The backup always ends in .xlsx: invoice.xlsx with
                // time string T becomes invoiceT.xlsx.
                strFileNameForBackupOld = strTemplateFileName.Substring(0, strTemplateFileName.LastIndexOf(".")) + strCurTime + ".xlsx";
                strNewFileFullPathForModify = strLocalFileDir + @"Backup\" + strFileNameForBackupOld;

                // The backup is taken before opening, so it holds the template as it stood before
                // this edit. An equal time string overwrites the earlier backup.
                File.Copy(strOriginalFileFullPath, strNewFileFullPathForModify, true);

                // Set Excel file fro open
                gFun.OpenFile(strOriginalFileFullPath);
                blnSuccess = true;

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            return blnSuccess;
        }
    }
}
