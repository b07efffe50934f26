/*
 * Builds the printed text of a business document by swapping placeholder tokens in a template
 * string for values from the document's first data row, the global company profile, the document
 * currency and system settings. ReplaceCodeDocs runs one long chain of Contains-then-Replace
 * steps, each reassigning strCode, so every later step sees the output of the earlier ones. The
 * integer msgId selects which groups run. IsSalesDeliveryDoc and IsPurchaseDoc sort ids into
 * sales-delivery and purchase families, and flags in gVar.SysPara switch optional groups on or
 * off. Any exception stops the chain and shows its message in a WPF message box, and the method
 * returns the replacements already made.
 */
using Microsoft.Win32;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Data;
using System.Linq;

namespace seltalor.Util
{
    partial class ExcelHelper
    {
        /// <summary>
        /// Returns strCode with every placeholder that applies to this msgId replaced; placeholders
        /// outside the groups that apply are left as they stand. Only row 0 of dtblDoc is read. If
        /// the table is empty, the first row lookup that is reached throws, and the catch turns
        /// that into a message box. moCSCurreny supplies the symbol and code for amounts, and
        /// moCurrencyFreight is read only for purchase freight fields.
        /// </summary>
        private static string ReplaceCodeDocs(int msgId, string strCode, DataTable dtblDoc, CurrencyClass moCSCurreny, CurrencyClass moCurrencyFreight = null)
        {
            try
            {
                // Both flags are computed once and reused by several later groups. They overlap
                // with the explicit msgId checks, so msgId 9 counts as a sales-delivery document
                // and is also the point-of-sale case below.
                bool ifSalesDeliverDoc = IsSalesDeliveryDoc(msgId);
                bool ifPurchaseDoc = IsPurchaseDoc(msgId);

                /// custom fileds
                if (IsEnabledCustomFileds(msgId))
                {
                    // Custom fields run first, so any built-in placeholder that appears inside a
                    // custom value is also replaced by the steps below.
                    strCode = ReplaceCustomDocFiled(strCode, dtblDoc);
                }

                /// my company
                if (strCode.Contains(FIELD_COMPANY_NAME))
                {
                    // Company values come from the shared gVar.gMyCompany object rather than from
                    // dtblDoc, so they do not vary with the document being printed.
                    strCode = strCode.Replace(FIELD_COMPANY_NAME, gVar.gMyCompany.CompanyName);
                }
                if (strCode.Contains(FIELD_COMPANY_CONTACT))
                {
                    strCode = strCode.Replace(FIELD_COMPANY_CONTACT, gVar.gMyCompany.Contact);
                }
                if (strCode.Contains(FIELD_COMPANY_ADDRESS))
                {
                    strCode = strCode.Replace(FIELD_COMPANY_ADDRESS, gVar.gMyCompany.Address);
                }
                if (strCode.Contains(FIELD_COMPANY_MOBILE))
                {
                    strCode = strCode.Replace(FIELD_COMPANY_MOBILE, gVar.gMyCompany.Mobile);
                }
                if (strCode.Contains(FIELD_COMPANY_TEL))
                {
                    strCode = strCode.Replace(FIELD_COMPANY_TEL, gVar.gMyCompany.Tel);
                }
                if (strCode.Contains(FIELD_COMPANY_FAX))
                {
                    strCode = strCode.Replace(FIELD_COMPANY_FAX, gVar.gMyCompany.Fax);
                }
                if (strCode.Contains(FIELD_COMPANY_EMAIL))
                {
                    strCode = strCode.Replace(FIELD_COMPANY_EMAIL, gVar.gMyCompany.Email);
                }
                if (strCode.Contains(FIELD_COMPANY_BANK_ACCOUNT))
                {
                    strCode = strCode.Replace(FIELD_COMPANY_BANK_ACCOUNT, gVar.gMyCompany.CompanyBankAccount);
                }

                /// customer info
                if (strCode.Contains(FIELD_CUSTOMER_CODE))
                {
                    // Customer fields are replaced for every msgId, including purchase documents.
                    // When the template holds the token, the named column must exist in the row,
                    // or the DataRow indexer throws into the catch.
                    strCode = strCode.Replace(FIELD_CUSTOMER_CODE, dtblDoc.Rows[0]["customer_code"].ToString());
                }
                if (strCode.Contains(FIELD_CUSTOMER_NAME))
                {
                    strCode = strCode.Replace(FIELD_CUSTOMER_NAME, dtblDoc.Rows[0]["customer_name"].ToString());
                }
                if (strCode.Contains(FIELD_CUSTOMER_TAX_NO))
                {
                    strCode = strCode.Replace(FIELD_CUSTOMER_TAX_NO, dtblDoc.Rows[0]["customer_tax_no"].ToString());
                }
                // The customer PO number is filled only when the PO-number option is on; with it
                // off, the token stays in the output text.
                if (gVar.SysPara.EnabledCustomerPONo && strCode.Contains(FIELD_CUSTOMER_PO_NO))
                {
                    strCode = strCode.Replace(FIELD_CUSTOMER_PO_NO, dtblDoc.Rows[0]["customer_po_no"].ToString());
                }

                /// supplier info
                if (strCode.Length > 0)
                {
                    // Each Length > 0 guard skips its group when the template, as left by the
                    // earlier replacements, is empty.
                    if (strCode.Contains(FIELD_SUPPLIER_NAME))
                    {
                        strCode = strCode.Replace(FIELD_SUPPLIER_NAME, dtblDoc.Rows[0]["supplier_name"].ToString());
                    }
                    if (strCode.Contains(FIELD_SUPPLIER_CODE))
                    {
                        strCode = strCode.Replace(FIELD_SUPPLIER_CODE, dtblDoc.Rows[0]["supplier_code"].ToString());
                    }
                }

                /// amount
                if (strCode.Length > 0)
                {
                    /// total amount
                    if (strCode.Contains(FIELD_TOTAL_QTY))
                    {
                        // Quantity is printed as stored, with no currency symbol, while the money
                        // fields below are prefixed with the symbol from
                        // CurrencyClass.GetCSCurrencySymbol.
                        strCode = strCode.Replace(FIELD_TOTAL_QTY, dtblDoc.Rows[0]["total_qty_new"].ToString());
                    }
                    if (strCode.Contains(FIELD_SUBTOTAL))
                    {
                        // A money value is the cell's ToString text with the currency symbol in
                        // front. For example, with a symbol of "$" and a subtotal_new of "120.50",
                        // the placeholder becomes "$120.50". No rounding or number formatting
                        // happens here, so the text is whatever the column already holds.
                        strCode = strCode.Replace(FIELD_SUBTOTAL, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + dtblDoc.Rows[0]["subtotal_new"].ToString());
                    }
                    if (strCode.Contains(FIELD_TAX_RATE))
                    {
                        // The rate gets a percent sign, so a tax_rate_new of "8" prints as "8%".
                        // FIELD_TAX_RATE is handled before FIELD_TAX, which matters if the text of
                        // FIELD_TAX is part of FIELD_TAX_RATE.
                        strCode = strCode.Replace(FIELD_TAX_RATE, dtblDoc.Rows[0]["tax_rate_new"].ToString() + "%");
                    }
                    if (strCode.Contains(FIELD_TAX))
                    {
                        strCode = strCode.Replace(FIELD_TAX, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + dtblDoc.Rows[0]["tax_new"].ToString());
                    }
                    if (strCode.Contains(FIELD_OTHER_FEES))
                    {
                        strCode = strCode.Replace(FIELD_OTHER_FEES, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + dtblDoc.Rows[0]["other_fees_new"].ToString());
                    }
                    if (strCode.Contains(FIELD_SHIPPING))
                    {
                        strCode = strCode.Replace(FIELD_SHIPPING, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + dtblDoc.Rows[0]["shipping_new"].ToString());
                    }
                    if (strCode.Contains(FIELD_TOTAL_AMOUNT))
                    {
                        // FIELD_TOTAL_AMOUNT prints the total before discount and
                        // FIELD_TOTAL_AMOUNT_DIS the total after discount. As with the tax fields,
                        // their order matters if one token's text is contained in the other.
                        strCode = strCode.Replace(FIELD_TOTAL_AMOUNT, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + dtblDoc.Rows[0]["total_amount_new"].ToString());
                    }
                    if (strCode.Contains(FIELD_ADJUSTMENT))
                    {
                        strCode = strCode.Replace(FIELD_ADJUSTMENT, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + dtblDoc.Rows[0]["adjustment_new"].ToString());
                    }
                    if (strCode.Contains(FIELD_TOTAL_AMOUNT_DIS))
                    {
                        strCode = strCode.Replace(FIELD_TOTAL_AMOUNT_DIS, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + dtblDoc.Rows[0]["total_amount_after_discount_new"].ToString());
                    }

                    /// collection || payment amount
                    if (ifSalesDeliverDoc)
                    {
                        // Sales-delivery documents print the amount collected on this document and
                        // the linked sales order number.
                        if (strCode.Contains(FIELD_THIS_COLLECTION))
                        {
                            strCode = strCode.Replace(FIELD_THIS_COLLECTION, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + dtblDoc.Rows[0]["this_collection_new"].ToString());
                        }
                        if (strCode.Contains(FIELD_SO_NO))
                        {
                            strCode = strCode.Replace(FIELD_SO_NO, dtblDoc.Rows[0]["so_no"].ToString());
                        }

                        /// pos sales
                        if (msgId == 9)
                        {
                            // For msgId 9, the received amount comes from the point-of-sale column
                            // amount_received_pos, together with change and net received.
                            if (strCode.Contains(FIELD_AMOUNT_RECEIVED))
                            {
                                strCode = strCode.Replace(FIELD_AMOUNT_RECEIVED, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + dtblDoc.Rows[0]["amount_received_pos"].ToString());
                            }
                            if (strCode.Contains(FIELD_CHANGE))
                            {
                                strCode = strCode.Replace(FIELD_CHANGE, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + dtblDoc.Rows[0]["change_new"].ToString());
                            }
                            if (strCode.Contains(FIELD_NET_RECEIVED))
                            {
                                strCode = strCode.Replace(FIELD_NET_RECEIVED, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + dtblDoc.Rows[0]["net_received_new"].ToString());
                            }
                            // This Replace has no Contains guard, so it always reads row 0's
                            // payment_method column. For msgId 9 that column must exist even when
                            // the template lacks the token.
                            strCode = strCode.Replace(FIELD_PAYMENT_METHOD, dtblDoc.Rows[0]["payment_method"].ToString());

                        }
                        else
                        {
                            /// sales delivery
                            if (strCode.Contains(FIELD_AMOUNT_RECEIVED))
                            {
                                // For the other sales-delivery ids, the received amount and the
                                // total paid both print total_paid_new.
                                strCode = strCode.Replace(FIELD_AMOUNT_RECEIVED, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + dtblDoc.Rows[0]["total_paid_new"].ToString());
                            }
                            if (strCode.Contains(FIELD_TOTAL_PAID))
                            {
                                strCode = strCode.Replace(FIELD_TOTAL_PAID, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + dtblDoc.Rows[0]["total_paid_new"].ToString());
                            }
                        }

                    }
                    else if (msgId == 105 || msgId == 106)
                    {
                        // Ids 105 and 106 share the payment fields, but only 105 fills the
                        // purchase order number.
                        if (msgId == 105 && strCode.Contains(FIELD_PO_NO))
                        {
                            strCode = strCode.Replace(FIELD_PO_NO, dtblDoc.Rows[0]["po_no"].ToString());
                        }

                        if (strCode.Contains(FIELD_THIS_PAYMENT))
                        {
                            strCode = strCode.Replace(FIELD_THIS_PAYMENT, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + dtblDoc.Rows[0]["this_payment_new"].ToString());
                        }
                        if (strCode.Contains(FIELD_TOTAL_PAID))
                        {
                            strCode = strCode.Replace(FIELD_TOTAL_PAID, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + dtblDoc.Rows[0]["total_paid_new"].ToString());
                        }


                        // Freight fields need both msgId 105 and the shipping-in-purchasing
                        // option. Freight can carry its own currency, so the symbol and code here
                        // come from moCurrencyFreight rather than moCSCurreny.
                        if (msgId == 105 && gVar.SysPara.EnabledShippingInPurchasing)
                        {
                            if (strCode.Contains(FIELD_TOTAL_FREIGHT))
                            {
                                strCode = strCode.Replace(FIELD_TOTAL_FREIGHT, CurrencyClass.GetCSCurrencySymbol(moCurrencyFreight, true) + dtblDoc.Rows[0]["shipping_new"].ToString());
                            }
                            if (strCode.Contains(FIELD_CURRENCY_CODE_OF_FREIGHT))
                            {
                                // moCurrencyFreight defaults to null and its CurrencyCode is read
                                // directly here. If it is null and this token is present, a
                                // NullReferenceException goes to the catch.
                                strCode = strCode.Replace(FIELD_CURRENCY_CODE_OF_FREIGHT, moCurrencyFreight.CurrencyCode);
                            }
                        }
                    }

                    // Both families print the same balance_due_new value under two placeholder
                    // names, this-debt and balance-due.
                    if (ifSalesDeliverDoc || ifPurchaseDoc)
                    {
                        if (strCode.Contains(FIELD_THIS_DEBT))
                        {
                            strCode = strCode.Replace(FIELD_THIS_DEBT, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + dtblDoc.Rows[0]["balance_due_new"].ToString());
                        }
                        if (strCode.Contains(FIELD_BALANCE_DUE))
                        {
                            strCode = strCode.Replace(FIELD_BALANCE_DUE, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + dtblDoc.Rows[0]["balance_due_new"].ToString());
                        }
                    }

                    /// currency code
                    if (moCSCurreny != null)
                    {
                        // The document currency code is replaced without a Contains check, and
                        // only when a currency was supplied; with a null moCSCurreny the token is
                        // left in place.
                        strCode = strCode.Replace(FIELD_CURRENCY_CODE, moCSCurreny.CurrencyCode);
                    }

                    /// amount in words
                    if (strCode.Contains(FIELD_AMOUNT_IN_WORDS) || strCode.Contains(FIELD_AMOUNT_IN_WORDS_EN))
                    {
                        // amountWords is set only for purchase or sales documents. For any other
                        // msgId, ifReplaced stays false and the placeholders are left untouched
                        // rather than spelling out zero.
                        decimal amountWords = 0;
                        bool ifReplaced = false;

                        /// purchase
                        if (ifPurchaseDoc)
                        {
                            ifReplaced = true;
                            // The amount is parsed again from the cell text, using the current
                            // culture. An empty or non-numeric cell makes decimal.Parse throw into
                            // the catch; a DBNull, for example, becomes an empty string through
                            // ToString.
                            amountWords = decimal.Parse(dtblDoc.Rows[0]["total_amount_new"].ToString());
                        }
                        /// sales
                        else if (ifSalesDeliverDoc || msgId == 1 || msgId == 3)
                        {
                            ifReplaced = true;
                            // Purchase documents are checked first and spell out total_amount_new.
                            // Sales-delivery ids plus msgIds 1 and 3 spell out the after-discount
                            // total instead.
                            amountWords = decimal.Parse(dtblDoc.Rows[0]["total_amount_after_discount_new"].ToString());
                        }

                        if (ifReplaced)
                        {
                            if (strCode.Contains(FIELD_AMOUNT_IN_WORDS))
                            {
                                // The same amount feeds both word placeholders, with the last
                                // argument false here and true for the _EN token. Both calls read
                                // moCSCurreny.CurrencyCode directly, so this step needs a non-null
                                // currency.
                                strCode = strCode.Replace(FIELD_AMOUNT_IN_WORDS, GetWordsFromNumber(amountWords, moCSCurreny.CurrencyCode, false));
                            }
                            if (strCode.Contains(FIELD_AMOUNT_IN_WORDS_EN))
                            {
                                strCode = strCode.Replace(FIELD_AMOUNT_IN_WORDS_EN, GetWordsFromNumber(amountWords, moCSCurreny.CurrencyCode, true));
                            }
                        }
                    }

                    /// enable tax
                    if (gVar.SysPara.EnabledSalesTaxedPrice)
                    {
                        if (strCode.Contains(FIELD_TAXED_SUBTOTAL))
                        {
                            // With taxed sales prices enabled, the taxed-subtotal and
                            // after-tax-subtotal placeholders both print taxed_subtotal_new.
                            strCode = strCode.Replace(FIELD_TAXED_SUBTOTAL, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + dtblDoc.Rows[0]["taxed_subtotal_new"].ToString());
                        }
                        if (strCode.Contains(FIELD_AFTER_TAX_SUBTOTAL))
                        {
                            strCode = strCode.Replace(FIELD_AFTER_TAX_SUBTOTAL, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + dtblDoc.Rows[0]["taxed_subtotal_new"].ToString());
                        }
                    }
                }

                // This second top-level group fills text fields such as terms, delivery way,
                // document number, dates, people and deposits. It does not depend on anything the
                // amount group above did.
                if (strCode.Length > 0)
                {
                    /// payment terms
                    if (gVar.SysPara.EnabledSalesPaymentTerms)
                    {
                        if (strCode.Contains(FIELD_PAYMENT_TERMS))
                        {
                            // Payment terms are printed only when that option is on; otherwise the
                            // token remains in the text.
                            strCode = strCode.Replace(FIELD_PAYMENT_TERMS, dtblDoc.Rows[0]["payment_terms_note"].ToString());
                        }
                    }

                    if (strCode.Contains(FIELD_DELIVERY_WAY))
                    {
                        strCode = strCode.Replace(FIELD_DELIVERY_WAY, dtblDoc.Rows[0]["delivery_way_note"].ToString());
                    }

                    /// doc no
                    if (strCode.Contains(FIELD_VOUCHER_NO))
                    {
                        strCode = strCode.Replace(FIELD_VOUCHER_NO, dtblDoc.Rows[0]["voucher_no"].ToString());
                    }
                    if (strCode.Contains(FIELD_VOUCHER_DATE))
                    {
                        // The same voucher_date_new text is formatted by the gFun helpers: with
                        // date and time for msgId 9, and as a date only for every other id.
                        string strVoucherDate = dtblDoc.Rows[0]["voucher_date_new"].ToString();
                        string strDat;
                        if (msgId == 9)
                        {
                            strDat = gFun.FoarmatDateTimeWithSysFormat(strVoucherDate);
                        }
                        else
                        {
                            strDat = gFun.FoarmatDateWithSysFormat(strVoucherDate);
                        }
                        strCode = strCode.Replace(FIELD_VOUCHER_DATE, strDat);
                    }
                    if (strCode.Contains(FIELD_CREATED_BY))
                    {
                        strCode = strCode.Replace(FIELD_CREATED_BY, dtblDoc.Rows[0]["created_by"].ToString());
                    }
                    // Created-by and prepared-by both print created_by. Likewise, handled-by and
                    // received-from both print handled_by, and description and notes both print
                    // description.
                    if (strCode.Contains(FIELD_PREPARED_BY))
                    {
                        strCode = strCode.Replace(FIELD_PREPARED_BY, dtblDoc.Rows[0]["created_by"].ToString());
                    }
                    if (strCode.Contains(FIELD_HANDLED_BY))
                    {
                        strCode = strCode.Replace(FIELD_HANDLED_BY, dtblDoc.Rows[0]["handled_by"].ToString());
                    }
                    if (strCode.Contains(FIELD_RECEIVED_FROM))
                    {
                        strCode = strCode.Replace(FIELD_RECEIVED_FROM, dtblDoc.Rows[0]["handled_by"].ToString());
                    }
                    if (strCode.Contains(FIELD_SALESMAN))
                    {
                        strCode = strCode.Replace(FIELD_SALESMAN, dtblDoc.Rows[0]["salesman"].ToString());
                    }
                    if (strCode.Contains(FIELD_DESC))
                    {
                        strCode = strCode.Replace(FIELD_DESC, dtblDoc.Rows[0]["description"].ToString());
                    }
                    if (strCode.Contains(FIELD_NOTES))
                    {
                        strCode = strCode.Replace(FIELD_NOTES, dtblDoc.Rows[0]["description"].ToString());
                    }
                    if (strCode.Contains(FIELD_DEPOSIT))
                    {
                        // Deposit and deposit deduction are money fields, so they get the document
                        // currency symbol even though they sit in this text group.
                        strCode = strCode.Replace(FIELD_DEPOSIT, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + dtblDoc.Rows[0]["deposit_new"].ToString());
                    }
                    if (strCode.Contains(FIELD_DEPOSIT_DEDUCTION))
                    {
                        strCode = strCode.Replace(FIELD_DEPOSIT_DEDUCTION, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + dtblDoc.Rows[0]["deposit_deduction_new"].ToString());
                    }

                    ///customer PO || customer sales order
                    if (strCode.Length > 0)
                    {
                        // msgIds 3 and 101 print both the delivery date and the ship date from
                        // ship_date_new. The value goes through gFun.StrToDate and then
                        // ToShortDateString, so the output follows the current culture's short
                        // date pattern.
                        if (msgId == 3 || msgId == 101)
                        {
                            if (strCode.Contains(FIELD_DELIVERY_DATE))
                            {
                                strCode = strCode.Replace(FIELD_DELIVERY_DATE, gFun.StrToDate(dtblDoc.Rows[0]["ship_date_new"].ToString()).ToShortDateString());
                            }
                            if (strCode.Contains(FIELD_SHIP_DATE))
                            {
                                strCode = strCode.Replace(FIELD_SHIP_DATE, gFun.StrToDate(dtblDoc.Rows[0]["ship_date_new"].ToString()).ToShortDateString());
                            }
                        }

                        // Only msgId 1 prints the salesperson's cellphone and email.
                        if (msgId == 1)
                        {
                            /// quotation
                            if (strCode.Contains(FIELD_SALES_CELLPHONE))
                            {
                                strCode = strCode.Replace(FIELD_SALES_CELLPHONE, dtblDoc.Rows[0]["sales_cellphone"].ToString());
                            }
                            if (strCode.Contains(FIELD_SALES_EMAIL))
                            {
                                strCode = strCode.Replace(FIELD_SALES_EMAIL, dtblDoc.Rows[0]["sales_email"].ToString());
                            }
                        }
                    }


                    ///customer-info
                    if (strCode.Length > 0)
                    {
                        // The shipping contact fields apply to sales-delivery ids and msgIds 3 and
                        // 1. The switch inside adds invoice fields for a narrower set of ids.
                        if (ifSalesDeliverDoc || msgId == 3 || msgId == 1)
                        {
                            /// sales delivery, sales invoice, creditnote, retail, sales order, quotation
                            switch (msgId)
                            {
                                // Ids 10, 20, 16 and 11 fill the invoice number, the invoice date
                                // (as a short date) and the document time (date and time) from
                                // voucher_date_new. Ids that pass the outer check but match no
                                // case, such as 9, 3 and 1, go straight to the shipping fields.
                                case 10:
                                case 20:
                                case 16:
                                case 11:
                                    if (strCode.Contains(FIELD_INVOICE_NO))
                                    {
                                        strCode = strCode.Replace(FIELD_INVOICE_NO, dtblDoc.Rows[0]["invoice_no"].ToString());
                                    }
                                    if (strCode.Contains(FIELD_INVOICE_DATE))
                                    {
                                        strCode = strCode.Replace(FIELD_INVOICE_DATE, gFun.StrToDate(dtblDoc.Rows[0]["voucher_date_new"].ToString()).ToShortDateString());
                                    }
                                    if (strCode.Contains(FIELD_DOC_TIME))
                                    {
                                        strCode = strCode.Replace(FIELD_DOC_TIME, gFun.FoarmatDateTimeWithSysFormat(dtblDoc.Rows[0]["voucher_date_new"].ToString()));
                                    }

                                    /// picking
                                    if (gVar.SysPara.EnabledPicking)
                                    {
                                        /// delivery date
                                        if (strCode.Contains(FIELD_DELIVERY_DATE))
                                        {
                                            // With picking enabled, the delivery date comes from
                                            // delivery_date_new here, whereas msgIds 3 and 101
                                            // above use ship_date_new for the same token.
                                            strCode = strCode.Replace(FIELD_DELIVERY_DATE, gFun.StrToDate(dtblDoc.Rows[0]["delivery_date_new"].ToString()).ToShortDateString());
                                        }

                                        /// route
                                        if (strCode.Contains(FIELD_ROUTE))
                                        {
                                            strCode = strCode.Replace(FIELD_ROUTE, dtblDoc.Rows[0]["route_note"].ToString());
                                        }
                                    }

                                    break;
                            }

                            if (strCode.Contains(FIELD_SHIPPING_ADDRESS))
                            {
                                strCode = strCode.Replace(FIELD_SHIPPING_ADDRESS, dtblDoc.Rows[0]["shipping_address"].ToString());
                            }
                            if (strCode.Contains(FIELD_SHIPPING_ATTN))
                            {
                                // Shipping attention and shipping contact both print
                                // shipping_contact.
                                strCode = strCode.Replace(FIELD_SHIPPING_ATTN, dtblDoc.Rows[0]["shipping_contact"].ToString());
                            }
                            if (strCode.Contains(FIELD_SHIPPING_CONTACT))
                            {
                                strCode = strCode.Replace(FIELD_SHIPPING_CONTACT, dtblDoc.Rows[0]["shipping_contact"].ToString());
                            }
                            if (strCode.Contains(FIELD_SHIPPING_TEL))
                            {
                                strCode = strCode.Replace(FIELD_SHIPPING_TEL, dtblDoc.Rows[0]["shipping_tel"].ToString());
                            }
                            if (strCode.Contains(FIELD_SHIPPING_FAX))
                            {
                                strCode = strCode.Replace(FIELD_SHIPPING_FAX, dtblDoc.Rows[0]["shipping_fax"].ToString());
                            }
                            if (strCode.Contains(FIELD_SHIPPING_EMAIL))
                            {
                                strCode = strCode.Replace(FIELD_SHIPPING_EMAIL, dtblDoc.Rows[0]["shipping_email"].ToString());
                            }
                            if (strCode.Contains(FIELD_SHIPPING_REMARK))
                            {
                                strCode = strCode.Replace(FIELD_SHIPPING_REMARK, dtblDoc.Rows[0]["shipping_remark"].ToString());
                            }
                        }
                    }

                    /// buyer
                    if (strCode.Length > 0)
                    {
                        // Buyer is filled for any msgId whose template contains the token.
                        if (strCode.Contains(FIELD_BUYER))
                        {
                            strCode = strCode.Replace(FIELD_BUYER, dtblDoc.Rows[0]["buyer"].ToString());
                        }
                    }


                    /// warehouse in/out
                    if (msgId == 350)
                    {
                        // Only msgId 350 fills the source and destination warehouse names.
                        if (strCode.Contains(FIELD_WAREHOUSE_FROM))
                        {
                            strCode = strCode.Replace(FIELD_WAREHOUSE_FROM, dtblDoc.Rows[0]["warehouse_name_from"].ToString());
                        }
                        if (strCode.Contains(FIELD_WAREHOUSE_TO))
                        {
                            strCode = strCode.Replace(FIELD_WAREHOUSE_TO, dtblDoc.Rows[0]["warehouse_name_to"].ToString());
                        }
                    }

                    /// delivery status
                    if (gVar.SysPara.EnabledDeliveryStatus)
                    {
                        // Delivery status needs both the delivery-status option and a
                        // sales-delivery id.
                        if (ifSalesDeliverDoc)
                        {
                            if (strCode.Contains(FIELD_DELIVERY_STATUS))
                            {
                                strCode = strCode.Replace(FIELD_DELIVERY_STATUS, dtblDoc.Rows[0]["delivery_status_note"].ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // On any exception, the message is shown to the user and the chain stops. Because
                // strCode was reassigned after each step, the returned string keeps every
                // replacement made before the failure.
                System.Windows.MessageBox.Show(e.Message);
            }

            // The caller gets the template string either way; apart from the message box, the
            // return value does not show whether a failure happened.
            return strCode;
        }

        /// <summary>
        /// Marks ids 10, 9, 16, 11 and INDEX_CUSTOM_PRICE1_GOODS_IMPORT as sales-delivery
        /// documents. This flag drives the collection, balance, amount-in-words, shipping and
        /// delivery-status fields above.
        /// </summary>
        private static bool IsSalesDeliveryDoc(int msgId)
        {
            if (msgId == 10 || msgId == 9 || msgId == INDEX_CUSTOM_PRICE1_GOODS_IMPORT || msgId == 16 || msgId == 11)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Marks ids 105, 106 and 101 as purchase documents. This flag makes amount in words use
        /// total_amount_new and turns on the balance fields.
        /// </summary>
        private static bool IsPurchaseDoc(int msgId)
        {
            if (msgId == 105 || msgId == 106 || msgId == 101)
            {
                return true;
            }

            return false;
        }
    }
}
