/*
 * Drives a WPF dialog that adds, edits or displays one supplier row in customer_supplier together
 * with its rows in customer_supplier_addr. A caller constructs the window and then awaits
 * InitAsync with an operation type. That call loads the lookup lists, the supplier's fields and
 * its addresses, and then sets which controls are shown or enabled for that mode. The address rows
 * live in one ObservableCollection bound to the grid. Deleting a stored row hits the database at
 * once, while inserts and updates wait for Save, which writes the supplier, addresses, exchange
 * rate and code counter in one transaction and commits only when every step succeeds.
 */
using MySqlConnector;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.Util;
using seltalor.Settings;

namespace seltalor.Purchase
{
    /// <summary>
    /// Interaction logic for SupplierSetupWindow.xaml
    /// </summary>
    public partial class SupplierSetupWindow : Window
    {
        int mintOpType;//1=add  2=edit   3=view
        /// <summary>
        /// Row id of the supplier being edited or viewed, left at the caller's value (null by
        /// default). It is the key for loading and the row excluded in duplicate-name checks.
        /// </summary>
        string mstrSupplierID;
        /// <summary>
        /// Currency id read from the stored supplier. It stays -1 in add mode, where Save takes the
        /// currency from the combo instead, and it is handed to the currency edit dialog.
        /// </summary>
        int mintCurrencyID = -1;

        public SupplierSetupWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Entry point the caller must await after construction. It stores the mode and id that
        /// every later load and save reads, and shows the wait cursor until loading ends. A mode
        /// other than add, edit or view leaves the window untitled and unfilled, because
        /// LoadDataAsync returns early.
        /// </summary>
        public async Task InitAsync(int intOpType, string strSupplierID = null)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                mintOpType = intOpType;
                mstrSupplierID = strSupplierID;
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

        private async Task LoadDataAsync()
        {
            string strTitle;

            try
            {
                // InitCtrls runs first so the category and currency combos hold their items before
                // LoadSupplierInfo sets SelectedValue on them.
                await InitCtrls();
                mcolAddr.Clear();

                if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
                {
                    // Add mode starts with one blank address row so the grid has a line to type
                    // into; SaveAddr skips rows that are still blank.
                    AddNewRow();
                    strTitle = gFun.ReadTextFromLanguage("30306");//新增往来账号
                    // Shows the code the next supplier would receive. Save still checks it for
                    // duplicates, and it is fetched again after each successful add.
                    txtCode.Text = await sysFun.GetNewCSCodePreview(false);
                }
                else if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT)
                {
                    // Payment terms are loaded before LoadSupplierInfo so the stored
                    // payment_terms_id can be matched through SelectedValue. In add mode the list
                    // is filled on the first click instead.
                    await sysFun.LoadPaymentTerms(cboPaymentTerms);
                    strTitle = gFun.ReadTextFromLanguage("30307");//编辑
                    await LoadSupplierInfo(mstrSupplierID);
                    await LoadAddr(mstrSupplierID);
                    // An edited supplier with no stored addresses gets one blank row, whereas view
                    // mode leaves the grid empty.
                    if (mcolAddr.Count <= 0)
                    {
                        AddNewRow();
                    }
                }
                else if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY)
                {
                    await sysFun.LoadPaymentTerms(cboPaymentTerms);
                    strTitle = gFun.ReadTextFromLanguage("30308");//查看
                    await LoadSupplierInfo(mstrSupplierID);
                    await LoadAddr(mstrSupplierID);
                }
                else
                {
                    // Unknown operation types stop here, before Permisssion runs, so the buttons
                    // and panels keep their XAML defaults.
                    return;
                }

