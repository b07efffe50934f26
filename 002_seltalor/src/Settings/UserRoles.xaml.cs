/*
 * Shows the current owner's roles in a grid that pages on the client side. LoadDataFromDB runs one
 * query for all matching rows into mDataTable, adding constant can_add, can_edit and can_delete
 * columns worked out from the current user's rights. ShowCurPage cuts that cached table down to
 * the page being shown, so the paging buttons and the page-size box never query again. RefreshGrid
 * goes back to page 1, reloads, redraws and clears gVar.NeedRefresh_Roles. The row icons and
 * double-click open a role tab in MainWindow, or clone or delete a role through shared helpers.
 * InitAsync has to be called after construction, because the constructor only builds the XAML.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.Util;
using MySqlConnector;

namespace seltalor.Settings
{
 /// <summary>
 /// UserRoles.xaml 的交互逻辑
 /// </summary>
 public partial class UserRoles : UserControl
 {

  /// <summary>
  /// One-based page number being shown. ShowCurPage clamps the value it is given only in a local
  /// copy and never writes it back here.
  /// </summary>
  private int mintCurPage = 1;
  /// <summary>
  /// Page size last applied by ShowCurPage. grd_LoadingRow uses it to number rows across pages.
  /// </summary>
  private int mintPageSize = 10;
  /// <summary>
  /// Page count from the last ShowCurPage. It is at least 1 once a table has been shown, and 0
  /// before that.
  /// </summary>
  private int mintTotalPage = 0;
  /// <summary>
  /// True until the first Loaded event ends. That first load is left to InitAsync, and only later
  /// Loaded events may reload.
  /// </summary>
  private bool mblnIsFirstTimeLoading = true;
  /// <summary>
  /// role_id of the selected grid row, or null when nothing is selected. Only grd_MouseDoubleClick
  /// reads it.
  /// </summary>
  private string mstrRoleID;
  /// <summary>
  /// Every row matching the current filter. It stays null until a load succeeds, which makes
  /// cboPageSize_SelectionChanged do nothing until then.
  /// </summary>
  private DataTable mDataTable;


  public UserRoles()
  {
   InitializeComponent();
  }

  /// <summary>
  /// The page-size box is filled before RefreshGrid because ShowCurPage reads its selected value.
  /// The wait cursor is cleared in finally even when loading fails.
  /// </summary>
  public async Task InitAsync()
  {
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
  /// Later Loaded events, such as coming back to this control, reload only when another screen has
  /// set gVar.NeedRefresh_Roles. The first event just clears mblnIsFirstTimeLoading.
  /// </summary>
  private async void UserControl_Loaded(object sender, RoutedEventArgs e)
  {
   try
   {
    //在载入窗口时，加入鼠标事件
    if (!mblnIsFirstTimeLoading)
    {
     //通过界面导航进入的
     if (gVar.NeedRefresh_Roles)
     {
      await RefreshGrid();
     }
    }
   }
   catch (Exception ex)
   {
    MessageBox.Show(ex.Message);
   }
   finally
   {
    if (mblnIsFirstTimeLoading)
    {
     //以后只从当前控件初始化加载
     this.mblnIsFirstTimeLoading = false;
    }
    Mouse.OverrideCursor = null;
   }
  }

  /// <summary>
  /// Admins, and users with UserAdd = 1, see the Add button; everyone else has it collapsed.
  /// </summary>
  private void Permission()
  {
   try
   {
    if ((gVar.gUser.IsAdmin == 1) || (gVar.gUser.UserAdd == 1))
    {
     btnAddNew.Visibility = Visibility.Visible;
    }
    else
    {
     btnAddNew.Visibility = Visibility.Collapsed;
    }
   }
   catch (Exception ex)
   {
    MessageBox.Show(ex.Message);
   }
  }

  /// <summary>
  /// Fills the page-size box from the PAGE_SIZE value saved for 0305 and the current user, falling
  /// back to "10".
  /// </summary>
  private void InitCtrls()
  {
   try
   {
    //加载每页行数
    sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(0305, "PAGE_SIZE", 10.ToString()), 500);
   }
   catch (Exception ex)
   {
    MessageBox.Show(ex.Message);
   }
  }


  private async Task LoadDataFromDB()
  {
   try
   {
    string sqlText = "select role_id,role_name,description ";
    // Each flag is a constant on every row, so every row carries the same rights; a non-admin with
    // UserEdit = 1 and UserDelete = 0 gets can_edit 1 and can_delete 0 on all rows.
    if ((gVar.gUser.IsAdmin == 1) || (gVar.gUser.UserAdd == 1))
    {
     sqlText += ",1 as can_add";
    }
    else
    {
     sqlText += ",0 as can_add";
    }

    if ((gVar.gUser.IsAdmin == 1) || (gVar.gUser.UserEdit == 1))
    {
     sqlText += ",1 as can_edit";
    }
    else
    {
     sqlText += ",0 as can_edit";
    }

    if ((gVar.gUser.IsAdmin == 1) || (gVar.gUser.UserDelete == 1))
    {
     sqlText += ",1 as can_delete";
    }
    else
    {
     sqlText += ",0 as can_delete";
    }


    sqlText += " from role " + //
            "  where owner_id=" + gVar.gstrOwnerID;

    string strFilter_Where = "";
    List<MySqlParameter> parameters = new List<MySqlParameter>();
    string keywords = txtKeywords.Text.Trim();
    // The keyword is wrapped in % on both sides and matched against name or description, so "adm"
    // becomes "%adm%" and matches "Administrator".
    if (keywords.Length > 0)
    {
     strFilter_Where += //
      " and (role_name like @keywords or description like @keywords)";
     parameters.Add(new MySqlParameter("@keywords", "%" + keywords + "%"));
    }

    if (strFilter_Where.Length > 0)
    {
     sqlText += strFilter_Where;
    }

    // Sorting is done in SQL, and paging later slices mDataTable in this order.
    sqlText += " order by role_name asc ";


    // If the query throws, the error is shown and mDataTable keeps its earlier contents, or stays
    // null.
    mDataTable = await MySqlUtil.GetDataTableAsync(sqlText, null, null, parameters.ToArray());
   }
   catch (Exception ex)
   {
    MessageBox.Show(ex.Message);
   }
  }



  private void btnFirstPage_Click(object sender, RoutedEventArgs e)
  {
   mintCurPage = 1;
   this.ShowCurPage(mintCurPage);
  }
  private void btnLastPage_Click(object sender, RoutedEventArgs e)
  {
   mintCurPage = mintTotalPage;
   this.ShowCurPage(mintCurPage);
  }
  private void btnPrevPage_Click(object sender, RoutedEventArgs e)
  {
   // Prev and Next move only inside 1..mintTotalPage; at an edge they re-clamp the field without
   // redrawing.
   if (mintCurPage > 1)
   {
    mintCurPage -= 1;
    this.ShowCurPage(mintCurPage);
   }
   else if (mintCurPage < 1)
   {
    mintCurPage = 1;
   }
  }
  private void btnNextPage_Click(object sender, RoutedEventArgs e)
  {
   if (mintCurPage < mintTotalPage)
   {
    mintCurPage += 1;
    this.ShowCurPage(mintCurPage);
   }
   else if (mintCurPage >= mintTotalPage)
   {
    mintCurPage = mintTotalPage;
   }
  }

  private async void btnSearch_Click(object sender, RoutedEventArgs e)
  {
   await RefreshGrid();
  }

  private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
  {
   // Enter raises btnSearch's Click event, so it follows the same reload path as clicking Search.
   if (e.Key == Key.Return)
   {
    // Call your Button Event
    btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
   }
  }

  private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
  {
   if (mDataTable == null)
   {
    return;
   }

   // A new page size is saved for this user and shows page 1 again by re-slicing the cached table,
   // with no query.
   mintCurPage = 1;
   if (cboPageSize.SelectedValue != null)
   {

    sysFun.WriteIniByMsgIDAndUser(0305, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
   }
   ShowCurPage(mintCurPage);
  }

  private async void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
  {
   try
   {
    // The clicked icon's Tag is used as the role_id of its row.
    string strRoleID = (sender as Image).Tag.ToString();
    // A role that is still in use is refused before any confirmation is asked.
    if (await UserClass.IsRoleUsing(strRoleID))
    {
     MessageBox.Show(gFun.ReadTextFromLanguage("11799"));
     return;
    }

    // The role name for the confirmation prompt is looked up by role_id in the cached table.
    string caption = sysFun.GetDstValueFromDataTable(
    mDataTable,
        strRoleID,
        "role_id",
        "role_name");
    if (MessageBox.Show(gFun.ReadTextFromLanguage("30020") + "\n(" + caption + ")", gFun.ReadTextFromLanguage("30021"),//
                                      MessageBoxButton.YesNo) == MessageBoxResult.Yes)
    {
     if (await DeleteClass.DeleteRole(strRoleID))
     {
      MessageBox.Show(gFun.ReadTextFromLanguage("30018"));
      // Reloads after a delete so the row count and page count drop the removed role.
      await RefreshGrid();
     }
    }
   }
   catch (Exception ex)
   {
    MessageBox.Show(ex.Message);
   }
  }
  /// <summary>
  /// Row numbers run on across pages: at page size 10, the third row of page 2 gets 2 + 1 + (2 - 1)
  /// * 10 = 13.
  /// </summary>
  private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
  {
   //序列号从1开始
   e.Row.Header = e.Row.GetIndex() + 1 + ((this.mintCurPage - 1) * mintPageSize);
  }

  private void btnAddNew_Click(object sender, RoutedEventArgs e)
  {
   OpenRole(sender, e, 1);
  }
  /// <summary>
  /// Callers pass 1 from Add, 2 from Edit and after a clone, and 3 from View; double-click passes 2
  /// or 3. The refresh here runs only if the flag is already set when OpenTab returns; otherwise a
  /// later Loaded event acts on it.
  /// </summary>
  private async void OpenRole(object sender, RoutedEventArgs e, int intOpType, string strRoleID = null)
  {
   MainWindow owner = (MainWindow)Window.GetWindow(this);
   owner.OpenTab(sender, e, 00301, intOpType, strRoleID);
   if (gVar.NeedRefresh_Roles)
   {
    await RefreshGrid();
   }
  }

  private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
  {
   try
   {
    string strRoleID = (sender as Image).Tag.ToString();
    if (strRoleID != null && strRoleID.Length > 0)
    {
     OpenRole(sender, e, 2, strRoleID);
    }
   }
   catch (Exception ex)
   {
    MessageBox.Show(ex.Message);
   }
  }

  private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
  {
   try
   {
    string strRoleID = (sender as Image).Tag.ToString();
    if (strRoleID.Length > 0)
    {
     OpenRole(sender, e, 3, strRoleID);
    }
   }
   catch (Exception ex)
   {
    MessageBox.Show(ex.Message);
   }
  }
  private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
  {
   try
   {

    // Uses the selection tracked by grd_SelectionChanged. Admins and users with UserEdit = 1 open
    // the role in mode 2, and everyone else opens it in mode 3.
    if (mstrRoleID == null)
    {
     return;
    }
    int intOpType;
    if ((gVar.gUser.IsAdmin == 1) || (gVar.gUser.UserEdit == 1))
    {
     intOpType = 2;
    }
    else
    {
     intOpType = 3;
    }
    OpenRole(sender, e, intOpType, mstrRoleID);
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

  private async void imgClone_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
  {
   try
   {
    string strOldRowID = (sender as Image).Tag.ToString();
    if (strOldRowID != null && strOldRowID.Length > 0)
    {
     // A null id means no clone was made, so there is no refresh and no follow-up tab.
     string strNewRowID = await sysFun.CloneTableRow("role", "role_id", strOldRowID, "role_name");
     if (strNewRowID != null)
     {
      await RefreshGrid();
      // The grid is reloaded first so the new row is listed; after the OK-only prompt, the clone
      // opens in mode 2.
      if (MessageBox.Show(gFun.ReadTextFromLanguage("11807") + "\n" + gFun.ReadTextFromLanguage("11808"), "", //
                MessageBoxButton.OK, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
      {
       OpenRole(sender, e, 2, strNewRowID);
      }
     }
    }
   }
   catch (Exception ex)
   {
    MessageBox.Show(ex.Message);
   }
  }

  private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
  {
   try
   {
    gVar.SmallTooltip.IsOpen = false;

    if (grd.SelectedItem != null)
    {
     DataRowView dr = (DataRowView)grd.SelectedItem;
     // A DataRow lookup by name falls back to a case-insensitive match, so "role_Id" finds the
     // role_id column.
     mstrRoleID = dr.Row["role_Id"].ToString();
    }
    else
    {
     mstrRoleID = null;
    }

   }
   catch (Exception ex)
   {
    MessageBox.Show(ex.Message);
   }
  }

  private async Task RefreshGrid()
  {
   try
   {
    // Starts at page 1 before loading so a smaller result never leaves the view past its last
    // page.
    mintCurPage = 1;


    await LoadDataFromDB();
    ShowCurPage(mintCurPage);

    //刷新完成
    gVar.NeedRefresh_Roles = false;

   }
   catch (Exception ex)
   {
    MessageBox.Show(ex.Message);
   }
  }
  private void ShowCurPage(int intCurPage)
  {
   try
   {
    // The page size comes from the box's selected value, or 10 when nothing is selected.
    int intPageSize;
    //每页行数
    if (cboPageSize.SelectedValue == null)
    {
     intPageSize = 10;
    }
    else
    {
     intPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
    }
    mintPageSize = intPageSize;

    //总行数
    int intNumRows = mDataTable.Rows.Count;

    //总记录数
    txtTotalRecords.Text = Convert.ToString(intNumRows);

    //总页数
    mintTotalPage = intNumRows / intPageSize;
    // Rounds the page count up: 23 rows at size 10 give 2, plus 1 for the remainder, so 3. An
    // empty table gives 0, which the next check raises to 1.
    if (intNumRows % intPageSize > 0)
    {
     mintTotalPage += 1;
    }
    if (mintTotalPage <= 0)
    {
     mintTotalPage = 1;
    }

    //显示当前游标位置
    if (intCurPage < 1)
    {
     intCurPage = 1;
    }
    else if (intCurPage > mintTotalPage)
    {
     intCurPage = mintTotalPage;
    }
    // Buttons follow the position: one page hides all four, the first page hides First and Prev,
    // middle pages show all four, and the last page hides Next and Last.
    txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();

    //显示字符串
    if (mintTotalPage == 1)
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

    //Error:Not target rowed Data grid
    //Ref:https://stackoverflow.com/questions/6430829/dynamically-binding-datarow-to-datagrid
    //当前页的行
    DataTable dt = mDataTable.Clone();
    // Copies only this page's rows into an empty clone of mDataTable's columns. Page 3 of 23 rows
    // at size 10 gives intStart 20 and intEnd min(30, 23) = 23, so rows 20 to 22.
    int intStart = intPageSize * (intCurPage - 1);
    int intEnd = Math.Min(intStart + intPageSize, intNumRows);
    for (int i = intStart; i < intEnd; i++)
    {
     dt.ImportRow(mDataTable.Rows[i]);
    }
    grd.ItemsSource = dt.DefaultView;

   }
   catch (Exception ex)
   {
    MessageBox.Show(ex.Message);
   }
  }
 }
}
