/*
 * Shows a paged WPF grid of supplier records, rows of customer_supplier whose type is the supplier
 * type. Supports keyword, category and payment-terms filters, check-box batch delete, single
 * delete, add/edit/view dialogs, import and Excel export. InitAsync must run first: InitCtrls
 * fills the combos, the page size and the progress-bar delegate, and then RefreshGrid loads page
 * one. LoadDataFromDB stores the filtered query without its LIMIT in mstrSqlWithoutLimit. Paging
 * and export reuse that stored query, and the current page lives in mDataTable. The static refresh
 * flag, set through Feedback, decides whether the grid reloads after a dialog closes.
 */
namespace seltalor.Purchase
{
    using System;
    using System.Data;
    using System.Threading.Tasks;
    using System.Windows.Controls;
    using System.Windows.Input;
    using MySqlConnector;
    using Util;

    public partial class Supplier : UserControl
    {
        /// <summary>
        /// Positions of grid columns toggled by Permission; they must match the column order
        /// declared for grd in the markup.
        /// </summary>
        private const int INDEX_CHECKBOX = 0;
        private const int INDEX_PAYMENT_TERMS = 4;
        private const int INDEX_CURRENCY = 5;
        /// <summary>
        /// Static, so every Supplier instance shares it; Feedback writes it, btnAddNew_Click clears
        /// it before opening its dialog, and RefreshGrid clears it after a reload.
        /// </summary>
        private static bool mblnNeedRefreshData = false;
        /// <summary>
        /// Holds only the rows of the current page; each row carries an is_checked column that
        /// starts at 0 from the query and is counted by GetTotalChecked.
        /// </summary>
        private DataTable mDataTable;
        /// <summary>
        /// Cached full unpaged result used only by export; set to null whenever the query is
        /// rebuilt or a row is deleted, so the next export reads it again.
        /// </summary>
        private DataTable mDataTableAll;
        private int mintTotalPage;
        /// <summary>
        /// Total matching suppliers from the count query; ShowCurPage derives the page count from
        /// it.
        /// </summary>
        private int mintTotal;
        /// <summary>
        /// One-based current page; grd_LoadingRow also uses it to number rows.
        /// </summary>
        private int mintCurPage = 1;
        /// <summary>
        /// Starts at 10 but InitCtrls replaces it with the value chosen in cboPageSize.
        /// </summary>
        private int mintPageSize = 10;
        /// <summary>
        /// Id of the row selected in the grid, or null when nothing is selected; the double-click
        /// handler opens this supplier.
        /// </summary>
        private string mstrSupplierID;
        /// <summary>
        /// Full filtered SELECT without a LIMIT clause, built by LoadDataFromDB; BuildDataForPaging
        /// appends a new LIMIT to it and export runs it as is.
        /// </summary>
        private string mstrSqlWithoutLimit;
        private int mintHasRightEdit;
        /// <summary>
        /// While true, cboPageSize_SelectionChanged ignores changes, so filling the page-size combo
        /// in InitCtrls does not trigger a reload; InitAsync sets it and UserControl_Loaded clears
        /// it.
        /// </summary>
        private static bool mblnIsFirstTimeLoading = true;
        /// <summary>
        /// Bound to progressBar.SetValue in InitCtrls; ShowProgressBar calls through it, so
        /// InitCtrls must have run before any progress is shown.
        /// </summary>
        private static UpdateProgressBarDelegate mDelegateProgressBar;
        /// <summary>
        /// Same shape as DependencyObject.SetValue(DependencyProperty, object), so
        /// progressBar.SetValue can be wrapped directly.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(System.Windows.DependencyProperty dp, Object value);

        public Supplier()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The order matters: InitCtrls sets the page size and category list that RefreshGrid's
        /// query reads, and Permission then shows or hides columns and buttons.
        /// </summary>
        public async Task InitAsync()
        {
            // Wait cursor for the whole load; the finally block always restores it, even when an
            // error message is shown.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                mblnIsFirstTimeLoading = true;
                await InitCtrls();
                await RefreshGrid();
                Permission();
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

        /// <summary>
        /// Its only work is clearing the first-load flag, so page-size changes made by the user
        /// after the control appears start reloading the grid.
        /// </summary>
        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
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
        /// Both handlers recount by scanning every row of the current page instead of adding or
        /// subtracting one.
        /// </summary>
        private void chkSelect_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            txtTotalChecked.Text = GetTotalChecked().ToString();
        }

