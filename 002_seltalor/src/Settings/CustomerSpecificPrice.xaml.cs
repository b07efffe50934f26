/*
 * Lets the user view and edit the exclusive prices that one customer has for goods, stored as rows
 * of customer_exclusive_price. InitAsync stores the customer ID and runs LoadDataAsync. That
 * selects the customer in cboCustomer, and the resulting SelectionChanged reads the customer's
 * price level and calls RefreshDatagrid. RefreshDatagrid fills mcolGoodsChose through
 * LoadDataFromDB, and ShowPaging then hands one page of that collection to the grid. Unsaved edits
 * are detected by comparing an MD5 fingerprint of every row's ID and prices against the snapshot
 * taken after the last load or save. CanBeContinued offers to save before the customer changes,
 * before a search and before an import. AddToCart inserts new rows into the database straight
 * away, while Save only updates the prices of rows that already exist.
 */
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using seltalor.GoodsFolder;
using seltalor.Util;

namespace seltalor.Settings {
    public partial class CustomerSpecificPrice {
        /// <summary>
        /// Positions in grd.Columns. They must follow the column order declared in the XAML,
        /// because headers and visibility are set by index.
        /// </summary>
        const int INDEX_MODEL = 3;
        const int INDEX_SPEC = 4;
        const int INDEX_BARCODE = 5;

        /// <summary>
        /// Price columns for the small unit. InitCtrls adds the tax suffix to their headers.
        /// </summary>
        const int INDEX_RETAIL_PRICE = 7;
        const int INDEX_WHOLESALES_PRICE = 8;
        const int INDEX_CUSTOMER_SPECIFIC_PRICE = 9;

        /// <summary>
        /// Big-unit columns. SetVisibleForBigUnit loops from INDEX_UNIT_NAME_LU to
        /// INDEX_CONVERSATION_RATE, so these indexes must stay contiguous, 10 through 14.
        /// </summary>
        const int INDEX_UNIT_NAME_LU = 10;
        const int INDEX_RETAIL_PRICE_LU = 11;
        const int INDEX_WHOLESALES_PRICE_LU = 12;
        const int INDEX_CUSTOMER_SPECIFIC_PRICE_LU = 13;
        const int INDEX_CONVERSATION_RATE = 14;

        /// <summary>
        /// Paging state. mintCurPage is 1-based, and ShowPaging recomputes mintTotalPage from
        /// mcolGoodsChose each time it runs.
        /// </summary>
        int mintTotalPage;
        int mintCurPage = 1;
        int mintPageSize = 10;

        /// <summary>
        /// Lets only the first Loaded event move focus to the customer box.
        /// </summary>
        bool mblnIsFirstTimeLoading = true;

        /// <summary>
        /// Price level of the selected customer, read in cboCustomer_SelectionChanged. AddToCart
        /// uses it to choose which goods price seeds a new row. It stays 0 until a customer is
        /// selected, and 0 falls to the switch's default case.
        /// </summary>
        int mintPriceLevelForNotSet;

        /// <summary>
        /// ID of the customer whose rows are loaded. While it is null, LoadDataAsync loads no
        /// customer data.
        /// </summary>
        string mstrCustomerID = null;

        /// <summary>
        /// MD5 fingerprints of the rows. mstrOldFlagSave is the snapshot taken after a load or
        /// save, and mstrNewFlagSave is the latest value computed by NeedSave.
        /// </summary>
        string mstrOldFlagSave;
        string mstrNewFlagSave;

        /// <summary>
        /// Every loaded row for the current customer, not only the visible page. The grid gets a
        /// separate list built from a slice, so rows added or removed here reach the grid only when
        /// ShowPaging runs again.
        /// </summary>
        ObservableCollection<GoodsChoseClass> mcolGoodsChose = new ObservableCollection<GoodsChoseClass>();
        ObservableCollection<CSClass> mcolCustomers = new ObservableCollection<CSClass>();

        /// <summary>
        /// Builds the visual tree. No data is loaded until InitAsync is called.
        /// </summary>
        public CustomerSpecificPrice() {
            InitializeComponent();
        }

