/*
 * Lists purchase orders in a paged grid with filters, totals and per-row actions. LoadDataFromDB
 * builds one MySQL query from the filter controls and keeps the whole result in the static
 * mDataTable. ShowSummary and SummaryByCurrency then compute totals, and ShowCurPage copies one
 * page of rows into a new table, fills the per-row rights and display columns, and binds it to
 * grd. InitAsync must run first: InitCtrls sets the default filters and page size, RefreshGrid
 * loads page 1, and Permission then sets column and button visibility. The supplier combo box is
 * filled lazily from a global supplier collection and filtered as the user types, and row icons
 * open order tabs in MainWindow, start a goods receipt, or delete an order and flag other views
 * for refresh.
 */
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.Util;
using seltalor.Model;
using System.Threading.Tasks;

namespace seltalor.Purchase {
    public partial class POList : UserControl {
        /// <summary>
        /// Positions in grd.Columns, so they must match the column order declared for the grid;
        /// Permission hides or shows columns by these positions and passes the custom-field
        /// position to SetCustomFiledVisibleOnGrid.
        /// </summary>
        private static int INDEX_CUSTOM_FIELD1 = 18;
        private static int INDEX_EX_RATE = 13;
        private static int INDEX_SUBTOTAL = 14;
        private static int INDEX_TAX = 15;
        private static int INDEX_AMOUNT = 16;
        private static int INDEX_DEPOSITE = 17;

        /// <summary>
        /// These paging fields and mDataTable are static, so every POList instance shares them;
        /// RefreshGrid resets the current page to 1 and ShowCurPage recomputes the total page count
        /// and page size.
        /// </summary>
        private static int mintCurPage = 1;
        private static int mintTotalPage = 0;
        /// <summary>
        /// Kept in step with the page-size combo by ShowCurPage and read by grd_LoadingRow to
        /// number rows across pages.
        /// </summary>
        private static int mintPageSize = 10;
        /// <summary>
        /// Holds the full query result for every page; ShowCurPage copies slices of it, and the
        /// export and the summaries read it directly.
        /// </summary>
        private static DataTable mDataTable;
        /// <summary>
        /// The poid of the selected grid row, set in grd_SelectionChanged and null when nothing is
        /// selected; grd_MouseDoubleClick does nothing while it is null.
        /// </summary>
        private string mstrPOID;
        /// <summary>
        /// Local copy of the supplier list used as the combo box ItemsSource and as the source that
        /// typed text is filtered against; filled by LoadSuppliers.
        /// </summary>
        private ObservableCollection<CSClass> mcolSuppliers = new ObservableCollection<CSClass>();
        /// <summary>
        /// True until the first Loaded event finishes; later Loaded events refresh the grid instead
        /// of only focusing the keyword box.
        /// </summary>
        private bool mblnIsFirstTimeLoading = true;
        /// <summary>
        /// The last key-up on the supplier combo box, kept so a later mouse press can replay the
        /// same filter; cleared after it is replayed.
        /// </summary>
        private KeyEventArgs mLastKeyEventSearch = null;
        /// <summary>
        /// One entry per currency in the current result, rebuilt by SummaryByCurrency and handed to
        /// the Excel export.
        /// </summary>
        private List<PurchaseSummaryModel> mlstSummaryByCurrency = new List<PurchaseSummaryModel>();

        /// <summary>
        /// Set by ShowSummary from the loaded rows and read by SummaryByCurrency and the export, so
        /// ShowSummary has to run first after each load.
        /// </summary>
        private bool mblnHasMultiCurrencyInDS = false;

        /// <summary>
        /// The currency the totals are shown in; ShowSummary either derives it from the result rows
        /// or points it at the primary currency, and the export receives it.
        /// </summary>
        CurrencyClass moCurrency = new CurrencyClass();

        public POList() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Entry point after the control is created. InitCtrls and RefreshGrid report their own
        /// errors, so the catch here mostly sees failures from Permission; the finally clears the
        /// wait cursor in every case.
        /// </summary>
        public async Task InitAsync() {
            Mouse.OverrideCursor = Cursors.Wait;

            try {
                // 打开页面时,要重新刷新界面
                gVar.NeedRefreshPOQuery = false;

                // Must come before RefreshGrid: the query reads the default voucher-from date and
                // ShowCurPage reads the page size that InitCtrls sets.
                await InitCtrls();

                await RefreshGrid();

                // 权限设置,这个权限设置要放到RefreshGrid之后,因为RefreshGrid中会处理总和一样
                Permission();
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            } finally {
                Mouse.OverrideCursor = null;
            }

        }

