/*
 * Shows the owner's employees in a paged grid with keyword search, an option to include resigned
 * staff, and per-row view, edit, delete and permission actions. InitAsync must run first: it loads
 * the stored page size, gives a code to any employee that lacks one, applies the add permission
 * and then loads the grid. LoadDataFromDB fetches every matching row into mDataTable, and
 * ShowCurPage copies one page of it into a new table bound to grd, so paging never queries the
 * database again. The static mblnNeedRefreshData flag, set through Feedback, tells the add and
 * edit handlers whether to reload after their dialog closes.
 */
using seltalor.Util;
using MySqlConnector;
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace seltalor.Settings
{
    public partial class Employee : UserControl
    {
        /// <summary>
        /// Holds all rows from the last successful LoadDataFromDB; ShowCurPage slices pages out of
        /// it, and it stays null until the first load succeeds.
        /// </summary>
        DataTable mDataTable;
        /// <summary>
        /// Static so Feedback can set it without an instance; read after the editor dialog closes
        /// and cleared by RefreshGrid and ShowCurPage.
        /// </summary>
        static bool mblnNeedRefreshData = false;
        /// <summary>
        /// row_id of the selected grid row, or null when nothing is selected; set by
        /// grd_SelectionChanged and read by the double-click handler.
        /// </summary>
        string mstrID;
        /// <summary>
        /// 1-based page number; ShowCurPage clamps its own copy of the requested page rather than
        /// this field.
        /// </summary>
        int mintCurPage = 1;
        /// <summary>
        /// Computed by ShowCurPage and at least 1 after it runs; 0 before the first page is shown.
        /// </summary>
        int mintTotalPage = 0;
        /// <summary>
        /// Rows per page, taken from cboPageSize each time ShowCurPage runs; grd_LoadingRow also
        /// uses it to number rows.
        /// </summary>
        int mintPageSize = 10;
        /// <summary>
        /// 1 when the selected row's can_edit column is 1; a double-click opens the editor only
        /// then.
        /// </summary>
        int mintCanEdit = 0;
        bool mblnIsFirstTimeLoading = true;

        public Employee()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The order matters: the page size is read before the first load, and codes are filled in
        /// before the grid is sorted by code. The wait cursor is reset in finally even when a step
        /// throws.
        /// </summary>
        public async Task InitAsync()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                InitCtrls();

                await UpdateCode();

                Permission();

                await  RefreshGrid();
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
        /// Only clears mblnIsFirstTimeLoading on the first Loaded event.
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
            }
        }
        /// <summary>
        /// Shows the Add button only for admins or users with the employee-add right; the edit and
        /// delete rights reach each row through columns computed in LoadDataFromDB.
        /// </summary>
        private void Permission()
        {
            try
            {
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.EmployeeAdd == 1)
                {
                    btnAddNew.Visibility = Visibility.Visible;
                }
                else
                {
                    btnAddNew.Visibility = Visibility.Collapsed;
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Gives a new code to each employee of the owner whose code is null, once per owner, with
        /// a local ini value marking the owner as done. All updates share one transaction, so
        /// either every row gets a code or none does. The flag is written only when success is
        /// true, so if no row lacks a code or an update fails, the check runs again on the next
        /// InitAsync.
        /// </summary>
        private async Task UpdateCode()
        {
            int intNumber = 0;
            bool success = false;
            string strRowID;
            DataTable oDatatable;
            


            try
            {
                if (gVar.giniLocal.ReadInt("is_updated_employee_code", gVar.gstrOwnerID, 0) == 0)
                {
                    using MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync();
          
                    //开始修改编码
                    oDatatable = await MySqlUtil.GetDataTableAsync("select row_id  from employee where owner_id=@owner_id and code is null  order by row_id asc ",null, conn, new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                    if (oDatatable.Rows.Count > 0)
                    {
                        using MySqlTransaction tran = conn.BeginTransaction();
                        try
                        {
                            intNumber = 0;
                            success = true;
                            for (int intI = 0; intI < oDatatable.Rows.Count; intI++)
                            {
                                intNumber++;
                                strRowID = oDatatable.Rows[intI]["row_id"].ToString();

                                // Each code is requested through the same transaction that holds
                                // the updates made before it.
                                var newcode = await sysFun.GetNewEmployeeCode(tran);
                                // Only a negative affected-row count stops the loop and leads to
                                // rollback; zero rows updated is not treated as a failure.
                                if (await MySqlUtil.ExecuteNonQueryAsync("update employee set  code=@code where row_id=@row_id and owner_id=@owner_id", tran, null, new MySqlParameter("@code", newcode), new MySqlParameter("@row_id", strRowID), new MySqlParameter("@owner_id", gVar.gstrOwnerID)) < 0)
                                {
                                    success = false;
                                    break;
                                }
                            }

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
                            // Rolls back, then rethrows to the outer catch, which shows the
                            // message; success stays false, so the ini flag is not set.
                            success = false;
                            await tran.RollbackAsync();
                            throw;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (success)
                {
                    gVar.giniLocal.WriteInt("is_updated_employee_code", gVar.gstrOwnerID, 1);
                }
            }
        }
       
        /// <summary>
        /// Besides setting the local reload flag, this also sets the global refresh flags for the
        /// salesperson quotation, sales order, follow-up, invoice and gross profit views.
        /// </summary>
        public static void Feedback(bool blnNeedToRefresh)
        {
            mblnNeedRefreshData = blnNeedToRefresh;
            gVar.NeedRefreshSalespersonQtn = true;
            gVar.NeedRefreshSalespersonSo = true;
            gVar.NeedRefreshSalespersonSoFollowUp = true;
            
            gVar.NeedRefreshSalespersonInvoice = true;
            gVar.NeedRefreshSalespersonGrossProfit = true;
        }
        
         /// <summary>
         /// Fills cboPageSize with the saved page size, which defaults to 10, and copies the
         /// selection into mintPageSize; if parsing fails, the message is shown and mintPageSize
         /// keeps 10.
         /// </summary>
         private void InitCtrls()
        {
            try
            {
                sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(210, "PAGE_SIZE", (10).ToString()));
                mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Always returns to page 1, because the reloaded row set may be a different size; the
        /// reload flag is cleared once the page is shown.
        /// </summary>
        public async Task RefreshGrid()
        {
            try
            {
                mintCurPage = 1;
                await LoadDataFromDB();
                ShowCurPage(mintCurPage);
                mblnNeedRefreshData = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds one query whose can_edit and can_delete columns carry the current user's rights
        /// into every row, and whose status_note holds localized text chosen by on_job; the grid's
        /// per-row actions read these columns. If the query fails, the message is shown and
        /// mDataTable keeps its previous value.
        /// </summary>
        private async Task LoadDataFromDB()
        {
            string strSQL;
            string strWhere = "";

            try
            {
                strSQL =
                    $@"select employee.*,dept.dept_name ,(case when ({gVar.gUser.IsAdmin.ToString()}=1 or {gVar.gUser.EmployeeEdit.ToString()} =1) 
 then 1 
 else 0 end) as can_edit 
,(case when ({gVar.gUser.IsAdmin.ToString()}=1 or {gVar.gUser.EmployeeDelete.ToString()} =1) 
 then 1 
 else 0 end) as can_delete 
,(case when on_job = 1 then {gFun.SngQuote(gFun.ReadTextFromLanguage("10345"))} else {gFun.SngQuote(gFun.ReadTextFromLanguage("10591"))} end) as status_note 
 from employee 

 left join dept on dept.dept_id=employee.dept_id  

 where employee.owner_id=@owner_id ";

                // Keywords are trimmed and lowered, then matched with LIKE against lowered
                // columns, so the search ignores case; for example, "Ann " becomes "%ann%".
                string strKeyWords = txtKeywords.Text.Trim().ToLower();
                if (strKeyWords.Length > 0)
                {
                    strWhere = strWhere +
                        " and (lower(code) like @keywords or lower(fullname) like @keywords or lower(mobile) like @keywords or lower(remark) like @keywords or lower(dept_name) like @keywords or lower(email) like @keywords)";
                }

                // IsChecked is a bool?, so only an explicit false adds the on_job filter; a null
                // state also lists resigned staff.
                if (chkShowResignedEmployee.IsChecked == false)
                {
                    strWhere += $" and on_job=1 ";
                }

                if (strWhere.Length > 0)
                {
                    strSQL += strWhere;
                }

                strSQL += $" order by code asc,fullname asc ";
                // @keywords is passed even when no keyword clause was added. Ordering by code and
                // then fullname keeps the page contents in a fixed order.
                mDataTable =await MySqlUtil.GetDataTableAsync(strSQL, null, null, new MySqlParameter("@owner_id", gVar.gstrOwnerID), new MySqlParameter("@keywords", "%" + strKeyWords + "%"));

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;
            ShowCurPage(mintCurPage);
        }
        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // Relies on mintTotalPage from the last ShowCurPage call.
            mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage > 1)
            {
                mintCurPage = mintCurPage - 1;
                ShowCurPage(mintCurPage);
            }
            else if (mintCurPage < 1)
            {
                mintCurPage = 1;
            }
        }
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // On the last page nothing is redrawn.
            if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
                return;
            }
            else
            {
                mintCurPage = mintCurPage + 1;
                ShowCurPage(mintCurPage);
            }
        }
        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            await RefreshGrid();
        }
        /// <summary>
        /// Pressing Enter in the keyword box raises the Search button's Click, so it runs the same
        /// RefreshGrid path.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }
        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Before the first load has set mDataTable there is nothing to page, so the new size
            // is neither saved nor applied.
            if (mDataTable == null)
            {
                return;
            }

            mintCurPage = 1;
            if (cboPageSize.SelectedValue != null)
            {
                // Saves the new size so InitCtrls restores it next time; ShowCurPage reads the
                // size from the combo box itself.
                sysFun.WriteIniByMsgIDAndUser(210, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
            }
            ShowCurPage(mintCurPage);
        }
        /// <summary>
        /// The image Tag holds the employee row_id. Deletion is refused while EmployeeClass.IsUsing
        /// reports the employee in use. Otherwise the user confirms against the fetched name, and
        /// only a successful DeleteEmployee reloads the grid.
        /// </summary>
        private async void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strId = (sender as Image).Tag.ToString();

                if (await EmployeeClass.IsUsing(strId))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("10721"));
                    return;
                }

                string strName = await EmployeeClass.GetName(strId);

                if (MessageBox.Show(gFun.ReadTextFromLanguage("30020") + "(" + strName + ")", gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    if (await DeleteClass.DeleteEmployee(strId))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30018"));
                        await RefreshGrid();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Numbers rows across pages: on page 3 with 10 rows per page, row index 4 gives 4 + 1
            // + 20 = 25.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
        }

        /// <summary>
        /// Opens the editor in mode 1; ShowDialog blocks until it closes, after which
        /// mblnNeedRefreshData decides whether to reload.
        /// </summary>
        private async void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                EmployeeEditWindow oWindow=new EmployeeEditWindow();
                oWindow.Owner = Window.GetWindow(this);
                await oWindow.InitAsync(1);
                oWindow.ShowDialog();
                if (mblnNeedRefreshData)
                {
                    await RefreshGrid();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the editor in mode 2 for the given row_id. It is declared async void, so callers
        /// cannot await it, and its own try shows any error.
        /// </summary>
        private async void ShowEdit(string strUserID)
        {
            try
            {
                EmployeeEditWindow oWindow=new EmployeeEditWindow();
                oWindow.Owner = Window.GetWindow(this);
                await oWindow.InitAsync(2, strUserID);
                oWindow.ShowDialog();

                if (mblnNeedRefreshData)
                {
                    await RefreshGrid();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strUserID = (sender as Image).Tag.ToString();

                if (strUserID == null || strUserID.Length <= 0)
                {
                    return;
                }
                ShowEdit(strUserID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Mode 3 opens the same editor for the row_id in the image Tag; no reload follows.
        /// </summary>
        private async void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strID = (sender as Image).Tag.ToString();

                if (strID.Length <= 0)
                {
                    return;
                }

                EmployeeEditWindow oWindow=new EmployeeEditWindow();
                oWindow.Owner = Window.GetWindow(this);
                await oWindow.InitAsync(3, strID);
                oWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void imgResetPSW_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        /// <summary>
        /// Hands the row_id from the image Tag to OpenTab on the hosting MainWindow.
        /// </summary>
        private void imgPerssion_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strID = (sender as Image).Tag.ToString();
            MainWindow mw = (MainWindow)Window.GetWindow(this);
            mw.OpenTab(sender, e, 301, -1, strID);

        }
        private void imgForbid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
       
        /// <summary>
        /// Uses the selection cached by grd_SelectionChanged; the double-click does nothing on rows
        /// whose can_edit is not 1.
        /// </summary>
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mstrID != null)
                {
                    if (mintCanEdit == 1)
                    {
                        ShowEdit(mstrID);
                    }
                    else
                    {
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Closes the shared gVar.SmallTooltip when the pointer leaves the grid.
            gVar.SmallTooltip.IsOpen = false;
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        /// <summary>
        /// Caches row_id and can_edit from the selected DataRowView, whose columns come from
        /// LoadDataFromDB's query.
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
                    mintCanEdit = int.Parse(drv.Row["can_edit"].ToString());
                }
                else
                {
                    mstrID = null;
                    mintCanEdit = 0;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Only clears the box; the grid changes on the next search.
            txtKeywords.Text = "";
        }
      
        /// <summary>
        /// Recomputes the page count from mDataTable and the current combo box size, clamps the
        /// requested page, sets the navigation buttons and binds a new table holding only that
        /// page's rows. Example: 23 rows at 10 per page gives 23 / 10 = 2, plus 1 for the
        /// remainder, so 3 pages; page 3 runs from index 20 to 29, clamped to 22. With no rows, the
        /// page count is forced to 1 and the end index is -1, so the loop adds nothing.
        /// </summary>
        private void ShowCurPage(int intCurPage)
        {
            try
            {
                int intBeginIndex;
                int intEndIndex;
                int intPageSize;

                if (cboPageSize.SelectedValue == null)
                {
                    // Falls back to 10 when the combo box has no selection.
                    intPageSize = 10;
                }
                else
                {
                    intPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                }
                mintPageSize = intPageSize;

                int intRecCount = mDataTable.Rows.Count;
                txtTotalRecords.Text = System.Convert.ToString(intRecCount);

                mintTotalPage = intRecCount / intPageSize;
                if (intRecCount % intPageSize > 0)
                {
                    mintTotalPage = mintTotalPage + 1;
                }

                if (mintTotalPage <= 0)
                {
                    mintTotalPage = 1;
                }

                if (intCurPage < 1)
                {
                    intCurPage = 1;
                }
                else if (intCurPage > mintTotalPage)
                {
                    intCurPage = mintTotalPage;
                }

                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();

                // Buttons that cannot move anywhere are hidden: all four on a single page, first
                // and previous on page 1, next and last on the last page.
                if (mintTotalPage <= 1)
                {
                    btnFirstPage.Visibility = Visibility.Collapsed;
                    btnNextPage.Visibility = Visibility.Collapsed;
                    btnPrevPage.Visibility = Visibility.Collapsed;
                    btnLastPage.Visibility = Visibility.Collapsed;
                }
                else if (intCurPage == 1)
                {
                    btnFirstPage.Visibility = Visibility.Collapsed;
                    btnPrevPage.Visibility = Visibility.Collapsed;
                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;
                }
                else if (intCurPage > 1 && intCurPage < mintTotalPage)
                {
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;
                }
                else
                {
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility = Visibility.Collapsed;
                    btnLastPage.Visibility = Visibility.Collapsed;
                }

                DataTable dt = new DataTable();
                // Clone copies only the columns, so the page table starts empty and ImportRow
                // copies each row of the page into it.
                dt = mDataTable.Clone();

                intBeginIndex = intPageSize * (intCurPage - 1);
                if (intBeginIndex < 0)
                {
                    intBeginIndex = 0;
                }

                intEndIndex = intBeginIndex + intPageSize - 1;

                if (intEndIndex > intRecCount - 1)
                {
                    intEndIndex = intRecCount - 1;
                }

                for (int j = intBeginIndex; j <= intEndIndex; j++)
                {
                    dt.ImportRow(mDataTable.Rows[j]);
                }
                grd.ItemsSource = dt.DefaultView;
                dt.Dispose();

                if (mblnNeedRefreshData)
                {
                    mblnNeedRefreshData = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
