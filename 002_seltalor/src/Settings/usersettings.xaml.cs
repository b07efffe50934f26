/*
 * Lists the current owner's users in a paged grid and lets the signed-in user add, edit, view or
 * delete them and reset their passwords. InitAsync fills the page-size box, sets the add button
 * from the user's rights, then calls RefreshGrid. RefreshGrid loads every matching row into
 * mDataTable through LoadDataFromDB, and ShowCurPage copies one page into a new table bound to the
 * grid. ShowCurPage also fills the per-row flag columns that decide which row actions appear. Two
 * static flags carry requests back from outside, and handlers read them after ShowDialog returns.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Security.Cryptography;
using System.Text;

using MySqlConnector;
using seltalor.Util;

namespace seltalor.Settings
{
    public partial class UserSettings : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Holds every row of the last query. Pages are cut from it in ShowCurPage, and the
        /// password-reset and permission handlers look users up in it by user_id across all pages.
        /// It is null until the first load succeeds.
        /// </summary>
        DataTable mDataTable = null;

        /// <summary>
        /// One-based page number. ShowCurPage clamps only its own argument, so this field can hold
        /// a page outside the valid range until a button handler resets it.
        /// </summary>
        int mintCurPage = 1;
        /// <summary>
        /// Set only by ShowCurPage from the row count and page size, and never less than 1 once a
        /// page has been shown.
        /// </summary>
        int mintTotalPage;
        /// <summary>
        /// Mirrors the page size last used by ShowCurPage, so grd_LoadingRow can number rows across
        /// pages.
        /// </summary>
        int mintPageSize = 10;

        bool mblnIsFirstTimeLoading = true;
        /// <summary>
        /// Static, so every UserSettings instance shares it. It is set through Feedback and cleared
        /// by RefreshGrid and ShowCurPage.
        /// </summary>
        static bool mblnNeedRefreshData = false;
        /// <summary>
        /// Static and shared like the refresh flag. It is set through FeedbackOpenRole and cleared
        /// by OpenRole and by btnAddNew_Click before its dialog opens.
        /// </summary>
        static bool mblnNeedOpenNewRole = false;

        /// <summary>
        /// The user_id of the selected grid row, cached by grd_SelectionChanged for
        /// grd_MouseDoubleClick. It is null when nothing is selected.
        /// </summary>
        string mstrUserID;
        /// <summary>
        /// The can_edit value of the selected row. A double-click opens the editor only when this
        /// is 1.
        /// </summary>
        int mintCanEdit = 0;

        public UserSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// InitCtrls must run before RefreshGrid, because ShowCurPage reads the page size from
        /// cboPageSize and falls back to 10 when nothing is selected.
        /// </summary>
        public async Task InitAsync()
        {
            // The wait cursor stays until the grid has loaded, and the finally block resets it
            // even when a step throws.
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                InitCtrls();
                Permission();
                await RefreshGrid();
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
        /// The try block is empty, so this handler only clears the first-load flag and any cursor
        /// override still in place.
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
        /// The add button is shown only to admins and to users with the UserAdd right. Row-level
        /// rights are applied later, in ShowCurPage.
        /// </summary>
        private void Permission()
        {
            try
            {
                //=============================user Permission=================================
                if (
                    gVar.gUser.IsAdmin == 1 ||
                    gVar.gUser.UserAdd == 1
                    )
                {
                    btnAddNewUser.Visibility = Visibility.Visible;
                }
                else
                {
                    btnAddNewUser.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// feedback to need refresh
        /// </summary>
        /// <param name="blnNeedToRefresh"></param>
        public static void Feedback(bool blnNeedToRefresh)
        {
            // The flag is only read and cleared after an edit dialog closes or the grid reloads,
            // so setting it has no visible effect until then.
            mblnNeedRefreshData = blnNeedToRefresh;
        }

        public static void FeedbackOpenRole(bool blnNeedOpenNewRole)
        {
            mblnNeedOpenNewRole = blnNeedOpenNewRole;
        }

        /// <summary>
        /// The page size saved under message 300 and key "PAGE_SIZE" defaults to "10".
        /// cboPageSize_SelectionChanged writes the same key, so the choice persists. If filling the
        /// combo raises SelectionChanged before any data is loaded, that handler returns because
        /// mDataTable is still null.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(300, "PAGE_SIZE", "10"), 500);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Every reload returns to page 1, so a new search or a refresh after a dialog never lands
        /// on a page that no longer exists.
        /// </summary>
        private async Task RefreshGrid()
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

        private async Task LoadDataFromDB()
        {
            string strSQl;

            string strCondition = "";

            try
            {
                // The five zero columns are placeholders that ShowCurPage overwrites for each row
                // on the current page. For admin rows, role_name_new and forbid_login_note take
                // fixed language texts instead of the role name or the login state. The left join
                // keeps users that have no matching role, and their role_name_new is then empty.
                strSQl = "select user_id,user.role_id,fullname,username,user.is_admin,forbid_login, " +
                            " 0 as visible_permission,0 as visible_reset_psw,0 as visible_forbid,0 as can_edit,0 as can_delete  " +

                            " ,(case when user.is_admin = 1 then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10590")) + " else role.role_name end) as role_name_new " +
                            " ,(case when user.is_admin = 1 then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10349")) + " when forbid_login=0 then" + gFun.SngQuote(gFun.ReadTextFromLanguage("10349")) + " else "
                            + gFun.SngQuote(gFun.ReadTextFromLanguage("10348")) + " end) as forbid_login_note " +

                            " from user " +
                            " left join role on role.role_id=user.role_id " +

                            " where user.owner_id=" + gVar.gstrOwnerID;

                // The trimmed keyword is matched against username, fullname, mobile and email with
                // OR. An empty keyword adds no filter.
                string strKeywords = txtKeywords.Text.Trim();
                if (strKeywords.Length > 0)
                {
                    strCondition = strCondition + " and (username like " + gFun.SqlLike(strKeywords)
                    + " or fullname like " + gFun.SqlLike(strKeywords) +

                    " or mobile like " + gFun.SqlLike(strKeywords) + " or email like " + gFun.SqlLike(strKeywords) +

                    ")";
                }

                // Disabled users are hidden only when the box is explicitly unchecked. A null,
                // indeterminate state leaves them in.
                if (chkShowDisabledUser.IsChecked == false)
                {
                    strCondition += " and forbid_login=0 ";
                }

                if (strCondition.Length > 0)
                {
                    strSQl += strCondition;
                }

                // Admins sort first, then by full name, and paging depends on this order being
                // stable between the load and each page shown.
                strSQl = strSQl + " order by is_admin desc,fullname asc ";

                // If the query throws, the message is shown and mDataTable keeps its previous
                // value. The caller then shows that old data, or fails in ShowCurPage when no
                // table was ever loaded.
                mDataTable = await MySqlUtil.GetDataTableAsync(strSQl);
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
            // mintTotalPage comes from the last ShowCurPage, so this relies on a page having been
            // shown first.
            mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }

        /// <summary>
        /// Because of the guard, clicking on page 1 changes nothing and does not redraw.
        /// </summary>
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
            // On the last page the click only re-stores the total and does not redraw.
            if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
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

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                // Enter raises the search button's Click event, so keyword searches follow the
                // same RefreshGrid path as clicking Search.
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores selection changes that happen before the first load, such as the one
            // InitCtrls may cause when filling the box.
            if (mDataTable == null)
            {
                return;
            }

            mintCurPage = 1;

            if (cboPageSize.SelectedValue != null)
            {
                // Saves the new size under the same key InitCtrls reads at startup.
                sysFun.WriteIniByMsgIDAndUser(300, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
            }

            ShowCurPage(mintCurPage);
        }

        /// <summary>
        /// The Image's Tag holds the row's user_id. A user still in use is refused before any
        /// confirmation, and the grid reloads only after DeleteUser reports success.
        /// </summary>
        private async void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strUserID = (sender as Image).Tag.ToString();

                if (await UserClass.IsUsing(strUserID))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30282"));
                    return;
                }

                var strUserName = await UserClass.GetUserName(strUserID);

                if (
                    MessageBox.Show(gFun.ReadTextFromLanguage("30020") + "\n" + gFun.ReadTextFromLanguage("10291") + strUserName, gFun.ReadTextFromLanguage("30021"),
                        MessageBoxButton.YesNo)
                        == MessageBoxResult.Yes
                    )
                {
                    if (await DeleteClass.DeleteUser(strUserID))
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
            // Numbers rows across pages. For example, with a page size of 10 on page 2, the first
            // row (index 0) gets header 0 + 1 + 1 * 10 = 11.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
        }

        /// <summary>
        /// Returns true when at least one role row exists for the current owner. The query stops
        /// after one row.
        /// </summary>
        private async Task<bool> ExistRole()
        {
            var sql = "select owner_id from role where owner_id=" + gVar.gstrOwnerID + " limit 0,1";

            return await MySqlUtil.ExistsAsync(sql);
        }

        private async void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The user-limit check runs first, so nothing else happens once the limit is
                // reached.
                if( await sysFun.IsOverRestrictedQtyOfUser(true))
                { return; }


                if (!await ExistRole())
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11803"));
                    // With no roles, the user dialog is skipped and the role tab opens with op
                    // type 1.
                    OpenRole(sender, e, 1); //if no role exists jump to new
                    return;
                }

                // Clears any leftover request so that only this dialog's feedback can open the
                // role tab afterwards.
                mblnNeedOpenNewRole = false;
                UserEditWindow oWindow = new UserEditWindow();
                oWindow.Owner = Window.GetWindow(this);

                
                // Mode 1 with no id here. ShowEdit passes 2 with an id and imgView passes 3.
                await oWindow.InitAsync(1, null);

                // ShowDialog blocks until the window closes, so the static flags checked below
                // reflect what happened in the dialog.
                oWindow.ShowDialog();

                //if need to refresh
                if (mblnNeedRefreshData)
                {
                    await RefreshGrid();
                }

                if (mblnNeedOpenNewRole)
                {
                    OpenRole(sender, e, 1);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// This is async void, so callers cannot await it or catch its errors, and it handles its
        /// own exceptions. Unlike btnAddNew_Click, it does not clear mblnNeedOpenNewRole before
        /// opening the dialog.
        /// </summary>
        private async void ShowEdit(object sender, RoutedEventArgs e, string strUserID)
        {
            try
            {
                UserEditWindow oWindow = new UserEditWindow();
                oWindow.Owner = Window.GetWindow(this);
                await oWindow.InitAsync(2, strUserID);
                oWindow.ShowDialog();

                //if need to refresh
                if (mblnNeedRefreshData)
                {
                    await RefreshGrid();
                }

                if (mblnNeedOpenNewRole)
                {
                    OpenRole(sender, e, 1);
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
                // The user_id comes from the clicked image's Tag, and an empty id opens nothing.
                string strUserID = (sender as Image).Tag.ToString();
                if (strUserID == null || strUserID.Length <= 0) { return; }
                ShowEdit(sender, e, strUserID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Mode 3 opens the same edit window. The grid is not reloaded afterwards.
        /// </summary>
        private async void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strUserID = (sender as Image).Tag.ToString();
                if (strUserID.Length <= 0) { return; }

                UserEditWindow oWindow = new UserEditWindow();
                oWindow.Owner = Window.GetWindow(this);
                await oWindow.InitAsync(3, strUserID);
                oWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens tab 301 in the hosting MainWindow with the op type and an optional role id, then
        /// clears the request flag. The cast assumes this control sits inside a MainWindow.
        /// </summary>
        private void OpenRole(object sender, RoutedEventArgs e, int intOpType, string strRoleID=null)
        {
            MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
            mainWindow.OpenTab(sender, e, 301, intOpType, strRoleID);

            //------------------------------------------
            mblnNeedOpenNewRole = false;
        }

        private void imgPerssion_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var strUserID = (sender as Image).Tag.ToString();
            // The role is looked up in the full mDataTable, not the current page. Users without a
            // role_id open nothing.
            var strRoleID = sysFun.GetDstValueFromDataTable(mDataTable, strUserID, "user_id", "role_id");

            if (strRoleID == null || strRoleID.Length <= 0) { return; }
            int intOpType =1;

            // Admins and holders of the UserEdit right get op type 2, and everyone else gets 3.
            // The initial 1 is always overwritten.
            if (
                gVar.gUser.IsAdmin == 1 ||
                gVar.gUser.UserEdit == 1
                )
            {
                intOpType = 2;
            }
            else
            {
                intOpType = 3;
            }

            OpenRole(sender, e, intOpType, strRoleID);
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Uses the values cached by grd_SelectionChanged. A double-click with no
                // selection, or on a row whose can_edit is not 1, does nothing.
                if (mstrUserID == null) { return; }

                if (mintCanEdit == 1)
                {
                    ShowEdit(sender, e, mstrUserID);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;

                if (grd.SelectedItem != null)
                {
                    DataRowView dr = (DataRowView)grd.SelectedItem;
                    mstrUserID = dr.Row["user_id"].ToString();
                    // can_edit is the value ShowCurPage wrote into the page table, so it reflects
                    // the signed-in user's rights for that row.
                    mintCanEdit = int.Parse(dr.Row["can_edit"].ToString());
                }
                else
                {
                    mstrUserID = null;
                    mintCanEdit = 0;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void btnResetPSW_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button's Tag holds the user_id, and the username for the confirmation comes
                // from mDataTable.
                var strUserID = (sender as Button).Tag.ToString();
                var strUserName = sysFun.GetDstValueFromDataTable(mDataTable, strUserID, "user_id", "username");

                if (
                    MessageBox.Show(gFun.ReadTextFromLanguage("30278") + "\n" + gFun.ReadTextFromLanguage("10291") + strUserName, gFun.ReadTextFromLanguage("30279"),
                    MessageBoxButton.YesNo)
                    == MessageBoxResult.Yes
                    )
                {
                    // The generated password is written to the psw column through parameters and
                    // then shown once in a message box.
                    var strNewPsw = GenerateResetPassword();

                    // Any non-negative result counts as success, so a result of zero still shows
                    // the new password.
                    if (await MySqlUtil.ExecuteNonQueryAsync("update user set psw=@psw where user_id=@user_id", null, null,
                        new MySqlParameter("@psw", strNewPsw),
                        new MySqlParameter("@user_id", strUserID)) >= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30280") + strNewPsw);
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds an 8-character string from a 56-character set of letters and digits. Each
        /// character comes from one random byte.
        /// </summary>
        internal static string GenerateResetPassword()
        {
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnpqrstuvwxyz23456789";
            var sb = new StringBuilder(8);
            var buffer = new byte[1];
            using (var rng = new RNGCryptoServiceProvider())
            {
                while (sb.Length < 8)
                {
                    rng.GetBytes(buffer);
                    // Rejects bytes at or above 256 - (256 % 56) = 224, so the remaining 224
                    // values map exactly four times onto each of the 56 characters. For example,
                    // byte 100 gives index 100 % 56 = 44, while byte 230 is discarded and redrawn.
                    if (buffer[0] >= 256 - (256 % chars.Length)) { continue; }
                    sb.Append(chars[buffer[0] % chars.Length]);
                }
            }
            return sb.ToString();
        }

        private void btnDiabledUser_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnRoles_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
            // Opens tab 305 with op type -1 in the hosting MainWindow, using the same cast as
            // OpenRole.
            mainWindow.OpenTab(sender, e, 305, -1);
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Only clears the text. The grid keeps its rows until the next search.
            txtKeywords.Text = "";
        }

        /// <summary>
        /// The page-size box takes priority over mintPageSize, which is refreshed from it here. A
        /// missing selection falls back to 10.
        /// </summary>
        private void ShowCurPage(int intCurPage)
        {
            try
            {
                var rowCount = mDataTable.Rows.Count;

                int intRecordBegin;
                int intRecordEnd;
                int intPageSize;
                int i;

                if (cboPageSize.SelectedValue == null)
                {
                    intPageSize = 10;
                }
                else
                {
                    intPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                }

                mintPageSize = intPageSize;
                txtTotalRecords.Text = Convert.ToString(rowCount);
                // Ceiling division, with a minimum of one page. For example, 23 rows at 10 per
                // page give 23 / 10 = 2, and the remainder 3 adds a third page. Zero rows give 0
                // pages, which becomes 1.
                mintTotalPage = rowCount / intPageSize;
                if (rowCount % intPageSize > 0) mintTotalPage = mintTotalPage + 1;
                if (mintTotalPage <= 0) mintTotalPage = 1;

                // Clamps only the local page number into 1..mintTotalPage before it is used for
                // the label and the row range.
                if (intCurPage < 1)
                {
                    intCurPage = 1;
                }
                else if (intCurPage > mintTotalPage)
                {
                    intCurPage = mintTotalPage;
                }

                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();

                // First and Prev are hidden on the first page, Next and Last on the last, and all
                // four when there is a single page.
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

                DataTable tbl = new DataTable();
                // Clone copies only the schema. ImportRow then copies the page's rows, so changes
                // to the flag columns stay out of mDataTable.
                tbl = mDataTable.Clone();

                // Row range for the page, with the end clamped to the last row. For example, page
                // 3 of 23 rows at size 10 gives begin 20, end 29 clamped to 22. With no rows, the
                // end is -1 and the loop copies nothing.
                intRecordBegin = intPageSize * (intCurPage - 1);
                if (intRecordBegin < 0) { intRecordBegin = 0; }
                intRecordEnd = intRecordBegin + intPageSize - 1;
                if (intRecordEnd > rowCount - 1) { intRecordEnd = rowCount - 1; }

                for (i = intRecordBegin; i <= intRecordEnd; i++)
                {
                    tbl.ImportRow(mDataTable.Rows[i]);
                }

                //=====================Control Button Visible
                for (i = 0; i < tbl.Rows.Count; i++)
                {
                    int intVisible_del = 0;

                    int intVisible_edit = 0;

                    int intVisible_permission = 0;

                    var strUserID = tbl.Rows[i]["user_id"].ToString();
                    var strUserName = tbl.Rows[i]["username"].ToString();

                    int intIs_admin = int.Parse(tbl.Rows[i]["is_admin"].ToString());
                    int intForbid_login = int.Parse(tbl.Rows[i]["forbid_login"].ToString());



                    // Admin rows can never be deleted. Other rows can be deleted by admins or
                    // holders of UserDelete, except the signed-in user's own row.
                    if (intIs_admin == 0)
                    {
                        if (
                            gVar.gUser.IsAdmin == 1 ||
                            gVar.gUser.UserDelete == 1
                            )
                        {
                            if (gVar.gUser.UserID != int.Parse(strUserID))
                            {
                                intVisible_del = 1;
                            }

                        }
                    }

                    if (
                         gVar.gUser.IsAdmin == 1 ||
                         gVar.gUser.UserEdit == 1
                        )
                    {
                        // In online-trial mode, the "demo" account is never editable. Otherwise
                        // admins may edit any row, and UserEdit holders may edit non-admin rows
                        // other than their own.
                        if (
                        gVar.gblnIsUsingOnlineTrial && strUserName.Equals("demo")
                        )
                        {
                            intVisible_edit = 0;
                        }
                        else if (gVar.gUser.IsAdmin == 1)
                        {
                            intVisible_edit = 1;
                        }
                        else if (gVar.gUser.UserID != int.Parse(strUserID))
                        {
                            if (intIs_admin == 0)
                            {
                                intVisible_edit = 1;
                            }
                        }
                    }



                    // The permission action needs a non-admin, login-enabled row that is not the
                    // signed-in user, editing rights, and a non-empty role name. A user without a
                    // joined role gets an empty role_name_new.
                    if (intIs_admin == 0)
                    {
                        if (intForbid_login == 0)
                        {
                            if (gVar.gUser.UserID != int.Parse(strUserID))
                            {
                                if (
                                    gVar.gUser.IsAdmin == 1 ||
                                    gVar.gUser.UserEdit == 1
                                    )
                                {
                                    if (
                                        tbl.Rows[i]["role_name_new"].ToString() != null &&
                                        tbl.Rows[i]["role_name_new"].ToString().Length > 0
                                        )
                                    {
                                        intVisible_permission = 1;
                                    }
                                }
                            }
                        }
                    }
                    tbl.Rows[i]["can_delete"] = intVisible_del;
                    tbl.Rows[i]["can_edit"] = intVisible_edit;
                    tbl.Rows[i]["visible_permission"] = intVisible_permission;
                    // Password reset is offered only on rows that are editable and not admin rows.
                    tbl.Rows[i]["visible_reset_psw"] = (intVisible_edit == 1 && intIs_admin == 0);
                }

                // The grid binds to this page table's view, so the table must be fully filled
                // before this assignment.
                grd.ItemsSource = tbl.DefaultView;
                tbl.Dispose();

                // Clears any refresh request, since the grid has just been redrawn.
                if (mblnNeedRefreshData) { mblnNeedRefreshData = false; }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
