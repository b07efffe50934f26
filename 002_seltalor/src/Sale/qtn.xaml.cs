/*
 * Quotation editor control that adds, edits or views one quotation stored as an sq header and
 * sq_detail lines in MySQL. InitAsync records the mode and id, then LoadDataAsync prepares
 * controls and, for edit or view, reads customers, lines and header in that order. Grid edits pass
 * through focus-gated TextChanged handlers to DispalyedPriceClass and then UpdateTotal, which
 * rebuilds the summary boxes from mcolGoodsChose. Save checks the form and writes the header
 * (SaveQtn) and the lines (SaveDetail) in one transaction. A hashed fingerprint of the form lets
 * printing detect unsaved edits, and mblnIsFirstTimeLoading keeps handlers quiet during loading.
 */
using MaterialDesignThemes.Wpf;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using seltalor.Sales;
using seltalor.Settings;
using seltalor.Util;

namespace seltalor.Sale
{
    public partial class Qtn : UserControl
    {
        public static String mstrCurQtnID = null;
        /// <summary>
        /// Static operation mode shared by all instances: 1 adds a new quotation (insert plus a new
        /// voucher number), 2 edits and 3 views, where CanAddEdit turns every input off. It stays
        /// -1 until InitAsync runs.
        /// </summary>
        public static int mintOpType = -1;

        /// <summary>
        /// Grid column positions passed to helpers that hide, retitle or read columns, so they must
        /// match the column order of the grid. Permission also addresses columns 8 and 9 by raw
        /// number, which are the same positions as INDEX_OFF and INDEX_DISCOUNT_RATE.
        /// </summary>
        const int INDEX_MODEL = 4;
        const int INDEX_SPEC = 5;
        const int INDEX_UNIT_PRICE = 7;
        const int INDEX_OFF = 8;
        const int INDEX_DISCOUNT_RATE = 9;
        const int INDEX_DISC_PRICE = 10;
        const int INDEX_AMOUNT = 11;
        const int INDEX_TAX_RATE = 12;
        const int INDEX_TAX = 13;
        const int INDEX_UDF1 = 15;
        const int INDEX_BARCODE = 20;
        /// <summary>
        /// Last key event seen by cboCustomer_KeyUp. cboCustomer_PreviewMouseLeftButtonDown replays
        /// it into the customer search when the dropdown is clicked with no selection, then clears
        /// it.
        /// </summary>
        KeyEventArgs mLastKeyEventSearch;

        /// <summary>
        /// Read and reset after the goods selection window closes; UpdateTotal runs there only when
        /// this is true.
        /// </summary>
        bool mblnNeedToRefreshTotalQTY = false;

        /// <summary>
        /// Each focus flag is set in a GotFocus handler and cleared in the matching LostFocus. The
        /// TextChanged handlers return while their flag is false, so text written by code (loading,
        /// recalculation, number formatting) does not start another recalculation.
        /// txtOff_TextChanged is gated by mblnFocusDiscRate, the flag of the discount rate box.
        /// </summary>
        bool mblnFocusQty = false;
        bool mblnFocusUnitPrice = false;
        bool mblnFocusDiscRate = false;
        bool mblnFocusDiscPrice = false;
        bool mblnFocusAmount = false;
        bool mblnFocusItemTaxRate = false;
        bool mblnFocusTaxRate = false;

        /// <summary>
        /// Gates txtAdjustment_TextChanged in the same way as the grid focus flags.
        /// </summary>
        bool mblnFocusAdjustment = false;

        /// <summary>
        /// Fingerprints from GetFlagForNeedSave. The old one is taken after loading or saving in
        /// edit mode and the new one by NeedSave. A difference means the form has unsaved edits,
        /// which HandlePrint uses to offer saving before printing.
        /// </summary>
        string mstrOldFlagSave = null;
        string mstrNewFlagSave = null;

        /// <summary>
        /// True while the customer combo has focus. cboCustomer_SelectionChanged runs the full
        /// customer-change handling only then, so selections set by code do not reload addresses or
        /// prices.
        /// </summary>
        bool mblnFocusCS = false;
        /// <summary>
        /// Customer id as of the last load or completed customer change.
        /// HandlecboCustomerSelectionChange compares it with the new choice to decide whether to
        /// offer re-reading prices.
        /// </summary>
        String mstrOldCustomerID = null;

        /// <summary>
        /// Selected customer object, taken from cboCustomer.SelectedItem in ShowCSOtherInfo. It is
        /// passed to the price, unit and exchange-rate helpers so row prices follow the customer.
        /// </summary>
        CSClass moCS = new CSClass();

        /// <summary>
        /// Running serial number handed out to grid rows as their SN; helpers that add rows take it
        /// by ref and advance it. After details are loaded it is set to the row count, so the next
        /// serial continues from the number of loaded rows.
        /// </summary>
        int mintSN = 0;
        /// <summary>
        /// 1 when prices are entered tax inclusive, another value from cboIsTaxInclusive otherwise,
        /// and -1 while not yet known. It decides which totals UpdateTotal derives and which
        /// subtotal panel is shown, and Save writes it to is_tax_inclusive.
        /// </summary>
        int mintIsTaxInclusive = -1;

