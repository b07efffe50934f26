/*
 * Code-behind for a WPF editor of a purchase document that has goods lines, a supplier currency,
 * freight and payments. InitAsync records the mode (1 new, 2 modify, 3 view, 5 built from an
 * order), builds the controls and loads lookups. Modes 2 and 3 then load an existing document's
 * header, lines, amounts and payment totals, while mode 5 copies header and lines from an order.
 * State is shared through fields: mcolGoodsChose holds the lines, moCSCurreny and
 * moCurrencyFreight the two currencies, and the decimal fields the paid and deposit totals. Focus
 * flags make TextChanged handlers react only to typing.
 */
using seltalor.Inventory;
using seltalor.Settings;
using seltalor.Util;
using MySqlConnector;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace seltalor.Purchase
{
	public partial class PurchaseReceipt : UserControl
    {
        /// <summary>
        /// Filled by sysFun.LoadDocDetailsFromDB in modes 2, 3 and 5. Its Count seeds mintSN, and
        /// its first element supplies the shipping company, freight payment mode and freight rate
        /// in modes 2 and 3.
        /// </summary>
        ObservableCollection<GoodsChoseClass> mcolGoodsChose = new ObservableCollection<GoodsChoseClass>();//存储订单商品
        ObservableCollection<GoodsChoseClass> mcolGoodsRemove = new ObservableCollection<GoodsChoseClass>();
        /// <summary>
        /// Replaced by a copy made with sysFun.CopymcolGoodsChose right after the lines load, so it
        /// keeps the lines as they were read.
        /// </summary>
        ObservableCollection<GoodsChoseClass> mcolGoodsOriginal = new ObservableCollection<GoodsChoseClass>();
        ObservableCollection<CSClass> mcolSuppliers = new ObservableCollection<CSClass>();

        /// <summary>
        /// The first Loaded event only focuses the supplier box. The finally block then clears this
        /// flag, so every later Loaded event runs the refresh checks instead.
        /// </summary>
        bool mblnIsFirstTimeLoading = true;
        /// <summary>
        /// Stays -1 until InitAsync runs; the code tests the values 1, 2, 3 and 5.
        /// </summary>
        int mintOpType = -1;
        int mintOldCurrencyID = -1;
        /// <summary>
        /// Column positions in grd.Columns, used for visibility, user-defined columns and header
        /// titles; if the grid's column order changes these must change with it.
        /// </summary>
        private const int INDEX_MODEL = 4;
        private const int INDEX_SPEC = 5;
        private const int INDEX_QTY = 6;
        private const int INDEX_ORDER_QTY = 7;
        private const int INDEX_REC_QTY = 8;
        private const int INDEX_NOT_REC_QTY = 9;
        private const int INDEX_UNIT_PRICE = 10;
        private const int INDEX_AMOUNT = 11;
        private const int INDEX_TAX_RATE = 12;
        private const int INDEX_TAX = 13;
        private const int INDEX_UNIT_PRICE_FREIGHT = 14;
        private const int INDEX_AMOUNT_FREIGHT = 15;
        private const int INDEX_PAID_FREIGHT = 16;
        private const int INDEX_TRACKING_NO = 17;
        private const int INDEX_INVENTORY = 20;
        private const int INDEX_BATCH_NO = 21;
        private const int INDEX_EXPIRATION_DATE = 22;
        private const int INDEX_BATCH_NO_INVENTORY = 23;
        private const int INDEX_UDF1 = 24;
        private const int INDEX_BARCODE = 29;
        private const int INDEX_PO_NO = 30;
        bool mblnNeedToRefreshTotalQTY = false;
        private bool mblnIsReturn = false;
        /// <summary>
        /// A CurrencyID of -1 means the supplier currency is not loaded yet; HandleCurrency then
        /// fetches it, and SetVisibleCurrency treats it like the primary currency by hiding the
        /// rate row.
        /// </summary>
        CurrencyClass moCSCurreny = new CurrencyClass();
        CurrencyClass moCurrencyFreight = new CurrencyClass();
        /// <summary>
        /// Each focus flag is set on GotFocus and cleared on LostFocus, and the matching
        /// TextChanged handler returns at once while it is false, so text set by code does not
        /// trigger recalculation.
        /// </summary>
        bool mblnFocuscboWarehouse = false;
        private bool mblnFocusQty = false;
        bool mblnGotFocusUnitPriceFreight = false;
        bool mblnGotFocusAmountFreight = false;
        bool mblnGotFocusPaidFreight = false;
        private bool mblnFocusDepositDeduction = false;
        bool mblnGotFocusShippingCompany = false;
        bool mblnGotFocusTrackingNo = false;
        bool mblnFocusItemTaxRate = false;

        bool mblnFocusUnitPrice = false;
        bool mblnFocusAmount = false;
        int mintSNPopup = -1;

        /// <summary>
        /// Set from the combo or from LoadDocInfo; HandleCurrency receives it to look up the
        /// supplier's currency.
        /// </summary>
        private string mstrSupplierID = null;
        /// <summary>
        /// The document id returned by GetID. It stays null for a new document and for mode 5,
        /// where only the order id is known.
        /// </summary>
        private string mstrPIID = null;
        /// <summary>
        /// The linked order id: strId in mode 5, the order looked up from the document in modes 2
        /// and 3, and null otherwise.
        /// </summary>
        private string mstrPOID = null;
        /// <summary>
        /// Captured from GetFlagForNeedSave only in mode 2, after all data is loaded, as the
        /// baseline state of the document.
        /// </summary>
        private string mstrOldFlagSave = null;
        private string mstrNewFlagSave = null;
        private KeyEventArgs mLastKeyEventSearch = null;
        string mstrOldDateTime = null;
        bool mblnIsThreadRunning = false;
        private bool mblnIsSwitchingUnit = false;

        bool mblnExistPayment = false;

        decimal mdecOrderDeposit = 0;
        decimal mdecDepositBalance = 0;
        decimal mdecTotalPaid = 0;
        /// <summary>
        /// Stays 0 unless a valid order is linked, because GetTotalPaidExceptDepositDeduction
        /// queries only in that case.
        /// </summary>
        decimal mdecTotalPaidExceptDepositDeduction = 0;
        decimal mdecTotalPaidExceptThisPayAndDepositDeduction = 0;

        CSClass moCS = new CSClass();
        CSClass moExpressCompany = new CSClass();
        bool mblnFocusCS = false;
        string mstrOldSupplierID = null;
        private int mintSN = 0;//订单行号
        /// <summary>
        /// Passed to the grid-title helper and to the exchange-rate dialog to choose tax-inclusive
        /// or exclusive pricing.
        /// </summary>
        int mintIsTaxInclusive = 0;
        private bool mblnFoucusGoodsName = false;
        private TextBox mtxtCurGoodsName = null;
        private string mstrGoodsIDOnListView = null;
        public PurchaseReceipt()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The order matters: variables and controls are reset and lookups are loaded before
        /// ClearData, and the mode-specific loading runs before the deposit, visibility and
        /// permission steps that read its results. Any exception stops the rest of the steps and is
        /// shown in a message box.
        /// </summary>
        public async Task InitAsync(int intOpType, string strId, bool blnIsReturn = false)
        {
            try
            {
                //设置订单类型（1.新增 2.修改 3.查看）
                mintOpType = intOpType;
                mintOpType = intOpType;
                mblnIsReturn = blnIsReturn;
                // Cleared so that a control reused for another document does not keep an earlier
                // order link; modes 2, 3 and 5 set it again below.
                mstrPOID = null;//merged from PO
                InitVar();
                await InitCtrls();

                sysFun.InitGridUdf(grd, INDEX_UDF1);
                await PaymentModeClass.LoadDataToRes(true);
                await sysFun.cboLoadExpressCompany(cboExpressCompany, true);
                SetVisibleBatchNo();
                SetVisibleForShipping(blnIsReturn);
                SetVisibleCurrency(true);
                ClearData();

                // The include flag is true only for modes 1 and 5, the modes that start a new
                // document.
                await EmployeeClass.cboLoadEmployee(this.cboPurchaser, 99, "PURCHASER", (intOpType == 1 || intOpType == 5), true, true, false, true, false, false);
                // With exactly two entries the second is selected automatically; otherwise the
                // entry of the current user is selected.
                if (this.cboPurchaser.Items.Count == 2)
                {
                    this.cboPurchaser.SelectedIndex = 1;
                }
                else
                {
                    EmployeeClass.SelectEmployeeByUser(this.cboPurchaser);
                }

                // Queried only while the global flag is false, so once it becomes true no further
                // check runs here.
                if (gVar.NeedReloadSupplier == false)
                {
                    gVar.NeedReloadSupplier = await sysFun.NeedReloadCS(false);
                }

                if (mintOpType == 1)
                {
                    this.dateVoucher.SelectedDate = DateTime.Now;
                    chkSameTaxRate.IsChecked = true;
                    // The ini value defaults to "1", which checks the box. A value that is not an
                    // integer makes int.Parse throw, and the outer catch reports it.
                    if (int.Parse(sysFun.ReadIniByMsgIDAndUser(105, "SAME_TAX_RATE_PURCHASE", "1")) == 1)
                    {
                        chkSameTaxRate.IsChecked = true;
                    }
                    else
                    {
                        chkSameTaxRate.IsChecked = false;
                    }

                    chkShowInventory.IsChecked = true;
                    this.cboPaymentMode.Visibility = Visibility.Collapsed;
                }
                else if (mintOpType == 2 || mintOpType == 3 )
                {
                    chkShowInventory.IsChecked = false;
                    await LoadSuppliers(false, gVar.NeedReloadSupplier);

                    mstrPIID = strId;
                    mstrPOID = await PurchaseClass.GetPOIDByPIID(strId);

                    // The order number panel and column start hidden and are shown only when an
                    // order id was found. For returns the panel appears but the column stays
                    // hidden.
                    this.spPONo.Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_PO_NO].Visibility = Visibility.Collapsed;
                    if (mstrPOID != null && mstrPOID.Length > 0)
                    {
                        this.spPONo.Visibility = Visibility.Visible;
                        this.txtPONo.Text = await MySqlUtil.GetSingleValueAsync("select voucher_no from po where poid=@poid", null, null,
                                    new MySqlParameter("@poid", mstrPOID));

                        if (!mblnIsReturn)
                        {
                            grd.Columns[INDEX_PO_NO].Visibility = Visibility.Visible;
                        }
                    }

                    await LoadDocInfo(mstrPIID);
                    await HandleCurrency(mstrSupplierID, false);

                    await LoadCurrencyShippingFromDB(mstrPIID);
                    // Loads the lines priced in the supplier currency set just above, which is why
                    // HandleCurrency runs first.
                    await sysFun.LoadDocDetailsFromDB(105, mintOpType, mstrPIID, moCSCurreny, mcolGoodsChose, mcolGoodsRemove, blnIsReturn, false);
                    mcolGoodsOriginal = sysFun.CopymcolGoodsChose(mcolGoodsChose);

                    // Line numbering continues from the number of loaded lines.
                    mintSN = mcolGoodsChose.Count;

                    await LoadAmount(mstrPIID);

                    await GetTotalPaidExceptDepositDeduction(mstrPIID);
                    await GetTotalPaidExceptThisPayAndDepositDeduction(mstrPIID);
                    mblnExistPayment = await ExistPayment(mstrPIID);

                    // Shipping fields come from the first line. A document with no lines therefore
                    // throws here, and the outer catch shows the message and skips the remaining
                    // steps.
                    if (gVar.SysPara.EnabledShippingInPurchasing)
                    {
                        cboExpressCompany.SelectedValue = mcolGoodsChose[0].ShippingCompanyID;
                        cboPaymentModeShipping.SelectedValue = mcolGoodsChose[0].SAIDFreight;
                    }
                    HandleCurrencyShippingCompany(false);
                    this.txtExRateShipping.Text = mcolGoodsChose[0].ExRateShipping;

                    // Only the modify mode records the baseline, because view mode never saves.
                    if (mintOpType == 2)
                    {
                        mstrOldFlagSave = GetFlagForNeedSave();
                    }
                }
                else if (mintOpType == 5)//From PO
                {
                    this.dateVoucher.SelectedDate = DateTime.Now;
                    chkShowInventory.IsChecked = false;
                    this.cboPaymentMode.Visibility = Visibility.Collapsed;

                    mstrPOID = strId;
                    // With no document id the result is saved as a new document; the lines are
                    // loaded with the return flag false whatever blnIsReturn is.
                    mstrPIID = null;
                    await LoadSuppliers(false, gVar.NeedReloadSupplier);
                    await LoadDocInfoFromPO(mstrPOID);
                    await HandleCurrency(mstrSupplierID, false);
                    await sysFun.LoadDocDetailsFromDB(108, mintOpType, mstrPOID, moCSCurreny, mcolGoodsChose, mcolGoodsRemove, false, false);
                    mcolGoodsOriginal = sysFun.CopymcolGoodsChose(mcolGoodsChose);
                    mintSN = mcolGoodsChose.Count;

                    grd.Columns[INDEX_PO_NO].Visibility = Visibility.Visible;
                }

                GetDepositeBalance(intOpType, mstrPOID, mstrPIID);
                SetVisibleDeposit();

                // Whatever the mode, the supplier id is taken again from the combo and also stored
                // as the old value. The totals are recalculated only when a supplier is selected.
                if (cboSupplier.SelectedValue != null)
                {
                    mstrSupplierID = cboSupplier.SelectedValue.ToString();
                    mstrOldSupplierID = mstrSupplierID;
                    UpdateTotal(false);
                }
                SetCtrlsVisible(intOpType);
                SetVisibleBatchNo();
                Permission(intOpType);
                SetVisiblePaymentBtns(intOpType, false);
                // Renames the unit price and amount column headers to match mintIsTaxInclusive; -1
                // means no column for that slot.
                DispalyedPriceClass.ChangeGridTitleForIsTaxInclusive(2,
                        grd,
                        INDEX_UNIT_PRICE,
                        -1,
                        INDEX_AMOUNT,
                        mintIsTaxInclusive
                        );
                // Shows the row count of the loaded lines, which is 0 for a new document.
                this.txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// On later Loaded events each global refresh flag causes a reload of its lookup. The
        /// payment, payment-mode and terms flags are reset after reloading so each runs once. The
        /// cursor override is always cleared in finally, even after an exception.
        /// </summary>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading)
                {
                    this.cboSupplier.TabIndex = 0;
                    this.cboSupplier.Focus();
                    return;
                }

                if (gVar.NeedRefreshPaymentReceiveItems)
                {
                    // Recomputes the paid amounts and payment buttons after payments were changed
                    // elsewhere.
                    ShowPaid(mintOpType, true, true);
                    SetVisiblePaymentBtns(mintOpType, true);

                    gVar.NeedRefreshPaymentReceiveItems = false;
                }

                if (gVar.NeedRefreshPaymentMode_ri)
                {
                    await PaymentModeClass.cboLoadPaymentMode(cboPaymentMode, 105, "PAYMENT_MODE",true,true);
                    gVar.NeedRefreshPaymentMode_ri = false;
                }

                if (gVar.NeedRefreshPaymentTerms_ri)
                {
                    await sysFun.LoadPaymentTerms(cboPaymentTerms);
                    gVar.NeedRefreshPaymentTerms_ri = false;
                }

                if (gVar.NeedRefreshSupplier_PI_ExpressCompany)
                {
                    await sysFun.cboLoadExpressCompany(this.cboExpressCompany, true);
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
                    mblnIsFirstTimeLoading = false;
                }
                Mouse.OverrideCursor = null;
            }
        }

        public string GetID()
        {
            // Null for a new document until it is saved, and for mode 5.
            return mstrPIID;
        }

        public int GetOPType()
        {
            return mintOpType;
        }

        private async void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            await LoadSuppliers(true, true);
        }

        /// <summary>
        /// Both deposit panels are shown only when a valid order is linked and its deposit is
        /// positive; otherwise both are collapsed.
        /// </summary>
        private void SetVisibleDeposit()
        {
            try
            {
                if (IsValidPOID() && mdecOrderDeposit > 0)
                {
                    this.spDeposit.Visibility = Visibility.Visible;
                    this.spDepositDeduction.Visibility = Visibility.Visible;
                }
                else
                {
                    this.spDeposit.Visibility = Visibility.Collapsed;
                    this.spDepositDeduction.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

  

        /// <summary>
        /// The field is reset to 0 first, so without a valid order, or when the query returns
        /// nothing, it stays 0. The query sums the payments linked to this document for the current
        /// owner, excluding source document types 6 and 22, and rounds the sum to AmountDP.
        /// </summary>
        private async Task GetTotalPaidExceptDepositDeduction(string strPIID)
        {
            try
            {
                mdecTotalPaidExceptDepositDeduction = 0;
                if (IsValidPOID())
                {
                        string strTotalPaid = await MySqlUtil.GetSingleValueAsync("select sum(payment) as total_payment from make_payment_vs_receive_items " +
                                    "where piid=@piid and owner_id=@owner_id and from_doc_type_id not in (6,22)", null, null,
                                    new MySqlParameter("@piid", strPIID),
                                    new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                        // SUM over no matching rows gives no value, so null or empty text is
                        // checked before decimal.Parse.
                        if (strTotalPaid != null && strTotalPaid.Length > 0)
                        {
                            mdecTotalPaidExceptDepositDeduction = gFun.MyRound(decimal.Parse(strTotalPaid), gVar.SysPara.AmountDP);
                        }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Unlike the method above, this one needs no linked order, does not round, and excludes
        /// source types 12 and 13 as well as 6 and 22. If the query throws, the field keeps its
        /// previous value, because it is only assigned after a successful query.
        /// </summary>
        private async Task GetTotalPaidExceptThisPayAndDepositDeduction(string strPIID)
        {
            try
            {
                string strTotalPaid = await MySqlUtil.GetSingleValueAsync(
                               "select sum(payment) from make_payment_vs_receive_items " +
                               " where owner_id=@owner_id and piid=@piid and from_doc_type_id not in (12,13,6,22)", null, null,
                               new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                               new MySqlParameter("@piid", strPIID));
                if (strTotalPaid != null && strTotalPaid.Length > 0)
                {
                    mdecTotalPaidExceptThisPayAndDepositDeduction = decimal.Parse(strTotalPaid);
                }
                else
                {
                    mdecTotalPaidExceptThisPayAndDepositDeduction = 0;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtDepositDeduction_LostFocus(object sender, RoutedEventArgs e)
        {
            // The flag is cleared before the text is reformatted, so the TextChanged caused by
            // adding separators returns early and does not recompute the paid amounts.
            this.mblnFocusDepositDeduction = false;
            gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.AmountDP);
        }

        private void txtDepositDeduction_GotFocus(object sender, RoutedEventArgs e)
        {
            this.mblnFocusDepositDeduction = true;
            // Separators are removed while editing so the field holds a plain number, which the
            // LostFocus handler formats again to AmountDP.
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
        }

        private void txtDepositDeduction_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.mblnFocusDepositDeduction == false)
            {
                return;
            }
            ShowPaid(mintOpType, false, false);
        }

        /// <summary>
        /// Only users with exchange-rate edit rights or admins get the dialog. After the modal
        /// dialog closes, the rate is read again from the currency object given to it: the freight
        /// currency when blnIsForShipping is true, otherwise the supplier currency. A rate of 0 is
        /// shown as an empty box.
        /// </summary>
        private void HandleModfiyExRate(bool blnIsForShipping = false)
        {
            try
            {
                if (gVar.gUser.EditExRate == 1 || gVar.gUser.IsAdmin == 1)
                {
                    CurrencyChangeExRateFromDoc mcls = new CurrencyChangeExRateFromDoc();
                    mcls.Owner = (MainWindow)Window.GetWindow(this);
                    if (blnIsForShipping)
                    {
                        mcls.InitAsync(121, moCurrencyFreight, moExpressCompany, mcolGoodsChose, mintIsTaxInclusive);
                    }
                    else
                    {
                        mcls.InitAsync(105, moCSCurreny, moCS, mcolGoodsChose, mintIsTaxInclusive);
                    }
                    mcls.ShowDialog();

                    if (blnIsForShipping)
                    {
                        if (moCurrencyFreight.ExRate == 0)
                        {
                            this.txtExRateShipping.Text = "";
                        }
                        else
                        {
                            this.txtExRateShipping.Text = moCurrencyFreight.ExRate.ToString();
                        }
                    }
                    else
                    {
                        if (moCSCurreny.ExRate == 0)
                        {
                            this.txtExRate.Text = "";
                        }
                        else
                        {
                            this.txtExRate.Text = moCSCurreny.ExRate.ToString();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgModifyExRate_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                HandleModfiyExRate();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void SetVisibleCurrency(bool blnIsShippingCompany)
        {
            try
            {
                // The freight panel needs multi-currency purchasing, shipping in purchasing, a
                // selected company and permission to view cost. Within it, the rate row is hidden
                // when the freight currency is unset or primary, and the edit icon appears only
                // outside view mode for users allowed to edit rates.
                if (blnIsShippingCompany)
                {
                    imgModifyExRateShipping.Visibility = Visibility.Collapsed;
                    if (gVar.SysPara.EnableMCurrencyPurchase && gVar.SysPara.EnabledShippingInPurchasing && this.cboExpressCompany.SelectedValue != null && gVar.gUser.CanViewCost())
                    {
                        spExchangeRateShipping.Visibility = Visibility.Visible;

                        if (moCurrencyFreight.CurrencyID == -1 || moCurrencyFreight.CurrencyID == gVar.PrimaryCurrency.CurrencyID)
                        {
                            spExRateAndEditShipping.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            spExRateAndEditShipping.Visibility = Visibility.Visible;
                            if (mintOpType != 3)
                            {
                                if (gVar.gUser.EditExRate == 1 || gVar.gUser.IsAdmin == 1)
                                {
                                    imgModifyExRateShipping.Visibility = Visibility.Visible;
                                }
                            }
                        }
                    }
                    else
                    {
                        spExchangeRateShipping.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    imgModifyExRate.Visibility = Visibility.Collapsed;
                    if (gVar.gUser.CanViewCost())
                    {
                        if (gVar.SysPara.EnableMCurrencyPurchase && this.cboSupplier.SelectedValue != null)
                        {
                            spCurrency.Visibility = Visibility.Visible;

                            if (moCSCurreny.CurrencyID == -1 || moCSCurreny.CurrencyID == gVar.PrimaryCurrency.CurrencyID)
                            {
                                spExRateAndEdit.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                spExRateAndEdit.Visibility = Visibility.Visible;
                                if (mintOpType != 3)
                                {
                                    if (gVar.gUser.EditExRate == 1 || gVar.gUser.IsAdmin == 1)
                                    {
                                        imgModifyExRate.Visibility = Visibility.Visible;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        spCSCurrencyCode.Visibility = Visibility.Collapsed;
                        spExRateAndEdit.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void cboSupplier_GotFocus(object sender, RoutedEventArgs e)
        {
            this.mblnFocusCS = true;
        }

        private void cboSupplier_LostFocus(object sender, RoutedEventArgs e)
        {
            this.mblnFocusCS = false;
        }

        /// <summary>
        /// Copies the freight currency symbol to the freight total boxes, or the supplier currency
        /// symbol to every amount box, depending on the flag.
        /// </summary>
        private void SetCurrencySymbol(bool blnIsShippingCompany)
        {
            try
            {
                if (blnIsShippingCompany)
                {
                    this.txtCodeAndSymbolTotalShipping.Text = moCurrencyFreight.CurrencySymbol;
                    this.txtCodeAndSymbolTotalPaidFreight.Text = moCurrencyFreight.CurrencySymbol;

                }
                else
                {
                    this.txtSymbolSubtotal.Text = moCSCurreny.CurrencySymbol;
                    this.txtSymbolTax.Text = moCSCurreny.CurrencySymbol;
                    this.txtCodeAndSymbolTotalAmount.Text = moCSCurreny.CurrencySymbol;
                    this.txtSymbolDeposit.Text = moCSCurreny.CurrencySymbol;
                    this.txtSymbolTotalPaid.Text = moCSCurreny.CurrencySymbol;
                    this.txtSymbolBalanceDue.Text = moCSCurreny.CurrencySymbol;
                    this.txtSymbolPayment.Text = moCSCurreny.CurrencySymbol;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// With multi-currency purchasing on, the currency may first be taken from the selected
        /// supplier. If it is still unset, it is loaded from the database, and a failed load shows
        /// a message and returns before any text or line is updated. Example: a supplier in the
        /// primary currency gets rate "1", while a foreign currency with rate 0 leaves the box
        /// empty.
        /// </summary>
        private async Task HandleCurrency(string strCSID, bool blnLoadDefaultCSCurrency)
        {
            try
            {
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    if (blnLoadDefaultCSCurrency)
                    {
                        CurrencyClass.GetCSCurrencyFromComboBox(2, this.cboSupplier, ref moCSCurreny);
                    }

                    if (moCSCurreny.CurrencyID == -1)
                    {
                        var oLoadedCurrency = await CurrencyClass.LoadCurrencyOfCustomer(strCSID);
                        if (oLoadedCurrency == null)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11685"));    //未成功读取供应商的使用货币，请退出重试
                            return;
                        }
                        moCSCurreny = oLoadedCurrency;
                    }

                    if (moCSCurreny.CurrencyID == gVar.PrimaryCurrency.CurrencyID)
                    {
                        this.txtExRate.Text = "1";
                    }
                    else
                    {
                        if (moCSCurreny.ExRate == 0)
                        {
                            this.txtExRate.Text = null;
                        }
                        else
                        {
                            this.txtExRate.Text = moCSCurreny.ExRate.ToString();
                        }
                    }
                }
                else  //设为使用本位币
                {
                    // With multi-currency purchasing off, every field of the primary currency is
                    // copied and the rate is fixed at 1.
                    moCSCurreny.CurrencyID = gVar.PrimaryCurrency.CurrencyID;
                    moCSCurreny.CurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                    moCSCurreny.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    moCSCurreny.CurrencyName = gVar.PrimaryCurrency.CurrencyName;
                    moCSCurreny.FormatID = gVar.PrimaryCurrency.FormatID;
                    moCSCurreny.ExRate = 1;

                    this.txtCSCurrencyCode1.Text = moCSCurreny.CurrencyCode;
                }

                // Runs on both branches, then refreshes visibility and symbols and writes the
                // symbol into each line, so lines loaded earlier show the right currency.
                this.txtCSCurrencyCode1.Text = moCSCurreny.CurrencyCode;
                this.txtCSCurrencyCode2.Text = this.txtCSCurrencyCode1.Text;
                SetVisibleCurrency(false);
                SetCurrencySymbol(false);

                for (int i = 0; i < this.mcolGoodsChose.Count; i++)
                {
                    this.mcolGoodsChose[i].CurrencySymbol = moCSCurreny.CurrencySymbol;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
