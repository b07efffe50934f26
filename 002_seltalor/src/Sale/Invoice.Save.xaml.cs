/*
 * Saves the invoice or return shown on the form. It first checks the form inputs, showing a
 * message and returning false when one is missing. It then writes the bill, route, money I/O,
 * payment, detail rows, sales-order shipped quantities, customer balance and costing through one
 * shared transaction. Each step signals failure with a negative result or false and jumps to the
 * Finish label, which rolls back; only a full pass commits. After a commit, the finally block sets
 * gVar refresh flags, stores per-user defaults and moves the form on according to mintOpType and
 * the clicked button. Two small grid event handlers follow.
 */
using System;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.Util;
using MySqlConnector;

namespace seltalor.Sale {
	public partial class Invoice : UserControl {
		/// <summary>
		/// Returns true only when the transaction was committed and no exception escaped.
		/// mintOpType 1 and 5 take the add path and 2 the edit path. The two button flags choose
		/// what the form does after a successful add.
		/// </summary>
		private async Task<bool> Save(object sender, bool blnShowMsgOfSuccess = true, bool blnSetCursorToBeNull = true, bool blnIsClickedSaveAndNewButton = false, bool blnIsClickedSaveButton = false) {
			// The -1 and "-1" defaults are what SaveBill and the payment calls receive when the
			// related combo has no selection. A deposit deduction of "0" is sent when no sales
			// order deposit applies.
			int intDeliveryWayID = -1;
			string strPayeeID = "-1";
			string strRouteID = "-1";
			string strPaymentModeID = "-1";
			string strVoucherNo = "";
			string strInvoiceNo = "";
			string strDepositDeduction = "0";
			decimal decAdjustment = 0;
			decimal decDepositDeduction = 0;
			bool blnFinalSuccess = false;
			int intDeliveryStatus = -1;

			try {
				// Get & check input data.
				if (!dateVoucher.SelectedDate.HasValue) {
					MessageBox.Show(gFun.ReadTextFromLanguage("30026"));
					return false;
				}
				DateTime dtVoucher = dateVoucher.SelectedDate.Value;
				string strVoucherDate;
				// Adding formats the date without the hour, minute and second combos and checks
				// the voucher quantity limit for the date. Editing keeps the time chosen in those
				// combos.
				if (mintOpType == 1 || mintOpType == 5) { // Add
					strVoucherDate = gFun.FormatDateTime(dtVoucher, false, false);
					if (await sysFun.IsOverRestrictedQtyOfVoucher("sb", dateVoucher.SelectedDate.Value, true)) return false;
				}
				else { // Edit
					strVoucherDate = sysFun.AddSpecifyTimeToDate(dtVoucher, cboHour, cboMinute, cboSecond);
				}
				if (cboCustomer.SelectedValue == null) {
					MessageBox.Show(gFun.ReadTextFromLanguage("30034"));
					return false;
				}
				string strCustomerID = cboCustomer.SelectedValue.ToString();
				// Currency and Ex. Rate
				int intCurrencyID;
				string strExRate;
				if (gVar.SysPara.EnableMCurrencySales) {
					intCurrencyID = moCSCurreny.CurrencyID;
					// A reserved customer always uses rate 1. Otherwise a zero rate is rejected
					// before any rate is formatted into the SQL number text.
					if (moCS.is_reserved == 1) {
						strExRate = "1";
					}
					else {
						if (moCSCurreny.ExRate == 0) {
							MessageBox.Show(gFun.ReadTextFromLanguage("11382"));
							return false;
						}
						strExRate = gFun.StandardSQLNumber(moCSCurreny.ExRate.ToString());
					}
				}
				else {
					intCurrencyID = gVar.PrimaryCurrency.CurrencyID;
					strExRate = "1";
				}
				// Address
				var strAddressID = (-1).ToString();
				// The address counts only while its combo is visible. A selected item gives its
				// value; typed text is resolved through GetCustomerAddrID; otherwise "-1" stays.
				if (cboCustomerAddr.Visibility == System.Windows.Visibility.Visible) {
					if (cboCustomerAddr.SelectedValue != null) {
						strAddressID = cboCustomerAddr.SelectedValue.ToString().Trim();
					}
					else if (cboCustomerAddr.Text.Trim().Length > 0) {
						strAddressID = await sysFun.GetCustomerAddrID(cboCustomerAddr, strCustomerID);
					}
				}
				if (cboSales.SelectedValue == null) {
					MessageBox.Show(gFun.ReadTextFromLanguage("30223"));
					return false;
				}
				string strSalesID = cboSales.SelectedValue.ToString();
				// The salesperson is also recorded as payee for the money I/O and payment rows.
				strPayeeID = strSalesID;
				string strDeliveryDate;
				// With picking enabled a delivery date is required. Without it the delivery date
				// reuses the voucher date string, which includes the time in edit mode.
				if (gVar.SysPara.EnabledPicking) {
					if (!dateDelivery.SelectedDate.HasValue) {
						MessageBox.Show(gFun.ReadTextFromLanguage("10974"));
						return false;
					}
					strDeliveryDate = gFun.FormatDate(dateDelivery.SelectedDate.Value);
					if (cboRoute.SelectedValue != null) {
						strRouteID = cboRoute.SelectedValue.ToString();
					}
				}
				else {
					strDeliveryDate = strVoucherDate;
				}

				// Remove EmptyRows
				sysFun.RemoveEmptyRows(mcolGoodsChose);
				// After empty rows are removed, a single remaining row with a null GoodsID is
				// still treated as an empty grid.
				if (mcolGoodsChose.Count <= 0 || (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null)) {
					MessageBox.Show(gFun.ReadTextFromLanguage("30218"));
					return false;
				}
				// Payment
				if (spOtherPaymentInfo.Visibility == System.Windows.Visibility.Visible) {
					if (cboPaymentMode.SelectedValue == null) {
						MessageBox.Show(gFun.ReadTextFromLanguage("30024"));
						return false;
					}
					strPaymentModeID = cboPaymentMode.SelectedValue.ToString();
				}

				// Whether all warehouse are selected
				if (!sysFun.IsAllWarehouseSelected(mcolGoodsChose)) return false;
				// Delivery Way
				string strTempDeliveryID;
				if (cboDeliveryWay.SelectedValue != null) {
					// A typed delivery way that matches nothing leaves -1.
					intDeliveryWayID = int.Parse(cboDeliveryWay.SelectedValue.ToString());
				}
				else {
					strTempDeliveryID = await sysFun.GetDeliveryWayIDFromCbo(cboDeliveryWay, cboDeliveryWay.Text.Trim());
					if (strTempDeliveryID == null || strTempDeliveryID.Length <= 0) {
						intDeliveryWayID = -1;
					}
					else {
						intDeliveryWayID = int.Parse(strTempDeliveryID);
					}
				}
				// Delivery Status
				if (gVar.SysPara.EnabledDeliveryStatus && cboDeliveryStatus.SelectedValue != null) {
					intDeliveryStatus = int.Parse(cboDeliveryStatus.SelectedValue.ToString());
				}

				// Check amount
				UpdateTotal();
				var decTotalAmount = decimal.Parse(txtTotalAmount.Text);
				decAdjustment = 0;
				// The adjustment stays 0 unless the feature is on and the text is a valid decimal.
				if (gVar.SysPara.EnabledAdjustment && txtAdjustment.Text.Trim().Length > 0 && gFun.IsDecimal(txtAdjustment.Text.Trim())) {
					decAdjustment = decimal.Parse(txtAdjustment.Text.Trim());
				}
				var decTotalAmountAfterDisc = decimal.Parse(txtTotalAmountAfterDiscount.Text.Trim());
				if (sysFun.IsLessThanLimitPrice(mcolGoodsChose, decTotalAmountAfterDisc, true, mblnIsReturn)) return false;

				// calculate payment amount
				// (total amount - orderdeposit) >= paymentamount
				decimal decPayment;
				if (txtThisPayment.Text.Trim().Length <= 0) {
					decPayment = 0;
				}
				else {
					decPayment = decimal.Parse(txtThisPayment.Text.Trim());
				}
				// When the bill comes from a valid sales order that carries a deposit, an empty
				// deduction box blocks the save.
				if (IsValidSOID() && mdecOrderDeposit > 0) {
					if (txtDepositDeduction.Text.Trim().Length <= 0) {
						MessageBox.Show(gFun.ReadTextFromLanguage("11478"));
						return false;
					}
					decDepositDeduction = decimal.Parse(txtDepositDeduction.Text);
					strDepositDeduction = gFun.StandardSQLNumber(decDepositDeduction.ToString());
				}

				var strDesc = txtDesc.Text.Trim();
				// Wait cursor and disabled buttons cover the database work; the finally block
				// restores the buttons on every path, including the early returns above.
				Mouse.OverrideCursor = Cursors.Wait;
				btnSaveAndNew.IsEnabled = false;
				btnSave.IsEnabled = false;
				
				using (var conn = await MySqlUtil.GetOpenConnectionAsync())
				using (var tran = conn.BeginTransaction()) {
					try {
						// Check if set to auto generate
						int intVoucherTypeID;
						int intMsgIDWhenUpdateSBStatus; // Just for updating SB Status
						// The message ID passed to the status and payment updates differs between
						// returns (INDEX_OFF) and invoices (INDEX_UNIT_PRICE).
						if (mblnIsReturn) {
							intMsgIDWhenUpdateSBStatus = INDEX_OFF;
							intVoucherTypeID = gVar.VoucherType.Return; // 4
						}
						else {
							intMsgIDWhenUpdateSBStatus = INDEX_UNIT_PRICE;
							intVoucherTypeID = gVar.VoucherType.Invoice; // 3
						}
						if (mintOpType == 1 || mintOpType == 5) { // Add
							// The new document number is produced inside the transaction. An empty
							// number or invoice number jumps to Finish and rolls back without a
							// message here.
							strVoucherNo = await sysFun.GetNewDocNo(tran, gVar.gstrOwnerID, gVar.gUser.UserID, dateVoucher.SelectedDate.Value, intVoucherTypeID, mblnIsReturn);
							if (strVoucherNo == null || strVoucherNo.Length <= 0) goto Finish;
							strInvoiceNo = GetInvoiceNo(strVoucherNo);
							if (strInvoiceNo == null || strInvoiceNo.Length <= 0) goto Finish;
						}
						else { // Edit
							strVoucherNo = txtVoucherNo.Text;
							strInvoiceNo = txtInvoiceNo.Text;
						}

						// Save bill
						if (await SaveBill(tran, strCustomerID, strSalesID, strVoucherDate, strDesc, decTotalAmountAfterDisc, decPayment, strPaymentModeID, strVoucherNo, strInvoiceNo, intDeliveryWayID, strDeliveryDate, strRouteID, strAddressID, intCurrencyID, strExRate, strDepositDeduction, decAdjustment, intDeliveryStatus) < 0) goto Finish;
						// UPDATE ROUTE
						if (gVar.SysPara.EnabledPicking) {
							if (await UpdateRoute(tran, strCustomerID, strAddressID, strRouteID) < 0) goto Finish;
						}

						// To be used later
						string strSbid;
						if (mintOpType == 1 || mintOpType == 5) {
							// A new bill's ID is read back by voucher number, customer and owner,
							// taking the highest sbid if several match.
							strSbid = await MySqlUtil.GetSingleValueAsync("select sbid from sb where voucher_no=@voucher_no and customer_id=@customer_id and owner_id=@owner_id order by sbid desc limit 0,1", tran, null, new MySqlParameter("@voucher_no", strVoucherNo), new MySqlParameter("@customer_id", strCustomerID), new MySqlParameter("@owner_id", gVar.gstrOwnerID));
						}
						else {
							strSbid = mstrSbid;
						}
						// Save money I/O
						if (await SaveMoneyIO(tran, intVoucherTypeID, strCustomerID, strSbid, strVoucherDate, decTotalAmountAfterDisc, strPaymentModeID, strPayeeID, strVoucherDate, intCurrencyID, strExRate) < 0) goto Finish;
						// Save payment
						string strBillNoToSavePayment;
						// The payment row refers to the invoice number only for non-return bills
						// with gblnIsInstalledInternationalSW; otherwise it uses the voucher
						// number.
						if (gVar.gblnIsInstalledInternationalSW && !mblnIsReturn) {
							strBillNoToSavePayment = strInvoiceNo;
						}
						else {
							strBillNoToSavePayment = strVoucherNo;
						}
						// Adding, or saving for a reserved customer, writes the payment in full.
						// Other edits only move the existing payment to the chosen customer and
						// refresh the bill status.
						if (mintOpType == 1 || mintOpType == 5 || mblnIsReservedCustomer) {
							if (await sysFun.SaveSalesPayment(intMsgIDWhenUpdateSBStatus, mintOpType, tran, strSbid, strCustomerID, dateVoucher.SelectedDate.Value, strVoucherDate, strBillNoToSavePayment, decPayment, strPaymentModeID, strPayeeID, intVoucherTypeID, strSbid, mstrSoid, intCurrencyID, strExRate, mdecOrderDeposit, decDepositDeduction, mblnIsReturn) < 0) goto Finish;
						}
						else {
							// Update payment No. first
							if (await UpdateCustomerIDForPayment(strCustomerID, strSbid, tran) < 0) goto Finish;
							if (await sysFun.UpdateSBStatusID(intMsgIDWhenUpdateSBStatus, strSbid, tran) < 0) goto Finish;
						}

						// Save Sales Detail
						if (await SaveInvoiceDetail(tran, strCustomerID, strVoucherNo, strVoucherDate, intCurrencyID, strExRate) < 0) goto Finish;

						// Check and confirm to continue if exceed the inventory
						if (!await sysFun.CanContinueIfExceedInventory(tran, mcolGoodsChose)) {
							goto Finish;
						}

						// If it has Sales Order(我们可能会在界面上修改发货数量), Update SO
						var strSOIDs = "";
						// Sales-order IDs are collected for a multi-order bill when that option is
						// on, or for any valid linked order. Their shipped quantities are then
						// recalculated in the same transaction.
						if (gVar.SysPara.AllowCreateSBFromMultipleSO && mblnIsMultipleSO) {
							strSOIDs = GetAllSOID();
						}
						else if (IsValidSOID()) { // one e-commerce po could be from multiple sales order
							strSOIDs = GetAllSOID();
						}
						if (strSOIDs.Length > 0) {
							bool blnShippedQtyUpdated = await SalesClass.UpdateSalesShippedQtyMultipleSO(tran, strSOIDs);
							if (!blnShippedQtyUpdated) goto Finish;
						}

						// Update customer's account payable
						if (!mblnIsReturn) {
							if (await UpdatePP(tran, strCustomerID) <0) goto Finish;
						}

						// Update receive_payment_vs_invoice
						// Update Payment(Deposit) for the corresonding SO
						if (IsValidSOID() && mintOpType == 2) {
							// 根据数据库里已有的 DepositDeduction 和 界面里的 DepositDeduction 多退少补 Payment
							if (await MySqlUtil.ExecuteNonQueryAsync("update receive_payement_vs_invoice set payment=@payment where owner_id=@owner_id and from_doc_type_id=" + gVar.VoucherType.DepositDeduction + "" + " and sbid=@sbid", tran, null, new MySqlParameter("@payment", strDepositDeduction), new MySqlParameter("@owner_id", gVar.gstrOwnerID), new MySqlParameter("@sbid", mstrSbid))<0) goto Finish;
							if (await sysFun.UpdateSalesAmountReceived(intMsgIDWhenUpdateSBStatus, strSbid, tran) < 0) goto Finish;
						}

						// Update and Save Costing
						if (mblnIsReturn) {
							intVoucherTypeID = gVar.VoucherType.Return;
						}
						else {
							intVoucherTypeID = gVar.VoucherType.Invoice;
						}
						if (!await CostClass.UpdateFlagWhenSave(tran, intVoucherTypeID, strSbid, strVoucherDate, mstrOldDateTime, mintOpType, mcolGoodsChose, mcolGoodsRemove, mcolGoodsOriginal)) goto Finish;
						if (gVar.SysPara.EnabledSalesTax) {
							string strTaxRate;
							if (gVar.SysPara.EnabledSalesTaxedPrice) {
								// With taxed prices the first row's rate is stored; the grid is
								// known to be non-empty from the earlier check.
								strTaxRate = mcolGoodsChose[0].TaxRate;
							}
							else {
								strTaxRate = txtTaxRate.Text.Trim();
							}
							sysFun.WriteIniByMsgIDAndUser(MsgId.TaxRateSales, "TAX_RATE_SALES", strTaxRate);
						}
						if (gVar.SysPara.EnabledDeliveryStatus && mintOpType == 1) {
							// The chosen delivery status is remembered as the default only for a
							// plain add.
							sysFun.WriteIniByMsgIDAndUser(mintMsgID, "DELIVERY_STATUS", intDeliveryStatus.ToString());
						}
						blnFinalSuccess = true;
						// Every goto lands here with blnFinalSuccess still false, so any failed
						// step rolls back all prior writes together.
						Finish:
						if (blnFinalSuccess) {
							await tran.CommitAsync();
						}
						else {
							await tran.RollbackAsync();
						}
					}
					catch {
						// An exception rolls back, then is rethrown to the outer catch, which
						// reports it.
						await tran.RollbackAsync();
						throw;
					}
				} // using conn, tran
			}
			catch (Exception ex) {
				// Exceptions are shown and swallowed, so the caller only sees a false result.
				blnFinalSuccess = false;
				MessageBox.Show(ex.Message);
			}
			finally {
				btnSaveAndNew.IsEnabled = true;
				btnSave.IsEnabled = true;
				// Everything below runs only after a commit; the refresh flags let other screens
				// reload their data.
				if (blnFinalSuccess) {
					gVar.NeedRefreshInvoiceList = true;
					gVar.NeedRefreshStatement_CustomerStatement = true;
					gVar.NeedRefreshData_CustomerDue = true;
					gVar.NeedRefreshCustomer_CustomerDue = true;
					gVar.NeedRefreshCustomer_Customer = true;
					gVar.NeedRefreshGoods_Goods = true;
					gVar.NeedRefreshReceivePaymentQuery = true;
					gVar.NeedRefreshRunningAccount = true;
					gVar.NeedRefresh_InventoryReport = true;
					gVar.NeedRefresh_InventoryDetail = true;
					gVar.NeedRefresh_BatchNoList = true;
					gVar.NeedRefreshSOFollowUp = true;
					gVar.NeedRefreshGrossProfit = true;
					gVar.NeedRefreshNetProfit = true;
					// The first row's warehouse becomes the default warehouse for the next bill.
					sysFun.WriteIniByMsgIDAndUser(INDEX_UNIT_PRICE, "DEF_WAREHOUSE_ID", mcolGoodsChose[0].WarehouseID);
					if (cboCustomerAddr.SelectedValue != null && cboCustomer.SelectedValue != null) {
						// The address is remembered for this customer only when the address combo
						// holds more than two items.
						if (cboCustomerAddr.Items.Count > 2) {
							sysFun.WriteIniByIDAndUser("CUSTOMER_ADDR", cboCustomer.SelectedValue.ToString(), cboCustomerAddr.SelectedValue.ToString());
						}
					}
					blnFinalSuccess = true;
					if (mintOpType == 1) { // after saving, add new record
						// Save-and-new clears the form for another entry; plain Save reloads the
						// saved bill and switches the form to edit mode.
						if (blnIsClickedSaveAndNewButton) {
							ClearData(false);
							cboCustomer.Focus();
						}
						else if (blnIsClickedSaveButton) {
							mstrSbid = await GetLatestBillIDAfterAddNew();
							await ChangeFromAddToEdit();
						}
					}
					else if (mintOpType == 2) { // After Edit
						// When Saving Successfully, the old Delete Tracking info. Need to be deleted.  It is neccessary for adding goods
						mcolGoodsRemove.Clear();
						// If Click Save Button(Not Click Save and New Button) in Adding Mode, the Old RowIndex of DocDetail is null
						if (SalesClass.ExistNullRowIDOfDocDetail(mcolGoodsChose)) {
							// Reloading from the database fills in row IDs for detail rows that
							// were just inserted. The reloaded rows become the new original copy
							// that CostClass compares against on the next save.
							await sysFun.LoadDocDetailsFromDB(INDEX_UNIT_PRICE, mintOpType, mstrSbid, moCSCurreny, mcolGoodsChose, mcolGoodsRemove, mblnIsReturn);
							mcolGoodsOriginal = sysFun.CopymcolGoodsChose(mcolGoodsChose);
							mintSN = mcolGoodsChose.Count;
						}
						// Read Inventory
						if (chkShowInventory.IsChecked == true) { // it is very helpful for check negative inventory
							BeginThreadDelegateReadInventory();
						}
						// Setting both flags equal marks the form as unchanged after the save.
						mstrNewFlagSave = GetFlagForNeedSave();
						mstrOldFlagSave = mstrNewFlagSave;
						// The saved date and time become the old value passed to CostClass on the
						// next save.
						mstrOldDateTime = sysFun.AddSpecifyTimeToDate(dateVoucher.SelectedDate.Value, cboHour, cboMinute, cboSecond);
					}
					if (blnShowMsgOfSuccess) {
						MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
					}

					// Reload saved PO No. cbo
					if (IsValidSOID() || mblnIsMultipleSO) {
						gVar.NeedRefreshSOList = true;
					}
					
					// Change to Edit Mode after converting from fastqueue to sales bill
					if (mintOpType == 5) {
						if (blnIsClickedSaveButton) {
							mstrSbid = await GetLatestBillIDAfterAddNew();
							if (mstrSbid == null) { // If failed to get sbid from Fastqueue
								MessageBox.Show(gFun.ReadTextFromLanguage("30226"));
							}
							else {
								await ChangeFromAddToEdit();
							}
						}
					}
					else if (mblnIsMultipleSO) {
						SetGridOrderQtyVisible(false);
					}
				}

				// Set cursor
				if (blnSetCursorToBeNull) {
					// When the caller passes false, the wait cursor is left on for the caller to
					// reset.
					Mouse.OverrideCursor = null;
				}
			} // try...finally

			return blnFinalSuccess;
		}

		#region Event
		private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e) {
			// Copies the clicked cell of grd through the shared helper.
			sysFun.CopyGridCell(e, grd);
		}

		// ToolTip Begin
		private void grd_MouseLeave(object sender, MouseEventArgs e) {
			// Closes the shared small tooltip once the pointer leaves the grid.
			gVar.SmallTooltip.IsOpen = false;
		}
		#endregion
	}
}
