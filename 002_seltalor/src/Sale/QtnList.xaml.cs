/*
 * Lists sales quotations in a paged grid that the user can filter, and opens, edits, deletes or
 * converts them into sales orders. InitAsync runs once: InitCtrls fills the filter controls,
 * RefreshGrid loads data, and Permission sets button and column visibility. RefreshGrid calls
 * LoadDataFromDB, which builds one MySQL query from the filters and stores every matching row in
 * mDataTable. It then calls ShowSummary and SummaryByCurrency to total those rows. ShowCurPage
 * copies one page of mDataTable into a fresh table and adds per-row edit, delete and create-order
 * flags from the current user's rights. Paging buttons, the page-size box and row numbering all
 * read the shared page fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using seltalor.Model;
using seltalor.Util;
using MySqlConnector;

namespace seltalor.Sale
{
	/// <summary>
	///     QtnList.xaml 的交互逻辑
	/// </summary>
	public partial class QtnList : UserControl
	{
		/// <summary>
		/// Positions in grd.Columns that Permission shows or hides; reordering the grid's columns
		/// changes which column each index reaches.
		/// </summary>
		private const int INDEX_PAYMENT_TERMS = 5;

		private const int INDEX_DELIVERY_WAY = 6;

		private const int INDEX_CURRENCY = 10;

		private const int INDEX_EX_RATE = 11;

		private const int INDEX_SUBTOTAL = 12;

		private const int INDEX_TAX_RATE = 13;

		private const int INDEX_TAX = 14;

		private const int INDEX_TAX_INCLUSIVE_SUBTOTAL = 15;

		private const int INDEX_SHIPPING = 16;

		private const int INDEX_OTHER_FEES = 17;

		private const int INDEX_ADJUSTMENT = 18;

		private const int INDEX_CUSTOM_FIELD1 = 20;

		/// <summary>
		/// Every row matched by the last query, across all pages; ShowCurPage, both summaries and
		/// the export read it, and it stays null until the first load finishes.
		/// </summary>
		private DataTable mDataTable;

		/// <summary>
		/// Page shown, counted from 1; RefreshGrid resets it to 1 and ShowCurPage clamps it into
		/// 1..mintTotalPage.
		/// </summary>
		private int mintCurPage = 1;

		/// <summary>
		/// Page size copied from cboPageSize by ShowCurPage, kept so grd_LoadingRow can number rows
		/// across pages.
		/// </summary>
		private int mintPageSize = 10;

		/// <summary>
		/// Page count worked out by ShowCurPage; it is never below 1, even when no rows are loaded.
		/// </summary>
		private int mintTotalPage;

		/// <summary>
		/// sqid of the selected grid row, or null when nothing is selected; grd_MouseDoubleClick
		/// opens this quotation.
		/// </summary>
		private string mstrSQID;

		/// <summary>
		/// Customer list bound to cboCustomer, filled from the global customer cache by
		/// LoadCustomers.
		/// </summary>
		private ObservableCollection<CSClass> mcolCustomers = new ObservableCollection<CSClass>();

		/// <summary>
		/// Last key event seen by cboCustomer_KeyUp, kept so a search typed before the customers
		/// loaded can be replayed once the dropdown is clicked.
		/// </summary>
		private KeyEventArgs mLastKeyEventSearch;

		/// <summary>
		/// True until the first Loaded event finishes, so that event does not reload data that
		/// InitAsync has just loaded.
		/// </summary>
		private bool mblnIsFirstTimeLoading = true;

		/// <summary>
		/// Currency used for the quantity and amount summary; ShowSummary sets it and
		/// btnExport_Click passes it to the export.
		/// </summary>
		private CurrencyClass moCurrency = new CurrencyClass();

		/// <summary>
		/// One entry per currency when the result mixes currencies; cleared at the start of each
		/// load so entries do not pile up across searches.
		/// </summary>
		private List<SalesSummaryModel> mlstSummaryByCurrency = new List<SalesSummaryModel>();

		/// <summary>
		/// Set by ShowSummary when the loaded rows use more than one currency; it chooses between
		/// the single total and the per-currency list.
		/// </summary>
		private bool mblnHasMultiCurrencyInDS;

		public QtnList()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Called once by the host after the control is created. InitCtrls must run first, because
		/// ShowCurPage reads the page-size box it fills. Any exception is shown as a message, and
		/// the wait cursor is always cleared.
		/// </summary>
		public async Task InitAsync()
		{
			Mouse.OverrideCursor = Cursors.Wait;

			try
			{
				await InitCtrls();
				await RefreshGrid();
				Permission();
				txtKeywords.Focus(); //Force refresh
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message);
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		/// <summary>
		/// Loaded fires again each time the control is shown again. The first time is skipped
		/// because InitAsync loads the data; after that, the grid reloads only when another screen
		/// has set gVar.NeedRefreshQtnList.
		/// </summary>
		private async void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				if (mblnIsFirstTimeLoading == false && gVar.NeedRefreshQtnList)
				{
					await RefreshGrid();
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
		/// The context-menu refresh passes blnReloadData true, so the customer cache is read again
		/// from the database instead of reused.
		/// </summary>
		private async void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
		{
			await LoadCustomers(true, true);
		}

		/// <summary>
		/// Return with text that matches a listed customer triggers the search button. Return with
		/// no selection or no match filters the dropdown instead. Any other key filters the
		/// dropdown only when the box is empty, which resets the list. Customers are loaded lazily
		/// the first time a search needs them.
		/// </summary>
		private async void cboCustomer_KeyUp(object sender, KeyEventArgs e)
		{
			var blnToSearch = false;

			try
			{
				mLastKeyEventSearch = e;
				if (e.Key == Key.Return)
				{
					var blnTextMatchItemInList = sysFun.cboCSTextMatch(sender, mcolCustomers);
					if (((ComboBox) sender).SelectedValue == null || blnTextMatchItemInList == false)
					{
						blnToSearch = true;
					}
					else if (blnTextMatchItemInList)
					{
						btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
						return;
					}
				}
				else
				{
					if (((ComboBox) sender).Text.Trim().Length <= 0)
					{
						blnToSearch = true;
					}
					else
					{
						blnToSearch = false;
					}
				}

				if (blnToSearch)
				{
					if (mcolCustomers.Count == 0) //This is the first time for sales references.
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

		/// <summary>
		/// Fills the global customer cache from the database and then copies it into mcolCustomers
		/// and cboCustomer. The copy happens only when the loader reports success. Clearing
		/// NeedRefreshCustomer_QtnList afterwards keeps the next dropdown click from loading again.
		/// Errors are shown as a message, and the cursor is reset only if this call set it.
		/// </summary>
		private async Task LoadCustomers(bool blnShowWaitCursors, bool blnReloadData = false)
		{
			try
			{
				if (blnShowWaitCursors)
				{
                    Mouse.OverrideCursor = Cursors.Wait;
				}

				//blnReloadData refers to if user clicks refresh menu item.
				if (await sysFun.LoadCSToCollectionFromDB(blnIsCustomer: true, blnReloadData: blnReloadData) == true)
				{
					sysFun.CopyCSFromGlobal(cboCustomer, ref mcolCustomers,blnIsCustomer:true,blnShowReserved:false,blnOnlyForExclusivePrice:false,blnAddEmptyItem:false);
					gVar.NeedRefreshCustomer_QtnList = false;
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
		/// Before the dropdown opens, customers are (re)loaded when either list is empty or a
		/// global flag asks for it, so the list reflects changes made on other screens.
		/// </summary>
		private async void cboCustomer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if (gVar.gcolCustomers.Count == 0 || mcolCustomers.Count == 0 || gVar.NeedRefreshCustomer_QtnList ||
				    gVar.NeedReloadCustomerComboBox)
				{
					await LoadCustomers(true, gVar.NeedReloadCustomerComboBox);
				}

				// Rebinds the list when it has no source, or when it shows no items and the box is
				// empty, so the full list is offered again.
				if (cboCustomer.ItemsSource == null || cboCustomer.Items.Count == 0 && cboCustomer.Text.Trim().Length <= 0)
				//When user next backspace from matched item to unmatched item, 
				{
					cboCustomer.ItemsSource = mcolCustomers; //Force refresh
				}

				//Data of ItemsSource might change at run time
				//Refresh ItemSource when user click the dropdown arrow to make sure we have correct data.

				//if data is loaded after pressing some key, need to re-do the search.
				if (cboCustomer.SelectedValue == null && mLastKeyEventSearch != null && mLastKeyEventSearch.Key != Key.Return)
				{
					sysFun.SearchCustomerSupplierOnComboBox(sender, mLastKeyEventSearch, mcolCustomers);
					mLastKeyEventSearch = null;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Applies user rights and system settings to the toolbar and grid columns. Export shows
		/// only when the summary panel can also be seen, because it sits inside the summary check.
		/// </summary>
		private void Permission()
		{
			if (gVar.gUser.SqAdd == 1 || gVar.gUser.IsAdmin == 1)
			{
				btnAddNew.Visibility = Visibility.Visible;
			}
			else
			{
				btnAddNew.Visibility = Visibility.Collapsed;
			}

			spSummary.Visibility = Visibility.Collapsed;
			btnExport.Visibility = Visibility.Collapsed;

			if (gVar.gUser.SqViewSummary == 1 || gVar.gUser.IsAdmin == 1)
			{
				spSummary.Visibility = Visibility.Visible;
				if (gVar.gUser.SqListExport == 1 || gVar.gUser.IsAdmin == 1)
				{
					btnExport.Visibility = Visibility.Visible;
				}
			}

			// The exchange-rate column matters only when sales can use several currencies.
			if (gVar.SysPara.EnableMCurrencySales == false)
			{
				grd.Columns[INDEX_EX_RATE].Visibility = Visibility.Collapsed;
			}
			else if (gVar.SysPara.EnableMCurrencySales)
			{
				grd.Columns[INDEX_EX_RATE].Visibility = Visibility.Visible;
			}

			sysFun.SetCustomFiledVisibleOnGrid(1, grd, INDEX_CUSTOM_FIELD1);

			if (gVar.SysPara.EnabledDeliveryWay)
			{
				grd.Columns[INDEX_DELIVERY_WAY].Visibility = Visibility.Visible;
			}
			else
			{
				grd.Columns[INDEX_DELIVERY_WAY].Visibility = Visibility.Collapsed;
			}

			if (gVar.SysPara.EnabledSalesPaymentTerms)
			{
				grd.Columns[INDEX_PAYMENT_TERMS].Visibility = Visibility.Visible;
			}
			else
			{
				grd.Columns[INDEX_PAYMENT_TERMS].Visibility = Visibility.Collapsed;
			}

			// All three tax columns start hidden and are shown again below according to the tax
			// settings. With taxed prices enabled but not tax-inclusive, the subtotal column keeps
			// its existing visibility and the tax rate stays hidden.
			grd.Columns[INDEX_TAX].Visibility = Visibility.Collapsed;
			grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Collapsed;
			grd.Columns[INDEX_TAX_INCLUSIVE_SUBTOTAL].Visibility = Visibility.Collapsed;
			if (gVar.SysPara.EnabledSalesTax)
			{
				grd.Columns[INDEX_TAX].Visibility = Visibility.Visible;

				//If the sales tax function is enabled. In lang file, there is a text: "Amount (before tax)"
				if (gVar.SysPara.EnabledSalesTaxedPrice == false)
				{
					grd.Columns[INDEX_SUBTOTAL].Visibility = Visibility.Visible;
					grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Visible;
					grd.Columns[INDEX_TAX_INCLUSIVE_SUBTOTAL].Visibility = Visibility.Collapsed;
				}
				else
				{
					if (gVar.SysPara.IsSalesPriceTaxInclusive) //Description is: Amount (before tax)
					{
						grd.Columns[INDEX_SUBTOTAL].Visibility = Visibility.Collapsed; //Hide subtotal (Amount (before tax))
						grd.Columns[INDEX_TAX_INCLUSIVE_SUBTOTAL].Visibility = Visibility.Visible;
					}
				}
			}

			if (gVar.SysPara.EnabledShippingInSales)
			{
				grd.Columns[INDEX_SHIPPING].Visibility = Visibility.Visible;
			}
			else
			{
				grd.Columns[INDEX_SHIPPING].Visibility = Visibility.Collapsed;
			}

			if (gVar.SysPara.EnabledOtherFeesSales)
			{
				grd.Columns[INDEX_OTHER_FEES].Visibility = Visibility.Visible;
			}
			else
			{
				grd.Columns[INDEX_OTHER_FEES].Visibility = Visibility.Collapsed;
			}

			if (gVar.SysPara.EnabledAdjustment)
			{
				grd.Columns[INDEX_ADJUSTMENT].Visibility = Visibility.Visible;
			}
			else
			{
				grd.Columns[INDEX_ADJUSTMENT].Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Declared async void, so InitCtrls cannot await it; the salesperson box may still be
		/// filling while the rest of initialization and the first query run.
		/// </summary>
		private async void LoadSalesperson()
		{
			try
			{
				await sysFun.cboLoadSalespersons(-1, cboSales, -1, gVar.NeedRefreshSalespersonQtn);

				if (gVar.NeedRefreshSalespersonQtn)
				{
					gVar.NeedRefreshSalespersonQtn = false;
				}
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message);
			}
		}

		/// <summary>
		/// Sets the default filters before the first query. The voucher-from date is the first day
		/// of the current month moved back six months. For example, on day 17 of a month,
		/// AddDays(-16) reaches day 1 and then six months are subtracted. The saved page size is
		/// read per user with a default of 20.
		/// </summary>
		private async Task InitCtrls()
		{
			try
			{
				LoadSalesperson();
				dateVoucherFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-6);
				sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(2, "PAGE_SIZE", "20"), 500);
				cboStatus.ItemsSource = gVar.lstQtnStatus;

				// Only asks the database whether the customer box needs reloading when no other
				// screen has already set the flag, so a pending reload is not cleared.
				if (gVar.NeedReloadCustomerComboBox == false)
				{
					gVar.NeedReloadCustomerComboBox = await sysFun.NeedReloadCS(true);
				}
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message);
			}
		}

		/// <summary>
		/// Always goes back to page 1, because the new result may have fewer pages than the old
		/// page number. It clears the global refresh flag only after the grid has been drawn.
		/// </summary>
		public async Task RefreshGrid()
		{
			try
			{
				mintCurPage = 1;
				await LoadDataFromDB();
				ShowCurPage(mintCurPage);
				gVar.NeedRefreshQtnList = false;
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message);
			}
		}

		/// <summary>
		/// Fills the total quantity and total amount fields from every loaded row, not just the
		/// current page. When the rows use more than one currency it returns early, leaving
		/// SummaryByCurrency to show per-currency totals. It has to run before SummaryByCurrency,
		/// because it sets mblnHasMultiCurrencyInDS, which that method reads.
		/// </summary>
		private void ShowSummary()
		{
			try
			{
				if (CanViewSummary() == false)
				{
					return;
				}

				// LoadDataFromDB clears this flag before calling here, so the check passes on
				// every fresh load.
				if (mblnHasMultiCurrencyInDS)
				{
					return;
				}

				string strCurSymbol;
				string strCurCode;
				if (gVar.SysPara.EnableMCurrencySales)
				{
					CurrencyClass.GetUnifiedCurrencyFromDataSet(ref moCurrency, mDataTable);
					mblnHasMultiCurrencyInDS = moCurrency.HasMultiCurrenciesInQuery;
					var strCurSymCode = moCurrency.CurrencyCodeAndSymbol;
					strCurSymbol = moCurrency.CurrencySymbol;
					strCurCode = moCurrency.CurrencyCode;
				}
				else
				{
					moCurrency = gVar.PrimaryCurrency;
					var strCurSymCode = gVar.PrimaryCurrency.CurrencyCodeAndSymbol;
					strCurSymbol = gVar.PrimaryCurrency.CurrencySymbol;
					strCurCode = gVar.PrimaryCurrency.CurrencyCode;
					mblnHasMultiCurrencyInDS = false;
				}

				decimal decTotalQty = 0;
				decimal decTotalAmount = 0;
				for (var i = 0; i < mDataTable.Rows.Count; i++)
				{
					// These columns are parsed with decimal.Parse, so each row needs a total_qty,
					// ex_rate and total_amount_after_discount that parse as numbers; a failing row
					// ends the whole summary with a message.
					var decCurrentTotalQty = decimal.Parse(mDataTable.Rows[i]["total_qty"].ToString());
					decTotalQty += decCurrentTotalQty;

					var decCurrentExRate = decimal.Parse(mDataTable.Rows[i]["ex_rate"].ToString());

					var decCurrentTotalAmountAfterDiscount =
						decimal.Parse(mDataTable.Rows[i]["total_amount_after_discount"].ToString());
					// Converts each amount to the primary currency and rounds it to AmountDP. For
					// example, 100 at ex_rate 7.1 adds 710.00 when AmountDP is 2.
					if (mblnHasMultiCurrencyInDS) //ex_rate must 1 if has mulit currencies
					{
						decCurrentTotalAmountAfterDiscount =
							gFun.MyRound(decCurrentTotalAmountAfterDiscount * decCurrentExRate, gVar.SysPara.AmountDP);
					}

					decTotalAmount += decCurrentTotalAmountAfterDiscount;
				}

				txtTotalQty.Text = gFun.Thousands(decTotalQty, gVar.SysPara.QtyDP);
				txtCurrencyCodeSummary.Text = strCurCode;
				txtSymbolTotalAmount.Text = strCurSymbol;
				txtTotalAmount.Text = gFun.Thousands(decTotalAmount, gVar.SysPara.AmountDP);
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message);
			}
		}

		private bool CanViewSummary()
		{
			if (gVar.gUser.SqViewSummary == 1 || gVar.gUser.IsAdmin == 1)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Groups the loaded rows by currency_id and shows one total per currency, using the first
		/// row of each group for code and symbol. It runs only when ShowSummary found several
		/// currencies and the user may see summaries.
		/// </summary>
		private void SummaryByCurrency()
		{
			try
			{
				if (CanViewSummary() == false || mblnHasMultiCurrencyInDS == false)
				{
					return;
				}

				var summary = mDataTable.Rows
				                        .Cast<DataRow>()
				                        .GroupBy(r => r["currency_id"]);

				foreach (var cs in summary)
				{
					var currencyID = cs.Key.ToString();
					var currencyCode = cs.First()["currency_code_new"].ToString();
					var currencySymbol = cs.First()["currency_symbol_new"].ToString();
					// Sums the _new column that the query formatted with FORMAT and the MySQL
					// locale, converting each value back with Convert.ToDecimal.
					var totalAmount = cs.Sum(r => Convert.ToDecimal(r["total_amount_after_discount_new"]));
					mlstSummaryByCurrency.Add(new SalesSummaryModel
					                          {
						                          CurrencySymbol = currencySymbol,
						                          CurrencyCode = currencyCode,
						                          TotalAmount = gFun.Thousands(totalAmount, gVar.SysPara.AmountDP)
					                          });
				}

				itemsSummaryByCurrency.ItemsSource = mlstSummaryByCurrency;
				itemsSummaryByCurrency.Visibility = Visibility.Visible;
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message);
			}
		}

		/// <summary>
		/// Builds and runs the single query behind the grid, then runs both summaries. The select
		/// list adds display-ready columns formatted by MySQL with the configured decimals and
		/// locale. It also adds placeholder right columns that ShowCurPage overwrites per row. On
		/// an exception the message is shown and mDataTable keeps its previous rows.
		/// </summary>
		private async Task LoadDataFromDB()
		{
			string sql;
			var strCustomerIds = "";
			var strCondition = "";
			var lstParams = new List<MySqlParameter>();

			try
			{
				// Resets the per-currency summary first, so a failed or single-currency load does
				// not leave an old list on screen.
				mlstSummaryByCurrency.Clear();
				mblnHasMultiCurrencyInDS = false;
				itemsSummaryByCurrency.ItemsSource = null;
				itemsSummaryByCurrency.Visibility = Visibility.Collapsed;
                var strKeywords = txtKeywords.Text.Trim().ToLower();


                var strKeywords2 = txtKeywords.Text.Trim().ToLower();
				// Customers whose address matches the keywords are looked up separately and added
				// below as an extra OR on customer_id.
				if (strKeywords2.Length > 0)
				{
					strCustomerIds = await sysFun.GetCustomerIdsByAddr(strKeywords2);
				}

				sql = "select sq.*, DATE_FORMAT(voucher_date, '%Y-%m-%d')  as voucher_date_new"
				      + ", sq_status.Color as StatusColor"
				      + ", FORMAT(sq.total_qty," + gVar.SysPara.QtyDP + "," + gFun.GetMySQLLocale() + ") as total_qty_new"
				      + ",  FORMAT(sq.subtotal," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as subtotal_new"
				      + ",  FORMAT(sq.taxed_subtotal," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as taxed_subtotal_new"
				      + ",  FORMAT(sq.tax," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as tax_new"
				      + ",  FORMAT(sq.shipping," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as shipping_new"
				      + ",  FORMAT(sq.other_fees," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as other_fees_new"
				      + ",  FORMAT(sq.total_amount," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as total_amount_new"
				      + ",  FORMAT(sq.adjustment," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as adjustment_new"
				      + ",  FORMAT(sq.total_amount_after_discount," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as total_amount_after_discount_new"
				      + ", customer_supplier.cs_name as customer_name,customer_supplier.cs_code, sales.fullname as sales_name"
				      + ",prepare_person.fullname as prepared_by_name,modify_person.fullname as modified_by_name, delivery_way.note as delivery_way_note"
				      + ", (CASE sq.status_id "
				      + " when " + ((int) QtnStatus.Opening) + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10568"))
				      + " when " + ((int) QtnStatus.Closed) + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10569"))
				      + " else " + gFun.SngQuote(gFun.ReadTextFromLanguage("10570")) + " end) as status_name "
				      + ", CONCAT(FORMAT(sq.tax_rate," + gVar.SysPara.TaxRateDP + "," + gFun.GetMySQLLocale() + "),'%') as tax_rate_note"
				      + ", ( CASE sq.status_id "
				      + " when " + ((int) QtnStatus.Closed) +
				      " then 0 " //,this so already closed,can not ship any more.
				      + " else 1 end) as is_visible_of_ship_btn "
				      + " , 0 as has_right_create_so"
				      + " , 0 as has_right_create_sb"
				      + ", 0 as has_right_edit"
				      + ", 0 as has_right_delete"
				      + ", sq.currency_id,sq.ex_rate ";

				if (gVar.SysPara.EnabledAdjustment)
				{
					sql += ",1 ";
				}
				else
				{
					sql += ",0 ";
				}

				sql += " as is_enabled_adjustment ";

				if (gVar.SysPara.EnabledSalesPaymentTerms)
				{
					sql += ",payment_terms.note as payment_terms_note";
				}

				// Descriptions longer than 100 characters are cut to their first 100 and end with
				// '...'.
				sql += ",if (char_length(sq.description)>100" +
				       ",Concat(SUBSTRING(sq.description, 1, 100" +
				       "),'...'),sq.description) as desc_new ";

				if (gVar.SysPara.EnableMCurrencySales) //如果启用了多货币模式
				{
					sql += ", currency.currency_symbol as currency_symbol_new,currency.currency_code as currency_code_new  ";
					// ex_rate_new stays empty for the primary currency. Otherwise it reads like '1
					// <code> = <rate> <primary code>', with the rate formatted to ExchangeRateDP.
					sql += ",if(sq.currency_id=" + gVar.PrimaryCurrency.CurrencyID +
					       ",'',Concat('1 ',currency.currency_code,' = ', FORMAT(sq.ex_rate, "
					       + gVar.SysPara.ExchangeRateDP + ", " + gFun.GetMySQLLocale() + "),' '," +
					       gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + ")) as ex_rate_new ";

					// STRCMP is nonzero when code and symbol differ, giving 'code symbol'; when
					// they are equal only the code and a space are shown.
					sql +=
						",if(STRCMP(currency.currency_code,currency.currency_symbol), Concat(currency.currency_code, ' ',currency.currency_symbol),Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";
				}
				else
				{
					// In single-currency mode the currency columns are constants taken from the
					// primary currency, so later code reads the same column names in both modes.
					sql += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new ";
					sql += ",1 as ex_rate_new ";
					sql += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new ";
					sql += "," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol ";
				}

				sql += " from sq "
				       + " left join sq_status on sq_status.status_id=sq.status_id "
				       + " left join customer_supplier on customer_supplier.row_id=sq.customer_id "
				       + " left join delivery_way on delivery_way.row_id= sq.delivery_way_id "
				       + " left join employee as sales on sales.row_id=sq.sales_id "
				       + " left join user as prepare_person on prepare_person.user_id=sq.created_by "
				       + " left join user as modify_person on modify_person.user_id=sq.modified_by ";

				if (gVar.SysPara.EnableMCurrencySales)
				{
					sql += " left join currency on sq.currency_id=currency.row_id ";
				}

				if (gVar.SysPara.EnabledSalesPaymentTerms)
				{
					sql += " left join payment_terms on payment_terms.row_id=sq.payment_terms_id ";
				}

				// Every query is limited to the current owner; the other filters are appended with
				// AND.
				strCondition = "  where sq.owner_id = " + gVar.gstrOwnerID;

				if (strKeywords.Length > 0)
				{
					// The keywords are lowercased and matched with LIKE against voucher number,
					// customer name and code, the enabled custom fields and the description. All
					// of these are ORed inside one bracket, so the other filters still apply to
					// every match.
					strCondition += " and ( sq.voucher_no like " + gFun.SqlLike(strKeywords)
					                                             + " or customer_supplier.cs_name like " + gFun.SqlLike(strKeywords)
					                                             + " or customer_supplier.cs_code like " + gFun.SqlLike(strKeywords);

					if (gVar.SysPara.EnabledQtnCustomFileds)
					{
						if (gVar.SysPara.EnabledQtnCustomFiled1)
						{
							strCondition += " or custom_field1 like " + gFun.SqlLike(strKeywords);
						}

						if (gVar.SysPara.EnabledQtnCustomFiled2)
						{
							strCondition += " or custom_field2 like " + gFun.SqlLike(strKeywords);
						}

						if (gVar.SysPara.EnabledQtnCustomFiled3)
						{
							strCondition += " or custom_field3 like " + gFun.SqlLike(strKeywords);
						}

						if (gVar.SysPara.EnabledQtnCustomFiled4)
						{
							strCondition += " or custom_field4 like " + gFun.SqlLike(strKeywords);
						}

						if (gVar.SysPara.EnabledQtnCustomFiled5)
						{
							strCondition += " or custom_field5 like " + gFun.SqlLike(strKeywords);
						}
					}

					strCondition += " or sq.description like " + gFun.SqlLike(strKeywords);

					if (strCustomerIds.Length > 0)
					{
						strCondition += " or sq.customer_id in (" + strCustomerIds + ")";
					}

					strCondition += ")";
				}

				var strGoodsKeywords = txtGoodsKeywords.Text.Trim();
				if (strGoodsKeywords.Length > 0)
				{
					strCondition += sysFun.GetDocGoodsSearchCondition((int) gVar.VoucherType.Quotation, strGoodsKeywords);
				}

				// The customer filter applies only when an item is selected and the box still
				// shows text, so clearing the text drops the filter even if SelectedValue remains.
				if (cboCustomer.SelectedValue != null)
				{
					if (cboCustomer.Text.Trim().Length > 0)
					{
						var strCustomerID = cboCustomer.SelectedValue.ToString();
						strCondition += " and sq.customer_id=@customer_id";
						lstParams.Add(new MySqlParameter("@customer_id", strCustomerID));
					}
				}

				if (cboSales.SelectedValue != null)
				{
					var strSalesID = cboSales.SelectedValue.ToString();
					strCondition += " and sq.sales_id=@sales_id";
					lstParams.Add(new MySqlParameter("@sales_id", strSalesID));
				}

				if (cboStatus.SelectedValue != null)
				{
					var strStatusID = cboStatus.SelectedValue.ToString();
					strCondition += " and sq.status_id=@status_id";
					lstParams.Add(new MySqlParameter("@status_id", strStatusID));
				}

				// Dates are compared against the formatted date strings, and both ends of the
				// range are inclusive.
				if (dateVoucherFrom.SelectedDate != null)
				{
					strCondition += " and sq.voucher_date>=" + gFun.SngQuote(gFun.FormatDate((DateTime) dateVoucherFrom.SelectedDate));
				}

				if (dateVoucherTo.SelectedDate != null)
				{
					strCondition += " and sq.voucher_date<=" + gFun.SngQuote(gFun.FormatDate((DateTime) dateVoucherTo.SelectedDate));
				}

				if (strCondition.Length > 0)
				{
					sql += strCondition;
				}

				// Newest vouchers come first, and sqid breaks ties between vouchers with the same
				// date.
				sql += " order by sq.voucher_date desc,sq.sqid desc ";
				mDataTable = await MySqlUtil.GetDataTableAsync(sql, null, null, lstParams.ToArray());
				ShowSummary();
				SummaryByCurrency();
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message);
			}
		}

		/// <summary>
		/// Resets keywords, salesperson, status and both dates. The customer box and goods keywords
		/// keep their values, and the grid is not reloaded until the next search.
		/// </summary>
		private void ClearCtrls()
		{
			try
			{
				txtKeywords.Text = "";
				cboSales.SelectedValue = null;
				cboStatus.SelectedValue = null;
				dateVoucherFrom.SelectedDate = null;
				dateVoucherTo.SelectedDate = null;
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message);
			}
		}

		private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
		{
			// Numbers rows across pages. For example, index 4 on page 2 with size 10 shows 4 + 1 +
			// 10 = 15.
			e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
		}

		private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// Disabling the grid while the tab opens blocks repeated clicks; the finally block
				// enables it again even when opening fails.
				grd.IsEnabled = false;

				// Each action image's Tag holds the quotation's sqid.
				var strId = ((Image) sender).Tag.ToString();

				var parentWindow = (MainWindow) Window.GetWindow(this);
				parentWindow.OpenTab(sender, e, (int) MsgId.Quotation, (int) gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY, strId);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			finally
			{
				grd.IsEnabled = true;
			}
		}

		/// <summary>
		/// Grants edit rights to admins, and to users with quotation edit rights who may edit
		/// others' vouchers or who created this one. Only the last case reads created_by from the
		/// database. Any error shows a message and returns false. blnShowMsg false suppresses the
		/// not-owner message, so a double-click can fall back to view-only without a message.
		/// </summary>
		private async Task<bool> HasRightModifyVoucher(string strId, bool blnShowMsg = true)
		{
			var blnHasRight = false;
			try
			{
				if (gVar.gUser.IsAdmin == 1)
				{
					blnHasRight = true;
				}
				else
				{
					//has no right to edit quotation
					if (gVar.gUser.SqEdit != 1)
					{
						return false;
					}

					//has right to modify others' voucher
					if (gVar.gUser.EditOtherVoucher == 1)
					{
						blnHasRight = true;
						return blnHasRight;
					}

					//check if this voucher is created by the current user.
					var strSQL = "select created_by from sq where sqid=@sqid";
					var intCreatedUerID = int.Parse(await MySqlUtil.GetSingleValueAsync(strSQL, null, null, new MySqlParameter("@sqid", strId)));
					if (intCreatedUerID != gVar.gUser.UserID)
					{
						if (blnShowMsg)
						{
							MessageBox.Show(gFun.ReadTextFromLanguage("30032"));
						}

						blnHasRight = false;
					}
					else
					{
						blnHasRight = true;
					}
				} //end if admin
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message);
			}

			return blnHasRight;
		}


		private async void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				var strId = ((Image) sender).Tag.ToString();

				if (await HasRightModifyVoucher(strId) == false)
				{
					return;
                }

				grd.IsEnabled = false;

				var parentWindow = (MainWindow) Window.GetWindow(this);
				parentWindow.OpenTab(sender, e, (int) MsgId.Quotation, (int) gVar.ENUM_OP_TYPE.OP_TYPE_EDIT, strId);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			finally
			{
				grd.IsEnabled = true;
			}
		}

		/// <summary>
		/// Follows the same order as HasRightModifyVoucher, but checks delete rights. It always
		/// shows the not-owner message, and database errors reach the caller instead of being
		/// caught here.
		/// </summary>
		private async Task<bool> HasRightDeleteVoucher(string strId)
		{
			if (gVar.gUser.IsAdmin == 1)
			{
				return true;
			}
			if (gVar.gUser.SqDelete != 1)
			{
				return false;
			}
			if (gVar.gUser.EditOtherVoucher == 1)
			{
				return true;
			}
			var intCreatedUerID = int.Parse(await MySqlUtil.GetSingleValueAsync("select created_by from sq where sqid=@sqid", null, null, new MySqlParameter("@sqid", strId)));
			if (intCreatedUerID != gVar.gUser.UserID)
			{
				MessageBox.Show(gFun.ReadTextFromLanguage("30032"));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Reads the voucher number and status again from the database instead of the grid row.
		/// Closed quotations are refused, and the user must confirm before DeleteQtn runs. After a
		/// successful delete the grid reloads from page 1. If no row is found, the status stays -1
		/// and the number stays null, and the confirmation still appears.
		/// </summary>
		private async void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			string strVoucherNo = null;
			var intStatusID = -1;
			try
			{
				var strId = ((Image) sender).Tag.ToString();
				if (await HasRightDeleteVoucher(strId) == false)
				{
					return;
                }

				var sql = "select voucher_no,status_id from sq where sqid=@sqid";

				using (var conn = await MySqlUtil.GetOpenConnectionAsync())
				{
					using (var cmd = new MySqlCommand(sql, conn))
					{
						cmd.CommandTimeout = 100;
						cmd.Parameters.AddWithValue("@sqid", strId);
						using (var dr = await cmd.ExecuteReaderAsync())
						{
							if (await dr.ReadAsync())
							{
								strVoucherNo = dr["voucher_no"].ToString();
								intStatusID = int.Parse(dr["status_id"].ToString());
							}
						}
					}
				}

				if (intStatusID == (int) QtnStatus.Closed)
				{
					MessageBox.Show(gFun.ReadTextFromLanguage("10925"));
					return;
				}

				if (MessageBox.Show(gFun.ReadTextFromLanguage("30020") + "\n" + gFun.ReadTextFromLanguage("10405") + strVoucherNo,
				                    gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
				{
					Mouse.OverrideCursor = Cursors.Wait;
					if (await DeleteClass.DeleteQtn(strId) == true)
					{
						await RefreshGrid();
						MessageBox.Show(gFun.ReadTextFromLanguage("30018"));
					}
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
		/// The paging buttons change mintCurPage and then let ShowCurPage clamp it and draw the
		/// page.
		/// </summary>
		private void btnFirstPage_Click(object sender, RoutedEventArgs e)
		{
			mintCurPage = 1;
			ShowCurPage(mintCurPage);
		}

		/// <summary>
		/// mintTotalPage is at least 1 once ShowCurPage has run, so this never asks for page 0
		/// after the first load.
		/// </summary>
		private void btnLastPage_Click(object sender, RoutedEventArgs e)
		{
			mintCurPage = mintTotalPage;
			ShowCurPage(mintCurPage);
		}

		private void btnPrevPage_Click(object sender, RoutedEventArgs e)
		{
			if (mintCurPage > 1)
			{
				mintCurPage -= 1;
				ShowCurPage(mintCurPage);
			}
			else
			{
				if (mintCurPage < 1)
				{
					mintCurPage = 1;
				}
			}
		}

		/// <summary>
		/// At the last page the click only pins mintCurPage to mintTotalPage and does not redraw.
		/// </summary>
		private void btnNextPage_Click(object sender, RoutedEventArgs e)
		{
			if (mintCurPage >= mintTotalPage)
			{
				mintCurPage = mintTotalPage;
			}
			else
			{
				mintCurPage += 1;
				ShowCurPage(mintCurPage);
			}
		}

		private async void btnSearch_Click(object sender, RoutedEventArgs e)
		{
			Mouse.OverrideCursor = Cursors.Wait;
			try
			{
				await RefreshGrid();
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		/// <summary>
		/// Returns the quotation's status_id as text, or null when the query fails.
		/// </summary>
		private async Task<string> GetStatus(string strId)
		{
			string strStatusID = null;
			try
			{
				strStatusID = await MySqlUtil.GetSingleValueAsync("select status_id from  sq where sqid=@sqid", null, null, new MySqlParameter("@sqid", strId));
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message);
			}

			return strStatusID;
		}

		/// <summary>
		/// Opens a new sales order tab prefilled from this quotation; no right check happens here.
		/// </summary>
		private void imgCreateSO_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				var strId = ((Image) sender).Tag.ToString();
				var parentWindow = (MainWindow) Window.GetWindow(this);
				parentWindow.OpenTab(sender, e, (int) MsgId.SalesOrder, (int) gVar.ENUM_OP_TYPE.OP_TYPE_FROM_QUOTATION, strId);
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
				btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
			}
		}

		private void btnClear_Click(object sender, RoutedEventArgs e)
		{
			ClearCtrls();
		}

		private void btnAddNewOrder_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				var parentWindow = (MainWindow) Window.GetWindow(this);
				parentWindow.OpenTab(sender, e, (int) MsgId.Quotation, (int) gVar.ENUM_OP_TYPE.OP_TYPE_ADD);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Opens the selected quotation in edit mode when the user may edit it and in view-only
		/// mode otherwise; it does nothing when no row is selected.
		/// </summary>
		private async void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if (mstrSQID == null)
				{
					return;
				}

				grd.IsEnabled = false;

				var parentWindow = (MainWindow) Window.GetWindow(this);
				if (await HasRightModifyVoucher(mstrSQID, false) == true)
				{
					parentWindow.OpenTab(sender, e, (int) MsgId.Quotation, (int) gVar.ENUM_OP_TYPE.OP_TYPE_EDIT, mstrSQID);
				}
				else
				{
					parentWindow.OpenTab(sender, e, (int) MsgId.Quotation, (int) gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY, mstrSQID);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			finally
			{
				grd.IsEnabled = true;
			}
		}

		private void grd_MouseLeave(object sender, MouseEventArgs e)
		{
			gVar.SmallTooltip.IsOpen = false;
		}

		/// <summary>
		/// Return starts the search; cboCustomer_KeyUp handles Return as well when the key is
		/// released.
		/// </summary>
		private void cboCustomer_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
			}
		}

		/// <summary>
		/// Keeps mstrSQID in step with the selection for the double-click handler and closes the
		/// shared tooltip.
		/// </summary>
		private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				gVar.SmallTooltip.IsOpen = false;
				if (grd.SelectedItem != null)
				{
					var drv = (DataRowView) grd.SelectedItem;
					mstrSQID = drv.Row["sqid"].ToString();
				}
				else
				{
					mstrSQID = null;
				}
			}
			catch (Exception exp)
			{
				MessageBox.Show(exp.Message);
			}
		}

		private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
		{
			sysFun.CopyGridCell(e, grd);
		}

		private void cboDeliveryType_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
		}

		/// <summary>
		/// Opens the dropdown as soon as the user types, so the filtered customers show while
		/// typing.
		/// </summary>
		private void cboCustomer_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			var cboCurrent = (ComboBox) sender;
			if (cboCurrent.IsDropDownOpen == false)
			{
				cboCurrent.IsDropDownOpen = true;
			}
		}

		/// <summary>
		/// Exports all loaded rows, not just the page shown. It passes the date range as formatted
		/// strings, or null when unset, plus the totals already displayed and the per-currency
		/// list. The button is disabled during the export and enabled again in finally.
		/// </summary>
		private void btnExport_Click(object sender, RoutedEventArgs e)
		{
			string strFromDate = null;
			string strToDate = null;

			try
			{
				if (mDataTable == null || mDataTable.Rows.Count <= 0)
				{
					MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
					return;
				}

				if (dateVoucherFrom.SelectedDate != null)
				{
					strFromDate = gFun.FormatDate((DateTime) dateVoucherFrom.SelectedDate);
				}

				if (dateVoucherTo.SelectedDate != null)
				{
					strToDate = gFun.FormatDate((DateTime) dateVoucherTo.SelectedDate);
				}

				btnExport.IsEnabled = false;
				Mouse.OverrideCursor = Cursors.Wait;
				
				ExcelHelper.ExportQtnList(this,mDataTable,moCurrency, strFromDate,strToDate,txtTotalQty.Text,txtTotalAmount.Text,mlstSummaryByCurrency);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			finally
			{
				btnExport.IsEnabled = true;
				Mouse.OverrideCursor = null;
			}
		}

		/// <summary>
		/// Returns while mDataTable is null, so the box can be filled during initialization without
		/// drawing an empty grid. Otherwise it saves the new size for this user and goes back to
		/// page 1.
		/// </summary>
		private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (mDataTable == null)
			{
				return;
			}

			mintCurPage = 1;
			if (cboPageSize.SelectedValue != null)
			{
				sysFun.WriteIniByMsgIDAndUser(2, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
			}

			ShowCurPage(mintCurPage);
		}

		//显示某一页
		private void ShowCurPage(int intCurPage)
		{
			int intStartRow, intEndRow;
			int n;
			var blnCanEdit = 0;
			var blnCanDelete = 0;
			var blnCanShip = 0;

			try
			{
				int intPageSize;
				if (cboPageSize.SelectedValue == null)
				{
					intPageSize = 10;
				}
				else
				{
					intPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
				}

				mintPageSize = intPageSize;


				var intTotalRows = mDataTable.Rows.Count;
				txtTotalRecords.Text = Convert.ToString(intTotalRows);

				// Rounds the page count up. For example, 23 rows at size 10 give 2 full pages plus
				// 3 rows, so 3 pages. Zero rows are still treated as one page.
				mintTotalPage = intTotalRows / intPageSize;
				if (intTotalRows % intPageSize > 0)
				{
					mintTotalPage += 1;
				}

				if (mintTotalPage <= 0)
				{
					mintTotalPage = 1;
				}

				if (intCurPage < 1)
				{
					intCurPage = 1;
				}
				else if (intCurPage > mintTotalPage)
				{
					intCurPage = mintTotalPage;
				}

				txtCurPageNo.Text = intCurPage + " / " + mintTotalPage;

				// Hides the navigation buttons that cannot move anywhere: all four on a single
				// page, first and previous on page 1, and next and last on the final page.
				if (mintTotalPage <= 1)
				{
					btnFirstPage.Visibility = Visibility.Hidden;
					btnNextPage.Visibility = Visibility.Hidden;
					btnPrevPage.Visibility = Visibility.Hidden;
					btnLastPage.Visibility = Visibility.Hidden;
				}
				else if (intCurPage == 1) //到达首页
				{
					btnFirstPage.Visibility = Visibility.Hidden;
					btnPrevPage.Visibility = Visibility.Hidden;
					btnNextPage.Visibility = Visibility.Visible;
					btnLastPage.Visibility = Visibility.Visible;
				}
				else if (intCurPage > 1 && intCurPage < mintTotalPage)
				{
					btnFirstPage.Visibility = Visibility.Visible;
					btnPrevPage.Visibility = Visibility.Visible;
					btnNextPage.Visibility = Visibility.Visible;
					btnLastPage.Visibility = Visibility.Visible;
				}
				else
				{
					btnFirstPage.Visibility = Visibility.Visible;
					btnPrevPage.Visibility = Visibility.Visible;
					btnNextPage.Visibility = Visibility.Hidden;
					btnLastPage.Visibility = Visibility.Hidden;
				}


				var dtSource = new DataTable(); //ItemSource不能是DataTable，只能是DataView
				// Clone copies only the columns, so the page gets fresh rows that can be edited
				// without changing mDataTable.
				dtSource = mDataTable.Clone(); //复制结构

				// Page 3 of 23 rows at size 10 starts at row 20. The end row is capped at 22, so
				// only the last three rows are imported.
				intStartRow = intPageSize * (intCurPage - 1);
				if (intStartRow < 0)
				{
					intStartRow = 0;
				}

				intEndRow = intStartRow + intPageSize - 1;
				if (intEndRow > intTotalRows - 1)
				{
					intEndRow = intTotalRows - 1;
				}

				for (n = intStartRow; n <= intEndRow; n++)
				{
					dtSource.ImportRow(mDataTable.Rows[n]);
				}


				for (n = 0; n < dtSource.Rows.Count; n++)
				{
					blnCanEdit = 0;
					blnCanDelete = 0;
					blnCanShip = 0;

					// status_id and created_by are parsed with int.Parse, so each row needs
					// whole-number values in both columns.
					var intStatusID = int.Parse(dtSource.Rows[n]["status_id"].ToString());
					var intVoucherPreparePersonID = int.Parse(dtSource.Rows[n]["created_by"].ToString());


					// Admins may edit any quotation and delete any that is not closed. Other users
					// need edit or delete rights, and either must own the voucher or may edit
					// others' vouchers. Closed quotations are never deletable here.
					if (gVar.gUser.IsAdmin == 1)
					{
						blnCanEdit = 1;
						if (intStatusID != (int) QtnStatus.Closed)
						{
							blnCanDelete = 1;
						}
					}
					else
					{
						//If it's current user's voucher
                        if (intVoucherPreparePersonID == gVar.gUser.UserID)
						{
							if (gVar.gUser.SqEdit == 1)
							{
								blnCanEdit = 1;
							}

							if (gVar.gUser.SqDelete == 1 && intStatusID != (int) QtnStatus.Closed)
							{
								blnCanDelete = 1;
							}
						}
						else
						{
							//If it's not current user's voucher, but this user has the right to edit others' vouchers
							if (gVar.gUser.EditOtherVoucher == 1)
							{
								if (gVar.gUser.SqEdit == 1)
								{
									blnCanEdit = 1;
								}

								if (gVar.gUser.SqDelete == 1 && intStatusID != (int) QtnStatus.Closed)
								{
									blnCanDelete = 1;
								}
							}
						}
					}

					// Creating a sales order needs admin or sales-order add rights, and the
					// quotation must be open.
					if (gVar.gUser.IsAdmin == 1 || gVar.gUser.SoAdd == 1)
					{
						if (intStatusID == (int) QtnStatus.Opening)
						{
							blnCanShip = 1;
						}
					}

					dtSource.Rows[n]["has_right_create_so"] = blnCanShip;
					dtSource.Rows[n]["has_right_edit"] = blnCanEdit;
					dtSource.Rows[n]["has_right_delete"] = blnCanDelete;
					// The query returns the date as year-month-day; it is parsed again here and
					// shown in the local short date format.
					dtSource.Rows[n]["voucher_date_new"] = gFun.StrToDate(dtSource.Rows[n]["voucher_date_new"].ToString()).ToShortDateString();
				}

				grd.ItemsSource = dtSource.DefaultView;
				dtSource.Dispose();
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message);
			}
		}
	}
}
