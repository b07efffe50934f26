/*
 * Edits one sales order: its header fields, its item grid and the totals footer. InitAsync stores
 * the mode and document id in static fields, then calls LoadDataAsync. LoadDataAsync fills the
 * combo boxes, loads detail rows into mcolGoodsChose and then loads the header from the so table,
 * or from the sq table when the order starts from a quotation. Grid and header edits pass through
 * handlers gated by focus flags to DispalyedPriceClass and UpdateTotal, which recompute the footer
 * text boxes. Save validates the form, then writes the header, the detail rows, the deposit
 * payment and a status update in one transaction, and commits only if every step succeeds.
 * GetFlagForNeedSave hashes the visible values so that HandlePrint can tell whether there are
 * unsaved edits.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using MySqlConnector;
using MaterialDesignThemes.Wpf;
using seltalor.Util;

namespace seltalor.Sale
{
    /// <summary>
    /// SO.xaml 的交互逻辑
    /// </summary>
    public partial class SO : UserControl
    {
        /// <summary>
        /// Positions of columns in grd.Columns, used to show or hide columns and passed to grid
        /// helpers. They must match the grid's column order, or the wrong column is toggled.
        /// LoadDataAsync and SetVisibleSubtotal also address columns 7 and 8 by literal index.
        /// </summary>
        private const int INDEX_MODEL = 4;
        private const int INDEX_SPEC = 5;
        private const int INDEX_SHIPPED_QTY = 7;
        private const int INDEX_UNIT_PRICE = 8;
        private const int INDEX_OFF = 9;
        private const int INDEX_DISCOUNT_RATE = 10;
        private const int INDEX_DISC_PRICE = 11;
        private const int INDEX_AMOUNT = 12;
        private const int INDEX_TAX_RATE = 13;
        private const int INDEX_TAX = 14;
        private const int INDEX_SHIP_DATE = 15;
        private const int INDEX_UDF1 = 17;
        private const int INDEX_BARCODE = 22;

        /// <summary>
        /// These three fields are static, so they are shared by every SO instance. InitAsync sets
        /// exactly one of the two ids to its argument and nulls the other. mintOpType stays -1
        /// until InitAsync runs. Modes 1 and 7 take the add paths, 2 the modify paths, and 3 makes
        /// CanAddEditSo return false, which disables editing.
        /// </summary>
        public static string mstrSoId = null;
        public static string mstrQtnId = null;
        public static int mintOpType = -1;

        /// <summary>
        /// Set by AddToCart. SelectGoods reads it after the selection dialog closes, recomputes
        /// totals once, then clears it.
        /// </summary>
        private bool mblnNeedToRefreshTotalQTY = false;

        /// <summary>
        /// The last key event raised in the customer combo box.
        /// cboCustomer_PreviewMouseLeftButtonDown replays it to rerun the search when the user
        /// clicks back into a box that still has no selection.
        /// </summary>
        private KeyEventArgs mLastKeyEventSearch;
        /// <summary>
        /// The grid's ItemsSource, bound in InitCtrls. Rows with a null GoodsID are blank
        /// placeholder rows, and totals, validation, saving and the change hash all skip them.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsChose = new ObservableCollection<GoodsChoseClass>();
        /// <summary>
        /// Rows removed in modify mode (mintOpType 2). SaveOrderDetail deletes their so_detail
        /// records by DetailID, and a successful modify save clears the list.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsRemove = new ObservableCollection<GoodsChoseClass>();
        /// <summary>
        /// A copy of the rows as loaded from the database. HandlePrint prints this copy when the
        /// user declines to save pending edits.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsOriginal = new ObservableCollection<GoodsChoseClass>();
        /// <summary>
        /// The local customer list copied from the global collection by LoadCustomers. The customer
        /// combo box searches this list as the user types.
        /// </summary>
        private ObservableCollection<CSClass> mcolCustomers = new ObservableCollection<CSClass>();
        /// <summary>
        /// Each flag is set by the matching GotFocus handler and cleared in LostFocus. The
        /// TextChanged handlers act only while their flag is true, so text written by code
        /// (loading, reformatting, recalculation) does not start another recalculation.
        /// </summary>
        private bool mblnFocusQty = false;
        private bool mblnFocusUnitPrice = false;
        private bool mblnFocusDiscRate = false;
        private bool mblnFocusDiscPrice = false;
        private bool mblnFocusAmount = false;
        private bool mblnFocusAdjustment = false;
        private bool mblnFocusItemTaxRate = false;
        private bool mblnFocusTaxRate = false;
        /// <summary>
        /// mstrOldFlagSave is the hash taken after loading and after each modify save.
        /// mstrNewFlagSave is the latest hash computed by NeedSave.
        /// </summary>
        private string mstrOldFlagSave;
        private string mstrNewFlagSave;
        /// <summary>
        /// True from construction until the first Loaded event, and set again at the end of
        /// LoadDataAsync. InitAsync ends by clearing it once the control is already loaded,
        /// since no further Loaded event will. While it is true, UpdateTotal and several selection and
        /// text handlers return early, so filling controls from the database does not recalculate,
        /// prompt or overwrite remembered settings.
        /// </summary>
        private bool mbIsFirstTimeLoading = true;
        /// <summary>
        /// The selected customer object, set by ShowCSOtherInfo from cboCustomer.SelectedItem and
        /// passed to the price lookups and the unit switch.
        /// </summary>
        private CSClass moCS;
        /// <summary>
        /// The customer that was selected before the latest change.
        /// HandlecboCustomerSelectionChange compares against it to decide whether to offer
        /// repricing the rows.
        /// </summary>
        private string mstrOldCustomerID;
        /// <summary>
        /// Running serial-number counter for grid rows. After a load it is reset to the row count,
        /// and it is advanced through ref or returned values by AddItemToListFromDB,
        /// AddEmptyGoodsItem and InsertRow.
        /// </summary>
        private int mintSN;
        /// <summary>
        /// Tax mode of the document. In UpdateTotal, 1 derives the pre-tax subtotal from the taxed
        /// subtotal; any other value derives the taxed subtotal from the pre-tax one. A negative
        /// value read from the database triggers the data conversion in LoadDataAsync.
        /// </summary>
        private int mintIsTaxInclusive;
        /// <summary>
        /// The document's currency and exchange rate. Helpers and the rate dialog receive it by
        /// reference, and HandleCurrency can replace the instance with one loaded from the customer
        /// record.
        /// </summary>
        private CurrencyClass moCSCurreny = new CurrencyClass();
        /// <summary>
        /// Only builds the visual tree. InitAsync must run next, because mode, ids and data are all
        /// set there.
        /// </summary>
        public SO()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Public entry point. It records the mode and which id it refers to, then loads
        /// everything. The wait cursor is reset in finally even when loading throws.
        /// </summary>
        public async Task InitAsync(int intOpType, string strId = null)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                mintOpType = intOpType;
                // Mode 7 means strId is a quotation id: the order is built from that quotation and
                // has no soid yet.
                if (mintOpType == 7)
                {
                    mstrQtnId = strId;
                    mstrSoId = null;
                }
                else
                {
                    mstrSoId = strId;
                    mstrQtnId = null;
                }
                await LoadDataAsync();
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
            finally
            { Mouse.OverrideCursor = null; }
            mbIsFirstTimeLoading = !IsLoaded;
        }

        /// <summary>
        /// Loading order matters. InitCtrls clears the collections and sets defaults; detail rows
        /// are loaded before the header; Permission runs before the baseline hash is taken. On the
        /// first run mbIsFirstTimeLoading is still true, so UpdateTotal and the guarded handlers
        /// return early, and the stored header totals stay on screen instead of being recomputed.
        /// </summary>
        public async Task LoadDataAsync()
        {
            try
            {
                // Resets controls and clears all three row collections, so reloading the same
                // instance (for example through ChangeFromAddToEdit) starts from empty lists.
                await InitCtrls();                
                // Sets up the user-defined columns that start at INDEX_UDF1.
                sysFun.InitGridUdf(grd, INDEX_UDF1);
                if (mintOpType == 1 || mintOpType == 7)  //Add
                {
                    dateVoucher.SelectedDate = DateTime.Now;
                }
                await LoadSalesperson();
                // NeedReloadCS is asked only when no reload is already pending, so an earlier
                // request set elsewhere is not cleared by a false answer.
                if (!gVar.NeedReloadCustomerComboBox)
                {
                    gVar.NeedReloadCustomerComboBox = await sysFun.NeedReloadCS(true);
                }
                if (mintOpType == 1 || mintOpType == 7)  //Add
                {
                    // When the salesperson list has exactly two entries, the second is picked
                    // automatically; otherwise the employee linked to the current user is
                    // selected.
                    if (cboSales.Items.Count == 2)
                    {
                        cboSales.SelectedIndex = 1;
                    }
                    else
                    {
                        EmployeeClass.SelectEmployeeByUser(cboSales);
                    }
                    spVoucherNo.Visibility = Visibility.Collapsed;
                    // Column 7 is the shipped-quantity column. It is hidden for new documents and
                    // shown for existing ones.
                    grd.Columns[7].Visibility = Visibility.Collapsed; //已交数量
                    await sysFun.LoadPaymentTerms(cboPaymentTerms);
                    if (mintOpType == 7) //Add From Quotation
                    {
                        // The quotation path loads customers first so the customer id set later by
                        // LoadOrderByQtn can be found in the combo box. It then loads the
                        // quotation's detail rows (category 6) as the new order's rows.
                        await LoadCustomers(false, gVar.NeedReloadCustomerComboBox);
                        await sysFun.LoadDocDetailsFromDB(6, mintOpType, mstrQtnId, moCSCurreny, mcolGoodsChose, mcolGoodsRemove, false, false);
                        // The snapshot and the serial counter are taken from the rows just loaded.
                        // A row added later gets the next serial after the current count.
                        mcolGoodsOriginal = sysFun.CopymcolGoodsChose(mcolGoodsChose);
                        mintSN = mcolGoodsChose.Count;
                        // A negative tax-mode value means the stored data still has to be
                        // converted. An ini marker for the owner is written and
                        // FixCompanyData.FixOldData runs before the header is read. Both branches
                        // end by loading the quotation header.
                        if (mintIsTaxInclusive < 0)
                        {
                            //旧数据的IsTaxInclusive 等于 -1, 需要修订
                            sysFun.WriteIniByID("NEED_FIX_OLD_DATA", "NEED_FIX_IS_TAX_INCLUSIVE-" + gVar.gstrOwnerID, 1);
                            await FixCompanyData.FixOldData(gVar.gstrOwnerID);
                            await LoadOrderByQtn(mstrQtnId);
                        }
                        else
                        {
                            await LoadOrderByQtn(mstrQtnId);
                        }
                    }                    
                }
                else if (mintOpType == 2 || mintOpType == 3) // Not Add New
                {
                    grd.Columns[7].Visibility = Visibility.Visible; //已交数量
                    spVoucherNo.Visibility = Visibility.Visible;
                    // Payment terms are loaded for existing orders only when the feature is on.
                    // For new orders they are loaded unconditionally above.
                    if (gVar.SysPara.EnabledSalesPaymentTerms)
                    {
                        await sysFun.LoadPaymentTerms(cboPaymentTerms);
                    }
                    await LoadCustomers(false, gVar.NeedReloadCustomerComboBox); 
                    // Loads the order's detail rows (category 3) into mcolGoodsChose and records
                    // their DetailIDs, which SaveOrderDetail later uses for updates.
                    await sysFun.LoadDocDetailsFromDB(3, mintOpType, mstrSoId, moCSCurreny, mcolGoodsChose, mcolGoodsRemove, false, false);
                    mcolGoodsOriginal = sysFun.CopymcolGoodsChose(mcolGoodsChose);
                    mintSN = mcolGoodsChose.Count;
                    // The header is read after the rows. It sets mintIsTaxInclusive, which the
                    // check below inspects.
                    await LoadOrder(mstrSoId);
                    // Old rows store is_tax_inclusive as -1. After the owner's data is converted
                    // the header is read a second time, so the converted values are shown.
                    if (mintIsTaxInclusive < 0)
                    {
                        //旧数据的IsTaxInclusive 等于 -1, 需要修订
                        sysFun.WriteIniByID("NEED_FIX_OLD_DATA", "NEED_FIX_IS_TAX_INCLUSIVE-" + gVar.gstrOwnerID, 1);
                        await FixCompanyData.FixOldData(gVar.gstrOwnerID);
                        await LoadOrder(mstrSoId); //因为前面没有转换过来，需要重新刷新
                    }
                }
                // Called with false so that ShowCSOtherInfo and HandleCurrency keep the stored
                // delivery way, payment terms and document currency instead of applying the
                // customer's defaults.
                if (cboCustomer.SelectedValue != null)
                {
                    ShowCSOtherInfo(false);
                    await HandleCurrency(cboCustomer.SelectedValue.ToString(), false);
                }
                
                // Records the loaded customer, so a later switch to a different customer can
                // prompt for repricing.
                SetOldCustomerID();  //记录OldCustomerID
                Permission(mintOpType);
                // The baseline hash must come after Permission. Permission may write "0" into
                // shipping, other fees, the tax rate and the tax text, and those values are part
                // of the hash; hashing earlier would make NeedSave report a change that the user
                // never made.
                mstrOldFlagSave = GetFlagForNeedSave();
                // The footer row count shows the number of rows that hold goods.
                txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
                return; 
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
            finally
            { mbIsFirstTimeLoading = true; }
        }
        /// <summary>
        /// Loaded fires on the first display and again each time the control is shown after being
        /// hidden, for example on tab switches. On the first display it only focuses the customer
        /// box. On later displays it reloads payment terms, payment modes and delivery ways when
        /// other screens have set the matching global flags, then clears those flags.
        /// </summary>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mbIsFirstTimeLoading)
                {
                    cboCustomer.Focus();
                    return;
                }

                if (gVar.NeedRefreshPaymentTerms_so)
                {
                    await sysFun.LoadPaymentTerms(cboPaymentTerms);
                    gVar.NeedRefreshPaymentTerms_so = false;
                }
                if (gVar.NeedRefreshPaymentMode_so)
                {
                    await PaymentModeClass.cboLoadPaymentMode(cboPaymentMode, 3, "PAYMENT_MODE", true, true);
                    gVar.NeedRefreshPaymentMode_so = false;
                }
                if (gVar.NeedRefreshDeliveryMethods_SO)
                {
                    await sysFun.LoadDeliveryWay(3, cboDeliveryWay, true, false);
                    gVar.NeedRefreshDeliveryMethods_SO = false;
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
            finally
            {
                // finally runs even after the early return above, so the first Loaded always ends
                // the first-load state and enables the guarded handlers.
                if (mbIsFirstTimeLoading)
                {
                    mbIsFirstTimeLoading = false;
                }

                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Switching between tax-inclusive and tax-exclusive pricing rebuilds the footer layout and
        /// the grid titles. It then re-derives each row's stored values from the displayed ones
        /// under the new mode and recomputes the totals.
        /// </summary>
        private void cboIsTaxInclusive_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mbIsFirstTimeLoading)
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

        private void grd_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = false;
        }
      
        /// <summary>
        /// Number of rows that hold goods, as counted by sysFun.GetTotalRows.
        /// </summary>
        public int GetTotalSelectedGoods()
        {
           return sysFun.GetTotalRows(mcolGoodsChose);
        }
        /// <summary>
        /// Adds one goods item or merges it into an existing row. If the goods are already listed
        /// and duplicates are allowed, the user may confirm (or blnShowMsgIfExist false skips the
        /// prompt) and a new row is added, while No returns false. If duplicates are not allowed, a
        /// popup pick is refused, and any other source adds decQtyToAdd to the existing row and
        /// returns true. Unlisted goods are read from the database by AddItemToListFromDB, which
        /// also returns the next serial number.
        /// </summary>
        public async Task<bool> AddToCart(string strGoodsID, decimal decQtyToAdd = 1, bool blnSpecifyUnit = false, int intIsUsingSU =1, 
            bool blnIsFromPopup=false, int intSNPopup = -1, bool blnShowMsgIfExist = true,GS1Class oGS1=null)
        {
            bool blnSuccess = false;
            try
            {
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].GoodsID.Equals(strGoodsID))
                    {
                        if (gVar.SysPara.AllowSameItemOnList)
                        {
                            // With blnShowMsgIfExist false the condition is true without showing a
                            // dialog, so the loop breaks and a second row is added. Answering No
                            // returns false and adds nothing.
                            if (!blnShowMsgIfExist || MessageBox.Show(gFun.ReadTextFromLanguage("30212") + "\n"
                              + gFun.ReadTextFromLanguage("30213") + mcolGoodsChose[i].GoodsCode + "\n"
                              + gFun.ReadTextFromLanguage("10072") + mcolGoodsChose[i].GoodsName, gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) != MessageBoxResult.No)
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
                            if (mcolGoodsChose[i].QTY != null && mcolGoodsChose[i].QTY.Length > 0)
                            {
                                // The existing quantity is made positive before the addition. For
                                // example, an existing "-2" plus 1 becomes 3, not -1.
                                decimal decQty = Math.Abs(decimal.Parse(mcolGoodsChose[i].QTY));
                                decQty = decQty + decQtyToAdd;
                                mcolGoodsChose[i].QTY = decQty.ToString();
                                if (mcolGoodsChose[i].UnitPrice != null)
                                {
                                    // The row amount is recomputed only when a unit price exists.
                                    // A row without a price only gets the new quantity.
                                    SalesClass.UpdateAmount(ref mcolGoodsChose, i, true, true, true);
                                }                                
                            }
                            UpdateTotal();
                            return true;                            
                        }
                    }
                }
                int intSNRow = -1;
                // When the item comes from the goods-name popup, the serial number of the focused
                // name box is turned into a row index and passed as the target row. Otherwise -1
                // is passed.
                if (blnIsFromPopup && mintSNPopup >= 0)
                {
                    intSNRow = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, mintSNPopup.ToString());
                }
                (blnSuccess, mintSN) = await sysFun.AddItemToListFromDB(3, mcolGoodsChose, strGoodsID, mintSN, moCS, moCSCurreny, grd, txtTaxRate.Text.Trim(),
                    false, false, blnIsFromPopup, intSNRow, decQtyToAdd, blnSpecifyUnit, intIsUsingSU, oGS1, mintIsTaxInclusive);
                // The flag lets SelectGoods recompute totals after its dialog closes, in addition
                // to this immediate recompute.
                UpdateTotal();
                mblnNeedToRefreshTotalQTY = true;

                blnSuccess = true;


                return blnSuccess;
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
            return blnSuccess;
        }
       
        /// <summary>
        /// The arguments show a success message, reset the cursor, and mark this as the plain Save
        /// button. After an add, that makes Save reopen the order in modify mode.
        /// </summary>
        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            await Save(sender, e, true, true, false, true);
        }
      
        /// <summary>
        /// Clears the header and the grid after Save and New, or after printing a new order. The
        /// grid is left with no placeholder row.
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
                // The adjustment box starts with a lone "-", ready for a negative entry.
                // txtAdjustment_TextChanged ignores it and UpdateTotal's IsDecimal check treats it
                // as zero.
                txtAdjustment.Text = "-";
                txtTotalAmountAfterDiscount.Text = "";
                txtDeposit.Text = "";
                txtCustomerPONo.Text = "";
                txtDesc.Text = "";
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
            
        }
       
        private void txtPrice_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {

        }
       
        /// <summary>
        /// Recomputes every footer value from the rows and the header fields. Example, with sales
        /// tax on, taxed prices off and tax-exclusive mode: row amounts 100 and 50 give subtotal
        /// 150; a rate of 5 gives tax 7.5 and taxed subtotal 157.5; shipping 10 and other fees 0
        /// give total 167.5; an adjustment of -7.5 gives 160. With blnNeedUpdateAmount each row's
        /// stored amounts are checked first.
        /// </summary>
        private void UpdateTotal(bool blnNeedUpdateAmount=false)
        {
            int intI;
            string strAdjustment;

            decimal decTotalQty = 0;
            decimal decSubtotal = 0;
            decimal decTaxedSubtotal= 0;
            decimal decTotalTax = 0;
            decimal decShipping;
            decimal decOtherFees;
            decimal decTotalAmount;
            decimal decAdjustment = 0;
            decimal decTotalAmountAfterDiscount;
            string strTaxRateOfHead;
            try
            {
                // While data is being filled the stored totals are kept as they are.
                if (mbIsFirstTimeLoading)
                {
                    return;
                }
                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    // Blank placeholder rows are not counted.
                    if (mcolGoodsChose[intI].GoodsID != null) 
                    {
                        if (mcolGoodsChose[intI].QTY != null && mcolGoodsChose[intI].QTY.Length > 0 && gFun.IsDecimal(mcolGoodsChose[intI].QTY))
                        {
                            decTotalQty += decimal.Parse(mcolGoodsChose[intI].QTY);
                        }                        
                        // Only the LostFocus and Save paths ask for this. Each row's displayed,
                        // base and taxed amounts are re-derived before they are summed, so totals
                        // use consistent row values.
                        if (!mbIsFirstTimeLoading & blnNeedUpdateAmount)
                        {
                            DispalyedPriceClass.CheckDisplayedAmountIsCorrect(mcolGoodsChose, intI, 1, mintIsTaxInclusive);
                            DispalyedPriceClass.CheckAmountIsCorrect(mcolGoodsChose, intI, 1, mintIsTaxInclusive);
                            DispalyedPriceClass.CheckTaxedAmountIsCorrect(mcolGoodsChose, intI, 1, mintIsTaxInclusive);
                        }                        
                        if (mcolGoodsChose[intI].Amount != null && mcolGoodsChose[intI].Amount.Length > 0)
                        {
                            decSubtotal += decimal.Parse(mcolGoodsChose[intI].Amount);
                        }                                                
                        if (mcolGoodsChose[intI].TaxedAmount != null && mcolGoodsChose[intI].TaxedAmount.Length>0)
                        {
                            decTaxedSubtotal += decimal.Parse(mcolGoodsChose[intI].TaxedAmount);
                        }
                        // Per-row tax is summed only in taxed-price mode. Without it, the header
                        // rate below replaces this sum.
                        if (gVar.SysPara.EnabledSalesTaxedPrice)
                        {
                            if (mcolGoodsChose[intI].Tax != null && mcolGoodsChose[intI].Tax.Length > 0 && gFun.IsDecimal(mcolGoodsChose[intI].Tax))
                            {
                                decTotalTax += decimal.Parse(mcolGoodsChose[intI].Tax);
                            }                            
                        }                         
                    }// if (mcolGoodsChose[intI].GoodsID != null) 
                }//for (intI = 0; intI < mcolGoodsChose.Count; intI++)

                if (gVar.SysPara.EnabledSalesTax)
                {
                    strTaxRateOfHead = txtTaxRate.Text.Trim();
                    // An empty header rate counts as 0 here without being written back to the box.
                    if (strTaxRateOfHead.Length <= 0)
                    {
                        strTaxRateOfHead = "0";
                    }
                    if (!gVar.SysPara.EnabledSalesTaxedPrice)
                    {
                        //tax = basic amount* rate / 100
                        decTotalTax = gFun.MyRound(decSubtotal * decimal.Parse(strTaxRateOfHead) / 100,gVar.SysPara.AmountDP);
                    }                    
                }
                else
                {
                    decTotalTax = 0;
                }
                txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
                txtTotalQty.Text = gFun.Thousands(decTotalQty,gVar.SysPara.QtyDP).ToString();

                // With shipping disabled, any text in the box is ignored and 0 is used. A blank
                // box is written back as "0" before parsing.
                if (gVar.SysPara.EnabledShippingInSales)
                {
                    if (txtShipping.Text.Trim().Length <= 0)
                    {
                        txtShipping.Text = "0";
                    }
                    decShipping = gFun.MyRound(decimal.Parse(txtShipping.Text.Trim()),gVar.SysPara.AmountDP);
                }
                else 
                {
                    decShipping = 0;
                }
               
                if (txtOtherFees.Text.Trim().Length <= 0)
                {
                    txtOtherFees.Text = "0";
                }
                decOtherFees = gFun.MyRound(decimal.Parse(txtOtherFees.Text.Trim()),gVar.SysPara.AmountDP);

                // Tax-inclusive mode trusts the taxed sum and subtracts tax: taxed 210 with tax 10
                // gives subtotal 200. Otherwise tax is added: 200 + 10 gives 210.
                if (mintIsTaxInclusive == 1)
                {
                    decSubtotal = decTaxedSubtotal - decTotalTax;
                }
                else 
                {
                    decTaxedSubtotal = decSubtotal + decTotalTax;
                }
                // Shipping and other fees are added after tax, so they are not taxed.
                decTotalAmount = decTaxedSubtotal + decShipping + decOtherFees;

                txtSubtotal.Text = gFun.Thousands(decSubtotal, gVar.SysPara.AmountDP);
                txtTotalTax.Text = gFun.Thousands(decTotalTax, gVar.SysPara.AmountDP);
                txtTaxedSubtotal.Text = gFun.Thousands(decTaxedSubtotal, gVar.SysPara.AmountDP);
                txtTotalAmount.Text = gFun.Thousands(decTotalAmount, gVar.SysPara.AmountDP).ToString();

                decTotalAmountAfterDiscount = 0;
                // The adjustment counts only when the feature is on and the text is a number. A
                // lone "-" or an empty box adds 0.
                if (gVar.SysPara.EnabledAdjustment)
                {
                    strAdjustment = txtAdjustment.Text.Trim();
                    if (strAdjustment.Length > 0 && gFun.IsDecimal(strAdjustment))
                    {
                        decAdjustment = gFun.MyRound(decimal.Parse(strAdjustment),gVar.SysPara.AmountDP);
                    }
                }
                decTotalAmountAfterDiscount = decTotalAmount+decAdjustment;

                txtTotalAmountAfterDiscount.Text = gFun.Thousands(decTotalAmountAfterDiscount, gVar.SysPara.AmountDP).ToString();
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Checks the exchange rate only when multi-currency sales are on. An empty rate shows a
        /// message and opens the rate dialog. A zero rate shows a message only. A parse exception
        /// is caught and also returns false.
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
                        MessageBox.Show(gFun.ReadTextFromLanguage("11382")); //请填写汇率.
                        HandleModfiyExRate();
                        return false;
                    }
                    else if (decimal.Parse(txtExRate.Text.Trim()) == 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11383")); //汇率不能为0
                        return false;
                    }
                }
                success = true;
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
            return success;
        }
        /// <summary>
        /// Goods can be searched or added only after a customer is chosen and its exchange rate is
        /// valid, because prices and currency depend on both.
        /// </summary>
        private bool IsValidCSAndExRate()
        {
            try
            {
                if (cboCustomer.SelectedValue == null)
                {
                    //请选择客户
                    MessageBox.Show(gFun.ReadTextFromLanguage("11462"));
                    cboCustomer.Focus();
                    return false;
                }
                if(!IsValidExRate())
                {
                    return false;
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
            return true;
        }
      
        /// <summary>
        /// Opens the modal goods selection window and hands it this control, the current row count
        /// and the typed keywords. Items picked in the window arrive through AddToCart. This method
        /// is async void, so callers continue without waiting for the dialog to close.
        /// </summary>
        private async void SelectGoods(string strKeywords = null)
        {
            try
            {
                if (!IsValidCSAndExRate())
                {
                    return;
                }

                int intCurrentRowQty = 0;
                if (txtTotalRows.Text.Length > 0)
                {
                    // An empty row-count box counts as 0 rows.
                    intCurrentRowQty = int.Parse(txtTotalRows.Text);
                }
                GoodsFolder.SelectGoodsWindow oWindow = new GoodsFolder.SelectGoodsWindow();
                oWindow.Owner = Window.GetWindow(this) as MainWindow;
                await oWindow.InitAsync(this, msgId: 3, intCurrentRowQty, strKeywords);
                oWindow.ShowDialog();
                // Totals are recomputed once after the dialog, and only if AddToCart ran during
                // it.
                if (mblnNeedToRefreshTotalQTY)
                {
                    UpdateTotal();
                    mblnNeedToRefreshTotalQTY = false;
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }

        }

        /// <summary>
        /// The keywords box text seeds the search in the dialog.
        /// </summary>
        private void btnSelectGoods_Click(object sender, RoutedEventArgs e)
        {
            SelectGoods(txtKeywords.Text.Trim());
        }

        /// <summary>
        /// cboCustomer_SelectionChanged acts only while the combo box has focus. Selections made by
        /// code, such as LoadOrder setting SelectedValue, therefore do not reload addresses or
        /// reprice rows.
        /// </summary>
        private bool mbFocusCS = false;
        private void cboCustomer_GotFocus(object sender, RoutedEventArgs e)
        {
            mbFocusCS = true;
        }

        private void cboCustomer_LostFocus(object sender, RoutedEventArgs e)
        {
            mbFocusCS = false;
        }

        /// <summary>
        /// A cleared customer resets the currency and every field that depends on the customer, and
        /// removes a lone blank row. A new selection is handled only when the user made it.
        /// </summary>
        private void cboCustomer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (mbIsFirstTimeLoading)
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
                if (!mbFocusCS)
                {
                    return;
                }
                string strCustomerID = cboCustomer.SelectedValue.ToString();
                HandlecboCustomerSelectionChange(strCustomerID);
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Typing a price in a row updates that row's stored values through DispalyedPriceClass
        /// under the current tax mode, then the totals. The helper finds the row from the sender.
        /// </summary>
        private void txtDisplayedPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusUnitPrice)
                {
                    return;
                }
                DispalyedPriceClass.txtDiplayedPrice_TextChanged(sender, ref mcolGoodsChose, mintIsTaxInclusive, 1);
                UpdateTotal();
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// The focus flag is cleared before the text is reformatted with group separators. The
        /// reformat raises TextChanged, which then returns early instead of re-parsing the
        /// formatted text.
        /// </summary>
        private void txtDisplayedPrice_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                mblnFocusUnitPrice = false;
                gFun.ShowNumberGroupSeparatorOnTextBox(sender,gVar.SysPara.PriceDP);
                UpdateTotal(true);
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }
        /// <summary>
        /// Quantity edits are passed with the sync checkbox state, so when it is checked the helper
        /// can apply the quantity to other rows as well.
        /// </summary>
        private void txtQty_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusQty)
                {
                    return;
                }
                DispalyedPriceClass.txtQty_TextChanged(sender, ref mcolGoodsChose,chkSynQTY.IsChecked==true,false, mintIsTaxInclusive, 1);
                UpdateTotal();
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }

        }
        /// <summary>
        /// An empty quantity becomes "1" while the focus flag is still true. The resulting
        /// TextChanged therefore recomputes the row with quantity 1 before the flag is cleared and
        /// the text is reformatted.
        /// </summary>
        private void txtQty_LostFocus(object sender, RoutedEventArgs e)
        {
            string strValue;
            try
            {                
                strValue = ((TextBox)sender).Text.Trim().ToString();
                if (strValue.Length <= 0)
                {
                    ((TextBox)sender).Text = "1";
                }
                mblnFocusQty = false;
                gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.QtyDP);                
                UpdateTotal(true);
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Discount-rate edits are passed with the sync checkbox state, so when it is checked the
        /// rate can be applied across rows.
        /// </summary>
        private void txtDiscountRate_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusDiscRate)
                {
                    return;
                }

                DispalyedPriceClass.txtDiscountRate_TextChanged(sender,ref mcolGoodsChose, (chkSynDiscountRate.IsChecked==true), mintIsTaxInclusive,1);
                UpdateTotal();
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Typing a discounted price makes the helper re-derive that row's discount values and
        /// amount.
        /// </summary>
        private void txtDisplayedDiscPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusDiscPrice)
                {
                    return;
                }
                DispalyedPriceClass.txtDisplayedDiscPrice_TextChanged(sender, ref mcolGoodsChose, mintIsTaxInclusive, 1);                
                UpdateTotal();
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Typing a row amount makes the helper re-derive that row's price values from it.
        /// </summary>
        private void txtDisplayedAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusAmount)
                {
                    return;
                }
                DispalyedPriceClass.txtDisplayedAmount_TextChanged(sender, ref mcolGoodsChose, false, mintIsTaxInclusive, 1);
                UpdateTotal();
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Recalculation waits for a usable value: a lone "-" (the start of a negative number) and
        /// an empty box are skipped.
        /// </summary>
        private void txtAdjustment_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusAdjustment)
                {
                    return;
                }
                string strAdjustment;
                strAdjustment = ((TextBox)sender).Text.Trim().ToString();
                if (strAdjustment.Equals("-"))
                {
                    return; //负数
                }
                if (strAdjustment.Length <= 0)
                {
                    return;
                }
                UpdateTotal(true);
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Switches the clicked row between its units. New prices are looked up for the customer
        /// and currency, then totals are refreshed.
        /// </summary>
        private async void imgSwitchUnit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                await SalesClass.HandleSwitchUnit(sender, mcolGoodsChose, moCS, moCSCurreny, mintIsTaxInclusive);
                UpdateTotal();
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
            finally
            { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Removes the row whose SN equals the icon's Tag. In modify mode, rows that hold goods are
        /// queued in mcolGoodsRemove, so SaveOrderDetail deletes their stored records. If the list
        /// becomes empty a blank row is added back, and row numbers are renumbered.
        /// </summary>
        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A lone blank row cannot be removed; a message is shown instead.
                if (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11618"));
                    return;
                }
                int intI;
                string strSN = ((Image)sender).Tag.ToString();
                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].SN.Equals(strSN))
                    {
                        if (mintOpType == 2 && mcolGoodsChose[intI].GoodsID != null) //修改
                        {
                            mcolGoodsRemove.Add(mcolGoodsChose[intI]);
                        }
                        mcolGoodsChose.RemoveAt(intI);
                        if (mcolGoodsChose.Count == 0)
                        {
                            sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, 1, txtTotalRows, intTotoalToAdd: 1);
                        }
                        //===============================================
                        sysFun.UpdateAllRowNo(mcolGoodsChose);
                        UpdateTotal();
                        break;
                    }
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Any change in the deposit text re-evaluates whether a payment mode is needed.
        /// </summary>
        private void txtDeposit_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                UpdateDispositRate();
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// A nonzero deposit shows the payment-mode box. If nothing is selected, it selects the
        /// per-user value remembered by cboPaymentMode_SelectionChanged, or index 1 when the ini
        /// returns the default "-1". A zero or empty deposit hides the box, so Save skips the
        /// payment-mode check.
        /// </summary>
        private void UpdateDispositRate()
        {
            try
            {
                // Guards against this running before cboPaymentMode has been assigned.
                if (cboPaymentMode == null)
                {
                    return;
                }
                string strDeposit = txtDeposit.Text.Trim().ToString();
                if (strDeposit.Length > 0 && decimal.Parse(strDeposit) != 0)
                {
                    cboPaymentMode.Visibility = Visibility.Visible;
                    if (cboPaymentMode.SelectedValue == null)
                    {
                        int intPaymentModeID = int.Parse(sysFun.ReadIniByMsgIDAndUser(3, "PAYMENT_MODE", "-1"));
                        if (intPaymentModeID < 0)
                        {
                            cboPaymentMode.SelectedIndex = 1;
                        }
                        else
                        {
                            cboPaymentMode.SelectedValue = intPaymentModeID;
                        }
                    }
                }
                else
                {
                    cboPaymentMode.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Forces a fresh customer load with a wait cursor.
        /// </summary>
        private async void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            await LoadCustomers(true, true);
        }

        /// <summary>
        /// Captures the current customer id, or null when none is selected.
        /// </summary>
        private void SetOldCustomerID()
        {
            try
            {
                if (cboCustomer.SelectedValue != null)
                {
                    mstrOldCustomerID = cboCustomer.SelectedValue.ToString();
                }
                else
                {
                    mstrOldCustomerID = null;
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Inserts a blank row next to the row whose serial is on the icon's Tag. The serial
        /// counter advances through ref, and the new row's quantity box is the focus target.
        /// </summary>
        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            sysFun.InsertRow(grd, mcolGoodsChose, ((Image)sender).Tag.ToString(),ref mintSN,intDocCategory: 1, "txtQty", txtTotalRows, "1");            
        }
        /// <summary>
        /// Opens the price-history tab for the row's goods and the selected customer.
        /// </summary>
        private void imgViewPriceHistory_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (((Image)sender).Tag == null)
                {
                    return;
                }
                string strGoodsID = ((Image)sender).Tag.ToString();
                if (strGoodsID == null)
                {
                    return;
                }
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 53, -1, cboCustomer.SelectedValue.ToString(), strGoodsID);
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }
        /// <summary>
        /// Only users with the exchange-rate right, or administrators, get the dialog. It receives
        /// the currency object, customer, rows and tax mode. Afterwards the box shows the rate from
        /// moCSCurreny; a zero rate shows as empty, which IsValidExRate then rejects.
        /// </summary>
        private void HandleModfiyExRate()
        {
            try
            {
                if (gVar.gUser.EditExRate == 1 || gVar.gUser.IsAdmin == 1)
                {
                    Settings.CurrencyChangeExRateFromDoc oWindow = new Settings.CurrencyChangeExRateFromDoc();
                    oWindow.Owner = Window.GetWindow(this) as MainWindow;
                    oWindow.InitAsync(3, moCSCurreny, moCS, mcolGoodsChose, mintIsTaxInclusive);
                    oWindow.ShowDialog();
                    if (moCSCurreny.ExRate == 0)
                    { txtExRate.Text = ""; }
                    else
                    { txtExRate.Text = moCSCurreny.ExRate.ToString(); }
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }
        /// <summary>
        /// Opens the exchange-rate dialog through HandleModfiyExRate, which checks the user's
        /// rights.
        /// </summary>
        private void imgModifyExRate_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            try
            {
                HandleModfiyExRate();
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }
       
        /// <summary>
        /// A per-row tax-rate edit updates that row's tax values, then the totals.
        /// </summary>
        private void txtItemTaxRate_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusItemTaxRate)
                {
                    return;
                }
                DispalyedPriceClass.txtItemTaxRate_TextChanged(sender, ref mcolGoodsChose, mintIsTaxInclusive, 1);
                UpdateTotal();
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }
        private void txtAdjustment_KeyDown(object sender, KeyEventArgs e)
        {
            //Limit to Decimal and Minus
            e.Handled = gFun.AllowTextBoxDecimal(sender,e, gVar.SysPara.AmountDP,true);
        }

        /// <summary>
        /// Group separators are removed so the user edits the raw number.
        /// </summary>
        private void txtAdjustment_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusAdjustment = true;            
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
        }

        /// <summary>
        /// A lone "-" or an empty box is left as typed. Only a real number is reformatted with
        /// separators.
        /// </summary>
        private void txtAdjustment_LostFocus(object sender, RoutedEventArgs e)
        {
            string strText;
            try
            {
                mblnFocusAdjustment = false;
                strText = ((TextBox)sender).Text.Trim();
                if (strText.Length <= 0)
                {
                    return;
                }
                if (strText.Equals("-"))
                {
                    return;
                }
                gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.AmountDP);
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Marks the per-row tax-rate box as being edited and selects its text.
        /// </summary>
        private void txtItemTaxRate_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusItemTaxRate = true;
            GridClass.SelectAllText(sender, e);
        }

        /// <summary>
        /// Re-derives the row amounts once editing of a per-row tax rate ends.
        /// </summary>
        private void txtItemTaxRate_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusItemTaxRate = false;
            UpdateTotal(true);
        }

        /// <summary>
        /// The header tax rate accepts TaxRateDP decimals and no minus sign.
        /// </summary>
        private void txtTaxRate_KeyDown(object sender, KeyEventArgs e)
        {
            //Limit to Decimal but not allow Minus
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.TaxRateDP,false);
        }

        private void txtTaxRate_GotFocus(object sender, RoutedEventArgs e)
        {            
            mblnFocusTaxRate = true;
            GridClass.SelectAllText(sender, e);
        }

        /// <summary>
        /// The flag is cleared before an empty rate is written back as "0", so TextChanged ignores
        /// that write and totals are not recomputed here.
        /// </summary>
        private void txtTaxRate_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusTaxRate = false;
            string strTaxRate;
            strTaxRate = txtTaxRate.Text.Trim();
            if (strTaxRate.Length <= 0)
            {
                txtTaxRate.Text = "0";
            }
        }

        /// <summary>
        /// A header tax-rate edit is pushed onto every row through SalesClass.UpdateAllTaxRate,
        /// then totals are re-derived. An empty box counts as "0" without being written back.
        /// </summary>
        private void txtTaxRate_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusTaxRate)
                {
                    return;
                }
                string strTaxRate= txtTaxRate.Text.Trim();
                if (strTaxRate.Length <= 0)
                {
                    strTaxRate = "0";
                }
                SalesClass.UpdateAllTaxRate(strTaxRate, ref mcolGoodsChose);
                UpdateTotal(true);
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Shipping accepts AmountDP decimals and no minus sign.
        /// </summary>
        private void txtShipping_KeyDown(object sender, KeyEventArgs e)
        {
            //Limit to Decimal but not allow Minus
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.AmountDP,false);
        }

        /// <summary>
        /// Reformats the shipping box with group separators when editing ends.
        /// </summary>
        private void txtShipping_LostFocus(object sender, RoutedEventArgs e)
        {
            gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.AmountDP);            
        }

        /// <summary>
        /// Unlike the grid handlers, this one has no focus flag. After the first load, text written
        /// by code (ClearData, Permission, UpdateTotal's blank-to-"0") also triggers a full
        /// recompute.
        /// </summary>
        private void txtShipping_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (mbIsFirstTimeLoading)
                {
                    return;
                }
                if (((TextBox)sender).Text.Trim().Length <= 0)
                {
                    return;
                }
                UpdateTotal(true);
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Removes group separators so the raw shipping value is edited.
        /// </summary>
        private void txtShipping_GotFocus(object sender, RoutedEventArgs e)
        {
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
        }
        /// <summary>
        /// True when the user may add or edit orders, or is an administrator, and the mode is not
        /// 3.
        /// </summary>
        private bool CanAddEditSo(int intOpType)
        {
            if ((gVar.gUser.SoAdd == 1 || gVar.gUser.SoEdit == 1 || gVar.gUser.IsAdmin == 1) & //已经检查过有SA或SE权限
                intOpType != 3) //非查看模式           
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Applies user rights and system settings to the form. It enables or disables header
        /// inputs, shows the buttons, and chooses the columns and footer rows. Column and checkbox
        /// visibility is first reset to hidden and then selectively shown, so repeated calls after
        /// a reload start from the same state.
        /// </summary>
        private void Permission(int intOpType)
        {
            try
            {
                bool blnCanAddEditSo = CanAddEditSo(intOpType);
                //========Customer
                if ((gVar.gUser.CustomerAdd == 1 || gVar.gUser.IsAdmin == 1) &  //是否有加客户权限
                    blnCanAddEditSo)  //是否有加/修改销售订单权限
                {
                    imgAddCustomer.Visibility = Visibility.Visible;
                }
                else
                {
                    imgAddCustomer.Visibility = Visibility.Hidden;
                }

                cboCustomer.IsEnabled = blnCanAddEditSo;
                txtCustomerPONo.IsEnabled = blnCanAddEditSo;
                cboPaymentTerms.IsEnabled = blnCanAddEditSo;
                cboSales.IsEnabled = blnCanAddEditSo;
                dateVoucher.IsEnabled = blnCanAddEditSo;
                dateShip.IsEnabled = blnCanAddEditSo;
                cboCustomerAddr.IsEnabled = blnCanAddEditSo;
                cboCustomerContact.IsEnabled = blnCanAddEditSo;
                txtCustomerTel.IsEnabled = blnCanAddEditSo;
                txtCustomerFax.IsEnabled = blnCanAddEditSo;
                cboDeliveryWay.IsEnabled = blnCanAddEditSo;
                txtTaxRate.IsEnabled = blnCanAddEditSo;
                txtShipping.IsEnabled = blnCanAddEditSo;
                txtOtherFees.IsEnabled = blnCanAddEditSo;
                txtAdjustment.IsEnabled = blnCanAddEditSo;
                txtDeposit.IsEnabled = blnCanAddEditSo;
                cboPaymentMode.IsEnabled = blnCanAddEditSo;
                txtDesc.IsEnabled = blnCanAddEditSo;
                //===============
                txtCustomField1.IsEnabled = blnCanAddEditSo;
                txtCustomField2.IsEnabled = blnCanAddEditSo;
                txtCustomField3.IsEnabled = blnCanAddEditSo;
                txtCustomField4.IsEnabled = blnCanAddEditSo;
                txtCustomField5.IsEnabled = blnCanAddEditSo; 
                //===============
                btnSaveAndNew.Visibility = Visibility.Collapsed;
                // Both save buttons start hidden and are shown again only below, for editable
                // modes. Save and New appears only in mode 1.
                btnSave.Visibility = Visibility.Hidden;
                if (blnCanAddEditSo)//修改
                {
                    txtKeywords.Visibility = Visibility.Visible;
                    if (gVar.SysPara.EnabledBarcode)
                    {
                        // The keyword box hint depends on whether barcode entry is enabled.
                        HintAssist.SetHint(txtKeywords, gFun.ReadTextFromLanguage("10088"));
                    }
                    else
                    {
                        HintAssist.SetHint(txtKeywords, gFun.ReadTextFromLanguage("10863"));
                    }                    
                    btnSelectGoods.Visibility = Visibility.Visible;
                    btnSave.Visibility = Visibility.Visible;
                    if (intOpType == 1) //Add
                    {
                        btnSaveAndNew.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    // In read-only mode the goods search, selection button and both sync
                    // checkboxes are removed.
                    txtKeywords.Visibility = Visibility.Collapsed; 
                    btnSelectGoods.Visibility = Visibility.Collapsed;
                    chkSynQTY.Visibility = Visibility.Collapsed;
                    chkSynDiscountRate.Visibility = Visibility.Collapsed;
                }

                grd.Columns[INDEX_OFF].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_DISCOUNT_RATE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_DISC_PRICE].Visibility = Visibility.Collapsed;

                chkSynDiscountRate.Visibility = Visibility.Collapsed;
                // Row discount columns appear when single-row discount is on and either the user
                // may edit sales prices or the document already exists (modes 2 and 3). Depending
                // on gblnIsInstalledInternationalSW, either the "off" column or the discount-rate
                // column is shown, plus the discounted price.
                if (gVar.SysPara.EnabledSingleRowDiscount)
                {
                    if (gVar.gUser.EditSalesPrices != 0 || intOpType == 2 || intOpType == 3) //改价格(明細折扣式)
                    {
                        if (gVar.gblnIsInstalledInternationalSW)
                        {
                            grd.Columns[INDEX_OFF].Visibility = Visibility.Visible;
                        }
                        else
                        {
                            grd.Columns[INDEX_DISCOUNT_RATE].Visibility = Visibility.Visible;
                        }

                        grd.Columns[INDEX_DISC_PRICE].Visibility = Visibility.Visible;
                        chkSynDiscountRate.Visibility = Visibility.Visible;
                    }
                }
                // With separate ship dates, each row has its own date column and the sync checkbox
                // replaces the header ship date. Without them, only the header date exists.
                if (gVar.SysPara.SeparateShipDateSO)
                {
                    grd.Columns[INDEX_SHIP_DATE].Visibility = Visibility.Visible;
                    dateShip.Visibility = Visibility.Collapsed;
                    chkSynShipDate.Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_SHIP_DATE].Visibility = Visibility.Collapsed;
                    dateShip.Visibility = Visibility.Visible;
                    chkSynShipDate.Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledCustomerPONo)
                {
                    txtCustomerPONo.Visibility = Visibility.Visible;
                }
                else
                {
                    txtCustomerPONo.Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledSalesPaymentTerms)
                {
                    cboPaymentTerms.Visibility = Visibility.Visible;
                }
                else
                {
                    cboPaymentTerms.Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledShippingInSales)
                {
                    spShipping.Visibility = Visibility.Visible;
                }
                else
                {
                    // Disabled fees are forced to "0", so UpdateTotal and SaveOrder read zero.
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

                // Preview, print, export and printer settings need the print right or
                // administrator.
                if (gVar.gUser.SoPrint == 1 || gVar.gUser.IsAdmin == 1)//打印报告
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

                SetVisibleSubtotal();
                
                // Tax columns are hidden first and shown again only in taxed-price mode.
                grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_TAX].Visibility= Visibility.Collapsed;
                if (gVar.SysPara.EnabledSalesTax)
                {
                    spTaxAndRate.Visibility = Visibility.Visible;
                    // This comes after the earlier blnCanAddEditSo assignment, so whenever sales
                    // tax is on, CanModifySalesTaxRate alone decides whether the rate box is
                    // enabled.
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
                    // With sales tax off, rate and tax are shown as 0 and UpdateTotal uses zero
                    // tax.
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
             

                // The New button needs the add right and a mode other than 3.
                if (gVar.gUser.SoAdd == 1 || gVar.gUser.IsAdmin == 1)//加销售单
                {
                    if (intOpType != 3)//非查看模式
                    {
                        btnNew.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        btnNew.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    btnNew.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }
        
        /// <summary>
        /// Resets the form to defaults at the start of every load. It sets up custom fields, dates,
        /// limits, payment modes, delivery ways, the grid binding, currency visibility, tax mode
        /// and the default tax rate.
        /// </summary>
        private async Task InitCtrls()
        {
            try
            {
                sysFun.InitCustomFiled(3, txtCustomField1, txtCustomField2, txtCustomField3, txtCustomField4, txtCustomField5);
                dateVoucher.SelectedDate = DateTime.Now;
                GridClass.SetListViewVisible(lsvSearchGoods);
                txtDesc.MaxLength = 1000;
                txtAdjustment.MaxLength = sysFun.GetMaxLengthAmount();
                txtDeposit.MaxLength = sysFun.GetMaxLengthAmount();
                // All three row collections are emptied here, so a reload never mixes old rows or
                // pending deletions with newly loaded ones.
                mcolGoodsChose.Clear();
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

                sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE, -1, 4, 5);
                dateShip.SelectedDate = DateTime.Now;
                dateVoucher.SelectedDate = DateTime.Now;
                cboPaymentMode.Visibility = Visibility.Collapsed;
                await PaymentModeClass.cboLoadPaymentMode(cboPaymentMode, 3,"PAYMENT_MODE",false, false);
                if (gVar.SysPara.EnabledDeliveryWay)
                {
                    await sysFun.LoadDeliveryWay(3, cboDeliveryWay, true, false);
                }
                // The source is set to null first because mcolGoodsChose is the same instance each
                // time. Setting it directly again would not force the grid to rebind.
                grd.ItemsSource = null;
                grd.ItemsSource = mcolGoodsChose;
                if (!gVar.gblnIsInstalledInternationalSW)
                {
                    chkSynDiscountRate.Content = gFun.ReadTextFromLanguage("10943");
                }

                txtPrimary.Text = gVar.PrimaryCurrency.CurrencyCode;
                // Chooses which exchange-rate controls are visible for the mode and currency.
                CurrencyClass.SetVisibleCurrency(mintOpType, 1, imgModifyExRate,spExRateAndEdit,spWholeExRate,cboCustomer, moCSCurreny);

                sysFun.InitcboIsTaxInclusive(cboIsTaxInclusive, 1);
                // The tax mode is read from the combo box only when it is visible and has a value.
                // Otherwise mintIsTaxInclusive keeps its previous value until the header is
                // loaded.
                if (cboIsTaxInclusive.Visibility == Visibility.Visible && cboIsTaxInclusive.SelectedValue != null)
                {
                    mintIsTaxInclusive = int.Parse(cboIsTaxInclusive.SelectedValue.ToString());
                }
                if (gVar.SysPara.EnabledSalesTax)
                {
                    // With sales tax on, a new document starts with the default rate; the per-user
                    // rate written by Save is sysFun.WriteIniByMsgIDAndUser's "TAX_RATE_SALES".
                    txtTaxRate.Text = sysFun.GetDefaultSalesTaxRate();
                }
                else
                {
                    txtTaxRate.Text = "0";
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }
        /// <summary>
        /// Chooses which subtotal lines appear in the footer. In taxed-price mode only one shows:
        /// the taxed subtotal for tax-inclusive documents, the pre-tax subtotal otherwise. Without
        /// taxed prices the subtotal and the header tax rate both show. Grid titles for price,
        /// discounted price and amount then follow the tax mode.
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

                // The literal 8 here is the unit-price column (INDEX_UNIT_PRICE).
                DispalyedPriceClass.ChangeGridTitleForIsTaxInclusive(1, grd, 8, INDEX_DISC_PRICE, INDEX_AMOUNT, mintIsTaxInclusive);
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }
        /// <summary>
        /// Reads one so header row by soid, plus the quotation number and, in multi-currency mode,
        /// the currency row. It fills the header controls and totals from the stored values, then
        /// selects the customer, its address and contact, and shows tel and fax. Combo values are
        /// set as strings taken from the reader.
        /// </summary>
        private async Task LoadOrder(string soid)
        {
            string strCustomerID = null;
            string strAddrID = null;
            string strContactID = null;
            string strSalesID = null;
            string sql;

            try
            {
                // sq is left-joined, so orders not made from a quotation still return a row, with
                // an empty qtn_no.
                sql = "select so.*,so.sqid,sq.voucher_no as qtn_no,so.ex_rate as ex_rate_new";
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    sql += ",currency.*,DATE_FORMAT(updated_date_ex_rate, '%Y-%m-%d %H:%i:%s') as date_new "; //not use updated_datetime_ex_rate because mssql
                }
                sql += " from so  left join sq on sq.sqid=so.sqid ";
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    sql += " left join currency on currency.row_id=so.currency_id ";
                }
                // soid is bound as a parameter, not concatenated into the SQL.
                sql += " where so.soid=@soid";                

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@soid", soid);
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                txtSONo.Text = dr["voucher_no"].ToString();
                                txtQTNNo.Text = dr["qtn_no"].ToString();
                                // A NULL qtn_no becomes an empty string through ToString, which
                                // hides the quotation-number panel.
                                if (dr["qtn_no"].ToString() == null || dr["qtn_no"].ToString().Length <= 0)
                                {
                                    spQTNNo.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    spQTNNo.Visibility = Visibility.Visible;
                                }

                                // May read -1 for old rows; LoadDataAsync checks for this after
                                // the call.
                                mintIsTaxInclusive = int.Parse(dr["is_tax_inclusive"].ToString());
                                strCustomerID = dr["customer_id"].ToString();
                                strSalesID = dr["sales_id"].ToString();
                                strAddrID = dr["customer_address_id"].ToString();
                                strContactID = dr["customer_contact_id"].ToString();                                

                                cboSales.SelectedValue = strSalesID;
                                cboDeliveryWay.SelectedValue = dr["delivery_way_id"].ToString();
                                dateVoucher.SelectedDate = Convert.ToDateTime(dr["voucher_date"]);               
                                dateShip.SelectedDate = Convert.ToDateTime(dr["ship_date"]);
                                txtDesc.Text = dr["description"].ToString();
                                if (gVar.SysPara.EnabledCustomerPONo)
                                {
                                    // The PO number is copied only when it is not NULL, so a NULL
                                    // keeps whatever the box already holds.
                                    if (!(dr["customer_po_no"] is DBNull))
                                    {
                                        txtCustomerPONo.Text = dr["customer_po_no"].ToString();
                                    }
                                }
                                if (gVar.SysPara.EnabledSalesPaymentTerms)
                                {
                                    cboPaymentTerms.SelectedValue = dr["payment_tearms_id"].ToString();
                                }
                                // Stored totals are shown as formatted text. During a first load
                                // UpdateTotal is suppressed, so these values stay on screen.
                                txtTotalQty.Text = gFun.Thousands(decimal.Parse(dr["total_order_qty"].ToString()),gVar.SysPara.QtyDP);
                                txtSubtotal.Text = gFun.Thousands(decimal.Parse(dr["subtotal"].ToString()), gVar.SysPara.AmountDP).ToString();
                                txtTaxRate.Text = gFun.MyRound(decimal.Parse(dr["tax_rate"].ToString()),gVar.SysPara.TaxRateDP).ToString();
                                txtTotalTax.Text = gFun.Thousands(decimal.Parse(dr["tax"].ToString()), gVar.SysPara.AmountDP).ToString();
                                txtTaxedSubtotal.Text = gFun.Thousands(decimal.Parse(dr["taxed_subtotal"].ToString()), gVar.SysPara.AmountDP).ToString();
                                txtShipping.Text = gFun.Thousands(decimal.Parse(dr["shipping"].ToString()), gVar.SysPara.AmountDP).ToString();
                                txtOtherFees.Text = gFun.Thousands(decimal.Parse(dr["other_fees"].ToString()), gVar.SysPara.AmountDP).ToString();
                                txtTotalAmount.Text = gFun.Thousands(decimal.Parse(dr["total_amount"].ToString()), gVar.SysPara.AmountDP).ToString();
                                txtAdjustment.Text = gFun.Thousands(decimal.Parse(dr["adjustment"].ToString()),gVar.SysPara.AmountDP).ToString();
                                txtTotalAmountAfterDiscount.Text = gFun.Thousands(decimal.Parse(dr["total_amount_after_discount"].ToString()), gVar.SysPara.AmountDP).ToString();
                                txtDeposit.Text = gFun.Thousands(decimal.Parse(dr["deposit"].ToString()), gVar.SysPara.AmountDP).ToString();
                                // The deposit's payment account is selected by id.
                                cboPaymentMode.SelectedValue = dr["settlement_account_id"].ToString();

                                //===================Custom Fileds========================= 
                                if (gVar.SysPara.EnabledSoCustomFileds)
                                {
                                    txtCustomField1.Text = dr["custom_field1"].ToString();
                                    txtCustomField2.Text = dr["custom_field2"].ToString();
                                    txtCustomField3.Text = dr["custom_field3"].ToString();
                                    txtCustomField4.Text = dr["custom_field4"].ToString();
                                    txtCustomField5.Text = dr["custom_field5"].ToString();
                                }
                                //=========================================================
                                CurrencyClass.SetCurrencyOfDocByDr(msgId:3, dr, moCSCurreny);
                            }
                        }
                    }
                }
                // The customer is set after the reader and connection are closed. Because the
                // combo box has no focus, SelectionChanged does not reload addresses or reprice
                // rows.
                cboCustomer.SelectedValue = strCustomerID;
                // This is async void and is not awaited. If it needs to reload customers, the
                // lines below run while that reload is still in progress.
                CheckIfNeedReloadCustomers( strCustomerID); 


                // Shows the stored tax mode. During the first load the combo box's
                // SelectionChanged handler returns early.
                cboIsTaxInclusive.SelectedValue = mintIsTaxInclusive;

                // Addresses are loaded with the stored address preselected only when the list is
                // empty. Otherwise the stored id is just selected.
                if (cboCustomerAddr.Items.Count <= 0)
                {
                    await CSClass.cboLoadCustomerAddr(cboCustomerAddr, strCustomerID, strAddrID);
                }
                else
                {
                    cboCustomerAddr.SelectedValue = strAddrID;
                }             
                // Contacts are reloaded for this customer on every call before the stored contact
                // is selected.
                await CSClass.cboLoadCustomerContact(cboCustomerContact, strCustomerID, false);
                cboCustomerContact.SelectedValue = strContactID;                
                await sysFun.ShowTelFax(txtCustomerTel, txtCustomerFax, strCustomerID, strContactID);
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }

        }
        /// <summary>
        /// If setting SelectedValue found no match (the customer is missing from the cached list),
        /// the customer flag is set, the list is force-reloaded and the selection is retried.
        /// </summary>
        private async void CheckIfNeedReloadCustomers(string strCustomerID)
        {
            try
            {
                if (cboCustomer.SelectedValue == null)
                {
                    sysFun.SetFlagOfCustomer(true);
                    await LoadCustomers(false, true);
                    cboCustomer.SelectedValue = strCustomerID;
                }                
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }
        /// <summary>
        /// Fills a new order's header from quotation strQTNID: tax mode, quotation number,
        /// customer, salesperson, terms, delivery way, totals, currency and, when both documents
        /// use custom fields, the matching custom fields. The totals are the quotation's stored
        /// values until something triggers UpdateTotal.
        /// </summary>
        private async Task LoadOrderByQtn(string strQTNID)
        {
            string strCustomerID = null;
            string strAddrID = null;
            string strContactID = null;
            string sql;

            try
            {
                sql = "select sq.*,sq.ex_rate as ex_rate_new ";
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    sql += ",currency.*,DATE_FORMAT(updated_date_ex_rate, '%Y-%m-%d %H:%i:%s') as date_new "; //not use updated_datetime_ex_rate because mssql
                }
                sql += " from sq ";
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    sql += " left join currency on currency.row_id=sq.currency_id ";
                }
                sql += "  where sqid =@sqid";
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@sqid", strQTNID);
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                mintIsTaxInclusive = int.Parse(dr["is_tax_inclusive"].ToString());
                                txtQTNNo.Text = dr["voucher_no"].ToString();
                                strCustomerID = dr["customer_id"].ToString();
                                strAddrID = dr["customer_address_id"].ToString();
                                strContactID = dr["customer_contact_id"].ToString();

                                cboSales.SelectedValue = dr["sales_id"].ToString();
                                cboPaymentTerms.SelectedValue = dr["payment_terms_id"].ToString();
                                cboDeliveryWay.SelectedValue = dr["delivery_way_id"].ToString();
                                txtDesc.Text = dr["description"].ToString();

                                txtTotalQty.Text = gFun.Thousands(decimal.Parse(dr["total_qty"].ToString()), gVar.SysPara.QtyDP);
                                txtSubtotal.Text = gFun.Thousands(decimal.Parse(dr["subtotal"].ToString()), gVar.SysPara.AmountDP).ToString();
                                txtTaxRate.Text = gFun.MyRound(decimal.Parse(dr["tax_rate"].ToString()), gVar.SysPara.TaxRateDP).ToString();
                                txtTotalTax.Text = gFun.Thousands(decimal.Parse(dr["tax"].ToString()), gVar.SysPara.AmountDP).ToString();
                                txtTaxedSubtotal.Text = gFun.Thousands(decimal.Parse(dr["taxed_subtotal"].ToString()), gVar.SysPara.AmountDP).ToString();
                                txtShipping.Text = gFun.Thousands(decimal.Parse(dr["shipping"].ToString()), gVar.SysPara.AmountDP).ToString();
                                txtOtherFees.Text = gFun.Thousands(decimal.Parse(dr["other_fees"].ToString()), gVar.SysPara.AmountDP).ToString();
                                txtTotalAmount.Text = gFun.Thousands(decimal.Parse(dr["total_amount"].ToString()), gVar.SysPara.AmountDP).ToString();
                                txtAdjustment.Text = gFun.Thousands(decimal.Parse(dr["adjustment"].ToString()), gVar.SysPara.AmountDP).ToString();
                                txtTotalAmountAfterDiscount.Text = gFun.Thousands(decimal.Parse(dr["total_amount_after_discount"].ToString()), gVar.SysPara.AmountDP).ToString();

                                // Custom fields are copied only when both quotation and order
                                // custom fields are enabled.
                                if (gVar.SysPara.EnabledQtnCustomFileds && gVar.SysPara.EnabledSoCustomFileds)
                                {
                                    TextBox oTXT;
                                    string strUdfName;
                                    string strUdfValue;

                                    // Each enabled quotation field is matched to an order
                                    // custom-field box by the quotation field's name, not by
                                    // position. Disabled fields are skipped with continue, which
                                    // moves on to the next i.
                                    for (int i = 1; i <= 5; i++)
                                    {
                                        strUdfValue = null;
                                        switch (i)
                                        {
                                            case 1:
                                                if (gVar.SysPara.EnabledQtnCustomFiled1)
                                                {
                                                    strUdfName = gVar.SysPara.QtnCustomFiledName1;
                                                    strUdfValue = dr["custom_field1"].ToString();
                                                }
                                                else
                                                {
                                                    continue;
                                                }
                                                break;
                                            case 2:
                                                if (gVar.SysPara.EnabledQtnCustomFiled2)
                                                {
                                                    strUdfName = gVar.SysPara.QtnCustomFiledName2;
                                                    strUdfValue = dr["custom_field2"].ToString();
                                                }
                                                else
                                                {
                                                    continue;
                                                }
                                                break;
                                            case 3:
                                                if (gVar.SysPara.EnabledQtnCustomFiled3)
                                                {
                                                    strUdfName = gVar.SysPara.QtnCustomFiledName3;
                                                    strUdfValue = dr["custom_field3"].ToString();
                                                }
                                                else
                                                {
                                                    continue;
                                                }
                                                break;
                                            case 4:
                                                if (gVar.SysPara.EnabledQtnCustomFiled4)
                                                {
                                                    strUdfName = gVar.SysPara.QtnCustomFiledName4;
                                                    strUdfValue = dr["custom_field4"].ToString();
                                                }
                                                else
                                                {
                                                    continue;
                                                }
                                                break;
                                            case 5:
                                                if (gVar.SysPara.EnabledQtnCustomFiled5)
                                                {
                                                    strUdfName = gVar.SysPara.QtnCustomFiledName5;
                                                    strUdfValue = dr["custom_field5"].ToString();
                                                }
                                                else
                                                {
                                                    continue;
                                                }
                                                break;
                                            default:
                                                return;
                                        }
                                        // Passes the quotation field name and the five order
                                        // boxes; the returned box receives the quotation value.
                                        oTXT = sysFun.FoundMatchTextBoxCustomFiled(strUdfName, 3, txtCustomField1, txtCustomField2, txtCustomField3, txtCustomField4, txtCustomField5);
                                        if (oTXT != null)
                                        {
                                            // A field with no matching order box is not copied.
                                            oTXT.Text = strUdfValue;
                                        }
                                    }
                                }

                                CurrencyClass.SetCurrencyOfDocByDr(3, dr, moCSCurreny);
                            }
                        }
                    }
                }

                // As in LoadOrder, the unfocused combo box does not run the customer-change logic,
                // and the reload check is not awaited.
                cboCustomer.SelectedValue = strCustomerID;
                CheckIfNeedReloadCustomers(strCustomerID); 
                cboIsTaxInclusive.SelectedValue = mintIsTaxInclusive;
                if (cboCustomerAddr.Items.Count <= 0)
                {
                    await CSClass.cboLoadCustomerAddr(cboCustomerAddr, strCustomerID, strAddrID);
                }
                else
                {
                    cboCustomerAddr.SelectedValue = strAddrID;
                }
                // Unlike LoadOrder, contacts are loaded only when the list is empty.
                if (cboCustomerContact.Items.Count <= 0)
                {
                    await CSClass.cboLoadCustomerContact(cboCustomerContact, strCustomerID, false);
                }
                cboCustomerContact.SelectedValue = strContactID;
                await sysFun.ShowTelFax(txtCustomerTel, txtCustomerFax, strCustomerID, strContactID);
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }

        }
        
        /// <summary>
        /// Inserts or updates the so header inside tran and returns the affected row count. It
        /// returns -1 when address, contact or tax validation fails, and 0 when an exception is
        /// caught; Save proceeds only on a positive result. The header totals are read from the
        /// footer text boxes, so UpdateTotal must have run first.
        /// </summary>
        private async Task<int> SaveOrder(MySqlTransaction tran, string strCustomerID, string strSalesID, string strShipDate,
            string strVoucherDate, string strDesc, decimal decDeposit, string strPaymentModeID, string strVoucherNo, int intDeliveryWayID, int intCurrencyID, string strExRate)
        {
            string strCustomerContactID = "-1";
            int intResult = 0;
            string strSql;
            string strCustomerTel;
            string strCustomerFax;
            string strAddressID = (-1).ToString();
            //===========================
            string strTaxRate = "0";
            string strTotalQty;
            string strTax;
            string strShipping;
            string strOtherFees;
            string strSubtotal;
            string strTaxedSubtotal;
            string strTotalAmount;
            string strAdjustment;
            string strTotalAmountAfterDiscount;
            string strDiscountRateWhole = "100";
            string strDeposit;
            string strCustomerPONo="";
            string strQTNID = "-1";
            string strPaymentTermsID = "-1";
            List<MySqlParameter> lstParams = new List<MySqlParameter>();
            try
            {
                // Address id resolution: the selected id; otherwise typed text resolved through
                // GetCustomerAddrID; otherwise "-1".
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
                strCustomerTel = txtCustomerTel.Text.Trim();
                strCustomerFax = txtCustomerFax.Text.Trim();
                // With a selected contact, the edited tel and fax are written to that contact
                // first. If that fails the header is not saved.
                if (cboCustomerContact.SelectedValue != null)
                {
                    strCustomerContactID = cboCustomerContact.SelectedValue.ToString();
                    if (!await sysFun.UpdateCustomerTelFax(strCustomerID, strCustomerContactID, strCustomerTel, strCustomerFax))
                    {
                        return -1;
                    }
                }
                else
                {
                    // Tel or fax without any contact name is refused, because they can only be
                    // stored against a contact.
                    if (cboCustomerContact.Text.Trim().Length <= 0)
                    {
                        if (strCustomerTel.Length > 0 || strCustomerFax.Length > 0)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("10886")); //若保存電話或傳真，請到客戶資料填寫此客戶的聯繫人姓名
                            return -1;
                        }
                    }
                    // A typed contact name, or tel or fax, is resolved to an id through
                    // GetCustomerContactID. An empty result falls back to "-1".
                    if (cboCustomerContact.Text.Trim().Length > 0 || strCustomerTel.Length > 0 || strCustomerFax.Length > 0)
                    {
                        strCustomerContactID = await sysFun.GetCustomerContactID(cboCustomerContact, strCustomerTel, strCustomerID, strCustomerFax);
                        if (strCustomerContactID == null || strCustomerContactID.Length <= 0)
                        {
                            strCustomerContactID = "-1";
                        }
                    }
                }
                // The footer boxes hold gFun.Thousands output, so each value is passed through
                // gFun.StandardSQLNumber before binding.
                strTotalQty = gFun.StandardSQLNumber(txtTotalQty.Text);
                strSubtotal = txtSubtotal.Text;
                strTaxRate = txtTaxRate.Text.Trim();

                if (gVar.SysPara.EnabledSalesTax)
                {
                    // In taxed-price mode the header rate is taken from the first row and the
                    // taxed subtotal from the footer. Otherwise the rate comes from the header
                    // box, must not be empty, and the taxed subtotal is recomputed: subtotal 200
                    // at rate 5 gives 210.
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
                            MessageBox.Show(gFun.ReadTextFromLanguage("30250"));  //请输入有效的税率
                            return -1;
                        }
                        strTaxedSubtotal = (gFun.MyRound(decimal.Parse(strSubtotal) * (1 + decimal.Parse(strTaxRate) / 100), gVar.SysPara.AmountDP)).ToString();
                    }
                    
                }
                else 
                {
                    // With sales tax off, an empty rate is stored as "0" and the taxed subtotal
                    // equals the subtotal.
                    if (strTaxRate.Length <= 0)
                    {
                        strTaxRate = "0";
                    }
                    strTaxedSubtotal = strSubtotal;
                }
                strSubtotal = gFun.StandardSQLNumber(txtSubtotal.Text);
                strTaxRate = gFun.StandardSQLNumber(strTaxRate);
                strTaxedSubtotal = gFun.StandardSQLNumber(strTaxedSubtotal);
                strTax = gFun.StandardSQLNumber(txtTotalTax.Text);
                if (strTax.Length <= 0)
                {
                    strTax = "0";
                }
                strShipping = gFun.StandardSQLNumber(txtShipping.Text);
                strOtherFees = gFun.StandardSQLNumber(txtOtherFees.Text);
                strTotalAmount = gFun.StandardSQLNumber(txtTotalAmount.Text);
                strAdjustment = "0";
                // The adjustment is stored only when the feature is on and the text is a number; a
                // lone "-" is stored as 0.
                if (gVar.SysPara.EnabledAdjustment && txtAdjustment.Text.Trim().Length > 0 && gFun.IsDecimal(txtAdjustment.Text.Trim()))
                {
                    strAdjustment = gFun.StandardSQLNumber(txtAdjustment.Text.Trim());
                }
                strTotalAmountAfterDiscount = gFun.StandardSQLNumber(txtTotalAmountAfterDiscount.Text);
                // The whole-order discount rate is always stored as 100.
                strDiscountRateWhole = "100";
                strDeposit = gFun.StandardSQLNumber(decDeposit.ToString());
                if (gVar.SysPara.EnabledCustomerPONo)
                {
                    strCustomerPONo = txtCustomerPONo.Text.Trim();
                }

                // Payment terms typed but not selected are resolved to an id inside the same
                // transaction.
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

                // One parameter list serves both statements. Parameters a statement does not
                // reference are ignored.
                lstParams.Add(new MySqlParameter("@voucher_date", strVoucherDate));
                lstParams.Add(new MySqlParameter("@ship_date", strShipDate));
                lstParams.Add(new MySqlParameter("@description", strDesc));
                lstParams.Add(new MySqlParameter("@customer_po_no", strCustomerPONo));
                lstParams.Add(new MySqlParameter("@is_tax_inclusive", mintIsTaxInclusive));
                lstParams.Add(new MySqlParameter("@customer_id", strCustomerID));
                lstParams.Add(new MySqlParameter("@customer_address_id", strAddressID));
                lstParams.Add(new MySqlParameter("@customer_contact_id", strCustomerContactID));
                lstParams.Add(new MySqlParameter("@sales_id", strSalesID));
                lstParams.Add(new MySqlParameter("@deposit", strDeposit));
                lstParams.Add(new MySqlParameter("@settlement_account_id", strPaymentModeID));
                lstParams.Add(new MySqlParameter("@subtotal", strSubtotal));
                lstParams.Add(new MySqlParameter("@tax_rate", strTaxRate));
                lstParams.Add(new MySqlParameter("@tax", strTax));
                lstParams.Add(new MySqlParameter("@taxed_subtotal", strTaxedSubtotal));
                lstParams.Add(new MySqlParameter("@shipping", strShipping));
                lstParams.Add(new MySqlParameter("@other_fees", strOtherFees));
                lstParams.Add(new MySqlParameter("@total_order_qty", strTotalQty));
                lstParams.Add(new MySqlParameter("@total_amount", strTotalAmount));
                lstParams.Add(new MySqlParameter("@total_amount_after_discount", strTotalAmountAfterDiscount));
                lstParams.Add(new MySqlParameter("@discount_rate_for_whole", strDiscountRateWhole));
                lstParams.Add(new MySqlParameter("@payment_tearms_id", strPaymentTermsID));
                lstParams.Add(new MySqlParameter("@delivery_way_id", intDeliveryWayID));
                lstParams.Add(new MySqlParameter("@currency_id", intCurrencyID));
                lstParams.Add(new MySqlParameter("@ex_rate", strExRate));
                lstParams.Add(new MySqlParameter("@adjustment", strAdjustment));
                // Custom-field parameters and columns are added only when order custom fields are
                // enabled, and the insert and update below add the matching columns under the same
                // condition.
                if (gVar.SysPara.EnabledSoCustomFileds)
                {
                    lstParams.Add(new MySqlParameter("@custom_field1", txtCustomField1.Text));
                    lstParams.Add(new MySqlParameter("@custom_field2", txtCustomField2.Text));
                    lstParams.Add(new MySqlParameter("@custom_field3", txtCustomField3.Text));
                    lstParams.Add(new MySqlParameter("@custom_field4", txtCustomField4.Text));
                    lstParams.Add(new MySqlParameter("@custom_field5", txtCustomField5.Text));
                }

                // Both add modes insert. The quotation link is mstrQtnId, or "-1" for a plain new
                // order.
                if (mintOpType == 1 || mintOpType ==7) //Add
                {
                    if (mstrQtnId == null || mstrQtnId.Length <= 0)
                    {
                        strQTNID = "-1";
                    }
                    else 
                    {
                        strQTNID = mstrQtnId;
                    }
                    lstParams.Add(new MySqlParameter("@voucher_no", strVoucherNo));
                    lstParams.Add(new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                    lstParams.Add(new MySqlParameter("@created_by", gVar.gUser.UserID));
                    lstParams.Add(new MySqlParameter("@sqid", strQTNID));
                    // The insert lists owner, creator, voucher number and quotation link, which
                    // the update never changes.
                    strSql = "insert into so(owner_id,is_tax_inclusive,customer_id,customer_address_id,customer_contact_id," +
                      "sales_id,voucher_no,voucher_date,description,deposit,settlement_account_id," +
                      "subtotal,tax_rate,tax,taxed_subtotal,shipping,other_fees,total_order_qty,total_amount,total_amount_after_discount,discount_rate_for_whole,created_by,customer_po_no,payment_tearms_id,sqid,delivery_way_id,currency_id,ex_rate,adjustment,ship_date";
                    if (gVar.SysPara.EnabledSoCustomFileds)
                    {
                        strSql += ",custom_field1,custom_field2,custom_field3,custom_field4,custom_field5";
                    }
                    // MySQL accepts VALUE as a synonym for VALUES.
                    strSql += ") value(@owner_id," +
                        "@is_tax_inclusive," +
                        "@customer_id," +
                        "@customer_address_id," +
                        "@customer_contact_id," +
                        "@sales_id," +
                        "@voucher_no," +
                        "@voucher_date," +
                        "@description," +
                        "@deposit," +
                        "@settlement_account_id," +
                        "@subtotal," +
                        "@tax_rate," +
                        "@tax," +
                        "@taxed_subtotal," +
                        "@shipping," +
                        "@other_fees," +
                        "@total_order_qty," +
                        "@total_amount," +
                        "@total_amount_after_discount," +
                        "@discount_rate_for_whole," +
                        "@created_by," +
                        "@customer_po_no," +
                        "@payment_tearms_id," +
                        "@sqid," +
                        "@delivery_way_id," +
                        "@currency_id," +
                        "@ex_rate," +
                        "@adjustment," +
                        "@ship_date";
                    if (gVar.SysPara.EnabledSoCustomFileds)
                    {
                        strSql += ",@custom_field1,@custom_field2,@custom_field3,@custom_field4,@custom_field5";
                    }
                    strSql += ")";
                }
                else //Modify
                {
                    // The update stamps the modifier and time and leaves voucher_no, owner, sqid
                    // and created_by as they are.
                    lstParams.Add(new MySqlParameter("@modified_datetime", gFun.GetNowDateTime()));
                    lstParams.Add(new MySqlParameter("@modified_by", gVar.gUser.UserID));
                    strSql = "update so set  customer_id=@customer_id" + 
                        ",is_tax_inclusive=@is_tax_inclusive" +
                        ",sales_id=@sales_id" +
                        ",voucher_date =@voucher_date" + 
                        ",ship_date =@ship_date" +
                        ",customer_address_id=@customer_address_id" + 
                        ",customer_contact_id=@customer_contact_id" + 
                        ",customer_po_no=@customer_po_no" +
                        ",payment_tearms_id=@payment_tearms_id" +
                        ",deposit=@deposit" +
                        ",settlement_account_id =@settlement_account_id" + 
                        ",description =@description" + 
                        ",total_order_qty=@total_order_qty" + 
                        ",subtotal=@subtotal" +
                        ",tax_rate=@tax_rate" + 
                        ",tax=@tax" + 
                        ",shipping=@shipping" + 
                        ",taxed_subtotal=@taxed_subtotal" +
                        ",other_fees=@other_fees" + 
                        ",total_amount=@total_amount" + 
                        ",total_amount_after_discount=@total_amount_after_discount" +
                        ",discount_rate_for_whole=@discount_rate_for_whole" +
                        ",modified_by =@modified_by" +
                        ",modified_datetime=@modified_datetime" +
                        ",delivery_way_id=@delivery_way_id" +
                        ",currency_id=@currency_id" +
                        ",ex_rate=@ex_rate" +
                        ",adjustment=@adjustment";
                    if (gVar.SysPara.EnabledSoCustomFileds)
                    {
                        strSql += ",custom_field1=@custom_field1" +
                            ",custom_field2=@custom_field2" +
                            ",custom_field3=@custom_field3" +
                            ",custom_field4=@custom_field4" +
                            ",custom_field5=@custom_field5";
                    }
                    strSql += " where soid = @soid";
                    lstParams.Add(new MySqlParameter("@soid", mstrSoId));
                }
                // Runs inside tran, so a later failure in Save rolls this write back.
                intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, null, lstParams.ToArray());
                
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }

            return intResult;
        }
        /// <summary>
        /// Writes the detail rows of order soid inside tran. In modify mode it first deletes the
        /// stored rows queued in mcolGoodsRemove. Each goods row is then validated and either
        /// appended to a multi-row INSERT (new rows) or to a batch of UPDATE statements by
        /// DetailID. Parameter names carry the row index, so rows in one batch do not collide. It
        /// returns false on any validation or execution failure.
        /// </summary>
        private async Task<bool> SaveOrderDetail(MySqlTransaction tran, string strCustomerID,
            string soid, string strVoucherNo, int intCurrencyID, string strExRate)
        {
            bool success = false;
            bool blnAddNew = false;
            int intCountInsert = 0;
            int intCountUpdate = 0;
            string strHeadInsert;
            string strSqlInsert = "";
            string strSqlUpdate = "";
            List<MySqlParameter> lstInsertParams = new List<MySqlParameter>();
            List<MySqlParameter> lstUpdateParams = new List<MySqlParameter>();

            string strTaxRateToSave = "";
            string strQty;
            string strUnitPrice;
            string strDiscRate;
            string strDiscPrice;
            string strAmount;
            string strTax;
            string strTaxedPrice;
            string strTaxedDiscPrice;
            string strTaxedAmount;
            string strShipDate;
            string strShipDateForDoc;
            string strRemarkParam;
            
            try
            {
                if (mintOpType == 2) //Modify
                {
                    string strRowIDList = "";
                    List<MySqlParameter> lstDeleteParams = new List<MySqlParameter>();
                    //刪除的goods
                    for (int intI = 0; intI < mcolGoodsRemove.Count; intI++)
                    {
                        // Rows with no DetailID were never stored, so there is nothing to delete.
                        if (mcolGoodsRemove[intI].DetailID != null) //已保存到DB
                        {
                            if (strRowIDList.Length > 0)
                            {
                                strRowIDList += ",";
                            }
                            // Produces names such as @row_id0 and @row_id3, which are joined into
                            // the IN list.
                            string strRowIDParam = "@row_id" + intI.ToString();
                            strRowIDList += strRowIDParam;
                            lstDeleteParams.Add(new MySqlParameter(strRowIDParam, mcolGoodsRemove[intI].DetailID));
                        }
                    }//for(int intI=0;intI< mcolGoodsRemove.Count;intI++)
                    if (strRowIDList.Length > 0)
                    {
                        if (await MySqlUtil.ExecuteNonQueryAsync("delete from so_detail where row_id in (" + strRowIDList + ")", tran, null, lstDeleteParams.ToArray()) < 0)
                        {
                            return false;
                        }
                    }
                }//if (mintOpType == 2) //Modify

                // The header ship date, used for every row when per-row dates are off.
                strShipDateForDoc = gFun.FormatDate(dateShip.SelectedDate.Value);

                strHeadInsert = "insert into so_detail(" +
                        "soid,owner_id,goods_id,unit_id,warehouse_id,order_qty,unit_price,discount_rate,price_after_discount,amount,remark,ship_date," +
                        "tax_rate,tax,taxed_price,taxed_disc_price,taxed_amount,currency_id,ex_rate,sort_id)values ";
                for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null) //不是最后空白行
                    {
                        // Every row is inserted in the add modes. In modify mode only rows flagged
                        // IsNewAdded are inserted; the rest are updated by DetailID.
                        if (mintOpType == 1 || mintOpType ==7)  //Add
                        {
                            blnAddNew = true;
                        }
                        else if (mintOpType == 2) //Modify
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

                        // In taxed-price mode the row's own taxed values are stored and must all
                        // be numbers. Otherwise the base values must be numbers and the taxed
                        // values are derived from the header rate.
                        if (gVar.SysPara.EnabledSalesTaxedPrice) 
                        {
                            if (!(gFun.IsDecimal(mcolGoodsChose[intI].TaxedPrice) && gFun.IsDecimal(mcolGoodsChose[intI].TaxedDiscPrice) && gFun.IsDecimal(mcolGoodsChose[intI].TaxedAmount)))
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("11629")+ "\n"+ gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[intI].RowNo);
                                return false;
                            }
                            strTaxRateToSave = mcolGoodsChose[intI].TaxRate;
                            strTax = mcolGoodsChose[intI].Tax;
                            strTaxedPrice = mcolGoodsChose[intI].TaxedPrice;
                            strTaxedDiscPrice = mcolGoodsChose[intI].TaxedDiscPrice;
                            strTaxedAmount = mcolGoodsChose[intI].TaxedAmount;
                        }
                        else
                        {
                            if (!(gFun.IsDecimal(mcolGoodsChose[intI].UnitPrice) && gFun.IsDecimal(mcolGoodsChose[intI].DiscPrice) && gFun.IsDecimal(mcolGoodsChose[intI].Amount)))
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("11629") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[intI].RowNo);
                                return false;
                            }
                            if (gVar.SysPara.EnabledSalesTax)
                            {
                                strTaxRateToSave = txtTaxRate.Text.Trim();
                                if (strTaxRateToSave.Length <= 0)
                                {
                                    strTaxRateToSave = "0";
                                }
                                // Example at rate 13: unit price 100 gives 113, amount 250 gives
                                // taxed amount 282.5 and tax 32.5. Prices round to PriceDP,
                                // amounts to AmountDP.
                                strTaxedPrice = gFun.MyRound((decimal.Parse(mcolGoodsChose[intI].UnitPrice) * (1 + decimal.Parse(strTaxRateToSave.ToString()) / 100)), gVar.SysPara.PriceDP).ToString();
                                strTaxedDiscPrice = gFun.MyRound((decimal.Parse(mcolGoodsChose[intI].DiscPrice) * (1 + decimal.Parse(strTaxRateToSave.ToString()) / 100)), gVar.SysPara.PriceDP).ToString();
                                strTaxedAmount = gFun.MyRound((decimal.Parse(mcolGoodsChose[intI].Amount) * (1 + decimal.Parse(strTaxRateToSave.ToString()) / 100)), gVar.SysPara.AmountDP).ToString();
                                strTax = gFun.MyRound((decimal.Parse(mcolGoodsChose[intI].Amount) * decimal.Parse(strTaxRateToSave.ToString()) / 100), gVar.SysPara.AmountDP).ToString();
                            }
                            else 
                            {
                                // Without sales tax, the taxed values equal the base values and
                                // tax is 0.
                                strTaxRateToSave = "0";
                                strTax = "0";
                                strTaxedPrice = mcolGoodsChose[intI].UnitPrice;
                                strTaxedDiscPrice = mcolGoodsChose[intI].DiscPrice;
                                strTaxedAmount = mcolGoodsChose[intI].Amount;
                            }
                        }

                        strQty = gFun.StandardSQLNumber(mcolGoodsChose[intI].QTY);   
                       
                        //===============================================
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
                        strUnitPrice = gFun.StandardSQLNumber(mcolGoodsChose[intI].UnitPrice);
                        strDiscRate = gFun.StandardSQLNumber(mcolGoodsChose[intI].DiscountRate);
                        strDiscPrice = gFun.StandardSQLNumber(mcolGoodsChose[intI].DiscPrice);
                        strAmount = gFun.StandardSQLNumber(mcolGoodsChose[intI].Amount);


                        // Per-row ship dates are used only when SeparateShipDateSO is on.
                        if (gVar.SysPara.SeparateShipDateSO)
                        {
                            strShipDate = gFun.FormatDate(mcolGoodsChose[intI].ShipDate);
                        }
                        else
                        {
                            strShipDate = strShipDateForDoc;
                        }

                        strTaxRateToSave = gFun.StandardSQLNumber(strTaxRateToSave);
                        strTax = gFun.StandardSQLNumber(strTax);
                        strTaxedPrice = gFun.StandardSQLNumber(strTaxedPrice);
                        strTaxedDiscPrice = gFun.StandardSQLNumber(strTaxedDiscPrice);
                        strTaxedAmount = gFun.StandardSQLNumber(strTaxedAmount);
                        strRemarkParam = "@remark" + intI.ToString();
                        string strRowNo = intI.ToString();
                        // Parameters shared by the insert and update forms of this row. The
                        // currency id comes from moCSCurreny and sort_id from the row number.
                        MySqlParameter[] arrRowParams = new MySqlParameter[] {
                            new MySqlParameter("@unit_id" + strRowNo, mcolGoodsChose[intI].UnitID),
                            new MySqlParameter("@order_qty" + strRowNo, strQty),
                            new MySqlParameter("@unit_price" + strRowNo, strUnitPrice),
                            new MySqlParameter("@discount_rate" + strRowNo, strDiscRate),
                            new MySqlParameter("@price_after_discount" + strRowNo, strDiscPrice),
                            new MySqlParameter("@amount" + strRowNo, strAmount),
                            new MySqlParameter("@ship_date" + strRowNo, strShipDate),
                            new MySqlParameter("@tax_rate" + strRowNo, strTaxRateToSave),
                            new MySqlParameter("@tax" + strRowNo, strTax),
                            new MySqlParameter("@taxed_price" + strRowNo, strTaxedPrice),
                            new MySqlParameter("@taxed_disc_price" + strRowNo, strTaxedDiscPrice),
                            new MySqlParameter("@taxed_amount" + strRowNo, strTaxedAmount),
                            new MySqlParameter("@currency_id" + strRowNo, moCSCurreny.CurrencyID),
                            new MySqlParameter("@ex_rate" + strRowNo, strExRate),
                            new MySqlParameter("@sort_id" + strRowNo, mcolGoodsChose[intI].RowNo)
                        };
                        
                        if (blnAddNew)
                        {
                            intCountInsert += 1;                            
                            if (strSqlInsert.Length <= 0)
                            {
                                strSqlInsert = strHeadInsert;
                            }
                            else 
                            {
                                strSqlInsert += ",";
                            }
                            // The warehouse column is written as the literal -1.
                            strSqlInsert += 
                                   "(@soid" + strRowNo +
                                   ",@owner_id" + strRowNo +
                                   ",@goods_id" + strRowNo +
                                   ",@unit_id" + strRowNo +
                                   ",-1" + 
                                   ",@order_qty" + strRowNo +
                                   ",@unit_price" + strRowNo +
                                   ",@discount_rate" + strRowNo +
                                   ",@price_after_discount" + strRowNo +
                                   ",@amount" + strRowNo +
                                   "," + strRemarkParam +
                                   ",@ship_date" + strRowNo +
                                   ",@tax_rate" + strRowNo +
                                   ",@tax" + strRowNo +
                                   ",@taxed_price" + strRowNo +
                                   ",@taxed_disc_price" + strRowNo +
                                   ",@taxed_amount" + strRowNo +
                                   ",@currency_id" + strRowNo +
                                   ",@ex_rate" + strRowNo +
                                   ",@sort_id" + strRowNo + 
                                   ")";
                            // Remark gets its own @remarkN parameter, added separately from the
                            // shared array.
                            lstInsertParams.Add(new MySqlParameter(strRemarkParam, mcolGoodsChose[intI].Remark));
                            lstInsertParams.Add(new MySqlParameter("@soid" + strRowNo, soid));
                            lstInsertParams.Add(new MySqlParameter("@owner_id" + strRowNo, gVar.gstrOwnerID));
                            lstInsertParams.Add(new MySqlParameter("@goods_id" + strRowNo, mcolGoodsChose[intI].GoodsID));
                            lstInsertParams.AddRange(arrRowParams);

                            // Every 500 rows the insert is sent and must report exactly that many
                            // affected rows. The text is then cleared, so the next row starts a
                            // new statement with strHeadInsert.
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
                        else //update
                        {
                            intCountUpdate += 1;
                            if (strSqlUpdate.Length > 0)
                            {
                                // Updates are joined with ';' and sent as one multi-statement
                                // command.
                                strSqlUpdate = strSqlUpdate + ";";
                            }
                            strSqlUpdate += "update so_detail set  unit_id=@unit_id" + strRowNo +
                                                 ",order_qty=@order_qty" + strRowNo +
                                                 ",unit_price=@unit_price" + strRowNo +
                                                 ",discount_rate=@discount_rate" + strRowNo +
                                                 ",price_after_discount=@price_after_discount" + strRowNo +
                                                 ",amount=@amount" + strRowNo +
                                                 ",remark=" + strRemarkParam +
                                                 ",ship_date=@ship_date" + strRowNo +
                                                 ",tax_rate=@tax_rate" + strRowNo +
                                                 ",tax=@tax" + strRowNo +
                                                 ",taxed_price=@taxed_price" + strRowNo +
                                                 ",taxed_disc_price=@taxed_disc_price" + strRowNo +
                                                 ",taxed_amount=@taxed_amount" + strRowNo +
                                                 ",currency_id=@currency_id" + strRowNo +
                                                 ",ex_rate=@ex_rate" + strRowNo +
                                                 ",sort_id=@sort_id" + strRowNo +                                                 
                                                 " where row_id =@row_id" + strRowNo;
                            lstUpdateParams.Add(new MySqlParameter(strRemarkParam, mcolGoodsChose[intI].Remark));
                            lstUpdateParams.Add(new MySqlParameter("@row_id" + strRowNo, mcolGoodsChose[intI].DetailID));
                            lstUpdateParams.AddRange(arrRowParams);
                            // Every 500 rows the update batch is sent; only a negative result
                            // counts as failure.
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
                // Sends any remaining rows. Here only a negative result is treated as failure.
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
                // The pending SQL text is logged to help trace which batch failed.
                Logger.Log("error", ex);
                if (strSqlInsert.Length > 0)
                {
                    Logger.Log(strSqlInsert, ex);
                }
                if (strSqlUpdate.Length > 0)
                {
                    Logger.Log(strSqlUpdate, ex);
                }
                MessageBox.Show(ex.Message);
            }
            return success;
        }
       
        /// <summary>
        /// Typing in a row's goods-name box searches goods into the popup list. This requires the
        /// box to have focus and the customer and rate to be valid. The box's Tag holds the row's
        /// serial number, which is turned into a row index.
        /// </summary>
        private void txtGoodsName_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (mbIsFirstTimeLoading)
                {
                    return;
                }
                if (!mblnFoucusGoodsName)
                {
                    return;
                }
                if(!IsValidCSAndExRate())
                {
                    return;
                }
                mtxtCurGoodsName = ((TextBox)sender);
                string strTag = ((TextBox)sender).Tag.ToString();
                int intI = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, strTag);
                GridClass.SearchTextBox_TextChanged(((TextBox)sender), grd, intI, popSearchGoods,
                    lsvSearchGoods, spResult, txtCurPage, txtTotalPage, txtTotalRecords,false);               
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// Wheel scrolling of the page is passed on only when neither the search popup nor any
        /// combo box drop-down is open, so those lists keep the wheel.
        /// </summary>
        private void scrMain_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (popSearchGoods.IsOpen == false && IsDropDownOpen() == false)
            {
                sysFun.ScrollViewerPreviewMouseWheel(sender, e);
            }
        }
        /// <summary>
        /// True when any of the header combo boxes has its drop-down open.
        /// </summary>
        private bool IsDropDownOpen()
        {
            bool success = false;
            try
            {
                if (cboCustomer.IsDropDownOpen == true)
                {
                    return true;
                }
                if (cboSales.IsDropDownOpen == true)
                {
                    return true;
                }
                if (cboDeliveryWay.IsDropDownOpen == true)
                {
                    return true;
                }
                if (cboCustomerAddr.IsDropDownOpen == true)
                {
                    return true;
                }
                if (cboCustomerContact.IsDropDownOpen == true)
                {
                    return true;
                }
                if (cboPaymentTerms.IsDropDownOpen == true)
                {
                    return true;
                }
                if (cboPaymentMode.IsDropDownOpen == true)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return success;
        }

        /// <summary>
        /// Keys typed in a goods-name box (for example navigation into the popup list) are handled
        /// by GridClass, but only once the customer and rate are valid.
        /// </summary>
        private void txtGoodsName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(!IsValidCSAndExRate())
            {
                return;
            }           
            int intI = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, ((TextBox)sender).Tag.ToString());
            GridClass.HandletxtGoodsNamePreviewDown(sender, e, grd,intI, popSearchGoods,
                    lsvSearchGoods, spResult, txtCurPage, txtTotalPage, txtTotalRecords,false);
        }
        /// <summary>
        /// State of the goods-name popup: whether a name box has focus, which box it is, the goods
        /// id highlighted in the list, and the serial of the row that box belongs to (-1 when its
        /// Tag is null).
        /// </summary>
        private bool mblnFoucusGoodsName = false;
        private TextBox mtxtCurGoodsName;
        private string mstrGoodsIDOnListView;
        private int mintSNPopup = -1;
        private void txtGoodsName_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFoucusGoodsName = true;
            mtxtCurGoodsName = ((TextBox)sender);
            if (((TextBox)sender).Tag != null)
            {
                mintSNPopup = int.Parse(((TextBox)sender).Tag.ToString());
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
        /// <summary>
        /// Confirms the goods highlighted in the popup for the row that opened it. Picking the
        /// goods the row already holds just closes the popup. Otherwise the goods go through
        /// AddToCart with the row's serial. If a blank row was filled, a new blank row is appended
        /// and the filled row's quantity box gets focus. If an existing row was replaced, the name
        /// box is refocused. When AddToCart fails the popup stays open.
        /// </summary>
        private async Task HandleConfirmGoodsPopup()
        {
            bool blnReplaceOldData = false;
            try
            {
                if (mstrGoodsIDOnListView != null)
                {
                    string strTag = mtxtCurGoodsName.Tag.ToString();
                    int intI = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, strTag);
                    blnReplaceOldData = mcolGoodsChose[intI].GoodsID != null;
                    // Ids are compared as integers, so "07" and "7" count as the same goods.
                    if (blnReplaceOldData && int.Parse(mstrGoodsIDOnListView) == int.Parse(mcolGoodsChose[intI].GoodsID))
                    {
                        popSearchGoods.IsOpen = false;
                        // The name is restored when the box is empty or still shows the goods
                        // name; other typed text is left as it is.
                        if (mtxtCurGoodsName.Text.Trim().Length <= 0 || mcolGoodsChose[intI].GoodsName.Equals(mtxtCurGoodsName.Text.Trim()))
                        {
                            mtxtCurGoodsName.Text = mcolGoodsChose[intI].GoodsName;
                        }
                        mtxtCurGoodsName.Focus();
                        return;
                    }
                    if (await AddToCart(mstrGoodsIDOnListView, 1, false, 1, true, mintSNPopup))
                    {
                        if (!blnReplaceOldData && mcolGoodsChose[mcolGoodsChose.Count - 1].GoodsID != null) //已经加了新产品
                        {
                            // The row whose SN equals the current mintSN is looked up before the
                            // blank row is appended, and that row's quantity box receives focus.
                            intI = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, mintSN.ToString());
                            sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, 1, txtTotalRows, 1);
                            sysFun.FocusTextBoxOnGrid(grd, intI, "txtQty");
                        }
                        else
                        {
                            mtxtCurGoodsName.Focus();
                        }

                        //===============================================
                        sysFun.UpdateAllRowNo(mcolGoodsChose);
                        lsvSearchGoods.ItemsSource = null;
                        popSearchGoods.IsOpen = false;
                        return;
                    }
                    else
                    {
                        // After a failed add the popup reopens, scrolled to its first item.
                        popSearchGoods.IsOpen = true;
                        GridClass.ListViewScrollIntoRow(lsvSearchGoods, 0, true);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Passes keys from the popup list to GridClass along with the popup and the current name
        /// box.
        /// </summary>
        private void lsv_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            GridClass.ListViewPreviewKeyDown(lsvSearchGoods, popSearchGoods, mtxtCurGoodsName, e);
        }
        /// <summary>
        /// A double-click confirms the highlighted goods.
        /// </summary>
        private async void lsv_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            await HandleConfirmGoodsPopup();
        }
        /// <summary>
        /// Enter confirms the highlighted goods, the same as a double-click.
        /// </summary>
        private async void lsv_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                await HandleConfirmGoodsPopup();
            }
        }
        /// <summary>
        /// Remembers the goods id of the highlighted list item for HandleConfirmGoodsPopup.
        /// </summary>
        private void lsv_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            mstrGoodsIDOnListView = GridClass.lsv_SelectionChanged(sender);
        }

        /// <summary>
        /// Pages the popup list back, searching with the current name box text.
        /// </summary>
        private void imgPrevPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GridClass.ListViewPaging(2, sender, lsvSearchGoods, txtCurPage, txtTotalPage, txtTotalRecords, mtxtCurGoodsName.Text);

        }

        /// <summary>
        /// Pages the popup list forward with the same search text.
        /// </summary>
        private void imgNextPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GridClass.ListViewPaging(3, sender, lsvSearchGoods, txtCurPage, txtTotalPage, txtTotalRecords, mtxtCurGoodsName.Text);
        }

        /// <summary>
        /// Grid key handling is skipped while the popup is open, so keys meant for the popup do not
        /// also move within the grid.
        /// </summary>
        private void grd_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (popSearchGoods.IsOpen == false)
                {
                    GridClass.HandleGridPreviewKeyDown(sender, e);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Closes the search popup.
        /// </summary>
        private void btnHidePopup_Click(object sender, RoutedEventArgs e)
        {
            popSearchGoods.IsOpen = false;
        }

        /// <summary>
        /// Shows the goods picture, passing the popup list state and the current search text.
        /// </summary>
        private void imgPic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GridClass.ShowPic(((Image)sender), popSearchGoods, lsvSearchGoods, mtxtCurGoodsName.Text, txtCurPage, txtTotalPage, txtTotalRecords);
        }
        /// <summary>
        /// Earliest ship date among rows that hold goods. DateTime.MaxValue marks "none found",
        /// which becomes the current time. Save uses this as the header ship date when rows have
        /// their own dates.
        /// </summary>
        private DateTime GetMinShipDate()
        {
            int i;
            System.DateTime result = System.DateTime.MaxValue;
            try
            {
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null)
                    {
                        if (mcolGoodsChose[i].ShipDate < result)
                        {
                            result = mcolGoodsChose[i].ShipDate;
                        }
                    }
                }

                if (result == System.DateTime.MaxValue)
                {
                    result = System.DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return result;
        }
        /// <summary>
        /// Validates the form and writes the order in one transaction. blnShowMsgAfterSave shows
        /// the success message; blnSetCursorToBeNull resets the cursor (HandlePrint passes false);
        /// the last two flags pick the follow-up for add mode. It returns true only after a commit.
        /// On success it sets the global refresh flags and either clears the form, switches to
        /// modify mode, or refreshes the rows and baseline hash.
        /// </summary>
        private async Task<bool> Save(object sender, RoutedEventArgs e, bool blnShowMsgAfterSave, bool blnSetCursorToBeNull = true, bool blnIsClickedSaveAndNewButton = false,
            bool blnIsClickedSaveButton = false)
        {
            bool success = false;
            string strCustomerID;
            string strPayeeID;
            string strSalesID;
            string strShipDate;
            string strVoucherDate;
            string strDesc;
            string strPaymentModeID;
            
            int intDeliveryWayID = -1;
            System.Decimal decDeposit;
            System.Decimal decTotalAmount;
            System.Decimal decTotalAmountAfterDiscount;
            string strVoucherNo = "";
            string strDeliveryWayIDStr = "-1";
            int intCurrencyID;
            string strExRate;
            try
            {
                if (cboCustomer.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30034")); //请填写客户
                    return success;
                }
                strCustomerID = cboCustomer.SelectedValue.ToString();
                if (cboSales.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30223"));
                    return success;
                }
                strSalesID = cboSales.SelectedValue.ToString();
                // The salesperson is also passed as the payee of the deposit payment.
                strPayeeID = strSalesID;
                // With one header ship date it must be set. With per-row dates the earliest row
                // date is used.
                if (!gVar.SysPara.SeparateShipDateSO)
                {
                    if (!dateShip.SelectedDate.HasValue)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30221")); //请输入交货日期
                        return success;
                    }
                    strShipDate = gFun.FormatDate(dateShip.SelectedDate.Value);
                }
                else
                {
                    strShipDate = gFun.FormatDate(GetMinShipDate());
                }
                // Blank rows are dropped before the goods check, so the grid can be left with no
                // placeholder row.
                sysFun.RemoveEmptyRows(mcolGoodsChose);
                if (mcolGoodsChose.Count <= 0 || (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30218")); //请输入货品
                    return success;
                }
                // Totals are recomputed with full row re-derivation, because SaveOrder reads them
                // from the footer text boxes.
                UpdateTotal(true);
                strPaymentModeID = (-1).ToString();
                // A payment mode is required only when the box is visible, which
                // UpdateDispositRate does for a nonzero deposit. Otherwise "-1" is stored.
                if (cboPaymentMode.Visibility == Visibility.Visible)
                {
                    if (cboPaymentMode.SelectedValue == null)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30024"));//请选择付款方式
                        return success;
                    }
                    strPaymentModeID = cboPaymentMode.SelectedValue.ToString();
                }
                strVoucherDate = gFun.FormatDate(dateVoucher.SelectedDate.Value);
                strDesc = txtDesc.Text.Trim();
                if (txtDeposit.Text.Trim().Length <= 0)
                {
                    decDeposit = 0;
                }
                else
                {
                    decDeposit = decimal.Parse(txtDeposit.Text.Trim());
                }               
                // A typed delivery way that was not selected is resolved to an id; an empty result
                // becomes -1.
                if (cboDeliveryWay.SelectedValue != null)
                {
                    intDeliveryWayID = int.Parse(cboDeliveryWay.SelectedValue.ToString());
                }
                else
                {
                    strDeliveryWayIDStr = await sysFun.GetDeliveryWayIDFromCbo(cboDeliveryWay, cboDeliveryWay.Text.Trim());
                    if (strDeliveryWayIDStr == null || strDeliveryWayIDStr.Length <= 0)
                    {
                        intDeliveryWayID = -1;
                    }
                    else
                    {
                        intDeliveryWayID = int.Parse(strDeliveryWayIDStr);
                    }
                }
                // The formatted footer totals are parsed back to check the amount limit and the
                // limit prices.
                decTotalAmount = decimal.Parse(txtTotalAmount.Text);
                decTotalAmountAfterDiscount = decimal.Parse(txtTotalAmountAfterDiscount.Text.Trim());
                if (sysFun.IsOverMaxAmount(decTotalAmountAfterDiscount, true))
                {
                    return false;
                }
                if (sysFun.IsLessThanLimitPrice(mcolGoodsChose, decTotalAmountAfterDiscount, true, false))
                {
                    return false;
                }
                // Multi-currency orders need a nonzero rate. Single-currency orders store the
                // primary currency with rate "1".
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
                // Both save buttons are disabled while awaiting, so a second click cannot start
                // another save. finally re-enables them.
                Mouse.OverrideCursor = Cursors.Wait;
                btnSaveAndNew.IsEnabled = false;
                btnSave.IsEnabled = false;

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    // Every write below receives tran, so header, rows, payment and status commit
                    // or roll back together.
                    using (MySqlTransaction tran = conn.BeginTransaction())
                    {
                        try
                        {
                            bool blnContinue = true;
                            if (mintOpType == 1 || mintOpType == 7) //Add
                            {
                                // A new voucher number is issued inside the transaction. In modify
                                // mode the shown number is kept.
                                strVoucherNo = await sysFun.GetNewDocNo(tran, gVar.gstrOwnerID, gVar.gUser.UserID, dateVoucher.SelectedDate.Value, 2, false);
                                if (strVoucherNo == null || strVoucherNo.Length <= 0)
                                {
                                    blnContinue = false;
                                }
                            }
                            else
                            {
                                strVoucherNo = txtSONo.Text;
                            }
                            //======Main
                            if (blnContinue && await SaveOrder(tran, strCustomerID, strSalesID, strShipDate, strVoucherDate, strDesc,
                                decDeposit, strPaymentModeID, strVoucherNo, intDeliveryWayID,intCurrencyID,strExRate) > 0) 
                            {
                                string soid;
                                if (mintOpType == 1 || mintOpType == 7) //Add
                                {
                                    // The new soid is read through the same transaction; an empty
                                    // value stops the save.
                                    soid = await MySqlUtil.GetLastInsertIdAsync(tran);
                                    if (soid.Length <= 0)
                                    {
                                        MessageBox.Show(gFun.ReadTextFromLanguage("30228"));
                                        blnContinue = false;
                                    }
                                }
                                else 
                                {
                                    soid = mstrSoId;
                                }

                                //===========Detail
                                if (blnContinue && await SaveOrderDetail(tran, strCustomerID, soid, strVoucherNo,intCurrencyID,strExRate))
                                {
                                    //DepPayment
                                    if (await sysFun.SaveSalesPayment(msgId:3, mintOpType, tran , soid, strCustomerID,
                                        dateVoucher.SelectedDate.Value, strVoucherDate, strVoucherNo, decDeposit, strPaymentModeID,
                                        strPayeeID, 23, soid, soid, intCurrencyID, strExRate, decDeposit, decimal.Zero, false) >= 0)
                                    {
                                        // Mode 7 marks the quotation. Mode 2 recomputes the
                                        // order's shipping status from its stored rows.
                                        if (mintOpType == 7)
                                        {
                                            if (await UpdateQtnStatus(tran, mstrQtnId) < 0)
                                            {
                                                blnContinue = false;
                                            }
                                        }
                                        else if (mintOpType == 2) //Modify
                                        {
                                            if (!await UpdateSOStatus(tran, mstrSoId))
                                            {
                                                blnContinue = false;
                                            }
                                        }

                                        if (blnContinue)
                                        {
                                            // Remembers the tax rate per user for later documents.
                                            // In taxed-price mode that is the first row's rate;
                                            // the goods check above guarantees a row exists.
                                            if (gVar.SysPara.EnabledSalesTax) 
                                            {
                                                string v_strTaxRage;
                                                if (gVar.SysPara.EnabledSalesTaxedPrice)
                                                {
                                                    v_strTaxRage = mcolGoodsChose[0].TaxRate; 
                                                }
                                                else 
                                                {
                                                    v_strTaxRage = txtTaxRate.Text.Trim();
                                                }                                            
                                                sysFun.WriteIniByMsgIDAndUser(8, "TAX_RATE_SALES", v_strTaxRage);
                                            }
                                       
                                            success = true;
                                        }
                                    }
                                }
                            }
                            // Anything short of full success rolls back every write made in this
                            // transaction.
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
            { success = false; MessageBox.Show(ex.Message); }
            finally 
            {
                // HandlePrint passes false, so the wait cursor stays on through the print that
                // follows.
                if (blnSetCursorToBeNull)
                {
                    Mouse.OverrideCursor = null;
                }
                btnSaveAndNew.IsEnabled = true;
                btnSave.IsEnabled = true;
                if (success)
                {
                    // Raises the refresh flags so other screens reload due, statement, list and
                    // follow-up data.
                    gVar.NeedRefreshData_CustomerDue = true;
                    gVar.NeedRefreshStatement_CustomerStatement = true;
                    gVar.NeedRefreshSOList = true; 
                    gVar.NeedRefreshReceivePaymentQuery = true;
                    gVar.NeedRefreshPaymentSB = true;
                    gVar.NeedRefreshRunningAccount = true;
                    gVar.NeedRefreshSOFollowUp = true;
                    // Remembers the chosen address per customer when the address list has more
                    // than two entries; HandlecboCustomerSelectionChange reads it back.
                    if (cboCustomerAddr.SelectedValue != null && cboCustomerAddr.Items.Count > 2 && cboCustomer.SelectedValue != null)
                    {
                        sysFun.WriteIniByIDAndUser("CUSTOMER_ADDR", cboCustomer.SelectedValue.ToString(), cboCustomerAddr.SelectedValue.ToString());
                    }
                    // After an add, Save and New clears the form for another order. Save reloads
                    // the form in modify mode, using the highest soid this user created.
                    if (mintOpType == 1) //Add
                    {
                        if (blnIsClickedSaveAndNewButton)
                        {
                            ClearData();
                            cboCustomer.Focus();
                        }
                        else if (blnIsClickedSaveButton)
                        {
                            mstrSoId = await GetLatestOrderIDAfterAddNew();
                            await ChangeFromAddToEdit();
                        }
                    }
                    else if (mintOpType == 2) //Modify
                    {
                        // After a modify save, rows inserted in this save have no DetailID yet.
                        // Reloading them from the database fetches their ids, so the next save
                        // updates rather than inserts them again. The baseline hash is then
                        // refreshed.
                        mcolGoodsRemove.Clear();
                        if (SalesClass.ExistNullRowIDOfDocDetail(mcolGoodsChose))
                        {
                            await sysFun.LoadDocDetailsFromDB(3, mintOpType, mstrSoId, moCSCurreny, mcolGoodsChose, mcolGoodsRemove, false, false);
                            mcolGoodsOriginal = sysFun.CopymcolGoodsChose(mcolGoodsChose);
                            mintSN = mcolGoodsChose.Count;
                        }
                        mstrNewFlagSave = GetFlagForNeedSave();
                        mstrOldFlagSave = mstrNewFlagSave;
                    }
                    if (blnShowMsgAfterSave) 
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30014")); //操作成功
                    }                    
                    // A quotation-based order saved with the Save button also switches to modify
                    // mode; a missing id shows the save-failed message.
                    if (mintOpType == 7)
                    {
                        if (blnIsClickedSaveButton)
                        {
                            mstrSoId = await GetLatestOrderIDAfterAddNew();
                            if (mstrSoId == null)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("30228")); //Save Failed
                            }
                            else
                            {
                                await ChangeFromAddToEdit();
                            }
                        }
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// In mode 7, sets the quotation's status_id to 1 inside tran, then raises the
        /// quotation-list refresh flag. In any other mode it returns 1 without touching the
        /// database. A caught exception returns -1.
        /// </summary>
        private async Task<int> UpdateQtnStatus(MySqlTransaction tran, string strQTNID)
        {
            int intResult = -1;
            try
            {
                if (mintOpType == 7) //Add from Quotation
                {
                    intResult = await MySqlUtil.ExecuteNonQueryAsync("update sq set status_id=1 where owner_id=@owner_id and sqid =@sqid", tran, null,
                        new MySqlParameter[] { new MySqlParameter("@owner_id", gVar.gstrOwnerID), new MySqlParameter("@sqid", strQTNID) });
                    if (intResult >= 0)
                    {
                        gVar.NeedRefreshQtnList = true;
                    }                    
                }
                else 
                {                    
                    intResult = 1;
                }
               
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
            return intResult;
        }

        /// <summary>
        /// Recomputes the order status from its stored rows inside tran, which includes rows just
        /// written. A row counts as delivered when shipped ≥ ordered and shipped &gt; 0. No
        /// delivered rows gives 0, all rows gives 3, anything else gives 1. Example: ordered 10/5/2
        /// with shipped 10/0/3 gives 2 of 3 delivered, status 1, total shipped 13.
        /// </summary>
        private async Task<bool> UpdateSOStatus(MySqlTransaction tran, string soid)
        {
            int intCount = 0;
            int intCountOfTakenDelivery = 0;
            decimal decTotalOrderQty = 0;
            decimal decTotalTakeOrder = 0;
            bool success = false;
            
            try
            {                
                string strSql = "select row_id,order_qty,shipped_qty from so_detail where owner_id=@owner_id and soid=@soid";
                using (MySqlCommand cmd = new MySqlCommand(strSql, tran.Connection, tran))
                {
                    cmd.CommandTimeout = 100;
                    cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                    cmd.Parameters.AddWithValue("@soid", soid);
                    using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                    {
                        decimal decOrderQty;
                        decimal decShippedQty;

                        while (await dr.ReadAsync())
                        {
                            intCount += 1;
                            // Quantities are rounded to QtyDP before they are compared.
                            decOrderQty = gFun.MyRound(decimal.Parse(dr["order_qty"].ToString()), gVar.SysPara.QtyDP);
                            decShippedQty = gFun.MyRound(decimal.Parse(dr["shipped_qty"].ToString()), gVar.SysPara.QtyDP);
                            decTotalOrderQty = decTotalOrderQty + decOrderQty;
                            decTotalTakeOrder = decTotalTakeOrder + decShippedQty;
                            if (decShippedQty >= decOrderQty)
                            {
                                if (decShippedQty > 0)
                                {
                                    intCountOfTakenDelivery += 1;
                                }
                            }
                        }
                    }
                }

                int intStatus;
                if (intCountOfTakenDelivery <= 0)
                {
                    intStatus = 0; //未交
                }
                else if (intCountOfTakenDelivery >= intCount)
                {
                    intStatus = 3;
                }
                else
                {
                    intStatus = 1;
                }
                strSql = "update so set  status_id=@status_id,total_shiped_qty=@total_shiped_qty" +
                    " where soid=@soid and owner_id=@owner_id";
                if (await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, null,
                    new MySqlParameter[] { new MySqlParameter("@status_id", intStatus), new MySqlParameter("@total_shiped_qty", gFun.StandardSQLNumber(decTotalTakeOrder.ToString())),
                        new MySqlParameter("@soid", soid), new MySqlParameter("@owner_id", gVar.gstrOwnerID) }) < 0)
                {
                    return false;
                }                
                success = true;
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
            return success;
        }

        /// <summary>
        /// Removes separators and selects the text, so typing replaces the raw quantity.
        /// </summary>
        private void txtQty_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusQty = true;
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
            GridClass.SelectAllText(sender, e);
        }

        /// <summary>
        /// Marks the price box as being edited, then strips separators and selects its text.
        /// </summary>
        private void txtDisplayedPrice_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusUnitPrice = true;
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
            GridClass.SelectAllText(sender, e);
        }

        /// <summary>
        /// Discount rates are shown without group separators, so only focus tracking and text
        /// selection are needed.
        /// </summary>
        private void txtDiscountRate_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusDiscRate = true;           
            GridClass.SelectAllText(sender, e);
        }

        /// <summary>
        /// Re-derives all row amounts once editing of the rate ends.
        /// </summary>
        private void txtDiscountRate_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusDiscRate = false;
            UpdateTotal(true);
        }

        /// <summary>
        /// Marks the discounted-price box as being edited, then strips separators and selects its
        /// text.
        /// </summary>
        private void txtDisplayedDiscPrice_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusDiscPrice = true;
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
            GridClass.SelectAllText(sender, e);
        }

        /// <summary>
        /// Clears the flag before reformatting, so the reformat's TextChanged returns early.
        /// </summary>
        private void txtDisplayedDiscPrice_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusDiscPrice = false;
            gFun.ShowNumberGroupSeparatorOnTextBox(sender,gVar.SysPara.PriceDP);
            UpdateTotal(true);
        }

        /// <summary>
        /// Marks the amount box as being edited, then strips separators and selects its text.
        /// </summary>
        private void txtDisplayedAmount_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusAmount = true;
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
            GridClass.SelectAllText(sender, e);
        }

        /// <summary>
        /// Clears the flag first, then reformats to AmountDP and re-derives the rows.
        /// </summary>
        private void txtDisplayedAmount_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusAmount = false;
            gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.AmountDP);
            UpdateTotal(true);
        }
        /// <summary>
        /// Returns the highest soid for this owner created by the current user. It runs without a
        /// transaction, after Save has committed.
        /// </summary>
        private async Task<string> GetLatestOrderIDAfterAddNew()
        {
            string soid = null;
            try
            {
                soid = await MySqlUtil.GetSingleValueAsync("select max(soid) as max_id from so  where owner_id=@owner_id and created_by=@created_by", null, null,
                    new MySqlParameter[] { new MySqlParameter("@owner_id", gVar.gstrOwnerID), new MySqlParameter("@created_by", gVar.gUser.UserID) });
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
            return soid;
        }
        /// <summary>
        /// Builds a fingerprint of everything a save would write: customer, rate, address, contact,
        /// header fields, dates, footer totals, deposit, tax mode and each goods row's values. The
        /// concatenated string is hashed with EncryptClass.GetMd5. Values are joined without
        /// separators and in a fixed order, so the order must stay the same between calls. It
        /// returns null if an exception is caught.
        /// </summary>
        private string GetFlagForNeedSave()
        {
            string strFlag = null;
            string strFlagOrigin = "";
            try
            {
                if (cboCustomer.SelectedValue != null)
                {
                    strFlagOrigin = cboCustomer.SelectedValue.ToString();
                }
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    if (moCSCurreny != null)
                    {
                        strFlagOrigin += moCSCurreny.ExRate.ToString();
                    }
                }
                else
                {
                    // In single-currency mode a constant stands in for the rate, so the string
                    // layout matches the multi-currency case.
                    strFlagOrigin += "1";
                }
                strFlagOrigin += cboCustomerAddr.Text.ToString();
                strFlagOrigin += cboCustomerContact.Text.ToString();
                strFlagOrigin += txtCustomerTel.Text.Trim().ToString();
                if (gVar.SysPara.EnabledCustomerPONo)
                {
                    strFlagOrigin += txtCustomerPONo.Text.ToString().Trim();
                }                
                if (gVar.SysPara.EnabledSalesPaymentTerms)
                {
                    strFlagOrigin += cboPaymentTerms.Text.ToString().Trim();
                }
                if (gVar.SysPara.EnabledDeliveryWay)
                {
                    strFlagOrigin += cboDeliveryWay.Text.ToString().Trim();
                }
                if (cboSales.SelectedValue != null)
                {
                    strFlagOrigin += cboSales.SelectedValue.ToString();
                }
                if (!gVar.SysPara.SeparateShipDateSO)
                {
                    if (dateShip.SelectedDate.HasValue)
                    {
                        strFlagOrigin += gFun.FormatDate(dateShip.SelectedDate.Value);
                    }
                }
                if (dateVoucher.SelectedDate.HasValue)
                {
                    strFlagOrigin += gFun.FormatDate(dateVoucher.SelectedDate.Value);
                }
                strFlagOrigin += txtTotalQty.Text.ToString().Trim();
                strFlagOrigin += txtSubtotal.Text.ToString().Trim();
                // The header rate is part of the fingerprint only when taxed prices are not in
                // use; otherwise per-row tax fields are added below.
                if (!sysFun.CanUseTaxedPrice())
                {
                    strFlagOrigin += txtTaxRate.Text.Trim();
                }                
                strFlagOrigin += txtTotalTax.Text.Trim();
                strFlagOrigin += txtTaxedSubtotal.Text.ToString().Trim();
                strFlagOrigin += txtShipping.Text.ToString().Trim();
                strFlagOrigin += txtOtherFees.Text.ToString().Trim();
                if (gVar.SysPara.EnabledAdjustment)
                {
                    strFlagOrigin += txtAdjustment.Text.ToString().Trim();
                }
                strFlagOrigin += txtTotalAmountAfterDiscount.Text.ToString().Trim();
                strFlagOrigin += txtDeposit.Text.ToString().Trim();
                if (cboPaymentMode.Visibility == Visibility.Visible)
                {
                    if (cboPaymentMode.SelectedValue != null)
                    {
                        strFlagOrigin += cboPaymentMode.SelectedValue.ToString();
                    }
                }
                strFlagOrigin += txtDesc.Text.ToString().Trim();
                strFlagOrigin += mintIsTaxInclusive.ToString();
                for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        if (mcolGoodsChose[intI].OrderQTY != null)
                        {
                            strFlagOrigin += mcolGoodsChose[intI].OrderQTY;
                        }
                        if (mcolGoodsChose[intI].QTY != null)
                        {
                            strFlagOrigin = strFlagOrigin + mcolGoodsChose[intI].QTY;
                        }
                        if (mcolGoodsChose[intI].UnitPrice != null)
                        {
                            strFlagOrigin = strFlagOrigin + mcolGoodsChose[intI].UnitPrice;
                        }
                        if (mcolGoodsChose[intI].DiscPrice != null)
                        {
                            strFlagOrigin = strFlagOrigin + mcolGoodsChose[intI].DiscPrice;
                        }
                        if (mcolGoodsChose[intI].Amount != null) 
                        {
                            strFlagOrigin = strFlagOrigin + mcolGoodsChose[intI].Amount;
                        }                        
                        if (mcolGoodsChose[intI].Remark != null)
                        {
                            strFlagOrigin = strFlagOrigin + mcolGoodsChose[intI].Remark;
                        }
                        if (gVar.SysPara.SeparateShipDateSO)
                        {
                            strFlagOrigin += mcolGoodsChose[intI].ShipDate.ToString(); 
                        }
                        if (gVar.SysPara.EnabledSalesTaxedPrice)
                        {
                            if (mcolGoodsChose[intI].Tax != null)
                            {
                                strFlagOrigin += mcolGoodsChose[intI].Tax;
                            }
                            if (mcolGoodsChose[intI].TaxRate != null)
                            {
                                strFlagOrigin += mcolGoodsChose[intI].TaxRate;
                            }
                            if (mcolGoodsChose[intI].TaxedPrice != null)
                            {
                                strFlagOrigin += mcolGoodsChose[intI].TaxedPrice;
                            }
                            if (mcolGoodsChose[intI].TaxedDiscPrice != null)
                            {
                                strFlagOrigin += mcolGoodsChose[intI].TaxedDiscPrice;
                            }
                            if (mcolGoodsChose[intI].TaxedAmount != null)
                            {
                                strFlagOrigin += mcolGoodsChose[intI].TaxedAmount;
                            }
                        }
                    }//if (mcolGoodsChose[intI].GoodsID != null)
                }//for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                strFlag = EncryptClass.GetMd5(strFlagOrigin, 32);
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
            return strFlag;
        }
        /// <summary>
        /// True when the current fingerprint differs from the baseline. It also stores the new
        /// fingerprint in mstrNewFlagSave.
        /// </summary>
        private bool NeedSave()
        {
            bool success = false;
            try
            {
                mstrNewFlagSave = GetFlagForNeedSave();
                if (mstrNewFlagSave.Equals(mstrOldFlagSave))
                {
                    success = false;
                }
                else
                {
                    success = true;
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
            return success;
        }
        /// <summary>
        /// Turns the tab into an edit tab. It retitles the open tab, then re-runs InitAsync in mode
        /// 2 with mstrSoId, which reloads header, rows and permissions from the database.
        /// </summary>
        private async Task ChangeFromAddToEdit()
        {
            try
            {
                MainWindow oMainWin;
                TabItem oTabItem;
                oMainWin = (MainWindow)Window.GetWindow(this);                
                string strsomgr10466 = gFun.ReadTextFromLanguage("10471");
                oTabItem = oMainWin.TabIsOpened(3);
                oTabItem.Header = strsomgr10466;                
                await InitAsync(intOpType: 2, mstrSoId);

            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }
        /// <summary>
        /// Runs print (1), preview (2) or export (3). Printing first checks the configured printer.
        /// In the add modes the order is saved silently and its id fetched. Preview and export then
        /// switch to modify mode, while print clears the form afterwards. In modify mode unsaved
        /// edits trigger a prompt; declining prints the original rows. Buttons and cursor are
        /// restored in finally.
        /// </summary>
        private async Task HandlePrint(object sender, RoutedEventArgs e, int intPrintType)
        {
            bool blnNeedSetupPrinter = false;
            bool blnIsAddAndPrint = false;
            bool blnUseOldDataWhenPrint = false;
            string strDocNo = null;
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                btnPrint.IsEnabled = false;
                btnPreview.IsEnabled = false;
                if (intPrintType == 1) //Print
                {
                    //Printer Test
                    string strPrinterIDForPrint;
                    // The active printer for this document type is read from the local ini file;
                    // an empty value or a printer that no longer exists aborts and opens printer
                    // settings.
                    strPrinterIDForPrint = gVar.giniLocal.ReadString("active_printer", MsgId.SalesOrder.ToString(), "");
                    if (strPrinterIDForPrint.Length <= 0)
                    {
                        blnNeedSetupPrinter = true;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30030"));//Printer Haven't Set
                        return;
                    }
                    else if (!PrinterClass.ExistedPrinterName(strPrinterIDForPrint))
                    {
                        blnNeedSetupPrinter = true;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30031"));//Printer Not Exist
                        return;
                    }
                }//if (intPrintType == 1) //Print
                // Blank rows are dropped so they are not printed.
                sysFun.RemoveEmptyRows(mcolGoodsChose);
                //===========================
                switch (mintOpType)
                {
                    case 1: //Add 
                    case 7: //Add From Quotation    
                        // Without the add right, printing a new order does nothing.
                        if ((gVar.gUser.SoAdd == 1 || gVar.gUser.IsAdmin == 1))
                        {
                            if (!await Save(sender, e, false, false, false,false))
                            {
                                return;
                            }
                            mstrSoId = await GetLatestOrderIDAfterAddNew();
                            if (mstrSoId == null)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("30228"));//销售订单保存失败
                                return;
                            }
                            else
                            {
                                if (intPrintType != 1)
                                {
                                    await ChangeFromAddToEdit();
                                }
                                else 
                                {
                                    blnIsAddAndPrint = true;
                                }
                            }
                        }
                        else 
                        {
                            return;
                        }
                        break;
                    case 2: //Modify                            
                        if (gVar.gUser.SoEdit == 1 || gVar.gUser.IsAdmin == 1)
                        {
                            // Pending edits are offered for saving. Answering No prints the
                            // snapshot taken at load time.
                            if (NeedSave())
                            {
                                if (MessageBox.Show(gFun.ReadTextFromLanguage("30215"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {
                                    if (!await Save(sender, e, false, false, false,false))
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
                        strDocNo = txtSONo.Text;
                        break;
                    default:
                        strDocNo = txtSONo.Text;
                        break;
                }
                if (blnUseOldDataWhenPrint)
                {
                    await ExcelHelper.PrintDoc(3, mcolGoodsOriginal, mstrSoId, intPrintType, moCSCurreny, strDocNo, "[qty]");
                }
                else
                {
                    await ExcelHelper.PrintDoc(3, mcolGoodsChose, mstrSoId, intPrintType, moCSCurreny, strDocNo, "[qty]");
                }
                
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
            finally 
            {
                btnPrint.IsEnabled = true;
                btnPreview.IsEnabled = true;                
                Mouse.OverrideCursor = null;
                if (blnNeedSetupPrinter)
                {
                    // Raising Click on the settings button opens the printer setup dialog after a
                    // missing-printer failure.
                    btnPrint.Dispatcher.Invoke(new Action(() => {
                        btnPrinterSettings.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    }));
                }
                else if (blnIsAddAndPrint)
                {
                    // After add-and-print the form is cleared for a new order and stays in add
                    // mode.
                    ClearData();
                }
            }
        }
        private async void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            await HandlePrint(sender, e, 2);
        }

        private async void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            await HandlePrint(sender, e, 1);
        }
        /// <summary>
        /// Opens printer setup for this document type as a modal dialog.
        /// </summary>
        private void btnPrinterSettings_Click(object sender, RoutedEventArgs e)
        {
            Settings.PrinterSetupWindow oWindow = new Settings.PrinterSetupWindow();
            oWindow.Owner = Window.GetWindow(this) as MainWindow;
            oWindow.ReceiverData(3);
            oWindow.ShowDialog();
        }

        /// <summary>
        /// Opens the order query tab.
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 4, -1);
        }

        /// <summary>
        /// Enter in the keyword box adds goods by code. If GS1 parsing is on and succeeds, its GTIN
        /// is used as the code. A code that resolves to goods is added with no duplicate prompt,
        /// then the page scrolls to the end and the box is cleared. An unresolved code opens the
        /// selection dialog with the same keywords.
        /// </summary>
        private async void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            GS1Class oGS1 = null;
            string strKeywords;
            try
            {
                //如果是回车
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
                    string strBarcode = strKeywords;
                    if (Util.gVar.SysPara.enabledGs1DatabarExpandedComposite)
                    {
                        oGS1 = sysFun.ParseGS1(strBarcode);
                        if (oGS1 != null)
                        {
                            strBarcode = oGS1.GTIN;
                        }
                    }                    
                    string strGoodsID = await sysFun.GetGoodsIDFromCode(strBarcode);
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
            { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// The deposit accepts AmountDP decimals.
        /// </summary>
        private void txtDeposit_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.AmountDP);
        }

        /// <summary>
        /// Remembers the chosen salesperson per user; this handler has no first-load guard, so
        /// selections made while loading are stored too.
        /// </summary>
        private void cboSales_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedValue != null)
            {
                sysFun.WriteIniByMsgIDAndUser(8, "SALESMAN", ((ComboBox)sender).SelectedValue.ToString());
            }
        }       

        private void dateShip_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        /// <summary>
        /// Copies the picked date onto every other goods row when the sync box is checked. It acts
        /// only when the date picker carries a non-empty Tag, and skips the row whose SN equals
        /// that Tag.
        /// </summary>
        private void dateVoucher_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (!((DatePicker)sender).SelectedDate.HasValue)
                {
                    return;
                }
                if (((DatePicker)sender).Tag == null)
                {
                    return;
                }
                string strTag = ((DatePicker)sender).Tag.ToString();
                if (strTag == null || strTag.Length <= 0)
                {
                    return;
                }
                int intI;
                DateTime d = ((DatePicker)sender).SelectedDate.Value;
                if ((bool)chkSynShipDate.IsChecked)
                {
                    for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                    {
                        if (mcolGoodsChose[intI].GoodsID != null && !mcolGoodsChose[intI].SN.Equals(strTag))
                        {
                            mcolGoodsChose[intI].ShipDate = d;
                        }
                    }
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// ItemsSource is set to null before Items.Clear, because WPF refuses to clear Items while
        /// an ItemsSource is bound.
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
            { MessageBox.Show(ex.Message); }
        }
        /// <summary>
        /// Searches customers as the user types. Enter searches when nothing is selected or the
        /// text no longer matches; other keys search only when the text is emptied. The customer
        /// list is loaded on first need, and the key event is kept for a later replay.
        /// </summary>
        private async void cboCustomer_KeyUp(object sender, KeyEventArgs e)
        {
            bool blnLoadCSNow=false;
            try
            {
                mLastKeyEventSearch = e;
                if (e.Key == Key.Return)
                {
                    if ((((ComboBox)sender).SelectedValue == null) || (!sysFun.cboCSTextMatch(sender,mcolCustomers)))
                    {
                        blnLoadCSNow = true;
                    }
                }
                else
                {
                    if (((ComboBox)sender).Text.Trim().Length <= 0)
                    {
                        blnLoadCSNow = true;
                    }
                    else
                    {
                        blnLoadCSNow = false;
                    }
                }
                if (blnLoadCSNow)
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
            { MessageBox.Show(ex.Message); }
        }
        /// <summary>
        /// Refreshes the global customer collection when needed, then copies it into mcolCustomers
        /// and the combo box and clears the order screen's customer-refresh flag. It returns true
        /// unless an exception is caught, whether or not a refresh took place.
        /// </summary>
        private async Task<bool> LoadCustomers(bool blnShowWaitCursors, bool blnReloadData = false)
        {
            bool success = false;
            try
            {
                if (blnShowWaitCursors)
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                }
                if (await sysFun.LoadCSToCollectionFromDB(true, blnReloadData))
                {
                    sysFun.CopyCSFromGlobal(cboCustomer, ref mcolCustomers, true,false,false,true);
                    gVar.NeedRefreshCustomer_SO = false;
                }
                success = true;
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
            finally
            {
                if (blnShowWaitCursors)
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                }
            }
            return success;
        }
        /// <summary>
        /// Loads customers lazily on click when any list is empty or a refresh is pending. It
        /// rebinds the combo box when nothing is bound, or when it is empty and has no text.
        /// </summary>
        private async void cboCustomer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (gVar.gcolCustomers.Count == 0 || mcolCustomers.Count == 0 || gVar.NeedRefreshCustomer_SO || gVar.NeedReloadCustomerComboBox)
                {
                    await LoadCustomers(true, gVar.NeedReloadCustomerComboBox);
                }
                if (cboCustomer.ItemsSource == null || (cboCustomer.Items.Count == 0 && cboCustomer.Text.Trim().Length <= 0))
                {
                    cboCustomer.ItemsSource = mcolCustomers;
                }
                // Replays the last non-Enter key search so the drop-down shows the filtered list.
                if (cboCustomer.SelectedValue == null && mLastKeyEventSearch != null && mLastKeyEventSearch.Key != Key.Return)
                {
                    sysFun.SearchCustomerSupplierOnComboBox(sender, mLastKeyEventSearch, mcolCustomers);
                    mLastKeyEventSearch = null;
                }                
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// True when the user has the add or edit right, or is an administrator, and the mode is
        /// not 3.
        /// </summary>
        private bool CanAddEdit(int intOpType)
        {
            if ((gVar.gUser.SoAdd == 1 || gVar.gUser.SoEdit == 1 || gVar.gUser.IsAdmin == 1) &&//已经检查过有SA 或SE权限
                intOpType != 3) //非查看模式
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Handles a customer picked by the user. If the customer differs from the remembered one,
        /// rows with goods exist and editing is allowed, the user may choose to reprice them. It
        /// then loads the customer's addresses (preselecting the remembered one), contacts and
        /// default currency, reprices when chosen, remembers the new customer, and adds a blank row
        /// when the grid is empty.
        /// </summary>
        private async void HandlecboCustomerSelectionChange(string strCustomerID)
        {
            bool blnNeedUpdatePriceWhenChangeCS=false;
            try
            {
                if (mstrOldCustomerID != null && !mstrOldCustomerID.Equals(cboCustomer.SelectedValue) &&
                    mcolGoodsChose.Count > 0 && CanAddEdit(mintOpType))
                {
                    // A lone blank row needs no repricing, so the prompt is skipped.
                    if (mcolGoodsChose.Count != 1 || mcolGoodsChose[mcolGoodsChose.Count - 1].GoodsID != null)
                    {
                        if (MessageBox.Show(gFun.ReadTextFromLanguage("11459"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            blnNeedUpdatePriceWhenChangeCS = true;
                        }
                    }
                }
                if (cboCustomer.SelectedValue == null)
                {
                    moCSCurreny.CurrencyID = -1;
                    moCSCurreny.CurrencyCode = "";
                    moCSCurreny.CurrencySymbol = "";
                    return;
                }

                Mouse.OverrideCursor = Cursors.Wait;
                ShowCSOtherInfo(true);
                ClearAddrAndContact();
                string strCustAdd = sysFun.ReadIniByIDAndUser("CUSTOMER_ADDR",strCustomerID,"");
                await CSClass.cboLoadCustomerAddr(cboCustomerAddr, strCustomerID, strCustAdd);
                await CSClass.cboLoadCustomerContact(cboCustomerContact, strCustomerID, true);
                await HandleCurrency(strCustomerID, true);
                if (blnNeedUpdatePriceWhenChangeCS)
                {
                    // Re-reads every row's price for the new customer and currency, then
                    // recomputes totals.
                    await SalesClass.ReadAllPricesFromDB(mcolGoodsChose, moCS, moCSCurreny, mintIsTaxInclusive);
                    UpdateTotal();
                }

                SetOldCustomerID();
                if (mcolGoodsChose.Count == 0)
                {
                    sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, 1, txtTotalRows, intTotoalToAdd: 1);
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
        /// <summary>
        /// Sets the document currency. In multi-currency mode it may take the customer's currency
        /// from the combo item; an id of -1 loads it from the customer record, and a missing
        /// currency stops with a message. The primary currency always shows rate 1. Single-currency
        /// mode copies the primary currency with rate 1. It then updates currency labels, symbols
        /// and each row's symbol.
        /// </summary>
        private async Task HandleCurrency(string strCSID, bool blnLoadDefaultCSCurrency)
        {
            try
            {
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    // false keeps the currency already read from the document, so loading a stored
                    // order does not replace its currency with the customer default.
                    if (blnLoadDefaultCSCurrency)
                    {
                        CurrencyClass.GetCSCurrencyFromComboBox(intDocCategory: 1, cboCustomer, ref moCSCurreny);
                    }
                    if (moCSCurreny.CurrencyID == -1)
                    {
                        var oLoadedCurrency = await CurrencyClass.LoadCurrencyOfCustomer(strCSID);
                        if (oLoadedCurrency == null)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11685")); //客户资料的货币属系统中已被删除,请重新选择客户.若有疑问请联系销售人员!
                            return;
                        }
                        moCSCurreny = oLoadedCurrency;
                    }
                    if (moCSCurreny.CurrencyID == gVar.PrimaryCurrency.CurrencyID)
                    {
                        txtExRate.Text = "1";
                    }
                    else
                    {
                        if (moCSCurreny.ExRate == 0)
                        {
                            txtExRate.Text = null; //必须要有
                        }
                        else
                        {
                            txtExRate.Text = moCSCurreny.ExRate.ToString();
                        }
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
                txtCodeAndSymbolDiposit.Text = moCSCurreny.CurrencySymbol;
                txtCodeAndSymbolTotalAmount.Text = moCSCurreny.CurrencySymbol;
                txtSymbolAdjustment.Text = moCSCurreny.CurrencySymbol;
                txtCodeAndSymbolTotalAmountAfterDiscount.Text = moCSCurreny.CurrencySymbol;
                for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    mcolGoodsChose[intI].CurrencySymbol = moCSCurreny.CurrencySymbol;
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }
        /// <summary>
        /// Takes the selected customer object and shows its price type. Only a selection made by
        /// the user applies the customer's default delivery way and payment terms, so stored values
        /// survive a load.
        /// </summary>
        private void ShowCSOtherInfo(bool blnIsFromComboBoxSelection) 
        {
            try
            {
                if (cboCustomer.SelectedItem != null) 
                {
                    moCS = (CSClass)cboCustomer.SelectedItem;
                    txtPriceType.Text = SalesClass.GetPriceTypeName(moCS.price_level_id);
                    if (blnIsFromComboBoxSelection)
                    {
                        if (gVar.SysPara.EnabledDeliveryWay)
                        {
                            cboDeliveryWay.SelectedValue = moCS.delivery_way_id;
                        }
                        if (gVar.SysPara.EnabledSalesPaymentTerms)
                        {
                            cboPaymentTerms.SelectedValue = moCS.payment_terms_id;
                        }
                    }                    
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Opens the add-customer dialog. If it requests a reload and a new id was recorded, the
        /// list is reloaded and the new customer selected. The change handler is called directly,
        /// because the unfocused combo box's SelectionChanged would return early.
        /// </summary>
        private async void imgAddCustomer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                gVar.gstrCustomerIDLastAdded = null;                
                Sales.CustomerSetupWindow oWindow = new Sales.CustomerSetupWindow();
                oWindow.Owner = System.Windows.Window.GetWindow(this);
                await oWindow.InitAsync(1, null);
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
            { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Tel and fax are cleared first, then filled for the selected contact of the selected
        /// customer.
        /// </summary>
        private async void cboCustomerContact_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                txtCustomerTel.Text = "";
                txtCustomerFax.Text = "";
                if (cboCustomer.SelectedValue == null)
                {
                    return;
                }
                string strCustomerID = cboCustomer.SelectedValue.ToString();
                if (cboCustomerContact.SelectedValue == null)
                {
                    return;
                }
                string strCustomerContactID = cboCustomerContact.SelectedValue.ToString();
                await sysFun.ShowTelFax(txtCustomerTel, txtCustomerFax, strCustomerID, strCustomerContactID);
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); } 
        }

        /// <summary>
        /// Removes separators so the raw deposit is edited.
        /// </summary>
        private void txtDeposit_GotFocus(object sender, RoutedEventArgs e)
        {
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
        }

        /// <summary>
        /// Reformats the deposit to AmountDP when editing ends.
        /// </summary>
        private void txtDeposit_LostFocus(object sender, RoutedEventArgs e)
        {
            gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.AmountDP);
        }

        /// <summary>
        /// Like shipping, any non-empty text change after the first load recomputes totals,
        /// including text written by code.
        /// </summary>
        private void txtOtherFees_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (mbIsFirstTimeLoading)
                {
                    return;
                }
                if (((TextBox)sender).Text.Trim().Length <= 0)
                {
                    return;
                }
                UpdateTotal(true);
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
            
        }
        /// <summary>
        /// Removes separators so the raw other-fees value is edited.
        /// </summary>
        private void txtOtherFees_GotFocus(object sender, RoutedEventArgs e)
        {
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);

        }

        /// <summary>
        /// An empty other-fees box becomes "0" before reformatting, which also triggers the
        /// TextChanged recompute.
        /// </summary>
        private void txtOtherFees_LostFocus(object sender, RoutedEventArgs e)
        {
            if (((TextBox)sender).Text.Trim().ToString().Length <= 0)
            {
                ((TextBox)sender).Text = "0";
            }
            gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.AmountDP);
        }

        /// <summary>
        /// Remembers the delivery way per user after the first load.
        /// </summary>
        private void cboDeliveryWay_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (mbIsFirstTimeLoading)
                {
                    return;
                }
                if (((ComboBox)sender).SelectedValue != null)
                {
                    sysFun.WriteIniByMsgIDAndUser(3, "DELIVERY_WAY", ((ComboBox)sender).SelectedValue.ToString());
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Clears this form and opens a new order tab in add mode.
        /// </summary>
        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ClearData();
                dateVoucher.SelectedDate = DateTime.Now;
                int intOpType = 3; //销售订单
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, intOpType, intOpType: 1);
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Copies the order number and shows a small tooltip.
        /// </summary>
        private void txtSONo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            sysFun.CopyAndShowTooltip(((TextBlock)sender).Text);
        }

        /// <summary>
        /// Hides the tooltip shown by the click above.
        /// </summary>
        private void txtSONo_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Export runs through HandlePrint with type 3.
        /// </summary>
        private async void btnExport_Click(object sender, RoutedEventArgs e)
        {
            await HandlePrint(sender, e, 3);
        }

        /// <summary>
        /// Row ship-date picker: with the sync box checked, every other goods row gets the same
        /// date, skipping the row whose SN equals the picker's Tag.
        /// </summary>
        private void dateShipOnGrid_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (!((DatePicker)sender).SelectedDate.HasValue)
                {
                    return;
                }
                string strTag = ((DatePicker)sender).Tag.ToString();
                if (strTag == null)
                {
                    return;
                }
                int intI;
                DateTime d;
                if ((bool)chkSynShipDate.IsChecked)
                {
                    d = ((DatePicker)sender).SelectedDate.Value;
                    for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                    {
                        if (mcolGoodsChose[intI].GoodsID != null && !mcolGoodsChose[intI].SN.Equals(strTag))
                        {
                            mcolGoodsChose[intI].ShipDate = d;
                        }
                    }
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Save and New: success clears the form for another order instead of switching to modify
        /// mode.
        /// </summary>
        private async void btnSaveAndNew_Click(object sender, RoutedEventArgs e)
        {
            await Save(sender, e, true, true, true);
        }

        /// <summary>
        /// Copies the clicked grid cell's content.
        /// </summary>
        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        /// <summary>
        /// Hides the tooltip when the mouse leaves the grid.
        /// </summary>
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Typing opens the customer drop-down so matches are visible.
        /// </summary>
        private void cboCustomer_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (((ComboBox)sender).IsDropDownOpen == false)
            {
                ((ComboBox)sender).IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// Remembers the payment mode per user; UpdateDispositRate reads it back for new deposits.
        /// </summary>
        private void cboPaymentMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedValue != null)
            {
                sysFun.WriteIniByMsgIDAndUser(3, "PAYMENT_MODE", ((ComboBox)sender).SelectedValue.ToString());
            }
        }
        /// <summary>
        /// Loads salespersons, forcing a reload when the global flag is set, then clears that flag.
        /// </summary>
        private async Task LoadSalesperson()
        {
            try
            {
                await sysFun.cboLoadSalespersons(8, cboSales, mintOpType, gVar.NeedRefreshSalespersonSo);
                if (gVar.NeedRefreshSalespersonSo)
                {
                    gVar.NeedRefreshSalespersonSo = false;
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }
        /// <summary>
        /// A list with one entry or none is treated as stale and reloaded on click.
        /// </summary>
        private async void cboSales_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (((ComboBox)sender).Items.Count <= 1)
            {
                gVar.NeedRefreshSalespersonSo = true;
            }

            if (gVar.NeedRefreshSalespersonSo)
            {
                await LoadSalesperson();
                gVar.NeedRefreshSalespersonSo = false;
            }
        }

        /// <summary>
        /// Payment terms are loaded on click when the list is empty or another screen requested a
        /// refresh.
        /// </summary>
        private async void cboPaymentTerms_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (cboPaymentTerms.Items.Count<=0 || gVar.NeedRefreshPaymentTerms_so)
            {
                await sysFun.LoadPaymentTerms(cboPaymentTerms);
                gVar.NeedRefreshPaymentTerms_so = false; 
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The "off" column's edits share the discount-rate focus flag and the discount sync
        /// checkbox.
        /// </summary>
        private void txtOff_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusDiscRate)
                {
                    return;
                }

                DispalyedPriceClass.txtOff_TextChanged(sender, ref mcolGoodsChose, chkSynDiscountRate.IsChecked == true, mintIsTaxInclusive, 1);
                UpdateTotal();
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }
        /// <summary>
        /// Whether negative quantities are allowed follows AllowMinusQtySo.
        /// </summary>
        private void txtQty_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                e.Handled = gFun.AllowTextBoxDecimal(sender, e,gVar.SysPara.QtyDP,gVar.SysPara.AllowMinusQtySo);
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }
        /// <summary>
        /// Prices accept PriceDP decimals.
        /// </summary>
        private void txtDisplayedPrice_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.PriceDP);
        }

        /// <summary>
        /// Discount rates accept two decimals.
        /// </summary>
        private void txtDiscountRate_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, 2);
        }

        /// <summary>
        /// Discounted prices accept PriceDP decimals.
        /// </summary>
        private void txtDisplayedDiscPrice_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.PriceDP);
        }

        /// <summary>
        /// Row amounts accept AmountDP decimals.
        /// </summary>
        private void txtDisplayedAmount_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.AmountDP);
        }
    }
}
