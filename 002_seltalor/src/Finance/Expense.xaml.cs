/*
 * A WPF control for entering, editing or viewing an expense voucher, made of a header (date and
 * voucher number) and a grid of detail rows bound to mcol. InitAsync records the operation type
 * and voucher ID, and LoadDataAsync then resets the grid, loads payment modes and categories, sets
 * visibility and either starts one blank row or loads the stored header and details. Amount edits
 * and row additions or removals feed IncomeExpenseClass.UpdateTotalAmount, and removed rows may be
 * kept in mcolRemove for the save. Save checks each row, then writes the header and money records
 * inside one MySQL transaction, committing when both steps report success and rolling back
 * otherwise.
 */
using seltalor.Util;
using MaterialDesignThemes.Wpf;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Finance
{
    /// <summary>
    /// Expense.xaml 的交互逻辑
    /// </summary>
    public partial class Expense : UserControl
    {   /// <summary>
        /// 单证 ID
        /// </summary>
        public static string mstrVoucherID = null;

        /// <summary>
        /// 单证明细集
        /// </summary>
        private ObservableCollection<IncomeExpenseClass> mcol = new ObservableCollection<IncomeExpenseClass>();

        /// <summary>
        /// 用当删除行时存储它们
        /// </summary>
        private ObservableCollection<IncomeExpenseClass> mcolRemove = new ObservableCollection<IncomeExpenseClass>();

        /// <summary>
        /// 本人操作类型：-1:无  1:新单 2:修改 3:查阅
        /// </summary>
        public static int mintOpType = -1;
        /// <summary>
        /// Per-instance copies of the operation type and voucher ID; the loading and saving code
        /// below reads these rather than the static fields, so another instance changing the
        /// statics does not change this one's mode.
        /// </summary>
        private string mstrCurVoucherID = null;
        private int mintCurOpType = -1;

        /// <summary>
        /// 本窗口 是否 第一次 被加载
        /// </summary>
        private bool mblnIsFirstTimeLoading = true;

        /// <summary>
        /// Only builds the XAML; the grid is not bound to mcol until InitCtrls runs inside
        /// LoadDataAsync, so InitAsync must be called before the control is used.
        /// </summary>
        public Expense()
        {
            InitializeComponent();
        }

        /// <summary>
        /// intOpType follows the values in the field comment above (1 new, 2 edit, 3 view), and
        /// strVoucherID may stay null for a new voucher; any error is shown in a message box and
        /// the wait cursor is cleared in finally.
        /// </summary>
        public async Task InitAsync(int intOpType, string strVoucherID = null)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                // LoadDataAsync reads these fields, so they are set before it is called.
                mintOpType = intOpType;
                mstrVoucherID = strVoucherID;
                mintCurOpType = intOpType;
                mstrCurVoucherID = strVoucherID;
                // Resets the flag so the next Loaded event is treated as a first load again.
                mblnIsFirstTimeLoading = true;

                await LoadDataAsync();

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
        /// The order matters: InitCtrls empties and rebinds the grid first, reference data is
        /// loaded before rows that use it, and visibility and the Save button text are set from
        /// mintCurOpType before any data is filled in.
        /// </summary>
        public async Task LoadDataAsync()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {

                InitCtrls();

                //加载 PaymentMode(付款方式简述) 到内存 
                await PaymentModeClass.LoadDataToRes(false);

                //加载 IncomeExpenseCategory(Expense分类) 到内存 
                await IncomeExpenseClass.LoadCategoryToApp(false);

                SetVisible(mintCurOpType);
                Permission();

                sysFun.SetSaveButtonContent(this.btnSave, mintCurOpType);


                // New vouchers get one blank row; edit and view load the header into txtVoucherNo
                // and dateVoucher, then the rows, then recompute the total. Any other type, such
                // as -1, leaves the grid empty.
                if (mintCurOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
                {
                    dateVoucher.SelectedDate = DateTime.Now;
                    IncomeExpenseClass.AddNewRow(mcol);
                }
                else if (mintCurOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT || mintCurOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY)
                {
                    await IncomeExpenseClass.LoadDocInfo(mstrCurVoucherID, txtVoucherNo, dateVoucher, false);
                    await IncomeExpenseClass.LoadDetail(mcol, mstrCurVoucherID, mintCurOpType, false);

                    IncomeExpenseClass.UpdateTotalAmount(mcol, txtTotalAmount);
                }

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
        /// Only clears the first-load flag and the wait cursor; the try block does no work.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {


            }

            finally
            {
                if (mblnIsFirstTimeLoading)
                {

                    mblnIsFirstTimeLoading = false;
                }

                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Leaves the wheel event unhandled so it keeps routing to the scroll viewer handler below.
        /// </summary>
        private void grd_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = false;
        }

        private void scrMain_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            sysFun.ScrollViewerPreviewMouseWheel(sender, e);
        }

        /// <summary>
        /// Setting ItemsSource to null before assigning mcol forces the grid to rebind even if it
        /// was already bound to the same collection.
        /// </summary>
        private void InitCtrls()
        {
            try
            {

                mcol.Clear();


                dateVoucher.SelectedDate = DateTime.Now;
                grd.ItemsSource = null;
                grd.ItemsSource = this.mcol;

                // Shows the primary currency symbol beside the total.
                txtCodeAndSymbol.Text = gVar.PrimaryCurrency.CurrencySymbol;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {

            await Save();
        }


        /// <summary>
        /// Used after a new voucher is saved: one empty row is left for the next entry and the
        /// total box is blanked, while the selected date stays as it was.
        /// </summary>
        private void ClearData()
        {
            try
            {
                this.mcol.Clear();

                IncomeExpenseClass.AddNewRow(mcol);


                txtTotalAmount.Text = "";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {

                TextBox t = sender as TextBox;

                // Empty or whitespace-only text returns before recomputing, so the total keeps its
                // previous value until a non-empty amount is typed.
                if (t.Text.Trim().Length <= 0)
                {
                    return;
                }

                IncomeExpenseClass.UpdateTotalAmount(mcol, txtTotalAmount);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Remove decides whether a row was actually taken out (with the operation type passed
            // along); the total is recomputed only when it reports true.
            if (IncomeExpenseClass.Remove(sender, mcol, mcolRemove, mintCurOpType))
            {
                IncomeExpenseClass.UpdateTotalAmount(mcol, txtTotalAmount);
            }
        }


        private void SetVisible(int intOpType)
        {
            // The voucher number is collapsed for new vouchers because it is assigned during Save
            // by GetNewDocNo.
            if ((int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD == intOpType)
            {
                this.txtVoucherNo.Visibility = Visibility.Collapsed;
                this.txtVoucherNoTitle.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.txtVoucherNo.Visibility = Visibility.Visible;
                this.txtVoucherNoTitle.Visibility = Visibility.Visible;
            }


        }


        private void Permission()
        {
            try
            {
                if ((int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY == mintCurOpType)
                {
                    // Hidden, unlike Collapsed, keeps the button's layout space so the form does
                    // not shift in view mode.
                    this.btnSave.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.btnSave.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }


        /// <summary>
        /// Returns true when the header and money records were written; a failed check or step
        /// shows a message and returns false.
        /// </summary>
        private async Task<bool> Save()
        {


            string strDocNo = "";
            bool success = false;

            try
            {

                if (this.dateVoucher.SelectedDate == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30026"));
                    return success;
                }

                string strVoucherDate = gFun.FormatDate(this.dateVoucher.SelectedDate.Value);


                // For new vouchers only, IsOverRestrictedQtyOfVoucher is consulted for the chosen
                // date, and a true result stops the save.
                if ((int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD == mintCurOpType)
                {
                    if (await sysFun.IsOverRestrictedQtyOfVoucher("expense", (DateTime)dateVoucher.SelectedDate, true))
                    {
                        return false;
                    }

                }

                //==========================检验
                for (int i = 0; i < mcol.Count; i++)
                {
                    // Every row needs a category, a non-empty amount string and a settlement
                    // account; the first row that lacks one stops the save with its message.
                    if (null == mcol[i].CategoryID || mcol[i].CategoryID.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11469"));
                        return false;
                    }

                    if (null == mcol[i].CategoryID || mcol[i].CategoryID.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11469"));
                        return false;
                    }

                    if (null == mcol[i].Amount || mcol[i].Amount.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30029"));
                        return false;
                    }

                    if (null == mcol[i].SettlementAccountID || mcol[i].SettlementAccountID.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30024"));
                        return success;
                    }
                }


                // The total is recomputed from the rows before being formatted for SQL, so the
                // saved total matches the grid even when a TextChanged update was skipped for an
                // emptied amount.
                IncomeExpenseClass.UpdateTotalAmount(mcol, txtTotalAmount);
                string strTotalAmount = gFun.StandardSQLNumber(txtTotalAmount.Text);


                //=========保存===============

                Mouse.OverrideCursor = Cursors.Wait;
                // Disabling Save blocks a second click while this save runs; finally enables it
                // again.
                this.btnSave.IsEnabled = false;




                // The connection and transaction are disposed at the end of these using blocks,
                // after commit or rollback.
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                #region 事务
                using (MySqlTransaction tran = conn.BeginTransaction())
                {
                    try
                    {

                        IncomeExpenseClass.UpdateTotalAmount(mcol, txtTotalAmount);

                        bool blnDocNoOk = true;
                        if ((int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD == mintCurOpType)
                        {
                            // The new document number is taken inside the same transaction; a null
                            // or empty result skips both saves and leads to rollback.
                            strDocNo = await sysFun.GetNewDocNo(tran, gVar.gstrOwnerID, gVar.gUser.UserID, (DateTime)dateVoucher.SelectedDate, (int)gVar.VoucherType.Expense);
                            if (null == strDocNo || strDocNo.Length <= 0)
                            {
                                blnDocNoOk = false;
                            }
                        }

                        // SaveDoc counts as successful when it returns 0 or more; for edits
                        // strDocNo stays empty and mstrCurVoucherID identifies the header.
                        if (blnDocNoOk && await IncomeExpenseClass.SaveDoc(tran, false, mintCurOpType, strVoucherDate, strDocNo, strTotalAmount, mstrCurVoucherID) >= 0)
                        {
                            //保存在 帐户收支 和 帐户余额里
                            #region
                            string strInputMoneyIOIDExpense = null;
                            bool blnIDOk = true;
                            if ((int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD == mintCurOpType)
                            {
                                // Reads the ID generated by the header insert SaveDoc just made on
                                // this transaction, so no other insert may run between the two
                                // calls.
                                strInputMoneyIOIDExpense = await MySqlUtil.GetLastInsertIdAsync(tran);
                                if (null == strInputMoneyIOIDExpense || strInputMoneyIOIDExpense.Length <= 0)
                                {
                                    MessageBox.Show(gFun.ReadTextFromLanguage("30025"));
                                    blnIDOk = false;
                                }
                            }
                            else
                            {
                                strInputMoneyIOIDExpense = mstrCurVoucherID;
                            }


                            // Writes the detail money records under the header ID, passing both
                            // the current rows and the removed ones.
                            if (blnIDOk && await IncomeExpenseClass.SaveMoneyIOForOtherIncomeExpense(tran, false, mintCurOpType, mcol, mcolRemove, strInputMoneyIOIDExpense, strVoucherDate) >= 0)
                            {
                                success = true;
                            }
                            #endregion
                        }

                        // Commit happens when both steps succeeded; any other outcome rolls back,
                        // and an exception rolls back and is rethrown to the outer catch, which
                        // shows its message.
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
                        await tran.RollbackAsync();
                        throw;
                    }
                }
                #endregion



                if (success)
                {

                    // After a new save the form is cleared for the next voucher; after an edit the
                    // removed-row list is emptied so those rows are not passed to the next save
                    // again.
                    if ((int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD == mintCurOpType)
                    {
                        ClearData();
                    }
                    else if ((int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT == mintCurOpType)
                    {
                        mcolRemove.Clear();


                    }


                    // Sets global flags that other views can read to know their data changed.
                    gVar.NeedRefreshRunningAccount = true;
                    gVar.NeedRefreshOtherExpenseQuery = true;

                    MessageBox.Show(gFun.ReadTextFromLanguage("30014"));

                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);

            }
            finally
            {
                Mouse.OverrideCursor = null;
                this.btnSave.IsEnabled = true;

            }

            return success;
        }

        /// <summary>
        /// Group separators are removed so the raw number is edited, then all text is selected;
        /// LostFocus puts them back using AmountDP decimal places.
        /// </summary>
        private void txtAmount_GotFocus(object sender, RoutedEventArgs e)
        {
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);

            GridClass.SelectAllText(sender, e);
        }

        private void txtAmount_LostFocus(object sender, RoutedEventArgs e)
        {
            gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.AmountDP);
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {

            // The cast assumes the hosting window is MainWindow and throws otherwise.
            MainWindow mainWin = (MainWindow)Window.GetWindow(this);
            mainWin.OpenTab(sender, e, (int)MsgId.ExpenseList, -1);
        }

        private void txtAmount_KeyDown(object sender, KeyEventArgs e)
        {
            // The result of AllowTextBoxDecimal becomes Handled, so a true result stops the key
            // from reaching the box.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.AmountDP);
        }

        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Adds a blank row; the total stays the same until an amount is typed in it.
            IncomeExpenseClass.AddNewRow(mcol);
        }
    }
}