        public Qtn()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Entry point used by the host and by ChangeFromAddToEdit. mblnIsFirstTimeLoading is
        /// raised for the whole load so selection and text handlers ignore the values being filled
        /// in. It is lowered here only if the control is already on screen; otherwise
        /// UserControl_Loaded lowers it after focusing the customer box.
        /// </summary>
        public async Task InitAsync(int intOpType, string strId = null)
        {
            try
            {
                // The wait cursor is cleared in finally, so it is reset even when loading throws.
                Mouse.OverrideCursor = Cursors.Wait;
                mintOpType = intOpType;
                mstrCurQtnID = strId;
                mblnIsFirstTimeLoading = true;
                await LoadDataAsync();
                if (IsLoaded)
                {
                    mblnIsFirstTimeLoading = false;
                }
            }
            catch (Exception ex)
            {
                // Load errors are shown here and not rethrown, so callers awaiting InitAsync do
                // not receive them.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Order matters. Controls and salespersons are set up first. For edit or view the customer
        /// list must be loaded before LoadQtn so it can select the stored customer, and
        /// HandleCurrency must follow LoadQtn because it reads the document currency that LoadQtn
        /// put into moCSCurreny. Permission runs last so visibility reflects the mode and the
        /// loaded tax mode.
        /// </summary>
        async Task LoadDataAsync()
        {
            try
            {
                await InitCtrls();
                await LoadSalesperson();
                // Asks sysFun whether the shared customer cache is stale only when no reload is
                // pending yet, so a pending true is never reset here.
                if (!gVar.NeedReloadCustomerComboBox)
                {
                    gVar.NeedReloadCustomerComboBox = await sysFun.NeedReloadCS(true);
                }

                cboStatus.Visibility = Visibility.Collapsed;
                spStatus.Visibility = Visibility.Collapsed;

                // Adding: customers are not loaded here; cboCustomer loads them on its first click
                // or key press. With exactly two salesperson entries the second is chosen,
                // otherwise the salesperson linked to the current user is selected.
                if (mintOpType == 1)
                {
                    dateVoucher.SelectedDate = DateTime.Now;
                    if (cboSales.Items.Count == 2)
                    {
                        cboSales.SelectedIndex = 1;
                    }
                    else
                    {
                        EmployeeClass.SelectEmployeeByUser(cboSales);
                    }

                    spVoucherNo.Visibility = Visibility.Collapsed;
                }
                else if (mintOpType == 2 || mintOpType == 3)//Edit Or View
                {
                    spVoucherNo.Visibility = Visibility.Visible;
                    if (gVar.SysPara.EnabledSalesPaymentTerms)
                    {
                        await sysFun.LoadPaymentTerms(cboPaymentTerms);
                    }

                    await LoadCustomers(false, gVar.NeedReloadCustomerComboBox);
                    // Fills mcolGoodsChose and its removal list from the stored lines. The copy
                    // kept in mcolGoodsOriginal is what HandlePrint prints when the user declines
                    // to save pending edits.
                    await sysFun.LoadDocDetailsFromDB(1, mintOpType,
                    mstrCurQtnID, moCSCurreny, mcolGoodsChose, mcolGoodsRemove, false, false);
                    mcolGoodsOriginal = sysFun.CopymcolGoodsChose(mcolGoodsChose);
                    mintSN = mcolGoodsChose.Count;
                    await LoadQtn(mstrCurQtnID);
                    // false keeps the delivery method stored on the quotation instead of the
                    // customer default; the false given to HandleCurrency likewise keeps the
                    // document currency rather than the customer's.
                    ShowCSOtherInfo(false);
                    await HandleCurrency(cboCustomer.SelectedValue.ToString(), false);

                    // A stored quotation that yields no tax mode of 0 or more triggers a repair:
                    // an INI marker is written for this owner, FixCompanyData.FixOldData runs, and
                    // the quotation is read again so mintIsTaxInclusive comes from the repaired
                    // row.
                    if (mintIsTaxInclusive < 0)
                    {
                        sysFun.WriteIniByID("NEED_FIX_OLD_DATA", "NEED_FIX_IS_TAX_INCLUSIVE-" + gVar.gstrOwnerID, 1);
                        await FixCompanyData.FixOldData(gVar.gstrOwnerID);
                        await LoadQtn(mstrCurQtnID);
                    }
                }

                Permission(mintOpType);
                // Baseline for detecting a later customer change. It is null when no customer is
                // selected, which is the case when adding.
                if (cboCustomer.SelectedValue != null)
                {
                    mstrOldCustomerID = cboCustomer.SelectedValue.ToString();
                }
                else
                {
                    mstrOldCustomerID = null;
                }

                // Row count shown from the start, before any edit runs UpdateTotal.
                txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();

                // Edit mode only: the fingerprint of the freshly loaded form becomes the unchanged
                // state, so NeedSave reports false until something differs.
                if (mintOpType == 2)
                {
                    mstrOldFlagSave = GetFlagForNeedSave();
                    mstrNewFlagSave = mstrOldFlagSave;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs each time the control is shown, including when its tab is revisited. The first time
        /// it only focuses the customer box. Later visits reload payment terms or delivery methods
        /// if another screen flagged them through gVar.
        /// </summary>
        async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading)
                {
                    cboCustomer.Focus();
                }
                else
                {
                    if (gVar.NeedRefreshPaymentTerms_qtn)
                    {
                        await sysFun.LoadPaymentTerms(cboPaymentTerms);
                        gVar.NeedRefreshPaymentTerms_qtn = false;
                    }

                    if (gVar.NeedRefreshDeliveryMethods_Qtn)
                    {
                        await sysFun.LoadDeliveryWay(1, cboDeliveryWay, true, true);
                        gVar.NeedRefreshDeliveryMethods_Qtn = false;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Ends the first-load phase when InitAsync finished before the control was loaded.
                if (mblnIsFirstTimeLoading)
                {
                    mblnIsFirstTimeLoading = false;
                }

                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Leaves the wheel event unhandled so it keeps routing; scrolling is done by
        /// scrMain_PreviewMouseWheel.
        /// </summary>
        void grd_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = false;
        }

        /// <summary>
        /// Context menu action that forces a reload of the customer list from the database under a
        /// wait cursor.
        /// </summary>
        async void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            await LoadCustomers(true, true);
        }

        /// <summary>
        /// Gated by the discount rate focus flag. It passes whether chkSynDiscountRate is ticked
        /// and the tax mode to the helper, then rebuilds totals.
        /// </summary>
        void txtOff_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusDiscRate) return;
                DispalyedPriceClass.txtOff_TextChanged(sender, ref mcolGoodsChose,
                chkSynDiscountRate.IsChecked == true, mintIsTaxInclusive, 1);
                UpdateTotal();
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Editing is allowed when the user may add or edit quotations or is an admin, and never in
        /// view mode (3). Add and edit rights are not told apart, so a user with only SqEdit also
        /// passes in mode 1.
        /// </summary>
        bool CanAddEdit(int intOpType)
        {
            if ((gVar.gUser.SqAdd == 1 || gVar.gUser.SqEdit == 1 || gVar.gUser.IsAdmin == 1) && intOpType != 3)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Applies user rights and system options to the form. Hidden options also reset values:
        /// disabled shipping or other fees are forced to "0" so UpdateTotal and SaveQtn read zero,
        /// and disabled sales tax zeroes the rate and tax boxes.
        /// </summary>
        void Permission(int intOpType)
        {
            try
            {
                // One answer drives every input below: all header fields, custom fields and fee
                // boxes are enabled or disabled together.
                bool blnCanAddEdit = CanAddEdit(intOpType);
                if ((gVar.gUser.CustomerAdd == 1 ||
                    gVar.gUser.IsAdmin == 1) && blnCanAddEdit)
                {
                    imgAddCustomer.Visibility = Visibility.Visible;
                }
                else
                {
                    imgAddCustomer.Visibility = Visibility.Hidden;
                }

                cboCustomer.IsEnabled = blnCanAddEdit;
                cboPaymentTerms.IsEnabled = blnCanAddEdit;
                cboDeliveryWay.IsEnabled = blnCanAddEdit;
                cboStatus.IsEnabled = blnCanAddEdit;
                cboSales.IsEnabled = blnCanAddEdit;
                dateVoucher.IsEnabled = blnCanAddEdit;
                cboCustomerAddr.IsEnabled = blnCanAddEdit;
                cboCustomerContact.IsEnabled = blnCanAddEdit;
                txtCustomerTel.IsEnabled = blnCanAddEdit;
                txtCustomerFax.IsEnabled = blnCanAddEdit;
                txtTaxRate.IsEnabled = blnCanAddEdit;
                txtShipping.IsEnabled = blnCanAddEdit;
                txtOtherFees.IsEnabled = blnCanAddEdit;
                txtAdjustment.IsEnabled = blnCanAddEdit;
                txtDesc.IsEnabled = blnCanAddEdit;
                txtCustomField1.IsEnabled = blnCanAddEdit;
                txtCustomField2.IsEnabled = blnCanAddEdit;
                txtCustomField3.IsEnabled = blnCanAddEdit;
                txtCustomField4.IsEnabled = blnCanAddEdit;
                txtCustomField5.IsEnabled = blnCanAddEdit;

                // Both save buttons start hidden. Save appears for editable modes, and Save and
                // New only when adding.
                btnSaveAndNew.Visibility = Visibility.Collapsed;
                btnSave.Visibility = Visibility.Hidden;

                if (blnCanAddEdit)
                {
                    txtKeywords.Visibility = Visibility.Visible;
                    btnSelectGoods.Visibility = Visibility.Visible;
                    btnSave.Visibility = Visibility.Visible;

                    if (intOpType == 1)
                    {
                        btnSaveAndNew.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    txtKeywords.Visibility = Visibility.Collapsed;
                    btnSelectGoods.Visibility = Visibility.Collapsed;
                    chkSynDiscountRate.Visibility = Visibility.Collapsed;
                    chkSynQTY.Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledSalesPaymentTerms)
                {
                    cboPaymentTerms.Visibility = Visibility.Visible;
                }
                else
                {
                    cboPaymentTerms.Visibility = Visibility.Collapsed;
                }

                // Preview, print, printer settings and export share one right: quotation print
                // rights or admin.
                if (gVar.gUser.SqPrint == 1 || gVar.gUser.IsAdmin == 1)
                {
                    btnPreview.Visibility = Visibility.Visible;
                    btnPrint.Visibility = Visibility.Visible;
                    btnPrinterSettings.Visibility = Visibility.Visible;
                    btnExport.Visibility = Visibility.Visible;
                }
                else
                {
                    btnPreview.Visibility = Visibility.Collapsed;
                    btnPrint.Visibility = Visibility.Collapsed;
                    btnPrinterSettings.Visibility = Visibility.Collapsed;
                    btnExport.Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledShippingInSales)
                {
                    spShipping.Visibility = Visibility.Visible;
                }
                else
                {
                    txtShipping.Text = "0";
                    spShipping.Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledOtherFeesSales)
                {
                    spOtherFees.Visibility = Visibility.Visible;
                }
                else
                {
                    txtOtherFees.Text = "0";
                    spOtherFees.Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledAdjustment)
                {
                    spAdjustment.Visibility = Visibility.Visible;
                }
                else
                {
                    spAdjustment.Visibility = Visibility.Collapsed;
                }

                // Discount columns start hidden and are shown only when single-row discounts are
                // enabled and the user may edit prices or the quotation already exists.
                // International installs show column 8 and others column 9. The discounted price
                // column follows, and the sync checkbox appears only when editable.
                grd.Columns[9].Visibility = Visibility.Collapsed;
                grd.Columns[8].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_DISC_PRICE].Visibility = Visibility.Collapsed;
                chkSynDiscountRate.Visibility = Visibility.Collapsed;

                if (gVar.SysPara.EnabledSingleRowDiscount)
                {
                    if (gVar.gUser.EditSalesPrices != 0 || intOpType == 2 || intOpType == 3)
                    {
                        if (gVar.gblnIsInstalledInternationalSW)
                        {
                            grd.Columns[8].Visibility = Visibility.Visible;
                        }
                        else
                        {
                            grd.Columns[9].Visibility = Visibility.Visible;
                        }

                        grd.Columns[INDEX_DISC_PRICE].Visibility = Visibility.Visible;
                        if (blnCanAddEdit)
                        {
                            chkSynDiscountRate.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            chkSynDiscountRate.Visibility = Visibility.Collapsed;
                        }
                    }
                }

                // Also retitles the price, discounted price and amount columns for the current tax
                // mode.
                SetVisibleSubtotal();

                grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_TAX].Visibility = Visibility.Collapsed;

                // With sales tax on, the whole-document rate box is editable only if the rate may
                // be modified. Per-row tax rate and tax columns appear only when taxed prices are
                // enabled, where each row carries its own rate.
                if (gVar.SysPara.EnabledSalesTax)
                {
                    spTaxAndRate.Visibility = Visibility.Visible;
                    txtTaxRate.IsEnabled = gVar.SysPara.CanModifySalesTaxRate;

                    if (gVar.SysPara.EnabledSalesTaxedPrice)
                    {
                        grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Visible;
                        grd.Columns[INDEX_TAX].Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    spTaxAndRate.Visibility = Visibility.Collapsed;
                    txtTaxRate.Text = "0";
                    txtTotalTax.Text = "0";
                }


                if (gVar.SysPara.EnabledDeliveryWay)
                {
                    cboDeliveryWay.Visibility = Visibility.Visible;
                }
                else
                {
                    cboDeliveryWay.Visibility = Visibility.Collapsed;
                }

                // New needs add rights (or admin) specifically, unlike the save buttons, which
                // also accept edit rights.
                if ((gVar.gUser.SqAdd == 1 || gVar.gUser.IsAdmin == 1) && intOpType != 3)
                {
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
        }

        /// <summary>
        /// Chooses which subtotal panel is shown. With taxed prices, the taxed subtotal shows when
        /// prices are tax inclusive (mode 1), and the plain subtotal otherwise. Without taxed
        /// prices, the plain subtotal and the document tax rate show. Grid titles are then switched
        /// to match the tax mode.
        /// </summary>
        private void SetVisibleSubtotal()
        {
            try
            {
                spSubtotal.Visibility = Visibility.Collapsed;
                spTaxRate.Visibility = Visibility.Collapsed;
                spTaxedSubtotal.Visibility = Visibility.Collapsed;
                if (gVar.SysPara.EnabledSalesTaxedPrice)
                {
                    if (mintIsTaxInclusive == 1)
                    {
                        spTaxedSubtotal.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        spSubtotal.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    spSubtotal.Visibility = Visibility.Visible;
                    spTaxRate.Visibility = Visibility.Visible;
                }

                DispalyedPriceClass.ChangeGridTitleForIsTaxInclusive(1, grd, 7,
                 INDEX_DISC_PRICE, INDEX_AMOUNT, mintIsTaxInclusive);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Loads customers into the shared cache and copies them into mcolCustomers and the combo.
        /// It returns true whenever no exception occurs, even if the cache load reports nothing to
        /// copy; only in that case is NeedRefreshCustomer_Qtn left set. The wait cursor is shown
        /// only on request, so callers already showing one keep it.
        /// </summary>
        async Task<bool> LoadCustomers(bool blnShowWaitCursors, bool blnReloadData = false)
        {
            bool success = false;
            try
            {
                if (blnShowWaitCursors)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                }
                // The copy into the combo happens only when the cache load returns true.
                if (await sysFun.LoadCSToCollectionFromDB(true, blnReloadData))
                {
                    sysFun.CopyCSFromGlobal(cboCustomer, ref mcolCustomers, true, false, false, true);
                    gVar.NeedRefreshCustomer_Qtn = false;
                }

                success = true;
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

            return success;
        }

        /// <summary>
        /// Control setup used by every mode before any data is read: field sizes, the empty grid
        /// bound to mcolGoodsChose, the status list, delivery methods, currency labels, the
        /// tax-inclusive combo and the default tax rate.
        /// </summary>
        async Task InitCtrls()
        {
            try
            {
                sysFun.InitCustomFiled(1, txtCustomField1, txtCustomField2, txtCustomField3, txtCustomField4, txtCustomField5);
                dateVoucher.SelectedDate = DateTime.Now;
                GridClass.SetListViewVisible(lsvSearchGoods);
                txtDesc.MaxLength = 1000;
                txtAdjustment.MaxLength = sysFun.GetMaxLengthAmount();
                txtOtherFees.MaxLength = sysFun.GetMaxLengthAmount();
                txtShipping.MaxLength = sysFun.GetMaxLengthAmount();
                mcolGoodsChose.Clear();
                // Shows or hides the barcode, model and spec columns according to the item
                // settings, using the index constants.
                sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE, -1, INDEX_MODEL, INDEX_SPEC);
                cboStatus.ItemsSource = gVar.lstQtnStatus;
                dateVoucher.SelectedDate = DateTime.Now;

                if (gVar.SysPara.EnabledDeliveryWay)
                {
                    await sysFun.LoadDeliveryWay(1, cboDeliveryWay, true, false);
                }

                txtPrimary.Text = gVar.PrimaryCurrency.CurrencyCode;
                // Currency controls are set up with whatever moCSCurreny holds now; HandleCurrency
                // updates them again once a customer or document currency is known.
                CurrencyClass.SetVisibleCurrency(mintOpType, 1, imgModifyExRate, spExRateAndEdit, spWholeExRate, cboCustomer, moCSCurreny);

                // Clearing ItemsSource first forces the grid to rebind even when the same
                // collection instance was already assigned.
                grd.ItemsSource = null;
                grd.ItemsSource = mcolGoodsChose;

                if (!gVar.gblnIsInstalledInternationalSW)
                {
                    chkSynDiscountRate.Content = gFun.ReadTextFromLanguage("10943");
                }

                sysFun.UpdateUDFTitle(grd, INDEX_UDF1);
                // The tax-inclusive mode is read from the combo only when it is visible and has a
                // selection. Otherwise mintIsTaxInclusive keeps its current value, which is -1 on
                // a new control. In edit mode LoadQtn overwrites it from the stored row.
                sysFun.InitcboIsTaxInclusive(cboIsTaxInclusive, 1);
                if (cboIsTaxInclusive.Visibility == Visibility.Visible && cboIsTaxInclusive.SelectedValue != null)
                {
                    mintIsTaxInclusive = int.Parse(cboIsTaxInclusive.SelectedValue.ToString());
                }

                // Default rate for new quotations; LoadQtn replaces it with the stored rate when
                // editing.
                if (gVar.SysPara.EnabledSalesTax)
                {
                    txtTaxRate.Text = sysFun.GetDefaultSalesTaxRate();
                }
                else
                {
                    txtTaxRate.Text = "0";
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reads one sq row by sqid into the header controls. Customer, address and contact ids are
        /// kept in locals and applied after the reader closes, because selecting them needs further
        /// database calls for the address and contact lists. If no row matches, the fields stay as
        /// they are and the customer selection becomes null.
        /// </summary>
        async Task LoadQtn(string strId)
        {
            string strCustomerID = null;
            string strAddrID = null;
            string strContactID = null;

            try
            {
                // ex_rate is also exposed as ex_rate_new, and the rate update time as date_new
                // text. Neither alias is read directly here; the reader is passed to
                // CurrencyClass.SetCurrencyOfDocByDr.
                string sql = "select sq.*,sq.ex_rate as ex_rate_new ";
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    sql += ",currency.*,DATE_FORMAT(updated_date_ex_rate, '%Y-%m-%d %H:%i:%s') as date_new ";
                }

                sql += " from sq ";
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    sql += " left join currency on currency.row_id=sq.currency_id ";
                }

                // The id is bound as a parameter, not concatenated into the SQL.
                sql += " where sq.sqid=@sqid";

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@sqid", strId);

                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                // Parsed from text, so a null or empty is_tax_inclusive throws and
                                // the load stops at the catch below.
                                mintIsTaxInclusive = int.Parse(dr["is_tax_inclusive"].ToString());
                                txtVoucherNo.Text = dr["voucher_no"].ToString();
                                strCustomerID = dr["customer_id"].ToString();
                                strAddrID = dr["customer_address_id"].ToString();
                                strContactID = dr["customer_contact_id"].ToString();
                                cboSales.SelectedValue = dr["sales_id"].ToString();
                                cboDeliveryWay.SelectedValue = dr["delivery_way_id"].ToString();

                                // A stored status_id of 1 shows a read-only status label instead
                                // of the status combo. Save later treats a hidden combo as
                                // QtnStatus.Closed.
                                if (int.Parse(dr["status_id"].ToString()) == 1)
                                {
                                    spStatus.Visibility = Visibility.Visible;
                                    txtStatus.Text = gFun.ReadTextFromLanguage("10569");
                                }
                                else
                                {
                                    cboStatus.Visibility = Visibility.Visible;
                                    cboStatus.SelectedValue = dr["status_id"].ToString();
                                }

                                if (gVar.SysPara.EnabledSalesPaymentTerms)
                                {
                                    cboPaymentTerms.SelectedValue = dr["payment_terms_id"].ToString();
                                }

                                dateVoucher.SelectedDate = Convert.ToDateTime(dr["voucher_date"]);
                                txtDesc.Text = dr["description"].ToString();
                                // Stored numbers are rounded or given thousands separators using
                                // the configured decimal places for tax rates, quantities and
                                // amounts.
                                txtTaxRate.Text = gFun.MyRound(decimal.Parse(dr["tax_rate"].ToString()), gVar.SysPara.TaxRateDP).ToString();
                                txtTotalQty.Text = gFun.Thousands(decimal.Parse(dr["total_qty"].ToString()), gVar.SysPara.QtyDP).ToString();
                                txtTotalTax.Text = gFun.Thousands(decimal.Parse(dr["tax"].ToString()), gVar.SysPara.AmountDP).ToString();
                                txtSubtotal.Text = gFun.Thousands(decimal.Parse(dr["subtotal"].ToString()), gVar.SysPara.AmountDP);
                                txtTaxedSubtotal.Text = gFun.Thousands(decimal.Parse(dr["taxed_subtotal"].ToString()), gVar.SysPara.AmountDP);
                                txtShipping.Text = gFun.Thousands(decimal.Parse(dr["shipping"].ToString()), gVar.SysPara.AmountDP).ToString();
                                txtOtherFees.Text = gFun.Thousands(decimal.Parse(dr["other_fees"].ToString()), gVar.SysPara.AmountDP).ToString();

                                txtTotalAmount.Text = gFun.Thousands(decimal.Parse(dr["total_amount"].ToString()), gVar.SysPara.AmountDP);
                                txtAdjustment.Text = gFun.Thousands(decimal.Parse(dr["adjustment"].ToString()), gVar.SysPara.AmountDP);
                                txtTotalAmountAfterDiscount.Text = gFun.Thousands(decimal.Parse(dr["total_amount_after_discount"].ToString()), gVar.SysPara.AmountDP).ToString();

                                if (gVar.SysPara.EnabledQtnCustomFileds)
                                {
                                    txtCustomField1.Text = dr["custom_field1"].ToString();
                                    txtCustomField2.Text = dr["custom_field2"].ToString();
                                    txtCustomField3.Text = dr["custom_field3"].ToString();
                                    txtCustomField4.Text = dr["custom_field4"].ToString();
                                    txtCustomField5.Text = dr["custom_field5"].ToString();
                                }

                                // Multi-currency installs joined the currency table, so this call
                                // can set moCSCurreny from the same row.
                                CurrencyClass.SetCurrencyOfDocByDr(1, dr, moCSCurreny);
                            }
                        }
                    }
                }

                // Set after the reader is closed. If the stored customer is not in the loaded
                // list, the customer cache is flagged, reloaded in full and the selection retried.
                cboCustomer.SelectedValue = strCustomerID;
                cboIsTaxInclusive.SelectedValue = mintIsTaxInclusive;

                if (cboCustomer.SelectedValue == null)
                {
                    sysFun.SetFlagOfCustomer(true);
                    await LoadCustomers(false, true);
                    cboCustomer.SelectedValue = strCustomerID;
                }

                // An empty address combo is filled for the customer with the stored address
                // preselected; a filled one only gets the selection.
                if (cboCustomerAddr.Items.Count <= 0)
                {
                    await CSClass.cboLoadCustomerAddr(cboCustomerAddr, strCustomerID, strAddrID);
                }
                else
                {
                    cboCustomerAddr.SelectedValue = strAddrID;
                }

                // Contacts are always reloaded for the stored customer before the stored contact
                // is selected, then phone and fax follow that contact.
                await CSClass.cboLoadCustomerContact(cboCustomerContact, strCustomerID);
                cboCustomerContact.SelectedValue = strContactID;
                await sysFun.ShowTelFax(txtCustomerTel, txtCustomerFax, strCustomerID, strContactID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Row collections: mcolGoodsChose is bound to the grid. mcolGoodsRemove collects rows
        /// removed in edit mode so SaveDetail can delete them. mcolGoodsOriginal is a copy of the
        /// rows as loaded or last reloaded. mcolCustomers backs the customer combo and its search.
        /// </summary>
        private ObservableCollection<CSClass> mcolCustomers = new ObservableCollection<CSClass>();
        private ObservableCollection<GoodsChoseClass> mcolGoodsChose = new ObservableCollection<GoodsChoseClass>();
        private ObservableCollection<GoodsChoseClass> mcolGoodsRemove = new ObservableCollection<GoodsChoseClass>();
        private ObservableCollection<GoodsChoseClass> mcolGoodsOriginal = new ObservableCollection<GoodsChoseClass>();
        /// <summary>
        /// Currency of the document: id, code, symbol and exchange rate. HandleCurrency fills it
        /// and the exchange-rate window edits it. Its CurrencyID and ExRate are written to sq and
        /// to each sq_detail row.
        /// </summary>
        CurrencyClass moCSCurreny = new CurrencyClass();

        /// <summary>
        /// SN of the row whose goods-name box last had focus, or -1 when that box had no tag.
        /// AddToCart uses it to place a popup choice into that row.
        /// </summary>
        int mintSNPopup = -1;
        /// <summary>
        /// True while InitAsync is filling the form. Selection and text handlers that would
        /// recalculate or reload return early while it is set.
        /// </summary>
        bool mblnIsFirstTimeLoading = true;

        /// <summary>
        /// Row count as computed by sysFun.GetTotalRows, public for callers outside the control.
        /// </summary>
        public int GetTotalSelectedGoods()
        {
            return sysFun.GetTotalRows(mcolGoodsChose);
        }

        /// <summary>
        /// Adds one goods item to mcolGoodsChose. If the goods id is already on a row and
        /// AllowSameItemOnList is on, the user is asked (unless blnShowMsgIfExist is false): Yes
        /// adds another row, No returns false. If it is off, a popup choice is refused with a
        /// message, and any other source raises that row's quantity, so a row at 3 with decQtyToAdd
        /// 1 becomes 4. New rows come from sysFun.AddItemToListFromDB.
        /// </summary>
        public async Task<bool> AddToCart(string strGoodsID, decimal decQtyToAdd = 1,
            bool blnSpecifyUnit = false, int intIsUsingSU = 1, bool blnIsFromPopup = false, int intSNPopup = -1, bool blnShowMsgIfExist = true, GS1Class oGS1 = null)
        {
            bool success = false;
            int intIndexPopup = -1;

            try
            {
                int intI;
                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    // Rows with a null GoodsID are empty placeholder rows and never match.
                    if (mcolGoodsChose[intI].GoodsID != null && mcolGoodsChose[intI].GoodsID.Equals(strGoodsID))
                    {
                        if (gVar.SysPara.AllowSameItemOnList)
                        {
                            // Short-circuit: when blnShowMsgIfExist is false no dialog is shown
                            // and the duplicate row is added.
                            if (!blnShowMsgIfExist || MessageBox.Show(gFun.ReadTextFromLanguage("30212") + "\n" +
                            gFun.ReadTextFromLanguage("30213") + mcolGoodsChose[intI].GoodsCode + "\n" +
                            gFun.ReadTextFromLanguage("10072") + mcolGoodsChose[intI].GoodsName, gFun.ReadTextFromLanguage("30021"),
                            MessageBoxButton.YesNo) != MessageBoxResult.No)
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
                                if (mcolGoodsChose[intI].QTY != null && mcolGoodsChose[intI].QTY.Length > 0)
                                {
                                    // The existing quantity is taken as its absolute value before
                                    // adding. Amounts are recomputed only if the row has a unit
                                    // price.
                                    decimal decQty = Math.Abs(decimal.Parse(mcolGoodsChose[intI].QTY));
                                    decQty = decQty + decQtyToAdd;
                                    mcolGoodsChose[intI].QTY = decQty.ToString();
                                    if (mcolGoodsChose[intI].UnitPrice != null)
                                    {
                                        SalesClass.UpdateAmount(ref mcolGoodsChose, intI, true, true, true);
                                    }
                                }

                                UpdateTotal();
                                return true;
                            }
                        }
                    }
                }

                // A popup choice targets the row the user typed in. Its index is found from
                // mintSNPopup so the helper can fill that row instead of appending; -1 means there
                // is no target row.
                if (blnIsFromPopup)
                {
                    if (mintSNPopup >= 0)
                    {
                        intIndexPopup = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, mintSNPopup.ToString());
                    }
                }

                // The helper returns the success flag and the advanced serial number. The serial
                // must be stored back into mintSN so later rows keep unique SNs.
                var (success1, sn1) = await sysFun.AddItemToListFromDB(1, mcolGoodsChose, strGoodsID, mintSN, moCS, moCSCurreny, grd, txtTaxRate.Text.Trim(), false, false, blnIsFromPopup, intIndexPopup, decQtyToAdd, blnSpecifyUnit, intIsUsingSU, oGS1, mintIsTaxInclusive);
                success = success1;
                mintSN = sn1;
                UpdateTotal();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Saves with the success message, then clears the form for the next quotation (add mode
        /// only).
        /// </summary>
        async void btnSaveAndNew_Click(object sender, RoutedEventArgs e)
        {
            await Save(true, true, true);
        }

        /// <summary>
        /// Empties the form for another new quotation: deselects the customer, clears rows and
        /// totals, and resets the fees. The adjustment box is set to "-", a value the adjustment
        /// handlers skip.
        /// </summary>
        private void ClearData()
        {
            try
            {
                cboCustomer.SelectedIndex = -1;
                mcolGoodsChose.Clear();
                txtTotalRows.Text = "";
                txtTotalQty.Text = "";
                txtSubtotal.Text = "";
                txtTotalTax.Text = "";
                txtTaxedSubtotal.Text = "";

                txtShipping.Text = "0";
                txtOtherFees.Text = "0";
                txtTotalAmount.Text = "";

                txtAdjustment.Text = "-";
                txtTotalAmountAfterDiscount.Text = "";

                txtDesc.Text = "";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Recomputes the summary boxes from mcolGoodsChose. With blnNeedUpdateAmount set and
        /// outside the first load, each row's figures are checked first. Without taxed prices, in
        /// exclusive mode, amounts 120 + 80 at rate 5 give tax 10 and taxed subtotal 210. Shipping
        /// 15 and other fees 5 make the total 230, and an adjustment of -30 gives 200 after
        /// discount.
        /// </summary>
        public void UpdateTotal(bool blnNeedUpdateAmount = false)
        {
            int intI;
            decimal decTotalAmount = 0;
            decimal decTotalQty = 0;
            decimal decTotalAmountBeforeTax = 0;
            decimal decTotalAmountWithTax = 0;
            decimal decTotalTax = 0;

            try
            {
                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    // Empty placeholder rows are skipped.
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        // Quantities that are not valid decimals are left out of the total instead
                        // of failing.
                        if (mcolGoodsChose[intI].QTY != null && mcolGoodsChose[intI].QTY.Length > 0 && gFun.IsDecimal(mcolGoodsChose[intI].QTY))
                        {
                            decTotalQty += decimal.Parse(mcolGoodsChose[intI].QTY);
                        }

                        if (!mblnIsFirstTimeLoading & blnNeedUpdateAmount)
                        {
                            DispalyedPriceClass.CheckDisplayedAmountIsCorrect(mcolGoodsChose, intI, 1, mintIsTaxInclusive);
                            DispalyedPriceClass.CheckAmountIsCorrect(mcolGoodsChose, intI, 1, mintIsTaxInclusive);
                            DispalyedPriceClass.CheckTaxedAmountIsCorrect(mcolGoodsChose, intI, 1, mintIsTaxInclusive);
                        }

                        if (mcolGoodsChose[intI].Amount != null && mcolGoodsChose[intI].Amount.Length > 0)
                        {
                            decTotalAmountBeforeTax += decimal.Parse(mcolGoodsChose[intI].Amount);
                        }

                        if (mcolGoodsChose[intI].TaxedAmount != null && mcolGoodsChose[intI].TaxedAmount.Length > 0)
                        {
                            decTotalAmountWithTax += decimal.Parse(mcolGoodsChose[intI].TaxedAmount);
                        }

                        // Row tax is summed only in taxed-price mode; otherwise it is recomputed
                        // from the document rate below.
                        if (gVar.SysPara.EnabledSalesTaxedPrice && mcolGoodsChose[intI].Tax != null && mcolGoodsChose[intI].Tax.Length > 0 && gFun.IsDecimal(mcolGoodsChose[intI].Tax))
                        {
                            decTotalTax += decimal.Parse(mcolGoodsChose[intI].Tax);
                        }
                    }
                }

                decimal decItemTaxRate;
                // Without taxed prices, tax is the subtotal times the document rate, and an empty
                // rate box counts as 0. With taxed prices the sum of row Tax values from the loop
                // is kept. With sales tax off, tax is 0 either way.
                if (gVar.SysPara.EnabledSalesTax)
                {
                    if (!gVar.SysPara.EnabledSalesTaxedPrice)
                    {
                        string strTaxRate = txtTaxRate.Text.Trim();

                        if (strTaxRate.Length <= 0)
                        {
                            strTaxRate = "0";
                        }

                        decItemTaxRate = decimal.Parse(strTaxRate) / 100;
                        decTotalTax = gFun.MyRound(decTotalAmountBeforeTax * decItemTaxRate, gVar.SysPara.AmountDP);
                    }
                }
                else
                {
                    decTotalTax = 0;
                }

                txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
                txtTotalQty.Text = gFun.Thousands(decTotalQty, gVar.SysPara.QtyDP).ToString();

                decimal decShipping;
                // Shipping counts only when shipping is enabled. Other fees are read whenever the
                // box has text; Permission sets it to "0" when the option is off.
                if (gVar.SysPara.EnabledShippingInSales)
                {
                    if (txtShipping != null && txtShipping.Text.Trim().Length > 0)
                    {
                        decShipping = gFun.MyRound(decimal.Parse(txtShipping.Text), gVar.SysPara.AmountDP);
                    }
                    else
                    {
                        decShipping = 0;
                    }
                }
                else
                {
                    decShipping = 0;
                }

                decimal decOtherFees;
                if (txtOtherFees != null && txtOtherFees.Text.Trim().Length > 0)
                {
                    decOtherFees = gFun.MyRound(decimal.Parse(txtOtherFees.Text), gVar.SysPara.AmountDP);
                }
                else
                {
                    decOtherFees = 0;
                }

                // Tax-inclusive mode treats the taxed row amounts as the source and derives the
                // subtotal by subtracting tax, so taxed 210 minus tax 10 gives 200. Otherwise the
                // taxed subtotal is built up from the plain subtotal.
                if (mintIsTaxInclusive == 1)
                {
                    decTotalAmountBeforeTax = decTotalAmountWithTax - decTotalTax;
                }
                else
                {
                    decTotalAmountWithTax = decTotalAmountBeforeTax + decTotalTax;
                }

                // The grand total includes tax, shipping and other fees but not the adjustment,
                // which is applied only to the total after discount.
                decTotalAmount = decTotalAmountWithTax + decShipping + decOtherFees;

                txtSubtotal.Text = gFun.Thousands(decTotalAmountBeforeTax, gVar.SysPara.AmountDP);
                txtTotalTax.Text = gFun.Thousands(decTotalTax, gVar.SysPara.AmountDP);
                txtTaxedSubtotal.Text = gFun.Thousands(decTotalAmountWithTax, gVar.SysPara.AmountDP);
                txtTotalAmount.Text = gFun.Thousands(decTotalAmount, gVar.SysPara.AmountDP);

                decimal decAdjustment = 0;

                // The adjustment is added only when enabled and parseable, so "-" or empty text
                // adds 0.
                if (gVar.SysPara.EnabledAdjustment)
                {
                    String strAdjustment = txtAdjustment.Text.Trim();
                    if (strAdjustment.Length > 0 && gFun.IsDecimal(strAdjustment))
                    {
                        decAdjustment = gFun.MyRound(decimal.Parse(strAdjustment), gVar.SysPara.AmountDP);
                    }
                }

                txtTotalAmountAfterDiscount.Text = gFun.Thousands(decTotalAmount + decAdjustment, gVar.SysPara.AmountDP).ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Recalculates while the user types an adjustment. A lone "-" and empty text are skipped
        /// so starting a negative number does not reach UpdateTotal.
        /// </summary>
        void txtAdjustment_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusAdjustment) return;

                if ((sender as TextBox).Text.Trim().ToString().Equals("-"))
                {
                    return;
                }

                if ((sender as TextBox).Text.Trim().Length <= 0)
                {
                    return;
                }

                UpdateTotal(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Precondition check before adding goods: a customer must be selected (focus moves there
        /// otherwise), and multi-currency installs also need a usable exchange rate.
        /// </summary>
        private bool IsValidCSAndExRate()
        {
            try
            {
                if (cboCustomer.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11462"));
                    cboCustomer.Focus();
                    return false;
                }

                if (!IsValidExRate())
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

        /// <summary>
        /// Multi-currency only: an empty rate shows a message and opens the rate editor, and a rate
        /// parsing to zero shows a message. Text that does not parse as a decimal throws, is
        /// reported, and yields false.
        /// </summary>
        private bool IsValidExRate()
        {
            bool success = false;
            try
            {
                if (gVar.SysPara.EnableMCurrencySales)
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

                success = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Opens the exchange-rate window for users with rate-editing rights or admins. The window
        /// receives moCSCurreny, the customer and the rows. After it closes, totals are recomputed
        /// if the rate differs from the text box, and the box shows the new rate, or is cleared for
        /// 0.
        /// </summary>
        void HandleModfiyExRate()
        {
            try
            {
                if (gVar.gUser.EditExRate == 1 || gVar.gUser.IsAdmin == 1)
                {
                    CurrencyChangeExRateFromDoc oWindow = new CurrencyChangeExRateFromDoc();
                    oWindow.Owner = (MainWindow)Window.GetWindow(this);
                    oWindow.InitAsync(1, moCSCurreny, moCS, mcolGoodsChose, mintIsTaxInclusive);
                    oWindow.ShowDialog();
                    if (!moCSCurreny.ExRate.ToString().Equals(txtExRate.Text.Trim()))
                    {
                        UpdateTotal();
                    }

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
        }

        /// <summary>
        /// Opens the modal goods selection window, passing this control, the current row count and
        /// optional keywords. After the window closes, totals are refreshed only if
        /// mblnNeedToRefreshTotalQTY was raised.
        /// </summary>
        private async void SelectGoods(string strKeywords = null)
        {
            try
            {
                if (!IsValidCSAndExRate())
                {
                    return;
                }
                // An empty row count box counts as 0 goods already chosen.
                int intTotalGoods = 0;
                if (txtTotalRows.Text.Length > 0)
                {
                    intTotalGoods = int.Parse(txtTotalRows.Text);
                }

                GoodsFolder.SelectGoodsWindow oWindow = new GoodsFolder.SelectGoodsWindow();
                oWindow.Owner = (MainWindow)Window.GetWindow(this);
                await oWindow.InitAsync(this, 1, intTotalGoods, strKeywords);
                oWindow.ShowDialog();

                if (mblnNeedToRefreshTotalQTY)
                {
                    UpdateTotal();
                    mblnNeedToRefreshTotalQTY = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        void btnSelectGoods_Click(object sender, RoutedEventArgs e)
        {
            SelectGoods(txtKeywords.Text.Trim());
        }

        /// <summary>
        /// Removes thousands separators while editing so the text parses; LostFocus puts them back.
        /// </summary>
        void txtAdjustment_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusAdjustment = true;
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
        }

        /// <summary>
        /// Re-adds separators with the amount decimal places, unless the box is empty or holds only
        /// "-".
        /// </summary>
        void txtAdjustment_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                mblnFocusAdjustment = false;
                string strAmount = (sender as TextBox).Text.Trim();
                if (strAmount.Length <= 0)
                {
                    return;
                }

                if (strAmount.Equals("-"))
                {
                    return;
                }

                gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.AmountDP);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        void cboCustomer_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusCS = true;
        }

        void cboCustomer_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusCS = false;
        }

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
        }

        /// <summary>
        /// Runs after the user picks a different customer. When there was a previous customer, the
        /// form is editable and the rows are more than a single empty row, the user is asked
        /// whether to re-read prices. Then customer info, the last used address from the INI,
        /// contacts and currency are loaded, and prices are refreshed if confirmed. An empty row is
        /// added if the grid is empty.
        /// </summary>
        async void HandlecboCustomerSelectionChange(String strCustomerID)
        {
            bool blnNeedUpdatePriceWhenChangeCS = false;

            try
            {
                if (mstrOldCustomerID != null && !mstrOldCustomerID.Equals(cboCustomer.SelectedValue) && mcolGoodsChose.Count > 0
                && CanAddEdit(mintOpType))
                {
                    // Skips the question when the list is just one empty row, as there are no
                    // prices to update.
                    if (mcolGoodsChose.Count != 1 || mcolGoodsChose[mcolGoodsChose.Count - 1].GoodsID != null)
                    {
                        if (MessageBox.Show(gFun.ReadTextFromLanguage("11459"), gFun.ReadTextFromLanguage("30021"),
                        MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            blnNeedUpdatePriceWhenChangeCS = true;
                        }
                    }
                }

                Mouse.OverrideCursor = Cursors.Wait;
                ShowCSOtherInfo(true);
                ClearAddrAndContact();
                // The address last saved for this customer by this user, which Save stores after a
                // successful save.
                string strLast = sysFun.ReadIniByIDAndUser("CUSTOMER_ADDR", strCustomerID);
                await CSClass.cboLoadCustomerAddr(cboCustomerAddr, strCustomerID, strLast);
                await CSClass.cboLoadCustomerContact(cboCustomerContact, strCustomerID, true);
                // true: the customer's default currency replaces the document currency before the
                // exchange rate is shown.
                await HandleCurrency(strCustomerID, true);

                if (blnNeedUpdatePriceWhenChangeCS)
                {
                    // Prices are re-read after the currency is set, since they depend on both the
                    // customer and the currency.
                    await SalesClass.ReadAllPricesFromDB(mcolGoodsChose, moCS, moCSCurreny, mintIsTaxInclusive);
                    UpdateTotal();
                }

                // Becomes the baseline for the next change only after prices were handled.
                mstrOldCustomerID = strCustomerID;

                if (mcolGoodsChose.Count == 0)
                {
                    sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, 1, txtTotalRows, 1);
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
        }

        /// <summary>
        /// Sets moCSCurreny and the currency labels. With multi-currency sales, the customer
        /// currency may be taken from the combo and is loaded from the database while the id is
        /// still -1; a missing currency shows a message and stops before the labels change. The
        /// rate box shows 1 for the primary currency, stays empty for a zero rate, or shows the
        /// rate. Otherwise the primary currency is copied in with rate 1.
        /// </summary>
        async Task HandleCurrency(string strCSID, bool blnLoadDefaultCSCurrency)
        {
            try
            {
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    if (blnLoadDefaultCSCurrency)
                    {
                        CurrencyClass.GetCSCurrencyFromComboBox(1,
                        cboCustomer, ref moCSCurreny);
                    }

                    if (moCSCurreny.CurrencyID == -1)
                    {
                        var oLoadedCurrency = await CurrencyClass.LoadCurrencyOfCustomer(strCSID);
                        if (oLoadedCurrency == null)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11685"));
                            return;
                        }
                        moCSCurreny = oLoadedCurrency;
                    }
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
                    moCSCurreny.CurrencyID = gVar.PrimaryCurrency.CurrencyID;
                    moCSCurreny.CurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                    moCSCurreny.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    moCSCurreny.CurrencyName = gVar.PrimaryCurrency.CurrencyName;
                    moCSCurreny.FormatID = gVar.PrimaryCurrency.FormatID;
                    moCSCurreny.ExRate = 1;
                }

                txtCSCurrencyCode1.Text = moCSCurreny.CurrencyCode;
                txtCSCurrencyCode2.Text = txtCSCurrencyCode1.Text;
                CurrencyClass.SetVisibleCurrency(mintOpType, 1, imgModifyExRate, spExRateAndEdit, spWholeExRate, cboCustomer, moCSCurreny);

                txtSymbolSubtotal.Text = moCSCurreny.CurrencySymbol;
                txtSymbolTax.Text = moCSCurreny.CurrencySymbol;
                txtSymbolTaxedSubtotal.Text = moCSCurreny.CurrencySymbol;
                txtSymbolShipping.Text = moCSCurreny.CurrencySymbol;
                txtSymbolOtherFees.Text = moCSCurreny.CurrencySymbol;
                txtCodeAndSymbolTotalAmount.Text = moCSCurreny.CurrencySymbol;
                txtSymbolAdjustment.Text = moCSCurreny.CurrencySymbol;
                txtCodeAndSymbolTotalAmountAfterDiscount.Text = moCSCurreny.CurrencySymbol;
                // Each row carries the symbol so the grid shows the document currency.
                int intI;
                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    mcolGoodsChose[intI].CurrencySymbol = moCSCurreny.CurrencySymbol;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Payment terms are loaded on first open or when another screen flagged them as changed.
        /// </summary>
        async void cboPaymentTerms_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (cboPaymentTerms.Items.Count <= 0 || gVar.NeedRefreshPaymentTerms_qtn)
            {
                await sysFun.LoadPaymentTerms(cboPaymentTerms);
                gVar.NeedRefreshPaymentTerms_qtn = false;
            }
        }

        /// <summary>
        /// Copies the selected customer into moCS and shows its price level name. Only when called
        /// from a user selection does it apply the customer's default delivery method, so loading a
        /// stored quotation keeps its own method.
        /// </summary>
        void ShowCSOtherInfo(bool blnIsFromComboBoxSelection)
        {
            try
            {
                if (cboCustomer.SelectedItem != null)
                {
                    moCS = (CSClass)cboCustomer.SelectedItem;
                    txtPriceType.Text = SalesClass.GetPriceTypeName(moCS.price_level_id);

                    if (blnIsFromComboBoxSelection && gVar.SysPara.EnabledDeliveryWay)
                    {
                        cboDeliveryWay.SelectedValue = moCS.delivery_way_id;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Ignored during the first load. Clearing the customer resets currency, address, contact,
        /// price level, payment terms and delivery method, and drops a lone empty row. A new
        /// selection is handled only while the combo has focus; code that selects a customer, such
        /// as imgAddCustomer, calls HandlecboCustomerSelectionChange itself.
        /// </summary>
        void cboCustomer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading)
                {
                    return;
                }

                if (cboCustomer.SelectedValue == null)
                {
                    moCSCurreny.CurrencyID = -1;
                    moCSCurreny.CurrencyCode = "";
                    moCSCurreny.CurrencySymbol = "";
                    cboCustomerAddr.SelectedIndex = -1;
                    cboCustomerContact.SelectedIndex = -1;
                    txtPriceType.Text = "";
                    txtCSCurrencyCode1.Text = "";
                    cboPaymentTerms.SelectedIndex = -1;
                    cboDeliveryWay.SelectedIndex = -1;

                    if (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null)
                    {
                        mcolGoodsChose.Clear();
                    }

                    return;
                }

                if (!mblnFocusCS) return;

                String strCustomerID = cboCustomer.SelectedValue.ToString();
                HandlecboCustomerSelectionChange(strCustomerID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Unit price typed in the grid: the helper derives the row's stored prices and amounts
        /// from the displayed value under the current tax mode, then totals are rebuilt.
        /// </summary>
        void txtDisplayedPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusUnitPrice) return;

                DispalyedPriceClass.txtDiplayedPrice_TextChanged(sender, ref mcolGoodsChose, mintIsTaxInclusive, 1);
                UpdateTotal();
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Quantity typed in the grid: the state of the sync-quantity checkbox is passed to the
        /// helper, then totals are rebuilt.
        /// </summary>
        private void txtQty_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusQty) return;

                DispalyedPriceClass.txtQty_TextChanged(sender, ref mcolGoodsChose,
                chkSynQTY.IsChecked == true, false, mintIsTaxInclusive, 1);
                UpdateTotal();
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// An emptied quantity becomes 1 so the row stays valid. Because mblnFocusQty is cleared
        /// after that write, the TextChanged handler still sees the focus flag and recalculates
        /// once with "1" before the full total with amount checks runs.
        /// </summary>
        private void txtQty_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if ((sender as TextBox).Text.Trim().ToString().Length <= 0)
                {
                    (sender as TextBox).Text = "1";
                }

                mblnFocusQty = false;
                gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.QtyDP);
                UpdateTotal(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Discount rate typed in a row, passed on with the sync-discount checkbox state and the
        /// tax mode.
        /// </summary>
        void txtDiscountRate_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusDiscRate) return;
                DispalyedPriceClass.txtDiscountRate_TextChanged(sender, ref mcolGoodsChose,
                chkSynDiscountRate.IsChecked == true, mintIsTaxInclusive, 1);
                UpdateTotal();
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Discounted price typed in a row: the helper rebuilds the row figures from it under the
        /// current tax mode.
        /// </summary>
        void txtDisplayedDiscPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusDiscPrice) return;

                DispalyedPriceClass.txtDisplayedDiscPrice_TextChanged(sender, ref mcolGoodsChose, mintIsTaxInclusive, 1);
                UpdateTotal();
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Amount typed in a row: the helper works the row back from the amount; totals follow.
        /// </summary>
        void txtDisplayedAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusAmount) return;

                DispalyedPriceClass.txtDisplayedAmount_TextChanged(sender, ref mcolGoodsChose, false, mintIsTaxInclusive, 1);
                UpdateTotal();
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Switches the row's unit through SalesClass with the customer and currency, since the
        /// price depends on both, then rebuilds totals.
        /// </summary>
        async void imgSwitchUnit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                await SalesClass.HandleSwitchUnit(sender, mcolGoodsChose, moCS, moCSCurreny, mintIsTaxInclusive);
                UpdateTotal();
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Removes the row whose SN matches the image tag; a lone empty row cannot be removed. In
        /// edit mode removed rows that hold goods go into mcolGoodsRemove so SaveDetail deletes
        /// their sq_detail rows. If the grid would end up empty, an empty row is added; rows are
        /// then renumbered.
        /// </summary>
        void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11618"));
                    return;
                }

                int intI;
                String strSN = (sender as Image).Tag.ToString();
                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].SN.Equals(strSN))
                    {
                        if (mintOpType == 2 && mcolGoodsChose[intI].GoodsID != null)
                        {
                            mcolGoodsRemove.Add(mcolGoodsChose[intI]);
                        }

                        mcolGoodsChose.RemoveAt(intI);

                        if (mcolGoodsChose.Count == 0)
                        {
                            sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, 1, txtTotalRows, 1);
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
        }

        /// <summary>
        /// Writes the sq header inside the caller's transaction and returns the affected row count,
        /// or -1 on failed validation or an exception. Address and contact ids default to "-1", and
        /// typed text is resolved to an id through sysFun. Mode 1 inserts a row with owner, voucher
        /// number and creator; other modes update the row with sqid mstrCurQtnID.
        /// </summary>
        async Task<int> SaveQtn(MySqlTransaction tran, string strCustomerID,
        string strSalesID, string strVoucherDate, string strDesc,
        string strVoucherNo, int intDeliveryWayID, string strStatusID,
        int intCurrencyID, String strExRate)
        {
            string strCustomerContactID = "-1";
            int intResult = 0;

            try
            {
                string strAddressID = (-1).ToString();

                // The address is taken only when the address combo is visible. Typed text without
                // a selection is resolved to an id for this customer.
                if (cboCustomerAddr.Visibility == Visibility.Visible)
                {
                    if (cboCustomerAddr.SelectedValue != null)
                    {
                        strAddressID = cboCustomerAddr.SelectedValue.ToString().Trim();
                    }
                    else if (cboCustomerAddr.Text.Trim().Length > 0)
                    {
                        strAddressID = await sysFun.GetCustomerAddrID(cboCustomerAddr, strCustomerID);
                    }
                }

                String strTel = txtCustomerTel.Text.Trim();
                String strFax = txtCustomerFax.Text.Trim();
                // A selected contact has its phone and fax written back before the header; a
                // failure there stops the save with -1.
                if (cboCustomerContact.SelectedValue != null)
                {
                    strCustomerContactID = cboCustomerContact.SelectedValue.ToString();
                    if (!await sysFun.UpdateCustomerTelFax(strCustomerID, strCustomerContactID,
                    strTel, strFax))
                    {
                        return -1;
                    }
                }
                else
                {
                    // Phone or fax without a contact name is rejected, because they are stored on
                    // a contact.
                    if (cboCustomerContact.Text.Trim().Length <= 0)
                    {
                        if (strTel.Length > 0 || strFax.Length > 0)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("10886"));
                            return -1;
                        }
                    }

                    // Any typed contact, phone or fax is resolved to a contact id for this
                    // customer; an empty result falls back to "-1".
                    if (cboCustomerContact.Text.Trim().Length > 0 || strTel.Length > 0 || strFax.Length > 0)
                    {
                        strCustomerContactID = await sysFun.GetCustomerContactID(cboCustomerContact, strTel, strCustomerID, strFax);

                        if (strCustomerContactID == null || strCustomerContactID.Length <= 0)
                        {
                            strCustomerContactID = "-1";
                        }
                    }
                }

                // Box texts may carry thousands separators, so each is passed through
                // gFun.StandardSQLNumber before binding.
                String strTotalQty = gFun.StandardSQLNumber(txtTotalQty.Text);
                String strTotalAmount = gFun.StandardSQLNumber(txtTotalAmount.Text);
                String strAdjustment = "0";
                if (gVar.SysPara.EnabledAdjustment && txtAdjustment.Text.Trim().Length > 0 && gFun.IsDecimal(txtAdjustment.Text.Trim()))
                {
                    strAdjustment = gFun.StandardSQLNumber(txtAdjustment.Text.Trim());
                }

                String strTotalAmountAfterDisc = gFun.StandardSQLNumber(txtTotalAmountAfterDiscount.Text);
                string strTaxRate = txtTaxRate.Text.Trim();
                String strSubtotal = txtSubtotal.Text;
                string strTaxedSubtotal;
                // Taxed-price mode stores the first row's tax rate as the document rate and the
                // displayed taxed subtotal. Otherwise the rate is required and the taxed subtotal
                // is derived: subtotal 200 at rate 5 gives 200 × 1.05 = 210, rounded to the amount
                // places. With tax disabled the taxed subtotal equals the subtotal.
                if (gVar.SysPara.EnabledSalesTax)
                {
                    if (gVar.SysPara.EnabledSalesTaxedPrice)
                    {
                        if (mcolGoodsChose.Count > 0)
                        {
                            strTaxRate = mcolGoodsChose[0].TaxRate;
                        }
                        strTaxedSubtotal = txtTaxedSubtotal.Text;
                    }
                    else
                    {
                        if (strTaxRate.Length <= 0)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30250"));
                            return -1;
                        }

                        strTaxedSubtotal = gFun.MyRound(decimal.Parse(txtSubtotal.Text) * (1 + (decimal.Parse(strTaxRate) / 100)), gVar.SysPara.AmountDP).ToString();
                    }
                }
                else
                {
                    if (strTaxRate.Length <= 0)
                    {
                        strTaxRate = "0";
                    }

                    strTaxedSubtotal = strSubtotal;
                }

                strSubtotal = gFun.StandardSQLNumber(txtSubtotal.Text);
                strTaxRate = gFun.StandardSQLNumber(strTaxRate);
                strTaxedSubtotal = gFun.StandardSQLNumber(strTaxedSubtotal);
                String strShipping = txtShipping.Text.Trim();

                if (strShipping.Length <= 0)
                {
                    strShipping = "0";
                }
                else
                {
                    strShipping = gFun.StandardSQLNumber(strShipping);
                }

                String strOtherFees = txtOtherFees.Text;
                if (strOtherFees.Length <= 0)
                {
                    strOtherFees = "0";
                }
                else
                {
                    strOtherFees = gFun.StandardSQLNumber(strOtherFees);
                }

                var strTaxFees = txtTotalTax.Text.Trim();
                if (strTaxFees.Length <= 0)
                {
                    strTaxFees = "0";
                }
                else
                {
                    strTaxFees = gFun.StandardSQLNumber(strTaxFees);
                }

                string strPaymentTermsID = "-1";

                // The payment terms id stays -1 unless terms are enabled. Typed terms without a
                // selection are resolved within the same transaction.
                if (gVar.SysPara.EnabledSalesPaymentTerms)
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

                string sql = null;
                int intInvoiceType = -1;

                List<MySqlParameter> lstParams = new List<MySqlParameter>();
                lstParams.Add(new MySqlParameter("@description", strDesc));
                // Custom fields and payment terms are bound only when enabled, matching the
                // columns added to the SQL below, so the two lists must stay in step.
                if (gVar.SysPara.EnabledQtnCustomFileds)
                {
                    lstParams.Add(new MySqlParameter("@custom_field1", txtCustomField1.Text));
                    lstParams.Add(new MySqlParameter("@custom_field2", txtCustomField2.Text));
                    lstParams.Add(new MySqlParameter("@custom_field3", txtCustomField3.Text));
                    lstParams.Add(new MySqlParameter("@custom_field4", txtCustomField4.Text));
                    lstParams.Add(new MySqlParameter("@custom_field5", txtCustomField5.Text));
                }

                lstParams.Add(new MySqlParameter("@is_tax_inclusive", mintIsTaxInclusive));
                lstParams.Add(new MySqlParameter("@customer_id", strCustomerID));
                lstParams.Add(new MySqlParameter("@customer_address_id", strAddressID));
                lstParams.Add(new MySqlParameter("@customer_contact_id", strCustomerContactID));
                lstParams.Add(new MySqlParameter("@sales_id", strSalesID));
                lstParams.Add(new MySqlParameter("@voucher_date", strVoucherDate));
                lstParams.Add(new MySqlParameter("@total_qty", strTotalQty));
                lstParams.Add(new MySqlParameter("@total_amount", strTotalAmount));
                lstParams.Add(new MySqlParameter("@total_amount_after_discount", strTotalAmountAfterDisc));
                lstParams.Add(new MySqlParameter("@subtotal", strSubtotal));
                lstParams.Add(new MySqlParameter("@taxed_subtotal", strTaxedSubtotal));
                lstParams.Add(new MySqlParameter("@shipping", strShipping));
                lstParams.Add(new MySqlParameter("@other_fees", strOtherFees));
                lstParams.Add(new MySqlParameter("@tax", strTaxFees));
                lstParams.Add(new MySqlParameter("@tax_rate", strTaxRate));
                lstParams.Add(new MySqlParameter("@delivery_way_id", intDeliveryWayID));
                lstParams.Add(new MySqlParameter("@invoice_type", intInvoiceType));
                lstParams.Add(new MySqlParameter("@currency_id", intCurrencyID));
                lstParams.Add(new MySqlParameter("@ex_rate", strExRate));
                lstParams.Add(new MySqlParameter("@adjustment", strAdjustment));
                if (gVar.SysPara.EnabledSalesPaymentTerms)
                {
                    lstParams.Add(new MySqlParameter("@payment_terms_id", strPaymentTermsID));
                }

                // The insert writes discount_rate_for_whole and included_tax as the fixed values
                // 100 and 1 rather than as parameters, and it writes no status_id column.
                if (mintOpType == 1)
                {
                    lstParams.Add(new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                    lstParams.Add(new MySqlParameter("@voucher_no", strVoucherNo));
                    lstParams.Add(new MySqlParameter("@created_by", gVar.gUser.UserID));

                    sql = "insert into sq(owner_id,is_tax_inclusive,customer_id,customer_address_id,customer_contact_id,sales_id,voucher_no,voucher_date,description,total_qty,total_amount,total_amount_after_discount,subtotal,other_fees,tax, discount_rate_for_whole,created_by,delivery_way_id,included_tax,tax_rate,invoice_type,shipping,taxed_subtotal,currency_id,ex_rate,adjustment";
                    if (gVar.SysPara.EnabledQtnCustomFileds)
                    {
                        sql += ",custom_field1,custom_field2,custom_field3,custom_field4,custom_field5";
                    }

                    if (gVar.SysPara.EnabledSalesPaymentTerms)
                    {
                        sql += ",payment_terms_id";
                    }

                    sql += ")value(@owner_id,@is_tax_inclusive,@customer_id," +
                    "@customer_address_id,@customer_contact_id," +
                    "@sales_id,@voucher_no,@voucher_date,@description," +
                    "@total_qty,@total_amount,@total_amount_after_discount," +
                    "@subtotal,@other_fees,@tax," + 100 + ",@created_by,@delivery_way_id,1,@tax_rate,@invoice_type,@shipping,@taxed_subtotal,"
                    + "@currency_id,@ex_rate,@adjustment";

                    if (gVar.SysPara.EnabledQtnCustomFileds)
                    {
                        sql = sql + ",@custom_field1,@custom_field2,@custom_field3,@custom_field4,@custom_field5";
                    }

                    if (gVar.SysPara.EnabledSalesPaymentTerms)
                    {
                        sql = sql + ",@payment_terms_id";
                    }

                    sql = sql + ")";
                }
                else
                {
                    // Only the update writes status, modifier and modification time, keyed by the
                    // static mstrCurQtnID.
                    lstParams.Add(new MySqlParameter("@modified_by", gVar.gUser.UserID));
                    lstParams.Add(new MySqlParameter("@modified_datetime", gFun.GetNowDateTime()));
                    lstParams.Add(new MySqlParameter("@status_id", strStatusID));
                    lstParams.Add(new MySqlParameter("@sqid", mstrCurQtnID));

                    sql = "update sq set " +
                    " customer_id=@customer_id,sales_id =@sales_id," +
                    "is_tax_inclusive=@is_tax_inclusive,voucher_date=@voucher_date,customer_address_id=@customer_address_id" +
                    ",customer_contact_id=@customer_contact_id,description=@description" +
                    ",total_qty=@total_qty,subtotal=@subtotal,taxed_subtotal=@taxed_subtotal"
                    + ",shipping=@shipping,other_fees=@other_fees" +
                    ",total_amount=@total_amount" +
                    ",total_amount_after_discount=@total_amount_after_discount" +
                    ",modified_by=@modified_by" +
                    ",modified_datetime=@modified_datetime" +
                    ",delivery_way_id=@delivery_way_id" +
                    ",tax_rate=@tax_rate" +
                    ",tax=@tax" +
                    ",invoice_type=@invoice_type" +
                    ",status_id=@status_id" +
                    ",currency_id=@currency_id" +
                    ",ex_rate=@ex_rate" +
                    ",adjustment=@adjustment";

                    if (gVar.SysPara.EnabledQtnCustomFileds)
                    {
                        sql = sql + ",custom_field1=@custom_field1,custom_field2=@custom_field2,custom_field3=@custom_field3,custom_field4=@custom_field4,custom_field5=@custom_field5";
                    }

                    if (gVar.SysPara.EnabledSalesPaymentTerms)
                    {
                        sql = sql + ",payment_terms_id=@payment_terms_id";
                    }

                    sql = sql + " where sqid = @sqid";
                }
                intResult = await MySqlUtil.ExecuteNonQueryAsync(sql, tran, null, lstParams.ToArray());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                intResult = -1;
            }

            return intResult;
        }

        /// <summary>
        /// Writes the sq_detail rows of quotation strId inside the caller's transaction and returns
        /// false on the first validation failure, failed statement or exception. In edit mode it
        /// first deletes the rows in mcolGoodsRemove. Each goods row is validated and completed
        /// with taxed figures, then queued as a tuple of one multi-row insert or as one of a batch
        /// of updates keyed by DetailID. Batches run every 500 rows and once more at the end.
        /// </summary>
        async Task<bool> SaveDetail(MySqlTransaction tran, string strCustomerID, string strId,
        string strVoucherNo, int intCurrencyID, String strExRate)
        {
            int intCountInsert = 0;
            int intCountUpdate = 0;
            string strSqlInsert = "";
            string strSqlUpdate = "";
            bool success = false;
            bool blnAddNew = false;
            List<MySqlParameter> lstInsertParams = new List<MySqlParameter>();
            List<MySqlParameter> lstUpdateParams = new List<MySqlParameter>();

            try
            {
                int intI;

                if (mintOpType == 2)
                {
                    String strIDS = "";
                    List<MySqlParameter> lstDeleteParams = new List<MySqlParameter>();

                    // Builds placeholders such as "@row_id0,@row_id2", one for each removed row
                    // that has a stored detail id. Rows never saved have no DetailID and need no
                    // delete.
                    for (intI = 0; intI < mcolGoodsRemove.Count; intI++)
                    {
                        if (mcolGoodsRemove[intI].DetailID != null)
                        {
                            if (strIDS.Length > 0)
                            {
                                strIDS += ",";
                            }

                            string strRowIDParam = "@row_id" + intI;
                            strIDS += strRowIDParam;
                            lstDeleteParams.Add(new MySqlParameter(strRowIDParam, mcolGoodsRemove[intI].DetailID));
                        }
                    }

                    if (strIDS.Length > 0)
                    {
                        if (await MySqlUtil.ExecuteNonQueryAsync("delete from sq_detail where row_id in (" + strIDS + ")", tran, null, lstDeleteParams.ToArray()) < 0)
                        {
                            return false;
                        }
                    }
                }

                string strHeadInsert = "insert into sq_detail(sqid,owner_id,goods_id,unit_id,qty,unit_price,discount_rate,price_after_discount,amount,remark,tax_rate,tax,taxed_price,taxed_disc_price,taxed_amount,currency_id,ex_rate,sort_id) values ";

                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        // Add mode inserts every row. Edit mode inserts only rows flagged
                        // IsNewAdded and updates the rest.
                        if (mintOpType == 1)
                        {
                            blnAddNew = true;
                        }
                        else if (mintOpType == 2)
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

                        string taxRate;
                        string taxFees;
                        string taxPrice;
                        string discTaxPrice;
                        string taxAmount;

                        // Taxed-price mode uses the row's own tax figures, which must all be valid
                        // decimals. Otherwise they are derived from the document rate: unit price
                        // 50, amount 200 and rate 10 give taxed price 55, taxed amount 220 and tax
                        // 20. With tax disabled the plain figures are copied and rate and tax are
                        // "0".
                        if (gVar.SysPara.EnabledSalesTaxedPrice)
                        {
                            if (!gFun.IsDecimal(mcolGoodsChose[intI].TaxedPrice) ||
                            !gFun.IsDecimal(mcolGoodsChose[intI].TaxedDiscPrice) ||
                            !gFun.IsDecimal(mcolGoodsChose[intI].TaxedAmount))
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("11629") + "\n" +
                                gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[intI].RowNo);
                                return false;
                            }

                            taxRate = mcolGoodsChose[intI].TaxRate;
                            taxFees = mcolGoodsChose[intI].Tax;
                            taxPrice = mcolGoodsChose[intI].TaxedPrice;
                            discTaxPrice = mcolGoodsChose[intI].TaxedDiscPrice;
                            taxAmount = mcolGoodsChose[intI].TaxedAmount;
                        }
                        else
                        {
                            if (!gFun.IsDecimal(mcolGoodsChose[intI].UnitPrice) ||
                            !gFun.IsDecimal(mcolGoodsChose[intI].DiscPrice) ||
                            !gFun.IsDecimal(mcolGoodsChose[intI].Amount))
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("11629") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[intI].RowNo);
                                return false;
                            }

                            if (gVar.SysPara.EnabledSalesTax)
                            {
                                taxRate = txtTaxRate.Text.Trim();
                                if (taxRate.Length <= 0)
                                {
                                    taxRate = "0";
                                }

                                decimal decTaxRate = decimal.Parse(taxRate) / 100;
                                taxPrice = gFun.MyRound(decimal.Parse(mcolGoodsChose[intI].UnitPrice) * (1 + decTaxRate), gVar.SysPara.PriceDP).ToString();
                                discTaxPrice = gFun.MyRound(decimal.Parse(mcolGoodsChose[intI].DiscPrice) * (1 + decTaxRate), gVar.SysPara.PriceDP).ToString();
                                taxAmount = gFun.MyRound(decimal.Parse(mcolGoodsChose[intI].Amount) * (1 + decTaxRate), gVar.SysPara.AmountDP).ToString();
                                taxFees = gFun.MyRound(decimal.Parse(mcolGoodsChose[intI].Amount) * decTaxRate, gVar.SysPara.AmountDP).ToString();
                            }
                            else
                            {
                                taxRate = "0";
                                taxFees = "0";
                                taxPrice = mcolGoodsChose[intI].UnitPrice;
                                discTaxPrice = mcolGoodsChose[intI].DiscPrice;
                                taxAmount = mcolGoodsChose[intI].Amount;
                            }
                        }

                        // Messages include RowNo so the user can find the failing row.
                        if (mcolGoodsChose[intI].QTY == null || mcolGoodsChose[intI].QTY.Length <= 0)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30345") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[intI].RowNo);
                            return false;
                        }

                        if (!gFun.IsDecimal(mcolGoodsChose[intI].QTY))
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11594") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[intI].RowNo);
                            return false;
                        }

                        String strQty = gFun.StandardSQLNumber(mcolGoodsChose[intI].QTY);
                        String strUnitPrice = gFun.StandardSQLNumber(mcolGoodsChose[intI].UnitPrice);
                        String strDiscPrice = gFun.StandardSQLNumber(mcolGoodsChose[intI].DiscPrice);
                        String strAmount = gFun.StandardSQLNumber(mcolGoodsChose[intI].Amount);
                        taxRate = gFun.StandardSQLNumber(taxRate);
                        taxFees = gFun.StandardSQLNumber(taxFees);
                        taxPrice = gFun.StandardSQLNumber(taxPrice);
                        discTaxPrice = gFun.StandardSQLNumber(discTaxPrice);
                        taxAmount = gFun.StandardSQLNumber(taxAmount);
                        String strOffRate = gFun.StandardSQLNumber(mcolGoodsChose[intI].DiscountRate);
                        // Every parameter name carries the row index, such as @qty0 and @qty1, so
                        // many rows can share one statement. The index keeps growing across
                        // batches, so names stay unique after a flush too.
                        string strRemarkParam = "@remark" + intI;
                        string s = intI.ToString();
                        List<MySqlParameter> lstRowParams = new List<MySqlParameter>
                        {
                            new MySqlParameter("@unit_id" + s, mcolGoodsChose[intI].UnitID),
                            new MySqlParameter("@qty" + s, strQty),
                            new MySqlParameter("@unit_price" + s, strUnitPrice),
                            new MySqlParameter("@discount_rate" + s, strOffRate),
                            new MySqlParameter("@price_after_discount" + s, strDiscPrice),
                            new MySqlParameter("@amount" + s, strAmount),
                            new MySqlParameter("@tax_rate" + s, taxRate),
                            new MySqlParameter("@tax" + s, taxFees),
                            new MySqlParameter("@taxed_price" + s, taxPrice),
                            new MySqlParameter("@taxed_disc_price" + s, discTaxPrice),
                            new MySqlParameter("@taxed_amount" + s, taxAmount),
                            new MySqlParameter("@currency_id" + s, moCSCurreny.CurrencyID),
                            new MySqlParameter("@ex_rate" + s, strExRate),
                            new MySqlParameter("@sort_id" + s, mcolGoodsChose[intI].RowNo)
                        };

                        // New rows share one insert: the column list once, then comma-separated
                        // tuples, so rows 0 and 1 give "values (@sqid0,...),(@sqid1,...)".
                        if (blnAddNew)
                        {
                            intCountInsert++;
                            if (strSqlInsert.Length <= 0)
                            {
                                strSqlInsert = strHeadInsert;
                            }
                            else
                            {
                                strSqlInsert = strSqlInsert + ",";
                            }

                            strSqlInsert = strSqlInsert + "(@sqid" + s + ",@owner_id" + s + "," +
                            "@goods_id" + s + ",@unit_id" + s + "," +
                            "@qty" + s + ",@unit_price" + s + ",@discount_rate" + s + ",@price_after_discount" + s + "," +
                            "@amount" + s + "," + strRemarkParam + "," +
                            "@tax_rate" + s + ",@tax" + s + ",@taxed_price" + s + ",@taxed_disc_price" + s + ",@taxed_amount" + s + ","
                            + "@currency_id" + s + ",@ex_rate" + s + ",@sort_id" + s + ")";
                            lstInsertParams.AddRange(lstRowParams);
                            lstInsertParams.Add(new MySqlParameter("@sqid" + s, strId));
                            lstInsertParams.Add(new MySqlParameter("@owner_id" + s, gVar.gstrOwnerID));
                            lstInsertParams.Add(new MySqlParameter("@goods_id" + s, mcolGoodsChose[intI].GoodsID));
                            lstInsertParams.Add(new MySqlParameter(strRemarkParam, mcolGoodsChose[intI].Remark ?? ""));

                            // A full insert batch must report exactly one affected row per tuple,
                            // for example 500; any other count stops the save.
                            if (intCountInsert >= 500)
                            {
                                if (await MySqlUtil.ExecuteNonQueryAsync(strSqlInsert, tran, null, lstInsertParams.ToArray()) != intCountInsert)
                                {
                                    return false;
                                }

                                intCountInsert = 0;
                                strSqlInsert = "";
                                lstInsertParams.Clear();
                            }
                        }
                        else
                        {
                            intCountUpdate++;
                            if (strSqlUpdate.Length > 0)
                            {
                                strSqlUpdate += ";";
                            }

                            // Existing rows each get their own update statement, joined with ";"
                            // into one command.
                            strSqlUpdate = strSqlUpdate + "update sq_detail set " +
                            "unit_id=@unit_id" + s + ",qty=@qty" + s +
                            ",unit_price=@unit_price" + s + ",discount_rate=@discount_rate" + s +
                            ",price_after_discount=@price_after_discount" + s + ",amount=@amount" + s +
                            ",remark=" + strRemarkParam +
                            ",tax_rate=@tax_rate" + s + ",tax=@tax" + s +
                            ",taxed_price=@taxed_price" + s + "" +
                            ",taxed_disc_price=@taxed_disc_price" + s + "" +
                            ",taxed_amount=@taxed_amount" + s + "" +
                            ",currency_id=@currency_id" + s + "" +
                            ",ex_rate=@ex_rate" + s + "" +
                            ",sort_id=@sort_id" + s +

                            " where row_id =@row_id" + s;
                            lstUpdateParams.AddRange(lstRowParams);
                            lstUpdateParams.Add(new MySqlParameter("@row_id" + s, mcolGoodsChose[intI].DetailID));
                            lstUpdateParams.Add(new MySqlParameter(strRemarkParam, mcolGoodsChose[intI].Remark ?? ""));

                            // Update batches are checked only for a negative result.
                            if (intCountUpdate >= 500)
                            {
                                if (await MySqlUtil.ExecuteNonQueryAsync(strSqlUpdate, tran, null, lstUpdateParams.ToArray()) < 0)
                                {
                                    return false;
                                }

                                intCountUpdate = 0;
                                strSqlUpdate = "";
                                lstUpdateParams.Clear();
                            }
                        }
                    }
                }

                // Remaining rows below the batch size are written here.
                if (strSqlInsert.Length > 0)
                {
                    if (await MySqlUtil.ExecuteNonQueryAsync(strSqlInsert, tran, null, lstInsertParams.ToArray()) < 0)
                    {
                        return false;
                    }
                }

                if (strSqlUpdate.Length > 0)
                {
                    if (await MySqlUtil.ExecuteNonQueryAsync(strSqlUpdate, tran, null, lstUpdateParams.ToArray()) < 0)
                    {
                        return false;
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

        /// <summary>
        /// Validates the form and saves the header and lines in one transaction. The flags choose
        /// whether to show the success message, whether to clear the wait cursor at the end, and
        /// which button started the save, which decides what happens after a successful add.
        /// Returns true only when SaveQtn and SaveDetail both succeed and the transaction is
        /// committed.
        /// </summary>
        async Task<bool> Save(bool blnShowMsgAfterSave, bool blnSetCursorToBeNull = true, bool blnIsClickedSaveAndNewButton = false, bool blnIsClickedSaveButton = false)
        {
            int intDeliveryWayID = 0;
            String strSalesID;
            String strVoucherDate;
            String strDesc;
            String strTaxRate = "0";
            String strVoucherNo = "";
            string strStatusID = QtnStatus.Opening.ToString();
            String strCustomerID;
            bool success = false;
            String strExRate;

            try
            {
                if (cboCustomer.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30034"));
                    return success;
                }

                strCustomerID = cboCustomer.SelectedValue.ToString();
                if (cboSales.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30223"));
                    return success;
                }

                strSalesID = cboSales.SelectedValue.ToString();
                // Empty placeholder rows are dropped first; at least one goods row must remain.
                sysFun.RemoveEmptyRows(mcolGoodsChose);

                if (mcolGoodsChose.Count <= 0 || (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30218"));
                    return success;
                }

                strVoucherDate = gFun.FormatDate((DateTime)dateVoucher.SelectedDate);
                strDesc = txtDesc.Text.Trim();

                // Totals are recomputed with row checks before the total after discount is read,
                // so the price-limit and maximum-amount checks see current figures.
                UpdateTotal(true);
                decimal decTotalAmountAfterDisc = decimal.Parse(txtTotalAmountAfterDiscount.Text.Trim());
                if (sysFun.IsLessThanLimitPrice(mcolGoodsChose, decTotalAmountAfterDisc, true)) return false;

                if (sysFun.IsOverMaxAmount(decTotalAmountAfterDisc, true)) return false;
                int intCurrencyID;
                // Multi-currency saves need a non-zero rate on moCSCurreny; otherwise the primary
                // currency with rate "1" is used.
                if (gVar.SysPara.EnableMCurrencySales)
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

                Mouse.OverrideCursor = Cursors.Wait;
                // Buttons are disabled during the save so it cannot be started twice; finally
                // re-enables them.
                btnSaveAndNew.IsEnabled = false;
                btnSave.IsEnabled = false;

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlTransaction tran = conn.BeginTransaction())
                    {
                        try
                        {
                            // Typed delivery method text without a selection is resolved through
                            // sysFun; an unresolved one becomes 0.
                            if (cboDeliveryWay.SelectedValue != null)
                            {
                                intDeliveryWayID = int.Parse(cboDeliveryWay.SelectedValue.ToString());
                            }
                            else
                            {
                                String strDeliverWayID = await sysFun.GetDeliveryWayIDFromCbo(cboDeliveryWay, cboDeliveryWay.Text.Trim());
                                if (strDeliverWayID == null || strDeliverWayID.Length <= 0)
                                {
                                    intDeliveryWayID = 0;
                                }
                                else
                                {
                                    intDeliveryWayID = int.Parse(strDeliverWayID);
                                }
                            }

                            // A new quotation gets its voucher number inside the transaction, and
                            // a null or empty number ends the save without committing. In edit
                            // mode the status comes from the visible combo, or is QtnStatus.Closed
                            // when the combo is hidden.
                            if (mintOpType == 1)
                            {
                                strStatusID = QtnStatus.Opening.ToString();
                                strVoucherNo = await sysFun.GetNewDocNo(tran, gVar.gstrOwnerID, gVar.gUser.UserID,
                                (DateTime)dateVoucher.SelectedDate, 5);
                                if (strVoucherNo == null) return false;
                                if (strVoucherNo.Length <= 0) return false;
                            }
                            else
                            {
                                if (cboStatus.Visibility == Visibility.Visible)
                                {
                                    if (cboStatus.SelectedValue != null)
                                    {
                                        strStatusID = cboStatus.SelectedValue.ToString();
                                    }
                                }
                                else
                                {
                                    strStatusID = QtnStatus.Closed.ToString();
                                }
                            }

                            int intResult = await SaveQtn(tran, strCustomerID, strSalesID, strVoucherDate, strDesc, strVoucherNo,
                            intDeliveryWayID, strStatusID, intCurrencyID, strExRate);

                            if (intResult >= 0)
                            {
                                String strId;

                                // A new header's sqid is read as the transaction's last insert id
                                // before details are written, since every sq_detail row references
                                // it.
                                if (mintOpType == 1)
                                {
                                    strId = await MySqlUtil.GetLastInsertIdAsync(tran);
                                    if (strId.Length <= 0)
                                    {
                                        MessageBox.Show(gFun.ReadTextFromLanguage("30252"));
                                        return false;
                                    }
                                }
                                else
                                {
                                    strId = mstrCurQtnID;
                                }

                                if (await SaveDetail(tran, strCustomerID, strId, strVoucherNo, intCurrencyID, strExRate))
                                {
                                    // The tax rate in use is remembered per user in the INI file,
                                    // taken from the first row in taxed-price mode.
                                    if (gVar.SysPara.EnabledSalesTax)
                                    {
                                        if (gVar.SysPara.EnabledSalesTaxedPrice)
                                        {
                                            strTaxRate = mcolGoodsChose[0].TaxRate;
                                        }
                                        else
                                        {
                                            strTaxRate = txtTaxRate.Text.Trim();
                                        }

                                        sysFun.WriteIniByMsgIDAndUser(8, "TAX_RATE_SALES", strTaxRate);
                                    }

                                    success = true;
                                }
                            }

                            // Commit only when the header and details both succeeded. Any
                            // exception inside rolls back and is rethrown to the outer handler.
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
                            await tran.RollbackAsync();
                            throw;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                success = false;
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (blnSetCursorToBeNull)
                {
                    Mouse.OverrideCursor = null;
                }

                btnSaveAndNew.IsEnabled = true;
                btnSave.IsEnabled = true;
                // After a successful save the quotation list is flagged for refresh, and the
                // customer's address is remembered when the list holds more than two entries. Save
                // and New then clears the form, Save switches the tab to edit mode with the id
                // from GetLatestIDAfterAddNew, and edit mode resets the removal list and the
                // fingerprint.
                if (success)
                {
                    gVar.NeedRefreshQtnList = true;
                    if (cboCustomerAddr.SelectedValue != null && cboCustomerAddr.Items.Count > 2 && cboCustomer.SelectedValue != null)
                    {
                        sysFun.WriteIniByIDAndUser("CUSTOMER_ADDR", cboCustomer.SelectedValue.ToString(), cboCustomerAddr.SelectedValue.ToString());
                    }

                    if (mintOpType == 1)
                    {
                        if (blnIsClickedSaveAndNewButton)
                        {
                            ClearData();
                            cboCustomer.Focus();
                        }
                        else if (blnIsClickedSaveButton)
                        {
                            mstrCurQtnID = await GetLatestIDAfterAddNew();
                            await ChangeFromAddToEdit();
                        }
                    }
                    else if (mintOpType == 2)
                    {
                        mcolGoodsRemove.Clear();
                        // Rows inserted during an edit have no detail row id yet. Reloading the
                        // details gives them ids, so the next save updates them rather than
                        // inserting them again.
                        if (SalesClass.ExistNullRowIDOfDocDetail(mcolGoodsChose))
                        {
                            await sysFun.LoadDocDetailsFromDB(1, mintOpType,
                            mstrCurQtnID, moCSCurreny, mcolGoodsChose, mcolGoodsRemove, false, false);
                            mcolGoodsOriginal = sysFun.CopymcolGoodsChose(mcolGoodsChose);
                            mintSN = mcolGoodsChose.Count;
                        }


                        // The saved state becomes the new baseline, so NeedSave is false right
                        // after saving.
                        mstrOldFlagSave = GetFlagForNeedSave();
                        mstrNewFlagSave = mstrOldFlagSave;
                    }

                    if (blnShowMsgAfterSave)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                    }
                }
            }

            return success;
        }

        private void txtQty_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusQty = true;
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
            GridClass.SelectAllText(sender, e);
        }

        private void txtDisplayedPrice_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusUnitPrice = true;
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
            GridClass.SelectAllText(sender, e);
        }

        private void txtDiscountRate_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusDiscRate = true;
            GridClass.SelectAllText(sender, e);
        }

        private void txtDiscountRate_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusDiscRate = false;
            UpdateTotal(true);
        }

        private void txtDisplayedDiscPrice_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusDiscPrice = true;
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
            GridClass.SelectAllText(sender, e);
        }

        private void txtDisplayedDiscPrice_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusDiscPrice = false;
            gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.PriceDP);
            UpdateTotal(true);
        }

