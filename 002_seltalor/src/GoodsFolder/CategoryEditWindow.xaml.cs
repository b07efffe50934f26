/*
 * Shows a window that either adds a child row under a given parent in the goods_category table or
 * renames an existing row there. InitAsync must be called before the window is used: it stores the
 * mode, parent ID, parent level and current ID/name in fields, and it switches which name box is
 * shown. btnSave_Click reads those fields and validates the trimmed name. It then rejects a name
 * already used by a sibling under the same parent, writes the row through MySqlUtil, and sets the
 * two gVar refresh flags on success.
 */
using seltalor.Util;
using MySqlConnector;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// Interaction logic for CategoryEditWindow.xaml
    /// </summary>
    public partial class CategoryEditWindow : Window
    {
        /// <summary>
        /// Stays -1 until InitAsync runs; 1 means add and 2 means rename, and any other value makes
        /// Save do nothing.
        /// </summary>
        private int mintOpType = -1;
        private string mstrParentID; //上级编码
        private string mstrParentLevel; //上级等级
        /// <summary>
        /// Set only in rename mode, where it identifies the row to update and is excluded from the
        /// duplicate check.
        /// </summary>
        private string mstrCurID; //当前编码 
        private string mstrOldCategoryName; //当前名称

        public CategoryEditWindow()
        {
            try
            {
                // A failure while loading the XAML is only shown in a message box, so the window
                // object is still returned to the caller.
                InitializeComponent();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }

        //初始化
        public void InitAsync(int intOpType, string strParentCategoryID, string strParentCategoryName, string strParentLevel, string strCurCategoryID = null, string strCurCategoryName = null)
        {
          

            mintOpType = intOpType;

            // Add mode shows the parent panel and the sub-name box and hides the current-name box,
            // so Save reads txtSubCategoryName.
            if(mintOpType == 1)//添加
            {
                this.Title = gFun.ReadTextFromLanguage("21008");// "添加下级菜单";
                spParent.Visibility = System.Windows.Visibility.Visible;
                txtSubCategoryName.Visibility = System.Windows.Visibility.Visible;
                txtCurCategoryName.Visibility = System.Windows.Visibility.Collapsed;

                txtParentCategoryName.Text = strParentCategoryName;

                mstrParentID = strParentCategoryID;
                mstrParentLevel = strParentLevel;
                mstrOldCategoryName = strParentCategoryName;
            }
            else if(mintOpType == 2)//修改
            {
                this.Title = gFun.ReadTextFromLanguage("21009");
                // Rename mode hides the parent panel with Hidden rather than Collapsed, so its
                // layout space is kept; Save reads txtCurCategoryName.
                spParent.Visibility = System.Windows.Visibility.Hidden;
                txtSubCategoryName.Visibility = System.Windows.Visibility.Collapsed;
                txtCurCategoryName.Visibility = System.Windows.Visibility.Visible;

                mstrParentID = strParentCategoryID;
                mstrParentLevel = strParentLevel;
                mstrCurID = strCurCategoryID;
                mstrOldCategoryName = strCurCategoryName;

                txtCurCategoryName.Text = strCurCategoryName;
            }

           

        }

        //取消
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        //保存
        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {  

                string strCategoryName = null;

                if(mintOpType == 1)
                {
                    // Trimming means a name of only spaces counts as empty and is rejected by the
                    // length check below.
                    strCategoryName = txtSubCategoryName.Text.Trim().ToString();

                    if(strCategoryName.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30050"));// "请输入类别名称！"
                        return;
                    }

                    // Only siblings count as duplicates: the same name under a different parent is
                    // allowed.
                    if (await MySqlUtil.ExistsAsync("select category_id from goods_category where parent_category_id=@parent_id and category_name=@name", null, null,
                        new MySqlParameter("@parent_id", mstrParentID), new MySqlParameter("@name", strCategoryName)))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30054"));// "输入的菜单存在！"
                        return;
                    }


                    // The new row is one level below its parent. For example, parent level 3 gives
                    // 4, which is accepted, while parent level 4 gives 5, which is refused. A
                    // non-numeric parent level makes int.Parse throw, and the outer catch shows
                    // that error.
                    int level = int.Parse(mstrParentLevel) + 1;

                    if(level > 4)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30047"));
                        return;
                    }

                    // Success requires at least one affected row, and the owner is taken from
                    // gVar.gstrOwnerID.
                    if (await MySqlUtil.ExecuteNonQueryAsync("insert into goods_category(category_name,owner_id,level,parent_category_id) values(@name,@owner_id,@level,@parent_id)", null, null,
                        new MySqlParameter("@name", strCategoryName), new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                        new MySqlParameter("@level", level), new MySqlParameter("@parent_id", mstrParentID)) > 0)
                    {
                        // The box is cleared and the window stays open, so further children can be
                        // added under the same parent.
                        txtSubCategoryName.Text = "";
                        MessageBox.Show(gFun.ReadTextFromLanguage("30014"));// "保存成功！"

                        //刷新菜单
                        gVar.NeedRefreshCategory_Goods = true;
                        gVar.NeedRefreshCategory_GoodsCategory = true;

                    }

                    return;
                }
                else if(mintOpType == 2)
                {
                    strCategoryName = txtCurCategoryName.Text.Trim().ToString();

                    if (strCategoryName.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30050"));// "请输入类别名称！"
                        return;
                    }

                    // An unchanged name is refused before any database call is made.
                    if (mstrOldCategoryName.CompareTo(strCategoryName) == 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30055"));// "菜單名称未更改"
                        return;
                    }

                    // The row being renamed is excluded by category_id, so only other rows under
                    // the same parent can block the name.
                    if (await MySqlUtil.ExistsAsync("select category_id from goods_category where parent_category_id=@parent_id and category_name=@name and category_id<>@cur_id", null, null,
                        new MySqlParameter("@parent_id", mstrParentID), new MySqlParameter("@name", strCategoryName), new MySqlParameter("@cur_id", mstrCurID)))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30054"));// "输入的菜单存在！"
                        return;
                    }

                    if (await MySqlUtil.ExecuteNonQueryAsync("update goods_category set category_name=@name where category_id=@cur_id", null, null,
                        new MySqlParameter("@name", strCategoryName), new MySqlParameter("@cur_id", mstrCurID)) >= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30014"));// "保存成功！"

                        //刷新菜单
                        gVar.NeedRefreshCategory_Goods = true;
                        gVar.NeedRefreshCategory_GoodsCategory = true;

                    }

                    return;
                }

                
            }
            catch(System.Exception ex)
            {
                // Database or parsing errors from either branch end here and are shown as a
                // message, with no flags set.
                MessageBox.Show(ex.Message);
                return;
            }
        }
    }
}
