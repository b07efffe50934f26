/*
 * Shows the current owner's departments in a paged grid loaded from the MySQL dept table, and
 * opens dialogs to add, edit or delete them. InitAsync sets up the page-size combo and the add
 * button, then RefreshGrid loads every matching row into mDataTable, and ShowCurPage copies one
 * page's slice into a new table bound to the grid. The paging buttons, page-size changes and row
 * numbering all work from mDataTable, mintCurPage and mintPageSize without querying again. The
 * edit dialog reports a save through the static Feedback method, which sets a flag shared by all
 * instances. The handler that opened the dialog checks that flag after ShowDialog returns and
 * reloads if it is set.
 */
using MySqlConnector;
using System;
using System.Data;
using System.Media;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Settings
{
    /// <summary>
    /// Dept.xaml 的交互逻辑
    /// </summary>
    public partial class Dept : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Every row returned by the last query; pages are cut from it in memory, and it is null
        /// until LoadDataFromDB first succeeds.
        /// </summary>
        private System.Data.DataTable mDataTable;
        /// <summary>
        /// Number of pages for the current row count and page size, set by ShowCurPage and never
        /// below 1 once it has run.
        /// </summary>
        private int mintTotalPage = 0;
        /// <summary>
        /// Static so DeptEditWindow can set it through Feedback without a reference to this
        /// control, which means every Dept instance shares it.
        /// </summary>
        private static bool mblnNeedRefreshData = false;

        private bool mblnIsFirstTimeLoading = true;

        /// <summary>
        /// 1-based page number that the handlers change and pass to ShowCurPage; ShowCurPage clamps
        /// only the value it is passed, not this field.
        /// </summary>
        private int mintCurPage = 1;
        /// <summary>
        /// Kept in step with the combo by ShowCurPage and used by grd_LoadingRow to number rows
        /// across pages.
        /// </summary>
        private int mintPageSize = 10;

        /// <summary>
        /// dept_id of the selected grid row, or null when none is selected; grd_MouseDoubleClick
        /// opens the editor only when it is set.
        /// </summary>
        private string mstrID = null;
        /// <summary>
        /// can_edit of the selected row as computed by the query; double-click editing is allowed
        /// only when it equals YesNo.Yes.
        /// </summary>
        private int mintCanEdit = 0;

        public Dept()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Order matters: InitCtrls must fill the page-size combo before RefreshGrid, because
        /// ShowCurPage reads the combo's selected value. The wait cursor is cleared in finally even
        /// if a step throws.
        /// </summary>
        public async Task InitAsync()
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                InitCtrls();
                Permission();
                await RefreshGrid();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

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

        private void Permission()
        {
            try
            {
                // Admins and users with the department-add right see the add button; for everyone
                // else it is collapsed, so btnAddNew_Click can't be reached.
                if (seltalor.Util.gVar.gUser.IsAdmin == (int)seltalor.Util.gVar.YesNo.Yes || seltalor.Util.gVar.gUser.DeptAdd == (int)seltalor.Util.gVar.YesNo.Yes)
                {
                    this.btnAddNew.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnAddNew.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Called by DeptEditWindow after a successful insert or update. btnAddNew_Click and
        /// ShowEdit read the flag once the modal dialog closes, and RefreshGrid and ShowCurPage
        /// clear it.
        /// </summary>
        public static void Feedback(bool blnNeedToRefresh)
        {
            mblnNeedRefreshData = blnNeedToRefresh;
        }

        private void InitCtrls()
        {
            try
            {
                // Fills the combo and selects the page size stored for this user under PAGE_SIZE
                // with id 213, or "10" when none is stored.
                seltalor.Util.sysFun.cboLoadPaging(this.cboPageSize, seltalor.Util.sysFun.ReadIniByMsgIDAndUser(213, "PAGE_SIZE", 10.ToString()), 500);
                // Throws if the combo has no selection; the exception is shown in a message box,
                // and mintPageSize keeps its initial 10.
                mintPageSize = int.Parse(this.cboPageSize.SelectedValue.ToString());
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Always returns to page 1, since a new query can return fewer rows than the old page
        /// offset needed.
        /// </summary>
        public async Task RefreshGrid()
        {
            try
            {
                mintCurPage = 1;
                await LoadDataFromDB();
                ShowCurPage(mintCurPage);
                // Clearing the flag here means a later dialog that saves nothing won't trigger a
                // reload left over from an earlier save.
                mblnNeedRefreshData = false;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Scans the loaded rows, comparing dept_id as integers. Returns "" when the id isn't in
        /// mDataTable, for example a department hidden by the current filter. A non-numeric id
        /// throws inside the try and also yields "" after a message box.
        /// </summary>
        private string GetDeptName(string strId)
        {
            int i;
            int intId;
            string strReturn = "";
            try
            {
                intId = int.Parse(strId);
                for (i = 0; i < mDataTable.Rows.Count; i++)
                {
                    if (intId == int.Parse(mDataTable.Rows[i]["dept_id"].ToString()))
                    {
                        strReturn = mDataTable.Rows[i]["dept_name"].ToString();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return strReturn;
        }

        /// <summary>
        /// Same lookup as GetDeptName, but it returns whether is_valid equals YesNo.Yes; the result
        /// stays true when the id isn't found or parsing fails.
        /// </summary>
        private bool GetIsValid(string strId)
        {
            int i;
            int intId;
            bool returnValue = true;
            try
            {
                intId = int.Parse(strId);
                for (i = 0; i < mDataTable.Rows.Count; i++)
                {
                    if (intId == int.Parse(mDataTable.Rows[i]["dept_id"].ToString()))
                    {
                        returnValue = (int.Parse(mDataTable.Rows[i]["is_valid"].ToString()) == (int)seltalor.Util.gVar.YesNo.Yes);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return returnValue;
        }

        private async Task LoadDataFromDB()
        {
            string strSQL;
            string strWhere = "";
            MySqlParameter[] arrParams = new MySqlParameter[0];
            try
            {
                // Permissions and display text are computed in the query. can_edit and can_delete
                // are 1 when the user is an admin or holds the edit or delete right. status_note
                // picks one of two language strings by is_valid, and my_color marks rows with
                // is_valid 0 as Red. Rows are limited to the current owner_id.
                strSQL = "select *  " +
                                ",(case when (" + seltalor.Util.gVar.gUser.IsAdmin.ToString() + "=1 or " + seltalor.Util.gVar.gUser.DeptEdit.ToString() + " =1)  then 1  else 0 end) as can_edit  " +
                                ",(case when is_valid = 1 then " + seltalor.Util.gFun.SngQuote(seltalor.Util.gFun.ReadTextFromLanguage("10345")) + " else " + seltalor.Util.gFun.SngQuote(seltalor.Util.gFun.ReadTextFromLanguage("10346")) + " end) as status_note  " +
                                ",(case when (" + seltalor.Util.gVar.gUser.IsAdmin.ToString() + "=1 or " + seltalor.Util.gVar.gUser.DeptDelete.ToString() + " =1)  then 1  else 0 end) as can_delete " +
                                ",(case when is_valid=0 " +
                                 " then 'Red' " +
                                 " else 'Black' " +
                                 " end) as my_color " +
                            "from dept   " +
                            "where owner_id=" + seltalor.Util.gVar.gstrOwnerID;
                // Trimmed and lowercased; an empty box adds no name filter.
                string strKeywords = this.txtKeywords.Text.Trim().ToLower();
                if (strKeywords.Length > 0)
                {
                    strWhere += " and dept_name like @keywords";
                    // The backslash is escaped first so the backslashes added for % and _ are not
                    // doubled again. For example, "a_b" becomes the pattern "%a\_b%", which
                    // matches a literal underscore. The keyword goes in as a parameter.
                    arrParams = new MySqlParameter[] { new MySqlParameter("@keywords", "%" + strKeywords.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_") + "%") };
                }
                // IsChecked is bool?, so an indeterminate (null) state adds no filter; only an
                // explicit false hides invalid departments.
                if (this.chkShowInvalid.IsChecked == false)
                {
                    strWhere += " and is_valid=1 ";
                }

                if (strWhere.Length > 0)
                {
                    strSQL += strWhere;
                }
                // Sorting in SQL means the slices taken by ShowCurPage follow name order.
                strSQL += " order by dept_name asc ";

                // On failure the exception is shown and mDataTable keeps its previous rows (or
                // null), and the following ShowCurPage works from that.
                mDataTable =await seltalor.Util.MySqlUtil.GetDataTableAsync(strSQL, null, null, arrParams);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;
            ShowCurPage(mintCurPage);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // mintTotalPage comes from the last ShowCurPage, so it matches the page size in use.
            mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // On page 1 nothing is redrawn; a value below 1 is reset to 1 without redrawing.
            if (mintCurPage > 1)
            {
                mintCurPage--;
                ShowCurPage(mintCurPage);
            }
            else if (mintCurPage < 1)
            {
                mintCurPage = 1;
            }
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // On the last page the click only pins the field to mintTotalPage; nothing is redrawn.
            if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
            }
            else
            {
                mintCurPage++;
                ShowCurPage(mintCurPage);
            }
        }

        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            await RefreshGrid();
        }

        private void txtKeywords_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Raising Click runs btnSearch_Click, so Enter and the button share one path.
                btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }

        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The combo can fire during InitCtrls before any data is loaded. This return keeps
            // ShowCurPage away from a null table, and it also skips writing that initial selection
            // back.
            if (mDataTable == null) { return; }
            mintCurPage = 1;
            if (this.cboPageSize.SelectedValue != null)
            {
                // Stores the choice so InitCtrls restores it next time; ShowCurPage reads the new
                // size from the combo itself.
                seltalor.Util.sysFun.WriteIniByMsgIDAndUser(213, "PAGE_SIZE", this.cboPageSize.SelectedValue.ToString());
            }
            ShowCurPage(mintCurPage);
        }

        private async void imgDelete_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Tag holds the dept_id bound to that row's delete image.
                string strId = (sender as Image).Tag.ToString();

                // A department that is still in use is not deleted; the user sees a message, and
                // the method returns before asking for confirmation.
                if (await seltalor.Util.sysFun.IsUsingDept(strId))
                {
                    System.Windows.MessageBox.Show(seltalor.Util.gFun.ReadTextFromLanguage("11858"));
                    return;
                }

                // Used only in the confirmation text, and empty if the row isn't in mDataTable.
                string strName = GetDeptName(strId);


                if (System.Windows.MessageBox.Show(seltalor.Util.gFun.ReadTextFromLanguage("30020") + "\n" + strName, seltalor.Util.gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    if (await seltalor.Util.DeleteClass.DeleteDept(strId))
                    {
                        System.Windows.MessageBox.Show(seltalor.Util.gFun.ReadTextFromLanguage("30018"));
                        // Reloads from the database and returns to page 1.
                        await RefreshGrid();
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void grd_LoadingRow(object sender, System.Windows.Controls.DataGridRowEventArgs e)
        {
            // Numbers rows across pages. With a page size of 10, the third row on page 2 has index
            // 2, so its header is 2 + 1 + (2 - 1) * 10 = 13.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
        }

        private async void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DeptEditWindow oWindow = new DeptEditWindow();
                oWindow.Owner = Window.GetWindow(this);
                // InitAsync runs synchronously despite its name; it prepares the dialog, and then
                // ShowDialog blocks until the window closes.
                oWindow.InitAsync((int)seltalor.Util.gVar.ENUM_OP_TYPE.OP_TYPE_ADD);
                oWindow.ShowDialog();

                // The dialog sets this through Feedback(true) while ShowDialog is open. It can
                // save several departments before closing, and one reload covers them all.
                if (mblnNeedRefreshData)
                {
                    await RefreshGrid();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Name and validity are read from the loaded rows rather than the database, so the dialog
        /// starts with what the grid shows.
        /// </summary>
        private async void ShowEdit(string strDeptID)
        {
            try
            {
                string strDeptName = GetDeptName(strDeptID);
                bool blnIsValid = GetIsValid(strDeptID);

                DeptEditWindow oWindow = new DeptEditWindow();
                oWindow.Owner = Window.GetWindow(this);
                oWindow.InitAsync((int)seltalor.Util.gVar.ENUM_OP_TYPE.OP_TYPE_EDIT, strDeptID, strDeptName, blnIsValid);
                oWindow.ShowDialog();

                if (mblnNeedRefreshData)
                {
                    await RefreshGrid();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void imgEdit_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                string strDeptID = (sender as System.Windows.Controls.Image).Tag.ToString();
                // An empty id opens nothing.
                if (strDeptID == null || strDeptID.Length <= 0) { return; }

                ShowEdit(strDeptID);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private async void imgView_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Opens the employee window in view-only mode for the id in the image's Tag; an
                // empty Tag does nothing.
                string strEmployeeID = (sender as System.Windows.Controls.Image).Tag.ToString();
                if (strEmployeeID.Length <= 0)
                {
                    return;
                }

                EmployeeEditWindow oWindow = new EmployeeEditWindow();
                oWindow.Owner = Window.GetWindow(this);
                // Awaited before ShowDialog so the window's data is loaded before it is shown.
                await oWindow.InitAsync((int)seltalor.Util.gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY, strEmployeeID);
                oWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void grd_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // mstrID and mintCanEdit come from grd_SelectionChanged. A double-click with no
                // selected row does nothing, and users without the edit right can't edit this way.
                if (mstrID == null) { return; }
                if (mintCanEdit == (int)seltalor.Util.gVar.YesNo.Yes)
                {
                    ShowEdit(mstrID);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void grd_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Hides the shared small tooltip when the pointer leaves the grid.
            seltalor.Util.gVar.SmallTooltip.IsOpen = false;
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            seltalor.Util.sysFun.CopyGridCell(e, this.grd);
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                seltalor.Util.gVar.SmallTooltip.IsOpen = false;

                if (this.grd.SelectedItem != null)
                {
                    // Items are DataRowView because ShowCurPage binds the grid to a DataView.
                    DataRowView oRow = (DataRowView)grd.SelectedItem;
                    mstrID = oRow.Row["dept_id"].ToString();
                    mintCanEdit = int.Parse(oRow.Row["can_edit"].ToString());
                    return;
                }
                // Cleared when nothing is selected, so a double-click can't open a row that is no
                // longer selected.
                mstrID = null;
                mintCanEdit = (int)seltalor.Util.gVar.YesNo.No;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Only clears the text; the grid keeps its old filter until the next search.
            this.txtKeywords.Text = "";
        }

        /// <summary>
        /// Recomputes the page count from the current page size on every call, clamps the requested
        /// page, sets the paging buttons and binds a new table that holds only that page's rows.
        /// </summary>
        private void ShowCurPage(int intCurPage)
        {
            try
            {
                int i;
                int intStart;
                int intEnd;
                int intPageSize;

                if (this.cboPageSize.SelectedValue == null)
                {
                    // Falls back to 10 rows when the combo has no selection.
                    intPageSize = 10;
                }
                else
                {
                    intPageSize = int.Parse(this.cboPageSize.SelectedValue.ToString());
                }
                mintPageSize = intPageSize;

                int intTotalRowAmount = mDataTable.Rows.Count;
                this.txtTotalRecords.Text = System.Convert.ToString(intTotalRowAmount);

                // Ceiling division: 25 rows at 10 per page gives 2 with remainder 5, so 3 pages.
                mintTotalPage = intTotalRowAmount / intPageSize;
                if (intTotalRowAmount % intPageSize > 0)
                {
                    mintTotalPage = mintTotalPage + 1;
                }

                // An empty result still shows "1 / 1".
                if (mintTotalPage <= 0)
                {
                    mintTotalPage = 1;
                }

                // Clamping changes only the local copy; mintCurPage keeps whatever the caller set.
                if (intCurPage < 1)
                {
                    intCurPage = 1;
                }
                else if (intCurPage > mintTotalPage)
                {
                    intCurPage = mintTotalPage;
                }
                this.txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();

                //控制翻页按钮
                if (mintTotalPage <= 1)
                {
                    // With a single page all four paging buttons are hidden. Otherwise First and
                    // Prev appear when not on page 1, and Next and Last appear when not on the
                    // last page.
                    this.btnFirstPage.Visibility = Visibility.Collapsed;
                    this.btnNextPage.Visibility = Visibility.Collapsed;
                    this.btnPrevPage.Visibility = Visibility.Collapsed;
                    this.btnLastPage.Visibility = Visibility.Collapsed;
                }
                else if (intCurPage == 1)
                {
                    this.btnFirstPage.Visibility = Visibility.Collapsed;
                    this.btnPrevPage.Visibility = Visibility.Collapsed;
                    this.btnNextPage.Visibility = Visibility.Visible;
                    this.btnLastPage.Visibility = Visibility.Visible;
                }
                else if (intCurPage > 1 && intCurPage < mintTotalPage)
                {
                    this.btnFirstPage.Visibility = Visibility.Visible;
                    this.btnPrevPage.Visibility = Visibility.Visible;
                    this.btnNextPage.Visibility = Visibility.Visible;
                    this.btnLastPage.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnFirstPage.Visibility = Visibility.Visible;
                    this.btnPrevPage.Visibility = Visibility.Visible;
                    this.btnNextPage.Visibility = Visibility.Collapsed;
                    this.btnLastPage.Visibility = Visibility.Collapsed;
                }
                DataTable dt = new DataTable();
                // Clone copies the columns but not the rows, so the slice keeps the schema that
                // the grid's bindings expect.
                dt = mDataTable.Clone();

                // Worked example: page 3 at size 10 with 25 rows gives a start of 20 and an end of
                // 29, capped to 24, so five rows. With 0 rows the end is -1 and the loop doesn't
                // run.
                intStart = (intPageSize * (intCurPage - 1));
                if (intStart < 0) { intStart = 0; }
                intEnd = intStart + intPageSize - 1;
                if (intEnd > intTotalRowAmount - 1) { intEnd = intTotalRowAmount - 1; }

                for (i = intStart; i <= intEnd; i++)
                {
                    dt.ImportRow(mDataTable.Rows[i]);
                }

                this.grd.ItemsSource = dt.DefaultView;
                dt.Dispose();

                // Clears any pending refresh request now that the grid has been redrawn.
                if (mblnNeedRefreshData == true) { mblnNeedRefreshData = false; }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
