/*
 * Lists the owner's currencies in a grid and opens the dialogs that add, edit, delete, set the
 * primary currency and change exchange rates. Window_Loaded calls LoadDataFromDB first, then
 * Permission, which calls SetVisiblePrimaryCurrency; that order matters because LoadDataFromDB
 * sets mblnExistPrimaryCurrency, which SetVisiblePrimaryCurrency reads. Each method that opens a
 * dialog clears gVar.NeedRefreshCurrency_Currency before showing it and reloads the grid only if
 * the flag is set once the dialog closes. While no primary currency code is set, closing is
 * cancelled and the user is sent to add a currency or pick the primary one.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using seltalor.Util;
using MySqlConnector;

namespace seltalor.Settings
{
    /// <summary>
    /// CurrencyWindow.xaml 的互動邏輯
    /// </summary>
    public partial class CurrencyWindow : Window
    {
        /// <summary>
        /// Row id of the grid's selected row, kept by grd_SelectionChanged and read on
        /// double-click; null when nothing is selected.
        /// </summary>
        string mstrID = null;
        /// <summary>
        /// Set true by LoadDataFromDB when any loaded row has is_primary=1; nothing in this class
        /// sets it back to false.
        /// </summary>
        bool mblnExistPrimaryCurrency = false;
        public CurrencyWindow()
        {
            InitializeComponent();

            
        }
        /// <summary>
        /// Last table loaded by LoadDataFromDB and bound to the grid; Window_Closing reads its row
        /// count, so it is null until the first load succeeds.
        /// </summary>
        DataTable mDataTable = null;

        /// <summary>
        /// The wait cursor is restored in finally, even when the load throws.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                await LoadDataFromDB();
               
                Permission();

                // Warns once on open when no primary currency code is set yet.
                if (gVar.PrimaryCurrency.CurrencyCode == null|| gVar.PrimaryCurrency.CurrencyCode.Length<=0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11396"));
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
        /// Shows the set-primary image only in online trial or edition type 5, and only for admins
        /// or users with the currency edit right. If a primary currency is already loaded, the
        /// image also needs CurrencyClass.HasAnyCurrencyBeingUsed to return false. Because the
        /// method is async void, callers go on without waiting for that check.
        /// </summary>
        async void SetVisiblePrimaryCurrency()
        {
            try
            {
                // Start collapsed so that any failed condition below leaves the image hidden.
                imgPrimaryCurrency.Visibility = Visibility.Collapsed;
                

                if (gVar.gblnIsUsingOnlineTrial || gVar.gLicense.EditionType==5)
                {
                    if (gVar.gUser.IsAdmin == 1 || gVar.gUser.CurrencyEdit == 1)
                    {
                        if (!mblnExistPrimaryCurrency)
                        {
                            imgPrimaryCurrency.Visibility = Visibility.Visible;

                        }
                        else
                        {
                            if (!await CurrencyClass.HasAnyCurrencyBeingUsed())
                            {
                                imgPrimaryCurrency.Visibility = Visibility.Visible;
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
        /// Hides the add image, the primary image and the first grid column, then shows each one
        /// again from the user's rights. The final visibility of the primary image is left to
        /// SetVisiblePrimaryCurrency.
        /// </summary>
        void Permission()
        {
            try
            {
                imgAdd.Visibility = Visibility.Hidden;
                imgPrimaryCurrency.Visibility = Visibility.Hidden;

                // Column 0 becomes visible only for admins or users with the edit or delete right.
                grd.Columns[0].Visibility = Visibility.Collapsed;
 
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.CurrencyAdd == 1)
                {
                    imgAdd.Visibility = Visibility.Visible;
                }
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.CurrencyEdit == 1 || gVar.gUser.CurrencyDelete == 1)
                {
                    grd.Columns[0].Visibility = Visibility.Visible;
                }

                

                SetVisiblePrimaryCurrency();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Builds one select that adds computed per-row flag columns based on the user's rights.
        /// For example, a non-admin with CurrencyEdit=1, CurrencyDelete=0 and a primary code set
        /// gets "select *,1 as has_right_edit ,if (is_primary=0,1,0) as can_modify_ex_rate ,0 as
        /// has_right_delete ..." before the display columns and the from clause.
        /// </summary>
        async Task LoadDataFromDB()
        {
            try
            {


                string strSQL = "select *";
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.CurrencyEdit == 1)
                {
                    strSQL = strSQL + ",1 as has_right_edit ";
                    // With no primary code, no row may have its exchange rate changed; with one,
                    // every row except the primary one may.
                    if (gFun.IsNullOrEmpty(gVar.PrimaryCurrency.CurrencyCode))
                    {
                        strSQL += ",0 as can_modify_ex_rate ";
                    }
                    else
                    {
                        strSQL = strSQL + ",if (is_primary=0,1,0) as can_modify_ex_rate ";
                    }
                    

                }
                else
                {
                    strSQL = strSQL + ",0 as has_right_edit"
                         +",0 as can_modify_ex_rate ";
                }
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.CurrencyDelete == 1)
                {
                    // The primary row is never deletable, even for admins.
                    strSQL = strSQL + ",if (is_primary=0,1,0) as has_right_delete " ;
                    
                }
                else
                {
                    strSQL = strSQL + ",0 as has_right_delete " ;
                }

                // ex_rate_new starts as an empty text column, and date_new is returned as text;
                // the loop below overwrites both with display strings.
                strSQL = strSQL + ",CAST('' AS CHAR(50)) as ex_rate_new " +
                    ",DATE_FORMAT(updated_date_ex_rate, '%Y-%m-%d %H:%i:%s') as date_new";
                strSQL = strSQL + " from currency " +
                    " where owner_id=" + gVar.gstrOwnerID + " ";

                // Outside online trial and edition type 5, only the primary row is listed.
                if(!gVar.gblnIsUsingOnlineTrial && gVar.gLicense.EditionType!=5)
                {
                    strSQL = strSQL + " and is_primary=1 ";
                }


                // The primary currency comes first, then the rest sorted by code.
                strSQL += " order by is_primary desc,currency_code asc";




                mDataTable = await MySqlUtil.GetDataTableAsync(strSQL);
                int intIsPrimary = -1;
                string strExRate;
                string strDateNew;
                string strDateFormatted;
                for (int i = 0; i < mDataTable.Rows.Count; i++)
                {


                    // is_primary is parsed from its text form; a value that is not a number
                    // throws, and the catch below reports it.
                    intIsPrimary = int.Parse(mDataTable.Rows[i]["is_primary"].ToString());
                    
                    if (intIsPrimary == 1)
                    {
                        mblnExistPrimaryCurrency = true;
                    }

                    strDateNew = mDataTable.Rows[i]["date_new"].ToString();
                    strExRate = "";
                    strDateFormatted = "";

                       
                    // Only non-primary rows that have a rate update date get display text. For
                    // example, with code USD and primary code EUR the text is "1 USD = ", then
                    // ex_rate formatted by gFun.Thousands with SysPara.ExchangeRateDP, then "
                    // EUR".
                    if (intIsPrimary == 0 && strDateNew != null && strDateNew.Length > 0)
                    {
                        strExRate = "1 " + mDataTable.Rows[i]["currency_code"].ToString()
                            + " = " + gFun.Thousands(decimal.Parse(mDataTable.Rows[i]["ex_rate"].ToString()), gVar.SysPara.ExchangeRateDP)
                            + " " + gVar.PrimaryCurrency.CurrencyCode;
                        strDateFormatted = gFun.FoarmatDateTimeWithSysFormat(mDataTable.Rows[i]["date_new"].ToString());

                       
                    }
                    // Both columns are written for every row, so rows skipped above, including the
                    // primary row, show empty text.
                    mDataTable.Rows[i]["ex_rate_new"] = strExRate;
                    mDataTable.Rows[i]["date_new"] = strDateFormatted;
                }
                grd.ItemsSource = mDataTable.DefaultView;
                txtTotal.Text = mDataTable.Rows.Count.ToString();
                // The flag is still set here when a dialog changed the data, so the shared
                // currency collection is cleared. The flag is then reset so the next dialog starts
                // clear. Window_Closed reloads the collection if it is empty.
                if (gVar.NeedRefreshCurrency_Currency)
                {
                    ClearcolCurrencies();
                }
                gVar.NeedRefreshCurrency_Currency = false;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        void ClearcolCurrencies()
        {
            gVar.colCurrencies.Clear();
        }
        /// <summary>
        /// Opens CurrencyEditWindow in mode 2 for the given id. If the dialog sets the refresh
        /// flag, this clears gVar.dtCurrencies and reloads the grid; that reload also clears
        /// gVar.colCurrencies, because the flag is still true when LoadDataFromDB checks it.
        /// </summary>
        private async  void ShowEdit(string strId)
        {
            try
            {

                gVar.NeedRefreshCurrency_Currency = false;
                CurrencyEditWindow oWindow = new CurrencyEditWindow();
                oWindow.Owner = Window.GetWindow(this);
                await oWindow.InitAsync( 2, strId);
                oWindow.ShowDialog();

                if (gVar.NeedRefreshCurrency_Currency)
                {
                    gVar.dtCurrencies = null;
                    await LoadDataFromDB();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The clicked image's Tag carries the row id of its grid row.
            string strId = (sender as Image).Tag.ToString();
            if (strId == null)
            {
                return;
            }
            ShowEdit(strId);
        }

        /// <summary>
        /// Refuses to delete the primary currency or any currency that CurrencyClass.IsCurrencyUsed
        /// reports as used, and only then asks for confirmation. The grid is reloaded only when
        /// DeleteCurrency returns true.
        /// </summary>
        private async void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strId = (sender as Image).Tag.ToString();

                string strSQL = "select row_id from currency where row_id=@id and is_primary=1 ";

                if(await MySqlUtil.ExistsAsync(strSQL, null, null, new MySqlParameter("@id", strId)))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11352"));
                    return;
                }
                if(await CurrencyClass.IsCurrencyUsed(strId))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11353"));
                    return;
                }

                if ( MessageBox.Show(gFun.ReadTextFromLanguage("30020"), gFun.ReadTextFromLanguage("30021"),
                                MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    if (await DeleteClass.DeleteCurrency(strId))
                    {
                        await LoadDataFromDB();
                        MessageBox.Show(gFun.ReadTextFromLanguage("30018"));
                    }
                    
                   
                    
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Returns true only for admins or users with the currency edit right, and false otherwise;
        /// an exception is shown and the method returns false.
        /// </summary>
        bool HasRightModify(string strId, bool blnShowMsg = true)
        {
            bool blnResult = false;
            try
            {

                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.CurrencyEdit == 1)
                {
                    blnResult = true;
                }
                else
                {
                    blnResult = false;
                    
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnResult;
        }
        /// <summary>
        /// Double-clicking opens the editor for the selected row, and only for users with the edit
        /// right.
        /// </summary>
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mstrID == null)
                {
                    return;
                }
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.CurrencyEdit == 1)
                {
                    ShowEdit(mstrID);
                }
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Closes the shared tooltip when the pointer leaves the grid.
        /// </summary>
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        private void imgPrimaryCurrency_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SetPrimaryCurrency();
        }
        /// <summary>
        /// Opens CurrencyPrimaryWindow and, if the dialog sets the refresh flag, reloads the grid.
        /// Image visibility is then recomputed, since a primary currency may now exist. Unlike
        /// ShowEdit, it leaves gVar.dtCurrencies as it is.
        /// </summary>
        async void SetPrimaryCurrency()
        {
            try
            {
                gVar.NeedRefreshCurrency_Currency = false;
                CurrencyPrimaryWindow oWindow = new CurrencyPrimaryWindow();
                oWindow.Owner = Window.GetWindow(this);
                oWindow.ShowDialog();
                if (gVar.NeedRefreshCurrency_Currency)
                {
                    await LoadDataFromDB();
                    SetVisiblePrimaryCurrency();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Keeps mstrID in step with the selection so double-click edits the right row.
        /// </summary>
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;

                if (grd.SelectedItem != null)
                {
                    DataRowView drv = (DataRowView)grd.SelectedItem;
                    mstrID = drv.Row["row_id"].ToString();
                }
                else
                {
                    mstrID = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AddCurrency();
        }

        async void AddCurrency()
        {
            try
            {
                gVar.NeedRefreshCurrency_Currency = false;
                CurrencyEditWindow oWindow = new CurrencyEditWindow();
                oWindow.Owner = Window.GetWindow(this);
                await oWindow.InitAsync(1);
                oWindow.ShowDialog();

                if (gVar.NeedRefreshCurrency_Currency)
                {
                    gVar.dtCurrencies = null;
                    await LoadDataFromDB();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// While no primary currency code is set, the close is cancelled. If no rows exist, the add
        /// dialog opens; otherwise the primary currency dialog opens. Both are async void, so the
        /// cancel takes effect at once and the user must close again afterwards.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (gFun.IsNullOrEmpty(gVar.PrimaryCurrency.CurrencyCode))
                {
                    
                    if (mDataTable.Rows.Count <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11395"));
                        e.Cancel = true;
                        AddCurrency();
                    }
                    else
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11394"));
                        e.Cancel = true;
                        SetPrimaryCurrency();
                    }

                   
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Opens CurrencyEditExRate for the given currency and reloads the grid if the dialog sets
        /// the refresh flag.
        /// </summary>
        async void ModifyExRate(string strCurrencyID)
        {
            try
            {
                gVar.NeedRefreshCurrency_Currency = false;
                CurrencyEditExRate oWindow = new CurrencyEditExRate();
                oWindow.Owner = this;
                await oWindow.InitAsync(strCurrencyID);
                oWindow.ShowDialog();
                if (gVar.NeedRefreshCurrency_Currency)
                {
                    await LoadDataFromDB();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// The clicked image's Tag carries the row id of the currency whose rate is to be changed.
        /// </summary>
        private void imgExRate_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strId = (sender as Image).Tag.ToString();
            if (strId == null)
            {
                return;
            }
            ModifyExRate(strId);
                 

        }

        /// <summary>
        /// Rebuilds the shared currency collection when it is empty, for example after
        /// LoadDataFromDB cleared it.
        /// </summary>
        private async void Window_Closed(object sender, EventArgs e)
        {
            if(gVar.colCurrencies ==null || gVar.colCurrencies.Count<=0)
            {
                await CurrencyClass.LoadCurrencies(false);
            }
        }
    }
}
