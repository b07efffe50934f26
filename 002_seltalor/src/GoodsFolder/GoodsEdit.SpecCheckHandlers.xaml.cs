/*
 * Manages up to three specification-type slots in the goods editor and the table of specification
 * combination rows built from them. When a spec-type checkbox is checked, handleSpecTypeChecked
 * places that type in a panel slot (spSpec1–spSpec3) with its matching grid column (1–3), loads
 * its options, and records the slot number in mlstSpecType. Unchecking the type collapses its slot
 * and clears that record. Spec checkboxes set IsChecked in mlstSpec, and in edit mode
 * RemoveSpecForEdit reads those flags to drop rows of mlstSpecSource that use an unchecked spec.
 * The remaining helpers search mlstSpecSource for ID triples or goods codes, build the next unused
 * sub goods code, and deep-copy mlstSpecSource into a backup. The panels' Tag values identify
 * which spec type occupies each slot.
 */
using seltalor.Util;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// Interaction logic for GoodsEdit.xaml
    /// </summary>
    public partial class GoodsEdit : UserControl
    {
        ////功能：处理规格类型选择逻辑
        ////变更：
        ////      2023-08-29,修正bug：规格类别1里的规格，在选择规格类别2里选项后，会自动去掉；规格类别2里的规格，在选择规格类别3里选项后，会自动去掉。
        private async Task handleSpecTypeChecked(object sender, int gridColNoForLoadingEdit = 0)
        {
            // Chooses a slot for the checked spec type: a visible slot already tagged with it, the
            // slot named by the caller during edit loading, or the first hidden slot. The slot
            // number is written to mlstSpecType only when a slot was found. A sender that is not a
            // CheckBox leaves chkSpecType null, so the first member access throws and the catch
            // shows the message.
            try
            {
                int intGridColNo = 0;
                CheckBox chkSpecType = sender as CheckBox;

                //注释：最多3个规格(序号从0-2)
                if (GetTotalCheckedSpecType() >= 3)
                {
                    // When GetTotalCheckedSpecType already reports 3 or more, the check is
                    // reversed and no slot or data is changed.
                    MessageBox.Show(gFun.ReadTextFromLanguage("30061"));
                    chkSpecType.IsChecked = false;
                    return;
                }

                // Stays null unless a visible slot's Tag text equals this checkbox's Tag text,
                // which selects the reuse path below.
                StackPanel spScanningToChange = null; //注释：需要更改scanning的stackpanel，即替换当前“编辑中的”stackpanel，而非整体

                grdMSpec.Visibility = Visibility.Visible;
                //注释：简单起见，先加到最前面空着的规格类别。NOTE：随着选项的增加，具体放在第几个类别栏，需要进一步选择后，再做操作！现阶段暂时先存到最前面的空着的规格类别
                //注释：如果有多个空着，那去掉选中时，也不会保留原有的顺序了。例如：第1特，勾选，且第2特为空，那么，会添加到第2特去。
                if (spSpec1.Visibility == Visibility.Visible && spSpec1.Tag != null && string.Compare(spSpec1.Tag.ToString(), chkSpecType.Tag.ToString()) == 0)
                {
                    // This slot already shows this spec type, so its options are not reloaded and
                    // only the column and header are shown again.
                    spScanningToChange = spSpec1; 
                    grdMSpec.Columns[1].Visibility = Visibility.Visible;
                    grdMSpec.Columns[1].Header = txtSpecTitle1.Text;

                    intGridColNo = 1;
                }
                else if (spSpec2.Visibility == Visibility.Visible && spSpec2.Tag != null && string.Compare(spSpec2.Tag.ToString(), chkSpecType.Tag.ToString()) == 0)
                {
                    spScanningToChange = spSpec2;
                    grdMSpec.Columns[2].Visibility = Visibility.Visible;
                    grdMSpec.Columns[2].Header = txtSpecTitle2.Text;

                    intGridColNo = 2;
                }
                else if (spSpec3.Visibility == Visibility.Visible && spSpec3.Tag != null && string.Compare(spSpec3.Tag.ToString(), chkSpecType.Tag.ToString()) == 0)
                {
                    spScanningToChange = spSpec3;
                    grdMSpec.Columns[3].Visibility = Visibility.Visible;
                    grdMSpec.Columns[3].Header = txtSpecTitle3.Text;

                    intGridColNo = 3;
                }

                if (spScanningToChange != null)
                {
                    // The panel is already visible here, so setting it again has no effect on its
                    // loaded options.
                    spScanningToChange.Visibility = Visibility.Visible; //NOTE：需要跟原来的规格有区别，简单起见，就全新加载算了
                }
                else
                {
                    //NOTE：以下都是：当前“未”在编辑中的stackpanel或者“新增/加载”后，需要“重新加载”的stackpanel！

                    if (mblnIsMSpecEditLoading == true)
                    {
                        // While edit data is loading, the caller's column number fixes the slot,
                        // so each type returns to its saved column instead of the first free one.
                        intGridColNo = gridColNoForLoadingEdit;

                        // For example, a value of 2 fills slot 2 even when slot 1 is hidden; any
                        // value other than 1–3 reaches default and returns without updating
                        // mlstSpecType.
                        switch (intGridColNo)
                        {
                            case 1:
                                //注释：加载并显示规格1内容！

                                spSpec1.Visibility = Visibility.Visible;
                                spSpec1.Tag = chkSpecType.Tag;
                                txtSpecTitle1.Text = chkSpecType.Content.ToString();
                                // The add-spec image carries "typeTag-typeName", so a later add
                                // action knows which type and name it belongs to.
                                imgAddSpec1.Tag = chkSpecType.Tag + "-" + chkSpecType.Content.ToString();
                                // Loads this type's spec options into the slot's checkbox group,
                                // and the column header is set only after the load finishes.
                                await LoadSpecFromDB(wpCheckBoxGroup1, chkSpecType.Tag.ToString(), chkSpecType.Content.ToString());

                                grdMSpec.Columns[1].Visibility = Visibility.Visible;
                                grdMSpec.Columns[1].Header = txtSpecTitle1.Text;

                                break;
                            case 2:
                                //注释：加载并显示规格2内容！

                                spSpec2.Visibility = Visibility.Visible;
                                spSpec2.Tag = chkSpecType.Tag;
                                txtSpecTitle2.Text = chkSpecType.Content.ToString();
                                imgAddSpec2.Tag = chkSpecType.Tag + "-" + chkSpecType.Content.ToString();
                                await LoadSpecFromDB(wpCheckBoxGroup2, chkSpecType.Tag.ToString(), chkSpecType.Content.ToString());

                                grdMSpec.Columns[2].Visibility = Visibility.Visible;
                                grdMSpec.Columns[2].Header = txtSpecTitle2.Text;

                                break;
                            case 3:
                                //注释：加载并显示规格3内容！

                                spSpec3.Visibility = Visibility.Visible;
                                spSpec3.Tag = chkSpecType.Tag;
                                txtSpecTitle3.Text = chkSpecType.Content.ToString();
                                imgAddSpec3.Tag = chkSpecType.Tag + "-" + chkSpecType.Content.ToString();
                                await LoadSpecFromDB(wpCheckBoxGroup3, chkSpecType.Tag.ToString(), chkSpecType.Content.ToString());

                                grdMSpec.Columns[3].Visibility = Visibility.Visible;
                                grdMSpec.Columns[3].Header = txtSpecTitle3.Text;

                                break;
                            default:
                                // There is no valid slot number, so nothing is recorded and the
                                // type stays marked as unchecked in the data.
                                return;
                        }
                    }
                    else
                    {
                        // Slots are tried in order 1, 2, 3. With slot 1 visible and slot 2 hidden,
                        // the type goes to slot 2 and intGridColNo becomes 2.
                        if (spSpec1.Visibility != Visibility.Visible)
                        {
                            //注释：加载并显示规格1内容！

                            spSpec1.Visibility = Visibility.Visible; //NOTE：需要跟原来的规格有区别，简单起见，就全新加载算了

                            // Tag is typed as object, so this compares references. If the slot
                            // still holds the same Tag object from an earlier check, the options
                            // already loaded and the header are kept without a reload.
                            if (spSpec1.Tag != chkSpecType.Tag)
                            {
                                spSpec1.Tag = chkSpecType.Tag;
                                txtSpecTitle1.Text = chkSpecType.Content.ToString();
                                imgAddSpec1.Tag = chkSpecType.Tag + "-" + chkSpecType.Content.ToString();
                                await LoadSpecFromDB(wpCheckBoxGroup1, chkSpecType.Tag.ToString(), chkSpecType.Content.ToString());

                                grdMSpec.Columns[1].Header = txtSpecTitle1.Text;
                            }
                            // The column is shown whether or not a reload happened, because an
                            // earlier uncheck collapsed it.
                            grdMSpec.Columns[1].Visibility = Visibility.Visible;

                            intGridColNo = 1;
                        }
                        else if (spSpec2.Visibility != Visibility.Visible)
                        {
                            //注释：加载并显示规格2内容！

                            spSpec2.Visibility = Visibility.Visible; //NOTE：需要跟原来的规格有区别，简单起见，就全新加载算了

                            if (spSpec2.Tag != chkSpecType.Tag)
                            {
                                spSpec2.Tag = chkSpecType.Tag;
                                txtSpecTitle2.Text = chkSpecType.Content.ToString();
                                imgAddSpec2.Tag = chkSpecType.Tag + "-" + chkSpecType.Content.ToString();
                                await LoadSpecFromDB(wpCheckBoxGroup2, chkSpecType.Tag.ToString(), chkSpecType.Content.ToString());

                                grdMSpec.Columns[2].Header = txtSpecTitle2.Text;
                            }
                            grdMSpec.Columns[2].Visibility = Visibility.Visible;

                            intGridColNo = 2;
                        }
                        else if (spSpec3.Visibility != Visibility.Visible)
                        {
                            //注释：加载并显示规格3内容！

                            spSpec3.Visibility = Visibility.Visible; //NOTE：需要跟原来的规格有区别，简单起见，就全新加载算了

                            if (spSpec3.Tag != chkSpecType.Tag)
                            {
                                spSpec3.Tag = chkSpecType.Tag;
                                txtSpecTitle3.Text = chkSpecType.Content.ToString();
                                imgAddSpec3.Tag = chkSpecType.Tag + "-" + chkSpecType.Content.ToString();
                                await LoadSpecFromDB(wpCheckBoxGroup3, chkSpecType.Tag.ToString(), chkSpecType.Content.ToString());

                                grdMSpec.Columns[3].Header = txtSpecTitle3.Text;
                            }
                            grdMSpec.Columns[3].Visibility = Visibility.Visible;

                            intGridColNo = 3;
                        }
                        else
                        {
                            // All three slots are visible, so the type is left out of
                            // mlstSpecType, although the checkbox itself stays checked.
                            return;
                        }
                    }
                }

                // Records the checked state and the chosen column (1–3) against the spec type,
                // which later grid work reads through GridColNo.
                UpdateDataCheckSpecType(chkSpecType.Tag.ToString(), true, intGridColNo);

            }
            catch (Exception ex)
            {
                // Any failure, including one from the awaited database load, ends here as a
                // message box, and the slot may be left partly filled.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// An async void event handler that hands off to the Task-returning method.
        /// mintGridColNoForLoadingEdit matters only when mblnIsMSpecEditLoading is true.
        /// </summary>
        private async void chkSpecType_Checked(object sender, RoutedEventArgs e)
        {
            await handleSpecTypeChecked(sender, mintGridColNoForLoadingEdit);
        }

        //NOTE：用于加载后把数据更新到"规格类型"的选中状态！
        //      参数：intGridColNo，规格类别的序号（1，2，3）。
        private void UpdateDataCheckSpecType(string strSpecTypeID, bool blnIsChecked = true, int intGridColNo = 0)
        {
            // Updates the first entry whose SpecTypeID equals the given ID; an unknown ID changes
            // nothing.
            for (int i = 0; i < mlstSpecType.Count; i++)
            {
                if (mlstSpecType[i].SpecTypeID == strSpecTypeID)
                {
                    mlstSpecType[i].IsChecked = blnIsChecked;
                    if (blnIsChecked == true)
                    {
                        mlstSpecType[i].GridColNo = intGridColNo;
                    }
                    else
                    {
                        // Unchecking resets the column to 0, which no slot uses, so the
                        // intGridColNo argument is ignored in that case.
                        mlstSpecType[i].GridColNo = 0;
                    }
                    break;
                }
            }
        }

        //NOTE：用于加载后把数据更新到"规格"的选中状态！
        private void UpdateDataCheckSpec(string strSpecID, bool blnIsChecked = true)
        {
            // Changes only the first spec whose SpecID matches. RemoveSpecForEdit later uses these
            // IsChecked flags to decide which rows to drop.
            for (int i = 0; i < mlstSpec.Count; i++)
            {
                if (string.Compare(mlstSpec[i].SpecID, strSpecID) == 0)
                {
                    mlstSpec[i].IsChecked = blnIsChecked;
                    break;
                }
            }
        }

        /// <summary>
        /// Reverses a spec-type check: collapses the slot holding that type and clears its column
        /// in the data. The checkbox Tag must parse as an integer, and no catch surrounds this
        /// parse.
        /// </summary>
        private void chkSpecType_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox chkSpecType = sender as CheckBox;

            //注释：如果当前取消的规格属于某个规格类别，则需要取消该规格类别的显示！
            int intTag = int.Parse(chkSpecType.Tag.ToString());

            // The visibility test runs first, so the Tag of a hidden slot, which may be null, is
            // never parsed. Tags are compared as integers, so "03" and "3" match.
            if (spSpec1.Visibility == Visibility.Visible && int.Parse(spSpec1.Tag.ToString()) == intTag)
            {
                // Only visibility changes. The slot keeps its Tag and loaded options, so
                // re-checking the same type can reuse them through the reference test in
                // handleSpecTypeChecked.
                spSpec1.Visibility = Visibility.Collapsed;
                grdMSpec.Columns[1].Visibility = Visibility.Collapsed;
            }
            else if (spSpec2.Visibility == Visibility.Visible && int.Parse(spSpec2.Tag.ToString()) == intTag)
            {
                spSpec2.Visibility = Visibility.Collapsed;
                grdMSpec.Columns[2].Visibility = Visibility.Collapsed;
            }
            else if (spSpec3.Visibility == Visibility.Visible && int.Parse(spSpec3.Tag.ToString()) == intTag)
            {
                spSpec3.Visibility = Visibility.Collapsed;
                grdMSpec.Columns[3].Visibility = Visibility.Collapsed;
            }
            else
            {
                // No visible slot holds this type, such as one rejected by the three-type limit,
                // so the data is left unchanged.
                return;
            }

            // Passing false also resets GridColNo to 0 for this type.
            UpdateDataCheckSpecType(chkSpecType.Tag.ToString(), false);
        }

        /// <summary>
        /// Spec checkbox Tags have the form "typeID-specID". For example, "3-12" gives type "3" and
        /// spec "12", and only the spec part is used. The Tag must contain a '-', or the index 1
        /// access throws.
        /// </summary>
        private void chkSpec_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox chkSpec = sender as CheckBox;
            string[] strSpecID = chkSpec.Tag.ToString().Split('-');
            string strSpecTypeID = strSpecID[0].ToString();
            string strCurSpecID = strSpecID[1].ToString();
            // Marks the spec as chosen in mlstSpec so that RemoveSpecForEdit keeps the rows that
            // use it.
            UpdateDataCheckSpec(strCurSpecID, true);//NOTE：用于加载后把数据更新到"规格"的选中状态！
        }

        /// <summary>
        /// Mirrors chkSpec_Checked with the same Tag format, clearing the flag instead.
        /// </summary>
        private void chkSpec_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox chkSpec = sender as CheckBox;
            string[] strSpecID = chkSpec.Tag.ToString().Split('-');
            string strSpecTypeID = strSpecID[0].ToString();
            string strCurSpecID = strSpecID[1].ToString();
            UpdateDataCheckSpec(strCurSpecID, false); //NOTE：用于加载后把数据更新到"规格"的选中状态！
        }

        /// <summary>
        /// Applies only when mintOpType is 2. It drops every row of mlstSpecSource that uses an
        /// unchecked spec in any of its three ID slots.
        /// </summary>
        private void RemoveSpecForEdit()
        {
            try
            {
                if (mintOpType == 2)
                {
                    int i, j;
                    string strCurSpec1;
                    string strCurSpec2;
                    string strCurSpec3;

                    string strOldSpec1;
                    string strOldSpec2;
                    string strOldSpec3;

                    // Matching rows are collected first and removed in a second pass, so removing
                    // by index never skips a row during the scan.
                    ObservableCollection<SpecSourceClass> lstRemoveItems = new ObservableCollection<SpecSourceClass>();


                    //注释：根据选中的规格，找出mlstSpecSource中保留和去除的部分子规格
                    for (i = 0; i < mlstSpecSource.Count; i++)
                    {
                        strOldSpec1 = mlstSpecSource[i].SpecID1;
                        strOldSpec2 = mlstSpecSource[i].SpecID2;
                        strOldSpec3 = mlstSpecSource[i].SpecID3;

                        for (j = 0; j < mlstSpec.Count; j++)
                        {
                            // Checked specs are skipped, so only an unchecked spec can cause a row
                            // to be removed.
                            if (mlstSpec[j].IsChecked)
                                continue;

                            strCurSpec1 = mlstSpec[j].SpecID;

                            // For example, with rows (Red,S) and (Blue,S) and Blue unchecked, only
                            // the second row is recorded. The break stops a row from being
                            // recorded twice when two unchecked specs both appear in it.
                            if (string.Compare(strOldSpec1, strCurSpec1) == 0 || string.Compare(strOldSpec2, strCurSpec1) == 0 || string.Compare(strOldSpec3, strCurSpec1) == 0)
                            {
                                SpecSourceClass objCurRemoveItem = new SpecSourceClass();
                                objCurRemoveItem.SpecID1 = strOldSpec1;
                                objCurRemoveItem.SpecID2 = strOldSpec2;
                                objCurRemoveItem.SpecID3 = strOldSpec3;
                                lstRemoveItems.Add(objCurRemoveItem);
                                break;
                            }

                        }
                    }


                    //注释：删除需要移除的子规格（和对应库存数据），还剩下保留的子规格）
                    for (i = 0; i < lstRemoveItems.Count; i++)
                    {
                        // Each recorded triple removes one row, the first with the same three IDs,
                        // so two identical rows are both recorded and both removed.
                        strCurSpec1 = lstRemoveItems[i].SpecID1;
                        strCurSpec2 = lstRemoveItems[i].SpecID2;
                        strCurSpec3 = lstRemoveItems[i].SpecID3;

                        for (j = 0; j < mlstSpecSource.Count; j++)
                        {
                            strOldSpec1 = mlstSpecSource[j].SpecID1;
                            strOldSpec2 = mlstSpecSource[j].SpecID2;
                            strOldSpec3 = mlstSpecSource[j].SpecID3;

                            if (string.Compare(strCurSpec1, strOldSpec1) == 0 && string.Compare(strCurSpec2, strOldSpec2) == 0 && string.Compare(strCurSpec3, strOldSpec3) == 0)
                            {
                                // The break is needed because RemoveAt shifts the later rows, and
                                // it limits each recorded triple to one removal.
                                mlstSpecSource.RemoveAt(j);
                                break;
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

        /// <summary>
        /// Returns true when a row of mlstSpecSource has exactly these three spec IDs.
        /// </summary>
        private bool ExistedSpecOnDatagrid(string strNewSpec1, string strNewSpec2, string strNewSpec3)
        {
            bool blnExisted = false;
            try
            {

                for (int k = 0; k < mlstSpecSource.Count; k++)
                {
                    string strCurSpec1 = mlstSpecSource[k].SpecID1;
                    string strCurSpec2 = mlstSpecSource[k].SpecID2;
                    string strCurSpec3 = mlstSpecSource[k].SpecID3;

                    // string.Compare treats two nulls as equal, so an unused third slot (null)
                    // matches a null argument but never a non-null one.
                    if (string.Compare(strCurSpec1, strNewSpec1) == 0 && string.Compare(strCurSpec2, strNewSpec2) == 0 && string.Compare(strCurSpec3, strNewSpec3) == 0)
                    {
                        blnExisted = true;
                        break;
                    }


                }
            }
            catch (Exception ex)
            {
                // On an exception the message is shown and false is returned.
                MessageBox.Show(ex.Message);
            }
            return blnExisted;

        }
        /// <summary>
        /// Returns true when any row of mlstSpecSource already carries this goods code.
        /// GetNewGoodsCodeForEdit uses it to avoid reusing a code.
        /// </summary>
        private bool ExistGoodsCodeForEdit(string strCurGoodsCode)
        {
            int k;
            bool blnExisted = false;
            try
            {


                for (k = 0; k < mlstSpecSource.Count; k++)
                {
                    if (string.Compare(mlstSpecSource[k].GoodsCode, strCurGoodsCode) == 0)
                    {
                        blnExisted = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnExisted;
        }

        //NOTE：保留：因为为了"编辑"时，原有的"子规格"有可能不连续，需要以原有的"子规格"条码为基础来编排"新增"的子规格条码。
        //注释：生成新的商品条码（用于存SpecList；有别于当前活跃的商品条码）
        private async Task<string> GetNewGoodsCodeForEdit(int intTotalSpec)
        {
            // Stays empty if an exception occurs before the first code is built. The caller then
            // receives an empty string after the message box.
            string strNewGoodsCode = "";
            try
            {
                int k,j;

                //注释：根据目前已知的子规格生成新增的子规格序号
                string sourceGoodsCode = null;
                // Stops at the first code containing '-'. If none contains one, sourceGoodsCode
                // ends as the last row's code, and with no rows it stays null.
                for (k = 0; k < mlstSpecSource.Count; k++)
                {
                    sourceGoodsCode = mlstSpecSource[k].GoodsCode;
                    if (sourceGoodsCode != null && sourceGoodsCode.Contains("-"))
                    {
                        break;
                    }
                }
                string prefixGoodsCode;
                // The prefix is whatever gFun.SeparateStr returns for index 0 with separator '-',
                // taken from the existing code.
                if (sourceGoodsCode != null) {
                    prefixGoodsCode = gFun.SeparateStr(sourceGoodsCode, 0, '-');
                } else {
                    // With no rows to copy from, a fresh base code is requested from sysFun.
                    prefixGoodsCode = await sysFun.GetNewGoodsCode();
                }
                // Numbering starts one past the row count, and sysFun.GetFormatStrOfSubGoodsCode
                // sets the number's format according to the total spec count.
                j = mlstSpecSource.Count + 1;
                
                strNewGoodsCode = prefixGoodsCode + "-" + j.ToString(sysFun.GetFormatStrOfSubGoodsCode(intTotalSpec));

                //检查存储起来的"规格"尚未使用的序号开始，否则会因为删除规格中的子规格后，该规格后面的序号会发生变化，再加的情况下，可能会与其他"规格"的序号发生冲突！
                while (ExistGoodsCodeForEdit(strNewGoodsCode))
                {
                    // The search moves forward until the code is unused. For example, with rows
                    // numbered 1, 2 and 4 after a deletion, j starts at 4, which is taken, so 5 is
                    // used.
                    j = j + 1;
                    strNewGoodsCode = prefixGoodsCode + "-" + j.ToString(sysFun.GetFormatStrOfSubGoodsCode(intTotalSpec));
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strNewGoodsCode;
        }

        /// <summary>
        /// Copies mlstSpecSource into mlstSpecSourceForInitialData as independent objects, so later
        /// edits to the live rows do not change the backup. An empty source leaves the previous
        /// backup as it was.
        /// </summary>
        private void BackupInitialDataMultiSpec()
        {
            try
            {
                if (mlstSpecSource.Count > 0)
                {
                    // Empties the old backup collection object before the field is pointed at a
                    // new one, so any other holder of that old collection sees it empty.
                    mlstSpecSourceForInitialData.Clear();

                    //注释：使不同对象保持独立的深度拷贝方法
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    // A JSON round trip with JavaScriptSerializer creates new SpecSourceClass
                    // instances. Only members the serializer can write and read back are carried
                    // over.
                    string strCopy = serializer.Serialize(mlstSpecSource);
                    mlstSpecSourceForInitialData = serializer.Deserialize<ObservableCollection<SpecSourceClass>>(strCopy);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
