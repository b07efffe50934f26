/*
 * Static helpers on the partial sysFun class for a WPF front end backed by MySQL. They open a
 * batch-number picker for a goods row, look up or insert goods batch records scoped to the current
 * owner, decide from trial and license state whether a paid feature may be used, and fill combo
 * boxes and date pickers for date-range and status filters. Both batch queries build their
 * parameters through GetBatchNoParameters. The date-range ids loaded into combo boxes are read
 * back by the GetDateRangeByType* switches, so the two sides must agree. Errors are caught and
 * shown in a message box instead of being thrown, so callers see null, false or unchanged
 * controls.
 */
using MaterialDesignThemes.Wpf;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.Util
{
    partial class sysFun
    {
        /// <summary>
        /// Opens the batch-number window for the goods row whose SN equals the clicked button's
        /// Tag. Being async void, it cannot be awaited and its exceptions cannot reach the caller,
        /// so the catch below is the only error handling.
        /// </summary>
        public static async void HandelOnSelectBatchNo(int msgId, UserControl oUC, object sender, ObservableCollection<GoodsChoseClass> mcolGoodsChose, string strWarehouesID = null)
        {
            try
            {
                // If sender is not a Button, the as-cast yields null and reading Tag throws; a
                // null Tag also throws. Both cases end in the catch and show a message box.
                string strSubType = (sender as System.Windows.Controls.Button).Tag.ToString();
                // An empty Tag means there is no row key to match, so the method leaves before
                // changing the cursor.
                if (strSubType == null || strSubType.Length <= 0)
                    return;

                // The busy cursor is set before the row search and the awaited InitAsync, so it
                // shows while the window is being prepared.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                int i, intFocusedGoodsRowIdx = -1;
                // Takes the first matching row only. Rows with a null GoodsID are skipped before
                // SN is compared, so a row without goods can never be chosen even when its SN
                // matches.
                for (i = 0; i < mcolGoodsChose.Count; ++i)
                {
                    if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].SN.Equals(strSubType))
                    {
                        intFocusedGoodsRowIdx = i;
                        break;
                    }
                }
                // When no row matches, the index stays -1 and no window opens.
                if (intFocusedGoodsRowIdx >= 0)
                {
                    GoodsFolder.SelectBatchNoWindow oWindow = new GoodsFolder.SelectBatchNoWindow();
                    // The owner is the window hosting oUC, cast to MainWindow. If the control sits
                    // in another window type the cast throws and the message box shows instead.
                    oWindow.Owner = (MainWindow)MainWindow.GetWindow(oUC);
                    // InitAsync is awaited so the window has the row index and row object before
                    // ShowDialog blocks until the user closes it.
                    await oWindow.InitAsync(oUC, msgId, intFocusedGoodsRowIdx, mcolGoodsChose[intFocusedGoodsRowIdx], strWarehouesID);
                    oWindow.ShowDialog();
                }
            }
            catch(Exception ex)
            {
                 MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns batch_id for the current owner, the given goods id and the batch number exactly
        /// as passed (not trimmed). It returns null when no row is found or the query fails.
        /// Passing null for the transaction and connection leaves connection handling to MySqlUtil.
        /// </summary>
        public static async System.Threading.Tasks.Task<string> GetBatchID(string strGoodsID, string strBatchNo)
        {
            string strBatchID = null;
            try
            {
                strBatchID = await MySqlUtil.GetSingleValueAsync("select batch_id from goods_batch_no where owner_id=@owner_id and goods_id=@goods_id and batch_no=@batch_no", null, null, GetBatchNoParameters(strGoodsID, strBatchNo));
            }
            catch (Exception ex)
            {
                 MessageBox.Show(ex.Message);
            }
            return strBatchID;
        }

        private static MySqlParameter[] GetBatchNoParameters(string strGoodsID, string strBatchNo, string strExpirationDate = null, string strDisplayedExpirationDate = null)
        {
            return new MySqlParameter[]
            {
                new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                new MySqlParameter("@goods_id", strGoodsID),
                new MySqlParameter("@batch_no", strBatchNo),
                new MySqlParameter("@expiration_date", strExpirationDate),
                new MySqlParameter("@displayed_expiration_date", strDisplayedExpirationDate)
            };
        }

        /// <summary>
        /// Finds the batch_id for a goods/batch-number pair. If none exists it optionally inserts
        /// one. If one exists and expiration dates are active and supplied, it brings the stored
        /// dates in line with the given ones. With tran set, all statements run on that
        /// transaction's connection, so they commit or roll back with the caller's work. Otherwise
        /// a connection is opened here and disposed in finally.
        /// </summary>
        public static async System.Threading.Tasks.Task<string> GetOrCreateBatchId(MySqlTransaction tran, string strGoodsID, string strBatchNo, bool blnNeedInsertIfNotExistedBatchNo, string strExpirationDate = null, string strDisplayedExpirationDate = "")
        {
            string strBatchID = null;

            MySqlConnection useConn = null;
            bool needDispose = false;

            try
            {
                // A null or whitespace-only batch number returns null at once, before any
                // connection is opened.
                if (strBatchNo == null || strBatchNo.Trim().Length <= 0)
                    return null;

                if (tran != null)
                    useConn = tran.Connection;
                else
                {
                    useConn = await MySqlUtil.GetOpenConnectionAsync();
                    needDispose = true;
                }

                // True only when the expiration feature is switched on and a non-empty date was
                // passed. For example, with the feature on and strExpirationDate "", it is false
                // and neither date column is written or compared.
                bool blnIsValidExpirationDate = gVar.SysPara.EnabledExpirationDate == true && strExpirationDate != null
                    && strExpirationDate.Length > 0;

                string strSql = "select batch_id from goods_batch_no where goods_id=@goods_id"
                        + " and batch_no=@batch_no and owner_id=@owner_id";

                // The lookup uses the trimmed batch number, so " A1 " matches a stored "A1".
                strBatchID = await MySqlUtil.GetSingleValueAsync(strSql, tran, useConn, GetBatchNoParameters(strGoodsID, strBatchNo.Trim()));
                // An empty result counts as not found, the same as null.
                if (strBatchID == null || strBatchID.Length <= 0)
                {
                    // Lookup-only mode: returns the null or empty value unchanged, and no row is
                    // inserted.
                    if (!blnNeedInsertIfNotExistedBatchNo)
                        return strBatchID;
                    strSql = "insert into goods_batch_no(owner_id,goods_id,batch_no";
                    // The date columns and their placeholders are added in two matching steps.
                    // Both depend on the same flag, so the column list and the values list always
                    // have the same length.
                    if (blnIsValidExpirationDate)
                    {
                        strSql += ",expiration_date,displayed_expiration_date";
                    }
                    strSql += ") values(@owner_id,@goods_id,@batch_no";
                    if (blnIsValidExpirationDate)
                    {
                        strSql += ",@expiration_date,@displayed_expiration_date";
                    }
                    strSql += ")";

                    // If the insert reports no affected row, the method returns null instead of
                    // trying to read back an id.
                    if (await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, useConn, GetBatchNoParameters(strGoodsID, strBatchNo, strExpirationDate, strDisplayedExpirationDate)) <= 0)
                        return null;
                    strSql = "select batch_id from goods_batch_no where goods_id=@goods_id"
                        + " and batch_no=@batch_no"
                        + " and owner_id=@owner_id";
                    // Reads back the new row's batch_id by the same owner/goods/batch key. It runs
                    // on the same connection and transaction, so the row not yet committed is
                    // visible.
                    strBatchID = await MySqlUtil.GetSingleValueAsync(strSql, tran, useConn, GetBatchNoParameters(strGoodsID, strBatchNo));
                }
                else
                {
                    // Runs only for an existing row when valid dates were supplied. Without dates,
                    // an existing row is returned untouched.
                    if (gVar.SysPara.EnabledExpirationDate && blnIsValidExpirationDate)
                    {
                        strSql = "select batch_id from goods_batch_no where goods_id=@goods_id"
                        + " and batch_no=@batch_no and owner_id=@owner_id"
                        + " and expiration_date=@expiration_date" 
                        + " and displayed_expiration_date=@displayed_expiration_date";

                        // ExistsAsync is false when the stored expiration_date or
                        // displayed_expiration_date differs from the values given. Only then is
                        // the update issued. When no displayed date is passed, its default empty
                        // string is what gets compared and written.
                        if (await MySqlUtil.ExistsAsync(strSql, tran, useConn, GetBatchNoParameters(strGoodsID, strBatchNo.Trim(), strExpirationDate, strDisplayedExpirationDate)) == false)
                        {
                            strSql = "update goods_batch_no set expiration_date=@expiration_date"
                                + " ,displayed_expiration_date=@displayed_expiration_date"
                                + " where goods_id = @goods_id"
                                + " and batch_no=@batch_no"
                                 + " and owner_id=@owner_id";
                            // Only a negative result aborts with null. Zero affected rows still
                            // returns the existing batch_id found earlier.
                            if (await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, useConn, GetBatchNoParameters(strGoodsID, strBatchNo.Trim(), strExpirationDate, strDisplayedExpirationDate)) < 0)
                                return null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed and the method falls through to return strBatchID.
                // That is whatever was read before the failure, for example the existing id if the
                // later update threw, or null if nothing had been read.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Disposes only a connection opened by this method. The connection of a caller's
                // transaction stays open for the caller.
                if(needDispose && useConn != null)
                {
                    useConn.Dispose();
                }
            }
            return strBatchID;
        }

        /// <summary>
        /// Decides whether a paid feature is available and, if not and blnShowMsg is true, offers a
        /// purchase prompt. During an online or local trial the answer depends only on whether the
        /// trial has expired. With a license, EditionType 1 is always refused. For
        /// intForWhichEdition 1, editions 3 and 5 pass, and any other edition passes only through a
        /// per-feature grant matching one of the three flags. Any other intForWhichEdition passes
        /// for editions other than 1.
        /// </summary>
        public static bool CanUseVIPFeature(int intForWhichEdition = 0, bool blnShowMsg = true, bool blnIsFreight = false, bool blnIsInventoryAlert= false, bool blnIsSmallChange = false)
        {
            bool blnCanUseVIPFeature = false;
            bool blnHasExpired = false;

            string strMsg3 = null;

            try
            {
                if (gVar.gblnIsUsingOnlineTrial == true || gVar.gLicense.IsLocalTrial == 1)
                {
                    if (gVar.gblnHasExpired == true)
                    {
                        blnHasExpired = true;
                        blnCanUseVIPFeature = false;
                    }
                    else
                        blnCanUseVIPFeature = true;
                }
                else if (gVar.gLicense != null)
                {
                    if (gVar.gLicense.EditionType == 1)
                        blnCanUseVIPFeature = false;
                    else
                    {
                        // For example, intForWhichEdition 1, EditionType 2, blnIsFreight true and
                        // CanUsePurchaseShipping 1 gives true. Any one flag whose grant is 1 is
                        // enough, because the three checks only ever turn the result on.
                        if (intForWhichEdition == 1)
                        {
                            if (gVar.gLicense.EditionType == 3 || gVar.gLicense.EditionType == 5)
                                blnCanUseVIPFeature = true;
                            else
                            {
                                blnCanUseVIPFeature = false;
                                if (blnIsFreight == true && gVar.gLicense.CanUsePurchaseShipping == 1)
                                    blnCanUseVIPFeature = true;
                                if (blnIsInventoryAlert == true && gVar.gLicense.CanUseInventoryAlert == 1)
                                    blnCanUseVIPFeature = true;
                                if (blnIsSmallChange == true && gVar.gLicense.CanUseSmallChange == 1)
                                    blnCanUseVIPFeature = true;
                            }
                        }
                        else
                            blnCanUseVIPFeature = true;
                    }
                }
                else
                    blnCanUseVIPFeature = true;

                // The prompt depends on why access was refused. An expired trial uses text key
                // 10660 and every other refusal uses 10708. Answering Yes calls sysFun.BuyNow.
                if (blnCanUseVIPFeature == false)
                {
                    if (blnShowMsg == true)
                    {
                        if (blnHasExpired == true)
                        {
                            strMsg3 = gFun.ReadTextFromLanguage("10660");
                        }
                        else
                        {
                            strMsg3 = gFun.ReadTextFromLanguage("10708");
                        }
                        if (MessageBox.Show(strMsg3, "", System.Windows.MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            sysFun.BuyNow();
                    }
                }

            }
            catch (Exception ex)
            {
                // After an error the method returns the value reached so far. That is false if the
                // failure came before any assignment to it.
                MessageBox.Show(ex.Message);
            }
            return blnCanUseVIPFeature;
        }

        /// <summary>
        /// Shows img when the feature is locked and collapses it when the feature is available.
        /// Trials show it only once expired. With intForWhichEdition 1, editions 3 and 5 hide it,
        /// and other editions hide it only through the purchase-shipping grant when blnIsFreight is
        /// set. Otherwise it is shown only for EditionType 1. Unlike CanUseVIPFeature, the
        /// inventory-alert and small-change grants are not considered here.
        /// </summary>
        public static void VIPIconsVisible(System.Windows.Controls.Image img, int intForWhichEdition = 0, bool blnIsFreight = false)
        {
            try
            {
                if (gVar.gblnIsUsingOnlineTrial == true || gVar.gLicense.IsLocalTrial == 1)
                {
                    if (gVar.gblnHasExpired == true)
                        img.Visibility = Visibility.Visible;
                    else
                        img.Visibility = Visibility.Collapsed;
                }
                else if (gVar.gLicense != null)
                {
                    if (intForWhichEdition == 1)
                    {
                        if (gVar.gLicense.EditionType == 3 || gVar.gLicense.EditionType == 5)
                            img.Visibility = Visibility.Collapsed;
                        else
                        {
                            img.Visibility = Visibility.Visible;
                            if (blnIsFreight == true && gVar.gLicense.CanUsePurchaseShipping == 1)
                                img.Visibility = Visibility.Collapsed;
                        }
                    }
                    else if (gVar.gLicense.EditionType == 1)
                        img.Visibility = Visibility.Visible;
                    else
                        img.Visibility = Visibility.Collapsed;
                }
                else
                    img.Visibility = Visibility.Visible;
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Fills cbo with statement date ranges, dropping those whose position is below
        /// intStartFrom. For example, intStartFrom 8 leaves ids 8 to 12 plus the custom entry. Any
        /// value from 13 to 20 leaves only the custom entry, and a value above 20 gives an empty
        /// list. The numeric ids 2 to 12 are the case labels read by
        /// GetDateRangeByTypeForStatement.
        /// </summary>
        public static void cboLoadDateRangeForStatement(System.Windows.Controls.ComboBox cbo, int intStartFrom = 1)
        {
            List<IDTextClass> colItems = new List<IDTextClass>();
            try
            {
                
                colItems.Clear();

                if(intStartFrom <= 1)
                    colItems.Add(new IDTextClass { id = gVar.DateRangeCompareType.TODAY.ToString(), text = gFun.ReadTextFromLanguage("20021") });
                if (intStartFrom <= 2)
                    colItems.Add(new IDTextClass { id = (2).ToString(), text = gFun.ReadTextFromLanguage("20022") });
                if (intStartFrom <= 3)
                    colItems.Add(new IDTextClass { id = (3).ToString(), text = gFun.ReadTextFromLanguage("20023") });
                if (intStartFrom <= 4)
                    colItems.Add(new IDTextClass { id = (4).ToString(), text = gFun.ReadTextFromLanguage("20024") });
                if (intStartFrom <= 5)
                    colItems.Add(new IDTextClass { id = (5).ToString(), text = gFun.ReadTextFromLanguage("20025") });
                if (intStartFrom <= 6)
                    colItems.Add(new IDTextClass { id = (6).ToString(), text = gFun.ReadTextFromLanguage("20026") });
                if (intStartFrom <= 7)
                    colItems.Add(new IDTextClass { id = (7).ToString(), text = gFun.ReadTextFromLanguage("20027") });
                if (intStartFrom <= 8)
                    colItems.Add(new IDTextClass { id = (8).ToString(), text = gFun.ReadTextFromLanguage("20028") });
                if (intStartFrom <= 9)
                    colItems.Add(new IDTextClass { id = (9).ToString(), text = gFun.ReadTextFromLanguage("20029") });
                if (intStartFrom <= 10)
                    colItems.Add(new IDTextClass { id = (10).ToString(), text = gFun.ReadTextFromLanguage("20030") });
                if (intStartFrom <= 11)
                    colItems.Add(new IDTextClass { id = (11).ToString(), text = gFun.ReadTextFromLanguage("20031") });
                if (intStartFrom <= 12)
                    colItems.Add(new IDTextClass { id = (12).ToString(), text = gFun.ReadTextFromLanguage("20032") });
                if (intStartFrom <= 20)
                    colItems.Add(new IDTextClass { id = gVar.DateRangeCompareType.CUSTOM.ToString(), text = gFun.ReadTextFromLanguage("20033") });

                // A new list is assigned each call, so the combo box's items are replaced rather
                // than appended to.
                cbo.ItemsSource = colItems;
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Ids must match the switch cases in GetDateRangeByTypeForList; 21 to 24 are the ids the
        /// one-picker overload answers to for the week, month, quarter and year start.
        /// </summary>
        public static void cboLoadDateRangeForList(System.Windows.Controls.ComboBox cbo)
        {
            List<IDTextClass> colItems = new List<IDTextClass>();
            try
            {

                colItems.Clear();

                colItems.Add(new IDTextClass { id = (1).ToString(), text = gFun.ReadTextFromLanguage("20021") });
                colItems.Add(new IDTextClass { id = (2).ToString(), text = gFun.ReadTextFromLanguage("20022") });
                colItems.Add(new IDTextClass { id = (21).ToString(), text = gFun.ReadTextFromLanguage("11638") });
                colItems.Add(new IDTextClass { id = (22).ToString(), text = gFun.ReadTextFromLanguage("11639") });
                colItems.Add(new IDTextClass { id = (23).ToString(), text = gFun.ReadTextFromLanguage("11640") });
                colItems.Add(new IDTextClass { id = (24).ToString(), text = gFun.ReadTextFromLanguage("11641") });
                // Custom has id 20 but is added last, so it appears at the bottom after the ids 21
                // to 24.
                colItems.Add(new IDTextClass { id = (20).ToString(), text = gFun.ReadTextFromLanguage("20033") });

                cbo.ItemsSource = colItems;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds the sales payment-status filter. An entry with a null id and empty text comes
        /// first and is selected.
        /// </summary>
        public static void cboLoadSalesPaymentStatus(System.Windows.Controls.ComboBox cbo)
        {
            List<IDTextClass> colItems = new List<IDTextClass>();
            try
            {
                colItems.Clear();
                colItems.Add(new IDTextClass { id = null, text = "" });
                // When the license allows pickup and picking is enabled, DRAFT and SAVED become
                // two separate entries using the picking status texts. Otherwise DRAFT alone
                // stands for both, with text key 11271.
                if (gVar.gLicense != null && gVar.gLicense.CanUsePickup == 1 && gVar.SysPara.EnabledPicking)
                {
                    colItems.Add(new IDTextClass { id = gVar.SBStatus.DRAFT.ToString(), text = gFun.ReadTextFromLanguage("10968") });
                    colItems.Add(new IDTextClass { id = gVar.SBStatus.SAVED.ToString(), text = gFun.ReadTextFromLanguage("10969") });
                }
                else
                    colItems.Add(new IDTextClass { id = gVar.SBStatus.DRAFT.ToString(), text = gFun.ReadTextFromLanguage("11271") });

                colItems.Add(new IDTextClass { id = gVar.SBStatus.HAD_BEEN_SETTLE_PARTIAL.ToString(), text = gFun.ReadTextFromLanguage("11272") });
                colItems.Add(new IDTextClass { id = gVar.SBStatus.HAD_BEEN_SETTLE.ToString(), text = gFun.ReadTextFromLanguage("11273") });
                colItems.Add(new IDTextClass { id = gVar.SBStatus.SENT.ToString(), text = gFun.ReadTextFromLanguage("11274") });

                cbo.ItemsSource = colItems;
                cbo.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Same shape as the sales loader but without the picking split: a blank entry with a null
        /// id, selected at start, followed by four fixed statuses.
        /// </summary>
        public static void cboLoadPurchasePaymentStatus(System.Windows.Controls.ComboBox cbo)
        {
            List<IDTextClass> colItems = new List<IDTextClass>();
            try
            {
                colItems.Clear();
                colItems.Add(new IDTextClass { id = null, text = "" });
                colItems.Add(new IDTextClass { id = gVar.SBStatus.DRAFT.ToString(), text = gFun.ReadTextFromLanguage("11308") });
                colItems.Add(new IDTextClass { id = gVar.SBStatus.HAD_BEEN_SETTLE_PARTIAL.ToString(), text = gFun.ReadTextFromLanguage("11309") });
                colItems.Add(new IDTextClass { id = gVar.SBStatus.HAD_BEEN_SETTLE.ToString(), text = gFun.ReadTextFromLanguage("11310") });
                colItems.Add(new IDTextClass { id = gVar.SBStatus.SENT.ToString(), text = gFun.ReadTextFromLanguage("11311") });

                cbo.ItemsSource = colItems;
                cbo.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Loads picking statuses after a blank entry with a null id. Unlike the two payment-status
        /// loaders, it does not set SelectedIndex.
        /// </summary>
        public static void cboLoadPickingStatus(System.Windows.Controls.ComboBox cbo)
        {
            List<IDTextClass> colItems = new List<IDTextClass>();
            try
            {
                colItems.Clear();
                colItems.Add(new IDTextClass { id = null, text = "" });
                colItems.Add(new IDTextClass { id = gVar.SBStatus.DRAFT.ToString(), text = gFun.ReadTextFromLanguage("10968") });

                colItems.Add(new IDTextClass { id = gVar.SBStatus.SAVED.ToString(), text = gFun.ReadTextFromLanguage("10969") });
                colItems.Add(new IDTextClass { id = gVar.SBStatus.HAD_BEEN_SETTLE.ToString(), text = gFun.ReadTextFromLanguage("11003") });

                cbo.ItemsSource = colItems;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sets both pickers for the id chosen in the statement combo box. Ids with no case, for
        /// example 13 or 21, leave both pickers unchanged because the switch has no default. Values
        /// come from DateTime.Now, time of day included.
        /// </summary>
        public static void GetDateRangeByTypeForStatement(int msgId, int intDateRangeTypeID, DatePicker dateFrom, DatePicker dateTo)
        {
            try
            {
                string strValue = null;
                switch (intDateRangeTypeID)
                {
                    case 1://Today
                        dateFrom.SelectedDate = DateTime.Now;
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    // The "last N days" cases subtract N days from now. On 20 March, Last 7 Days
                    // gives 13 March to 20 March, eight calendar days counting both ends.
                    case 2://Last 7 Days
                        dateFrom.SelectedDate = DateTime.Now.AddDays(-7);
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    case 3://Last 10 Days
                        dateFrom.SelectedDate = DateTime.Now.AddDays(-10);
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    case 4://Last 15 Days
                        dateFrom.SelectedDate = DateTime.Now.AddDays(-15);
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    case 5://Last 30 Days
                        dateFrom.SelectedDate = DateTime.Now.AddDays(-30);
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    case 6://Last 60 Days
                        dateFrom.SelectedDate = DateTime.Now.AddDays(-60);
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    case 7://Last 90 Days
                        dateFrom.SelectedDate = DateTime.Now.AddDays(-90);
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    // AddDays(1 - Day) moves to the first of the current month. On 15 March this
                    // gives 1 March to today.
                    case 8://This Month
                        dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day);
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    case 9://Last Month
                        // On 15 March: AddDays(1 - 15) gives 1 March, AddMonths(-1) moves it
                        // to 1 February. The end date is 1 March minus one day, i.e. the last day
                        // of February.
                        dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-1);
                        dateTo.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddDays(-1);
                        break;
                    // Ends on the last day of the previous month, so the current month is left
                    // out. On 15 March, Last 2 Months gives 1 January to the end of February, and
                    // Last 3 Months starts 1 December.
                    case 10://Last 2 Months
                        dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-2);
                        dateTo.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddDays(-1);
                        break;
                    case 11://Last 3 Months
                        dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-3);
                        dateTo.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddDays(-1);
                        break;
                    // AddDays(1 - DayOfYear) lands on 1 January of the current year, for any day
                    // of the year.
                    case 12://This Year
                        dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.DayOfYear);
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    // Custom restores the START_DATE and END_DATE saved for this msgId and user. A
                    // missing or unparsable start falls back to the first of the month three
                    // months back, the same start as Last 3 Months. A missing or unparsable end
                    // falls back to now.
                    case 20://Custom
                        strValue = ReadIniByMsgIDAndUser(msgId, "START_DATE", "");
                        if (strValue.Length > 0 && gFun.IsDate(strValue))
                            dateFrom.SelectedDate = gFun.StrToDate(strValue);
                        else
                            dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-3);

                        strValue = ReadIniByMsgIDAndUser(msgId, "END_DATE", "");
                        if (strValue.Length > 0 && gFun.IsDate(strValue))
                            dateTo.SelectedDate = gFun.StrToDate(strValue);
                        else
                            dateTo.SelectedDate = DateTime.Now;
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sets only the start picker. Ids 3 to 7 match a case but set nothing, so the picker keeps
        /// its previous date, as it does for 12 and any id with no case.
        /// </summary>
        public static void GetDateRangeByTypeForList(int msgId, int intDateRangeTypeID, DatePicker dateFrom)
        {
            try
            {
                string strValue = null;
                switch (intDateRangeTypeID)
                {
                    case 1://Today
                        dateFrom.SelectedDate = DateTime.Now;
                        break;
                    case 2://Last 7 Days
                        dateFrom.SelectedDate = DateTime.Now.AddDays(-7);
                        break;
                    case 3://Last 10 Days
                        break;
                    case 4://Last 15 Days
                        break;
                    case 5://Last 30 Days
                        break;
                    case 6://Last 60 Days
                        break;
                    case 7://Last 90 Days
                        break;
                    case 8://This Month
                        dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day);
                        break;
                    case 9://Last Month
                        dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-1);
                        break;
                    case 10://Last 2 Months
                        dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-2);
                        break;
                    case 11://Last 3 Months
                        dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-3);
                        break;
                    // This overload answers to the ids 21 to 24 that cboLoadDateRangeForList
                    // offers; 12 has no case here.
                    case 21://This Week
                        // DayOfWeek counts Sunday as 0, so the week starts on Sunday. On a
                        // Wednesday this goes back 3 days, and on a Sunday it stays on today.
                        dateFrom.SelectedDate = DateTime.Now.AddDays(-(int)DateTime.Now.DayOfWeek);
                        break;
                    case 22://This Month
                        dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day);
                        break;
                    case 23://This Quarter
                        // Goes to the first of the month, then back (Month - 1) % 3 months to the
                        // quarter's first month. In May, (5 - 1) % 3 = 1, so the start is 1 April.
                        // In January it is 1 January.
                        dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-((DateTime.Now.Month - 1) % 3));
                        break;
                    case 24://This Year
                        dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.DayOfYear);
                        break;
                    // Only START_DATE is restored here. The fallback is the first of the month
                    // three months back.
                    case 20://Custom
                        strValue = ReadIniByMsgIDAndUser(msgId, "START_DATE", "");
                        if (strValue.Length > 0 && gFun.IsDate(strValue))
                            dateFrom.SelectedDate = gFun.StrToDate(strValue);
                        else
                            dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-3);
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Two-picker form with the same cases and results as GetDateRangeByTypeForStatement. It
        /// has no cases for 21 to 24, so those ids, which cboLoadDateRangeForList offers, leave
        /// both pickers unchanged here.
        /// </summary>
        public static void GetDateRangeByTypeForList(int msgId, int intDateRangeTypeID, DatePicker dateFrom, DatePicker dateTo)
        {
            try
            {
                string strValue = null;
                switch (intDateRangeTypeID)
                {
                    case 1://Today
                        dateFrom.SelectedDate = DateTime.Now;
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    case 2://Last 7 Days
                        dateFrom.SelectedDate = DateTime.Now.AddDays(-7);
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    case 3://Last 10 Days
                        dateFrom.SelectedDate = DateTime.Now.AddDays(-10);
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    case 4://Last 15 Days
                        dateFrom.SelectedDate = DateTime.Now.AddDays(-15);
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    case 5://Last 30 Days
                        dateFrom.SelectedDate = DateTime.Now.AddDays(-30);
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    case 6://Last 60 Days
                        dateFrom.SelectedDate = DateTime.Now.AddDays(-60);
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    case 7://Last 90 Days
                        dateFrom.SelectedDate = DateTime.Now.AddDays(-90);
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    case 8://This Month
                        dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day);
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    case 9://Last Month
                        dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-1);
                        dateTo.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddDays(-1);
                        break;
                    case 10://Last 2 Months
                        dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-2);
                        dateTo.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddDays(-1);
                        break;
                    case 11://Last 3 Months
                        dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-3);
                        dateTo.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddDays(-1);
                        break;
                    case 12://This Year
                        dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.DayOfYear);
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    // The saved dates are read with the same msgId and keys as the statement
                    // version, so both forms restore the same stored custom range for a given
                    // msgId and user.
                    case 20://Custom
                        strValue = ReadIniByMsgIDAndUser(msgId, "START_DATE", "");
                        if (strValue.Length > 0 && gFun.IsDate(strValue))
                            dateFrom.SelectedDate = gFun.StrToDate(strValue);
                        else
                            dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-3);

                        strValue = ReadIniByMsgIDAndUser(msgId, "END_DATE", "");
                        if (strValue.Length > 0 && gFun.IsDate(strValue))
                            dateTo.SelectedDate = gFun.StrToDate(strValue);
                        else
                            dateTo.SelectedDate = DateTime.Now;
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

    }
}
