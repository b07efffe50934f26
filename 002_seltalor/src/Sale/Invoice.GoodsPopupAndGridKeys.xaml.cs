/*
 * Event handlers and helpers for the sale invoice screen: the goods search popup, grid keys,
 * payment totals, the inventory and tax toggles, invoice numbering and moving a bill's receipts to
 * a new customer. The popup path depends on state set earlier by other handlers:
 * txtGoodsName_GotFocus records the focused name box (mtxtCurGoodsName) and its row key
 * (mintSNPopup), and lsv_SelectionChanged records the highlighted goods ID
 * (mstrGoodsIDOnListView). A double-click or Return in the list then calls
 * HandleConfirmGoodsPopup, which reads that state. Most rows live in the shared mcolGoodsChose
 * collection, and the TextChanged handlers run only while their mblnFocus… flag is set. Errors are
 * caught per handler and shown in a MessageBox rather than thrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using seltalor.Util;

namespace seltalor.Sale {
    public partial class Invoice : UserControl {
        #region UI Event Handlers
        /// <summary>
        /// Reads the goods ID from the clicked Image's Tag and opens a tab for the selected
        /// customer and that goods. A customer must be selected, or SelectedValue.ToString()
        /// throws; the error is caught below and its message shown.
        /// </summary>
        private void imgViewPriceHistory_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            try {
                if ((sender as Image).Tag is null) {
                    return;
                }
                var strGoodsID = (sender as Image).Tag.ToString();
                if (strGoodsID is null) {
                    return;
                }
                var win = (MainWindow)Window.GetWindow(this);
                win.OpenTab(sender, e, 53, -1, cboCustomer.SelectedValue.ToString(), strGoodsID, null, null, null);
            } catch (Exception exp) {
                MessageBox.Show(exp.Message);
            }
        }

        private void txtRemark_GotFocus(object sender, RoutedEventArgs e) {
            GridClass.SelectAllText(sender, e);
        }

        /// <summary>
        /// Puts the goods highlighted in the search list into the grid row whose name box last had
        /// focus. It needs both mstrGoodsIDOnListView and mtxtCurGoodsName to be set first, and
        /// does nothing if no goods is highlighted.
        /// </summary>
        private async System.Threading.Tasks.Task HandleConfirmGoodsPopup() {
            var blnReplaceOldData = false;
            try {
                if (mstrGoodsIDOnListView != null) {
                    // The name box's Tag holds the row key used to find that row in
                    // mcolGoodsChose.
                    var strGoodsNameTag = mtxtCurGoodsName.Tag.ToString();
                    var intIndex = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, strGoodsNameTag);
                    // Begin---Fix old data was changed issue.
                    blnReplaceOldData = mcolGoodsChose[intIndex].GoodsID != null;
                    // If the row already holds the same goods, the popup just closes and nothing
                    // is re-added. The IDs are compared as integers, so "007" and "7" match, and a
                    // non-numeric ID throws into the catch below.
                    if (blnReplaceOldData && int.Parse(mstrGoodsIDOnListView) == int.Parse(mcolGoodsChose[intIndex].GoodsID)) {
                        popSearchGoods.IsOpen = false;
                        // Restores the stored name only when the box is empty or still shows it.
                        // Text the user typed that differs is left in place.
                        if (mtxtCurGoodsName.Text.Trim().Length <= 0 || mcolGoodsChose[intIndex].GoodsName.Equals(mtxtCurGoodsName.Text.Trim())) {
                            mtxtCurGoodsName.Text = mcolGoodsChose[intIndex].GoodsName;
                        }
                        mtxtCurGoodsName.Focus();
                        return;
                    }
                    // End---Fix old data was changed issue.
                    // If last one is empty, do not add new item at the end
                    if (await AddToCart(mstrGoodsIDOnListView, 1, false, 1, true, true, null, true, mintSNPopup)) {
                        // A new empty row is added only when a blank row was filled and the last
                        // row now holds goods. Replacing an existing row, or filling a row that is
                        // not last, only moves focus back to the name box.
                        if (blnReplaceOldData == false && mcolGoodsChose[mcolGoodsChose.Count - 1].GoodsID != null) {
                            // The row is looked up by the current mintSN before AddEmptyGoodsItem,
                            // which takes mintSN by ref. Focus then goes to the quantity box of
                            // that looked-up row.
                            intIndex = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, mintSN.ToString());
                            sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, 1, txtTotalRows, 1, mblnIsReturn);
                            sysFun.FocusTextBoxOnGrid(grd, intIndex, "txtQty");
                        } else {
                            mtxtCurGoodsName.Focus();
                        }
                        sysFun.UpdateAllRowNo(mcolGoodsChose);
                        // Clearing the results means the next time the popup opens it does not
                        // show the old list.
                        lsvSearchGoods.ItemsSource = null;
                        popSearchGoods.IsOpen = false;
                    } else {
                        // When AddToCart returns false, the popup stays open and scrolls back to
                        // the first result so another choice can be made.
                        popSearchGoods.IsOpen = true;
                        GridClass.ListViewScrollIntoRow(lsvSearchGoods, 0, true);
                    }
                }
            } catch (Exception exp) {
                MessageBox.Show(exp.Message);
            }
        }

        private void grdPopup_LoadingRow(object sender, DataGridRowEventArgs e) {
        }

        private void grdPopup_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
        }

        private void grdPopup_SelectionChanged(object sender, SelectionChangedEventArgs e) {
        }

        private void lsv_PreviewKeyDown(object sender, KeyEventArgs e) {
            GridClass.ListViewPreviewKeyDown(lsvSearchGoods, popSearchGoods, mtxtCurGoodsName, e);
        }

        /// <summary>
        /// Nothing happens until IsValidCSAndExRate passes. After that, the row index comes from
        /// the box's Tag and the key is handed to the shared grid handler with the popup and paging
        /// controls.
        /// </summary>
        private void txtGoodsName_PreviewKeyDown(object sender, KeyEventArgs e) {
            if (IsValidCSAndExRate() == false) {
                return;
            }
            var intIndex = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, (sender as TextBox).Tag.ToString());
            GridClass.HandletxtGoodsNamePreviewDown(sender, e, grd, intIndex, popSearchGoods, lsvSearchGoods, spResult, txtCurPage, txtTotalPage, txtTotalRecords);
        }

        private void btnShowPopup_Click(object sender, RoutedEventArgs e) {
        }

        /// <summary>
        /// A double-click and the Return key in lsv_KeyDown both end in the same confirm path.
        /// </summary>
        private async void lsv_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            await HandleConfirmGoodsPopup();
        }

        private void lsv_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            // Only stores the highlighted goods ID. The row changes later, when the choice is
            // confirmed.
            mstrGoodsIDOnListView = GridClass.lsv_SelectionChanged(sender);
        }

        /// <summary>
        /// Recomputes only while the flag is set. Text changes made while it is false do not
        /// trigger a database-backed recalculation.
        /// </summary>
        private async void txtDepositDeduction_TextChanged(object sender, TextChangedEventArgs e) {
            if (mblnFocusDepositDeduction == false) {
                return;
            }

            await ShowAmountReceived(mintOpType);
        }

        private async void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e) {
            await LoadCustomers(true, true);
        }

        private void grd_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            // Leaves the wheel event unhandled so it keeps routing instead of being consumed by
            // the grid.
            e.Handled = false;
        }

        private void scrMain_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            // The page scrolls only when the goods popup and every combo box checked by
            // IsDropDownOpen are closed. This way the wheel over an open list does not move the
            // page behind it.
            if (!popSearchGoods.IsOpen && !IsDropDownOpen()) {
                sysFun.ScrollViewerPreviewMouseWheel(sender, e);
            }
        }

        /// <summary>
        /// Checks twelve combo boxes in order and returns true at the first open drop-down. It
        /// returns false when none is open or when an exception is caught.
        /// </summary>
        private bool IsDropDownOpen() {
            var blnResult = false;
            try {
                if (cboCustomer.IsDropDownOpen) {
                    return true;
                } else if (cboSales.IsDropDownOpen) {
                    return true;
                } else if (cboDeliveryWay.IsDropDownOpen) {
                    return true;
                } else if (cboDeliveryStatus.IsDropDownOpen) {
                    return true;
                } else if (cboHour.IsDropDownOpen) {
                    return true;
                } else if (cboMinute.IsDropDownOpen) {
                    return true;
                } else if (cboSecond.IsDropDownOpen) {
                    return true;
                } else if (cboCustomerAddr.IsDropDownOpen) {
                    return true;
                } else if (cboCustomerContact.IsDropDownOpen) {
                    return true;
                } else if (cboPaymentTerms.IsDropDownOpen) {
                    return true;
                } else if (cboRoute.IsDropDownOpen) {
                    return true;
                } else if (cboPaymentMode.IsDropDownOpen) {
                    return true;
                }
            } catch (Exception exp) {
                MessageBox.Show(exp.Message);
            }
            return blnResult;
        }

        private void imgPic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Passes the current name text along with the paging controls, so the picture handler
            // can work with the same search as the popup.
            GridClass.ShowPic(sender as Image, popSearchGoods, lsvSearchGoods, mtxtCurGoodsName.Text, txtCurPage, txtTotalPage, txtTotalRecords);
        }

        private async void lsv_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                await HandleConfirmGoodsPopup();
            }
        }

        /// <summary>
        /// Records which name box and row the popup acts on; HandleConfirmGoodsPopup and the paging
        /// handlers read these fields. A Tag that is not numeric makes int.Parse throw here.
        /// </summary>
        private void txtGoodsName_GotFocus(object sender, RoutedEventArgs e) {
            mblnFoucusGoodsName = true;
            mtxtCurGoodsName = sender as TextBox;
            if ((sender as TextBox).Tag != null) {
                mintSNPopup = int.Parse((sender as TextBox).Tag.ToString());
            } else {
                mintSNPopup = -1;
            }
            GridClass.SelectAllText(sender, e);
        }

        private void txtGoodsName_LostFocus(object sender, RoutedEventArgs e) {
            mblnFoucusGoodsName = false;
        }

        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Inserts a new row at the row keyed by the image's Tag, advances mintSN by ref and
            // puts focus on the new row's txtQty.
            sysFun.InsertRow(grd, mcolGoodsChose, (sender as Image).Tag.ToString(), ref mintSN, 1, "txtQty", txtTotalRows, "1");
        }

        private void grd_PreviewKeyDown(object sender, KeyEventArgs e) {
            try {
                // Grid key handling is skipped while the popup is open, so the keys stay with the
                // popup list.
                if (!popSearchGoods.IsOpen) {
                    GridClass.HandleGridPreviewKeyDown(sender, e);
                }
            } catch (Exception exp) {
                MessageBox.Show(exp.Message);
            }
        }

        private void btnHidePopup_Click(object sender, RoutedEventArgs e) {
            popSearchGoods.IsOpen = false;
        }

        private async void btnSave_Click(object sender, RoutedEventArgs e) {
            await Save(sender, true, true, false, true);
        }
        #endregion

        #region Handle Paging

        private void imgPrevPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Re-queries the popup list for the current name text. The first argument is the
            // paging mode passed to ListViewPaging, and imgNextPage passes a different one.
            GridClass.ListViewPaging(2, sender, lsvSearchGoods, txtCurPage, txtTotalPage, txtTotalRecords, mtxtCurGoodsName.Text);
        }

        private void imgNextPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            GridClass.ListViewPaging(3, sender, lsvSearchGoods, txtCurPage, txtTotalPage, txtTotalRecords, mtxtCurGoodsName.Text);
        }
        #endregion

        #region Thread Delegate

        /// <summary>
        /// Queues the inventory read on this control's Dispatcher at Normal priority and returns at
        /// once. mblnIsThreadRunning is cleared only after the awaited read finishes, not when
        /// BeginInvoke returns.
        /// </summary>
        private void DoBackgroudWork() {
            try {
                var threadDelegate = new ThreadDelegate(async () => {
                    await InventoryClass.ReadAllInventoryForChoseGoods(mcolGoodsChose, true);
                    mblnIsThreadRunning = false;
                });
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, threadDelegate);
            } catch (Exception exp) {
                MessageBox.Show(exp.Message);
            }
        }

        private async void btnReceivePayment_Click(object sender, RoutedEventArgs e) {
            var intOpType = 0;
            string strSpecifiedID = null;
            string strCustomerID = null;
            try {
                // The receipt ID is looked up only when it is not already cached. The query
                // matches from_doc_type 3 or 4 for this sale bill. A null result leaves mstrRpid
                // null, so the lookup runs again on the next click.
                if (mstrRpid == null) {
                    string strRpid = await MySqlUtil.GetSingleValueAsync("select receipt_id from receipt where owner_id=@owner_id and from_doc_type in (3,4) and from_doc_id=@from_doc_id", null, null,
                        new MySqlConnector.MySqlParameter("@owner_id", gVar.gstrOwnerID),
                        new MySqlConnector.MySqlParameter("@from_doc_id", mstrSbid));
                    mstrRpid = strRpid;
                }

                // Get Customer ID
                if (cboCustomer.SelectedValue != null) {
                    strCustomerID = cboCustomer.SelectedValue.ToString();
                }

                // Open an existing Receipt
                if (mstrRpid != null) {
                    intOpType = 2;
                } else //Create a new Receipt
                {
                    intOpType = 1;
                }
                strSpecifiedID = mstrRpid; //Receipt ID

                var win = (MainWindow)Window.GetWindow(this);
                // Passes mode 2 with the receipt ID when one exists, or mode 1 with a null ID. The
                // sale bill ID and the customer, which may be null, go along with it.
                win.OpenTab(sender, e, 250, intOpType, strSpecifiedID, mstrSbid, strCustomerID, null, null, null);
            } catch (Exception exp) {
                MessageBox.Show(exp.Message);
            }
        }

        private void cboCustomer_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            // Typing into the customer box opens its drop-down so matches can be seen while
            // typing.
            if ((sender as ComboBox).IsDropDownOpen == false) {
                (sender as ComboBox).IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// Computes Total Paid and Balance Due from the invoice total. Branching follows the field
        /// mintOpType, not the intOpType parameter. Empty text counts as 0. Text that is not a
        /// number throws, so the catch shows the message and both outputs keep their old values.
        /// </summary>
        private async System.Threading.Tasks.Task ShowAmountReceived(int intOpType, bool blnRefreshDeposit = false, bool blnRefreshAmountReceived = false) {
            decimal decTotalPaid, decDepositDeduction = 0;
            try {
                // The check covers a call made before the named controls are connected.
                if (txtThisPayment is null) {
                    return;
                }

                var strTotalAmount = txtTotalAmountAfterDiscount.Text;
                if (strTotalAmount.Length <= 0) {
                    strTotalAmount = "0";
                }
                var decTotalAmount = decimal.Parse(strTotalAmount);
                if (mintOpType == 1) // New Invoice
                {
                    var strThisPayment = txtThisPayment.Text;
                    if (strThisPayment.Length <= 0) {
                        strThisPayment = "0";
                    }
                    var decPaymentNew = decimal.Parse(strThisPayment);

                    // For a new invoice, only this payment counts. For example, a total of 1000
                    // and a payment of 300 give Paid 300 and Balance 700.
                    decTotalPaid = decPaymentNew;
                } else if (mintOpType == 5) //Edit
                  {
                    var strThisPayment = txtThisPayment.Text;
                    if (strThisPayment.Length <= 0) {
                        strThisPayment = "0";
                    }
                    var decPaymentNew = decimal.Parse(strThisPayment);

                    // Begin---2021-03-10 v3.3.0 Deposit Deduction
                    if (blnRefreshDeposit) {
                        await LoadDepositFromDB(mstrSoid);
                    }
                    if (txtDepositDeduction.Text.Trim().Length > 0) {
                        decDepositDeduction = decimal.Parse(txtDepositDeduction.Text.Trim());
                    }
                    // When editing, a deposit deduction is added. For example, with a total of
                    // 1000, a payment of 300 and a deduction of 200, Paid is 500 and Balance is
                    // 500.
                    decTotalPaid = decPaymentNew + decDepositDeduction;
                    // End---2021-03-10 v3.3.0 Deposit Deduction
                } else {
                    // In other modes, the deposit and received amounts are reloaded from the
                    // database when asked, before the fields below are read.
                    if (blnRefreshDeposit) {
                        await LoadDepositFromDB(mstrSoid);
                    }
                    if (blnRefreshAmountReceived) {
                        await GetAmountReceivedFromDB(mstrSbid);
                        await GetTotalPaidExceptDepositDeduction(mstrSbid);
                    }
                    if (IsValidSOID()) {
                        // Begin---2021-03-10 v3.3.0 Deposit Deduction
                        // Recalcuate
                        if (txtDepositDeduction.Text.Trim().Length > 0) {
                            decDepositDeduction = decimal.Parse(txtDepositDeduction.Text.Trim());
                        }
                        // With a valid sales order, the stored paid-except-deduction total is
                        // combined with the current deduction text, so editing the deduction
                        // updates Paid without another database read.
                        decTotalPaid = mdecTotalPaidExceptDepositDeduction + decDepositDeduction;
                        // End---2021-03-10 v3.3.0 Deposit Deduction
                    } else {
                        decTotalPaid = mdecTotalAmountReceived;
                    }
                }

                txtTotalPaid.Text = gFun.Thousands(decTotalPaid, gVar.SysPara.AmountDP);

                // The balance can come out negative when Paid exceeds the total. Both values are
                // formatted to AmountDP decimal places.
                txtBalanceDue.Text = gFun.Thousands(decTotalAmount - decTotalPaid, gVar.SysPara.AmountDP);
            } catch (Exception exp) {
                MessageBox.Show(exp.Message);
            }
        }
        #endregion

        private void dateExpiration_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            // Copies the picked expiration date into the matching row of mcolGoodsChose.
            sysFun.UpdateDisplayedExpirationToColGoodsChose((sender as System.Windows.Controls.DatePicker), mcolGoodsChose);
        }

        private void txtBatchNo_KeyDown(object sender, KeyEventArgs e) {
            // Acts only on Return and only when the GS1 setting is on. Empty text is ignored, and
            // a parse result of null leaves the row unchanged. Otherwise the batch number and
            // expiration are written to the row keyed by the box's Tag.
            if (e.Key == Key.Return && gVar.SysPara.enabledGs1DatabarExpandedComposite) {
                var strGs1 = (sender as System.Windows.Controls.TextBox).Text.Trim();
                if (strGs1.Length <= 0) {
                    return;
                }
                var objGS1 = sysFun.ParseGS1(strGs1);
                if (objGS1 != null) {
                    sysFun.UpdateBatchNoAndExpiration(mcolGoodsChose, objGS1, (sender as TextBox).Tag.ToString());
                }
            }
        }

        private void chkShowInventory_Checked(object sender, RoutedEventArgs e) {
            try {
                // Shows the columns, saves the setting, then starts reading inventory. Unchecking
                // saves and hides, but does not read.
                SetVisibleInventory();
                SetVisibleBatchNo();
                SaveINIShowInventory(1);
                BeginThreadDelegateReadInventory();
            } catch (Exception exp) {
                MessageBox.Show(exp.Message);
            }
        }

        #region private function
        private void cboIsTaxInclusive_SelectionChanged(System.Object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            // Ignored during first load, so setting the initial value does not recompute prices.
            if (mblnIsFirstTimeLoading) {
                return;
            }

            if (cboIsTaxInclusive.SelectedValue != null) {
                mintIsTaxInclusive = int.Parse(cboIsTaxInclusive.SelectedValue.ToString());
                SetVisibleSubtotal();
                // The new tax-inclusive mode is stored first, because the real prices are rebuilt
                // from the displayed prices under that mode before totals are refreshed.
                DispalyedPriceClass.UpdateAllRealDataFromDisplayedData(mcolGoodsChose, mintIsTaxInclusive);
                UpdateTotal();
            }
        }

        private async void cboSales_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // With one item or fewer the list is treated as not yet loaded, so the global refresh
            // flag is forced on. The list then reloads before it opens.
            if ((sender as ComboBox).Items.Count <= 1) {
                gVar.NeedRefreshSalespersonInvoice = true;
            }
            if (gVar.NeedRefreshSalespersonInvoice) {
                await LoadSalesperson();
            }
        }
        #endregion

        #region Special handling on Screen

        /// <param name="intValue">1 - On, 0 - Off.</param>
        private void SaveINIShowInventory(int intValue) {
            // Saves only when mintOpType is 1 or 5, which ShowAmountReceived marks as new and
            // edit. In other modes, toggling the checkbox changes the screen but not the stored
            // setting.
            if (mintOpType == 1 || mintOpType == 5) {
                sysFun.WriteIniByMsgIDAndUser(INDEX_UNIT_PRICE, "SHOW_INVENTORY", intValue.ToString());
            }
        }
        #endregion

        private void UserControl_Unloaded(object sender, RoutedEventArgs e) {
        }

        private void chkShowInventory_Unchecked(object sender, RoutedEventArgs e) {
            try {
                SaveINIShowInventory(0);
                SetVisibleInventory();
                SetVisibleBatchNo();
            } catch (Exception exp) {
                MessageBox.Show(exp.Message);
            }
        }

        private void txtOff_TextChanged(object sender, TextChangedEventArgs e) {
            try {
                // Runs only while the discount flag is set. The rows are updated through the ref
                // collection, and the checkbox decides whether the discount is synced across rows,
                // before totals are refreshed.
                if (mblnFocusDiscRate == false) {
                    return;
                }
                DispalyedPriceClass.txtOff_TextChanged(sender, ref mcolGoodsChose, chkSynDiscountRate.IsChecked == true, mintIsTaxInclusive);
                UpdateTotal();
            } catch (Exception exp) {
                MessageBox.Show(exp.Message);
            }
        }

        private void txtDiscountRate_TextChanged(object sender, TextChangedEventArgs e) {
            try {
                // Same guard and order as txtOff_TextChanged, but the rows are driven from the
                // discount rate text.
                if (mblnFocusDiscRate == false) {
                    return;
                }
                DispalyedPriceClass.txtDiscountRate_TextChanged(sender, ref mcolGoodsChose, chkSynDiscountRate.IsChecked == true, mintIsTaxInclusive);
                UpdateTotal();
            } catch (Exception exp) {
                MessageBox.Show(exp.Message);
            }
        }

        private void txtTaxRate_KeyDown(object sender, KeyEventArgs e) {
            // The helper's result becomes e.Handled, so a true result blocks the key. TaxRateDP
            // sets how many decimals are allowed.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.TaxRateDP);
        }

        private void txtTaxRate_TextChanged(object sender, TextChangedEventArgs e) {
            try {
                if (mblnFocusTaxRate == false) {
                    return;
                }

                var strTaxRate = txtTaxRate.Text.Trim();
                // An empty tax rate is applied as 0 to every row.
                if (strTaxRate.Length <= 0) {
                    strTaxRate = "0";
                }

                SalesClass.UpdateAllTaxRate(strTaxRate, ref mcolGoodsChose);
                UpdateTotal(true);
            } catch (Exception exp) {
                MessageBox.Show(exp.Message);
            }
        }

        #region Voucher No
        /// <summary>
        /// Builds the invoice number from the sale bill number using the first row of the
        /// start-letter table. Return bills keep the sale bill number unchanged. For a sale, with a
        /// bill prefix "S" and an invoice prefix "I", "S0012" becomes "I0012"; Replace changes
        /// every occurrence of the prefix in the number, not only the leading one. With an empty
        /// bill prefix the invoice prefix is prepended, so "0012" becomes "I0012". It returns null
        /// if an exception is caught.
        /// </summary>
        private string GetInvoiceNo(string strSBNo) {
            string strInvoiceNo = null;
            try {
                var strSaleBillStartLetter = gVar.dtblVoucherNoStartLetter.Rows[0]["sale_bill"].ToString() ?? "";
                var strSaleBillStartReturnLetter = gVar.dtblVoucherNoStartLetter.Rows[0]["sale_bill_return"].ToString() ?? "";
                var strInvoiceStartLetter = gVar.dtblVoucherNoStartLetter.Rows[0]["invoice"].ToString() ?? "";
                if (mblnIsReturn) {
                    strInvoiceNo = strSBNo;
                } else {
                    // Sale bill number include start letter, need to remove start letter, then add invoice start letter
                    if (strSaleBillStartLetter.Length > 0) {
                        strInvoiceNo = strSBNo.Replace(strSaleBillStartLetter, strInvoiceStartLetter);
                    } else {
                        strInvoiceNo = strInvoiceStartLetter + strSBNo;
                    }
                }
            } catch (Exception exp) {
                MessageBox.Show(exp.Message);
            }
            return strInvoiceNo;
        }
        #endregion

        #region Total shipping qty
        /// <summary>
        /// Linear search that parses each stored SOID and compares it with intSOID. A stored value
        /// that does not parse shows a message and returns false.
        /// </summary>
        private Boolean FoundSOID(System.Collections.ObjectModel.ObservableCollection<TotalShipQtyClass> colSOID, int intSOID) {
            int intIndex;
            Boolean blnFound = false;
            try {
                for (intIndex = 0; intIndex < colSOID.Count; intIndex++) {
                    if (intSOID == int.Parse(colSOID[intIndex].SOID)) {
                        blnFound = true;
                        break;
                    }
                }
            } catch (Exception exp) {
                MessageBox.Show(exp.Message);
            }

            return blnFound;
        }

        /// <summary>
        /// Builds a comma-separated list of distinct positive sales order IDs. It takes them first
        /// from the chosen rows, then from the removed rows, counting only rows that hold goods,
        /// and keeps first-seen order. For example, chosen SOIDs 12, 12 and 7 plus a removed 5 give
        /// "12,7,5". Rows with an SOID of 0 or less are skipped. No rows, or an exception in the
        /// collecting loops, give "".
        /// </summary>
        private string GetAllSOID() {
            int intIndex;
            var strAllSOID = "";
            var colSOID = new System.Collections.ObjectModel.ObservableCollection<TotalShipQtyClass>();

            try {
                colSOID.Clear();
                for (intIndex = 0; intIndex <= mcolGoodsChose.Count -1; intIndex++) {
                    if (mcolGoodsChose[intIndex].GoodsID != null) {
                        if (mcolGoodsChose[intIndex].SOID != null) {
                            if (int.Parse(mcolGoodsChose[intIndex].SOID) > 0) {
                                var intTotalShipSOID = int.Parse(mcolGoodsChose[intIndex].SOID);
                                if (FoundSOID(colSOID, intTotalShipSOID) == false) {
                                    var objTotalShipQty = new TotalShipQtyClass();
                                    objTotalShipQty.SOID = intTotalShipSOID.ToString();
                                    colSOID.Add(objTotalShipQty);
                                }
                            }
                        }
                    }
                }

                for (intIndex = 0; intIndex <= mcolGoodsRemove.Count -1; intIndex++) {
                    if (mcolGoodsRemove[intIndex].GoodsID != null) {
                        if (mcolGoodsRemove[intIndex].SOID != null) {
                            if (int.Parse(mcolGoodsRemove[intIndex].SOID) > 0) {
                                var intTotalShipSOID = int.Parse(mcolGoodsRemove[intIndex].SOID);
                                if (FoundSOID(colSOID, intTotalShipSOID) == false) {
                                    var objTotalShipQty = new TotalShipQtyClass();
                                    objTotalShipQty.SOID = intTotalShipSOID.ToString();
                                    colSOID.Add(objTotalShipQty);
                                }
                            }
                        }
                    }
                }

                strAllSOID = "";
                for (intIndex = 0; intIndex <= colSOID.Count - 1; intIndex++) {
                    if (strAllSOID.Length > 0) {
                        strAllSOID = strAllSOID + ",";
                    }
                    strAllSOID = strAllSOID + colSOID[intIndex].SOID;
                }
            } catch (Exception exp) {
                MessageBox.Show(exp.Message);
            }

            return strAllSOID;
        }
        #endregion

        /// <summary>
        /// Moves this bill's receipts and their money_io rows to a new customer. Doc type 4 is used
        /// for a return bill and 3 otherwise. It returns 0 when no receipt has a different
        /// customer, a negative value if the receipt update fails, and -1 on exception; otherwise
        /// it returns the row count of the money_io update.
        /// </summary>
        public async System.Threading.Tasks.Task<int> UpdateCustomerIDForPayment(string strCustomerID, string strSbid, MySqlConnector.MySqlTransaction tran) {
            var intResult = 0;
            string strRpid;
            try {
                //1. find out any receipt for the sb
                // only update non payment to the same customer.
                var intDocType = mblnIsReturn ? 4 : 3;
                strRpid = await MySqlUtil.GetSingleValueAsync("select receipt_id from receipt  where owner_id=@owner_id and from_doc_type=@from_doc_type and from_doc_id=@from_doc_id and customer_id!=@customer_id limit 0,1", null, null,
                    new MySqlConnector.MySqlParameter("@owner_id", gVar.gstrOwnerID),
                    new MySqlConnector.MySqlParameter("@from_doc_type", intDocType),
                    new MySqlConnector.MySqlParameter("@from_doc_id", strSbid),
                    new MySqlConnector.MySqlParameter("@customer_id", strCustomerID));
                // The lookup only tests whether such a receipt exists. Its ID, the first match, is
                // reused below as the voucher_id for money_io.
                if (strRpid != null && strRpid.Length > 0) {
                    // Runs in the caller's transaction. It changes every receipt for this bill
                    // whose customer differs, not only the one found.
                    var intResult2 = await MySqlUtil.ExecuteNonQueryAsync("update receipt set customer_id=@customer_id where owner_id=@owner_id and from_doc_type=@from_doc_type and from_doc_id=@from_doc_id and customer_id!=@customer_id", tran, null,
                        new MySqlConnector.MySqlParameter("@customer_id", strCustomerID),
                        new MySqlConnector.MySqlParameter("@owner_id", gVar.gstrOwnerID),
                        new MySqlConnector.MySqlParameter("@from_doc_type", intDocType),
                        new MySqlConnector.MySqlParameter("@from_doc_id", strSbid));
                    intResult = intResult2;
                    if (intResult < 0) {
                        // A negative result stops the work before money_io is touched, so the
                        // caller can roll back the transaction.
                        return intResult;
                    }

                    intResult2 = await MySqlUtil.ExecuteNonQueryAsync("update money_io set customer_supplier_id=@customer_id where owner_id=@owner_id and voucher_type_id=@voucher_type_id and voucher_id=@voucher_id and customer_supplier_id!=@customer_id", tran, null,
                        new MySqlConnector.MySqlParameter("@customer_id", strCustomerID),
                        new MySqlConnector.MySqlParameter("@owner_id", gVar.gstrOwnerID),
                        new MySqlConnector.MySqlParameter("@voucher_type_id", 20),
                        new MySqlConnector.MySqlParameter("@voucher_id", strRpid));
                    intResult = intResult2;
                }
            } catch (Exception exp) {
                intResult = -1;
                MessageBox.Show(exp.Message);
            }
            return intResult;
        }
    }
}