        private void chkSelect_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            txtTotalChecked.Text = GetTotalChecked().ToString();
        }

        /// <summary>
        /// Writes the flag into every row of the current page only. The total shown is taken
        /// directly as the row count or 0 without a rescan, for example "10" for a full page of 10.
        /// </summary>
        private void CheckAll(bool blnIsCheck)
        {
            try
            {
                int i, intFlag, intChecked;
                if (blnIsCheck)
                {
                    intFlag = 1;
                    intChecked = this.mDataTable.Rows.Count;
                }
                else
                {
                    intFlag = 0;
                    intChecked = 0;
                }

                for (i = 0; i < this.mDataTable.Rows.Count; i++)
                {
                    mDataTable.Rows[i]["is_checked"] = intFlag;
                }

                this.txtTotalChecked.Text = intChecked.ToString();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /**
         * 得到选中了几条
         * **/
        private int GetTotalChecked()
        {
            // A non-integer is_checked value makes int.Parse throw; the message is shown and the
            // count reached so far is returned.
            int intResult = 0;

            try
            {
                for (int i = 0; i < mDataTable.Rows.Count; i++)
                {
                    if (int.Parse(mDataTable.Rows[i]["is_checked"].ToString()) == 1)
                    {
                        intResult++;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            return intResult;
        }

        /**
         * 批量删除
         * **/
        private async void btnDeleteInBatch_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            int intAffected = 0;
            int intTotalCheck = 0;
            int intTotalUsed = 0;
            string strAllID = "";
            bool success = false;

            try
            {
                //获取要删除的行数
                intTotalCheck = GetTotalChecked();
                // Nothing checked means nothing to confirm; a message is shown and the method
                // returns.
                if (intTotalCheck <= 0)
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11095"));
                    return;
                }

                //确认删除 
                if (System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11096") + "\n" + gFun.ReadTextFromLanguage("10160") + intTotalCheck.ToString(),
                    gFun.ReadTextFromLanguage("30021"), System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                {
                    #region 获取可以删除的ID
                    // One open connection is reused for every transaction check and is disposed
                    // before the delete call runs.
                    using (MySqlConnection conn = await Util.MySqlUtil.GetOpenConnectionAsync())
                    {
                        for (int i = 0; i < mDataTable.Rows.Count; i++)
                        {
                            if (int.Parse(mDataTable.Rows[i]["is_checked"].ToString()) == 1)
                            {
                                string strId = mDataTable.Rows[i]["row_id"].ToString();

                                if (await Util.PurchaseClass.IsTransactedSupplier(strId, conn))//有交易记录的不能删除
                                {
                                    intTotalUsed++;
                                }
                                else
                                {
                                    // Adds a comma only between ids, so the list has no leading or
                                    // trailing separator.
                                    if (strAllID.Length > 0)
                                    {
                                        strAllID += ",";
                                    }
                                    strAllID += strId;
                                    intAffected++;
                                }
                            }
                        }
                    }

                    //提示没有可删除的行数
                    if (strAllID.Length <= 0)
                    {
                        System.Windows.MessageBox.Show(Util.gFun.ReadTextFromLanguage("11097"));
                        return;
                    }
                    #endregion

                    //删除
                    success = await DeleteClass.DeleteSupplier(strAllID);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                // The finally also runs after the early returns, but success is true only after
                // DeleteSupplier reported success, so the reload and the result message happen
                // only then.
                if (success)
                {
                    // Sets a supplier flag through sysFun before the reload.
                    sysFun.SetFlagOfSupplier(true);
                    await RefreshGrid();
                    // The message gives the count actually deleted and, when any were skipped, a
                    // second line with the count of suppliers kept because they have transactions.
                    string strMsg = gFun.ReadTextFromLanguage("11090") + intAffected.ToString();//"删除成功！ 共删除"
                    if (intTotalUsed > 0)
                    {
                        strMsg = strMsg + "\n" + gFun.ReadTextFromLanguage("11091") + intTotalUsed.ToString();//有交易记录的资料不能删除
                    }

                    System.Windows.MessageBox.Show(strMsg);
                }
            }
        }

        private void chkSelectAll_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            CheckAll(true);
        }

        private void chkSelectAll_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            CheckAll(false);
        }

        #region ========== 初始化 ==========
        /**
         *按钮权限 
         * **/
        void Permission()
        {
            try
            {
                if ((gVar.gUser.SupplierAdd == 1) || (gVar.gUser.IsAdmin == 1))
                {
                    btnAddNew.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    btnAddNew.Visibility = System.Windows.Visibility.Collapsed;
                }

                if ((gVar.gUser.SupplierImport == 1) || (gVar.gUser.IsAdmin == 1))
                {
                    btnImport.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    btnImport.Visibility = System.Windows.Visibility.Collapsed;
                }

                if ((gVar.gUser.SupplierExport == 1) || (gVar.gUser.IsAdmin == 1))
                {
                    btnExport.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    btnExport.Visibility = System.Windows.Visibility.Collapsed;
                }

                //付款条件
                if (gVar.SysPara.EnabledSalesPaymentTerms)
                {
                    this.grd.Columns[INDEX_PAYMENT_TERMS].Visibility = System.Windows.Visibility.Visible;
                    this.cboPaymentTerms.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.grd.Columns[INDEX_PAYMENT_TERMS].Visibility = System.Windows.Visibility.Collapsed;
                    this.cboPaymentTerms.Visibility = System.Windows.Visibility.Collapsed;
                }

                //是否显示多币种列
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    this.grd.Columns[INDEX_CURRENCY].Visibility = System.Windows.Visibility.Visible;
                }
                else if ((gVar.PrimaryCurrency.CurrencyCode == null) || (gVar.PrimaryCurrency.CurrencyCode.Length <= 0))
                {
                    this.grd.Columns[INDEX_CURRENCY].Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    this.grd.Columns[INDEX_CURRENCY].Visibility = System.Windows.Visibility.Visible;
                }

                // The check-box column and the batch-action panel follow the same rule as
                // has_right_delete in the query: admin or delete right.
                if ((gVar.gUser.IsAdmin == 1) || (gVar.gUser.SupplierDelete == 1))
                {
                    this.grd.Columns[INDEX_CHECKBOX].Visibility = System.Windows.Visibility.Visible;
                    this.spBatchActions.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.grd.Columns[INDEX_CHECKBOX].Visibility = System.Windows.Visibility.Collapsed;
                    this.spBatchActions.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /**
        * 供应商类别
        * **/
        private async Task InitCtrls()
        {
            try
            {
                //供应商类别
                string strSql = "select category_id,category_name from supplier_category where owner_id=" + gVar.gstrOwnerID + " order by category_name ";
                await Util.sysFun.cboLoadFromDB(this.cboCategory, strSql,true,false,0);
                
                //每页记录数
                Util.sysFun.cboLoadPaging(this.cboPageSize, Util.sysFun.ReadIniByMsgIDAndUser(100, "PAGE_SIZE", "20"), 500);
                this.mintPageSize = int.Parse(this.cboPageSize.SelectedValue.ToString());

                // From here on ShowProgressBar can run; the bar starts hidden at 0.
                mDelegateProgressBar = new UpdateProgressBarDelegate(this.progressBar.SetValue);
                this.progressBar.Visibility = System.Windows.Visibility.Hidden;
                ShowProgressBar(0);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Dispatcher.Invoke runs SetValue synchronously on the UI thread at Background priority.
        /// Because it is public, code given this control can report progress, as export does with 0
        /// and then 10.
        /// </summary>
        public void ShowProgressBar(double dblProgress)
        {
            this.Dispatcher.Invoke(mDelegateProgressBar, System.Windows.Threading.DispatcherPriority.Background,
                new object[] { System.Windows.Controls.ProgressBar.ValueProperty, dblProgress });
        }
        
        /// <summary>
        /// Showing the bar resets it to 0; hiding uses Hidden, so the bar keeps its layout space.
        /// </summary>
        public void SetProgressBarVisible(bool blnIsVisible)
        {
            if (blnIsVisible)
            {
                this.progressBar.Visibility = System.Windows.Visibility.Visible;
                ShowProgressBar(0);
            }
            else
            {
                this.progressBar.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        #endregion
       
        /// <summary>
        /// A full reload always goes back to page one and clears the check state, since the new
        /// page's rows all start with is_checked 0.
        /// </summary>
        public async Task RefreshGrid(bool blnNeedGetTotalRec = true)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                this.chkSelectAll.IsChecked = false;
                this.txtTotalChecked.Text = "0";
                mintCurPage = 1;
                await LoadDataFromDB(blnNeedGetTotalRec);
                ShowCurPage(mintCurPage);

                // Both refresh flags are cleared after the reload, so ShowEdit and btnImport_Click
                // do not reload again for the same change.
                if (mblnNeedRefreshData)
                {
                    mblnNeedRefreshData = false;
                }

                gVar.NeedRefreshSupplier_Supplier = false;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        /**
         * 查询
         * **/
        private async Task LoadDataFromDB(bool blnNeedGetTotalRec = true)
        {
            try
            {
                // The right columns are computed from the user's flags as constants. With IsAdmin
                // 0 and SupplierEdit 1 the text becomes "case when 0=1 then 1 when 1=1 then 1 else
                // 0", giving 1. due_new adds initial_due to the sum of valid money_io due_added
                // values for that supplier; ifnull turns no rows into 0, and FORMAT returns text
                // with AmountDP decimals in the user's locale.
                string strSql = "select distinct " +
                   " customer_supplier.row_id,customer_supplier.cs_name,customer_supplier.cs_code, customer_supplier.type,customer_supplier.description" +
                    ",payment_terms.note as payment_terms_note" +
                    ",(case when " + gVar.gUser.IsAdmin.ToString() + "=1  then 1  when " + gVar.gUser.SupplierEdit.ToString() + "=1 then 1  else 0  end) as has_right_edit" +
                    ",(case when " + gVar.gUser.IsAdmin.ToString() + "=1  then 1  when " + gVar.gUser.SupplierDelete.ToString() + "=1 then 1  else 0  end) as has_right_delete" +
                    ",supplier_category.category_name" +
                    ",0 as is_checked" +
                    ",FORMAT((select customer_supplier.initial_due" +
                    "+ ifnull(sum(money_io.due_added),0) from money_io where money_io.owner_id=" + gVar.gstrOwnerID + " and  money_io.is_valid=1 " +
                    "and money_io.customer_supplier_id=customer_supplier.row_id) ," + gVar.SysPara.AmountDP.ToString() +
                    "," + gFun.GetMySQLLocale() + ") as  due_new ";

                // STRCMP is nonzero when code and symbol differ, giving "code symbol", for example
                // "USD $"; when they are equal, only the code and a space are shown.
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    strSql += ",currency.currency_code,currency.currency_symbol  ";
                    strSql += ",if(STRCMP(currency.currency_code,currency.currency_symbol), Concat(currency.currency_code, ' ',currency.currency_symbol),Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";
                }
                else
                {
                    // Without multi-currency the same three columns are filled with the primary
                    // currency as quoted constants, so the grid columns exist either way.
                    strSql += "," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCode()) + " as currency_code ," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencySymbol()) + " as currency_symbol ," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol ";
                }

                // The address join can yield several rows per supplier; "distinct" in the select
                // and count(distinct row_id) collapse them back to one row per supplier.
                string strFromTable = " from customer_supplier " +
                    " left join supplier_category on supplier_category.category_id=customer_supplier.supplier_category_id" +
                    " left join payment_terms on payment_terms.row_id=customer_supplier.payment_terms_id" +
                    " left join customer_supplier_addr on customer_supplier_addr.customer_supplier_id = customer_supplier.row_id ";

                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    strFromTable += " left join currency on customer_supplier.currency_id=currency.row_id ";
                }

                strSql += strFromTable;

                // Limits rows to the current owner and to the supplier type of customer_supplier.
                string strWhere = "  where customer_supplier.owner_id = " + gVar.gstrOwnerID
                    + "  and customer_supplier.type=" + ((int)gVar.CustomerSupplierType.CSUPPLIER).ToString();

                //Name,Code
                string strKeyWords = this.txtKeywords.Text.Trim().ToLower();
                if (strKeyWords.Length > 0)
                {
                    strWhere += " and ( lower(customer_supplier.cs_name) like " + Util.gFun.SqlLike(strKeyWords)
                    + " or lower(customer_supplier.cs_code) like " + Util.gFun.SqlLike(strKeyWords)
                    + " or customer_supplier_addr.mobile like " + Util.gFun.SqlLike(strKeyWords)
                    + " or lower(customer_supplier_addr.contact) like " + Util.gFun.SqlLike(strKeyWords)
                    + " or lower(customer_supplier_addr.remark) like " + Util.gFun.SqlLike(strKeyWords)
                    + " or customer_supplier_addr.tel like " + Util.gFun.SqlLike(strKeyWords)
                    + " or lower(customer_supplier.description) like " + Util.gFun.SqlLike(strKeyWords)
                    + ")";
                }

                //Category
                if (this.cboCategory.SelectedValue != null)
                {
                    strWhere += " and customer_supplier.supplier_category_id=" + this.cboCategory.SelectedValue.ToString();
                }

                //付款条件
                if (this.cboPaymentTerms.SelectedValue != null)
                {
                    strWhere += " and customer_supplier.payment_terms_id=" + this.cboPaymentTerms.SelectedValue.ToString();
                }

                strSql += strWhere;
                // Saved before the LIMIT is appended, so paging and export reuse the exact filters
                // of this search; the export cache is cleared because the query may have changed.
                mstrSqlWithoutLimit = strSql;
                mDataTableAll = null;

                //获取一页数据
                int intOffset = (this.mintCurPage - 1) * this.mintPageSize;
                string strSuffix = " limit " + intOffset.ToString() + "," + this.mintPageSize.ToString();
                strSql += strSuffix;
                mDataTable = await Util.MySqlUtil.GetDataTableAsync(strSql, null);

                //获取总记录数
                mintTotal = int.Parse(await Util.MySqlUtil.GetSingleValueAsync("select count(distinct customer_supplier.row_id) as total " + strFromTable + strWhere, null));
                this.txtTotalRecords.Text = mintTotal.ToString();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Integer division plus one page for any remainder: 45 records at size 20 give 2 pages
        /// plus 1 = 3. Zero records still give 1 page. The argument is clamped for display only;
        /// mintCurPage itself is not changed.
        /// </summary>
        void ShowCurPage(int intCurPage)
        {
            try
            {
                mintTotalPage = mintTotal / mintPageSize;
                if ((mintTotal % mintPageSize) > 0)
                {
                    mintTotalPage++;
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

                this.txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();

                #region (设置按钮状态)
                // Navigation buttons: all hidden for a single page, first/previous hidden on page
                // 1, next/last hidden on the last page, all shown in between.
                if (mintTotalPage <= 1)
                {
                    this.btnFirstPage.Visibility = System.Windows.Visibility.Hidden;
                    this.btnNextPage.Visibility = System.Windows.Visibility.Hidden;
                    this.btnPrevPage.Visibility = System.Windows.Visibility.Hidden;
                    this.btnLastPage.Visibility = System.Windows.Visibility.Hidden;
                }
                else if (intCurPage == 1)
                {
                    this.btnFirstPage.Visibility = System.Windows.Visibility.Hidden;
                    this.btnPrevPage.Visibility = System.Windows.Visibility.Hidden;
                    this.btnNextPage.Visibility = System.Windows.Visibility.Visible;
                    this.btnLastPage.Visibility = System.Windows.Visibility.Visible;
                }
                else if (intCurPage > 1 && intCurPage < mintTotalPage)
                {
                    this.btnFirstPage.Visibility = System.Windows.Visibility.Visible;
                    this.btnPrevPage.Visibility = System.Windows.Visibility.Visible;
                    this.btnNextPage.Visibility = System.Windows.Visibility.Visible;
                    this.btnLastPage.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.btnFirstPage.Visibility = System.Windows.Visibility.Visible;
                    this.btnPrevPage.Visibility = System.Windows.Visibility.Visible;
                    this.btnNextPage.Visibility = System.Windows.Visibility.Hidden;
                    this.btnLastPage.Visibility = System.Windows.Visibility.Hidden;
                }
                #endregion

                // Binding is done last, after the page count and button states are updated.
                this.grd.ItemsSource = mDataTable.DefaultView;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        #region ==========  翻页 ==========
        /// <summary>
        /// Reloads one page from the stored query, so filters edited since the last search take
        /// effect only after a new search. It is async void, so callers do not wait for it.
        /// </summary>
        private async void BuildDataForPaging(int intCurPage)
        {
            try
            {
                // A new page's rows all arrive with is_checked 0, so the select-all box and the
                // count are reset to match.
                this.chkSelectAll.IsChecked = false;
                this.txtTotalChecked.Text = "0";

                int intOffset = (intCurPage - 1) * this.mintPageSize;
                string strSuffix = " limit " + intOffset.ToString() + "," + this.mintPageSize.ToString();
                mDataTable = await Util.MySqlUtil.GetDataTableAsync(mstrSqlWithoutLimit + strSuffix, null);

                // Passes mintCurPage rather than the parameter; every caller sets mintCurPage to
                // the same value before calling.
                ShowCurPage(mintCurPage);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void btnFirstPage_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            mintCurPage = 1;
            BuildDataForPaging(mintCurPage);
        }

        private void btnLastPage_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Uses the page count computed by the last ShowCurPage call.
            mintCurPage = mintTotalPage;
            BuildDataForPaging(mintCurPage);
        }

        private void btnPrevPage_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // On page 1 nothing reloads; a value below 1 is only corrected back to 1.
            if (mintCurPage > 1)
            {
                mintCurPage--;
                BuildDataForPaging(mintCurPage);
            }
            else if (mintCurPage < 1)
            {
                mintCurPage = 1;
            }
        }

        private void btnNextPage_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // On or past the last page the page number is clamped and no reload happens.
            if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
            }
            else
            {
                mintCurPage++;
                BuildDataForPaging(mintCurPage);
            }
        }
        #endregion

        /// <summary>
        /// RefreshGrid also sets and clears the wait cursor, so the cursor is already cleared
        /// before this finally runs.
        /// </summary>
        private async void btnSearch_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                await RefreshGrid();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        private void txtKeywords_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter raises the search button's Click event, so keyboard search takes the same path
            // as clicking.
            if (e.Key == Key.Enter)
            {
                this.btnSearch.RaiseEvent(new System.Windows.RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }

        private void cboPageSize_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Ignored during the first load and before any page has been loaded.
            if (!mblnIsFirstTimeLoading && mDataTable != null)
            {
                mintCurPage = 1;
                if (cboPageSize.SelectedValue == null)
                {
                    // A null selection falls back to 10 and is not saved.
                    this.mintPageSize = 10;
                }
                else
                {
                    this.mintPageSize = int.Parse(this.cboPageSize.SelectedValue.ToString());
                    // The chosen size is saved under the same id and key that InitCtrls reads next
                    // time; the grid returns to page 1.
                    Util.sysFun.WriteIniByMsgIDAndUser(100, "PAGE_SIZE", this.cboPageSize.SelectedValue.ToString());
                }

                BuildDataForPaging(mintCurPage);
            }
        }

        /// <summary>
        /// The clicked image's Tag holds the supplier id. A supplier with transactions is refused
        /// before any confirmation is asked.
        /// </summary>
        private async void imgDelete_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                string strSupplierID = ((Image)sender).Tag.ToString();

                //检查此供应商有没有交易记录
                if (await Util.PurchaseClass.IsTransactedSupplier(strSupplierID))
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30233"));
                    return;
                }

                // The name is fetched only to show it in the confirmation prompt.
                string strSupName = await Util.MySqlUtil.GetSingleValueAsync("select cs_name from customer_supplier where row_id=" + strSupplierID, null);

                //确认删除 
                if (System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30020") + "(" + strSupName + ")", gFun.ReadTextFromLanguage("30021"), System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                {
                    if (await Util.DeleteClass.DeleteSupplier(strSupplierID))
                    {
                        // After a successful delete the page is updated in memory rather than
                        // re-queried: the row is removed, the export cache cleared and the total
                        // decreased by one. The page then shows one row fewer until the next load.
                        sysFun.SetFlagOfSupplier(true);
                        DeleteFromDataTable(strSupplierID);
                        mDataTableAll = null;
                        mintTotal--;
                        this.txtTotalRecords.Text = mintTotal.ToString();
                        ShowCurPage(mintCurPage);
                        System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30018"));
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Removes the first row whose row_id matches and stops. It returns true even when no row
        /// matched; false only after an exception.
        /// </summary>
        private bool DeleteFromDataTable(string strId)
        {
            bool blnResult = false;
            try
            {
                for (int i = 0; i < mDataTable.Rows.Count; i++)
                {
                    if (strId.Equals(mDataTable.Rows[i]["row_id"].ToString()))
                    {
                        mDataTable.Rows.RemoveAt(i);
                        break;
                    }
                }
                blnResult = true;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return blnResult;
        }

        private void grd_LoadingRow(object sender, System.Windows.Controls.DataGridRowEventArgs e)
        {
            // Row headers show the absolute position: index 0 on page 3 at size 20 shows 41.
            e.Row.Header = (e.Row.GetIndex() + 1) + ((mintCurPage - 1) * mintPageSize);
        }

        private async void btnAddNew_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Cleared before the dialog, so only a Feedback(true) made while the modal dialog
                // is open causes the reload after ShowDialog returns.
                mblnNeedRefreshData = false;
                SupplierSetupWindow oWindow = new SupplierSetupWindow();
                oWindow.Owner = System.Windows.Window.GetWindow(this);
                await oWindow.InitAsync((int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD, null);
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

        /// <summary>
        /// Unlike add, the static flag is not cleared first; either it or the global supplier flag
        /// triggers a reload after the modal dialog closes.
        /// </summary>
        private async void ShowEdit(int intOpType, string strSupplierID)
        {
            try
            {
                SupplierSetupWindow oWindow = new SupplierSetupWindow();
                oWindow.Owner = System.Windows.Window.GetWindow(this);
                await oWindow.InitAsync(intOpType, strSupplierID);
                oWindow.ShowDialog();

                if (mblnNeedRefreshData || gVar.NeedRefreshSupplier_Supplier)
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
                // The Tag holds the supplier id; an empty id opens nothing.
                string strSupplierID = ((Image)sender).Tag.ToString();
                if (strSupplierID.Length <= 0)
                {
                    return;
                }
                ShowEdit((int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT, strSupplierID);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private async void btnImport_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                SupplierImportWindow oWindow = new SupplierImportWindow();
                oWindow.Owner = System.Windows.Window.GetWindow(this);
                oWindow.ShowDialog();
                // The modal import dialog returns before this check; the grid reloads only when
                // the global supplier flag is set.
                if (gVar.NeedRefreshSupplier_Supplier)
                {
                    await RefreshGrid();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void imgView_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                string strSupplierID = ((Image)sender).Tag.ToString();
                if (strSupplierID.Length <= 0)
                {
                    return;
                }
                ShowEdit((int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY, strSupplierID);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void btnClear_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only resets the inputs; the grid keeps its rows until the next search.
            this.txtKeywords.Text = "";
            this.cboCategory.SelectedValue = null;
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Uses the id saved by grd_SelectionChanged; with no selection nothing opens.
                if (this.mstrSupplierID == null)
                {
                    return;
                }

                int intOption;
                // Users with edit or admin rights get the edit dialog, everyone else a view-only
                // one.
                if (gVar.gUser.SupplierEdit == 1 || gVar.gUser.IsAdmin == 1)
                {
                    intOption = (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT;
                }
                else
                {
                    intOption = (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY;
                }
                ShowEdit(intOption, this.mstrSupplierID);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void grd_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        private async void btnExport_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The check uses only the current page; an empty page means the filtered query has
                // no rows.
                if (this.mDataTable.Rows.Count <= 0)
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }

                this.btnExport.IsEnabled = false;
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                progressBar.Visibility = System.Windows.Visibility.Visible;
                ShowProgressBar(0);

                //获取数据
                if (mDataTableAll == null)
                {
                    mDataTableAll = await Util.MySqlUtil.GetDataTableAsync(mstrSqlWithoutLimit, null);
                }
                ShowProgressBar(10);

                //保存
                if (await Util.ExcelHelper.ExportSupplier(this, mDataTableAll))
                {
                    // The bar is hidden only when ExportSupplier reports success; the button and
                    // cursor are restored in the finally either way.
                    progressBar.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                this.btnExport.IsEnabled = true;
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        private async void cboPaymentTerms_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Payment terms are loaded lazily on the first click, and only while the combo is
                // empty and the feature is enabled.
                if (cboPaymentTerms.Items.Count == 0 && gVar.SysPara.EnabledSalesPaymentTerms)
                {
                    await Util.sysFun.LoadPaymentTerms(cboPaymentTerms);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void grd_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // Any selection change closes the shared tooltip, then records the selected row's
                // id and edit right; no selection resets both.
                gVar.SmallTooltip.IsOpen = false;
                if (this.grd.SelectedItem != null)
                {
                    System.Data.DataRowView drv = (System.Data.DataRowView)grd.SelectedItem;
                    mstrSupplierID = drv.Row["row_id"].ToString();
                    mintHasRightEdit = int.Parse(drv.Row["has_right_edit"].ToString());
                }
                else
                {
                    mstrSupplierID = null;
                    mintHasRightEdit = 0;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void mnuitemCopyCell_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Util.sysFun.CopyGridCell(e, this.grd);
        }

        /**
         * 设置刷新标志
         * **/
        public static void Feedback(bool blnNeedRefershData)
        {
            mblnNeedRefreshData = blnNeedRefershData;
        }
    }
}
