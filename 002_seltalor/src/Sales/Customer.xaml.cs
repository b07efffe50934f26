/*
 * Shows a paged, filterable list of customers read from MySQL and lets the user check, delete,
 * edit, view, import and export them. InitAsync sets up the controls from user rights and system
 * settings, then calls RefreshGrid. RefreshGrid runs LoadDataFromDB, which builds the filtered
 * query, keeps it without a LIMIT in mstrSqlWithoutLimit, fetches one page and the total count,
 * and then ShowCurPage binds the grid. The paging buttons and the page-size combo rerun that
 * stored query with a new LIMIT through BuildDataForPaging. Dialogs report changes through
 * gVar.NeedReloadCustomerGrid, which triggers a full refresh back to page 1.
 */
using MySqlConnector;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using seltalor.Util;

namespace seltalor.Sales
{
    /// <summary>
    /// Interaction logic for Customer.xaml
    /// </summary>
    public partial class Customer : UserControl
    {
        /// <summary>
        /// Positions in grd.Columns that InitCtrls shows or hides. They must match the column order
        /// declared in the XAML, or the wrong column is toggled.
        /// </summary>
        private const int INDEX_CHECKBOX = 0;
        private const int INDEX_PAYMENT_TERMS = 4;
        private const int INDEX_CURRENCY = 6;
        private const int INDEX_DELIVERY_WAY = 9;

        /// <summary>
        /// Rows of the page on screen, bound to grd through DefaultView. Its is_checked column also
        /// holds the checkbox state that GetTotalChecked and the batch delete read.
        /// </summary>
        private DataTable mDataTableCurPageCustomers;
        /// <summary>
        /// Full unpaged result used only by export. LoadDataFromDB sets it to null, so
        /// btnExport_Click fetches it again only after a new search.
        /// </summary>
        private DataTable mDataTableAllCustomers;
        /// <summary>
        /// One-based number of the page on screen; paging handlers set it before calling
        /// BuildDataForPaging.
        /// </summary>
        private int mintCurPage = 1;
        /// <summary>
        /// Rows per page, taken from cboPageSize; used both in the LIMIT clause and in the
        /// page-count division in ShowCurPage.
        /// </summary>
        private int mintPageSize = 10;
        /// <summary>
        /// Derived in ShowCurPage from mintTotal and mintPageSize; always at least 1 after that
        /// call.
        /// </summary>
        private int mintTotalPage = 0;
        private int mintTotal = 0;       //Total records
        private bool mblnAlreadyLoadCategory = false;
        /// <summary>
        /// True until the first load finishes. While true, UserControl_Loaded skips its refresh and
        /// cboPageSize_SelectionChanged ignores the selection InitCtrls makes.
        /// </summary>
        private bool mblnIsFirstTimeLoading = true;
        /// <summary>
        /// row_id of the selected grid row, kept by grd_SelectionChanged; null means nothing is
        /// selected and a double click does nothing.
        /// </summary>
        private string mstrCustomerID = null;
        /// <summary>
        /// Filtered query of the last search without LIMIT. Paging appends a new LIMIT to it and
        /// export runs it as is, so both keep the filters of that search even if the filter
        /// controls have changed since.
        /// </summary>
        private string mstrSqlWithoutLimit = null;
        /// <summary>
        /// has_right_edit value of the selected row, set by grd_SelectionChanged; 0 when nothing is
        /// selected.
        /// </summary>
        private int mintHasRightEdit = 0;

        //Progress bar        
        static UpdateProgressBarDelegate mDelegateProgressBar;
        /// <summary>
        /// Matches DependencyObject.SetValue(DependencyProperty, object), so progressBar.SetValue
        /// can be wrapped and sent through the Dispatcher by ShowProgressBar.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(System.Windows.DependencyProperty dp, Object value);
        

