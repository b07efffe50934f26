/*
 * Lets the user browse and maintain a two-level list: types read from goods_spec_type for the
 * current owner, and the values of the selected type read from goods_spec. Loading the window
 * applies the add permissions and fills the type grid. Selecting index 0 there fires
 * grdType_SelectionChanged, which records the selected type in instance fields and loads its
 * values. Adding and editing go through modal dialogs; before each dialog the window clears a
 * refresh flag in gVar, and after it closes the window reloads the matching list only if the flag
 * is set. Deleting checks whether the item is in use, asks for confirmation, deletes it in the
 * database and then reloads.
 */
using seltalor.Util;
using MaterialDesignThemes.Wpf;
using MySqlConnector;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.GoodsFolder
{
    public partial class GoodsVariantsWindow : Window
    {
        #region SpecTypeClass
        /// <summary>
        /// Row model for the type grid. SpecTypeID and SpecTypeName raise PropertyChanged when set,
        /// while SN and the two permission flags are plain auto-properties that raise nothing, so
        /// changing them after a row is shown does not notify bindings.
        /// </summary>
        public class SepcTypeClass : System.ComponentModel.INotifyPropertyChanged
        {
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Set to 1 or 0 when the list is loaded, from the current user's admin and edit or
            /// delete rights; the same value is copied onto every row.
            /// </summary>
            public int has_right_edit { get; set; }
            public int has_right_delete { get; set; }

            /// <summary>
            /// 1-based position assigned in load order. The image click handlers subtract 1 from a
            /// Tag value to index the collection, which finds the right row only while SN equals
            /// position plus one.
            /// </summary>
            public int SN { get; set; }

            private string mstrSpecTypeID;
            public string SpecTypeID
            {
                get { return mstrSpecTypeID; }
                set
                {
                    mstrSpecTypeID = value;

                    // The null check means setting the value before any handler is attached raises
                    // nothing and does not throw.
                    if (this.PropertyChanged != null)
                    {
                        this.PropertyChanged(this,
                            new System.ComponentModel.PropertyChangedEventArgs("SpecTypeID"));
                    }
                }
            }

            private string mstrSpecTypeName;
            public string SpecTypeName
            {
                get { return mstrSpecTypeName; }
                set
                {
                    mstrSpecTypeName = value;

                    if (this.PropertyChanged != null)
                    {
                        this.PropertyChanged(this,
                            new System.ComponentModel.PropertyChangedEventArgs("SpecTypeName"));
                    }
                }
            }
        }
        #endregion

        #region SpecClass
        /// <summary>
        /// Row model for the value grid, shaped like SepcTypeClass plus SpecID and SpecName;
        /// SpecTypeID holds the type the row was loaded under.
        /// </summary>
        public class SepcClass : System.ComponentModel.INotifyPropertyChanged
        {
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            public int SN { get; set; }
            public int has_right_edit { get; set; }
            public int has_right_delete { get; set; }
            private string mstrSpecTypeID;
            public string SpecTypeID
            {
                get { return mstrSpecTypeID; }
                set
                {
                    mstrSpecTypeID = value;

                    if (this.PropertyChanged != null)
                    {
                        this.PropertyChanged(this,
                            new System.ComponentModel.PropertyChangedEventArgs("SpecTypeID"));
                    }
                }
            }
            private string mstrSpecName;
            private string mstrSpecID;

            public string SpecID
            {
                get { return mstrSpecID; }
                set
                {
                    mstrSpecID = value;
                    if (this.PropertyChanged != null)
                    {
                        this.PropertyChanged(this,
                            new System.ComponentModel.PropertyChangedEventArgs("SpecID"));
                    }
                }
            }
            public string SpecName
            {
                get { return mstrSpecName; }
                set
                {
                    mstrSpecName = value;

                    if (this.PropertyChanged != null)
                    {
                        this.PropertyChanged(this,
                            new System.ComponentModel.PropertyChangedEventArgs("SpecName"));
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Null while no type row is selected; btnAddSpec_Click relies on that null to refuse
        /// adding a value.
        /// </summary>
        private string mstrSpecTypeID = null;
        /// <summary>
        /// Name of the selected type, kept in step with mstrSpecTypeID and passed to SpecEditWindow
        /// as its display text.
        /// </summary>
        private string mstrSpecTypeName = null;
        /// <summary>
        /// ID and name of the selected value, written by grdSpec_SelectionChanged and read by
        /// grdSpec_MouseDoubleClick; both stay null until a value row has been selected.
        /// </summary>
        private string mstrSpecID = null;
        private string mstrSpecName = null;
        /// <summary>
        /// Static, so every instance of this window shares the same two collections; each load
        /// clears and refills them in place rather than creating new ones.
        /// </summary>
        private static ObservableCollection<SepcTypeClass> mCollectionSpecType = new ObservableCollection<SepcTypeClass>();
        private static ObservableCollection<SepcClass> mCollectionSpec = new ObservableCollection<SepcClass>();
        public GoodsVariantsWindow()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Shows the wait cursor for the whole load; the finally block restores the default cursor
        /// even when loading throws.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // Runs before the load, so the add buttons are shown or hidden before any data
                // arrives.
                Permission();
                await LoadSpecTypeFromDB();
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
        /// Shows both add buttons when the user is an admin or has SpecAdd equal to 1, otherwise
        /// hides them; Hidden keeps the buttons' layout space, unlike Collapsed.
        /// </summary>
        private void Permission()
        {
            try
            {
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.SpecAdd == 1)
                {
                    btnAddSpecType.Visibility = Visibility.Visible;
                    btnAddSpec.Visibility = Visibility.Visible;
                }
                else
                {
                    btnAddSpecType.Visibility = Visibility.Hidden;
                    btnAddSpec.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Clears the type list, reads every type of the current owner sorted by name, and rebuilds
        /// the rows with SN counting up from 1 and permission flags taken from the user. Errors are
        /// shown in a message box and not rethrown, so callers carry on after a failed load.
        /// </summary>
        private async Task LoadSpecTypeFromDB()
        {
            int intI = 0;
            try
            {
                // Cleared before the query, so a failed query leaves an empty list rather than
                // stale rows.
                mCollectionSpecType.Clear();
                DataTable dt = new DataTable();
                dt = await MySqlUtil.GetDataTableAsync("select * from goods_spec_type where owner_id=@owner_id"
                    + " order by spec_type_name asc ", null, null,
                    new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        SepcTypeClass mClass = new SepcTypeClass();
                        mClass.SpecTypeID = dr["spec_type_id"].ToString();
                        mClass.SpecTypeName = dr["spec_type_name"].ToString();
                        intI += 1;
                        mClass.SN = intI;
                        if (gVar.gUser.IsAdmin == 1 || gVar.gUser.SpecEdit == 1)
                        {
                            mClass.has_right_edit = 1;
                        }
                        else
                        {
                            mClass.has_right_edit = 0;
                        }
                        if (gVar.gUser.IsAdmin == 1 || gVar.gUser.SpecDelete == 1)
                        {
                            mClass.has_right_delete = 1;
                        }
                        else
                        {
                            mClass.has_right_delete = 0;
                        }
                        mCollectionSpecType.Add(mClass);
                    }
                }
                // Count is read from the collection after the loop; with no rows it shows 0.
                txtTotal.Text = mCollectionSpecType.Count.ToString();
                grdType.ItemsSource = mCollectionSpecType;
                // Clears the flag that dialogs set, so a later check only sees changes made after
                // this load.
                gVar.NeedRefreshCategory_MultiSpec = false;
                // Selecting the first row fires grdType_SelectionChanged, which in turn loads the
                // values of that type.
                grdType.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Reads the values of one type sorted by name and rebuilds the value list. Because the
        /// query is awaited, the selected type can change before it returns; the check below then
        /// drops the result.
        /// </summary>
        private async Task LoadSpecFromDB(string strSpecTypeID)
        {
            int intI = 0;
            try
            {
                DataTable dt = new DataTable();
                dt = await MySqlUtil.GetDataTableAsync("select * from goods_spec where spec_type_id=@spec_type_id" +
                    " order by spec_name asc ", null, null,
                    new MySqlParameter("@spec_type_id", strSpecTypeID));
                // Stale-result guard: if the user picks type A and then type B before A's query
                // finishes, mstrSpecTypeID is already B, so A's rows are discarded and the list is
                // left alone for B's own load to fill.
                if (strSpecTypeID != mstrSpecTypeID)
                {
                    return;
                }
                // Cleared only after the guard, so a discarded result never empties the list that
                // the newer load is filling.
                mCollectionSpec.Clear();
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        SepcClass mClass = new SepcClass();
                        mClass.SpecTypeID = strSpecTypeID;
                        mClass.SpecID = dr["spec_id"].ToString();
                        mClass.SpecName = dr["spec_name"].ToString();
                        intI += 1;
                        mClass.SN = intI;
                        if (gVar.gUser.IsAdmin == 1 || gVar.gUser.SpecEdit == 1)
                        {
                            mClass.has_right_edit = 1;
                        }
                        else
                        {
                            mClass.has_right_edit = 0;
                        }
                        if (gVar.gUser.IsAdmin == 1 || gVar.gUser.SpecDelete == 1)
                        {
                            mClass.has_right_delete = 1;
                        }
                        else
                        {
                            mClass.has_right_delete = 0;
                        }
                        mCollectionSpec.Add(mClass);
                    }
                }
                // Uses the query's row count, which equals the collection count because every row
                // is added.
                txtTotalSpec.Text = dt.Rows.Count.ToString();
                grdSpec.ItemsSource = mCollectionSpec;
                // Cleared after the load for the same reason as the type flag, so only later
                // dialog saves set it again.
                gVar.NeedRefreshSpec_MultiSpec = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the type dialog in mode 2 with the ID stored in the clicked icon's Tag and no
        /// name; the call blocks until the modal dialog closes.
        /// </summary>
        private void iconEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strSpecID = (sender as PackIcon).Tag.ToString();

                SpecCategoryEditWindow mWindow = new SpecCategoryEditWindow() { Owner = GetWindow(this) };
                mWindow.InitAsync(2, strSpecID, null);
                mWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Opens the type dialog in mode 1 with no ID. The flag is cleared first, so a reload
        /// happens only if it is set while the dialog is open.
        /// </summary>
        private async void btnAddSpecType_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                gVar.NeedRefreshCategory_MultiSpec = false;
                SpecCategoryEditWindow mWindow = new SpecCategoryEditWindow() { Owner = GetWindow(this) };
                mWindow.InitAsync(1, null, null);
                // ShowDialog blocks until the dialog closes, so the flag is read only after any
                // save made in it has finished.
                mWindow.ShowDialog();
                if (gVar.NeedRefreshCategory_MultiSpec)
                {
                    await LoadSpecTypeFromDB();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Opens the type dialog in mode 2 for the given type and name, then reloads the type list
        /// if NeedRefreshCategory_MultiSpec is true afterwards. Being async void, it cannot be
        /// awaited by callers, and exceptions inside it end at its own catch.
        /// </summary>
        private async void ShowEditSpecType(string strSpecType, string strSpecName)
        {
            try
            {
                gVar.NeedRefreshSpec_MultiSpec = false;
                SpecCategoryEditWindow mWindow = new SpecCategoryEditWindow() { Owner = GetWindow(this) };
                mWindow.InitAsync(2, strSpecType, strSpecName);
                mWindow.ShowDialog();
                if (gVar.NeedRefreshCategory_MultiSpec)
                {
                    await LoadSpecTypeFromDB();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Finds the clicked type row by its Tag: a Tag of "3" gives index 2, the third row of
        /// mCollectionSpecType. An empty Tag does nothing; a non-numeric or out-of-range Tag throws
        /// and ends in the message box.
        /// </summary>
        private void imgEditSpecType_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strTag = (sender as Image).Tag.ToString();
                if (strTag.Length <= 0)
                {
                    return;
                }
                int intRow = int.Parse(strTag) - 1;

                string strSpecType = mCollectionSpecType[intRow].SpecTypeID;
                string strSpecName = mCollectionSpecType[intRow].SpecTypeName;
                ShowEditSpecType(strSpecType, strSpecName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Opens the value dialog in mode 2 for the given value under the selected type, then
        /// reloads that type's values if NeedRefreshSpec_MultiSpec is set when the dialog closes.
        /// </summary>
        private async void ShowEditSpec(string strSpecID, string strSpecName)
        {
            try
            {
                gVar.NeedRefreshSpec_MultiSpec = false;
                SpecEditWindow mWindow = new SpecEditWindow() { Owner = GetWindow(this) };
                mWindow.InitAsync(2, mstrSpecTypeID, mstrSpecTypeName,
                    strSpecID, strSpecName);
                mWindow.ShowDialog();
                if (gVar.NeedRefreshSpec_MultiSpec)
                {
                    await LoadSpecFromDB(mstrSpecTypeID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Uses the same Tag-to-index lookup as the type handler, against mCollectionSpec; an empty
        /// ID or name shows a localized message instead of opening the dialog.
        /// </summary>
        private void imgEditSpec_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strTag = (sender as Image).Tag.ToString();
                if (strTag.Length <= 0)
                {
                    return;
                }
                int intRow = int.Parse(strTag) - 1;

                string strSpecID = mCollectionSpec[intRow].SpecID;
                string strSpecName = mCollectionSpec[intRow].SpecName;
                if (strSpecID.Length <= 0 || strSpecName.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30038")); //请求的项目不存在
                    return;
                }

                ShowEditSpec(strSpecID, strSpecName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Adds values under the selected type. In add mode the dialog stays open after each save,
        /// so several values can be added before the single reload here.
        /// </summary>
        private async void btnAddSpec_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The type ID is null when no type row is selected.
                if (mstrSpecTypeID == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30062")); //请选择一个规格集类型。
                    return;
                }
                // Cleared before the dialog, so only saves made in this dialog trigger the reload.
                gVar.NeedRefreshSpec_MultiSpec = false;
                SpecEditWindow mWindow = new SpecEditWindow() { Owner = GetWindow(this) };
                mWindow.InitAsync(1, mstrSpecTypeID, mstrSpecTypeName);
                mWindow.ShowDialog();
                if (gVar.NeedRefreshSpec_MultiSpec)
                {
                    await LoadSpecFromDB(mstrSpecTypeID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// True when the user is an admin or has SpecEdit equal to 1; both double-click handlers
        /// check it before opening an editor.
        /// </summary>
        private bool HasRightModifySpec()
        {
            bool result = false;
            try
            {
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.SpecEdit == 1)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return result;
        }
        /// <summary>
        /// Keeps the instance fields in step with the selected type. When nothing is selected, as
        /// after the list is cleared, the ID and name become null and the value list and its count
        /// are emptied; otherwise the values of the new type are loaded.
        /// </summary>
        private async void grdType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if ((sender as DataGrid).SelectedItem == null)
                {
                    mstrSpecTypeID = null;
                    mstrSpecTypeName = null;
                    mCollectionSpec.Clear();
                    txtTotalSpec.Text = "0";
                    return;
                }
                SepcTypeClass mClass = (sender as DataGrid).SelectedItem as SepcTypeClass;
                if (mClass != null)
                {
                    mstrSpecTypeID = mClass.SpecTypeID;
                    mstrSpecTypeName = mClass.SpecTypeName;
                    await LoadSpecFromDB(mstrSpecTypeID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// On double-click, opens the type editor for the selected type; does nothing when no type
        /// is selected or the user lacks edit rights.
        /// </summary>
        private void grdType_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mstrSpecTypeID == null)
                {
                    return;
                }
                if (!HasRightModifySpec())
                {
                    return;
                }
                ShowEditSpecType(mstrSpecTypeID, mstrSpecTypeName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Records the selected value for the double-click handler. A null selection returns early
        /// and keeps the previously recorded ID and name.
        /// </summary>
        private void grdSpec_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if ((sender as DataGrid).SelectedItem == null)
                {
                    return;
                }
                SepcClass mClass = (sender as DataGrid).SelectedItem as SepcClass;
                if (mClass != null)
                {
                    mstrSpecID = mClass.SpecID;
                    mstrSpecName = mClass.SpecName;
                }
                else
                {
                    mstrSpecID = null;
                    mstrSpecName = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Opens the value editor for the recorded value, but only when it is set and the user has
        /// edit rights.
        /// </summary>
        private void grdSpec_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mstrSpecID == null)
                {
                    return;
                }
                if (!HasRightModifySpec())
                {
                    return;
                }
                ShowEditSpec(mstrSpecID, mstrSpecName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Deletes a type in four steps: locate the row by its Tag, refuse if
        /// DeleteClass.SpecTypeIsUsed reports it in use, ask for confirmation showing the quoted
        /// name, then delete. Only a successful delete reloads the type list, which also reselects
        /// the first row and reloads its values.
        /// </summary>
        private async void imgDeleteSpecType_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strTag = (sender as Image).Tag.ToString();
                if (strTag.Length <= 0)
                {
                    return;
                }
                int intRow = int.Parse(strTag) - 1;

                string strSpecType = mCollectionSpecType[intRow].SpecTypeID;
                string strSpecName = mCollectionSpecType[intRow].SpecTypeName;
                if (strSpecType.Length <= 0 || strSpecName.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30038")); //请求的项目不存在
                    return;
                }

                if (await DeleteClass.SpecTypeIsUsed(strSpecType))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30051")); //该项目已被使用，不能删除
                    return;
                }
                // The name is passed through gFun.SngQuote before it is placed in the confirmation
                // text.
                if (MessageBox.Show(gFun.ReadTextFromLanguage("30020") + "(" +
                    gFun.SngQuote(strSpecName) + ")", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    if (await DeleteClass.DeleteSpecType(strSpecType))
                    {
                        await LoadSpecTypeFromDB();
                        MessageBox.Show(gFun.ReadTextFromLanguage("30018"));
                        // Set to true only after a successful delete and reload.
                        gVar.NeedRefreshSpecType_GoodsEdit = true;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Deletes a value only if no goods row refers to it in spec_id_1, spec_id_2 or spec_id_3,
        /// and only after the user confirms. The list is reloaded for the selected type only when
        /// the delete affects at least one row.
        /// </summary>
        private async void imgDeleteSpec_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strTag = (sender as Image).Tag.ToString();
                if (strTag.Length <= 0)
                {
                    return;
                }
                int intRow = int.Parse(strTag) - 1;

                string strSpecID = mCollectionSpec[intRow].SpecID;
                string strSpecName = mCollectionSpec[intRow].SpecName;
                if (strSpecID.Length <= 0 || strSpecName.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30038")); //请求的项目不存在
                    return;
                }
                // Any goods row using the value in any of the three slots blocks the delete and
                // shows a localized message.
                if (await MySqlUtil.ExistsAsync("select * from goods where spec_id_1=@spec_id or spec_id_2=@spec_id or spec_id_3=@spec_id", null, null,
                    new MySqlParameter("@spec_id", strSpecID)))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30051")); //该项目已被使用，不能删除
                    return;
                }

                if (MessageBox.Show(gFun.ReadTextFromLanguage("30020") + "(" +
                    gFun.SngQuote(strSpecName) + ")", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    if (await MySqlUtil.ExecuteNonQueryAsync("delete from goods_spec where spec_id=@spec_id", null, null,
                        new MySqlParameter("@spec_id", strSpecID)) > 0)
                    {
                        await LoadSpecFromDB(mstrSpecTypeID);
                        MessageBox.Show(gFun.ReadTextFromLanguage("30018"));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

    }
}
