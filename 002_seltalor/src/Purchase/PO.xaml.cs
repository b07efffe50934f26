/*
 * Builds, edits, views and prints purchase orders in a WPF user control backed by the MySQL tables
 * po, po_detail, po_detail_merge and money_io. InitAsync stores the operation type and order id in
 * fields and calls LoadDataAsync, which resets the controls and then does one of three things:
 * starts an empty order, converts sales-order lines passed in by the caller, or reads an existing
 * order with its lines. Grid rows live in mcolGoodsChose as GoodsChoseClass objects whose figures
 * are text. Quantity, price, amount and tax-rate handlers recalculate a row through
 * DispalyedPriceClass, then UpdateTotal sums every row into the footer boxes. Save validates the
 * header, then writes header, lines, merged lines, payment, status and sales-order quantities in
 * one MySQL transaction, committing only when every step succeeds. A hash of header and line
 * values, taken after loading or saving, lets printing detect unsaved edits.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MySqlConnector;
using seltalor.GoodsFolder;
using seltalor.Settings;
using seltalor.Util;

namespace seltalor.Purchase
{
    /// <summary>
    /// The UserControl for making purchase orders.
    /// </summary>
    public partial class PO : UserControl
    {
        // Searching goods
        ObservableCollection<GoodsChoseClass> mcolGoodsChose = new ObservableCollection<GoodsChoseClass>();
        /// <summary>
        /// Collection of removed records (For edit Purchase order so far). We need to update received Qty according to removed records.
        /// </summary>
        ObservableCollection<GoodsChoseClass> mcolGoodsRemove = new ObservableCollection<GoodsChoseClass>();
        ObservableCollection<UpdateShipQtyClass> mcolUpdateShipQty = new ObservableCollection<UpdateShipQtyClass>();
        /// <summary>
        /// Merged copy of the lines, one entry per goods and unit pair, built by GetMargeSameItem.
        /// SavePODetailMerge rebuilds it on every save, while HandlePrint reuses it as long as it
        /// is non-empty.
        /// </summary>
        ObservableCollection<GoodsChoseClass> mcolGoodsChoseMerge = new ObservableCollection<GoodsChoseClass>();
        /// <summary>
        /// Snapshot of the lines taken with sysFun.CopymcolGoodsChose right after an order is
        /// loaded or sales-order lines are converted. HandlePrint prints this snapshot instead of
        /// the grid when the user declines to save pending edits.
        /// </summary>
        ObservableCollection<GoodsChoseClass> mcolGoodsOriginal = new ObservableCollection<GoodsChoseClass>();

        /// <summary>
        /// Each mblnFocus* flag is true only between a box's GotFocus and LostFocus. The
        /// TextChanged and SelectionChanged handlers return early while it is false, so values
        /// pushed in by binding or by code cause no recalculation. mblnIsFirstTimeLoading is set
        /// again by InitAsync and cleared at the end of UserControl_Loaded, or by InitAsync when
        /// the control is already loaded. While it is set,
        /// several handlers do nothing.
        /// </summary>
        bool mblnFocusItemTaxRate, mblnFocuscboWarehouse,
            mblnFocusUnitPrice, mblnFocusAmount, mblnFocusCS, mblnFocusQty, mblnIsFirstTimeLoading = true;

        /// <summary>
        /// Column indexes into grd.Columns, used to show, hide or retitle columns. They must match
        /// the column order of grd, or the wrong columns change visibility.
        /// </summary>
        const int INDEX_MODEL = 4;
        const int INDEX_SPEC = 5;
        const int INDEX_UNIT_PRICE = 7;
        const int INDEX_AMOUNT = 8;
        const int INDEX_TAX_RATE = 9;
        const int INDEX_TAX = 10;
        const int INDEX_RECEIVED_QTY = 13;
        const int INDEX_UNRECEIVED_QTY = 14;
        const int INDEX_UDF1 = 15;
        const int INDEX_BARCODE = 20;

        /// <summary>
        /// Indexes of the three sales-order columns, which are shown only for orders linked to
        /// sales orders. The value of INDEX_SO_ORDER_QTY is also passed as the voucher type in the
        /// money_io queries and to sysFun.SavePurchasePayment, and INDEX_TAX is passed to
        /// sysFun.GetNewDocNo. Changing these numbers therefore changes stored data, not only the
        /// grid.
        /// </summary>
        const int INDEX_SO_VOUCHER = 21;
        const int INDEX_SO_ORDER_QTY = 22;
        const int INDEX_SO_SHIP_DATE = 23;

        /// <summary>
        /// Global variable. Operation type.
        /// </summary>
        public static int mintOpType = -1;
        /// <summary>
        /// Current opened PO ID. Null for Add.
        /// </summary>
        public static string mstrPOID = null;
        /// <summary>
        /// Currency and exchange rate of the current supplier. HandleCurrency fills it, and the
        /// save, detail and print paths read CurrencyID, ExRate and CurrencySymbol from it.
        /// HandleCurrency may also replace the instance with one loaded from the database.
        /// </summary>
        CurrencyClass moCSCurreny = new CurrencyClass();

        /// <summary>
        /// Re-entrancy guard for txtQty_TextChanged. While one quantity edit is being passed to
        /// other rows, the text changes it causes on those rows are ignored.
        /// </summary>
        bool mblnIsChangingQty;

        /// <summary>
        /// Highest serial number given to a row so far. Each row's SN is this value as text, and
        /// row controls find their row through that SN stored in their Tag.
        /// </summary>
        int mintSN = 0;
        /// <summary>
        /// 1 when prices are entered tax-inclusive, otherwise 0. It is read from cboIsTaxInclusive
        /// or from the stored order, and it is passed to every price calculation and to
        /// UpdateTotal.
        /// </summary>
        int mintIsTaxInclusive = 0;
        /// <summary>
        /// SN of the row whose goods-name box last got focus, or -1 when none has. AddToCart uses
        /// it to find the target row for a goods item picked from the search popup.
        /// </summary>
        int mintSNPopup = -1;

        /// <summary>
        /// mstrOldSupplierID holds the supplier in effect before a selection change, so
        /// cboSupplier_SelectionChanged can tell whether the supplier really changed.
        /// mstrOldFlagSave is the GetFlagForNeedSave hash taken after loading or saving, and
        /// NeedSave compares it with mstrNewFlagSave.
        /// </summary>
        string mstrSupplierID = null, mstrOldSupplierID, mstrOldFlagSave, mstrNewFlagSave;

        /// <summary>
        /// True when the order is linked to sales orders. The convert path sets it directly, and
        /// the edit path reads it from po.is_from_so. It enables merged-detail saving and the
        /// sales-order quantity updates during Save.
        /// </summary>
        bool mblnIsFromSO = false;

        /// <summary>
        /// Set by AddToCart. SelectGoods checks it after the goods dialog closes, so totals are
        /// recalculated once rather than once per added item.
        /// </summary>
        bool mblnNeedToRefreshTotalQTY = false;

        /// <summary>
        /// Lines handed in from sales orders when the mode is OP_TYPE_FROM_SALES_ORDER_TO_PO.
        /// LoadDataFromSO turns each of them into one grid row.
        /// </summary>
        ObservableCollection<PurchaseToSOClass> mcolPurchaseToSO = null;

        /// <summary>
        /// Supplier list bound to cboSupplier. LoadSuppliers copies it from the shared list, and
        /// the combo key and mouse handlers search it.
        /// </summary>
        ObservableCollection<CSClass> mcolSuppliers = new ObservableCollection<CSClass>();

        /// <summary>
        /// Last key event seen by cboSupplier_KeyUp. If nothing is selected, it is replayed as a
        /// search when the combo is next clicked.
        /// </summary>
        KeyEventArgs mLastKeyEventSearch;

        /// <summary>
        /// Selected supplier item, or null after the selection is cleared. Price lookups and the
        /// exchange-rate dialog receive it.
        /// </summary>
        CSClass moCS = null;
        /// <summary>
        /// Focus flag that gates txtGoodsName_TextChanged, in the same way the other focus flags
        /// gate their handlers.
        /// </summary>
        bool mblnFoucusGoodsName;
        /// <summary>
        /// Goods-name box that the search popup currently serves. Paging, picture display and popup
        /// confirmation read its Text and Tag.
        /// </summary>
        TextBox mtxtCurGoodsName = null;
        /// <summary>
        /// Goods id highlighted in the popup list, kept by lsv_SelectionChanged for
        /// HandleConfirmGoodsPopup.
        /// </summary>
        string mstrGoodsIDOnListView = null;

        /// <summary>
        /// Constructor.
        /// </summary>
        public PO()
        {
            // Only the XAML is loaded here; no data is read until InitAsync is called.
            InitializeComponent();
        }// Constructor()
        /// <summary>
        /// Prepare data for making new PO, editing existing PO or new PO from SO.
        /// </summary>
        /// <param name="intOpType">Operation Type, 1 = New, 2 = Edit, 3 = View Only, 6 = From SO.</param>
        /// <param name="strPOID">PO ID.</param>
        /// <param name="colPurchaseToSO"></param>
        /// <param name="strSupplierID"></param>
        public async Task InitAsync(int intOpType, string strPOID = null, ObservableCollection<PurchaseToSOClass> colPurchaseToSO = null, string strSupplierID = null)
        {
            // LoadDataAsync and the helpers it calls read the operation type, order id,
            // sales-order lines and supplier from fields, not from parameters, so all four are
            // stored before the load starts. mintOpType and mstrPOID are static, so every PO
            // instance in the process shares their values. Exceptions are shown in a message box,
            // and the finally block always resets the wait cursor.
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                mintOpType = intOpType;
                mstrPOID = strPOID;
                mcolPurchaseToSO = colPurchaseToSO;
                mstrSupplierID = strSupplierID;
                // Set again so handlers fired while reloading stay inactive. It is cleared in
                // UserControl_Loaded, or here when the control is already loaded.
                mblnIsFirstTimeLoading = true;
                await LoadDataAsync();
                if (IsLoaded)
                {
                    mblnIsFirstTimeLoading = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }// InitAsync()
        /// <summary>
        /// Set ctrls for the selected OpType, fill data to grid, set permission.
        /// </summary>
        async Task LoadDataAsync()
        {
            // The order of steps matters. InitCtrls first clears the row collections and rebinds
            // the grid. The purchaser list and voucher-number panel come next, then the per-mode
            // branch fills data. Only after that are columns, permissions, the row count, the tax
            // titles, the supplier baseline and the save hash derived from the loaded state.
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                // Reset before the branches below. Only the convert path sets it directly; the
                // edit and view path gets it from LoadDocInfo.
                mblnIsFromSO = false;
                await InitCtrls();

                sysFun.InitGridUdf(grd, INDEX_UDF1);

                // Load Purchaser
                await EmployeeClass.cboLoadEmployee(cboPurchaser, 99, "PURCHASER", mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD, true, true);

                SetCtrlsVisible(mintOpType);

                // The database is queried only when no reload is pending yet, so a flag that is
                // already true is never turned back to false here.
                if (!gVar.NeedReloadSupplier)
                {
                    gVar.NeedReloadSupplier = await sysFun.NeedReloadCS(false);
                }

                if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
                {
                    dateVoucher.SelectedDate = DateTime.Now;
                    // The checkbox is first set to true and then overwritten from the stored
                    // per-user preference: 1 means checked, any other number means unchecked. A
                    // stored value that is not a number makes int.Parse throw, and the load ends
                    // in the catch below.
                    chkSameTaxRate.IsChecked = true;
                    if (int.Parse(sysFun.ReadIniByMsgIDAndUser(101, "SAME_TAX_RATE_PURCHASE", "1")) == 1)
                    {
                        chkSameTaxRate.IsChecked = true;
                    }
                    else
                    {
                        chkSameTaxRate.IsChecked = false;
                    }

                    // When the purchaser list holds exactly two entries, index 1 is selected.
                    // Otherwise EmployeeClass.SelectEmployeeByUser picks the purchaser linked to
                    // the current user.
                    if (cboPurchaser.Items.Count == 2)
                    {
                        cboPurchaser.SelectedIndex = 1;
                    }
                    else
                    {
                        EmployeeClass.SelectEmployeeByUser(cboPurchaser);
                    }
                    cboPaymentMode.Visibility = Visibility.Collapsed;
                }
                else if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_FROM_SALES_ORDER_TO_PO)
                {
                    // The convert path starts today with the same-tax-rate box checked. The
                    // supplier comes from the caller, and CheckIfNeedReloadSupplier reloads the
                    // list when that id is not in it yet.
                    dateVoucher.SelectedDate = DateTime.Now;
                    chkSameTaxRate.IsChecked = true;
                    mblnIsFromSO = true;
                    cboPaymentMode.Visibility = Visibility.Collapsed;
                    await LoadSuppliers(false, gVar.NeedReloadSupplier);
                    cboSupplier.SelectedValue = mstrSupplierID;
                    await CheckIfNeedReloadSupplier(mstrSupplierID);
                    // HandleCurrency is async void, so only its work before the first await is
                    // certain to have run when LoadDataFromSO copies the currency symbol into each
                    // row. HandleCurrency itself later rewrites the symbol on every row. If the
                    // supplier is still not in the list, SelectedValue is null, ToString throws
                    // and the load ends in the catch.
                    HandleCurrency(cboSupplier.SelectedValue.ToString(), true);
                    LoadDataFromSO(mcolPurchaseToSO);
                    UpdateTotal();

                }
                else if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT
                    || mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY)
                {
                    // The supplier list is loaded before LoadDocInfo so the stored supplier id can
                    // be selected. The lines come from sysFun.LoadDocDetailsFromDB, then a print
                    // snapshot and the SN counter are taken from them. The header totals are then
                    // read back as stored rather than recomputed.
                    await LoadSuppliers(false, gVar.NeedReloadSupplier);
                    await LoadDocInfo(mstrPOID);
                    HandleCurrency(cboSupplier.SelectedValue.ToString(), false);
                    await sysFun.LoadDocDetailsFromDB((int)MsgId.PurchaseOrder, mintOpType, mstrPOID, moCSCurreny, mcolGoodsChose, mcolGoodsRemove, false, mblnIsFromSO);
                    mcolGoodsOriginal = sysFun.CopymcolGoodsChose(mcolGoodsChose);
                    // New rows get SNs that continue after the number of loaded rows.
                    mintSN = mcolGoodsChose.Count;
                    await LoadAmount(mstrPOID);
                }

                // SetGridColumnsVisile is async void. This call returns at its first database
                // await, so the sales-order columns may switch after the rest of this method has
                // already run.
                SetGridColumnsVisile(mintOpType, mstrPOID);
                Permission(mintOpType);

                txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();

                // In every mode the merge option is hidden and unchecked here.
                if (mblnIsFromSO)
                {
                    chkMergeSameItem.Visibility = Visibility.Collapsed;
                    chkMergeSameItem.IsChecked = false;
                }
                else
                {
                    chkMergeSameItem.Visibility = Visibility.Collapsed;
                    chkMergeSameItem.IsChecked = false;
                }

                // Retitles the unit-price and amount columns to match mintIsTaxInclusive.
                DispalyedPriceClass.ChangeGridTitleForIsTaxInclusive(2, grd, INDEX_UNIT_PRICE, -1, INDEX_AMOUNT, mintIsTaxInclusive);

                // For existing orders the loaded supplier becomes the baseline, so selecting the
                // same supplier again raises no price-update prompt.
                if (mintOpType != (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
                {
                    mstrSupplierID = cboSupplier.SelectedValue.ToString();
                    mstrOldSupplierID = mstrSupplierID;
                }

                // Baseline hash for NeedSave. It is taken last so it covers the supplier, dates,
                // totals and rows exactly as loaded. View-only orders skip it because they cannot
                // be saved.
                if (mintOpType != (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY)
                {
                    mstrOldFlagSave = GetFlagForNeedSave();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }// LoadDataAsync()
        /// <summary>
        /// Load latest CS data into combo box, reload payment terms and payment mode(when needed).
        /// </summary>
        async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // During the first load only the supplier box gets focus. The refresh of payment
                // terms and payment modes runs on later Loaded events, and only when the matching
                // gVar flag has been raised.
                if (mblnIsFirstTimeLoading)
                {
                    cboSupplier.Focus();
                    return;
                }
                // Reload payment terms
                if (gVar.NeedRefreshPaymentTerms_po)
                {
                    await sysFun.LoadPaymentTerms(cboPaymentTerms);
                    gVar.NeedRefreshPaymentTerms_po = false;
                }
                // Reload payment mode
                if (gVar.NeedRefreshPaymentMode_po)
                {
                    await PaymentModeClass.cboLoadPaymentMode(cboPaymentMode, 101, "PAYMENT_MODE", true, true);
                    gVar.NeedRefreshPaymentMode_po = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The early return above still passes through this finally block. That is how the
                // first Loaded event ends the first-time-loading phase, even when a refresh
                // throws.
                if (mblnIsFirstTimeLoading)
                {
                    mblnIsFirstTimeLoading = false;
                }
                Mouse.OverrideCursor = null;
            }
        }// UserControl_Loaded()
        /// <summary>
        /// Refresh: Suppliers.
        /// </summary>
        async void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            // Forces a reload of suppliers from the database, with the wait cursor shown.
            await LoadSuppliers(true, true);
        }// mnuitemRefreshCS_Click()
        /// <summary>
        /// Show/ hide the SO columns and the received qty columns.
        /// </summary>
        async void SetGridColumnsVisile(int intOpType, string strPOID)
        {
            // Sales-order columns are shown in convert mode, or when the stored order has
            // is_from_so = 1. Received and unreceived quantity columns are shown only in edit and
            // view modes. A null or empty id skips the query, leaving intIsFromSO at 0.
            int intIsFromSO = 0;

            try
            {
                if (strPOID != null && strPOID.Length > 0)
                {
                    string strData = await MySqlUtil.GetSingleValueAsync("select is_from_so from po where poid=" + strPOID);
                    if (strData != null && strData.Length > 0)
                    {
                        intIsFromSO = int.Parse(strData);
                    }
                }

                if (intOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_FROM_SALES_ORDER_TO_PO || intIsFromSO == 1)
                {
                    grd.Columns[INDEX_SO_VOUCHER].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_SO_ORDER_QTY].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_SO_SHIP_DATE].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_SO_VOUCHER].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_SO_ORDER_QTY].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_SO_SHIP_DATE].Visibility = Visibility.Collapsed;
                }

                if (intOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT
                    || intOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY)
                {
                    grd.Columns[INDEX_RECEIVED_QTY].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_UNRECEIVED_QTY].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_RECEIVED_QTY].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_UNRECEIVED_QTY].Visibility = Visibility.Collapsed;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// SetGridColumnsVisile()
        /// <summary>
        /// Check if current user has access to Add/ Edit.
        /// </summary>
        bool CanAddEdit(int intOpType)
        {
            // Add, edit or admin rights are each enough, but view-only mode always gives false
            // whatever the rights. Example: a user with only PoAdd = 1 who opens an existing order
            // in edit mode still gets true.
            if (gVar.gUser.PoAdd == 1 || gVar.gUser.PoEdit == 1 || gVar.gUser.IsAdmin == 1)
            {
                if (intOpType != (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY)
                {
                    return true;
                }
            }
            return false;
        }// CanAddEdit()
        /// <summary>
        /// Set Permission.
        /// </summary>
        /// <param name="intOpType">Operation type.</param>
        void Permission(int intOpType)
        {
            // Every cost-related panel and column is collapsed first and shown again only when
            // gVar.gUser.CanViewCost() allows it, so a user without that right never sees prices,
            // amounts, tax or deposit. The tax panel and tax columns also need purchase tax
            // enabled, and the same-tax-rate box also needs edit rights.
            bool blnCanAddEdit = false;

            try
            {
                blnCanAddEdit = CanAddEdit(intOpType);

                // Supplier Add
                if ((gVar.gUser.SupplierAdd == 1 || gVar.gUser.IsAdmin == 1) && blnCanAddEdit)
                {
                    imgAddSupplier.Visibility = Visibility.Visible;
                }
                else
                {
                    imgAddSupplier.Visibility = Visibility.Collapsed;
                }

                // Cost related
                spSubtotal.Visibility = Visibility.Collapsed;
                spTax.Visibility = Visibility.Collapsed;
                chkSameTaxRate.Visibility = Visibility.Collapsed;
                spTotalAmount.Visibility = Visibility.Collapsed;
                spDeposit.Visibility = Visibility.Collapsed;
                cboPaymentMode.Visibility = Visibility.Collapsed;

                grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_TAX].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_UNIT_PRICE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_AMOUNT].Visibility = Visibility.Collapsed;

                chkSameTaxRate.Visibility = Visibility.Collapsed;

                if (gVar.gUser.CanViewCost())
                {
                    spSubtotal.Visibility = Visibility.Visible;
                    spTotalAmount.Visibility = Visibility.Visible;
                    spDeposit.Visibility = Visibility.Visible;
                    // The deposit panel is visible at this point, so the payment-mode combo is
                    // shown or hidden according to the current deposit value.
                    UpdateDespositRate();

                    grd.Columns[INDEX_UNIT_PRICE].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_AMOUNT].Visibility = Visibility.Visible;

                    if (gVar.SysPara.EnabledPurchaseTax)
                    {
                        spTax.Visibility = Visibility.Visible;

                        if (blnCanAddEdit)
                        {
                            chkSameTaxRate.Visibility = Visibility.Visible;
                        }

                        grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Visible;
                        grd.Columns[INDEX_TAX].Visibility = Visibility.Visible;
                    }
                }

                // Header inputs are enabled only when the user may add or edit and the order is
                // not view-only.
                cboSupplier.IsEnabled = blnCanAddEdit;
                dateShip.IsEnabled = blnCanAddEdit;
                cboPurchaser.IsEnabled = blnCanAddEdit;
                dateVoucher.IsEnabled = blnCanAddEdit;
                txtDeposit.IsEnabled = blnCanAddEdit;
                cboPaymentMode.IsEnabled = blnCanAddEdit;
                txtDesc.IsEnabled = blnCanAddEdit;

                // PO custom fields
                txtCustomField1.IsEnabled = blnCanAddEdit;
                txtCustomField2.IsEnabled = blnCanAddEdit;
                txtCustomField3.IsEnabled = blnCanAddEdit;
                txtCustomField4.IsEnabled = blnCanAddEdit;
                txtCustomField5.IsEnabled = blnCanAddEdit;

                // Both save buttons start hidden. Save is shown for any editable mode;
                // Save-and-New is shown only for new orders.
                btnSaveAndNew.Visibility = Visibility.Collapsed;
                btnSave.Visibility = Visibility.Hidden;

                if (blnCanAddEdit)
                {
                    txtKeywords.Visibility = Visibility.Visible;
                    if (gVar.SysPara.EnabledBarcode)
                    {
                        // The search-box hint depends on whether barcode input is enabled. Both
                        // hints are language keys read through gFun.ReadTextFromLanguage.
                        MaterialDesignThemes.Wpf.HintAssist.SetHint(txtKeywords, gFun.ReadTextFromLanguage("10088"));
                    }
                    else
                    {
                        MaterialDesignThemes.Wpf.HintAssist.SetHint(txtKeywords, gFun.ReadTextFromLanguage("10863"));
                    }
                    btnSelectGoods.Visibility = Visibility.Visible;
                    btnSave.Visibility = Visibility.Visible;

                    if (intOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
                    {
                        btnSaveAndNew.Visibility = Visibility.Visible;
                    }

                    chkSynQTY.Visibility = Visibility.Visible;
                }
                else
                {
                    txtKeywords.Visibility = Visibility.Collapsed;
                    btnSelectGoods.Visibility = Visibility.Collapsed;
                    chkSynQTY.Visibility = Visibility.Collapsed;
                }

                // Print Permission
                if (gVar.gUser.PoPrint == 1 || gVar.gUser.IsAdmin == 1)
                {
                    btnPreview.Visibility = Visibility.Visible;
                    btnPrint.Visibility = Visibility.Visible;
                    btnExport.Visibility = Visibility.Visible;
                    btnPrinterSettings.Visibility = Visibility.Visible;
                }
                else
                {
                    btnPreview.Visibility = Visibility.Collapsed;
                    btnPrint.Visibility = Visibility.Collapsed;
                    btnExport.Visibility = Visibility.Collapsed;
                    btnPrinterSettings.Visibility = Visibility.Collapsed;
                }

                // Can Add
                if ((gVar.gUser.PoAdd == 1 || gVar.gUser.IsAdmin == 1) && intOpType != (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY)
                {
                    // The New button needs add rights and a mode other than view-only.
                    btnNew.Visibility = Visibility.Visible;
                }
                else
                {
                    btnNew.Visibility = Visibility.Collapsed;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// Permission()
        /// <summary>
        /// Load Supplier.
        /// </summary>
        /// <param name="blnShowWaitCursors">Flag: To show "WAIT" cursors or not.</param>
        async Task LoadSuppliers(bool blnShowWaitCursors, bool blnReloadData = false)
        {
            // sysFun.LoadCSToCollectionFromDB loads the CS collection, from the database when
            // blnReloadData is true. CopyCSFromGlobal then copies it into cboSupplier and
            // mcolSuppliers. gVar.NeedRefreshSupplier_PO is cleared only when both steps report
            // success, so a failed copy leaves the refresh pending.
            try
            {
                if (blnShowWaitCursors)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                }

                if (await sysFun.LoadCSToCollectionFromDB(false, blnReloadData))
                {
                    if (sysFun.CopyCSFromGlobal(cboSupplier, ref mcolSuppliers, false, false, false, true))
                    {
                        gVar.NeedRefreshSupplier_PO = false;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (blnShowWaitCursors)
                {
                    Mouse.OverrideCursor = null;
                }
            }
        }// LoadSuppliers()
        /// <summary>
        /// Set items for comboboxes, set Dates as today, set Payment term as default payment term, hide custom field.
        /// </summary>
        async Task InitCtrls()
        {
            // Puts the form back into a blank state for a new load. This covers payment terms,
            // custom fields, dates, length limits, all four row collections, the SN counter, the
            // grid binding, currency visibility and the tax-inclusive choice. LoadDataAsync calls
            // it first, so every mode starts from the same empty state.
            try
            {
                await sysFun.LoadPaymentTerms(cboPaymentTerms);
                sysFun.InitCustomFiled(101, txtCustomField1, txtCustomField2, txtCustomField3, txtCustomField4, txtCustomField5);

                dateVoucher.SelectedDate = DateTime.Now;

                GridClass.SetListViewVisible(lsvSearchGoods);

                txtDesc.MaxLength = 1000;
                mintSN = 0;
                txtDeposit.MaxLength = sysFun.GetMaxLengthAmount();

                // Clear goods selected
                mcolGoodsChose.Clear();
                mcolGoodsChoseMerge.Clear();
                mcolGoodsOriginal.Clear();
                mcolGoodsRemove.Clear();

                if (gVar.SysPara.EnabledBarcode)
                {
                    txtKeywords.Visibility = Visibility.Visible;
                }
                else
                {
                    txtKeywords.Visibility = Visibility.Hidden;
                }
                sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE, -1, INDEX_MODEL, INDEX_SPEC);

                await PaymentModeClass.cboLoadPaymentMode(cboPaymentMode, 101, "PAYMENT_MODE", false, false);
                cboPaymentMode.Visibility = Visibility.Collapsed;

                dateVoucher.SelectedDate = DateTime.Now;
                dateShip.SelectedDate = DateTime.Now;

                // Setting ItemsSource to null first forces the grid to rebind, even though the
                // same collection instance is assigned again.
                grd.ItemsSource = null;
                grd.ItemsSource = mcolGoodsChose;

                txtPrimary.Text = gVar.PrimaryCurrency.CurrencyCode;
                // Currency controls are shown or hidden for the mode and the current moCSCurreny.
                // HandleCurrency repeats this once a supplier is known.
                CurrencyClass.SetVisibleCurrency(mintOpType, 2, imgModifyExRate, spExRateAndEdit, spWholeExRate, cboSupplier, moCSCurreny);

                if (gVar.gUser.CanViewCost() == false)
                {
                    spCSCurrencyCode.Visibility = Visibility.Collapsed;
                }

                sysFun.InitcboIsTaxInclusive(cboIsTaxInclusive, 2);

                // mintIsTaxInclusive changes only when the combo is visible and has a selection;
                // otherwise it keeps its previous value. In edit mode LoadDocInfo later replaces
                // it with the stored value.
                if (cboIsTaxInclusive.Visibility == Visibility.Visible && cboIsTaxInclusive.SelectedValue != null)
                {
                    mintIsTaxInclusive = int.Parse(cboIsTaxInclusive.SelectedValue.ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// InitCtrls()
        /// <summary>
        /// Load From SO
        /// </summary>
        /// <param name="colPurchaseToSO">Purchase Info. To SO</param>
        void LoadDataFromSO(ObservableCollection<PurchaseToSOClass> colPurchaseToSO)
        {
            // Turns each sales-order line into a new grid row. Goods, unit and sales-order
            // references are copied, the quantity is rounded to the quantity decimals, and
            // before-tax, taxed and tax figures are derived from the purchase price. Every row is
            // flagged IsNewAdded, so SavePODetail inserts rather than updates it.
            try
            {
                // Clear existing data.
                mcolGoodsChose.Clear();
                mcolGoodsRemove.Clear();
                mcolGoodsOriginal.Clear();

                GoodsChoseClass goodsChose;

                for (int intI = 0; intI < colPurchaseToSO.Count; intI++)
                {
                    decimal decPriceBeforeTax;
                    decimal decPriceIncludingTax;

                    decimal decTotalPriceBeforeTax;
                    decimal decTotalPriceIncludingTax;
                    decimal decTax;

                    decimal decTaxRateTemp;

                    decimal decQty;
                    string strTempQty;

                    goodsChose = new GoodsChoseClass();

                    // Serial number
                    mintSN += 1;

                    goodsChose.MaxLengthQty = sysFun.GetMaxLengthQty();
                    goodsChose.MaxLengthPrice = sysFun.GetMaxLengthPrice();
                    goodsChose.MaxLengthAmount = sysFun.GetMaxLengthAmount();

                    goodsChose.DetailID = null;
                    goodsChose.SN = mintSN.ToString();
                    goodsChose.GoodsID = colPurchaseToSO[intI].GoodsID;
                    goodsChose.BrandName = colPurchaseToSO[intI].BrandName;
                    goodsChose.GoodsCode = colPurchaseToSO[intI].GoodsCode;
                    goodsChose.Barcode = colPurchaseToSO[intI].Barcode;
                    goodsChose.GoodsName = colPurchaseToSO[intI].GoodsName;
                    goodsChose.Model = colPurchaseToSO[intI].Model;
                    goodsChose.Spec = colPurchaseToSO[intI].Spec;
                    goodsChose.CurrencySymbol = moCSCurreny.CurrencySymbol;

                    if (gVar.SysPara.EnabledGoodsUDF)
                    {
                        goodsChose.UDF1 = colPurchaseToSO[intI].UDF1;
                        goodsChose.UDF2 = colPurchaseToSO[intI].UDF2;
                        goodsChose.UDF3 = colPurchaseToSO[intI].UDF3;
                        goodsChose.UDF4 = colPurchaseToSO[intI].UDF4;
                        goodsChose.UDF5 = colPurchaseToSO[intI].UDF5;
                    }

                    goodsChose.SmallUnitID = colPurchaseToSO[intI].SmallUnitID;
                    goodsChose.SmallUnitName = colPurchaseToSO[intI].SmallUnitName;

                    // Goods with a single unit use a conversion rate of 1, so their small-unit
                    // quantity equals the entered quantity.
                    if (colPurchaseToSO[intI].EnabledDoubleUnits == 0)
                    {
                        goodsChose.EnabledDoubleUnits = false;
                        goodsChose.BigUnitID = null;
                        goodsChose.BigUnitName = null;
                        goodsChose.UnitConversionRate = 1;
                    }
                    else
                    {
                        goodsChose.EnabledDoubleUnits = true;
                        goodsChose.BigUnitID = colPurchaseToSO[intI].BigUnitID;
                        goodsChose.BigUnitName = colPurchaseToSO[intI].BigUnitName;
                        goodsChose.UnitConversionRate = gFun.MyRound(colPurchaseToSO[intI].ConversionRate, gVar.SysPara.ConversationRateDP);
                    }

                    goodsChose.UnitID = colPurchaseToSO[intI].UnitID;
                    // The line's unit decides whether the row starts in the small unit or the big
                    // unit.
                    if (goodsChose.UnitID.Equals(goodsChose.SmallUnitID))
                    {
                        goodsChose.UnitName = goodsChose.SmallUnitName;
                        goodsChose.UsingSmallUnit = true;
                    }
                    else
                    {
                        goodsChose.UnitName = goodsChose.BigUnitName;
                        goodsChose.UsingSmallUnit = false;
                    }
                    // ThisTimePurchaseQTY is text. It is parsed and rounded to gVar.SysPara.QtyDP
                    // decimals. A value that is not a number throws, and the conversion stops in
                    // the catch, keeping only the rows added so far.
                    decQty = gFun.MyRound(decimal.Parse(colPurchaseToSO[intI].ThisTimePurchaseQTY), gVar.SysPara.QtyDP);

                    strTempQty = decQty.ToString();
                    goodsChose.QTY = strTempQty;
                    goodsChose.OrderQTY = gFun.Thousands(colPurchaseToSO[intI].OrderQty, gVar.SysPara.QtyDP);
                    goodsChose.Remark = colPurchaseToSO[intI].Remark;
                    goodsChose.IsEnabled = (mintOpType != (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY);
                    goodsChose.IsEnabledPrice = goodsChose.IsEnabled;
                    goodsChose.IsNewAdded = true;

                    // Handle tax
                    if (gVar.SysPara.EnabledPurchaseTax)
                    {
                        // Last item?
                        if (mcolGoodsChose.Count > 0)
                        {
                            // Each row after the first copies the tax rate of the row before it,
                            // so all converted rows share the first row's rate.
                            goodsChose.TaxRate = mcolGoodsChose[mcolGoodsChose.Count - 1].TaxRate;
                        }
                        else
                        {
                            // The first row takes the rate last saved for this supplier, which
                            // Save writes. Failing that it takes the system purchase tax rate, and
                            // failing that 0.
                            if (mstrSupplierID != null)
                            {
                                goodsChose.TaxRate = sysFun.ReadIniByIDAndUser("TAX_RATE_PURCHASE", mstrSupplierID);
                            }

                            if (goodsChose.TaxRate == null || goodsChose.TaxRate.Length <= 0)
                            {
                                goodsChose.TaxRate = gVar.SysPara.PurchaseTaxRate;
                            }
                        }

                        if (goodsChose.TaxRate == null || goodsChose.TaxRate.Length <= 0)
                        {
                            goodsChose.TaxRate = "0";
                        }

                        decTaxRateTemp = gFun.MyRound(decimal.Parse(goodsChose.TaxRate), gVar.SysPara.TaxRateDP);

                        // Tax-inclusive example: price 110, quantity 2, rate 10. The taxed total
                        // is 220, tax is 220 / 1.1 × 0.1 = 20, the before-tax price is 100 and the
                        // before-tax total is 200.
                        if (mintIsTaxInclusive == 1)
                        {
                            decPriceIncludingTax = colPurchaseToSO[intI].PurchasePrice;
                            decTotalPriceIncludingTax = decPriceIncludingTax * decQty;

                            decTax = decTotalPriceIncludingTax / (1 + decTaxRateTemp / 100) * (decTaxRateTemp / 100);

                            decPriceBeforeTax = decPriceIncludingTax / (1 + decTaxRateTemp / 100);
                            decTotalPriceBeforeTax = decPriceBeforeTax * decQty;
                        }
                        else // Price setting excludes tax.
                        {
                            // Tax-exclusive example: price 100, quantity 2, rate 10. The
                            // before-tax total is 200, tax is 20, the taxed price is 110 and the
                            // taxed total is 220.
                            decPriceBeforeTax = colPurchaseToSO[intI].PurchasePrice;
                            decTotalPriceBeforeTax = decPriceBeforeTax * decQty;

                            decTax = decTotalPriceBeforeTax * (decTaxRateTemp / 100);

                            decPriceIncludingTax = decPriceBeforeTax * (1 + decTaxRateTemp / 100);
                            decTotalPriceIncludingTax = decPriceIncludingTax * decQty;
                        }

                        // Figures are stored in the row as text formatted by gFun.Thousands, at
                        // the price or amount decimals.
                        goodsChose.UnitPrice = gFun.Thousands(decPriceBeforeTax, gVar.SysPara.PriceDP);
                        goodsChose.Amount = gFun.Thousands(decTotalPriceBeforeTax, gVar.SysPara.AmountDP);
                        goodsChose.TaxedPrice = gFun.Thousands(decPriceIncludingTax, gVar.SysPara.PriceDP);
                        goodsChose.TaxedDiscPrice = goodsChose.TaxedPrice;
                        goodsChose.TaxedAmount = gFun.Thousands(decTotalPriceIncludingTax, gVar.SysPara.AmountDP);
                        goodsChose.Tax = gFun.Thousands(decTax, gVar.SysPara.AmountDP);
                    }
                    else
                    {
                        // Without purchase tax, the taxed figures equal the plain ones, and both
                        // the rate and the tax are 0.
                        decTaxRateTemp = 0;
                        decTax = 0;

                        decPriceBeforeTax = colPurchaseToSO[intI].PurchasePrice;
                        decPriceIncludingTax = decPriceBeforeTax;

                        goodsChose.UnitPrice = gFun.Thousands(decPriceBeforeTax, gVar.SysPara.PriceDP);
                        goodsChose.Amount = gFun.Thousands(decPriceBeforeTax * decQty, gVar.SysPara.AmountDP);

                        goodsChose.TaxRate = "0";
                        goodsChose.TaxedPrice = goodsChose.UnitPrice;
                        goodsChose.TaxedAmount = goodsChose.Amount;
                        goodsChose.Tax = "0";
                    }

                    // Editable rows get an editable tax rate. The unit-switch icon is shown only
                    // for editable rows with two units.
                    if (goodsChose.IsEnabled)
                    {
                        goodsChose.IsEnabledTaxRate = true;
                    }
                    else
                    {
                        goodsChose.IsEnabledTaxRate = false;
                    }

                    if (goodsChose.EnabledDoubleUnits == true && goodsChose.IsEnabled)
                    {
                        goodsChose.IsVisibleForSwitchUnitIcon = true;
                    }
                    else
                    {
                        goodsChose.IsVisibleForSwitchUnitIcon = false;
                    }

                    // The warehouse comes from WarehouseUtil.GetDefaultWarehouseID, which receives
                    // the rows added so far.
                    goodsChose.WarehouseID = WarehouseUtil.GetDefaultWarehouseID((int)MsgId.PurchaseOrder, mcolGoodsChose).ToString();

                    // The sales-order number, ship date and sales-order detail id are kept so
                    // SavePODetail can store the link back to the sales-order line.
                    goodsChose.SONo = colPurchaseToSO[intI].SONo;
                    goodsChose.ShipDate = colPurchaseToSO[intI].ShipDate;
                    goodsChose.RowIDOfSODetail = colPurchaseToSO[intI].RowIDOfSODetail;

                    // Add to collection
                    mcolGoodsChose.Add(goodsChose);
                }
                // Once all rows exist, the displayed prices and amounts are refreshed from the
                // stored figures for the tax mode, rows are renumbered, and the print snapshot is
                // taken.
                DispalyedPriceClass.UpdateAllDisplayedDataFromRealData(mcolGoodsChose, mintIsTaxInclusive, 2);
                sysFun.UpdateAllRowNo(mcolGoodsChose);
                mcolGoodsOriginal = sysFun.CopymcolGoodsChose(mcolGoodsChose);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// LoadDataFromSO()
        /// <summary>
        /// Load info. for Doc. from Database.
        /// </summary>
        /// <param name="strPOID">Doc. ID.</param>
        async Task LoadDocInfo(string strPOID)
        {
            string sql;
            string strSupplierID = null, strBuyerID = null;

            try
            {
                // The header query reads every po column plus ex_rate under a second name. With
                // multi-currency purchases on, it also joins the currency table for the currency
                // and the formatted time of its rate update, which
                // CurrencyClass.SetCurrencyOfDocByDr reads.
                sql = "select po.*,po.ex_rate as ex_rate_new ";

                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    sql += ",currency.*,DATE_FORMAT(updated_date_ex_rate, '%Y-%m-%d %H:%i:%s') as date_new ";
                }

                sql += " from po ";

                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    sql += " left join currency on currency.row_id=po.currency_id ";
                }
                sql += " where po.poid=" + strPOID;

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            // Only the first row is read. If the id matches nothing, the controls
                            // keep their reset values and the supplier and purchaser selections
                            // below receive null.
                            if (await dr.ReadAsync())
                            {
                                // Set global variable ***** Start *****
                                mintIsTaxInclusive = int.Parse(dr["is_tax_inclusive"].ToString());
                                // Set global variable *****   End *****

                                txtVoucherNo.Text = dr["voucher_no"].ToString();

                                strSupplierID = dr["supplier_id"].ToString();

                                strBuyerID = dr["buyer_id"].ToString();

                                dateVoucher.SelectedDate = Convert.ToDateTime(dr["voucher_date"]);
                                dateShip.SelectedDate = Convert.ToDateTime(dr["ship_date"]);
                                txtDesc.Text = dr["description"].ToString();
                                cboPaymentTerms.SelectedValue = dr["payment_terms_id"].ToString();
                                if (int.Parse(dr["is_from_so"].ToString()) == 0)
                                {
                                    mblnIsFromSO = false;
                                }
                                else
                                {
                                    mblnIsFromSO = true;
                                }

                                // Custom fields
                                if (gVar.SysPara.EnabledPoCustomFileds)
                                {
                                    txtCustomField1.Text = dr["custom_field1"].ToString();
                                    txtCustomField2.Text = dr["custom_field2"].ToString();
                                    txtCustomField3.Text = dr["custom_field3"].ToString();
                                    txtCustomField4.Text = dr["custom_field4"].ToString();
                                    txtCustomField5.Text = dr["custom_field5"].ToString();
                                }
                                CurrencyClass.SetCurrencyOfDocByDr(101, dr, moCSCurreny);
                            }

                        }// using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                    } // using (MySqlCommand cmd = new MySqlCommand(sql, conn)) 
                }// using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())

                // Selections are applied after the reader and connection have been disposed.
                // CheckIfNeedReloadSupplier reloads the supplier list when the stored supplier is
                // missing from it. Setting cboIsTaxInclusive raises its SelectionChanged, which
                // returns early because mblnIsFirstTimeLoading is still true, so the stored row
                // figures are not recalculated.
                cboSupplier.SelectedValue = strSupplierID;
                await CheckIfNeedReloadSupplier(strSupplierID);
                cboPurchaser.SelectedValue = strBuyerID;
                cboIsTaxInclusive.SelectedValue = mintIsTaxInclusive;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// LoadDocInfo()
        /// <summary>
        /// Load Doc. Amount info. from Database.
        /// </summary>
        /// <param name="strPOID">Doc. ID.</param>
        async Task LoadAmount(string strPOID)
        {
            string sql;

            try
            {
                // Footer totals and the deposit are shown exactly as stored on the header,
                // formatted with group separators at the quantity or amount decimals, instead of
                // being summed from the rows.
                sql = "select total_qty,subtotal,tax,total_amount,deposit,settlement_account_id from po "
                    + " where poid=" + strPOID;

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                txtTotalQty.Text = gFun.Thousands(decimal.Parse(dr["total_qty"].ToString()), gVar.SysPara.QtyDP);
                                txtSubtotal.Text = gFun.Thousands(decimal.Parse(dr["subtotal"].ToString()), gVar.SysPara.AmountDP);
                                txtTax.Text = gFun.Thousands(decimal.Parse(dr["tax"].ToString()), gVar.SysPara.AmountDP);
                                txtTotalAmount.Text = gFun.Thousands(decimal.Parse(dr["total_amount"].ToString()), gVar.SysPara.AmountDP);
                                txtDeposit.Text = gFun.Thousands(decimal.Parse(dr["deposit"].ToString()), gVar.SysPara.AmountDP);
                                cboPaymentMode.SelectedValue = dr["settlement_account_id"].ToString();
                            }
                        }// using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                    } // using (MySqlCommand cmd = new MySqlCommand(sql, conn)) 
                }// using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// LoadAmount()
        /// <summary>
        /// Get total selected goods.
        /// </summary>
        public int GetTotalSelectedGoods()
        {
            // Counts rows through sysFun.GetTotalRows, the same counter that fills txtTotalRows.
            return sysFun.GetTotalRows(mcolGoodsChose);
        }
        /// <summary>
        /// Check if the ex.rate typed by user is valid or not.
        /// </summary>
        bool IsValidExRate()
        {
            // The rate is checked only when multi-currency purchases are enabled; otherwise the
            // result is true. An empty rate shows a message and opens the rate dialog, and a rate
            // of 0 shows a message. Text that is not a number makes decimal.Parse throw; the catch
            // reports it and false is returned.
            bool blnValid = false;

            try
            {
                if (gVar.SysPara.EnableMCurrencyPurchase)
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
                blnValid = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnValid;
        }// IsValidExRate()
        /// <summary>
        /// Add a specific goods on DataGrid.
        /// </summary>
        /// <param name="strGoodsID">Goods ID.</param>
        /// <param name="decQtyToAdd">Qty. to be added.</param>
        /// <param name="blnSpecifyUnit">Flag: does the QtyToAdd specify Unit or not.</param>
        /// <param name="intIsUsingSU">Flag: Using Small Unit or not.</param>
        /// <param name="blnIsFromPopup">Flag: Is from Popup search goods or not.</param>
        /// <param name="blnShowMsgIfExist">Flag: Show message if Item is existed or not (Not Allow Same Item on List only).</param>
        public async Task<bool> AddToCart(string strGoodsID, decimal decQtyToAdd = 1, bool blnSpecifyUnit = false, int intIsUsingSU = 1, bool blnIsFromPopup = false, int intSNPopup = -1,
            bool blnShowMsgIfExist = true, GS1Class oGS1 = null)
        {
            // Looks for a row that already holds strGoodsID. If duplicates are allowed, the user
            // may be asked, and on acceptance the code falls through to add another row. If
            // duplicates are not allowed, popup picks are refused and other adds raise the
            // existing quantity. New rows come from sysFun.AddItemToListFromDB, which also returns
            // the next SN.
            bool success = false;
            int intIndex = -1;

            try
            {
                for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                {

                    if (mcolGoodsChose[intI].GoodsID != null && mcolGoodsChose[intI].GoodsID.Equals(strGoodsID))
                    {
                        if (gVar.SysPara.AllowSameItemOnList)
                        {
                            // A No answer cancels the add. Yes, or skipping the question, leaves
                            // the loop and adds a separate row for the same goods.
                            if (blnShowMsgIfExist == false || MessageBox.Show(gFun.ReadTextFromLanguage("30212") + "\n"
                                + gFun.ReadTextFromLanguage("30213") + mcolGoodsChose[intI].GoodsCode + "\n" + gFun.ReadTextFromLanguage("10072")
                                + mcolGoodsChose[intI].GoodsName, gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) != MessageBoxResult.No)
                            {
                                break;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            if (blnIsFromPopup)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("11628"));
                                return false;
                            }
                            else
                            {
                                // The existing quantity grows by decQtyToAdd; for example, a row
                                // showing 3 that is scanned again becomes 4. The absolute value is
                                // taken first, so -3 also becomes 4.
                                // DispalyedPriceClass.HandleQtyChange then recalculates that row's
                                // figures.
                                if (mcolGoodsChose[intI].QTY != null && mcolGoodsChose[intI].QTY.Length > 0
                                    && gFun.IsDecimal(mcolGoodsChose[intI].QTY))
                                {
                                    decimal decQtyOld;

                                    decQtyOld = Math.Abs(decimal.Parse(mcolGoodsChose[intI].QTY));
                                    decQtyOld += decQtyToAdd;

                                    mcolGoodsChose[intI].QTY = decQtyOld.ToString();
                                    DispalyedPriceClass.HandleQtyChange(decQtyOld, mcolGoodsChose[intI].SN, ref mcolGoodsChose, false, mintIsTaxInclusive, 2);
                                }
                            }
                        }

                        // Reached when the goods was already listed and duplicates are not
                        // allowed. The totals reflect the raised quantity, or are unchanged when
                        // the old quantity was not a number.
                        UpdateTotal(true);
                        return true;
                    }
                }

                // Add new
                if (blnIsFromPopup && mintSNPopup >= 0)
                {
                    // For a pick from the search popup, the index of the row whose SN is
                    // mintSNPopup is passed on; otherwise the index stays -1.
                    intIndex = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, mintSNPopup.ToString());
                }

                var tupleAdd = await sysFun.AddItemToListFromDB((int)MsgId.PurchaseOrder, mcolGoodsChose, strGoodsID, mintSN, moCS, moCSCurreny, grd, null, false, false, blnIsFromPopup,
                    intIndex, decQtyToAdd, blnSpecifyUnit, intIsUsingSU, oGS1, mintIsTaxInclusive);

                success = tupleAdd.success;
                mintSN = tupleAdd.intMintSN;

                // Every add is followed by totals with per-row checks, renumbering and the refresh
                // flag for SelectGoods. Reaching this point makes the method return true.
                UpdateTotal(true);
                sysFun.UpdateAllRowNo(mcolGoodsChose);
                mblnNeedToRefreshTotalQTY = true;
                success = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return success;
        }// AddToCart()
        /// <summary>
        /// Handle save and new.
        /// </summary>
        async void btnSaveAndNew_Click(object sender, RoutedEventArgs e)
        {
            // Shows the success message and resets the cursor. For a new order, the form is
            // cleared afterwards.
            await Save(true, true, true, false);
        }// btnSaveAndNew_Click()
        /// <summary>
        /// Reset.
        /// </summary>
        void ClearData()
        {
            try
            {
                // Resets the supplier, rows, footer and description, and restarts SNs at 0. Dates,
                // purchaser, currency and custom fields are kept, and mstrPOID, mintOpType and the
                // row snapshot are not touched.
                cboSupplier.SelectedIndex = -1;
                mcolGoodsChose.Clear();
                txtTotalRows.Text = "0";
                txtTotalQty.Text = "0";
                txtSubtotal.Text = "0";
                txtTax.Text = "0";
                txtTotalAmount.Text = "0";
                txtDeposit.Text = "0";

                txtDesc.Text = "";

                mintSN = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// ClearData()
        /// <summary>
        /// Update total info.
        /// </summary>
        /// <param name="blnNeedUpdateAmount">Flag: Need update individual amount or not.</param>
        void UpdateTotal(bool blnNeedUpdateAmount = false)
        {
            // Sums only rows that have a goods id. In tax-inclusive mode it adds taxed amounts and
            // derives the subtotal by subtracting the total tax; otherwise it adds before-tax
            // amounts and puts the tax on top. Inclusive example: taxed amounts 220 and 110 with
            // taxes 20 and 10 give a total of 330, tax 30 and subtotal 300.
            int intI;
            decimal decTotalQty = 0;
            decimal decTotalGoodsAmountBeforTax = 0;

            decimal decTotalGoodsAmountAfterTax = 0;

            decimal decTotalTax = 0;

            try
            {
                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        // Qty
                        if (mcolGoodsChose[intI].QTY != null && mcolGoodsChose[intI].QTY.Length > 0
                            && gFun.IsDecimal(mcolGoodsChose[intI].QTY))
                        {
                            // Quantities are added as entered whatever their unit, so 2 boxes plus
                            // 3 pieces count as 5.
                            decTotalQty += decimal.Parse(mcolGoodsChose[intI].QTY);
                        }

                        // With blnNeedUpdateAmount, DispalyedPriceClass first checks the row's
                        // displayed amount, amount and taxed amount before it is summed. This is
                        // skipped during the first load so loaded figures stay as stored.
                        if (mblnIsFirstTimeLoading == false && blnNeedUpdateAmount)
                        {
                            DispalyedPriceClass.CheckDisplayedAmountIsCorrect(mcolGoodsChose, intI, 2, mintIsTaxInclusive);
                            DispalyedPriceClass.CheckAmountIsCorrect(mcolGoodsChose, intI, 2, mintIsTaxInclusive);
                            DispalyedPriceClass.CheckTaxedAmountIsCorrect(mcolGoodsChose, intI, 2, mintIsTaxInclusive);
                        }

                        // Subtotal
                        if (mintIsTaxInclusive == 1)
                        {
                            // Amounts are parsed without an IsDecimal check. Text that is not a
                            // number throws, the catch shows the message, and the footer keeps its
                            // previous values.
                            if (mcolGoodsChose[intI].TaxedAmount != null && mcolGoodsChose[intI].TaxedAmount.Length > 0)
                            {
                                decTotalGoodsAmountAfterTax += decimal.Parse(mcolGoodsChose[intI].TaxedAmount);
                            }
                        }
                        else
                        {
                            if (mcolGoodsChose[intI].Amount != null && mcolGoodsChose[intI].Amount.Length > 0)
                            {
                                decTotalGoodsAmountBeforTax += decimal.Parse(mcolGoodsChose[intI].Amount);
                            }
                        }

                        // Total tax
                        if (gVar.SysPara.EnabledPurchaseTax)
                        {
                            // Tax is counted only when purchase tax is enabled, so with it off the
                            // subtotal equals the total.
                            if (mcolGoodsChose[intI].Tax != null && mcolGoodsChose[intI].Tax.Length > 0
                                && gFun.IsDecimal(mcolGoodsChose[intI].Tax))
                            {
                                decTotalTax += decimal.Parse(mcolGoodsChose[intI].Tax);
                            }
                        }
                    }
                }

                // The footer is written only after the loop ends, so a throw partway through
                // leaves every footer box as it was.
                txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
                txtTotalQty.Text = gFun.Thousands(decTotalQty, gVar.SysPara.QtyDP);

                if (mintIsTaxInclusive == 1)
                {
                    decTotalGoodsAmountBeforTax = decTotalGoodsAmountAfterTax - decTotalTax;
                }
                else
                {
                    decTotalGoodsAmountAfterTax = decTotalGoodsAmountBeforTax + decTotalTax;
                }

                txtTax.Text = gFun.Thousands(decTotalTax, gVar.SysPara.AmountDP);

                txtSubtotal.Text = gFun.Thousands(decTotalGoodsAmountBeforTax, gVar.SysPara.AmountDP);
                txtTotalAmount.Text = gFun.Thousands(decTotalGoodsAmountAfterTax, gVar.SysPara.AmountDP);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// UpdateTotal()
        /// <summary>
        /// Check if settings of the doc (CS, Ex.Rate) is valid or not.
        /// </summary>
        bool IsValidCSAndExRate()
        {
            try
            {
                // The supplier is checked first and the combo is focused when it is missing; the
                // exchange rate is checked next through IsValidExRate.
                if (cboSupplier.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30039"));
                    cboSupplier.Focus();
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
        }// IsValidCSAndExRate()
        /// <summary>
        /// For select goods.
        /// </summary>
        /// <param name="strKeywords">Keywords of searching criteria.</param>
        async void SelectGoods(string strKeywords = null)
        {
            // Needs a valid supplier and exchange rate. The last row's warehouse and the current
            // row count go to SelectGoodsWindow, which also receives this control. If AddToCart
            // ran while the modal dialog was open, totals are recomputed once after it closes.
            string strWarehouseIDLast = null;

            try
            {
                if (IsValidCSAndExRate() == false)
                {
                    return;
                }

                if (mcolGoodsChose.Count > 0)
                {
                    strWarehouseIDLast = mcolGoodsChose[mcolGoodsChose.Count - 1].WarehouseID;
                }

                int intTotalGoodsSelected = 0;
                if (txtTotalRows.Text.Length > 0)
                {
                    // The row count is read from the footer text, which UpdateTotal and the row
                    // helpers keep in line with the grid.
                    intTotalGoodsSelected = int.Parse(txtTotalRows.Text);
                }

                SelectGoodsWindow oWindow = new SelectGoodsWindow();
                oWindow.Owner = (MainWindow)Window.GetWindow(this);
                await oWindow.InitAsync(this, (int)MsgId.PurchaseOrder, intTotalGoodsSelected, strKeywords, strWarehouseIDLast);
                oWindow.ShowDialog();

                if (mblnNeedToRefreshTotalQTY)
                {
                    UpdateTotal(true);
                    mblnNeedToRefreshTotalQTY = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// SelectGoods()
        /// <summary>
        /// Choose goods and add to DataGrid.
        /// </summary>
        void btnSelectGoods_Click(object sender, RoutedEventArgs e)
        {
            // The keyword box text becomes the dialog's first search.
            SelectGoods(txtKeywords.Text.Trim());
        }// btnSelectGoods_Click()
        /// <summary>
        /// Handle cboSupplier_SelectionChanged.
        /// </summary>
        async void HandlecboSupplierSelectionChange(bool blnNeedUpdatePriceWhenChangeCS)
        {
            // Applies the selected supplier. It is recorded as both current and baseline, its
            // payment terms are selected and its currency is set. If the grid is empty, one empty
            // row is added. If asked, and the rate is known, purchase prices are reread for all
            // rows.
            try
            {
                if (cboSupplier.SelectedValue == null)
                {
                    return;
                }
                mstrSupplierID = cboSupplier.SelectedValue.ToString();
                mstrOldSupplierID = mstrSupplierID;

                moCS = (CSClass)(cboSupplier.SelectedItem);
                cboPaymentTerms.SelectedValue = moCS.payment_terms_id;

                // Currency
                HandleCurrency(mstrSupplierID, true);

                // When no item on list, add an empty item
                if (mcolGoodsChose.Count == 0)
                {
                    sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, 2, txtTotalRows, 1, false);
                }

                // Update price automatically according to cost price or specific price
                if (blnNeedUpdatePriceWhenChangeCS && mcolGoodsChose.Count > 0 && CanAddEdit(mintOpType)
                    && moCSCurreny.ExRate != 0)
                {
                    await PurchaseClass.ReadAllPurchasePriceFromDB(mcolGoodsChose, moCS, moCSCurreny, mintIsTaxInclusive);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// HandlecboSupplierSelectionChange()
        /// <summary>
        /// Handle cboSupplier_SelectionChanged.
        /// </summary>
        void cboSupplier_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            bool blnNeedUpdatePriceWhenChangeCS = false;

            try
            {
                // Changes made while the combo lacks focus are ignored, so selections made by code
                // during load or reload neither prompt nor reprice.
                if (mblnFocusCS == false)
                {
                    return;
                }

                // The repricing question is asked only when a previous supplier existed, the new
                // one differs, the order is editable, and the grid holds more than the single
                // empty row.
                if (mstrOldSupplierID != null && mstrOldSupplierID.Equals(cboSupplier.SelectedValue) == false
                    && mcolGoodsChose.Count > 0
                    && CanAddEdit(mintOpType))
                {
                    if (mcolGoodsChose.Count == 1 && mcolGoodsChose[mcolGoodsChose.Count - 1].GoodsID == null)
                    {
                        // The DataGrid is empty, no need to ask.
                    }
                    else
                    {
                        // Prompt to update the price based on the cost or specific price
                        if (MessageBox.Show(gFun.ReadTextFromLanguage("11387"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            blnNeedUpdatePriceWhenChangeCS = true;
                        }
                    }
                }

                // A cleared selection resets the supplier id, object and currency to empty values,
                // with currency id -1. The lone empty row is dropped so the grid shows nothing.
                if (cboSupplier.SelectedValue == null)
                {
                    mstrSupplierID = null;
                    mstrOldSupplierID = mstrSupplierID;
                    moCS = null;
                    moCSCurreny.CurrencyID = -1;
                    moCSCurreny.CurrencyCode = "";
                    moCSCurreny.CurrencySymbol = "";

                    if (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null)
                    {
                        // Remove the empty item
                        mcolGoodsChose.Clear();
                    }
                    return;
                }

                HandlecboSupplierSelectionChange(blnNeedUpdatePriceWhenChangeCS);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// cboSupplier_SelectionChanged()
        /// <summary>
        /// Handle currency and related ctrls.
        /// </summary>
        /// <param name="strSupplierID">CS ID.</param>
        /// <param name="blnLoadDefaultCSCurrency">BLN: Load Default CS.</param>
        async void HandleCurrency(string strSupplierID, bool blnLoadDefaultCSCurrency)
        {
            // Sets moCSCurreny, the rate box, currency visibility and every currency symbol. With
            // multi-currency purchases off, the primary currency at rate 1 is always used.
            try
            {
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    // Load Currency Info
                    if (blnLoadDefaultCSCurrency)
                    {
                        // With blnLoadDefaultCSCurrency, the currency is taken from the supplier
                        // item selected in cboSupplier.
                        CurrencyClass.GetCSCurrencyFromComboBox(2, cboSupplier, ref moCSCurreny);
                    }

                    // -1 means no currency is known yet, so it is loaded from the database for the
                    // supplier. A null result stops here with a message and leaves labels and rows
                    // untouched.
                    if (moCSCurreny.CurrencyID == -1)
                    {
                        var oLoadedCurrency = await CurrencyClass.LoadCurrencyOfCustomer(strSupplierID);
                        if (oLoadedCurrency == null)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11685"));
                            return; // Something error!
                        }
                        moCSCurreny = oLoadedCurrency;
                    }

                    // The rate box shows 1 for the primary currency, stays empty for an unknown
                    // rate of 0, and otherwise shows the rate.
                    if (moCSCurreny.CurrencyID == gVar.PrimaryCurrency.CurrencyID)
                    {
                        txtExRate.Text = "1";
                    }
                    else if (moCSCurreny.ExRate == 0)
                    {
                        txtExRate.Text = null;
                    }
                    else
                    {
                        txtExRate.Text = moCSCurreny.ExRate.ToString();
                    }
                }
                else
                {
                    // Without multi-currency purchases, every order is in the primary currency at
                    // rate 1.
                    moCSCurreny.CurrencyID = gVar.PrimaryCurrency.CurrencyID;
                    moCSCurreny.CurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                    moCSCurreny.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    moCSCurreny.CurrencyName = gVar.PrimaryCurrency.CurrencyName;
                    moCSCurreny.FormatID = gVar.PrimaryCurrency.FormatID;
                    moCSCurreny.ExRate = 1;

                    txtCSCurrencyCode1.Text = moCSCurreny.CurrencyCode;
                }

                txtCSCurrencyCode1.Text = moCSCurreny.CurrencyCode;
                txtCSCurrencyCode2.Text = txtCSCurrencyCode1.Text;

                CurrencyClass.SetVisibleCurrency(mintOpType, 2, imgModifyExRate, spExRateAndEdit, spWholeExRate, cboSupplier, moCSCurreny);

                if (gVar.gUser.CanViewCost() == false)
                {
                    spCSCurrencyCode.Visibility = Visibility.Collapsed;
                }

                txtSymbolSubtotal.Text = moCSCurreny.CurrencySymbol;
                txtSymbolTax.Text = moCSCurreny.CurrencySymbol;

                txtCodeAndSymbolTotalAmount.Text = moCSCurreny.CurrencySymbol;

                txtSymbolDeposit.Text = moCSCurreny.CurrencySymbol;

                // Every row displays the currency symbol, so rows already on the grid are updated
                // as well.
                for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    mcolGoodsChose[intI].CurrencySymbol = moCSCurreny.CurrencySymbol;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// HandleCurrency()
        /// <summary>
        /// UpdateShippedQty.
        /// </summary>
        void UpdateShippedQty(string strSN, decimal decNewQTY)
        {
            // Sets the unshipped quantity to the new quantity minus the shipped quantity; for
            // example, 10 with 4 shipped gives 6. With chkSynQTY checked, every other enabled
            // goods row also receives the new quantity. Otherwise only the row whose SN matches
            // strSN is updated. An empty shipped value is set to 0 first.
            try
            {
                for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        if (chkSynQTY.IsChecked == true)
                        {
                            if (mcolGoodsChose[intI].IsEnabled)
                            {
                                if (mcolGoodsChose[intI].SN.Equals(strSN) == false)
                                {
                                    mcolGoodsChose[intI].QTY = gFun.Thousands(decNewQTY, gVar.SysPara.QtyDP);
                                }

                                if (mcolGoodsChose[intI].ShippedQTY == null || mcolGoodsChose[intI].ShippedQTY.Length <= 0)
                                {
                                    mcolGoodsChose[intI].ShippedQTY = "0";
                                }

                                mcolGoodsChose[intI].UnShippedQTY = gFun.Thousands(decNewQTY - decimal.Parse(mcolGoodsChose[intI].ShippedQTY), gVar.SysPara.QtyDP);
                            }
                        }
                        else
                        {
                            if (mcolGoodsChose[intI].SN.Equals(strSN))
                            {
                                if (mcolGoodsChose[intI].ShippedQTY == null || mcolGoodsChose[intI].ShippedQTY.Length <= 0)
                                {
                                    mcolGoodsChose[intI].ShippedQTY = "0";
                                }

                                mcolGoodsChose[intI].UnShippedQTY = gFun.Thousands(decNewQTY - decimal.Parse(mcolGoodsChose[intI].ShippedQTY), gVar.SysPara.QtyDP);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// UpdateShippedQty()
        /// <summary>
        /// txtQty_TextChanged
        /// </summary>
        void txtQty_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs only for typing in a focused quantity box. The synced update writes QTY into
            // other rows, which can raise TextChanged on their boxes while the focus flag is still
            // true, so mblnIsChangingQty drops those nested calls. Empty text, or text that is not
            // yet a number, is ignored until it parses.
            try
            {
                if (mblnFocusQty == false)
                {
                    return;
                }

                if (mblnIsChangingQty)
                {
                    return;
                }

                TextBox tb = sender as TextBox;
                string strQty = tb.Text.Trim().ToString();

                if (strQty.Length <= 0)
                {
                    return;
                }

                if (gFun.IsDecimal(strQty) == false)
                {
                    return;
                }

                mblnIsChangingQty = true;

                string strSN;
                decimal decNewQTY;

                // The box Tag holds the row SN. The quantity is rounded to the configured quantity
                // decimals before use.
                strSN = tb.Tag.ToString();
                decNewQTY = gFun.MyRound(decimal.Parse(strQty), gVar.SysPara.QtyDP);
                UpdateShippedQty(strSN, decNewQTY);

                // DispalyedPriceClass recalculates the row from the new quantity, and also the
                // other rows when sync is on. Totals follow, with per-row checks.
                DispalyedPriceClass.txtQty_TextChanged(sender, ref mcolGoodsChose, chkSynQTY.IsChecked == true, false, mintIsTaxInclusive, 2);

                UpdateTotal(true);

                mblnIsChangingQty = false;
            }
            catch (Exception ex)
            {
                // The guard is released on failure too, so later edits are not ignored.
                mblnIsChangingQty = false;
                MessageBox.Show(ex.Message);
            }
        }// txtQty_TextChanged()
        /// <summary>
        /// Switch unit. (Small unit/ big unit)
        /// </summary>
        async void imgSwitchUnit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Toggles the clicked row between its small and big unit. That row's purchase price is
            // then reread for the new unit and totals are refreshed. The quantity number is kept,
            // so 3 pieces become 3 boxes rather than being converted.
            int intI = 0;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                string strSN = (sender as Image).Tag.ToString();
                string strUnitID;
                string strSmallUnitID, strSmallUnitName;
                string strBigUnitID, strBigUnitName;

                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null && mcolGoodsChose[intI].SN.Equals(strSN))
                    {
                        strUnitID = mcolGoodsChose[intI].UnitID;

                        strSmallUnitID = mcolGoodsChose[intI].SmallUnitID;
                        strSmallUnitName = mcolGoodsChose[intI].SmallUnitName;

                        strBigUnitID = mcolGoodsChose[intI].BigUnitID;
                        strBigUnitName = mcolGoodsChose[intI].BigUnitName;

                        if (strUnitID.Equals(strSmallUnitID))
                        {
                            mcolGoodsChose[intI].UnitID = strBigUnitID;
                            mcolGoodsChose[intI].UnitName = strBigUnitName;
                            mcolGoodsChose[intI].UsingSmallUnit = false;
                        }
                        else
                        {
                            mcolGoodsChose[intI].UnitID = strSmallUnitID;
                            mcolGoodsChose[intI].UnitName = strSmallUnitName;
                            mcolGoodsChose[intI].UsingSmallUnit = true;
                        }
                        await PurchaseClass.ReadPurchasePriceFromDB(mcolGoodsChose[intI], moCS, moCSCurreny, mintIsTaxInclusive);
                        UpdateTotal();
                        return;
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
            }
        }// imgSwitchUnit_MouseLeftButtonDown()
        /// <summary>
        /// Remove a goods from list.
        /// </summary>
        void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The single empty row cannot be removed. In edit mode a removed goods row is kept in
            // mcolGoodsRemove, so SavePODetail can delete its po_detail record and, for orders
            // linked to sales orders, revise purchased quantities. Removing the last row adds a
            // new empty one, so the grid always has a row to type in.
            try
            {
                if (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11618"));
                    return;
                }

                int intI;
                string strSN = (sender as Image).Tag.ToString();

                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].SN.Equals(strSN))
                    {
                        if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT
                            && mcolGoodsChose[intI].GoodsID != null)
                        {
                            // Add removed record to prepared for updating Received Qty.
                            mcolGoodsRemove.Add(mcolGoodsChose[intI]);
                        }

                        mcolGoodsChose.RemoveAt(intI);

                        if (mcolGoodsChose.Count == 0)
                        {
                            sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, 2, txtTotalRows, 1, false);
                        }

                        sysFun.UpdateAllRowNo(mcolGoodsChose);

                        UpdateTotal();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// imgRemove_MouseLeftButtonDown()
        /// <summary>
        /// Get new ID after added.
        /// </summary>
        async Task<string> GetIDAfterAdd()
        {
            string strPOID = null;
            try
            {
                // Takes the highest poid created by the current user for this owner. That is the
                // order just inserted, provided this user has added no other order since.
                strPOID = await MySqlUtil.GetSingleValueAsync("select max(poid) as max_id from po where owner_id=" + gVar.gstrOwnerID
                    + " and created_by=" + gVar.gUser.UserID.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strPOID;
        }// GetIDAfterAdd()
        /// <summary>
        /// Show/ Hide ctrls.
        /// </summary>
        void SetCtrlsVisible(int intOpType)
        {
            try
            {
                // The voucher number is assigned when the order is saved, so its panel is hidden
                // for new and converted orders and shown for existing ones.
                switch (intOpType)
                {
                    case (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD:
                    case (int)gVar.ENUM_OP_TYPE.OP_TYPE_FROM_SALES_ORDER_TO_PO:
                        spVoucherNo.Visibility = Visibility.Collapsed;

                        break;
                    case (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT:
                    case (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY:
                        spVoucherNo.Visibility = Visibility.Visible;
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// SetCtrlsVisible()
        /// <summary>
        /// CheckIfNeedReloadSupplier
        /// </summary>
        async Task CheckIfNeedReloadSupplier(string strSupplierID)
        {
            try
            {
                // A null selection after assigning an id means the id is not in the loaded list.
                // The list is then reloaded from the database and the id is selected again.
                if (cboSupplier.SelectedValue == null)
                {
                    sysFun.SetFlagOfSupplier(true);
                    await LoadSuppliers(false, true);
                    cboSupplier.SelectedValue = strSupplierID;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// CheckIfNeedReloadSupplier()
        /// <summary>
        /// Add or edit PO (Not Saving Details). Doc. info. can contains space ( ), and can not contians reserved words.
        /// </summary>
        async Task<int> SavePO(MySqlTransaction tran, string strSupplierID, string strVoucherDate, string strShipDate, string strDesc, string strVoucherNo,
            string strBuyerID, decimal decDeposit, string strPaymentModeID, int intCurrencyID, string strExRate)
        {
            // Writes only the po header row, inside the caller's transaction. Totals are parsed
            // back from the footer boxes, so UpdateTotal must have run first; decimal.Parse
            // accepts their group separators because its default style allows thousands. The
            // result is the affected-row count from MySqlUtil.ExecuteNonQueryAsync, or -1 on error
            // or when an edit has no id.
            int intResult = -1;

            string strIsReturn = "0";
            string strIsFromSO = "0";

            string sql;

            decimal decTotalQty, decSubtotal, decTax, decTotalAmount;

            string strPaymentTermsID = "-1";

            string strDeposit, strTotalQty, strSubtotal, strTax, strTotalAmount;

            List<MySqlParameter> lstParams = new List<MySqlParameter>();

            try
            {
                decTotalQty = decimal.Parse(txtTotalQty.Text);
                strTotalQty = gFun.StandardSQLNumber(decTotalQty.ToString());

                decSubtotal = decimal.Parse(txtSubtotal.Text);
                strSubtotal = gFun.StandardSQLNumber(decSubtotal.ToString());

                decTax = decimal.Parse(txtTax.Text);
                strTax = gFun.StandardSQLNumber(decTax.ToString());

                decTotalAmount = decimal.Parse(txtTotalAmount.Text);
                strTotalAmount = gFun.StandardSQLNumber(decTotalAmount.ToString());

                strDeposit = gFun.StandardSQLNumber(decDeposit.ToString());

                strIsReturn = "0";

                if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_FROM_SALES_ORDER_TO_PO)
                {
                    strIsFromSO = "1";
                }
                else
                {
                    strIsFromSO = "0";
                }

                // Payment terms come from the selected item, or are looked up from typed text
                // through sysFun.GetPaymentTermsID. When there is neither, -1 is stored.
                if (cboPaymentTerms.SelectedValue != null)
                {
                    strPaymentTermsID = cboPaymentTerms.SelectedValue.ToString();
                }
                else if (cboPaymentTerms.Text.Trim().Length > 0)
                {
                    strPaymentTermsID = await sysFun.GetPaymentTermsID(cboPaymentTerms.Text.Trim(), tran);
                }

                // Text values are passed as parameters
                lstParams.Add(new MySqlParameter("@voucher_no", strVoucherNo));
                lstParams.Add(new MySqlParameter("@voucher_date", strVoucherDate));
                lstParams.Add(new MySqlParameter("@ship_date", strShipDate));
                lstParams.Add(new MySqlParameter("@description", strDesc));

                if (gVar.SysPara.EnabledPoCustomFileds)
                {
                    lstParams.Add(new MySqlParameter("@custom_field1", txtCustomField1.Text));
                    lstParams.Add(new MySqlParameter("@custom_field2", txtCustomField2.Text));
                    lstParams.Add(new MySqlParameter("@custom_field3", txtCustomField3.Text));
                    lstParams.Add(new MySqlParameter("@custom_field4", txtCustomField4.Text));
                    lstParams.Add(new MySqlParameter("@custom_field5", txtCustomField5.Text));
                }

                // New and converted orders insert a row with status OPEN, zero received quantity
                // and the creating user, and total_amount_after_discount repeats total_amount.
                // payment_terms_id stays last in both the column list and the value list, so the
                // optional custom fields line up in each.
                if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD
                    || mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_FROM_SALES_ORDER_TO_PO)
                {
                    sql = "insert into po(owner_id,is_tax_inclusive,supplier_id,voucher_no,voucher_date,ship_date,description,total_qty,total_rec_qty,total_amount,status_id,created_by,is_return,buyer_id,";

                    sql += "total_amount_after_discount,deposit,settlement_account_id,is_from_so,subtotal,tax,currency_id,ex_rate";

                    // Custom fileds
                    if (gVar.SysPara.EnabledPoCustomFileds)
                    {
                        sql += ",custom_field1,custom_field2,custom_field3,custom_field4,custom_field5";
                    }

                    sql += ",payment_terms_id";// Keep at last

                    sql += ")value("
                        + gVar.gstrOwnerID + "," + mintIsTaxInclusive.ToString() + ","
                        + strSupplierID + ",@voucher_no"
                        + ",@voucher_date,@ship_date"
                        + ",@description," + strTotalQty
                        + "," + "0" + "," + strTotalAmount
                        + "," + (int)EnumSalesOrderStatus.OPEN
                        + "," + gVar.gUser.UserID.ToString()
                        + "," + strIsReturn + "," + strBuyerID + ","
                        + strTotalAmount + "," + strDeposit + "," + strPaymentModeID
                        + "," + strIsFromSO + "," + strSubtotal + "," + strTax + "," + intCurrencyID.ToString() + "," + strExRate;

                    if (gVar.SysPara.EnabledPoCustomFileds)
                    {
                        sql += ",@custom_field1,@custom_field2,@custom_field3,@custom_field4,@custom_field5";
                    }

                    sql += "," + strPaymentTermsID;// Keep at last

                    sql += ")";

                    intResult = await MySqlUtil.ExecuteNonQueryAsync(sql, tran, null, lstParams.ToArray());
                }
                else
                {
                    // Editing requires mstrPOID; without it the save stops with a message.
                    if (mstrPOID == null || mstrPOID.Length <= 0)
                    {
                        intResult = -1;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30220"));
                        return intResult;
                    }

                    // The update leaves voucher_no, status and creator unchanged and stamps
                    // modified_by and modified_datetime.
                    sql = "update po set supplier_id=" + strSupplierID + ",is_tax_inclusive=" + mintIsTaxInclusive.ToString() + ",payment_terms_id=" + strPaymentTermsID + ",buyer_id=" + strBuyerID +
                        ",voucher_date=@voucher_date,ship_date=@ship_date" +
                        ",description=@description,total_qty=" + strTotalQty +
                        ",total_amount=" + strTotalAmount + ",modified_by=" + gVar.gUser.UserID.ToString() + ",modified_datetime="
                        + gFun.SngQuote(gFun.FormatDateTime(DateTime.Now, false, false)) + ",total_amount_after_discount=" + strTotalAmount
                        + ",deposit=" + strDeposit + ",settlement_account_id=" + strPaymentModeID + ",subtotal=" + strSubtotal + ",tax=" + strTax
                        + ",currency_id=" + intCurrencyID.ToString();

                    if (gVar.SysPara.EnabledPoCustomFileds)
                    {
                        sql += ",custom_field1=@custom_field1,custom_field2=@custom_field2,custom_field3=@custom_field3"
                            + ",custom_field4=@custom_field4,custom_field5=@custom_field5";
                    }
                    sql += ",ex_rate=" + strExRate;
                    sql += " where poid =" + mstrPOID;

                    intResult = await MySqlUtil.ExecuteNonQueryAsync(sql, tran, null, lstParams.ToArray());
                }
            }
            catch (Exception ex)
            {
                intResult = -1;
                MessageBox.Show(ex.Message);
            }
            return intResult;
        }// SavePO()
        /// <summary>
        /// Check if the good and unit exist on Marge collection or not.
        /// </summary>
        bool ExistedGoodsOnMarge(ObservableCollection<GoodsChoseClass> colGoods, string strGoodsID, string strUnitID)
        {
            // Linear search for a row with the same goods id and unit id.
            int intI;
            bool blnExisted = false;
            try
            {
                for (intI = 0; intI < colGoods.Count; intI++)
                {
                    if (colGoods[intI].GoodsID.Equals(strGoodsID) && colGoods[intI].UnitID.Equals(strUnitID))
                    {
                        blnExisted = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnExisted;
        }// ExistedGoodsOnMarge()
        /// <summary>
        /// Marge same item.
        /// </summary>
        ObservableCollection<GoodsChoseClass> GetMargeSameItem(ObservableCollection<GoodsChoseClass> colGoodsSource, ref ObservableCollection<GoodsChoseClass> colGoodsNew)
        {
            // Builds one row per goods and unit pair, in first-seen order, with QTY set to the sum
            // of the rounded quantities of all matching rows. Example: A per piece 2, B per box 1,
            // A per piece 3 gives A per piece 5 and B per box 1. Every other field, amounts
            // included, is copied from the first matching row. The inner rescan makes the work
            // grow with the square of the row count.
            try
            {
                int intI, intJ;
                string strGoodsID, strUnitID;
                decimal decToatlQtyOfSameItem;

                // colGoodsNew is cleared and refilled in place, and the same instance is returned.
                colGoodsNew.Clear();

                for (intI = 0; intI < colGoodsSource.Count; intI++)
                {
                    strGoodsID = colGoodsSource[intI].GoodsID;
                    strUnitID = colGoodsSource[intI].UnitID;

                    if (ExistedGoodsOnMarge(colGoodsNew, strGoodsID, strUnitID) == false)
                    {
                        decToatlQtyOfSameItem = 0;
                        for (intJ = 0; intJ < colGoodsSource.Count; intJ++)
                        {
                            if (colGoodsSource[intJ].GoodsID.Equals(strGoodsID) && colGoodsSource[intJ].UnitID.Equals(strUnitID))
                            {
                                decToatlQtyOfSameItem += gFun.MyRound(decimal.Parse(colGoodsSource[intJ].QTY), gVar.SysPara.QtyDP);
                            }
                        }

                        // Copy item
                        JavaScriptSerializer oSerializer = new JavaScriptSerializer();
                        // Serializing to JSON and back gives an independent copy, so setting its
                        // QTY leaves the source row untouched.
                        string strJson = oSerializer.Serialize(colGoodsSource[intI]);
                        GoodsChoseClass oMyBinObj = oSerializer.Deserialize<GoodsChoseClass>(strJson);

                        oMyBinObj.QTY = decToatlQtyOfSameItem.ToString();

                        colGoodsNew.Add(oMyBinObj);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return colGoodsNew;
        }// GetMargeSameItem()
        /// <summary>
        /// Add or edit PODetail in Merge mode.
        /// </summary>
        async Task<int> SavePODetailMerge(MySqlTransaction tran, string strPOID, int intCurrencyID, string strExRate)
        {
            int intResult = -1;
            int intCountInsert = 0;
            int intI = 0;

            string strSqlInsert = "";
            string strHeadInsert;

            string strQty = null, strPrice, strAmount;

            List<MySqlParameter> lstParams = new List<MySqlParameter>();

            try
            {
                // Only orders linked to sales orders keep merged rows; for other orders the method
                // returns 1 at once.
                if (mblnIsFromSO == false)
                {
                    return 1;
                }

                // Merged rows are rebuilt from scratch on every save. The order's existing rows
                // are deleted first, inside the same transaction.
                intResult = await MySqlUtil.ExecuteNonQueryAsync("delete from po_detail_merge where poid=" + strPOID + " and owner_id=" + gVar.gstrOwnerID, tran);

                if (intResult < 0)
                {
                    return -1;
                }

                strHeadInsert = "insert into po_detail_merge(owner_id,poid,warehouse_id,goods_id,unit_id,qty,unit_price,amount,remark,tax_rate,taxed_price,taxed_amount,tax,currency_id,ex_rate,sort_id) values ";

                mcolGoodsChoseMerge = GetMargeSameItem(mcolGoodsChose, ref mcolGoodsChoseMerge);

                for (intI = 0; intI < mcolGoodsChoseMerge.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        if (gVar.SysPara.EnabledPurchaseTax == false)
                        {
                            mcolGoodsChoseMerge[intI].TaxRate = "0";
                            mcolGoodsChoseMerge[intI].TaxedPrice = mcolGoodsChoseMerge[intI].UnitPrice;
                            mcolGoodsChoseMerge[intI].TaxedAmount = mcolGoodsChoseMerge[intI].Amount;
                            mcolGoodsChoseMerge[intI].Tax = "0";
                        }

                        // The quantity is stored as an absolute value, and the warehouse is
                        // written as -1 for merged rows.
                        strQty = Math.Abs(decimal.Parse(mcolGoodsChoseMerge[intI].QTY)).ToString();
                        strPrice = gFun.StandardSQLNumber(mcolGoodsChoseMerge[intI].UnitPrice);
                        strAmount = gFun.StandardSQLNumber(mcolGoodsChoseMerge[intI].Amount);

                        intCountInsert += 1;

                        if (strSqlInsert.Length <= 0)
                        {
                            strSqlInsert = strHeadInsert;
                        }
                        else
                        {
                            strSqlInsert += ",";
                        }

                        // Remark and tax rate go in as parameters named with the row index, such
                        // as @remark0 and @tax_rate0, so names stay unique within one multi-row
                        // insert.
                        strSqlInsert = strSqlInsert + "(" + gVar.gstrOwnerID + "," + strPOID + ",-1," + mcolGoodsChoseMerge[intI].GoodsID + "," + mcolGoodsChoseMerge[intI].UnitID
                            + "," + strQty + "," + strPrice + "," + strAmount + ",@remark" + intI.ToString()
                            + ",@tax_rate" + intI.ToString() + "," + gFun.StandardSQLNumber(mcolGoodsChoseMerge[intI].TaxedPrice)
                            + "," + gFun.StandardSQLNumber(mcolGoodsChoseMerge[intI].TaxedAmount)
                            + "," + gFun.StandardSQLNumber(mcolGoodsChoseMerge[intI].Tax)
                            + "," + moCSCurreny.CurrencyID.ToString() + "," + strExRate + "," + mcolGoodsChoseMerge[intI].RowNo + ")";

                        lstParams.Add(new MySqlParameter("@remark" + intI.ToString(), mcolGoodsChoseMerge[intI].Remark ?? ""));
                        lstParams.Add(new MySqlParameter("@tax_rate" + intI.ToString(), gFun.StandardSQLNumber(mcolGoodsChoseMerge[intI].TaxRate)));

                        // Check if need to execute
                        if (intCountInsert >= 500)
                        {
                            // The insert runs every 500 rows and must report exactly that many
                            // affected rows, or the save fails. Example: 1200 rows run as 500, 500
                            // and a final 200.
                            intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlInsert, tran, null, lstParams.ToArray());
                            if (intResult != intCountInsert)
                            {
                                return -1;
                            }
                            else
                            {
                                intCountInsert = 0;
                                strSqlInsert = "";
                                lstParams.Clear();
                            }
                        }
                    }
                }

                // Check before exit
                if (strSqlInsert.Length > 0)
                {
                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlInsert, tran, null, lstParams.ToArray());
                    if (intResult < 0)
                    {
                        return -1;
                    }
                }
            }
            catch (Exception ex)
            {
                intResult = -1;
                MessageBox.Show(ex.Message);
            }
            return intResult;
        }// SavePODetailMerge()
        /// <summary>
        /// Add or edit purchase order detail. Table po_detail.
        /// </summary>
        /// <param name="tran">Tran Obj.</param>
        /// <param name="strSupplierID">Supplier ID.</param>
        /// <param name="strPOID">Purchase order ID.</param>
        /// <param name="intCurrencyID">Currency ID</param>
        /// <param name="strExRate">Ex. Rate</param>
        async Task<int> SavePODetail(MySqlTransaction tran, string strSupplierID, string strPOID, int intCurrencyID, string strExRate)
        {
            // Writes po_detail rows for every goods row in the caller's transaction, validating
            // each row first; one invalid row returns -1 and the caller rolls back. Inserts and
            // updates are built as batched SQL text. Remarks and tax rates go in as parameters,
            // and the other values are concatenated.
            int intResult = -1;
            int intI;
            int intTempSoDetailID = -1;
            bool blnAddNew = false;
            int intCountInsert = 0;
            int intCountUpdate = 0;

            string strSqlInsert = "";
            string strSqlUpdate = "";
            string strRowIDForDelete;

            string strHeadInsert;

            string strQty = null, strBigQty, strIsSmallUnit, strPrice, strAmount;

            string strTaxRate, strTaxedPrice, strTaxedAmt, strTax;
            decimal decDefaultTaxRate;

            List<MySqlParameter> lstParamsInsert = new List<MySqlParameter>();
            List<MySqlParameter> lstParamsUpdate = new List<MySqlParameter>();

            try
            {
                // In edit mode the order id comes from mstrPOID. Removed rows are deleted from
                // po_detail by row_id, and for orders linked to sales orders their purchased
                // quantities are revised.
                if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT)
                {
                    strPOID = mstrPOID;

                    strRowIDForDelete = "";
                    for (intI = 0; intI < mcolGoodsRemove.Count; intI++)
                    {
                        if (mcolGoodsRemove[intI].DetailID != null && mcolGoodsRemove[intI].DetailID != null)
                        {
                            if (strRowIDForDelete.Length > 0)
                            {
                                strRowIDForDelete += ",";
                            }
                            strRowIDForDelete += mcolGoodsRemove[intI].DetailID;
                        }

                        // Delete useless records for "Edit" mode.
                        if (strRowIDForDelete.Length > 0)
                        {
                            intResult = await MySqlUtil.ExecuteNonQueryAsync("delete from po_detail where row_id in (" + strRowIDForDelete + ")", tran);

                            if (intResult == -1)
                            {
                                return intResult;
                            }
                        }
                    }

                    if (mblnIsFromSO && mcolGoodsRemove.Count > 0)
                    {
                        intResult = await PurchaseToSOClass.UpdatePurchaedQtyForSO(tran, mcolGoodsRemove);
                        if (intResult < 0)
                        {
                            return intResult;
                        }
                    }
                }

                strHeadInsert = "insert into po_detail(owner_id,poid,warehouse_id,goods_id,unit_id,qty,unit_price,amount,remark,row_id_of_so_detail,"
                    + "is_small_unit,qty_small_unit,tax_rate,taxed_price,taxed_amount,tax,currency_id,ex_rate,sort_id) values ";

                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        // Every goods row needs a warehouse; one missing warehouse stops the whole
                        // save with a message.
                        if (mcolGoodsChose[intI].WarehouseID == null || mcolGoodsChose[intI].WarehouseID.Trim().Length <= 0)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30346"));
                            return -1;
                        }

                        string strWarehouseID;

                        strWarehouseID = mcolGoodsChose[intI].WarehouseID;

                        // New and converted orders insert every row. In edit mode, rows flagged
                        // IsNewAdded are inserted and the others are updated by DetailID.
                        if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD
                            || mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_FROM_SALES_ORDER_TO_PO)
                        {
                            blnAddNew = true;
                        }
                        else if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT)
                        {
                            if (mcolGoodsChose[intI].IsNewAdded)
                            {
                                blnAddNew = true;
                            }
                            else
                            {
                                blnAddNew = false;
                            }
                        }

                        // The quantity must be present and numeric, and the message names the row
                        // number.
                        if (mcolGoodsChose[intI].QTY == null || mcolGoodsChose[intI].QTY.Length <= 0)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30345") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[intI].RowNo);
                            return -1;
                        }

                        if (gFun.IsDecimal(mcolGoodsChose[intI].QTY) == false)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11594") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[intI].RowNo);
                            return -1;
                        }

                        decimal decQty;
                        // QTY
                        decQty = decimal.Parse(mcolGoodsChose[intI].QTY);
                        strQty = gFun.StandardSQLNumber(decQty.ToString());

                        decimal decQTYSmallUnit;
                        // qty_small_unit holds the quantity in the small unit. It equals qty for
                        // small-unit rows; otherwise it is qty × conversion rate, rounded.
                        // Example: 3 boxes at 12 per box give 36.
                        if (mcolGoodsChose[intI].UsingSmallUnit)
                        {
                            strIsSmallUnit = "1";
                            decQTYSmallUnit = decQty;
                        }
                        else
                        {
                            strIsSmallUnit = "0";
                            decQTYSmallUnit = gFun.MyRound(mcolGoodsChose[intI].UnitConversionRate * decQty, gVar.SysPara.QtyDP);
                        }

                        strBigQty = gFun.StandardSQLNumber(decQTYSmallUnit.ToString());

                        //////////////////////////////////////////////////////////////////////
                        if (gVar.SysPara.EnabledPurchaseTax == false)
                        {
                            // Without purchase tax, the row's taxed fields are overwritten in
                            // memory to match the untaxed ones before saving.
                            decDefaultTaxRate = 0;

                            mcolGoodsChose[intI].TaxRate = decDefaultTaxRate.ToString();
                            mcolGoodsChose[intI].TaxedPrice = mcolGoodsChose[intI].UnitPrice;
                            mcolGoodsChose[intI].TaxedAmount = mcolGoodsChose[intI].Amount;
                            mcolGoodsChose[intI].Tax = decDefaultTaxRate.ToString();
                        }

                        // Price : price are stored without tax
                        strPrice = gFun.StandardSQLNumber(mcolGoodsChose[intI].UnitPrice);

                        strAmount = gFun.StandardSQLNumber(mcolGoodsChose[intI].Amount);
                        strTaxRate = gFun.StandardSQLNumber(mcolGoodsChose[intI].TaxRate);
                        strTaxedPrice = gFun.StandardSQLNumber(mcolGoodsChose[intI].TaxedPrice);
                        strTaxedAmt = gFun.StandardSQLNumber(mcolGoodsChose[intI].TaxedAmount);
                        strTax = gFun.StandardSQLNumber(mcolGoodsChose[intI].Tax);

                        // Checking
                        if (gFun.IsDecimal(mcolGoodsChose[intI].UnitPrice) == false
                            || gFun.IsDecimal(mcolGoodsChose[intI].Amount) == false
                            || gFun.IsDecimal(mcolGoodsChose[intI].TaxedPrice) == false
                            || gFun.IsDecimal(mcolGoodsChose[intI].TaxedAmount) == false)
                        {
                            // Reached when the unit price, amount, taxed price or taxed amount
                            // does not parse. Tax and TaxRate are not part of this check.
                            MessageBox.Show(gFun.ReadTextFromLanguage("11629") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[intI].RowNo);
                            return -1;
                        }

                        // RowIDOfSODetail
                        if (mcolGoodsChose[intI].RowIDOfSODetail == null || mcolGoodsChose[intI].RowIDOfSODetail.Length <= 0)
                        {
                            // Rows without a sales-order link store -1 in row_id_of_so_detail;
                            // linked rows store the parsed id.
                            intTempSoDetailID = -1;
                        }
                        else
                        {
                            intTempSoDetailID = int.Parse(mcolGoodsChose[intI].RowIDOfSODetail);
                        }

                        if (blnAddNew)
                        {
                            // Rows are added to one multi-row INSERT, with the column list written
                            // only before the first row of each batch.
                            intCountInsert += 1;


                            if (strSqlInsert.Length <= 0)
                            {
                                strSqlInsert = strHeadInsert;
                            }
                            else
                            {
                                strSqlInsert += ",";
                            }

                            strSqlInsert = strSqlInsert + "(" + gVar.gstrOwnerID + "," + strPOID + "," + strWarehouseID + "," + mcolGoodsChose[intI].GoodsID + "," + mcolGoodsChose[intI].UnitID
                                + "," + strQty + "," + strPrice + "," + strAmount + ",@remark" + intI.ToString()
                                + "," + intTempSoDetailID.ToString() + "," + strIsSmallUnit + "," + strBigQty + ",@tax_rate" + intI.ToString() + "," + strTaxedPrice
                                + "," + strTaxedAmt + "," + strTax + "," + moCSCurreny.CurrencyID.ToString() + "," + strExRate + "," + mcolGoodsChose[intI].RowNo + ")";

                            lstParamsInsert.Add(new MySqlParameter("@remark" + intI.ToString(), mcolGoodsChose[intI].Remark ?? ""));
                            lstParamsInsert.Add(new MySqlParameter("@tax_rate" + intI.ToString(), strTaxRate));

                            // Check if need to execute
                            if (intCountInsert >= 500)
                            {
                                intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlInsert, tran, null, lstParamsInsert.ToArray());
                                if (intResult != intCountInsert)
                                {
                                    return -1;
                                }
                                else
                                {
                                    intCountInsert = 0;
                                    strSqlInsert = "";
                                    lstParamsInsert.Clear();
                                }
                            }
                        }
                        else
                        {
                            intCountUpdate += 1;

                            // Updates are joined with semicolons into one command and run every
                            // 500 rows. Unlike inserts, only a negative result counts as failure.
                            if (strSqlUpdate.Length > 0)
                            {
                                strSqlUpdate += ";";
                            }
                            strSqlUpdate = strSqlUpdate + "update po_detail set goods_id=" + mcolGoodsChose[intI].GoodsID + ",warehouse_id=" + strWarehouseID
                                + ",unit_id=" + mcolGoodsChose[intI].UnitID + ",qty=" + strQty + ",is_small_unit=" + strIsSmallUnit + ",qty_small_unit=" + strBigQty + ",unit_price=" + strPrice + ",amount="
                                + strAmount + ",remark=@remark" + intI.ToString() + ",tax_rate=@tax_rate" + intI.ToString()
                                + ",taxed_price=" + strTaxedPrice + ",taxed_amount=" + strTaxedAmt + ",tax=" + strTax
                                + ",currency_id=" + moCSCurreny.CurrencyID.ToString() + ",ex_rate=" + strExRate + ",sort_id=" + mcolGoodsChose[intI].RowNo
                                + " where row_id =" + mcolGoodsChose[intI].DetailID;

                            lstParamsUpdate.Add(new MySqlParameter("@remark" + intI.ToString(), mcolGoodsChose[intI].Remark ?? ""));
                            lstParamsUpdate.Add(new MySqlParameter("@tax_rate" + intI.ToString(), strTaxRate));

                            // Check if need to execute
                            if (intCountUpdate >= 500)
                            {
                                intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlUpdate, tran, null, lstParamsUpdate.ToArray());
                                if (intResult < 0)
                                {
                                    return -1;
                                }
                                else
                                {
                                    intCountUpdate = 0;
                                    strSqlUpdate = "";
                                    lstParamsUpdate.Clear();
                                }
                            }
                        }
                    }
                }

                // Check before exit
                if (strSqlInsert.Length > 0)
                {
                    // The remaining partial batches are run here, inserts before updates.
                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlInsert, tran, null, lstParamsInsert.ToArray());
                    if (intResult < 0)
                    {
                        return -1;
                    }
                }
                if (strSqlUpdate.Length > 0)
                {
                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlUpdate, tran, null, lstParamsUpdate.ToArray());
                    if (intResult < 0)
                    {
                        return -1;
                    }
                }
            }
            catch (Exception ex)
            {
                intResult = -1;
                MessageBox.Show(ex.Message);
            }
            return intResult;
        }// SavePODetail()
        /// <summary>
        /// cboIsTaxInclusive_SelectionChanged.
        /// </summary>
        void cboIsTaxInclusive_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Nothing happens during the first load. Otherwise the new tax mode is stored, the
            // columns are retitled, DispalyedPriceClass.UpdateAllRealDataFromDisplayedData
            // recomputes the rows for that mode, and totals are refreshed.
            if (mblnIsFirstTimeLoading)
            {
                return;
            }
            if (cboIsTaxInclusive.SelectedValue != null)
            {
                mintIsTaxInclusive = int.Parse(cboIsTaxInclusive.SelectedValue.ToString());
                DispalyedPriceClass.ChangeGridTitleForIsTaxInclusive(2, grd, INDEX_UNIT_PRICE, -1, INDEX_AMOUNT, mintIsTaxInclusive);
                DispalyedPriceClass.UpdateAllRealDataFromDisplayedData(mcolGoodsChose, mintIsTaxInclusive, 2);
                UpdateTotal();
            }
        }// cboIsTaxInclusive_SelectionChanged()

        /// <summary>
        /// Save Deposit
        /// </summary>
        /// <param name="tran">MySqlTransaction</param>
        /// <param name="strPOID">string</param>
        /// <param name="strSupplierID">string</param>
        /// <param name="strVoucherDate">string</param>
        /// <param name="strVoucherNo">string</param>
        /// <param name="strDeposit">string</param>
        /// <param name="strSAID">string</param>
        async Task<int> SavePODeposit(MySqlTransaction tran, string strPOID, string strSupplierID, string strVoucherDate, string strVoucherNo, string strDeposit, string strSAID)
        {
            // Keeps one money_io row per order for its deposit, matched by voucher id, by
            // voucher_type_id equal to INDEX_SO_ORDER_QTY, and by owner. A deposit is stored
            // negated in paid and due_added, so 50 becomes -50, with amount 0. A zero deposit
            // deletes an existing row, or returns 1 when there is none.
            int intResult = -1;
            string sql = null;
            bool blnIs0 = false;
            string strDepositeForSaving;

            try
            {
                if (decimal.Parse(strDeposit) == 0)
                {
                    strDepositeForSaving = "0";
                    blnIs0 = true;
                }
                else
                {
                    strDepositeForSaving = "-" + strDeposit;
                }

                sql = "select row_id from money_io where voucher_id= " + strPOID
                    + " and voucher_type_id = " + INDEX_SO_ORDER_QTY.ToString() + " and owner_id=" + gVar.gstrOwnerID;

                // The existence check is not given tran.
                bool eBln = await MySqlUtil.ExistsAsync(sql);

                if (blnIs0)
                {
                    if (eBln)
                    {
                        sql = "delete from money_io where voucher_id= " + strPOID
                        + " and voucher_type_id = " + INDEX_SO_ORDER_QTY.ToString() + " and owner_id=" + gVar.gstrOwnerID;

                        intResult = await MySqlUtil.ExecuteNonQueryAsync(sql, tran);
                    }
                    else
                    {
                        intResult = 1;
                    }
                }
                else
                {
                    if (eBln)
                    {
                        sql = "update money_io set paid=" + gFun.StandardSQLNumber(strDepositeForSaving)
                            + ",due_added=" + gFun.StandardSQLNumber(strDepositeForSaving)
                            + "," + "amount=0"
                            + ",settlement_account_id=" + strSAID
                            + ",customer_supplier_id=" + strSupplierID
                            + ",voucher_date=" + gFun.SngQuote(strVoucherDate)
                            + "," + "modified_by=" + gVar.gUser.UserID.ToString()
                            + "," + "modified_datetime=" + gFun.SngQuote(gFun.GetNowDateTime())
                            + " where voucher_id= " + strPOID
                            + " and voucher_type_id = " + INDEX_SO_ORDER_QTY.ToString() + " and owner_id=" + gVar.gstrOwnerID;
                    }
                    else
                    {
                        sql = "insert into money_io(owner_id,customer_supplier_id,"
                            + "voucher_type_id,voucher_id,voucher_date"
                            + ",amount,paid,settlement_account_id"
                            + ",due_added"
                            + ",brief"
                            + "," + "created_by"
                            + ") values("
                            + gVar.gstrOwnerID + "," + strSupplierID + "," + INDEX_SO_ORDER_QTY.ToString() + "," + strPOID
                            + "," + gFun.SngQuote(strVoucherDate) + ",0," + gFun.StandardSQLNumber(strDepositeForSaving) + "," + strSAID
                            + "," + gFun.StandardSQLNumber(strDepositeForSaving)
                            + "," + gFun.SngQuote("")
                            + "," + gVar.gUser.UserID.ToString() + ")";
                    }
                    intResult = await MySqlUtil.ExecuteNonQueryAsync(sql, tran);
                }
            }
            catch (Exception ex)
            {
                intResult = -1;
                MessageBox.Show(ex.Message);
            }
            return intResult;
        }// SavePODeposit()
        /// <summary>
        /// Handle txtKeywords_KeyDown
        /// </summary>
        async void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            // On Enter, a non-empty keyword is first treated as a code. With GS1 parsing enabled
            // the GTIN is extracted, and sysFun.GetGoodsIDFromCode then looks it up. A match adds
            // one unit with no duplicate prompt, scrolls to the end and clears the box for the
            // next scan. No match opens the goods dialog with the keyword.
            GS1Class oGS1 = null;

            try
            {
                if (e.Key == Key.Return)
                {
                    string strKeywords = txtKeywords.Text.Trim();

                    if (strKeywords.Length <= 0)
                    {
                        return;
                    }

                    // Check supplier and ex. rate first
                    if (IsValidCSAndExRate() == false)
                    {
                        return;
                    }

                    string strGoodsIDFound;

                    string strGTIN = strKeywords;

                    if (gVar.SysPara.enabledGs1DatabarExpandedComposite)
                    {
                        // When parsing gives null, the raw text is used as the code and no GS1
                        // data is passed on.
                        oGS1 = sysFun.ParseGS1(strGTIN);

                        if (oGS1 != null)
                        {
                            strGTIN = oGS1.GTIN;
                        }
                    }

                    strGoodsIDFound = await sysFun.GetGoodsIDFromCode(strGTIN);
                    if (strGoodsIDFound != null)
                    {
                        await AddToCart(strGoodsIDFound, 1, false, 1, false, -1, false, oGS1);
                        //Scroll to end
                        gFun.ScrollToEnd(scrMain);
                        txtKeywords.Text = "";
                        txtKeywords.Focus();
                    }
                    else
                    {
                        SelectGoods(strKeywords);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// txtKeywords_KeyDown()
        /// <summary>
        /// Generate flag for value of items: if it is changed or not.
        /// </summary>
        string GetFlagForNeedSave()
        {
            // Concatenates the supplier, exchange rate (or 1), purchaser, dates, footer quantity,
            // total and deposit, the payment mode when shown, the description and the tax mode.
            // For each goods row it adds unit, quantity, taxed price, taxed amount, tax rate, tax
            // and remark. The text is hashed with EncryptClass.GetMd5. Fields not listed, such as
            // warehouses and custom fields, do not change the flag.
            string strResult = null;
            string strTemp = "";
            try
            {
                if (cboSupplier.SelectedValue != null)
                {
                    strTemp = cboSupplier.SelectedValue.ToString();
                }

                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    if (moCSCurreny != null)
                    {
                        strTemp += moCSCurreny.ExRate.ToString();
                    }
                }
                else
                {
                    strTemp += "1";
                }

                if (cboPurchaser.SelectedValue != null)
                {
                    strTemp += cboPurchaser.SelectedValue.ToString();
                }
                if (dateShip.SelectedDate.HasValue)
                {
                    strTemp += gFun.FormatDate(dateShip.SelectedDate.Value);
                }
                if (dateVoucher.SelectedDate.HasValue)
                {
                    strTemp += gFun.FormatDate(dateVoucher.SelectedDate.Value);
                }
                strTemp += txtTotalQty.Text.ToString().Trim();
                strTemp += txtTotalAmount.Text.ToString().Trim();
                strTemp += txtDeposit.Text.ToString().Trim();
                if (cboPaymentMode.Visibility == Visibility.Visible && cboPaymentMode.SelectedValue != null)
                {
                    strTemp += cboPaymentMode.SelectedValue.ToString();
                }
                strTemp += txtDesc.Text.ToString().Trim();

                // Prepared for tax inclusive or not
                strTemp += mintIsTaxInclusive.ToString();

                for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        if (mcolGoodsChose[intI].UnitID != null)
                        {
                            strTemp += mcolGoodsChose[intI].UnitID;
                        }

                        if (mcolGoodsChose[intI].QTY != null)
                        {
                            strTemp += mcolGoodsChose[intI].QTY;
                        }

                        if (mcolGoodsChose[intI].TaxedPrice != null)
                        {
                            strTemp += mcolGoodsChose[intI].TaxedPrice;
                        }

                        if (mcolGoodsChose[intI].TaxedAmount != null)
                        {
                            strTemp += mcolGoodsChose[intI].TaxedAmount;
                        }

                        if (mcolGoodsChose[intI].TaxRate != null)
                        {
                            strTemp += mcolGoodsChose[intI].TaxRate;
                        }
                        if (mcolGoodsChose[intI].Tax != null)
                        {
                            strTemp += mcolGoodsChose[intI].Tax;
                        }
                        if (mcolGoodsChose[intI].Remark != null)
                        {
                            strTemp += mcolGoodsChose[intI].Remark;
                        }
                    }
                }
                strResult = EncryptClass.GetMd5(strTemp, 32);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strResult;
        }// GetFlagForNeedSave()
        /// <summary>
        /// Check if need to save.
        /// </summary>
        bool NeedSave()
        {
            // Compares a fresh flag with the baseline from load or save. When no baseline was
            // taken, as in view-only mode, the flags never match and true is returned.
            bool blnNeedSave = false;
            try
            {
                mstrNewFlagSave = GetFlagForNeedSave();
                if (mstrNewFlagSave.Equals(mstrOldFlagSave))
                {
                    blnNeedSave = false;
                }
                else
                {
                    blnNeedSave = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnNeedSave;
        }// NeedSave()
        /// <summary>
        /// Get voucher no from db.
        /// </summary>
        async Task<string> GetVoucherNo(string strPOID)
        {
            string strVoucherNo = null;

            try
            {
                // Reads voucher_no of the given order; null on error.
                strVoucherNo = await MySqlUtil.GetSingleValueAsync("select voucher_no from po where poid=" + strPOID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strVoucherNo;
        }// GetVoucherNo()
        /// <summary>
        /// HandlePrint
        /// </summary>
        async Task HandlePrint(object sender, RoutedEventArgs e, int intPrintType)
        {
            // Prints, previews or exports the order through ExcelHelper.PrintDoc. A new order is
            // saved first. An edited order may be saved first or printed from its load-time
            // snapshot. When the merge box is checked, merged rows are printed.
            bool blnNotYetSetPrinter = false;
            bool blnIsMerge = false;
            bool blnIsAddAndPrint = false;
            bool blnUseOldDataWhenPrint = false;
            string strDocNo;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                btnPrint.IsEnabled = false;
                btnPreview.IsEnabled = false;
                btnExport.IsEnabled = false;

                // Direct printing needs a printer saved for this document type in the local
                // settings, and that printer must exist on the machine. Otherwise the method
                // stops, and finally opens printer settings.
                if (intPrintType == (int)gVar.ENUM_PRINT_TYPES.PRINT_TYPE_PRINTER)
                {
                    if (gVar.giniLocal.ReadString("active_printer", ((int)MsgId.PurchaseOrder).ToString(), "").Length <= 0)
                    {
                        blnNotYetSetPrinter = true;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30030"));
                        return;
                    }

                    if (PrinterClass.ExistedPrinterName(gVar.giniLocal.ReadString("active_printer", ((int)MsgId.PurchaseOrder).ToString(), "")) == false)
                    {
                        blnNotYetSetPrinter = true;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30031"));
                        return;
                    }
                }

                // Empty rows are dropped before saving or printing, so they never reach the
                // output.
                sysFun.RemoveEmptyRows(mcolGoodsChose);

                switch (mintOpType)
                {
                    case (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD:
                    case (int)gVar.ENUM_OP_TYPE.OP_TYPE_FROM_SALES_ORDER_TO_PO:

                        // A new order must be saved before it can be printed. Save runs without a
                        // success message and without resetting the cursor, then the new id and
                        // voucher number are read back. Without add rights nothing is printed.
                        if (gVar.gUser.PoAdd == 1 || gVar.gUser.IsAdmin == 1)
                        {
                            if (await Save(false, false) == false)
                            {
                                return;
                            }

                            mstrPOID = await GetIDAfterAdd();
                            if (mstrPOID == null)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("30220"));
                                return;
                            }

                            strDocNo = await GetVoucherNo(mstrPOID);

                            // Direct print clears the form afterwards, in finally. Preview and
                            // export instead switch the control to edit mode for the saved order.
                            if (intPrintType == (int)gVar.ENUM_PRINT_TYPES.PRINT_TYPE_PRINTER)
                            {
                                blnIsAddAndPrint = true;
                            }
                            else
                            {
                                await ChangeFromAddToEdit();
                            }
                        }
                        else
                        {
                            return;
                        }

                        break;
                    case (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT:

                        // Unsaved edits are offered for saving. Declining prints the snapshot
                        // taken at load, not the edited rows. Without edit rights nothing is saved
                        // and the current rows are printed.
                        if (gVar.gUser.PoEdit == 1 || gVar.gUser.IsAdmin == 1)
                        {
                            if (NeedSave())
                            {
                                if (MessageBox.Show(gFun.ReadTextFromLanguage("30215"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {
                                    if (await Save(false, false, false) == false)
                                    {
                                        return;
                                    }
                                }
                                else
                                {
                                    blnUseOldDataWhenPrint = true;
                                }
                            }
                        }
                        strDocNo = txtVoucherNo.Text.Trim();
                        break;
                    default:
                        strDocNo = txtVoucherNo.Text.Trim();
                        break;
                }

                if (chkMergeSameItem.IsChecked == true)
                {
                    blnIsMerge = true;
                }
                else
                {
                    blnIsMerge = false;
                }

                ObservableCollection<GoodsChoseClass> oCol;

                // The merged collection is built only when it is empty; otherwise the existing one
                // is used.
                if (blnUseOldDataWhenPrint)
                {
                    if (blnIsMerge)
                    {
                        if (mcolGoodsChoseMerge.Count <= 0)
                        {
                            mcolGoodsChoseMerge = GetMargeSameItem(mcolGoodsOriginal, ref mcolGoodsChoseMerge);
                        }

                        oCol = mcolGoodsChoseMerge;
                    }
                    else
                    {
                        oCol = mcolGoodsOriginal;
                    }
                }
                else
                {
                    if (blnIsMerge)
                    {
                        if (mcolGoodsChoseMerge.Count <= 0)
                        {
                            mcolGoodsChoseMerge = GetMargeSameItem(mcolGoodsChose, ref mcolGoodsChoseMerge);
                        }

                        oCol = mcolGoodsChoseMerge;
                    }
                    else
                    {
                        oCol = mcolGoodsChose;
                    }
                }

                // ExcelHelper.PrintDoc receives the chosen rows, the order id, the print type, the
                // currency and the voucher number.
                await ExcelHelper.PrintDoc((int)MsgId.PurchaseOrder, oCol, mstrPOID, intPrintType, moCSCurreny, strDocNo);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnPrint.IsEnabled = true;
                btnPreview.IsEnabled = true;
                btnExport.IsEnabled = true;

                Mouse.OverrideCursor = null;

                // Printer settings are opened from finally, after the buttons are enabled again,
                // by raising the settings button's Click event.
                if (blnNotYetSetPrinter)
                {
                    btnPrint.Dispatcher.Invoke(() =>
                    {
                        // Open Settings for Printer
                        btnPrinterSettings.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    });
                }
                else if (blnIsAddAndPrint)
                {
                    // Reached after a new order was saved and sent to the printer, so the form is
                    // ready for the next order.
                    ClearData();
                }
            }
        }// HandlePrint()
        /// <summary>
        /// Preview doc.
        /// </summary>
        async void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            await HandlePrint(sender, e, (int)gVar.ENUM_PRINT_TYPES.PRINT_TYPE_PREVIEW);
        }// btnPreview_Click()
        /// <summary>
        /// textBoxAllow2DP_PreviewTextInput
        /// </summary>
        void textBoxAllow2DP_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Accepts digits with at most one dot, or a dot followed by digits. For single
            // keystrokes this means digits and a dot, and a second dot is refused when the box
            // already has one. Example: typing a dot into 1.2 is blocked, 5 is allowed and a
            // letter is blocked.
            var regex = new Regex("^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");

            if (regex.IsMatch(e.Text))
            {
                if (e.Text == "." && ((TextBox)sender).Text.Contains(e.Text))
                {
                    e.Handled = true;
                }
                else
                {
                    // For normal operation
                    e.Handled = false;
                }
            }
            else
            {
                // For invalid input
                e.Handled = true;
            }
        }// textBoxAllow2DP_PreviewTextInput()
        /// <summary>
        /// Handle LostFocus for Qty.
        /// </summary>
        void txtQty_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // The focus flag is cleared first, so the reformatting below is not treated as
                // typing. The group separators removed on GotFocus are put back, then totals are
                // checked and refreshed.
                mblnFocusQty = false;
                gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.QtyDP);
                UpdateTotal(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// txtQty_LostFocus()
        /// <summary>
        /// Print doc.
        /// </summary>
        async void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await HandlePrint(sender, e, (int)gVar.ENUM_PRINT_TYPES.PRINT_TYPE_PRINTER);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// btnPrint_Click()
        /// <summary>
        /// Handle txtThisPayment_LostFocus
        /// </summary>
        void txtThisPayment_LostFocus(object sender, RoutedEventArgs e)
        {
            // An emptied box is filled with 0.
            if ((sender as TextBox).Text.Trim().Length <= 0)
            {
                (sender as TextBox).Text = "0";
            }
        }// txtThisPayment_LostFocus()
        /// <summary>
        /// txtQty_GotFocus.
        /// </summary>
        void txtQty_GotFocus(object sender, RoutedEventArgs e)
        {
            // The focus flag enables txtQty_TextChanged. Separators are removed so the number can
            // be edited and parsed, and the text is selected so typing replaces it.
            mblnFocusQty = true;

            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
            GridClass.SelectAllText(sender, e);
        }// txtQty_GotFocus()
        /// <summary>
        /// Handle KeyDown for displayed price.
        /// </summary>
        void txtDisplayedPrice_KeyDown(object sender, KeyEventArgs e)
        {
            // gFun.AllowTextBoxDecimal decides whether the key is blocked, using the price decimal
            // count.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.PriceDP);
        }
        /// <summary>
        /// Open PO query on Tab.
        /// </summary>
        void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, (int)MsgId.PurchaseOrderList);
        }// btnQuery_Click()
        /// <summary>
        /// btnPrinterSettings_Click.
        /// </summary>
        void btnPrinterSettings_Click(object sender, RoutedEventArgs e)
        {
            // Opens the printer setup dialog modally for purchase-order documents.
            PrinterSetupWindow oWindow = new PrinterSetupWindow();
            oWindow.Owner = (MainWindow)Window.GetWindow(this);
            oWindow.ReceiverData((int)MsgId.PurchaseOrder);
            oWindow.ShowDialog();
        }// btnPrinterSettings_Click()
        /// <summary>
        /// Handle Key-down event for Qty.
        /// </summary>
        void txtQty_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.QtyDP);
        }
        /// <summary>
        /// Handle txtDeposit_TextChanged.
        /// </summary>
        void txtDeposit_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Every deposit change shows or hides the payment-mode combo.
                UpdateDespositRate();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// txtDeposit_TextChanged()
        /// <summary>
        /// Check if deposit is zero or not and set visibility of cboPaymentMode.
        /// </summary>
        void UpdateDespositRate()
        {
            try
            {
                // Returns early while cboPaymentMode does not exist yet.
                if (cboPaymentMode == null)
                {
                    return;
                }

                string strTemp;
                strTemp = txtDeposit.Text.Trim().ToString();

                // A non-zero deposit shows the payment mode, which Save then requires; an empty
                // box or 0 hides it. Text that is not a number throws and is reported.
                if (strTemp.Length > 0 && decimal.Parse(strTemp) != 0)
                {
                    cboPaymentMode.Visibility = Visibility.Visible;
                }
                else
                {
                    cboPaymentMode.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// UpdateDespositRate()
        /// <summary>
        /// Copy Vouhcer No. 
        /// </summary>
        void txtVoucherNo_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clicking the voucher number copies it and shows a small tooltip, which MouseLeave
            // closes.
            sysFun.CopyAndShowTooltip((sender as TextBlock).Text);
        }// txtVoucherNo_MouseLeftButtonDown()
        /// <summary>
        /// Hide the small tooltip when cursor leaves the voucher no.
        /// </summary>
        void txtVoucherNo_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }// txtVoucherNo_MouseLeave()
        /// <summary>
        /// Set marge on output, Keep at READ as it always is.
        /// </summary>
        void chkMergeSameItem_Checked(object sender, RoutedEventArgs e)
        {
            // Stores the merge choice per user under marge_output_po.
            sysFun.WriteIniByMsgIDAndUser(101, "marge_output_po", "1");
        }// chkMergeSameItem_Checked()
        /// <summary>
        /// Set marge on output, Keep at READ as it always is.
        /// </summary>
        void chkMergeSameItem_Unchecked(object sender, RoutedEventArgs e)
        {
            sysFun.WriteIniByMsgIDAndUser(101, "marge_output_po", "0");
        }// chkMergeSameItem_Unchecked()
        /// <summary>
        /// Export to MS Excel.
        /// </summary>
        async void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // When ExcelHelper.HasInstalledMsOffice reports false, nothing is exported.
                if (ExcelHelper.HasInstalledMsOffice() == false)
                {
                    return;
                }

                await HandlePrint(sender, e, (int)gVar.ENUM_PRINT_TYPES.PRINT_TYPE_EXPORT);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// btnExport_Click()
        /// <summary>
        /// Search CS by keyword.
        /// </summary>
        async void cboSupplier_KeyUp(object sender, KeyEventArgs e)
        {
            bool blnNeedSearchFromCollection = false;
            try
            {
                mLastKeyEventSearch = e;

                // Enter searches when nothing is selected or the typed text does not match the
                // selection. Other keys search only when the text is empty. The key event is
                // remembered for cboSupplier_PreviewMouseLeftButtonDown.
                if (e.Key == Key.Return)
                {
                    if (((ComboBox)sender).SelectedValue == null || sysFun.cboCSTextMatch(sender, mcolSuppliers) == false)
                    {
                        blnNeedSearchFromCollection = true;
                    }
                }
                else
                {
                    if (((ComboBox)sender).Text.Trim().Length <= 0)
                    {
                        blnNeedSearchFromCollection = true;
                    }
                    else
                    {
                        blnNeedSearchFromCollection = false;
                    }
                }

                if (blnNeedSearchFromCollection)
                {
                    // The supplier list is loaded on demand the first time a search needs it.
                    if (mcolSuppliers.Count == 0)
                    {
                        await LoadSuppliers(true, gVar.NeedReloadSupplier);
                    }

                    if (mcolSuppliers.Count > 0)
                    {
                        // Search from collection
                        sysFun.SearchCustomerSupplierOnComboBox(sender, e, mcolSuppliers);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// cboSupplier_KeyUp()
        /// <summary>
        /// Show data before drop down.
        /// </summary>
        async void cboSupplier_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Before the drop-down opens, the list is reloaded if either collection is empty
                // or a refresh flag is set. The combo is bound when it has no source, and a
                // pending search from a key other than Enter is replayed once.
                if (gVar.gcolSuppliers.Count == 0 || mcolSuppliers.Count == 0 || gVar.NeedRefreshSupplier_PO
                    || gVar.NeedReloadSupplier)
                {
                    await LoadSuppliers(true, gVar.NeedReloadSupplier);
                }

                if (cboSupplier.ItemsSource == null || (cboSupplier.Items.Count == 0 && cboSupplier.Text.Trim().Length <= 0))
                {
                    cboSupplier.ItemsSource = mcolSuppliers;
                }

                if (cboSupplier.SelectedValue == null && mLastKeyEventSearch != null && mLastKeyEventSearch.Key != Key.Return)
                {
                    sysFun.SearchCustomerSupplierOnComboBox(sender, mLastKeyEventSearch, mcolSuppliers);
                    mLastKeyEventSearch = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// cboSupplier_PreviewMouseLeftButtonDown()
        /// <summary>
        /// Handle txtDeposit_GotFocus.
        /// </summary>
        void txtDeposit_GotFocus(object sender, RoutedEventArgs e)
        {
            // Separators are removed so the deposit can be edited and parsed.
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
        }// txtDeposit_GotFocus()
        /// <summary>
        /// Handle txtDeposit_LostFocus.
        /// </summary>
        void txtDeposit_LostFocus(object sender, RoutedEventArgs e)
        {
            // Group separators are shown again at the amount decimals.
            gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.AmountDP);
        }// txtDeposit_LostFocus()
        /// <summary>
        /// Handle KeyDown for Deposit.
        /// </summary>
        void txtDeposit_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.AmountDP);
        }// txtDeposit_KeyDown()
        /// <summary>
        /// txtTotalAmountAfterDiscount_LostFocus.
        /// </summary>
        void txtTotalAmountAfterDiscount_LostFocus(object sender, RoutedEventArgs e)
        {

        }// txtTotalAmountAfterDiscount_LostFocus()
        /// <summary>
        /// UserControl_Unloaded.
        /// </summary>
        void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {

        }// UserControl_Unloaded()
        /// <summary>
        /// Create PO.
        /// </summary>
        void btnNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The current form is cleared, then MainWindow.OpenTab is asked to open a purchase
                // order in add mode.
                ClearData();

                // Set default Date
                dateVoucher.SelectedDate = DateTime.Now;

                int intNewOpType = (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD;// 1 = gVar.ENUM_OP_TYPE.OP_TYPE_ADD, 2 = gVar.ENUM_OP_TYPE.OP_TYPE_EDIT, 3 = gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY, 6 = gVar.ENUM_OP_TYPE.OP_TYPE_FROM_SALES_ORDER_TO_PO

                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, (int)MsgId.PurchaseOrder, intNewOpType);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// btnNew_Click()
        /// <summary>
        /// Update PO status based on the received qty of its details.
        /// </summary>
        public static async Task<bool> UpdatePOStatus(MySqlTransaction tran, string strPOID)
        {
            // Reads every po_detail row of the order. The status is OPEN when the total received
            // is 0 or less, CLOSE when every line has received at least its quantity, and
            // UNFINISHED otherwise. Example: quantities 5, 5, 5 with 5, 2, 0 received give a total
            // of 7 and one complete line of three, so UNFINISHED. An order with no lines counts as
            // OPEN.
            bool success = false;
            string sql, strQty, strReceivedQty;

            int intStatus = -1;
            int intCount = 0;
            int intCountOfShipped = 0;

            decimal decTotalRecivedQty = 0;

            try
            {
                intCount = 0;
                intCountOfShipped = 0;

                sql = "SELECT * FROM po_detail where poid = " + strPOID
                    + " order by row_id ";

                // The reader uses the caller's connection and transaction, so it sees lines
                // written earlier in the same save.
                using (MySqlCommand cmd = new MySqlCommand(sql, tran.Connection, tran))
                {
                    cmd.CommandTimeout = 100;
                    using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                    {
                        while (await dr.ReadAsync())
                        {
                            intCount += 1;

                            strQty = dr["qty"].ToString();
                            strReceivedQty = dr["rec_qty"].ToString();

                            decTotalRecivedQty += gFun.MyRound(decimal.Parse(strReceivedQty), gVar.SysPara.QtyDP);

                            if (decimal.Parse(strReceivedQty) >= decimal.Parse(strQty))
                            {
                                intCountOfShipped += 1;
                            }
                        }
                    }// using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                }// using (MySqlCommand cmd = new MySqlCommand(sql, conn, tran)) 

                if (decTotalRecivedQty <= 0)
                {
                    intStatus = (int)EnumSalesOrderStatus.OPEN;
                }
                else
                {
                    if (intCountOfShipped >= intCount)
                    {
                        intStatus = (int)EnumSalesOrderStatus.CLOSE;
                    }
                    else
                    {
                        intStatus = (int)EnumSalesOrderStatus.UNFINISHED;
                    }
                }

                sql = "Update po set status_id=" + intStatus.ToString() + " where poid=" + strPOID;
                if (await MySqlUtil.ExecuteNonQueryAsync(sql, tran) < 0)
                {
                    return false;
                }

                success = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return success;
        }// UpdatePOStatus()
        /// <summary>
        /// Save PO and PO Detail.
        /// </summary>
        async Task<bool> Save(bool blnShowMsgOfSuccess = true, bool blnSetCursorToBeNull = true, bool blnIsClickedSaveAndNewButton = false,
            bool blnIsClickedSaveButton = false)
        {
            string strSupplierID, strBuyerID, strPayerID = "-1", strVoucherDate,
                strVoucherNo = "", strShipDate, strDesc, strPaymentModeID = "-1";

            bool success = false;
            bool blnFinalSuccess = false;
            string strExRate;

            try
            {
                // Checks run in this order: supplier and rate, purchaser, ship date, voucher date,
                // at least one goods row, deposit and payment mode, maximum total, exchange rate.
                // Each failure shows a message and returns false before anything is written.
                if (IsValidCSAndExRate() == false)
                {
                    return false;
                }

                strSupplierID = cboSupplier.SelectedValue.ToString();

                if (cboPurchaser.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30217"));
                    return false;
                }
                strBuyerID = cboPurchaser.SelectedValue.ToString();
                strPayerID = strBuyerID;

                if (dateShip.SelectedDate.HasValue == false)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30221"));
                    return false;
                }
                strShipDate = gFun.FormatDate(dateShip.SelectedDate.Value);

                if (dateVoucher.SelectedDate.HasValue == false)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30224"));
                    return false;
                }
                strVoucherDate = gFun.FormatDate(dateVoucher.SelectedDate.Value);

                // Empty rows are removed before the check, so a grid holding only the empty row
                // counts as having no goods.
                sysFun.RemoveEmptyRows(mcolGoodsChose);
                if (mcolGoodsChose.Count <= 0 || (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30218"));
                    return false;
                }

                strDesc = txtDesc.Text.Trim();

                decimal decDeposit;
                // An empty deposit box is treated as 0 and shown as 0.
                if (txtDeposit.Text.Trim().Length <= 0)
                {
                    txtDeposit.Text = "0";
                    decDeposit = 0;
                }
                else
                {
                    decDeposit = decimal.Parse(txtDeposit.Text.Trim());
                }

                // A payment mode is required only when the combo is shown and the deposit is
                // non-zero; otherwise -1 is passed.
                if (cboPaymentMode.Visibility == Visibility.Visible
                    && decDeposit != 0)
                {
                    if (cboPaymentMode.SelectedValue == null)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30024"));
                        return false;
                    }

                    strPaymentModeID = cboPaymentMode.SelectedValue.ToString();
                }

                // sysFun.IsOverMaxAmount checks the parsed footer total and stops the save when it
                // reports true.
                if (sysFun.IsOverMaxAmount(decimal.Parse(txtTotalAmount.Text), true))
                {
                    return false;
                }

                int intCurrencyID;

                // With multi-currency purchases, the supplier's currency and a non-zero rate are
                // stored; otherwise the primary currency at rate 1.
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    intCurrencyID = moCSCurreny.CurrencyID;

                    if (moCSCurreny.ExRate == 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11382"));
                        return false;
                    }

                    strExRate = gFun.StandardSQLNumber(moCSCurreny.ExRate.ToString());
                }
                else
                {
                    intCurrencyID = gVar.PrimaryCurrency.CurrencyID;
                    strExRate = "1";
                }

                // Update Total
                UpdateTotal(true);

                // Totals were recomputed just above because SavePO reads them from the footer
                // boxes. Both save buttons stay disabled until finally enables them again.
                Mouse.OverrideCursor = Cursors.Wait;
                btnSaveAndNew.IsEnabled = false;
                btnSave.IsEnabled = false;

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlTransaction tran = conn.BeginTransaction())
                    {
                        try
                        {
                            // do { } while (false) lets any failed step break out to the rollback
                            // below. success is set only after the last step passes.
                            do
                            {
                                if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD
                                    || mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_FROM_SALES_ORDER_TO_PO)
                                {
                                    // New and converted orders get a voucher number from
                                    // sysFun.GetNewDocNo inside the transaction; a null or empty
                                    // number ends the attempt.
                                    strVoucherNo = await sysFun.GetNewDocNo(tran, gVar.gstrOwnerID, gVar.gUser.UserID, dateVoucher.SelectedDate.Value, INDEX_TAX);

                                    if (strVoucherNo == null)
                                    {
                                        break;
                                    }
                                    else if (strVoucherNo.Length <= 0)
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    strVoucherNo = txtVoucherNo.Text;
                                }

                                if (await SavePO(tran, strSupplierID, strVoucherDate, strShipDate, strDesc, strVoucherNo, strBuyerID, decDeposit, strPaymentModeID,
                                    intCurrencyID, strExRate) >= 0)
                                {
                                    string strPOID;

                                    if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD
                                        || mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_FROM_SALES_ORDER_TO_PO)
                                    {
                                        // The new header's id is found by voucher number and
                                        // supplier, newest first. The query runs inside the same
                                        // transaction, so the uncommitted row is visible.
                                        strPOID = await MySqlUtil.GetSingleValueAsync("select poid from po"
                                            + " where voucher_no=" + gFun.SngQuote(strVoucherNo) + " and supplier_id=" + strSupplierID + " order by poid desc limit 0,1 ", tran);

                                        mstrPOID = strPOID;
                                    }
                                    else
                                    {
                                        strPOID = mstrPOID;
                                    }

                                    // Steps run in order: lines, merged lines for orders linked to
                                    // sales orders, the payment through
                                    // sysFun.SavePurchasePayment, optional latest purchase prices,
                                    // a status recompute for edited orders no longer open, and
                                    // sales-order purchased quantities.
                                    if (await SavePODetail(tran, strSupplierID, strPOID, intCurrencyID, strExRate) >= 0)
                                    {
                                        // Detail Merge Table
                                        if (mblnIsFromSO == false || await SavePODetailMerge(tran, strPOID, intCurrencyID, strExRate) >= 0)
                                        {

                                            // PO Deposit
                                            if (await sysFun.SavePurchasePayment((int)MsgId.PurchaseOrder, mintOpType, tran, strPOID, strSupplierID, dateVoucher.SelectedDate.Value,
                                                strVoucherDate, strVoucherNo, decDeposit, strPaymentModeID, strPayerID, INDEX_SO_ORDER_QTY, strPOID, strPOID, intCurrencyID, strExRate) >= 0)
                                            {
                                                // Update latest Purchase Price
                                                if (gVar.SysPara.AutoUpdatePurchasePrice)
                                                {
                                                    string strCompareToDate = gFun.FormatDateTime(dateVoucher.SelectedDate.Value, false, true);
                                                    // A result of 0 or less from
                                                    // UpdateLatestPurchasePrice ends the attempt.
                                                    if (await PurchaseClass.UpdateLatestPurchasePrice(tran, mcolGoodsChose, strCompareToDate, mintOpType, moCSCurreny) <= 0)
                                                    {
                                                        break;
                                                    }
                                                }

                                                if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT)
                                                {
                                                    // The status is recomputed only for edited orders
                                                    // whose stored status is not OPEN.
                                                    string strStatusID = await MySqlUtil.GetSingleValueAsync("select status_id from po where poid=" + strPOID, tran);

                                                    if (strStatusID != null && strStatusID.Length > 0 && int.Parse(strStatusID) != (int)EnumSalesOrderStatus.OPEN)
                                                    {
                                                        if (await UpdatePOStatus(tran, strPOID) == false)
                                                        {
                                                            break;
                                                        }
                                                    }
                                                }

                                                // For orders linked to sales orders, the purchased
                                                // quantities on the sales-order lines are updated
                                                // from the current rows.
                                                if (mblnIsFromSO == false || await PurchaseToSOClass.UpdatePurchaedQtyForSO(tran, mcolGoodsChose) >= 0)
                                                {
                                                    // Backup tax rate for customer/suppliers
                                                    if (gVar.SysPara.EnabledPurchaseTax
                                                        && mstrSupplierID != null
                                                        && mstrSupplierID.Length > 0)
                                                    {
                                                        // The first row's tax rate is remembered for the
                                                        // supplier, and LoadDataFromSO reads it back as the
                                                        // starting rate.
                                                        sysFun.WriteIniByIDAndUser("TAX_RATE_PURCHASE", mstrSupplierID, mcolGoodsChose[0].TaxRate);
                                                    }
                                                    success = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            } while (false);

                            if (success)
                            {
                                // Commit
                                await tran.CommitAsync();
                            }
                            else
                            {
                                await tran.RollbackAsync();
                            }
                        }
                        catch
                        {
                            // An exception inside the transaction rolls it back and is rethrown to
                            // the outer catch, which shows the message.
                            await tran.RollbackAsync();
                            throw;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The cursor is left as it is when the caller asks, as HandlePrint does because it
                // goes on working.
                if (blnSetCursorToBeNull)
                {
                    Mouse.OverrideCursor = null;
                }

                btnSaveAndNew.IsEnabled = true;
                btnSave.IsEnabled = true;

                if (success)
                {
                    // Raises the global refresh flags for order queries, supplier statements and
                    // dues, receipts, payments and the running account.
                    gVar.NeedRefreshPOQuery = true;
                    gVar.NeedRefreshStatement_SupplierStatement = true;
                    gVar.NeedRefreshData_SupplierDue = true;
                    gVar.NeedRefreshReceiveItemsQuery = true;
                    gVar.NeedRefreshPaymentReceiveItems = true;
                    gVar.NeedRefreshMakePaymentQuery = true;
                    gVar.NeedRefreshRunningAccount = true;

                    if (mblnIsFromSO)
                    {
                        gVar.NeedRefreshPurchaseAdvise = true;
                    }

                    blnFinalSuccess = true;

                    // After a successful save, Save-and-New clears a new order, Save reloads it in
                    // edit mode, and a converted order always switches to edit mode. An edited
                    // order reloads its lines when any row still has no detail id, then takes a
                    // new baseline hash.
                    if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
                    {
                        if (blnIsClickedSaveAndNewButton)
                        {
                            ClearData();
                        }
                        else if (blnIsClickedSaveButton)
                        {
                            mstrPOID = await GetIDAfterAdd();
                            await ChangeFromAddToEdit();
                        }
                    }
                    else if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_FROM_SALES_ORDER_TO_PO)
                    {
                        await ChangeFromAddToEdit();
                    }
                    else if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT)
                    {
                        // Newly inserted rows have no DetailID yet. Reloading gives them their
                        // database ids, so the next save updates them instead of inserting them
                        // again.
                        if (SalesClass.ExistNullRowIDOfDocDetail(mcolGoodsChose))
                        {
                            await sysFun.LoadDocDetailsFromDB((int)MsgId.PurchaseOrder, mintOpType, mstrPOID, moCSCurreny, mcolGoodsChose, mcolGoodsRemove, false, false);

                            mcolGoodsOriginal = sysFun.CopymcolGoodsChose(mcolGoodsChose);

                            mintSN = mcolGoodsChose.Count;
                        }

                        mstrOldFlagSave = GetFlagForNeedSave();
                    }

                    if (blnShowMsgOfSuccess)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                    }
                }
            }
            return blnFinalSuccess;
        }// Save()
        /// <summary>
        /// ChangeFromAddToEdit
        /// </summary>
        async Task ChangeFromAddToEdit()
        {
            // Renames the open purchase-order tab and reloads this control in edit mode for
            // mstrPOID, which the caller must have set.
            try
            {
                // Change
                int intCurSelectedIndex;

                intCurSelectedIndex = (int)MsgId.PurchaseOrder;
                MainWindow oMainWindow = (MainWindow)Window.GetWindow(this);

                string strTitle = gFun.ReadTextFromLanguage("10491");
                oMainWindow.TabIsOpened(intCurSelectedIndex).Header = strTitle;

                // Display data
                await InitAsync((int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT, mstrPOID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// ChangeFromAddToEdit()
        /// <summary>
        /// ResetAfterSaveSO.
        /// </summary>
        void ResetAfterSaveSO(string strPOID, string strVoucherNo)
        {
            // Switches the in-memory state to edit mode for a saved order linked to sales orders,
            // without reloading. Removed rows are cleared, a new baseline hash is taken and the
            // voucher number is shown. Every row is marked as existing, so the next save updates
            // it.
            try
            {
                mblnIsFromSO = true;
                mintOpType = (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT;
                mstrPOID = strPOID;

                // Clear all record that have been deleted because we have updated 'PurchasedQty' on SO 
                mcolGoodsRemove.Clear();
                mstrOldFlagSave = GetFlagForNeedSave();

                txtVoucherNo.Text = strVoucherNo;
                spVoucherNo.Visibility = Visibility.Visible;

                for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    mcolGoodsChose[intI].IsNewAdded = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// ResetAfterSaveSO()
        /// <summary>
        /// txtItemTaxRate_TextChanged
        /// </summary>
        void txtItemTaxRate_TextChanged(object sender, TextChangedEventArgs e)
        {
            int intI;
            string strTag, strNewTaxRate;

            bool blnNeedPicClass = false;

            try
            {
                // Runs only while the tax-rate box has focus and is not empty. With chkSameTaxRate
                // checked, every goods row gets the new rate and DispalyedPriceClass recalculates
                // once per row. Otherwise only the row whose SN matches the box Tag is
                // recalculated, and the loop stops there.
                if (mblnFocusItemTaxRate == false)
                {
                    return;
                }

                strNewTaxRate = (sender as TextBox).Text.Trim().ToString();

                if (strNewTaxRate.Length <= 0)
                {
                    return;
                }

                strTag = (sender as TextBox).Tag.ToString();
                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        if (chkSameTaxRate.IsChecked == true)
                        {
                            blnNeedPicClass = true;
                        }
                        else
                        {
                            if (mcolGoodsChose[intI].SN.Equals(strTag))
                            {
                                blnNeedPicClass = true;
                            }
                        }

                        if (blnNeedPicClass)
                        {
                            if (chkSameTaxRate.IsChecked == true)
                            {
                                mcolGoodsChose[intI].TaxRate = strNewTaxRate;
                            }

                            DispalyedPriceClass.txtItemTaxRate_TextChanged(sender, ref mcolGoodsChose, mintIsTaxInclusive, 2);

                            if (chkSameTaxRate.IsChecked == false)
                            {
                                break;
                            }
                        }
                    }
                }
                UpdateTotal(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// txtItemTaxRate_TextChanged()
        /// <summary>
        /// txtItemTaxRate_GotFocus
        /// </summary>
        void txtItemTaxRate_GotFocus(object sender, RoutedEventArgs e)
        {
            // The focus flag enables txtItemTaxRate_TextChanged, and the text is selected for
            // overtyping.
            mblnFocusItemTaxRate = true;
            GridClass.SelectAllText(sender, e);
        }// txtItemTaxRate_GotFocus()
        /// <summary>
        /// txtItemTaxRate_LostFocus
        /// </summary>
        void txtItemTaxRate_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusItemTaxRate = false;
            // Totals are refreshed with per-row checks once editing of the rate ends.
            UpdateTotal(true);
        }// txtItemTaxRate_LostFocus()
        /// <summary>
        /// Set tax rate same on all items?
        /// </summary>
        void chkSameTaxRate_Checked(object sender, RoutedEventArgs e)
        {
            // Stores the per-user SAME_TAX_RATE_PURCHASE preference.
            sysFun.WriteIniByMsgIDAndUser((int)MsgId.PurchaseOrder, "SAME_TAX_RATE_PURCHASE", "1");
        }// chkSameTaxRate_Checked()
        /// <summary>
        /// Set tax rate same on all items?
        /// </summary>
        void chkSameTaxRate_Unchecked(object sender, RoutedEventArgs e)
        {
            sysFun.WriteIniByMsgIDAndUser((int)MsgId.PurchaseOrder, "SAME_TAX_RATE_PURCHASE", "0");
        }// chkSameTaxRate_Unchecked()
        /// <summary>
        /// Update active Payment Mode.
        /// </summary>
        void cboPaymentMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Remembers the last chosen payment mode for the user.
            if (cboPaymentMode.SelectedValue != null)
            {
                sysFun.WriteIniByMsgIDAndUser((int)MsgId.PurchaseOrder, "PAYMENT_MODE", cboPaymentMode.SelectedValue.ToString());
            }
        }// cboPaymentMode_SelectionChanged()
        /// <summary>
        /// Update active Purchaser.
        /// </summary>
        void cboPurchaser_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Remembers the last chosen purchaser for the user.
            if ((sender as ComboBox).SelectedValue != null)
            {
                sysFun.WriteIniByMsgIDAndUser(99, "PURCHASER", (sender as ComboBox).SelectedValue.ToString());
            }
        }// cboPurchaser_SelectionChanged()
        /// <summary>
        /// txtExRate_LostFocus.
        /// </summary>
        void txtExRate_LostFocus(object sender, RoutedEventArgs e)
        {
        }// txtExRate_LostFocus()
        /// <summary>
        /// Handle KeyDown for tax rate.
        /// </summary>
        void txtTaxRate_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.TaxRateDP);
        }// txtTaxRate_KeyDown()
        /// <summary>
        /// HandleModfiyExRate
        /// </summary>
        void HandleModfiyExRate()
        {
            try
            {
                // Only users with exchange-rate edit rights, or admins, get the dialog. It
                // receives the currency, supplier, rows and tax mode. After it closes, the box
                // shows the resulting rate, or stays empty for 0.
                if (gVar.gUser.EditExRate == 1 || gVar.gUser.IsAdmin == 1)
                {
                    CurrencyChangeExRateFromDoc oWindow = new CurrencyChangeExRateFromDoc();
                    oWindow.Owner = (MainWindow)Window.GetWindow(this);
                    oWindow.InitAsync((int)MsgId.PurchaseOrder, moCSCurreny, moCS, mcolGoodsChose, mintIsTaxInclusive);

                    oWindow.ShowDialog();

                    if (moCSCurreny.ExRate == 0)
                    {
                        txtExRate.Text = "";
                    }
                    else
                    {
                        txtExRate.Text = moCSCurreny.ExRate.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// HandleModfiyExRate()
        /// <summary>
        /// imgModifyExRate_MouseLeftButtonDown
        /// </summary>
        void imgModifyExRate_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                HandleModfiyExRate();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// imgModifyExRate_MouseLeftButtonDown()
        /// <summary>
        /// Handle cboSupplier_GotFocus
        /// </summary>
        void cboSupplier_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focus flag for cboSupplier_SelectionChanged.
            mblnFocusCS = true;
        }// cboSupplier_GotFocus()
        /// <summary>
        /// Handle cboSupplier_LostFocus
        /// </summary>
        void cboSupplier_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusCS = false;
        }// cboSupplier_LostFocus()
        /// <summary>
        /// Handle LostFocus for displayed price.
        /// </summary>
        void txtDisplayedPrice_LostFocus(object sender, RoutedEventArgs e)
        {
            // The price focus flag is cleared before separators are put back, then totals are
            // refreshed with per-row checks.
            mblnFocusUnitPrice = false;
            gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.PriceDP);
            UpdateTotal(true);
        }// txtDisplayedPrice_LostFocus()
        /// <summary>
        /// Add an empty row.
        /// </summary>
        void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Inserts an empty row at the position given by the SN in the image Tag;
            // sysFun.InsertRow receives mintSN by reference.
            sysFun.InsertRow(grd, mcolGoodsChose, (sender as Image).Tag.ToString(), ref mintSN, 2,
                "txtQty", txtTotalRows, "1");
        }// imgAdd_MouseLeftButtonDown()
        /// <summary>
        /// Show popup: Search Goods.
        /// </summary>
        void txtGoodsName_TextChanged(object sender, TextChangedEventArgs e)
        {
            int intIndex;

            try
            {
                // Typing a goods name searches in the popup, but only after the first load, while
                // the box has focus, and when supplier and rate are valid. The box Tag holds the
                // row SN used to locate the row.
                if (mblnIsFirstTimeLoading)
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

                mtxtCurGoodsName = sender as TextBox;
                string strGoodsName = (sender as TextBox).Tag.ToString();
                intIndex = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, strGoodsName);

                GridClass.SearchTextBox_TextChanged(sender as TextBox, grd, intIndex, popSearchGoods, lsvSearchGoods, spResult,
                    txtCurPage, txtTotalPage, txtTotalRecords, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// txtGoodsName_TextChanged()
        /// <summary>
        /// Handle PreviewMouseWheel for ScrollViewer Main.
        /// </summary>
        void scrMain_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The page scrolls only when neither the goods popup nor any combo drop-down is open,
            // so the wheel keeps working inside them.
            if (popSearchGoods.IsOpen == false && IsDropDownOpen() == false)
            {
                sysFun.ScrollViewerPreviewMouseWheel(sender, e);
            }
        }// scrMain_PreviewMouseWheel()
        /// <summary>
        /// Check if Drop down of combobox on this UC is open? If yes, disable the scroll for outside.
        /// </summary>
        bool IsDropDownOpen()
        {
            bool blnResult = false;

            try
            {
                // Only the supplier, purchaser and payment-mode combos are checked.
                if (cboSupplier.IsDropDownOpen)
                {
                    return true;
                }
                if (cboPurchaser.IsDropDownOpen)
                {
                    return true;
                }
                if (cboPaymentMode.IsDropDownOpen)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnResult;
        }// IsDropDownOpen()
        /// <summary>
        /// Handle PreviewKeyDownEvent for GoodsName.
        /// </summary>
        void txtGoodsName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int intIndex;

            // Key navigation into the popup is handled by GridClass, after the same supplier and
            // rate check.
            if (IsValidCSAndExRate() == false)
            {
                return;
            }

            intIndex = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, (sender as TextBox).Tag.ToString());

            GridClass.HandletxtGoodsNamePreviewDown(sender, e, grd, intIndex, popSearchGoods, lsvSearchGoods, spResult,
                txtCurPage, txtTotalPage, txtTotalRecords, false);
        }// txtGoodsName_PreviewKeyDown()
        /// <summary>
        /// Handle GotFocus for GoodsName.
        /// </summary>
        void txtGoodsName_GotFocus(object sender, RoutedEventArgs e)
        {
            // Records the box and its row SN, so a popup pick lands in that row. A box without a
            // Tag gives -1.
            mblnFoucusGoodsName = true;
            mtxtCurGoodsName = sender as TextBox;

            if ((sender as TextBox).Tag != null)
            {
                mintSNPopup = int.Parse((sender as TextBox).Tag.ToString());
            }
            else
            {
                mintSNPopup = -1;
            }

            GridClass.SelectAllText(sender, e);
        }// txtGoodsName_GotFocus()
        /// <summary>
        /// Handle LostFocus for GoodsName.
        /// </summary>
        void txtGoodsName_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFoucusGoodsName = false;
        }// txtGoodsName_LostFocus()
        /// <summary>
        /// HandleConfirmGoodsPopup()/
        /// </summary>
        async Task HandleConfirmGoodsPopup()
        {
            // Confirms the highlighted popup goods for the row of mtxtCurGoodsName. If AddToCart
            // fails, the popup stays open and scrolls to its first item.
            bool blnReplaceOldData = false;
            try
            {
                if (mstrGoodsIDOnListView != null)
                {
                    string strSN;
                    int intIndex;
                    strSN = mtxtCurGoodsName.Tag.ToString();

                    intIndex = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, strSN);
                    blnReplaceOldData = mcolGoodsChose[intIndex].GoodsID != null;

                    // Ids are compared as integers, so 07 and 7 count as the same goods. Picking
                    // the goods the row already holds only closes the popup and puts back the
                    // row's name when the box is empty or still shows it.
                    if (blnReplaceOldData && int.Parse(mstrGoodsIDOnListView) == int.Parse(mcolGoodsChose[intIndex].GoodsID))
                    {
                        popSearchGoods.IsOpen = false;

                        if (mtxtCurGoodsName.Text.Trim().Length <= 0 || mcolGoodsChose[intIndex].GoodsName.Equals(mtxtCurGoodsName.Text.Trim()))
                        {
                            mtxtCurGoodsName.Text = mcolGoodsChose[intIndex].GoodsName;
                        }

                        mtxtCurGoodsName.Focus();
                        return;
                    }

                    if (await AddToCart(mstrGoodsIDOnListView, 1, false, 1, true, mintSNPopup))
                    {
                        // When the filled row was empty before and is the last row, an empty row
                        // is appended and focus moves to a quantity box. When goods were replaced,
                        // focus stays on the name box.
                        if (blnReplaceOldData == false && mcolGoodsChose[mcolGoodsChose.Count - 1].GoodsID != null)
                        {
                            intIndex = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, mintSN.ToString());

                            sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, 2, txtTotalRows, 1, false);
                            sysFun.FocusTextBoxOnGrid(grd, intIndex, "txtQty");
                        }
                        else
                        {
                            mtxtCurGoodsName.Focus();
                        }
                        sysFun.UpdateAllRowNo(mcolGoodsChose);
                        lsvSearchGoods.ItemsSource = null;
                        popSearchGoods.IsOpen = false;
                    }
                    else
                    {
                        popSearchGoods.IsOpen = true;
                        GridClass.ListViewScrollIntoRow(lsvSearchGoods, 0, true);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// HandleConfirmGoodsPopup()
        /// <summary>
        /// Specific actions for (PreviewKeyDown) event of the Result (Search Goods)
        /// </summary>
        void lsv_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys in the result list are handled by GridClass, which receives the list, the popup
            // and the current name box.
            GridClass.ListViewPreviewKeyDown(lsvSearchGoods, popSearchGoods, mtxtCurGoodsName, e);
        }// lsv_PreviewKeyDown()
        /// <summary>
        /// Specific actions for (MouseDoubleClick) event of the Result (Search Goods).
        /// </summary>
        async void lsv_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            await HandleConfirmGoodsPopup();
        }// lsv_MouseDoubleClick()
        /// <summary>
        /// Specific actions for (KeyDown) event of the Result (Search Goods).
        /// </summary>
        async void lsv_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter confirms the highlighted goods in the same way as a double-click.
            if (e.Key == Key.Return)
            {
                await HandleConfirmGoodsPopup();
            }
        }// lsv_KeyDown()
        /// <summary>
        /// Specific actions for (SelectionChanged) event of the Result (Search Goods).
        /// </summary>
        void lsv_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the highlighted goods id returned by GridClass.lsv_SelectionChanged for
            // HandleConfirmGoodsPopup.
            mstrGoodsIDOnListView = GridClass.lsv_SelectionChanged(sender);
        }// lsv_SelectionChanged()
        /// <summary>
        /// Save.
        /// </summary>
        async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Shows the success message. For a new order, the control then reloads in edit mode.
            await Save(true, true, false, true);
        }// btnSave_Click()
        /// <summary>
        /// Copy Cell.
        /// </summary>
        void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }// mnuitemCopyCell_Click()
        /// <summary>
        /// Hide the small tooltip when cursor leaves the grid.
        /// </summary>
        void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }// grd_MouseLeave()
        /// <summary>
        /// Add new supplier.
        /// </summary>
        async void imgAddSupplier_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The last-added id is cleared so that only a supplier created in this dialog gets
                // selected. When the dialog sets gVar.NeedReloadSupplier, the list reloads and the
                // new supplier is applied without a price-update prompt.
                gVar.gstrSupplierIDLastAdded = null;

                SupplierSetupWindow oWindow = new SupplierSetupWindow();
                oWindow.Owner = Window.GetWindow(this);
                await oWindow.InitAsync((int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD);
                oWindow.ShowDialog();

                if (gVar.NeedReloadSupplier)
                {
                    await LoadSuppliers(true, gVar.NeedReloadSupplier);

                    // Jump to the new CS
                    if (gVar.gstrSupplierIDLastAdded != null)
                    {
                        cboSupplier.SelectedValue = gVar.gstrSupplierIDLastAdded;

                        HandlecboSupplierSelectionChange(false);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// imgAddSupplier_MouseLeftButtonDown()
        /// <summary>
        ///  Handle TextChanged for displayed price and re-calc. for amount.
        /// </summary>
        void txtDisplayedPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // A row is recalculated from a typed price only while the price box has focus.
                // Totals are refreshed without per-row checks here; those run on LostFocus.
                if (mblnFocusUnitPrice == false)
                {
                    return;
                }

                DispalyedPriceClass.txtDiplayedPrice_TextChanged(sender, ref mcolGoodsChose, mintIsTaxInclusive, 2);
                UpdateTotal();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// txtDisplayedPrice_TextChanged()
        /// <summary>
        /// Handle txtDisplayedAmount_GotFocus.
        /// </summary>
        void txtDisplayedAmount_GotFocus(object sender, RoutedEventArgs e)
        {
            // The focus flag enables txtDisplayedAmount_TextChanged. Separators are removed and
            // the text is selected.
            mblnFocusAmount = true;

            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
            GridClass.SelectAllText(sender, e);
        }// txtDisplayedAmount_GotFocus()
        /// <summary>
        /// Handle TextChanged for displayed amount.
        /// </summary>
        void txtDisplayedAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // A row is recalculated from a typed amount only while the amount box has focus,
                // and totals are refreshed without per-row checks.
                if (mblnFocusAmount == false)
                {
                    return;
                }

                DispalyedPriceClass.txtDisplayedAmount_TextChanged(sender, ref mcolGoodsChose, false, mintIsTaxInclusive, 2);
                UpdateTotal();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// txtDisplayedAmount_TextChanged()
        /// <summary>
        /// Handle LostFocus for Amount.
        /// </summary>
        void txtDisplayedAmount_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // The flag is cleared before separators are put back at the amount decimals, then
                // totals are refreshed with per-row checks.
                mblnFocusAmount = false;
                gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.AmountDP);
                UpdateTotal(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// txtDisplayedAmount_LostFocus()
        /// <summary>
        /// cboWarehouse_GotFocus
        /// </summary>
        void cboWarehouseGrd_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocuscboWarehouse = true;
        }// cboWarehouse_GotFocus()
        /// <summary>
        /// cboWarehouse_LostFocus
        /// </summary>
        void cboWarehouseGrd_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocuscboWarehouse = false;
        }// cboWarehouse_LostFocus()
        /// <summary>
        /// Handle SelectionChanged for cboWarehouse.
        /// </summary>
        void cboWarehouseGrd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string strWarehouseIDNew, strSN;
            int intI;
            bool blnExcuated = false;

            try
            {
                // Only a user's choice counts: the combo must be focused, the first load must be
                // over, and an item must be selected. The choice becomes the user's default
                // warehouse. With chkSynWarehouse checked, it is copied to every other enabled
                // goods row whose warehouse differs.
                if (mblnFocuscboWarehouse == false)
                {
                    return;
                }

                if (mblnIsFirstTimeLoading)
                {
                    return;
                }

                if ((sender as ComboBox).SelectedItem == null)
                {
                    return;
                }

                strWarehouseIDNew = ((WarehouseModel)((sender as ComboBox).SelectedItem)).WarehouseID;

                sysFun.WriteIniByMsgIDAndUser((int)MsgId.PurchaseOrder, "DEF_WAREHOUSE_ID", strWarehouseIDNew);

                if ((sender as ComboBox).Tag != null)
                {
                    strSN = (sender as ComboBox).Tag.ToString();
                }
                else
                {
                    return;
                }

                // Synchronize to all
                if (chkSynWarehouse.IsChecked == true)
                {
                    for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                    {
                        if (mcolGoodsChose[intI].GoodsID != null && mcolGoodsChose[intI].IsEnabled
                            && mcolGoodsChose[intI].SN.Equals(strSN) == false
                            && strWarehouseIDNew != mcolGoodsChose[intI].WarehouseID)
                        {
                            if (blnExcuated == false)
                            {
                                blnExcuated = true;
                            }

                            mcolGoodsChose[intI].WarehouseID = strWarehouseIDNew;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// cboWarehouseGrd_SelectionChanged()
        /// <summary>
        /// Handle KeyDown for Amount.
        /// </summary>
        void txtDisplayedAmount_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.AmountDP);
        }// txtDisplayedAmount_KeyDown()
        /// <summary>
        /// Handle GotFocus for unit price.
        /// </summary>
        void txtDisplayedPrice_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusUnitPrice = true;

            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
            GridClass.SelectAllText(sender, e);
        }// txtDisplayedPrice_GotFocus()
        /// <summary>
        /// imgPrevPage_MouseLeftButtonDown.
        /// </summary>
        void imgPrevPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Pages the goods popup backwards, using the current name text as the search.
            GridClass.ListViewPaging((int)gVar.ENUM_MOVE_PAGE.MOVE_PAGE_PREV,
                sender, lsvSearchGoods, txtCurPage, txtTotalPage, txtTotalRecords, mtxtCurGoodsName.Text);
        }// imgPrevPage_MouseLeftButtonDown()
        /// <summary>
        /// imgNextPage_MouseLeftButtonDown.
        /// </summary>
        void imgNextPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Pages the goods popup forwards, using the current name text as the search.
            GridClass.ListViewPaging((int)gVar.ENUM_MOVE_PAGE.MOVE_PAGE_NEXT,
                sender, lsvSearchGoods, txtCurPage, txtTotalPage, txtTotalRecords, mtxtCurGoodsName.Text);
        }// imgNextPage_MouseLeftButtonDown()
        /// <summary>
        /// Handle keydown event.
        /// </summary>
        void grd_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // While the popup is open, the grid's own key handling is skipped.
                if (popSearchGoods.IsOpen == false)
                {
                    GridClass.HandleGridPreviewKeyDown(sender, e);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }// grd_PreviewKeyDown()
        /// <summary>
        /// btnHidePopup_Click.
        /// </summary>
        void btnHidePopup_Click(object sender, RoutedEventArgs e)
        {
            popSearchGoods.IsOpen = false;
        }// btnHidePopup_Click()
        /// <summary>
        /// imgPic_MouseLeftButtonDown
        /// </summary>
        void imgPic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Shows the goods picture through GridClass, passing the current search text and
            // paging boxes.
            GridClass.ShowPic(sender as Image, popSearchGoods, lsvSearchGoods, mtxtCurGoodsName.Text, txtCurPage, txtTotalPage, txtTotalRecords);
        }// imgPic_MouseLeftButtonDown()

        private void grd_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The wheel event is left unhandled so it keeps routing to the enclosing scroll
            // handling.
            e.Handled = false;
        }

        // UpdateShipQtyClass
        class UpdateShipQtyClass
        {
            /// <summary>
            /// Goods id, shipped quantity and unit id, all as text; this is the element type of
            /// mcolUpdateShipQty.
            /// </summary>
            public string GoodsID { get; set; }
            public string ShippedQty { get; set; }
            public string UnitID { get; set; }
        }// UpdateShipQtyClass
    }// PO
}// seltalor.Purchase
