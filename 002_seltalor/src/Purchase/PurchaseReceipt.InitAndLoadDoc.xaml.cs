/*
 * Sets up the purchase receipt screen and fills it with data. It prepares the controls, shows or
 * hides fields and grid columns from the user's rights and system settings, and loads suppliers.
 * It can fill the form from an existing receipt (pi) or from a purchase order (po) in MySQL. These
 * methods share the form's fields: the grid collection mcolGoodsChose, the supplier currency
 * moCSCurreny, the freight currency moCurrencyFreight, mintIsTaxInclusive, mdecOrderDeposit and
 * mstrPOID. HandleCurrencyShippingCompany uses whatever moCurrencyFreight holds when it is called,
 * so it shows the last value loaded into it. Every method except InitVar and CanAddEdit catches
 * its own exceptions and shows them in a message box, so callers never see a failure.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySqlConnector;
using MaterialDesignThemes.Wpf;
using seltalor.Util;

namespace seltalor.Purchase
{
	/// <summary>
	/// Interaction logic for PurchaseReceipt.xaml
	/// </summary>
	public partial class PurchaseReceipt : UserControl
	{
		/// <summary>
		/// Sets the freight currency and pushes it to the screen. When shipping is enabled and the
		/// flag is set, it first reads the currency of the selected express company into
		/// moCurrencyFreight. When shipping is disabled, it overwrites moCurrencyFreight with the
		/// primary currency. Both paths then refresh currency visibility and symbols, and copy the
		/// shipping code and symbol onto each row already chosen.
		/// </summary>
		private void HandleCurrencyShippingCompany(bool blnLoadDefaultExpressCompanyCurrency)
        {
			try
            {
				if (gVar.SysPara.EnabledShippingInPurchasing==true)
                {
					if (blnLoadDefaultExpressCompanyCurrency == true)
					{
						CurrencyClass.GetCSCurrencyFromComboBox(2, cboExpressCompany, ref moCurrencyFreight);
					}

					txtCSCurrencyCode1Shipping.Text = moCurrencyFreight.CurrencyCode;
					txtCSCurrencyCode2Shipping.Text = moCurrencyFreight.CurrencyCode;
					// A zero rate shows as an empty box rather than "0".
					if (moCurrencyFreight.ExRate == 0)
					{
						txtExRateShipping.Text = null;
					}
					else
					{
						txtExRateShipping.Text = moCurrencyFreight.ExRate.ToString();
					}
				}
				else
                {
					// With shipping turned off, freight is always in the primary currency at rate
					// 1, so freight amounts need no conversion.
					moCurrencyFreight.CurrencyID = gVar.PrimaryCurrency.CurrencyID;
					moCurrencyFreight.CurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
					moCurrencyFreight.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
					moCurrencyFreight.CurrencyName = gVar.PrimaryCurrency.CurrencyName;
					moCurrencyFreight.FormatID = gVar.PrimaryCurrency.FormatID;
					moCurrencyFreight.ExRate = 1;
				}				
				SetVisibleCurrency(true);
				SetCurrencySymbol(true);

				// Only rows already in mcolGoodsChose are updated here; rows added later get their
				// shipping currency elsewhere.
				for (int i = 0; i < mcolGoodsChose.Count; i++)
				{					
					mcolGoodsChose[i].CurrencySymbolShipping = moCurrencyFreight.CurrencySymbol;
					mcolGoodsChose[i].CurrencyCodeShipping = moCurrencyFreight.CurrencyCode;
				}
			}
			catch (Exception ex)
            {
				MessageBox.Show(ex.Message);
			}
		}
		/// <summary>
		/// Marks the next load as the first one and clears any linked purchase order id.
		/// </summary>
		private void InitVar()
		{
			mblnIsFirstTimeLoading = true;
			mstrPOID = null;
		}
		/// <summary>
		/// Returns true when the user may add or edit receipts, or is an admin, and intOpType is
		/// not 3. For example, PiEdit = 1 with intOpType 2 gives true, and the same user with
		/// intOpType 3 gives false.
		/// </summary>
		private bool CanAddEdit(int intOpType)
        {
			if (gVar.gUser.PiAdd == 1 || gVar.gUser.PiEdit == 1 || gVar.gUser.IsAdmin == 1)
            {				
				if (intOpType != 3)
                {
					return true;
                }
            }
			return false;
        }
		/// <summary>
		/// Works out once whether the form is editable (CanAddEdit) and uses that flag to drive
		/// which inputs are enabled and which buttons, checkboxes and cost columns appear.
		/// </summary>
		private void Permission(int intOpType)
        {
			bool blnEnabled = false;
			try
            {
				blnEnabled = CanAddEdit(intOpType);

				// The add-supplier icon needs two things: the right to add suppliers (or admin),
				// and an editable form.
				if ((gVar.gUser.SupplierAdd == 1 || gVar.gUser.IsAdmin == 1) && blnEnabled == true)
                {
					imgAddSupplier.Visibility = Visibility.Visible;
                }
                else
                {
					imgAddSupplier.Visibility = Visibility.Hidden;
				}			

				cboSupplier.IsEnabled = blnEnabled;
				cboPurchaser.IsEnabled = blnEnabled;
				dateVoucher.IsEnabled = blnEnabled;
				txtDepositDeduction.IsEnabled = blnEnabled;
				txtThisPayment.IsEnabled = blnEnabled;
				cboPaymentMode.IsEnabled = blnEnabled;
				txtDesc.IsEnabled= blnEnabled;

				txtCustomField1.IsEnabled = blnEnabled;
				txtCustomField2.IsEnabled = blnEnabled;
				txtCustomField3.IsEnabled = blnEnabled;
				txtCustomField4.IsEnabled = blnEnabled;
				txtCustomField5.IsEnabled = blnEnabled;

				cboHour.IsEnabled = blnEnabled;
				cboMinute.IsEnabled = blnEnabled;
				cboSecond.IsEnabled = blnEnabled;

				// Both save buttons are hidden first, so only the editable branch can show them.
				// Save-and-new appears only when intOpType is 1.
				btnSaveAndNew.Visibility = Visibility.Hidden;
				btnSave.Visibility = Visibility.Collapsed;

				if (blnEnabled == true)
                {
					txtKeywords.Visibility = Visibility.Visible;

					if (gVar.SysPara.EnabledBarcode == true)
					{
						HintAssist.SetHint(txtKeywords, gFun.ReadTextFromLanguage("10088"));
					}
					else
					{
						HintAssist.SetHint(txtKeywords, gFun.ReadTextFromLanguage("10863"));
					}
					
					btnSelectGoods.Visibility = Visibility.Visible;
					
					btnSave.Visibility = Visibility.Visible;
					if (intOpType == 1)
                    {
						btnSaveAndNew.Visibility = Visibility.Visible;
					}

					chkSynWarehouse.Visibility = Visibility.Visible;
					// chkSynQTY stays hidden whether or not the form is editable.
					chkSynQTY.Visibility = Visibility.Hidden;

					if (gVar.SysPara.EnabledShippingInPurchasing == true)
					{
						imgPayShipping.Visibility = Visibility.Visible;
					}
					else
					{
						imgPayShipping.Visibility = Visibility.Hidden;
					}

					btnPayInFull.IsEnabled = true;
				}
                else
                {
					// This read-only branch also hides chkSynBatchNo and chkSynTackingNo, which
					// the editable branch leaves as InitCtrls and SetVisibleForShipping set them.
					txtKeywords.Visibility = Visibility.Hidden;
					btnSelectGoods.Visibility = Visibility.Hidden;
					chkSynWarehouse.Visibility = Visibility.Hidden;
					chkSynQTY.Visibility = Visibility.Hidden;
					chkSynBatchNo.Visibility = Visibility.Hidden;
					chkSynTackingNo.Visibility = Visibility.Hidden;
					imgPayShipping.Visibility = Visibility.Hidden;
					btnPayInFull.IsEnabled = false;
				}
				// Print, preview and export follow the print right alone, whether or not the form
				// is editable.
				if (gVar.gUser.PiPrint == 1 || gVar.gUser.IsAdmin == 1)
				{
					btnPreview.Visibility = Visibility.Visible;
					btnPrint.Visibility = Visibility.Visible;
					btnExport.Visibility = Visibility.Visible;
					btnPrinterSettings.Visibility = Visibility.Visible;
				}
                else
                {
					btnPreview.Visibility = Visibility.Hidden;
					btnPrint.Visibility = Visibility.Hidden;
					btnExport.Visibility = Visibility.Hidden;
					btnPrinterSettings.Visibility = Visibility.Hidden;
				}

				SetVisibleInventory();

				// btnNew needs the add right or admin; the edit right alone is not enough, unlike
				// CanAddEdit.
				if (gVar.gUser.PiAdd == 1 || gVar.gUser.IsAdmin == 1)
                {
					if (intOpType != 3)
					{
						btnNew.Visibility = Visibility.Visible;
					}
                    else
                    {
						btnNew.Visibility = Visibility.Hidden;
					}
				}
                else
                {
					btnNew.Visibility = Visibility.Hidden;
				}



				// Cost-related panels and columns are hidden first and shown again below only for
				// users who can view cost. Tax columns also need purchase tax enabled, and
				// chkSameTaxRate also needs an editable form.
				chkSameTaxRate.Visibility = Visibility.Hidden;
				spTax.Visibility = Visibility.Hidden;
				spExpressCompany.Visibility = Visibility.Hidden;

				grd.Columns[INDEX_UNIT_PRICE].Visibility = Visibility.Hidden;
				grd.Columns[INDEX_AMOUNT].Visibility = System.Windows.Visibility.Hidden;
				grd.Columns[INDEX_TAX_RATE].Visibility = System.Windows.Visibility.Hidden;
				grd.Columns[INDEX_TAX].Visibility = Visibility.Hidden;

				chkSameTaxRate.Visibility = Visibility.Hidden;

				if (gVar.gUser.CanViewCost() == true)
                {
					grd.Columns[INDEX_UNIT_PRICE].Visibility = System.Windows.Visibility.Visible;
					grd.Columns[INDEX_AMOUNT].Visibility = System.Windows.Visibility.Visible;

					if (gVar.SysPara.EnabledPurchaseTax == true)
					{
						spTax.Visibility = Visibility.Visible;

						grd.Columns[INDEX_TAX_RATE].Visibility = System.Windows.Visibility.Visible;
						grd.Columns[INDEX_TAX].Visibility = System.Windows.Visibility.Visible;

						if (blnEnabled == true)
						{
							chkSameTaxRate.Visibility = Visibility.Visible;
						}
					}
					if (gVar.SysPara.EnabledShippingInPurchasing == true)
					{
						spExpressCompany.Visibility = Visibility.Visible;
					}
				}
			}
			catch (Exception ex)
            {
				MessageBox.Show(ex.Message);
			}
		}
        /// <summary>
        /// Refreshes the global supplier cache, then copies it into cboSupplier and mcolSuppliers.
        /// The refresh flag for the current mode (return or normal) is cleared only when the load
        /// reports success, so a failed load is retried next time. The finally block restores the
        /// cursor even after an exception, but only if this call set it.
        /// </summary>
        private async Task LoadSuppliers(bool blnShowWaitCursors, bool blnReloadData = false)
        {
            try
            {
				if (blnShowWaitCursors == true)
				{
					Mouse.OverrideCursor = Cursors.Wait;
				}
				if (
					await sysFun.LoadCSToCollectionFromDB(false, blnReloadData)
					)
                {					
					sysFun.CopyCSFromGlobal(cboSupplier, ref mcolSuppliers, false, false, false, true);
					if (mblnIsReturn == true)
                    {
						gVar.NeedRefreshSupplier_PI_RETURN = false;
					}
                    else
                    {
						gVar.NeedRefreshSupplier_PI = false;
					}
				}
	
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			finally
			{
				if (blnShowWaitCursors == true)
				{
					Mouse.OverrideCursor = null;
				}
			}
		}
		/// <summary>
		/// Fills lookups (payment terms, payment modes, time combos, custom fields) and sets
		/// defaults for a blank receipt. It empties mcolGoodsChose and rebinds the grid to it.
		/// </summary>
		private async Task InitCtrls()
		{
			try
			{
				await sysFun.LoadPaymentTerms(cboPaymentTerms);
				sysFun.InitCustomFiled(105, txtCustomField1, txtCustomField2, txtCustomField3, txtCustomField4, txtCustomField5);	

				dateVoucher.SelectedDate = DateTime.Now;
				GridClass.SetListViewVisible(lsvSearchGoods);
				txtDesc.MaxLength = 1000;

				gFun.cboLoadTime(cboHour, cboMinute, cboSecond);

				txtThisPayment.MaxLength = sysFun.GetMaxLengthAmount();

				mcolGoodsChose.Clear();
				if (gVar.SysPara.EnabledBarcode == true)
				{
					txtKeywords.Visibility = Visibility.Visible;
				}
				else
				{
					txtKeywords.Visibility = Visibility.Collapsed;					
				}
				sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE, -1, 
					4, 5);

				chkSynBatchNo.Visibility = Visibility.Hidden;
				grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Hidden;
				grd.Columns[INDEX_BATCH_NO_INVENTORY].Visibility = Visibility.Hidden;
				grd.Columns[INDEX_PO_NO].Visibility = Visibility.Hidden;				

				dateVoucher.SelectedDate = DateTime.Now;

				await PaymentModeClass.cboLoadPaymentMode(cboPaymentMode, 105, "PAYMENT_MODE");
				// Payment mode combos are filled but left hidden here. The shipping one is filled
				// only when shipping in purchasing is enabled.
				cboPaymentMode.Visibility = Visibility.Hidden;
				if (gVar.SysPara.EnabledShippingInPurchasing == true)
				{
					await PaymentModeClass.cboLoadPaymentMode(cboPaymentModeShipping, 105, "PAYMENT_MODE");
				}
				cboPaymentModeShipping.Visibility = Visibility.Hidden;

				// Clearing ItemsSource before assigning the same collection again makes the grid
				// drop its old rows and regenerate them from mcolGoodsChose.
				grd.ItemsSource = null;
				grd.ItemsSource = mcolGoodsChose;

				txtPrimary.Text = gVar.PrimaryCurrency.CurrencyCode;
				txtPrimaryShipping.Text = gVar.PrimaryCurrency.CurrencyCode;

				CurrencyClass.SetVisibleCurrency(mintOpType, 2, imgModifyExRate, spExRateAndEdit, spCurrency, cboSupplier, moCSCurreny);

				if (gVar.gUser.CanViewCost() == false)
				{
					spCSCurrencyCode.Visibility = Visibility.Hidden;
				}
				sysFun.InitcboIsTaxInclusive(cboIsTaxInclusive, 2);
				// The tax-inclusive mode is read only when the combo is visible and has a
				// selection; otherwise mintIsTaxInclusive keeps its earlier value.
				if (cboIsTaxInclusive.Visibility == Visibility.Visible)
				{
					if (cboIsTaxInclusive.SelectedValue != null)
					{
						mintIsTaxInclusive = int.Parse(cboIsTaxInclusive.SelectedValue.ToString());
					}
				}
				// The voucher number caption uses a different language text for return documents.
				if (mblnIsReturn==true)
				{
					txtVoucherNoTitle.Text = gFun.ReadTextFromLanguage("11304");
				}
				else
				{
					txtVoucherNoTitle.Text = gFun.ReadTextFromLanguage("10082");
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Hides all freight columns, the tracking-number sync checkbox and the freight panel. They
		/// come back only when the user can view cost and shipping in purchasing is enabled.
		/// spAllAmount follows the cost right alone.
		/// </summary>
		private void SetVisibleForShipping(bool blnIsReturn)
        {
			try
            {
				chkSynTackingNo.Visibility = Visibility.Hidden;
				grd.Columns[INDEX_UNIT_PRICE_FREIGHT].Visibility = Visibility.Hidden;
				grd.Columns[INDEX_AMOUNT_FREIGHT].Visibility = Visibility.Hidden;
				grd.Columns[INDEX_TRACKING_NO].Visibility = Visibility.Hidden;
				grd.Columns[INDEX_PAID_FREIGHT].Visibility = Visibility.Hidden;

				spFreight.Visibility = Visibility.Hidden;

				if (gVar.gUser.CanViewCost() == true)
                {
					spAllAmount.Visibility = Visibility.Visible;
					if (gVar.SysPara.EnabledShippingInPurchasing == true)
					{
						chkSynTackingNo.Visibility = Visibility.Visible;
						grd.Columns[INDEX_UNIT_PRICE_FREIGHT].Visibility = Visibility.Visible;
						grd.Columns[INDEX_AMOUNT_FREIGHT].Visibility = Visibility.Visible;
						grd.Columns[INDEX_TRACKING_NO].Visibility = Visibility.Visible;
						grd.Columns[INDEX_PAID_FREIGHT].Visibility = Visibility.Visible;
						spFreight.Visibility = Visibility.Visible;
					}
                }
                else
                {
					spAllAmount.Visibility = Visibility.Hidden;
				}
			}
			catch (Exception ex)
            {
				MessageBox.Show(ex.Message);
			}
		}
		/// <summary>
		/// Loads the header of receipt strPIID and fills the form. Optional columns are added to
		/// the query only when their features are on: currency data when multi-currency purchasing
		/// is enabled, custom fields when receipt custom fields are enabled. Only the first row is
		/// read. The supplier, purchaser and tax combos are set after the connection closes. If no
		/// row matches, strCSID and strBuyerID stay null and those combos are cleared.
		/// </summary>
		private async Task LoadDocInfo(string strPIID)
		{
			string strCSID = null;
			string strBuyerID = null;
			string strPONO = null;
			string sql;

			try
			{
				mdecOrderDeposit = 0;				
				
				// The exchange rate is aliased ex_rate_new and the update date date_new, the same
				// names the other two queries here use, so SetCurrencyOfDocByDr finds the same
				// columns from each query.
				sql = "select pi.voucher_no, pi.supplier_id,pi.buyer_id,pi.voucher_date,pi.description,pi.poid,pi.amount_paid,pi.currency_id,pi.deposit_deduction,pi.currency_id " +
					",date(pi.voucher_date) as voucher_date_short,pi.payment_terms_id,pi.ex_rate as ex_rate_new,pi.is_tax_inclusive,po.voucher_no as po_no " +
					" ,po.deposit ";

				if (gVar.SysPara.EnableMCurrencyPurchase == true)
				{
					sql += ",currency.*,DATE_FORMAT(updated_date_ex_rate, '%Y-%m-%d %H:%i:%s') as date_new ";
				}
				if (gVar.SysPara.EnabledRiCustomFileds == true)
				{
					sql += ",pi.custom_field1,pi.custom_field2,pi.custom_field3,pi.custom_field4,pi.custom_field5";
				}
				// The left join keeps receipts with no purchase order; their po columns come back
				// as DBNull.
				sql += " from pi  left join po on po.poid=pi.poid ";
				if (gVar.SysPara.EnableMCurrencyPurchase == true)
				{
					sql += " left join currency on currency.row_id=pi.currency_id ";
				}
				sql += " where pi.piid=@piid";

				using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
				{
					using (MySqlCommand cmd = new MySqlCommand(sql, conn))
					{
						cmd.CommandTimeout = 100;
						cmd.Parameters.AddWithValue("@piid", strPIID);
						using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
						{
							if (await dr.ReadAsync())
							{								
								// A DBNull here becomes an empty string, so int.Parse throws. The
								// catch then shows the message, and the fields after this line
								// stay unloaded.
								mintIsTaxInclusive = int.Parse(dr["is_tax_inclusive"].ToString());
								txtVoucherNo.Text = dr["voucher_no"].ToString();
								strCSID = dr["supplier_id"].ToString();
								strBuyerID = dr["buyer_id"].ToString();
								dateVoucher.SelectedDate = Convert.ToDateTime(dr["voucher_date_short"]);
								cboPaymentTerms.SelectedValue = dr["payment_terms_id"].ToString();
								// The full voucher_date fills the hour, minute and second combos
								// and mstrOldDateTime; the date picker uses voucher_date_short.
								DateTime dteVoucherDate = Convert.ToDateTime(dr["voucher_date"]);
								gFun.ShowTime(cboHour, cboMinute, cboSecond, dteVoucherDate);
								mstrOldDateTime = gFun.FormatDateTime(dteVoucherDate);
								mintOldCurrencyID = int.Parse(dr["currency_id"].ToString());
								txtDesc.Text = dr["description"].ToString();


								strPONO = dr["po_no"].ToString();
								// ToString never returns null here; an unlinked receipt gives an
								// empty string, so the PO number panel is hidden.
								if (strPONO != null && strPONO.Length > 0)
								{
									spPONo.Visibility = Visibility.Visible;									
								}
								else
								{
									spPONo.Visibility = Visibility.Hidden;
								}
								// mstrPOID is only overwritten when a PO is linked; otherwise it
								// keeps its previous value, which InitVar sets to null.
								if (dr["poid"] is DBNull == false)
								{
									mstrPOID = dr["poid"].ToString();
								}
								//Deposit
								if (dr["deposit"] is DBNull == false)
								{
									// The linked order's deposit is kept in mdecOrderDeposit; it
									// falls back to 0 when there is no order or no deposit.
									mdecOrderDeposit = decimal.Parse(dr["deposit"].ToString());
								}
                                else
                                {
									mdecOrderDeposit = 0;
								}

								if (gVar.SysPara.EnabledRiCustomFileds == true)
								{
									txtCustomField1.Text = dr["custom_field1"].ToString();
									txtCustomField2.Text = dr["custom_field2"].ToString();
									txtCustomField3.Text = dr["custom_field3"].ToString();
									txtCustomField4.Text = dr["custom_field4"].ToString();
									txtCustomField5.Text = dr["custom_field5"].ToString();
								}
								// Paid and deposit-deduction amounts are shown with thousands
								// separators at the system's amount decimal places; a DBNull in
								// either would throw like is_tax_inclusive.
								txtDepositDeduction.Text = gFun.Thousands(decimal.Parse(dr["deposit_deduction"].ToString()), gVar.SysPara.AmountDP);
								mdecTotalPaid = decimal.Parse(dr["amount_paid"].ToString());
								txtTotalPaid.Text = gFun.Thousands(mdecTotalPaid, gVar.SysPara.AmountDP);

								CurrencyClass.SetCurrencyOfDocByDr(105, dr, moCSCurreny);
							}
						}
					}
				}
				// The supplier is selected first, then CheckIfNeedReloadSupplier is called with
				// the same id.
				cboSupplier.SelectedValue = strCSID;
				this.CheckIfNeedReloadSupplier(strCSID);
				cboPurchaser.SelectedValue = strBuyerID;
				cboIsTaxInclusive.SelectedValue = mintIsTaxInclusive;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Loads the receipt's shipping currency into moCurrencyFreight. The query runs only when
		/// shipping and multi-currency purchasing are both enabled. It aliases currency_id_shipping
		/// and ex_rate_shipping to the names SetCurrencyOfDocByDr reads for the main currency. If
		/// no row matches, moCurrencyFreight is left unchanged.
		/// </summary>
		private async Task LoadCurrencyShippingFromDB(string strPIID)
		{
			string sql;

			try
			{
				if (gVar.SysPara.EnabledShippingInPurchasing == true && gVar.SysPara.EnableMCurrencyPurchase == true)
				{
					sql = "select pi.currency_id_shipping as currency_id,pi.ex_rate_shipping as ex_rate_new,currency.*,DATE_FORMAT(updated_date_ex_rate, '%Y-%m-%d %H:%i:%s') as date_new " +
						" from pi  left join currency on currency.row_id=pi.currency_id_shipping ";

					sql += " where pi.piid=@piid";

					using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
					{
						using (MySqlCommand cmd = new MySqlCommand(sql, conn))
						{
							cmd.CommandTimeout = 100;
							cmd.Parameters.AddWithValue("@piid", strPIID);
							using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
							{
								if (await dr.ReadAsync())
								{
									CurrencyClass.SetCurrencyOfDocByDr(105, dr, moCurrencyFreight);
								}
							}
						}
					}
				}
                else
                {
					// Without both features, freight uses the primary currency at rate 1, marked
					// primary and with no rate update date.
					moCurrencyFreight.CurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
					moCurrencyFreight.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
					moCurrencyFreight.CurrencyCodeAndSymbol = gVar.PrimaryCurrency.CurrencyCodeAndSymbol;
					moCurrencyFreight.CurrencyName = gVar.PrimaryCurrency.CurrencyName;
					moCurrencyFreight.IsPrimary = 1;
					moCurrencyFreight.FormatID = gVar.PrimaryCurrency.FormatID;
					moCurrencyFreight.ExRate = 1;
					moCurrencyFreight.ExRateUpdatedDate = null;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}
		/// <summary>
		/// Fills the form from purchase order strPOID, for a receipt created from that order. The
		/// query also filters by gVar.gstrOwnerID, so orders of another owner return no row and
		/// leave the form fields unchanged. The supplier, purchaser and tax combos are still
		/// assigned afterwards, with null ids in that case.
		/// </summary>
		private async Task LoadDocInfoFromPO(string strPOID)
		{
			string strCSID = null;
			string strBuyerID = null;		
			string sql;
			try
			{
				sql = "select po.voucher_no, po.supplier_id,po.buyer_id,po.description,po.currency_id,po.deposit,po.payment_terms_id,po.ex_rate as ex_rate_new,po.is_tax_inclusive ";
				if (gVar.SysPara.EnableMCurrencyPurchase)
				{
					sql += ",currency.*,DATE_FORMAT(updated_date_ex_rate, '%Y-%m-%d %H:%i:%s') as date_new ";
				}
				//PO option
				if (gVar.SysPara.EnabledPoCustomFileds == true)
				{
					sql += ",custom_field1,custom_field2,custom_field3,custom_field4,custom_field5";
				}
				sql += " from po ";
				if (gVar.SysPara.EnableMCurrencyPurchase == true)
				{
					sql += " left join currency on currency.row_id=po.currency_id ";
				}
				sql += " where po.poid=@poid and po.owner_id=@owner_id";

				using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
				{
					using (MySqlCommand cmd = new MySqlCommand(sql, conn))
					{
						cmd.CommandTimeout = 100;
						cmd.Parameters.AddWithValue("@poid", strPOID);
						cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
						using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
						{
							if (await dr.ReadAsync())
							{								
								mintIsTaxInclusive = int.Parse(dr["is_tax_inclusive"].ToString());
								txtPONo.Text = dr["voucher_no"].ToString();
								strCSID = dr["supplier_id"].ToString();
								txtDesc.Text = dr["description"].ToString();
								strBuyerID = dr["buyer_id"].ToString();
								// The order's deposit is stored in mdecOrderDeposit and also
								// becomes the default deposit deduction on the receipt. A DBNull
								// deposit throws here, unlike LoadDocInfo, which falls back to 0.
								mdecOrderDeposit = decimal.Parse(dr["deposit"].ToString());
								txtDepositDeduction.Text = gFun.Thousands(decimal.Parse(dr["deposit"].ToString()), gVar.SysPara.AmountDP);
								cboPaymentTerms.SelectedValue = dr["payment_terms_id"].ToString();
								// Custom fields are copied only when both order and receipt custom
								// fields are enabled. Each enabled order field is matched to a
								// receipt text box by its configured name, not its position. For
								// example, if order field 2 and receipt field 4 share a name,
								// value 2 lands in txtCustomField4; a field with no matching name
								// is skipped.
								if (gVar.SysPara.EnabledPoCustomFileds == true &&
								gVar.SysPara.EnabledRiCustomFileds == true)
								{
									for (int i = 1; i <= 5; i++)
									{
										bool blnCustomFieldIsEnabled = false;
										string strCustomFiledName = null;
										string strCustomFiledValue = null;
										switch (i)
										{
											case 1:
												blnCustomFieldIsEnabled = gVar.SysPara.EnabledPoCustomFiled1;
												strCustomFiledName = gVar.SysPara.PoCustomFiledName1;
												strCustomFiledValue = dr["custom_field1"].ToString();
												break;
											case 2:
												blnCustomFieldIsEnabled = gVar.SysPara.EnabledPoCustomFiled2;
												strCustomFiledName = gVar.SysPara.PoCustomFiledName2;
												strCustomFiledValue = dr["custom_field2"].ToString();
												break;
											case 3:
												blnCustomFieldIsEnabled = gVar.SysPara.EnabledPoCustomFiled3;
												strCustomFiledName = gVar.SysPara.PoCustomFiledName3;
												strCustomFiledValue = dr["custom_field3"].ToString();
												break;
											case 4:
												blnCustomFieldIsEnabled = gVar.SysPara.EnabledPoCustomFiled4;
												strCustomFiledName = gVar.SysPara.PoCustomFiledName4;
												strCustomFiledValue = dr["custom_field4"].ToString();
												break;
											case 5:
												blnCustomFieldIsEnabled = gVar.SysPara.EnabledPoCustomFiled5;
												strCustomFiledName = gVar.SysPara.PoCustomFiledName5;
												strCustomFiledValue = dr["custom_field5"].ToString();
												break;
										}
										if (blnCustomFieldIsEnabled == true)
										{
											TextBox txtCustomField = sysFun.FoundMatchTextBoxCustomFiled(strCustomFiledName, 105, txtCustomField1, txtCustomField2, txtCustomField3, txtCustomField4, txtCustomField5);
											if (txtCustomField != null)
											{
												txtCustomField.Text = strCustomFiledValue;
											}
										}
									}
								}
								// Sets moCSCurreny from the order's currency columns, the same way
								// LoadDocInfo does for a receipt.
								CurrencyClass.SetCurrencyOfDocByDr(105, dr, moCSCurreny);
							}
						}
					}
				}
				// As in LoadDocInfo, these combos are set after the reader and connection are
				// disposed.
				cboSupplier.SelectedValue = strCSID;
				this.CheckIfNeedReloadSupplier(strCSID);
				cboPurchaser.SelectedValue = strBuyerID;
				cboIsTaxInclusive.SelectedValue = mintIsTaxInclusive;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}
	}
}