                Title = strTitle;
                // Permisssion returns void, so this call does not wait for its check of whether
                // the supplier has transactions. The currency-modify icon can therefore appear
                // after loading has finished.
                Permisssion(mintOpType);
                // Binding is set after the rows are loaded; the collection then notifies the grid
                // of later adds and removals.
                grd.ItemsSource = mcolAddr;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                txtSupplierName.Focus();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void ShowGrid()
        {
            try
            {
                // Clearing and resetting ItemsSource forces the grid to regenerate every row from
                // the collection.
                grd.ItemsSource = null;
                grd.ItemsSource = mcolAddr;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Renumbers SN from 1 to Count after a removal, because each delete icon finds its row by
        /// the SN held in its Tag. For example, removing SN 2 from rows 1, 2, 3 renumbers the
        /// former row 3 as 2.
        /// </summary>
        private void UpdateSNForAddr()
        {
            try
            {
                for (int i = 0; i < mcolAddr.Count; i++)
                {
                    mcolAddr[i].SN = i + 1;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Appends a blank row marked IsNewAdded, so SaveAddr inserts it rather than updating it.
        /// It is numbered one past the current count, so with two rows the new one gets SN 3.
        /// </summary>
        private void AddNewRow()
        {
            AddressClasss addr = new AddressClasss();
            addr.IsNewAdded = true;
            addr.IsVisibleDeleteBtn = true;
            addr.SN = mcolAddr.Count + 1;
            mcolAddr.Add(addr);
        }

        /// <summary>
        /// Fills the header controls from one customer_supplier row joined to its currency; if no
        /// row matches, the controls keep what they held. The left join still returns suppliers
        /// whose currency_id has no currency row, with code and symbol then null.
        /// </summary>
        private async Task LoadSupplierInfo(string strSupplierID)
        {
            string sql;

            string strCurrencyCode = "";
            string strCurrencySymbol = "";


            try
            {
                sql = "select customer_supplier.* ,currency.currency_code,currency.currency_symbol  from customer_supplier " +
                    " left join currency on customer_supplier.currency_id = currency.row_id " +
                    " where customer_supplier.row_id=@row_id";

                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                using (var cmd = new MySqlCommand(sql, conn))
                {
                    cmd.CommandTimeout = 100;
                    cmd.Parameters.AddWithValue("@row_id", strSupplierID);

                    using (var dr = await cmd.ExecuteReaderAsync())
                    {
                        if (await dr.ReadAsync())
                        {
                            txtCode.Text = dr["cs_code"].ToString();
                            txtSupplierName.Text = dr["cs_name"].ToString();
                            // A null category leaves the combo's current selection untouched
                            // rather than clearing it.
                            if (!(dr["supplier_category_id"] is DBNull))
                            {
                                cboCategory.SelectedValue = dr["supplier_category_id"].ToString();
                            }
                            // initial_due is rounded to the system's amount decimals for display.
                            // A value that decimal.Parse cannot read throws, and the catch below
                            // shows the message.
                            txtInitialDue.Text = gFun.MyRound(decimal.Parse(dr["initial_due"].ToString()), gVar.SysPara.AmountDP).ToString();
                            txtDesc.Text = dr["description"].ToString();

                            if (int.Parse(dr["is_shipping_company"].ToString()) == 1)
                            {
                                chkIsShippingCompany.IsChecked = true;
                            }
                            else
                            {
                                chkIsShippingCompany.IsChecked = false;
                            }
                            cboPaymentTerms.SelectedValue = dr["payment_terms_id"].ToString();


                            // Kept in the field so the currency edit dialog opened from
                            // imgModifyCurrency starts from the stored currency.
                            mintCurrencyID = int.Parse(dr["currency_id"].ToString());

                            // With multi-currency purchasing off, the display shows the primary
                            // currency whatever currency_id is stored.
                            if (gVar.SysPara.EnableMCurrencyPurchase)
                            {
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
                            // The code also goes to this second box because SetVisibleExRate
                            // compares it with the primary currency code to decide whether the
                            // exchange-rate panel shows.
                            txtCSCurrencyCodeExRate.Text = strCurrencyCode;
                            txtCurrencySymbol.Text = strCurrencySymbol;

                            txtInitialExRate.Text = dr["initial_ex_rate"].ToString();

                            SetVisibleExRate();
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
        /// Reloads only the currency id, code and symbol, using the same join and multi-currency
        /// rule as LoadSupplierInfo. It then clears the shared refresh flag, so a later dialog run
        /// must set it again before another reload.
        /// </summary>
        private async Task LoadCurrencyCodeFromSupplierID(string strSupplierID)
        {
            string strCurrencyCode = "";
            string strCurrencySymbol = "";
            string sql;

            try
            {
                sql = "select customer_supplier.currency_id,currency.currency_code,currency.currency_symbol  from customer_supplier " +
                " left join currency on customer_supplier.currency_id = currency.row_id " +
                " where customer_supplier.row_id=@row_id";

                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                using (var cmd = new MySqlCommand(sql, conn))
                {
                    cmd.CommandTimeout = 100;
                    cmd.Parameters.AddWithValue("@row_id", strSupplierID);

                    using (var dr = await cmd.ExecuteReaderAsync())
                    {
                        if (await dr.ReadAsync())
                        {
                            mintCurrencyID = int.Parse(dr["currency_id"].ToString());
                            if (gVar.SysPara.EnableMCurrencyPurchase)
                            {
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
                        }
                    }
                }

                // These assignments run even when no row matched, so the boxes are then emptied.
                txtCSCurrencyCode.Text = strCurrencyCode;
                txtCSCurrencyCodeExRate.Text = strCurrencyCode;
                txtCurrencySymbol.Text = strCurrencySymbol;

                gVar.NeedRefreshCurrency_EditCS = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the address collection from the stored rows ordered by address_id, numbering
        /// them 1, 2, 3 in read order. Stored rows are marked not new, so SaveAddr later updates
        /// them by AddrID.
        /// </summary>
        private async Task LoadAddr(string strSupplierID)
        {
            int intI = 0;
            string sql;


            try
            {
                mcolAddr.Clear();

                sql = "select * from customer_supplier_addr where customer_supplier_id=@customer_supplier_id order by address_id ";

                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                using (var cmd = new MySqlCommand(sql, conn))
                {
                    cmd.CommandTimeout = 100;
                    cmd.Parameters.AddWithValue("@customer_supplier_id", strSupplierID);

                    using (var dr = await cmd.ExecuteReaderAsync())
                    {
                        while (await dr.ReadAsync())
                        {
                            AddressClasss addr = new AddressClasss();
                            intI += 1;
                            addr.SN = intI;
                            addr.IsNewAdded = false;
                            addr.IsVisibleDeleteBtn = true;
                            // In view mode the delete icon is hidden on every loaded row.
                            if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY)
                            {
                                addr.IsVisibleDeleteBtn = false;
                            }
                            addr.AddrID = Int32.Parse(dr["address_id"].ToString());
                            addr.Contact = dr["contact"].ToString();
                            addr.Mobile = dr["mobile"].ToString();
                            // When tel is empty but mobile has a value, the mobile number is
                            // copied into Tel. With both empty, Tel keeps the AddressClasss
                            // default. A later save writes that copied value back into the tel
                            // column.
                            if (dr["tel"].ToString().Length > 0)
                            {
                                addr.Tel = dr["tel"].ToString();
                            }
                            else
                            {
                                if (dr["mobile"].ToString().Length > 0)
                                {
                                    addr.Tel = addr.Mobile;
                                }
                            }
                            addr.Fax = dr["fax"].ToString();
                            addr.Address = dr["address"].ToString();
                            addr.Email = dr["email"].ToString();
                            addr.Remark = dr["remark"].ToString();
                            mcolAddr.Add(addr);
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
        /// Sets visibility by mode and by system settings for the shipping checkbox, currency
        /// controls, add and save buttons, and the editable header panel. The currency combo is
        /// first set by the multi-currency flag, then collapsed, and the switch below decides its
        /// final state.
        /// </summary>
        private async void Permisssion(int intOpType)
        {
            try
            {
                //delivery
                if (gVar.SysPara.EnabledShippingInPurchasing)
                {
                    spIsShippingCompany.Visibility = Visibility.Visible;
                }
                else
                {
                    spIsShippingCompany.Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    cboCurrency.Visibility = Visibility.Visible;
                    SetVisibleExRate();
                }
                else
                {
                    cboCurrency.Visibility = Visibility.Collapsed;
                    spExRate.Visibility = Visibility.Collapsed;
                }

                // View mode hides the buttons rather than collapsing them, so their layout space
                // is kept. It also disables spBaseInfo so its inputs cannot be edited.
                if (intOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY)
                {
                    imgAdd.Visibility = Visibility.Hidden;
                    btnSave.Visibility = Visibility.Hidden;
                    spBaseInfo.IsEnabled = false;
                }
                else
                {
                    imgAdd.Visibility = Visibility.Visible;
                    btnSave.Visibility = Visibility.Visible;
                }

                cboCurrency.Visibility = Visibility.Collapsed;
                spCurrencyEdit.Visibility = Visibility.Collapsed;

                switch (intOpType)
                {
                    case (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD:
                        if (gVar.SysPara.EnableMCurrencyPurchase)
                        {
                            cboCurrency.Visibility = Visibility.Visible;
                        }
                        break;

                    // Edit mode shows the currency read-only. The modify icon appears only when
                    // multi-currency purchasing is on, the user may edit suppliers, and
                    // PurchaseClass.IsTransactedSupplier returns false for this supplier.
                    case (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT:
                        spCurrencyEdit.Visibility = Visibility.Visible;
                        imgModifyCurrency.Visibility = Visibility.Collapsed;
                        if (gVar.SysPara.EnableMCurrencyPurchase && gVar.gUser.CanEditSupplier() == true)
                        {
                            if (await PurchaseClass.IsTransactedSupplier(mstrSupplierID) == false)
                            {
                                imgModifyCurrency.Visibility = Visibility.Visible;
                            }
                        }
                        break;

                    // View mode, and any other value, shows the currency read-only without the
                    // modify icon.
                    default:
                        spCurrencyEdit.Visibility = Visibility.Visible;
                        imgModifyCurrency.Visibility = Visibility.Collapsed;
                        break;

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Loads the current owner's categories, sorted by name, into cboCategory. When
        /// multi-currency purchasing is on it also loads the currency list with a void item, and it
        /// shows the primary currency code as the reference beside the rate input.
        /// </summary>
        private async Task InitCtrls()
        {
            try
            {
                string strSql;

                strSql = "select category_id,category_name from supplier_category where owner_id=" + gVar.gstrOwnerID + " order by category_name";
                await sysFun.cboLoadFromDB(cboCategory, strSql, true, false, 0);

                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    await sysFun.cboLoadCurrency(cboCurrency, blnAddVoidItem: true, null);
                }

                mcolAddr.Clear();

                txtPrimaryCurrency.Text = gVar.PrimaryCurrency.CurrencyCode;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Finds the row whose SN matches the clicked icon's Tag, asks for confirmation and removes
        /// it. Unsaved rows are only dropped from the collection. Stored rows are first checked
        /// with CSClass.IsUsingCustomerAddress and then deleted from customer_supplier_addr at
        /// once, outside any Save transaction, so closing with Cancel does not bring them back.
        /// </summary>
        private async void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strId;

            try
            {
                string strSN = (sender as Image).Tag.ToString();
                // An empty Tag gives no row number to match, so nothing is deleted.
                if (strSN.Length <= 0)
                {
                    return;
                }
                int intSN = int.Parse(strSN);
                for (int intI = 0; intI < mcolAddr.Count; intI++)
                {
                    if (mcolAddr[intI].SN == intSN)
                    {
                        if (mcolAddr[intI].IsNewAdded == true)
                        {
                            if (MessageBox.Show(gFun.ReadTextFromLanguage("30020") + "\n" + gFun.ReadTextFromLanguage("30089") + intSN.ToString(), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                            {
                                break;
                            }
                            mcolAddr.RemoveAt(intI);
                            UpdateSNForAddr();
                        }
                        else
                        {
                            strId = mcolAddr[intI].AddrID.ToString();

                            // A stored address that is still in use is refused before any
                            // confirmation prompt appears.
                            if (await CSClass.IsUsingCustomerAddress(strId) == true)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("30234"));
                                return; // 停止执行删除操作
                            }

                            if (MessageBox.Show(gFun.ReadTextFromLanguage("30020") + "\n" + gFun.ReadTextFromLanguage("30089") + intSN.ToString(), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                            {
                                break;
                            }

                            // When the delete affects no row, the grid row is left in place.
                            if (await MySqlUtil.ExecuteNonQueryAsync("delete from customer_supplier_addr where address_id=@address_id", null, null,
                                new MySqlParameter("@address_id", strId)) <= 0)
                            {
                                break;
                            }
                            mcolAddr.RemoveAt(intI);
                            UpdateSNForAddr();

                            // Notifies the supplier list of the change, as Save does after a
                            // successful write.
                            Supplier.Feedback(true);
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            await Save();
        }

        private async Task<bool> ExsitedSupplierName(int intOpType, string strSupplierName, string strSupplierID)
        {
            bool blnExisted = false;
            try
            {

                string strSql;

                strSql = "select * from customer_supplier where cs_name=@cs_name and type=" + ((int)gVar.CustomerSupplierType.CSUPPLIER).ToString() + " and owner_id=" + gVar.gstrOwnerID;

                if (intOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT)
                {
                    strSql = strSql + " and row_id<>@row_id";
                }

                blnExisted = await MySqlUtil.ExistsAsync(strSql, null, null,
                    new MySqlParameter("@cs_name", strSupplierName),
                    new MySqlParameter("@row_id", strSupplierID));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnExisted;
        }

        /// <summary>
        /// Turns a typed category name into its id, creating the category for the current owner
        /// when none matches; empty input returns null. After an insert, the id is read back as the
        /// owner's highest category_id within the same transaction, so if the owner has ids 3 and 7
        /// and the insert adds 8, 8 is returned. On an error it shows the message and returns
        /// whatever id it had found, possibly null.
        /// </summary>
        public static async Task<string> GetCategoryID(string strCategoryName, MySqlTransaction tran = null)
        {
            string strId = null;
            try
            {
                if (strCategoryName.Length <= 0)
                {
                    return null;
                }

                strId = await MySqlUtil.GetSingleValueAsync("select category_id from supplier_category where category_name=@category_name and owner_id=" + gVar.gstrOwnerID, tran, null,
                    new MySqlParameter("@category_name", strCategoryName));
                if (strId == null || strId.Length <= 0)
                {
                    var rowsAffected = await MySqlUtil.ExecuteNonQueryAsync(
            "insert into supplier_category(owner_id,category_name) values(" + gVar.gstrOwnerID + ",@category_name)", tran, null,
                        new MySqlParameter("@category_name", strCategoryName));

                    if (rowsAffected > 0)
                    {
                        strId = await MySqlUtil.GetSingleValueAsync("SELECT max(category_id) as maxid from supplier_category " +
                            " where owner_id=" + gVar.gstrOwnerID, tran);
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
        /// Validates in a fixed order and stops at the first failure with a message: code present
        /// and unused, name present and unique, then, with multi-currency purchasing on, a currency
        /// (add mode only) and a nonzero exchange rate. It then writes everything in one
        /// transaction. After a successful save it refreshes the supplier lists and, in add mode,
        /// records the new id, previews the next code and clears the form.
        /// </summary>
        private async Task Save()
        {
            // Stays -1 unless an add with multi-currency purchasing picks a currency, so
            // SaveSupplier receives -1 for edits and whenever multi-currency is off.
            int intCurrencyID = -1;
            // The default rate of 1 is what SaveSupplier receives when multi-currency purchasing
            // is off.
            decimal decExRate = 1;
            String strNewSupplierID = null;

            string strCategoryID = "-1";
            string strPaymentTermsID = "-1";
            string cboID = "-1";

            bool success = false;

            try
            {
                string strSupplierName = txtSupplierName.Text.Trim();

                string strCode = txtCode.Text.Trim();

                if (strCode.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("10635"));
                    return;
                }

                if (await sysFun.ExistCSCode(false, strCode, mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT, mstrSupplierID))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("10636"));
                    return;
                }


                if (strSupplierName.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30105"));
                    return;
                }

                if (await ExsitedSupplierName(mintOpType, strSupplierName, mstrSupplierID))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30235"));
                    return;
                }

                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
                    {
                        if (cboCurrency.SelectedValue == null)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11379"));
                            cboCurrency.Focus();
                            return;
                        }
                        cboID = cboCurrency.SelectedValue.ToString();
                        intCurrencyID = int.Parse(cboID);
                    }

                    if (txtInitialExRate.Text.Trim().Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11403"));
                        txtInitialExRate.Focus();
                        return;
                    }
                    if (!(gFun.IsDecimal(txtInitialExRate.Text.Trim())))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11404"));
                        txtInitialExRate.Focus();
                        return;
                    }

                    // The rate is rounded to the configured exchange-rate decimals before the zero
                    // check, so a typed value that MyRound brings to 0 is rejected just like a
                    // typed 0.
                    decExRate = gFun.MyRound(decimal.Parse(txtInitialExRate.Text.Trim()), gVar.SysPara.ExchangeRateDP);
                    if (decExRate == 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11383"));
                        txtInitialExRate.Focus();
                        return;
                    }
                }

                // An empty initial due is sent as "0"; any other text goes to SaveSupplier as
                // typed.
                string strInitialDue = txtInitialDue.Text;
                if (strInitialDue.Length <= 0)
                {
                    strInitialDue = "0";
                }

                string strDesc = txtDesc.Text;

                string strIsShippingCompany;

                if (chkIsShippingCompany.IsChecked == true)
                {
                    strIsShippingCompany = "1";
                }
                else
                {
                    strIsShippingCompany = "0";
                }


                // Set only after validation, so the early returns above never leave the button
                // disabled; the finally block restores both.
                Mouse.OverrideCursor = Cursors.Wait;
                btnSave.IsEnabled = false;

                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                using (var tran = conn.BeginTransaction())
                {
                    try
                    {
                        #region Category
                        // A selected category uses its id, empty text means no category (-1), and
                        // other typed text is looked up or inserted through GetCategoryID within
                        // this transaction.
                        if (cboCategory.SelectedValue != null)
                        {
                            strCategoryID = cboCategory.SelectedValue.ToString();
                        }
                        else if (cboCategory.Text.Trim().Length <= 0)
                        {
                            strCategoryID = "-1";
                        }
                        else
                        {
                            strCategoryID = await GetCategoryID(cboCategory.Text.Trim(), tran);
                        }
                        #endregion 

                        #region Payment Term
                        // Payment terms are read only when the sales payment-terms setting is on;
                        // otherwise -1 is saved. Typed text with no selection is resolved by
                        // sysFun.GetPaymentTermsID within the transaction.
                        if (gVar.SysPara.EnabledSalesPaymentTerms == true)
                        {
                            if (cboPaymentTerms.SelectedValue != null)
                            {
                                strPaymentTermsID = cboPaymentTerms.SelectedValue.ToString();
                            }
                            else if (cboPaymentTerms.Text.Trim().Length > 0)
                            {
                                strPaymentTermsID = await sysFun.GetPaymentTermsID(cboPaymentTerms.Text.Trim(), tran);
                            }
                        }
                        #endregion

                        #region Save Sp
                        // Each later step runs only if the one before it succeeds: 0 or more for
                        // SaveSupplier and SaveAddr, true for the code sync. success is set only
                        // at the end of that chain, so any earlier failure leads to a rollback.
                        if (await PurchaseClass.SaveSupplier(tran, mintOpType, strCode, strSupplierName, strCategoryID, strDesc, strInitialDue, mstrSupplierID, strPaymentTermsID, strIsShippingCompany, intCurrencyID, decExRate) >= 0)
                        {
                            if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
                            {
                                // LAST_INSERT_ID is kept per connection in MySQL, so it is read
                                // right after the supplier write on this same connection.
                                strNewSupplierID = await MySqlUtil.GetSingleValueAsync("SELECT LAST_INSERT_ID() AS new_id", tran);

                            }

                            if (await SaveAddr(tran, strSupplierName) >= 0)
                            {

                                // CurrencyClass.UpdateExRateIfIsZero runs only for adds with
                                // multi-currency purchasing on; in every other case the
                                // short-circuit skips the call and counts the step as passed.
                                if (gVar.SysPara.EnableMCurrencyPurchase == false || mintOpType != (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD ||
                                    await CurrencyClass.UpdateExRateIfIsZero(tran, intCurrencyID, decExRate) >= 0)
                                {
                                    #region Commit sp
                                    // The code counter is synchronised last, so it advances only
                                    // when everything before it succeeded in the same transaction.
                                    if (await sysFun.SyncCSCodeMaxNo(tran, false, strCode))  //syn code
                                    {
                                        success = true;
                                    }
                                    #endregion
                                }
                            }
                        }

                        if (success)
                        {
                            await tran.CommitAsync();
                        }
                        else
                        {
                            await tran.RollbackAsync();
                        }
                        #endregion Save Sp
                    }
                    catch
                    {
                        // A thrown step rolls back and rethrows to the outer catch, which shows
                        // the message while the finally block still resets the cursor and button.
                        await tran.RollbackAsync();
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                btnSave.IsEnabled = true;

                // The post-save steps run in finally, after the connection and transaction are
                // disposed, and only when success was set.
                if (success)
                {
                    sysFun.SetFlagOfSupplier(true);

                    MessageBox.Show(gFun.ReadTextFromLanguage("30014"));

                    if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
                    {
                        gVar.gstrSupplierIDLastAdded = strNewSupplierID;
                        // The next code preview is fetched after the counter sync, so the
                        // following add starts from the next number.
                        txtCode.Text = await sysFun.GetNewCSCodePreview(false);
                    }

                    Supplier.Feedback(true);

                    if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
                    {
                        // Clearing keeps the window open for another entry; edit mode leaves the
                        // fields as saved.
                        ClearCtrlsAfterSave();
                    }
                }
            }
        }

        private void txtExRate_KeyDown(object sender, KeyEventArgs e)
        {
            // The helper decides from the exchange-rate decimals whether the key is allowed;
            // returning true marks the key handled, which blocks it.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.ExchangeRateDP, false);
        }

        /// <summary>
        /// Writes the collection's non-blank rows within the caller's transaction and returns 1, or
        /// -1 at the first failure. In add mode every row is inserted. In edit mode rows marked
        /// IsNewAdded are inserted and the rest are updated by AddrID; any write that affects no
        /// rows fails the whole save.
        /// </summary>
        private async Task<int> SaveAddr(MySqlTransaction tran, string supplierName)
        {
            try
            {
                // 1. Get supplier ID
                string supplierId = await GetSupplierIdAsync(tran, supplierName);
                // An empty id from GetSupplierIdAsync stops the save before any address is
                // written.
                if (string.IsNullOrEmpty(supplierId))
                    return -1;

                // 2. Save each address
                foreach (AddressClasss addr in mcolAddr)
                {
                    // Skip empty addresses
                    if (IsEmptyAddress(addr))
                        continue;

                    int result;
                    if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD || addr.IsNewAdded)
                    {
                        result = await InsertAddrAsync(tran, supplierId, addr);
                    }
                    else
                    {
                        result = await UpdateAddrAsync(tran, addr);
                    }

                    if (result <= 0)
                        return -1;
                }

                return 1;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return -1;
            }
        }

        private async Task<int> InsertAddrAsync(MySqlTransaction tran, string supplierId, AddressClasss addr)
        {
            // Inserts one address for the given supplier and the current owner; SaveAddr requires
            // the returned row count to be at least 1.
            return await MySqlUtil.ExecuteNonQueryAsync(
                @"INSERT INTO customer_supplier_addr
                (customer_supplier_id, owner_id, contact, mobile, tel, fax, email, address, remark)
                VALUES
                (@customer_id, @owner_id, @contact, @mobile, @tel, @fax, @email, @address, @remark)",
                tran,
                null,
                new MySqlParameter("@customer_id", supplierId),
                new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                new MySqlParameter("@contact", addr.Contact),
                new MySqlParameter("@mobile", addr.Mobile),
                new MySqlParameter("@tel", addr.Tel),
                new MySqlParameter("@fax", addr.Fax),
                new MySqlParameter("@email", addr.Email),
                new MySqlParameter("@address", addr.Address),
                new MySqlParameter("@remark", addr.Remark)
            );
        }

        private async Task<int> UpdateAddrAsync(MySqlTransaction tran, AddressClasss addr)
        {
            // Overwrites every editable field of the stored address matched by AddrID, leaving
            // customer_supplier_id and owner_id as stored.
            return await MySqlUtil.ExecuteNonQueryAsync(
                @"UPDATE customer_supplier_addr SET
                    contact=@contact,
                    mobile=@mobile,
                    tel=@tel,
                    fax=@fax,
                    email=@email,
                    address=@address,
                    remark=@remark
                    WHERE address_id=@address_id",
                tran,
                null,
                new MySqlParameter("@contact", addr.Contact),
                new MySqlParameter("@mobile", addr.Mobile),
                new MySqlParameter("@tel", addr.Tel),
                new MySqlParameter("@fax", addr.Fax),
                new MySqlParameter("@email", addr.Email),
                new MySqlParameter("@address", addr.Address),
                new MySqlParameter("@remark", addr.Remark),
                new MySqlParameter("@address_id", addr.AddrID)
            );
        }

        // Helper methods

        private bool IsEmptyAddress(AddressClasss addr)
        {
            // A row counts as blank only when all seven text fields are null, empty or whitespace,
            // so a row holding only a remark is still saved.
            return string.IsNullOrWhiteSpace(addr.Contact) &&
                   string.IsNullOrWhiteSpace(addr.Mobile) &&
                   string.IsNullOrWhiteSpace(addr.Tel) &&
                   string.IsNullOrWhiteSpace(addr.Fax) &&
                   string.IsNullOrWhiteSpace(addr.Email) &&
                   string.IsNullOrWhiteSpace(addr.Address) &&
                   string.IsNullOrWhiteSpace(addr.Remark);
        }

        private async Task<string> GetSupplierIdAsync(MySqlTransaction tran, string supplierName)
        {
            // Edit mode returns the known id without a query.
            if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT)
                return mstrSupplierID;

            // Get the added supplier ID by name
            string supplierId = await MySqlUtil.GetSingleValueAsync(
                @"SELECT row_id 
                   FROM customer_supplier 
                   WHERE owner_id = @owner_id 
                   AND type = @type 
                   AND cs_name = @name",
                tran,
                null,
                new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                new MySqlParameter("@type", (int)gVar.CustomerSupplierType.CSUPPLIER),
                new MySqlParameter("@name", supplierName));

            if (string.IsNullOrEmpty(supplierId))
            {
                MessageBox.Show(gFun.ReadTextFromLanguage("30236"));
                return null;
            }

            return supplierId;
        }

        private void ClearCtrlsAfterSave()
        {
            try
            {
                // Only name, category, initial due and description are reset. The code box was
                // already refreshed by Save, and the currency, payment terms, exchange rate and
                // shipping checkbox keep their values.
                txtSupplierName.Text = "";
                cboCategory.SelectedIndex = -1;
                txtInitialDue.Text = "";
                txtDesc.Text = "";

                mcolAddr.Clear();
                // Leaves one blank row for the next supplier's addresses.
                AddNewRow();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Adds a blank row that SaveAddr will insert.
            AddNewRow();
        }

        private void txtInitialDue_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Limits input to a decimal with the system's amount decimals, matching the
                // rounding LoadSupplierInfo applies to the stored value.
                e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.AmountDP, false);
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

        private async void cboPaymentTerms_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Fills the list on the first click while it is still empty; this is how add mode
                // gets its items, since LoadDataAsync loads them only for edit and view.
                if (cboPaymentTerms.Items.Count == 0 && gVar.SysPara.EnabledSalesPaymentTerms)
                {
                    await sysFun.LoadPaymentTerms(cboPaymentTerms);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void imgModifyCurrency_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clears the shared refresh flag before opening the modal currency dialog. The
            // currency display is reloaded only if the flag is true once the dialog closes.
            gVar.NeedRefreshCurrency_EditCS = false;
            CurrencyCSEditWindow oWindow = new CurrencyCSEditWindow();
            oWindow.Owner = this;
            await oWindow.InitAsync(2, mstrSupplierID, txtSupplierName.Text, mintCurrencyID);
            oWindow.ShowDialog();

            if (gVar.NeedRefreshCurrency_EditCS)
            {
                await LoadCurrencyCodeFromSupplierID(mstrSupplierID);
            }
        }

        private void SetVisibleExRate()
        {
            // Shows the exchange-rate panel only when multi-currency purchasing is on and the
            // supplier's code differs from the primary one. With primary USD, supplier EUR shows
            // it, and an empty code also differs and shows it.
            if (gVar.SysPara.EnableMCurrencyPurchase && gVar.PrimaryCurrency.CurrencyCode.Equals(txtCSCurrencyCodeExRate.Text) == false)
            {
                spExRate.Visibility = Visibility.Visible;
            }
            else
            {
                spExRate.Visibility = Visibility.Collapsed;
            }

        }

        private void cboCurrency_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            try
            {
                // With no selection the symbol and code boxes are emptied.
                if ((sender as ComboBox).SelectedValue == null)
                {
                    txtCurrencySymbol.Text = "";
                    txtCSCurrencyCodeExRate.Text = "";
                    return;
                }

                // The selected item is read as a DataRowView, so the combo must be bound to rows
                // with currency_symbol, currency_code and ex_rate columns.
                DataRowView rowView = (DataRowView)(sender as ComboBox).SelectedItem;
                txtCurrencySymbol.Text = rowView.Row["currency_symbol"].ToString();
                txtCSCurrencyCodeExRate.Text = rowView.Row["currency_code"].ToString();

                // Only add mode prefills the exchange rate. A stored rate of 0 leaves the box
                // blank, so Save will ask the user to type one.
                if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
                {
                    decimal decExRate;
                    string strExRate = "";

                    decExRate = decimal.Parse(rowView.Row["ex_rate"].ToString());
                    if (decExRate == 0)
                    {
                        strExRate = "";
                    }
                    else
                    {
                        strExRate = gFun.MyRound(decExRate, gVar.SysPara.ExchangeRateDP).ToString();
                    }

                    txtInitialExRate.Text = strExRate;

                    SetVisibleExRate();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Static, so every instance of this window shares one address list. InitCtrls and LoadAddr
        /// clear it on each load, and the grid binds to this same object.
        /// </summary>
        static ObservableCollection<AddressClasss> mcolAddr = new ObservableCollection<AddressClasss>();

    }
}
