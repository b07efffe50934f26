/*
 * Static helpers for a goods lookup popup that hangs off a text box in a DataGrid, and for
 * arrow-key movement between grid cells. Typing in the goods-name box calls
 * SearchTextBox_TextChanged. That method loads page 1 of matching goods through
 * GetDataTableByKeywords, binds it to the ListView, and places the popup below the box, or above
 * it when IsEnoughSpaceBelow reports too little room. Key handlers pass focus between the search
 * box, the popup list and neighbouring grid rows, and the paging buttons call ListViewPaging. The
 * current-page, total-page and record-count TextBlocks are the shared paging state:
 * GetDataTableByKeywords writes them, and ListViewPaging and ShowPic read them back. Most handlers
 * catch exceptions and show the message in a MessageBox instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Data.Common;
using System.Windows.Controls.Primitives;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using NPOI.HSSF.Record;
using NPOI.Util;

namespace seltalor.Util
{
    public class GridClass
    {

        /// <summary>
        /// Positions of the model and spec columns in the ListView's GridView. SetListViewVisible
        /// hides these columns by index, so the values must match the column order declared in the
        /// view.
        /// </summary>
        private const int INDEX_MODEL = 3;
        private const int INDEX_SPEC = 4;

        /// <summary>
        /// Pages the popup list: 1 = first, 2 = back, 3 = next, 4 = last. Any other value returns
        /// before querying, and the finally block still re-enables the button. The page size is
        /// fixed at 20. The sender is expected to be the clicked Image, which stays disabled while
        /// the query runs so repeated clicks do not start overlapping loads.
        /// </summary>
        public static async void ListViewPaging(int intPageDirection, object sender, ListView lsv,
            TextBlock txtCurPage, TextBlock txtTotalPage, TextBlock txtTotalRecords, string strKeywords)
        {
            try
            {
                // Disable the image button
                (sender as Image).IsEnabled = false;

                // These values are the ones the last GetDataTableByKeywords call wrote;
                // non-numeric text throws and is reported by the catch.
                int intCurPage = int.Parse(txtCurPage.Text);
                int intTotalPage = int.Parse(txtTotalPage.Text);
                switch (intPageDirection)
                {
                    case 1: // first page
                        intCurPage = 1;
                        break;
                    case 4: // last page
                        intCurPage = intTotalPage;
                        break;
                    case 2: // back
                        intCurPage--;
                        if (intCurPage <= 0)
                        {
                            intCurPage = 1;
                        }
                        break;
                    case 3: // next
                        intCurPage++;
                        // Example: current page 3 of 3 with "next" gives 4, which is clamped back
                        // to 3, and the same page is queried again.
                        if (intCurPage > intTotalPage)
                        {
                            intCurPage = intTotalPage;
                        }
                        break;
                    default:
                        return;
                }
                // With no matching records the total page count is 0, so "last" gives 0 and "next"
                // goes 1 → 2 → 0. Clamping to 1 keeps the LIMIT offset at 0 instead of -20.
                if (intCurPage < 1)
                {
                    intCurPage = 1;
                }
                {
                    ListView listView = lsv;
                    // Passes true so the wait cursor shows during the reload; the call also
                    // rewrites the three paging TextBlocks.
                    System.Data.DataTable dataTable = await GetDataTableByKeywords(strKeywords, intCurPage, 20,
                        txtCurPage, txtTotalPage, txtTotalRecords, true);
                    listView.ItemsSource = (System.Collections.IEnumerable)dataTable.DefaultView;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Enable back the image button
                (sender as Image).IsEnabled = true;
            }
        }

        /// <summary>
        /// Hides the model and spec columns by setting their width to 0 when the system parameters
        /// disable them. The query still returns empty model and spec columns in that case, so the
        /// column bindings keep resolving. If the view is not a GridView, the cast yields null and
        /// the resulting exception is shown in a message box.
        /// </summary>
        public static void SetListViewVisible(ListView lsv)
        {
            try
            {
                GridView gridView = lsv.View as GridView;
                //Model
                if (!gVar.SysPara.EnabledModel)
                {
                    gridView.Columns[INDEX_MODEL].Width = 0;
                }
                //Spec
                if (!gVar.SysPara.EnabledSpec)
                {
                    gridView.Columns[INDEX_SPEC].Width = 0;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns the goods_id of the selected row as a string, or null when nothing is selected
        /// or an exception was shown. The items are cast to DataRowView, which matches the
        /// DataTable.DefaultView that this class binds as ItemsSource.
        /// </summary>
        public static string lsv_SelectionChanged(object sender)
        {
            ListView lsv;
            string strValue = null;
            try
            {
                lsv = sender as ListView;
                if (lsv.SelectedItem != null)
                {
                    strValue = ((System.Data.DataRowView)lsv.SelectedItem).Row["goods_id"].ToString();
                }
                else
                {
                    strValue = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strValue;
        }

        /// <summary>
        /// Only a lower bound on the index is checked; an index past the end makes Items[intIndex]
        /// throw, and the catch reports it.
        /// </summary>
        public static void ListViewScrollIntoRow(ListView lsv, int intIndex, bool blnSelectRow = false)
        {
            try
            {
                //Move focus to the first row in the listview and select it.
                if (intIndex >= 0 && lsv.Items.Count > 0)
                {
                    // Under virtualization ContainerFromIndex returns null for rows that have no
                    // generated container yet. In that case the row is scrolled into view and the
                    // layout is forced, so the second lookup can find it.
                    ListViewItem firstItem = (ListViewItem)lsv.ItemContainerGenerator.ContainerFromIndex(intIndex);
                    if (firstItem == null)
                    {
                        lsv.ScrollIntoView(lsv.Items[intIndex]);
                        lsv.UpdateLayout();
                        firstItem = (ListViewItem)lsv.ItemContainerGenerator.ContainerFromIndex(intIndex);
                    }
                    // Without blnSelectRow the row is only brought into view. With it, selecting
                    // and focusing the container moves keyboard focus into the list.
                    if (firstItem != null && blnSelectRow)
                    {
                        firstItem.IsSelected = true;
                        firstItem.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Converts the popup's PlacementRectangle top-left from PlacementTarget coordinates into
        /// screen coordinates; the popup's own size plays no part in the result.
        /// </summary>
        public static Point GetPopupScreenCoordinates(Popup popup)
        {
            var popupSize = new Size(popup.Child.DesiredSize.Width, popup.Child.DesiredSize.Height);
            var location = new Point(popup.PlacementRectangle.TopLeft.X, popup.PlacementRectangle.TopLeft.Y);
            return popup.PlacementTarget.PointToScreen(location);
        }

        /// <summary>
        /// Works out whether the popup panel fits between the popup's top and the bottom of the
        /// primary screen. PointToScreen gives the grid origin in device pixels, which is divided
        /// by gVar.gdblScreenScale before being compared with PrimaryScreenHeight. Example: grid
        /// top at 600 px, scale 1.5 → 400; VerticalOffset 250 → 650; screen 1080 → 430 left; a
        /// 300-high panel fits, so the result is true.
        /// </summary>
        public static bool IsEnoughSpaceBelow(Popup popup, StackPanel sp, DataGrid grd, int intRowIndex)
        {
            Point pointScreenRelativetoGrd = grd.PointToScreen(new Point(0, 0));
            double dblPositionY = pointScreenRelativetoGrd.Y / gVar.gdblScreenScale;
            //get the height of the stackpanel
            double dblPanelHeight = sp.ActualHeight;
            //get the remaining space for the whole window
            double dblFixedScreenHeight = System.Windows.SystemParameters.PrimaryScreenHeight; // default

            // The caller has set VerticalOffset to the bottom of the search box relative to the
            // grid, so this sum approximates the popup's top edge on screen.
            double dblPositionY1 = dblPositionY + popup.VerticalOffset; // near location from bottom
            double dblBottomRemainingSpace = dblFixedScreenHeight - dblPositionY1;
            if ((dblBottomRemainingSpace >= dblPanelHeight))
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        //*****************************************************
        //Create the popup event for the searchingbox in the datagrid
        public static async void SearchTextBox_TextChanged(TextBox txtGoodsName, DataGrid grd, int intRowIndex, Popup pop, ListView lsv, StackPanel sp,
        TextBlock txtCurPage, TextBlock txtTotalPage, TextBlock txtTotalRecords, bool blnHideNotTrackingInvenotryGoods = false)
        {
            // Always loads page 1 without the wait cursor. Because this is async void, a caller
            // continues as soon as the first await yields, possibly before ItemsSource has been
            // replaced.
            try
            {

                string strKeywords = txtGoodsName.Text;
                {
                    ListView listView = lsv;
                    System.Data.DataTable dataTable = await GetDataTableByKeywords(strKeywords, 1, 20, txtCurPage, txtTotalPage,
                        txtTotalRecords, false, blnHideNotTrackingInvenotryGoods);
                    listView.ItemsSource = (System.Collections.IEnumerable)dataTable.DefaultView;
                }

                // The text box position in grid coordinates. The offsets below only line up with
                // the box when the popup is placed relative to grd.
                Point pointRelativetoGrd = txtGoodsName.TranslatePoint(new Point(), grd);

                pop.HorizontalOffset = pointRelativetoGrd.X;
                // The first placement puts the popup directly under the box: the box top plus the
                // box height.
                pop.VerticalOffset = pointRelativetoGrd.Y + txtGoodsName.ActualHeight;
                if (!pop.IsOpen)
                {
                    // The popup must be open so the panel gets a real ActualHeight before the
                    // space check.
                    pop.IsOpen = true;
                }
                //Adjust the popup location if it exceedes the remaning space below
                if (!IsEnoughSpaceBelow(pop, sp, grd, intRowIndex))
                {
                    // Flips the popup above the box, keeping a 10-unit gap. Example: box top 250
                    // and panel 300 give -60, so the popup extends above the grid's top edge.
                    pop.VerticalOffset = pointRelativetoGrd.Y - sp.ActualHeight - 10;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        //*****************************************************
        //handle the searching textbox for the datagrid
        //*****************************************************
        public static void HandletxtGoodsNamePreviewDown(object sender, System.Windows.Input.KeyEventArgs e, DataGrid grd, int intRowIndex, Popup pop, ListView lsv, StackPanel sp,
        TextBlock txtCurPage, TextBlock txtTotalPage, TextBlock txtTotalRecords, bool blnHideNotTrackingInvenotryGoods = false)
        {
            // Keyboard routing for the search box. Up/Down move to the same-named box in the
            // neighbouring grid row while the popup is closed, and select the first list row while
            // it is open. Return opens the popup and selects its first row. Escape closes the
            // popup. These four keys are always marked handled; other keys pass through untouched.
            try
            {
                if (e.Key == System.Windows.Input.Key.Down || e.Key == System.Windows.Input.Key.Up)
                {
                    e.Handled = true;
                    //***1. Down key=======================================================LOOK UP SELECT ITEM
                    if (!pop.IsOpen)
                    {
                        //Move focus in DataGrid
                        HandleUpDownKey(sender, e, grd);
                    }
                    else
                    {
                        // ItemsSource can be null when the list was cleared after an earlier
                        // browse; the search is rerun with the current box text to refill it.
                        if (lsv.ItemsSource == null)
                        {
                            //Refill ItemSource when broswered again
                            SearchTextBox_TextChanged(sender as TextBox, grd, intRowIndex, pop, lsv, sp, txtCurPage, txtTotalPage, txtTotalRecords, blnHideNotTrackingInvenotryGoods);
                        }
                        // Selecting row 0 moves keyboard focus into the list, so further arrows
                        // are handled by ListViewPreviewKeyDown.
                        ListViewScrollIntoRow(lsv, 0, true);
                    }
                }
                else if (e.Key == System.Windows.Input.Key.Return)
                {
                    //When popup is opened, cannot handled by textbox preview event
                    e.Handled = true;
                    // The search call is not awaited, so the row selection right after it may act
                    // on the previous items if the query has not completed yet.
                    if (!pop.IsOpen)
                    {
                        //Show popup                        
                        SearchTextBox_TextChanged(sender as TextBox, grd, intRowIndex, pop, lsv, sp, txtCurPage, txtTotalPage, txtTotalRecords, blnHideNotTrackingInvenotryGoods);
                        //select the first row of itempsource
                        ListViewScrollIntoRow(lsv, 0, true);
                    }
                    else
                    {
                        //enter is allowable in the listview                        
                    }
                }
                else if (e.Key == System.Windows.Input.Key.Escape)
                {
                    // Escape is swallowed even when the popup is already closed.
                    e.Handled = true;
                    if (pop.IsOpen)
                    {
                        pop.IsOpen = false;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        //*****************************************************
        //*****************************************************
        //handle the popup listview to move its focus and enter
        //*****************************************************
        public static void ListViewPreviewKeyDown(ListView lsv, Popup pop, TextBox txtGoodsName, System.Windows.Input.KeyEventArgs e)
        {
            // Arrow handling inside the popup list. Down with nothing selected (index -1) selects
            // row 0. Down on the last row, including an empty list where both sides equal -1, is
            // swallowed so focus stays in the list. Up on row 0 returns focus to the search box.
            // Return is left unhandled so it reaches the list's other handlers. Any other key
            // moves focus back to the search box and returns before the scroll step.
            Boolean blnNeedScroll = false;
            try
            {
                if (e.Key == System.Windows.Input.Key.Down)
                {
                    if (lsv.SelectedIndex < lsv.Items.Count - 1)
                    {
                        //Move focus in ListView
                        lsv.SelectedIndex = lsv.SelectedIndex + 1;
                        if (lsv.SelectedIndex <= lsv.Items.Count - 1)
                        {
                            blnNeedScroll = true;
                        }
                        e.Handled = true;
                    }
                    else if (lsv.SelectedIndex == lsv.Items.Count - 1)
                    {
                        e.Handled = true;
                    }
                }
                else if (e.Key == System.Windows.Input.Key.Up)
                {
                    if (lsv.SelectedIndex > 0)
                    {
                        //Move focus in ListView
                        lsv.SelectedIndex = lsv.SelectedIndex - 1;
                        // Marks the new row for scrolling so its container is realized and focused
                        // by ListViewScrollIntoRow.
                        blnNeedScroll = true;
                        e.Handled = true;
                    }
                    else if (lsv.SelectedIndex == 0)
                    {
                        if (txtGoodsName != null)
                        {
                            //Jump to the input cell
                            txtGoodsName.Focus();
                        }
                        e.Handled = true;
                    }
                }
                else if (e.Key == System.Windows.Input.Key.Escape)
                {
                    // Escape both closes the popup and puts the caret back in the search box.
                    if (pop.IsOpen)
                    {
                        pop.IsOpen = false;
                    }
                    txtGoodsName.Focus();
                    e.Handled = true;
                }
                else if (e.Key == System.Windows.Input.Key.Return)
                {
                    e.Handled = false;
                }
                else
                {
                    txtGoodsName.Focus();

                    e.Handled = false;
                    return;
                }
                //Scroll lsv
                if (blnNeedScroll)
                {
                    // Scrolling and focusing the newly selected container keeps keyboard focus on
                    // the highlighted row, so the next arrow press continues from there.
                    ListViewScrollIntoRow(lsv, lsv.SelectedIndex, true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        //*****************************************************
        //*****************************************************
        public static async Task<System.Data.DataTable> GetDataTableByKeywords(string strKeywords, int intPageNo,
        int intPageSize, TextBlock txtCurPage, TextBlock txtTotalPage, TextBlock txtTotal, bool blnShowCursorsWait = false,
            bool blnHideNotTrackingInvenotryGoods = false)
        {
            // Builds and runs two queries that share one FROM and WHERE: one page of goods ordered
            // by goods_code with LIMIT offset,size, and a count of all matches. The count is
            // turned into a page total, and the page number, page total and count are written to
            // the TextBlocks. The owner filter is bound as the @owner_id parameter in both
            // queries. On an exception the message is shown and dt keeps whatever it held, so null
            // if the page query never completed; the wait cursor is reset in either case.
            System.Data.DataTable dt = null;
            try
            {
                if (blnShowCursorsWait)
                {
                    // add to show cursor changed when search goods 
                    Mouse.OverrideCursor = Cursors.Wait;
                }

                string strSQL = "select goods.goods_id,goods_code,barcode,goods_name,goods.remark,goods_pic.small_pic";
                // Packs the id and a picture flag into one column for the image Tag that ShowPic
                // reads. Example: goods 57 with a small picture gives "57-1"; without one it gives
                // "57-0".
                strSQL += ",concat_ws('-', goods.goods_id,if (isnull(goods_pic.small_pic),'0','1')) as goods_id_and_pic_tag";
                // A constant 0 column, so rows carry an IsSelected field from the start.
                strSQL += ", 0 as IsSelected ";
                if (gVar.SysPara.EnabledModel)
                {
                    strSQL += ",goods.model";
                }
                else
                {
                    // When model is disabled, an empty CHAR(50) column named model keeps the
                    // result shape the same for bindings; spec is handled the same way below.
                    strSQL += ",CAST('' AS CHAR(50)) as model";
                }
                if (gVar.SysPara.EnabledSpec)
                {
                    strSQL += ",goods.spec";
                }
                else
                {
                    strSQL += ",CAST('' AS CHAR(50)) as spec";
                }
                // The goods_detail column and join are only added together, which keeps the select
                // list consistent with the FROM clause built below.
                if (gVar.SysPara.EnabledMultiProductPic)
                {
                    strSQL += ",goods_detail.detail ";
                }
                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    if (gVar.SysPara.EnabledGoodsUDF1)
                    {
                        strSQL += ",goods.udf1 as goods_udf1";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF2)
                    {
                        strSQL += ",goods.udf2 as goods_udf2";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF3)
                    {
                        strSQL += ",goods.udf3 as goods_udf3";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF4)
                    {
                        strSQL += ",goods.udf4 as goods_udf4";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF5)
                    {
                        strSQL += ",goods.udf5 as goods_udf5";
                    }
                }
                string strFromTable = " from goods  left join goods_pic on goods_pic.goods_id=goods.goods_id ";
                if (gVar.SysPara.EnabledMultiProductPic)
                {
                    strFromTable += " left join goods_detail on goods_detail.goods_id=goods.goods_id";
                }
                strSQL += strFromTable;
                // Goods are limited to the current owner and to rows with is_valid = 1. Every
                // later condition is ANDed onto this clause.
                string strWhere = " where goods.owner_id=@owner_id and goods.is_valid=1 ";
                if (blnHideNotTrackingInvenotryGoods)
                {
                    // The inventory-tracking fragment goes into strWhere, so the count query
                    // applies the same filter as the page query.
                    strWhere += sysFun.GetWhereForTrackInventory(blnHideNotTrackingInvenotryGoods);
                }
                // An empty keyword adds no search condition and lists every valid goods of the
                // owner. A null keyword throws here, is reported by the catch and yields null.
                if (strKeywords.Length > 0)
                {
                    // The parenthesis opened here is closed after the last optional column. This
                    // keeps the ORs from escaping the owner and is_valid conditions.
                    strWhere = strWhere + " and (goods.goods_name like " + gFun.SqlLike(strKeywords) + " or goods.goods_code like " + gFun.SqlLike(strKeywords) + " or goods.remark like " + gFun.SqlLike(strKeywords);
                    if (gVar.SysPara.EnabledModel)
                    {
                        strWhere = strWhere + " or goods.model like " + gFun.SqlLike(strKeywords);
                    }
                    if (gVar.SysPara.EnabledSpec)
                    {
                        strWhere = strWhere + " or goods.spec like " + gFun.SqlLike(strKeywords);
                    }
                    if (gVar.SysPara.EnabledBarcode)
                    {
                        strWhere = strWhere + " or goods.barcode like " + gFun.SqlLike(strKeywords);
                    }
                    if (gVar.SysPara.EnabledGoodsUDF)
                    {
                        if (gVar.SysPara.EnabledGoodsUDF1)
                        {
                            strWhere = strWhere + " or goods.udf1 like " + gFun.SqlLike(strKeywords);
                        }
                        if (gVar.SysPara.EnabledGoodsUDF2)
                        {
                            strWhere = strWhere + " or goods.udf2 like " + gFun.SqlLike(strKeywords);
                        }
                        if (gVar.SysPara.EnabledGoodsUDF3)
                        {
                            strWhere = strWhere + " or goods.udf3 like " + gFun.SqlLike(strKeywords);
                        }
                        if (gVar.SysPara.EnabledGoodsUDF4)
                        {
                            strWhere = strWhere + " or goods.udf4 like " + gFun.SqlLike(strKeywords);
                        }
                        if (gVar.SysPara.EnabledGoodsUDF5)
                        {
                            strWhere = strWhere + " or goods.udf5 like " + gFun.SqlLike(strKeywords);
                        }
                    }
                    if (gVar.SysPara.EnabledMultiProductPic)
                    {
                        strWhere = strWhere + " or goods_detail.detail like " + gFun.SqlLike(strKeywords) + "";
                    }
                    // Closes the OR group opened with the keyword condition.
                    strWhere += ")";
                }
                strSQL += strWhere;
                strSQL += " order by goods.goods_code asc ";
                // Example: page 3 with size 20 gives offset 40, so the query ends with "limit
                // 40,20". Page 1 gives offset 0.
                Int32 queryFrom = (intPageNo - 1) * intPageSize;
                strSQL += "  limit " + queryFrom.ToString() + "," + intPageSize.ToString();

                dt = await MySqlUtil.GetDataTableAsync(strSQL, null, null,
                    new MySqlConnector.MySqlParameter[] { new MySqlConnector.MySqlParameter("@owner_id", gVar.gstrOwnerID) });
                //Get total pages
                strSQL = "select count(goods.goods_id) " + strFromTable + strWhere; //not add inventory description
                string strCount = await MySqlUtil.GetSingleValueAsync(strSQL, null, null,
                    new MySqlConnector.MySqlParameter[] { new MySqlConnector.MySqlParameter("@owner_id", gVar.gstrOwnerID) });
                Int32 intRecords = Int32.Parse(strCount);
                // Rounds up. Example: 45 records / 20 = 2 with remainder 5, so 3 pages. 0 records
                // gives 0 pages, which ListViewPaging clamps back to page 1.
                int intTotalPages = intRecords / intPageSize;
                if (intRecords % intPageSize != 0)
                {
                    intTotalPages = intTotalPages + 1;
                }
                // The TextBlocks change only when both queries succeed. If the count fails after
                // the page loaded, the returned table is new but the paging text is stale.
                txtCurPage.Text = intPageNo.ToString();
                txtTotalPage.Text = intTotalPages.ToString();
                txtTotal.Text = strCount;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The cursor is reset only when this call set it, whether the queries succeeded or
                // failed.
                if (blnShowCursorsWait)
                {
                    // add to show cursor changed when search goods
                    Mouse.OverrideCursor = null;
                }
            }
            return dt;
        }

        /// <summary>
        /// Opens a large-picture dialog for the clicked thumbnail. The image Tag holds the
        /// "id-flag" value from goods_id_and_pic_tag, split on '-'. With multiple pictures enabled
        /// the multi-picture window always opens; otherwise a window opens only when the flag is 1.
        /// StaysOpen is forced to true while the modal dialog is up so the popup survives the focus
        /// change, and it is set back to false in finally.
        /// </summary>
        public static async void ShowPic(Image img, Popup pop, ListView lsv, string strKeywords, TextBlock txtCurPage, TextBlock txtTotalPage, TextBlock txtTotalRecords)
        {
            try
            {
                // The flag is cleared first, so only a change made while the dialog is open
                // triggers the reload below.
                gVar.NeedRefreshGoods_Popup = false;
                // To fresh the records after goods.cs ret=1
                string strGoodsIDAndPicTagValue = img.Tag.ToString();
                string strGoodsID = gFun.SeparateStr(strGoodsIDAndPicTagValue, 0, '-');
                string strPicTag = gFun.SeparateStr(strGoodsIDAndPicTagValue, 1, '-');
                if (gVar.SysPara.EnabledMultiProductPic)
                {
                    pop.StaysOpen = true;
                    var oWindow = new seltalor.GoodsFolder.ShowBigPicMultiPics();
                    await oWindow.InitAsync(strGoodsID);
                    oWindow.ShowDialog();
                }
                else if (int.Parse(strPicTag) == 1)
                {
                    pop.StaysOpen = true;
                    var oWindow = new seltalor.GoodsFolder.ShowBigPic();
                    await oWindow.InitAsync(strGoodsID);
                    oWindow.ShowDialog();
                }
                // Reloads the same page with the caller's keywords so edits made in the dialog
                // appear in the list, then clears the flag again.
                if (gVar.NeedRefreshGoods_Popup)
                {
                    int intCurPage = int.Parse(txtCurPage.Text);
                    {
                        ListView listView = lsv;
                        System.Data.DataTable dataTable = await GetDataTableByKeywords(strKeywords, intCurPage, 20,
                            txtCurPage, txtTotalPage, txtTotalRecords, true);
                        listView.ItemsSource = (System.Collections.IEnumerable)dataTable.DefaultView;
                    }
                    gVar.NeedRefreshGoods_Popup = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                pop.StaysOpen = false;
            }
        }


        //global select the input text from the textbox
        public static void SelectAllText(object sender, RoutedEventArgs e)
        {
            // Handler for a focus-type event; senders that are not TextBoxes are ignored.
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                tb.SelectAll();
            }
        }
        //Handle the key events up and down
        private static async void HandleUpDownKey(object sender, System.Windows.Input.KeyEventArgs e,
            DataGrid grd)
        {
            // Finds the grid row whose item is the text box's DataContext and focuses the box with
            // the same Name in the row above or below. Down on the last row and Up on the first
            // row do nothing, but the key is still marked handled. If the DataContext is not in
            // the grid, IndexOf gives -1, so Down moves to row 0 and Up does nothing.
            try
            {
                if (e.Key == System.Windows.Input.Key.Down || e.Key == System.Windows.Input.Key.Up)
                {
                    e.Handled = true;
                    TextBox tb = sender as TextBox;
                    string strCurTextBoxName = tb.Name;
                    var dataContext = tb.DataContext;
                    int currentRowIndex = grd.Items.IndexOf(dataContext);
                    int nextIndex;
                    if (e.Key == Key.Down)
                    {
                        nextIndex = currentRowIndex + 1;
                        //Cannot move extra cells when the current cell is the last row
                        //The next row is within the range
                        if (!(nextIndex > grd.Items.Count - 1))
                        {
                            grd.ScrollIntoView(grd.Items[nextIndex]);
                            // There is no UpdateLayout after ScrollIntoView here, so if the target
                            // row has no container yet, the lookup gives null and focus stays
                            // where it is.
                            DataGridRow currentRow = grd.ItemContainerGenerator.ContainerFromIndex(nextIndex) as DataGridRow;
                            if (currentRow != null)
                            {
                                TextBox tbNext = await FindVisualChild<TextBox>(currentRow, 0, strCurTextBoxName);
                                if (tbNext != null)
                                {
                                    tbNext.Focus();
                                }
                            }
                        }
                    }
                    else if (e.Key == Key.Up)
                    {
                        nextIndex = currentRowIndex - 1;
                        //Cannot move extra cells when the current cell is the 1st row
                        //The previous row is within the range
                        if (!(nextIndex < 0))
                        {

                            grd.ScrollIntoView(grd.Items[nextIndex]);
                            DataGridRow currentRow = grd.ItemContainerGenerator.ContainerFromIndex(nextIndex) as DataGridRow;
                            if (currentRow != null)
                            {
                                TextBox tbNext = await FindVisualChild<TextBox>(currentRow, 0, strCurTextBoxName);
                                if (tbNext != null)
                                {
                                    tbNext.Focus();
                                }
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
        //focus the inout textbox and scroll data grid to the bottom
        public static async void FocusTextBox(DataGrid grd, ScrollViewer src, string strCurTextBoxName)
        {
            // Scrolls to and selects the last grid row, then focuses its text box with the given
            // Name. Both UpdateLayout calls force the row to be generated before
            // ContainerFromIndex is used. With an empty grid, Items[-1] throws and the catch
            // reports it.
            try
            {
                grd.ScrollIntoView(grd.Items[grd.Items.Count - 1]);
                grd.UpdateLayout();
                src.ScrollToEnd();
                src.UpdateLayout();
                DataGridRow currentRow = grd.ItemContainerGenerator.ContainerFromIndex(grd.Items.Count - 1) as DataGridRow;
                if (currentRow != null)
                {
                    currentRow.IsSelected = true;
                    TextBox tb = await FindVisualChild<TextBox>(currentRow, 0, strCurTextBoxName);
                    if (tb != null)
                    {
                        tb.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //find the parient window: DataGridRow
        //Also find its DataGrid: DataGridRow.GetIndex()
        public static T FindVisualParent<T>(DependencyObject child)
        where T : DependencyObject
        {
            // Walks up the visual tree one parent at a time and returns the nearest ancestor of
            // type T, or null at the root. The starting element itself is never tested.
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);
            if (parentObject == null) return null;
            T parent = parentObject as T;
            if (parent != null)
                return parent;
            else
                return FindVisualParent<T>(parentObject);
        }
        //When got focus, select the grid row
        public static void SelectRowWhenGotFocus(object sender, RoutedEventArgs e)
        {
            // Selects the grid row that contains the focused element. The event is marked handled
            // only when a row is found, so focus events outside a row keep routing.
            try
            {
                DataGridRow currentRow = FindVisualParent<DataGridRow>((DependencyObject)sender);
                if (currentRow != null)
                {
                    currentRow.IsSelected = true;
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //Move focus within grid
        public static void HandleGridPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Turns arrow keys into focus moves between grid cells, using the element that has
            // keyboard focus rather than the sender. Non-arrow keys return untouched.
            try
            {
                //1. Key selection
                System.Windows.Input.FocusNavigationDirection direction;
                if (e.Key == System.Windows.Input.Key.Left)
                {
                    direction = System.Windows.Input.FocusNavigationDirection.Left;
                }
                else if (e.Key == System.Windows.Input.Key.Right)
                {
                    direction = System.Windows.Input.FocusNavigationDirection.Right;
                }
                else if (e.Key == System.Windows.Input.Key.Down)
                {
                    direction = System.Windows.Input.FocusNavigationDirection.Down;
                }
                else if (e.Key == System.Windows.Input.Key.Up)
                {
                    direction = System.Windows.Input.FocusNavigationDirection.Up;
                }
                else
                {
                    return;
                }
                //2. Special checks for Left, right. Unless there are at the textbox end.
                //To avoid multiple arrow operations control at the same time.
                UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;
                if (elementWithFocus != null)
                {
                    //Left arrow cannot use in case, text is not at the end
                    if (elementWithFocus is TextBox)
                    {
                        TextBox textbox = elementWithFocus as TextBox;
                        int caretIndex = textbox.CaretIndex;
                        // Left and Right leave a TextBox only at the text edges, so arrows still
                        // move the caret while editing. Example: in "abc" with the caret at 3,
                        // Right moves focus; with the caret at 1 it stays in the box.
                        if (e.Key == Key.Left && caretIndex != 0)
                        {
                            return;
                        }
                        else if (e.Key == Key.Right && caretIndex != textbox.Text.Length)
                        {
                            return;
                        }
                    }
                    if (e.Key == Key.Up)
                    {
                        DataGridRow currentRow = FindVisualParent<DataGridRow>(elementWithFocus);
                        if (currentRow != null)
                        {
                            // Up on row 0 is not handled, so focus does not move out of the grid's
                            // top row and default handling applies.
                            if (currentRow.GetIndex() == 0)
                            {
                                return;
                            }
                        }
                    }
                    //3. Move focus
                    TraversalRequest tRequest = new System.Windows.Input.TraversalRequest(direction);
                    // The key is marked handled whether or not MoveFocus could move, for example
                    // Down on the last row.
                    elementWithFocus.MoveFocus(tRequest);
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //We need to use async,, otherwise system will freeze 
        public static async Task<T> FindVisualChild<T>(DependencyObject obj, int intCtrlType, string strCtrlName,
            bool blnSpecifyCtrlName = true)
            where T : DependencyObject
        {
            // Depth-first search of the visual tree. intCtrlType picks the control type whose Name
            // is read: 0 TextBox, 1 Popup, 2 DataGrid, 3 ListView, 4 StackPanel, 5 TextBlock. It
            // must name the same type as T, or the cast yields null and the exception is reported
            // here. With a name, the first T with that Name is returned. Without a name and with
            // type 5, the first TextBlock whose text sysFun.IsCurrencySymbol rejects is returned.
            // An unknown type returns null at the first T found.
            try
            {
                //Count parent obj
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                    // The descendants of a child that is already a T are never searched; only
                    // non-T children are recursed into.
                    if (child != null && child is T)
                    {
                        //Check the type of control
                        string strChildCtrlName;
                        switch (intCtrlType)
                        {
                            case 0://Textbox
                                strChildCtrlName = (child as TextBox).Name;
                                break;
                            case 5://Textblock
                                strChildCtrlName = (child as TextBlock).Name;
                                break;
                            case 1://Popup
                                strChildCtrlName = (child as Popup).Name;
                                break;
                            case 2://Datagrid
                                strChildCtrlName = (child as DataGrid).Name;
                                break;
                            case 3://Listview
                                strChildCtrlName = (child as ListView).Name;
                                break;
                            case 4://StackPanel
                                strChildCtrlName = (child as StackPanel).Name;
                                break;
                            default:
                                return null;
                        }
                        //Need to respond:
                        if (blnSpecifyCtrlName && strChildCtrlName.Equals(strCtrlName))
                        {
                            return (child as T);
                        }
                        else if (!blnSpecifyCtrlName && intCtrlType == 5 && child is TextBlock && !await sysFun.IsCurrencySymbol((child as TextBlock).Text))
                        {
                            //Exclude the currency symbol
                            return (child as T);
                        }
                    }
                    else
                    {
                        // Recurses into a non-T child. A null result lets the loop go on to the
                        // next sibling.
                        T childOfChild = await FindVisualChild<T>(child, intCtrlType, strCtrlName, blnSpecifyCtrlName);
                        if (childOfChild != null)
                        {
                            if (!blnSpecifyCtrlName && intCtrlType == 5)
                            {
                                if (childOfChild is TextBlock && !await sysFun.IsCurrencySymbol((childOfChild as TextBlock).Text))
                                {
                                    return (childOfChild as T);
                                }
                            }
                            else
                            {
                                return (childOfChild as T);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return null;
        }
    }
}
