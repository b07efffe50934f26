/*
 * Marks stock movement rows for cost recalculation and then recomputes costs, optionally limited
 * to vouchers from a start date and to a goods category with its subcategories. The user picks the
 * category in a modal GoodsCategoryWindow, whose result is read back from gVar into the category
 * fields. The recalculation builds a parameterized WHERE clause and runs an UPDATE that sets the
 * stock_io recalculation flags. Only if that update touched rows does it call
 * CostClass.CaculateAllCost with this window, then set the progress bar to 100 and show a message.
 * The checkbox handlers show or hide the date picker and category panel, but only after
 * Window_Loaded has run.
 */
using seltalor.GoodsFolder;
using seltalor.Util;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace seltalor.Settings
{
    /// <summary>
    /// Interaction logic for RecalculateCostWindow.xaml
    /// </summary>
    public partial class RecalculateCostWindow : Window
    {
        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, object value);

        /// <summary>
        /// A level of -1 and a null id mean no category has been chosen; the category filter needs
        /// a non-null id and a level above 0.
        /// </summary>
        private int mintCurCategoryLevel = -1;
        /// <summary>
        /// Stays true until Window_Loaded, so checkbox events raised while the window is being
        /// built do not change visibility.
        /// </summary>
        private bool mblnIsFirstTimeLoading = true;
        private string mstrCurCategoryID = null;
        private string mstrCurCategoryName = null;
        
        private UpdateProgressBarDelegate mDelegateProgressBar = null;
        public RecalculateCostWindow()
        {
            try
            {
                InitializeComponent();
                InitCtrls();
                SetProgressBarVisible(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void InitCtrls()
        {
            try
            {
                // Both checkboxes start cleared and their controls start hidden, so they agree
                // from the start; the start date defaults to one year before now.
                mDelegateProgressBar = new UpdateProgressBarDelegate(progressBar.SetValue);
                this.chkSpecifyDate.IsChecked = false;
                this.dateStart.SelectedDate = DateTime.Now.AddYears(-1);
                this.dateStart.Visibility = Visibility.Hidden;
                this.spCateogry.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void btnRecalculateCost_Click(object sender, RoutedEventArgs e)
        {
            string strWhere = "";
            List<MySqlParameter> listParams = new List<MySqlParameter>();
            try
            {
                // Declining the confirmation returns before any state changes.
                if (MessageBox.Show(gFun.ReadTextFromLanguage("11496"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    return;
                }
                Mouse.OverrideCursor = Cursors.Wait;
                (sender as Button).IsEnabled = false;
                ShowProgressBar(0);
                SetProgressBarVisible(true);
                // Each parameter added to listParams is referenced by name in strWhere or the
                // UPDATE text, so the two must stay in step.
                listParams.Add(new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                if (this.chkSpecifyDate.IsChecked == true)
                {
                    strWhere += " and stock_io.voucher_date>=@voucher_date";
                    // With the date box checked, strWhere becomes " and
                    // stock_io.voucher_date>=@voucher_date" and a second parameter is added.
                    // SelectedDate.Value throws if the picker was cleared; the catch then shows
                    // the message.
                    listParams.Add(new MySqlParameter("@voucher_date", gFun.FormatDateTime(this.dateStart.SelectedDate.Value, false, false)));
                }

                if (this.chkSpecifyCateogry.IsChecked == true)
                {
                    if (mstrCurCategoryID != null && mintCurCategoryLevel > 0)
                    {
                        // The returned text is appended straight after "in", so it must be a
                        // complete list. An empty result drops the category filter, and every
                        // category is included.
                        string strChildCategories = await GoodsClass.GetAllCategoryID(mstrCurCategoryID, mintCurCategoryLevel);
                        if (strChildCategories.Length > 0)
                        {
                            strWhere += " and goods.category_id in " + strChildCategories;
                        }
                    }
                }
                // Zero affected rows means nothing matched the filters, so the method returns
                // without recalculating or reporting, and the progress bar stays visible at 0.
                if (await MySqlUtil.ExecuteNonQueryAsync("update stock_io   " +
                       " inner join goods on goods.goods_id=stock_io.goods_id " +
                       " set stock_io.need_update_purchase_avg_cost=1,stock_io.need_update_cost_after_now=1,stock_io.is_new=1 " +
                       " where stock_io.owner_id=@owner_id" + strWhere, null, null, listParams.ToArray()) <= 0)
                {
                    return;
                }

                // A false result also ends the method without a message, leaving the progress bar
                // at its last value.
                if (!await CostClass.CaculateAllCost(401, null, false, null, this, null))
                {
                    return;
                }
                ShowProgressBar(100);
                MessageBox.Show(gFun.ReadTextFromLanguage("11497"));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs on every exit path, including the early returns, so the cursor and button
                // are restored.
                Mouse.OverrideCursor = null;
                (sender as Button).IsEnabled = true;
            }
        }


        public void ShowProgressBar(double dblProgress)
        {
            // Sets the bar's value synchronously on the UI thread at Background priority. It is
            // public, and this window is passed to CostClass.CaculateAllCost.
            this.Dispatcher.Invoke(mDelegateProgressBar, System.Windows.Threading.DispatcherPriority.Background, new object[] { ProgressBar.ValueProperty, dblProgress });
        }

        public void SetProgressBarVisible(bool blnIsVisible)
        {
            if (blnIsVisible == true)
            {
                this.progressBar.Visibility = Visibility.Visible;
            }
            else
            {
                this.progressBar.Visibility = Visibility.Hidden;
            }
        }
        private void txtCategory_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Raising the Click event on the select button reuses its handler, so double-clicking
            // the category box opens the same dialog.
            this.txtCategory.Dispatcher.Invoke(() =>
            {
                this.btnSelectCategory.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            });
        }

        private void chkSpecifyCateogry_Checked(object sender, RoutedEventArgs e)
        {
            // Ignored before Window_Loaded; InitCtrls has already hidden the panel.
            if (mblnIsFirstTimeLoading == true)
            {
                return;
            }
            this.spCateogry.Visibility = Visibility.Visible;
        }

        private void chkSpecifyCateogry_Unchecked(object sender, RoutedEventArgs e)
        {
            if (mblnIsFirstTimeLoading == true)
            {
                return;
            }
            this.spCateogry.Visibility = Visibility.Hidden;
        }

        private void chkSpecifyDate_Checked(object sender, RoutedEventArgs e)
        {
            if (mblnIsFirstTimeLoading == true)
            {
                return;
            }
            this.dateStart.Visibility = Visibility.Visible;
        }

        private void chkSpecifyDate_Unchecked(object sender, RoutedEventArgs e)
        {
            if (mblnIsFirstTimeLoading == true)
            {
                return;
            }
            this.dateStart.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// From here on, the checkbox handlers change visibility.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            mblnIsFirstTimeLoading = false;
        }


        private async void btnSelectCategory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GoodsCategoryWindow oWindow = new GoodsCategoryWindow();
                oWindow.Owner = (RecalculateCostWindow)Window.GetWindow(this);

                // InitAsync is awaited before ShowDialog so the dialog opens with its data loaded;
                // ShowDialog blocks until the dialog closes.
                await oWindow.InitAsync(401);
                oWindow.ShowDialog();

                // The dialog's selection is read back from shared gVar fields. A null name leaves
                // the text box's previous text unchanged.
                mstrCurCategoryID = gVar.CategoryID;
                mstrCurCategoryName = gVar.CategoryName;
                mintCurCategoryLevel = gVar.CategoryLevel;
                if (mstrCurCategoryName != null)
                {
                    this.txtCategory.Text = await GoodsClass.GetCategoryFullPath(mstrCurCategoryID, mstrCurCategoryName, mintCurCategoryLevel);
                    this.txtCategory.Visibility = Visibility.Visible;
                }
                else
                {
                    this.txtCategory.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