        private void txtDisplayedAmount_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusAmount = true;
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
            GridClass.SelectAllText(sender, e);
        }

        private void txtDisplayedAmount_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusAmount = false;
            gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.AmountDP);
            UpdateTotal(true);
        }

        private void txtAdjustment_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.AmountDP, true);
        }

        /// <summary>
        /// Returns the highest sqid created by the current user for the current owner, which
        /// callers take as the quotation just inserted; null on error.
        /// </summary>
        async Task<string> GetLatestIDAfterAddNew()
        {
            string strId = null;
            try
            {
                strId = await MySqlUtil.GetSingleValueAsync("select max(sqid) as max_id from sq" + " where owner_id=@owner_id and created_by=@created_by", null, null,
                    new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                    new MySqlParameter("@created_by", gVar.gUser.UserID.ToString()));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strId;
        }

        /// <summary>
        /// Builds a fingerprint of what Save would write: customer, rate, address, contact, phone,
        /// fax, optional terms and delivery method, status, salesperson, date, the summary boxes,
        /// description, tax mode, and each goods row's figures and remark. The concatenation is
        /// hashed with EncryptClass.GetMd5. Equal fingerprints mean no visible change; null is
        /// returned on exception.
        /// </summary>
        String GetFlagForNeedSave()
        {
            String strFlag = null;
            String strTemp = "";
            try
            {
                if (cboCustomer.SelectedValue != null)
                {
                    strTemp = cboCustomer.SelectedValue.ToString();
                }

                if (gVar.SysPara.EnableMCurrencySales)
                {
                    if (moCSCurreny != null)
                    {
                        strTemp = strTemp + moCSCurreny.ExRate.ToString();
                    }
                }
                else
                {
                    strTemp = strTemp + "1";
                }

                strTemp = strTemp + cboCustomerAddr.Text.Trim().ToString();
                strTemp = strTemp + cboCustomerContact.Text.Trim().ToString();
                strTemp = strTemp + txtCustomerTel.Text.Trim().ToString();
                strTemp = strTemp + txtCustomerFax.Text.Trim().ToString();

                if (gVar.SysPara.EnabledSalesPaymentTerms)
                {
                    strTemp = strTemp + cboPaymentTerms.Text.ToString().Trim();
                }

                if (gVar.SysPara.EnabledDeliveryWay)
                {
                    strTemp = strTemp + cboDeliveryWay.Text.ToString().Trim();
                }

                if (cboStatus.SelectedValue != null)
                {
                    strTemp = strTemp + cboStatus.SelectedValue.ToString();
                }

                if (cboSales.SelectedValue != null)
                {
                    strTemp = strTemp + cboSales.SelectedValue.ToString();
                }

                if (dateVoucher.SelectedDate != null)
                {
                    strTemp = strTemp + gFun.FormatDate((DateTime)dateVoucher.SelectedDate);
                }

                strTemp = strTemp + txtSubtotal.Text.ToString().Trim();

                // The document rate is included only when sysFun.CanUseTaxedPrice() is false; in
                // taxed-price mode the per-row rates are included below.
                if (!sysFun.CanUseTaxedPrice())
                {
                    strTemp = strTemp + txtTaxRate.Text.Trim();
                }

                strTemp = strTemp + txtTotalTax.Text.Trim();
                strTemp = strTemp + txtTaxedSubtotal.Text.ToString().Trim();
                strTemp = strTemp + txtShipping.Text.Trim();
                strTemp = strTemp + txtOtherFees.Text.Trim();

                if (gVar.SysPara.EnabledAdjustment)
                {
                    strTemp = strTemp + txtAdjustment.Text.Trim();
                }

                strTemp = strTemp + txtTotalAmountAfterDiscount.Text.ToString().Trim();
                strTemp = strTemp + txtDesc.Text.ToString().Trim();
                strTemp = strTemp + mintIsTaxInclusive;

                for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        if (mcolGoodsChose[intI].QTY != null)
                        {
                            strTemp = strTemp + mcolGoodsChose[intI].QTY;
                        }

                        if (mcolGoodsChose[intI].UnitPrice != null)
                        {
                            strTemp = strTemp + mcolGoodsChose[intI].UnitPrice;
                        }

                        if (mcolGoodsChose[intI].DiscPrice != null)
                        {
                            strTemp = strTemp + mcolGoodsChose[intI].DiscPrice;
                        }

                        if (mcolGoodsChose[intI].Amount != null)
                        {
                            strTemp = strTemp + mcolGoodsChose[intI].Amount;
                        }

                        if (mcolGoodsChose[intI].Remark != null)
                        {
                            strTemp = strTemp + mcolGoodsChose[intI].Remark;
                        }

                        // Row ship dates count only when they are kept per row.
                        if (gVar.SysPara.SeparateShipDateSO)
                        {
                            strTemp = strTemp + mcolGoodsChose[intI].ShipDate.ToString();
                        }

                        if (gVar.SysPara.EnabledSalesTaxedPrice)
                        {
                            if (mcolGoodsChose[intI].Tax != null)
                            {
                                strTemp = strTemp + mcolGoodsChose[intI].Tax;
                            }

                            if (mcolGoodsChose[intI].TaxRate != null)
                            {
                                strTemp = strTemp + mcolGoodsChose[intI].TaxRate;
                            }

                            if (mcolGoodsChose[intI].TaxedPrice != null)
                            {
                                strTemp = strTemp + mcolGoodsChose[intI].TaxedPrice;
                            }

                            if (mcolGoodsChose[intI].TaxedDiscPrice != null)
                            {
                                strTemp = strTemp + mcolGoodsChose[intI].TaxedDiscPrice;
                            }

                            if (mcolGoodsChose[intI].TaxedAmount != null)
                            {
                                strTemp = strTemp + mcolGoodsChose[intI].TaxedAmount;
                            }
                        }
                    }
                }

                strFlag = EncryptClass.GetMd5(strTemp, 32);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strFlag;
        }

        /// <summary>
        /// Compares a fresh fingerprint with the one taken after loading or saving; true means the
        /// form differs from the stored quotation.
        /// </summary>
        bool NeedSave()
        {
            bool nRet = false;
            try
            {
                mstrNewFlagSave = GetFlagForNeedSave();

                if (mstrNewFlagSave.Equals(mstrOldFlagSave))
                {
                    nRet = false;
                }
                else
                {
                    nRet = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return nRet;
        }

        async Task<string> GetVoucherNo(String strId)
        {
            string strVoucherNo = null;

            try
            {
                strVoucherNo = await MySqlUtil.GetSingleValueAsync("select voucher_no from sq where sqid=@sqid", null, null,
                    new MySqlParameter("@sqid", strId));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strVoucherNo;
        }

        /// <summary>
        /// Turns a just-saved new quotation into edit mode in the same tab. The tab header is
        /// relabelled and InitAsync reloads everything with mode 2 and the current mstrCurQtnID.
        /// </summary>
        async Task ChangeFromAddToEdit()
        {
            try
            {
                MainWindow oMainWindow = (MainWindow)Window.GetWindow(this);
                String strHeader = gFun.ReadTextFromLanguage("10468");
                oMainWindow.TabIsOpened(1).Header = strHeader;
                await InitAsync(2, mstrCurQtnID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shared by print (1), preview (2) and export (3). Printing first needs a saved active
        /// quotation printer that still exists. A new quotation is saved silently and its id and
        /// voucher number fetched; preview and export then switch to edit mode, while printing
        /// clears the form afterwards. In edit mode unsaved changes can be saved first, or the rows
        /// from mcolGoodsOriginal are printed instead.
        /// </summary>
        async Task HandlePrint(Object sender, RoutedEventArgs e, int intPrintType)
        {
            bool blnNeedSetupPrinter = false;
            bool blnIsAddAndPrint = false;
            bool blnUseOldDataWhenPrint = false;
            string strDocNo;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                btnPrint.IsEnabled = false;
                btnPreview.IsEnabled = false;

                if (intPrintType == 1)
                {
                    string strActivePrinter = gVar.giniLocal.ReadString("active_printer", MsgId.Quotation.ToString(), "");
                    if (strActivePrinter.Length <= 0)
                    {
                        blnNeedSetupPrinter = true;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30030"));
                        return;
                    }

                    if (!PrinterClass.ExistedPrinterName(strActivePrinter))
                    {
                        blnNeedSetupPrinter = true;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30031"));
                        return;
                    }
                }

                // Empty rows are removed before any save or print, so they neither block the save
                // nor appear on the document.
                sysFun.RemoveEmptyRows(mcolGoodsChose);
                switch (mintOpType)
                {
                    case 1:
                        {
                            if (gVar.gUser.SqAdd == 1 || gVar.gUser.IsAdmin == 1)
                            {
                                // Save(false, false) shows no message and keeps the cursor, since
                                // printing follows. Save is not told a button was clicked, so
                                // HandlePrint does the mode switch itself.
                                if (!await Save(false, false))
                                {
                                    return;
                                }

                                mstrCurQtnID = await GetLatestIDAfterAddNew();
                                if (mstrCurQtnID == null)
                                {
                                    MessageBox.Show(gFun.ReadTextFromLanguage("30252"));
                                    return;
                                }

                                strDocNo = await GetVoucherNo(mstrCurQtnID);

                                // Preview and export continue in edit mode. Printing leaves the
                                // form in add mode and clears it in finally.
                                if (intPrintType != 1)
                                {
                                    await ChangeFromAddToEdit();
                                }
                                else
                                {
                                    blnIsAddAndPrint = true;
                                }
                            }
                            else
                            {
                                return;
                            }
                            break;
                        }
                    case 2:
                        {
                            // Users without edit rights skip the unsaved-changes question and
                            // print the grid as it stands.
                            if (gVar.gUser.SqEdit == 1 || gVar.gUser.IsAdmin == 1)
                            {
                                if (NeedSave())
                                {
                                    if (MessageBox.Show(gFun.ReadTextFromLanguage("30215"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                    {
                                        if (!await Save(false, false))
                                        {
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        // Declining to save prints the rows as last loaded
                                        // (mcolGoodsOriginal) rather than the edited grid.
                                        blnUseOldDataWhenPrint = true;
                                    }
                                }
                            }

                            strDocNo = txtVoucherNo.Text;
                            break;
                        }
                    default:
                        {
                            strDocNo = txtVoucherNo.Text;
                            break;
                        }
                }

                if (blnUseOldDataWhenPrint)
                {
                    await ExcelHelper.PrintDoc(1, mcolGoodsOriginal,
                    mstrCurQtnID, intPrintType, moCSCurreny, strDocNo, "[qty]");
                    return;
                }

                await ExcelHelper.PrintDoc(1, mcolGoodsChose,
                mstrCurQtnID, intPrintType, moCSCurreny, strDocNo, "[qty]");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnPrint.IsEnabled = true;
                btnPreview.IsEnabled = true;
                Mouse.OverrideCursor = null;
                if (blnNeedSetupPrinter)
                {
                    // Opens printer settings by raising its Click event through the dispatcher,
                    // after the buttons are restored.
                    btnPrint.Dispatcher.Invoke(() =>
                    {
                        btnPrinterSettings.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                    });
                }
                else if (blnIsAddAndPrint)
                {
                    ClearData();
                }
            }
        }

        async void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            await HandlePrint(sender, e, 2);
        }

        async void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            await HandlePrint(sender, e, 1);
        }

        /// <summary>
        /// Modal printer setup for quotations; the 1 is passed to the window as given.
        /// </summary>
        void btnPrinterSettings_Click(object sender, RoutedEventArgs e)
        {
            PrinterSetupWindow oWindow = new PrinterSetupWindow();
            oWindow.Owner = (MainWindow)Window.GetWindow(this);
            oWindow.ReceiverData(1);
            oWindow.ShowDialog();
        }

        void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            MainWindow oMainWindow = (MainWindow)Window.GetWindow(this);
            oMainWindow.OpenTab(sender, e, 2);
        }

        void txtTaxRate_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.TaxRateDP, false);
        }

        void txtTaxRate_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusTaxRate = true;
            GridClass.SelectAllText(sender, e);
        }

        /// <summary>
        /// The flag is cleared before an empty box is set to "0", so that write does not push a
        /// rate to every row through txtTaxRate_TextChanged.
        /// </summary>
        void txtTaxRate_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusTaxRate = false;
            if ((sender as TextBox).Text.Trim().Length <= 0)
            {
                (sender as TextBox).Text = "0";
            }
        }

        /// <summary>
        /// Typing a document rate copies it to every row with SalesClass.UpdateAllTaxRate, an empty
        /// box counting as 0, then totals are rebuilt with amount checks.
        /// </summary>
        void txtTaxRate_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusTaxRate) return;
                String strTaxRate = txtTaxRate.Text.Trim();
                if (strTaxRate.Length <= 0)
                {
                    strTaxRate = "0";
                }

                SalesClass.UpdateAllTaxRate(strTaxRate, ref mcolGoodsChose);
                UpdateTotal(true);
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Export goes through HandlePrint with type 3, and only when ExcelHelper detects Microsoft
        /// Office.
        /// </summary>
        async void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!ExcelHelper.HasInstalledMsOffice()) return;

                await HandlePrint(sender, e, 3);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Other fees and shipping have no focus flag. They recalculate on every change after the
        /// first load, including separator changes made on focus and blur.
        /// </summary>
        void txtOtherFees_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (mblnIsFirstTimeLoading)
            {
                return;
            }

            UpdateTotal(true);
        }

        /// <summary>
        /// Detaches and empties the address and contact lists and clears phone and fax, so nothing
        /// from a previous customer remains.
        /// </summary>
        private void ClearAddrAndContact()
        {
            try
            {
                cboCustomerAddr.ItemsSource = null;
                cboCustomerAddr.Items.Clear();
                cboCustomerContact.ItemsSource = null;
                cboCustomerContact.Items.Clear();

                txtCustomerTel.Text = "";
                txtCustomerFax.Text = "";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Drives the searchable customer combo. Enter with no selection or with text that does not
        /// match the list, or empty text, clears the address and contact, loads customers if the
        /// list is empty, and runs the search over mcolCustomers. The event is kept for replay when
        /// the dropdown is clicked.
        /// </summary>
        async void cboCustomer_KeyUp(object sender, KeyEventArgs e)
        {
            bool blnClear = false;

            try
            {
                mLastKeyEventSearch = e;

                if (e.Key == Key.Return)
                {
                    if ((sender as ComboBox).SelectedValue == null || !sysFun.cboCSTextMatch(sender, mcolCustomers))
                    {
                        blnClear = true;
                    }
                }
                else if ((sender as ComboBox).Text.Trim().Length <= 0)
                {
                    blnClear = true;
                }
                else
                {
                    blnClear = false;
                }

                if (blnClear)
                {
                    ClearAddrAndContact();

                    if (mcolCustomers.Count == 0)
                    {
                        await LoadCustomers(true, gVar.NeedReloadCustomerComboBox);
                    }

                    if (mcolCustomers.Count > 0)
                    {
                        sysFun.SearchCustomerSupplierOnComboBox(sender, e, mcolCustomers);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        void imgSettingsCustomerAddr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        /// <summary>
        /// Opening the customer combo reloads the list when any cache is empty or a refresh is
        /// flagged, and binds mcolCustomers if the combo has no items source. A pending non-Enter
        /// search is replayed so filtering typed earlier still applies.
        /// </summary>
        async void cboCustomer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (gVar.gcolCustomers.Count == 0 || mcolCustomers.Count == 0 || gVar.NeedRefreshCustomer_Qtn || gVar.NeedReloadCustomerComboBox)
                {
                    await LoadCustomers(true, gVar.NeedReloadCustomerComboBox);
                }

                if (cboCustomer.ItemsSource == null || (cboCustomer.Items.Count == 0 && cboCustomer.Text.Trim().Length <= 0))
                {
                    cboCustomer.ItemsSource = mcolCustomers;
                }

                if (cboCustomer.SelectedValue == null && mLastKeyEventSearch != null && (mLastKeyEventSearch.Key != Key.Return))
                {
                    sysFun.SearchCustomerSupplierOnComboBox(cboCustomer, mLastKeyEventSearch, mcolCustomers);
                    mLastKeyEventSearch = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Enter in the keyword box checks the customer and rate. With GS1 parsing enabled the code
        /// is reduced to its GTIN, then a goods id is looked up by code. A match is added with
        /// quantity 1, the view scrolls to the end and the box is cleared. No match opens the
        /// selection window with the original keywords.
        /// </summary>
        private async void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            GS1Class oGS1 = null;

            try
            {
                String strKeywords;
                if (e.Key == Key.Return)
                {
                    strKeywords = txtKeywords.Text.Trim();
                    if (strKeywords.Length <= 0)
                    {
                        return;
                    }

                    if (!IsValidCSAndExRate())
                    {
                        return;
                    }

                    String strKeywordsWithoutGS1 = strKeywords;

                    if (gVar.SysPara.enabledGs1DatabarExpandedComposite)
                    {
                        oGS1 = sysFun.ParseGS1(strKeywordsWithoutGS1);
                        if (oGS1 != null)
                        {
                            strKeywordsWithoutGS1 = oGS1.GTIN;
                        }
                    }

                    String strGoodsID = await sysFun.GetGoodsIDFromCode(strKeywordsWithoutGS1);
                    if (strGoodsID != null)
                    {
                        await AddToCart(strGoodsID, 1, false, 1, false, -1, false, oGS1);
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
        }

        /// <summary>
        /// Opens the customer setup window. gstrCustomerIDLastAdded is reset first so only a
        /// customer added in this window is selected afterwards. The change handler is called
        /// directly because the combo does not have focus.
        /// </summary>
        async void imgAddCustomer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                gVar.gstrCustomerIDLastAdded = null;
                CustomerSetupWindow oWindow = new CustomerSetupWindow();
                oWindow.Owner = Window.GetWindow(this);
                await oWindow.InitAsync(1);
                oWindow.ShowDialog();

                if (gVar.NeedReloadCustomerComboBox)
                {
                    if (await LoadCustomers(true, gVar.NeedReloadCustomerComboBox) && gVar.gstrCustomerIDLastAdded != null)
                    {
                        cboCustomer.SelectedValue = gVar.gstrCustomerIDLastAdded;
                        HandlecboCustomerSelectionChange(cboCustomer.SelectedValue.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Phone and fax are cleared first so they never show a previous contact's numbers, then
        /// reloaded for the selected customer and contact.
        /// </summary>
        async void cboCustomerContact_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                txtCustomerTel.Text = "";
                txtCustomerFax.Text = "";
                if (cboCustomer.SelectedValue == null) return;
                string strCustomerID = cboCustomer.SelectedValue.ToString();

                if (cboCustomerContact.SelectedValue == null) return;
                string strContactID = cboCustomerContact.SelectedValue.ToString();

                await sysFun.ShowTelFax(txtCustomerTel, txtCustomerFax, strCustomerID, strContactID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtOtherFees_GotFocus(object sender, RoutedEventArgs e)
        {
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
        }

        private void txtOtherFees_LostFocus(object sender, RoutedEventArgs e)
        {
            if ((sender as TextBox).Text.Trim().ToString().Length <= 0)
            {
                (sender as TextBox).Text = "0";
            }

            gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.AmountDP);
        }

        private void txtDisplayedPrice_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusUnitPrice = false;
            gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.PriceDP);
            UpdateTotal(true);
        }

        private void txtShipping_GotFocus(object sender, RoutedEventArgs e)
        {
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
        }

        private void txtShipping_LostFocus(object sender, RoutedEventArgs e)
        {
            gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.AmountDP);
        }

        private void txtShipping_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.AmountDP, false);
        }

        private void txtShipping_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (mblnIsFirstTimeLoading)
            {
                return;
            }

            UpdateTotal(true);
        }

        private void txtItemTaxRate_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusItemTaxRate) return;
                DispalyedPriceClass.txtItemTaxRate_TextChanged(sender, ref mcolGoodsChose, mintIsTaxInclusive, 1);
                UpdateTotal();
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

        /// <summary>
        /// Remembers the chosen delivery method per user in the INI file, ignoring selections made
        /// while loading.
        /// </summary>
        private void cboDeliveryWay_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading)
                {
                    return;
                }

                if (cboDeliveryWay.SelectedValue != null)
                {
                    sysFun.WriteIniByMsgIDAndUser(1, "DELIVERY_WAY", cboDeliveryWay.SelectedValue.ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens a fresh tab in add mode; this form is cleared first.
        /// </summary>
        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ClearData();
                dateVoucher.SelectedDate = DateTime.Now;
                int intOpType = 1;

                MainWindow oMainWindow = (MainWindow)Window.GetWindow(this);
                oMainWindow.OpenTab(sender, e, intOpType, 1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Remembers the chosen salesperson per user; unlike the delivery method this also runs
        /// during loading.
        /// </summary>
        private void cboSales_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as ComboBox).SelectedValue != null)
            {
                sysFun.WriteIniByMsgIDAndUser(8, "SALESMAN", (sender as ComboBox).SelectedValue.ToString());
            }
        }

        /// <summary>
        /// Loads salespersons, forcing a reload when another screen flagged them, then clears that
        /// flag.
        /// </summary>
        private async Task LoadSalesperson()
        {
            try
            {
                await sysFun.cboLoadSalespersons(8, cboSales, mintOpType, gVar.NeedRefreshSalespersonQtn);

                if (gVar.NeedRefreshSalespersonQtn)
                {
                    gVar.NeedRefreshSalespersonQtn = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// A list with at most one entry is treated as not loaded and is reloaded on click.
        /// </summary>
        private async void cboSales_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ((sender as ComboBox).Items.Count <= 1)
            {
                gVar.NeedRefreshSalespersonQtn = true;
            }

            if (gVar.NeedRefreshSalespersonQtn)
            {
                await LoadSalesperson();
                gVar.NeedRefreshSalespersonQtn = false;
            }
        }

        /// <summary>
        /// Inserts a new row at the position given by the image tag, advancing mintSN and focusing
        /// the new row's quantity box.
        /// </summary>
        void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            sysFun.InsertRow(grd, mcolGoodsChose, (sender as Image).Tag.ToString(), ref mintSN, 1, "txtQty", txtTotalRows, "1");
        }

        /// <summary>
        /// Typing a goods name in a row searches goods into the popup list for that row. It does
        /// nothing during loading, when the name box lacks focus, or without a customer and valid
        /// rate. The text box is remembered for paging and confirming.
        /// </summary>
        private void txtGoodsName_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading)
                {
                    return;
                }

                if (!mblnFoucusGoodsName) return;
                if (!IsValidCSAndExRate())
                {
                    return;
                }

                mtxtCurGoodsName = (sender as TextBox);

                String strSN = (sender as TextBox).Tag.ToString();
                int intIndex = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, strSN);

                GridClass.SearchTextBox_TextChanged(sender as TextBox, grd, intIndex, popSearchGoods,
                lsvSearchGoods, spResult, txtCurPage, txtTotalPage, txtTotalRecords);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Passes the wheel to the main scroll viewer only when neither the goods popup nor any
        /// combo dropdown is open, so those can scroll their own lists.
        /// </summary>
        private void scrMain_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!popSearchGoods.IsOpen && !IsDropDownOpen())
            {
                sysFun.ScrollViewerPreviewMouseWheel(sender, e);
            }
        }

        /// <summary>
        /// True when any of the seven combo boxes on the form has its dropdown open.
        /// </summary>
        private bool IsDropDownOpen()
        {
            bool blnResult = false;
            try
            {
                if (cboCustomer.IsDropDownOpen)
                {
                    return true;
                }

                if (cboSales.IsDropDownOpen)
                {
                    return true;
                }

                if (cboPaymentTerms.IsDropDownOpen)
                {
                    return true;
                }

                if (cboDeliveryWay.IsDropDownOpen)
                {
                    return true;
                }

                if (cboCustomerAddr.IsDropDownOpen)
                {
                    return true;
                }

                if (cboCustomerContact.IsDropDownOpen)
                {
                    return true;
                }

                if (cboStatus.IsDropDownOpen)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnResult;
        }

        /// <summary>
        /// Keys in a goods-name box are routed by GridClass to the popup list for that row; nothing
        /// happens without a customer and valid rate.
        /// </summary>
        private void txtGoodsName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!IsValidCSAndExRate())
            {
                return;
            }

            int index = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, (sender as TextBox).Tag.ToString());
            GridClass.HandletxtGoodsNamePreviewDown(sender, e, grd, index, popSearchGoods,
            lsvSearchGoods, spResult, txtCurPage, txtTotalPage, txtTotalRecords);
        }

        /// <summary>
        /// Remembers the focused name box and its row SN; that SN tells AddToCart which row a popup
        /// choice fills.
        /// </summary>
        private void txtGoodsName_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFoucusGoodsName = true;
            mtxtCurGoodsName = (sender as TextBox);
            if ((sender as TextBox).Tag != null)
            {
                mintSNPopup = int.Parse((sender as TextBox).Tag.ToString());
            }
            else
            {
                mintSNPopup = -1;
            }

            GridClass.SelectAllText(sender, e);
        }

        private void txtGoodsName_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFoucusGoodsName = false;
        }

        bool mblnFoucusGoodsName = false;
        TextBox mtxtCurGoodsName;

        /// <summary>
        /// Confirms the goods highlighted in the popup for the current name box. Picking the goods
        /// the row already holds just closes the popup and restores the name if the box is empty.
        /// Otherwise AddToCart fills the row, and a previously empty row that now holds goods as
        /// the last row gets a new empty row after it, with focus moving to a quantity box. A
        /// failed add keeps the popup open at its first entry.
        /// </summary>
        async Task HandleConfirmGoodsPopup()
        {
            bool blnReplaceOldData = false;

            try
            {
                if (mstrGoodsIDOnListView != null)
                {
                    string strSN = mtxtCurGoodsName.Tag.ToString();
                    int intIndex = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, strSN);
                    blnReplaceOldData = mcolGoodsChose[intIndex].GoodsID != null;
                    // Goods ids are compared as integers, so "12" and "012" count as the same
                    // goods.
                    if (blnReplaceOldData && int.Parse(mstrGoodsIDOnListView) == int.Parse(mcolGoodsChose[intIndex].GoodsID))
                    {
                        popSearchGoods.IsOpen = false;

                        if (mtxtCurGoodsName.Text.Trim().Length <= 0 ||
                        mcolGoodsChose[intIndex].GoodsName.Equals(mtxtCurGoodsName.Text.Trim()))
                        {
                            mtxtCurGoodsName.Text = mcolGoodsChose[intIndex].GoodsName;
                        }

                        mtxtCurGoodsName.Focus();
                    }
                    else
                    {
                        if (await AddToCart(mstrGoodsIDOnListView, 1, false, 1, true, mintSNPopup))
                        {
                            if (!blnReplaceOldData && mcolGoodsChose[mcolGoodsChose.Count - 1].GoodsID != null)
                            {
                                // The row whose SN equals mintSN is looked up before the new empty
                                // row is added; its quantity box then receives focus.
                                intIndex = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, mintSN.ToString());
                                sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, 1, txtTotalRows, 1);
                                sysFun.FocusTextBoxOnGrid(grd, intIndex, "txtQty");
                            }
                            else
                            {
                                mtxtCurGoodsName.Focus();
                            }

                            // Row numbers are rebuilt and the popup list detached so the next
                            // search starts empty.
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
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Keyboard inside the popup list is handled by GridClass, which can move focus back to the
        /// current name box.
        /// </summary>
        private void lsv_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            GridClass.ListViewPreviewKeyDown(lsvSearchGoods, popSearchGoods, mtxtCurGoodsName, e);
        }

        /// <summary>
        /// Double click and Enter both confirm the highlighted goods.
        /// </summary>
        private async void lsv_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            await HandleConfirmGoodsPopup();
        }

        private async void lsv_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                await HandleConfirmGoodsPopup();
            }
        }

        /// <summary>
        /// Goods id of the entry highlighted in the popup list, updated on each selection change;
        /// null means there is nothing to confirm.
        /// </summary>
        string mstrGoodsIDOnListView = null;
        private void lsv_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            mstrGoodsIDOnListView = GridClass.lsv_SelectionChanged(sender);
        }

        /// <summary>
        /// Pages the popup list back (2) or forward (3), repeating the search with the current name
        /// text.
        /// </summary>
        private void imgPrevPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GridClass.ListViewPaging(2, sender, lsvSearchGoods, txtCurPage, txtTotalPage,
            txtTotalRecords, mtxtCurGoodsName.Text);
        }

        private void imgNextPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GridClass.ListViewPaging(3, sender, lsvSearchGoods, txtCurPage, txtTotalPage,
                txtTotalRecords, mtxtCurGoodsName.Text);
        }

        /// <summary>
        /// Grid keyboard navigation is skipped while the goods popup is open, so keys reach the
        /// popup.
        /// </summary>
        private void grd_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (!popSearchGoods.IsOpen)
                {
                    GridClass.HandleGridPreviewKeyDown(sender, e);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnHidePopup_Click(object sender, RoutedEventArgs e)
        {
            popSearchGoods.IsOpen = false;
        }

        /// <summary>
        /// Shows a goods picture from the popup list, keeping the search text and paging boxes for
        /// that list.
        /// </summary>
        private void imgPic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GridClass.ShowPic(sender as Image, popSearchGoods, lsvSearchGoods, mtxtCurGoodsName.Text,
            txtCurPage, txtTotalPage, txtTotalRecords);
        }

        /// <summary>
        /// Clicking the voucher number copies it and shows a tooltip.
        /// </summary>
        private void txtVoucherNo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            sysFun.CopyAndShowTooltip((sender as TextBlock).Text);
        }

        /// <summary>
        /// Plain Save: shows the message and, for a new quotation, switches the tab to edit mode
        /// afterwards.
        /// </summary>
        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            await Save(true, true, false, true);
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        /// <summary>
        /// Closes the shared small tooltip when the mouse leaves the grid.
        /// </summary>
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }


        /// <summary>
        /// Typing into the customer combo opens its dropdown so matches are visible.
        /// </summary>
        private void cboCustomer_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!(sender as ComboBox).IsDropDownOpen)
            {
                (sender as ComboBox).IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// Changing the tax mode re-shows the subtotal panels and grid titles, recomputes each
        /// row's stored figures from what is displayed under the new mode, and rebuilds totals. It
        /// is ignored during loading, when LoadQtn sets the stored mode.
        /// </summary>
        private void cboIsTaxInclusive_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnIsFirstTimeLoading)
            {
                return;
            }

            if (cboIsTaxInclusive.SelectedValue != null)
            {
                mintIsTaxInclusive = int.Parse(cboIsTaxInclusive.SelectedValue.ToString());
                SetVisibleSubtotal();
                DispalyedPriceClass.UpdateAllRealDataFromDisplayedData(mcolGoodsChose, mintIsTaxInclusive, 1);
                UpdateTotal();
            }
        }

        /// <summary>
        /// Opens the price history tab (53) for the selected customer and the row's goods id. Rows
        /// whose image has no tag do nothing.
        /// </summary>
        private void imgViewPriceHistory_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if ((sender as Image).Tag == null) return;
                string strGoodsID = (sender as Image).Tag.ToString();
                if (strGoodsID == null) return;
                MainWindow oMainWindow = (MainWindow)Window.GetWindow(this);
                oMainWindow.OpenTab(sender, e, 53, -1, cboCustomer.SelectedValue.ToString(), strGoodsID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Key filters: each box accepts a decimal with its configured places. The last argument is
        /// true for the adjustment box, follows AllowMinusQtyQtn for quantities, and is false
        /// elsewhere.
        /// </summary>
        private void txtQty_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.QtyDP, gVar.SysPara.AllowMinusQtyQtn);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtDisplayedPrice_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.PriceDP, false);
        }

        /// <summary>
        /// The discount rate box is fixed at two decimal places rather than a configured setting.
        /// </summary>
        private void txtDiscountRate_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, 2, false);
        }

        private void txtDisplayedDiscPrice_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.PriceDP, false);
        }

        private void txtDisplayedAmount_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.AmountDP, false);
        }
    }
}
