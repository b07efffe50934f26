/*
 * Edits the initial stock rows of one spec of a multi-spec goods item and writes them back into
 * the caller's spec collection. The owner calls InitAsync. It sets column visibility from system
 * settings and user rights, builds the spec text, and copies the spec's saved rows into
 * mlstInitial as new objects bound to the grid. Quantity and unit-cost edits recompute row amounts
 * in place. New rows get increasing SN values, and removed rows are only hidden. Save checks the
 * visible rows, gives the spec the edited row collection, and stores the visible total quantity
 * and average unit cost on the spec before closing.
 */
using seltalor.Util;
using NPOI.SS.Formula.PTG;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// GoodsInitialMultiSpecWindow.xaml 的交互逻辑
    /// </summary>
    public partial class GoodsInitialMultiSpecWindow : Window
    {
        /// <summary>
        /// Positions in grdInitialStock.Columns. They must match the column order of the grid, or
        /// the visibility code below shows or hides the wrong columns.
        /// </summary>
        private const int INDEX_BATCH_NO = 3;
        private const int INDEX_EXPIRATION_DATE = 4;
        private const int INDEX_UNIT_COST = 7;
        private const int INDEX_AMOUNT = 8;
        private const int INDEX_GOODS_LOCATION = 9;
        /// <summary>
        /// Position of the edited spec in mlstSpecSource. Save writes its rows and totals to that
        /// element only.
        /// </summary>
        private int mintIndex;
        private String mstrSmallUnitName;
        /// <summary>
        /// Per-goods batch flag. Batch numbers are shown and required only when it equals 1 and the
        /// system-wide batch setting is also on.
        /// </summary>
        private int mintEnableBatchNo;

        /// <summary>
        /// Replaced in InitAsync by the caller's collection itself, so what Save writes into it is
        /// seen by the owner.
        /// </summary>
        private ObservableCollection<SpecSourceClass> mlstSpecSource = new ObservableCollection<SpecSourceClass>();
        /// <summary>
        /// Rows bound to the grid. Removed rows stay in this list with IsVisible false, so SN
        /// values are never reused while the window is open.
        /// </summary>
        private ObservableCollection<InitialClass> mlstInitial = new ObservableCollection<InitialClass>();
        /// <summary>
        /// First saved row of the spec at index 0, not of the edited spec. NewRow copies its
        /// warehouse and unit cost into the first row of an empty list.
        /// </summary>
        private InitialClass mOldInitData;

        public GoodsInitialMultiSpecWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The fields are set before LoadInitialData because it reads mlstSpecSource. When the spec
        /// has no rows, LoadInitialData calls NewRow, which needs mstrSmallUnitName and
        /// mOldInitData. Any exception, such as an empty colSpecSource or an intIndex outside it,
        /// is shown in a message box and leaves the window partly filled.
        /// </summary>
        public void InitAsync(int intOpType,
                        ObservableCollection<SpecSourceClass> colSpecSource,
                        int intIndex,
                        String strSmallUnitName,
                        String strBrandName,
                        String strGoodsName,
                        String strModel,
                        int intEnableBatchNo)
        {
            String strSpec = null;
            try
            {
                this.mintEnableBatchNo = intEnableBatchNo;
                SetVisibleBatchNo(intEnableBatchNo);
                mlstSpecSource = colSpecSource;
                mintIndex = intIndex;
                this.mstrSmallUnitName = strSmallUnitName;
                InitCtrls();
                Permission();
                if (colSpecSource[0].colInitial.Count > 0)
                {
                    mOldInitData = colSpecSource[0].colInitial[0];
                }

                txtGoodsCode.Text = colSpecSource[intIndex].GoodsCode;
                txtBrand.Text = strBrandName;
                txtGoodsName.Text = strGoodsName;
                txtModel.Text = strModel;
                // Joins the values of the spec slots whose IDs are set, with "/" between them. For
                // example, with slots 1 and 3 set to "A" and "C", the text is "A/C". With no slot
                // set, the text stays null.
                if (colSpecSource[intIndex].SpecID1 != null)
                {
                    strSpec = colSpecSource[intIndex].SpecValue1;
                }
                if (colSpecSource[intIndex].SpecID2 != null)
                {
                    if (strSpec != null)
                    {
                        strSpec += "/";
                    }
                    strSpec = strSpec + colSpecSource[intIndex].SpecValue2;
                }
                if (colSpecSource[intIndex].SpecID3 != null)
                {
                    if (strSpec != null)
                    {
                        strSpec += "/";
                    }
                    strSpec = strSpec + colSpecSource[intIndex].SpecValue3;
                }
                txtSpec.Text = strSpec;
                LoadInitialData(intOpType, intIndex, strSmallUnitName);
                // Only when adding goods does the same-cost box start checked, so a unit cost
                // typed in one row is then applied to all rows. It is set after the rows are
                // loaded.
                if (intOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
                {
                    chkSameCost.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows the primary currency code and shows the goods-location column only when the system
        /// setting for goods locations is on.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                txtCurrencyCode.Text = gVar.PrimaryCurrency.CurrencyCode;
                if (gVar.SysPara.EnabledGoodsLocation)
                {
                    grdInitialStock.Columns[INDEX_GOODS_LOCATION].Visibility = Visibility.Visible;
                }
                else
                {
                    grdInitialStock.Columns[INDEX_GOODS_LOCATION].Visibility = Visibility.Collapsed;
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
        /// Cost and amount columns, and the same-cost box, are visible only to admins or users with
        /// ViewCost equal to 1. Saving is offered to admins and to users who may add or edit goods.
        /// </summary>
        private void Permission()
        {
            try
            {
                if (gVar.gUser.IsAdmin == 1 ||
                                gVar.gUser.ViewCost == 1)
                {
                    grdInitialStock.Columns[INDEX_UNIT_COST].Visibility = Visibility.Visible;
                    grdInitialStock.Columns[INDEX_AMOUNT].Visibility = Visibility.Visible;
                    chkSameCost.Visibility = Visibility.Visible;
                }
                else
                {
                    grdInitialStock.Columns[INDEX_UNIT_COST].Visibility = Visibility.Collapsed;
                    grdInitialStock.Columns[INDEX_AMOUNT].Visibility = Visibility.Collapsed;
                    chkSameCost.Visibility = Visibility.Collapsed;
                }

                if (gVar.gUser.IsAdmin == 1 ||
                            gVar.gUser.GoodsAdd == 1 ||
                            gVar.gUser.GoodsEdit == 1)
                {
                    btnSave.Visibility = Visibility.Visible;
                }
                else
                {
                    btnSave.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs in three steps: validate the visible rows, hand the rows to the spec, then total
        /// them. Hidden rows are skipped by the validation and by the totals.
        /// </summary>
        private void Save(Boolean blnIsFromDelete)
        {
            int i;
            String strQty;
            String strCost;
            decimal dclTotalQty = 0;
            decimal dclTotalCost = 0;
            decimal dclAvgCost = 0;
            String strBatchNo = "";

            try
            {
                // Stops at the first visible row that has no warehouse, or no batch number when
                // batches apply. It shows the row in a message and returns, so the spec is left
                // untouched and the window stays open.
                for (i = 0; i < mlstInitial.Count; i++)
                {
                    if (mlstInitial[i].IsVisible)
                    {
                        if (mlstInitial[i].WarehouseID == null)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30052") + "\n" +
                                            gFun.ReadTextFromLanguage("30089") + mlstInitial[i].SN.ToString());
                            return;
                        }

                        if (gVar.SysPara.EnabledBatchNo && mintEnableBatchNo == 1)
                        {
                            strBatchNo = mlstInitial[i].BatchNo;
                            if (strBatchNo == null || strBatchNo.Length <= 0)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("10691") + "\n" +
                                            gFun.ReadTextFromLanguage("30089") + (i + 1).ToString());
                                return;
                            }
                        }
                    }
                }

                // The spec receives the same row objects, hidden ones included. This keeps
                // IsVisible across a reopen, and the "0" defaults filled in by the loop below also
                // reach the spec's rows.
                mlstSpecSource[mintIndex].colInitial.Clear();
                foreach (InitialClass obj in mlstInitial)
                {
                    mlstSpecSource[mintIndex].colInitial.Add(obj);
                }

                #region "计算总数"
                // Missing quantities and amounts count as zero and are written back as "0". For
                // example, rows with quantity 2 and amount 10, and quantity 3 and amount 20, give
                // a total quantity of 5 and a total cost of 30.
                for (i = 0; i < mlstInitial.Count; i++)
                {
                    if (mlstInitial[i].IsVisible)
                    {
                        if (mlstInitial[i].InitialQty == null)
                        {
                            strQty = "0";
                            mlstInitial[i].InitialQty = strQty;
                        }
                        else
                        {
                            strQty = mlstInitial[i].InitialQty;
                        }

                        dclTotalQty += Decimal.Parse(strQty);
                        if (mlstInitial[i].UnitCost == null)
                        {
                            mlstInitial[i].UnitCost = "0";
                        }

                        if (mlstInitial[i].Amount == null)
                        {
                            strCost = "0";
                            mlstInitial[i].Amount = strCost;
                        }
                        else
                        {
                            strCost = mlstInitial[i].Amount;
                        }

                        dclTotalCost += Decimal.Parse(strCost);
                    }
                }

                // The zero check avoids a division by zero when all visible quantities are zero or
                // there are no visible rows. In the example above, the average is 30 / 5 = 6.
                if (dclTotalQty != 0)
                {
                    dclAvgCost = dclTotalCost / dclTotalQty;
                }
                else
                {
                    dclAvgCost = 0;
                }
                // Total quantity is rounded to the quantity decimal places and the average cost to
                // the price decimal places before both are stored as text on the spec.
                mlstSpecSource[mintIndex].InitialTotalQty = gFun.MyRound(dclTotalQty, gVar.SysPara.QtyDP).ToString();
                mlstSpecSource[mintIndex].AvgUnitCost = gFun.MyRound(dclAvgCost, gVar.SysPara.PriceDP).ToString();
                #endregion

                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Save(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Both columns are collapsed first, then reopened. The expiration-date column can appear
        /// only together with the batch-number column, never on its own.
        /// </summary>
        private void SetVisibleBatchNo(int intEnableBatchNo)
        {
            try
            {
                this.grdInitialStock.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Collapsed;
                this.grdInitialStock.Columns[INDEX_BATCH_NO].Visibility = Visibility.Collapsed;
                if (gVar.SysPara.EnabledBatchNo && intEnableBatchNo == 1)
                {
                    this.grdInitialStock.Columns[INDEX_BATCH_NO].Visibility = Visibility.Visible;
                    if (gVar.SysPara.EnabledExpirationDate)
                    {
                        this.grdInitialStock.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #region "加载初始化数据及页面初始化"

        /// <summary>
        /// Copies each saved row into a new InitialClass, so edits don't touch the spec's rows
        /// until Save hands the edited list over. SN and RowNo are renumbered 1..n in stored order,
        /// hidden rows included. Quantity, cost and amount must be parseable numbers, or the
        /// exception ends loading with a message. Amount is reformatted with thousands separators
        /// at the amount decimal places.
        /// </summary>
        private void LoadInitialData(int intOpType, int intIndex, String strSmallUnitName)
        {
            int i = 0;

            try
            {
                this.mlstInitial.Clear();
                if (this.mlstSpecSource[intIndex].colInitial.Count > 0)
                {
                    for (i = 0; i < this.mlstSpecSource[intIndex].colInitial.Count; i++)
                    {
                        InitialClass mclsInittialClass = new InitialClass();
                        mclsInittialClass.SN = i + 1;
                        mclsInittialClass.RowNo = i + 1;
                        mclsInittialClass.IsVisible = this.mlstSpecSource[intIndex].colInitial[i].IsVisible;
                        mclsInittialClass.RowID = this.mlstSpecSource[intIndex].colInitial[i].RowID;
                        mclsInittialClass.WarehouseID = this.mlstSpecSource[intIndex].colInitial[i].WarehouseID;
                        mclsInittialClass.WarehouseName = this.mlstSpecSource[intIndex].colInitial[i].WarehouseName;
                        mclsInittialClass.UnitName = strSmallUnitName;
                        mclsInittialClass.BatchNo = this.mlstSpecSource[intIndex].colInitial[i].BatchNo;
                        // Expiration dates are carried over only while the system setting for
                        // expiration dates is on. Otherwise the copied row has none.
                        if (gVar.SysPara.EnabledExpirationDate)
                        {
                            mclsInittialClass.ExpirationDate = this.mlstSpecSource[intIndex].colInitial[i].ExpirationDate;
                            mclsInittialClass.DisplayedExpirationDate = this.mlstSpecSource[intIndex].colInitial[i].DisplayedExpirationDate;
                        }

                        mclsInittialClass.InitialQty = gFun.MyRound(Decimal.Parse(this.mlstSpecSource[intIndex].colInitial[i].InitialQty),
                                                    gVar.SysPara.QtyDP).ToString();
                        mclsInittialClass.UnitCost = gFun.MyRound(Decimal.Parse(this.mlstSpecSource[intIndex].colInitial[i].UnitCost),
                                                    gVar.SysPara.PriceDP).ToString();
                        mclsInittialClass.Amount = gFun.Thousands(Decimal.Parse(this.mlstSpecSource[intIndex].colInitial[i].Amount),
                                                        gVar.SysPara.AmountDP);
                        mclsInittialClass.PrimaryCurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                        this.mlstInitial.Add(mclsInittialClass);
                    }
                }
                else
                {
                    // A spec without saved rows starts with one blank row numbered 1, filled from
                    // mOldInitData.
                    this.NewRow(1);
                }

                // Clearing ItemsSource before assigning the same collection again forces the grid
                // to rebind.
                this.grdInitialStock.ItemsSource = null;
                this.grdInitialStock.ItemsSource = this.mlstInitial;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// The text box Tag holds the SN of its row. With the same-cost box checked, every row that
        /// has a quantity, hidden rows included, gets this unit cost and a new amount. For example,
        /// quantity 3 at cost 2.5 gives 7.5, rounded to the amount decimal places. Otherwise only
        /// the matching row's amount is recomputed. Empty text changes nothing, and non-numeric
        /// text ends in the exception message.
        /// </summary>
        private void txtUnitCost_TextChanged(object sender, TextChangedEventArgs e)
        {
            int i = 0;
            try
            {
                Decimal dclUnitCost, dclAmount;
                TextBox thisTxt = sender as TextBox;
                String strUnitCost = thisTxt.Text.Trim().ToString();
                if (strUnitCost.Length <= 0)
                {
                    return;
                }

                dclUnitCost = Decimal.Parse(strUnitCost);
                String strTag = thisTxt.Tag.ToString();

                for (i = 0; i < mlstInitial.Count; i++)
                {
                    if (chkSameCost.IsChecked == true)
                    {
                        if (mlstInitial[i].InitialQty != null)
                        {
                            dclAmount = gFun.MyRound((Decimal.Parse(mlstInitial[i].InitialQty) * dclUnitCost), gVar.SysPara.AmountDP);
                            mlstInitial[i].UnitCost = dclUnitCost.ToString();
                            mlstInitial[i].Amount = gFun.Thousands(dclAmount, gVar.SysPara.AmountDP);
                        }
                    }
                    else
                    {
                        if (Int32.Parse(strTag) == mlstInitial[i].SN)
                        {
                            if (mlstInitial[i].InitialQty == null)
                            {
                                break;
                            }

                            dclAmount = gFun.MyRound((Decimal.Parse(mlstInitial[i].InitialQty) * dclUnitCost), gVar.SysPara.AmountDP);
                            mlstInitial[i].Amount = gFun.Thousands(dclAmount, gVar.SysPara.AmountDP);
                            break;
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
        /// e.Handled takes the result of AllowTextBoxDecimal with the price decimal places, so a
        /// true result suppresses the key.
        /// </summary>
        private void txtUnitCost_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.PriceDP, false);
        }

        private void txtQty_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.QtyDP, false);
        }

        /// <summary>
        /// Recomputes only the row whose SN equals the Tag. Text that is not a decimal returns
        /// quietly instead of throwing. For example, quantity 4 at unit cost 2.5 gives amount 10. A
        /// row with no unit cost yet keeps its amount.
        /// </summary>
        private void txtQty_TextChanged(object sender, TextChangedEventArgs e)
        {
            int i = 0;
            try
            {
                Decimal dclQty;
                Decimal dclPrice;
                Decimal dclAmount;
                TextBox thisTxt = sender as TextBox;
                String strQty = thisTxt.Text.Trim().ToString();
                if (strQty.Length <= 0)
                {
                    return;
                }

                if (!gFun.IsDecimal(strQty))
                {
                    return;
                }

                dclQty = Decimal.Parse(strQty);
                String strTag = thisTxt.Tag.ToString();

                for (i = 0; i < mlstInitial.Count; i++)
                {
                    if (Int32.Parse(strTag) == mlstInitial[i].SN)
                    {
                        if (mlstInitial[i].UnitCost == null)
                        {
                            break;
                        }
                        dclPrice = Decimal.Parse(mlstInitial[i].UnitCost);
                        dclAmount = gFun.MyRound(dclQty * dclPrice, gVar.SysPara.AmountDP);
                        mlstInitial[i].Amount = gFun.Thousands(dclAmount, gVar.SysPara.AmountDP);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Replacing empty text with "0" raises TextChanged again, so the row's amount is
        /// recomputed as zero.
        /// </summary>
        private void txtQty_LostFocus(object sender, RoutedEventArgs e)
        {
            if ((sender as TextBox).Text.Trim().ToString().Length <= 0)
            {
                (sender as TextBox).Text = "0";
            }
        }

        private void btnAllSameUnitCost_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Soft delete: the row only becomes hidden. Save then skips it, and its SN stays taken, so
        /// the next new row still gets a higher SN.
        /// </summary>
        private void Remove(int intSN)
        {
            try
            {
                for (int i = 0; i < mlstInitial.Count; i++)
                {
                    if (mlstInitial[i].SN == intSN)
                    {
                        mlstInitial[i].IsVisible = false;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The image Tag holds the row SN. That SN is shown in the confirmation, and the row is
        /// hidden only when the user answers Yes.
        /// </summary>
        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                String strTag = (sender as Image).Tag.ToString();
                if (strTag == null)
                {
                    return;
                }

                if (MessageBox.Show(gFun.ReadTextFromLanguage("10694") + "\n" +
                    gFun.ReadTextFromLanguage("30089") + strTag, "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Remove(Int32.Parse(strTag));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// A new row takes the unit cost of the last row in the list, even a hidden one. In an
        /// empty list, it takes the warehouse and unit cost from mOldInitData when that exists.
        /// Display numbers are then recomputed.
        /// </summary>
        private void NewRow(int intSN)
        {
            try
            {
                InitialClass mclsReceiveClass = new InitialClass();
                mclsReceiveClass.SN = intSN;
                mclsReceiveClass.IsVisible = true;
                mclsReceiveClass.UnitName = this.mstrSmallUnitName;
                if (mlstInitial.Count <= 0)
                {
                    if(this.mOldInitData != null)
                    {
                        mclsReceiveClass.WarehouseID = this.mOldInitData.WarehouseID;
                        mclsReceiveClass.WarehouseName = this.mOldInitData.WarehouseName;
                        mclsReceiveClass.UnitCost = this.mOldInitData.UnitCost;
                    }
                }
                else
                {
                    mclsReceiveClass.UnitCost = mlstInitial[mlstInitial.Count - 1].UnitCost;
                }
                mclsReceiveClass.PrimaryCurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                mlstInitial.Add(mclsReceiveClass);
                UpdateRowNo();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Numbers only the visible rows, consecutively. For example, rows SN 1, 2 and 3 with SN 2
        /// hidden get RowNo 1 and 2 for SN 1 and SN 3.
        /// </summary>
        private void UpdateRowNo()
        {
            int i;
            int intRowNo = 0;
            try
            {
                for (i = 0; i < mlstInitial.Count; i++)
                {
                    if (mlstInitial[i].IsVisible)
                    {
                        intRowNo++;
                        mlstInitial[i].RowNo = intRowNo;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// The new SN is one more than the last row's SN, counting hidden rows. With SN 1 to 3
        /// present and SN 2 hidden, the new row gets SN 4.
        /// </summary>
        private void imgNewRow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Int32 intSN;
                if (mlstInitial.Count > 0)
                {
                    intSN = mlstInitial[mlstInitial.Count - 1].SN + 1;
                }
                else
                {
                    intSN = 1;
                }
                NewRow(intSN);
                // Scrolls the grid to the appended row, which is always the last item.
                sysFun.DatagridScrollIntoRow(this.grdInitialStock, mlstInitial.Count - 1, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// When Enter is pressed and GS1 DataBar Expanded composite scanning is on, the scanned
        /// text is parsed. On success, the box shows only the batch number, and the expiration date
        /// of the row whose SN is in the Tag is updated from the same parse result.
        /// </summary>
        private void txtBatchNo_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                if(gVar.SysPara.enabledGs1DatabarExpandedComposite)
                {
                    string strText = (sender as TextBox).Text.Trim();
                    if (strText.Length <= 0)
                    {
                        return;
                    }
                    GS1Class mGs1 = sysFun.ParseGS1(strText);
                    if(mGs1!=null)
                    {
                        (sender as TextBox).Text = mGs1.BatchNo;
                        int intSN = int.Parse((sender as TextBox).Tag.ToString());
                        sysFun.UpdateExpirationDate(mlstInitial, intSN, mGs1);
                    }
                }
            }

        }

        /// <summary>
        /// Passes the picker and the rows to sysFun, which updates the displayed expiration date in
        /// mlstInitial.
        /// </summary>
        private void dateExpiration_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            sysFun.UpdateDisplayedExpirationToLstInitial(sender as DatePicker, mlstInitial);
        }
    }
}
