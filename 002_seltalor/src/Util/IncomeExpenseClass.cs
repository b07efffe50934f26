/*
 * Model and static helpers for other-income and other-expense documents. Each IncomeExpenseClass
 * instance is one detail line (category, settlement account, amount and remark) held in an
 * ObservableCollection for a WPF grid, and the static methods load, edit, total and save those
 * lines. A Boolean argument picks the side throughout: table income or expense, key column
 * income_id or expense_id, voucher type 25 or 24, and the category table and resource key.
 * AddNewRow and Remove edit the in-memory list and queue deleted loaded rows in a second list;
 * SaveDoc writes the header row and SaveMoneyIOForOtherIncomeExpense writes inserts, updates and
 * deletes into money_io, both on a transaction the caller supplies. Methods that touch the
 * database or a list catch every exception and show its message in a MessageBox instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using seltalor;


namespace seltalor.Util
{
    /// <summary>
    /// Serves both as a document detail line and as a category list item; the category loaders fill
    /// only CategoryID and CategoryName.
    /// </summary>
    public class IncomeExpenseClass : INotifyPropertyChanged
    {

        /// <summary>
        /// Only the CategoryID, SettlementAccountID and Amount setters raise this event, so
        /// bindings see changes to the other properties only when they reread them.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// True for rows made by AddNewRow and false for rows read by LoadDetail; Remove and the
        /// save method use it to choose between INSERT, UPDATE and queuing for DELETE.
        /// </summary>
        public bool IsNewAdded { get; set; }
        public bool IsEnabled { get; set; }
        /// <summary>
        /// For rows read by LoadDetail this holds the money_io row_id used in UPDATE and DELETE;
        /// for new rows it is a counter one above the last row's. Remove matches it against the
        /// clicked image's Tag.
        /// </summary>
        public string SN { set; get; }

        private string mstrCategoryID;

        public string CategoryID
        {
            set
            {
                // The value is stored before the event is raised, so handlers that read CategoryID
                // inside the event already get the new value.
                mstrCategoryID = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("CategoryID"));
                }
            }
            get
            {
                return mstrCategoryID;
            }
        }

        public string CategoryName { set; get; }

        private string mstrSettlementAccountID;
        public string SettlementAccountID
        {
            set
            {
                mstrSettlementAccountID = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("SettlementAccountID"));
                }
            }
            get
            {
                return mstrSettlementAccountID;
            }
        }

        public string SettlementAccountName { get; set; }

        private string mstrAmount;
        /// <summary>
        /// Kept as text and may contain group separators, because LoadDetail fills it through
        /// gFun.Thousands; UpdateTotalAmount reads it back with Decimal.Parse.
        /// </summary>
        public string Amount
        {
            set
            {
                mstrAmount = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Amount"));
                }
            }
            get
            {
                return mstrAmount;
            }
        }

        public string Remark { set; get; }
        public string CurrencySymbol { set; get; }
        /// <summary>
        /// Set by AddNewRow from sysFun.GetMaxLengthAmount and by LoadDetail from
        /// sysFun.GetMaxLengthQty.
        /// </summary>
        public int MaxLengthAmount { set; get; }


        /// <summary>
        /// Sums every non-empty Amount and writes the total formatted with gVar.SysPara.AmountDP
        /// decimals. Decimal.Parse accepts group separators, so under a culture using comma
        /// grouping "1,200.50", "" and "99.50" give 1300. One unparsable amount stops the loop,
        /// leaves the TextBlock unchanged and shows the error.
        /// </summary>
        public static void UpdateTotalAmount(ObservableCollection<IncomeExpenseClass> mcol, TextBlock txtTotalAmount)
        {
            try
            {
                decimal decTotalAmount = 0;
                for (int I = 0; I < mcol.Count; I++)
                {
                    if (mcol[I].Amount != null && mcol[I].Amount.Length > 0)
                    {
                        decTotalAmount = decTotalAmount + Decimal.Parse(mcol[I].Amount);
                    }
                }
                txtTotalAmount.Text = gFun.Thousands(decTotalAmount, gVar.SysPara.AmountDP);
            }
            catch (System.Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Maps the income/expense flag to the header table name and is used by every header query
        /// in this class.
        /// </summary>
        public static string GetTableNameOfDoc(bool blnIsIncome)
        {
            string strTable;
            if (blnIsIncome)
            {
                strTable = "income";
            }
            else
            {
                strTable = "expense";
            }
            return strTable;
        }

        /// <summary>
        /// Gives the key column that matches GetTableNameOfDoc for the same flag; the two must stay
        /// paired.
        /// </summary>
        public static string GetFieldNameOfDocID(bool blnIsIncome)
        {
            string strField;
            if (blnIsIncome)
            {
                strField = "income_id";
            }
            else
            {
                strField = "expense_id";
            }
            return strField;
        }

        /// <summary>
        /// Looks up the header key for a voucher number within the current owner. A null or empty
        /// result counts as not found and shows text 30025 unless blnShowMsg is false; on an
        /// exception the method returns null.
        /// </summary>
        public static async System.Threading.Tasks.Task<string> GetDocID(bool blnIsIncome, string strDocNo, bool blnShowMsg = true)
        {
            string strDocID = null;
            try
            {
                string strTable = GetTableNameOfDoc(blnIsIncome);
                string strField = GetFieldNameOfDocID(blnIsIncome);

                // The voucher number is bound as @voucher_no, while the table, column and owner id
                // are built into the SQL text.
                strDocID = await MySqlUtil.GetSingleValueAsync("select " + strField + " from " + strTable
                                            + " where owner_id= " + gVar.gstrOwnerID + " and voucher_no=@voucher_no",
                                            null, null, new MySqlConnector.MySqlParameter("@voucher_no", strDocNo));

                if (strDocID == null || strDocID.Length <= 0)
                {
                    if (blnShowMsg) System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30025"));
                }
            }
            catch (System.Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }

            return strDocID;
        }


        /// <summary>
        /// Removes the row whose SN equals the Tag of the clicked Image after the user confirms. In
        /// update mode (intOpType 2) a row that came from the database is also queued in mcolRemove
        /// so the save can delete it.
        /// </summary>
        public static bool Remove(object sender, ObservableCollection<IncomeExpenseClass> mcol
                                     , ObservableCollection<IncomeExpenseClass> mcolRemove, int intOpType)
        {
            bool blnResult = false;
            try
            {
                int I;
                string strSN;

                // Refuses when one row or none is left, so the document always keeps at least one
                // line.
                if (mcol.Count <= 1)
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30027"));
                    return false;
                }

                // Throws, and so shows the error, if sender is not an Image or its Tag is null.
                strSN = (sender as System.Windows.Controls.Image).Tag.ToString();

                for (I = 0; I < mcol.Count; I++)
                {
                    if (mcol[I].SN.Equals(strSN))
                    {
                        // Answering anything but Yes leaves the list unchanged, yet the method
                        // still returns true.
                        if (System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30028"), "", System.Windows.MessageBoxButton.YesNo)
                          != System.Windows.MessageBoxResult.Yes)
                        {
                            break;
                        }

                        // New rows have no database record, so they are simply dropped, and only
                        // loaded rows are queued for DELETE.
                        if (intOpType == 2 && !mcol[I].IsNewAdded)
                        {
                            mcolRemove.Add(mcol[I]);
                        }

                        // The row is queued before RemoveAt, and the loop breaks at once because
                        // the indexes shift after removal.
                        mcol.RemoveAt(I);
                        break;
                    }
                }
                // True means the guard passed and no exception occurred; it does not mean a row
                // was found or removed.
                blnResult = true;
            }
            catch (System.Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }

            return blnResult;
        }

        //收入支出 blnIsIncome true=收入;false=支出
        //intOpType:1=insert; 2=update;3=view
        public static async System.Threading.Tasks.Task<int> SaveDoc(MySqlConnector.MySqlTransaction tran, bool blnIsIncome, int intOpType, string strDocDate,
                        string strDocNo, string strTotalAmount, string strDocID = null)
        {
            // Returns the affected-row count from ExecuteNonQueryAsync, or -1 if building or
            // running the statement throws.
            int intResult = -1;
            try
            {
                string strSql;
                string strTable = GetTableNameOfDoc(blnIsIncome);
                string strField = GetFieldNameOfDocID(blnIsIncome);

                // Only intOpType 1 inserts; any other value, including 3, builds an UPDATE keyed
                // on strDocID and the owner.
                if (intOpType == 1)
                {
                    // Owner id, document date and user id are built into the SQL text; the voucher
                    // number and total are bound as parameters, and created_by is the current
                    // user.
                    strSql = "insert into " + strTable + "("
                                + "owner_id,"
                                + "voucher_no,"
                                + "voucher_date,"
                                + "total_amount,"
                                + "created_by)"
                                + "value("
                                + gVar.gstrOwnerID + ","
                                + "@voucher_no" + ","
                                + gFun.SngQuote(strDocDate) + ","
                                + "@total_amount" + ","
                                + gVar.gUser.UserID + ")";
                }
                else
                {
                    // The UPDATE leaves voucher_no unchanged and stamps modified_by and
                    // modified_datetime with the current user and local time.
                    strSql = "update " + strTable + " set "
                             + " voucher_date=" + gFun.SngQuote(strDocDate) + ","
                             + "total_amount =@total_amount,"
                             + "modified_by=" + gVar.gUser.UserID + ","
                             + "modified_datetime =" + gFun.SngQuote(gFun.FormatDateTime(System.DateTime.Now, false, false))
                             + " where " + strField + "=@doc_id and owner_id=" + gVar.gstrOwnerID;
                }

                // All three parameters are bound on both branches: INSERT uses @voucher_no and
                // @total_amount, and UPDATE uses @total_amount and @doc_id.
                intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, null,
                                            new MySqlConnector.MySqlParameter("@voucher_no", strDocNo),
                                            new MySqlConnector.MySqlParameter("@total_amount", strTotalAmount),
                                            new MySqlConnector.MySqlParameter("@doc_id", strDocID));

            }
            catch (System.Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }
            return intResult;
        }

        /// <summary>
        /// Fills the document number and date from the header row with the given key, on its own
        /// connection rather than a transaction. If no row matches, both controls keep their
        /// current values.
        /// </summary>
        public static async System.Threading.Tasks.Task LoadDocInfo(string strDocID, TextBlock txtDocNo,
                        DatePicker dateDoc, bool blnIsIncome)
        {
            string sql = "";
            try
            {
                string strTable = GetTableNameOfDoc(blnIsIncome);
                string strField = GetFieldNameOfDocID(blnIsIncome);

                sql = "select * from " + strTable + " where " + strField + "=@doc_id";
                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                using (var cmd = new MySqlConnector.MySqlCommand(sql, conn))
                {
                    cmd.CommandTimeout = 100;
                    cmd.Parameters.Add(new MySqlConnector.MySqlParameter("@doc_id", strDocID));
                    using (var dr = await cmd.ExecuteReaderAsync())
                    {
                        if (await dr.ReadAsync())
                        {
                            txtDocNo.Text = dr["voucher_no"].ToString();
                            // Convert.ToDateTime throws on a DBNull date; the catch shows the
                            // error, and txtDocNo has already been set by then.
                            dateDoc.SelectedDate = System.Convert.ToDateTime(dr["voucher_date"]);
                        }
                    }
                }
            }
            catch (System.Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Appends money_io lines of voucher type 25 or 24 for the given voucher to mcol without
        /// clearing it first. Ordering by row_id makes the last item carry the highest SN, which
        /// AddNewRow relies on to number new rows.
        /// </summary>
        public static async System.Threading.Tasks.Task LoadDetail(ObservableCollection<IncomeExpenseClass> mcol, string strVoucherID,
                      int intOpType, bool blnIncome)
        {
            string sql = "";
            try
            {
                int intVoucherTypeID;
                if (blnIncome)
                {
                    intVoucherTypeID = 25;  //25=other income
                }
                else
                {
                    intVoucherTypeID = 24; //24=other expenses
                }

                sql = "select row_id,"
                        + "income_expense_category_id,"
                        + "settlement_account_id,"
                        + "paid,"
                        + "remark from "
                        + "money_io "
                        + " where voucher_id=@voucher_id"
                        + " and owner_id = " + gVar.gstrOwnerID
                        + " and voucher_type_id=" + intVoucherTypeID
                        + " order by row_id asc";

                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                using (var cmd = new MySqlConnector.MySqlCommand(sql, conn))
                {
                    cmd.CommandTimeout = 100;
                    cmd.Parameters.Add(new MySqlConnector.MySqlParameter("@voucher_id", strVoucherID));
                    using (var dr = await cmd.ExecuteReaderAsync())
                    {
                        while (await dr.ReadAsync())
                        {
                            IncomeExpenseClass mclass = new IncomeExpenseClass();

                            // MaxLengthAmount here comes from sysFun.GetMaxLengthQty, while
                            // AddNewRow uses sysFun.GetMaxLengthAmount.
                            mclass.MaxLengthAmount = sysFun.GetMaxLengthQty();
                            mclass.SN = dr["row_id"].ToString();
                            mclass.CategoryID = dr["income_expense_category_id"].ToString();
                            mclass.SettlementAccountID = dr["settlement_account_id"].ToString();
                            mclass.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                            // The paid column is parsed and reformatted with group separators, so
                            // loaded amounts look the same as displayed totals and can be parsed
                            // again by UpdateTotalAmount.
                            mclass.Amount = gFun.Thousands(decimal.Parse(dr["paid"].ToString()), gVar.SysPara.AmountDP);
                            mclass.Remark = dr["remark"].ToString();
                            mclass.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                            // Rows opened in view mode (intOpType 3) are disabled; every other
                            // mode leaves them editable.
                            mclass.IsEnabled = (intOpType == 3 ? false : true);
                            // Marks the row as existing, so saving in update mode issues an UPDATE
                            // for it and Remove queues it for DELETE.
                            mclass.IsNewAdded = false;

                            mcol.Add(mclass);
                        }
                    }
                }
            }
            catch (System.Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Appends an editable new row numbered one above the last row's SN: an empty list gives
        /// "1", and a last SN of "7" gives "8".
        /// </summary>
        public static void AddNewRow(ObservableCollection<IncomeExpenseClass> mcol)
        {
            try
            {
                IncomeExpenseClass mclass = new IncomeExpenseClass();

                mclass.MaxLengthAmount = sysFun.GetMaxLengthAmount();
                if (mcol.Count == 0)
                {
                    mclass.SN = "1";
                }
                else
                {
                    // A non-numeric last SN makes Int32.Parse throw; the catch shows the error and
                    // no row is added.
                    mclass.SN = (Int32.Parse(mcol[mcol.Count - 1].SN) + 1).ToString();
                } 
                mclass.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                mclass.IsNewAdded = true;
                mclass.IsEnabled = true;
                if (mcol.Count > 0)
                {
                    // A new line starts with the previous line's category; the first line starts
                    // with none.
                    mclass.CategoryID = mcol[mcol.Count - 1].CategoryID;
                }     

                mcol.Add(mclass);
            }
            catch (System.Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Refills the application resource "KeyIncomeCategory" with the owner's income categories
        /// sorted by name. The resource must exist as an IncomeCollection; otherwise the cast gives
        /// null, Clear throws and only the error is shown.
        /// </summary>
        public static async System.Threading.Tasks.Task LoadIncomeCategoryToApp()
        {
            string sql = "";
            try
            {
                IncomeCollection colItems = System.Windows.Application.Current.Resources["KeyIncomeCategory"] as IncomeCollection;
                // Clearing first keeps repeated loads from duplicating entries, and filling the
                // same instance lets views already bound to it see the new items.
                colItems.Clear();

                sql = "select * from income_category where owner_id=" + gVar.gstrOwnerID
                                + " order by category_name ";

                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                using (var cmd = new MySqlConnector.MySqlCommand(sql, conn))
                {
                    cmd.CommandTimeout = 100;
                    using (var dr = await cmd.ExecuteReaderAsync())
                    {
                        while (await dr.ReadAsync())
                        {
                            IncomeExpenseClass mclass = new IncomeExpenseClass();

                            mclass.CategoryID = dr["category_id"].ToString();
                            mclass.CategoryName = dr["category_name"].ToString();
                            colItems.Add(mclass);
                        }
                    }
                }

                // Assigns the same instance back to its key, since the items were added in place.
                System.Windows.Application.Current.Resources["KeyIncomeCategory"] = colItems;
            }
            catch (System.Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }

        }

        /// <summary>
        /// Declared async void, so callers cannot await it or know when the combo box is filled;
        /// every exception is caught inside. The income flag picks the category table.
        /// </summary>
        public static async void cboLoadCategory(ComboBox cbo, bool blnIsIncome, bool blnAddEmptyItem = true)
        {
            try
            {
                string strSql;

                string strTable;
                if (blnIsIncome)
                {
                    strTable = "income_category";
                }
                else
                {
                    strTable = "expense_category";
                }
                strSql = "select category_id,category_name from "
                           + " " + strTable 
                           + " where owner_id=" + gVar.gstrOwnerID
                           + " order by category_name ";

                // The combo box is filled by sysFun.cboLoadFromDB, which receives the query and
                // the flag for adding an empty first item.
                await sysFun.cboLoadFromDB(cbo, strSql, blnAddEmptyItem);
            }
            catch (System.Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// General form of LoadIncomeCategoryToApp that picks the table and resource key from the
        /// flag. The cast to ICollection&lt;IncomeExpenseClass&gt; succeeds for any resource
        /// collection of these items, including ExpenseCollection; a missing key makes Clear throw,
        /// and the catch shows the error.
        /// </summary>
        public static async System.Threading.Tasks.Task LoadCategoryToApp(bool blnIsIncome)
        {
            string sql = "";
            string strKeyName;
            try
            {
                string strTable;
                if (blnIsIncome)
                {
                    strTable = "income_category";
                    strKeyName = "KeyIncomeCategory";
                }
                else
                {
                    strTable = "expense_category";
                    strKeyName = "KeyExpenseCategory";
                }

                ICollection<IncomeExpenseClass> colItems = System.Windows.Application.Current.Resources[strKeyName] as ICollection<IncomeExpenseClass>;
                colItems.Clear();

                sql = "select * from " + strTable + " where owner_id =" + gVar.gstrOwnerID
                            + " order by category_name ";

                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                using (var cmd = new MySqlConnector.MySqlCommand(sql, conn))
                {
                    cmd.CommandTimeout = 100;
                    using (var dr = await cmd.ExecuteReaderAsync())
                    {
                        while (await dr.ReadAsync())
                        {
                            IncomeExpenseClass mclass = new IncomeExpenseClass();

                            mclass.CategoryID = dr["category_id"].ToString();
                            mclass.CategoryName = dr["category_name"].ToString();
                            colItems.Add(mclass);
                        }
                    }
                }

                System.Windows.Application.Current.Resources[strKeyName] = colItems;
            }
            catch (System.Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }
        }


        /// <summary>
        /// Writes the detail lines into money_io on the caller's transaction: first DELETE the
        /// queued removed rows (update mode only), then INSERT new rows and UPDATE existing ones in
        /// batches of up to 500. Returns 1 on success and -1 on any failed check or exception,
        /// without committing or rolling back tran itself.
        /// </summary>
        public static async System.Threading.Tasks.Task<int> SaveMoneyIOForOtherIncomeExpense(MySqlConnector.MySqlTransaction tran, bool blnIsIncome,
                      int intOpType, ObservableCollection<IncomeExpenseClass> mcol, ObservableCollection<IncomeExpenseClass> mcolRemove,
                      string strDocID, string strDocDate)
        {
            int intResult = -1;
            // Declared outside the loop; when intOpType is neither 1 nor 2 it is never set and
            // stays false, so every row takes the UPDATE branch.
            bool blnAddNew = false;

            int intCountInsert = 0;
            int intCountUpdate = 0;
            string strSqlInsert = "";
            string strSqlUpdate = "";
            string strHeadInsert;
            List<MySqlConnector.MySqlParameter> lstInsertParams = new List<MySqlConnector.MySqlParameter>();
            List<MySqlConnector.MySqlParameter> lstUpdateParams = new List<MySqlConnector.MySqlParameter>();

            try
            {
                int I;

                string strRemark;
                string strPaid;
                string strRemarkParam;
                string strCategoryParam;
                string strVoucherIDParam;
                string strPaidParam;
                string strAccountParam;
                string strRowParam;
                int intVoucherType; 

                //Delete--------------------------------
                if (intOpType == 2)
                {
                    // Builds one DELETE with a parameter for each queued row, for example
                    // "@row_id0,@row_id1" for two rows.
                    string strRows = "";
                    List<MySqlConnector.MySqlParameter> lstDeleteParams = new List<MySqlConnector.MySqlParameter>();
                    for (I = 0; I < mcolRemove.Count; I++)
                    {
                        // Queued rows with a null SN are skipped.
                        if (mcolRemove[I].SN != null)
                        {
                            if (strRows.Length > 0)
                            {
                                strRows = strRows + ",";
                            }

                            strRowParam = "@row_id" + I;
                            strRows = strRows + strRowParam;
                            lstDeleteParams.Add(new MySqlConnector.MySqlParameter(strRowParam, mcolRemove[I].SN));
                        }
                    }

                    if (strRows.Length > 0)
                    {
                        intResult = await MySqlUtil.ExecuteNonQueryAsync("delete from money_io where row_id in (" + strRows
                                               + ") and owner_id=" + gVar.gstrOwnerID, tran, null, lstDeleteParams.ToArray());

                        // A failed DELETE returns before any INSERT or UPDATE is added to the
                        // transaction.
                        if (intResult < 0) return -1;
                    }
                }
                //--------------------------------------

                if (blnIsIncome)
                {
                    intVoucherType = 25;  //25=other income
                }
                else
                {
                    intVoucherType = 24; //24=other expenses
                }

                // Shared head of each multi-row INSERT; it is reused whenever a new batch starts
                // after a flush.
                strHeadInsert = "insert into money_io("
                            + "owner_id,"
                            + "income_expense_category_id,"
                            + "voucher_type_id,"
                            + "voucher_id,"
                            + "voucher_date,"
                            + "amount,"
                            + "paid,"
                            + "due_added,"
                            + "settlement_account_id,"
                            + "created_by,"
                            + "remark,"
                            + "customer_supplier_id,"
                            + "currency_id,"
                            + "ex_rate)" + "values ";

                //Save--------------------------------
                for (I = 0; I < mcol.Count; I++)
                {
                    if (intOpType == 1)
                    {
                        blnAddNew = true;
                    }
                    else if (intOpType == 2)
                    {
                        if (mcol[I].IsNewAdded)
                        {
                            blnAddNew = true;
                        }
                        else
                        {
                            blnAddNew = false;
                        }
                    }

                    strRemark = mcol[I].Remark;
                    // The displayed amount, which may contain group separators, goes through
                    // gFun.StandardSQLNumber before binding, and the same value is later bound to
                    // both paid and due_added.
                    strPaid = gFun.StandardSQLNumber(mcol[I].Amount);

                    // A null remark is bound as an empty string.
                    if (strRemark == null) strRemark = "";

                    strRemarkParam = "@remark" + I;
                    strCategoryParam = "@category_id" + I;
                    strVoucherIDParam = "@voucher_id" + I;
                    strPaidParam = "@paid" + I;
                    strAccountParam = "@settlement_account_id" + I;
                    strRowParam = "@row_id" + I;

                    if (blnAddNew)
                    {
                        intCountInsert = intCountInsert + 1;

                        // The first row of a batch starts with the shared head, and each later row
                        // adds a comma, giving one INSERT with many VALUES tuples.
                        if (strSqlInsert.Length <= 0)
                        {
                            strSqlInsert = strHeadInsert;
                        }
                        else
                        {
                            strSqlInsert = strSqlInsert + ",";
                        }

                        // Fixed values per row: amount 0, paid and due_added both set to the line
                        // amount, customer_supplier_id -1, the primary currency, and ex_rate 1.
                        strSqlInsert = strSqlInsert + " ("
                                      + gVar.gstrOwnerID + ","
                                      + strCategoryParam + ","
                                      + intVoucherType + ","
                                      + strVoucherIDParam + ","
                                      + gFun.SngQuote(strDocDate) + ",0,"
                                      + strPaidParam + ","
                                      + strPaidParam + ","
                                      + strAccountParam + ","
                                      + gVar.gUser.UserID + ","
                                      + strRemarkParam + ",-1,"
                                      + gVar.PrimaryCurrency.CurrencyID + ",1)";
                        lstInsertParams.Add(new MySqlConnector.MySqlParameter(strRemarkParam, strRemark));
                        lstInsertParams.Add(new MySqlConnector.MySqlParameter(strCategoryParam, mcol[I].CategoryID));
                        lstInsertParams.Add(new MySqlConnector.MySqlParameter(strVoucherIDParam, strDocID));
                        lstInsertParams.Add(new MySqlConnector.MySqlParameter(strPaidParam, strPaid));
                        lstInsertParams.Add(new MySqlConnector.MySqlParameter(strAccountParam, mcol[I].SettlementAccountID));

                        // A full batch of 500 is sent at once and must report exactly 500 affected
                        // rows; any other count returns -1.
                        if (intCountInsert >= 500)
                        {
                            intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlInsert, tran, null, lstInsertParams.ToArray());

                            if (intResult != intCountInsert)
                            {
                                return -1;
                            }

                            // Resetting the count, text and parameters makes the next new row
                            // start a fresh statement with the shared head.
                            intCountInsert = 0;
                            strSqlInsert = "";
                            lstInsertParams.Clear();
                        }
                    }
                    else
                    {
                        intCountUpdate = intCountUpdate + 1;

                        // UPDATE statements are joined with semicolons into one command text that
                        // runs with one combined parameter list.
                        if (strSqlUpdate.Length > 0)
                        {
                            strSqlUpdate = strSqlUpdate + ";";
                        }

                        // Each UPDATE targets the row whose row_id equals the row's SN within the
                        // current owner; voucher_id and voucher type are left unchanged.
                        strSqlUpdate = strSqlUpdate
                                    + "update money_io set  income_expense_category_id=" + strCategoryParam
                                    + ",voucher_date=" + gFun.SngQuote(strDocDate)
                                    + ",paid=" + strPaidParam
                                    + ",due_added=" + strPaidParam
                                    + ",settlement_account_id=" + strAccountParam
                                    + ",modified_by=" + gVar.gUser.UserID
                                    + ",modified_datetime="
                                    + gFun.SngQuote(gFun.GetNowDateTime())
                                    + ",remark=" + strRemarkParam
                                    + " where row_id =" + strRowParam
                                    + " and owner_id=" + gVar.gstrOwnerID;
                        lstUpdateParams.Add(new MySqlConnector.MySqlParameter(strRemarkParam, strRemark));
                        lstUpdateParams.Add(new MySqlConnector.MySqlParameter(strCategoryParam, mcol[I].CategoryID));
                        lstUpdateParams.Add(new MySqlConnector.MySqlParameter(strPaidParam, strPaid));
                        lstUpdateParams.Add(new MySqlConnector.MySqlParameter(strAccountParam, mcol[I].SettlementAccountID));
                        lstUpdateParams.Add(new MySqlConnector.MySqlParameter(strRowParam, mcol[I].SN));

                        // A full batch of 500 UPDATEs fails only on a negative result, not on a
                        // count mismatch.
                        if (intCountUpdate >= 500)
                        {
                            intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlUpdate, tran, null, lstUpdateParams.ToArray());

                            if (intResult < 0) return -1;

                            intCountUpdate = 0;
                            strSqlUpdate = "";
                            lstUpdateParams.Clear();
                        }
                    }
                }

                //以最后不足500 记录
                if (strSqlInsert.Length > 0)
                {

                    // The last partial INSERT batch is checked only for a negative result, unlike
                    // the full 500-row batches.
                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlInsert, tran, null, lstInsertParams.ToArray());
                    if (intResult < 0) return -1;
                }
                if (strSqlUpdate.Length > 0)
                {
                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlUpdate, tran, null, lstUpdateParams.ToArray());
                    if (intResult < 0) return -1;
                }

                // Success reports 1 rather than any affected-row count.
                intResult = 1;
            }
            catch (System.Exception err)
            {
                // Statements already run on tran stay in it; the caller decides whether to commit
                // or roll back after -1.
                intResult = -1;
                System.Windows.MessageBox.Show(err.Message);
            }

            return intResult;
        }
    }
}
