/*
 * A WPF user control that edits, views or builds a sales invoice, or a credit note when the return
 * flag is set. InitAsync records the operation type and one document id, and LoadDataAsync then
 * fills the combo boxes. For a new invoice it sets defaults, for view or edit it loads the saved
 * lines and header, and for an order it loads the order's lines. After that it works out the
 * deposit balance, the amounts received, which controls are visible and the totals. Later Loaded
 * events reload only the parts that global gVar refresh flags mark as stale. The mblnFocus* fields
 * gate the TextChanged handlers, so only typing in the focused box triggers a recalculation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySqlConnector;
using seltalor.Util;



namespace seltalor.Sale
{
    /// <summary>
    /// Invoice.xaml 的交互逻辑
    /// </summary>
    public partial class Invoice : System.Windows.Controls.UserControl
    {                
        /// <summary>
        /// Column positions in grd; INDEX_UDF1 goes to sysFun.InitGridUdf with the grid. The values
        /// of INDEX_UNIT_PRICE (10) and INDEX_AMOUNT (14) are also passed as the first argument to
        /// several sysFun and PaymentModeClass loaders below, so changing these numbers changes
        /// those calls too.
        /// </summary>
        private const int INDEX_MODEL = 4;           
        private const int INDEX_SPEC = 5;
        private const int INDEX_QTY = 6;                
        private const int INDEX_ORDER_QTY = 7;
        private const int INDEX_SHIP_QTY = 8;
        private const int INDEX_NOT_SHIPPED_QTY = 9;
        private const int INDEX_UNIT_PRICE = 10;     
        private const int INDEX_OFF = 11;                   
        private const int INDEX_DISCOUNT_RATE = 12;     
        private const int INDEX_DISC_PRICE = 13;
        private const int INDEX_AMOUNT = 14;
        private const int INDEX_TAX_RATE = 15;
        private const int INDEX_TAX = 16;        
        private const int INDEX_INVENTORY = 19;
        private const int INDEX_BATCH_NO = 20;
        private const int INDEX_EXPIRATION_DATE = 21;
        private const int INDEX_BATCH_NO_INVENTORY = 22;
        private const int INDEX_UDF1 = 23;
        private const int INDEX_BARCODE = 28;
        private const int INDEX_SO_NO = 29;
        /// <summary>
        /// Current document lines, filled by sysFun.LoadDocDetailsFromDB; mcolGoodsRemove is passed
        /// to the same call and cleared with it at the start of every load.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsChose = new ObservableCollection<GoodsChoseClass> ();
        private ObservableCollection<GoodsChoseClass> mcolGoodsRemove = new ObservableCollection<GoodsChoseClass> ();
        /// <summary>
        /// Copy of the lines taken right after loading in the edit, view and from-order paths.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsOriginal = new ObservableCollection<GoodsChoseClass> ();
        private ObservableCollection<GoodsChoseClass> mcolGoodsSO = new ObservableCollection<GoodsChoseClass> ();
        /// <summary>
        /// Stays true until the first Loaded event has run its finally block; while true,
        /// goods-name typing is ignored and Loaded only focuses the customer box.
        /// </summary>
        private bool mblnIsFirstTimeLoading = true;
        private bool mblnNeedToRefreshTotalQTY = false;
        /// <summary>
        /// Compared against gVar.ENUM_OP_TYPE values to choose the load branch, permissions and
        /// visibility.
        /// </summary>
        private int mintOpType = 1;
        private bool mblnIsReturn = false;
        private bool mblnFocuscboWarehouse = false;
        private CurrencyClass moCSCurreny = new CurrencyClass();
        private bool mblnIsReservedCustomer = false;
        private bool mblnIsMultipleSO = false;
        private bool mblnNeedScrollToEnd = false;
        private System.Windows.Input.KeyEventArgs mLastKeyEventSearch;   
        /// <summary>
        /// Each flag is set on GotFocus and cleared on LostFocus, as txtItemTaxRate does, so text
        /// written by code while the box is unfocused does not start a recalculation.
        /// </summary>
        private bool mblnFocusQty = false;
        private bool mblnFocusUnitPrice = false;
        private bool mblnFocusDiscRate = false;
        private bool mblnFocusDiscPrice = false;
        private bool mblnFocusAmount = false;
        private bool mblnFocusAdjustment = false;
        private bool mblnFocusDepositDeduction = false;
        private bool mblnFocusItemTaxRate = false;
        private bool mblnFocusTaxRate = false;
        /// <summary>
        /// Stays -1 until LoadDataAsync sets 10, or 11 for a return; it is passed to the delivery
        /// status loader.
        /// </summary>
        private int mintMsgID = -1;
        /// <summary>
        /// Starts at the number of loaded lines in the edit, view and from-order paths.
        /// </summary>
        private int mintSN = 0;
        private int mintSNPopup = -1;
        /// <summary>
        /// A negative value after the header loads makes LoadDataAsync repair company data and load
        /// the header once more.
        /// </summary>
        private int mintIsTaxInclusive = 0;
        /// <summary>
        /// InitAsync sets one of these two ids from strId and sets the other to null.
        /// </summary>
        private string mstrSbid = null;
        private string mstrSoid = null;
        private decimal mdecOrderDeposit = 0;   // 订单的定金（订金）
        private decimal mdecDepositBalance = 0; // 当前销售发票定金抵用后的余额
        private decimal mdecTotalAmountReceived = 0;
        private decimal mdecTotalPaidExceptDepositDeduction = 0;
        private decimal mdecTotalPaidExceptThisPayAndDepositDeduction = 0;
        private decimal mdecPaymentWhenBill = 0;
        private string mstrRpid = null;
        /// <summary>
        /// Snapshot from GetFlagForNeedSave, taken only in edit mode at the end of LoadDataAsync.
        /// </summary>
        private string mstrOldFlagSave = null;
        private string mstrNewFlagSave = null;
        private string mstrOldDateTime = null;
        private bool mblnIsThreadRunning = false; // 为了避免判断支付账户重复出现异常而加的标识
        private bool mblnIsSwitchingUnit = false;
        private bool mblnExistRP = false;
        private bool mblnFocusCS = false;
        private CSClass moCS = null;
        private ObservableCollection<CSClass> mcolCustomers = new ObservableCollection<CSClass>();
        private string mstrOldCustomerID = null;
        private bool mblnFoucusGoodsName = false;
        private TextBox mtxtCurGoodsName;
        private string mstrGoodsIDOnListView = null;

        public Invoice()
        {

            InitializeComponent();
        }

        /// <summary>
        /// Shows the wait cursor while loading. Any exception is shown in a message box, and the
        /// finally block always restores the cursor.
        /// </summary>
        public async System.Threading.Tasks.Task InitAsync(int intOpType, string strId = null, bool blnIsReturn = false)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                mintOpType = intOpType;
                mblnIsReturn = blnIsReturn;
                // From an order, strId is the order id and no invoice id exists yet; in every
                // other mode it is the invoice id.
                if (intOpType == gVar.ENUM_OP_TYPE.OP_TYPE_FROM_ORDER)
                {
                    mstrSoid = strId;
                    mstrSbid = null;
                }
                else
                {
                    mstrSbid = strId;
                    mstrSoid = null;
                }
                
                
               
                await LoadDataAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }



        private async System.Threading.Tasks.Task LoadDataAsync()
        {
            try
            {
                // Clearing first means a repeated InitAsync on the same control does not append to
                // lines from an earlier load.
                mcolGoodsChose.Clear();
                mcolGoodsRemove.Clear();

                // Controls are reset and initialised before the document data is written into
                // them.
                ClearData(false);
                await InitCtrls();
                
                SetVisibleBatchNo();
                sysFun.InitGridUdf(grd, INDEX_UDF1);
                if (mblnIsReturn == true)
                {
                    mintMsgID = 11; // title Credit Note
                    txtSBNoTitle.Text = gFun.ReadTextFromLanguage("11110");
                }
                else
                {
                    mintMsgID = 10;
                }

                // NeedReloadCS is only asked when the flag is false, so a pending true is never
                // replaced by false here.
                if (gVar.NeedReloadCustomerComboBox == false)
                {
                    gVar.NeedReloadCustomerComboBox = await sysFun.NeedReloadCS(true);
                }
                await LoadSalesperson();
                await sysFun.cboLoadDeliveryStatus(mintMsgID, cboDeliveryStatus, false);
                if (gVar.SysPara.EnabledSalesPaymentTerms == true)
                {
                    await sysFun.LoadPaymentTerms(cboPaymentTerms);
                }


                // A new invoice starts dated now and with no order deposit, so GetDepositeBalance
                // later shows a balance of 0.
                if (mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
                {
                    dateVoucher.SelectedDate = DateTime.Now;
                    mdecOrderDeposit = 0;
                    // With exactly two salesperson entries, index 1 is picked; otherwise the
                    // employee linked to the logged-in user is selected.
                    if (cboSales.Items.Count == 2)
                    {
                        cboSales.SelectedIndex = 1;
                    }
                    else
                    {
                        EmployeeClass.SelectEmployeeByUser(cboSales);
                    }
                    // 调用ini
                    if (sysFun.ReadIniByMsgIDAndUser(INDEX_UNIT_PRICE, "SHOW_INVENTORY", "1") == "1")
                    {
                        // The box is checked only when the stored SHOW_INVENTORY value is "1"; any
                        // other value unchecks it.
                        chkShowInventory.IsChecked = true;
                    }
                    else
                    {
                        chkShowInventory.IsChecked = false;
                    }
                }
                else if (mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY || mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_EDIT)
                {
                    if (chkShowInventory.IsChecked == true)
                    {
                        chkShowInventory.IsChecked = false;
                    }
                    await LoadCustomers(false, gVar.NeedReloadCustomerComboBox);
                    // Lines are loaded with the return flag here, while the from-order path below
                    // passes false and INDEX_AMOUNT instead.
                    await sysFun.LoadDocDetailsFromDB(INDEX_UNIT_PRICE, mintOpType, mstrSbid, moCSCurreny, mcolGoodsChose, mcolGoodsRemove, mblnIsReturn, false);
                    mcolGoodsOriginal = sysFun.CopymcolGoodsChose(mcolGoodsChose);
                    // Taken after loading, so it equals the number of saved lines.
                    mintSN = mcolGoodsChose.Count;
                    await LoadSB(mstrSbid);
                    // Old records can carry a negative tax-inclusive value. The marker is written
                    // to the ini, the owner's data is repaired, and the header is reloaded only
                    // once, with no further check.
                    if (mintIsTaxInclusive < 0)
                    {
                        sysFun.WriteIniByID("NEED_FIX_OLD_DATA", "NEED_FIX_IS_TAX_INCLUSIVE-" + gVar.gstrOwnerID, 1);
                        await FixCompanyData.FixOldData(gVar.gstrOwnerID);
                        await LoadSB(mstrSbid);
                    }

                    // Both paid totals and the payment-exists flag read the saved invoice id,
                    // which exists only in this branch.
                    await GetTotalPaidExceptDepositDeduction(mstrSbid);
                    await GetTotalPaidExceptThisPayAndDepositDeduction(mstrSbid);
                    mblnIsReservedCustomer = IsReservedCustomer();
                    mblnExistRP = await ExistPayment(mstrSbid);
                    
                }
                else if (mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_FROM_ORDER)
                {
                    dateVoucher.SelectedDate = DateTime.Now;
                    chkShowInventory.IsChecked = false;
                    // Cleared here, so the next Loaded event does not reload payment terms for
                    // this order.
                    gVar.NeedRefreshPaymentTerms_sb = false;
                    await LoadCustomers(false, gVar.NeedReloadCustomerComboBox);
                    await sysFun.LoadDocDetailsFromDB(INDEX_AMOUNT, mintOpType, mstrSoid, moCSCurreny, mcolGoodsChose, mcolGoodsRemove, false, false);

                    mcolGoodsOriginal = sysFun.CopymcolGoodsChose(mcolGoodsChose);
                    // The order lines, which AddToCart allows when non-order items are prohibited.
                    mcolGoodsSO = sysFun.CopymcolGoodsChose(mcolGoodsChose);
                    mintSN = mcolGoodsChose.Count;
                    await LoadSBBySO(mstrSoid);
                    if (mintIsTaxInclusive < 0)
                    {
                        sysFun.WriteIniByID("NEED_FIX_OLD_DATA", "NEED_FIX_IS_TAX_INCLUSIVE-" + gVar.gstrOwnerID, 1);
                        await FixCompanyData.FixOldData(gVar.gstrOwnerID);
                        await LoadSBBySO(mstrSoid);
                    }

                }

                txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
                await GetDepositeBalance(mintOpType, mstrSoid, mstrSbid); //LoadSB主要将谓SO的定金过来，这个页面的定金只是对应SB，也就是IV本身的deposit，不要搞混了
                // New invoices have no customer yet; the other modes apply the reserved-customer
                // handling for the loaded customer.
                if (mintOpType != gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
                {
                    if (cboCustomer.SelectedValue != null)
                            HandleReservedCustomer(cboCustomer.SelectedValue.ToString());                    
                }   
                // The visibility steps run after the data loads because they depend on the loaded
                // customer, deposit and payments.
                SetCtrlsVisible(mintOpType);
                SetVisibleBatchNo();
                SetVisibleInventory();
                await ShowAmountReceived(mintOpType, false, false);  // 所有操作都要计算一次，加,改,查询,复制
                Permission(mintOpType);// deposit deduction visible included               
                SetVisibleDeposit();
                SetVisiblePaymentBtns(mintOpType, false);
                // Currency and totals can only be worked out once a customer is known.
                if (cboCustomer.SelectedValue != null)
                {
                    ShowCSOtherInfo(false);
                    await HandleCurrency(cboCustomer.SelectedValue.ToString(), false);
                    UpdateTotal(false);
                }

                if (mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_EDIT)
                {
                    // Taken last, after totals are updated, so a later comparison sees only the
                    // user's own changes.
                    mstrOldFlagSave = GetFlagForNeedSave();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// WPF raises Loaded each time the control rejoins the visual tree. The first time it only
        /// focuses the customer box; on later visits each global refresh flag set elsewhere reloads
        /// its part and is then reset.
        /// </summary>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading == true)
                {
                    cboCustomer.Focus();
                    return;
                }

                if (gVar.NeedRefreshPaymentSB == true)
                {
                    await ShowAmountReceived(mintOpType, true, true);
                    SetVisiblePaymentBtns(mintOpType, true);
                    gVar.NeedRefreshPaymentSB = false;
                }
                // Payment terms reload only when the feature is on; otherwise the flag stays set.
                if (gVar.SysPara.EnabledSalesPaymentTerms == true && gVar.NeedRefreshPaymentTerms_sb == true)
                {
                    await sysFun.LoadPaymentTerms(cboPaymentTerms);
                    gVar.NeedRefreshPaymentTerms_sb = false;
                }
                if (gVar.NeedRefreshPaymentMode_sb == true)
                {
                    await PaymentModeClass.cboLoadPaymentMode(cboPaymentMode, INDEX_UNIT_PRICE, "PAYMENT_MODE", true, true);
                    gVar.NeedRefreshPaymentMode_sb = false;
                }
                if (gVar.NeedRefreshDeliveryStatus_Invoice == true)
                {
                    await sysFun.cboLoadDeliveryStatus(mintMsgID, cboDeliveryStatus, true);
                    gVar.NeedRefreshDeliveryStatus_Invoice = false;
                }
                if (gVar.NeedRefreshDeliveryMethods_Invoice == true)
                {
                    await sysFun.LoadDeliveryWay(INDEX_UNIT_PRICE, cboDeliveryWay, true, true);
                    gVar.NeedRefreshDeliveryMethods_Invoice = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (mblnIsFirstTimeLoading == true)
                {
                    mblnIsFirstTimeLoading = false;
                }
                // The cursor is cleared here too, because InitAsync may still be awaiting when the
                // first Loaded event runs.
                System.Windows.Input.Mouse.OverrideCursor = null;
            }


        }

        /// <summary>
        /// Runs the goods search only after the first load, while the box has focus, and when a
        /// customer and a usable exchange rate exist. Failing that check shows a message and does
        /// not search.
        /// </summary>
        private void txtGoodsName_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading == true)
                {
                    return;
                }

                if (mblnFoucusGoodsName == false)
                {
                    return;
                }
                if (IsValidCSAndExRate() == false)
                {
                    return;
                }
                // Remembered so later steps can write the chosen goods back into this row's box.
                mtxtCurGoodsName = sender as TextBox;
                // The row's Tag holds its serial; an index of -1 means the box belongs to the row
                // for adding a new line.
                string strSN = (sender as TextBox).Tag.ToString();
                int intIndexOfmcolGoodsChose = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, strSN); // mintIndex == -1 为添加行
                GridClass.SearchTextBox_TextChanged(sender as TextBox, grd, intIndexOfmcolGoodsChose, popSearchGoods, lsvSearchGoods, spResult, txtCurPage, txtTotalPage, txtTotalRecords, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        

        // 获取当前的发票id
        public string GetID()
        {
            // Null for an unsaved invoice or one built from an order.
            return mstrSbid;
        }

        public int GetOPType()
        {
            return mintOpType;
        }



        /// <summary>
        /// Balance = order deposit minus the deposit deductions already made by invoices for the
        /// same order and owner. In edit or view the current invoice is left out of the sum.
        /// Example: deposit 1000, with other invoices deducting 300 and 200, gives a balance of
        /// 500. With no order deposit the balance is 0.
        /// </summary>
        private async System.Threading.Tasks.Task GetDepositeBalance(int intOpType, string soid, string strSbid = null)
        {
            try
            {
                decimal decTotalDepositedDeduction = 0;
                decimal decBalance = 0;
                
                if (mdecOrderDeposit > 0)
                {
                    string strSql = "select sum(deposit_deduction) from sb where owner_id=@owner_id"
                                                + " and soid=@soid";
                    List<MySqlParameter> lstParams = new List<MySqlParameter>
                    {
                        new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                        new MySqlParameter("@soid", soid)
                    };
                    // Both the id and an edit or view mode are required before the current invoice
                    // is excluded; from an order strSbid is null.
                    if (strSbid != null)  // 修改时， 要排除当前正在修改的sb
                    {
                        if (intOpType == gVar.ENUM_OP_TYPE.OP_TYPE_EDIT || intOpType == gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY)
                        {
                            strSql += " and sbid!=@sbid";
                            lstParams.Add(new MySqlParameter("@sbid", strSbid));
                        }
                    }

                    string strReturn = await MySqlUtil.GetSingleValueAsync(strSql, null, null, lstParams.ToArray());

                    // SQL SUM returns NULL when no rows match, which is treated here as 0
                    // deducted.
                    if (strReturn == null || strReturn.Length <= 0)
                    {
                        decTotalDepositedDeduction = 0;
                    }
                    else
                    {
                        // Rounded to the configured amount decimals before subtracting.
                        decTotalDepositedDeduction = gFun.MyRound(decimal.Parse(strReturn), gVar.SysPara.AmountDP);
                    }
                    decBalance = mdecOrderDeposit - decTotalDepositedDeduction;
                }


                // Errors skip both writes, so an earlier balance stays in place.
                txtDepositBalance.Text = gFun.Thousands(decBalance, gVar.SysPara.AmountDP);
                mdecDepositBalance = decBalance;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Checks apply only when multi-currency sales are on. An empty rate shows a message and
        /// opens rate editing, a zero rate shows a message, and a rate that cannot be parsed lands
        /// in catch, where the result stays false.
        /// </summary>
        private bool IsValidExRate()
        {
            bool blnIsValid = false;
            try
            {
                if (gVar.SysPara.EnableMCurrencySales == true)
                {
                    if (txtExRate.Text.Trim().Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11382"));
                        HandleModfiyExRate();
                        return false;
                    }
                    if (decimal.Parse(txtExRate.Text.Trim()) == 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11383"));
                        return false;
                    }
                }

                blnIsValid = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnIsValid;
        }
        
        /// <summary>
        /// The customer is checked before the exchange rate, so a missing customer produces only
        /// its own message and puts focus back on the customer box.
        /// </summary>
        private bool IsValidCSAndExRate()
        {
            
            try
            {
                if (cboCustomer.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11462"));// Please select a customer first
                    cboCustomer.Focus();
                    return false;
                }

                if (IsValidExRate() == false)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return true;
        }


        

        private void cboCustomer_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusCS = true;
        }

        private void cboCustomer_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusCS = false;
        }

        private void txtItemTaxRate_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (mblnFocusItemTaxRate == false)
                {
                    return;
                }
                // Recomputes the edited line using the tax-inclusive setting, then refreshes
                // totals on every keystroke; LostFocus refreshes them once more with true.
                DispalyedPriceClass.txtItemTaxRate_TextChanged(sender, ref mcolGoodsChose, mintIsTaxInclusive, 1);
                UpdateTotal(false);
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }
        private void txtItemTaxRate_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusItemTaxRate = true;
            GridClass.SelectAllText(sender, e);
        }

        private void txtItemTaxRate_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusItemTaxRate = false;
            UpdateTotal(true);
        }

        // 检查操作权限
        private bool CanAddEdit(int intOpType)
        {
            // Any one of add, edit or admin permission is enough whether the operation is add or
            // edit; view-only always yields false.
            if (gVar.gUser.SbAdd == 1 || gVar.gUser.SbEdit == 1 || gVar.gUser.IsAdmin == 1)
            {
                if (intOpType != gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY)
                {
                    return true;
                }
            }

            return false;
        }

        private async System.Threading.Tasks.Task<bool> ExistPayment(string strSbid)
        {
            bool blnExist = false;
            try
            {
                // True when a payment row links this invoice, not counting deposit deductions or
                // order deposits, whose type ids are placed in the SQL as integers. Errors leave
                // the result false.
                blnExist = await MySqlUtil.ExistsAsync("select row_id from receive_payement_vs_invoice where sbid=@sbid  and owner_id = @owner_id"
                    + $" and from_doc_type_id not in ({(int)gVar.VoucherType.DepositDeduction},{(int)gVar.VoucherType.SODeposit})",
                    null, null,
                    new MySqlParameter("@sbid", strSbid),
                    new MySqlParameter("@owner_id", gVar.gstrOwnerID));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnExist;
        }

        private bool CanAddPayment()
        {
            // Edit permission also counts as leave to add a payment.
            if (gVar.gUser.IsAdmin == 1 || gVar.gUser.ReceivePaymentAdd == 1 || gVar.gUser.ReceivePaymentEdit == 1)
            {
                return true;
            }
            return false;
        }

        private bool CanEditPayment()
        {
            // Unlike CanAddPayment, add permission alone is not enough here.
            if (gVar.gUser.IsAdmin == 1 || gVar.gUser.ReceivePaymentEdit == 1)
            {
                return true;
            }
            return false;
        }
    }
}
