/*
 * Turns one business document into a one-row DataTable of header fields for a spreadsheet export.
 * A switch on the form id picks the source table and builds a MySQL select by string
 * concatenation. Optional columns, and the joins they need, are added according to system settings
 * and the license. Numeric totals are formatted to text inside SQL with FORMAT, using
 * decimal-place counts and a locale taken from global settings, and dates are formatted with
 * DATE_FORMAT. The finished text runs once through MySqlUtil.GetDataTableAsync with the document
 * id and owner id bound as parameters. Nothing is cached between calls, so every call reflects the
 * settings and license as they are at that moment.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using MySqlConnector;
namespace seltalor.Util
{
    partial class ExcelHelper
    {
        /// <summary>
        /// Builds a one-row header table for the document strDocID of form msgId. The columns come
        /// out with the names the export side reads, such as customer_name, total_qty_new and
        /// balance_due_new. For a form id not listed here it returns null without querying. When
        /// any step throws, it shows the message and also returns null, so callers must handle a
        /// null table.
        /// </summary>
        private static async Task<DataTable> GetDataTableOfDoc(int msgId, string strDocID)
        {
            // Exactly one case of the switch fills strSQL. The default case returns before the
            // query call, so the query call is never reached with strSQL still null.
            string strSQL = null;
            // Starts as null so that every failure path returns null.
            DataTable dtbl = null;
            // The try covers building the text as well as running it. A throw from any gVar or
            // gFun lookup while concatenating, or from the database call, lands in the catch below
            // instead of reaching the caller.
            try
            {
                // Each case writes its own column list, so the column names differ by form.
                // Quotations carry sales_cellphone and sales_email, sales orders add
                // ship_date_new, purchase forms use supplier_* and buyer, and the stock forms
                // carry handled_by or warehouse names. Code reading the table must look up columns
                // that match the form it asked for.
                switch (msgId)
                {
                    // In every FORMAT call the second argument is a decimal-place count and the
                    // third is the text returned by gFun.GetMySQLLocale, both spliced in directly.
                    // With QtyDP 2 and an en_US locale, a total_qty of 1234.5 comes back as the
                    // string '1,234.50', so the *_new columns are text, not numbers. shipping_tel
                    // falls back to the mobile number when tel is empty or NULL, because LENGTH of
                    // NULL is NULL and the test then fails.
                    case MsgId.Quotation:
                        // Quotations return voucher_date unformatted, while the other forms
                        // convert it with DATE_FORMAT. The export therefore receives a date value
                        // here instead of text.
                        strSQL = "select distinct sq.customer_id,customer_supplier.cs_code as customer_code " +
                            ",customer_supplier.cs_name as customer_name " +
                            ",sq.description,voucher_no " +
                            ",customer_supplier.invoice_tax_no as customer_tax_no " +
                            ",table_created_by.fullname as created_by " +
                            ",employee.fullname as salesman,employee.mobile sales_cellphone " +
                            ",employee.email as sales_email " +
                            ",voucher_date as voucher_date_new" +
                            ",FORMAT(total_qty," + gVar.SysPara.QtyDP + "," + gFun.GetMySQLLocale() + ") as total_qty_new " +
                            ",FORMAT(subtotal," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as subtotal_new " +
                            ",FORMAT(tax_rate," + gVar.SysPara.TaxRateDP + "," + gFun.GetMySQLLocale() + ") as tax_rate_new " +
                            ",FORMAT(tax," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as tax_new " +
                            " ,FORMAT(shipping," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as shipping_new " +
                            ",FORMAT(other_fees," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as other_fees_new " +
                            ",FORMAT(total_amount," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as total_amount_new " +
                            " ,FORMAT(adjustment," + gVar.SysPara.AmountDP + ") as adjustment_new " +
                            " ,FORMAT(total_amount_after_discount," + gVar.SysPara.AmountDP + ") as total_amount_after_discount_new " +
                            " ,customer_supplier_addr.address as shipping_address " +
                            " ,customer_supplier_contact.contact as shipping_contact " +
                            " ,if(LENGTH(customer_supplier_contact.tel) > 0, customer_supplier_contact.tel, customer_supplier_contact.mobile) as shipping_tel " +
                            " ,customer_supplier_contact.fax as shipping_fax " +
                            " ,customer_supplier_contact.email as shipping_email " +
                            " ,customer_supplier_contact.remark as shipping_remark";

                        // taxed_subtotal_new exists only while this setting is on, so the table
                        // gains or loses a column with it. Readers must not assume the column is
                        // present.
                        if (gVar.SysPara.EnabledSalesTaxedPrice)
                        {
                            // Most quotation columns are written without the sq. prefix. MySQL
                            // accepts that only while no joined table has a column of the same
                            // name, so adding a join can make such a column ambiguous and fail the
                            // whole query.
                            strSQL = strSQL + " ,FORMAT(sq.taxed_subtotal," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as taxed_subtotal_new ";
                        }
                        // This column and the payment_terms join below are guarded by the same
                        // setting. If only one of them is added, the query names a table that is
                        // not in the FROM list and fails.
                        if (gVar.SysPara.EnabledSalesPaymentTerms)
                        {
                            strSQL = strSQL + " ,payment_terms.note as payment_terms_note";
                          
                        }
                       // delivery_way is selected and joined unconditionally for quotations, so
                       // this pair needs no flag.
                       strSQL = strSQL + " ,delivery_way.note as delivery_way_note ";
                       
                        // The five custom_field columns keep their raw names. Each form has its
                        // own flag for them, so turning on quotation custom fields does not add
                        // them to orders or bills.
                        if (gVar.SysPara.EnabledQtnCustomFileds)
                        {
                            strSQL = strSQL + ",sq.custom_field1,sq.custom_field2,sq.custom_field3,sq.custom_field4,sq.custom_field5";
                        }
                        // Every select fragment must be appended before " from". Each fragment
                        // starts with a comma or space because the concatenation adds none.
                        strSQL = strSQL + " from sq ";
                        // The where clause must be appended last, after every join. Join text
                        // added after it would be read as part of the condition and the statement
                        // would fail to parse.
                        strSQL = strSQL + " left join delivery_way on delivery_way.row_id=sq.delivery_way_id ";

                        if (gVar.SysPara.EnabledSalesPaymentTerms)
                        {
                            strSQL = strSQL + " left join payment_terms on payment_terms.row_id = sq.payment_terms_id ";
                        }
                        // Every lookup is a left join, so a document whose customer, salesman,
                        // creator, address or contact is missing still returns its row, with NULLs
                        // in those columns.
                        strSQL = strSQL + " left join customer_supplier on customer_supplier.row_id=sq.customer_id " +
                            " left join employee on employee.row_id=sq.sales_id" +
                            " left join user as table_created_by on table_created_by.user_id=sq.created_by " +
                            " left join customer_supplier_addr on customer_supplier_addr.address_id=sq.customer_address_id " +
                            " left join customer_supplier_contact on customer_supplier_contact.row_id=sq.customer_contact_id " +
                            " where sq.sqid=@doc_id";
                        break;
                    case MsgId.SalesOrder:
                        // The sales order keeps its quantity in total_order_qty but exports it
                        // under the shared alias total_qty_new. This lets every form expose its
                        // quantity under one column name. Dates are cut to the day, so any time of
                        // day in voucher_date or ship_date is dropped.
                        strSQL = "select distinct so.customer_id,customer_supplier.cs_code as customer_code" +
                            ",customer_supplier.cs_name  as customer_name,so.customer_po_no " +
                            ",so.description,so.voucher_no "
                            + ",customer_supplier.invoice_tax_no as customer_tax_no " +
                            " ,table_created_by.fullname as created_by" +
                            " ,employee.fullname as salesman " +
                            " ,DATE_FORMAT(voucher_date,'%Y-%m-%d') as voucher_date_new " +
                            " ,DATE_FORMAT(ship_date,'%Y-%m-%d') as ship_date_new " +
                            " ,FORMAT(total_order_qty," + gVar.SysPara.QtyDP + "," + gFun.GetMySQLLocale() + ") as total_qty_new " +
                            " ,FORMAT(subtotal," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as subtotal_new " +
                            " ,FORMAT(total_amount," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as total_amount_new " +
                            " ,FORMAT(adjustment," + gVar.SysPara.AmountDP + ") as adjustment_new " +
                            " ,FORMAT(total_amount_after_discount," + gVar.SysPara.AmountDP + ") as total_amount_after_discount_new " +
                            " ,FORMAT(deposit," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as deposit_new " +                           
                            " ,FORMAT(other_fees," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as other_fees_new " +
                            " ,FORMAT(shipping," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as shipping_new " +
                            " ,customer_supplier_addr.address as shipping_address " +
                            " ,customer_supplier_contact.contact as shipping_contact " +
                            " ,if(LENGTH(customer_supplier_contact.tel) > 0, customer_supplier_contact.tel, customer_supplier_contact.mobile) as shipping_tel " +
                            " ,customer_supplier_contact.fax as shipping_fax " +
                            " ,customer_supplier_contact.email as shipping_email " +
                            " ,customer_supplier_contact.remark as shipping_remark";
                        // The tax rate uses TaxRateDP while money columns use AmountDP. With
                        // TaxRateDP 3, a rate of 5 is exported as '5.000'.
                        strSQL = strSQL + " ,FORMAT(tax_rate," + gVar.SysPara.TaxRateDP + "," + gFun.GetMySQLLocale() + ") as tax_rate_new " +
                            " ,FORMAT(tax," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as tax_new ";

                        // This is the same setting that governs quotations and bills, so one
                        // switch adds taxed_subtotal_new to every sales form.
                        if (gVar.SysPara.EnabledSalesTaxedPrice)
                        {
                            strSQL = strSQL + " ,FORMAT(taxed_subtotal," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as taxed_subtotal_new ";
                        }
                        // Must stay in step with the payment_terms join guard further down, for
                        // the same reason as the other sales forms.
                        if (gVar.SysPara.EnabledSalesPaymentTerms)
                        {
                            strSQL = strSQL + " ,payment_terms.note as payment_terms_note";
                          
                        }
                        
                        strSQL = strSQL + " ,delivery_way.note as delivery_way_note ";
                        // This uses the sales order's own custom field flag, independent of the
                        // quotation and sales bill flags.
                        if (gVar.SysPara.EnabledSoCustomFileds)
                        {
                            strSQL = strSQL + ",so.custom_field1,so.custom_field2,so.custom_field3,so.custom_field4,so.custom_field5";
                        }
                        // Here the payment_terms join comes before delivery_way, unlike the
                        // quotation. Each is a left join on a single key of the order row, so the
                        // order of the joins does not change which order row is selected.
                        strSQL = strSQL + " from so ";
                        
                        if (gVar.SysPara.EnabledSalesPaymentTerms)
                        {
                            strSQL = strSQL + " left join payment_terms on payment_terms.row_id = so.payment_tearms_id ";
                        }
                        strSQL = strSQL + " left join delivery_way on delivery_way.row_id=so.delivery_way_id ";

                        // The creator's name comes from user matched by user_id, while the
                        // salesman's comes from employee matched by row_id. The two name columns
                        // therefore come from different tables with different keys.
                        strSQL = strSQL + " left join customer_supplier on customer_supplier.row_id=so.customer_id " +
                            " left join employee on employee.row_id=so.sales_id" +
                            " left join user as table_created_by on table_created_by.user_id=so.created_by " +
                            " left join customer_supplier_addr on customer_supplier_addr.address_id=so.customer_address_id " +
                            " left join customer_supplier_contact on customer_supplier_contact.row_id=so.customer_contact_id " +
                            " where so.soid=@doc_id";
                        break;
                    // All five forms filter on sb.sbid, so strDocID must be a sales bill row id
                    // whichever of these forms is asked for.
                    case MsgId.BillOfSale:
                    case MsgId.SaleReturn:
                    case MsgId.CashSale:
                    case MsgId.Receipt:
                    // customer_name is replaced for reserved customers. When is_reserved equals
                    // the CASH or MEMBER enum value, the column holds text read from the language
                    // file by key and quoted with gFun.SngQuote. Otherwise it holds cs_name. The
                    // enum values are cast to int and spliced into the SQL as numbers.
                    case MsgId.DeliveryNote:
                        // Five sales forms share the sb table and this query. The extra settlement
                        // and cash columns are added for SalesBill alone.
                        strSQL = "select distinct sb.customer_id,customer_supplier.cs_code as customer_code " +
                            ",(case when customer_supplier.is_reserved=" + ((int)gVar.CS_Reserved_Type.CASH).ToString() + "" +
                            " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10518")) + " " +
                            " when customer_supplier.is_reserved=" + ((int)gVar.CS_Reserved_Type.MEMBER).ToString() + "" +
                            " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10519")) + " " +
                            " else customer_supplier.cs_name end) as customer_name," +
                            "sb.customer_po_no " +
                            ",sb.description,sb.invoice_no,sb.voucher_no " +
                            ",customer_supplier.invoice_tax_no as customer_tax_no " +
                            ",table_created_by.fullname as created_by " +
                            ",employee.fullname as salesman " +
                            ",DATE_FORMAT(sb.voucher_date,'%Y-%m-%d %H:%i:%s') as voucher_date_new " +
                            " ,FORMAT(sb.total_qty," + gVar.SysPara.QtyDP + "," + gFun.GetMySQLLocale() + ") as total_qty_new " +
                            " ,FORMAT(sb.subtotal," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as subtotal_new " +
                            " ,FORMAT(sb.total_amount," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as total_amount_new " +
                            " ,FORMAT(sb.adjustment," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as adjustment_new " +
                            " ,FORMAT(sb.total_amount_after_discount," + gVar.SysPara.AmountDP + ") as total_amount_after_discount_new " +
                            " ,FORMAT(sb.this_collection," + gVar.SysPara.AmountDP + ") as this_collection_new " +
                            " ,FORMAT(sb.amount_received," + gVar.SysPara.AmountDP + ") as total_paid_new " +
                            " ,FORMAT(sb.total_amount_after_discount-sb.amount_received," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as balance_due_new " +
                            " ,FORMAT(sb.other_fees," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as other_fees_new " +
                            " ,FORMAT(so.deposit," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as deposit_new " +                           
                             ",FORMAT(sb.deposit_deduction," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as deposit_deduction_new " +
                            " ,so.voucher_no as so_no " +
                            " ,customer_supplier_addr.address as shipping_address " +
                            " ,customer_supplier_contact.contact as shipping_contact " +
                            " ,if(LENGTH(customer_supplier_contact.tel) > 0, customer_supplier_contact.tel, customer_supplier_contact.mobile) as shipping_tel " +
                            " ,customer_supplier_contact.fax as shipping_fax " +
                            " ,customer_supplier_contact.email as shipping_email " +
                            " ,customer_supplier_contact.remark as shipping_remark";
                        // For these forms balance_due_new is total_amount_after_discount minus
                        // amount_received, formatted as one figure. For example, 500 and 200 give
                        // '300.00' at AmountDP 2. The sign is kept, so an overpaid bill shows a
                        // negative balance.
                        strSQL = strSQL + " ,FORMAT(sb.tax_rate," + gVar.SysPara.TaxRateDP + "," + gFun.GetMySQLLocale() + ") as tax_rate_new " +
                            " ,FORMAT(sb.tax," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as tax_new ";

                        // Column order here only sets the order of columns in the DataTable. Each
                        // optional block can be moved, as long as it stays before the from clause.
                        if (gVar.SysPara.EnabledSalesTaxedPrice)
                        {
                            strSQL = strSQL + " ,FORMAT(sb.taxed_subtotal," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as taxed_subtotal_new ";
                        }
                        strSQL = strSQL + " ,FORMAT(sb.shipping," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as shipping_new ";
                        // A null license counts as having no pickup. The delivery date and route
                        // columns need the route join, which sits behind the identical condition
                        // below.
                        if(gVar.gLicense!=null && gVar.gLicense.CanUsePickup==1)
                            {
                            // delivery_date_new is cut to the day, while voucher_date_new for
                            // these forms keeps hours, minutes and seconds.
                            strSQL = strSQL + " ,DATE_FORMAT(delivery_date,'%Y-%m-%d') as delivery_date_new" +
                                ",route.note as route_note ";
                       
                            }
                            // This is the same payment terms setting as for quotations and orders.
                            // Its join is added after the route join below, and the two tests must
                            // agree.
                            if (gVar.SysPara.EnabledSalesPaymentTerms)
                        {
                            strSQL = strSQL + " ,payment_terms.note as payment_terms_note";
                          
                        }
                        // delivery_way is selected and joined on every sales bill form whatever
                        // the settings, so delivery_way_note is always present for these forms.
                        strSQL = strSQL + " ,delivery_way.note as delivery_way_note ";
                        // Paired with the delivery_status join below. Both must use the same flag.
                        if (gVar.SysPara.EnabledDeliveryStatus)
                        {
                            strSQL = strSQL + ",delivery_status.note as delivery_status_note ";

                        }

                        // Every form sharing the sb table uses EnabledSbCustomFileds, so the
                        // custom fields appear on returns, receipts and delivery notes too when it
                        // is on.
                        if (gVar.SysPara.EnabledSbCustomFileds)
                        {
                            strSQL = strSQL + ",sb.custom_field1,sb.custom_field2,sb.custom_field3,sb.custom_field4,sb.custom_field5";
                        }
                        // The payment-method and cash columns are only for SalesBill.
                        // settlement_account is joined under the same test, so the two checks must
                        // match.
                        if (msgId == MsgId.BillOfSale)
                        {
                            // For a bill of sale, amount_received is exported twice: as
                            // total_paid_new above and as net_received_new here.
                            // amount_received_pos and change_new come from actual_paid and
                            // small_change, and payment_method is the account name of the
                            // settlement account.
                            strSQL = strSQL + ",settlement_account.account_name as payment_method " +
                               ",FORMAT(sb.actual_paid," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as amount_received_pos " +
                                ",FORMAT(sb.small_change," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as change_new " +
                                ",FORMAT(sb.amount_received," + gVar.SysPara.AmountDP + ") as net_received_new";
                        }
                        // The from clause follows the last optional select fragment. Anything
                        // appended to the column list after this point would land among the joins.
                        strSQL = strSQL + " from sb ";
                        strSQL = strSQL + " left join delivery_way on delivery_way.row_id=sb.delivery_way_id ";
                        if (gVar.gLicense != null && gVar.gLicense.CanUsePickup == 1)
                        {
                            strSQL = strSQL + " left join route on route.row_id=sb.route_id ";

                        }
                        // The join reads the bill's payment term id. It is added only under the
                        // same setting as the payment_terms_note column above.
                        if (gVar.SysPara.EnabledSalesPaymentTerms)
                        {
                            strSQL = strSQL + " left join payment_terms on payment_terms.row_id = sb.payment_tearms_id ";
                        }
                        // Without this join, delivery_status_note would name a table missing from
                        // the query. Both depend on EnabledDeliveryStatus being read the same way
                        // twice.
                        if (gVar.SysPara.EnabledDeliveryStatus)
                        {
                            strSQL = strSQL + " left join delivery_status on delivery_status.row_id=sb.delivery_status_id ";

                        }
                        if (msgId == MsgId.BillOfSale)
                        {
                           strSQL= strSQL + " left join settlement_account on settlement_account.account_id=sb.settlement_account_id ";
                        }
                        // so is joined through sb.soid to supply deposit_new and so_no. When
                        // sb.soid is NULL or has no matching order, the left join finds nothing
                        // and both columns come back NULL while the bill row is still returned.
                        strSQL = strSQL + " left join customer_supplier on customer_supplier.row_id=sb.customer_id " +
                            " left join employee on employee.row_id=sb.sales_id" +
                            " left join user as table_created_by on table_created_by.user_id=sb.created_by " +
                            " left join customer_supplier_addr on customer_supplier_addr.address_id=sb.customer_address_id " +
                            " left join customer_supplier_contact on customer_supplier_contact.row_id=sb.customer_contact_id " +
                            " left join so on so.soid=sb.soid " +
                            " where sb.sbid=@doc_id";
                        break;
                    // Purchase orders select payment_terms_note and join payment_terms
                    // unconditionally, so EnabledSalesPaymentTerms has no effect here.
                    // balance_due_new is total_amount minus deposit. For example, 800 and 200 give
                    // '600.00' at AmountDP 2.
                    case MsgId.PurchaseOrder:
                        strSQL = "select distinct  po.supplier_id,customer_supplier.cs_code as supplier_code" +
                            ",customer_supplier.cs_name as supplier_name" +
                            " ,po.description,voucher_no" +
                            " ,DATE_FORMAT(voucher_date,'%Y-%m-%d') as voucher_date_new" +
                            " ,DATE_FORMAT(ship_date,'%Y-%m-%d') as ship_date_new" +
                            " ,FORMAT(tax," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as tax_new" +
                            ",FORMAT(total_qty," + gVar.SysPara.QtyDP + "," + gFun.GetMySQLLocale() + ") as total_qty_new" +
                            " ,FORMAT(subtotal," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as subtotal_new" +
                            " ,FORMAT(total_amount," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as total_amount_new" +
                            " ,FORMAT(deposit," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as deposit_new" +
                            " ,FORMAT(total_amount-deposit," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as balance_due_new" +
                            ",table_created_by.fullname as created_by" +
                            ",buyer_table.fullname as buyer ";
                        // Purchase orders have their own custom field flag, separate from the
                        // receipt flag used below.
                        if (gVar.SysPara.EnabledPoCustomFileds)
                        {
                            strSQL = strSQL + ",po.custom_field1,po.custom_field2,po.custom_field3,po.custom_field4,po.custom_field5";
                        }
                        // This fragment must stay before " from po", which the next statement
                        // opens with.
                        strSQL = strSQL + " ,payment_terms.note as payment_terms_note";
                        // The filter uses poid without a prefix. It refers to po only as long as
                        // none of the joined tables has a column of that name.
                        strSQL = strSQL + "  from po " +
                            " left join customer_supplier on customer_supplier.row_id=po.supplier_id " +
                            " left join user as table_created_by on table_created_by.user_id=po.created_by " +
                            " left join employee as buyer_table on buyer_table.row_id=po.buyer_id " +
                            " left join payment_terms on payment_terms.row_id = po.payment_terms_id " +
                            " where poid=@doc_id";
                        break;
                    case MsgId.WarehouseReceipt:
                    // Purchase receipts and prepaid purchase invoices share the pi table and this
                    // query.
                    case MsgId.PurchaseReturn:
                        // balance_due_new here is total_amount minus amount_paid. For example,
                        // 1000 and 250 give '750.00' at AmountDP 2. The freight total is exported
                        // under the sales name shipping_new, and pi.total is exported as
                        // grand_total, without the _new suffix.
                        strSQL = "select distinct  pi.supplier_id,customer_supplier.cs_code as supplier_code" +
                            ",customer_supplier.cs_name as supplier_name" +
                            " ,pi.description,pi.voucher_no" +
                            " ,DATE_FORMAT(pi.voucher_date,'%Y-%m-%d') as voucher_date_new "+
                            " ,FORMAT(pi.total_qty," + gVar.SysPara.QtyDP + "," + gFun.GetMySQLLocale() + ") as total_qty_new" +
                             ",FORMAT(pi.deposit_deduction," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as deposit_deduction_new" +
                            " ,FORMAT(pi.subtotal," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as subtotal_new" +
                             " ,FORMAT(pi.tax," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as tax_new" +
                            " ,FORMAT(pi.total_amount," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as total_amount_new" +
                            " ,FORMAT(pi.this_payment," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as this_payment_new" +
                            " ,FORMAT(pi.amount_paid," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as total_paid_new" +
                            " ,FORMAT(pi.total_amount-pi.amount_paid," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as balance_due_new" +
                            " ,FORMAT(pi.total_freight," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as shipping_new" +
                            " ,FORMAT(pi.total," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as grand_total" +
                            ",table_created_by.fullname as created_by" +
                            ",buyer_table.fullname as buyer ";
                        // Receipts and returns share the EnabledRiCustomFileds flag, so both gain
                        // the custom fields together.
                        if (gVar.SysPara.EnabledRiCustomFileds)
                        {
                            strSQL = strSQL + ",pi.custom_field1,pi.custom_field2,pi.custom_field3,pi.custom_field4,pi.custom_field5";
                        }
                        // Unlike the sales forms, purchase receipts and returns always select
                        // payment_terms_note and always join payment_terms.
                        strSQL = strSQL + " ,payment_terms.note as payment_terms_note";
                        // po_no exists only for PR. It is paired with the "left join po" that is
                        // added under the same test.
                        if (msgId == MsgId.WarehouseReceipt)
                        {
                            strSQL = strSQL + ",po.voucher_no as po_no ";
                        }
                        strSQL = strSQL + " from pi " +
                            " left join customer_supplier on customer_supplier.row_id=pi.supplier_id " +
                            " left join user as table_created_by on table_created_by.user_id=pi.created_by " +
                            " left join employee as buyer_table on buyer_table.row_id=pi.buyer_id " +
                            " left join payment_terms on payment_terms.row_id = pi.payment_terms_id ";//paymentterm
                        // This join must match the po_no column added above.
                        if (msgId == MsgId.WarehouseReceipt)
                        {
                            strSQL = strSQL + " left join po on pi.poid=po.poid ";
                        }

                        // This stays the last fragment so that the optional po join above lands
                        // before the condition.
                        strSQL = strSQL + " where pi.piid=@doc_id";
                        break;
                    // The internal stock forms select no customer or supplier and no money, only
                    // description, voucher number, date, quantity, creator and handler. handled_by
                    // comes from employee by row_id, while created_by comes from user by user_id.
                    // These queries do not use distinct.
                    case MsgId.EmployeeReturnsGoods:
                        strSQL = "select internal_stockin.description,voucher_no" +
                            ", DATE_FORMAT(voucher_date,'%Y-%m-%d') as voucher_date_new" +
                            " , FORMAT(total_qty," + gVar.SysPara.QtyDP + "," + gFun.GetMySQLLocale() + ") as total_qty_new,"+
                            " table_created_by.fullname as created_by, " +
                            " table_handled_by.fullname as handled_by " +
                            " from internal_stockin " +
                            " left join user as table_created_by on table_created_by.user_id=internal_stockin.created_by " +
                            " left join employee as table_handled_by on table_handled_by.row_id=internal_stockin.handled_by " +
                            " where internal_stockin.row_id=@doc_id";
                        break;
                    // This mirrors the stock-in query against internal_stockout and produces the
                    // same column names, so a reader can treat the two forms alike.
                    case MsgId.GoodsRequisition:
                        strSQL = "select internal_stockout.description,voucher_no" +
                            ", DATE_FORMAT(voucher_date,'%Y-%m-%d') as voucher_date_new" +
                            " , FORMAT(total_qty," + gVar.SysPara.QtyDP + "," + gFun.GetMySQLLocale() + ") as total_qty_new," +
                            " table_created_by.fullname as created_by, " +
                            " table_handled_by.fullname as handled_by " +
                            " from internal_stockout " +
                            " left join user as table_created_by on table_created_by.user_id=internal_stockout.created_by " +
                            " left join employee as table_handled_by on table_handled_by.row_id=internal_stockout.handled_by " +
                            " where internal_stockout.row_id=@doc_id";
                        break;
                    // warehouse is joined twice under two aliases, so the source and destination
                    // names come back as separate columns. handled_by is the employee linked
                    // through handled_by_id_from only, not any handler on the receiving side.
                    case MsgId.InventoryTransfer:
                        strSQL = "select goods_transfer.description,voucher_no" +
                            ",employee.fullname as handled_by" +
                            ",warehouse_from.warehouse_name as warehouse_name_from ,warehouse_to.warehouse_name as warehouse_name_to " +
                            ",DATE_FORMAT(voucher_date,'%Y-%m-%d') as voucher_date_new" +
                            " , FORMAT(total_qty," + gVar.SysPara.QtyDP + "," + gFun.GetMySQLLocale() + ") as total_qty_new,"+
                            " table_created_by.fullname as created_by " +
                            " from goods_transfer " +
                            " left join user as table_created_by on table_created_by.user_id=goods_transfer.created_by " +
                            " left join employee on employee.row_id= goods_transfer.handled_by_id_from"+
                            " left join warehouse as warehouse_from on warehouse_from.warehouse_id=goods_transfer.warehouse_id_from "+
                            " left join warehouse as warehouse_to on warehouse_to.warehouse_id=goods_transfer.warehouse_id_to "+
                            " where goods_transfer.row_id=@doc_id";
                        break;
                    // The stock count exports total_inventory, total_count and total_qty with
                    // QtyDP, and total_amount with AmountDP. warehouse_name is returned under its
                    // own column name, without an alias.
                    case MsgId.InventoryCount:
                        // For a stock count, voucher_date is exported under the name deadline, to
                        // the minute.
                        strSQL = "select  DATE_FORMAT(voucher_date,'%Y-%m-%d %H:%i') as deadline , FORMAT(total_inventory," + gVar.SysPara.QtyDP + "," + gFun.GetMySQLLocale() + ") as total_inventory_new," +
                            " FORMAT(total_count," + gVar.SysPara.QtyDP + "," + gFun.GetMySQLLocale() + ") as total_count_new, " +
                            " FORMAT(total_qty," + gVar.SysPara.QtyDP + "," + gFun.GetMySQLLocale() + ") as total_qty_new, " +
                            " FORMAT(total_amount," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as total_amount_new, " +
                            " stock_count.description,voucher_no, warehouse.warehouse_name, " +
                            " table_created_by.fullname as created_by " +
                            " from stock_count " +
                            " left join user as table_created_by on table_created_by.user_id=stock_count.created_by " +
                            " left join warehouse on warehouse.warehouse_id=stock_count.warehouse_id " +
                            " where stock_count.row_id=@doc_id";
                        break;
                    // For the account forms, strDocID is a customer_supplier row id rather than a
                    // voucher id. The owner filter limits the match to gOwnerID's records.
                    case MsgId.CustomerStatement:
                        // No voucher table is read here. The header holds only the party's name,
                        // code and payment terms note, and a party with no payment term still
                        // returns its row with a NULL note.
                        strSQL = "select customer_supplier.cs_name as customer_name,customer_supplier.cs_code as customer_code" +
                            ",payment_terms.note as payment_terms_note " +
                            " from customer_supplier  " +
                            " left join payment_terms on payment_terms.row_id = customer_supplier.payment_terms_id " +
                            " where customer_supplier.owner_id=@owner_id and customer_supplier.row_id=@doc_id";
                        // If gVar.gstrOwnerID does not match the record's owner_id, the query
                        // finds no row even when the id exists.
                        break;
                    case MsgId.SupplierStatement:
                        // Same as the receivable case, but the columns are named supplier_name and
                        // supplier_code.
                        strSQL = "select customer_supplier.cs_name as supplier_name,customer_supplier.cs_code as supplier_code" +
                            ",payment_terms.note as payment_terms_note " +
                            " from customer_supplier  " +
                            " left join payment_terms on payment_terms.row_id = customer_supplier.payment_terms_id " +
                            " where customer_supplier.owner_id=@owner_id and customer_supplier.row_id=@doc_id";
                        break;
                    // The switch has no fallthrough into a query for unknown ids, so adding a form
                    // means adding a case here with its own complete statement.
                    default:
                        // Unknown forms return null here, before any query is run.
                        return null;
                }
                // Both parameters are always bound, whichever form is asked for. Only the two
                // account queries use @owner_id; the other queries do not reference it. The
                // document id goes in as a parameter and is never concatenated, so its text cannot
                // change the SQL.
                dtbl = await MySqlUtil.GetDataTableAsync(strSQL, null, null, new MySqlParameter[]
                {
                    new MySqlParameter("@doc_id", strDocID),
                    new MySqlParameter("@owner_id", gVar.gstrOwnerID)
                });


            }
            catch (Exception ex)
            {
                // The exception is shown, not rethrown, so dtbl stays null and is returned as a
                // failure.
                MessageBox.Show(ex.Message);
            }
            // null means either an unknown form or an exception already shown to the user. A
            // document id that matches nothing is not turned into null by this method; whatever
            // GetDataTableAsync returned is passed on.
            return dtbl;
        }
    }
}