        /// <summary>
        /// Public entry point. It keeps the wait cursor on for the whole load and shows any
        /// exception as a message box instead of propagating it.
        /// </summary>
        public async Task InitAsync(string strCustomerID) {
            try {
                Mouse.OverrideCursor = Cursors.Wait;

                // Must be set before LoadDataAsync, which reads it to decide whether to load a
                // customer.
                mstrCustomerID = strCustomerID;

                await LoadDataAsync();
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
            finally {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// The order matters here. InitCtrls clears the collection and grid and resets the
        /// fingerprints, Permission sets the edit buttons, and the grid stays hidden until
        /// RefreshDatagrid succeeds and makes it visible.
        /// </summary>
        private async Task LoadDataAsync() {
            try {
                await InitCtrls();
                Permission();
                SetVisible(false);

                if (mstrCustomerID != null) {
                    // Passes false for the cursor flag because InitAsync already shows the wait
                    // cursor and clears it in its finally block.
                    await LoadCustomers(false, gVar.NeedReloadCustomerComboBox);

                    // When this changes the selection, it raises cboCustomer_SelectionChanged,
                    // which also reads the customer's price level and reloads the grid.
                    object objOldSelectedValue = cboCustomer.SelectedValue;
                    cboCustomer.SelectedValue = mstrCustomerID;

                    // SelectionChanged does not fire when the value is unchanged, for example when
                    // reopening for the customer who is already selected. When the ID is not in
                    // the list, SelectedValue becomes null. In both cases the grid is reloaded
                    // here directly, and the price level is not re-read on this path, so it keeps
                    // its earlier value.
                    if (cboCustomer.SelectedValue == null || Equals(objOldSelectedValue, cboCustomer.SelectedValue)) {
                        await RefreshDatagrid(mstrCustomerID);
                    }
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Loaded can be raised more than once for the same control, so focus is set only the first
        /// time.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            try {
                if (mblnIsFirstTimeLoading) {
                    cboCustomer.Focus();
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
            finally {
                // Clearing the flag in finally means a later Loaded never refocuses, even when
                // Focus threw the first time.
                if (mblnIsFirstTimeLoading) {
                    mblnIsFirstTimeLoading = false;
                }
            }
        }

        /// <summary>
        /// Menu command that reloads the customer list, forcing a database reload and showing the
        /// wait cursor.
        /// </summary>
        private async void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e) {
            await LoadCustomers(true, true);
        }

        /// <summary>
        /// Collapsed rather than Hidden, so the grid and bottom panel take no layout space while no
        /// customer is loaded.
        /// </summary>
        private void SetVisible(bool blnVisible) {
            try {
                if (blnVisible) {
                    grd.Visibility = Visibility.Visible;
                    spBottom.Visibility = Visibility.Visible;
                } else {
                    grd.Visibility = Visibility.Collapsed;
                    spBottom.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Edit permission or admin rights show the add, import and save buttons. Row-level editing
        /// is controlled separately through IsEnabled, which LoadDataFromDB and AddToCart set.
        /// </summary>
        private void Permission() {
            try {
                if (gVar.gUser.EPEdit == 1 || gVar.gUser.IsAdmin == 1) {
                    btnAddGoods.Visibility = Visibility.Visible;
                    btnImport.Visibility = Visibility.Visible;
                    btnSave.Visibility = Visibility.Visible;
                } else {
                    btnAddGoods.Visibility = Visibility.Collapsed;
                    btnImport.Visibility = Visibility.Collapsed;
                    btnSave.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// On Return, a search runs when nothing is selected or the text does not match a customer
        /// in mcolCustomers. For any other key, a search runs only when the trimmed text is empty.
        /// </summary>
        private async void cboCustomer_KeyUp(object sender, KeyEventArgs e) {
            bool blnSearch = false;

            try {
                if (e.Key == Key.Return) {
                    if (((ComboBox)sender).SelectedValue == null || !sysFun.cboCSTextMatch(sender, mcolCustomers)) {
                        blnSearch = true;
                    } else {
                        blnSearch = false;
                    }
                } else {
                    if (((ComboBox)sender).Text.Trim().Length > 0) {
                        blnSearch = false;
                    } else {
                        blnSearch = true;
                    }
                }

                if (blnSearch) {
                    // Loads the customer list lazily, the first time a search needs it.
                    if (mcolCustomers.Count == 0) {
                        await LoadCustomers(true, gVar.NeedReloadCustomerComboBox);
                    }

                    // Skips the search when loading still left no customers.
                    if (mcolCustomers.Count > 0) {
                        sysFun.SearchCustomerSupplierOnComboBox(sender, e, mcolCustomers);
                    }
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// blnReloadData is passed through to sysFun.LoadCSToCollectionFromDB. When that call
        /// reports success, the global list is copied into mcolCustomers, which is passed by ref so
        /// the call can replace the instance.
        /// </summary>
        private async Task LoadCustomers(bool blnShowWaitCursors, bool blnReloadData = false) {
            try {
                if (blnShowWaitCursors) {
                    Mouse.OverrideCursor = Cursors.Wait;
                }

                bool blnLoadSuccess = await sysFun.LoadCSToCollectionFromDB(true, blnReloadData);

                if (blnLoadSuccess) {
                    sysFun.CopyCSFromGlobal(cboCustomer, ref mcolCustomers, true, false, true, true);
                    // cboCustomer_PreviewMouseLeftButtonDown reads this flag to decide whether to
                    // reload, so clearing it stops the next click from reloading again.
                    gVar.NeedRefreshCustomer_ExclusivePrice = false;   //since customer price may modify from here
                }

            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
            finally {
                if (blnShowWaitCursors) {
                    Mouse.OverrideCursor = null;
                }
            }
        }

        /// <summary>
        /// Prepares the grid headers, checks whether the customer list needs reloading, restores
        /// the saved page size and resets the rows and fingerprints before any customer is loaded.
        /// </summary>
        private async Task InitCtrls() {
            try {
                string strTaxInclusive;
                // Both the small-unit and the big-unit price headers get the same tax-inclusive or
                // tax-exclusive suffix, on a second header line.
                if (gVar.SysPara.IsSalesPriceTaxInclusive) {
                    strTaxInclusive = "(" + gFun.ReadTextFromLanguage("10571") + ")";
                } else {
                    strTaxInclusive = "(" + gFun.ReadTextFromLanguage("10572") + ")";
                }

                grd.Columns[INDEX_RETAIL_PRICE].Header = gFun.ReadTextFromLanguage("10017") + "\n" + strTaxInclusive;
                grd.Columns[INDEX_WHOLESALES_PRICE].Header = gFun.ReadTextFromLanguage("10018") + "\n" + strTaxInclusive;
                grd.Columns[INDEX_CUSTOMER_SPECIFIC_PRICE].Header = gFun.ReadTextFromLanguage("20418") + "\n" + strTaxInclusive;
                grd.Columns[INDEX_RETAIL_PRICE_LU].Header = gFun.ReadTextFromLanguage("10017") + "\n" + strTaxInclusive;
                grd.Columns[INDEX_WHOLESALES_PRICE_LU].Header = gFun.ReadTextFromLanguage("10018") + "\n" + strTaxInclusive;
                grd.Columns[INDEX_CUSTOMER_SPECIFIC_PRICE_LU].Header = gFun.ReadTextFromLanguage("20418") + "\n" + strTaxInclusive;

                // The reload check runs only while the flag is false. Once it becomes true, it
                // stays true here until other code clears it.
                if (!gVar.NeedReloadCustomerComboBox) {
                    gVar.NeedReloadCustomerComboBox = await sysFun.NeedReloadCS(true);
                }

                // sysFun decides the visibility of the barcode, model and spec columns, which are
                // identified by index.
                sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE, -1, INDEX_MODEL, INDEX_SPEC);

                // The page size is restored from the value stored under key PAGE_SIZE with the
                // number 33, falling back to "10". cboPageSize_SelectionChanged writes that same
                // key.
                sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(33, "PAGE_SIZE", "10"), 500);
                mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());

                // Removes the previous customer's rows so they are not shown before the new load
                // finishes.
                mcolGoodsChose.Clear();
                grd.ItemsSource = null;

                // The fingerprint of the empty collection becomes the baseline, so NeedSave starts
                // out clean.
                mstrNewFlagSave = GetFlagForNeedSave();
                mstrOldFlagSave = mstrNewFlagSave;
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reloads the rows for strCustomerID, then pages them, shows or hides the big-unit columns
        /// and reveals the grid.
        /// </summary>
        public async Task RefreshDatagrid(string strCustomerID) {
            Mouse.OverrideCursor = Cursors.Wait;

            try {
                await LoadDataFromDB(strCustomerID);

                // ShowPaging clamps the current page to the new total. For example, on page 5 a
                // reload that returns 12 rows at page size 10 gives 2 pages, so page 2 is shown.
                ShowPaging(mintCurPage);

                SetVisibleForBigUnit();

                SetVisible(true);
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
            finally {
                // Runs in finally so the import-refresh flag is reset even when the load fails.
                // btnImport_Click checks this flag after its dialog closes.
                gVar.NeedRefreshData_ExclusivePrice = false;

                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Reloads for mstrCustomerID, the customer that was last loaded, not for the combo's
        /// current text. LoadDataFromDB reads the keyword filter from txtKeywords.
        /// </summary>
        private async void btnSearch_Click(object sender, RoutedEventArgs e) {
            try {
                if (cboCustomer.SelectedValue == null) {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30034"));
                    return;
                }

                // Only Yes and No are offered here. Yes saves the pending edits first, and No goes
                // on to the reload, which replaces the unsaved rows.
                if (!await CanBeContinued(false)) {
                    return;
                }

                // A new search always starts from the first page.
                mintCurPage = 1;

                await RefreshDatagrid(mstrCustomerID);
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Scans the whole collection, not only the visible page. For example, if just one of 30
        /// rows uses double units and it sits on page 3, the big-unit columns are still shown on
        /// page 1.
        /// </summary>
        private void SetVisibleForBigUnit() {
            try {
                bool blnHaveGoodsWithBigUnit = false;

                if (gVar.SysPara.EnabledDoubleUnits) {
                    for (int intI = 0; intI < mcolGoodsChose.Count; intI++) {
                        if (mcolGoodsChose[intI].EnabledDoubleUnits) {
                            blnHaveGoodsWithBigUnit = true;

                            break;
                        }
                    }
                }

                // Columns 10 to 14 are visible only when the system setting is on and at least one
                // loaded row uses double units.
                for (int i = INDEX_UNIT_NAME_LU; i <= INDEX_CONVERSATION_RATE; i++) {
                    if (gVar.SysPara.EnabledDoubleUnits && blnHaveGoodsWithBigUnit) {
                        grd.Columns[i].Visibility = Visibility.Visible;
                    } else {
                        grd.Columns[i].Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Computes the page count by ceiling division, clamps the requested page, sets the
        /// navigation buttons and gives the grid that page's rows. For example, 23 rows at page
        /// size 10 give 23/10 = 2 with remainder 3, so 3 pages, and page 3 starts at 20 and shows 3
        /// rows.
        /// </summary>
        public void ShowPaging(int intCurPage) {
            int intFrom;

            int intTotalRecords;

            try {
                mintCurPage = intCurPage;

                // Falls back to 10 when the page-size box has no selection.
                if (cboPageSize.SelectedValue == null) {
                    mintPageSize = 10;
                } else {
                    mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                }

                intTotalRecords = mcolGoodsChose.Count;

                txtTotalRecords.Text = Convert.ToString(intTotalRecords);

                mintTotalPage = intTotalRecords / mintPageSize;
                if (intTotalRecords % mintPageSize > 0) {
                    mintTotalPage++;
                }
                // With zero rows the count would be 0. Forcing it to 1 keeps the label at "1 / 1"
                // and keeps the start offset from going negative.
                if (mintTotalPage <= 0) {
                    mintTotalPage = 1;
                }
                if (intCurPage < 1) {
                    intCurPage = 1;
                } else {
                    if (intCurPage > mintTotalPage) {
                        intCurPage = mintTotalPage;
                    }
                }

                mintCurPage = intCurPage;
                txtCurPageNo.Text = intCurPage + " / " + mintTotalPage;

                // Hidden keeps the buttons' layout space, so the page label does not move as
                // buttons appear and disappear.
                if (mintTotalPage <= 1) {
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                } else {
                    // The first page hides the backward buttons, a middle page shows all four, and
                    // the last page hides the forward buttons.
                    if (intCurPage == 1) {
                        btnFirstPage.Visibility = Visibility.Hidden;
                        btnPrevPage.Visibility = Visibility.Hidden;
                        btnNextPage.Visibility = Visibility.Visible;
                        btnLastPage.Visibility = Visibility.Visible;
                    } else if (intCurPage > 1 && intCurPage < mintTotalPage) {
                        btnFirstPage.Visibility = Visibility.Visible;
                        btnPrevPage.Visibility = Visibility.Visible;
                        btnNextPage.Visibility = Visibility.Visible;
                        btnLastPage.Visibility = Visibility.Visible;
                    } else {
                        btnFirstPage.Visibility = Visibility.Visible;
                        btnPrevPage.Visibility = Visibility.Visible;
                        btnNextPage.Visibility = Visibility.Hidden;
                        btnLastPage.Visibility = Visibility.Hidden;
                    }
                }
                intFrom = mintPageSize * (intCurPage - 1);
                // Guards against a negative offset. After clamping the page is at least 1, so this
                // offset is at least 0.
                if (intFrom < 0) {
                    intFrom = 0;
                }

                // ToList creates a new list, so the grid holds a snapshot of this page rather than
                // a live view of mcolGoodsChose.
                grd.ItemsSource = mcolGoodsChose.Skip(intFrom).Take(mintPageSize).ToList();
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e) {
            // Stops at the last page instead of going past it.
            if (mintCurPage >= mintTotalPage) {
                mintCurPage = mintTotalPage;
                return;
            }

            mintCurPage++;

            ShowPaging(mintCurPage);
        }

        /// <summary>
        /// Saves the new page size under the same key that InitCtrls reads, and jumps back to page
        /// 1 because old page numbers no longer match.
        /// </summary>
        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            mintCurPage = 1;
            if (cboPageSize.SelectedValue != null) {
                sysFun.WriteIniByMsgIDAndUser(33, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
            }
            ShowPaging(mintCurPage);
        }

        /// <summary>
        /// Goes to the first page.
        /// </summary>
        private void btnFirstPage_Click(object sender, RoutedEventArgs e) {
            mintCurPage = 1;
            ShowPaging(mintCurPage);
        }

        /// <summary>
        /// Goes to the last page, using the total from the most recent ShowPaging.
        /// </summary>
        private void btnLastPage_Click(object sender, RoutedEventArgs e) {
            mintCurPage = mintTotalPage;
            ShowPaging(mintCurPage);
        }

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e) {
            // Shows the row's number in the whole list, not within the page. For example, the row
            // at index 4 on page 3 with page size 10 is numbered 4 + 1 + 20 = 25.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
        }

        private void btnAddNewGoods_Click(object sender, RoutedEventArgs e) {
            // Asks the host MainWindow to open the tab numbered 201.
            OpenTab(sender, e, 201);
        }

        /// <summary>
        /// The image's Tag carries the value that ShowBigPic receives, and the window opens modally
        /// over this control's window.
        /// </summary>
        private async void imgPic_MouseDown(object sender, MouseButtonEventArgs e) {
            Image img = (Image)sender;

            ShowBigPic oWindow = new ShowBigPic()
            {
                Owner = Window.GetWindow(this)
            };
            await oWindow.InitAsync(img.Tag.ToString());
            oWindow.ShowDialog();
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                // Pressing Enter raises btnSearch's Click event, so a keyword search goes through
                // the same customer and unsaved-changes checks.
                btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }
        }

        /// <summary>
        /// Saves or discards pending edits for the previous customer before switching.
        /// mstrCustomerID is updated only after CanBeContinued, so a Save run from it writes to the
        /// customer whose rows are on screen.
        /// </summary>
        private async void cboCustomer_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            try {
                if (cboCustomer.SelectedValue == null) {
                    return;
                }

                if (!await CanBeContinued(false)) {
                    return;
                }

                mstrCustomerID = ((ComboBox)sender).SelectedValue.ToString();

                // Reads the customer's price level, which AddToCart uses for new rows. If the
                // query returns an empty or non-numeric value, int.Parse throws, the message is
                // shown and the grid is not reloaded.
                string strPriceLevelForNotSet = await MySqlUtil.GetSingleValueAsync("select price_level_for_not_set from customer_supplier where row_id=@row_id", null, null,
                    new MySqlParameter("@row_id", mstrCustomerID));
                mintPriceLevelForNotSet = int.Parse(strPriceLevelForNotSet);

                await RefreshDatagrid(mstrCustomerID);
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns false only when the Cancel button exists and is chosen. Yes saves before
        /// continuing, and No continues without saving. If an exception occurs, its message is
        /// shown and true is returned.
        /// </summary>
        private async Task<bool> CanBeContinued(bool blnShowCancelButton) {
            bool blnCanBeContinued = true;

            try {
                if (cboCustomer.SelectedValue != null) {
                    if (NeedSave()) {
                        // The prompt names the customer whose unsaved rows would be affected,
                        // taken from mstrCustomerID.
                        string strMessage = gFun.ReadTextFromLanguage("30215") + "\n" + "(" + sysFun.GetCustomerName(mstrCustomerID) + ")";

                        MessageBoxResult result;
                        if (blnShowCancelButton) {
                            result = MessageBox.Show(strMessage, "", MessageBoxButton.YesNoCancel);
                        } else {
                            result = MessageBox.Show(strMessage, "", MessageBoxButton.YesNo);
                        }

                        if (result == MessageBoxResult.Yes) {
                            await Save(mstrCustomerID);
                        } else if (result == MessageBoxResult.Cancel) {
                            blnCanBeContinued = false;
                        }
                    }
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }

            return blnCanBeContinued;
        }

        /// <summary>
        /// Builds one string from every row that has a GoodsID: its ID, then its small-unit price
        /// and its big-unit price, each only when not null. The string is then hashed with MD5. For
        /// example, rows ("7", "1.50", "0") and ("9", "2", "") produce "71.500" + "92", which is
        /// "71.50092". The method returns null if an exception occurs.
        /// </summary>
        private string GetFlagForNeedSave() {
            int intI;

            string strFlag = null;

            string strText = "";

            try {
                for (intI = 0; intI < mcolGoodsChose.Count; intI++) {
                    if (mcolGoodsChose[intI].GoodsID != null) {
                        if(mcolGoodsChose[intI].GoodsID != null) {
                            strText += mcolGoodsChose[intI].GoodsID;
                        }
                        if (mcolGoodsChose[intI].ExclusivePriceSmallUnit != null) {
                            strText += mcolGoodsChose[intI].ExclusivePriceSmallUnit;
                        }
                        if (mcolGoodsChose[intI].ExclusivePriceBigUnit != null) {
                            strText += mcolGoodsChose[intI].ExclusivePriceBigUnit;
                        }
                    }
                }

                strFlag = EncryptClass.GetMd5(strText, 32);
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }

            return strFlag;
        }

        /// <summary>
        /// Returns false for an empty collection without recomputing the fingerprint. Otherwise it
        /// reports a change when the current fingerprint differs from the snapshot taken at the
        /// last load or save.
        /// </summary>
        private bool NeedSave() {
            bool blnNeedSave = false;

            try {
                if (mcolGoodsChose.Count == 0) {
                    return false;
                }

                mstrNewFlagSave = GetFlagForNeedSave();

                // If GetFlagForNeedSave returned null, calling Equals throws. The catch then shows
                // the message and the method returns false.
                if (mstrNewFlagSave.Equals(mstrOldFlagSave)) {
                    blnNeedSave = false;
                } else {
                    blnNeedSave = true;
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }

            return blnNeedSave;
        }

        /// <summary>
        /// Saves under the customer currently selected in the combo box.
        /// </summary>
        private async void btnSave_Click(object sender, RoutedEventArgs e) {
            try {
                if (cboCustomer.SelectedValue == null) {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30034"));
                    return;
                }
                string strCustomerID = cboCustomer.SelectedValue.ToString();

                await Save(strCustomerID);
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Updates both exclusive prices of each row in one transaction. It does not insert rows,
        /// so only goods that LoadDataFromDB or AddToCart already added get a matching row to
        /// update. After a successful commit, the fingerprint snapshot is retaken so NeedSave
        /// reports no changes.
        /// </summary>
        private async Task<bool> Save(string strCustomerID) {
            string strSqlUpdate = "update customer_exclusive_price set"
                + " exclusive_price_small_unit=@exclusive_price_small_unit"
                + ",exclusive_price_big_unit=@exclusive_price_big_unit"
                + ",modified_by=@modified_by,modified_datetime=@modified_datetime"
                + " where owner_id=@owner_id and customer_id=@customer_id and goods_id=@goods_id";

            bool success = false;

            try {
                // With no rows to save, a message is shown and false is returned. The finally
                // block still resets the cursor and the button.
                if (mcolGoodsChose.Count <= 0) {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30244"));
                    return false;
                }

                Mouse.OverrideCursor = Cursors.Wait;
                // Disabling the button while the awaits run keeps a second click from starting
                // another save.
                btnSave.IsEnabled = false;

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                using (MySqlTransaction tran = conn.BeginTransaction()) {
                    try {
                        for (var intI = 0; intI < mcolGoodsChose.Count; intI++) {
                            if (mcolGoodsChose[intI].GoodsID != null) {
                                string strSQLExclusivePriceS = mcolGoodsChose[intI].ExclusivePriceSmallUnit;
                                // An empty or null price is stored as 0, and
                                // gFun.StandardSQLNumber converts the text before it is passed as
                                // a parameter.
                                if (strSQLExclusivePriceS == null || strSQLExclusivePriceS.Length <= 0) {
                                    strSQLExclusivePriceS = "0";
                                }

                                // The big-unit price gets the same treatment: empty or null
                                // becomes "0".
                                string strSQLExclusivePriceB = mcolGoodsChose[intI].ExclusivePriceBigUnit;
                                if (strSQLExclusivePriceB == null || strSQLExclusivePriceB.Length <= 0) {
                                    strSQLExclusivePriceB = "0";
                                }

                                using (MySqlCommand cmdUpdate = new MySqlCommand(strSqlUpdate, conn, tran)) {
                                    cmdUpdate.Parameters.AddWithValue("@exclusive_price_small_unit", gFun.StandardSQLNumber(strSQLExclusivePriceS));
                                    cmdUpdate.Parameters.AddWithValue("@exclusive_price_big_unit", gFun.StandardSQLNumber(strSQLExclusivePriceB));
                                    cmdUpdate.Parameters.AddWithValue("@modified_by", gVar.gUser.UserID);
                                    cmdUpdate.Parameters.AddWithValue("@modified_datetime", gFun.GetNowDateTime());
                                    cmdUpdate.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                                    cmdUpdate.Parameters.AddWithValue("@customer_id", strCustomerID);
                                    cmdUpdate.Parameters.AddWithValue("@goods_id", mcolGoodsChose[intI].GoodsID);

                                    await cmdUpdate.ExecuteNonQueryAsync();
                                }
                            }
                        }

                        success = true;

                        await tran.CommitAsync();

                        success = true;
                    } catch {
                        // Rolls back every update from this save, then rethrows so the outer catch
                        // shows the error.
                        await tran.RollbackAsync();

                        throw;
                    }
                }

                if (success) {
                    // Retakes the snapshot from the rows just saved.
                    mstrNewFlagSave = GetFlagForNeedSave();
                    mstrOldFlagSave = mstrNewFlagSave;

                    MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
            finally {
                Mouse.OverrideCursor = null;
                btnSave.IsEnabled = true;
            }

            return success;
        }

        /// <summary>
        /// Works only on the in-memory collection. The caller deletes the database row first and
        /// repages afterwards.
        /// </summary>
        private void RemoveGoods(string strGoodsID) {
            try {
                for (int intI = 0; intI < mcolGoodsChose.Count; intI++) {
                    if (mcolGoodsChose[intI].GoodsID != null) {
                        if (mcolGoodsChose[intI].GoodsID.Equals(strGoodsID)) {
                            mcolGoodsChose.RemoveAt(intI);
                        }
                    }
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The image's Tag holds the goods ID, and the confirmation shows the goods code. The
        /// delete runs on the database immediately, outside Save. The row leaves the collection
        /// only when at least one database row was deleted.
        /// </summary>
        private async void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            try {
                string strGoodsID = ((Image)sender).Tag.ToString();

                string strGoodsCode = await GoodsClass.GetGoodsCode(strGoodsID);

                if (MessageBox.Show(gFun.ReadTextFromLanguage("30020") + "\n"
                    + gFun.ReadTextFromLanguage("21500") + strGoodsCode,
                    gFun.ReadTextFromLanguage("30021"),
                    MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                    if (await MySqlUtil.ExecuteNonQueryAsync("delete from customer_exclusive_price where customer_id=@customer_id and goods_id=@goods_id", null, null,
                        new MySqlParameter("@customer_id", mstrCustomerID), new MySqlParameter("@goods_id", strGoodsID)) > 0) {
                        RemoveGoods(strGoodsID);
                        // Repages so the removed row leaves the grid and the page count updates.
                        ShowPaging(mintCurPage);
                        MessageBox.Show(gFun.ReadTextFromLanguage("30018"));
                    }
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the goods picker for the selected customer, passing this control, the number 33,
        /// the current row count and the warehouse of the last row.
        /// </summary>
        private async void btnAddGoods_Click(object sender, RoutedEventArgs e) {
            string strWarehouseID = null;

            try {
                if (mcolGoodsChose.Count > 0) {
                    // The last row's WarehouseID is used as the picker's warehouse. When there are
                    // no rows it stays null.
                    strWarehouseID = mcolGoodsChose[mcolGoodsChose.Count - 1].WarehouseID;
                }

                if (cboCustomer.SelectedValue == null) {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30034"));
                    return;
                }

                SelectGoodsWindow oWindow = new SelectGoodsWindow()
                {
                    Owner = Window.GetWindow(this)
                };
                await oWindow.InitAsync(this, 33, mcolGoodsChose.Count, null, strWarehouseID);
                oWindow.ShowDialog();
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Moves back one page. On page 1 it only corrects a value below 1, without repaging.
        /// </summary>
        private void btnPrevPage_Click(object sender, RoutedEventArgs e) {
            if (mintCurPage > 1) {
                mintCurPage--;
                ShowPaging(mintCurPage);
            } else {
                if (mintCurPage < 1) {
                    mintCurPage = 1;
                }
            }
        }

        private void txtPP_KeyDown(object sender, KeyEventArgs e) {
            // Lets gFun.AllowTextBoxDecimal decide which keys are accepted, based on the system's
            // price decimal places.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.PriceDP, false);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e) {
        }

        private void OpenTab(object sender, RoutedEventArgs e, int msgId) {
            // The host window must be MainWindow. Otherwise the cast throws an
            // InvalidCastException.
            MainWindow oWin = (MainWindow)Window.GetWindow(this);
            oWin.OpenTab(sender, e, msgId);
        }

        private void cboCustomer_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            // Typing opens the drop-down so matching customers are visible.
            if (!((ComboBox)sender).IsDropDownOpen) {
                ((ComboBox)sender).IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// Offers to save pending edits, then opens the import dialog modally. After it closes, the
        /// rows are reloaded only if the global refresh flag is set and a customer is selected.
        /// </summary>
        private async void btnImport_Click(object sender, RoutedEventArgs e) {
            try {
                if (!await CanBeContinued(false)) {
                    return;
                }

                Window customerSpecificPriceImportWindow = new CustomerSpecificPriceImportWindow() {
                    Owner = Window.GetWindow(this)
                };

                customerSpecificPriceImportWindow.ShowDialog();

                if (gVar.NeedRefreshData_ExclusivePrice) {
                    if (cboCustomer.SelectedValue != null) {
                        // Raising Click goes through btnSearch_Click, which resets to page 1 and
                        // calls RefreshDatagrid, and RefreshDatagrid clears the refresh flag.
                        btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                    }
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        private async void cboCustomer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            try {
                // Reloads the customers when either list is empty or when a global flag asks for
                // it. Passing NeedReloadCustomerComboBox makes the reload go to the database only
                // when that flag is set.
                if (gVar.gcolCustomers.Count == 0 || mcolCustomers.Count == 0 || gVar.NeedRefreshCustomer_ExclusivePrice || gVar.NeedReloadCustomerComboBox) {
                    await LoadCustomers(true, gVar.NeedReloadCustomerComboBox);
                }

                // Binds the list when the combo has no source, or when it shows no items and no
                // text.
                if (cboCustomer.ItemsSource == null || (cboCustomer.Items.Count == 0 && cboCustomer.Text.Trim().Length <= 0)) {
                    cboCustomer.ItemsSource = mcolCustomers;
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Number of loaded rows for the current customer, including rows on pages that are not
        /// shown.
        /// </summary>
        public int GetTotalSelectedGoods() {
            return mcolGoodsChose.Count;
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e) {
            // Copies the clicked cell through sysFun.CopyGridCell.
            sysFun.CopyGridCell(e, grd);
        }

        private void grd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Closes the shared tooltip when the grid is clicked.
            gVar.SmallTooltip.IsOpen = false;
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e) {
            // Closes the shared tooltip when the pointer leaves the grid.
            gVar.SmallTooltip.IsOpen = false;
        }

        private void grd_PreviewKeyDown(object sender, KeyEventArgs e) {
            // Key handling is delegated to GridClass.HandleGridPreviewKeyDown.
            GridClass.HandleGridPreviewKeyDown(sender, e);
        }

        private void txtPP_GotFocus(object sender, RoutedEventArgs e) {
            // Selects the box's text on focus so typing replaces the price.
            GridClass.SelectAllText(sender, e);
        }

        private void txtPPBitUnit_GotFocus(object sender, RoutedEventArgs e) {
            // Does the same for the big-unit price box.
            GridClass.SelectAllText(sender, e);
        }

        /// <summary>
        /// Linear search of the loaded rows by GoodsID. Rows with a null ID are skipped, and false
        /// is returned if an exception occurs.
        /// </summary>
        private bool ExistGoods(string strGoodsID) {
            int intI;
            bool blnExist = false;

            try {
                for (intI = 0; intI < mcolGoodsChose.Count; intI++) {
                    if (mcolGoodsChose[intI].GoodsID != null) {
                        if (mcolGoodsChose[intI].GoodsID.Equals(strGoodsID)) {
                            blnExist = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }

            return blnExist;
        }

        /// <summary>
        /// Queries the goods, builds rows whose exclusive prices are seeded from the customer's
        /// price level, and inserts them into customer_exclusive_price in one transaction. The rows
        /// are appended to mcolGoodsChose before the insert and removed again if it fails. It
        /// returns false on failure. A single goods that already exists is reported and returns
        /// true.
        /// </summary>
        public async Task<bool> AddToCart(string strAllGoodsIDs, bool blnNeedRefreshData = true, bool blnIsBatch = false) {
            List<GoodsChoseClass> lstInsertRows = new List<GoodsChoseClass>();
            int intCountInsert = 0;

            bool success = false;

            try {
                // When not in batch mode the whole string is treated as one ID. Batch mode checks
                // duplicates per row inside the read loop instead.
                if (!blnIsBatch) {
                    if (ExistGoods(strAllGoodsIDs)) {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11628"));
                        return true;
                    }
                }

                string strSqlInsert = "insert into customer_exclusive_price(owner_id,customer_id,goods_id,small_unit_id,exclusive_price_small_unit,big_unit_id,exclusive_price_big_unit,created_by) values "
                    + "(@owner_id,@customer_id,@goods_id,@small_unit_id,@exclusive_price_small_unit,@big_unit_id,@exclusive_price_big_unit,@created_by)";

                // Empty pieces are dropped: "5,,8," gives ["5", "8"] and the parameters @goods_id0
                // and @goods_id1. Values are trimmed when bound, so " 8" becomes "8".
                string[] arrGoodsIDs = strAllGoodsIDs.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                List<string> lstGoodsIDParams = new List<string>();
                for (int intP = 0; intP < arrGoodsIDs.Length; intP++) {
                    lstGoodsIDParams.Add("@goods_id" + intP);
                }

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync()) {

                    // Loads goods with their small-unit and big-unit rows, limited to the current
                    // owner and ordered by goods code, so new rows are appended in code order.
                    string strSql = "select goods.*, unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name, unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name " +
                        " from  goods " +
                        " left join unit as unit_s on unit_s.unit_id=goods.small_unit_id " +
                        " left join unit as unit_b on unit_b.unit_id=goods.big_unit_id " +
                        " where goods_id in (" + string.Join(",", lstGoodsIDParams) + ") " +
                        " and  goods.owner_id=@owner_id" +
                        " order by goods.goods_code asc ";

                    using (MySqlCommand cmd = new MySqlCommand(strSql, conn)) {
                        // CommandTimeout is in seconds.
                        cmd.CommandTimeout = 100;
                        for (int intP = 0; intP < arrGoodsIDs.Length; intP++) {
                            cmd.Parameters.AddWithValue(lstGoodsIDParams[intP], arrGoodsIDs[intP].Trim());
                        }
                        cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);

                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync()) {
                            GoodsChoseClass row;
                            string strSQLExclusivePriceS;
                            string strSQLExclusivePriceB;

                            while (await dr.ReadAsync()) {
                                row = new GoodsChoseClass
                                {
                                    IsNewAdded = false,
                                    NeedToSave = false
                                };

                                // Edit rights decide whether the row is editable, and delete
                                // rights decide whether it can be deleted.
                                if (gVar.gUser.EPEdit == 1 || gVar.gUser.IsAdmin == 1) {
                                    row.IsEnabled = true;
                                } else {
                                    row.IsEnabled = false;
                                }

                                if (gVar.gUser.EPDelete == 1 || gVar.gUser.IsAdmin == 1) {
                                    row.CanDelete = 1;
                                } else {
                                    row.CanDelete = 0;
                                }

                                row.GoodsID = dr["goods_id"].ToString();

                                bool blnExist = false;

                                // In batch mode, goods already in the collection are skipped and
                                // neither added nor inserted.
                                if (blnIsBatch) {
                                    blnExist = ExistGoods(row.GoodsID);
                                }

                                if (!blnExist) {
                                    row.GoodsCode = dr["goods_code"].ToString();
                                    row.Barcode = dr["barcode"].ToString();
                                    row.GoodsName = dr["goods_name"].ToString();
                                    row.Model = dr["model"].ToString();
                                    row.Spec = dr["spec"].ToString();

                                    row.SmallUnitID = dr["small_unit_id"].ToString();
                                    row.SmallUnitName = dr["small_unit_name"].ToString();

                                    row.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;

                                    row.SmallUnitID = dr["small_unit_id"].ToString();

                                    if (gFun.IsDecimal(dr["retail_price"].ToString())) {
                                        row.RetailPrice
                                            = gFun.MyRound(decimal.Parse(dr["retail_price"].ToString()), gVar.SysPara.PriceDP).ToString();
                                    } else {
                                        row.RetailPrice = null;
                                    }

                                    if (gFun.IsDecimal(dr["wholesale_price"].ToString())) {
                                        row.WholesalesPrice
                                            = gFun.MyRound(decimal.Parse(dr["wholesale_price"].ToString()), gVar.SysPara.PriceDP).ToString();
                                    } else {
                                        row.WholesalesPrice = null;
                                    }

                                    // Goods without double units get BigUnitID "-1" and a
                                    // conversion rate of 1, and that "-1" is what the insert
                                    // stores as big_unit_id.
                                    if (int.Parse(dr["enabled_double_units"].ToString()) == 0) {
                                        row.EnabledDoubleUnits = false;
                                        row.BigUnitID = "-1";
                                        row.BigUnitName = null;
                                        row.UnitConversionRate = 1;
                                        row.RetailPriceBigUnit = null;
                                        row.WholesalesPriceBigUnit = null;
                                        row.ExclusivePriceBigUnit = "0";
                                    } else {
                                        row.EnabledDoubleUnits = true;
                                        row.BigUnitID = dr["big_unit_id"].ToString();
                                        row.BigUnitName = dr["big_unit_name"].ToString();
                                        row.UnitConversionRate
                                            = gFun.MyRound(decimal.Parse(dr["unit_conversion_rate"].ToString()), gVar.SysPara.ConversationRateDP);
                                        row.UnitConversionRateDetail = GoodsClass.GetConversionRateDetail(row.BigUnitName, row.SmallUnitName, dr["unit_conversion_rate"].ToString());

                                        if (gFun.IsDecimal(dr["retail_price_big_unit"].ToString())) {
                                            row.RetailPriceBigUnit
                                                = gFun.MyRound(decimal.Parse(dr["retail_price_big_unit"].ToString()), gVar.SysPara.PriceDP).ToString();
                                        } else {
                                            row.RetailPriceBigUnit = null;
                                        }

                                        if (gFun.IsDecimal(dr["wholesale_price_big_unit"].ToString())) {
                                            row.WholesalesPriceBigUnit
                                                = gFun.MyRound(decimal.Parse(dr["wholesale_price_big_unit"].ToString()), gVar.SysPara.PriceDP).ToString();
                                        } else {
                                            row.WholesalesPriceBigUnit = null;
                                        }
                                    }

                                    // The price level chooses the seed columns: 1 is retail, 2 is
                                    // wholesale, 4 to 8 are udf_price1 to udf_price5. Any other
                                    // value, including 0 and 3, seeds nothing, which later becomes
                                    // "0".
                                    switch (mintPriceLevelForNotSet) {
                                        case 1:
                                            strSQLExclusivePriceS = dr["retail_price"].ToString();
                                            strSQLExclusivePriceB = dr["retail_price_big_unit"].ToString();

                                            break;
                                        case 2:
                                            strSQLExclusivePriceS = dr["wholesale_price"].ToString();
                                            strSQLExclusivePriceB = dr["wholesale_price_big_unit"].ToString();

                                            break;
                                        case 4:
                                            strSQLExclusivePriceS = dr["udf_price1"].ToString();
                                            strSQLExclusivePriceB = dr["udf_price1_big_unit"].ToString();

                                            break;
                                        case 5:
                                            strSQLExclusivePriceS = dr["udf_price2"].ToString();
                                            strSQLExclusivePriceB = dr["udf_price2_big_unit"].ToString();

                                            break;
                                        case 6:
                                            strSQLExclusivePriceS = dr["udf_price3"].ToString();
                                            strSQLExclusivePriceB = dr["udf_price3_big_unit"].ToString();

                                            break;
                                        case 7:
                                            strSQLExclusivePriceS = dr["udf_price4"].ToString();
                                            strSQLExclusivePriceB = dr["udf_price4_big_unit"].ToString();

                                            break;
                                        case 8:
                                            strSQLExclusivePriceS = dr["udf_price5"].ToString();
                                            strSQLExclusivePriceB = dr["udf_price5_big_unit"].ToString();

                                            break;
                                        default:
                                            strSQLExclusivePriceS = null;
                                            strSQLExclusivePriceB = null;
                                            break;
                                    }

                                    // An empty price becomes "0". A non-empty one is parsed and
                                    // formatted by gFun.Thousands using the price decimal places.
                                    if (strSQLExclusivePriceS == null || strSQLExclusivePriceS.Length <= 0) {
                                        strSQLExclusivePriceS = "0";
                                    } else {
                                        strSQLExclusivePriceS = gFun.Thousands(decimal.Parse(strSQLExclusivePriceS), gVar.SysPara.PriceDP);
                                    }
                                    row.ExclusivePriceSmallUnit = strSQLExclusivePriceS;

                                    if (strSQLExclusivePriceB == null || strSQLExclusivePriceB.Length <= 0) {
                                        strSQLExclusivePriceB = "0";
                                    } else {
                                        strSQLExclusivePriceB = gFun.Thousands(decimal.Parse(strSQLExclusivePriceB), gVar.SysPara.PriceDP);
                                    }
                                    row.ExclusivePriceBigUnit = strSQLExclusivePriceB;

                                    // Adding the row before the insert makes it visible once
                                    // paging runs. lstInsertRows tracks it so it can be removed if
                                    // the insert fails.
                                    mcolGoodsChose.Add(row);

                                    intCountInsert++;

                                    lstInsertRows.Add(row);
                                }
                            }
                        }
                    }

                    // All inserts share one transaction on the same connection, so either every
                    // new row is stored or none is.
                    using (MySqlTransaction tran = conn.BeginTransaction()) {
                        try {
                            int intInserted = 0;

                            foreach (GoodsChoseClass insertRow in lstInsertRows) {
                                using (MySqlCommand cmdInsert = new MySqlCommand(strSqlInsert, conn, tran)) {
                                    cmdInsert.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                                    cmdInsert.Parameters.AddWithValue("@customer_id", mstrCustomerID);
                                    cmdInsert.Parameters.AddWithValue("@goods_id", insertRow.GoodsID);
                                    cmdInsert.Parameters.AddWithValue("@small_unit_id", insertRow.SmallUnitID);
                                    cmdInsert.Parameters.AddWithValue("@exclusive_price_small_unit", gFun.StandardSQLNumber(insertRow.ExclusivePriceSmallUnit));
                                    cmdInsert.Parameters.AddWithValue("@big_unit_id", insertRow.BigUnitID);
                                    cmdInsert.Parameters.AddWithValue("@exclusive_price_big_unit", gFun.StandardSQLNumber(insertRow.ExclusivePriceBigUnit));
                                    cmdInsert.Parameters.AddWithValue("@created_by", gVar.gUser.UserID);

                                    intInserted += await cmdInsert.ExecuteNonQueryAsync();
                                }
                            }

                            // Commits only when the affected-row count equals the number of rows
                            // queued. For example, 3 rows each reporting 1 gives 3. An empty batch
                            // gives 0 == 0 and commits nothing.
                            if (intInserted == intCountInsert) {
                                success = true;
                            }

                            if (success) {
                                await tran.CommitAsync();
                            } else {
                                // On a count mismatch the inserts are rolled back and the rows
                                // added in memory are removed.
                                await tran.RollbackAsync();
                                foreach (GoodsChoseClass insertRow in lstInsertRows) {
                                    mcolGoodsChose.Remove(insertRow);
                                }
                            }
                        } catch {
                            await tran.RollbackAsync();
                            foreach (GoodsChoseClass insertRow in lstInsertRows) {
                                mcolGoodsChose.Remove(insertRow);
                            }

                            // Rethrows after the cleanup so the outer catch shows the error and
                            // false is returned.
                            throw;
                        }
                    }
                }

                if (success) {
                    // Repages only after a commit, so the grid shows the new rows.
                    ShowPaging(mintCurPage);
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Builds the query from the system flags, reads every matching row into a freshly cleared
        /// mcolGoodsChose, then takes the fingerprint snapshot so the loaded state counts as saved.
        /// </summary>
        private async Task LoadDataFromDB(string strCustomerID) {
            string strSql;

            try {
                strSql = "select customer_exclusive_price.*, goods.goods_code,goods.goods_name "
                    + ",unit_s.unit_name as small_unit_name "
                    + ",goods.retail_price,goods.wholesale_price"
                    + ",goods.enabled_double_units";

                // Columns are added only when their flag is on. The reads below check the same
                // flags, so a column is never read when it was not selected.
                if (gVar.SysPara.EnabledDoubleUnits) {
                    strSql += ",unit_b.unit_name as big_unit_name "
                    + ",goods.unit_conversion_rate,goods.retail_price_big_unit,goods.wholesale_price_big_unit";
                }

                if (gVar.SysPara.EnabledBarcode) {
                    strSql += ",goods.barcode";
                }
                if (gVar.SysPara.EnabledModel) {
                    strSql += ",goods.model";
                }
                if (gVar.SysPara.EnabledSpec) {
                    strSql += ",goods.spec";
                }

                strSql += " from  customer_exclusive_price inner join goods on customer_exclusive_price.goods_id=goods.goods_id "
                    + " left join unit as unit_s on unit_s.unit_id=goods.small_unit_id ";

                if (gVar.SysPara.EnabledDoubleUnits) {
                    strSql += " left join unit as unit_b on unit_b.unit_id=goods.big_unit_id ";
                }

                strSql = strSql + "  where goods.owner_id=@owner_id and customer_exclusive_price.customer_id=@customer_id";

                string strKeywords = txtKeywords.Text.Trim();
                if (strKeywords.Length > 0) {
                    // The OR conditions are wrapped in parentheses so the keyword match is
                    // combined with the owner and customer filters by AND.
                    strSql = strSql + " and (goods.goods_name like " + gFun.SqlLike(strKeywords) + " or goods.goods_code like " + gFun.SqlLike(strKeywords) + " or goods.remark like " + gFun.SqlLike(strKeywords);

                    if (gVar.SysPara.EnabledBarcode) {
                        strSql = strSql + " or goods.barcode like " + gFun.SqlLike(strKeywords);
                    }
                    if (gVar.SysPara.EnabledModel) {
                        strSql = strSql + " or goods.model like " + gFun.SqlLike(strKeywords);
                    }
                    if (gVar.SysPara.EnabledSpec) {
                        strSql = strSql + " or goods.spec like " + gFun.SqlLike(strKeywords);
                    }

                    strSql += ")";
                }

                strSql += " order by goods.goods_code asc ";

                int intI = 0;

                // Cleared before querying, so the rows reflect only this load.
                mcolGoodsChose.Clear();

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync()) {
                    using (MySqlCommand cmd = new MySqlCommand(strSql, conn)) {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                        cmd.Parameters.AddWithValue("@customer_id", strCustomerID);

                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync()) {
                            while (await dr.ReadAsync()) {
                                GoodsChoseClass row = new GoodsChoseClass();

                                intI++;

                                // SN is a running number over all loaded rows, starting at 1.
                                row.SN = intI.ToString();

                                row.GoodsID = dr["goods_id"].ToString();
                                row.GoodsCode = dr["goods_code"].ToString();
                                row.GoodsName = dr["goods_name"].ToString();

                                if (gVar.SysPara.EnabledBarcode) {
                                    row.Barcode = dr["barcode"].ToString();
                                }
                                if (gVar.SysPara.EnabledModel) {
                                    row.Model = dr["model"].ToString();
                                }
                                if (gVar.SysPara.EnabledSpec) {
                                    row.Spec = dr["spec"].ToString();
                                }

                                // small_unit_id, row_id, big_unit_id and the exclusive prices come
                                // from customer_exclusive_price.*, as stored when the row was
                                // inserted.
                                row.SmallUnitID = dr["small_unit_id"].ToString();
                                row.SmallUnitName = dr["small_unit_name"].ToString();

                                row.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;

                                row.DetailID = dr["row_id"].ToString();
                                row.SmallUnitID = dr["small_unit_id"].ToString();
                                row.SmallUnitName = dr["small_unit_name"].ToString();

                                if (gFun.IsDecimal(dr["retail_price"].ToString())) {
                                    row.RetailPrice =
                                        gFun.Thousands(decimal.Parse(dr["retail_price"].ToString()),
                                        gVar.SysPara.PriceDP).ToString();
                                } else {
                                    row.RetailPrice = null;
                                }

                                if (gFun.IsDecimal(dr["wholesale_price"].ToString())) {
                                    row.WholesalesPrice =
                                        gFun.Thousands(decimal.Parse(dr["wholesale_price"].ToString()),
                                        gVar.SysPara.PriceDP).ToString();
                                } else {
                                    row.WholesalesPrice = null;
                                }

                                // A non-numeric stored price leaves the small-unit exclusive price
                                // null, which Save later writes as 0.
                                if (gFun.IsDecimal(dr["exclusive_price_small_unit"].ToString())) {
                                    row.ExclusivePriceSmallUnit
                                        = gFun.MyRound(decimal.Parse(dr["exclusive_price_small_unit"].ToString()), gVar.SysPara.PriceDP).ToString();
                                } else {
                                    row.ExclusivePriceSmallUnit = null;
                                }

                                // Big-unit fields are filled only when both the system setting and
                                // the goods enable double units. Otherwise they keep their
                                // defaults.
                                row.EnabledDoubleUnits = false;
                                if (gVar.SysPara.EnabledDoubleUnits) {
                                    if (int.Parse(dr["enabled_double_units"].ToString()) == 1) {
                                        row.EnabledDoubleUnits = true;
                                        row.BigUnitID = dr["big_unit_id"].ToString();
                                        row.BigUnitName = dr["big_unit_name"].ToString();
                                        row.UnitConversionRate
                                            = gFun.MyRound(decimal.Parse(dr["unit_conversion_rate"].ToString()), gVar.SysPara.ConversationRateDP);
                                        row.UnitConversionRateDetail = GoodsClass.GetConversionRateDetail(row.BigUnitName, row.SmallUnitName, dr["unit_conversion_rate"].ToString());

                                        if (gFun.IsDecimal(dr["retail_price_big_unit"].ToString())) {
                                            row.RetailPriceBigUnit =
                                                gFun.Thousands(decimal.Parse(dr["retail_price_big_unit"].ToString()),
                                                gVar.SysPara.PriceDP).ToString();
                                        }
                                        else {
                                            row.RetailPriceBigUnit = null;
                                        }

                                        if (gFun.IsDecimal(dr["wholesale_price_big_unit"].ToString())) {
                                            row.WholesalesPriceBigUnit =
                                                gFun.Thousands(decimal.Parse(dr["wholesale_price_big_unit"].ToString()),
                                                gVar.SysPara.PriceDP).ToString();
                                        }
                                        else {
                                            row.WholesalesPriceBigUnit = null;
                                        }

                                        if (gFun.IsDecimal(dr["exclusive_price_big_unit"].ToString())) {
                                            row.ExclusivePriceBigUnit = 
                                                gFun.Thousands(decimal.Parse(dr["exclusive_price_big_unit"].ToString()),
                                                gVar.SysPara.PriceDP).ToString();
                                        }
                                        else {
                                            row.ExclusivePriceBigUnit = null;
                                        }
                                    }
                                }

                                // Loaded rows start out marked as neither newly added nor needing
                                // a save.
                                row.IsNewAdded = false;
                                row.NeedToSave = false;

                                if (gVar.gUser.EPEdit == 1 || gVar.gUser.IsAdmin == 1) {
                                    row.IsEnabled = true;
                                } else {
                                    row.IsEnabled = false;
                                }

                                if (gVar.gUser.EPDelete == 1 || gVar.gUser.IsAdmin == 1) {
                                    row.CanDelete = 1;
                                } else {
                                    row.CanDelete = 0;
                                }

                                mcolGoodsChose.Add(row);
                            }
                        }
                    }
                }
                // The snapshot matches what was just read, so NeedSave reports changes only after
                // the user edits a price.
                mstrNewFlagSave = GetFlagForNeedSave();
                mstrOldFlagSave = mstrNewFlagSave;
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
