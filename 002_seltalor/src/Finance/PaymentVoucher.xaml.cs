/*
 * Records a supplier payment against documents in the pi table. The user picks a supplier and
 * fills a grid with that supplier's documents and an amount to pay on each; the payment header,
 * its money_io entry and the per-document link rows are then saved in one MySQL transaction.
 * InitAsync sets the operation type (1 inserts a new payment, 2 updates a stored one, 3 shows one
 * with editing turned off); for 2 and 3, LoadPayment fills the header before LoadReceiveItems
 * rebuilds the grid. The grid is bound to mcolChose, and rows dropped while editing that already
 * have a stored link row are queued in mcolRemoved so Save can delete their links. UpdateTotal
 * keeps the row count and totals in step with the grid, and an MD5 fingerprint taken after loading
 * lets NeedSave detect changes before printing.
 */
using MySqlConnector;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Finance
{
    /// <summary>
    /// PaymentVoucher.xaml 的交互逻辑
    /// </summary>
    public partial class PaymentVoucher : UserControl
    {
        /// <summary>
        /// Id of the payment shown. InitAsync sets it from its argument in edit or view mode, and
        /// Save replaces it with the new id only after a successful commit. HandlePrint and
        /// ChangeFromAddToEdit read it, so an add that failed leaves it unchanged and printing
        /// stops with a message.
        /// </summary>
        private string mstrPaymentID;
        /// <summary>
        /// row_id of the money_io entry found by LoadPayment. In edit mode SavePayment's second
        /// UPDATE targets exactly this row, so LoadPayment must have run before an edited payment
        /// is saved.
        /// </summary>
        private string mstrRowIDMoneyIO;
        /// <summary>
        /// Comma-separated piid list for a payment whose source type is 22. GetAllPIIDOfPO queries
        /// it only while it is null, so every later save of the same control reuses the first
        /// result.
        /// </summary>
        private string mstrAllPIID;
        private DateTime mDateTimePayment;
        /// <summary>
        /// Modes for LoadReceiveItems. TAG_SEARCH filters by the date pickers and replaces the
        /// grid. TAG_ADD matches voucher numbers against the keyword box and appends rows that are
        /// not yet present. TAG_EDIT reads only the documents linked to a stored payment, with
        /// their stored payments and link row ids. btnSearch_Click and btnAdd_Click pass the
        /// literal values 1 and 2.
        /// </summary>
        private const int TAG_SEARCH = 1;
        private const int TAG_ADD = 2;
        private const int TAG_EDIT = 3;

        /// <summary>
        /// MD5 fingerprint of the form from GetFlagForNeedSave, taken at the end of loading in edit
        /// or view mode and again after each successful edit save. NeedSave writes the current
        /// fingerprint into mstrNewFlagSave and compares the two strings.
        /// </summary>
        private String mstrOldFlagSave;
        private String mstrNewFlagSave;

        //keep focus or not  
        private bool mblnGotFocusPayment = false;
        /// <summary>
        /// True while dateFrom or dateTo has focus. Only then does a date change switch the range
        /// type to 20. While it is true, cboDateRangeType_SelectionChanged does not recompute the
        /// dates, so a range the user typed is not overwritten by that switch.
        /// </summary>
        private bool mblnGotFocusDate = false;

        //supplier
        private bool mblnFocusCS = false;
        /// <summary>
        /// Supplier whose documents the grid holds in edit mode. Declining the reload prompt
        /// selects it again.
        /// </summary>
        private string mstrCSIDOfRows;
        /// <summary>
        /// Last key event seen by cboSupplier_KeyUp. A later mouse press on the combo box replays
        /// it through the supplier search when nothing is selected and that key was not Return.
        /// </summary>
        private KeyEventArgs mLastKeyEventSearchSupplier = null;

        private Util.CSClass moCS = null;

        public PaymentVoucher()
        {
            InitializeComponent();
        }

        public string GetPaymentID()
        {
            return mstrPaymentID;

        }
        public int GetOPType()
        {
            return mintOpType;

        }

        /// <summary>
        /// Must run once after construction, because every other method reads mintOpType. For a new
        /// payment, an optional supplier id preselects the supplier, and an optional document
        /// number is put in the keyword box and added as if the user had pressed Add. For edit or
        /// view, the stored payment decides supplier, currency and rows. Permission, visibility,
        /// enabled states and the source-document panel are applied last, because they depend on
        /// mintFromDocType, which only LoadPayment fills.
        /// </summary>
        public async Task InitAsync(int intOpType, string strPaymentID = null, string strCSID = null, string strRINo = null)
        {
            try
            {
                // Stored before InitCtrls runs, because InitCtrls passes it to SetVisibleCurrency.
                mintOpType = intOpType;
                await InitCtrls();
                Util.sysFun.SetSaveButtonContent(btnSave, intOpType);
                await Util.EmployeeClass.cboLoadEmployee(cboPayer, 252, "EMPLOYEE", intOpType == 1, true, true, false, false, false, true);

                // A reload already pending is kept: NeedReloadCS is asked only when the flag is
                // false, so this call can set the flag but never clears it.
                if (!Util.gVar.NeedReloadSupplier)
                {
                    Util.gVar.NeedReloadSupplier = await Util.sysFun.NeedReloadCS(false);
                }
                if (mintOpType == 1)
                {
                    dateVoucher.SelectedDate = DateTime.Now;
                    if (strCSID != null)
                    {
                        // Suppliers must be in the combo box before SelectedValue can match
                        // strCSID. HandleCurrency with true then reads the currency from the
                        // selected combo item, which is why the selection comes first.
                        await LoadCS(false, Util.gVar.NeedReloadSupplier);
                        cboSupplier.SelectedValue = strCSID;
                        await HandleCurrency(cboSupplier.SelectedValue.ToString(), true);
                        await GetAccountsPayable(strCSID);
                        await GetPaymentTerms(strCSID);
                    }
                    if (strRINo != null)
                    {
                        txtKeywords.Text = strRINo;
                        // TAG_ADD with the keyword set to the document number adds the matching
                        // documents. With pay-in-full checked, each row's payment is its balance
                        // due.
                        await LoadReceiveItems(TAG_ADD);
                        // Copies the total explicitly. UpdateTotal updates the pay box only once
                        // mblnIsFirstTimeLoading has been cleared by the Loaded event.
                        txtActualPay.Text = txtTotalPayment.Text;
                    }
                }
                else if (mintOpType == 2 || mintOpType == 3)
                {
                    mstrPaymentID = strPaymentID;
                    // LoadPayment selects the stored supplier and sets mintFromDocType and
                    // mintFromDocID, which the steps below and the final panel setup depend on.
                    await LoadPayment(strPaymentID);
                    if (cboSupplier.SelectedValue != null)
                    {
                        strCSID = cboSupplier.SelectedValue.ToString();
                        await GetPaymentTerms(strCSID);
                        // false keeps the currency and rate that LoadPayment read from the stored
                        // document instead of replacing them with the supplier's default.
                        await HandleCurrency(strCSID, false);
                    }

                    // A payment whose source type is 22 has no grid rows. Its amount is written to
                    // the po record through UpdatePO instead, and SetVisible hides the grid for
                    // it.
                    if (mintFromDocType != 22)
                    {
                        await LoadReceiveItems(TAG_EDIT, strPaymentID);
                    }

                    if (cboSupplier.SelectedValue != null)
                        await GetAccountsPayable(strCSID);
                    // Taken after all loading is done, so NeedSave reports a change only for edits
                    // the user makes afterwards.
                    mstrOldFlagSave = GetFlagForNeedSave();
                }
                // These run for every mode, after the data is loaded, because they read mintOpType
                // and the source type read by LoadPayment.
                Permission();
                SetVisible(mintFromDocType, intOpType);
                SetEnable(mintFromDocType, intOpType);
                await ShowFromDocType(mintFromDocType);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Focuses the supplier box the first time the control is loaded and ends the loading
        /// phase. Until then UpdateTotal, the payment text handler, the date pickers and the
        /// pay-in-full handler ignore changes, so values set by code while the form is being filled
        /// have no side effects.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading)
                {
                    mblnIsFirstTimeLoading = false;
                    cboSupplier.TabIndex = 0;
                    cboSupplier.Focus();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Clears the flag even when focusing threw, so later user edits are not ignored.
                // Any wait cursor left from loading is removed as well.
                if (mblnIsFirstTimeLoading) mblnIsFirstTimeLoading = false;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Forces a reload of the supplier list from the database with the wait cursor shown.
        /// </summary>
        private async void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            await LoadCS(true, true);

        }
        /// <summary>
        /// Rows bound to the grid. Totals, the save fingerprint, the link rows written by
        /// SaveMultiDocPayment and the piid list for recalculating paid amounts are all taken from
        /// it.
        /// </summary>
        ObservableCollection<Util.DocPaymentClass> mcolChose = new ObservableCollection<Util.DocPaymentClass>();
        /// <summary>
        /// Rows taken out of the grid in edit mode that still have a stored link row_id. Each id
        /// appears at most once (ExistDocInRemoveList). SaveMultiDocPayment deletes these link
        /// rows, and GetAllPIID adds their piids so those documents' paid amounts are recalculated.
        /// </summary>
        ObservableCollection<Util.DocPaymentClass> mcolRemoved = new ObservableCollection<Util.DocPaymentClass>();
        ObservableCollection<Util.DocPaymentClass> mcolOringal = new ObservableCollection<Util.DocPaymentClass>();

        /// <summary>
        /// Resets the collections and fills the lookup controls with defaults: current year and
        /// month as the account period, today's date and time lists, the saved date-range type with
        /// its dates, the payment modes, and the saved pay-in-full choice.
        /// </summary>
        private async Task InitCtrls()
        {
            try
            {
                // Clearing here matters on a re-initialization (ChangeFromAddToEdit calls
                // InitAsync again), so rows and removals from the previous state do not carry
                // over.
                mcolChose.Clear();
                mcolRemoved.Clear();
                Util.gFun.cboLoadTime(cboHour, cboMinute, cboSecond, false);
                Util.sysFun.cboLoadYearAccountPeriod(cboYear);
                Util.sysFun.cboLoadMoth(cboMonth);
                cboYear.SelectedValue = Util.gFun.GetCurYear();
                cboMonth.SelectedValue = DateTime.Now.Month.ToString();
                dateVoucher.SelectedDate = DateTime.Now;
                // Setting ItemsSource to null first forces the grid to rebind, even though the
                // collection object stays the same.
                grd.ItemsSource = null;
                grd.ItemsSource = mcolChose;

                Util.sysFun.cboLoadDateRangeForStatement(cboDateRangeType, 1);
                // The per-user setting falls back to 8 when nothing is stored.
                int intRangeType = int.Parse(Util.sysFun.ReadIniByMsgIDAndUser(252, "DATE_RANGE_TYPE", 8.ToString()));
                cboDateRangeType.SelectedValue = intRangeType.ToString();
                // A stored value that matches no item in the list leaves SelectedValue null, so 8
                // is used instead.
                if (cboDateRangeType.SelectedValue == null)
                {
                    cboDateRangeType.SelectedValue = 8;
                    intRangeType = 8;
                }
                // 20 is the value the date pickers write when the user edits a date by hand. When
                // it comes back as the saved type, the dates are computed for type 12 instead.
                if (intRangeType == 20)
                {
                    intRangeType = 12;
                }
                Util.sysFun.GetDateRangeByTypeForStatement(252, intRangeType, dateFrom, dateTo);

                await Util.PaymentModeClass.cboLoadPaymentMode(cboPaymentMode, 252, "PAYMENT_MODE", false, false);
                txtAccountsPayable.Text = null;

                // Pay-in-full defaults to checked when the setting is missing, because the default
                // text passed is "1".
                if (int.Parse(Util.sysFun.ReadIniByMsgIDAndUser(252, "DEF_RECEIVE_FULL_PAYMENT", "1")) == 1)
                {
                    chkPayInFull.IsChecked = true;
                }
                else
                {
                    chkPayInFull.IsChecked = false;
                }

                txtPrimary.Text = Util.gVar.PrimaryCurrency.CurrencyCode;
                Util.CurrencyClass.SetVisibleCurrency(mintOpType, 2, imgModifyExRate, spExRateAndEdit, spWholeExRate, cboSupplier, moCSCurreny);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Adds up the Payment text of each grid row that is non-empty and passes IsDecimal,
        /// skipping the others. It then shows the row count and the sum with AmountDP decimals.
        /// Example: payments "100", "" and "-20.5" give a sum of 79.5 over 3 rows. When the sum
        /// differs from the previous total and loading is over, the pay box is overwritten with the
        /// new total, so a hand-typed pay amount is replaced once row payments change it.
        /// </summary>
        private void UpdateTotal()
        {
            int c;
            decimal deciSumPayment = 0;
            try
            {
                // The previous total is parsed back from the displayed text, which may contain
                // group separators; decimal.Parse's default number style accepts them. If parsing
                // fails, the method ends in the catch before anything is updated.
                decimal deciOldTotalPayment = decimal.Parse(txtTotalPayment.Text);
                for (c = 0; c < mcolChose.Count; c++)
                {
                    if (mcolChose[c].Payment != null && mcolChose[c].Payment.Length > 0 && Util.gFun.IsDecimal(mcolChose[c].Payment))
                    {
                        // The TryParse result is discarded because IsDecimal already accepted the
                        // text. Text that IsDecimal accepts but TryParse rejects would add 0.
                        _ = decimal.TryParse(mcolChose[c].Payment, out decimal result);
                        deciSumPayment += result;
                    }
                }
                txtTotalRows.Text = mcolChose.Count.ToString();
                txtTotalPayment.Text = Util.gFun.Thousands(deciSumPayment, Util.gVar.SysPara.AmountDP);

                if (!mblnIsFirstTimeLoading && deciSumPayment != deciOldTotalPayment)
                {
                    txtActualPay.Text = txtTotalPayment.Text;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds one query on pi for the selected supplier and owner. It returns each document's
        /// date, number, total, paid amount and balance due, formatted by MySQL with AmountDP
        /// decimals and the application's locale, and turns each row into a DocPaymentClass in
        /// mcolChose. intTag chooses the filter and whether the grid is replaced or appended to. A
        /// new payment lists only documents with an open balance. Nothing happens when no supplier
        /// is selected.
        /// </summary>
        private async Task LoadReceiveItems(int intTag, string strPaymentID = null)
        {
            bool blnHasData = false;
            string sql;
            string strKeywordsPattern = null;
            try
            {
                if (cboSupplier.SelectedValue == null)
                    return;
                string strCSID = cboSupplier.SelectedValue.ToString();

                // Only TAG_ADD keeps the existing rows; it skips documents already present through
                // ExistPIID instead.
                if (intTag != TAG_ADD)
                {
                    mcolChose.Clear();
                }

                // balance_due rounds both amounts to AmountDP before subtracting, so the shown
                // balance equals the difference of the two shown amounts. With AmountDP 2, a total
                // of 100.004 and a paid amount of 40.001 give 100.00 - 40.00 = 60.00.
                sql = "select distinct pi.piid,pi.voucher_date,is_return,DATE_FORMAT(pi.voucher_date, '%Y-%m-%d') as voucher_date_new," +
                         "pi.voucher_no as doc_no  ," +
                         "FORMAT(pi.total_amount," + Util.gVar.SysPara.AmountDP.ToString() + "," + Util.gFun.GetMySQLLocale() + ") as total_amount_new ," +
                         "FORMAT(pi.amount_paid," + Util.gVar.SysPara.AmountDP.ToString() + "," + Util.gFun.GetMySQLLocale() + ") as amount_paid_new ," +
                         "FORMAT(round(pi.total_amount," + Util.gVar.SysPara.AmountDP.ToString() + ")-round(pi.amount_paid," + Util.gVar.SysPara.AmountDP.ToString() + ")," + Util.gVar.SysPara.AmountDP.ToString() + "," + Util.gFun.GetMySQLLocale() + ") as balance_due";
                // In edit mode the stored payment and the link row_id come from
                // make_payment_vs_receive_items. Otherwise the constants 0 and an empty CHAR(50)
                // supply the same column names, so the reader code below works for every tag.
                if (intTag == TAG_EDIT)
                { sql = sql + @",FORMAT(make_payment_vs_receive_items.payment," + Util.gVar.SysPara.AmountDP.ToString() + "," + Util.gFun.GetMySQLLocale() + ") as payment_new,make_payment_vs_receive_items.row_id as row_id_for_vs_receive_items"; }
                else { sql = sql + ", 0 as payment_new,CAST('' AS CHAR(50)) as row_id_for_vs_receive_items"; }
                sql = sql + " from pi  ";
                if (intTag == TAG_EDIT)
                {
                    // The join keeps only link rows whose from_doc_type_id equals the payment's
                    // source type, or 21 when no source type is set (mintFromDocType not above 0).
                    // 21 is also the type SaveMultiDocPayment writes for new link rows.
                    sql = sql + @" inner join make_payment_vs_receive_items  on make_payment_vs_receive_items.piid=pi.piid and make_payment_vs_receive_items.from_doc_type_id=";
                    if (mintFromDocType > 0)
                    {
                        sql = sql + mintFromDocType.ToString();
                    }
                    else
                    {
                        sql = sql + 21.ToString();
                    }
                }

                sql = sql + " where pi.supplier_id=" + strCSID + " and pi.owner_id=" + Util.gVar.gstrOwnerID;

                if (intTag == TAG_EDIT)
                {
                    sql = sql + " and make_payment_vs_receive_items.payment_id=" + strPaymentID;
                }
                else if (intTag == TAG_ADD)
                {
                    string filterTxt = txtKeywords.Text.Trim().ToLower();
                    if (filterTxt.Length > 0)
                    {
                        // The keyword is bound as the @keywords parameter and wrapped in % on both
                        // sides, so it matches anywhere in the voucher number. For example, "0012"
                        // matches any voucher_no that contains 0012.
                        strKeywordsPattern = "%" + filterTxt + "%";
                        sql = sql + " and pi.voucher_no like @keywords";
                    }
                }
                else
                {
                    // Search mode. Each bound applies only when its picker holds a date, so an
                    // empty picker leaves that side of the range open.
                    if (dateFrom.SelectedDate != null)
                    {
                        sql = sql + " and pi.voucher_date>=" + Util.gFun.SngQuote(Util.gFun.FormatDateTime(dateFrom.SelectedDate.Value, false, true));
                    }
                    if (dateTo.SelectedDate != null)
                    {
                        sql = sql + " and pi.voucher_date<=" + Util.gFun.SngQuote(Util.gFun.FormatDateTime(dateTo.SelectedDate.Value, true, false));
                    }
                }
                if (mintOpType == 1)
                {
                    // Compares absolute values so negative totals are treated like positive ones.
                    // For example, a total of -50 with -20 paid gives 50 - 20 = 30 > 0 and stays
                    // listed, while a fully paid document gives 0 and is hidden.
                    sql += " and (abs(pi.total_amount)-abs(pi.amount_paid))>0";
                }

                sql += " order by pi.voucher_date asc ";

                // Serial numbers continue after the rows already present, so an appended TAG_ADD
                // row gets Count + 1.
                int intI = mcolChose.Count;
                using MySqlConnection conn = await Util.MySqlUtil.GetOpenConnectionAsync();
                using MySqlCommand cmd = new MySqlCommand(sql, conn);
                cmd.CommandTimeout = 100;
                if (strKeywordsPattern != null)
                {
                    cmd.Parameters.AddWithValue("@keywords", strKeywordsPattern);
                }
                using var dr = await cmd.ExecuteReaderAsync();
                while (await dr.ReadAsync())
                {
                    bool blnAdd = true;
                    // Set for any returned row, even one skipped as a duplicate. The not-found
                    // message therefore appears only when the query itself returned nothing.
                    if (!blnHasData) blnHasData = true;
                    if (intTag == TAG_ADD && ExistPIID(dr["piid"].ToString()))
                    {
                        blnAdd = false;
                    }
                    if (blnAdd)
                    {
                        intI++;
                        Util.DocPaymentClass o = new Util.DocPaymentClass();
                        o.SN = intI;
                        o.Date = Util.gFun.StrToDate(dr["voucher_date_new"].ToString()).ToShortDateString();
                        o.DocNo = dr["doc_no"].ToString();
                        o.PIID = dr["piid"].ToString();
                        o.IsReturn = int.Parse(dr["is_return"].ToString());

                        if (intTag == TAG_EDIT)
                        {
                            o.RowIDOfVSDoc = dr["row_id_for_vs_receive_items"].ToString();
                        }
                        else
                        {
                            o.RowIDOfVSDoc = null;
                        }
                        o.Amount = dr["total_amount_new"].ToString();
                        o.Paid = dr["amount_paid_new"].ToString();
                        o.BalanceDue = dr["balance_due"].ToString();
                        if (intTag == TAG_EDIT)
                        {
                            o.Payment = dr["payment_new"].ToString();
                        }
                        else
                        {
                            // New rows default to the full balance due when pay-in-full is
                            // checked; otherwise they default to 0.
                            if (chkPayInFull.IsChecked == true)
                            {
                                o.Payment = o.BalanceDue;
                            }
                            else
                            {
                                o.Payment = "0";
                            }
                        }

                        // View mode makes rows read-only. The remove button shows only on editable
                        // rows of payments without a source document.
                        if (mintOpType == 3)
                            o.IsEnabled = false;
                        else
                            o.IsEnabled = true;

                        if (intTag == TAG_EDIT)
                        {
                            o.IsNewAdded = false;
                        }
                        else
                        {
                            o.IsNewAdded = true;
                        }

                        // A payment created from a source document (type above 0) never shows the
                        // per-row remove button.
                        if (mintFromDocType > 0)
                        {
                            o.IsVisibleRemoveBtn = false;
                        }
                        else
                        {
                            o.IsVisibleRemoveBtn = o.IsEnabled;
                        }

                        // Each row carries the currency symbol at load time; HandleCurrency
                        // updates it in place if the currency changes later.
                        o.CurrencySymbol = moCSCurreny.CurrencySymbol;
                        mcolChose.Add(o);
                    }
                }
                // Only TAG_ADD reports an empty result. Returning here also skips rebinding and
                // UpdateTotal, which is harmless because no row was added.
                if (intTag == TAG_ADD & blnHasData == false)
                {
                    MessageBox.Show(Util.gFun.ReadTextFromLanguage("30239"));
                    return;
                }
                grd.ItemsSource = mcolChose;

                // Recomputes the count and total, and after loading also the pay amount, from the
                // rows just loaded.
                UpdateTotal();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Selects the keyword text after every add, successful or not, so the next number
                // typed replaces it.
                if (intTag == TAG_ADD) txtKeywords.SelectAll();
            }
        }

        private void cboSupplier_GotFocus(object sender, RoutedEventArgs e)
        {
            // cboSupplier_SelectionChanged acts only while this flag is set. Selections made by
            // code, such as loading a payment or restoring the previous supplier after a declined
            // prompt, therefore do not reload the grid.
            mblnFocusCS = true;
        }

        private void cboSupplier_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusCS = false;
        }

        /// <summary>
        /// True until the first Loaded event. UpdateTotal, txtPayment_TextChanged, the date pickers
        /// and the pay-in-full handler check it, so changes made while the form is being filled are
        /// ignored.
        /// </summary>
        private Boolean mblnIsFirstTimeLoading = true;

        /// <summary>
        /// Reads the payment header joined with its money_io entry of voucher type 21, fills the
        /// header controls and the source-document fields, and then reads the money_io row id that
        /// an edit save updates. With multi-currency purchases enabled, the currency row is joined
        /// as well, and SetCurrencyOfDocByDr takes the document's currency and rate from the
        /// reader. It ends by selecting the stored supplier.
        /// </summary>
        private async Task LoadPayment(string strPaymentID)
        {
            string strCSID = null;

            string sql;
            try
            {
                // With no id, both queries are skipped and strCSID stays null, so the supplier
                // selection is cleared below.
                if (strPaymentID != null && strPaymentID.Length > 0)
                {
                    sql = "select payment_bill.*,money_io.remark as desc_new,payment_bill.ex_rate as ex_rate_new ";
                    if (Util.gVar.SysPara.EnableMCurrencyPurchase)
                    {
                        sql += ",currency.*,DATE_FORMAT(updated_date_ex_rate, '%Y-%m-%d %H:%i:%s') as date_new ";
                    }
                    sql = sql + " from payment_bill  " +
                        "inner join money_io on money_io.voucher_id=payment_bill.payment_id and money_io.voucher_type_id=" + 21.ToString();
                    if (Util.gVar.SysPara.EnableMCurrencyPurchase) sql = sql + " left join currency on currency.row_id=payment_bill.currency_id ";
                    sql = sql + " where payment_bill.payment_id=" + strPaymentID;

                    using MySqlConnection conn = await Util.MySqlUtil.GetOpenConnectionAsync();
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        using var dr = await cmd.ExecuteReaderAsync();
                        if (await dr.ReadAsync())
                        {
                            // from_doc_type and from_doc_id later decide which panels show, which
                            // controls are locked, and whether Save runs UpdatePO or
                            // SaveMultiDocPayment.
                            mintFromDocType = int.Parse(dr["from_doc_type"].ToString());
                            mintFromDocID = int.Parse(dr["from_doc_id"].ToString());
                            DateTime dt = Convert.ToDateTime(dr["voucher_date"]);
                            Util.gFun.ShowTime(cboHour, cboMinute, cboSecond, dt);
                            dateVoucher.SelectedDate = dt;

                            // The account period is stored as a date; only its year and month are
                            // shown, matching the first-of-month value Save writes.
                            dt = Convert.ToDateTime(dr["account_period"]);
                            cboYear.SelectedValue = dt.Year.ToString();
                            cboMonth.SelectedValue = dt.Month.ToString();
                            txtVoucherNo.Text = dr["voucher_no"].ToString();
                            strCSID = dr["supplier_id"].ToString();
                            // The stored total is shown as the pay amount, formatted with group
                            // separators and AmountDP decimals.
                            txtActualPay.Text = Util.gFun.Thousands(decimal.Parse(dr["total_amount"].ToString()), Util.gVar.SysPara.AmountDP);
                            cboPaymentMode.SelectedValue = dr["payment_mode_id"].ToString();

                            cboPayer.SelectedValue = dr["payer_id"].ToString();
                            if (!(dr["desc_new"] is System.DBNull)) txtDesc.Text = dr["desc_new"].ToString();

                            // Handle currency
                            Util.CurrencyClass.SetCurrencyOfDocByDr(252, dr, moCSCurreny);
                        }
                    }

                    // Reset first, so a payment with no matching money_io row keeps no row id from
                    // an earlier load.
                    mstrRowIDMoneyIO = null;
                    sql = "select row_id,remark,voucher_date  from money_io  where owner_id = " + Util.gVar.gstrOwnerID +
                       " and voucher_type_id=" + 21.ToString() + " and voucher_id=" + strPaymentID;
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        using var dr = await cmd.ExecuteReaderAsync();
                        if (await dr.ReadAsync())
                        {
                            mDateTimePayment = Convert.ToDateTime(dr["voucher_date"]);
                            txtDesc.Text = dr["remark"].ToString();
                            mstrRowIDMoneyIO = dr["row_id"].ToString();
                        }
                    }
                }

                // The supplier list must be present before SelectedValue can match;
                // CheckIfNeedReloadCS covers the case where the cached list lacks this supplier.
                await LoadCS(false, Util.gVar.NeedReloadSupplier);
                cboSupplier.SelectedValue = strCSID;
                await CheckIfNeedReloadCS(strCSID);
                // Remembers the loaded supplier so a declined reload prompt in
                // cboSupplier_SelectionChanged can select it again.
                mstrCSIDOfRows = strCSID;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Resets the cursor afterwards and, after a successful save, clears a new payment's
            // form and shows the saved message.
            await Save(true, true);
        }
        /// <summary>
        /// Empties the grid, the removal list, the totals, the pay amount and the description for
        /// the next entry. The supplier, payer, payment mode, account period and date stay
        /// selected.
        /// </summary>
        private void ClearData()
        {
            try
            {
                txtAccountsPayable.Text = "";
                txtPaymentTerms.Text = "";
                mcolChose.Clear();
                mcolRemoved.Clear();
                txtTotalRows.Text = "0";
                txtActualPay.Text = "0";
                txtTotalPayment.Text = "0";
                txtDesc.Text = "";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// On a supplier change made by the user, updates the currency, the accounts payable and
        /// the payment terms, then replaces the grid with a TAG_SEARCH load over the current date
        /// range. In edit mode the user is first asked to confirm dropping the rows already shown.
        /// </summary>
        private async void cboSupplier_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusCS) return;

                if (cboSupplier.SelectedValue == null)
                {
                    // CurrencyID -1 is the value HandleCurrency treats as unknown, so the next
                    // selection looks the currency up again.
                    moCSCurreny.CurrencyID = -1;
                    moCSCurreny.CurrencyCode = "";
                    moCSCurreny.CurrencySymbol = "";
                    return;
                }

                // In edit mode with rows present the user must confirm. Declining selects the
                // previous supplier again, with the flag off so this handler skips it, and
                // returns without reloading the grid.
                if (!CheckBeforeReLoadReceiveItemsForEdit(-1))
                {
                    mblnFocusCS = false;
                    cboSupplier.ItemsSource = mcolSuppliers;
                    cboSupplier.SelectedValue = mstrCSIDOfRows;
                    mblnFocusCS = true;
                    return;
                }
                string strCSID = cboSupplier.SelectedValue.ToString();
                // Recorded before the reloads, so a later declined prompt restores this supplier.
                mstrCSIDOfRows = strCSID;
                // true takes the currency from the newly selected combo item rather than keeping
                // the current one.
                await HandleCurrency(strCSID, true);
                await GetAccountsPayable(strCSID);
                await GetPaymentTerms(strCSID);
                await LoadReceiveItems(TAG_SEARCH);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Sets moCSCurreny and the exchange-rate box for a supplier. With multi-currency purchases
        /// enabled, it can take the currency from the selected combo item, loads the supplier's
        /// currency when the id is still -1, and shows rate 1 for the primary currency, the stored
        /// rate otherwise, or an empty box when the rate is 0. With multi-currency disabled, the
        /// primary currency is copied in with rate 1. Codes and symbols then go to the labels and
        /// to every grid row.
        /// </summary>
        private async Task HandleCurrency(string strCSID, bool blnLoadDefaultCSCurrency)
        {
            try
            {
                if (Util.gVar.SysPara.EnableMCurrencyPurchase)
                {
                    if (blnLoadDefaultCSCurrency)
                        Util.CurrencyClass.GetCSCurrencyFromComboBox(2, cboSupplier, ref moCSCurreny);

                    if (moCSCurreny.CurrencyID == -1)
                    {
                        var oLoadedCurrency = await Util.CurrencyClass.LoadCurrencyOfCustomer(strCSID);
                        if (oLoadedCurrency == null)
                        {
                            // When no currency is found, the method returns after the message, so
                            // labels and row symbols keep their previous values.
                            MessageBox.Show(Util.gFun.ReadTextFromLanguage("11685"));
                            return;
                        }
                        moCSCurreny = oLoadedCurrency;
                    }

                    if (moCSCurreny.CurrencyID == Util.gVar.PrimaryCurrency.CurrencyID)
                    {
                        txtExRate.Text = "1";
                    }
                    else
                    {
                        // A zero rate is shown as an empty box. Save refuses a zero rate in
                        // multi-currency mode and asks for one.
                        if (moCSCurreny.ExRate == 0)
                            txtExRate.Text = null;
                        else
                            txtExRate.Text = moCSCurreny.ExRate.ToString();
                    }
                }
                else
                {
                    // Without multi-currency, every payment uses the primary currency at rate 1,
                    // matching the currency id and "1" rate that Save writes in that case.
                    moCSCurreny.CurrencyID = Util.gVar.PrimaryCurrency.CurrencyID;
                    moCSCurreny.CurrencyCode = Util.gVar.PrimaryCurrency.CurrencyCode;
                    moCSCurreny.CurrencySymbol = Util.gVar.PrimaryCurrency.CurrencySymbol;
                    moCSCurreny.CurrencyName = Util.gVar.PrimaryCurrency.CurrencyName;
                    moCSCurreny.FormatID = Util.gVar.PrimaryCurrency.FormatID;
                    moCSCurreny.ExRate = 1;
                    txtCSCurrencyCode1.Text = moCSCurreny.CurrencyCode;
                }
                txtCSCurrencyCode1.Text = moCSCurreny.CurrencyCode;
                txtCSCurrencyCode2.Text = txtCSCurrencyCode1.Text;
                Util.CurrencyClass.SetVisibleCurrency(mintOpType, 2, imgModifyExRate, spExRateAndEdit, spWholeExRate, cboSupplier, moCSCurreny);

                txtSymbolTotalPayment.Text = moCSCurreny.CurrencySymbol;
                txtCodeAndSymbolAP.Text = moCSCurreny.CurrencySymbol;
                txtCodeAndSymbolAcutalPay.Text = moCSCurreny.CurrencySymbol;

                // Rows show the currency symbol, so each existing row is updated in place when the
                // currency changes.
                for (int c = 0; c < mcolChose.Count; c++)
                {
                    mcolChose[c].CurrencySymbol = moCSCurreny.CurrencySymbol;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows the supplier's total due and hides its panel when no supplier id is given.
        /// GetPaymentInfoFromDB copies this text into the printed balance due, which is why Save
        /// calls this method again after a commit.
        /// </summary>
        private async Task GetAccountsPayable(string strCSID)
        {
            try
            {
                if (strCSID != null && strCSID.Length > 0)
                {
                    spDebt.Visibility = Visibility.Visible;
                    txtAccountsPayable.Text = await Util.CSClass.GetTotalDue(strCSID);
                }
                else
                    spDebt.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Looks up the note of the payment terms linked to the supplier record. With an empty id,
        /// the box is set to null.
        /// </summary>
        private async Task GetPaymentTerms(string strCSID)
        {
            string strPaymentTerms = null;
            try
            {
                if (strCSID != null && strCSID.Length > 0)
                {
                    strPaymentTerms = await Util.MySqlUtil.GetSingleValueAsync("select  payment_terms.note from customer_supplier inner join payment_terms on payment_terms.row_id=customer_supplier.payment_terms_id " +
" where customer_supplier.owner_id=" + Util.gVar.gstrOwnerID + " and customer_supplier.row_id=" + strCSID);
                }
                txtPaymentTerms.Text = strPaymentTerms;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }


        /// <summary>
        /// Removes the grid row whose SN equals the clicked image's Tag. In edit mode, a row that
        /// has a stored link row_id is queued once in mcolRemoved so Save deletes its link; rows
        /// added in this session are simply dropped. Serial numbers are then renumbered from 1 and
        /// the totals recomputed.
        /// </summary>
        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                int c;
                int intSN = int.Parse((sender as Image).Tag.ToString());
                for (c = 0; c < mcolChose.Count; c++)
                {
                    if (mcolChose[c].SN == intSN)
                    {
                        if (mintOpType == 2)
                        {
                            if (mcolChose[c].RowIDOfVSDoc != null && mcolChose[c].RowIDOfVSDoc.Length > 0 && !ExistDocInRemoveList(mcolChose[c].RowIDOfVSDoc))
                            {
                                mcolRemoved.Add(mcolChose[c]);
                            }
                        }
                        mcolChose.RemoveAt(c);
                        UpdateSN();
                        UpdateTotal();
                        // Stops after the first match: the collection has changed and the SNs have
                        // been renumbered, so continuing the loop would compare against the new
                        // numbers.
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
        /// Renumbers rows 1 to Count in grid order; for example, removing SN 2 from 1, 2, 3 leaves
        /// 1, 2. imgRemove_MouseLeftButtonDown finds rows by SN, so the numbers must stay unique.
        /// </summary>
        private void UpdateSN()
        {
            int c = 0;
            try
            {
                for (c = 0; c < mcolChose.Count; c++)
                {
                    mcolChose[c].SN = c + 1;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        

        /// <summary>
        /// The supplier can be changed for a new payment, and for an edit only when the payment has
        /// no source document (mintFromDocType below 0; -1 is its initial value). View mode
        /// disables the pay amount, payment mode, payer and description. Type 22 also locks the
        /// payer, and the account period, date and time controls follow the payer's state.
        /// </summary>
        private void SetEnable(int intFromDocType, int intOpType)
        {
            try
            {
                if (intOpType == 1)
                {
                    cboSupplier.IsEnabled = true;
                }
                else
                {
                    if (intFromDocType < 0 && intOpType != 3)
                    {
                        cboSupplier.IsEnabled = true;
                    }
                    else
                    {
                        cboSupplier.IsEnabled = false;
                    }
                }
                bool blnOK;
                if (intOpType != 3)
                {
                    blnOK = true;
                }
                else
                {
                    blnOK = false;
                }
                txtActualPay.IsEnabled = blnOK;
                cboPaymentMode.IsEnabled = blnOK;

                cboPayer.IsEnabled = blnOK;
                if (intFromDocType == 22) cboPayer.IsEnabled = false;
                // Copies the payer's enabled state, so view mode or a type-22 source locks these
                // as well.
                cboYear.IsEnabled = cboPayer.IsEnabled;
                cboMonth.IsEnabled = cboPayer.IsEnabled;
                dateVoucher.IsEnabled = cboPayer.IsEnabled;
                cboHour.IsEnabled = dateVoucher.IsEnabled;
                cboMinute.IsEnabled = dateVoucher.IsEnabled;
                cboSecond.IsEnabled = dateVoucher.IsEnabled;
                txtDesc.IsEnabled = blnOK;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// New payments hide the document number and show the pay-in-full box; the other modes do
        /// the opposite. Source types 12 and 13 hide the grid edit buttons, and type 22 hides the
        /// operation bar, the grid and its totals. Otherwise the edit buttons show unless viewing.
        /// The time row shows only outside add mode, because Save reads the hour, minute and second
        /// boxes only for edits.
        /// </summary>
        private void SetVisible(int intFromDocType, int intOpType)
        {
            try
            {
                if (intOpType == 1)
                {
                    spDocumentNo.Visibility = Visibility.Collapsed;
                    chkPayInFull.Visibility = Visibility.Visible;
                }
                else
                {
                    spDocumentNo.Visibility = Visibility.Visible;
                    chkPayInFull.Visibility = Visibility.Collapsed;
                }
                if (intFromDocType == 12 || intFromDocType == 13)
                {
                    spEditButtons.Visibility = Visibility.Collapsed;
                }
                else if (intFromDocType == 22)
                {
                    spOperationBar.Visibility = Visibility.Collapsed;
                    // Hidden keeps the controls' layout space, whereas Collapsed, used for the
                    // bar, frees it.
                    grd.Visibility = Visibility.Hidden;
                    spTotalPayment.Visibility = Visibility.Hidden;
                    spTotalRows.Visibility = Visibility.Hidden;
                }
                else
                {
                    if (intOpType == 3)
                    {
                        spEditButtons.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        spEditButtons.Visibility = Visibility.Visible;
                    }
                }

                if (intOpType == 1)
                    spTime.Visibility = Visibility.Collapsed;
                else
                    spTime.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reloads suppliers with the refresh flag set when the saved supplier id found no item,
        /// then selects it again. LoadPayment awaits it, so the supplier is selected before
        /// InitAsync reads it.
        /// </summary>
        private async Task CheckIfNeedReloadCS(string strCSID)
        {
            try
            {
                if (cboSupplier.SelectedValue == null)
                {
                    Util.sysFun.SetFlagOfSupplier(true);
                    await LoadCS(false, true);
                    cboSupplier.SelectedValue = strCSID;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Source document type of the loaded payment. It stays -1 for new payments, so they always
        /// save through SaveMultiDocPayment and show no source panel.
        /// </summary>
        int mintFromDocType = -1;
        /// <summary>
        /// Id of that source document. ShowFromDocType uses it as a piid for type 12 and as a poid
        /// for type 22; GetAllPIIDOfPO and UpdatePO also read it for type 22.
        /// </summary>
        int mintFromDocID = -1;
        /// <summary>
        /// Fills the source-document panel: for type 12 the pi voucher number of the source id, for
        /// type 22 the po voucher number. For any other value, including -1, the whole panel is
        /// collapsed.
        /// </summary>
        private async Task ShowFromDocType(int intFromDocTypeID)
        {
            try
            {
                switch (intFromDocTypeID)
                {
                    case 12:
                        //Receive Item
                        spPONo.Visibility = Visibility.Collapsed;
                        spRINo.Visibility = Visibility.Visible;
                        txtDocFrom.Text = Util.gFun.ReadTextFromLanguage("20506");

                        txtRINoTitle.Text = Util.gFun.ReadTextFromLanguage("11291");
                        txtRINo.Text = await Util.MySqlUtil.GetSingleValueAsync("select  voucher_no from pi  where owner_id=" + Util.gVar.gstrOwnerID + " and piid=" + mintFromDocID.ToString());
                        break;
                    case 22:
                        spPONo.Visibility = Visibility.Visible;
                        spRINo.Visibility = Visibility.Collapsed;
                        txtDocFrom.Text = Util.gFun.ReadTextFromLanguage("20504");
                        txtPONo.Text = await Util.MySqlUtil.GetSingleValueAsync("select voucher_no from po  where owner_id=" + Util.gVar.gstrOwnerID + " and poid=" + mintFromDocID.ToString());
                        break;
                    default:
                        spFromDocTypeInfo.Visibility = Visibility.Collapsed;
                        break;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Applies the mode and the user's rights. Save is hidden in view mode, and payment terms
        /// show only when the system parameter enables them. Print, preview, export and printer
        /// settings require MakePaymentPrint or admin, and the query button requires
        /// MakePaymentView or admin.
        /// </summary>
        private void Permission()
        {
            try
            {
                if (mintOpType == 3)
                {
                    btnSave.Visibility = Visibility.Hidden;
                }
                else
                {
                    btnSave.Visibility = Visibility.Visible;
                }

                if (Util.gVar.SysPara.EnabledSalesPaymentTerms)
                {
                    spPaymentTerms.Visibility = Visibility.Visible;
                }
                else
                {
                    spPaymentTerms.Visibility = Visibility.Collapsed;
                }

                if (Util.gVar.gUser.MakePaymentPrint == 1 || Util.gVar.gUser.IsAdmin == 1)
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

                if (Util.gVar.gUser.IsAdmin == 1 || Util.gVar.gUser.MakePaymentView == 1)
                {
                    btnQuery.Visibility = Visibility.Visible;
                }
                else
                {
                    btnQuery.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private async Task<(int, string)> SavePayment(MySqlTransaction tran, string strCSID, string strPayerID, string strVoucherDate, string strAccountPeriod, string strDesc,
            string strVoucherNo, string strPayment, string strPaymentModeID, int intCurrencyID, string strExRate, string strPaymentID = null)
        {
            int intResult = -1;

            string sql, strSql, strDueAdded;
            try
            {
                // strPayment is already a plain SQL number here, so prefixing "-" negates it:
                // "250.00" becomes "-250.00".
                strDueAdded = "-" + strPayment;
                if (mintOpType == 1)
                {

                    sql = "insert into payment_bill(owner_id,supplier_id,payer_id,voucher_no,voucher_date,description,total_amount,payment_mode_id,created_by,account_period,currency_id,ex_rate)values (" +
                        Util.gVar.gstrOwnerID + "," + strCSID + "," + strPayerID + "," + Util.gFun.SngQuote(strVoucherNo) + "," +
                        Util.gFun.SngQuote(strVoucherDate) + ",@description," + strPayment + "," + strPaymentModeID + "," + Util.gVar.gUser.UserID +
                        "," + Util.gFun.SngQuote(strAccountPeriod) + "," + intCurrencyID.ToString() + "," + strExRate + ")";
                    intResult = await ExecuteWithDescriptionAsync(sql, tran, strDesc);

                    // An insert that affected no row fails immediately, with no id.
                    if (intResult <= 0) return (-1, null);

                    // The new payment_id is read on the same transaction, right after the insert,
                    // before money_io refers to it.
                    strPaymentID = await Util.MySqlUtil.GetLastInsertIdAsync(tran);
                    if (strPaymentID == null)
                    {
                        // Returns the row count with a null id. Save treats a null id as failure
                        // for a new payment and rolls back.
                        return (intResult, null);
                    }

                    sql = @"insert into money_io(owner_id,customer_supplier_id,voucher_type_id,voucher_id,voucher_date,amount,paid,due_added,settlement_account_id,created_by,remark,currency_id,ex_rate)" +
                    "values(" + Util.gVar.gstrOwnerID + "," + strCSID + "," + 21.ToString() + "," + strPaymentID + "," + Util.gFun.SngQuote(strVoucherDate) + ",0," + strPayment + "," +
                    strDueAdded + "," + strPaymentModeID + "," + Util.gVar.gUser.UserID + ",@description," + intCurrencyID.ToString() + "," + strExRate + ")";

                    intResult = await ExecuteWithDescriptionAsync(sql, tran, strDesc);
                    if (intResult <= 0)
                    {
                        return (-1, strPaymentID);
                    }
                }
                else
                {
                    strSql = "update payment_bill set  supplier_id=" + strCSID + ",payer_id=" + strPayerID +
                        ",voucher_date=" + Util.gFun.SngQuote(strVoucherDate) + ",description=@description" +
                        ",total_amount=" + strPayment + ",payment_mode_id=" + strPaymentModeID +
                        ",modified_by=" + Util.gVar.gUser.UserID + ",modified_datetime=" + Util.gFun.SngQuote(Util.gFun.FormatDateTime(System.DateTime.Now, false, false)) +
                        ",account_period=" + Util.gFun.SngQuote(strAccountPeriod) + ",currency_id=" + intCurrencyID.ToString() + ",ex_rate=" + strExRate +
                        " where payment_id=" + strPaymentID;
                    sql = strSql + ";" +
                        @"update money_io set customer_supplier_id=" + strCSID + ",voucher_date=" + Util.gFun.SngQuote(strVoucherDate) + ",paid=" + strPayment + ",due_added=" + strDueAdded +
                        ",settlement_account_id=" + strPaymentModeID + ",modified_by=" + Util.gVar.gUser.UserID + ",modified_datetime=" + Util.gFun.SngQuote(Util.gFun.FormatDateTime(System.DateTime.Now, false, false)) +
                        ",remark=@description,currency_id=" + intCurrencyID.ToString() + ",ex_rate=" + strExRate +
                        " where row_id=" + mstrRowIDMoneyIO;
                    intResult = await ExecuteWithDescriptionAsync(sql, tran, strDesc);
                    // An update that matches no rows still counts as success; only a negative
                    // result fails.
                    if (intResult < 0)
                    {
                        return (-1, strPaymentID);
                    }
                }
            }
            catch (Exception ex)
            {
                intResult = -1;
                MessageBox.Show(ex.Message);
            }
            return (intResult, strPaymentID);
        }

        private static async Task<int> ExecuteWithDescriptionAsync(string sql, MySqlTransaction tran, string strDesc)
        {
            using MySqlCommand cmd = new MySqlCommand(sql, tran.Connection, tran);
            cmd.Parameters.AddWithValue("@description", strDesc);
            return await cmd.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// For a payment sourced from a po, writes the paid amount and the settlement account onto
        /// the po row. It then sets the payment on every link row of that po with from_doc_type_id
        /// 22. Returns -1 on failure; zero affected rows is not treated as failure.
        /// </summary>
        private async Task<int> UpdatePO(MySqlTransaction tran, int intPOID, string strPaid, string strPaymentModeID)
        {
            int intResult = -1;
            try
            {
                intResult = await Util.MySqlUtil.ExecuteNonQueryAsync(@"update po set deposit=" + strPaid + ",settlement_account_id=" + strPaymentModeID +
                    " where owner_id=" + Util.gVar.gstrOwnerID + " and poid=" + intPOID.ToString(), tran);
                if (intResult < 0)
                {
                    return -1;
                }

                intResult = await Util.MySqlUtil.ExecuteNonQueryAsync(@"update make_payment_vs_receive_items set payment=" + strPaid +
                        " where owner_id=" + Util.gVar.gstrOwnerID + " and from_doc_type_id=" + 22.ToString() +
                        " and poid=" + intPOID.ToString(), tran);

            }
            catch (Exception ex)
            {
                intResult = -1;
                MessageBox.Show(ex.Message);
            }
            return intResult;
        }

        /// <summary>
        /// Brings the link rows in make_payment_vs_receive_items into line with the grid. In edit
        /// mode it first deletes the link rows of removed rows with one IN list; for example, row
        /// ids 7 and 9 give "in (7,9)". Each grid row then becomes an insert (every row of a new
        /// payment, or an edit row without a link row_id) added to one multi-row INSERT, or an
        /// UPDATE by row_id joined with semicolons. Each kind is flushed every 500 rows.
        /// </summary>
        private async Task<int> SaveMultiDocPayment(MySqlTransaction tran, string strPaymentID, int intCurrencyID, string strExRate)
        {
            int intResult = 0;
            int intCountInsert = 0;
            int intCountUpdate = 0;
            string strSqlInsert = "";
            string strSqlUpdate = "";
            bool blnAddNew = false;

            try
            {
                if (mintOpType == 2)
                {
                    string strRowOfVSDocs = "";
                    for (int intI = 0; intI < mcolRemoved.Count; intI++)
                    {
                        // Only rows with a row id go into the delete list; the removal paths add
                        // only such rows anyway.
                        if (mcolRemoved[intI].RowIDOfVSDoc != null)
                        {
                            if (strRowOfVSDocs.Length > 0)
                            {
                                strRowOfVSDocs = strRowOfVSDocs + ",";
                            }
                            strRowOfVSDocs = strRowOfVSDocs + mcolRemoved[intI].RowIDOfVSDoc;
                        }
                    }
                    if (strRowOfVSDocs.Length > 0)
                    {
                        strRowOfVSDocs = "(" + strRowOfVSDocs + ")";
                        intResult = await Util.MySqlUtil.ExecuteNonQueryAsync(@"delete from make_payment_vs_receive_items where row_id in " + strRowOfVSDocs, tran);
                        if (intResult < 0)
                        {
                            return -1;
                        }
                    }
                }
                string strHeadInsert = "insert into make_payment_vs_receive_items(owner_id,payment_id,from_doc_type_id,piid,payment,created_by,currency_id,ex_rate) values ";

                for (int intI = 0; intI < mcolChose.Count; intI++)
                {
                    // A row whose payment is not a decimal stops the save with a message naming
                    // the row's SN and returns -1, so Save rolls back everything, including the
                    // header.
                    if (Util.gFun.IsDecimal(mcolChose[intI].Payment) == false)
                    {
                        MessageBox.Show(Util.gFun.ReadTextFromLanguage("11596") + "\n" + Util.gFun.ReadTextFromLanguage("30089") + mcolChose[intI].SN.ToString());
                        return -1;
                    }
                    string strPayment = Util.gFun.StandardSQLNumber(mcolChose[intI].Payment);

                    if (mintOpType == 1)
                    {
                        blnAddNew = true;
                    }
                    else if (mintOpType == 2)
                    {
                        // An edit row without a link row_id was added in this session and needs an
                        // insert; a row with one already has a link row to update.
                        if (mcolChose[intI].RowIDOfVSDoc == null || mcolChose[intI].RowIDOfVSDoc.Length <= 0)
                        {
                            blnAddNew = true;
                        }
                        else
                        {
                            blnAddNew = false;
                        }
                    }
                    if (blnAddNew == true)
                    {
                        intCountInsert = intCountInsert + 1;
                        if (strSqlInsert.Length <= 0)
                        {
                            strSqlInsert = strHeadInsert;
                        }
                        else
                        {
                            strSqlInsert = strSqlInsert + ",";
                        }
                        strSqlInsert = strSqlInsert + "(" + Util.gVar.gstrOwnerID + "," + strPaymentID + "," + 21.ToString() + "," +
                            mcolChose[intI].PIID + "," + strPayment + "," + Util.gVar.gUser.UserID + "," + intCurrencyID.ToString() + "," + strExRate + ")";
                        // A full batch must report exactly one inserted row per value tuple; for
                        // example, the 500th row flushes 500 tuples and expects 500. The final
                        // partial batches below only check for a negative result.
                        if (intCountInsert >= 500)
                        {
                            intResult = await Util.MySqlUtil.ExecuteNonQueryAsync(strSqlInsert, tran);
                            if (intResult != intCountInsert)
                            {
                                return -1;
                            }
                            intCountInsert = 0;
                            strSqlInsert = "";
                        }
                    }
                    else
                    {
                        intCountUpdate = intCountUpdate + 1;
                        if (strSqlUpdate.Length > 0)
                        {
                            strSqlUpdate = strSqlUpdate + ";";
                        }
                        strSqlUpdate = strSqlUpdate +
                        @"update make_payment_vs_receive_items set payment=" + strPayment + ",modified_by=" + Util.gVar.gUser.UserID + ",modified_datetime=" +
                        Util.gFun.SngQuote(Util.gFun.FormatDateTime(System.DateTime.Now, false, false)) + ",currency_id=" + intCurrencyID.ToString() + ",ex_rate=" + strExRate +
                        " where owner_id=" + Util.gVar.gstrOwnerID +
                        " and row_id=" + mcolChose[intI].RowIDOfVSDoc;

                        // After 500 statements the batch runs and both the counter and the text
                        // restart, keeping each command's text bounded.
                        if (intCountUpdate >= 500)
                        {
                            intResult = await Util.MySqlUtil.ExecuteNonQueryAsync(strSqlUpdate, tran);
                            if (intResult != intCountUpdate)
                            {
                                return -1;
                            }
                            intCountUpdate = 0;
                            strSqlUpdate = "";
                        }
                    }
                }

                if (strSqlInsert.Length > 0)
                {
                    intResult = await Util.MySqlUtil.ExecuteNonQueryAsync(strSqlInsert, tran);
                    if (intResult < 0)
                    {
                        return -1;
                    }
                }
                if (strSqlUpdate.Length > 0)
                {
                    intResult = await Util.MySqlUtil.ExecuteNonQueryAsync(strSqlUpdate, tran);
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
            // Returns the last statement's result, or 0 when nothing had to run (for example, an
            // empty grid in add mode). Save treats 0 as success.
            return intResult;
        }

        /// <summary>
        /// After a new payment is saved for preview or export, renames the tab and re-initializes
        /// this control in edit mode for the saved id. Later saves then update that payment instead
        /// of inserting another one.
        /// </summary>
        private async Task ChangeFromAddToEdit(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow window = (MainWindow)Window.GetWindow(this);
                string tabName = Util.gFun.ReadTextFromLanguage("10500");
                window.TabIsOpened(252).Header = tabName;
                await InitAsync(2, mstrPaymentID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private bool IsValidSupplier()
        {
            if (cboSupplier.SelectedValue == null)
            {
                MessageBox.Show(Util.gFun.ReadTextFromLanguage("30039"));//Please select a valid supplier.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validates the form, then in one transaction writes the header (SavePayment), then either
        /// the po (UpdatePO for type 22) or the link rows (SaveMultiDocPayment), and recalculates
        /// the paid amount of each affected pi document. Any failing step rolls everything back.
        /// After a commit, a new payment takes its id, an edited one reloads its rows and
        /// fingerprint, the accounts payable is refreshed and other views' refresh flags are set.
        /// HandlePrint passes false twice to keep the wait cursor and skip clearing and the
        /// message.
        /// </summary>
        private async Task<bool> Save(bool blnSetCursorToBeNull = true, bool blnIsClickedSaveAndNewButton = true)
        {
            string strPaymentID = null;
            string strVoucherNo = "";
            bool success = false;
            try
            {
                if (!IsValidSupplier())
                {
                    return false;
                }
                string strCSID = cboSupplier.SelectedValue.ToString();

                string strPaid = txtActualPay.Text.Trim();
                if (strPaid.Length <= 0)
                {
                    MessageBox.Show(Util.gFun.ReadTextFromLanguage("11312"));
                    return false;
                }
                // The pay text may carry group separators from formatting on lost focus;
                // decimal.Parse's default style accepts them. A zero pay amount is refused.
                if (decimal.Parse(strPaid) == 0)
                {
                    MessageBox.Show(Util.gFun.ReadTextFromLanguage("11878"));
                    return false;
                }
                if (cboPaymentMode.SelectedValue == null)
                {
                    MessageBox.Show(Util.gFun.ReadTextFromLanguage("30334"));//"Please select a settlement account. "
                    return false;
                }
                string strPaymentModeID = cboPaymentMode.SelectedValue.ToString();

                string strPayerID;
                if (cboPayer.SelectedValue == null)
                {
                    // No payer selected is stored as payer_id -1.
                    strPayerID = "-1";
                }
                else
                {
                    strPayerID = cboPayer.SelectedValue.ToString();
                }

                string strVoucherDate;
                if (dateVoucher.SelectedDate == null)
                {
                    MessageBox.Show(Util.gFun.ReadTextFromLanguage("30026"));
                    return success;
                }
                // A new payment stores the date as FormatDateTime gives it and stops when
                // IsOverRestrictedQtyOfVoucher returns true for that date. Edits combine the date
                // with the hour, minute and second boxes.
                if (mintOpType == 1)
                {
                    strVoucherDate = Util.gFun.FormatDateTime(dateVoucher.SelectedDate.Value, false, false);
                    if (await Util.sysFun.IsOverRestrictedQtyOfVoucher("payment_bill", dateVoucher.SelectedDate.Value, true)) return false;
                }
                else
                {
                    strVoucherDate = Util.sysFun.AddSpecifyTimeToDate(dateVoucher.SelectedDate.Value, cboHour, cboMinute, cboSecond);
                }
                if (cboYear.SelectedValue == null || cboMonth.SelectedValue == null)
                {
                    MessageBox.Show(Util.gFun.ReadTextFromLanguage("10871"));
                    return success;
                }
                // The account period is the first day of the chosen month, with the month padded
                // to two digits: year Y and month 3 give "Y-03-01".
                string strAccountPeriod = cboYear.SelectedValue.ToString() + "-" + string.Format("{0:D2}", int.Parse(cboMonth.SelectedValue.ToString())) + "-01";

                // A positive pay amount must cover the grid total: a total of 500 with a pay of
                // 300 is refused, while a pay of 600 is accepted. A negative pay amount skips this
                // check.
                if (decimal.Parse(txtTotalPayment.Text) > decimal.Parse(strPaid) && decimal.Parse(strPaid) > 0)
                {
                    MessageBox.Show(Util.gFun.ReadTextFromLanguage("11313"));//Pay amount cannot below total payment. "
                    return false;
                }
                string strDesc = txtDesc.Text.Trim();

                int intCurrencyID;
                string strExRate;
                if (Util.gVar.SysPara.EnableMCurrencyPurchase)
                {
                    intCurrencyID = moCSCurreny.CurrencyID;
                    // A zero rate blocks saving in multi-currency mode. Otherwise the rate is
                    // converted with StandardSQLNumber before it goes into SQL.
                    if (moCSCurreny.ExRate == 0)
                    {
                        MessageBox.Show(Util.gFun.ReadTextFromLanguage("11382"));
                        return false;
                    }
                    strExRate = Util.gFun.StandardSQLNumber(moCSCurreny.ExRate.ToString());
                }
                else
                {
                    intCurrencyID = Util.gVar.PrimaryCurrency.CurrencyID;
                    strExRate = "1";
                }

                Mouse.OverrideCursor = Cursors.Wait;
                // Disabled while the save awaits; the finally block enables it again on every
                // path.
                btnSave.IsEnabled = false;

                using (MySqlConnection conn = await Util.MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlTransaction tran = conn.BeginTransaction())
                    {
                        try
                        {
                            bool blnContinue = true;
                            if (mintOpType == 1)
                            {
                                // A new document number is drawn inside the transaction. An empty
                                // number stops the save, which is then rolled back.
                                strVoucherNo = await Util.sysFun.GetNewDocNo(tran, Util.gVar.gstrOwnerID, Util.gVar.gUser.UserID, dateVoucher.SelectedDate.Value, 21);
                                if (strVoucherNo == null || strVoucherNo.Length <= 0)
                                {
                                    blnContinue = false;
                                }
                            }
                            else
                            {
                                strPaymentID = mstrPaymentID;
                            }

                            if (blnContinue)
                            {
                                // From here on strPaid is in SQL number form, and UpdatePO and
                                // SavePayment receive it that way.
                                strPaid = Util.gFun.StandardSQLNumber(strPaid);

                                var (remainResult, remindPayment) = await SavePayment(tran, strCSID, strPayerID, strVoucherDate, strAccountPeriod, strDesc, strVoucherNo,
                                    strPaid, strPaymentModeID, intCurrencyID, strExRate, strPaymentID);
                                if (remainResult >= 0)
                                {
                                    int subResult = 0;
                                    if (mintOpType == 1)
                                    {
                                        // Insert mode takes the id returned by SavePayment;
                                        // without it the link rows cannot be written, so the save
                                        // fails.
                                        strPaymentID = remindPayment;
                                        if (strPaymentID == null)
                                        {
                                            subResult = -1;
                                        }
                                    }
                                    if (subResult >= 0)
                                    {
                                        if (mintFromDocType == 22)
                                        {
                                            subResult = await UpdatePO(tran, mintFromDocID, strPaid, strPaymentModeID);
                                        }
                                        else
                                        {
                                            subResult = await SaveMultiDocPayment(tran, strPaymentID, intCurrencyID, strExRate);
                                        }
                                    }
                                    if (subResult >= 0)
                                    {
                                        // Every pi document touched has its paid amount
                                        // recalculated: the grid rows plus removed ones, or all pi
                                        // of the po. With no piids, the save succeeds without that
                                        // step.
                                        string allPiids = await GetAllPIID(mintFromDocType, mintFromDocID);
                                        if (allPiids == null || allPiids.Length <= 0)
                                        {
                                            success = true;
                                        }
                                        else if (await Util.sysFun.UpdatePurchaseAmountPaid(252, allPiids, tran) >= 0)
                                        {
                                            success = true;
                                        }
                                    }
                                }
                            }

                            // Commits only when every step succeeded. mstrPaymentID is set only
                            // after the commit, so a failed insert leaves it unchanged.
                            if (success)
                            {
                                await tran.CommitAsync();
                                mstrPaymentID = strPaymentID;
                            }
                            else
                            {
                                await tran.RollbackAsync();
                            }
                        }
                        catch
                        {
                            // Rolls back and rethrows to the outer catch, which shows the message;
                            // success stays false.
                            await tran.RollbackAsync();
                            throw;
                        }
                    }
                }
                if (success)
                {
                    if (mintOpType == 1)
                    {
                        // ClearData keeps the supplier, payment mode and date, so the next payment
                        // can be entered directly.
                        if (blnIsClickedSaveAndNewButton) ClearData();
                    }
                    else if (mintOpType == 2)
                    {
                        // The removal list is emptied before reloading, because its link rows are
                        // now deleted.
                        mcolRemoved.Clear();
                        await LoadReceiveItems(TAG_EDIT, mstrPaymentID);

                        mstrNewFlagSave = GetFlagForNeedSave();
                        mstrOldFlagSave = mstrNewFlagSave;
                    }
                    if (cboSupplier.SelectedValue != null) await GetAccountsPayable(cboSupplier.SelectedValue.ToString());
                    // Set after every successful save, so the views named by these flags know
                    // their data has changed.
                    Util.gVar.NeedRefreshMakePaymentQuery = true;
                    Util.gVar.NeedRefreshReceiveItemsQuery = true;
                    Util.gVar.NeedRefreshPaymentReceiveItems = true;
                    Util.gVar.NeedRefreshPOQuery = true;
                    Util.gVar.NeedRefreshRunningAccount = true;
                    Util.gVar.NeedRefreshStatement_SupplierStatement = true;
                    Util.gVar.NeedRefreshData_SupplierDue = true;

                    if (blnIsClickedSaveAndNewButton) MessageBox.Show(Util.gFun.ReadTextFromLanguage("30014"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (blnSetCursorToBeNull) Mouse.OverrideCursor = null;
                btnSave.IsEnabled = true;
            }
            return success;
        }

        /// <summary>
        /// Mode set by InitAsync: 1 adds, 2 edits, 3 views. It is -1 before initialization.
        /// </summary>
        private int mintOpType = -1;

        /// <summary>
        /// Compares piids as integers, so "007" and "7" match. A piid that does not parse throws;
        /// the catch shows the message and the result stays false.
        /// </summary>
        private bool ExistPIID(string strPIID)
        {
            bool blnExist = false;
            try
            {
                int intI;
                int intPIID = Int32.Parse(strPIID);
                for (intI = 0; intI < mcolChose.Count; intI++)
                {
                    if (Int32.Parse(mcolChose[intI].PIID) == intPIID)
                    {
                        blnExist = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnExist;
        }
        /// <summary>
        /// Returns the distinct piids of all pi documents on the po as one comma-separated string,
        /// queried once per control and then served from mstrAllPIID.
        /// </summary>
        private async Task<string> GetAllPIIDOfPO(int intPOID)
        {
            try
            {
                if (mstrAllPIID == null)
                {
                    mstrAllPIID = await Util.MySqlUtil.GetSingleValueAsync("select group_concat(distinct piid separator ',') from pi where poid=" +
                        intPOID.ToString() + " and owner_id=" + Util.gVar.gstrOwnerID);
                    mstrAllPIID = Util.gFun.RemoveExtraChar(mstrAllPIID, ",");
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return mstrAllPIID;

        }
        /// <summary>
        /// Builds the comma-separated piid list that Save passes to UpdatePurchaseAmountPaid. For a
        /// po source it is every pi of that po; otherwise it is each grid row's piid plus, when
        /// editing, removed rows whose piid is no longer in the grid. Example: grid 11, 12 and
        /// removed 12, 15 give "11,12,15".
        /// </summary>
        private async Task<string> GetAllPIID(int intFromDocTypeID, int intFromDocID)
        {
            string strPIID = "";
            try
            {
                if (intFromDocTypeID == 22)
                {
                    strPIID = await GetAllPIIDOfPO(intFromDocID);
                }
                else
                {
                    int intI;
                    for (intI = 0; intI < mcolChose.Count; intI++)
                    {
                        if (strPIID.Length > 0)
                        {
                            strPIID = strPIID + ",";
                        }
                        strPIID = strPIID + mcolChose[intI].PIID;
                    }
                    if (mintOpType == 2)
                    {
                        for (intI = 0; intI < mcolRemoved.Count; intI++)
                        {
                            if (ExistPIID(mcolRemoved[intI].PIID) == false)
                            {
                                if (strPIID.Length > 0)
                                {
                                    strPIID = strPIID + ",";
                                }
                                strPIID = strPIID + mcolRemoved[intI].PIID;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strPIID;
        }

        /// <summary>
        /// Print, preview and export share this path. Printing first requires a stored printer that
        /// still exists; otherwise the printer settings dialog opens afterwards. A new payment is
        /// saved first (add rights required) and, for preview or export, the control switches to
        /// edit mode. An edited payment is saved only if NeedSave finds changes and the user
        /// agrees. The data is then read back from the database and passed to PrintPayment.
        /// </summary>
        private async Task HandlePrint(object sender, RoutedEventArgs e, int intPrintType)
        {
            //intPrintType: 1 print 2 preview 3 export
            bool blnNeedSetupPrinter = false;
            bool blnIsAddAndPrint = false;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                btnPrint.IsEnabled = false;
                btnPreview.IsEnabled = false;
                btnExport.IsEnabled = false;

                if (intPrintType == 1)
                {
                    // The active printer is looked up per form in the local settings; an empty
                    // value or a printer that no longer exists stops before any save happens.
                    string strSelectedPrint = Util.gVar.giniLocal.ReadString("active_printer", 252.ToString(), "");
                    if (strSelectedPrint.Length <= 0)
                    {
                        blnNeedSetupPrinter = true;
                        MessageBox.Show(Util.gFun.ReadTextFromLanguage("30030"));
                        return;
                    }
                    else
                    {
                        if (!Util.PrinterClass.ExistedPrinterName(strSelectedPrint))
                        {
                            blnNeedSetupPrinter = true;
                            MessageBox.Show(Util.gFun.ReadTextFromLanguage("30031"));
                            return;
                        }
                    }
                }

                switch (mintOpType)
                {
                    case 1:
                        if (Util.gVar.gUser.MakePaymentAdd == 1 || Util.gVar.gUser.IsAdmin == 1)
                        {
                            // Keeps the wait cursor and skips clearing and the success message; a
                            // failed save stops printing.
                            if (!await Save(false, false))
                            {
                                return;
                            }
                            if (mstrPaymentID == null)
                            {
                                MessageBox.Show(Util.gFun.ReadTextFromLanguage("30228"));
                                return;
                            }
                            else if (intPrintType != 1)//preview or export
                            {
                                await ChangeFromAddToEdit(sender, e);
                            }
                            else //add and print,needn't modify to edit
                            {
                                // Add-and-print stays in add mode; the form is cleared in the
                                // finally block once printing is done.
                                blnIsAddAndPrint = true;
                            }
                        }
                        else
                        {
                            return;
                        }
                        break;
                    case 2:
                        if (Util.gVar.gUser.MakePaymentEdit == 1 || Util.gVar.gUser.IsAdmin == 1)
                        {
                            // Without edit rights, or when the user declines, printing goes ahead
                            // with the stored data rather than the unsaved changes, because the
                            // record is read from the database.
                            if (NeedSave())
                            {
                                if (MessageBox.Show(Util.gFun.ReadTextFromLanguage("30215"), Util.gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {
                                    if (!await Save(false, false))
                                    {
                                        return;
                                    }
                                }
                            }
                        }
                        break;
                }

                var oPayment = await GetPaymentInfoFromDB(mstrPaymentID);
                if (oPayment == null) return;
                await Util.ExcelHelper.PrintPayment(252, intPrintType, oPayment, moCSCurreny);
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

                // The dialog opens from the finally block, after the buttons and cursor have been
                // restored.
                if (blnNeedSetupPrinter)
                {
                    btnPrint.Dispatcher?.Invoke(new Action(() =>
                    {
                        btnPrinterSettings.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));//show printer settings
                    }));
                }
                else if (blnIsAddAndPrint)
                {
                    ClearData();
                }
            }
        }

        /// <summary>
        /// Reads the saved payment with the supplier name, settlement account name and payer name
        /// for printing. The left joins keep the row when no payment mode or payer matches, leaving
        /// those fields empty. Returns null when no row is found, and HandlePrint then stops. The
        /// balance due is taken from the screen, not from the database.
        /// </summary>
        private async Task<Util.PaymentClass> GetPaymentInfoFromDB(string strPaymentID)
        {
            Util.PaymentClass oPayment = null;
            string sql;
            try
            {
                sql = "select payment_bill.*,money_io.remark as desc_new  " +
                    ",DATE_FORMAT(payment_bill.voucher_date,'%Y-%m-%d') as voucher_date_new,customer_supplier.cs_name " +
                    ",settlement_account.account_name as payment_mode " +
                    ",employee.fullname as payer " +
                    " from payment_bill  " +
                    " inner join money_io on money_io.voucher_id=payment_bill.payment_id and money_io.voucher_type_id=" + 21.ToString() +
                    " inner join customer_supplier on customer_supplier.row_id=payment_bill.supplier_id " +
                    " left join settlement_account on settlement_account.account_id=payment_bill.payment_mode_id " +
                    " left join employee on employee.row_id=payment_bill.payer_id " +
                    " where payment_bill.payment_id=" + strPaymentID;
                using (MySqlConnection conn = await Util.MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        using var dr = await cmd.ExecuteReaderAsync();

                        if (await dr.ReadAsync())
                        {
                            oPayment = new Util.PaymentClass();
                            oPayment.DocDate = Util.gFun.StrToDate(dr["voucher_date_new"].ToString()).ToShortDateString();
                            oPayment.DocNo = dr["voucher_no"].ToString();
                            oPayment.CSName = dr["cs_name"].ToString();
                            oPayment.Amount = Util.gFun.Thousands(decimal.Parse(dr["total_amount"].ToString()), Util.gVar.SysPara.AmountDP);
                            oPayment.PaymentMode = dr["payment_mode"].ToString();
                            oPayment.Payer = dr["payer"].ToString();
                            oPayment.Description = dr["desc_new"].ToString();
                            oPayment.BalanceDue = txtAccountsPayable.Text;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return oPayment;
        }

        /// <summary>
        /// Concatenates the selected ids, the date, the totals, the pay amount, the description,
        /// the payment mode and each row's document number and payment, then hashes the text with
        /// MD5. Two fingerprints match only when all of these values match. The time boxes and the
        /// exchange rate are not part of the text, so changing only those does not make NeedSave
        /// report a change.
        /// </summary>
        private string GetFlagForNeedSave()
        {
            string strReturn = null;
            try
            {
                string str = "";
                if (cboSupplier.SelectedValue != null) str = cboSupplier.SelectedValue.ToString();
                if (cboPayer.SelectedValue != null) str = str + cboPayer.SelectedValue.ToString();
                if (cboYear.SelectedValue != null) str = str + cboYear.SelectedValue.ToString();
                if (cboMonth.SelectedValue != null) str = str + cboMonth.SelectedValue.ToString();
                if (dateVoucher.SelectedDate != null) str = str + Util.gFun.FormatDate(dateVoucher.SelectedDate.Value);
                str = str + txtTotalRows.Text.ToString().Trim();
                str = str + txtTotalPayment.Text.ToString().Trim();
                str = str + txtActualPay.Text.ToString().Trim();
                str = str + txtDesc.Text.ToString().Trim();
                if (cboPaymentMode.SelectedValue != null) str = str + cboPaymentMode.SelectedValue.ToString();
                for (int intRow = 0; intRow < mcolChose.Count; intRow++)
                {
                    if (mcolChose[intRow].DocNo != null) str = str + mcolChose[intRow].DocNo;
                    if (mcolChose[intRow].Payment != null) str = str + mcolChose[intRow].Payment;
                }
                strReturn = Util.EncryptClass.GetMd5(str, 32);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strReturn;
        }

        /// <summary>
        /// True when the current fingerprint differs from the one taken after loading or after the
        /// last save. If the new fingerprint is null because hashing failed, Equals throws and the
        /// catch returns false.
        /// </summary>
        private bool NeedSave()
        {
            bool blnReturn = false;
            try
            {
                mstrNewFlagSave = GetFlagForNeedSave();
                if (mstrNewFlagSave.Equals(mstrOldFlagSave))
                {
                    blnReturn = false;
                }
                else
                {
                    blnReturn = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnReturn;
        }

        private async void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            await HandlePrint(sender, e, 2);
        }

        private async void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            await HandlePrint(sender, e, 1);
        }

        private void btnPrinterSettings_Click(object sender, RoutedEventArgs e)
        {
            var window = (MainWindow)Window.GetWindow(this);
            Settings.PrinterSetupWindow settings = new Settings.PrinterSetupWindow
            {
                Owner = window
            };
            settings.ReceiverData(252);
            settings.ShowDialog();
        }
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {//Query the payment list
            var window = (MainWindow)Window.GetWindow(this);
            window.OpenTab(sender, e, 253, -1, null, null, null, null, null);
        }
        private void txtAmount_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = Util.gFun.AllowTextBoxDecimal(sender, e, Util.gVar.SysPara.AmountDP, true);
        }
        /// <summary>
        /// Currency of the payment being entered. HandleCurrency and LoadPayment fill it, grid rows
        /// take their symbol from it, and Save writes its id and rate. PrintPayment and the rate
        /// dialog receive this same object.
        /// </summary>
        private Util.CurrencyClass moCSCurreny = new Util.CurrencyClass();

        /// <summary>
        /// This control's copy of the supplier list, filled by CopyCSFromGlobal and used by the
        /// key-up and mouse-down supplier searches.
        /// </summary>
        private ObservableCollection<Util.CSClass> mcolSuppliers = new ObservableCollection<Util.CSClass>();
        /// <summary>
        /// Loads suppliers into the shared cache, from the database when blnReloadData is true.
        /// Only when LoadCSToCollectionFromDB reports a load are they copied into mcolSuppliers and
        /// the combo box, and NeedRefreshSupplier_MakePayment cleared.
        /// </summary>
        private async Task LoadCS(bool blnShowWaitCursors, bool blnReloadData = false)
        {
            try
            {
                if (blnShowWaitCursors) Mouse.OverrideCursor = Cursors.Wait;
                bool blnLoadDataFromDB = await Util.sysFun.LoadCSToCollectionFromDB(false, blnReloadData);
                if (blnLoadDataFromDB)
                {
                    Util.sysFun.CopyCSFromGlobal(cboSupplier, ref mcolSuppliers, false, false, false, true);
                    Util.gVar.NeedRefreshSupplier_MakePayment = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (blnShowWaitCursors) Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Return runs the supplier search when nothing is selected or the text matches no
        /// supplier. Any other key runs it only when the box is empty, so typing text alone does
        /// not search here. The supplier list is loaded first if it is still empty.
        /// </summary>
        private async void cboSupplier_KeyUp(object sender, KeyEventArgs e)
        {
            bool blnLoadCSFromCheck = false;
            try
            {
                // Stored for every key, including Return, so a later mouse press can decide
                // whether to repeat the search.
                mLastKeyEventSearchSupplier = e;
                if (e.Key == Key.Return)
                {
                    if (((ComboBox)sender).SelectedValue == null || !Util.sysFun.cboCSTextMatch(sender, mcolSuppliers))
                    {
                        blnLoadCSFromCheck = true;
                    }
                }
                else
                {
                    if (((ComboBox)sender).Text.Trim().Length <= 0)
                    {
                        blnLoadCSFromCheck = true;
                    }
                    else
                    {
                        blnLoadCSFromCheck = false;
                    }
                }
                if (blnLoadCSFromCheck == true)
                {
                    if (mcolSuppliers.Count == 0)
                    {
                        await LoadCS(true, Util.gVar.NeedReloadSupplier);
                    }
                    if (mcolSuppliers.Count > 0)
                        Util.sysFun.SearchCustomerSupplierOnComboBox(sender, e, mcolSuppliers);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Before the drop-down opens, reloads suppliers when either list is empty or a refresh
        /// flag is set. It restores the full list as the items source when the source is missing,
        /// or empty with no text typed. When nothing is selected, it repeats the last search unless
        /// that key was Return.
        /// </summary>
        private async void cboSupplier_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (Util.gVar.gcolSuppliers.Count == 0 || mcolSuppliers.Count == 0 || Util.gVar.NeedRefreshSupplier_MakePayment || Util.gVar.NeedReloadSupplier)
                {
                    await LoadCS(true, Util.gVar.NeedReloadSupplier);
                }
                if (cboSupplier.ItemsSource == null || (cboSupplier.Items.Count == 0 && cboSupplier.Text.Trim().Length <= 0))
                {
                    cboSupplier.ItemsSource = mcolSuppliers;
                }
                if (cboSupplier.SelectedValue == null && mLastKeyEventSearchSupplier != null && mLastKeyEventSearchSupplier.Key != Key.Return)
                {
                    Util.sysFun.SearchCustomerSupplierOnComboBox(sender, mLastKeyEventSearchSupplier, mcolSuppliers);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtActualPay_GotFocus(object sender, RoutedEventArgs e)
        {
            // Group separators are removed while editing and put back with AmountDP decimals on
            // leaving, so the text Save parses may contain them.
            Util.gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
        }

        private void txtActualPay_LostFocus(object sender, RoutedEventArgs e)
        {
            Util.gFun.ShowNumberGroupSeparatorOnTextBox(sender, Util.gVar.SysPara.AmountDP);
        }

        private void txtActualPay_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = Util.gFun.AllowTextBoxDecimal(sender, e, Util.gVar.SysPara.AmountDP, true);
        }
        /// <summary>
        /// Keeps mcolRemoved free of duplicates, so no link row id appears twice in
        /// SaveMultiDocPayment's delete list.
        /// </summary>
        bool ExistDocInRemoveList(string strRowID)
        {
            int intI;
            bool blnExist = false;
            try
            {
                for (intI = 0; intI < mcolRemoved.Count; intI++)
                {
                    if (strRowID.Equals(mcolRemoved[intI].RowIDOfVSDoc))
                    {
                        blnExist = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnExist;
        }

        /// <summary>
        /// Applies only in edit mode with rows present. It asks the user (text 11264 when intTag is
        /// 1, 11405 otherwise) and, on yes, queues each row with a stored link row_id in
        /// mcolRemoved, so reloading the grid does not lose the deletion of those links. On no it
        /// returns false and the caller keeps the grid. Other modes, or an empty grid, return true
        /// without asking.
        /// </summary>
        private bool CheckBeforeReLoadReceiveItemsForEdit(int intTag)
        {
            int intI;
            bool blnReturn = true;
            string strMsg;
            try
            {
                if (mintOpType == 2)
                {
                    if (mcolChose.Count > 0)
                    {
                        if (intTag == 1)
                        {
                            strMsg = Util.gFun.ReadTextFromLanguage("11264");
                        }
                        else
                        {
                            strMsg = Util.gFun.ReadTextFromLanguage("11405");
                        }
                        if (MessageBox.Show(strMsg, Util.gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            for (intI = 0; intI < mcolChose.Count; intI++)
                            {
                                if (mcolChose[intI].RowIDOfVSDoc != null && mcolChose[intI].RowIDOfVSDoc.Length > 0 && !ExistDocInRemoveList(mcolChose[intI].RowIDOfVSDoc))
                                {
                                    mcolRemoved.Add(mcolChose[intI]);
                                }
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnReturn;
        }

        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsValidSupplier())
                {
                    return;
                }
                // Reloads by date range only after the edit-mode confirmation; a declined prompt
                // leaves the grid untouched.
                if (!CheckBeforeReLoadReceiveItemsForEdit(1)) return;
                await LoadReceiveItems(1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Return in the keyword box runs the same checks and load as the Add button.
                btnAdd.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// Recomputes the totals as the user types in a row's payment box. It acts only after the
        /// first load, only while that box has focus, and only when the text is a complete decimal
        /// rather than a lone minus sign. Code that changes payments calls UpdateTotal itself.
        /// </summary>
        private void txtPayment_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading) return;
                if (mblnGotFocusPayment == false) return;
                string strPayment = ((TextBox)sender).Text.Trim();
                if (strPayment.Equals("-")) return;
                if (Util.gFun.IsDecimal(strPayment) == false) return;

                UpdateTotal();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The box's Tag decides whether AllowTextBoxDecimal is told to allow a negative sign: Tag
        /// 1 passes true. An empty Tag returns before Handled is set, so the key goes through.
        /// </summary>
        private void txtPayment_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                string strTag = ((TextBox)sender).Tag.ToString();
                if (strTag == null || strTag.Length <= 0) return;
                string strValue = ((TextBox)sender).Text.Trim();
                bool blnIsReduceSign;
                if (Int32.Parse(strTag) == 1)
                {
                    blnIsReduceSign = true;
                }
                else
                {
                    blnIsReduceSign = false;
                }
                e.Handled = Util.gFun.AllowTextBoxDecimal(sender, e, Util.gVar.SysPara.AmountDP, blnIsReduceSign);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtPayment_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cleared first, so the text change below does not go through
                // txtPayment_TextChanged; UpdateTotal is called directly instead.
                mblnGotFocusPayment = false;
                string strValue = ((TextBox)sender).Text.Trim();
                if (strValue.Length <= 0) return;
                if (Util.gFun.IsDecimal(strValue) == false) return;
                if (Int32.Parse(((TextBox)sender).Tag.ToString()) == 1)
                {
                    if (strValue.Equals("-")) return;
                    // For a Tag 1 box, a nonzero value without a minus sign is made negative: "25"
                    // becomes "-25", and the totals are recomputed. A value of 0, or one that
                    // already contains "-", is left as it is.
                    if (strValue.Contains("-") == false && decimal.Parse(strValue) != 0)
                    {
                        strValue = "-" + strValue;
                        ((TextBox)sender).Text = strValue;
                        UpdateTotal();
                    }
                }
                // Formatting with group separators happens only for text that passed the decimal
                // check; empty or invalid text is left as typed.
                Util.gFun.ShowNumberGroupSeparatorOnTextBox(sender, Util.gVar.SysPara.AmountDP);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Recomputes the date pickers for the chosen range unless it is 20, the hand-picked
        /// marker, and saves the choice for the next form. It is skipped while a picker has focus,
        /// which is when the change came from dateFrom or dateTo writing 20.
        /// </summary>
        private void cboDateRangeType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int intRangeType;
            try
            {
                if (mblnGotFocusDate) return;
                if (cboDateRangeType.SelectedValue == null) return;
                intRangeType = int.Parse(cboDateRangeType.SelectedValue.ToString());
                if (intRangeType != 20)
                {
                    Util.sysFun.GetDateRangeByTypeForStatement(252, intRangeType, dateFrom, dateTo);
                }
                Util.sysFun.WriteIniByMsgIDAndUser(252, "DATE_RANGE_TYPE", ((ComboBox)sender).SelectedValue.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// After confirmation, removes the rows whose payment parses to 0 and, in edit mode, queues
        /// their stored link rows. Rows with an empty payment stay. The index advances only when a
        /// row is kept, because RemoveAt shifts the next row into the same index; payments 0, 0, 5
        /// remove index 0 twice and then keep the row with 5.
        /// </summary>
        private void btnRemoveDocsWithZeroAmount_Click(object sender, RoutedEventArgs e)
        {
            int intI = 0;
            bool blnChanged = false;
            try
            {
                if (ExistDoc(true) == false) return;
                if (MessageBox.Show(Util.gFun.ReadTextFromLanguage("11315"), Util.gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    return;
                }
                while (intI <= mcolChose.Count - 1)
                {
                    if (mcolChose[intI].Payment != null && mcolChose[intI].Payment.Length > 0 && decimal.Parse(mcolChose[intI].Payment) == 0)
                    {
                        if (mintOpType == 2 && mcolChose[intI].RowIDOfVSDoc != null && mcolChose[intI].RowIDOfVSDoc.Length > 0 && !ExistDocInRemoveList(mcolChose[intI].RowIDOfVSDoc))
                        {
                            mcolRemoved.Add(mcolChose[intI]);
                        }
                        mcolChose.RemoveAt(intI);
                        if (blnChanged == false)
                            blnChanged = true;
                    }
                    else
                    {
                        intI = intI + 1;
                    }
                }
                // Renumbering and totals run only if something was removed.
                if (blnChanged)
                {
                    UpdateSN();
                    UpdateTotal();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnReceiveAllBalanceDue_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                for (int intI = 0; intI < mcolChose.Count; intI++)
                {
                    // Every row's payment becomes its balance due.
                    mcolChose[intI].Payment = mcolChose[intI].BalanceDue;
                }
                UpdateTotal();
                // The pay amount is copied even when the total did not change, which UpdateTotal
                // alone would not do.
                txtActualPay.Text = txtTotalPayment.Text;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// After confirmation, queues all stored link rows in edit mode and then clears the grid,
        /// leaving 0 rows and a total of 0.
        /// </summary>
        private void btnRemoveAllDocs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ExistDoc(true) == false) return;
                if (MessageBox.Show(Util.gFun.ReadTextFromLanguage("11244"), Util.gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    return;
                }
                for (int intI = 0; intI < mcolChose.Count; intI++)
                {
                    if (mintOpType == 2 && mcolChose[intI].RowIDOfVSDoc != null && mcolChose[intI].RowIDOfVSDoc.Length > 0 && !ExistDocInRemoveList(mcolChose[intI].RowIDOfVSDoc))
                    {
                        mcolRemoved.Add(mcolChose[intI]);
                    }
                }
                mcolChose.Clear();
                UpdateTotal();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Reports whether the grid has rows and, when blnShowMsg is true, tells the user it is
        /// empty; the bulk-action buttons stop on false.
        /// </summary>
        private bool ExistDoc(bool blnShowMsg)
        {
            bool blnExist = false;
            try
            {
                blnExist = mcolChose.Count > 0;
                if (blnExist == false && blnShowMsg)
                    MessageBox.Show(Util.gFun.ReadTextFromLanguage("11259"));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnExist;
        }

        /// <summary>
        /// After confirmation, sets every row's payment to "0". UpdateTotal also sets the pay
        /// amount to 0 if the total changed.
        /// </summary>
        private void btnZeroAmount_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ExistDoc(true) == false) return;
                if (MessageBox.Show(Util.gFun.ReadTextFromLanguage("11243"), Util.gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    return;
                }
                for (int intI = 0; intI < mcolChose.Count; intI++)
                {
                    mcolChose[intI].Payment = "0";
                }
                UpdateTotal();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Marks the payment box as being edited so typing updates the totals. Unless the text is
        /// empty or a lone minus, group separators are removed for editing and the text is selected
        /// again after that change.
        /// </summary>
        private void txtPayment_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusPayment = true;
            Util.GridClass.SelectAllText(sender, e);
            string value = ((TextBox)sender).Text.Trim();
            if (value.Length <= 0) return;
            if (value.Equals("-")) return;
            Util.gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
            Util.GridClass.SelectAllText(sender, e);
        }

        private void cboPaymentMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Saves the chosen settlement account per user under the same key that InitCtrls
            // passes to cboLoadPaymentMode.
            if ((sender as ComboBox).SelectedValue != null)
                Util.sysFun.WriteIniByMsgIDAndUser(252, "PAYMENT_MODE", (sender as ComboBox).SelectedValue.ToString());
        }

        private void cboPayer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Saves the chosen payer per user under the same key that InitAsync passes to
            // cboLoadEmployee.
            if ((sender as ComboBox).SelectedValue != null)
                Util.sysFun.WriteIniByMsgIDAndUser(252, "EMPLOYEE", (sender as ComboBox).SelectedValue.ToString());
        }

        /// <summary>
        /// Checking the box after loading applies the full balance to every row now, copies the
        /// total to the pay amount and saves the default.
        /// </summary>
        private void chkDefaultReceiveFullPayment_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading) return;
                for (int intI = 0; intI < mcolChose.Count; intI++)
                {
                    mcolChose[intI].Payment = mcolChose[intI].BalanceDue;
                }
                UpdateTotal();
                txtActualPay.Text = txtTotalPayment.Text;
                Util.sysFun.WriteIniByMsgIDAndUser(252, "DEF_RECEIVE_FULL_PAYMENT", "1");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void chkDefaultReceiveFullPayment_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking only saves the default; the payments already in the grid stay as they
            // are.
            Util.sysFun.WriteIniByMsgIDAndUser(252, "DEF_RECEIVE_FULL_PAYMENT", "0");
        }

        private void dateFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // A date the user picks switches the range type to 20. Changes made while loading, or
            // while the picker lacks focus, leave the range type alone.
            if (mblnIsFirstTimeLoading) return;
            if (mblnGotFocusDate == false) return;
            cboDateRangeType.SelectedValue = 20;
        }

        private void dateFrom_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusDate = true;
        }

        private void dateFrom_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusDate = false;
        }
        private void dateTo_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusDate = true;
        }

        private void dateTo_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusDate = false;
        }

        /// <summary>
        /// Opens the rate dialog for users with EditExRate or admin rights, passing moCSCurreny.
        /// After the modal dialog closes, the rate is read back from the same object and shown, or
        /// left empty when it is 0.
        /// </summary>
        private void HandleModfiyExRate()
        {
            try
            {
                if (Util.gVar.gUser.EditExRate == 1 || Util.gVar.gUser.IsAdmin == 1)
                {
                    Settings.CurrencyChangeExRateFromDoc window = new Settings.CurrencyChangeExRateFromDoc()
                    {
                        Owner = (MainWindow)Window.GetWindow(this)
                    };

                    window.InitAsync(252, moCSCurreny, moCS, null);
                    window.ShowDialog();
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

        private void grd_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Leaves wheel events unhandled so other handlers, including the outer scroll viewer,
            // still receive them.
            e.Handled = false;
        }

        private void scrMain_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The page scrolls only when no drop-down is open, so the wheel can scroll an open
            // list instead.
            if (!IsDropDownOpen())
            {
                Util.sysFun.ScrollViewerPreviewMouseWheel(sender, e);
            }
        }

        private bool IsDropDownOpen()
        {
            bool blnIsDropDownOpen = false;
            try
            {
                if (cboSupplier.IsDropDownOpen) return true;
                if (cboYear.IsDropDownOpen) return true;
                if (cboMonth.IsDropDownOpen) return true;
                if (cboDateRangeType.IsDropDownOpen) return true;
                if (cboPaymentMode.IsDropDownOpen) return true;
                if (cboPayer.IsDropDownOpen) return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnIsDropDownOpen;
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clears this form, resets its date, and asks the main window to open form 252 in
                // mode 1.
                ClearData();
                dateVoucher.SelectedDate = DateTime.Now;
                int intFormID = 252;
                var window = (MainWindow)Window.GetWindow(this);
                window.OpenTab(sender, e, intFormID, 1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            Util.sysFun.CopyGridCell(e, grd);
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            Util.gVar.SmallTooltip.IsOpen = false;
        }

        private void cboSupplier_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typing opens the drop-down so the search results are visible.
            if (((ComboBox)sender).IsDropDownOpen == false) ((ComboBox)sender).IsDropDownOpen = true;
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

        private async void btnExport_Click(object sender, RoutedEventArgs e)
        {
            await HandlePrint(sender, e, 3);
        }

        private void dateTo_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same rule as dateFrom: only a date picked by the user while the picker has focus
            // switches the range type to 20.
            if (this.mblnIsFirstTimeLoading) return;
            if (mblnGotFocusDate == false) return;
            cboDateRangeType.SelectedValue = 20;
        }

        /// <summary>
        /// Requires a supplier and a keyword, then appends the matching documents with TAG_ADD
        /// without asking, even in edit mode, because the rows already shown are kept.
        /// </summary>
        private async void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsValidSupplier())
                {
                    return;
                }
                if (txtKeywords.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(Util.gFun.ReadTextFromLanguage("11248"));
                    return;
                }
                await LoadReceiveItems(2);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