        public Customer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Order matters: InitCtrls must set mintPageSize and the filter combos before RefreshGrid
        /// builds the query. The wait cursor is reset in finally even when loading fails.
        /// </summary>
        public async Task InitAsync()
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

          
            try
            {
                InitCtrls();
                await RefreshGrid();              
                // From here on, Loaded events and page-size changes act normally.
                mblnIsFirstTimeLoading = false;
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

        //Ensure When Load This Window, Refresh DataGrid if needed
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again each time the control is put back into the visual tree. After
            // the first load, the grid is reloaded only when another screen has set
            // gVar.NeedRefreshCustomer_Customer, and that flag is cleared once the reload is done.
            try
            {
                if (!mblnIsFirstTimeLoading && gVar.NeedRefreshCustomer_Customer)
                {
                    await RefreshGrid();
                    gVar.NeedRefreshCustomer_Customer = false;
                }                
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                // If Loaded comes first, it also clears the first-load flag, so the next Loaded
                // may refresh.
                if (mblnIsFirstTimeLoading)
                {
                    this.mblnIsFirstTimeLoading = false;
                }
               
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Recounts every row of the current page rather than adding one, so the total shown
        /// matches the table whatever order the events arrive in.
        /// </summary>
        private void chkSelect_Checked(object sender, RoutedEventArgs e)
        {
            txtTotalChecked.Text = GetTotalChecked().ToString();
        }

        /// <summary>
        /// Same recount as on check, so unchecking one row lowers the shown total by one.
        /// </summary>
        private void chkSelect_Unchecked(object sender, RoutedEventArgs e)
        {
            txtTotalChecked.Text = GetTotalChecked().ToString();
        }

        /// <summary>
        /// Writes is_checked on every row of the current page only, never on other pages. The count
        /// is set directly to the row count: on a page of 20 rows, checking all shows "20", and
        /// unchecking shows "0".
        /// </summary>
        private void CheckAll(bool blnIsCheck)
        {
            try
            {
                int i;
                int intIschecked;
                int intChecked;

                if (blnIsCheck)
                {
                    intIschecked = 1;
                    intChecked = this.mDataTableCurPageCustomers.Rows.Count;
                }
                else
                {
                    intIschecked = 0;
                    intChecked = 0;
                }

                // The grid sees these edits through the bound DefaultView, so the row checkboxes
                // follow.
                for (i = 0; i < mDataTableCurPageCustomers.Rows.Count; i++)
                {
                    mDataTableCurPageCustomers.Rows[i]["is_checked"] = intIschecked;
                }

                txtTotalChecked.Text = intChecked.ToString();
               
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        //Return how many records have checked
        private int GetTotalChecked()
        {
            // Counts the rows of the current page whose is_checked parses to 1. The column starts
            // as the literal 0 from the query. If a value fails to parse, the error is shown and
            // the count reached so far is returned.
            int i;
            int intTotalChecked = 0;

            try
            {
                for (i = 0; i < mDataTableCurPageCustomers.Rows.Count; i++)
                {
                    if (int.Parse(mDataTableCurPageCustomers.Rows[i]["is_checked"].ToString()) == 1)
                    {
                        intTotalChecked += 1;
                    }
                }               
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            return intTotalChecked;
        }

        /// <summary>
        /// Counts the checked rows and asks for confirmation. It then tests each checked customer
        /// for use, collects the ids that are not in use into one comma list, and deletes them with
        /// a single DeleteCustomer call. For example, with rows 5, 8 and 9 checked and 8 in use,
        /// strAllID becomes "5,9", intAffected becomes 2 and intTotalUsed becomes 1.
        /// </summary>
        private async void btnDeleteInBatch_Click(object sender, RoutedEventArgs e)
        {
            int i;
            int intAffected = 0;
            int intTotalChecked = 0;
            int intTotalUsed = 0;
            string strAllID = "";
            string strId;
            bool success = false;
            string strMessage;

            try
            {
                intTotalChecked = GetTotalChecked();

                // Nothing checked: show a message and stop before any database work.
                if (intTotalChecked <= 0)
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11092"));
                    return;
                }

                if (System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11093") + "\n" + gFun.ReadTextFromLanguage("10160") + intTotalChecked.ToString(), gFun.ReadTextFromLanguage("30021"), System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No)
                {
                    return;
                }


                //Go through checked items
                using (MySqlConnection conn= await MySqlUtil.GetOpenConnectionAsync())
                {
                    // One open connection is reused for every usage check in this loop and is
                    // disposed when the using block ends.
                    for (i = 0; i < mDataTableCurPageCustomers.Rows.Count; i++)
                    {
                        if (int.Parse(mDataTableCurPageCustomers.Rows[i]["is_checked"].ToString()) == 1)
                        {
                            strId = mDataTableCurPageCustomers.Rows[i]["row_id"].ToString();


                            //check if using
                            if (await CSClass.IsUsingCustomer(strId, false,conn))
                            {
                                // A customer in use is skipped and counted for the final report;
                                // it does not stop the batch.
                                intTotalUsed += 1;
                                continue;
                            }


                            // A comma goes only between ids, so a single id gives "5" with no
                            // separator.
                            if (strAllID.Length > 0)
                            {
                                strAllID += ",";
                            }


                            strAllID += strId;
                            intAffected += 1;

                        }
                    }
                }//Using End

                // Every checked customer was in use, so nothing is deleted.
                if (strAllID.Length <= 0)
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11094"));
                    return;
                }



                //Delete
                success = await DeleteClass.DeleteCustomer(strAllID);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                // The refresh and the report run only when DeleteCustomer returned true.
                // Cancelling, an early return or an exception leaves success false, so nothing
                // more happens. RefreshGrid returns the grid to page 1 and clears all checks.
                if (success)
                {
                    await RefreshGrid();
                    sysFun.SetFlagOfCustomer(true);
                    strMessage = gFun.ReadTextFromLanguage("11090") + intAffected.ToString();

                    // The second line appears only when some checked customers were skipped.
                    if (intTotalUsed > 0)
                    {
                        strMessage += "\n" + gFun.ReadTextFromLanguage("11091") + intTotalUsed.ToString();
                    }

                    System.Windows.MessageBox.Show(strMessage);
                }
            }
        }

        private void chkSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            CheckAll(true);
        }

        private void chkSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckAll(false);
        }

        /// <summary>
        /// Sets the page-size combo from the per-user saved PAGE_SIZE, using "20" when none is
        /// stored. It then shows or hides columns, filters and buttons from the user's rights and
        /// the system settings, and prepares the progress bar.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                sysFun.cboLoadPaging(cboPageSize,sysFun.ReadIniByMsgIDAndUser((int)(MsgId.Customer),"PAGE_SIZE","20"), 500);
                // Must run before RefreshGrid, which uses mintPageSize for the LIMIT and the page
                // count.
                mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());

                // Items is cleared first because an ItemsControl throws if ItemsSource is set
                // while Items is not empty. Selecting index 0 means the first price type acts as a
                // filter from the first load.
                cboPriceType.Items.Clear();
                cboPriceType.ItemsSource = gVar.lstPriceType;
                cboPriceType.SelectedIndex = 0;               
            
                // Export is shown to admins or to users with the customer-export right.
                if (gVar.gUser.CustomerExport == 1 || gVar.gUser.IsAdmin==1)
                {
                    btnExport.Visibility = Visibility.Visible;
                }
                else
                {
                    btnExport.Visibility = Visibility.Collapsed;
                }

                // When payment terms are off, the filter combo stays hidden and is never loaded,
                // so its SelectedValue stays null and adds no condition to the query.
                if (gVar.SysPara.EnabledSalesPaymentTerms)
                {
                    grd.Columns[INDEX_PAYMENT_TERMS].Visibility = Visibility.Visible;
                    cboPaymentTerms.Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_PAYMENT_TERMS].Visibility = Visibility.Collapsed;
                    cboPaymentTerms.Visibility = Visibility.Collapsed;                    
                }