        /// <summary>
        /// WPF raises Loaded each time the control re-enters the visual tree, e.g. when its tab is
        /// shown again. The first time it only focuses the keyword box because InitAsync loads the
        /// data; later it reloads only when another screen has set NeedRefreshPOQuery.
        /// </summary>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e) {
            try {
                if (mblnIsFirstTimeLoading) {
                    txtKeywords.Focus();
                } else {
                    //刷新数据
                    if (gVar.NeedRefreshPOQuery) {
                        await RefreshGrid();
                    }
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            } finally {
                // The flag is cleared in finally so a failed first load does not keep the control
                // in first-load mode.
                if (mblnIsFirstTimeLoading) {
                    mblnIsFirstTimeLoading = false;
                }
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Context-menu action that forces the supplier list to be read again from the database,
        /// with a wait cursor.
        /// </summary>
        private async void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e) {
            await LoadSuppliers(true, true );
        }


        /// <summary>
        /// Decides on each key-up whether to filter the supplier drop-down. On Return with a
        /// selected value whose text matches the list, it starts the search by raising the button's
        /// Click event and returns; on Return otherwise it filters. On other keys it filters only
        /// when the text is empty, which brings back the full list.
        /// </summary>
        private async void cboSupplier_KeyUp(object sender, KeyEventArgs e) {
            bool blnLoadData = false;
            try {
                // 保存最近一次按键信息, 给PreviewMouseLeftButtonDown使用.
                mLastKeyEventSearch = e;

                if (e.Key == Key.Return) {
                    // 如果回车时, 恰好的匹配的, 就认为是选择.
                    bool blnCSTextMatch = sysFun.cboCSTextMatch(sender, mcolSuppliers);
                    // 如果不符合查询条件, 则放下, 让系统进行过滤查询
                    if ((sender as ComboBox).SelectedValue == null || !sysFun.cboCSTextMatch(sender, mcolSuppliers)) {
                        blnLoadData = true;
                    } else {
                        if (blnCSTextMatch) {
                            // 如果文本和选择值都匹配,则认为是确认选择,开始查询数据,并返回.
                            btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                            return;
                        }
                    }
                } else {
                    // 如果输入和编辑时, 已经found, 则重置query状态
                    if ((sender as ComboBox).Text.Trim().Length <= 0) {
                        blnLoadData = true;
                    }else {
                        blnLoadData = false;
                    }
                }


                // When filtering is needed, an empty local list is first loaded, reading from the
                // database again if the global flag asks for it; filtering runs only if that load
                // produced items.
                if (blnLoadData) {
                    // 如果集合时空的,则重新加载一次数据
                    if (this.mcolSuppliers.Count == 0) {
                        await LoadSuppliers(true, gVar.NeedReloadCustomerComboBox);
                    }
                    // 如果条件查询器中没有数据, 则加入内存中的所有数据, 后续进行查询.
                    if (this.mcolSuppliers.Count > 0) {
                        //放这里做查询
                        sysFun.SearchCustomerSupplierOnComboBox(sender,e, this.mcolSuppliers);
                    }

                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Loads the global supplier collection and, only when that reports data loaded, copies it
        /// into mcolSuppliers and binds it to cboSupplier, then clears NeedRefreshSupplier_POQuery.
        /// With blnShowWaitCursors false the cursor is left untouched, so a caller that set its own
        /// wait cursor keeps it.
        /// </summary>
        private async Task LoadSuppliers(bool blnShowWaitCursors, bool blnReloadData = false) {
            try {
                if (blnShowWaitCursors) {
                    Mouse.OverrideCursor = Cursors.Wait;
                }

                bool blnDataLoaded
                    = await sysFun.LoadCSToCollectionFromDB(false, blnReloadData);

                if (blnDataLoaded) {




                    sysFun.CopyCSFromGlobal(cboSupplier, ref mcolSuppliers, false,false, false, true);//优化下拉搜索
                    gVar.NeedRefreshSupplier_POQuery = false;

                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            } finally {
                if (blnShowWaitCursors) {
                    Mouse.OverrideCursor = null;
                }
            }
        }


        /// <summary>
        /// Before the drop-down opens, reloads suppliers if the global or local list is empty or
        /// either refresh flag is set, passing NeedReloadSupplier to decide whether the database is
        /// read again.
        /// </summary>
        private async void cboSupplier_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            try {
                // 如果内存数据为空, 则重新加载.
                if (gVar.gcolSuppliers.Count == 0
                    || mcolSuppliers.Count == 0
                    || gVar.NeedRefreshSupplier_POQuery
                    || gVar.NeedReloadSupplier) {
                    await LoadSuppliers(true, gVar.NeedReloadSupplier);
                }

                // 切换页面后,再单击combobox控件时, 自动加载以前的数据清单.
                if (cboSupplier.ItemsSource == null
                    || cboSupplier.Items.Count == 0
                    && cboSupplier.Text.Trim().Length <= 0) {
                    cboSupplier.ItemsSource = mcolSuppliers;
                }

                // 如果当前的组合框并未选择的话, 则单击时,会恢复以前的经过条件过滤的清单.
                if (cboSupplier.SelectedValue == null
                    && mLastKeyEventSearch != null
                    && mLastKeyEventSearch.Key != Key.Return) {
                    sysFun.SearchCustomerSupplierOnComboBox(sender, mLastKeyEventSearch, mcolSuppliers);
                    mLastKeyEventSearch = null;
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Applies user rights to the list. All cost columns and total panels are first collapsed
        /// and then shown only for users who can view cost: exchange rate also needs multi-currency
        /// purchasing, and the tax column and tax total also need purchase tax. The add button
        /// needs the PoAdd right or admin, and the sales-order number filter appears only when
        /// purchasing by sales order is enabled.
        /// </summary>
        private void Permission() {
            //设置自定义列的文本标题
            sysFun.SetCustomFiledVisibleOnGrid(
                MsgId.PurchaseOrder.ToInt(),
                grd,
                INDEX_CUSTOM_FIELD1);

            if (gVar.gUser.PoAdd == 1 || gVar.gUser.IsAdmin == 1) {
                btnAddNewOrder.Visibility = Visibility.Visible;
            } else {
                btnAddNewOrder.Visibility = Visibility.Collapsed;
            }

            grd.Columns[INDEX_EX_RATE].Visibility = Visibility.Collapsed;
            spTotalAmount.Visibility = Visibility.Collapsed;
            spTotalTax.Visibility = Visibility.Collapsed;
            grd.Columns[INDEX_SUBTOTAL].Visibility = Visibility.Collapsed;
            grd.Columns[INDEX_TAX].Visibility = Visibility.Collapsed;
            grd.Columns[INDEX_AMOUNT].Visibility = Visibility.Collapsed;
            grd.Columns[INDEX_DEPOSITE].Visibility = Visibility.Collapsed;

            if (gVar.gUser.CanViewCost()) {
                if (gVar.SysPara.EnableMCurrencyPurchase) {
                    grd.Columns[INDEX_EX_RATE].Visibility = Visibility.Visible;
                }
                grd.Columns[INDEX_SUBTOTAL].Visibility = Visibility.Visible;
                if (gVar.SysPara.EnabledPurchaseTax) {
                    spTotalTax.Visibility = Visibility.Visible;
                    grd.Columns[INDEX_TAX].Visibility = Visibility.Visible;
                }
                grd.Columns[INDEX_AMOUNT].Visibility = Visibility.Visible;
                grd.Columns[INDEX_DEPOSITE].Visibility = Visibility.Visible;
                spTotalAmount.Visibility = Visibility.Visible;
            }

            if (gVar.SysPara.EnabledPurchaseBySO) {
                txtSoNo.Visibility = Visibility.Visible;
            } else {
                txtSoNo.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Sets the default filters. Voucher date starts on the first day of the month six months
        /// back: AddDays(1 - Day) moves to day 1, e.g. from day 17 it subtracts 16 days, then
        /// AddMonths(-6) goes back. Page size is read per user, with "20" when nothing was
        /// saved.
        /// </summary>
        private async Task InitCtrls() {
            try {
                // Only asks the database when no reload is already pending, so an existing true
                // flag is never turned back to false here.
                if (gVar.NeedReloadSupplier == false) {
                    gVar.NeedReloadSupplier = await sysFun.NeedReloadCS(false);
                }

                //buyer
                await EmployeeClass.cboLoadEmployee(cboPurchaser, -1, null, true, true, true, false, true, false, false);

                // dp
                dateVoucherFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(- 6);

                //status
                cboOrderStatus.ItemsSource = gVar.lstPOStatus;

                //page-size
                sysFun.cboLoadPaging(
                    cboPageSize,
                    sysFun.ReadIniByMsgIDAndUser(MsgId.PurchaseOrderList.ToInt(), "PAGE_SIZE", "20"),
                    500);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reloads from the database and shows the first page. LoadDataFromDB reports its own
        /// errors, so ShowCurPage still runs afterwards with whatever mDataTable holds; the refresh
        /// flag is cleared only after both calls return.
        /// </summary>
        public async Task RefreshGrid() {
            try {
                mintCurPage = 1;
                await LoadDataFromDB();
                ShowCurPage(mintCurPage);
                gVar.NeedRefreshPOQuery = false;
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds one SELECT from the filter controls, runs it, and stores the rows in mDataTable
        /// before computing totals. Every added condition starts with " and", so the pieces can be
        /// appended in any combination after the owner condition.
        /// </summary>
        private async Task LoadDataFromDB() {
            string strSQL;
            string strWhere = "";
            string strSuppliderIdsOfAddr = "";
            String strKeywords;
            try {
                // The per-currency panel is emptied and hidden up front; it becomes visible again
                // only if SummaryByCurrency finds several currencies.
                mlstSummaryByCurrency.Clear();
                itemsSummaryByCurrency.ItemsSource = null;
                itemsSummaryByCurrency.Visibility = Visibility.Collapsed;

                strKeywords = txtKeywords.Text.Trim().ToLower();
                // Keyword matching also covers supplier addresses: GetSupplierIdsByAddr returns an
                // id list that is added below as an IN clause, and an empty result adds nothing.
                if (strKeywords.Length > 0) {
                    strSuppliderIdsOfAddr=  await sysFun.GetSupplierIdsByAddr(strKeywords);
                }

                // Dates come back as yyyy-mm-dd text and quantities as FORMAT strings with QtyDP
                // decimals in the MySQL locale; ShowSummary later parses these strings back to
                // decimals. The unreceived quantity shows 0 when received exceeds ordered.
                // is_related_so_note is an empty 50-character column so ShowCurPage can write text
                // into it.
                strSQL = "select po.*, CAST('' AS CHAR(50)) as is_related_so_note, DATE_FORMAT(po.voucher_date, '%Y-%m-%d')  as voucher_date_new, DATE_FORMAT(po.ship_date, '%Y-%m-%d')  as ship_date_new, FORMAT(po.total_qty," + gVar.SysPara.QtyDP.ToString() + "," + gFun.GetMySQLLocale() + ") as total_qty_new,  FORMAT(po.total_rec_qty," + gVar.SysPara.QtyDP.ToString() + "," + gFun.GetMySQLLocale() + ") as total_rec_qty_new,  if ((po.total_qty-po.total_rec_qty)>=0,FORMAT(po.total_qty-po.total_rec_qty," + gVar.SysPara.QtyDP.ToString() + "," + gFun.GetMySQLLocale() + "),0)  as total_un_rec_qty_new,po.currency_id";

                // Long descriptions are cut for the grid: with a limit of 30, a 40-character
                // description becomes its first 30 characters followed by '...'.
                strSQL += ",if (char_length(po.description)>" + gVar.enumTextLength.PO_COMMENT.ToInt() + ",Concat(SUBSTRING(po.description, 1, " + gVar.enumTextLength.PO_COMMENT.ToInt() + "),'...'),po.description) as desc_new ";

                strSQL += ",payment_terms.note as payment_terms_note";

                // With multi-currency purchasing, currency columns come from the joined currency
                // row. ex_rate_new is empty for primary-currency orders and otherwise reads like
                // "1 EUR = 7.8500 CNY" when ExchangeRateDP is 4 and the primary code is CNY.
                if (gVar.SysPara.EnableMCurrencyPurchase) {
                    strSQL += ", currency.currency_symbol as currency_symbol_new,currency.currency_code as currency_code_new  ";
                    strSQL += ",if(po.currency_id=" + gVar.PrimaryCurrency.CurrencyID.ToString() + ",'',Concat('1 ',currency.currency_code,' = ', FORMAT(po.ex_rate, " + gVar.SysPara.ExchangeRateDP.ToString() + ", " + gFun.GetMySQLLocale() + "),' '," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + ")) as ex_rate_new ";
                    // STRCMP is non-zero when code and symbol differ, giving "EUR €"; when they
                    // are equal only the code and a space are shown.
                    strSQL += ",if(STRCMP(currency.currency_code,currency.currency_symbol), Concat(currency.currency_code, ' ',currency.currency_symbol),Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";
                } else {
                    // Without multi-currency purchasing every row gets the primary currency as
                    // constants and an ex_rate_new of 1, so the same column names exist in both
                    // modes.
                    strSQL += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new ";
                    strSQL += ",1 as ex_rate_new ";
                    strSQL += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new ";
                    strSQL += "," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol ";
                }

                // Amounts are formatted with AmountDP. The CASE columns map status to a colour
                // (closed Green, unfinished Blue, anything else Red), hide the receive button for
                // closed orders, and give a status name from language texts. The three has_right
                // columns are 0 placeholders that ShowCurPage overwrites per row.
                strSQL += ",FORMAT(po.subtotal," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as subtotal_new,  FORMAT(po.tax," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as tax_new,  FORMAT(po.total_amount," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as total_amount_new,  FORMAT(po.deposit," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as deposit_new, customer_supplier.cs_name as supplier_name,customer_supplier.cs_code, buyer_table.fullname as buyer_name,prepare_person.fullname as prepared_by_name,modify_person.fullname as modified_by_name, (CASE po.status_id " +
                    " when " + EnumSalesOrderStatus.CLOSE.ToInt() + " then 'Green' " +
                    " when " + EnumSalesOrderStatus.UNFINISHED.ToInt() + " then 'Blue' " +
                    " else 'Red' end) as StatusColor, (CASE po.status_id " +
                    " when " + EnumSalesOrderStatus.CLOSE.ToInt() + " then 0 " +
                    " else 1 end) as is_visible_of_ship_btn, (CASE po.status_id " +
                    " when " + EnumSalesOrderStatus.CLOSE.ToInt() + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10576")) + " " +
                    " when " + EnumSalesOrderStatus.UNFINISHED.ToInt() + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10574")) + " " +
                    " else " + gFun.SngQuote(gFun.ReadTextFromLanguage("10573")) + " " +
                    " end) as status_name, 0 as has_right_rec_goods,0 as has_right_edit,0 as has_right_delete ";

                // Left joins keep an order even when its supplier, buyer, users or payment terms
                // row is missing; those columns are then NULL.
                strSQL += " from po " +
                    " left join po_status on po_status.status_id=po.status_id " +
                    " left join customer_supplier on customer_supplier.row_id=po.supplier_id " +
                    " left join employee as buyer_table on buyer_table.row_id=po.buyer_id " +
                    " left join user as prepare_person on prepare_person.user_id=po.created_by " +
                    " left join user as modify_person on modify_person.user_id=po.modified_by ";
                strSQL += " left join payment_terms on payment_terms.row_id=po.payment_terms_id ";
                // The currency join is added only in the mode whose select list refers to currency
                // columns, so both parts of the query change together.
                if (gVar.SysPara.EnableMCurrencyPurchase) {
                    strSQL += " left join currency on po.currency_id=currency.row_id ";
                }
                // Every query is limited to the current owner.
                strSQL += "  where po.owner_id=" + gVar.gstrOwnerID;



                // The keyword alternatives are wrapped in one pair of parentheses so their ORs do
                // not weaken the AND conditions added after them.
                if (strKeywords.Length > 0) {
                    strWhere = " and ( po.voucher_no like " + gFun.SqlLike(strKeywords)
                        + " or customer_supplier.cs_name like " + gFun.SqlLike(strKeywords)
                        + " or customer_supplier.cs_code like " + gFun.SqlLike(strKeywords)
                        + " or po.description like " + gFun.SqlLike(strKeywords);
                        // A custom field is searched only when custom fields are enabled overall
                        // and that field is enabled.
                        if (gVar.SysPara.EnabledPoCustomFileds) {
                            if (gVar.SysPara.EnabledPoCustomFiled1) {
                                strWhere += " or po.custom_field1 like " + gFun.SqlLike(strKeywords);
                            }

                            if (gVar.SysPara.EnabledPoCustomFiled2) {
                                strWhere += " or po.custom_field2 like " + gFun.SqlLike(strKeywords);
                            }

                            if (gVar.SysPara.EnabledPoCustomFiled3) {
                                strWhere += " or po.custom_field3 like " + gFun.SqlLike(strKeywords);
                            }

                            if (gVar.SysPara.EnabledPoCustomFiled4) {
                                strWhere += " or po.custom_field4 like " + gFun.SqlLike(strKeywords);
                            }

                            if (gVar.SysPara.EnabledPoCustomFiled5) {
                                strWhere += " or po.custom_field5 like " + gFun.SqlLike(strKeywords);
                            }
                        }

                        if (strSuppliderIdsOfAddr.Length > 0) {
                            strWhere += " or po.supplier_id in (" + strSuppliderIdsOfAddr + ")";
                        }

                        strWhere += ")";
                }

                // Goods keywords are not lowercased, unlike the main keywords; the condition text
                // comes from GetDocGoodsSearchCondition.
                var strGoodsKeyWords = txtGoodsKeywords.Text.Trim();
                if (strGoodsKeyWords.Length > 0) {
                    strWhere += sysFun.GetDocGoodsSearchCondition((int)gVar.VoucherType.PurchaseOrder, strGoodsKeyWords);
                }

                if (gVar.SysPara.EnabledPurchaseBySO) {
                    string SODocNos = txtSoNo.Text.Trim();
                    if (SODocNos.Length > 0) {
                        // Keeps orders that have at least one detail line linked to a sales-order
                        // detail whose sales order number matches the text. The voucher-date
                        // limits are repeated inside the subquery using FormatDateTime, in
                        // addition to the main date conditions below.
                        strWhere += " and EXISTS (  SELECT 1  FROM po_detail INNER JOIN so_detail ON po_detail.row_id_of_so_detail = so_detail.row_id  inner join so on so.soid = so_detail.soid  WHERE po_detail.owner_id = po.owner_id  and po_detail.poid = po.poid  AND po_detail.poid > 0 ";
                        if (dateVoucherFrom.SelectedDate != null) {
                            strWhere += " AND po.voucher_date >= " + gFun.SngQuote(gFun.FormatDateTime(dateVoucherFrom.SelectedDate.Value, false, false));
                        }
                        if (dateVoucherTo.SelectedDate != null) {
                            strWhere += " AND po.voucher_date <= " + gFun.SngQuote(gFun.FormatDateTime(dateVoucherTo.SelectedDate.Value, true, false));
                        }
                        strWhere += " AND so.voucher_no LIKE " + gFun.SqlLike(SODocNos)
                                 + " ) ";
                    }
                }



                // Both a selected value and non-empty text are required, so clearing the text
                // drops the supplier filter even if SelectedValue still holds an id.
                if (cboSupplier.SelectedValue != null
                    && cboSupplier.Text.Trim().Length > 0  ) {
                    strWhere += " and po.supplier_id="
                      + cboSupplier.SelectedValue.ToString();
                }

                if (cboPurchaser.SelectedValue != null) {
                    string strBuyerID = cboPurchaser.SelectedValue.ToString();
                    strWhere += " and po.buyer_id=" + strBuyerID;
                }

                // The WIP choice stands for two stored statuses and becomes "OPEN or UNFINISHED";
                // ToString("D") writes the enum as its number. Any other choice is matched
                // directly.
                if (cboOrderStatus.SelectedValue != null) {
                    String strTmp = cboOrderStatus.SelectedValue.ToString();
                    if (int.Parse(strTmp) == EnumSalesOrderStatus.WIP.ToInt()) {
                        strWhere += " and (po.status_id=" + EnumSalesOrderStatus.OPEN.ToString("D") + " or po.status_id=" + EnumSalesOrderStatus.UNFINISHED.ToString("D") + ")";
                    } else {
                        strWhere += " and po.status_id=" + strTmp;
                    }
                }

                // Date limits are inclusive on both ends and each is applied only when that picker
                // has a date.
                if (dateVoucherFrom.SelectedDate != null) {
                    strWhere += " and po.voucher_date>="
                        + gFun.SngQuote(gFun.FormatDate(dateVoucherFrom.SelectedDate.Value));
                }

                if (dateVoucherTo.SelectedDate != null) {
                    strWhere += " and po.voucher_date<="
                        + gFun.SngQuote(gFun.FormatDate(dateVoucherTo.SelectedDate.Value));
                }

                if (dateShipFrom.SelectedDate != null) {
                    strWhere += " and po.ship_date>="
                        + gFun.SngQuote(gFun.FormatDate(dateShipFrom.SelectedDate.Value));
                }

                if (dateShipTo.SelectedDate != null) {
                    strWhere += " and po.ship_date<="
                        + gFun.SngQuote(gFun.FormatDate(dateShipTo.SelectedDate.Value));
                }


                if (strWhere.Length > 0) {
                    strSQL += strWhere;
                }

                // Newest vouchers first, with poid descending breaking ties so rows keep a fixed
                // order across pages.
                strSQL += " order by po.voucher_date desc,po.poid desc ";

                // The whole result is held in memory; paging happens afterwards in ShowCurPage
                // without another query.
                mDataTable = await MySqlUtil.GetDataTableAsync(strSQL);

                // ShowSummary sets mblnHasMultiCurrencyInDS, which SummaryByCurrency reads, so
                // this order is needed.
                ShowSummary();
                SummaryByCurrency();

            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shown only to users who can view cost and only when the result mixes currencies. Rows
        /// are grouped by currency_id, code and symbol are taken from the first row of each group,
        /// and amounts and deposits are summed in their own currency without conversion: orders of
        /// 100 and 50 in one currency and 20 in another give two entries, 150 and 20.
        /// </summary>
        private void SummaryByCurrency() {
            try {
                if (!gVar.gUser.CanViewCost()) {
                    return;
                }
                if (!mblnHasMultiCurrencyInDS) {
                    return;
                }

                this.mlstSummaryByCurrency.Clear();

                var lstGrouped = mDataTable.Rows
                                 .Cast<DataRow>()
                                 .GroupBy(r => r["currency_id"]);
                foreach (var oGrp in lstGrouped) {
                    var strCurrencyID = oGrp.Key.ToString();
                    var strCurrencyCode = oGrp.First()["currency_code_new"].ToString();
                    var strCurrencySymbol = oGrp.First()["currency_symbol_new"].ToString();

                    var amount = oGrp.Sum(r => Convert.ToDecimal(r["total_amount_new"]));
                    var deposit = oGrp.Sum(r => Convert.ToDecimal(r["deposit_new"]));
                    var model = new PurchaseSummaryModel() {
                        CurrencySymbol = strCurrencySymbol,
                        CurrencyCode = strCurrencyCode,
                        TotalAmount = gFun.Thousands(amount, gVar.SysPara.AmountDP),
                        TotalDeposit = gFun.Thousands(deposit, gVar.SysPara.AmountDP)
                    };
                    this.mlstSummaryByCurrency.Add(model);
                }

                this.itemsSummaryByCurrency.ItemsSource = mlstSummaryByCurrency;
                itemsSummaryByCurrency.Visibility = Visibility.Visible;
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }




        /// <summary>
        /// Fills the total labels, and returns before doing anything for users who cannot view
        /// cost, so even the quantity totals are not updated for them. In multi-currency mode the
        /// display currency is derived from the rows; when they mix currencies, each row's tax,
        /// amount and deposit are multiplied by its ex_rate rounded to ExchangeRateDP, and each
        /// product is rounded to AmountDP before being added.
        /// </summary>
        private void ShowSummary() {
            int i;
            decimal decTotalQty = 0, decTotalRecQty = 0, decTotalUnRecQty = 0, decTaxQty = 0, decTotalTax = 0, decTotalAmount = 0, decTotalDeposit = 0;
            decimal decRate;
            String strMainSymbol;
            String strMainCode;
            bool blnHasMulti;
            try {
                if (!gVar.gUser.CanViewCost()) {
                    return;
                }

                if (gVar.SysPara.EnableMCurrencyPurchase) {
                    // Fills moCurrency from the result rows and reports whether they hold more
                    // than one currency; when they do not, amounts are summed unconverted and
                    // shown with that currency's symbol.
                    CurrencyClass.GetUnifiedCurrencyFromDataSet(ref moCurrency, mDataTable);
                    blnHasMulti = moCurrency.HasMultiCurrenciesInQuery;
                    strMainSymbol = moCurrency.CurrencySymbol;
                    strMainCode = moCurrency.CurrencyCode;
                } else {
                    moCurrency = gVar.PrimaryCurrency;
                    strMainSymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    strMainCode = gVar.PrimaryCurrency.CurrencyCode;
                    blnHasMulti =false;
                }

                mblnHasMultiCurrencyInDS = blnHasMulti;


                for (i = 0; i < mDataTable.Rows.Count; i++) {
                    decTotalQty += decimal.Parse(mDataTable.Rows[i]["total_qty_new"].ToString());
                    decTotalRecQty += decimal.Parse(mDataTable.Rows[i]["total_rec_qty_new"].ToString());
                    decTotalUnRecQty += decimal.Parse(mDataTable.Rows[i]["total_un_rec_qty_new"].ToString());
                    if (gVar.SysPara.EnableMCurrencyPurchase) {
                        // Example of the conversion below: a total of 100.00 at a rounded rate of
                        // 7.1234 adds 712.34 to the amount total.
                        decRate = gFun.MyRound(decimal.Parse(mDataTable.Rows[i]["ex_rate"].ToString()), gVar.SysPara.ExchangeRateDP);
                    } else {
                        decRate = 1;
                    }
                    if (gVar.gUser.CanViewCost()) {
                        if (gVar.SysPara.EnabledPurchaseTax) {
                            // decTaxQty is only assigned when purchase tax is enabled; otherwise
                            // it stays 0 and adds nothing to the tax total.
                            decTaxQty = decimal.Parse(mDataTable.Rows[i]["tax_new"].ToString());
                            if (blnHasMulti) {
                                decTaxQty *= decRate;
                            }
                        }
                        decTotalTax = decTotalTax + gFun.MyRound(decTaxQty, gVar.SysPara.AmountDP);
                        decimal decAmountQty = decimal.Parse(mDataTable.Rows[i]["total_amount_new"].ToString());
                        if (blnHasMulti) {
                            decAmountQty = decAmountQty * decRate;
                        }
                        decTotalAmount = decTotalAmount + gFun.MyRound(decAmountQty, gVar.SysPara.AmountDP);
                        decimal decDepositQty = decimal.Parse(mDataTable.Rows[i]["deposit_new"].ToString());
                        if (blnHasMulti) {
                            decDepositQty *= decRate;
                        }
                        decTotalDeposit = decTotalDeposit + gFun.MyRound(decDepositQty, gVar.SysPara.AmountDP);
                    }

                }

                // Quantities are shown with QtyDP decimals; the amount labels get the display
                // currency symbol and the tax label is written only when purchase tax is enabled.
                txtTotalQty.Text = gFun.Thousands(decTotalQty, gVar.SysPara.QtyDP);
                txtTotalRecQty.Text = gFun.Thousands(decTotalRecQty, gVar.SysPara.QtyDP);
                txtTotalUnRecQty.Text = gFun.Thousands(decTotalUnRecQty, gVar.SysPara.QtyDP);
                if (gVar.gUser.CanViewCost()) {
                    if (gVar.SysPara.EnabledPurchaseTax) {
                        txtTotalTax.Text = strMainSymbol + gFun.Thousands(decTotalTax, gVar.SysPara.AmountDP);
                    }
                    txtCurrencyCodeTotal.Text = strMainCode;
                    txtTotalAmount.Text = strMainSymbol + gFun.Thousands(decTotalAmount, gVar.SysPara.AmountDP);
                    txtTotalDeposit.Text = strMainSymbol + gFun.Thousands(decTotalDeposit, gVar.SysPara.AmountDP);
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Resets keywords, buyer, status and all four dates; the supplier, goods keywords and
        /// sales-order number are left as they are, and no search runs until the user starts one.
        /// </summary>
        private void ClearCtrls() {
            try {
                txtKeywords.Text = "";
                cboPurchaser.SelectedItem = null;
                cboOrderStatus.SelectedItem = null;
                dateVoucherFrom.SelectedDate = null;
                dateVoucherTo.SelectedDate = null;
                dateShipFrom.SelectedDate = null;
                dateShipTo.SelectedDate = null;
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e) {
            // Row headers number rows across pages: on page 3 with a page size of 10, the first
            // row shows 1 + (3 - 1) * 10 = 21.
            e.Row.Header = (e.Row.GetIndex() + 1+(mintCurPage-1)*mintPageSize);
        }

        /// <summary>
        /// The icon's Tag holds the poid. The grid is disabled while the tab opens and re-enabled
        /// in finally even if opening fails.
        /// </summary>
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            try {
                grd.IsEnabled = false;

                string strVoucherId;
                strVoucherId = (sender as Image).Tag.ToString();

                MainWindow parentWindow
                    = (MainWindow)Window.GetWindow(this);
                parentWindow.OpenTab(
                    sender, e,
                    MsgId.PurchaseOrder.ToInt(),
                    gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY.ToInt(),
                    strVoucherId);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            } finally {
                grd.IsEnabled = true;
            }
        }

        /// <summary>
        /// Same as the view icon but opens the order in edit mode; the grid marks which rows may
        /// show this icon through has_right_edit.
        /// </summary>
        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            try {
                grd.IsEnabled = false;

                string strVoucherId;
                strVoucherId = (sender as Image).Tag.ToString();

                MainWindow parentWindow
                    = (MainWindow)Window.GetWindow(this);
                parentWindow.OpenTab(
                    sender, e,
                    MsgId.PurchaseOrder.ToInt(),
                    gVar.ENUM_OP_TYPE.OP_TYPE_EDIT.ToInt(),
                    strVoucherId);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            } finally {
                grd.IsEnabled = true;
            }
        }

        /// <summary>
        /// 加载po中的明细记录, 并把他们转换为 GoodsChose对象
        /// 主要在SO转为PO时使用
        /// </summary>
        /// <param name="strPOID"></param>
        /// <param name="conn"></param>
        /// <returns></returns>
        private async Task<ObservableCollection<GoodsChoseClass>> LoadPODetailForSO(
            string strPOID,
            MySqlConnection conn = null) {
            // Returns whatever lines were read; on an error the message is shown and the partly
            // filled collection is still returned, and an order without lines gives an empty
            // collection.
            ObservableCollection<GoodsChoseClass> mcolGoodsChose = new ObservableCollection<GoodsChoseClass>();


            MySqlConnection useConn = null;
            bool needDispose = false;

            try {
                // A passed-in connection is borrowed and left open for the caller; only a
                // connection opened here is disposed in finally.
                if (conn != null) {
                    useConn = conn;
                } else {
                    useConn = await MySqlUtil.GetOpenConnectionAsync();
                    needDispose = true;
                }

                String strSQL = "select "
                    + "po_detail.*, "
                    + "goods.goods_code,"
                    + "goods.model,"
                    + "goods.spec,"
                    + "goods.goods_name, "
                    + "goods.udf1 as goods_udf1,"
                    + "goods.udf2 as goods_udf2,"
                    + "goods.udf3 as goods_udf3,"
                    + "goods.udf4 as goods_udf4,"
                    + "goods.udf5 as goods_udf5, "
                    + "unit_s.unit_id as small_unit_id, "
                    + "unit_s.unit_name as small_unit_name, "
                    + "unit_b.unit_id as big_unit_id,"
                    + "unit_b.unit_name as big_unit_name, "
                    + "brand.brand_name,"
                    + "goods.enabled_double_units,"
                    + "goods.unit_conversion_rate,  "
                    + "po_detail.warehouse_id, "
                    + " abs(qty) as abs_qty "
                    + " from "
                    + " goods "
                    + " left join unit as unit_s on unit_s.unit_id=goods.small_unit_id "
                    + " left join unit as unit_b on unit_b.unit_id=goods.big_unit_id "
                    + " left join brand on brand.brand_id=goods.brand_id "
                    + " inner join po_detail on "
                    + "po_detail.goods_id=goods.goods_id "
                    + " where po_detail.poid=" + strPOID
                    + " and goods.owner_id = " + gVar.gstrOwnerID
                    + " order by po_detail.row_id";
                using (MySqlCommand cmd = new MySqlCommand(strSQL, useConn)) {
                    cmd.CommandTimeout = 100;
                    using (MySqlDataReader dr = await cmd.ExecuteReaderAsync()) {
                        while (await dr.ReadAsync()) {
                            string strQty;
                            GoodsChoseClass oGoodsChose = new GoodsChoseClass();

                            oGoodsChose.RowIDOfSODetail = dr["row_id_of_so_detail"].ToString();

                            oGoodsChose.DetailID = dr["row_id"].ToString();

                            oGoodsChose.GoodsID = dr["goods_id"].ToString();
                            oGoodsChose.SmallUnitID = dr["small_unit_id"].ToString();
                            oGoodsChose.SmallUnitName = dr["small_unit_name"].ToString();
                            // Goods without double units get no big unit and a conversion rate of
                            // 1; otherwise the rate is rounded to ConversationRateDP.
                            if (int.Parse(dr["enabled_double_units"].ToString()) == 0) {
                                oGoodsChose.EnabledDoubleUnits = false;
                                oGoodsChose.BigUnitID = null;
                                oGoodsChose.BigUnitName = null;
                                oGoodsChose.UnitConversionRate = 1;
                            } else {
                                oGoodsChose.EnabledDoubleUnits = true;
                                oGoodsChose.BigUnitID = dr["big_unit_id"].ToString();
                                oGoodsChose.BigUnitName = dr["big_unit_name"].ToString();
                                oGoodsChose.UnitConversionRate = gFun.MyRound( decimal.Parse(dr["unit_conversion_rate"].ToString()), gVar.SysPara.ConversationRateDP);
                            }

                            oGoodsChose.UnitID = dr["unit_id"].ToString();

                            // The line's unit_id decides which unit name applies: matching the
                            // small unit marks it as small, anything else is treated as the big
                            // unit.
                            if (oGoodsChose.UnitID.Equals(oGoodsChose.SmallUnitID)) {
                                oGoodsChose.UnitName = oGoodsChose.SmallUnitName;
                                oGoodsChose.UsingSmallUnit = true;
                            } else {
                                oGoodsChose.UnitName = oGoodsChose.BigUnitName;
                                oGoodsChose.UsingSmallUnit = false;
                            }
                            // The absolute quantity from the query is rounded to QtyDP and stored
                            // as text.
                            strQty = gFun.MyRound(decimal.Parse(dr["abs_qty"].ToString()) , gVar.SysPara.QtyDP).ToString();
                            oGoodsChose.QTY = strQty;

                            mcolGoodsChose.Add(oGoodsChose);
                        }
                    }
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            } finally {
                if (needDispose && useConn != null) {
                    useConn.Dispose();
                }
            }

            return mcolGoodsChose;
        }


        /// <summary>
        /// Deletes one order after checks and confirmation. The status, voucher number, SO flag
        /// and, for SO-based orders, the detail lines are all read on one connection that is closed
        /// before DeletePO runs. On success the grid reloads and several other screens are flagged
        /// to reload their data.
        /// </summary>
        private async void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            string strVoucherNo = null;
            Int32 intIsFromSO = 0;

            ObservableCollection<GoodsChoseClass> colGoodsChose = null;
            String strPOID;

            try {
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync()) {

                    strPOID = (sender as Image).Tag.ToString();
                    var intOrderStatus = int.Parse(await GetOrderStatus(strPOID, conn));
                    // Any status other than 0 blocks deletion with a message, before the order row
                    // is read.
                    if (intOrderStatus != 0) {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30230"));
                        return;
                    }


                    //获取主单必要信息
                    String strSQL = "select voucher_no,is_from_so from po where poid=" + strPOID;
                    using (MySqlCommand cmd = new MySqlCommand(strSQL, conn)) {
                        cmd.CommandTimeout = 100;
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync()) {
                            // If no row is found, the voucher number stays null and the SO flag
                            // stays 0.
                            if (await dr.ReadAsync()) {
                                strVoucherNo = dr["voucher_no"].ToString();
                                intIsFromSO = int.Parse(dr["is_from_so"].ToString());// 是否从SO中过来的标志
                            }
                        }
                    }

                    //删除前进行确认操作
                    if (MessageBox.Show(
                        gFun.ReadTextFromLanguage("30020") + "\n" //自订文字
                        + gFun.ReadTextFromLanguage("10405") //P/O no
                        + strVoucherNo, //单号
                        gFun.ReadTextFromLanguage("30021"),//自订文字
                        MessageBoxButton.YesNo) != MessageBoxResult.Yes) {
                        return;
                    }//判断 是否删除


                    // The wait cursor is set only after the confirmation dialog; early returns
                    // still pass through finally, which clears it.
                    Mouse.OverrideCursor = Cursors.Wait;


                    // 如果是从SO中生成的PO的话, 又没有关联的收货单的话, 那么就保存goodschose 对象用户从新回写
                    if (intIsFromSO != 0) {
                        colGoodsChose = await LoadPODetailForSO(strPOID, conn);
                    }
                }


                if (await DeleteClass.DeletePO(strPOID, intIsFromSO, colGoodsChose)) {


                    await RefreshGrid();
                    ShowSummary();

                    //需要刷新从采购建议生成PO过来的所有单据
                    if (intIsFromSO != 0) {
                        gVar.NeedRefreshPurchaseAdvise = true;
                    }

                    gVar.NeedRefreshRunningAccount = true;
                    gVar.NeedRefreshMakePaymentQuery = true;
                    gVar.NeedRefresh_InventoryReport = true;
                    gVar.NeedRefreshData_SupplierDue = true;
                    gVar.NeedRefreshStatement_SupplierStatement = true;

                    MessageBox.Show( gFun.ReadTextFromLanguage("30018"));
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            } finally {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// The paging buttons change the static current page and redraw; ShowCurPage clamps any
        /// page outside 1..total.
        /// </summary>
        private void btnFirstPage_Click(object sender, RoutedEventArgs e) {
            mintCurPage = 1;
            ShowCurPage(mintCurPage);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e) {
            // mintTotalPage is the count from the last ShowCurPage call, at least 1.
            mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e) {
            // Moves back only from page 2 or later; a page below 1 is reset to 1 without
            // redrawing.
            if (mintCurPage > 1) {
                mintCurPage = mintCurPage - 1;
                ShowCurPage(mintCurPage);
                return;
            }
            if (mintCurPage < 1) {
                mintCurPage = 1;
            }
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e) {
            // On the last page nothing is redrawn; the current page is set to the total page
            // count.
            if (mintCurPage >= mintTotalPage) {
                mintCurPage = mintTotalPage;
                return;
            } else {
                mintCurPage = mintCurPage + 1;
                ShowCurPage(mintCurPage);
            }

        }

        /// <summary>
        /// Shared by the button, the keyword Enter key and the supplier Return key, so all three
        /// run the same reload with a wait cursor.
        /// </summary>
        private async void btnSearch_Click(object sender, RoutedEventArgs e) {
            try {
                Mouse.OverrideCursor = Cursors.Wait;
                await RefreshGrid();
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            } finally {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Reads status_id of one order, on the given connection if any. On an error the message is
        /// shown and null is returned; callers pass the result to int.Parse, so such a failure then
        /// ends in the caller's own catch.
        /// </summary>
        public async Task<String> GetOrderStatus(string strPOID,MySqlConnection conn = null) {
            String strStatusID = null;

            try {
                strStatusID = await MySqlUtil.GetSingleValueAsync("select status_id from po where poid=" + strPOID, null, conn);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }

            return strStatusID;

        }

        /// <summary>
        /// Closed orders show a message instead of opening a receipt; otherwise a warehouse-receipt
        /// tab opens in from-order mode with the poid.
        /// </summary>
        private async void imgReceiveGoods_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            String strPOID;
            try {
                strPOID = (sender as Image).Tag.ToString();
                if (int.Parse( await GetOrderStatus(strPOID) )== EnumSalesOrderStatus.CLOSE.ToInt()) {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30229"));
                    return;
                }
                MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
                parentWindow.OpenTab(sender, e, MsgId.WarehouseReceipt.ToInt(), gVar.ENUM_OP_TYPE.OP_TYPE_FROM_ORDER.ToInt(), strPOID);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Enter runs the search by raising the search button's Click event rather than calling
        /// RefreshGrid directly.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e) {
            ClearCtrls();
        }


        /// <summary>
        /// Opens an empty purchase order tab in add mode; the button is only visible to users
        /// allowed to add orders.
        /// </summary>
        private void btnAddNewOrder_Click(object sender, RoutedEventArgs e) {
            try {
                MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
                parentWindow.OpenTab(sender, e, MsgId.PurchaseOrder.ToInt(), gVar.ENUM_OP_TYPE.OP_TYPE_ADD.ToInt());
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }



        /// <summary>
        /// Admins always pass. Other users need the PoEdit right and then either the
        /// EditOtherVoucher right or to be the order's creator, read from created_by. A refusal
        /// shows a message only when blnShowMsg is true, and errors are reported and give false.
        /// </summary>
        private async Task<bool> HasRightModifyVoucher(string strId, bool blnShowMsg = true) {
            bool blnHasRight = false;

            try {
                if (gVar.gUser.IsAdmin == 1) {
                    blnHasRight = true;
                } else {
                    if (gVar.gUser.PoEdit == 1) {
                        if (gVar.gUser.EditOtherVoucher == 1) {
                            blnHasRight = true;
                        } else {
                            int userId = int.Parse( await MySqlUtil.GetSingleValueAsync("select created_by from po where poid=" + strId));

                            if (userId != gVar.gUser.UserID) {
                                if (blnShowMsg) {
                                    MessageBox.Show(gFun.ReadTextFromLanguage("30032"));
                                }
                            } else {
                                blnHasRight = true;
                            }
                        }
                    }
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
            return blnHasRight;
        }

        /// <summary>
        /// Opens the selected order in edit mode when HasRightModifyVoucher allows it, and in
        /// view-only mode otherwise, with no refusal message.
        /// </summary>
        private async void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            try {
                if (mstrPOID == null) {
                    return;
                }
                grd.IsEnabled = false;

                MainWindow parentWindow = (MainWindow)Window.GetWindow(this);

                if (await HasRightModifyVoucher(mstrPOID, false)) {
                    parentWindow.OpenTab(
                        sender, e,
                        MsgId.PurchaseOrder.ToInt(),
                        gVar.ENUM_OP_TYPE.OP_TYPE_EDIT.ToInt(),
                        mstrPOID);
                } else {
                    parentWindow.OpenTab(
                        sender, e,
                        MsgId.PurchaseOrder.ToInt(),
                        gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY.ToInt(),
                        mstrPOID);
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            } finally {
                grd.IsEnabled = true;
            }
        }

        /// <summary>
        /// Closes the shared small tooltip when the pointer leaves the grid; selection changes
        /// close it too.
        /// </summary>
        private void grd_MouseLeave(object sender, MouseEventArgs e) {
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Keeps mstrPOID in step with the selected row, reading poid from the bound DataRowView.
        /// </summary>
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            try {
                gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null) {
                    DataRowView row = (DataRowView)grd.SelectedItem;
                    mstrPOID = row.Row["poid"].ToString();
                } else {
                    mstrPOID = null;
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e) {
            sysFun.CopyGridCell(e, grd);
        }

        /// <summary>
        /// Refuses to export when no rows are loaded. Otherwise it passes the full result, not only
        /// the current page, together with the totals exactly as the labels now show them, the
        /// per-currency list and the voucher date range, whose ends stay null when unset.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e) {
            string strDateFrom = null;
            string strDateTo = null;

            try {
                // 当列表中, 没有数据, 直接返回, 不允许导出
                if (mDataTable == null || mDataTable.Rows.Count <= 0) {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }

                if (dateVoucherFrom.SelectedDate != null) {
                    strDateFrom = gFun.FormatDate(dateVoucherFrom.SelectedDate.Value);
                }

                if (dateVoucherTo.SelectedDate != null) {
                    strDateTo = gFun.FormatDate(dateVoucherTo.SelectedDate.Value);
                }

                // The button and cursor are restored in finally even if the export fails.
                this.btnExport.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                // 因为使用了NPOI插件, 全部要求本地环境
                ExcelHelper.ExportPOList(
                    this,
                    mDataTable,
                    this.moCurrency,
                    strDateFrom,
                    strDateTo,
                    txtTotalQty.Text,
                    txtTotalRecQty.Text,
                    txtTotalUnRecQty.Text,
                    txtTotalAmount.Text,
                    txtTotalDeposit.Text,
                    txtTotalTax.Text,
                    mblnHasMultiCurrencyInDS,
                    this.mlstSummaryByCurrency);

            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            } finally {
                this.btnExport.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Opens the supplier drop-down as soon as text is typed so the filtered matches are
        /// visible.
        /// </summary>
        private void cboSupplier_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            // 支持输入的文本自动折叠选择框.
            if ((sender as ComboBox).IsDropDownOpen == false) {
                (sender as ComboBox).IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// Returns early when no rows are loaded, so then the new size is neither saved nor
        /// applied. Otherwise it saves the chosen size for this user and redraws from page 1.
        /// </summary>
        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (mDataTable == null) {
                return;
            }

            if (mDataTable.Rows.Count <= 0) {
                return;
            }

            // 调整页面时, 只能形成第1页, 否则显示不正确

            mintCurPage = 1;

            if (cboPageSize.SelectedValue != null) {
                String strPageSize = cboPageSize.SelectedValue.ToString();
                sysFun.WriteIniByMsgIDAndUser(
                    MsgId.PurchaseOrderList.ToInt(),
                    "PAGE_SIZE", 
                    strPageSize);
            }

            ShowCurPage(mintCurPage);
        }


        /// <summary>
        /// show current page grid
        /// </summary>
        /// <param name="intCurPage"></param>
        private void ShowCurPage(int intCurPage) {
            int intFrom = 0, intTo=0, intPageSize, intTotalRecords;
            int mintLoop=0;
            string strSOType = null;
            try {
                if (cboPageSize.SelectedValue == null) {
                    intPageSize = 10;
                }else {
                     intPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                }

                mintPageSize = intPageSize;           
                intTotalRecords = mDataTable.Rows.Count;

                txtTotalRecords.Text = Convert.ToString(intTotalRecords); //总单据数

                //单据的总页数
                mintTotalPage=intTotalRecords/ intPageSize;
                // Example: 23 records at 10 per page gives 2 full pages plus one for the remaining
                // 3, so 3 pages; no records still counts as 1 page.
                if (intTotalRecords % intPageSize > 0) {
                    mintTotalPage = mintTotalPage + 1;
                }
                if (mintTotalPage <= 0) {
                    mintTotalPage = 1;
                }

                if (intCurPage < 1) {
                    intCurPage = 1;
                } else if (intCurPage > mintTotalPage) {
                    intCurPage = mintTotalPage;
                }
               
                this.txtCurPageNo.Text = intCurPage.ToString()+" / "+ mintTotalPage;        

                // Navigation buttons are hidden rather than collapsed, so the layout keeps their
                // space; first and previous are hidden on page 1, next and last on the final page.
                if (mintTotalPage <= 1) {
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                } else if (intCurPage == 1) {
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;
                } else if ((intCurPage > 1) && (intCurPage < mintTotalPage)) {
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;
                } else {
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden ;
                }



           
                DataTable dtbPageSource = new DataTable();
                // Clone copies only the columns and constraints, so the table starts empty and
                // rows are added below.
                dtbPageSource = mDataTable.Clone();




                // Example: page 3 of 23 rows at size 10 gives rows 20 to 29, cut back to 22, so
                // three rows are shown.
                intFrom = intPageSize * (intCurPage - 1);
                if (intFrom < 0) {
                    intFrom = 0;
                }
                intTo = intFrom + intPageSize - 1;
                if (intTo > intTotalRecords -1) {
                    intTo = intTotalRecords -1;
                }

                //将DS的数据倒入临时的内存数据集中
                for (mintLoop = intFrom; mintLoop <= intTo; mintLoop++) {
                    // ImportRow copies each row, so the values written below change only this
                    // page's table and not mDataTable.
                    dtbPageSource.ImportRow(mDataTable.Rows[mintLoop]);
                }

                for (mintLoop = 0; mintLoop < dtbPageSource.Rows.Count; mintLoop++) {
                    int editRight = 0;
                    int deleteRight = 0;
                    int shipRight = 0;

                    int statusID = int.Parse(dtbPageSource.Rows[mintLoop]["status_id"].ToString());
                    int createBy = int.Parse(dtbPageSource.Rows[mintLoop]["created_by"].ToString());

                    // is_from_so equal to 1 selects one language text for the sales-order note
                    // column, and any other value selects the other.
                    if (int.Parse(dtbPageSource.Rows[mintLoop]["is_from_so"].ToString()) == 1) {
                        strSOType = gFun.ReadTextFromLanguage("30322");
                    } else {
                        strSOType = gFun.ReadTextFromLanguage("30323");
                    }
                    dtbPageSource.Rows[mintLoop]["is_related_so_note"] = strSOType;

                    // 权限设置
                    if (gVar.gUser.IsAdmin == 1) {
                        editRight = 1;
                        deleteRight = 1;
                    } else {
                        if (createBy == gVar.gUser.UserID) {
                            if (gVar.gUser.PoEdit == 1) {
                                editRight = 1;
                            }
                            if (gVar.gUser.PoDelete == 1) {
                                deleteRight = 1;
                            }
                        } else if (gVar.gUser.EditOtherVoucher == 1) {
                            if (gVar.gUser.PoEdit == 1) {
                                editRight = 1;
                            }
                            if (gVar.gUser.PoDelete == 1) {
                                deleteRight = 1;
                            }
                        }
                    }

                    // Receiving goods needs admin or the PiAdd right, and the order must not be
                    // closed.
                    if (gVar.gUser.IsAdmin == 1 || gVar.gUser.PiAdd == 1) {
                        if (statusID != EnumSalesOrderStatus.CLOSE.ToInt()) {
                            shipRight = 1;
                        }
                    }

                    dtbPageSource.Rows[mintLoop]["has_right_rec_goods"] = shipRight;
                    dtbPageSource.Rows[mintLoop]["has_right_edit"] = editRight;
                    dtbPageSource.Rows[mintLoop]["has_right_delete"] = deleteRight;

                    // The yyyy-mm-dd strings from the query are parsed and shown in the current
                    // culture's short date format.
                    dtbPageSource.Rows[mintLoop]["voucher_date_new"]
                        = gFun.StrToDate(dtbPageSource.Rows[mintLoop]["voucher_date_new"].ToString()).ToShortDateString();

                    dtbPageSource.Rows[mintLoop]["ship_date_new"]
                        = gFun.StrToDate(dtbPageSource.Rows[mintLoop]["ship_date_new"].ToString()).ToShortDateString();

                }

                grd.ItemsSource = dtbPageSource.DefaultView;
                dtbPageSource.Dispose();
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
