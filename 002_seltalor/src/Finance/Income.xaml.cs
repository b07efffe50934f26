/*
 * Drives a screen for entering, editing or viewing one income voucher made up of category rows.
 * InitAsync records the mode and voucher ID. LoadDataAsync then resets the grid, loads payment
 * modes and income categories, and either starts one blank row or reads the voucher header and its
 * rows. Row edits go through handlers that keep the total box in step with the bound collection,
 * and rows deleted from the grid are held in a second collection. SaveAsync checks the date, the
 * voucher quota and each row, then writes the header and rows in one MySQL transaction that
 * commits only when both writes succeed.
 */
using seltalor.Settings;
using seltalor.Util;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Finance
{
    /// <summary>
    /// Income.xaml 的交互逻辑
    /// </summary>
    public partial class Income : UserControl
    {
        /// <summary>
        /// Operation modes passed to InitAsync: 1 creates a voucher, 2 edits one, and 3 shows one
        /// read-only with the save button hidden.
        /// </summary>
        private const int conAddNew = 1;
        private const int conEdit = 2;
        private const int conViewDetail = 3;
        /// <summary>
        /// Passed to GetNewDocNo as the document type when a new voucher is numbered.
        /// </summary>
        private const int conIncomeVoucherType = 25;
        /// <summary>
        /// Passed to MainWindow.OpenTab by btnQuery_Click to open the other-income query tab.
        /// </summary>
        private const int conViewOtherIncome = 261;

        /// <summary>
        /// Static, so every Income instance shares it; InitAsync writes this and mintOpType
        /// alongside the instance copies, but the rest of this class reads only the instance
        /// fields.
        /// </summary>
        public static string mstrVoucherID = null;
        public static int mintOpType = -1;
        /// <summary>
        /// This instance's own mode and voucher ID, set by InitAsync and used by this screen.
        /// </summary>
        private string mstrCurVoucherID = null;
        private int mintCurOpType = -1;
        /// <summary>
        /// Rows bound to grd; InitCtrls rebinds the grid to this collection, and every total is
        /// recomputed from it.
        /// </summary>
        private ObservableCollection<IncomeExpenseClass> mcol = new ObservableCollection<IncomeExpenseClass>();
        /// <summary>
        /// Rows the user deleted, passed with mcol to Remove and to
        /// SaveMoneyIOForOtherIncomeExpense; cleared by InitCtrls and after a successful edit save.
        /// </summary>
        private ObservableCollection<IncomeExpenseClass> mcolRemove = new ObservableCollection<IncomeExpenseClass>();
        /// <summary>
        /// Set by InitAsync and cleared by UserControl_Loaded.
        /// </summary>
        private bool mblnIsFirstTimeLoading = true;
        public Income()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Writes both the static and the instance copies before loading, because LoadDataAsync
        /// reads only the instance fields. The wait cursor is shown for the whole load and reset in
        /// finally, even when loading throws.
        /// </summary>
        public async Task InitAsync(int intOpType, string strVoucherID = null)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                mintOpType = intOpType;
                mstrVoucherID = strVoucherID;
                mintCurOpType = intOpType;
                mstrCurVoucherID = strVoucherID;
                this.mblnIsFirstTimeLoading = true;
                await this.LoadDataAsync();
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
        /// Order matters here: InitCtrls empties both collections and rebinds the grid before any
        /// row is added, and the payment modes and categories are loaded before rows are filled.
        /// Add mode sets today's date and adds one empty row. Edit and view fill txtVoucherNo,
        /// dateVoucher and mcol, then recalculate the total. Any other mode value leaves the grid
        /// empty.
        /// </summary>
        private async Task LoadDataAsync()
        {
            try
            {
                InitCtrls();
                SetVisible(mintCurOpType);
                sysFun.SetSaveButtonContent(btnSave, mintCurOpType);
                await PaymentModeClass.LoadDataToRes(false);
                await IncomeExpenseClass.LoadIncomeCategoryToApp();
                
                if (mintCurOpType == conAddNew)
                {
                    this.dateVoucher.SelectedDate = DateTime.Now;
                    IncomeExpenseClass.AddNewRow(mcol);
                }
                else if (mintCurOpType == conEdit || mintCurOpType == conViewDetail)
                {
                    await IncomeExpenseClass.LoadDocInfo(mstrCurVoucherID, this.txtVoucherNo, dateVoucher, true);
                    await IncomeExpenseClass.LoadDetail(mcol, mstrCurVoucherID, mintCurOpType, true);
                    IncomeExpenseClass.UpdateTotalAmount(mcol, txtTotalAmount);
                }
                PermissionControl();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The try body is empty; the finally only clears the first-load flag and resets any wait
        /// cursor left from loading.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
            }
            finally
            {
                if (this.mblnIsFirstTimeLoading)
                {
                    this.mblnIsFirstTimeLoading = false;
                }
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Leaves the wheel event unhandled so it keeps routing; scrMain_PreviewMouseWheel passes
        /// wheel events to sysFun.ScrollViewerPreviewMouseWheel.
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
        /// Setting ItemsSource to null first makes the grid rebind even when it already points at
        /// mcol. The currency box shows the primary currency symbol.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                mcol.Clear();
                mcolRemove.Clear();
                this.dateVoucher.SelectedDate = DateTime.Now;
                grd.ItemsSource = null;
                grd.ItemsSource = mcol;
                this.txtCodeAndSymbol.Text = gVar.PrimaryCurrency.CurrencySymbol;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            await SaveAsync();
        }

        /// <summary>
        /// Runs after a successful save in add mode. It leaves one blank row so the next voucher
        /// can be typed at once, and it does not touch the date or mcolRemove.
        /// </summary>
        private void ClearData()
        {
            try
            {
                mcol.Clear();
                IncomeExpenseClass.AddNewRow(mcol);
                this.txtTotalAmount.Text = "";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// A blank box returns early without recalculating; otherwise the total is rebuilt from
        /// every row in mcol.
        /// </summary>
        private void txtAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if ((sender as TextBox).Text.Trim().ToString().Length <= 0)
                    return;

                IncomeExpenseClass.UpdateTotalAmount(mcol, txtTotalAmount);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Remove decides, given the mode and mcolRemove, whether a row was taken out; the total is
        /// refreshed only when it returns true.
        /// </summary>
        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IncomeExpenseClass.Remove(sender, mcol, mcolRemove, mintCurOpType))
            {
                IncomeExpenseClass.UpdateTotalAmount(mcol, txtTotalAmount);
            }
        }

        /// <summary>
        /// The voucher number is assigned on save, so add mode hides the number field and its
        /// label, while edit and view show them.
        /// </summary>
        private void SetVisible(int intOpType)
        {
            if (intOpType == conAddNew)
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

        /// <summary>
        /// View mode uses Hidden, which keeps the button's layout space; every other mode shows it.
        /// </summary>
        private void PermissionControl()
        {
            try
            {
                if (mintCurOpType == conViewDetail)
                {
                    btnSave.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    btnSave.Visibility = System.Windows.Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns true only when both the header write and the row write succeed and the
        /// transaction commits. Checks run in order: a date must be chosen, add mode must pass the
        /// voucher quota check for that date, and each row needs a category, an amount and a
        /// settlement account. Each failed row check shows a message and stops before anything is
        /// written.
        /// </summary>
        private async Task<bool> SaveAsync()
        {
            string strDocNo = "";
            bool success = false;
            try
            {
                if (dateVoucher.SelectedDate == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30026"));
                    return success;
                }
                string strVoucherDate = gFun.FormatDate((DateTime)dateVoucher.SelectedDate);
                if (mintCurOpType == conAddNew)
                {
                    bool isOver = await sysFun.IsOverRestrictedQtyOfVoucher("income", dateVoucher.SelectedDate.Value, true);
                    if (isOver)
                    {
                        return false;
                    }
                }
                

                // An empty mcol passes this loop untouched, so a voucher with no rows still goes
                // on to save.
                for (var i = 0; i < mcol.Count; i++)
                {
                    if (mcol[i].CategoryID == null || mcol[i].CategoryID.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11470"));
                        return false;
                    }
                    if (mcol[i].Amount == null || mcol[i].Amount.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30033"));
                        return success;
                    }
                    if (mcol[i].SettlementAccountID == null || mcol[i].SettlementAccountID.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30024"));
                        return success;
                    }
                }

                // The total is recomputed from the rows before StandardSQLNumber converts it.
                IncomeExpenseClass.UpdateTotalAmount(mcol, txtTotalAmount);
                String strTotalAmount = gFun.StandardSQLNumber(txtTotalAmount.Text);

                // The button stays disabled until finally runs, so it cannot be clicked again
                // while this save is in progress.
                Mouse.OverrideCursor = Cursors.Wait;
                btnSave.IsEnabled = false;

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlTransaction tran = conn.BeginTransaction())
                    {
                        try
                        {
                            // GetNewDocNo is given the transaction, so numbering runs on the same
                            // connection as the writes. An empty number returns false, and the
                            // using block disposes the transaction without committing it.
                            if (mintCurOpType == conAddNew)
                            {
                                strDocNo = await sysFun.GetNewDocNo(tran, gVar.gstrOwnerID, gVar.gUser.UserID, dateVoucher.SelectedDate.Value, conIncomeVoucherType, false);
                                if (strDocNo == null || strDocNo.Length <= 0)
                                {
                                    return false;
                                }
                            }
                            // Any SaveDoc result of zero or more counts as success; a negative
                            // result skips the row write and leads to the rollback below.
                            if (await IncomeExpenseClass.SaveDoc(tran, true, mintCurOpType, strVoucherDate, strDocNo, strTotalAmount, mstrCurVoucherID) >= 0)
                            {
                                string strVoucherID;
                                if (mintCurOpType == conAddNew)
                                {
                                    // The new header's ID is read through the same transaction
                                    // straight after SaveDoc, before the rows are written against
                                    // it.
                                    strVoucherID = await MySqlUtil.GetLastInsertIdAsync(tran);
                                    if (strVoucherID == null || strVoucherID.Length <= 0)
                                    {
                                        MessageBox.Show(gFun.ReadTextFromLanguage("30025"));
                                        return false;
                                    }
                                }
                                else
                                {
                                    strVoucherID = mstrCurVoucherID;
                                }
                                // Writes the rows in mcol and the deletions in mcolRemove against
                                // strVoucherID; only a non-negative result sets success.
                                if (await IncomeExpenseClass.SaveMoneyIOForOtherIncomeExpense(tran, true, mintCurOpType, mcol, mcolRemove, strVoucherID, strVoucherDate) >= 0)
                                {
                                    success = true;
                                }
                            }
                            // When success is false, both writes are rolled back together, so a
                            // failed row save does not leave a header stored on its own.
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
                            // The exception is rethrown after the rollback, and the outer catch
                            // shows its message.
                            await tran.RollbackAsync();
                            throw;
                        }
                    }
                }
                // After the commit, add mode resets the grid for a new voucher, and edit mode
                // clears the pending deletions because they are now stored. Either mode then flags
                // the running-account and other-income query views for refresh.
                if (success)
                {
                    if (mintCurOpType == conAddNew)
                    {
                        ClearData();
                    }
                    else if (mintCurOpType == conEdit)
                    {
                        mcolRemove.Clear();
                    }
                    gVar.NeedRefreshRunningAccount = true;
                    gVar.NeedRefreshOtherIncomeQuery = true;

                    MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs on every exit, including the early returns, so the cursor and the save
                // button are always restored.
                Mouse.OverrideCursor = null;
                btnSave.IsEnabled = true;
            }
            return success;
        }

        /// <summary>
        /// Adds group separators using the amount decimal places when the box loses focus;
        /// txtAmount_GotFocus removes them again so the box holds a plain number while it is
        /// edited.
        /// </summary>
        private void txtAmount_LostFocus(object sender, RoutedEventArgs e)
        {
            gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.AmountDP);
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // The cast requires that this control's host window is a MainWindow.
            MainWindow wd = (MainWindow)Window.GetWindow(this);
            wd.OpenTab(sender, e, conViewOtherIncome, -1, null, null, null, null, null, null);
        }

        private void txtAmount_KeyDown(object sender, KeyEventArgs e)
        {
            // The helper's return value becomes Handled, so it decides whether the key is
            // swallowed, with AmountDP as the decimal places.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.AmountDP, true);
        }

        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IncomeExpenseClass.AddNewRow(mcol);
        }

        private async void imgCategorySettings_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // ShowDialog blocks until the category window closes, and the categories are then
            // reloaded so that changes made there are picked up.
            IncomeCategoryWindow win = new IncomeCategoryWindow();
            win.Owner = Window.GetWindow(this);
            win.ShowDialog();
            await IncomeExpenseClass.LoadIncomeCategoryToApp();
        }

        private void cboCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void txtAmount_GotFocus(object sender, RoutedEventArgs e)
        {
            // Strips the separators added on LostFocus and selects all the text so a new value
            // replaces the old one.
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
            GridClass.SelectAllText(sender, e);
        }
    }
}