                // With multi-currency sales the currency column always shows. Otherwise it shows
                // only when the primary currency has a non-empty code.
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    grd.Columns[INDEX_CURRENCY].Visibility = Visibility.Visible;
                }
                else
                {                   
                    if (gVar.PrimaryCurrency.CurrencyCode == null || gVar.PrimaryCurrency.CurrencyCode.Length <= 0)
                    {
                        grd.Columns[INDEX_CURRENCY].Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        grd.Columns[INDEX_CURRENCY].Visibility = Visibility.Visible;
                    }                  
                    
                }


                
                // The delivery-way column follows the same setting that adds the delivery_way join
                // and column in LoadDataFromDB.
                if (gVar.SysPara.EnabledDeliveryWay)
                {
                    grd.Columns[INDEX_DELIVERY_WAY].Visibility = Visibility.Visible;
                    
                }
                else
                {
                    grd.Columns[INDEX_DELIVERY_WAY].Visibility = Visibility.Collapsed;
                    
                }

                // The checkbox column and the batch-action panel need admin or the customer-delete
                // right.
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.CustomerDelete==1)
                {
                    grd.Columns[INDEX_CHECKBOX].Visibility = Visibility.Visible;
                    spBatchActions.Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_CHECKBOX].Visibility = Visibility.Collapsed;
                    spBatchActions.Visibility = Visibility.Collapsed;
                }

                //Progress Bar
                mDelegateProgressBar = new UpdateProgressBarDelegate(progressBar.SetValue);
                // The bar starts hidden with value 0 until an export shows it.
                progressBar.Visibility = Visibility.Hidden;
                ShowProgressBar(0);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
 

        /// <summary>
        /// Dispatcher.Invoke at Background priority lets pending higher-priority work, such as
        /// rendering, run first. This allows the bar to repaint even when called on the UI thread
        /// during a long operation.
        /// </summary>
        public void ShowProgressBar(double dblProgress)
        {
            Dispatcher.Invoke(mDelegateProgressBar, System.Windows.Threading.DispatcherPriority.Background,
                new object[] { System.Windows.Controls.Primitives.RangeBase.ValueProperty, dblProgress });
        }

        /// <summary>
        /// Showing the bar always resets it to 0. Hiding uses Collapsed, which frees its layout
        /// space, unlike the Hidden used in InitCtrls and export.
        /// </summary>
        public void SetProgressBarVisible(bool blnIsVisible)
        {
            if (blnIsVisible)
            {
                progressBar.Visibility = Visibility.Visible;
                ShowProgressBar(0);
            }
            else
            {
                progressBar.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Always returns to page 1 and clears all check state. It then reloads the filtered data
        /// and total from the database, rebinds the grid and clears gVar.NeedReloadCustomerGrid.
        /// </summary>
        public async Task RefreshGrid()
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            try
            {
                chkSelectAll.IsChecked = false;
                txtTotalChecked.Text = "0";
                mintCurPage = 1;
                await LoadDataFromDB();
                ShowCurPage(mintCurPage);
                gVar.NeedReloadCustomerGrid = false;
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
        /// Builds three pieces: the select list, the FROM clause with joins, and the WHERE clause
        /// from the filters. It saves select + from + where as mstrSqlWithoutLimit, fetches the
        /// page given by mintCurPage with a LIMIT, and then counts the matching rows using the same
        /// FROM and WHERE.
        /// </summary>
        private async Task LoadDataFromDB(bool blnNeedGetTotalRec=true)
        {
            int intStartIndex;
            string strSQL;
            string strSQLCount;
            string strWhere;
            string strKeywords;

            string strFromTable;
            string strCustomerIdsByAddress = "";


            try
            {               

                //Keywords
                strKeywords = txtKeywords.Text.Trim().ToLower();

                // Trimmed and lowercased; an empty result means no keyword filter at all.
                strKeywords = txtKeywords.Text.Trim().ToLower();
                if (strKeywords.Length > 0)
                {
                    // Customers whose address matches the keywords arrive as an id list, which is
                    // added as one more OR choice below.
                    strCustomerIdsByAddress =await sysFun.GetCustomerIdsByAddr(strKeywords);
                }


                // DISTINCT keeps each customer once. is_checked starts as 0 for the checkbox
                // column, and status_name is an empty CHAR(50) column. price_level_name is a CASE
                // that maps each known price_level_id to text built on the client, and any other
                // id gets ''. The three right columns inline the current user's flags as literals,
                // so has_right_edit and has_right_delete are the same on every row. has_right_ep
                // is 1 only on rows with the special price level.
                strSQL = "select distinct customer_supplier.row_id,customer_supplier.cs_name,customer_supplier.cs_code,customer_supplier.is_reserved,"
                                        + "customer_supplier.status_id,customer_supplier.type,customer_supplier.price_level_id, customer_supplier.category_id,"
                                       + "customer_supplier.description,customer_supplier.invoice_tax_no,"
                                       + "CAST('' AS CHAR(50)) as status_name,0 as is_checked, "
                                       + "customer_category.category_name,payment_terms.note as payment_terms_note,"
                                       + "(case when price_level_id=" + ((int)(gVar.enumPriceLevel.PRICE_RETAIL)).ToString()
                                               + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10017"))
                                            + " when price_level_id=" + ((int)(gVar.enumPriceLevel.PRICE_WHOLESALE)).ToString()
                                               + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10018"))
                                            + " when price_level_id=" + ((int)(gVar.enumPriceLevel.PRICE_SPECIAL)).ToString()
                                               + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("20418"))
                                            + " when price_level_id=" + ((int)(gVar.enumPriceLevel.PRICE_LEVEL_A)).ToString()
                                               + " then " + gFun.SngQuote(sysFun.GetPriceLevelText((int)(gVar.enumPriceLevel.PRICE_LEVEL_A)))
                                            + " when price_level_id=" + ((int)(gVar.enumPriceLevel.PRICE_LEVEL_B)).ToString()
                                               + " then " + gFun.SngQuote(sysFun.GetPriceLevelText((int)(gVar.enumPriceLevel.PRICE_LEVEL_B)))
                                            + " when price_level_id=" + ((int)(gVar.enumPriceLevel.PRICE_LEVEL_C)).ToString()
                                               + " then " + gFun.SngQuote(sysFun.GetPriceLevelText((int)(gVar.enumPriceLevel.PRICE_LEVEL_C)))
                                            + " when price_level_id=" + ((int)(gVar.enumPriceLevel.PRICE_LEVEL_D)).ToString()
                                               + " then " + gFun.SngQuote(sysFun.GetPriceLevelText((int)(gVar.enumPriceLevel.PRICE_LEVEL_D)))
                                             + " when price_level_id=" + ((int)(gVar.enumPriceLevel.PRICE_LEVEL_E)).ToString()
                                               + " then " + gFun.SngQuote(sysFun.GetPriceLevelText((int)(gVar.enumPriceLevel.PRICE_LEVEL_E)))
                                            + " else  ''  end) as price_level_name,"
                                       + "(case when " + gVar.gUser.IsAdmin.ToString() + "=1 " +
                                            " then 1 " +
                                            " when " + gVar.gUser.CustomerEdit.ToString() +"=1"+ 
                                            " then 1 " +
                                            " else 0 " +
                                            " end) as has_right_edit, " +
                                            "(case when " + gVar.gUser.IsAdmin.ToString() + "=1 " +
                                            " then 1 " +
                                            " when " + gVar.gUser.CustomerDelete.ToString() + "=1"+
                                            " then 1 " +
                                            " else 0 " +
                                            " end) as has_right_delete, " +
                                            "(case when price_level_id=" + ((int)gVar.enumPriceLevel.PRICE_SPECIAL).ToString() + " && ("+gVar.gUser.IsAdmin.ToString()+ "=1 " +
                                            " || " + gVar.gUser.EPView.ToString() + "=1)" +
                                            " then 1 " +
                                            
                                            " else 0 " +
                                            " end) as has_right_ep "                                     ;

                // due_new is initial_due plus the sum of due_added over this owner's valid
                // money_io rows for the customer. IFNULL turns "no rows" into 0. MySQL FORMAT
                // returns text rounded to AmountDP decimals in the given locale: for example, 1000
                // plus 234.5 with 2 decimals gives "1,234.50" in an en_US-style locale.
                strSQL=strSQL +",FORMAT((select customer_supplier.initial_due"+
                                        "+ ifnull(sum(money_io.due_added),0) "+
                                        "from money_io " +
                                        " where money_io.owner_id=" + gVar.gstrOwnerID +
                                        " and money_io.is_valid=1" +
                                        " and money_io.customer_supplier_id=customer_supplier.row_id" +
                                        ") ,"+gVar.SysPara.AmountDP.ToString() + ","+gFun.GetMySQLLocale()+") as  due_new ";




                // Each optional column here needs the join added under the same setting below; the
                // two must stay paired, or the query names an unknown table.
                if (gVar.SysPara.EnabledDeliveryWay)
                {
                    strSQL = strSQL + ",delivery_way.note as delivery_way_note";
                }

                if (gVar.SysPara.EnableMCurrencySales)
                {
                    strSQL = strSQL + ",currency.currency_code,currency.currency_symbol ";
                    strSQL = strSQL + ",if(STRCMP(currency.currency_code,currency.currency_symbol), Concat(currency.currency_code, ' ',currency.currency_symbol),Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";
                }
                else
                {
                    // Without multi-currency, every row gets the primary currency as constant
                    // columns with the same names. Grid bindings and export then find
                    // currency_code, currency_symbol and currency_code_and_symbol either way.
                    strSQL = strSQL + "," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCode()) + " as currency_code ," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencySymbol()) + " as currency_symbol ," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol ";
                }

                // Left joins keep customers that have no category or no payment terms; those
                // columns come back NULL.
                strFromTable = " from customer_supplier "
                               + " left join customer_category "
                               + " on customer_category.category_id=customer_supplier.category_id "

                               + " left join payment_terms "
                               + " on payment_terms.row_id=customer_supplier.payment_terms_id ";
                if (gVar.SysPara.EnabledDeliveryWay)
                {
                    strFromTable = strFromTable + " left join delivery_way "
                                                + " on delivery_way.row_id=customer_supplier.delivery_way_id ";
                }

                if (gVar.SysPara.EnableMCurrencySales)
                {
                    strFromTable = strFromTable + " left join currency "
                                                   + " on customer_supplier.currency_id=currency.row_id ";
                }



                strSQL = strSQL + strFromTable;


                // Only customer-type rows of the current owner that are not reserved.
                strWhere = "  where customer_supplier.owner_id=" + gVar.gstrOwnerID
                           + "  and customer_supplier.is_reserved=0 "
                           + "  and type=" + ((int)gVar.CustomerSupplierType.CCUSTOMER).ToString();


             
                // The keyword ORs are wrapped in one pair of parentheses so they cannot escape the
                // owner, reserved and type conditions. Without the grouping, a name match from
                // another owner would also pass.
                if (strKeywords.Length > 0)
                {
                    strWhere = strWhere + " and (customer_supplier.cs_name  like " + gFun.SqlLike(strKeywords)
                                        + " or customer_supplier.cs_code like " + gFun.SqlLike(strKeywords)
                                        + " or customer_supplier.description like " + gFun.SqlLike(strKeywords);

                    if (strCustomerIdsByAddress.Length>0)
                    {
                        strWhere = strWhere + " or customer_supplier.row_id in (" + strCustomerIdsByAddress + ")";
                    }

                    strWhere += ")";
                }


                

                // Each combo filter is joined with AND; a null selection adds no condition.
                if (cboCustomerCategory.SelectedValue != null)
                {
                    strWhere = strWhere + " and customer_supplier.category_id=" + cboCustomerCategory.SelectedValue.ToString();
                }



                

                if (cboPriceType.SelectedValue != null)
                {
                    strWhere = strWhere + " and customer_supplier.price_level_id=" + cboPriceType.SelectedValue.ToString();
                }

                if (cboPaymentTerms.SelectedValue != null)
                {
                    strWhere = strWhere + " and customer_supplier.payment_terms_id=" + cboPaymentTerms.SelectedValue.ToString();
                }



                strSQL = strSQL + strWhere;
             
                // Saved before the LIMIT is added, so paging and export can reuse it. The export
                // cache is dropped because the filter may have changed.
                mstrSqlWithoutLimit = strSQL;
                mDataTableAllCustomers = null;


                //'Add Limit
                intStartIndex = (mintCurPage - 1) * mintPageSize;
                // For example, page 3 with 20 per page gives start 40 and " limit 40,20", which is
                // rows 41 to 60 of the result.
                string strLimit = " limit " + intStartIndex.ToString() + "," + mintPageSize.ToString();
                strSQL = strSQL + strLimit;               

                this.mDataTableCurPageCustomers = await MySqlUtil.GetDataTableAsync(strSQL);


                //Get Total Records
                strSQLCount = "select count(distinct customer_supplier.row_id) as total " + strFromTable + strWhere;               


                // Uses COUNT(DISTINCT row_id) over the same FROM and WHERE as the data query, so
                // the total agrees with the DISTINCT rows paged above.
                string strResult = await MySqlUtil.GetSingleValueAsync(strSQLCount);
                mintTotal = int.Parse(strResult);

                // btnExport_Click reads this text back as its "any records" check.
                txtTotalRecords.Text = mintTotal.ToString();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs as async void, so callers do not wait for it. It clears the checks, reruns the
        /// saved query with a new LIMIT and shows mintCurPage, which callers set first. mintTotal
        /// is not recounted, so the page count stays as of the last full load.
        /// </summary>
        private async void BuildDataForPaging(int intCurPage)
        {
            try
            {                            
                int intStartIndex;
                string strLimit;

                chkSelectAll.IsChecked = false;
                txtTotalChecked.Text = "0";

                //'Add Limit
                intStartIndex = (intCurPage - 1) * mintPageSize;
                strLimit = " limit " + intStartIndex.ToString() + "," + mintPageSize.ToString();

                this.mDataTableCurPageCustomers = await MySqlUtil.GetDataTableAsync(this.mstrSqlWithoutLimit + strLimit);                

                ShowCurPage(mintCurPage);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            // Jumps to page 1 with the filters of the last search.
            mintCurPage = 1;
            BuildDataForPaging(mintCurPage);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // mintTotalPage comes from the last ShowCurPage and is at least 1.
            mintCurPage = mintTotalPage;
            BuildDataForPaging(mintCurPage);
        }

        /// <summary>
        /// Loads the previous page only when above page 1. A value below 1 is only reset, with no
        /// reload.
        /// </summary>
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage > 1)
            {
                mintCurPage -= 1;
                BuildDataForPaging(mintCurPage);
            }
            else if (mintCurPage < 1)
            {
                mintCurPage = 1;
            }
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // Already on or past the last page: clamp the number and skip the query.
            if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
            }
            else
            {
                mintCurPage += 1;
                BuildDataForPaging(mintCurPage);
            }
        }

        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            await RefreshGrid();
        }

        /// <summary>
        /// Enter in the keyword box runs the same full refresh as the search button.
        /// </summary>
        private async void txtKeywords_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if(e.Key == System.Windows.Input.Key.Return)
            {
                await RefreshGrid();
            }
        }

        /// <summary>
        /// Ignored during the first load and before any page has been fetched. A null selection
        /// falls back to 10 rows without saving. Otherwise the size is saved per user and page 1 is
        /// reloaded with the new LIMIT.
        /// </summary>
        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mblnIsFirstTimeLoading)
            {
                if (mDataTableCurPageCustomers != null)
                {
                    mintCurPage = 1;

                    if (cboPageSize.SelectedValue == null)
                    {
                        this.mintPageSize = 10;
                    }
                    else
                    {
                        this.mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                        sysFun.WriteIniByMsgIDAndUser((int)(MsgId.Customer), "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
                    }

                    BuildDataForPaging(mintCurPage);
                }
            }
        }

        /// <summary>
        /// The image's Tag holds the row_id. A customer in use stops here. The name is read with a
        /// parameterized query for the confirmation text. On success the row is removed from the
        /// page table on the client rather than reloaded, so the page shows one row fewer and the
        /// total stays unchanged until the next refresh.
        /// </summary>
        private async void imgDelete_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            bool success = false;
            string strCustomerID = null;
            try
            {
                strCustomerID = (sender as Image).Tag.ToString();

                //check if using
                if (await CSClass.IsUsingCustomer(strCustomerID,true))
                {
                    return;
                }
                string strCustomerName = await MySqlUtil.GetSingleValueAsync(@"select cs_name from customer_supplier where row_id=@row_id", null, null, new MySqlParameter[] { new MySqlParameter("@row_id", strCustomerID) });
                if (System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30020") + "(" + strCustomerName + ")", gFun.ReadTextFromLanguage("30021"), System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                {
                    success = await DeleteClass.DeleteCustomer(strCustomerID);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs in finally, but only when DeleteCustomer returned true; a "No" answer or an
                // exception leaves success false.
                if (success)
                {
                    sysFun.SetFlagOfCustomer(true);
                    DeleteFromDataSet(strCustomerID);
                    ShowCurPage(this.mintCurPage);
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30018"));
                }
            }
        }

        /// <summary>
        /// Removes the first row of the current page whose row_id matches and stops. It returns
        /// true even when no row matched, and false only when an exception is shown.
        /// </summary>
        private bool DeleteFromDataSet(string strId)
        {
            bool blnSuccess = false;

            try
            {
                for (int i = 0; i < this.mDataTableCurPageCustomers.Rows.Count; i++)
                {
                    if (strId.Equals(this.mDataTableCurPageCustomers.Rows[i]["row_id"].ToString()))
                    {
                        mDataTableCurPageCustomers.Rows.RemoveAt(i);                        
                        break;
                    }
                }

                blnSuccess = true;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            return blnSuccess;
        }

        /// <summary>
        /// Scans rows from (page-1)*size up to start+size, with the end clamped to the last row
        /// index. For example, page 2 with size 10 gives start 10 and end 20, lowered to Count-1
        /// when the table is shorter. The first match is removed.
        /// </summary>
        private void RemoveCustomerFromDataSet(string strCustomerID, int intCurPage, int intPageSize)
        {
            try
            {
                int i;
                int intStartIndex;
                int intEndIndex;

                intStartIndex = (intCurPage - 1) * intPageSize;
                intEndIndex = intStartIndex + intPageSize;
                if (intEndIndex > mDataTableCurPageCustomers.Rows.Count - 1)
                {
                    intEndIndex = mDataTableCurPageCustomers.Rows.Count - 1;
                }

                for (i = intStartIndex; i <= intEndIndex; i++)
                {
                    if (mDataTableCurPageCustomers.Rows[i]["row_id"].ToString().Equals(strCustomerID))
                    {
                        mDataTableCurPageCustomers.Rows.RemoveAt(i);                        
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
             // Row headers number rows across pages: the row at index 0 on page 3 with 20 per page
             // shows 41.
             e.Row.Header = e.Row.GetIndex() + 1 + ((mintCurPage - 1) * mintPageSize);
        }

        /// <summary>
        /// The reload flag is cleared before the dialog, so only a change made in this dialog
        /// triggers a refresh. ShowDialog blocks until the window closes.
        /// </summary>
        private async void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                gVar.NeedReloadCustomerGrid = false;
                CustomerSetupWindow oWindow = new CustomerSetupWindow();
                oWindow.Owner = System.Windows.Window.GetWindow(this);
                await oWindow.InitAsync((int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD, null);
                oWindow.ShowDialog();

                if (gVar.NeedReloadCustomerGrid)
                {
                    await this.RefreshGrid();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the setup window in the given mode for one customer and reloads when the dialog
        /// sets gVar.NeedReloadCustomerGrid. RefreshGrid sets that flag back to false after
        /// reloading.
        /// </summary>
        private async Task ShowCustomer(int intOpType, string strCustomerID)
        {
            try
            {
                CustomerSetupWindow oWindow = new CustomerSetupWindow();
                oWindow.Owner = System.Windows.Window.GetWindow(this);
                await oWindow.InitAsync(intOpType, strCustomerID);                              
                oWindow.ShowDialog();

                if (gVar.NeedReloadCustomerGrid)
                {
                    await this.RefreshGrid();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private async void imgEdit_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // The image's Tag holds the row_id; an empty Tag opens nothing.
                string strID = (sender as Image).Tag.ToString();

                if (strID.Length <= 0)
                {
                    return;
                }

                await ShowCustomer((int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT, strID);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Same flag handshake as adding: clear, show the modal import window, then reload if the
        /// window set the flag.
        /// </summary>
        private async void btnImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                gVar.NeedReloadCustomerGrid = false;
                CustomerImportWindow oWindow = new CustomerImportWindow();
                oWindow.Owner = System.Windows.Window.GetWindow(this);                
                oWindow.ShowDialog();

                if (gVar.NeedReloadCustomerGrid)
                {
                    await this.RefreshGrid();
                    gVar.NeedReloadCustomerGrid = false;
                }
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
                string strID = (sender as Image).Tag.ToString();

                if (strID.Length <= 0)
                {
                    return;
                }

                await ShowCustomer((int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY, strID);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Opens the customer-specific price tab for this customer in the hosting window. The cast
        /// throws if that window is not a MainWindow, and the catch below shows the error.
        /// </summary>
        private void imgExclusivePriceSettings_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                string strID = (sender as Image).Tag.ToString();
                MainWindow oWindow=(MainWindow)System.Windows.Window.GetWindow(this);
                oWindow.OpenTab(sender, e, (int)MsgId.CustomerSpecificPrice, -1, strID);


            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Uses the id kept by grd_SelectionChanged. Admins and users with the edit right get the
        /// edit dialog; everyone else gets view only.
        /// </summary>
        private async void grd_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            int intOpType;

            try
            {
                if (mstrCustomerID == null)
                {
                    return;
                }

                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.CustomerEdit == 1)
                {
                    intOpType = (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT;
                }
                else
                {
                    intOpType = (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY;
                }

                await ShowCustomer(intOpType, mstrCustomerID);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void grd_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Closes the shared tooltip so it does not stay open after the pointer leaves the
            // grid.
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Caches the selected row's id and edit right for the double-click handler, and closes the
        /// shared tooltip.
        /// </summary>
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;

                if (this.grd.SelectedItem != null)
                {
                    DataRowView oRow = (DataRowView)this.grd.SelectedItem;
                    mstrCustomerID = oRow.Row["row_id"].ToString();
                    mintHasRightEdit = int.Parse(oRow.Row["has_right_edit"].ToString());
                }
                else
                {
                    mstrCustomerID = null;
                    mintHasRightEdit = 0;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Payment terms are loaded on the first click only, and only while the list is empty and
        /// the feature is on.
        /// </summary>
        private async void cboPaymentTerms_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (this.cboPaymentTerms.Items.Count == 0 && gVar.SysPara.EnabledSalesPaymentTerms)
                {
                    await sysFun.LoadPaymentTerms(cboPaymentTerms);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Exports every row matching the last search, not just the current page. The full result
        /// is fetched once and cached until the next LoadDataFromDB. The bar is set to 10 after the
        /// fetch and hidden only when ExportCustomer returns true. The button and cursor are
        /// restored in finally.
        /// </summary>
        private async void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An empty result stops here with a message and no database call.
                if (int.Parse(txtTotalRecords.Text) <= 0)
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }

                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                progressBar.Visibility = Visibility.Visible;
                ShowProgressBar(0);

                if (this.mDataTableAllCustomers == null)
                {
                    this.mDataTableAllCustomers = await MySqlUtil.GetDataTableAsync(this.mstrSqlWithoutLimit);
                }

                ShowProgressBar(10);

                if (await ExcelHelper.ExportCustomer(this, mDataTableAllCustomers))
                {
                    progressBar.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                btnExport.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Categories are loaded on the first click, sorted by name. The flag is set only after the
        /// load returns, so a failed load is tried again on the next click.
        /// </summary>
        private async void cboCustomerCategory_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (!mblnAlreadyLoadCategory)
                {
                    string strSQL = "select category_id,category_name from customer_category where owner_id=" + gVar.gstrOwnerID + " order by category_name ";
                    await sysFun.cboLoadFromDB(cboCustomerCategory, strSQL,true);
                    mblnAlreadyLoadCategory = true;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        //Show Cur Page 
        private void ShowCurPage(int intCurPage)
        {
            // Page count is a ceiling division: 45 records at 20 per page gives 45/20 = 2, plus 1
            // for the remainder 5, so 3 pages. Zero records gives 0, which is raised to 1 so the
            // label reads "1 / 1".
            try
            {
                //Cal Total Page
                mintTotalPage = mintTotal / mintPageSize;
                if (mintTotal % mintPageSize > 0)
                {
                    mintTotalPage += 1;
                }

                if (mintTotalPage <= 0)
                {
                    mintTotalPage = 1;
                }

                //Re-check Parameter
                if (intCurPage < 1)
                {
                    // Clamping changes only this local copy used for the label and buttons;
                    // mintCurPage itself is not changed.
                    intCurPage = 1;
                }
                else if (intCurPage > mintTotalPage)
                {
                    intCurPage = mintTotalPage;
                }

                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();


                //Show Control Button      
                if (mintTotalPage <= 1)
                {
                    // A single page hides all navigation. The first page hides First and Prev,
                    // middle pages show all four, and the last page hides Next and Last.
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }
                else if (intCurPage == 1)
                {
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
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
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }


                //Bind Data
                if (mDataTableCurPageCustomers != null)
                {
                    // Binding DefaultView lets is_checked edits and row removals on the table show
                    // in the grid without rebinding.
                    this.grd.ItemsSource = mDataTableCurPageCustomers.DefaultView;
                }
                else
                {
                    this.grd.ItemsSource = null;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
