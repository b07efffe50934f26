/*
 * Window for managing the goods category tree, which GoodsClass.LoadGoodsCategoryFromDB fills into
 * trvCategory on load after the add, edit and delete buttons are enabled by the user's rights. The
 * tree's current row is kept in mdrvSelected, and every handler reads its category_id,
 * category_name, level, is_sys and parent_category_id columns. Add and edit open
 * CategoryEditWindow modally after clearing gVar.NeedRefreshCategory_GoodsCategory, and reload the
 * tree only if that flag is set when the dialog closes. Delete checks the selected category and
 * all its descendants for goods before removing the whole subtree in one statement.
 */
using seltalor.Util;
using MySqlConnector;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// Category tree: add, rename and delete categories, and pick one. The pick is returned in
    /// gVar.CategoryID/CategoryName/CategoryLevel (left as they were when nothing is picked), and
    /// to GoodsEdit through FeedbackGoodsCategory when opened from the goods editor (202).
    /// </summary>
    public partial class GoodsCategoryWindow : Window
    {
        /// <summary>
        /// Set through InitAsync; -1 means no caller is waiting, and only 202 makes OK call
        /// GoodsEdit.FeedbackGoodsCategory.
        /// </summary>
        private int mintMsgID = -1;
        /// <summary>
        /// Null when nothing is selected or when the selected item is not a DataRowView; the Add,
        /// Edit, Delete and OK handlers all stop early on null.
        /// </summary>
        private DataRowView mdrvSelected;

        public GoodsCategoryWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Finishes synchronously; only btnOK_Click reads the stored ID, so it has to be called
        /// before the user can press OK.
        /// </summary>
        public Task InitAsync(int intMsgID)
        {
            mintMsgID = intMsgID;
            return Task.CompletedTask;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // An admin gets all three buttons regardless of the individual flags; otherwise
                // each button needs its own flag equal to 1.
                btnAdd.IsEnabled = gVar.gUser.IsAdmin == 1 || gVar.gUser.GoodsCategoryAdd == 1;
                btnEdit.IsEnabled = gVar.gUser.IsAdmin == 1 || gVar.gUser.GoodsCategoryEdit == 1;
                btnDelete.IsEnabled = gVar.gUser.IsAdmin == 1 || gVar.gUser.GoodsCategoryDelete == 1;
                // Passes the current gVar.NeedRefreshCategory_Goods value here, whereas
                // ReloadCategory always passes true.
                await GoodsClass.LoadGoodsCategoryFromDB(trvCategory, gVar.NeedRefreshCategory_Goods);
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

        private void trvCategory_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The 'as' cast yields null for anything that is not a DataRowView, which the handlers
            // treat the same as having no selection.
            mdrvSelected = trvCategory.SelectedItem as DataRowView;
        }

        private void trvCategory_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking only confirms when a row is selected, and it reuses the OK logic, so
            // the globals, the 202 feedback and the Close step are identical.
            if (mdrvSelected != null)
            {
                btnOK_Click(sender, e);
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mdrvSelected == null)
                {
                    return;
                }
                gVar.CategoryID = mdrvSelected["category_id"].ToString();
                gVar.CategoryName = mdrvSelected["category_name"].ToString();
                // int.Parse throws on a non-numeric level; the catch shows the message and the
                // window stays open with CategoryID and CategoryName already overwritten.
                gVar.CategoryLevel = int.Parse(mdrvSelected["level"].ToString());
                if (mintMsgID == 202)
                {
                    GoodsEdit.FeedbackGoodsCategory(gVar.CategoryID, gVar.CategoryName, gVar.CategoryLevel);
                }
                // Closes only after the globals and the optional feedback are set, so code reading
                // them after ShowDialog sees the pick.
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async Task ReloadCategory()
        {
            // Reloads first; the goods refresh flag is raised only when the reload finished
            // without throwing.
            await GoodsClass.LoadGoodsCategoryFromDB(trvCategory, true);
            gVar.NeedRefreshCategory_Goods = true;
        }

        private async void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unlike Edit and Delete, Add with no selection returns without a message.
                if (mdrvSelected == null)
                {
                    return;
                }
                string strLevel = mdrvSelected["level"].ToString();
                // The new category becomes a child of the selected one. It is refused under a
                // system node at level 1, and under any node at level 4 or deeper. For example,
                // selecting a level 3 node still allows a level 4 child, but selecting that level
                // 4 node is refused.
                if (int.Parse(mdrvSelected["is_sys"].ToString()) == 1 && int.Parse(strLevel) == 1)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30059")); // Sorry, you can not add product category in this level!
                    return;
                }
                if (int.Parse(strLevel) >= 4)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30047")); // Sorry, you can not add category under this level!
                    return;
                }

                // Reset before the dialog so a stale true from an earlier dialog cannot trigger a
                // reload.
                gVar.NeedRefreshCategory_GoodsCategory = false;
                CategoryEditWindow oWindow = new CategoryEditWindow();
                // Mode 1 passes the selected row as the parent (ID, name and level) and nulls for
                // the category being edited.
                oWindow.InitAsync(1, mdrvSelected["category_id"].ToString(), mdrvSelected["category_name"].ToString(), strLevel, null, null);
                oWindow.Owner = this;
                oWindow.ShowDialog();
                if (gVar.NeedRefreshCategory_GoodsCategory)
                {
                    await ReloadCategory();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mdrvSelected == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("10686")); // no selected category for edit!
                    return;
                }
                // Level 0 is the root and is_sys 1 marks system nodes; neither can be edited or
                // deleted.
                int intLevel = int.Parse(mdrvSelected["level"].ToString());
                if (intLevel == 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30036")); // can not edit root node!
                    return;
                }
                if (int.Parse(mdrvSelected["is_sys"].ToString()) == 1)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30045")); // can not edit system default node!
                    return;
                }

                gVar.NeedRefreshCategory_GoodsCategory = false;
                CategoryEditWindow oWindow = new CategoryEditWindow();
                // Mode 2 passes the parent's ID with no parent name, the parent level derived as
                // own level minus one (a level 3 node sends "2"), and the node's own ID and name.
                oWindow.InitAsync(2, mdrvSelected["parent_category_id"].ToString(), null, (intLevel - 1).ToString(),
                    mdrvSelected["category_id"].ToString(), mdrvSelected["category_name"].ToString());
                oWindow.Owner = this;
                oWindow.ShowDialog();
                if (gVar.NeedRefreshCategory_GoodsCategory)
                {
                    await ReloadCategory();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mdrvSelected == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("10687")); // no selected category for delete!
                    return;
                }
                int intLevel = int.Parse(mdrvSelected["level"].ToString());
                if (intLevel == 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30037")); // can not delete root node!
                    return;
                }
                if (int.Parse(mdrvSelected["is_sys"].ToString()) == 1)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30046")); // can not delete system default node!
                    return;
                }

                string strName = mdrvSelected["category_name"].ToString();
                // Leading and trailing parentheses are trimmed from GetAllCategoryID's result so
                // the remaining comma-separated IDs suit MySQL FIND_IN_SET. For example,
                // "(5,9,12)" becomes "5,9,12", covering the category and everything below it.
                string strAllCategoryID = (await GoodsClass.GetAllCategoryID(mdrvSelected["category_id"].ToString(), intLevel)).Trim('(', ')');
                // A single goods row in any of these categories blocks the delete; limit 0,1 stops
                // at the first match.
                if (await MySqlUtil.ExistsAsync("select owner_id from goods where find_in_set(category_id,@ids) limit 0,1", null, null,
                    new MySqlParameter("@ids", strAllCategoryID)))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30060")); // sorry, there still have good in category!
                    return;
                }

                if (MessageBox.Show(gFun.ReadTextFromLanguage("30020") + "\n" + strName, "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // One statement removes the whole subtree. Success is reported only when at
                    // least one row was deleted, and zero rows shows nothing and keeps the
                    // selection.
                    if (await MySqlUtil.ExecuteNonQueryAsync("delete from goods_category where find_in_set(category_id,@ids)", null, null,
                        new MySqlParameter("@ids", strAllCategoryID)) > 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30018")); // delete successful!
                        // The selected row no longer exists after the delete, so the selection is
                        // cleared before reloading.
                        mdrvSelected = null;
                        await ReloadCategory();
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
