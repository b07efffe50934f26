/*
 * Shows one customer in a WPF window for adding, editing or viewing, and reads and writes the
 * customer_supplier row and its contact and address rows in MySQL. InitAsync stores the operation
 * type and customer ID, then LoadDataAsync fills the combo boxes, applies permissions and, for
 * edit or view, loads the customer record, contacts and addresses into two ObservableCollection
 * fields bound to the contact and address grids. Those two collections are static, so all
 * instances of this window share them. Every row is found by its SN, which the add, delete and
 * renumber helpers keep equal to its position plus one. Save validates the form, then writes the
 * customer, contacts, addresses, exchange rate and code counter in one transaction, and commits
 * only when each step succeeds; deleting a saved contact or address runs its own delete at once,
 * outside that transaction.
 */
using seltalor.Settings;
using seltalor.Util;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace seltalor.Sales
{
    /// <summary>
    /// CustomerSetupWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CustomerSetupWindow : Window
    {
        //1.新增　2.编辑　3.查看
        int mintOpType;
        //当前编辑/查看的客户ID
        string mstrCustomerID;

        //已加载客户类别没有　
        bool mblnAlreadLoadCustomerCategory;
        //联系人的Grid
        static ObservableCollection<AddressClasss> mcolContact = new ObservableCollection<AddressClasss>();
        //地址的Grid
        static ObservableCollection<AddressClasss> mcolAddr = new ObservableCollection<AddressClasss>();
        /// <summary>
        /// Index into grdAddr.Columns of the route column, which InitCtrls shows only when picking
        /// is enabled; with this value it is the fourth column.
        /// </summary>
        const int INDEX_ROUTE = 3;

        //当前使用的币种ID
        int mintCurrencyID = -1;

        /// <summary>
        /// Only builds the XAML tree; no data is loaded until InitAsync is awaited.
        /// </summary>
        public CustomerSetupWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// opType 1.没有客户ID.为新增　2.有strCustomerID 编辑　3.有strCustomerID 查看
        /// </summary>
        /// <param name="opType"></param>
        /// <param name="strCustomerID"></param>
        public async Task InitAsync(int intOpType, string strCustomerID = null)
        {
            try
            {
                // The wait cursor is set first so it covers all of LoadDataAsync, and the finally
                // block clears it even when loading throws.
                Mouse.OverrideCursor = Cursors.Wait;
                // mintOpType and mstrCustomerID must be set before LoadDataAsync, because
                // Permission and every loader read them: type 1 takes no ID, while types 2 and 3
                // need the customer row ID.
                mintOpType = intOpType;
                mstrCustomerID = strCustomerID;
                await LoadDataAsync();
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

        public async Task LoadDataAsync()
        {
            string strTitle;
            try
            {
                // InitCtrls runs first. It binds the price combos, clears both row lists and sets
                // the off/discount panel switch, which SetVisiblity may overwrite once a
                // customer's price level is loaded.
                await InitCtrls();
                // Permission runs after the fields are stored; in edit mode it asks whether the
                // customer has transactions, so mstrCustomerID must already be set.
                await Permission(intOpType: mintOpType);

                // Cleared again because the collections are static and may still hold rows from
                // another window or from an earlier load.
                mcolContact.Clear();
                mcolAddr.Clear();

                // Add mode starts with one blank address and one blank contact, and AddAddr and
                // AddContact mark the first row of an empty list as default. Category and payment
                // term combos are not filled on this path; their PreviewMouseLeftButtonDown
                // handlers load them on the first click.
                if (mintOpType == 1)
                {
                    //此空白客户必须要有一个地址，一个联系人
                    AddAddr(false);
                    AddContact(false);
                    // The customer code shown is only a preview from GetNewCSCodePreview; Save
                    // later passes the code actually in the box to SyncCSCodeMaxNo.
                    strTitle = gFun.ReadTextFromLanguage("30318");
                    //如果有此功能，暂时先预览号码，不真正申请号码
                    txtCustomerCode.Text = await sysFun.GetNewCSCodePreview(true);
                }
                else if ((mintOpType == 2) || (mintOpType == 3))
                {
                    if (mintOpType == 2)
                    {
                        strTitle = gFun.ReadTextFromLanguage("30319");
                    }
                    else
                    {
                        strTitle = gFun.ReadTextFromLanguage("30320");
                    }
                    // Categories and payment terms are loaded before LoadCustomerInfo because it
                    // sets SelectedValue on both combos, and that value needs matching items to
                    // select.
                    await LoadCustomerCategory();
                    await sysFun.LoadPaymentTerms(cboPaymentTerms);

                    await LoadCustomerInfo(mstrCustomerID);
                    await LoadContact(mstrCustomerID);
                    // A customer with no saved contacts still gets one blank editable row;
                    // addresses get the same treatment below.
                    if (mcolContact.Count <= 0)
                    {
                        AddContact(false);
                    }

                    await LoadAddr(mstrCustomerID);
                    if (mcolAddr.Count <= 0)
                    {
                        AddAddr(false);
                    }
                }
                else
                {
                    // Any other operation type leaves the window with no title, no grid binding
                    // and no focus change.
                    return;
                }

                // SetCtrlsVisible applies the payment-terms switch, which Permission does not
                // handle, and repeats the view-mode hiding of the save and add buttons.
                SetCtrlsVisible(mintOpType);
                Title = strTitle;

                //联系人
                grdContact.ItemsSource = mcolContact;
                //地址
                grdAddr.ItemsSource = mcolAddr;

                txtCustomerName.Focus();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// 权限检查
        /// </summary>
        private async Task Permission(int intOpType)
        {
            // blnIsEnabled is true for add and edit and false for view, and it drives the
            // per-control IsEnabled block at the end.
            bool blnIsEnabled = false;
            try
            {
                btnSave.Visibility = Visibility.Collapsed;
                imgAddContact.Visibility = Visibility.Collapsed;
                imgAddAddr.Visibility = Visibility.Collapsed;
                // View mode disables spBaseInfo as a whole and hides the save and add buttons with
                // Hidden instead of Collapsed, so their layout space stays reserved.
                if (intOpType == 3)
                {
                    blnIsEnabled = false;
                    spBaseInfo.IsEnabled = false;

                    btnSave.Visibility = Visibility.Hidden;
                    imgAddContact.Visibility = Visibility.Hidden;
                    imgAddAddr.Visibility = Visibility.Hidden;

                }
                else
                {
                    blnIsEnabled = true;
                    spBaseInfo.IsEnabled = true;

                    btnSave.Visibility = Visibility.Visible;
                    imgAddContact.Visibility = Visibility.Visible;
                    imgAddAddr.Visibility = Visibility.Visible;
                }

                // All three currency areas start collapsed; only add and edit modes show some of
                // them again below.
                cboCurrency.Visibility = Visibility.Collapsed;
                spCurrencyEdit.Visibility = Visibility.Collapsed;
                spExRate.Visibility = Visibility.Collapsed;
                switch (intOpType)
                {
                    case 1: //新增
                        // In add mode the currency combo and exchange rate panel appear only when
                        // multi-currency sales are enabled.
                        if (gVar.SysPara.EnableMCurrencySales)
                        {
                            cboCurrency.Visibility = Visibility.Visible;
                            spExRate.Visibility = Visibility.Visible;
                        }

                        break;
                    case 2://编辑
                        // Edit mode shows the read-only currency panel. The modify icon appears
                        // only with multi-currency sales, customer edit rights, and a customer for
                        // which CSClass.IsTransactedCustomer returns false.
                        spCurrencyEdit.Visibility = Visibility.Visible;
                        imgModifyCurrency.Visibility = Visibility.Collapsed;
                        if (gVar.SysPara.EnableMCurrencySales && gVar.gUser.CanEditCustomer())
                        {
                            if (await CSClass.IsTransactedCustomer(mstrCustomerID) == false)
                            {
                                imgModifyCurrency.Visibility = Visibility.Visible;
                            }
                            // The exchange rate panel is shown whenever multi-currency and edit
                            // rights hold. LoadCustomerInfo runs after this method and calls
                            // SetVisibleExRate, which can collapse the panel again.
                            spExRate.Visibility = Visibility.Visible;
                        }
                        break;
                    default:
                        // For view mode, and any other type, the method returns here, so the
                        // per-control IsEnabled assignments below run only for add and edit.
                        return;
                }

                //信息
                txtCustomerName.IsEnabled = blnIsEnabled;
                txtCustomerCode.IsEnabled = blnIsEnabled;
                txtTaxNo.IsEnabled = blnIsEnabled;
                cboPriceType.IsEnabled = blnIsEnabled;
                // The discount and off boxes also need the current user's EditSalesPrices to equal
                // 1.
                txtDiscount.IsEnabled = (blnIsEnabled && gVar.gUser.EditSalesPrices == 1);
                txtOff.IsEnabled = (blnIsEnabled && gVar.gUser.EditSalesPrices == 1);

                txtInitialDue.IsEnabled = blnIsEnabled;
                cboCategory.IsEnabled = blnIsEnabled;
                cboPaymentTerms.IsEnabled = blnIsEnabled;
                cboDeliveryWay.IsEnabled = blnIsEnabled;

                txtDesc.IsEnabled = blnIsEnabled;

                //联系人
                grdContact.IsEnabled = blnIsEnabled;

                //地址
                grdAddr.IsEnabled = blnIsEnabled;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #region "联系人"
        /// <summary>
        /// 更新行号
        /// </summary>
        void UpdateSNForContact()
        {
            try
            {
                // Renumbers rows 1..n in list order after a removal, because the delete and
                // default handlers look rows up by SN. For example, removing SN 2 out of 3 rows
                // turns the old SN 3 into SN 2.
                for (int i = 0; i < mcolContact.Count; i++)
                {
                    mcolContact[i].SN = i + 1;
                }
                txtTotalContact.Text = mcolContact.Count.ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 地址 更新行号
        /// </summary>
        void UpdateSNForAddr()
        {
            try
            {
                // Renumbers the address rows the same way and then refreshes the total count.
                for (int i = 0; i < mcolAddr.Count; i++)
                {
                    mcolAddr[i].SN = i + 1;
                }
                //总计行
                txtTotalAddr.Text = mcolAddr.Count.ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Appends a blank, unsaved address row. blnIsFromAdd is true only when called from the add
        /// icon, and it also scrolls the grid to the new row.
        /// </summary>
        private void AddAddr(bool blnIsFromAdd = false)
        {
            try
            {
                // SN takes the next position, IsNewAdded makes SaveAddr insert the row instead of
                // updating it, and the delete button is shown.
                AddressClasss oAddress = new AddressClasss
                {
                    SN = mcolAddr.Count + 1,
                    IsNewAdded = true,
                    IsVisibleDeleteBtn = true

                };
                // Only a row added to an empty list becomes the default, so the first row added
                // after a clear is the default one.
                if (mcolAddr.Count == 0)
                {
                    oAddress.IsDefault = true;
                }
                else
                {
                    oAddress.IsDefault = false;
                }
                mcolAddr.Add(oAddress);
                //总计行
                txtTotalAddr.Text = mcolAddr.Count.ToString();

                // The target index is Count - 1, so with three rows the grid scrolls to index 2.
                if (blnIsFromAdd)
                {
                    //移到最后一行
                    sysFun.DatagridScrollIntoRow(grdAddr, mcolAddr.Count - 1, false);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Contact version of AddAddr, with the same SN, default and scrolling rules.
        /// </summary>
        private void AddContact(bool blnIsFromAdd = false)
        {
            try
            {
                AddressClasss oContact = new AddressClasss
                {
                    SN = mcolContact.Count + 1,
                    IsNewAdded = true,
                    IsVisibleDeleteBtn = true

                };
                if (mcolContact.Count == 0)
                {
                    oContact.IsDefault = true;
                }
                else
                {
                    oContact.IsDefault = false;
                }
                mcolContact.Add(oContact);
                //总计行
                txtTotalContact.Text = mcolContact.Count.ToString();
                if (blnIsFromAdd)
                {
                    //移到最后一行
                    sysFun.DatagridScrollIntoRow(grdContact, mcolContact.Count - 1, false);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        /// <summary>
        /// Applies the payment-terms option and the view-mode button visibility once data is
        /// loaded; LoadDataAsync is its only caller.
        /// </summary>
        private void SetCtrlsVisible(int intOpType)
        {
            try
            {
                //付款条款
                if (gVar.SysPara.EnabledSalesPaymentTerms == false)
                {
                    cboPaymentTerms.Visibility = Visibility.Collapsed;
                }
                else
                {
                    cboPaymentTerms.Visibility = Visibility.Visible;
                }
                if (intOpType == 3)
                {
                    imgAddAddr.Visibility = Visibility.Hidden;
                    imgAddContact.Visibility = Visibility.Hidden;
                    btnSave.Visibility = Visibility.Hidden;
                }
                else
                {
                    imgAddAddr.Visibility = Visibility.Visible;
                    imgAddContact.Visibility = Visibility.Visible;
                    btnSave.Visibility = Visibility.Visible;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 根据客户ID显示客户信息
        /// </summary>
        /// <param name="strCustomerID"></param>
        private async Task LoadCustomerInfo(string strCustomerID)
        {
            // Reads one customer_supplier row with its currency code and symbol through a left
            // join, so a customer without a matching currency still loads, with those two columns
            // DBNull. If no row matches, no control changes. A parse failure below is caught and
            // shown, and the controls keep whatever was filled up to that point.
            string strCurrencyCode = "";
            string strCurrencySymbol = "";
            string sql;
            try
            {
                sql = "select customer_supplier.*"
                                    + " ,currency.currency_code,currency.currency_symbol "
                                    + " from customer_supplier "
                                    + " left join currency on customer_supplier.currency_id=currency.row_id "
                                    + " where customer_supplier.row_id=@cs_id";

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                {
                    // CommandTimeout is in seconds; each reader query in this window uses 100.
                    cmd.CommandTimeout = 100;
                    cmd.Parameters.AddWithValue("@cs_id", strCustomerID);
                    using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                    {
                        if (await dr.ReadAsync())
                        {
                            txtCustomerCode.Text = dr["cs_code"].ToString();
                            txtCustomerName.Text = dr["cs_name"].ToString();

                            // category_id is applied only when it is not DBNull; otherwise the
                            // combo keeps its current selection.
                            if (!(dr["category_id"] is DBNull))
                            {
                                cboCategory.SelectedValue = dr["category_id"].ToString();
                            }

                            // mintCurrencyID keeps the stored currency for the currency edit
                            // dialog. A DBNull currency_id makes int.Parse throw, and the load
                            // ends in the catch block.
                            mintCurrencyID = int.Parse(dr["currency_id"].ToString());
                            //币种信息)
                            if (gVar.SysPara.EnableMCurrencySales)
                            {
                                // With multi-currency sales the customer's own currency is shown;
                                // otherwise the primary currency is shown, whatever currency_id
                                // holds.
                                if (!(dr["currency_code"] is DBNull))
                                {
                                    strCurrencyCode = dr["currency_code"].ToString();
                                }
                                if (!(dr["currency_symbol"] is DBNull))
                                {
                                    strCurrencySymbol = dr["currency_symbol"].ToString();
                                }
                            }
                            else
                            {
                                strCurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                                strCurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                            }
                            txtCSCurrencyCode.Text = strCurrencyCode;
                            txtCurrencySymbol.Text = strCurrencySymbol;
                            txtCSCurrencyCodeExRate.Text = strCurrencyCode;


                            // initial_due is rounded with MyRound to AmountDP places before it is
                            // displayed.
                            txtInitialDue.Text = gFun.MyRound(decimal.Parse(dr["initial_due"].ToString()), gVar.SysPara.AmountDP).ToString();
                            txtInitialExRate.Text = dr["initial_ex_rate"].ToString();
                            // Called after txtCSCurrencyCodeExRate is filled, because
                            // SetVisibleExRate compares that text with the primary currency code.
                            SetVisibleExRate();


                            cboPriceType.SelectedValue = dr["price_level_id"].ToString();

                            // SetVisiblity is called directly after the price level is set, so the
                            // discount, off or fallback controls match the loaded level.
                            SetVisiblity();

                            // Price level 3 loads its fallback level from price_level_for_not_set
                            // and shows no discount; any other level shows
                            // discount_rate_percentage.
                            if (int.Parse(dr["price_level_id"].ToString()) == 3)
                            {
                                cboPriceTypeForNotSet.SelectedValue = dr["price_level_for_not_set"].ToString();
                            }
                            else
                            {
                                if (gVar.gblnIsInstalledInternationalSW)
                                {
                                    // The international layout shows the reduction instead of the
                                    // rate: a stored rate of 90 displays an off value of 10, and
                                    // Save turns 10 back into 90.
                                    txtOff.Text = (100 - decimal.Parse(dr["discount_rate_percentage"].ToString())).ToString();
                                }
                                else
                                {
                                    txtDiscount.Text = dr["discount_rate_percentage"].ToString();
                                }
                            }

                            cboDeliveryWay.SelectedValue = dr["delivery_way_id"].ToString();
                            cboPaymentTerms.SelectedValue = dr["payment_terms_id"].ToString();

                            txtDesc.Text = dr["description"].ToString();
                            txtTaxNo.Text = dr["invoice_tax_no"].ToString();
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 载入联系人
        /// </summary>
        /// <param name="strCustomerID"></param>
        private async Task LoadContact(string strCustomerID)
        {
            // Appends the customer's contacts to mcolContact with the default first and then by
            // row_id, numbering them 1..n. It does not clear the list, so LoadDataAsync clears it
            // beforehand.
            int intI = 0;
            string sql;
            try
            {
                sql = "select * from customer_supplier_contact "
                         + " where customer_supplier_id=@cs_id order by is_default desc,row_id asc ";
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                {
                    cmd.CommandTimeout = 100;
                    cmd.Parameters.AddWithValue("@cs_id", strCustomerID);

                    using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                    {
                        while (await dr.ReadAsync())
                        {
                            AddressClasss oAddress = new AddressClasss();

                            intI = intI + 1;
                            oAddress.SN = intI;
                            // IsNewAdded false makes SaveContact update these rows by AddrID, and
                            // makes the delete handler remove them from the database instead of
                            // only from the list.
                            oAddress.IsNewAdded = false;

                            // Delete buttons are hidden only in view mode.
                            if (mintOpType == 3)
                            {
                                oAddress.IsVisibleDeleteBtn = false;
                            }
                            else
                            {
                                oAddress.IsVisibleDeleteBtn = true;
                            }

                            // The contact's row_id is kept in AddrID, the same property that
                            // address rows use for address_id.
                            oAddress.AddrID = int.Parse(dr["row_id"].ToString());
                            oAddress.Contact = dr["contact"].ToString();
                            oAddress.Mobile = dr["mobile"].ToString();
                            //电话.有此电话就用电话,没有此电话再看mobile能否让它显示出来
                            if (dr["tel"].ToString().Length > 0)
                            {
                                // When tel is empty but mobile is not, Tel shows the mobile
                                // number. SaveContact writes Tel into the tel column, so such a
                                // contact's tel holds the mobile value after the next save.
                                oAddress.Tel = dr["tel"].ToString();
                            }
                            else if (dr["mobile"].ToString().Length > 0)
                            {
                                oAddress.Tel = oAddress.Mobile;
                            }

                            oAddress.Fax = dr["fax"].ToString();
                            oAddress.Email = dr["email"].ToString();
                            oAddress.Remark = dr["remark"].ToString();

                            // is_default is read as an integer: 1 means default, and any other
                            // value means not.
                            if (int.Parse(dr["is_default"].ToString()) == 1)
                            {
                                oAddress.IsDefault = true;
                            }
                            else
                            {
                                oAddress.IsDefault = false;
                            }
                            mcolContact.Add(oAddress);
                        }
                    }
                }
                //总记录数
                txtTotalContact.Text = mcolContact.Count.ToString();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async Task LoadAddr(string strCustomerID)
        {
            // Address version of LoadContact; unlike it, this method clears mcolAddr itself before
            // reading.
            int intI = 0;
            string sql;
            try
            {
                mcolAddr.Clear();

                sql = "select address_id,address,route_id,is_default "
                         + " from customer_supplier_addr "
                         + " where customer_supplier_id=@cs_id order by is_default desc,address_id asc ";

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                {
                    cmd.CommandTimeout = 100;
                    cmd.Parameters.AddWithValue("@cs_id", strCustomerID);

                    using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                    {
                        while (await dr.ReadAsync())
                        {
                            AddressClasss oAddr = new AddressClasss();

                            intI = intI + 1;
                            oAddr.SN = intI;
                            oAddr.IsNewAdded = false;

                            if (mintOpType == 3)
                            {
                                oAddr.IsVisibleDeleteBtn = false;
                            }
                            else
                            {
                                oAddr.IsVisibleDeleteBtn = true;
                            }

                            oAddr.AddrID = int.Parse(dr["address_id"].ToString());
                            oAddr.Address = dr["address"].ToString();
                            // route_id is kept as text; SaveAddr writes -1 when it is empty.
                            oAddr.RouteID = dr["route_id"].ToString();


                            if (int.Parse(dr["is_default"].ToString()) == 1)
                            {
                                oAddr.IsDefault = true;
                            }
                            else
                            {
                                oAddr.IsDefault = false;
                            }

                            mcolAddr.Add(oAddr);
                        }
                    }
                }
                //总记录数
                txtTotalAddr.Text = mcolAddr.Count.ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 初始化控件
        /// </summary>
        private async Task InitCtrls()
        {
            // Prepares the combos and layout switches that do not depend on a particular customer,
            // and loads routes, delivery ways and currencies only when their system options are
            // on.
            try
            {
                //价目
                cboPriceType.Items.Clear();
                // The price combo is bound to the shared price type list and preselects its second
                // entry, index 1.
                cboPriceType.ItemsSource = gVar.lstPriceType;
                cboPriceType.SelectedIndex = 1;
                List<IDTextClass> lstForNotSet = new List<IDTextClass>();
                // The fallback list for price level 3 takes every price type except those with a
                // null id or id 3, so level 3 cannot fall back to itself. A non-numeric id makes
                // int.Parse throw into the catch.
                for (int i = 0; i < gVar.lstPriceType.Count; i++)
                {
                    if ((gVar.lstPriceType[i].id is null) == false)
                    {
                        if (int.Parse(gVar.lstPriceType[i].id) != 3)
                        {
                            lstForNotSet.Add(gVar.lstPriceType[i]);
                        }
                    }
                }
                cboPriceTypeForNotSet.ItemsSource = lstForNotSet;
                // Preselects the fallback level with value 2.
                cboPriceTypeForNotSet.SelectedValue = 2;

                // Both row lists are cleared here as well as in LoadDataAsync.
                mcolAddr.Clear();
                mcolContact.Clear();

                //国际化
                if (gVar.gblnIsInstalledInternationalSW)
                {
                    // The international layout edits an off value and the other layout edits a
                    // discount rate; SetVisiblity later hides both for price level 3.
                    spOff.Visibility = Visibility.Visible;
                    spDiscount.Visibility = Visibility.Collapsed;
                }
                else
                {
                    spOff.Visibility = Visibility.Collapsed;
                    spDiscount.Visibility = Visibility.Visible;
                }

                if (gVar.SysPara.EnabledPicking)
                {
                    // Route texts are loaded into application resources before the route column is
                    // shown.
                    await RouteClass.LoadToAppRes(true, true);//载入路线的常用语
                    grdAddr.Columns[INDEX_ROUTE].Visibility = Visibility.Visible;
                }
                else
                {
                    grdAddr.Columns[INDEX_ROUTE].Visibility = Visibility.Collapsed;
                }

                //交货方式
                if (gVar.SysPara.EnabledDeliveryWay)
                {
                    // Delivery ways are shown and loaded, with the fixed arguments 31, true and
                    // false, only when the option is on.
                    cboDeliveryWay.Visibility = Visibility.Visible;

                    //交货方式
                    await sysFun.LoadDeliveryWay(31, cboDeliveryWay, true, false);
                }
                else
                {
                    cboDeliveryWay.Visibility = Visibility.Collapsed;
                }


                if (gVar.SysPara.EnableMCurrencySales)
                {
                    // The currency combo is filled only for multi-currency sales.
                    // cboCurrency_SelectionChanged reads currency_symbol, currency_code and
                    // ex_rate from its DataRowView items.
                    await sysFun.cboLoadCurrency(cboCurrency, true, null);
                }
                // The primary currency code is shown in every mode.
                txtPrimaryCurrency.Text = gVar.PrimaryCurrency.CurrencyCode;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Filters keys in the initial exchange rate box. The helper gets ExchangeRateDP as the
        /// decimal places, its return value becomes Handled, and a true value stops the key from
        /// reaching the box.
        /// </summary>
        private void txtInitialExRate_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.ExchangeRateDP, false);
        }
        #region "联系人"

        /// <summary>
        /// 联系人
        /// </summary>
        private async void imgDeleteContact_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The clicked image's Tag holds the row's SN, and the loop handles the first row with
            // that SN and then returns. An unsaved row is only removed from the list after
            // confirmation. A saved row is first checked with IsUsingCustomerContact and then
            // deleted from the database at once, outside the Save transaction, so closing the
            // window with Cancel does not bring it back.
            string strId = null;
            try
            {
                string strSN = (sender as Image).Tag.ToString();
                // An empty Tag ends the handler; a non-numeric one makes int.Parse throw into the
                // catch.
                if (strSN.Length <= 0) return;
                int intSN = int.Parse(strSN);
                int intI = 0;
                while (intI < mcolContact.Count)
                {
                    if (mcolContact[intI].SN == intSN)
                    {
                        if (mcolContact[intI].IsNewAdded == true)
                        {//刚添加的
                            // Both branches ask the same yes/no question, built from language
                            // texts and the row's SN; any answer other than Yes keeps the row.
                            if (MessageBox.Show(gFun.ReadTextFromLanguage("30020") + "\n" + gFun.ReadTextFromLanguage("30089") + intSN.ToString(), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                            {
                                return;
                            }
                            //删除行
                            mcolContact.RemoveAt(intI);
                            UpdateSNForContact();
                            return;
                        }
                        //从已保存的地址中删除
                        strId = mcolContact[intI].AddrID.ToString();
                        // When IsUsingCustomerContact returns true, the contact is kept and a
                        // message is shown.
                        if (await CSClass.IsUsingCustomerContact(strId))
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("10816"));
                            return;
                        }
                        if (MessageBox.Show(gFun.ReadTextFromLanguage("30020") + "\n" + gFun.ReadTextFromLanguage("30089") + intSN.ToString(), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                        {
                            return;
                        }

                        // The delete runs with no transaction; if it affects no row, the list is
                        // left unchanged.
                        if (await MySqlUtil.ExecuteNonQueryAsync("delete from customer_supplier_contact where row_id=@row_id", null, null,
                                                                 new MySqlParameter("@row_id", strId)) <= 0)
                        {
                            return;
                        }

                        // The row is removed and the rest renumbered only after the database
                        // delete succeeds, and then the global NeedReloadCustomerGrid flag is set.
                        mcolContact.RemoveAt(intI);
                        UpdateSNForContact();
                        //主面板要自动同步行
                        gVar.NeedReloadCustomerGrid = true;
                        return;
                    }
                    intI = intI + 1;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Save shows its own errors and outcome, so the click handler only awaits it.
        /// </summary>
        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            await Save();

        }

        private async Task<bool> ExsitedCustomerName(int intOpType, string strCustomerName, string strCustomerID)
        {
            bool blnExisted = false;
            try
            {
                // type is concatenated from CustomerSupplierType.CCUSTOMER, so rows of other types
                // with the same name do not count.
                string sql = "select row_id from customer_supplier "
                                   + " where cs_name=@cs_name and type=" + gVar.CustomerSupplierType.CCUSTOMER + " and owner_id=@owner_id";

                if (intOpType == 2)
                {
                    sql = sql + " and row_id<>@row_id";
                }

                blnExisted = await MySqlUtil.ExistsAsync(sql, null, null,
                                                         new MySqlParameter("@cs_name", strCustomerName),
                                                         new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                                                         new MySqlParameter("@row_id", strCustomerID));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnExisted;
        }

        /// <summary>
        /// Resolves a category name typed into the combo to its ID inside the caller's transaction,
        /// and creates the category for the current owner when no row matches. Returns null for an
        /// empty name, or after showing the message when an exception occurs.
        /// </summary>
        public static async Task<string> GetCategoryID(string strCategoryName, MySqlTransaction tran)
        {
            string strId = null;
            try
            {
                if (strCategoryName.Length <= 0)
                {
                    return null;
                }
                strId = await MySqlUtil.GetSingleValueAsync("select category_id from customer_category where category_name=@category_name and owner_id=@owner_id", tran, null,
                                                            new MySqlParameter("@category_name", strCategoryName),
                                                            new MySqlParameter("@owner_id", gVar.gstrOwnerID));

                // A null or empty lookup result means no such category exists. The new row is
                // inserted, and its ID is read back as the owner's highest category_id within the
                // same transaction.
                if (strId == null || strId.Length <= 0)
                {
                    if (await MySqlUtil.ExecuteNonQueryAsync("insert into customer_category(owner_id,category_name) values("
                                                    + "@owner_id,@category_name)", tran, null,
                                                    new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                                                    new MySqlParameter("@category_name", strCategoryName)) > 0)
                    {
                        strId = await MySqlUtil.GetSingleValueAsync("SELECT max(category_id) as maxid from customer_category "
                                                   + " where owner_id=@owner_id", tran, null,
                                                   new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strId;
        }

        /// <summary>
        /// 修改币种
        /// </summary>
        private async void imgModifyCurrency_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The refresh flag is cleared before the dialog opens, so a true value afterwards was
            // set while the dialog was shown. In that case the stored currency is reloaded and the
            // exchange rate panel is checked again.
            gVar.NeedRefreshCurrency_EditCS = false;

            //编辑的时候才能修改,已交易过的客户不能修改币种
            CurrencyCSEditWindow oWindow = new CurrencyCSEditWindow();
            oWindow.Owner = this;
            // The dialog gets mode 1, the customer ID and name, and the currency ID last read by
            // LoadCustomerInfo or LoadCurrencyCodeFromCSID.
            await oWindow.InitAsync(1, mstrCustomerID, txtCustomerName.Text, mintCurrencyID);
            // ShowDialog blocks until the dialog closes, so the flag check below sees its final
            // value.
            oWindow.ShowDialog();
            if (gVar.NeedRefreshCurrency_EditCS)
            {
                await LoadCurrencyCodeFromCSID(mstrCustomerID);
                SetVisibleExRate();
            }
        }

        /// <summary>
        /// 根据CSID显示币种信息
        /// </summary>
        /// <param name="strCSID"></param>
        private async Task LoadCurrencyCodeFromCSID(string strCSID)
        {
            // Reads only the currency of one customer, then refreshes mintCurrencyID and the three
            // currency text boxes using the same multi-currency rule as LoadCustomerInfo. If no
            // row matches, the texts are set to empty strings.
            string haveCurrencyCode = "";
            string haveCurrencySymbol = "";
            try
            {
                string sql = "select customer_supplier.currency_id"
                                    + " ,currency.currency_code,currency.currency_symbol "
                                    + " from customer_supplier "
                                    + " left join currency on customer_supplier.currency_id=currency.row_id "
                                    + " where customer_supplier.row_id=@cs_id";

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                {
                    cmd.CommandTimeout = 100;
                    cmd.Parameters.AddWithValue("@cs_id", strCSID);
                    using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                    {
                        if (await dr.ReadAsync())
                        {
                            mintCurrencyID = int.Parse(dr["currency_id"].ToString());

                            //币种信息)
                            if (gVar.SysPara.EnableMCurrencySales)
                            {
                                if (!(dr["currency_code"] is DBNull))
                                {
                                    haveCurrencyCode = dr["currency_code"].ToString();
                                }
                                if (!(dr["currency_symbol"] is DBNull))
                                {
                                    haveCurrencySymbol = dr["currency_symbol"].ToString();
                                }
                            }
                            else
                            {
                                haveCurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                                haveCurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                            }
                        }
                    }
                }
                txtCSCurrencyCode.Text = haveCurrencyCode;
                txtCSCurrencyCodeExRate.Text = haveCurrencyCode;
                txtCurrencySymbol.Text = haveCurrencySymbol;
                // Clears the refresh flag so the next dialog starts from false.
                gVar.NeedRefreshCurrency_EditCS = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Validates the form in a fixed order and stops with a message at the first failure, then
        /// writes everything in one transaction. Early returns still pass through the finally
        /// block, which restores the cursor and the save button. The success message and the form
        /// reset happen only when success ends as true.
        /// </summary>
        private async Task Save()
        {

            int intDeliveryWayID = -1;
            int intCurrencyID = -1;
            bool success = false;
            string strCustomerID = null;
            string strCustomerCode = null;
            string strCustomerName = null;
            // -1 is the value saved for no category or payment term, and 0 for no fallback price
            // level, when the related controls give nothing.
            string strCategoryID = "-1";
            string strPaymentTermsID = "-1";
            string strPriceLevelID = null;
            string strPriceLevelIDForNotSetPriceExclusive = "0";

            string strDiscountRatePercentage = null;
            string strInitialDue = null;
            string strDesc = "";
            string strTaxNo = "";
            // Holds the selected currency ID as text; intCurrencyID is its parsed value and stays
            // -1 when no currency is chosen.
            string intCSCurrencyID = "-1";
            // decExRate stays 1 unless multi-currency sales are on.
            decimal decExRate = 1;

            try
            {
                strCustomerCode = txtCustomerCode.Text.Trim();
                if (strCustomerCode.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("10630"));
                    return;
                }

                // ExistCSCode excludes the edited customer only when mintOpType is 2.
                if (await sysFun.ExistCSCode(true, strCustomerCode, mintOpType == 2, mstrCustomerID))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("10631"));
                    return;
                }

                strCustomerName = txtCustomerName.Text.Trim();
                if (strCustomerName.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30240"));
                    return;
                }
                if (await ExsitedCustomerName(mintOpType, strCustomerName, mstrCustomerID))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30241"));
                    return;
                }

                if (cboPriceType.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30242"));
                    return;
                }
                else
                {
                    strPriceLevelID = cboPriceType.SelectedValue.ToString();
                }
                // The rate defaults to 100 and keeps that value when neither discount panel is
                // visible, as with price level 3.
                strDiscountRatePercentage = "100";
                if (gVar.gblnIsInstalledInternationalSW)
                {
                    if (spOff.Visibility == Visibility.Visible)
                    {
                        string strOff = txtOff.Text;
                        if (strOff.Length <= 0)
                        {
                            strDiscountRatePercentage = "100";
                        }
                        else
                        {
                            // An off value above 100 is refused; otherwise the saved rate is 100
                            // minus it, so an off of 15 saves 85. A non-numeric entry makes
                            // decimal.Parse throw into the outer catch.
                            if (decimal.Parse(strOff) > 100)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("10904"));
                                return;
                            }
                            strDiscountRatePercentage = (100 - decimal.Parse(strOff)).ToString();
                        }
                    }
                }
                else
                {
                    if (spDiscount.Visibility == Visibility.Visible)
                    {
                        string strDiscount = txtDiscount.Text;
                        if (strDiscount.Length <= 0)
                        {
                            strDiscountRatePercentage = "100"; //100%
                        }
                        else
                        {
                            // Without the international layout the discount text is saved as
                            // typed.
                            strDiscountRatePercentage = strDiscount;
                        }
                    }
                }

                if (cboPriceTypeForNotSet.Visibility == Visibility.Visible)
                {
                    // The fallback price level is read only while its combo is visible, and
                    // SetVisiblity makes it visible only for price level 3.
                    strPriceLevelIDForNotSetPriceExclusive = cboPriceTypeForNotSet.SelectedValue.ToString();
                }

                //多币种
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    // A currency is required only when adding. In edit mode intCurrencyID stays
                    // -1, and the currency is changed through the separate dialog.
                    if (mintOpType == 1)
                    {
                        if (cboCurrency.SelectedValue == null)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11379"));
                            cboCurrency.Focus();
                            return;
                        }
                        else
                        {
                            intCSCurrencyID = cboCurrency.SelectedValue.ToString();
                            intCurrencyID = int.Parse(intCSCurrencyID);
                        }
                    }

                    // With multi-currency sales the initial exchange rate is required in every
                    // mode. It must parse as a decimal and must not become 0 after MyRound at
                    // ExchangeRateDP places.
                    if (txtInitialExRate.Text.Trim().Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11403"));
                        txtInitialExRate.Focus();
                        return;
                    }
                    if (gFun.IsDecimal(txtInitialExRate.Text.Trim()) == false)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11404"));
                        txtInitialExRate.Focus();
                        return;
                    }
                    decExRate = gFun.MyRound(decimal.Parse(txtInitialExRate.Text.Trim()), gVar.SysPara.ExchangeRateDP);
                    if (decExRate == 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11383"));
                        txtInitialExRate.Focus();
                        return;
                    }
                }


                strInitialDue = txtInitialDue.Text;
                // An empty initial due is saved as 0.
                if (strInitialDue.Length <= 0)
                {
                    strInitialDue = "0";
                }

                strDesc = txtDesc.Text;
                strTaxNo = txtTaxNo.Text.Trim();

                // From here on the cursor and save button are changed, and the finally block
                // restores both.
                Mouse.OverrideCursor = Cursors.Wait;
                btnSave.IsEnabled = false;

                // All writes from here share one connection and transaction. GetCategoryID,
                // GetPaymentTermsID and GetDeliveryWayIDFromCbo receive the transaction, so their
                // statements run in it too.
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                using (MySqlTransaction tran = conn.BeginTransaction())
                {
                    try
                    {
                        //客户类别
                        if (cboCategory.SelectedValue != null)
                        {
                            // A selected category is used by its ID. Typed text with no selection
                            // goes through GetCategoryID, which may insert a new category. An
                            // empty box saves -1.
                            strCategoryID = cboCategory.SelectedValue.ToString();
                        }
                        else
                        {
                            if (cboCategory.Text.Trim().Length <= 0)
                            {
                                strCategoryID = "-1";
                            }
                            else
                            {
                                strCategoryID = await GetCategoryID(cboCategory.Text.Trim(), tran);
                            }
                        }

                        // Payment terms are resolved only when the option is on; with no selection
                        // and empty text the ID stays -1.
                        if (gVar.SysPara.EnabledSalesPaymentTerms)
                        {
                            if (cboPaymentTerms.SelectedValue != null)
                            {
                                strPaymentTermsID = cboPaymentTerms.SelectedValue.ToString();
                            }
                            else
                            {
                                if (cboPaymentTerms.Text.Trim().Length > 0)
                                {
                                    strPaymentTermsID = await sysFun.GetPaymentTermsID(cboPaymentTerms.Text.Trim(), tran);
                                }
                            }
                        }

                        if (gVar.SysPara.EnabledDeliveryWay)
                        {
                            if (cboDeliveryWay.SelectedValue != null)
                            {
                                intDeliveryWayID = int.Parse(cboDeliveryWay.SelectedValue.ToString());
                            }
                            else
                            {
                                //"000"时会为-1
                                string strD = await sysFun.GetDeliveryWayIDFromCbo(cboDeliveryWay, cboDeliveryWay.Text.Trim(), tran);
                                // A null or empty ID from the delivery way lookup is saved as -1.
                                if (strD == null || strD.Length <= 0)
                                {
                                    intDeliveryWayID = -1;
                                }
                                else
                                {
                                    intDeliveryWayID = int.Parse(strD);
                                }
                            }
                        }

                        //保存客户
                        if (await CSClass.SaveCustomer(tran, mintOpType, strCustomerCode, strCustomerName, strCategoryID,
                                                                            strPriceLevelID, strPriceLevelIDForNotSetPriceExclusive, strDiscountRatePercentage,
                                                                            strDesc, strInitialDue, strTaxNo, strPaymentTermsID, mstrCustomerID, intDeliveryWayID,
                                                                            intCurrencyID, decExRate) >= 0)
                        {
                            // SaveCustomer counts as successful at zero or more. blnCanGoOn then
                            // gates each following step, and any failed step leaves success false,
                            // so the transaction is rolled back.
                            bool blnCanGoOn = true;

                            //取得新客户的ID
                            if (mintOpType == 1)
                            {
                                // A new customer's ID is looked up again by owner, customer type
                                // and name, which the name check above made unique. The lookup
                                // runs inside the same transaction, so the uncommitted row is
                                // visible to it.
                                strCustomerID = await MySqlUtil.GetSingleValueAsync
                                                ("select row_id from customer_supplier where owner_id=@owner_id and type=" + gVar.CustomerSupplierType.CCUSTOMER + " and cs_name=@cs_name", tran, null,
                                                 new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                                                 new MySqlParameter("@cs_name", strCustomerName));
                                // An empty result shows a message and stops the remaining steps,
                                // which leads to a rollback.
                                if (strCustomerID.Length <= 0)
                                {
                                    MessageBox.Show(gFun.ReadTextFromLanguage("30243"));
                                    blnCanGoOn = false;
                                }
                                else
                                {
                                    // The new ID is stored in gstrCustomerIDLastAdded at this
                                    // point, before contacts and addresses are written.
                                    gVar.gstrCustomerIDLastAdded = strCustomerID;

                                    // The currency was already validated above; this repeats the
                                    // same read of cboCurrency for the add case.
                                    if (gVar.SysPara.EnableMCurrencySales)
                                    {
                                        if (cboCurrency.SelectedValue == null)
                                        {
                                            MessageBox.Show(gFun.ReadTextFromLanguage("11379"));
                                            cboCurrency.Focus();
                                            blnCanGoOn = false;
                                        }
                                        else
                                        {
                                            intCSCurrencyID = cboCurrency.SelectedValue.ToString();
                                            intCurrencyID = int.Parse(intCSCurrencyID);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // In edit mode, contacts and addresses are saved under the ID the
                                // window was opened with.
                                strCustomerID = mstrCustomerID;
                            }

                            // Contacts and then addresses are written only if rows exist and the
                            // previous step succeeded.
                            if (blnCanGoOn && mcolContact.Count > 0)
                            {
                                success = await SaveContact(tran, strCustomerID);
                                blnCanGoOn = success;
                            }

                            if (blnCanGoOn && mcolAddr.Count > 0)
                            {
                                success = await SaveAddr(tran, strCustomerID);
                                blnCanGoOn = success;
                            }

                            if (blnCanGoOn)
                            {
                                success = false;
                                // Short-circuit evaluation runs the exchange rate update only for
                                // a new customer under multi-currency sales. SyncCSCodeMaxNo then
                                // records the saved code, and only its true result sets success.
                                if (gVar.SysPara.EnableMCurrencySales == false || mintOpType != 1
                                    || await CurrencyClass.UpdateExRateIfIsZero(tran, intCurrencyID, decExRate) >= 0)
                                {
                                    if (await sysFun.SyncCSCodeMaxNo(tran, true, strCustomerCode))
                                    {
                                        success = true;
                                    }
                                }
                            }
                        }

                        // Commit happens only when every step set success; otherwise the customer,
                        // contacts and addresses written here are all rolled back together.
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
                        // An exception inside the transaction rolls it back and is rethrown, so
                        // the outer catch shows its message.
                        await tran.RollbackAsync();
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message); return;
            }
            finally
            {
                Mouse.OverrideCursor = null;
                btnSave.IsEnabled = true;
                // success is false after any validation return or exception, so the message, the
                // new code preview and the clearing happen only after a commit.
                if (success)
                {
                    sysFun.SetFlagOfCustomer(true);


                    MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                    //申请号码
                    if (mintOpType == 1)
                    {
                        // After an add, the next code preview replaces the saved code and
                        // ClearCtrlsAfterSave empties the form, so the window stays in add mode
                        // for another customer.
                        txtCustomerCode.Text = await sysFun.GetNewCSCodePreview(true);
                    }

                    if (mintOpType == 1)
                    {
                        //新增后要清空的控件
                        ClearCtrlsAfterSave();
                    }
                }
            }
        }
        /// <summary>
        /// Writes every non-blank contact row in list order inside the caller's transaction. It
        /// inserts in add mode and for rows marked IsNewAdded in edit mode, and otherwise updates
        /// by row_id and owner. A row is blank when contact, tel, fax, email and remark are all
        /// empty or whitespace; blank rows are skipped, not deleted. Returns false when a statement
        /// returns -1 or an exception occurs.
        /// </summary>
        private async Task<bool> SaveContact(MySqlTransaction tran, string strCustomerID)
        {
            //行号,按下面的次序增加或修改
            bool success = false;
            bool blnAddNew = false;
            string strSql, strW1, strW2, strW3, strW4, strW5;

            int intIsDefault = 0;

            try
            {
                for (int intI = 0; intI < mcolContact.Count; intI++)
                {
                    // Null fields become empty strings, so the Trim checks and the parameters
                    // never receive null.
                    strW1 = mcolContact[intI].Contact;
                    if (strW1 == null) strW1 = "";

                    strW2 = mcolContact[intI].Tel;
                    if (strW2 == null) strW2 = "";

                    strW3 = mcolContact[intI].Fax;
                    if (strW3 == null) strW3 = "";

                    strW4 = mcolContact[intI].Email;
                    if (strW4 == null) strW4 = "";

                    strW5 = mcolContact[intI].Remark;
                    if (strW5 == null) strW5 = "";

                    if (strW1.Trim().Length > 0 || strW2.Trim().Length > 0 || strW3.Trim().Length > 0 || strW4.Trim().Length > 0 || strW5.Trim().Length > 0)
                    {
                        if (mcolContact[intI].IsDefault)
                        {
                            intIsDefault = 1;
                        }
                        else
                        {
                            intIsDefault = 0;
                        }
                        if (mintOpType == 1)
                        {
                            blnAddNew = true;
                        }
                        else if (mintOpType == 2)
                        {
                            blnAddNew = mcolContact[intI].IsNewAdded;
                        }

                        if (blnAddNew)
                        {
                            strSql = "insert into customer_supplier_contact(customer_supplier_id,owner_id,"
                                             + "contact,tel,fax,email,remark,is_default) value("
                                             + "@cs_id,@owner_id,"
                                             + "@contact,@tel,@fax,@email,"
                                             + "@remark,@is_default)";
                        }
                        else
                        {
                            // Updates match both row_id and owner_id, so a row of another owner is
                            // not changed.
                            strSql = "update customer_supplier_contact set  contact=@contact"
                                         + ",tel =@tel,fax =@fax,email=@email"
                                         + ",remark=@remark,is_default=@is_default"
                                         + " where row_id =@row_id and owner_id=@owner_id";
                        }

                        // Every parameter is passed for both statements, and each statement uses
                        // only the names it contains. The mobile column is not written.
                        if (await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, null,
                                                                 new MySqlParameter("@cs_id", strCustomerID),
                                                                 new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                                                                 new MySqlParameter("@contact", strW1),
                                                                 new MySqlParameter("@tel", strW2),
                                                                 new MySqlParameter("@fax", strW3),
                                                                 new MySqlParameter("@email", strW4),
                                                                 new MySqlParameter("@remark", strW5),
                                                                 new MySqlParameter("@is_default", intIsDefault),
                                                                 new MySqlParameter("@row_id", mcolContact[intI].AddrID)) == -1)
                        {
                            // Returning at once leaves later rows unwritten, and Save then rolls
                            // back the rows already written.
                            success = false;
                            return false;
                        }
                    }
                }
                success = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return success;
        }
        #endregion
        #region "地址"
        /// <summary>
        /// Address version of SaveContact. A row is written when its address text is non-empty or
        /// it is the default, so an empty default address is still stored. Inserts and updates
        /// follow the same add/edit rule, with updates keyed by address_id and owner.
        /// </summary>
        private async Task<bool> SaveAddr(MySqlTransaction tran, string strCustomerID)
        {
            //行号,按下面的次序增加或修改
            int intIsDefault = 0;
            bool success = false;
            bool blnAddNew = false;
            try
            {
                for (int intI = 0; intI < mcolAddr.Count; intI++)
                {
                    string strW1 = mcolAddr[intI].Address;
                    if (strW1 == null) strW1 = "";

                    if (strW1.Length > 0 || mcolAddr[intI].IsDefault)
                    {
                        if (mcolAddr[intI].IsDefault)
                        {
                            intIsDefault = 1;
                        }
                        else
                        {
                            intIsDefault = 0;
                        }
                        if (mintOpType == 1)
                        {
                            blnAddNew = true;
                        }
                        else if (mintOpType == 2)
                        {
                            blnAddNew = mcolAddr[intI].IsNewAdded;
                        }

                        string strRouteID;
                        // An empty or null route is saved as -1.
                        if (string.IsNullOrEmpty(mcolAddr[intI].RouteID))
                        {
                            strRouteID = "-1";
                        }
                        else
                        {
                            strRouteID = mcolAddr[intI].RouteID;
                        }

                        string strSql;

                        if (blnAddNew)
                        {
                            strSql = "insert into customer_supplier_addr(customer_supplier_id,owner_id,"
                                                + "address,route_id,is_default) value("
                                                + "@cs_id,@owner_id,"
                                                + "@address,@route_id,@is_default)";
                        }
                        else
                        {
                            strSql = "update customer_supplier_addr set  address=@address"
                                                        + ",route_id=@route_id,is_default=@is_default"
                                                        + " where address_id=@address_id and owner_id=@owner_id";
                        }

                        if (await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, null,
                                                                 new MySqlParameter("@cs_id", strCustomerID),
                                                                 new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                                                                 new MySqlParameter("@address", strW1),
                                                                 new MySqlParameter("@route_id", strRouteID),
                                                                 new MySqlParameter("@is_default", intIsDefault),
                                                                 new MySqlParameter("@address_id", mcolAddr[intI].AddrID)) == -1)
                        {
                            success = false;
                            return false;
                        }
                    }

                }
                success = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return success;
        }
        #endregion
        /// <summary>
        /// Resets the fields a new customer needs after a successful add; price type, payment
        /// terms, delivery way and currency keep their values. AddAddr and AddContact give each
        /// list one blank default row again.
        /// </summary>
        private void ClearCtrlsAfterSave()
        {
            try
            {
                txtCustomerName.Text = "";
                cboCategory.SelectedIndex = -1;
                txtInitialDue.Text = "";
                // The discount box goes back to 100, the rate Save uses when the field is left at
                // that value.
                txtDiscount.Text = "100";

                mcolAddr.Clear();
                AddAddr(false);

                mcolContact.Clear();
                AddContact(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The add icon passes true so the grid scrolls to the new contact.
        /// </summary>
        private void imgAddContact_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AddContact(true);
        }

        //根据所选价根决定显示方式
        private void SetVisiblity()
        {
            // Switches between the fallback price combo and the discount or off panel according to
            // the selected price level; with no selection nothing changes. Price level 3 shows
            // only the fallback combo. Any other level shows the off panel in the international
            // layout and the discount panel otherwise.
            try
            {
                if (cboPriceType.SelectedValue != null)
                {
                    if (int.Parse(cboPriceType.SelectedValue.ToString()) == 3)
                    {
                        cboPriceTypeForNotSet.Visibility = Visibility.Visible;
                        spDiscount.Visibility = Visibility.Collapsed;
                        spOff.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        cboPriceTypeForNotSet.Visibility = Visibility.Collapsed;

                        if (gVar.gblnIsInstalledInternationalSW)
                        {
                            spDiscount.Visibility = Visibility.Collapsed;
                            spOff.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            spDiscount.Visibility = Visibility.Visible;
                            spOff.Visibility = Visibility.Collapsed;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Keeps the discount panels in step whenever another price level is picked.
        /// </summary>
        private void cboPriceType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SetVisiblity();
        }

        private void txtDiscount_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Discount entry is filtered by the helper with 2 decimal places.
                e.Handled = Util.gFun.AllowTextBoxDecimal(sender, e, 2, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void txtInitialDue_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Initial due uses AmountDP decimal places, the same places LoadCustomerInfo
                // rounds it to.
                e.Handled = Util.gFun.AllowTextBoxDecimal(sender, e, Util.gVar.SysPara.AmountDP, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #region "地址"
        /// <summary>
        /// Address version of the contact delete handler. It finds the row by the SN in the image's
        /// Tag and removes an unsaved row after confirmation. For a saved row it checks
        /// IsUsingCustomerAddress, deletes by address_id at once without a transaction, then
        /// removes the row and renumbers. Nothing changes in the list when the delete affects no
        /// row.
        /// </summary>
        private async void imgDeleteAddr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strId;
            try
            {
                string strSN = (sender as Image).Tag.ToString();
                if (strSN.Length <= 0) return;
                int intSN = int.Parse(strSN);
                int intI = 0;
                while (intI < mcolAddr.Count)
                {
                    if (mcolAddr[intI].SN == intSN)
                    {
                        if (mcolAddr[intI].IsNewAdded == true)
                        {//刚添加的
                            if (MessageBox.Show(gFun.ReadTextFromLanguage("30020") + "\n" + gFun.ReadTextFromLanguage("30089") + intSN.ToString(), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                            {
                                return;
                            }
                            //从列表中删除此行
                            mcolAddr.RemoveAt(intI);
                            UpdateSNForAddr();
                            return;
                        }
                        //从已保存的地址中删除
                        strId = mcolAddr[intI].AddrID.ToString();

                        if (await CSClass.IsUsingCustomerAddress(strId))
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("10814"));
                            return;
                        }
                        if (MessageBox.Show(gFun.ReadTextFromLanguage("30020") + "\n" + gFun.ReadTextFromLanguage("30089") + intSN.ToString(), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                        {
                            return;
                        }
                        if (await MySqlUtil.ExecuteNonQueryAsync("delete from customer_supplier_addr where address_id =@address_id", null, null,
                                                                 new MySqlParameter("@address_id", strId)) <= 0)
                        {
                            return;
                        }

                        //从列表中删除此行
                        mcolAddr.RemoveAt(intI);
                        UpdateSNForAddr();

                        //主面板要自动同步行
                        gVar.NeedReloadCustomerGrid = true;
                        return;
                    }
                    intI = intI + 1;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Adds a blank address and scrolls the grid to it.
        /// </summary>
        private void imgAddAddr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AddAddr(true);
        }
        #endregion

        //联系人设为默认
        private void rdoIsDefaultContact_Checked(object sender, RoutedEventArgs e)
        {
            // The radio button's Tag holds the row's SN; an empty Tag is ignored and a non-numeric
            // one throws into the catch.
            try
            {
                string strSN = (sender as RadioButton).Tag.ToString();
                if ((strSN == null) || (strSN.Length <= 0)) return;
                SetDefaultContact(intSN: int.Parse(strSN));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        //除此设置外其他全部设为fase
        private void SetDefaultContact(int intSN)
        {
            // Clears IsDefault on every row whose SN differs from the chosen one, so at most the
            // chosen row remains default. The chosen row's own IsDefault is not set here.
            int intI = 0;
            try
            {
                intI = 0;
                while (intI < mcolContact.Count)
                {
                    if (mcolContact[intI].SN != intSN)
                    {
                        mcolContact[intI].IsDefault = false;
                    }
                    intI = intI + 1;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


        }
        //地址设为默认
        private void rdoIsDefaultAddr_Checked(object sender, RoutedEventArgs e)
        {
            // Same as the contact handler, for the address list.
            try
            {
                string strSN = (sender as RadioButton).Tag.ToString();
                if ((strSN == null) || (strSN.Length <= 0)) return;
                SetDefaultAddr(intSN: int.Parse(strSN));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //除此设置外其他全部设为fase
        private void SetDefaultAddr(int intSN)
        {
            // Clears IsDefault on every address except the one with the given SN, and leaves the
            // chosen row's flag as it is.
            int intI = 0;
            try
            {
                intI = 0;
                while (intI < mcolAddr.Count)
                {
                    if (mcolAddr[intI].SN != intSN)
                    {
                        mcolAddr[intI].IsDefault = false;
                    }
                    intI = intI + 1;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


        }
        /// <summary>
        /// 只有点击激活,才载入客户类别
        /// </summary>
        private async Task LoadCustomerCategory()
        {
            // Fills the category combo once per window. The flag is set only when cboLoadFromDB
            // returns true, so a failed load is tried again on the next click. Edit and view modes
            // call this during loading; add mode calls it only from the combo's mouse handler.
            try
            {
                if (mblnAlreadLoadCustomerCategory == false)
                {
                    string sql = "select category_id,category_name from customer_category "
                                + " where owner_id=" + gVar.gstrOwnerID + " order by category_name";
                    if (await sysFun.cboLoadFromDB(cboCategory, sql, true, false, 0))
                    {
                        mblnAlreadLoadCustomerCategory = true;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// In add mode this loads categories on the first press; PreviewMouseLeftButtonDown runs
        /// before the combo handles the click.
        /// </summary>
        private async void cboCategory_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mblnAlreadLoadCustomerCategory == false)
                {
                    await LoadCustomerCategory();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Fills payment terms only when the combo is still empty and the option is on. Edit and
        /// view modes load them earlier, so this matters for add mode.
        /// </summary>
        private async void cboPaymentTerms_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (cboPaymentTerms.Items.Count == 0)
                {
                    if (gVar.SysPara.EnabledSalesPaymentTerms)
                    {
                        await sysFun.LoadPaymentTerms(cboPaymentTerms);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Shows the exchange rate panel only under multi-currency sales when the customer's
        /// currency code differs from the primary one. For example, a primary USD with customer EUR
        /// shows it, and USD with USD hides it; an empty code also counts as different.
        /// </summary>
        private void SetVisibleExRate()
        {
            spExRate.Visibility = Visibility.Collapsed;
            if (gVar.SysPara.EnableMCurrencySales && gVar.PrimaryCurrency.CurrencyCode.Equals(txtCSCurrencyCodeExRate.Text) == false)
            {
                spExRate.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 币种改变后汇率会自动讲出来
        /// </summary>
        private void cboCurrency_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Updates the symbol and code texts from the chosen currency row, and clears them when
            // nothing is selected. In add mode it also fills the initial exchange rate from the
            // row's ex_rate, leaving the box empty when that rate is 0 so Save asks for one, and
            // checks the exchange rate panel again.
            try
            {
                if ((sender as ComboBox).SelectedValue == null)
                {
                    txtCurrencySymbol.Text = "";
                    txtCSCurrencyCodeExRate.Text = "";
                }
                else
                {
                    //币种符号
                    DataRowView rvSelect2 = (DataRowView)(sender as ComboBox).SelectedItem;
                    txtCurrencySymbol.Text = rvSelect2.Row["currency_symbol"].ToString();
                    txtCSCurrencyCodeExRate.Text = rvSelect2.Row["currency_code"].ToString();
                    if (mintOpType == 1)
                    {
                        //新增找默认的汇率
                        decimal decTemp = decimal.Parse(rvSelect2.Row["ex_rate"].ToString());
                        string strEx;
                        if (decTemp == 0)
                        {
                            strEx = "";
                        }
                        else
                        {
                            // A nonzero rate is shown after MyRound to ExchangeRateDP places.
                            strEx = gFun.MyRound(decTemp, gVar.SysPara.ExchangeRateDP).ToString();
                        }
                        txtInitialExRate.Text = strEx;

                        SetVisibleExRate();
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
