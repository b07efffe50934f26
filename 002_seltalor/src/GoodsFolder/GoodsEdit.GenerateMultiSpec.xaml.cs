/*
 * Builds the rows of the multi-spec grid grdMSpec from the spec types ticked in mlstSpecType and
 * the spec values ticked in mlstSpec, with one SpecSourceClass row for every combination of ticked
 * values across one, two or three types. The click handler fills or extends mlstSpecSource, giving
 * each new row goods codes, barcodes and a placeholder picture through SetEmptyPic.
 * InitDataForMSpec then writes unit and currency fields onto every row, and
 * GenerateInitialDataMultiSpec copies initial-stock entries back by matching spec IDs against
 * mlstSpecSourceForInitialData. mintOpType steers the flow: 1 rebuilds the list under one freshly
 * fetched goods code, while 2 keeps the existing rows and appends only combinations that
 * ExistedSpecOnDatagrid does not report. The grid is unbound at the start and rebound to
 * mlstSpecSource only at the end, when txtTotalRec shows the row count.
 */
using seltalor.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace seltalor.GoodsFolder
{
    public partial class GoodsEdit : UserControl
    {
        /// <summary>
        /// Async void handler on the UI thread. The button stays disabled and the wait cursor stays
        /// set across every await. The finally block restores both, whether the method returns
        /// early, throws or completes.
        /// </summary>
        private async void btnGenerateMSpec_Click(object sender, RoutedEventArgs e)
        {
            int intI;
            int intJ;
            int intK;
            // Ends up as the number of combinations to generate: the ticked count for one type, or
            // the product of the ticked counts for two or three types. For example, 3 colours and
            // 4 sizes give 12. The sub-code format is derived from this number.
            int intTotalSpec = 0;
            int intTotalGProp = 0;
            int intTotalSpecType;
            bool blnFound = false;
            string strNewGoodsCode = "";
            // Holds the checked types in mlstSpecType order. Their position (0, 1, 2) sets how the
            // loops below nest, while each type's GridColNo sets which slot of a row it fills.
            List<SpecTypeClass> lstTmpSpecType = new List<SpecTypeClass>();

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                (sender as Button).IsEnabled = false;

                // Cost input is required only when the user may view cost and multi-currency
                // purchasing is on. A missing currency or a blank rate shows a message and returns
                // before the grid is touched, and the finally block re-enables the button.
                if (gVar.gUser.CanViewCost() && gVar.SysPara.EnableMCurrencyPurchase)
                {
                    if (cboCurrency.SelectedValue == null)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11379"));
                        cboCurrency.Focus();
                        return;
                    }
                    if (txtExRate.Text.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11403"));
                        txtExRate.Focus();
                        return;
                    }
                }

                // Detaches the grid from mlstSpecSource while the list is rebuilt. Any return
                // before the rebinding at the end leaves grdMSpec with no ItemsSource.
                grdMSpec.ItemsSource = null;

                // In mode 2, RemoveSpecForEdit runs before the checked types are read and
                // validated. Whatever it changes stays changed even if a check below then stops
                // the method.
                if (mintOpType == 2)
                {
                    RemoveSpecForEdit();
                }

                lstTmpSpecType.Clear();
                for (intI = 0; intI < mlstSpecType.Count; intI++)
                {
                    if (mlstSpecType[intI].IsChecked)
                    {
                        lstTmpSpecType.Add(mlstSpecType[intI]);
                    }
                }

                // Mode 1 fetches one base goods code up front. Every row generated in this run
                // shares it and differs only in the numeric suffix.
                if (mintOpType == 1)
                {
                    strNewGoodsCode = await sysFun.GetNewGoodsCode();
                }

                intTotalSpecType = lstTmpSpecType.Count;

                // When no type is ticked, nothing is generated: a message is shown and the method
                // returns.
                if (intTotalSpecType == 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30062"));
                    return;
                }

                if (intTotalSpecType == 1)// Single Property (Different colour)
                {
                    SpecSourceClass oSpecSource;

                    // Counts only the ticked values of this one type. Zero shows a message naming
                    // the type and stops before the backup, and before mode 1 clears the list.
                    intTotalSpec = GetTotalCheckedSpec(lstTmpSpecType[0].SpecTypeID);
                    if (intTotalSpec == 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30063") + "\n" + lstTmpSpecType[0].SpecTypeName);
                        return;
                    }

                    // Runs before mode 1 clears mlstSpecSource, so the rows from the previous
                    // generation are still in the list when it is called.
                    BackupInitialDataMultiSpec();

                    if (mintOpType == 1)
                    {
                        mlstSpecSource.Clear();
                    }

                    // Walks mlstSpec in its own order and skips unticked values and values of
                    // other types. New rows therefore follow the order of the values in mlstSpec.
                    for (intI = 0; intI < mlstSpec.Count; intI++)
                    {
                        blnFound = false;

                        if (mlstSpec[intI].IsChecked == false)
                        {
                            continue;
                        }

                        if (string.Compare(mlstSpec[intI].SpecTypeID, lstTmpSpecType[0].SpecTypeID) != 0)
                        {
                            continue;
                        }

                        oSpecSource = new SpecSourceClass();
                        // GridColNo picks which of the row's three slots (1, 2 or 3) receives the
                        // type ID, type name, spec ID and value. Any other column number shows
                        // message 30041 and returns, and rows already added stay in
                        // mlstSpecSource.
                        if (lstTmpSpecType[0].GridColNo == 1)
                        {
                            oSpecSource.SpecTypeID1 = mlstSpec[intI].SpecTypeID;
                            oSpecSource.SpecTypeName1 = mlstSpec[intI].SpecTypeName;
                            oSpecSource.SpecID1 = mlstSpec[intI].SpecID;
                            oSpecSource.SpecValue1 = mlstSpec[intI].SpecName;
                        }
                        else if (lstTmpSpecType[0].GridColNo == 2)
                        {
                            oSpecSource.SpecTypeID2 = mlstSpec[intI].SpecTypeID;
                            oSpecSource.SpecTypeName2 = mlstSpec[intI].SpecTypeName;
                            oSpecSource.SpecID2 = mlstSpec[intI].SpecID;
                            oSpecSource.SpecValue2 = mlstSpec[intI].SpecName;
                        }
                        else if (lstTmpSpecType[0].GridColNo == 3)
                        {
                            oSpecSource.SpecTypeID3 = mlstSpec[intI].SpecTypeID;
                            oSpecSource.SpecTypeName3 = mlstSpec[intI].SpecTypeName;
                            oSpecSource.SpecID3 = mlstSpec[intI].SpecID;
                            oSpecSource.SpecValue3 = mlstSpec[intI].SpecName;
                        }
                        else
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30041"));
                            return;
                        }

                        // In mode 2 the three spec IDs are checked against the grid. A combination
                        // already there is flagged but never added, so existing rows keep their
                        // data and only new values are appended.
                        oSpecSource.IsEnabledSalesPrices = true;
                        if (mintOpType == 2)
                        {
                            blnFound = ExistedSpecOnDatagrid(oSpecSource.SpecID1, oSpecSource.SpecID2, oSpecSource.SpecID3);
                            if (blnFound)
                            {
                                oSpecSource.IsEnabledSalesPrices = false;
                            }
                            else
                            {
                                oSpecSource.IsEnabledSalesPrices = true;
                            }
                        }

                        // Only mode 1 rows, and mode 2 rows not yet on the grid, get codes and are
                        // added. With any other mintOpType value this branch adds nothing.
                        if ((mintOpType == 1) ||
                            ((mintOpType == 2) && (!blnFound)))
                        {
                            if (chkAutoGenGoodsCode.IsChecked == true)
                            {
                                if (mintOpType == 1)
                                {
                                    // The suffix is the row's 1-based position in mlstSpecSource,
                                    // formatted with the pattern GetFormatStrOfSubGoodsCode gives
                                    // for intTotalSpec. With base code B and two rows already
                                    // listed, the next row becomes B-3 in that pattern.
                                    oSpecSource.GoodsCode = strNewGoodsCode + "-" + (mlstSpecSource.Count + 1).ToString(sysFun.GetFormatStrOfSubGoodsCode(intTotalSpec));
                                }
                                else if (mintOpType == 2)
                                {
                                    // In mode 2, each new row's code comes from
                                    // GetNewGoodsCodeForEdit, which is given the total combination
                                    // count.
                                    oSpecSource.GoodsCode = await GetNewGoodsCodeForEdit(intTotalSpec);
                                }
                            }

                            // The barcode is requested from the GoodsCode just assigned. With auto
                            // goods code off, it is requested with whatever GoodsCode the new
                            // object already holds.
                            if (chkAutoGenBarcode.IsChecked == true)
                            {
                                oSpecSource.Barcode = await GetBarcodeForMultSpecs(oSpecSource.GoodsCode);
                            }

                            // Index is set to the row's position in mlstSpecSource.
                            // InitDataForMSpec, called below with its defaults, renumbers every
                            // row by position again.
                            oSpecSource.Index = mlstSpecSource.Count;
                            oSpecSource.CanEdit = 1;
                            oSpecSource.IsEnabledLimitPrice = true;
                            oSpecSource.NeedToSavePic = false;
                            // Each new row starts with the shared placeholder picture and with no
                            // large picture.
                            SetEmptyPic(oSpecSource);
                            mlstSpecSource.Add(oSpecSource);
                        }
                    }
                }
                else if (intTotalSpecType == 2)// Two Property (Colour & Size)
                {
                    intTotalSpec = 1;
                    intTotalGProp = 0;
                    // Each checked type needs at least one ticked value. The first count seeds
                    // intTotalSpec and the second multiplies it, so 2 colours and 3 sizes give 6
                    // combinations.
                    for (intI = 0; intI < lstTmpSpecType.Count; intI++)
                    {
                        intTotalGProp = GetTotalCheckedSpec(lstTmpSpecType[intI].SpecTypeID);
                        if (intTotalGProp == 0)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30063") + "\n" + lstTmpSpecType[intI].SpecTypeName);
                            return;
                        }

                        if (intI == 0)
                        {
                            intTotalSpec = intTotalGProp;
                        }
                        else
                        {
                            intTotalSpec *= intTotalGProp;
                        }
                    }

                    BackupInitialDataMultiSpec();

                    if (mintOpType == 1)
                    {
                        mlstSpecSource.Clear();
                    }

                    SpecSourceClass oSpecSource;
                    // The outer loop takes values of the first checked type and the inner loop
                    // values of the second, so rows are grouped by the first type. Colours Red and
                    // Blue with sizes S and M give Red-S, Red-M, Blue-S, Blue-M.
                    for (intI = 0; intI < mlstSpec.Count; intI++)
                    {
                        if (mlstSpec[intI].IsChecked == false)
                        {
                            continue;
                        }

                        if (string.Compare(lstTmpSpecType[0].SpecTypeID, mlstSpec[intI].SpecTypeID) != 0)
                        {
                            continue;
                        }

                        for (intJ = 0; intJ < mlstSpec.Count; intJ++)
                        {
                            if (mlstSpec[intJ].IsChecked == false)
                            {
                                continue;
                            }

                            if (string.Compare(lstTmpSpecType[1].SpecTypeID, mlstSpec[intJ].SpecTypeID) != 0)
                            {
                                continue;
                            }

                            oSpecSource = new SpecSourceClass();
                            if (lstTmpSpecType[0].GridColNo == 1)
                            {
                                oSpecSource.SpecTypeID1 = mlstSpec[intI].SpecTypeID;
                                oSpecSource.SpecTypeName1 = mlstSpec[intI].SpecTypeName;
                                oSpecSource.SpecID1 = mlstSpec[intI].SpecID;
                                oSpecSource.SpecValue1 = mlstSpec[intI].SpecName;
                            }
                            else if (lstTmpSpecType[0].GridColNo == 2)
                            {
                                oSpecSource.SpecTypeID2 = mlstSpec[intI].SpecTypeID;
                                oSpecSource.SpecTypeName2 = mlstSpec[intI].SpecTypeName;
                                oSpecSource.SpecID2 = mlstSpec[intI].SpecID;
                                oSpecSource.SpecValue2 = mlstSpec[intI].SpecName;
                            }
                            else if (lstTmpSpecType[0].GridColNo == 3)
                            {
                                oSpecSource.SpecTypeID3 = mlstSpec[intI].SpecTypeID;
                                oSpecSource.SpecTypeName3 = mlstSpec[intI].SpecTypeName;
                                oSpecSource.SpecID3 = mlstSpec[intI].SpecID;
                                oSpecSource.SpecValue3 = mlstSpec[intI].SpecName;
                            }
                            else
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("30041"));
                                return;
                            }

                            // The second value goes into the slot named by its own type's
                            // GridColNo. A row therefore holds each value in its column regardless
                            // of which type was ticked first.
                            if (lstTmpSpecType[1].GridColNo == 1)
                            {
                                oSpecSource.SpecTypeID1 = mlstSpec[intJ].SpecTypeID;
                                oSpecSource.SpecTypeName1 = mlstSpec[intJ].SpecTypeName;
                                oSpecSource.SpecID1 = mlstSpec[intJ].SpecID;
                                oSpecSource.SpecValue1 = mlstSpec[intJ].SpecName;
                            }
                            else if (lstTmpSpecType[1].GridColNo == 2)
                            {
                                oSpecSource.SpecTypeID2 = mlstSpec[intJ].SpecTypeID;
                                oSpecSource.SpecTypeName2 = mlstSpec[intJ].SpecTypeName;
                                oSpecSource.SpecID2 = mlstSpec[intJ].SpecID;
                                oSpecSource.SpecValue2 = mlstSpec[intJ].SpecName;
                            }
                            else if (lstTmpSpecType[1].GridColNo == 3)
                            {
                                oSpecSource.SpecTypeID3 = mlstSpec[intJ].SpecTypeID;
                                oSpecSource.SpecTypeName3 = mlstSpec[intJ].SpecTypeName;
                                oSpecSource.SpecID3 = mlstSpec[intJ].SpecID;
                                oSpecSource.SpecValue3 = mlstSpec[intJ].SpecName;
                            }
                            else
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("30041"));
                                return;
                            }

                            // Outside mode 2, blnFound is reset to false for every combination, so
                            // a match from an earlier combination never carries over.
                            if (mintOpType == 2)
                            {
                                blnFound = ExistedSpecOnDatagrid(oSpecSource.SpecID1, oSpecSource.SpecID2, oSpecSource.SpecID3);
                            }
                            else
                            {
                                blnFound = false;
                            }

                            if (blnFound)
                            {
                                oSpecSource.IsEnabledSalesPrices = false;
                            }
                            else
                            {
                                oSpecSource.IsEnabledSalesPrices = true;
                            }

                            if ((mintOpType == 1) ||
                                ((mintOpType == 2) && (!blnFound)))
                            {
                                if (chkAutoGenGoodsCode.IsChecked == true)
                                {
                                    if (mintOpType == 1)
                                    {
                                        oSpecSource.GoodsCode = strNewGoodsCode + "-" + (mlstSpecSource.Count + 1).ToString(sysFun.GetFormatStrOfSubGoodsCode(intTotalSpec));
                                    }
                                    else if (mintOpType == 2)
                                    {
                                        oSpecSource.GoodsCode = await GetNewGoodsCodeForEdit(intTotalSpec);

                                        // If GetNewGoodsCodeForEdit yields null or empty, a new
                                        // base code is fetched. The suffix is then the next list
                                        // position, formatted by the pattern for mlstSpec.Count,
                                        // which counts every loaded value, ticked or not.
                                        if ((oSpecSource.GoodsCode == null) || (oSpecSource.GoodsCode.Length <= 0))
                                        {
                                            strNewGoodsCode = await sysFun.GetNewGoodsCode();
                                            oSpecSource.GoodsCode = strNewGoodsCode + "-" + (mlstSpecSource.Count + 1).ToString(sysFun.GetFormatStrOfSubGoodsCode(mlstSpec.Count));
                                        }
                                    }
                                }

                                if (chkAutoGenBarcode.IsChecked == true)
                                {
                                    oSpecSource.Barcode = await GetBarcodeForMultSpecs(oSpecSource.GoodsCode);
                                }

                                oSpecSource.Index = mlstSpecSource.Count;
                                oSpecSource.CanEdit = 1;
                                oSpecSource.IsEnabledLimitPrice = true;
                                SetEmptyPic(oSpecSource);
                                mlstSpecSource.Add(oSpecSource);
                            }
                        }
                    }
                }
                else if (intTotalSpecType == 3)// Three Property (Colour & Size & Material)
                {
                    intTotalSpec = 1;
                    intTotalGProp = 0;
                    // Same validation as in the two-type case, extended to three types. For
                    // example, 2 × 3 × 2 gives 12 combinations.
                    for (intI = 0; intI < lstTmpSpecType.Count; intI++)
                    {
                        intTotalGProp = GetTotalCheckedSpec(lstTmpSpecType[intI].SpecTypeID);
                        if (intTotalGProp == 0)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30063") + "\n" + lstTmpSpecType[intI].SpecTypeName);
                            return;
                        }

                        if (intI == 0)
                        {
                            intTotalSpec = intTotalGProp;
                        }
                        else
                        {
                            intTotalSpec *= intTotalGProp;
                        }
                    }

                    BackupInitialDataMultiSpec();

                    if (mintOpType == 1)
                    {
                        mlstSpecSource.Clear();
                    }

                    SpecSourceClass oSpecSource;
                    for (intI = 0; intI < mlstSpec.Count; intI++)
                    {
                        if (mlstSpec[intI].IsChecked == false)
                        {
                            continue;
                        }

                        if (string.Compare(lstTmpSpecType[0].SpecTypeID, mlstSpec[intI].SpecTypeID) != 0)
                        {
                            continue;
                        }

                        for (intJ = 0; intJ < mlstSpec.Count; intJ++)
                        {
                            if (mlstSpec[intJ].IsChecked == false)
                            {
                                continue;
                            }

                            if (string.Compare(lstTmpSpecType[1].SpecTypeID, mlstSpec[intJ].SpecTypeID) != 0)
                            {
                                continue;
                            }

                            // For each pairing of values from the first two types, every ticked
                            // value of the third type adds one combination. Rows are grouped by
                            // the first type, then by the second.
                            for (intK = 0; intK < mlstSpec.Count; intK++)
                            {
                                if (mlstSpec[intK].IsChecked == false)
                                {
                                    continue;
                                }

                                if (string.Compare(lstTmpSpecType[2].SpecTypeID, mlstSpec[intK].SpecTypeID) != 0)
                                {
                                    continue;
                                }

                                oSpecSource = new SpecSourceClass();
                                if (lstTmpSpecType[0].GridColNo == 1)
                                {
                                    oSpecSource.SpecTypeID1 = mlstSpec[intI].SpecTypeID;
                                    oSpecSource.SpecTypeName1 = mlstSpec[intI].SpecTypeName;
                                    oSpecSource.SpecID1 = mlstSpec[intI].SpecID;
                                    oSpecSource.SpecValue1 = mlstSpec[intI].SpecName;
                                }
                                else if (lstTmpSpecType[0].GridColNo == 2)
                                {
                                    oSpecSource.SpecTypeID2 = mlstSpec[intI].SpecTypeID;
                                    oSpecSource.SpecTypeName2 = mlstSpec[intI].SpecTypeName;
                                    oSpecSource.SpecID2 = mlstSpec[intI].SpecID;
                                    oSpecSource.SpecValue2 = mlstSpec[intI].SpecName;
                                }
                                else if (lstTmpSpecType[0].GridColNo == 3)
                                {
                                    oSpecSource.SpecTypeID3 = mlstSpec[intI].SpecTypeID;
                                    oSpecSource.SpecTypeName3 = mlstSpec[intI].SpecTypeName;
                                    oSpecSource.SpecID3 = mlstSpec[intI].SpecID;
                                    oSpecSource.SpecValue3 = mlstSpec[intI].SpecName;
                                }
                                else
                                {
                                    return;
                                }

                                if (lstTmpSpecType[1].GridColNo == 1)
                                {
                                    oSpecSource.SpecTypeID1 = mlstSpec[intJ].SpecTypeID;
                                    oSpecSource.SpecTypeName1 = mlstSpec[intJ].SpecTypeName;
                                    oSpecSource.SpecID1 = mlstSpec[intJ].SpecID;
                                    oSpecSource.SpecValue1 = mlstSpec[intJ].SpecName;
                                }
                                else if (lstTmpSpecType[1].GridColNo == 2)
                                {
                                    oSpecSource.SpecTypeID2 = mlstSpec[intJ].SpecTypeID;
                                    oSpecSource.SpecTypeName2 = mlstSpec[intJ].SpecTypeName;
                                    oSpecSource.SpecID2 = mlstSpec[intJ].SpecID;
                                    oSpecSource.SpecValue2 = mlstSpec[intJ].SpecName;
                                }
                                else if (lstTmpSpecType[1].GridColNo == 3)
                                {
                                    oSpecSource.SpecTypeID3 = mlstSpec[intJ].SpecTypeID;
                                    oSpecSource.SpecTypeName3 = mlstSpec[intJ].SpecTypeName;
                                    oSpecSource.SpecID3 = mlstSpec[intJ].SpecID;
                                    oSpecSource.SpecValue3 = mlstSpec[intJ].SpecName;
                                }
                                else
                                {
                                    MessageBox.Show(gFun.ReadTextFromLanguage("30041"));
                                    return;
                                }

                                if (lstTmpSpecType[2].GridColNo == 1)
                                {
                                    oSpecSource.SpecTypeID1 = mlstSpec[intK].SpecTypeID;
                                    oSpecSource.SpecTypeName1 = mlstSpec[intK].SpecTypeName;
                                    oSpecSource.SpecID1 = mlstSpec[intK].SpecID;
                                    oSpecSource.SpecValue1 = mlstSpec[intK].SpecName;
                                }
                                else if (lstTmpSpecType[2].GridColNo == 2)
                                {
                                    oSpecSource.SpecTypeID2 = mlstSpec[intK].SpecTypeID;
                                    oSpecSource.SpecTypeName2 = mlstSpec[intK].SpecTypeName;
                                    oSpecSource.SpecID2 = mlstSpec[intK].SpecID;
                                    oSpecSource.SpecValue2 = mlstSpec[intK].SpecName;
                                }
                                else if (lstTmpSpecType[2].GridColNo == 3)
                                {
                                    oSpecSource.SpecTypeID3 = mlstSpec[intK].SpecTypeID;
                                    oSpecSource.SpecTypeName3 = mlstSpec[intK].SpecTypeName;
                                    oSpecSource.SpecID3 = mlstSpec[intK].SpecID;
                                    oSpecSource.SpecValue3 = mlstSpec[intK].SpecName;
                                }
                                else
                                {
                                    MessageBox.Show(gFun.ReadTextFromLanguage("30041"));
                                    return;
                                }

                                // blnFound is reassigned only in mode 2. In other modes it keeps
                                // the false it got at declaration, because nothing else in this
                                // branch sets it.
                                if (mintOpType == 2)
                                {
                                    blnFound = ExistedSpecOnDatagrid(oSpecSource.SpecID1, oSpecSource.SpecID2, oSpecSource.SpecID3);
                                }

                                if (blnFound)
                                {
                                    oSpecSource.IsEnabledSalesPrices = false;
                                }
                                else
                                {
                                    oSpecSource.IsEnabledSalesPrices = true;
                                }

                                if ((mintOpType == 1) ||
                                    ((mintOpType == 2) && (!blnFound)))
                                {
                                    if (chkAutoGenGoodsCode.IsChecked == true)
                                    {
                                        if (mintOpType == 1)
                                        {
                                            oSpecSource.GoodsCode = (strNewGoodsCode) + "-" + (mlstSpecSource.Count + 1).ToString(sysFun.GetFormatStrOfSubGoodsCode(intTotalSpec));
                                        }
                                        else if (mintOpType == 2)
                                        {
                                            oSpecSource.GoodsCode = await GetNewGoodsCodeForEdit(intTotalSpec);
                                        }
                                    }

                                    if (chkAutoGenBarcode.IsChecked == true)
                                    {
                                        oSpecSource.Barcode = await GetBarcodeForMultSpecs(oSpecSource.GoodsCode);
                                    }

                                    oSpecSource.Index = mlstSpecSource.Count;
                                    oSpecSource.CanEdit = 1;
                                    oSpecSource.IsEnabledLimitPrice = true;
                                    SetEmptyPic(oSpecSource);
                                    mlstSpecSource.Add(oSpecSource);
                                }
                            }
                        }
                    }
                }

                // Runs even when no branch above matched. With more than three checked types, the
                // list keeps its current rows and only this refresh and the rebinding happen. With
                // its defaults, it renumbers Index and resets units and currency on every row.
                InitDataForMSpec();

                // Initial-stock data is matched only when there are rows to match it against.
                if (mlstSpecSource.Count > 0)
                {
                    GenerateInitialDataMultiSpec();
                }

                // Rebinding the list after all edits makes the grid show the final rows, and the
                // total box shows their count.
                grdMSpec.ItemsSource = mlstSpecSource;
                txtTotalRec.Text = mlstSpecSource.Count.ToString();
            }
            catch (Exception ex)
            {
                // Any exception, such as a parse failure or a failed await, is shown as a message
                // here. Otherwise it would escape the async void handler, where no caller could
                // catch it.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                (sender as Button).IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        #region Data Init and Helper

        /// <summary>
        /// Writes row-wide settings onto every row of mlstSpecSource. Each flag limits what is
        /// rewritten, so a caller can refresh just the index, unit or currency fields. The controls
        /// are read once before the loop, so every row gets the same values. The large unit name is
        /// taken only when dual units are ticked and stays empty otherwise.
        /// </summary>
        private void InitDataForMSpec(bool blnResetIndex = true, bool blnResetUnit = true, bool blnResetCurrency = true)
        {
            int intEnabledDualUnits = 0;
            int intVisiblePurchasePriceInPrimaryCurrency = 0;
            string strSmallUnitName = string.Empty;
            string strLargeUnitName = string.Empty;
            string strCurrencyCodePurchase = string.Empty;
            string strCurrencySymbolPurchase = string.Empty;
            string strCurrencyCodeAndSymbolPurchase = string.Empty;
            // Starts at 1, so the single-currency and same-currency cases leave prices unchanged.
            decimal dblExRate = 1;

            try
            {
                strSmallUnitName = cboSmallUnit.Text.Trim();
                if (chkEnabledDualUnits.IsChecked == true)
                {
                    intEnabledDualUnits = 1;
                    strLargeUnitName = cboLargeUnit.Text.Trim();
                }
                else
                {
                    intEnabledDualUnits = 0;
                }

                if (blnResetCurrency)
                {
                    if (gVar.SysPara.EnableMCurrencyPurchase && (cboCurrency.SelectedValue != null))
                    {
                        // The selected value is parsed as an int. For the primary currency, no
                        // separate primary-currency price is shown and the rate is 1. Otherwise
                        // that price becomes visible and the rate comes from txtExRate, or 0 when
                        // the box is blank. A non-numeric rate throws, and the catch below shows
                        // it before any row is touched.
                        if (int.Parse(cboCurrency.SelectedValue.ToString()) == gVar.PrimaryCurrency.CurrencyID)
                        {
                            intVisiblePurchasePriceInPrimaryCurrency = 0;
                            dblExRate = 1;
                        }
                        else
                        {
                            intVisiblePurchasePriceInPrimaryCurrency = 1;
                            if (txtExRate.Text.Trim().Length <= 0)
                            {
                                dblExRate = 0;
                            }
                            else
                            {
                                dblExRate = decimal.Parse(txtExRate.Text);
                            }
                        }

                        strCurrencyCodePurchase = mstrCurrencyCodePurchase;
                        strCurrencySymbolPurchase = mstrCurrencySymbolPurchase;
                        strCurrencyCodeAndSymbolPurchase = mstrCurrencyCodeAndSymbolPurchae;
                    }
                    else
                    {
                        // Without multi-currency purchasing, or with no currency chosen, purchase
                        // labels are the primary currency's and the rate is 1.
                        strCurrencyCodePurchase = gVar.PrimaryCurrency.CurrencyCode;
                        strCurrencySymbolPurchase = gVar.PrimaryCurrency.CurrencySymbol;
                        strCurrencyCodeAndSymbolPurchase = gVar.PrimaryCurrency.CurrencyCodeAndSymbol;
                        dblExRate = 1;
                    }
                }

                for (int intI = 0; intI < mlstSpecSource.Count; intI++)
                {
                    // Resetting makes Index equal the list position, so after mode 2 appends rows
                    // the indexes run 0, 1, 2 and so on with no gaps.
                    if (blnResetIndex)
                    {
                        mlstSpecSource[intI].Index = intI;
                    }

                    if (blnResetUnit)
                    {
                        mlstSpecSource[intI].EnabledDualUnits = intEnabledDualUnits;
                        mlstSpecSource[intI].SmallUnitName = strSmallUnitName;
                        mlstSpecSource[intI].LargeUnitName = strLargeUnitName;
                    }

                    if (blnResetCurrency)
                    {
                        mlstSpecSource[intI].PrimaryCurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                        mlstSpecSource[intI].PrimaryCurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                        mlstSpecSource[intI].PrimaryCurrencyCodeAndSymbol = gVar.PrimaryCurrency.CurrencyCodeAndSymbol;
                        mlstSpecSource[intI].VisiblePurchasePriceInPrimaryCurrency = intVisiblePurchasePriceInPrimaryCurrency;
                        mlstSpecSource[intI].CurrencyCodePurchase = strCurrencyCodePurchase;
                        mlstSpecSource[intI].CurrencySymbolPurchase = strCurrencySymbolPurchase;
                        mlstSpecSource[intI].CurrencyCodeAndSymbolPurchase = strCurrencyCodeAndSymbolPurchase;

                        // The primary-currency price is computed only when it is visible, the rate
                        // box is not blank and the row has a purchase price. The string price is
                        // parsed as decimal, multiplied by the rate and formatted by
                        // gFun.Thousands with PriceDP. For example, "10" at rate 7.8 gives 78 in
                        // that format. Rows without a price keep their old value.
                        if ((intVisiblePurchasePriceInPrimaryCurrency == 1) &&
                            (txtExRate.Text.Trim().Length > 0) &&
                            (mlstSpecSource[intI].PurchasePrice != null) &&
                            (mlstSpecSource[intI].PurchasePrice.Length > 0))
                        {
                            mlstSpecSource[intI].PurchasePriceInPrimaryCurrency = gFun.Thousands(decimal.Parse(mlstSpecSource[intI].PurchasePrice) * dblExRate, gVar.SysPara.PriceDP);

                            // The large-unit price is converted the same way, but only when dual
                            // units are ticked and the row has a large-unit price.
                            if ((chkEnabledDualUnits.IsChecked == true) &&
                                (mlstSpecSource[intI].PurchasePriceLU != null) &&
                                (mlstSpecSource[intI].PurchasePriceLU.Length > 0))
                            {
                                mlstSpecSource[intI].PurchasePriceLUInPrimaryCurrency = gFun.Thousands(decimal.Parse(mlstSpecSource[intI].PurchasePriceLU) * dblExRate, gVar.SysPara.PriceDP);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A parse failure stops the loop at the row where it happens, so earlier rows are
                // updated and later rows are not.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Matches each row against mlstSpecSourceForInitialData on all three spec IDs. The first
        /// match's colInitial elements replace the row's own. Rows without a match, or every row
        /// when the saved list is empty, get InitialTotalQty and AvgUnitCost set to "0". Matched
        /// rows keep their current values for those two fields.
        /// </summary>
        private void GenerateInitialDataMultiSpec()
        {
            try
            {
                if (mlstSpecSourceForInitialData.Count > 0)
                {
                    for (int intOut = 0; intOut < mlstSpecSource.Count; intOut++)
                    {
                        int intIn;
                        string strSpecID1 = mlstSpecSource[intOut].SpecID1;
                        string strSpecID2 = mlstSpecSource[intOut].SpecID2;
                        string strSpecID3 = mlstSpecSource[intOut].SpecID3;

                        bool blnFound = false;
                        for (intIn = 0; intIn < mlstSpecSourceForInitialData.Count; intIn++)
                        {
                            bool blnEqual1 = false;
                            bool blnEqual2 = false;
                            bool blnEqual3 = false;

                            // A null ID matches only a null ID, so a row with an unset slot
                            // matches only a saved row whose slot is also null. Equals is never
                            // called on a null ID.
                            if (strSpecID1 == null)
                            {
                                if (mlstSpecSourceForInitialData[intIn].SpecID1 == null)
                                    blnEqual1 = true;
                            }
                            else
                            {
                                if (strSpecID1.Equals(mlstSpecSourceForInitialData[intIn].SpecID1))
                                    blnEqual1 = true;
                            }

                            // The second and third IDs are compared only after the earlier ones
                            // match, so all three flags are true only for a full match.
                            if (blnEqual1)
                            {
                                if (strSpecID2 == null)
                                {
                                    if (mlstSpecSourceForInitialData[intIn].SpecID2 == null)
                                        blnEqual2 = true;
                                }
                                else
                                {
                                    if (strSpecID2.Equals(mlstSpecSourceForInitialData[intIn].SpecID2))
                                        blnEqual2 = true;
                                }

                                if (blnEqual2)
                                {
                                    if (strSpecID3 == null)
                                    {
                                        if (mlstSpecSourceForInitialData[intIn].SpecID3 == null)
                                            blnEqual3 = true;
                                    }
                                    else
                                    {
                                        if (strSpecID3.Equals(mlstSpecSourceForInitialData[intIn].SpecID3))
                                            blnEqual3 = true;
                                    }
                                }
                            }

                            if (blnEqual1 && blnEqual2 && blnEqual3)
                            {
                                blnFound = true;
                                // Clearing first keeps entries from doubling when generation runs
                                // again. The saved elements are added as they are, with no new
                                // InitialClass created, and the break keeps only the first match.
                                mlstSpecSource[intOut].colInitial.Clear();

                                foreach (InitialClass oElements in mlstSpecSourceForInitialData[intIn].colInitial)
                                {
                                    mlstSpecSource[intOut].colInitial.Add(oElements);
                                }
                                break;
                            }
                        }

                        // Rows that have no saved counterpart start from zero quantity and zero
                        // average cost.
                        if (!blnFound)
                        {
                            mlstSpecSource[intOut].InitialTotalQty = "0";
                            mlstSpecSource[intOut].AvgUnitCost = "0";
                        }
                    }
                }
                else
                {
                    for (int intOut = 0; intOut < mlstSpecSource.Count; intOut++)
                    {
                        mlstSpecSource[intOut].InitialTotalQty = "0";
                        mlstSpecSource[intOut].AvgUnitCost = "0";
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The AddPic.png resource is loaded from the application pack only on the first call,
        /// converted to a System.Drawing bitmap and then to bytes, and cached in mbytesAddPic.
        /// Later calls reuse that array, so every row set here shares one byte array. A load or
        /// conversion failure shows a message and leaves the row's picture fields unchanged.
        /// </summary>
        private void SetEmptyPic(SpecSourceClass oSpecSource)
        {
            Uri oUri = null;
            BitmapImage oBitmapImage = null;

            try
            {
                if (mbytesAddPic == null)
                {
                    oUri = new Uri("pack://application:,,,/Resources/Image/AddPic.png", UriKind.RelativeOrAbsolute);
                    oBitmapImage = new BitmapImage(oUri);

                    System.Drawing.Bitmap objTempBitmap = gFun.BitmapImageToBitmap(oBitmapImage);
                    mbytesAddPic = gFun.BitmapToByteArray(objTempBitmap);
                }

                oSpecSource.bytesPicSmall = mbytesAddPic;
                oSpecSource.bytesPicBig = null;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (oUri != null)
                {
                    oUri = null;
                }
                if (oBitmapImage != null)
                {
                    oBitmapImage = null;
                }
            }
        }

        /// <summary>
        /// Counts the ticked types in mlstSpecType. It uses the same test the click handler uses to
        /// build lstTmpSpecType, so it gives that list's Count.
        /// </summary>
        private int GetTotalCheckedSpecType()
        {
            int intI;
            int intCount = 0;

            for (intI = 0; intI < mlstSpecType.Count; intI++)
            {
                if (mlstSpecType[intI].IsChecked)
                {
                    intCount++;
                }
            }

            return intCount;
        }

        /// <summary>
        /// Counts the ticked values of one type, matching on string.Compare with its default
        /// culture-sensitive, case-sensitive rules. A null type ID matches values whose type ID is
        /// null. A result of zero means the type is checked with no ticked value, which the click
        /// handler rejects.
        /// </summary>
        private int GetTotalCheckedSpec(string strSpecTypeID)
        {
            int intI;
            int intCount = 0;

            for (intI = 0; intI < mlstSpec.Count; intI++)
            {
                if ((string.Compare(mlstSpec[intI].SpecTypeID, strSpecTypeID) == 0) && (mlstSpec[intI].IsChecked))
                {
                    intCount++;
                }
            }

            return intCount;
        }

        #endregion

        #region Event

        private void grdMSpec_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            try
            {
                // Row headers show 1-based numbers, so the row with index 0 gets 1. The number is
                // set from the row's current index each time its container loads.
                e.Row.Header = e.Row.GetIndex() + 1;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtPurchasePriceMSpec_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        #endregion
    }
}
