/*
 * Lists sb rows for picking. The filter controls build one MySQL query in LoadDataFromDB, the full
 * result is kept in mDataTable, and ShowCurPage binds a copy of one page of it to grd. Every row
 * starts ticked. UpdateCheck keeps the is_checked flags and the count, quantity and amount text
 * boxes in step, and those values drive printing, export, status changes and batch receipts.
 * UpdateStatus and ReceivePaymentInBatch each write inside a single transaction and then call
 * RefreshGrid so the grid is reloaded from the database. Several selections are stored per user
 * through sysFun ini helpers under message id 13, and mblnIsFirstTimeLoading keeps some of those
 * writes from running during setup.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using Microsoft.Win32;
using MySqlConnector;
using seltalor.Settings;
using seltalor.Util;

namespace seltalor.Sale
{
    public partial class Picking : UserControl, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Has the same shape as DependencyObject.SetValue(DependencyProperty, object), so
        /// progressBar.SetValue can be stored in it and called through the Dispatcher.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, object value);

        /// <summary>
        /// Holds the whole result of the last query. Pages shown in the grid are copies of its
        /// rows, so is_checked, totals, printing and database updates all read this table, never
        /// the grid.
        /// </summary>
        private DataTable mDataTable;

        /// <summary>
        /// Page count worked out by ShowCurPage. The last-page and next-page buttons use it, so it
        /// is only correct after ShowCurPage has run on the current data.
        /// </summary>
        private int mintTotalPage;

        /// <summary>
        /// Status filter of the last load: 0, 1 or 2 from cboStatus, or -1 when the box gave no
        /// value. It drives the panel visibility and the automatic pick after printing in
        /// HandlePrint.
        /// </summary>
        private int mintStatusID;

        /// <summary>
        /// Static, so it holds the progress bar of whichever instance ran InitCtrls most recently.
        /// It is null until InitCtrls assigns it, and ShowProgressBar depends on it.
        /// </summary>
        private static UpdateProgressBarDelegate mDelegateProgressBar;

        /// <summary>
        /// True only while chkSelectAll has focus. This lets the select-all handlers tell a user
        /// click apart from the code setting IsChecked in UpdateCheck or LoadDataFromDB.
        /// </summary>
        private bool mblnGotFocusSelectAll;

        /// <summary>
        /// Static items for cboStatus. InitCtrls clears and refills the list each time. The ids
        /// "0", "1" and "2" match the case values that LoadDataFromDB turns into status_id
        /// conditions.
        /// </summary>
        private static List<IDTextClass> mlstStatus = new List<IDTextClass>();

        /// <summary>
        /// These constants use the same numbers as the literal column indexes in Permission.
        /// </summary>
        private const int INDEX_BILL_NO = 2;

        private const int INDEX_INVOICE_NO = 3;

        private const int INDEX_CUSTOMER_PO_NO = 9;

        private const int INDEX_PAYMENT_TERMS = 10;

        private const int INDEX_SUBTOTAL = 12;

        private const int INDEX_TAX_RATE = 13;

        private const int INDEX_TAX = 14;

        private const int INDEX_TAX_INCLUSIVE_SUBTOTAL = 15;

        private const int INDEX_SHIPPING = 16;

        private const int INDEX_ADJUSTMENT = 18;

        /// <summary>
        /// One-based number of the page on show. RefreshGrid and page-size changes set it back to
        /// 1.
        /// </summary>
        private int mintCurPage = 1;

        /// <summary>
        /// Page size last used by ShowCurPage. grd_LoadingRow uses it to number rows across pages.
        /// </summary>
        private int mintPageSize = 10;

        /// <summary>
        /// Stays true until the first Loaded event ends. Until then, the selection and checkbox
        /// handlers ignore the changes the code makes itself while filling controls.
        /// </summary>
        private bool mblnIsFirstTimeLoading = true;

        public Picking()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the controls, applies user rights and hides the grid until the first search.
        /// Errors are shown in a message box rather than thrown, and the wait cursor is always
        /// cleared.
        /// </summary>
        public async Task InitAsync()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // Cleared before setup so that a later Loaded event does not reload straight away
                // unless another screen has set the flag again.
                gVar.NeedRefreshPicking = false;
                await InitCtrls();
                // Runs after InitCtrls, so the panel visibility it sets wins over the
                // spReceivePayment hiding done in InitCtrls.
                Permission();
                SetVisible(blnIsVisible: false);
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
        /// Posts the value to the progress bar at Background priority through the Dispatcher, so
        /// the call can be made from any thread. HandlePrint passes this control to
        /// ExcelHelper.PrintPicking, and calls this with 0 before it starts.
        /// </summary>
        public void ShowProgressBar(double dblProgress)
        {
            base.Dispatcher.Invoke(mDelegateProgressBar, DispatcherPriority.Background, RangeBase.ValueProperty, dblProgress);
        }

        /// <summary>
        /// Shows or collapses the grid and the bottom panel together. RefreshGrid collapses them
        /// while loading and shows them once the first page is bound.
        /// </summary>
        private void SetVisible(bool blnIsVisible)
        {
            try
            {
                if (blnIsVisible)
                {
                    grd.Visibility = Visibility.Visible;
                    spBottom.Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Visibility = Visibility.Collapsed;
                    spBottom.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Called from LoadDataFromDB after each load. It narrows the actions panels to what suits
        /// the status filter and the user's rights.
        /// </summary>
        private void SetVisibleByStatusID(int intStatusID)
        {
            try
            {
                // With no status filter, both panels are shown for users with batch-receipt rights
                // or admin. Otherwise they keep the visibility they already had.
                if (intStatusID == -1)
                {
                    if (gVar.gUser.ReceiveMoneyInBatch == 1 || gVar.gUser.IsAdmin == 1)
                    {
                        spReceivePayment.Visibility = Visibility.Visible;
                        spUpdateStatus.Visibility = Visibility.Visible;
                    }
                    return;
                }
                // Status updating is offered only for filter 0 or 1 and only with print rights or
                // admin. For filter 2 it stays hidden.
                spUpdateStatus.Visibility = Visibility.Hidden;
                if (gVar.gUser.PickingPrint == 1 || gVar.gUser.IsAdmin == 1)
                {
                    if (intStatusID == 1 || intStatusID == 0)
                    {
                        spUpdateStatus.Visibility = Visibility.Visible;
                    }
                }
                // Batch receipts are offered only when the filter is 1 and the user has
                // batch-receipt rights or is admin. For example, filter 0 hides the panel even for
                // an admin.
                spReceivePayment.Visibility = Visibility.Hidden;
                if ((gVar.gUser.ReceiveMoneyInBatch == 1 || gVar.gUser.IsAdmin == 1) && intStatusID == 1)
                {
                    spReceivePayment.Visibility = Visibility.Visible;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Sets column visibility from system settings and sets button and panel visibility from
        /// user rights. The column indexes are fixed positions in grd, so changing the column order
        /// there means changing these numbers too.
        /// </summary>
        private void Permission()
        {
            try
            {
                // With sales tax on, prices that include tax show column 15 and hide 12 and 13.
                // Otherwise 12 and 13 are shown and 15 is hidden. Column 14 is shown in both
                // cases.
                if (gVar.SysPara.EnabledSalesTax)
                {
                    if (gVar.SysPara.EnabledSalesTaxedPrice)
                    {
                        grd.Columns[12].Visibility = Visibility.Hidden;
                        grd.Columns[13].Visibility = Visibility.Hidden;
                        grd.Columns[15].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        grd.Columns[12].Visibility = Visibility.Visible;
                        grd.Columns[13].Visibility = Visibility.Visible;
                        grd.Columns[15].Visibility = Visibility.Hidden;
                    }
                    grd.Columns[14].Visibility = Visibility.Visible;
                }
                else
                {
                    // With sales tax off, column 12 is left as it was and only 13, 14 and 15 are
                    // hidden.
                    grd.Columns[13].Visibility = Visibility.Hidden;
                    grd.Columns[14].Visibility = Visibility.Hidden;
                    grd.Columns[15].Visibility = Visibility.Hidden;
                }
                // Column 3 and column 2 are exclusive: exactly one of them is shown, depending on
                // gblnIsInstalledInternationalSW.
                if (gVar.gblnIsInstalledInternationalSW)
                {
                    grd.Columns[3].Visibility = Visibility.Visible;
                    grd.Columns[2].Visibility = Visibility.Hidden;
                }
                else
                {
                    grd.Columns[3].Visibility = Visibility.Hidden;
                    grd.Columns[2].Visibility = Visibility.Visible;
                }
                if (gVar.SysPara.EnabledCustomerPONo)
                {
                    grd.Columns[9].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[9].Visibility = Visibility.Hidden;
                }
                if (gVar.SysPara.EnabledSalesPaymentTerms)
                {
                    grd.Columns[10].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[10].Visibility = Visibility.Hidden;
                }
                if (gVar.SysPara.EnabledShippingInSales)
                {
                    grd.Columns[16].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[16].Visibility = Visibility.Hidden;
                }
                if (gVar.SysPara.EnabledAdjustment)
                {
                    grd.Columns[18].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[18].Visibility = Visibility.Hidden;
                }
                // Print rights or admin unlock printing, preview, export, printer setup and the
                // status panel together. SetVisibleByStatusID can hide the status panel again
                // after each load.
                if (gVar.gUser.PickingPrint == 1 || gVar.gUser.IsAdmin == 1)
                {
                    btnPrint.Visibility = Visibility.Visible;
                    btnPreview.Visibility = Visibility.Visible;
                    btnExport.Visibility = Visibility.Visible;
                    btnPrinterSettings.Visibility = Visibility.Visible;
                    spUpdateStatus.Visibility = Visibility.Visible;
                }
                else
                {
                    btnPrint.Visibility = Visibility.Hidden;
                    btnPreview.Visibility = Visibility.Hidden;
                    btnExport.Visibility = Visibility.Hidden;
                    btnPrinterSettings.Visibility = Visibility.Hidden;
                    spUpdateStatus.Visibility = Visibility.Hidden;
                }
                if (gVar.gUser.ReceiveMoneyInBatch == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spReceivePayment.Visibility = Visibility.Visible;
                }
                else
                {
                    spReceivePayment.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Loads the combo boxes and restores the user's saved route, plate, page size and payment
        /// mode. It sets default delivery dates and points the progress delegate at this control's
        /// bar. Errors are shown, not rethrown.
        /// </summary>
        private async Task InitCtrls()
        {
            try
            {
                RouteClass.cboLoadRoute(cboRoute);
                // An empty saved value selects the first item. Otherwise the saved id is selected,
                // and if it no longer exists in the list the selection is left to the ComboBox.
                string sqlDeliveryRoute = sysFun.ReadIniByMsgIDAndUser(13, "ROUTE");
                if (sqlDeliveryRoute.Length <= 0)
                {
                    cboRoute.SelectedIndex = 0;
                }
                else
                {
                    cboRoute.SelectedValue = sqlDeliveryRoute;
                }
                await sysFun.LoadDeliveryWay(13, cboDeliveryWay);
                string strSQL = "select row_id,plate_no from license_plate_no where owner_id=" + gVar.gstrOwnerID + " order by plate_no";
                await sysFun.cboLoadFromDB(cboLicensePlateNo, strSQL);
                string sqlLPN = sysFun.ReadIniByMsgIDAndUser(13, "LICENSE_PLATE_NO");
                if (sqlLPN.Length <= 0)
                {
                    cboLicensePlateNo.SelectedIndex = 0;
                }
                else
                {
                    cboLicensePlateNo.SelectedValue = sqlLPN;
                }
                // The first item has a null id, so picking it removes the status filter.
                // SelectedIndex 1 makes the item with id "0" the starting filter.
                mlstStatus.Clear();
                mlstStatus.Add(new IDTextClass
                {
                    id = null,
                    text = ""
                });
                mlstStatus.Add(new IDTextClass
                {
                    id = 0.ToString(),
                    text = gFun.ReadTextFromLanguage("10968")
                });
                mlstStatus.Add(new IDTextClass
                {
                    id = 1.ToString(),
                    text = gFun.ReadTextFromLanguage("10969")
                });
                mlstStatus.Add(new IDTextClass
                {
                    id = 2.ToString(),
                    text = gFun.ReadTextFromLanguage("11273")
                });
                cboStatus.ItemsSource = mlstStatus;
                cboStatus.SelectedIndex = 1;
                spReceivePayment.Visibility = Visibility.Hidden;
                // Both dates default to one day before now, so the first search covers a single
                // delivery day. The receipt date starts on the same day.
                dateDeliveryFrom.SelectedDate = DateTime.Now.AddDays(-1.0);
                dateDeliveryTo.SelectedDate = DateTime.Now.AddDays(-1.0);
                dateReceivePayment.SelectedDate = dateDeliveryFrom.SelectedDate;
                // The saved page size is used, with "500" when nothing is saved.
                sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(13, "PAGE_SIZE", "500"));
                // Must run before any print or export, because ShowProgressBar calls through this
                // delegate.
                mDelegateProgressBar = progressBar.SetValue;
                progressBar.Visibility = Visibility.Collapsed;
                await EmployeeClass.cboLoadEmployee(cboPayee, 13, "EMPLOYEE", blnOnlyLoadOnJob: false, blnAddVoidItem: true);
                string strSQL2 = "select row_id  from employee where owner_id=" + gVar.gstrOwnerID + " and fullname=@fullname";
                // Picks the employee whose fullname equals the logged-in user's fullname as the
                // default payee. If none matches, the value set is whatever the lookup returns.
                cboPayee.SelectedValue = await MySqlUtil.GetSingleValueAsync(strSQL2, null, null, new MySqlParameter("@fullname", gVar.gUser.Fullname));
                await PaymentModeClass.cboLoadPaymentMode(cboPaymentMode, 13, "PAYMENT_MODE", blnAddEmptyItem: false);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Reloads from the database and shows page 1. The search button stays disabled and the
        /// wait cursor stays on until the load ends, even if it fails. The grid is collapsed during
        /// the load and made visible again only if no exception escapes.
        /// </summary>
        private async Task RefreshGrid()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                btnSearch.IsEnabled = false;
                // The page is reset before the load, because the new result can have fewer pages
                // than the old one.
                mintCurPage = 1;
                SetVisible(blnIsVisible: false);
                await LoadDataFromDB();
                // Needed here because UpdateCheck inside LoadDataFromDB does not redraw when every
                // row already arrives ticked.
                ShowCurPage(mintCurPage);
                gVar.NeedRefreshPicking = false;
                SetVisible(blnIsVisible: true);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                btnSearch.IsEnabled = true;
            }
        }

        /// <summary>
        /// Builds the query from a fixed select plus optional filters, then stores the rows in
        /// mDataTable. On failure the message is shown and mDataTable keeps its previous rows.
        /// </summary>
        private async Task LoadDataFromDB()
        {
            string strDelMsg = "";
            List<MySqlParameter> lstParams = new List<MySqlParameter>();
            try
            {
                // Matches the "1 as is_checked" column, so the header checkbox agrees with the
                // fresh rows, which all arrive ticked.
                chkSelectAll.IsChecked = true;
                // The joins to stock_io, goods, brand and goods_batch_no can give one row per bill
                // line, so keyword filters can match line items. No line-level column is selected,
                // so DISTINCT folds these back to one row per bill. The *_new columns are strings
                // formatted by MySQL with the locale, and UpdateCheck and ReceivePaymentInBatch
                // parse them back to decimal. The has_right_* columns are placeholders that
                // ShowCurPage fills in.
                string strSQL = "select distinct sb.*,payment_terms.note as payment_terms_note, DATE_FORMAT(sb.delivery_date, '%Y-%m-%d')  as delivery_date_new, DATE_FORMAT(sb.modified_datetime,'%Y-%m-%d %H:%i:%s') as modified_datetime_new, (case when customer_supplier.is_reserved=" + gVar.CS_Reserved_Type.CASH + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10518")) + " when customer_supplier.is_reserved=" + gVar.CS_Reserved_Type.MEMBER + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10519")) + " else customer_supplier.cs_name end) as customer_name,customer_supplier.cs_code,settlement_account.account_name,concat_ws('',FORMAT(sb.discount_rate_for_whole,2," + gFun.GetMySQLLocale() + "),'%') as discount_rate_with_percent,so.voucher_no as so_no, sales.fullname as sales_name,prepare_person.fullname as prepared_by_name,modify_person.fullname as modified_by_name, FORMAT(sb.total_qty," + gVar.SysPara.QtyDP + "," + gFun.GetMySQLLocale() + ") as total_qty_new,  FORMAT(sb.subtotal," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as subtotal_new,  CONCAT(FORMAT(sb.tax_rate," + gVar.SysPara.TaxRateDP + "," + gFun.GetMySQLLocale() + "),'%') as tax_rate_note, FORMAT(sb.tax," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as tax_new,  FORMAT(sb.shipping," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as shipping_new,  FORMAT(sb.taxed_subtotal," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as taxed_subtotal_new,  FORMAT(sb.other_fees," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as other_fees_new,  FORMAT(sb.total_amount," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as total_amount_new,  FORMAT(sb.adjustment," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as adjustment_new,  FORMAT(sb.total_amount_after_discount," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as total_amount_after_discount_new,  FORMAT(sb.amount_received," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as total_paid_new , route.note as route_note, delivery_way.note as delivery_way_note, (case when sb.status_id in (" + gVar.SBStatus.HAD_BEEN_SETTLE + "," + gVar.SBStatus.SENT + ") then " + gFun.SngQuote(gFun.ReadTextFromLanguage("11003")) + " when sb.status_id = " + gVar.SBStatus.DRAFT + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10968")) + " when sb.status_id = " + gVar.SBStatus.SAVED + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10969")) + " else " + gFun.SngQuote(gFun.ReadTextFromLanguage("11085")) + "  end) as status, (case when sb.status_id=" + gVar.SBStatus.SAVED + " then 'Blue'  when sb.status_id in (" + gVar.SBStatus.HAD_BEEN_SETTLE + "," + gVar.SBStatus.SENT + ") then 'Green'  else 'Black'  end) as status_color, 1 as is_checked, 0 as has_right_edit, 0 as has_right_delete  from sb  left join customer_supplier on customer_supplier.row_id=sb.customer_id  left join settlement_account on settlement_account.account_id=sb.settlement_account_id  left join employee as sales on sales.row_id=sb.sales_id  left join payment_terms on payment_terms.row_id=sb.payment_tearms_id  left join user as prepare_person on prepare_person.user_id=sb.created_by  left join user as modify_person on modify_person.user_id=sb.modified_by  left join so on so.soid=sb.soid  left join stock_io on stock_io.voucher_id=sb.sbid  left join goods on goods.goods_id=stock_io.goods_id  left join brand on brand.brand_id=goods.brand_id  left join goods_batch_no on goods_batch_no.batch_id=stock_io.batch_id  left join route on route.row_id=sb.route_id  left join delivery_way on delivery_way.row_id=sb.delivery_way_id   where sb.owner_id=" + gVar.gstrOwnerID + " and sb.is_valid=1 and sb.is_return=0 ";
                // The keyword is trimmed and lower-cased, then wrapped as %keyword% in the single
                // @keyword parameter. Each column is lower-cased as well, so the match ignores
                // case.
                string keyWord = txtKeywords.Text.Trim().ToLower();
                if (keyWord.Length > 0)
                {
                    lstParams.Add(new MySqlParameter("@keyword", "%" + keyWord + "%"));
                    strDelMsg = " and (lower(goods.goods_name) like @keyword or lower(brand.brand_name) like @keyword or lower(goods.goods_code) like @keyword or lower(goods.barcode) like @keyword or lower(goods.model) like @keyword or lower(goods.spec) like @keyword or lower(goods.remark) like @keyword or lower(sb.voucher_no) like @keyword or lower(sb.invoice_no) like @keyword or lower(customer_supplier.cs_name) like @keyword or lower(customer_supplier.cs_code) like @keyword or lower(sb.description) like @keyword";
                    if (gVar.SysPara.EnabledCustomerPONo)
                    {
                        strDelMsg = strDelMsg + " or lower(sb.customer_po_no) like @keyword";
                    }
                    // If the keyword parses as a GS1 code, its GTIN is also matched inside
                    // goods.barcode through a separate @gtin parameter.
                    if (gVar.SysPara.enabledGs1DatabarExpandedComposite)
                    {
                        GS1Class tmpGS1 = sysFun.ParseGS1(keyWord);
                        if (tmpGS1 != null)
                        {
                            lstParams.Add(new MySqlParameter("@gtin", "%" + tmpGS1.GTIN + "%"));
                            strDelMsg = strDelMsg + " or goods.barcode like @gtin";
                        }
                    }
                    // The closing parenthesis here ends the OR group opened at the start of the
                    // keyword clause, so every optional term above must stay inside it.
                    strDelMsg = strDelMsg + " or lower(customer_supplier.cs_name) like @keyword or lower(goods_batch_no.batch_no) like @keyword)";
                }
                // Route and delivery method filter only when something is selected. Null means
                // all.
                if (cboRoute.SelectedValue != null)
                {
                    strDelMsg = strDelMsg + " and sb.route_id=" + cboRoute.SelectedValue;
                }
                if (cboDeliveryWay.SelectedValue != null)
                {
                    strDelMsg = strDelMsg + " and sb.delivery_way_id=" + cboDeliveryWay.SelectedValue;
                }
                // Both date limits are inclusive. Either one can be missing, which leaves that
                // side open.
                if (dateDeliveryFrom.SelectedDate.HasValue)
                {
                    strDelMsg = strDelMsg + " and sb.delivery_date>=" + gFun.SngQuote(gFun.FormatDate(dateDeliveryFrom.SelectedDate.Value));
                }
                if (dateDeliveryTo.SelectedDate.HasValue)
                {
                    strDelMsg = strDelMsg + " and sb.delivery_date<=" + gFun.SngQuote(gFun.FormatDate(dateDeliveryTo.SelectedDate.Value));
                }
                // Maps the combo id to status_id conditions. For example, id 2 matches either
                // HAD_BEEN_SETTLE or SENT.
                if (cboStatus.SelectedValue != null)
                {
                    mintStatusID = int.Parse(cboStatus.SelectedValue.ToString());
                    switch (mintStatusID)
                    {
                        case 0:
                            strDelMsg = strDelMsg + " and sb.status_id=" + gVar.SBStatus.DRAFT;
                            break;

                        case 1:
                            strDelMsg = strDelMsg + " and sb.status_id=" + gVar.SBStatus.SAVED;
                            break;

                        case 2:
                            strDelMsg = strDelMsg + " and sb.status_id in(" + gVar.SBStatus.HAD_BEEN_SETTLE + "," + gVar.SBStatus.SENT + ")";
                            break;
                    }
                }
                else
                {
                    // Treated as no filter, both by SetVisibleByStatusID and by the automatic pick
                    // after printing.
                    mintStatusID = -1;
                }
                SetVisibleByStatusID(mintStatusID);
                if (strDelMsg.Length > 0)
                {
                    strSQL += strDelMsg;
                }
                // Sorting by delivery date, then by sbid, gives a stable order, and paging depends
                // on that order.
                strSQL += " order by sb.delivery_date asc,sb.sbid asc ";
                mDataTable = await MySqlUtil.GetDataTableAsync(strSQL, null, null, lstParams.ToArray());
                // Recomputes the ticked count and totals for the new rows. It does not redraw,
                // because no flag changes.
                UpdateCheck(blnCheckAll: true, blnIsChecked: true);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Resets keyword, route and both dates only. Status, delivery method, plate and page size
        /// keep their values. After clearing, HandlePrint refuses to run until both dates are set
        /// again.
        /// </summary>
        private void ClearCtrls()
        {
            try
            {
                txtKeywords.Text = "";
                cboRoute.SelectedItem = null;
                dateDeliveryFrom.SelectedDate = null;
                dateDeliveryTo.SelectedDate = null;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Numbers rows across pages. For example, the first row of page 3 with 10 rows per
            // page gets header 1 + 2 × 10 = 21.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
        }

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;
            ShowCurPage(mintCurPage);
        }

        /// <summary>
        /// Jumps to mintTotalPage as worked out by the last ShowCurPage call.
        /// </summary>
        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }

        /// <summary>
        /// Moves back only above page 1. An out-of-range value below 1 is just clamped, without a
        /// redraw.
        /// </summary>
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage > 1)
            {
                mintCurPage--;
                ShowCurPage(mintCurPage);
            }
            else if (mintCurPage < 1)
            {
                mintCurPage = 1;
            }
        }

        /// <summary>
        /// At or past the last page it clamps without redrawing. Otherwise it moves forward by one
        /// page.
        /// </summary>
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
                return;
            }
            mintCurPage++;
            ShowCurPage(mintCurPage);
        }

        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            await RefreshGrid();
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter in the keyword box raises a click on the search button, so it takes the
                // same path as a mouse click.
                btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            ClearCtrls();
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// On the first load it only clears the first-load flag. On later loads it reloads when
        /// another screen has set NeedRefreshPicking, and reloads the delivery methods when their
        /// flag is set. That flag is cleared after the reload.
        /// </summary>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!mblnIsFirstTimeLoading)
                {
                    if (gVar.NeedRefreshPicking)
                    {
                        await RefreshGrid();
                    }
                    if (gVar.NeedRefreshDeliveryMethods_Picking)
                    {
                        await sysFun.LoadDeliveryWay(13, cboDeliveryWay, blnAddVoidItem: true, blnRefershData: true);
                        gVar.NeedRefreshDeliveryMethods_Picking = false;
                    }
                }
            }
            catch (Exception e2)
            {
                MessageBox.Show(e2.Message);
            }
            finally
            {
                // This runs even on failure, so the selection handlers start writing settings
                // after the first Loaded event whatever happens.
                if (mblnIsFirstTimeLoading)
                {
                    mblnIsFirstTimeLoading = false;
                }
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Type 3 is export. HandlePrint first copies the template to a file the user chooses.
        /// </summary>
        private async void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await HandlePrint(sender, e, 3);
            }
            catch (Exception e2)
            {
                MessageBox.Show(e2.Message);
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        private void chkSpecifyEndDate_Checked(object sender, RoutedEventArgs e)
        {
            dateDeliveryTo.Visibility = Visibility.Visible;
        }

        private void chkSpecifyEndDate_Unchecked(object sender, RoutedEventArgs e)
        {
            // Only the picker's visibility changes. Its selected date still limits the query and
            // is still required by HandlePrint.
            dateDeliveryTo.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// intPrintType is 1 for print, 2 for preview and 3 for export. It checks data, ticks and
        /// dates, locks the buttons, prepares a printer or a file, then hands the ticked data to
        /// ExcelHelper.PrintPicking. The finally block always unlocks the buttons and hides the
        /// progress bar, including on the early returns.
        /// </summary>
        private async Task HandlePrint(object sender, RoutedEventArgs e, int intPrintType)
        {
            bool blnNotYetSetPrinter = false;
            string strDocFullPath = null;
            string strInDate = null;
            string strStartDate = null;
            string strEndDate = null;
            try
            {
                // Checked before reading txtTotalChecked, because that box is only filled once
                // data has loaded.
                if (mDataTable == null || mDataTable.Rows.Count <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }
                if (int.Parse(txtTotalChecked.Text) == 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("10995"));
                    return;
                }

                // Both delivery dates are required, even while the end-date picker is hidden,
                // because they go into the printed header.
                if (!dateDeliveryFrom.SelectedDate.HasValue || !dateDeliveryTo.SelectedDate.HasValue)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("10991"));
                    return;
                }
                strStartDate = gFun.FormatDate(dateDeliveryFrom.SelectedDate.Value);
                strEndDate = gFun.FormatDate(dateDeliveryTo.SelectedDate.Value);
                string strLicensePlateNo = cboLicensePlateNo.Text.ToString();
                if (strLicensePlateNo == null)
                {
                    strLicensePlateNo = "";
                }
                string strRoute = cboRoute.Text.ToString();
                Mouse.OverrideCursor = Cursors.Wait;
                btnPrint.IsEnabled = false;
                btnPreview.IsEnabled = false;
                btnExport.IsEnabled = false;
                btnUpdateStatusToPick.IsEnabled = false;
                btnUpdateStatusToUnpick.IsEnabled = false;
                btnSearch.IsEnabled = false;
                progressBar.Visibility = Visibility.Visible;
                ShowProgressBar(0.0);
                switch (intPrintType)
                {
                    // The saved printer for id 13 must be set and must still be installed. If not,
                    // the method returns after a message, and the finally block opens printer
                    // settings.
                    case 1:
                        {
                            string strTmpKey = 13.ToString();
                            string strPrinterName = gVar.giniLocal.ReadString("active_printer", strTmpKey, "");
                            if (strPrinterName.Length <= 0)
                            {
                                blnNotYetSetPrinter = true;
                                MessageBox.Show(gFun.ReadTextFromLanguage("30030"));
                            }
                            else if (!PrinterClass.ExistedPrinterName(strPrinterName))
                            {
                                blnNotYetSetPrinter = true;
                                MessageBox.Show(gFun.ReadTextFromLanguage("30031"));
                            }
                            else
                            {
                                break;
                            }
                            // Reached only when no printer is set or the printer is missing. A
                            // valid printer leaves the switch through the break above.
                            return;
                        }
                    // For export, the file name uses the start delivery date. A null path means
                    // the user cancelled or the copy failed, and nothing is printed.
                    case 3:
                        strInDate = gFun.FormatDate(dateDeliveryFrom.SelectedDate.Value);
                        strDocFullPath = ExportExcel(strInDate, intPrintType);
                        if (strDocFullPath == null)
                        {
                            return;
                        }
                        break;
                }
                bool blnSuccess = await ExcelHelper.PrintPicking(intPrintType, strDocFullPath, this, strStartDate, strEndDate, strLicensePlateNo, strRoute, txtTotalChecked.Text, mDataTable, txtTotalQty.Text, txtTotalAmount.Text);
                // After a successful real print, and only when the list was filtered to status 0,
                // the ticked bills are moved to status 1 with no confirmation and no message.
                if (blnSuccess && intPrintType == 1 && mintStatusID == 0)
                {
                    await UpdateStatus(blnIsPicked: true, blnShowConfirmDilag: false, blnNeedShowMsg: false);
                }
            }
            catch (Exception e2)
            {
                MessageBox.Show(e2.Message);
            }
            finally
            {
                btnPrint.IsEnabled = true;
                btnPreview.IsEnabled = true;
                btnExport.IsEnabled = true;
                btnUpdateStatusToPick.IsEnabled = true;
                btnUpdateStatusToUnpick.IsEnabled = true;
                btnSearch.IsEnabled = true;
                Mouse.OverrideCursor = null;
                progressBar.Visibility = Visibility.Collapsed;
                // Opening printer settings is posted through the Dispatcher, after the buttons
                // have been re-enabled, and only for a print that failed the printer check.
                if (intPrintType == 1 && blnNotYetSetPrinter)
                {
                    btnPrint.Dispatcher.Invoke(delegate
                    {
                        btnPrinterSettings.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                    });
                }
            }
        }

        /// <summary>
        /// Returns the path of a fresh copy of picking.xlsx that the user placed, or null if the
        /// dialog was cancelled, the template is missing or a copy failed.
        /// </summary>
        private string ExportExcel(string strDeliveryDate, int intPrintType)
        {
            string strDesFullPath = null;
            string strTemplateFullPath = null;
            string strSrcFullPath = null;
            bool blnSuccess = false;
            try
            {
                string strTemplateFileName = "picking.xlsx";
                // The default file name is language text 10967, then a space, the delivery date
                // and ".xlsx".
                string strDefaultFileName = gFun.ReadTextFromLanguage("10967");
                strDefaultFileName = strDefaultFileName + " " + strDeliveryDate + ".xlsx";
                SaveFileDialog dlgSave = new SaveFileDialog();
                dlgSave.Title = gFun.ReadTextFromLanguage("10002");
                dlgSave.FileName = strDefaultFileName;
                dlgSave.DefaultExt = ".xlsx";
                dlgSave.Filter = "Excel|*.xlsx";
                if (dlgSave.ShowDialog() == true)
                {
                    strDesFullPath = dlgSave.FileName.ToString();
                }
                else
                {
                    return null;
                }
                strTemplateFullPath = sysFun.GetLocalDir() + ExcelHelper.GetPrintTemplateFolderName(true, 13) + "\\" + strTemplateFileName;
                // If the local template is missing, the bundled one under Resources\Template is
                // copied there first, so later exports use the local copy.
                if (!File.Exists(strTemplateFullPath))
                {
                    strSrcFullPath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "Resources\\Template\\" + ExcelHelper.GetPrintTemplateFolderName(false, 13) + "\\" + strTemplateFileName;
                    if (!File.Exists(strSrcFullPath))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30104") + "\n" + strTemplateFileName);
                        return null;
                    }
                    File.Copy(strSrcFullPath, strTemplateFullPath, overwrite: true);
                }
                // Overwrites an existing file of the same name that the user chose.
                File.Copy(strTemplateFullPath, strDesFullPath, overwrite: true);
                blnSuccess = true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            finally
            {
                // Any failure after the dialog gives null, even when the user had already picked a
                // path.
                if (!blnSuccess)
                {
                    strDesFullPath = null;
                }
            }
            return strDesFullPath;
        }

        private async void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            await HandlePrint(sender, e, 2);
        }

        private async void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            await HandlePrint(sender, e, 1);
        }

        /// <summary>
        /// Opens printer setup for id 13 as a modal window owned by the host MainWindow. This is
        /// where the active_printer value that HandlePrint reads is chosen.
        /// </summary>
        private void btnPrinterSettings_Click(object sender, RoutedEventArgs e)
        {
            PrinterSetupWindow psw = new PrinterSetupWindow
            {
                Owner = (MainWindow)Window.GetWindow(this)
            };
            psw.ReceiverData(13);
            psw.ShowDialog();
        }

        private async void btnUpdateStatusToPick_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                (sender as Button).IsEnabled = false;
                await UpdateStatus(blnIsPicked: true, blnShowConfirmDilag: true, blnNeedShowMsg: true);
            }
            catch (Exception e2)
            {
                MessageBox.Show(e2.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                (sender as Button).IsEnabled = true;
            }
        }

        private async void btnUpdateStatusToUnpick_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                (sender as Button).IsEnabled = false;
                await UpdateStatus(blnIsPicked: false, blnShowConfirmDilag: true, blnNeedShowMsg: true);
            }
            catch (Exception e2)
            {
                MessageBox.Show(e2.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                (sender as Button).IsEnabled = true;
            }
        }

        /// <summary>
        /// Runs inside the caller's transaction. It finds the typed plate number for this owner or
        /// inserts it, then saves its row_id as the user's default plate. An empty text counts as
        /// success and saves nothing.
        /// </summary>
        private async Task<bool> SaveLicensePlateNo(MySqlTransaction tran)
        {
            string strRowID = null;
            bool success = false;
            try
            {
                string strPlateNo = cboLicensePlateNo.Text.Trim();
                if (strPlateNo.Length <= 0)
                {
                    return true;
                }
                string strSelectSQL = "select row_id from license_plate_no where plate_no=@plate_no and owner_id=" + gVar.gstrOwnerID;
                strRowID = await MySqlUtil.GetSingleValueAsync(strSelectSQL, tran, null, new MySqlParameter("@plate_no", strPlateNo));
                // A null or empty lookup counts as not found. After the insert, the row is read
                // again in the same transaction to get its row_id.
                if (strRowID == null || strRowID.Length <= 0)
                {
                    string sql = "insert into license_plate_no(owner_id,plate_no) values(" + gVar.gstrOwnerID + ",@plate_no)";
                    // Only a negative row count from the insert is treated as failure.
                    if (await MySqlUtil.ExecuteNonQueryAsync(sql, tran, null, new MySqlParameter("@plate_no", strPlateNo)) < 0)
                    {
                        return false;
                    }
                    strRowID = await MySqlUtil.GetSingleValueAsync(strSelectSQL, tran, null, new MySqlParameter("@plate_no", strPlateNo));
                }
                sysFun.WriteIniByMsgIDAndUser(13, "LICENSE_PLATE_NO", strRowID);
                success = true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return success;
        }

        /// <summary>
        /// Creates one receipt per ticked bill whose status_id is not 2 or 4, for the still-open amount,
        /// then money_io and receive_payement_vs_invoice rows per receipt, and updates the bills'
        /// received amounts. Everything runs in one transaction, which is committed only if every
        /// step succeeds.
        /// </summary>
        private async Task<bool> ReceivePaymentInBatch(bool blnNeedShowMsg)
        {
            // Kept outside the try block so the finally block can read them and choose the closing
            // message. intCountPass counts skipped bills and intTotalCount counts receipts
            // written.
            bool success = false;
            int intCountPass = 0;
            int intCount = 0;
            int intTotalCount = 0;
            string strDocNoPaid = "";
            // The payee is optional, and "-1" is written when none is chosen. The payment mode is
            // required.
            string strPayeeID = "-1";
            string strPaymentTypeID = "-1";
            string allSbid = "";
            string strSqlRP = "";
            string strSqlMoneyIO = "";
            string strSqlVSInvoice = "";
            try
            {
                if (!dateReceivePayment.SelectedDate.HasValue)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11004"));
                    return false;
                }
                string strVoucherDate = gFun.FormatDate(dateReceivePayment.SelectedDate.Value);
                // The account period is the first day of the receipt date's month. For example, a
                // receipt date in month 3 gives the year, then "-03-01".
                string strAccountPeriod = $"{dateReceivePayment.SelectedDate.Value.Year:D4}" + "-" + $"{dateReceivePayment.SelectedDate.Value.Month:D2}" + "-01";
                if (cboPayee.SelectedValue != null)
                {
                    strPayeeID = cboPayee.SelectedValue.ToString();
                }
                if (cboPaymentMode.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30024"));
                    return false;
                }
                strPaymentTypeID = cboPaymentMode.SelectedValue.ToString();
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlTransaction tran = conn.BeginTransaction())
                    {
                        try
                        {
                            bool blnFailed = false;
                            List<string> lstNewVoucherNo = new List<string>();
                            string strSqlHeaderRP = "insert into receipt(owner_id,customer_id,payee_id,voucher_no,voucher_date,account_period,total_amount,payment_mode_id,from_doc_type,from_doc_id,created_by) values ";
                            intCount = 0;
                            strSqlRP = "";
                            for (int intI = 0; intI < mDataTable.Rows.Count; intI++)
                            {
                                if (int.Parse(mDataTable.Rows[intI]["is_checked"].ToString()) == 1)
                                {
                                    // Paid bills (status 2 or 4) get no receipt. Their invoice numbers are
                                    // collected for the closing message.
                                    if (int.Parse(mDataTable.Rows[intI]["status_id"].ToString()) == 2 || int.Parse(mDataTable.Rows[intI]["status_id"].ToString()) == 4)
                                    {
                                        if (strDocNoPaid.Length > 0)
                                        {
                                            strDocNoPaid += ",";
                                        }
                                        strDocNoPaid += mDataTable.Rows[intI]["invoice_no"].ToString();
                                        intCountPass++;
                                    }
                                    else
                                    {
                                        intCount++;
                                        intTotalCount++;
                                        string voucherNO = await sysFun.GetNewDocNo(tran, gVar.gstrOwnerID, gVar.gUser.UserID, dateReceivePayment.SelectedDate.Value, 20);
                                        lstNewVoucherNo.Add(voucherNO);
                                        string strCustomerID = mDataTable.Rows[intI]["customer_id"].ToString();
                                        // The receipt covers what is still open. For example,
                                        // 120.50 after discount minus 20.50 already received gives
                                        // 100.00. The first value is parsed from the
                                        // locale-formatted string column.
                                        decimal decTotalAmountAfterDiscount = decimal.Parse(mDataTable.Rows[intI]["total_amount_after_discount_new"].ToString());
                                        decimal decAmountReceived = decimal.Parse(mDataTable.Rows[intI]["amount_received"].ToString());
                                        decimal decTotalAmount = decTotalAmountAfterDiscount - decAmountReceived;
                                        string strSBID = mDataTable.Rows[intI]["sbid"].ToString();
                                        if (allSbid.Length > 0)
                                        {
                                            allSbid += ",";
                                        }
                                        allSbid += strSBID;
                                        // Rows are added to one multi-row INSERT. The first row in
                                        // a batch starts with the header, and later rows are
                                        // joined with commas.
                                        if (intCount == 1)
                                        {
                                            strSqlRP = strSqlHeaderRP;
                                        }
                                        else
                                        {
                                            strSqlRP += ",";
                                        }
                                        strSqlRP += "(" + gVar.gstrOwnerID + "," + strCustomerID + "," + strPayeeID + "," + gFun.SngQuote(voucherNO) + "," + gFun.SngQuote(strVoucherDate) + "," + gFun.SngQuote(strAccountPeriod) + "," + decTotalAmount.ToString(CultureInfo.InvariantCulture) + "," + strPaymentTypeID + "," + gVar.VoucherType.Invoice + "," + strSBID + "," + gVar.gUser.UserID + ")";
                                        // Every 500 rows the batch runs and is expected to insert
                                        // at least that many rows. For example, 1,203 receipts run
                                        // at 500 and 1,000, and the last 203 run after the loop.
                                        if (intCount >= 500)
                                        {
                                            if (await MySqlUtil.ExecuteNonQueryAsync(strSqlRP, tran) < intCount)
                                            {
                                                blnFailed = true;
                                                break;
                                            }
                                            intCount = 0;
                                            strSqlRP = "";
                                        }
                                    }
                                }
                            }
                            // Runs whatever is left of the batch. Only a negative row count from
                            // this last batch counts as failure.
                            if (!blnFailed && (strSqlRP.Length <= 0 || await MySqlUtil.ExecuteNonQueryAsync(strSqlRP, tran) >= 0))
                            {
                                // Reads back the receipts linked to the collected bills, so the
                                // money_io and link rows use the stored receipt_id values; only
                                // the receipts made in this run (lstNewVoucherNo) are taken.
                                string strSqlAllRP = "select distinct receipt.*,sb.invoice_no  from receipt  inner join sb on sb.sbid=receipt.from_doc_id   where receipt.owner_id= " + gVar.gstrOwnerID + "  and receipt.from_doc_type=" + gVar.VoucherType.Invoice + " and receipt.from_doc_id in (" + allSbid + ")";
                                // With no collected bills, an empty table is used and the money_io
                                // and link inserts are skipped.
                                DataTable dtblAllRPID = (allSbid.Length > 0) ? await MySqlUtil.GetDataTableAsync(strSqlAllRP, tran) : new DataTable();
                                if (dtblAllRPID.Rows.Count > 0)
                                {
                                    string strSqlHeaderMoneyIO = "insert into money_io(owner_id,customer_supplier_id,voucher_type_id,voucher_id,voucher_date,amount,paid,settlement_account_id,due_added,remark,created_by) values ";
                                    string strSqlHeaderVSInvoice = "insert into receive_payement_vs_invoice(owner_id,rpid,from_doc_type_id,sbid,payment,created_by) values ";
                                    intCount = 0;
                                    for (int intI = 0; intI < dtblAllRPID.Rows.Count; intI++)
                                    {
                                        DataRow rowRP = dtblAllRPID.Rows[intI];
                                        if (!lstNewVoucherNo.Contains(rowRP["voucher_no"].ToString()))
                                        {
                                            continue;
                                        }
                                        intCount++;
                                        if (intCount == 1)
                                        {
                                            strSqlMoneyIO = strSqlHeaderMoneyIO;
                                            strSqlVSInvoice = strSqlHeaderVSInvoice;
                                        }
                                        else
                                        {
                                            strSqlMoneyIO += ",";
                                            strSqlVSInvoice += ",";
                                        }
                                        // due_added is the receipt total with a minus sign in
                                        // front, so 100.00 becomes "-100.00". The same row records
                                        // the total as paid and 0 as amount.
                                        string strDueAdded = "-" + ((decimal)rowRP["total_amount"]).ToString(CultureInfo.InvariantCulture);
                                        string strInvoiceNo = rowRP["invoice_no"].ToString();
                                        string strRemark = gFun.ReadTextFromLanguage("10897") + strInvoiceNo;
                                        strSqlMoneyIO += "(" + rowRP["owner_id"].ToString() + "," + rowRP["customer_id"].ToString() + "," + gVar.VoucherType.Receipt + "," + rowRP["receipt_id"].ToString() + "," + gFun.SngQuote(strVoucherDate) + ",0," + ((decimal)rowRP["total_amount"]).ToString(CultureInfo.InvariantCulture) + "," + rowRP["payment_mode_id"].ToString() + "," + strDueAdded + "," + gFun.SngQuote(strRemark) + "," + rowRP["created_by"].ToString() + ")";
                                        strSqlVSInvoice += "(" + gVar.gstrOwnerID + "," + rowRP["receipt_id"].ToString() + "," + rowRP["from_doc_type"].ToString() + "," + rowRP["from_doc_id"].ToString() + "," + ((decimal)rowRP["total_amount"]).ToString(CultureInfo.InvariantCulture) + "," + gVar.gUser.UserID + ")";
                                        // money_io and the link table are written in step, in
                                        // batches of 500 rows. Either insert writing fewer rows
                                        // than the batch holds stops the loop and causes a
                                        // rollback.
                                        if (intCount >= 500)
                                        {
                                            if (await MySqlUtil.ExecuteNonQueryAsync(strSqlMoneyIO, tran) < intCount || await MySqlUtil.ExecuteNonQueryAsync(strSqlVSInvoice, tran) < intCount)
                                            {
                                                blnFailed = true;
                                                break;
                                            }
                                            intCount = 0;
                                            strSqlMoneyIO = "";
                                            strSqlVSInvoice = "";
                                        }
                                    }
                                    // The final partial batches count as failed only on a negative
                                    // row count.
                                    if (!blnFailed && ((strSqlMoneyIO.Length > 0 && await MySqlUtil.ExecuteNonQueryAsync(strSqlMoneyIO, tran) < 0) || (strSqlVSInvoice.Length > 0 && await MySqlUtil.ExecuteNonQueryAsync(strSqlVSInvoice, tran) < 0)))
                                    {
                                        blnFailed = true;
                                    }
                                }
                                // After the receipts, the stored received amounts of every bill
                                // that got one are updated in the same transaction. The commit
                                // happens only if this also succeeds.
                                if (!blnFailed && (allSbid == null || allSbid.Length <= 0 || await sysFun.UpdateSalesAmountReceived(13, allSbid, tran) >= 0))
                                {
                                    success = true;
                                }
                            }
                            if (success)
                            {
                                await tran.CommitAsync();
                            }
                            else
                            {
                                await tran.RollbackAsync();
                            }
                        }
                        catch
                        {
                            await tran.RollbackAsync();
                            throw;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                success = false;
                MessageBox.Show(e.Message);
            }
            finally
            {
                // Messages and the reload run only after a commit. With at least one receipt, the
                // payment mode is saved, the result is shown and the grid reloads. If every ticked
                // bill was skipped, only the skipped invoice numbers are shown.
                if (success)
                {
                    if (intTotalCount >= 1)
                    {
                        sysFun.WriteIniByMsgIDAndUser(13, "PAYMENT_MODE", strPaymentTypeID);
                        if (blnNeedShowMsg)
                        {
                            string strMsg = gFun.ReadTextFromLanguage("11005") + "\n" + gFun.ReadTextFromLanguage("11006") + intTotalCount;
                            if (intCountPass > 0)
                            {
                                strMsg = strMsg + "\n" + gFun.ReadTextFromLanguage("11007") + strDocNoPaid;
                            }
                            MessageBox.Show(strMsg);
                        }
                        await RefreshGrid();
                    }
                    else if (intCountPass > 0)
                    {
                        string strMsg2 = gFun.ReadTextFromLanguage("11007") + "\n" + strDocNoPaid;
                        MessageBox.Show(strMsg2);
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Sets status_id to 1 (picked) or 0 (unpicked) on the ticked sb rows with one UPDATE in a
        /// transaction. Picking first saves the license plate in the same transaction. If the plate
        /// cannot be saved, nothing is updated.
        /// </summary>
        private async Task<bool> UpdateStatus(bool blnIsPicked, bool blnShowConfirmDilag, bool blnNeedShowMsg)
        {
            bool success = false;
            int intChecked = 0;
            try
            {
                // Uses the count that UpdateCheck keeps in txtTotalChecked rather than scanning
                // the table.
                if (int.Parse(txtTotalChecked.Text) <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("10995"));
                    return false;
                }
                // HandlePrint turns off both the confirmation and the result message, and the
                // buttons turn both on.
                if (blnShowConfirmDilag)
                {
                    string strTip2 = "";
                    strTip2 = ((!blnIsPicked) ? gFun.ReadTextFromLanguage("11010") : gFun.ReadTextFromLanguage("11009"));
                    strTip2 = strTip2 + "\n" + gFun.ReadTextFromLanguage("10160") + txtTotalChecked.Text;
                    if (MessageBox.Show(strTip2, gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                    {
                        return false;
                    }
                }
                string strAllId = "";
                string sql = "";
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlTransaction tran = conn.BeginTransaction())
                    {
                        try
                        {
                            int newStatusID;
                            bool blnContinue = true;
                            if (blnIsPicked)
                            {
                                newStatusID = 1;
                                blnContinue = await SaveLicensePlateNo(tran);
                            }
                            else
                            {
                                newStatusID = 0;
                            }
                            if (blnContinue)
                            {
                                for (int i = 0; i < mDataTable.Rows.Count; i++)
                                {
                                    if (int.Parse(mDataTable.Rows[i]["is_checked"].ToString()) == 1)
                                    {
                                        // The loop stops at the first ticked row with status 2 or 4 and
                                        // shows its invoice number. Ids collected before that row
                                        // are still updated; later rows are not.
                                        if (int.Parse(mDataTable.Rows[i]["status_id"].ToString()) == 2 || int.Parse(mDataTable.Rows[i]["status_id"].ToString()) == 4)
                                        {
                                            MessageBox.Show(gFun.ReadTextFromLanguage("11008") + "\n" + gFun.ReadTextFromLanguage("10897") + mDataTable.Rows[i]["invoice_no"]);
                                            break;
                                        }
                                        intChecked++;
                                        string strSBID = mDataTable.Rows[i]["sbid"].ToString();
                                        if (strAllId.Length > 0)
                                        {
                                            strAllId += ",";
                                        }
                                        strAllId += strSBID;
                                    }
                                }
                                // If nothing was collected, for example when the first ticked row
                                // was already paid, no UPDATE runs. The transaction still commits,
                                // but intChecked stays 0 and the grid does not reload.
                                if (strAllId.Length > 0)
                                {
                                    sql = sql + "update sb set status_id=" + newStatusID + " where sbid in (" + strAllId + ") and owner_id=" + gVar.gstrOwnerID;
                                    if (await MySqlUtil.ExecuteNonQueryAsync(sql, tran) < 0)
                                    {
                                        blnContinue = false;
                                    }
                                }
                                if (blnContinue)
                                {
                                    success = true;
                                }
                            }
                            if (success)
                            {
                                await tran.CommitAsync();
                            }
                            else
                            {
                                await tran.RollbackAsync();
                            }
                        }
                        catch
                        {
                            await tran.RollbackAsync();
                            throw;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                success = false;
                MessageBox.Show(e.Message);
            }
            finally
            {
                // The reload runs only after a commit that changed at least one row, so the grid
                // shows the new statuses under the current filter.
                if (success && intChecked >= 1)
                {
                    if (blnNeedShowMsg)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("10996"));
                    }
                    await RefreshGrid();
                }
            }
            return success;
        }

        /// <summary>
        /// Asks for confirmation showing the ticked count before creating receipts. With nothing
        /// ticked it shows a message and stops.
        /// </summary>
        private async void btnReceiveMoneyInBatch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (int.Parse(txtTotalChecked.Text) <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("10995"));
                }
                else if (MessageBox.Show(gFun.ReadTextFromLanguage("11000") + "\n" + gFun.ReadTextFromLanguage("11001") + txtTotalChecked.Text, gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    await ReceivePaymentInBatch(blnNeedShowMsg: true);
                }
            }
            catch (Exception e2)
            {
                MessageBox.Show(e2.Message);
            }
        }

        /// <summary>
        /// Saves the route as the user's default once setup is over. Clearing the route saves "-1".
        /// </summary>
        private void cboRoute_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string msgValue = "-1";
            try
            {
                if (mblnIsFirstTimeLoading)
                {
                    return;
                }
                if (cboRoute.SelectedValue != null)
                {
                    msgValue = cboRoute.SelectedValue.ToString();
                }
                sysFun.WriteIniByMsgIDAndUser(13, "ROUTE", msgValue);
            }
            catch (Exception e2)
            {
                MessageBox.Show(e2.Message);
            }
        }

        /// <summary>
        /// Saves the delivery method only after setup and only when one is selected, so clearing it
        /// keeps the last saved value.
        /// </summary>
        private void cboDeliveryWay_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (!mblnIsFirstTimeLoading && (sender as ComboBox).SelectedValue != null)
                {
                    sysFun.WriteIniByMsgIDAndUser(13, "DELIVERY_WAY", (sender as ComboBox).SelectedValue.ToString());
                }
            }
            catch (Exception e2)
            {
                MessageBox.Show(e2.Message);
            }
        }

        /// <summary>
        /// Ticks every row only when the user changed the checkbox. Programmatic changes to
        /// IsChecked happen while it has no focus, so they fall through.
        /// </summary>
        private void chkSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            if (mblnGotFocusSelectAll)
            {
                UpdateCheck(blnCheckAll: true, blnIsChecked: true);
            }
        }

        /// <summary>
        /// Recounts ticked rows in mDataTable into txtTotalChecked without touching the totals or
        /// the page.
        /// </summary>
        private void UpdateTotalChecked()
        {
            try
            {
                int intTotalChecked = 0;
                for (int i = 0; i < mDataTable.Rows.Count; i++)
                {
                    if (int.Parse(mDataTable.Rows[i]["is_checked"].ToString()) == 1)
                    {
                        intTotalChecked++;
                    }
                }
                txtTotalChecked.Text = intTotalChecked.ToString();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        private void chkSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            if (mblnGotFocusSelectAll)
            {
                UpdateCheck(blnCheckAll: true, blnIsChecked: false);
            }
        }

        /// <summary>
        /// The Tag of each row checkbox holds that row's sbid, which is how UpdateCheck finds the
        /// row in mDataTable.
        /// </summary>
        private void chkSelect_Checked(object sender, RoutedEventArgs e)
        {
            if (mblnIsFirstTimeLoading)
            {
                return;
            }
            string strSbid = (sender as CheckBox).Tag.ToString();
            if (strSbid != null)
            {
                UpdateCheck(blnCheckAll: false, blnIsChecked: true, strSbid);
            }
        }

        private void chkSelect_Unchecked(object sender, RoutedEventArgs e)
        {
            if (mblnIsFirstTimeLoading)
            {
                return;
            }
            string strSbid = (sender as CheckBox).Tag.ToString();
            if (strSbid != null)
            {
                UpdateCheck(blnCheckAll: false, blnIsChecked: false, strSbid);
            }
        }

        /// <summary>
        /// In single mode it sets is_checked on the row with the given sbid. In all mode it sets
        /// every row. It then recomputes the ticked count, quantity and amount over the whole
        /// table, not just the page.
        /// </summary>
        private void UpdateCheck(bool blnCheckAll, bool blnIsChecked, string strSbid = null)
        {
            int intTotalChecked = 0;
            bool blnNeedReDispaly = false;
            decimal decTotalQty = 0.0m;
            decimal decTotalAmount = 0.0m;
            try
            {
                string strSumWhichField = "total_amount_after_discount_new";
                for (int intI = 0; intI < mDataTable.Rows.Count; intI++)
                {
                    if (!blnCheckAll)
                    {
                        if (mDataTable.Rows[intI]["sbid"].ToString().Equals(strSbid))
                        {
                            int intIsChecked = (blnIsChecked ? 1 : 0);
                            mDataTable.Rows[intI]["is_checked"] = intIsChecked;
                        }
                    }
                    else if (blnIsChecked)
                    {
                        // Only rows whose flag actually changes mark the page for redrawing, so
                        // ticking everything when all rows are already ticked does not rebind.
                        if (int.Parse(mDataTable.Rows[intI]["is_checked"].ToString()) != 1)
                        {
                            blnNeedReDispaly = true;
                            mDataTable.Rows[intI]["is_checked"] = 1;
                        }
                    }
                    else if (int.Parse(mDataTable.Rows[intI]["is_checked"].ToString()) != 0)
                    {
                        blnNeedReDispaly = true;
                        mDataTable.Rows[intI]["is_checked"] = 0;
                    }
                    // Totals are summed by parsing the formatted strings total_qty_new and
                    // total_amount_after_discount_new. For example, two ticked rows of 3 and 2
                    // give a quantity of 5.
                    if (int.Parse(mDataTable.Rows[intI]["is_checked"].ToString()) == 1)
                    {
                        intTotalChecked++;
                        decTotalQty += decimal.Parse(mDataTable.Rows[intI]["total_qty_new"].ToString());
                        decTotalAmount += decimal.Parse(mDataTable.Rows[intI][strSumWhichField].ToString());
                    }
                }
                // The header box is ticked only when every row is ticked. It is set while
                // unfocused, so its handlers do not fire a mass update.
                if (!blnCheckAll)
                {
                    chkSelectAll.IsChecked = intTotalChecked == mDataTable.Rows.Count;
                }
                // Single-row changes skip the redraw because the clicked checkbox already shows
                // the new state.
                if (blnCheckAll && blnNeedReDispaly)
                {
                    ShowCurPage(mintCurPage);
                }
                txtTotalChecked.Text = intTotalChecked.ToString();
                txtTotalQty.Text = gFun.Thousands(decTotalQty, gVar.SysPara.QtyDP);
                txtTotalAmount.Text = gFun.Thousands(decTotalAmount, gVar.SysPara.AmountDP);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        private void cboStatus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Unlike the route and delivery handlers, this one has no first-load check, so the payment
        /// mode restored in InitCtrls is written again.
        /// </summary>
        private void cboPaymentMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboPaymentMode.SelectedValue != null)
            {
                sysFun.WriteIniByMsgIDAndUser(13, "PAYMENT_MODE", cboPaymentMode.SelectedValue.ToString());
            }
        }

        /// <summary>
        /// After setup, the receipt date follows the start delivery date, but only while the
        /// receipt date has a value.
        /// </summary>
        private void dateDeliveryFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (!mblnIsFirstTimeLoading && dateReceivePayment.SelectedDate.HasValue)
                {
                    dateReceivePayment.SelectedDate = dateDeliveryFrom.SelectedDate;
                }
            }
            catch (Exception e2)
            {
                MessageBox.Show(e2.Message);
            }
        }

        /// <summary>
        /// The focus flag marks checkbox events that come from the user, so the select-all handlers
        /// run only for those.
        /// </summary>
        private void chkSelectAll_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusSelectAll = true;
        }

        private void chkSelectAll_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusSelectAll = false;
        }

        /// <summary>
        /// A new page size goes back to page 1 and is saved for the user. Before the first search,
        /// with mDataTable still null, nothing happens.
        /// </summary>
        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mDataTable != null)
            {
                mintCurPage = 1;
                if (cboPageSize.SelectedValue != null)
                {
                    sysFun.WriteIniByMsgIDAndUser(13, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
                }
                ShowCurPage(mintCurPage);
            }
        }

        /// <summary>
        /// Works out the page count, clamps the requested page, sets the navigation buttons, then
        /// binds a copy of that page's rows with edit and delete rights filled in and dates
        /// formatted.
        /// </summary>
        private void ShowCurPage(int intCurPage)
        {
            try
            {
                int intPageSize;
                // Falls back to 10 rows when no page size is selected.
                if (cboPageSize.SelectedValue == null)
                {
                    intPageSize = 10;
                }
                else
                {
                    intPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                }
                mintPageSize = intPageSize;
                int intTotalCount = mDataTable.Rows.Count;
                txtTotalRecords.Text = Convert.ToString(intTotalCount);
                // The page count rounds up. For example, 25 rows with 10 per page gives 2 pages
                // plus 1 for the remainder, so 3. An empty table still counts as 1 page.
                mintTotalPage = intTotalCount / intPageSize;
                if (intTotalCount % intPageSize > 0)
                {
                    mintTotalPage++;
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
                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage;
                // One page hides all four buttons. The first page hides first and previous, the
                // last page hides next and last, and any middle page shows all four.
                if (mintTotalPage <= 1)
                {
                    btnFirstPage.Visibility = Visibility.Collapsed;
                    btnNextPage.Visibility = Visibility.Collapsed;
                    btnPrevPage.Visibility = Visibility.Collapsed;
                    btnLastPage.Visibility = Visibility.Collapsed;
                }
                else if (intCurPage == 1)
                {
                    btnFirstPage.Visibility = Visibility.Collapsed;
                    btnPrevPage.Visibility = Visibility.Collapsed;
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
                    btnNextPage.Visibility = Visibility.Collapsed;
                    btnLastPage.Visibility = Visibility.Collapsed;
                }
                DataTable dt = new DataTable();
                dt = mDataTable.Clone();
                // Rows are copied from intBeginRec to intEndRec. Page 3 of 25 rows at 10 per page
                // copies rows 20 to 24. With no rows, intEndRec becomes -1 and nothing is copied.
                int intBeginRec = intPageSize * (intCurPage - 1);
                if (intBeginRec < 0)
                {
                    intBeginRec = 0;
                }
                int intEndRec = intBeginRec + intPageSize - 1;
                if (intEndRec > intTotalCount - 1)
                {
                    intEndRec = intTotalCount - 1;
                }
                for (int intI = intBeginRec; intI <= intEndRec; intI++)
                {
                    dt.ImportRow(mDataTable.Rows[intI]);
                }
                // Rights and date formats are written only to the page copy. mDataTable keeps the
                // raw values, so each redraw formats them again from the source.
                for (int intI2 = 0; intI2 < dt.Rows.Count; intI2++)
                {
                    int intAbleEdit = 0;
                    int intAbleDelete = 0;
                    // Rights depend on created_by. Admins get both rights. The creator gets
                    // whichever of SbEdit and SbDelete they hold. Other users get those only when
                    // EditOtherVoucher is set.
                    int intModifyPerson = int.Parse(dt.Rows[intI2]["created_by"].ToString());
                    if (gVar.gUser.IsAdmin == 1)
                    {
                        intAbleEdit = 1;
                        intAbleDelete = 1;
                    }
                    else if (intModifyPerson == gVar.gUser.UserID)
                    {
                        if (gVar.gUser.SbEdit == 1)
                        {
                            intAbleEdit = 1;
                        }
                        if (gVar.gUser.SbDelete == 1)
                        {
                            intAbleDelete = 1;
                        }
                    }
                    else if (gVar.gUser.EditOtherVoucher == 1)
                    {
                        if (gVar.gUser.SbEdit == 1)
                        {
                            intAbleEdit = 1;
                        }
                        if (gVar.gUser.SbDelete == 1)
                        {
                            intAbleDelete = 1;
                        }
                    }
                    dt.Rows[intI2]["has_right_edit"] = intAbleEdit;
                    dt.Rows[intI2]["has_right_delete"] = intAbleDelete;
                    dt.Rows[intI2]["delivery_date_new"] = gFun.StrToDate(dt.Rows[intI2]["delivery_date_new"].ToString()).ToShortDateString();
                    dt.Rows[intI2]["modified_datetime_new"] = gFun.FoarmatDateTimeWithSysFormat(dt.Rows[intI2]["modified_datetime_new"].ToString());
                }
                // The grid binds the copy's DefaultView, so edits shown in the grid do not reach
                // mDataTable. Ticks reach it only through UpdateCheck.
                grd.ItemsSource = dt.DefaultView;
                dt.Dispose();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
    }
}
