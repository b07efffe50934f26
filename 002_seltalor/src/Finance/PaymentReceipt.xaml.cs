/*
 * Records a customer payment receipt and spreads it across the customer's outstanding sales
 * invoices, which are rows of the sb table. InitAsync prepares the controls and, by op type,
 * either starts a blank add (1) or loads an existing receipt for edit (2) or view (3): LoadRP
 * reads the header and LoadSB reads the linked invoices. mcolChose is the grid's row list, and
 * mcolRemoved collects already linked rows the user drops so that Save can delete their links.
 * Save validates the form, then in one MySQL transaction writes the receipt and money_io rows, the
 * receive_payement_vs_invoice links or the sales-order deposit, and recalculates invoice received
 * amounts before committing. UpdateTotal keeps the totals and the amount received in step with row
 * payments, and an MD5 fingerprint from GetFlagForNeedSave tells HandlePrint whether an edited
 * receipt has unsaved changes. Many handlers do nothing while mblnIsFirstTimeLoading is still
 * true, which lasts until UserControl_Loaded runs.
 */
using MaterialDesignThemes.Wpf;
using MySqlConnector;
using System;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Finance
{
    /// <summary>
    /// Interaction logic for PaymentReceipt.xaml
    /// </summary>
    public partial class PaymentReceipt : UserControl
    {
        /// <summary>
        /// Rows shown in grd, which InitCtrls binds to this list; each row is an invoice with the
        /// payment this receipt applies to it. UpdateSN keeps SN values at 1..Count after removals,
        /// and imgRemove_MouseLeftButtonDown finds a row by matching its SN to the remove image's
        /// Tag.
        /// </summary>
        private ObservableCollection<Util.DocPaymentClass> mcolChose = new ObservableCollection<Util.DocPaymentClass>();
        /// <summary>
        /// Rows taken out of the grid in edit mode (op type 2) that already had a link row in
        /// receive_payement_vs_invoice, so RowIDOfVSDoc is set. SaveInvoicePayment deletes those
        /// link rows, and GetAllSBID adds their invoices to the recalculation.
        /// ExistInvoiceInRemoveList keeps a row id from being queued twice.
        /// </summary>
        private ObservableCollection<Util.DocPaymentClass> mcolRemoved = new ObservableCollection<Util.DocPaymentClass>();
        private ObservableCollection<Util.DocPaymentClass> mcolOringal = new ObservableCollection<Util.DocPaymentClass>();


        /// <summary>
        /// Customer list bound to cboCustomer. LoadCustomers fills it from the global customer
        /// collection, and the key-up and mouse-down handlers search it.
        /// </summary>
        private ObservableCollection<Util.CSClass> mcolCustomers = new ObservableCollection<Util.CSClass>();
        // Customer whose invoices the grid lists.
        private string mstrCSIDOfRows;

        //Index
        private const int INDEX_DATE = 2;
        /// <summary>
        /// Positions in grd.Columns whose headers InitCtrls replaces with language text when the
        /// international flag is off. They index the columns directly, so reordering the grid
        /// columns changes which headers are replaced.
        /// </summary>
        private const int INDEX_NO = 3;
        private const int INDEX_AMOUNT = 4;

        //Global variables
        private int mintOpType = -1;
        /// <summary>
        /// Receipt id (receipt.receipt_id) being edited or viewed. InitAsync sets it for op types 2
        /// and 3, and Save sets it after a committed add. HandlePrint uses it to reread the stored
        /// receipt, and ChangeFromAddToEdit uses it to reopen the receipt in edit mode.
        /// </summary>
        private string mstrRPID;
        /// <summary>
        /// Source document type and id, read from receipt.from_doc_type and from_doc_id by LoadRP;
        /// the initial −1 means there is none. They drive SetVisible, SetEnable and
        /// ShowFromDocType, pick the link type matched in LoadSB, and decide whether Save takes the
        /// sales-order deposit path.
        /// </summary>
        private int mintFromDocType=-1;
        private int mintFromDocID=-1;

        /// <summary>
        /// money_io row belonging to this receipt. LoadRP finds it, and SaveReceivePayment uses it
        /// as the key of the money_io update in edit mode.
        /// </summary>
        private string mstrRowIDMoneyIO;
        /// <summary>
        /// Cache filled by GetAllSBIDOfSO. Once it is set, later calls return it without querying
        /// again.
        /// </summary>
        private string mstrAllSBIDOfSO;
        private DateTime mDateTimePayment;

        //Operations for db
        private const int TAG_SEARCH = 1;
        /// <summary>
        /// Modes for LoadSB: 1 reloads by date range, 2 appends invoices matching the keyword box,
        /// and 3 reads the invoices already linked to a receipt. The value 3 is also compared with
        /// op types in SetEnable, SetVisible and Permission, so those branches apply to op type 3.
        /// </summary>
        private const int TAG_ADD = 2;
        private const int TAG_EDIT = 3;
        /// <summary>
        /// MD5 fingerprints from GetFlagForNeedSave. The old one is taken after an edit is loaded
        /// or saved, and the new one when NeedSave checks again; unequal values mean unsaved
        /// changes.
        /// </summary>
        private string mstrOldFlagSave;
        private string mstrNewFlagSave;

        /// <summary>
        /// These flags are true while a payment cell or a date picker holds focus.
        /// txtPayment_TextChanged recalculates only for typed input, and the date handlers use the
        /// date flag to tell user edits apart from changes made by the range combo.
        /// </summary>
        private bool mblnGotFocusPayment;
        private bool mblnGotFocusDate;
        /// <summary>
        /// Stays true until UserControl_Loaded finishes, so handlers raised while InitAsync fills
        /// the controls return early or skip their syncing.
        /// </summary>
        private bool mblnIsFirstTimeLoading = true;
        /// <summary>
        /// Last key event from the customer box. cboCustomer_PreviewMouseLeftButtonDown replays it
        /// once to run a search that was typed but not confirmed with Return.
        /// </summary>
        private KeyEventArgs mLastKeyEventSearch;
        private Util.CSClass moCS;
        /// <summary>
        /// Currency of the current customer. It is passed to the exchange-rate dialog, supplies the
        /// symbol shown on every row and label, and provides the currency id and rate that Save
        /// writes.
        /// </summary>
        private Util.CurrencyClass moCSCurreny = new Util.CurrencyClass();
        public PaymentReceipt()
        {
            InitializeComponent();
        }

   
        //Init...
        public async Task InitAsync(int intOpType, string strRpid=null, string strCustomerID=null,string strInvoiceNo=null)
        {
            // Prepares the screen for op type intOpType: 1 is add, and 2 or 3 opens receipt
            // strRpid. The order matters. InitCtrls resets the row lists and bindings before any
            // load. LoadRP must run before LoadSB so that mintFromDocType and the customer
            // selection are known, and the fingerprint is taken only after the rows are in.
            // Permission, SetVisible, SetEnable and ShowFromDocType run last because they read
            // mintOpType and mintFromDocType. Any exception is shown in a message box, and the
            // remaining setup steps are skipped.
            try
            {
                mintOpType = intOpType;

                await InitCtrls();

                Util.sysFun.SetSaveButtonContent(btnSave, intOpType);

                await Util.EmployeeClass.cboLoadEmployee(cboPayee, 250, "EMPLOYEE", intOpType==1, true, true, false, false, false, true);

                // Asks sysFun whether the customer list needs a reload only while the global flag
                // is false, so a reload request that is already pending is never cleared here.
                if(!Util.gVar.NeedReloadCustomerComboBox)
                {
                    Util.gVar.NeedReloadCustomerComboBox = await Util.sysFun.NeedReloadCS(true);
                }

                //For Add
                if (mintOpType == 1)
                {
                    dateVoucher.SelectedDate = DateTime.Now;

                    //If from customer history
                    if (strCustomerID != null)
                    {
                        // Add opened for a given customer: loads the customer list, selects the
                        // customer, and loads its currency (taken from the combo item because true
                        // is passed), receivable balance and payment terms. This block itself
                        // loads no invoices unless strInvoiceNo is also given.
                        await LoadCustomers(false, Util.gVar.NeedReloadCustomerComboBox);

                        cboCustomer.SelectedValue = strCustomerID;
                        HandleCurrency(cboCustomer.SelectedValue.ToString(), true);
                        CustomerDebt(strCustomerID);
                        await GetPaymentTerms(strCustomerID);
                    }

                    //If from ready to pay
                    if (strInvoiceNo != null)
                    {
                        // Add opened for one invoice: the number goes into the keyword box, and
                        // LoadSB appends the matching outstanding invoices of the selected
                        // customer. The amount received then copies the new total, so the receipt
                        // pays exactly those rows. If no customer is selected, LoadSB returns
                        // without rows.
                        txtKeywords.Text = strInvoiceNo;
                        await LoadSB(2);
                        txtAmountReceived.Text = txtTotalPayment.Text;
                    }
                }
                //For Edit or View
                else if (mintOpType == 2 || mintOpType == 3)
                {
                    // Edit or view: LoadRP fills the header, the source-document fields and the
                    // customer. HandleCurrency receives false, so the currency LoadRP read from
                    // the receipt is kept unless its id is −1.
                    mstrRPID = strRpid;
                    await LoadRP(strRpid);
                    if (cboCustomer.SelectedValue != null)
                    {
                        HandleCurrency(cboCustomer.SelectedValue.ToString(), false);
                        await GetPaymentTerms(cboCustomer.SelectedValue.ToString());
                    }

                    // Invoice rows are read only when the source document type is not 23.
                    // Otherwise LoadSB(3) lists the receive_payement_vs_invoice rows linked to
                    // this receipt.
                    if (mintFromDocType != 23)
                    {
                        await LoadSB(3, strRpid);
                    }

                    if (cboCustomer.SelectedValue != null)
                    {
                        CustomerDebt(cboCustomer.SelectedValue.ToString());
                    }

                    //For check wehter data has been modified
                    mstrOldFlagSave = GetFlagForNeedSave();
                }

                //Check Permission
                Permission();

                //Set visible option
                SetVisible(mintFromDocType, intOpType);

                //Set enable option
                SetEnable(mintFromDocType, intOpType);

                //For sales object
                await ShowFromDocType(mintFromDocType);
               

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }


        //Call by mainwindow
        public string GetRPID()
        {
            // Read by the main window. It is null until a receipt is loaded or first saved.
            return mstrRPID;
        }

        //Call by mainwindow
        public int GetOPType()
        {
            return mintOpType;
        }


        /// <summary>
        /// Forces a fresh read of customers from the database, with the wait cursor shown during
        /// the load.
        /// </summary>
        private async void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            await LoadCustomers(true, true);
        }

        private void grd_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = false;
        }

        /// <summary>
        /// Scrolls the page only when none of the listed combo boxes has its drop-down open, so the
        /// wheel acts on an open list instead of the page.
        /// </summary>
        private void scrMain_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!IsDropDownOpen())
            {
                Util.sysFun.ScrollViewerPreviewMouseWheel(sender, e);
            }
        }
        /// <summary>
        /// Returns true at the first of the six combo boxes that reports an open drop-down. If an
        /// exception occurs, it is shown and false is returned.
        /// </summary>
        private bool IsDropDownOpen()
        {
            bool blnResult = false;
            try
            {
                if (cboCustomer.IsDropDownOpen)
                    return true;
                if (cboYear.IsDropDownOpen)
                    return true;
                if (cboMonth.IsDropDownOpen)
                    return true;
                if (cboDateRangeType.IsDropDownOpen)
                    return true;
                if (cboPaymentMode.IsDropDownOpen)
                    return true;
                if (cboPayee.IsDropDownOpen)
                    return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnResult;
        }
        /// <summary>
        /// Opens the dialog only for users with the exchange-rate edit right or for admins. The
        /// dialog receives moCSCurreny, and after the modal ShowDialog returns, the rate is read
        /// back from that object. A rate of 0 is shown as an empty box rather than as 0.
        /// </summary>
        private void HandleModfiyExRate()
        {
            try
            {
                if (Util.gVar.gUser.EditExRate == 1 || Util.gVar.gUser.IsAdmin == 1)
                {
                    Settings.CurrencyChangeExRateFromDoc winChangeExRatePerDoc = new Settings.CurrencyChangeExRateFromDoc();
                    //Ref value
                    winChangeExRatePerDoc.Owner = Window.GetWindow(this) as MainWindow;
                    winChangeExRatePerDoc.InitAsync(250, moCSCurreny, moCS,null);
                    winChangeExRatePerDoc.ShowDialog();

                    if(moCSCurreny.ExRate==0)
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

        /// <summary>
        /// Resets the screen for a fresh load. It clears both row lists, fills the time, year,
        /// month, date-range and payment-mode combos, binds grd to mcolChose, restores saved
        /// preferences, and sets labels according to the international flag. It does not touch
        /// mcolCustomers or the customer selection.
        /// </summary>
        private async Task InitCtrls()
        {
             
            try
            {
                mcolChose.Clear();
                mcolRemoved.Clear();
             

                Util.gFun.cboLoadTime(cboHour, cboMinute, cboSecond, false);
                Util.sysFun.cboLoadYearAccountPeriod(cboYear);
                Util.sysFun.cboLoadMoth(cboMonth);

                cboYear.SelectedValue = Util.gFun.GetCurYear();
                cboMonth.SelectedValue = DateTime.Now.Month.ToString();

                dateVoucher.SelectedDate = DateTime.Now;

                // Setting the source to null first forces the grid to rebind, even when mcolChose
                // is already its source.
                grd.ItemsSource = null;
                grd.ItemsSource = mcolChose;

                //Load date range
                Util.sysFun.cboLoadDateRangeForStatement(cboDateRangeType, Util.gVar.DateRangeCompareType.TODAY);


                //Read from memory
                int intDateRangeType = int.Parse(Util.sysFun.ReadIniByMsgIDAndUser(250, "DATE_RANGE_TYPE", ((int)Util.gVar.DateRangeCompareType.CURRENT_WEEK).ToString()));
                // Applies the saved range type, which defaults to CURRENT_WEEK. If the saved value
                // matches no item, the selection stays null and CURRENT_WEEK is used instead.
                cboDateRangeType.SelectedValue = intDateRangeType.ToString();
                if (cboDateRangeType.SelectedValue == null)
                {
                    cboDateRangeType.SelectedValue = (int)Util.gVar.DateRangeCompareType.CURRENT_WEEK;
                    intDateRangeType = (int)Util.gVar.DateRangeCompareType.CURRENT_WEEK;
                }

                //Handle Custom type
                if (intDateRangeType == (int)Util.gVar.DateRangeCompareType.CUSTOM)
                {
                    // No dates are read back for a saved CUSTOM range, so this month's range fills
                    // the date pickers while the combo still shows CUSTOM.
                    intDateRangeType = (int)Util.gVar.DateRangeCompareType.THIS_MONTH;
                }

                Util.sysFun.GetDateRangeByTypeForStatement(250, intDateRangeType, dateFrom, dateTo);

                //Load payment
                await Util.PaymentModeClass.cboLoadPaymentMode(cboPaymentMode, 250, "PAYMENT_MODE", false, false);

                string strSBName;
                string strKeywordHint;
                // The international flag picks the language text ids for the invoice label and the
                // keyword hint. LoadSB uses the same flag to decide which number column the
                // keyword is matched against.
                if (Util.gVar.gblnIsInstalledInternationalSW)
                {
                    strSBName = Util.gFun.ReadTextFromLanguage("11232");
                    strKeywordHint = Util.gFun.ReadTextFromLanguage("11287");
                }
                else
                {
                    strSBName = Util.gFun.ReadTextFromLanguage("11233");
                    strKeywordHint = Util.gFun.ReadTextFromLanguage("11288");
                }
                txtUnpaidInvoice.Text = strSBName;
                HintAssist.SetHint(txtKeywords, strKeywordHint);
                txtAccountsReceivable.Text = null;

                //Load default payment method
                if (int.Parse(Util.sysFun.ReadIniByMsgIDAndUser(250, "DEF_RECEIVE_FULL_PAYMENT", "1")) == 1)
                {
                    // When nothing is saved, the full-payment preference defaults to "1", which
                    // means checked. The Checked handler ignores this assignment during first
                    // load, so existing rows are not rewritten.
                    chkDefaultReceiveFullPayment.IsChecked = true;
                }
                else
                {
                    chkDefaultReceiveFullPayment.IsChecked = false;
                }

                //For international sw
                if (!Util.gVar.gblnIsInstalledInternationalSW)
                {
                    // Headers are replaced only when the international flag is off; the INDEX_*
                    // constants give the column positions.
                    grd.Columns[INDEX_DATE].Header = Util.gFun.ReadTextFromLanguage("11337");
                    grd.Columns[INDEX_NO].Header = Util.gFun.ReadTextFromLanguage("10787");
                    grd.Columns[INDEX_AMOUNT].Header = Util.gFun.ReadTextFromLanguage("11338");
                }

                txtPrimary.Text = Util.gVar.PrimaryCurrency.CurrencyCode;

                // HandleCurrency calls this again once the customer's currency is known, so the
                // exchange-rate controls follow the actual currency.
                Util.CurrencyClass.SetVisibleCurrency(mintOpType, (int)Util.gVar.enumDocCategory.SALES, imgModifyExRate, spExRateAndEdit, spWholeExRate, cboCustomer, moCSCurreny);

                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sums the Payment text of every row, skipping null or empty values, and writes the row
        /// count and the total formatted with AmountDP decimals. decimal.Parse with its default
        /// number style accepts group separators, so formatted values parse back: for example, rows
        /// of "1,200.00" and "-50" give 1150. After first load, any change in the total also
        /// overwrites the amount received, so a value typed there is replaced whenever the row
        /// payments change the sum.
        /// </summary>
        private void UpdateTotal()
        {
            int intI;
            decimal dbTotalPayment = 0;
            decimal dbOldTotalPayment = 0;
            try
            {
                // The previous total is read before the label is rewritten so that the comparison
                // below can detect a change.
                dbOldTotalPayment = decimal.Parse(txtTotalPayment.Text);
                for (intI = 0; intI < mcolChose.Count; intI++)
                {
                    if (mcolChose[intI].Payment != null && mcolChose[intI].Payment.Length > 0)
                    {
                        dbTotalPayment += decimal.Parse(mcolChose[intI].Payment);
                    }

                }

                txtTotalRows.Text = mcolChose.Count.ToString();
                txtTotalPayment.Text = Util.gFun.Thousands(dbTotalPayment, Util.gVar.SysPara.AmountDP);

                //FIx total amount received when load sb invoice added manually.
                if (!mblnIsFirstTimeLoading)
                {
                    if(dbTotalPayment!=dbOldTotalPayment)
                    {
                        txtAmountReceived.Text = txtTotalPayment.Text;
                    }
                  
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Queries the selected customer's invoices from sb and fills mcolChose. intTag picks the
        /// filter: TAG_SEARCH uses the date pickers, TAG_ADD uses the keyword box, and TAG_EDIT
        /// uses the link rows of receipt strRpid. Every mode except TAG_ADD clears the list first;
        /// TAG_ADD appends and skips invoices already listed. MySQL FORMAT returns the amounts with
        /// AmountDP decimals in the user's locale, so the row strings are display text. Returns
        /// silently when no customer is selected.
        /// </summary>
        private async Task LoadSB(int intTag,string strRpid=null)
        {
            bool blnHasData = false;
            try
            {
                //If no selection
                if (cboCustomer.SelectedValue == null)
                {
                    return;
                }

                string strCustomerID = cboCustomer.SelectedValue.ToString();
                string strKeywords;
                bool blnDocNoUses_InvoiceNo;

                if (intTag != TAG_ADD)
                {
                    mcolChose.Clear();
                }

                //Get column name
                string sql = "select distinct sb.sbid,sb.voucher_date,is_return,DATE_FORMAT(sb.voucher_date, '%Y-%m-%d') as voucher_date_new";

                // With the international flag on, doc_no is the invoice number for sales and the
                // voucher number for returns (is_return not 0); with the flag off it is always the
                // voucher number. blnDocNoUses_InvoiceNo carries this choice into the keyword
                // filter.
                if (Util.gVar.gblnIsInstalledInternationalSW)
                {
                    blnDocNoUses_InvoiceNo = true;
                    sql += ",if(is_return=0,sb.invoice_no,sb.voucher_no) as doc_no ";
                }
                else
                {
                    blnDocNoUses_InvoiceNo = false;
                    sql += ",sb.voucher_no as doc_no ";
                }
                // The balance due rounds both amounts to AmountDP before subtracting and then
                // formats the result. For example, with 2 decimals, a total of 100.004 and 40.001
                // received give 100.00 − 40.00 = 60.00.
                sql += " ,FORMAT(sb.total_amount_after_discount," + Util.gVar.SysPara.AmountDP.ToString() + "," + Util.gFun.GetMySQLLocale() + ") as total_amount_new "+
                    ",FORMAT(sb.amount_received," + Util.gVar.SysPara.AmountDP.ToString() + "," + Util.gFun.GetMySQLLocale() + ") as total_paid_new "+
                    ",FORMAT(round(sb.total_amount_after_discount," + Util.gVar.SysPara.AmountDP.ToString() + ")-round(sb.amount_received," + Util.gVar.SysPara.AmountDP.ToString() + ")," + Util.gVar.SysPara.AmountDP.ToString() + "," + Util.gFun.GetMySQLLocale() + ") as balance_due";

                //Handle payment field data
                if (intTag == TAG_EDIT)
                {
                    // Only edit mode reads from a link row. The other modes return a 0 payment and
                    // an empty row id, which are set per row below.
                    sql += ",FORMAT(receive_payement_vs_invoice.payment," + Util.gVar.SysPara.AmountDP.ToString() + "," + Util.gFun.GetMySQLLocale() + ") as payment_new" +
                        ",receive_payement_vs_invoice.row_id as row_id_for_rs_invoice";
                }
                else
                {
                    sql += ", 0 as payment_new" +
                        ",CAST('' AS CHAR(50)) as row_id_for_rs_invoice";
                }
                sql += " from sb  ";



                //Join table
                if (intTag == TAG_EDIT)
                {
                    sql += " inner join receive_payement_vs_invoice " +
                        " on receive_payement_vs_invoice.sbid=sb.sbid and receive_payement_vs_invoice.from_doc_type_id=";
                    // Link rows are matched on the source document type when the receipt came from
                    // one, and otherwise on the Receipt voucher type, which is the type
                    // SaveInvoicePayment writes.
                    if (mintFromDocType > 0)
                    {
                        sql += mintFromDocType.ToString();
                    }
                    else
                    {
                        sql += ((int)Util.gVar.VoucherType.Receipt).ToString();
                    }
                }

                // Every mode is limited to the selected customer and the current owner id.
                sql += " where sb.customer_id=" + strCustomerID +
                    " and sb.owner_id=" + Util.gVar.gstrOwnerID;

                if (intTag == TAG_EDIT)
                {
                    sql += " and receive_payement_vs_invoice.rpid=" + strRpid;
                }
                else
                {
                    // TAG_ADD trims the keyword, lowers its case and matches it with SqlLike
                    // against the invoice or voucher number. An empty keyword adds no filter, but
                    // btnAdd_Click refuses to call LoadSB with one.
                    if (intTag == TAG_ADD)
                    {
                        strKeywords = txtKeywords.Text.Trim().ToLower();
                        if (strKeywords.Length > 0)
                        {
                            if (blnDocNoUses_InvoiceNo)
                            {
                                sql += " and (sb.invoice_no like " + Util.gFun.SqlLike(strKeywords) + " or sb.voucher_no like " + Util.gFun.SqlLike(strKeywords) + " )";
                            }
                            else
                            {
                                sql += " and sb.voucher_no like " + Util.gFun.SqlLike(strKeywords);
                            }
                        }
                    }
                    else
                    {
                        // Search mode bounds voucher_date by each picker that has a date. The
                        // flags passed to FormatDateTime differ between the start bound and the
                        // end bound.
                        if (dateFrom.SelectedDate != null)
                        {
                            sql += " and sb.voucher_date>=" + Util.gFun.SngQuote(Util.gFun.FormatDateTime(dateFrom.SelectedDate.Value, false, true));
                        }

                        if (dateTo.SelectedDate != null)
                        {
                            sql += " and sb.voucher_date<=" + Util.gFun.SngQuote(Util.gFun.FormatDateTime(dateTo.SelectedDate.Value, true, false));
                        }
                    }
                }

                //Outstanding
                if (mintOpType == 1)
                {
                    // In add mode only invoices with something left to pay are listed. Comparing
                    // absolute values also covers negative amounts: for example, a total of −80
                    // and −30 received give 80 − 30 = 50 > 0, so the invoice is kept.
                    sql += " and  (abs(sb.total_amount_after_discount)-abs(sb.amount_received))>0 ";
                }

                sql += " order by sb.voucher_date asc ";

                // Serial numbers continue from the rows already listed, so appended invoices are
                // numbered Count+1 onward.
                int intI = mcolChose.Count;
                bool blnAdd;
                using (MySqlConnection conn = await Util.MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            while (await dr.ReadAsync())
                            {
                                blnAdd = true;
                                // blnHasData records that the query returned any row, even when
                                // every row was already listed. The no-data message therefore
                                // appears only for an empty result.
                                if (!blnHasData)
                                {
                                    blnHasData = true;
                                }

                                //Check exist in the list
                                if (intTag == TAG_ADD && ExistSBID(dr["sbid"].ToString()))
                                {
                                    blnAdd = false;
                                }

                                if (blnAdd)
                                {
                                    intI++;
                                    Util.DocPaymentClass oDP = new Util.DocPaymentClass();
                                    oDP.SN = intI;
                                    oDP.Date = Util.gFun.StrToDate(dr["voucher_date_new"].ToString()).ToShortDateString();
                                    oDP.DocNo = dr["doc_no"].ToString();
                                    oDP.SBID = dr["sbid"].ToString();
                                    oDP.IsReturn = int.Parse(dr["is_return"].ToString());

                                    // Have to check here if it is a add new doc for edit window
                                    // if not check here, it will be check to has row_id in the list but not query the database.
                                    if (intTag == TAG_EDIT)
                                    {
                                        // Only rows loaded in TAG_EDIT mode carry a link row id.
                                        // New rows keep null, which later makes SaveInvoicePayment
                                        // insert them instead of updating them.
                                        oDP.RowIDOfVSDoc = dr["row_id_for_rs_invoice"].ToString();
                                    }
                                    else
                                    {
                                        oDP.RowIDOfVSDoc = null;
                                    }

                                    oDP.Amount = dr["total_amount_new"].ToString();
                                    oDP.AmountReceived = dr["total_paid_new"].ToString();
                                    oDP.BalanceDue = dr["balance_due"].ToString();
                                    if (intTag == TAG_EDIT)
                                    {
                                        oDP.Payment = dr["payment_new"].ToString();
                                    }
                                    else
                                    {
                                        //Receive full payment
                                        if (chkDefaultReceiveFullPayment.IsChecked == true)
                                        {
                                            // Rows outside edit mode default to their whole
                                            // balance due when full payment is checked, and to 0
                                            // otherwise.
                                            oDP.Payment = oDP.BalanceDue;
                                        }
                                        else
                                        {
                                            oDP.Payment = "0";
                                        }
                                    }

                                    // View mode (op type 3) makes rows read-only. The remove
                                    // button is hidden when the receipt came from a source
                                    // document, and otherwise it follows IsEnabled.
                                    oDP.IsEnabled = (mintOpType != 3);
                                    if (intTag == TAG_EDIT)
                                    {
                                        oDP.IsNewAdded = false;
                                    }
                                    else
                                    {
                                        oDP.IsNewAdded = true;
                                    }

                                    if (mintFromDocType > 0)
                                    {
                                        oDP.IsVisibleRemoveBtn = false;
                                    }
                                    else
                                    {
                                        oDP.IsVisibleRemoveBtn = oDP.IsEnabled;
                                    }
                                    oDP.CurrencySymbol = moCSCurreny.CurrencySymbol;
                                    mcolChose.Add(oDP);
                                }
                            }
                        }
                    }
                }

                // An add that matches nothing shows a message and returns before the rebind and
                // UpdateTotal. The finally block still selects the keyword text for the next
                // entry.
                if (intTag == TAG_ADD && (!blnHasData))
                {
                    MessageBox.Show(Util.gFun.ReadTextFromLanguage("30239"));
                    return;
                }

                // Rebinding and UpdateTotal refresh the count and the total; during first load the
                // amount received is left unchanged.
                grd.ItemsSource = mcolChose;
                UpdateTotal();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (intTag == TAG_ADD)
                {
                    txtKeywords.SelectAll();
                }
            }
        }


        /// <summary>
        /// Loads receipt strRpid into the header fields with two queries on one connection. The
        /// first reads the receipt joined to its money_io row, plus its currency when
        /// multi-currency sales is on. The second reads that money_io row again for its row id,
        /// date and remark, and the remark overwrites the description. Afterwards the customer list
        /// is loaded and the receipt's customer selected. With an empty id, no query runs and the
        /// selection is set to null.
        /// </summary>
        private async Task LoadRP(string strRpid)
        {
            string sql;
            string strCustomerID = null;
            try
            {

                //To edit
                if (strRpid != null && strRpid.Length > 0)
                {
                    sql = "select receipt.*,money_io.remark as desc_new,receipt.ex_rate as ex_rate_new ";
                    if (Util.gVar.SysPara.EnableMCurrencySales)
                    {
                        sql += ",currency.*,DATE_FORMAT(updated_date_ex_rate, '%Y-%m-%d %H:%i:%s') as date_new ";
                    }
                    sql += " from receipt " +
                    " inner join money_io on money_io.voucher_id=receipt.receipt_id and money_io.voucher_type_id=" + ((int)(Util.gVar.VoucherType.Receipt)).ToString();

                    if (Util.gVar.SysPara.EnableMCurrencySales)
                    {
                        sql+= " left join currency on currency.row_id=receipt.currency_id ";
                    }

                    sql += " where receipt.receipt_id=" + strRpid;

                    using (MySqlConnection conn = await Util.MySqlUtil.GetOpenConnectionAsync())
                    {
                        using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                        {
                            cmd.CommandTimeout = 100;
                            using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                            {
                                if (await dr.ReadAsync())
                                {
                                    // These set the source-document state that InitAsync, LoadSB
                                    // and Save branch on later.
                                    mintFromDocType = int.Parse(dr["from_doc_type"].ToString());
                                    mintFromDocID = int.Parse(dr["from_doc_id"].ToString());

                                    // The voucher time goes to the hour, minute and second combos,
                                    // which Save uses to rebuild the date and time when an edit is
                                    // saved.
                                    DateTime dateVoucher = Convert.ToDateTime(dr["voucher_date"]);
                                    Util.gFun.ShowTime(cboHour, cboMinute, cboSecond, dateVoucher);
                                    this.dateVoucher.SelectedDate = dateVoucher;

                                    // Save stores the account period as year-month-01, so only the
                                    // year and month are read back here.
                                    dateVoucher = Convert.ToDateTime(dr["account_period"]);
                                    cboYear.SelectedValue = dateVoucher.Year.ToString();
                                    cboMonth.SelectedValue = dateVoucher.Month.ToString();

                                    txtVoucherNo.Text = dr["voucher_no"].ToString();

                                    strCustomerID = dr["customer_id"].ToString();

                                    txtAmountReceived.Text = Util.gFun.Thousands(decimal.Parse(dr["total_amount"].ToString()), Util.gVar.SysPara.AmountDP);

                                    cboPaymentMode.SelectedValue = dr["payment_mode_id"].ToString();

                                    cboPayee.SelectedValue = dr["payee_id"].ToString();

                                    if (!(dr["desc_new"] is DBNull))
                                    {
                                        txtDesc.Text = dr["desc_new"].ToString();
                                    }


                                    // Copies the currency and rate stored with the receipt into
                                    // moCSCurreny, so an opened receipt shows its saved rate.
                                    Util.CurrencyClass.SetCurrencyOfDocByDr(250, dr, moCSCurreny);
                                }
                            }

                            //Get money io info
                            mstrRowIDMoneyIO = null;
                            sql = "select row_id,remark,voucher_date  from money_io " +
                            " where owner_id = " + Util.gVar.gstrOwnerID +
                            " and voucher_type_id=" + ((int)(Util.gVar.VoucherType.Receipt)).ToString() +
                            " and voucher_id=" + strRpid;

                            // The command is reused for the second query after the first reader
                            // has been disposed, because a MySqlConnector connection allows only
                            // one open reader at a time.
                            cmd.Connection = conn;
                            cmd.CommandText = sql;
                            using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                            {
                                if (await dr.ReadAsync())
                                {
                                    mDateTimePayment = Convert.ToDateTime(dr["voucher_date"]);
                                    txtDesc.Text = dr["remark"].ToString();
                                    mstrRowIDMoneyIO = dr["row_id"].ToString();
                                }
                            }
                        }
                    }
                }

                // Loads customers without forcing a database read unless the global flag asks for
                // one. CheckIfNeedReloadCS then reloads from the database if the receipt's
                // customer could not be selected.
                await LoadCustomers(false, Util.gVar.NeedReloadCustomerComboBox);

                cboCustomer.SelectedValue = strCustomerID;
                await CheckIfNeedReloadCS(strCustomerID);
                // Records whose invoices the grid now holds, so cboCustomer_SelectionChanged can
                // ignore a reselection of the same customer.
                mstrCSIDOfRows = strCustomerID;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Calls Save with its defaults: the cursor is reset, the form is cleared after an add, and
        /// a success message is shown.
        /// </summary>
        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            await Save();
        }

        /// <summary>
        /// Empties the rows, the totals, the receivable and payment terms text, and the
        /// description. The customer, payee, payment mode and dates stay selected, so another
        /// receipt for the same customer can follow.
        /// </summary>
        private void ClearData()
        {
            try
            {
                txtAccountsReceivable.Text = "";
                txtPaymentTerms.Text = "";
                mcolChose.Clear();
                mcolRemoved.Clear();

                txtTotalRows.Text = "0";
                txtAmountReceived.Text = "0";
                txtTotalPayment.Text = "0";
                txtDesc.Text = "";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Sets moCSCurreny for customer strCSID and shows its code, symbol and rate. With
        /// multi-currency sales on and blnLoadDefaultCSCurrency true, the currency is taken from
        /// the selected combo item. If the id is still −1, it is loaded from the database; a null
        /// result shows a message and returns before any label changes. Because the method is async
        /// void, callers continue before that lookup finishes.
        /// </summary>
        private async void HandleCurrency(string strCSID, bool blnLoadDefaultCSCurrency)
        {
            try
            {
                if (Util.gVar.SysPara.EnableMCurrencySales)
                {
                    if (blnLoadDefaultCSCurrency)
                    {
                        Util.CurrencyClass.GetCSCurrencyFromComboBox((int)Util.gVar.enumDocCategory.SALES, cboCustomer, ref moCSCurreny);
                    }

                    if (moCSCurreny.CurrencyID == -1)
                    {
                        var oLoadedCurrency = await Util.CurrencyClass.LoadCurrencyOfCustomer(strCSID);
                        if (oLoadedCurrency == null)
                        {
                            MessageBox.Show(Util.gFun.ReadTextFromLanguage("11685"));
                            return;
                        }
                        moCSCurreny = oLoadedCurrency;
                    }

                    // The primary currency always shows rate 1. Another currency with rate 0 shows
                    // an empty box, which Save then rejects.
                    if (moCSCurreny.CurrencyID == Util.gVar.PrimaryCurrency.CurrencyID)
                    {
                        txtExRate.Text = "1";
                    }
                    else
                    {
                        if (moCSCurreny.ExRate == 0)
                        {
                            txtExRate.Text = null;
                        }
                        else
                        {
                            txtExRate.Text = moCSCurreny.ExRate.ToString();
                        }
                    }
                }
                else
                {
                    // Without multi-currency, the primary currency with rate 1 is used, so Save
                    // and the labels follow the same path as in the multi-currency case.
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


                Util.CurrencyClass.SetVisibleCurrency(mintOpType, (int)Util.gVar.enumDocCategory.SALES, imgModifyExRate, spExRateAndEdit, spWholeExRate, cboCustomer, moCSCurreny);

                txtSymbolTotalPayment.Text = moCSCurreny.CurrencySymbol;

                txtCodeAndSymbolAR.Text = moCSCurreny.CurrencySymbol;

                txtCodeAndSymbolAmountReceived.Text = moCSCurreny.CurrencySymbol;

                // Each listed row receives the new symbol, so rows loaded before the currency was
                // known still show the right one.
                for (int intI = 0; intI < mcolChose.Count; intI++)
                {
                    mcolChose[intI].CurrencySymbol = moCSCurreny.CurrencySymbol;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Choosing a new customer reloads everything that depends on it: the currency from the
        /// combo item, the receivable balance, the payment terms, and the invoice list by date
        /// range (LoadSB(1)). During first load, only add mode goes on. In edit mode, choosing the
        /// customer whose invoices are already listed does nothing.
        /// </summary>
        private async void cboCustomer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string strCustomerID;
            try
            {
                // An opened receipt loads its own invoices in InitAsync.
                if (mblnIsFirstTimeLoading && mintOpType != 1)
                {
                    return;
                }

                if (cboCustomer.SelectedValue == null)
                {
                    return;
                }

                if (mintOpType == 2 && cboCustomer.SelectedValue.ToString() == mstrCSIDOfRows)
                {
                    return;
                }

                // Declining selects the customer of the listed invoices again.
                if (!CheckBeforeReloadInvoicesForEdit(-1))
                {
                    // Passing −1 picks the second confirmation text. If the user declines, the
                    // item source is reset and the previous customer is selected again; if that
                    // selection raises this handler again, the same-customer check above ends it
                    // in edit mode.
                    cboCustomer.ItemsSource = mcolCustomers;
                    cboCustomer.SelectedValue = mstrCSIDOfRows;
                    return;
                }

                strCustomerID = cboCustomer.SelectedValue.ToString();
                // Stored before the loads, so later selection events compare against the new
                // customer.
                mstrCSIDOfRows = strCustomerID;
                HandleCurrency(strCustomerID, true);
                CustomerDebt(strCustomerID);
                await GetPaymentTerms(strCustomerID);
                await LoadSB(1);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows the customer's total due, read from the database, or hides the debt panel when the
        /// id is empty. Because the method is async void, callers continue before the value
        /// arrives.
        /// </summary>
        private async void CustomerDebt(string strCustomerID)
        {
            try

            {
                if (strCustomerID != null && strCustomerID.Length > 0)
                {
                    spDebt.Visibility = Visibility.Visible;
                    //Get total debt
                    //Scenario see if NeedReloadDb =false and ComboBox has selected.....It will show total amount in mcolCusomers[x].TotalDue
                    //And ptybalance will show in other report, so need to get total due from db
                    txtAccountsReceivable.Text = await Util.CSClass.GetTotalDue(strCustomerID);
                }
                else
                {
                    spDebt.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }



        /// <summary>
        /// Reads the note of the payment terms linked to the customer. For an empty id, no query
        /// runs and the box is cleared, because result stays null.
        /// </summary>
        private async Task GetPaymentTerms(string strCustomerID)
        {
            string result = null;
            try
            {
                if (strCustomerID != null && strCustomerID.Length > 0)
                {
                    result = await Util.MySqlUtil.GetSingleValueAsync("select  "+
                        "payment_terms.note "+
                        "from customer_supplier "+
                        "inner join payment_terms on payment_terms.row_id=customer_supplier.payment_terms_id " +
                        " where customer_supplier.owner_id=" + Util.gVar.gstrOwnerID +
                        " and customer_supplier.row_id=" + strCustomerID);
                }

                txtPaymentTerms.Text = result;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The image's Tag holds the row's SN. In edit mode, a row that already has a link row is
        /// queued in mcolRemoved so that Save deletes the link; rows added in this session are
        /// simply dropped. Afterwards the SNs are renumbered, so later Tag lookups stay unique, and
        /// the totals are recomputed.
        /// </summary>
        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                int intI;
                int intSN = int.Parse((sender as Image).Tag.ToString());
                for (intI = 0; intI < mcolChose.Count; intI++)
                {
                    if (mcolChose[intI].SN == intSN)
                    {
                        if (mintOpType == 2)
                        {
                            if (mcolChose[intI].RowIDOfVSDoc != null && mcolChose[intI].RowIDOfVSDoc.Length > 0)
                            {
                                if (!ExistInvoiceInRemoveList(mcolChose[intI].RowIDOfVSDoc))
                                {
                                    mcolRemoved.Add(mcolChose[intI]);
                                }
                            }
                        }
                        mcolChose.RemoveAt(intI);

                        UpdateSN();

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
        /// Renumbers rows 1..Count in list order. For example, after SN 2 of 3 is removed, the
        /// former SN 3 becomes 2.
        /// </summary>
        private void UpdateSN()
        {
            int intI = 0;
            try
            {
                for (intI = 0; intI < mcolChose.Count; intI++)
                {
                    mcolChose[intI].SN = intI + 1;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sets which inputs can be edited. The customer combo is editable in add mode; otherwise
        /// only when there is no source document (type below 0) and the op type is not 3.
        /// blnEnabled is false only for op type 3, which is the value of TAG_EDIT. Payee is also
        /// locked for sales-order deposits, and the year, month, date and time controls follow the
        /// payee's state.
        /// </summary>
        private void SetEnable(int intFromDocType, int intOpType)
        {
            try
            {
                //cboCustomer
                if (intOpType == 1)
                {
                    cboCustomer.IsEnabled = true;
                }
                else
                {
                    if (intFromDocType < 0 && intOpType != TAG_EDIT)
                    {
                        cboCustomer.IsEnabled = true;
                    }
                    else
                    {
                        cboCustomer.IsEnabled = false;
                    }
                }

                bool blnEnabled;
                if (intOpType != TAG_EDIT)
                {
                    blnEnabled = true;
                }
                else
                {
                    blnEnabled = false;
                }

                txtAmountReceived.IsEnabled = blnEnabled;
                cboPaymentMode.IsEnabled = blnEnabled;

                if (intFromDocType == (int)Util.gVar.VoucherType.SODeposit)
                {
                    cboPayee.IsEnabled = false;
                }
                else
                {
                    cboPayee.IsEnabled = blnEnabled;
                }
                cboYear.IsEnabled = cboPayee.IsEnabled;
                cboMonth.IsEnabled = cboPayee.IsEnabled;
                dateVoucher.IsEnabled = cboPayee.IsEnabled;
                cboHour.IsEnabled = cboPayee.IsEnabled;
                cboMinute.IsEnabled = cboPayee.IsEnabled;
                cboSecond.IsEnabled = cboPayee.IsEnabled;
                txtDesc.IsEnabled = blnEnabled;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
 
        /// <summary>
        /// Shows the document number only for existing receipts and the full-payment checkbox only
        /// for adds. Receipts from an invoice or a return hide the edit buttons. Sales-order
        /// deposits hide the operation bar, grid and totals with Hidden, which keeps their layout
        /// space. Other receipts hide the edit buttons only for op type 3. The time row appears
        /// only outside add mode.
        /// </summary>
        private void SetVisible(int intFromDocType, int intOpType)
        {
            try
            {
                if (intOpType == 1)
                {
                    spDocumentNo.Visibility = Visibility.Collapsed;
                    chkDefaultReceiveFullPayment.Visibility = Visibility.Visible;
                }
                else
                {
                    spDocumentNo.Visibility = Visibility.Visible;
                    chkDefaultReceiveFullPayment.Visibility = Visibility.Collapsed;
                }

                if (intFromDocType == (int)Util.gVar.VoucherType.Invoice || intFromDocType == (int)Util.gVar.VoucherType.Return)
                {
                    spEditButtons.Visibility = Visibility.Collapsed;
                }
                else if (intFromDocType == (int)Util.gVar.VoucherType.SODeposit)
                {
                    spOperationBar.Visibility = Visibility.Collapsed;
                    grd.Visibility = Visibility.Hidden;
                    spTotalPayment.Visibility = Visibility.Hidden;
                    spTotalRows.Visibility = Visibility.Hidden;
                }
                else
                {
                    if (intOpType == TAG_EDIT)
                    {
                        spEditButtons.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        spEditButtons.Visibility = Visibility.Visible;
                    }
                }

                if (intOpType == 1)
                {
                    spTime.Visibility = Visibility.Collapsed;
                }
                else
                {
                    spTime.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// A null selection after setting the customer sets the customer flag through sysFun,
        /// reloads customers from the database and tries the selection again.
        /// </summary>
        private async Task CheckIfNeedReloadCS(string strCSID)
        {
            try
            {
                //Handle if other form changed cs list
                if (cboCustomer.SelectedValue == null)
                {
                    Util.sysFun.SetFlagOfCustomer(true);
                    await LoadCustomers(false, true);
                    cboCustomer.SelectedValue = strCSID;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Fills the source-document panel. For an invoice, it shows the number from sb for
        /// mintFromDocID: invoice_no with the international flag, voucher_no without it. For a
        /// sales-order deposit, it shows the so voucher number. Any other type, including −1,
        /// collapses the panel.
        /// </summary>
        private async Task ShowFromDocType(int intFromDocTypeID)
        {
            try
            {
                string strOverhead;
                switch (intFromDocTypeID)
                {
                    case (int)Util.gVar.VoucherType.Invoice:
                        {
                            spSONo.Visibility = Visibility.Collapsed;
                            spSBNo.Visibility = Visibility.Visible;

                            txtDocFrom.Text = Util.sysFun.GetSBName();

                            strOverhead = "select ";
                            if (Util.gVar.gblnIsInstalledInternationalSW)
                            {
                                strOverhead += " invoice_no ";
                                txtSBNoTitle.Text = Util.gFun.ReadTextFromLanguage("11268");
                            }
                            else
                            {
                                strOverhead += " voucher_no ";
                                txtSBNoTitle.Text = Util.gFun.ReadTextFromLanguage("11267");
                            }
                            strOverhead += " from sb " +
                                " where owner_id=" + Util.gVar.gstrOwnerID +
                                " and sbid=" + mintFromDocID.ToString();

                            txtSBNo.Text = await Util.MySqlUtil.GetSingleValueAsync(strOverhead);

                            break;
                        }
                    case (int)Util.gVar.VoucherType.SODeposit:
                        {
                            spSONo.Visibility = Visibility.Visible;
                            spSBNo.Visibility = Visibility.Collapsed;

                            txtDocFrom.Text = Util.gFun.ReadTextFromLanguage("20412");

                            strOverhead = "select voucher_no from so " +
                               " where owner_id=" + Util.gVar.gstrOwnerID +
                               " and soid=" + mintFromDocID.ToString();

                            txtSONo.Text = await Util.MySqlUtil.GetSingleValueAsync(strOverhead);
                            break;
                        }
                    default:
                        {
                            spFromDocTypeInfo.Visibility = Visibility.Collapsed;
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
        /// Sets button visibility from the op type, system parameters and user rights; admins see
        /// every optional button. Save is hidden for op type 3, and the payment terms panel follows
        /// the sales payment terms setting.
        /// </summary>
        private void Permission()
        {
            try
            {
                if (mintOpType == TAG_EDIT)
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

                //Enable Print
                if (Util.gVar.gUser.ReceivePaymentPrint == 1 || Util.gVar.gUser.IsAdmin == 1)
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

                if (Util.gVar.gUser.IsAdmin == 1 || Util.gVar.gUser.ReceivePaymentView == 1)
                {
                    btnQuery.Visibility = Visibility.Visible;
                }
                else
                {
                    btnQuery.Visibility = Visibility.Collapsed;
                }

                if (Util.gVar.gUser.IsAdmin == 1 || Util.gVar.gUser.ReceivePaymentAdd == 1)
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

        private async Task<(int, string)> SaveReceivePayment(MySqlTransaction tran, string strCustomerID, string strPayeeID,
            string strVoucherDate, string strAccountPeriod, string strDesc, string strVoucherNo,
            string strAmountReceived, string strPaymentModeID, int intCurrencyID, string strExRate, string strRpid = null)
        {
            int intResult = -1;
            string strDueAdded;
            try
            {
                // due_added is the amount with a minus prefix. For example, "150.00" becomes
                // "-150.00".
                strDueAdded = "-" + strAmountReceived;
                string sql;
                if (mintOpType == 1)
                {
                    sql = "insert into receipt(owner_id,customer_id,payee_id,voucher_no,voucher_date,description,total_amount,payment_mode_id,created_by,account_period,currency_id,ex_rate)" +
                        "values (" +
                        Util.gVar.gstrOwnerID + "," +
                        strCustomerID + "," +
                        strPayeeID + "," +
                        Util.gFun.SngQuote(strVoucherNo) + "," +
                        Util.gFun.SngQuote(strVoucherDate) + "," +
                        "@desc," +
                        strAmountReceived + "," +
                        strPaymentModeID + "," +
                        Util.gVar.gUser.UserID + "," +
                        Util.gFun.SngQuote(strAccountPeriod) + "," +
                        intCurrencyID + "," +
                        strExRate +
                        ")";

                    intResult = await Util.MySqlUtil.ExecuteNonQueryAsync(sql, tran, null, new MySqlParameter("@desc", strDesc));
                    if (intResult <= 0)
                    {
                        // A failed insert before the id is known returns a null id, which Save
                        // checks before it writes any invoice link.
                        return (-1, null);
                    }

                    strRpid = await Util.MySqlUtil.GetLastInsertIdAsync(tran);

                    sql = "insert into money_io(owner_id,customer_supplier_id,voucher_type_id,voucher_id,voucher_date,amount,paid,due_added,settlement_account_id,created_by,remark,currency_id,ex_rate)" +
                        "values(" +
                        Util.gVar.gstrOwnerID + "," +
                        strCustomerID + "," +
                        ((int)(Util.gVar.VoucherType.Receipt)).ToString() + "," +
                        strRpid + "," +
                        Util.gFun.SngQuote(strVoucherDate) +
                        ",0," + strAmountReceived + "," +
                        strDueAdded + "," +
                        strPaymentModeID + "," +
                        Util.gVar.gUser.UserID + "," +
                        "@desc," +
                        intCurrencyID + "," +
                        strExRate +
                        ")";

                    intResult = await Util.MySqlUtil.ExecuteNonQueryAsync(sql, tran, null, new MySqlParameter("@desc", strDesc));
                    if (intResult <= 0)
                    {
                        return (-1, strRpid);
                    }
                }
                else
                {
                    //Update receipt
                    sql = "update receipt set " +
                        " customer_id=" + strCustomerID +
                        ",payee_id=" + strPayeeID +
                        ",voucher_date=" + Util.gFun.SngQuote(strVoucherDate) +
                        ",description=@desc" +
                        ",total_amount=" + strAmountReceived +
                        ",payment_mode_id=" + strPaymentModeID +
                        ",modified_by=" + Util.gVar.gUser.UserID +
                        ",modified_datetime=" + Util.gFun.SngQuote(Util.gFun.FormatDateTime(DateTime.Now, false, false)) +
                        ",account_period=" + Util.gFun.SngQuote(strAccountPeriod) +
                        ",currency_id=" + intCurrencyID +
                        ",ex_rate=" + strExRate +
                        " where receipt_id=" + strRpid;
                    // Both updates run in one batch. The check below expects 2 affected rows in
                    // total, one per table, and treats any other count as a failure.
                    sql += ";";
                    //Update money io
                    sql += "update money_io set customer_supplier_id=" + strCustomerID +
                        ",voucher_date=" + Util.gFun.SngQuote(strVoucherDate) +
                        ",paid=" + strAmountReceived +
                        ",due_added=" + strDueAdded +
                        ",settlement_account_id=" + strPaymentModeID +
                        ",modified_by=" + Util.gVar.gUser.UserID +
                        ",modified_datetime=" + Util.gFun.SngQuote(Util.gFun.FormatDateTime(DateTime.Now, false, false)) +
                        ",remark=@desc" +
                        ",currency_id=" + intCurrencyID +
                        ",ex_rate=" + strExRate +
                        " where row_id=" + mstrRowIDMoneyIO;

                    intResult = await Util.MySqlUtil.ExecuteNonQueryAsync(sql, tran, null, new MySqlParameter("@desc", strDesc));
                    if (intResult != 2)
                    {
                        return (-1, strRpid);
                    }
                }
            }
            catch (Exception ex)
            {
                intResult = -1;
                MessageBox.Show(ex.Message);
            }
            return (intResult, strRpid);
        }

        /// <summary>
        /// For a sales-order deposit, writes the amount as the order's deposit and settlement
        /// account, then sets the same amount on the order's deposit link rows. Only the first
        /// update is checked for a negative result. The method returns the second update's count,
        /// so zero matching link rows still counts as success.
        /// </summary>
        private async Task<int> UpdateSO(MySqlTransaction tran, int intSOID, string strAmountReceived, string strPaymentModeID)
        {
            int intResult = -1;
            try
            {
                intResult = await Util.MySqlUtil.ExecuteNonQueryAsync("update so set" +
                    " deposit=" + strAmountReceived +
                    ",settlement_account_id=" + strPaymentModeID +
                    " where owner_id=" + Util.gVar.gstrOwnerID +
                    " and soid=" + intSOID.ToString(), tran);
                if (intResult < 0)
                {
                    return (-1);
                }

                intResult = await Util.MySqlUtil.ExecuteNonQueryAsync("update receive_payement_vs_invoice set" +
                    " payment=" + strAmountReceived +
                    " where owner_id=" + Util.gVar.gstrOwnerID +
                    " and from_doc_type_id=" + ((int)(Util.gVar.VoucherType.SODeposit)).ToString() +
                    " and soid=" + intSOID.ToString(), tran);


            }
            catch (Exception ex)
            {
                intResult = -1;
                MessageBox.Show(ex.Message);
            }
            return intResult;
        }

        /// <summary>
        /// Writes the grid rows as receive_payement_vs_invoice links for receipt strRpid within
        /// tran. In edit mode, it first deletes the link rows queued in mcolRemoved with one IN
        /// list. Rows without a link row id are inserted, and rows with one are updated. A payment
        /// that is not a decimal stops the save with the row's SN in the message. Returns −1 on
        /// failure; otherwise it returns the count from the last statement run, which is 0 when
        /// nothing ran.
        /// </summary>
        private async Task<int> SaveInvoicePayment(MySqlTransaction tran, string strRpid, int intCurrencyID, string strExRate)
        {
            int intResult = 0;
            int intI;
            int intCountInsert = 0;
            int intCountUpdate = 0;

            string strSqlInsert = "";
            string strSqlUpdate = "";

            bool blnAddNew = false;
            string strPayment;


            string strHeadInsert;

            try
            {
                //Delete from db
                if (mintOpType != 1)
                {
                    if (mintOpType == 2)
                    {
                        string strInvoiceString = "";

                        // Builds a list such as "(31,45)" from two removed rows; rows without a
                        // row id are skipped.
                        for (intI = 0; intI < mcolRemoved.Count; intI++)
                        {
                            if (mcolRemoved[intI].RowIDOfVSDoc != null)
                            {
                                if (strInvoiceString.Length > 0)
                                {
                                    strInvoiceString += ",";
                                }
                                strInvoiceString += mcolRemoved[intI].RowIDOfVSDoc;
                            }
                        }

                        if (strInvoiceString.Length > 0)
                        {
                            strInvoiceString = "(" + strInvoiceString + ")";
                            intResult = await Util.MySqlUtil.ExecuteNonQueryAsync("delete from receive_payement_vs_invoice" +
                                " where row_id in " + strInvoiceString, tran);

                            if (intResult < 0)
                            {
                                return -1;
                            }
                        }
                    }
                }

                //If new
                strHeadInsert = "insert into receive_payement_vs_invoice(owner_id,rpid,from_doc_type_id,sbid,payment,created_by,currency_id,ex_rate) values ";

                for (intI = 0; intI < mcolChose.Count; intI++)
                {
                    if (!Util.gFun.IsDecimal(mcolChose[intI].Payment))
                    {
                        MessageBox.Show(Util.gFun.ReadTextFromLanguage("11595") + "\n" + Util.gFun.ReadTextFromLanguage("30089") + mcolChose[intI].SN);
                        return -1;
                    }

                    strPayment = Util.gFun.StandardSQLNumber(mcolChose[intI].Payment);

                    //Check whether has editid
                    if (mintOpType == 1)
                    {
                        // Add mode always inserts. Edit mode inserts only rows without a link row
                        // id and updates the others.
                        blnAddNew = true;
                    }
                    else if (mintOpType == 2)
                    {
                        if (mcolChose[intI].RowIDOfVSDoc == null || mcolChose[intI].RowIDOfVSDoc.Length <= 0)
                        {
                            blnAddNew = true;
                        }
                        else
                        {
                            blnAddNew = false;
                        }
                    }

                    if (blnAddNew)
                    {
                        intCountInsert++;
                        // Inserts are collected into one multi-row INSERT. Every 500 rows, it is
                        // run and must report exactly that many rows. For example, 1,203 new rows
                        // run as 500, 500 and a final 203.
                        if (strSqlInsert.Length <= 0)
                        {
                            strSqlInsert = strHeadInsert;
                        }
                        else
                        {
                            strSqlInsert += ",";
                        }

                        strSqlInsert += "(" + Util.gVar.gstrOwnerID +
                            "," + strRpid +
                            "," + ((int)(Util.gVar.VoucherType.Receipt)).ToString() +
                            "," + mcolChose[intI].SBID +
                            "," + strPayment +
                            "," + Util.gVar.gUser.UserID +
                            "," + intCurrencyID +
                            "," + strExRate +
                            ")";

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
                        intCountUpdate++;

                        // Updates are joined with semicolons into one batch and flushed every 500,
                        // like the inserts. Each full batch must report one affected row per
                        // update.
                        if (strSqlUpdate.Length > 0)
                        {
                            strSqlUpdate += ";";
                        }

                        //Update received amount
                        strSqlUpdate += "update receive_payement_vs_invoice set" +
                            " payment=" + strPayment +
                            ",modified_by=" + Util.gVar.gUser.UserID +
                            ",modified_datetime=" + Util.gFun.SngQuote(Util.gFun.FormatDateTime(DateTime.Now, false, false)) +
                            ",currency_id=" + intCurrencyID +
                            ",ex_rate=" + strExRate +
                            " where owner_id=" + Util.gVar.gstrOwnerID +
                            " and row_id=" + mcolChose[intI].RowIDOfVSDoc;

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

                //The last insert
                if (strSqlInsert.Length > 0)
                {
                    // The remaining partial batches only need a non-negative result, unlike the
                    // full batches above.
                    intResult = await Util.MySqlUtil.ExecuteNonQueryAsync(strSqlInsert, tran);
                    if (intResult < 0)
                    {
                        return -1;
                    }
                }

                //The last update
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
            return intResult;

        }

        /// <summary>
        /// After a saved add, gives the open tab for id 250 the edit header text and reinitialises
        /// this control as op type 2 on mstrRPID, so preview and export act on the stored receipt.
        /// </summary>
        private async Task ChangeFromAddToEdit(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow oMain = Window.GetWindow(this) as MainWindow;
                string strHeaderEdit = Util.gFun.ReadTextFromLanguage("10497");
                oMain.TabIsOpened(250).Header = strHeaderEdit;
                await InitAsync(2, mstrRPID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows a message and returns false when no customer is selected; Save, search and add all
        /// stop on it.
        /// </summary>
        private bool IsValidCustomer()
        {
            if (cboCustomer.SelectedValue == null)
            {
                MessageBox.Show(Util.gFun.ReadTextFromLanguage("30034"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// /Save
        /// </summary>
        private async Task<bool> Save(bool blnSetCursorToBeNull = true,bool blnIsClickedSaveAndNewButton=true)
        {
            // Validates the form and saves in one transaction. With blnSetCursorToBeNull false,
            // the wait cursor stays for the caller. With blnIsClickedSaveAndNewButton false, the
            // form is not cleared after an add and no success message is shown; HandlePrint passes
            // false for both. Returns the success flag, which is set once every write step has
            // succeeded.
            string strRpid = null;
            string strVoucherNo = "";
            bool success = false;
            string strCustomerID, strPayeeID, strVoucherDate, strAccountPeriod, strDesc, strAmountReceived, strPaymentModeID,
                strExRate;
            int intCurrencyID;

            try
            {
                if(!IsValidCustomer())
                {
                    return false;
                }

                strCustomerID = cboCustomer.SelectedValue.ToString();

                strAmountReceived= txtAmountReceived.Text.Trim();
                if (strAmountReceived.Length <= 0)
                {
                    MessageBox.Show(Util.gFun.ReadTextFromLanguage("11249"));
                    return false;
                }

                // A zero amount is refused. decimal.Parse throws on text that is not a number, and
                // the outer catch shows the error.
                if (decimal.Parse(strAmountReceived) == 0)
                {
                    MessageBox.Show(Util.gFun.ReadTextFromLanguage("11877"));
                    return false;
                }

                if(cboPaymentMode.SelectedValue==null)
                {
                    MessageBox.Show(Util.gFun.ReadTextFromLanguage("30334"));
                    return false;
                }
                strPaymentModeID = cboPaymentMode.SelectedValue.ToString();

                // A receipt without a payee is stored with payee "-1".
                if (cboPayee.SelectedValue == null)
                {
                    strPayeeID = "-1";
                }
                else
                {
                    strPayeeID = cboPayee.SelectedValue.ToString();
                }

                if (dateVoucher.SelectedDate == null)
                {
                    MessageBox.Show(Util.gFun.ReadTextFromLanguage("30026"));
                    return success;
                }

                //voucher date
                if (mintOpType == 1)
                {
                    // Adds use the picked date, since the time row is hidden in add mode, and are
                    // checked against the voucher quantity limit. Edits combine the date with the
                    // hour, minute and second combos.
                    strVoucherDate = Util.gFun.FormatDateTime(dateVoucher.SelectedDate.Value, false, false);
                    if (await Util.sysFun.IsOverRestrictedQtyOfVoucher("receipt", dateVoucher.SelectedDate.Value, true))
                    {
                        return false;
                    }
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
                // The account period is year-month-01 with a two-digit month. For example, year Y
                // and month "3" give "Y-03-01".
                strAccountPeriod = cboYear.SelectedValue.ToString() + "-" + string.Format("{0:D2}", int.Parse(cboMonth.SelectedValue.ToString())) + "-01";

                // Row payments may not total more than a positive amount received. For example,
                // rows totalling 500 with 400 received are refused, while 600 received is allowed.
                // A negative amount skips this check.
                if (decimal.Parse(txtTotalPayment.Text) > decimal.Parse(strAmountReceived) && decimal.Parse(strAmountReceived) > 0)
                {
                    MessageBox.Show(Util.gFun.ReadTextFromLanguage("11250"));
                    return false;
                }

                strDesc = txtDesc.Text.Trim();

                if (Util.gVar.SysPara.EnableMCurrencySales)
                {
                    intCurrencyID = moCSCurreny.CurrencyID;
                    // With multi-currency on, a rate of 0 means no rate is set, and the save
                    // stops.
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
                btnSave.IsEnabled = false;

                using (MySqlConnection conn = await Util.MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlTransaction tran = conn.BeginTransaction())
                    {
                        try
                        {
                            bool blnHasDocNo = true;

                            //Generate doc no for add only
                            if (mintOpType == 1)
                            {
                                // The document number is generated inside the transaction. An
                                // empty number leaves success false, so the transaction is rolled
                                // back without a message from this method.
                                strVoucherNo = await Util.sysFun.GetNewDocNo(tran, Util.gVar.gstrOwnerID, Util.gVar.gUser.UserID, dateVoucher.SelectedDate.Value, (int)Util.gVar.VoucherType.Receipt);
                                if (strVoucherNo == null || strVoucherNo.Length <= 0)
                                {
                                    blnHasDocNo = false;
                                }
                            }
                            else
                            {
                                strRpid = mstrRPID;
                            }

                            if (blnHasDocNo)
                            {
                                strAmountReceived = Util.gFun.StandardSQLNumber(strAmountReceived);

                                (int, string) rpResult = await SaveReceivePayment(tran, strCustomerID, strPayeeID, strVoucherDate, strAccountPeriod, strDesc,
                                    strVoucherNo, strAmountReceived, strPaymentModeID,intCurrencyID,strExRate, strRpid);

                                if (rpResult.Item1 >= 0)
                                {
                                    // Steps run in order, each only if the previous one succeeded.
                                    // First come the invoice links, skipped for sales-order
                                    // deposits; then the order deposit update, run only for them.
                                    // Last comes the recalculation of received amounts for the
                                    // invoices from GetAllSBID. A null receipt id after an add
                                    // stops the chain before any link is written.
                                    if (mintOpType == 1)
                                    {
                                        strRpid = rpResult.Item2;
                                    }

                                    //Save invoices for sales
                                    if ((mintOpType != 1 || strRpid != null) &&
                                        (mintFromDocType == (int)Util.gVar.VoucherType.SODeposit ||
                                        await SaveInvoicePayment(tran, strRpid, intCurrencyID, strExRate) >= 0))
                                    {
                                        //Update amount received for sales
                                        if (mintFromDocType != (int)Util.gVar.VoucherType.SODeposit ||
                                            await UpdateSO(tran, mintFromDocID, strAmountReceived, strPaymentModeID) >= 0)
                                        {
                                            // GetAllSBID runs outside tran. For deposits it
                                            // queries the order's invoices on its own connection;
                                            // otherwise it reads the grid and removed lists. An
                                            // empty list skips the recalculation and still counts
                                            // as success.
                                            var sbIDs = await GetAllSBID(mintFromDocType, mintFromDocID);
                                            if (sbIDs == null || sbIDs.Length <= 0 || await Util.sysFun.UpdateSalesAmountReceived(250, sbIDs, tran) >= 0)
                                            {
                                                success = true;
                                            }
                                        }
                                    }
                                }
                            }

                            if (success)
                            {
                                await tran.CommitAsync();
                                // mstrRPID is set only after the commit, so a failed add leaves
                                // the control without a receipt id.
                                mstrRPID = strRpid;
                            }
                            else
                            {
                                await tran.RollbackAsync();
                            }
                        }
                        catch
                        {
                            await tran.RollbackAsync();
                            // Any exception rolls the transaction back and is rethrown to the
                            // outer catch, which shows the message; the finally block still
                            // restores the cursor and re-enables the Save button.
                            throw;
                        }
                    }
                }
                if (success)
                {
                    if (mintOpType == 1)
                    {
                        if (blnIsClickedSaveAndNewButton)
                        {
                            ClearData();
                        }
                    }
                    else if (mintOpType == 2)
                    {
                        mcolRemoved.Clear();
                        // After an edit, the removed queue is cleared and the rows are reloaded
                        // from the database, so newly added rows get their link row ids. A new
                        // fingerprint is then taken, so NeedSave starts from the saved state.
                        await LoadSB(TAG_EDIT, mstrRPID);
                        //for save editing manully
                        mstrNewFlagSave = GetFlagForNeedSave();
                        mstrOldFlagSave = mstrNewFlagSave;

                    }

                    if (cboCustomer.SelectedValue != null)
                    {
                        CustomerDebt(cboCustomer.SelectedValue.ToString());
                    }

                    // Sets flags that other screens read to refresh their lists after this change.
                    Util.gVar.NeedRefreshReceivePaymentQuery = true;
                    Util.gVar.NeedRefreshInvoiceList = true;
                    Util.gVar.NeedRefreshPaymentSB = true;

                    Util.gVar.NeedRefreshRunningAccount = true;
                    Util.gVar.NeedRefreshData_CustomerDue = true;
                    Util.gVar.NeedRefreshStatement_CustomerStatement = true;


                    if (blnIsClickedSaveAndNewButton)
                    {
                        MessageBox.Show(Util.gFun.ReadTextFromLanguage("30014"));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (blnSetCursorToBeNull)
                {
                    Mouse.OverrideCursor = null;
                }
                btnSave.IsEnabled = true;
            }

            return success;
        }

        /// <summary>
        /// Compares ids as integers, so "7" and "007" match. A non-numeric id throws, the error is
        /// shown, and the result is false.
        /// </summary>
        private bool ExistSBID(string strSbid)
        {
            bool blnResult = false;
            try
            {
                int intI;
                int intSbid = int.Parse(strSbid);
                for (intI = 0; intI < mcolChose.Count; intI++)
                {
                    if (int.Parse(mcolChose[intI].SBID) == intSbid)
                    {
                        blnResult = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnResult;
        }

        /// <summary>
        /// Joins the distinct invoice ids of sales order intSOID with commas and passes the result
        /// through RemoveExtraChar with ",". The result is stored in mstrAllSBIDOfSO, and later
        /// calls reuse it without querying, whatever order id they pass.
        /// </summary>
        private async Task<string> GetAllSBIDOfSO(int intSOID)
        {
            try
            {
                if (mstrAllSBIDOfSO == null)
                {
                    mstrAllSBIDOfSO = Util.gFun.RemoveExtraChar(await Util.MySqlUtil.GetSingleValueAsync("select group_concat(distinct sbid separator ',') from sb" +
                        " where soid=" + intSOID.ToString() +
                        " and owner_id=" + Util.gVar.gstrOwnerID), ",");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return mstrAllSBIDOfSO;
        }

        /// <summary>
        /// Builds the comma-separated list of invoice ids whose received amounts Save recalculates.
        /// For a sales-order deposit, it is the order's invoices. Otherwise it is the grid rows
        /// plus, in edit mode, removed rows whose invoice is no longer listed. For example, grid
        /// rows 11 and 12 with removed rows 12 and 15 give "11,12,15".
        /// </summary>
        private async Task<string> GetAllSBID(int intFromDocTypeID, int intFromDocID)
        {
            string strAllSbid = "";
            try
            {
                if (intFromDocTypeID == (int)Util.gVar.VoucherType.SODeposit)
                {
                    strAllSbid = await GetAllSBIDOfSO(intFromDocID);
                }
                else
                {
                    int intI;

                    for (intI = 0; intI < mcolChose.Count; intI++)
                    {
                        if (strAllSbid.Length > 0)
                        {
                            strAllSbid += ",";
                        }
                        strAllSbid += mcolChose[intI].SBID;
                    }

                    //Removed
                    if (mintOpType == 2)
                    {
                        for (intI = 0; intI < mcolRemoved.Count; intI++)
                        {
                            if (!ExistSBID(mcolRemoved[intI].SBID))
                            {
                                if (strAllSbid.Length > 0)
                                {
                                    strAllSbid += ",";
                                }
                                strAllSbid += mcolRemoved[intI].SBID;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strAllSbid;
        }

        /// <summary>
        /// Prints (1), previews (2) or exports (3) the receipt through ExcelHelper. Printing first
        /// requires a saved printer name for id 250 that still exists. In add mode, a user with the
        /// add right gets an automatic save that keeps the wait cursor and shows no message. After
        /// that save, preview and export switch the control to edit mode, while printing clears the
        /// form at the end; without the add right nothing is output. In edit mode, a user with the
        /// edit right is asked before unsaved changes are saved. The receipt is reread from the
        /// database by mstrRPID, so only stored data is output.
        /// </summary>
        private async Task HandlePrint(object sender, RoutedEventArgs e, int intPrintType)
        {
            bool blnNeedSetupPrinter=false;
            bool blnIsAddAndPrint=false;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                btnPrint.IsEnabled = false;
                btnPreview.IsEnabled = false;
                btnExport.IsEnabled = false;

                if (intPrintType == 1)
                {
                    string strPrinterName = Util.gVar.giniLocal.ReadString("active_printer", 250.ToString(), "");
                    if (strPrinterName.Length <= 0)
                    {
                        blnNeedSetupPrinter = true;
                        MessageBox.Show(Util.gFun.ReadTextFromLanguage("30030"));
                        return;
                    }
                    else
                    {
                        if (!Util.PrinterClass.ExistedPrinterName(strPrinterName))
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
                        {
                            if (Util.gVar.gUser.ReceivePaymentAdd == 1 || Util.gVar.gUser.IsAdmin == 1)
                            {
                                if (! await Save(false, false))
                                {
                                    return;
                                }

                                if (intPrintType != 1)
                                {
                                    await ChangeFromAddToEdit(sender, e);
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
                            if (Util.gVar.gUser.ReceivePaymentEdit == 1 || Util.gVar.gUser.IsAdmin == 1)
                            {
                                if (NeedSave())
                                {
                                    
                                    if(MessageBox.Show(Util.gFun.ReadTextFromLanguage("30215"), Util.gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo)== MessageBoxResult.Yes)
                                    {
                                        if (!await Save(false,false))
                                        {
                                            return;
                                        }

                                    }
                                }
                            }
                            break;
                        }
                }

                Util.PaymentClass oPayment = await GetPaymentInfoFromDB(mstrRPID);
                if (oPayment == null)
                {
                    return;
                }
                else
                {
                    await Util.ExcelHelper.PrintPayment(250, intPrintType, oPayment, moCSCurreny);
                }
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

                // When the printer is missing, the printer settings open through a raised click on
                // the settings button after the other buttons are re-enabled.
                if (blnNeedSetupPrinter)
                {
                    btnPrint.Dispatcher.Invoke(() =>
                    {
                        btnPrinterSettings.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    });
                }
                else
                {
                    if (blnIsAddAndPrint)
                    {
                        ClearData();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the receipt with the customer name, payment mode name, payee name and money_io
        /// remark into a PaymentClass. Payment mode and payee are left joins, so missing ones give
        /// empty text. The balance due is copied from the on-screen receivable text, not read from
        /// the database. Returns null when no receipt matches.
        /// </summary>
        private async Task<Util.PaymentClass> GetPaymentInfoFromDB(string strRpid)
        {
            Util.PaymentClass oPayment = null;
            try
            {
                string sql = "select receipt.*,money_io.remark as desc_new " +
                    " ,DATE_FORMAT(receipt.voucher_date,'%Y-%m-%d') as voucher_date_new" +
                    ",customer_supplier.cs_name " +
                    ",settlement_account.account_name as payment_mode " +
                    ",employee.fullname as payee " +
                    " from receipt " +
                    " inner join money_io on money_io.voucher_id=receipt.receipt_id and money_io.voucher_type_id=" + ((int)(Util.gVar.VoucherType.Receipt)).ToString() +
                    " inner join customer_supplier on customer_supplier.row_id=receipt.customer_id " +
                    " left join settlement_account on settlement_account.account_id=receipt.payment_mode_id " +
                    " left join employee on employee.row_id=receipt.payee_id " +
                    " where receipt.receipt_id=" + strRpid;

                using (MySqlConnection conn = await Util.MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                oPayment = new Util.PaymentClass();
                                oPayment.DocDate = Util.gFun.StrToDate(dr["voucher_date_new"].ToString()).ToShortDateString();
                                oPayment.DocNo = dr["voucher_no"].ToString();
                                oPayment.CSName = dr["cs_name"].ToString();
                                oPayment.Amount = Util.gFun.Thousands(decimal.Parse(dr["total_amount"].ToString()), Util.gVar.SysPara.AmountDP);
                                oPayment.PaymentMode = dr["payment_mode"].ToString();
                                oPayment.Payee = dr["payee"].ToString();
                                oPayment.Description = dr["desc_new"].ToString();
                                oPayment.BalanceDue = txtAccountsReceivable.Text;
                            }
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
        /// Builds a fingerprint of the editable state. The customer, payee, period, date, totals,
        /// amount received, description, payment mode, and each row's number and payment are
        /// concatenated without separators and hashed with MD5. Returns null if an exception
        /// occurs.
        /// </summary>
        private string GetFlagForNeedSave()
        {
            string strReturn = null;
            string strData = "";
            int intI;
            try
            {
                if (cboCustomer.SelectedValue != null)
                {
                    strData = cboCustomer.SelectedValue.ToString();
                }

                if (cboPayee.SelectedValue != null)
                {
                    strData += cboPayee.SelectedValue.ToString();
                }

                if (cboYear.SelectedValue != null)
                {
                    strData += cboYear.SelectedValue.ToString();
                }

                if (cboMonth.SelectedValue != null)
                {
                    strData += cboMonth.SelectedValue.ToString();
                }

                if (dateVoucher.SelectedDate != null)
                {
                    strData += Util.gFun.FormatDate(dateVoucher.SelectedDate.Value);
                }

                strData += txtTotalRows.Text.ToString().Trim();
                strData += txtTotalPayment.Text.ToString().Trim();
                strData += txtAmountReceived.Text.ToString().Trim();
                strData += txtDesc.Text.ToString().Trim();

                if (cboPaymentMode.SelectedValue != null)
                {
                    strData += cboPaymentMode.SelectedValue.ToString();
                }

                for (intI = 0; intI < mcolChose.Count; intI++)
                {
                    if (mcolChose[intI].DocNo != null)
                    {
                        strData += mcolChose[intI].DocNo;
                    }
                    if (mcolChose[intI].Payment != null)
                    {
                        strData += mcolChose[intI].Payment;
                    }
                }

                strReturn = Util.EncryptClass.GetMd5(strData, 32);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strReturn;

        }

        /// <summary>
        /// Returns true when the current fingerprint differs from mstrOldFlagSave. A null new
        /// fingerprint throws, the error is shown, and the result is false.
        /// </summary>
        private bool NeedSave()
        {
            bool blnResult = false;
            try
            {
                mstrNewFlagSave = GetFlagForNeedSave();
                if (mstrNewFlagSave.Equals(mstrOldFlagSave))
                {
                    blnResult = false;
                }
                else
                {
                    blnResult = true;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnResult;

        }
        /// <summary>
        /// Printing
        /// </summary>
        private async void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            await HandlePrint(sender, e, 2);
        }

        private async void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            await HandlePrint(sender, e, 1);
        }

        /// <summary>
        /// Opens the printer setup dialog for id 250; HandlePrint reads the active_printer entry
        /// for the same id.
        /// </summary>
        private void btnPrinterSettings_Click(object sender, RoutedEventArgs e)
        {
            Settings.PrinterSetupWindow win = new Settings.PrinterSetupWindow();
            win.Owner = Window.GetWindow(this) as MainWindow;
            win.ReceiverData(250);
            win.ShowDialog();
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 251);
        }

        private void txtAmount_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = Util.gFun.AllowTextBoxDecimal(sender, e, Util.gVar.SysPara.AmountDP, true);
        }

        /// <summary>
        /// Loads the shared customer collection, reading from the database when blnReloadData is
        /// true, then copies it into mcolCustomers and the combo. On success it clears the
        /// receive-payment customer refresh flag. The wait cursor is shown only when asked for and
        /// is reset in finally.
        /// </summary>
        private async Task LoadCustomers(bool blnShowWaitCursors, bool blnReloadData = false)
        {
            try
            {
                if (blnShowWaitCursors)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                }

                if (await Util.sysFun.LoadCSToCollectionFromDB(true, blnReloadData))
                {
                    Util.sysFun.CopyCSFromGlobal(cboCustomer, ref mcolCustomers, true, false, false, true);
                    Util.gVar.NeedRefreshCustomer_ReceivePayment = false;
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
        }

        /// <summary>
        /// On the first load, focuses the customer combo. The finally block ends the first-load
        /// phase, after which handlers that check mblnIsFirstTimeLoading start reacting, and it
        /// clears the override cursor.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading)
                {
                    cboCustomer.TabIndex = 0;
                    cboCustomer.Focus();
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

        /// <summary>
        /// Runs the customer search in two cases: Return is pressed with no selection or with text
        /// that does not match the list, or any other key leaves the box empty. The customer list
        /// is loaded first if it is empty. The key event is kept for the mouse-down handler.
        /// </summary>
        private async void cboCustomer_KeyUp(object sender, KeyEventArgs e)
        {
            bool blnCheck = false;
            try
            {
                mLastKeyEventSearch = e;
                if (e.Key == Key.Return)
                {
                    if ((sender as ComboBox).SelectedValue == null || (!(Util.sysFun.cboCSTextMatch(sender, mcolCustomers))))
                    {
                        blnCheck = true;
                    }
                }
                else
                {
                    if ((sender as ComboBox).Text.Trim().Length <= 0)
                    {
                        blnCheck = true;
                    }
                    else
                    {
                        blnCheck = false;
                    }
                }

                if (blnCheck)
                {
                    if (mcolCustomers.Count == 0)
                    {
                        await LoadCustomers(true, Util.gVar.NeedReloadCustomerComboBox);
                    }
                    if (mcolCustomers.Count > 0)
                    {
                        Util.sysFun.SearchCustomerSupplierOnComboBox(sender, e, mcolCustomers);
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Before the drop-down opens, reloads customers when either list is empty or a global
        /// refresh flag is set. It restores mcolCustomers as the item source when the source is
        /// missing, or when the list shows no items and the text is empty. A search that was typed
        /// but not confirmed with Return is replayed once.
        /// </summary>
        private async void cboCustomer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (Util.gVar.gcolCustomers.Count == 0 || mcolCustomers.Count == 0 || Util.gVar.NeedRefreshCustomer_ReceivePayment
                    || Util.gVar.NeedReloadCustomerComboBox)
                {
                    await LoadCustomers(true, Util.gVar.NeedReloadCustomerComboBox);
                }

                if (cboCustomer.ItemsSource == null)
                {
                    cboCustomer.ItemsSource = mcolCustomers;
                }
                else if ((cboCustomer.Items.Count == 0) && cboCustomer.Text.Trim().Length <= 0)
                {
                    cboCustomer.ItemsSource = mcolCustomers;
                }

                if (cboCustomer.SelectedValue == null && mLastKeyEventSearch != null && mLastKeyEventSearch.Key != Key.Return)
                {
                    Util.sysFun.SearchCustomerSupplierOnComboBox(sender, mLastKeyEventSearch, mcolCustomers);
                    mLastKeyEventSearch = null;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Removes group separators while the box is edited; LostFocus adds them back with AmountDP
        /// decimals.
        /// </summary>
        private void txtAmountReceived_GotFocus(object sender, RoutedEventArgs e)
        {
            Util.gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
        }

        private void txtAmountReceived_LostFocus(object sender, RoutedEventArgs e)
        {
            Util.gFun.ShowNumberGroupSeparatorOnTextBox(sender, Util.gVar.SysPara.AmountDP);
        }

        private void txtAmountReceived_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = Util.gFun.AllowTextBoxDecimal(sender, e, Util.gVar.SysPara.AmountDP, true);
        }

        /// <summary>
        /// Searches mcolRemoved by link row id. The caller's id must not be null, because Equals is
        /// called on it.
        /// </summary>
        private bool ExistInvoiceInRemoveList(string strRowID)
        {
            int intI;
            bool blnResult = false;
            try
            {
                for (intI = 0; intI < mcolRemoved.Count; intI++)
                {
                    if (strRowID.Equals(mcolRemoved[intI].RowIDOfVSDoc))
                    {
                        blnResult = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnResult;
        }

        /// <summary>
        /// Asks for confirmation before replacing the rows, but only in edit mode with rows listed;
        /// intTag 1 and other values pick different texts. On Yes, rows with a link row id are
        /// queued in mcolRemoved so their links are still deleted after LoadSB clears the list. On
        /// No the method returns false; every other case returns true.
        /// </summary>
        private bool CheckBeforeReloadInvoicesForEdit(int intTag)
        {
            int intI;
            string strConfirm;
            bool blnResult = true;
            try
            {
                if (mintOpType == 2 && mcolChose.Count > 0)
                {
                    if (intTag == 1)
                    {
                        strConfirm = Util.gFun.ReadTextFromLanguage("11264");
                    }
                    else
                    {
                        strConfirm = Util.gFun.ReadTextFromLanguage("11265");
                    }

                    if (MessageBox.Show(strConfirm, Util.gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        for (intI = 0; intI < mcolChose.Count; intI++)
                        {
                            if (mcolChose[intI].RowIDOfVSDoc != null && mcolChose[intI].RowIDOfVSDoc.Length > 0)
                            {
                                if (!ExistInvoiceInRemoveList(mcolChose[intI].RowIDOfVSDoc))
                                {
                                    mcolRemoved.Add(mcolChose[intI]);
                                }
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnResult;
        }

        /// <summary>
        /// Reloads the grid by date range for the selected customer, after the edit-mode
        /// confirmation.
        /// </summary>
        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if(!IsValidCustomer())
                {
                    return;
                }

                if (!CheckBeforeReloadInvoicesForEdit(TAG_SEARCH))
                {
                    return;
                }

                await LoadSB(TAG_SEARCH);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Return in the keyword box raises the Add button's click, so Enter adds the matching
        /// invoices.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnAdd.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// Recalculates totals only for typing in a focused payment cell after first load. A lone
        /// minus sign or text that is not yet a decimal is skipped, so partial input does not reach
        /// the sum.
        /// </summary>
        private void txtPayment_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading)
                {
                    return;
                }

                if (!mblnGotFocusPayment)
                {
                    return;
                }

                string strValue = (sender as TextBox).Text.Trim();

                if (strValue.Equals("-"))
                {
                    return;
                }

                if (!Util.gFun.IsDecimal(strValue))
                {
                    return;
                }

                UpdateTotal();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The cell's Tag, compared with YesNo.Yes, says whether the row accepts negative amounts;
        /// negatives are also allowed when the AllowMinusQtyInv setting is on. An empty Tag skips
        /// the key filtering.
        /// </summary>
        private void txtPayment_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                string strTag = (sender as TextBox).Tag.ToString();
                if (strTag == null)
                {
                    return;
                }
                if (strTag.Length <= 0)
                {
                    return;
                }

                string strValue = (sender as TextBox).Text.Trim();

                bool blnAllowMinus;
                if (int.Parse(strTag) == (int)Util.gVar.YesNo.Yes)
                {
                    blnAllowMinus = true;
                }
                else
                {
                    blnAllowMinus = false;

                }

                e.Handled = Util.gFun.AllowTextBoxDecimal(sender, e, Util.gVar.SysPara.AmountDP, blnAllowMinus || Util.gVar.SysPara.AllowMinusQtyInv);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// For rows whose Tag is 1, a non-zero value typed without a minus is made negative, for
        /// example "25" becomes "-25", and the totals are recomputed. Group separators are then
        /// shown. Empty text and a lone "-" return before any change.
        /// </summary>
        private void txtPayment_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                mblnGotFocusPayment = false;

                string strValue = (sender as TextBox).Text.Trim();

                if (strValue.Length <= 0)
                {
                    return;
                }

                if (int.Parse((sender as TextBox).Tag.ToString()) == 1)//If can handle minus qty
                {
                    if (strValue.Equals("-"))
                    {
                        return;
                    }

                    if (!strValue.Contains("-") && (decimal.Parse(strValue) != 0))
                    {
                        strValue = "-" + strValue;

                        (sender as TextBox).Text = strValue;
                        UpdateTotal();
                    }
                }

                Util.gFun.ShowNumberGroupSeparatorOnTextBox(sender, Util.gVar.SysPara.AmountDP);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Recomputes the date pickers for any range type except CUSTOM and saves the choice. The
        /// handler is skipped while a date picker has focus, which is when the picker handlers
        /// switch the combo to CUSTOM, so the typed dates stay and CUSTOM is not saved.
        /// </summary>
        private void cboDateRangeType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (mblnGotFocusDate)
                {
                    return;
                }

                if (cboDateRangeType.SelectedValue == null)
                {
                    return;
                }

                int intDateRangeType = int.Parse(cboDateRangeType.SelectedValue.ToString());
                if (intDateRangeType != (int)Util.gVar.DateRangeCompareType.CUSTOM)
                {
                    Util.sysFun.GetDateRangeByTypeForStatement(250, intDateRangeType, dateFrom, dateTo);
                }
                Util.sysFun.WriteIniByMsgIDAndUser(250, "DATE_RANGE_TYPE",(sender as ComboBox).SelectedValue.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// After confirmation, removes rows whose payment parses to 0, queueing their link rows in
        /// edit mode; rows with an empty payment are kept. The index advances only when a row
        /// stays, because RemoveAt shifts the next row into the same index. For example, payments
        /// 0, 5, 0 remove index 0, keep 5 at index 0, then remove the last row. SNs and totals are
        /// refreshed only if something was removed.
        /// </summary>
        private void btnRemoveDocsWithZeroAmount_Click(object sender, RoutedEventArgs e)
        {
            int intI = 0;
            bool blnConfirm = false;
            try
            {
                if (!ExistDoc(true))
                {
                    return;
                }

                if (MessageBox.Show(Util.gFun.ReadTextFromLanguage("11245"), Util.gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    return;
                }

                while (intI <= mcolChose.Count - 1)
                {
                    {
                        if (mcolChose[intI].Payment != null && mcolChose[intI].Payment.Length > 0 && decimal.Parse(mcolChose[intI].Payment) == 0)
                        {
                            if (mintOpType == 2 && mcolChose[intI].RowIDOfVSDoc != null && mcolChose[intI].RowIDOfVSDoc.Length > 0 && !ExistInvoiceInRemoveList(mcolChose[intI].RowIDOfVSDoc))
                            {
                                mcolRemoved.Add(mcolChose[intI]);
                            }
                            mcolChose.RemoveAt(intI);

                            if (!blnConfirm)
                            {
                                blnConfirm = true;
                            }
                        }
                        else
                        {
                            intI++;
                        }
                    }
                }

                if (blnConfirm)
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
        /// <summary>
        /// Without confirmation, sets every row's payment to its balance due and makes the amount
        /// received equal the new total.
        /// </summary>
        private void btnReceiveAllBalanceDue_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int intI;
                for (intI = 0; intI < mcolChose.Count; intI++)
                {
                    mcolChose[intI].Payment = mcolChose[intI].BalanceDue;
                }
                UpdateTotal();

                txtAmountReceived.Text = txtTotalPayment.Text;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// After confirmation, queues linked rows for deletion in edit mode and empties the grid;
        /// with no rows left, no renumbering is needed.
        /// </summary>
        private void btnRemoveAllDocs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!ExistDoc(true))
                {
                    return;
                }

                if (MessageBox.Show(Util.gFun.ReadTextFromLanguage("11244"), Util.gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    return;
                }

                for (int intI = 0; intI < mcolChose.Count; intI++)
                {
                    if (mintOpType == 2 && mcolChose[intI].RowIDOfVSDoc != null && mcolChose[intI].RowIDOfVSDoc.Length > 0 && !ExistInvoiceInRemoveList(mcolChose[intI].RowIDOfVSDoc))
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
        /// Returns true when the grid has rows; otherwise it shows a message when blnShowMsg is
        /// set.
        /// </summary>
        private bool ExistDoc(bool blnShowMsg)
        {
            bool blnResult = false;
            try
            {
                blnResult = mcolChose.Count > 0;
                if ((!blnResult) && blnShowMsg)
                {
                    MessageBox.Show(Util.gFun.ReadTextFromLanguage("11259"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnResult;
        }

        /// <summary>
        /// After confirmation, sets every row's payment to "0". After first load, UpdateTotal also
        /// copies the new total into the amount received when the total changed.
        /// </summary>
        private void btnZeroAmount_Click(object sender, RoutedEventArgs e)
        {
            int intI;
            try
            {
                if(!ExistDoc(true))
                {
                    return;
                }

                if (MessageBox.Show(Util.gFun.ReadTextFromLanguage("11243"), Util.gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    return;
                }
                for (intI = 0; intI < mcolChose.Count; intI++)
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
        /// Marks the payment cell as focused so that TextChanged recalculates. The text is
        /// selected, separators are removed from values other than empty and "-", and the text is
        /// selected again because it was replaced.
        /// </summary>
        private void txtPayment_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusPayment = true;

            Util.GridClass.SelectAllText(sender, e);
            string strValue = (sender as TextBox).Text.Trim();
            if (strValue.Length <= 0)
            {
                return;
            }
            if (strValue.Equals("-"))
            {
                return;
            }
            Util.gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
            Util.GridClass.SelectAllText(sender, e);
        }

        /// <summary>
        /// Saves the chosen payment mode under the "PAYMENT_MODE" key that InitCtrls passes when
        /// loading this combo.
        /// </summary>
        private void cboPaymentMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as ComboBox).SelectedValue != null)
            {
                Util.sysFun.WriteIniByMsgIDAndUser(250, "PAYMENT_MODE", (sender as ComboBox).SelectedValue.ToString());
            }
        }

        /// <summary>
        /// Saves the chosen payee under the "EMPLOYEE" key that InitAsync passes when loading the
        /// employee combo.
        /// </summary>
        private void cboPayee_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as ComboBox).SelectedValue != null)
            {
                Util.sysFun.WriteIniByMsgIDAndUser(250, "EMPLOYEE", (sender as ComboBox).SelectedValue.ToString());
            }
        }
        /// <summary>
        /// Ignored during first load, so restoring the saved preference in InitCtrls does not
        /// rewrite rows. Otherwise it fills every row with its balance due, syncs the amount
        /// received and saves the preference as "1".
        /// </summary>
        private void chkDefaultReceiveFullPayment_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading)
                {
                    return;
                }

                int intI;
                for (intI = 0; intI < mcolChose.Count; intI++)
                {
                    mcolChose[intI].Payment = mcolChose[intI].BalanceDue;
                }
                UpdateTotal();
                txtAmountReceived.Text = txtTotalPayment.Text;

                Util.sysFun.WriteIniByMsgIDAndUser(250, "DEF_RECEIVE_FULL_PAYMENT", "1");

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Only saves the preference; existing row payments are left as they are.
        /// </summary>
        private void chkDefaultReceiveFullPayment_Unchecked(object sender, RoutedEventArgs e)
        {
            Util.sysFun.WriteIniByMsgIDAndUser(250, "DEF_RECEIVE_FULL_PAYMENT", "0");
        }

        /// <summary>
        /// A date picked by the user, with the picker focused and first load over, switches the
        /// range combo to CUSTOM.
        /// </summary>
        private void dateFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnIsFirstTimeLoading)
            {
                return;
            }
            if (!mblnGotFocusDate)
            {
                return;
            }
            cboDateRangeType.SelectedValue = (int)Util.gVar.DateRangeCompareType.CUSTOM;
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

        private async void btnExport_Click(object sender, RoutedEventArgs e)
        {
            await HandlePrint(sender, e, 3);
        }

        /// <summary>
        /// Clears this form and asks the main window to open a tab for id 250 in add mode.
        /// </summary>
        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ClearData();
                dateVoucher.SelectedDate = DateTime.Now;
                int intMsgID = 250;
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, intMsgID, (int)Util.gVar.ENUM_OP_TYPE.OP_TYPE_ADD);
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

        /// <summary>
        /// Opens the drop-down as soon as text is typed, so matches are visible while the user
        /// searches.
        /// </summary>
        private void cboCustomer_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!(sender as ComboBox).IsDropDownOpen)
            {
                (sender as ComboBox).IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// Same rule as dateFrom: a user-picked end date switches the range combo to CUSTOM.
        /// </summary>
        private void dateTo_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnIsFirstTimeLoading)
            {
                return;
            }
            if (!mblnGotFocusDate)
            {
                return;
            }
            cboDateRangeType.SelectedValue = (int)Util.gVar.DateRangeCompareType.CUSTOM;
        }

        private void txtAmountReceived_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Requires a customer and a keyword, then appends the matching outstanding invoices to the
        /// grid.
        /// </summary>
        private async void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if(!IsValidCustomer())
                {
                    return;
                }

                if (txtKeywords.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(Util.gFun.ReadTextFromLanguage("11248"));
                    return;
                }

                await LoadSB(TAG_ADD);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
