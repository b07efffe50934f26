/*
 * Fills placeholder tokens in a template string with real values. The values come from contact and
 * address tables, a document table, a payment object with its currency, the global company record
 * and system parameters. Each Replace… method checks every token it knows with Contains and swaps
 * in the value. It returns the updated string, so a caller can chain several of these methods on
 * the same text. All but ReplaceCustomDocFiled catch any exception, show its message in a message
 * box and return whatever was replaced up to that point. IsEnabledCustomFileds maps a message id
 * to a system-parameter flag; ReplaceCustomDocFiled performs no such check itself.
 */
using System.Data;
using System;
using System.Windows;
using NPOI.XSSF.UserModel;

namespace seltalor.Util
{
    partial class ExcelHelper
    {
       /// <summary>
       /// Chooses a token set by msgId. The customer ids fill customer tokens: contact details come
       /// from row 0 of dtblContact and the address from row 0 of dtblAddress. Id 120 fills
       /// supplier tokens, all taken from row 0 of dtblAddress. A null or empty table replaces the
       /// token with an empty string, so the token is removed rather than left visible.
       /// </summary>
       private static string ReplaceCustomerDefaultContactAddr(int msgId, string strCode, DataTable dtblContact, DataTable dtblAddress)
       {
           try
           {
               // Any msgId not listed below leaves strCode unchanged, because no case matches.
               switch (msgId)
               {
                   case 1:
                   case 3:
                   case 9:
                   case 10:
                   case 11:
                   case 16:
                   case 20:
                   case 264:
                       // The attention and contact tokens both read the same "contact" column, so
                       // they always print the same name.
                       if (strCode.Contains(FIELD_CUSTOMER_ATTN))
                       {
                           // A DBNull cell converts to an empty string through ToString, so a
                           // blank database value also removes the token. A column missing from
                           // the table throws, which the catch below reports.
                           string strCustomerAttn = dtblContact != null && dtblContact.Rows.Count > 0 ? dtblContact.Rows[0]["contact"].ToString() : "";
                           strCode = strCode.Replace(FIELD_CUSTOMER_ATTN, strCustomerAttn);
                       }
                       if (strCode.Contains(FIELD_CUSTOMER_CONTACT))
                       {
                           string strCustomerContact = dtblContact != null && dtblContact.Rows.Count > 0 ? dtblContact.Rows[0]["contact"].ToString() : "";
                           strCode = strCode.Replace(FIELD_CUSTOMER_CONTACT, strCustomerContact);
                       }
                       // The mobile and telephone tokens both read the "tel" column. A template
                       // using both shows the same number twice.
                       if (strCode.Contains(FIELD_CUSTOMER_MOBILE))
                       {
                           string strCustomerMobile = dtblContact != null && dtblContact.Rows.Count > 0 ? dtblContact.Rows[0]["tel"].ToString() : "";
                           strCode = strCode.Replace(FIELD_CUSTOMER_MOBILE, strCustomerMobile);
                       }
                       if (strCode.Contains(FIELD_CUSTOMER_TEL))
                       {
                           string strCustomerTel = dtblContact != null && dtblContact.Rows.Count > 0 ? dtblContact.Rows[0]["tel"].ToString() : "";
                           strCode = strCode.Replace(FIELD_CUSTOMER_TEL, strCustomerTel);
                       }
                       if (strCode.Contains(FIELD_CUSTOMER_FAX))
                       {
                           string strCustomerFax = dtblContact != null && dtblContact.Rows.Count > 0 ? dtblContact.Rows[0]["fax"].ToString() : "";
                           strCode = strCode.Replace(FIELD_CUSTOMER_FAX, strCustomerFax);
                       }
                       if (strCode.Contains(FIELD_CUSTOMER_EMAIL))
                       {
                           string strCustomerEmail = dtblContact != null && dtblContact.Rows.Count > 0 ? dtblContact.Rows[0]["email"].ToString() : "";
                           strCode = strCode.Replace(FIELD_CUSTOMER_EMAIL, strCustomerEmail);
                       }
                       if (strCode.Contains(FIELD_CUSTOMER_REMARK))
                       {
                           string strCustomerRemark = dtblContact != null && dtblContact.Rows.Count > 0 ? dtblContact.Rows[0]["remark"].ToString() : "";
                           strCode = strCode.Replace(FIELD_CUSTOMER_REMARK, strCustomerRemark);
                       }

                       // The customer address is the one value in this case read from dtblAddress
                       // instead of dtblContact.
                       if (strCode.Contains(FIELD_CUSTOMER_ADDRESS))
                       {
                           string strCustomerAddress = dtblAddress != null && dtblAddress.Rows.Count > 0 ? dtblAddress.Rows[0]["address"].ToString() : "";
                           strCode = strCode.Replace(FIELD_CUSTOMER_ADDRESS, strCustomerAddress);
                       }

                       break;
                   // For 120 dtblContact is ignored entirely. The supplier contact name comes from
                   // the "contact" column of the address table.
                   case 120:
                       if (strCode.Contains(FIELD_SUPPLIER_CONTACT))
                       {
                           string strContact = dtblAddress != null && dtblAddress.Rows.Count > 0 ? dtblAddress.Rows[0]["contact"].ToString() : "";
                           strCode = strCode.Replace(FIELD_SUPPLIER_CONTACT, strContact);
                       }
                       if (strCode.Contains(FIELD_SUPPLIER_MOBILE))
                       {
                           string strTel = dtblAddress != null && dtblAddress.Rows.Count > 0 ? dtblAddress.Rows[0]["tel"].ToString() : "";
                           strCode = strCode.Replace(FIELD_SUPPLIER_MOBILE, strTel);
                       }
                       if (strCode.Contains(FIELD_SUPPLIER_TEL))
                       {
                           string strTel = dtblAddress != null && dtblAddress.Rows.Count > 0 ? dtblAddress.Rows[0]["tel"].ToString() : "";
                           strCode = strCode.Replace(FIELD_SUPPLIER_TEL, strTel);
                       }
                       if (strCode.Contains(FIELD_SUPPLIER_FAX))
                       {
                           string strFax = dtblAddress != null && dtblAddress.Rows.Count > 0 ? dtblAddress.Rows[0]["fax"].ToString() : "";
                           strCode = strCode.Replace(FIELD_SUPPLIER_FAX, strFax);
                       }
                       if (strCode.Contains(FIELD_SUPPLIER_EMAIL))
                       {
                           string strEmail = dtblAddress != null && dtblAddress.Rows.Count > 0 ? dtblAddress.Rows[0]["email"].ToString() : "";
                           strCode = strCode.Replace(FIELD_SUPPLIER_EMAIL, strEmail);
                       }
                       if (strCode.Contains(FIELD_SUPPLIER_REMARK))
                       {
                           string strRemark = dtblAddress != null && dtblAddress.Rows.Count > 0 ? dtblAddress.Rows[0]["remark"].ToString() : "";
                           strCode = strCode.Replace(FIELD_SUPPLIER_REMARK, strRemark);
                       }
                       if (strCode.Contains(FIELD_SUPPLIER_ADDRESS))
                       {
                           string strAddress = dtblAddress != null && dtblAddress.Rows.Count > 0 ? dtblAddress.Rows[0]["address"].ToString() : "";
                           strCode = strCode.Replace(FIELD_SUPPLIER_ADDRESS, strAddress);
                       }
                       break;

               }
           }
           catch (Exception ex)
           {
               // After the message is shown, execution continues to the return, so the caller
               // receives a partly replaced string rather than an exception.
               MessageBox.Show(ex.Message);
           }
           return strCode;
       }

       /// <summary>
       /// Performs the same supplier replacement as msgId 120 above, without the msgId switch. The
       /// same rules apply: empty string for a null or empty table, and mobile and tel both filled
       /// from "tel".
       /// </summary>
       private static string ReplaceSupplierAddrByCode(string strCode, DataTable dtblAddress)
       {
           try
           {
               if (strCode.Contains(FIELD_SUPPLIER_CONTACT))
               {
                   string strContact = dtblAddress != null && dtblAddress.Rows.Count > 0 ? dtblAddress.Rows[0]["contact"].ToString() : "";
                   strCode = strCode.Replace(FIELD_SUPPLIER_CONTACT, strContact);
               }
               if (strCode.Contains(FIELD_SUPPLIER_MOBILE))
               {
                   string strTel = dtblAddress != null && dtblAddress.Rows.Count > 0 ? dtblAddress.Rows[0]["tel"].ToString() : "";
                   strCode = strCode.Replace(FIELD_SUPPLIER_MOBILE, strTel);
               }
               if (strCode.Contains(FIELD_SUPPLIER_TEL))
               {
                   string strTel = dtblAddress != null && dtblAddress.Rows.Count > 0 ? dtblAddress.Rows[0]["tel"].ToString() : "";
                   strCode = strCode.Replace(FIELD_SUPPLIER_TEL, strTel);
               }
               if (strCode.Contains(FIELD_SUPPLIER_FAX))
               {
                   string strFax = dtblAddress != null && dtblAddress.Rows.Count > 0 ? dtblAddress.Rows[0]["fax"].ToString() : "";
                   strCode = strCode.Replace(FIELD_SUPPLIER_FAX, strFax);
               }
               if (strCode.Contains(FIELD_SUPPLIER_EMAIL))
               {
                   string strEmail = dtblAddress != null && dtblAddress.Rows.Count > 0 ? dtblAddress.Rows[0]["email"].ToString() : "";
                   strCode = strCode.Replace(FIELD_SUPPLIER_EMAIL, strEmail);
               }
               if (strCode.Contains(FIELD_SUPPLIER_REMARK))
               {
                   string strRemark = dtblAddress != null && dtblAddress.Rows.Count > 0 ? dtblAddress.Rows[0]["remark"].ToString() : "";
                   strCode = strCode.Replace(FIELD_SUPPLIER_REMARK, strRemark);
               }
               if (strCode.Contains(FIELD_SUPPLIER_ADDRESS))
               {
                   string strAddress = dtblAddress != null && dtblAddress.Rows.Count > 0 ? dtblAddress.Rows[0]["address"].ToString() : "";
                   strCode = strCode.Replace(FIELD_SUPPLIER_ADDRESS, strAddress);
               }
           }
           catch (Exception ex)
           {
               MessageBox.Show(ex.Message);
           }
           return strCode;
       }

       /// <summary>
       /// Fills inventory-count tokens from row 0 of dtblDoc plus the supplied row count. Unlike
       /// the contact methods, row 0 is not guarded. For example, with intTotalRows 12 and an empty
       /// dtblDoc, the total-rows token becomes "12". The warehouse lookup then throws, the message
       /// box appears, and the returned text still holds the warehouse and later tokens.
       /// </summary>
       private static string ReplaceCodeInventoryCount(string strCode, DataTable dtblDoc,int intTotalRows)
       {
           try
           {
               if (strCode.Contains(FIELD_TOTAL_ROWS))
               {
                   // The count comes from the caller rather than from dtblDoc.Rows.Count, so it
                   // reflects whatever the caller counted.
                   strCode = strCode.Replace(FIELD_TOTAL_ROWS, intTotalRows.ToString());
               }
               if (strCode.Contains(FIELD_WAREHOUSE))
               {
                   strCode = strCode.Replace(FIELD_WAREHOUSE, dtblDoc.Rows[0]["warehouse_name"].ToString());
               }
               if (strCode.Contains(FIELD_DEADLINE))
               {
                   // The raw text of the deadline column is passed to
                   // gFun.FoarmatDateTimeWithSysFormat, and its result is inserted.
                   strCode = strCode.Replace(FIELD_DEADLINE, gFun.FoarmatDateTimeWithSysFormat(dtblDoc.Rows[0]["deadline"].ToString()));
               }
               if (strCode.Contains(FIELD_VOUCHER_NO))
               {
                   strCode = strCode.Replace(FIELD_VOUCHER_NO, dtblDoc.Rows[0]["voucher_no"].ToString());
               }
               if (strCode.Contains(FIELD_CREATED_BY))
               {
                   strCode = strCode.Replace(FIELD_CREATED_BY, dtblDoc.Rows[0]["created_by"].ToString());
               }
               // Prepared-by uses the same "created_by" column as the created-by token.
               if (strCode.Contains(FIELD_PREPARED_BY))
               {
                   strCode = strCode.Replace(FIELD_PREPARED_BY, dtblDoc.Rows[0]["created_by"].ToString());
               }
               if (strCode.Contains(FIELD_DESC))
               {
                   strCode = strCode.Replace(FIELD_DESC, dtblDoc.Rows[0]["description"].ToString());
               }
           }
           catch (Exception ex)
           {
               MessageBox.Show(ex.Message);
           }
           return strCode;
       }

       /// <summary>
       /// Fills payment tokens from oPayment's string properties. Monetary amounts are prefixed
       /// with the symbol returned by CurrencyClass.GetCSCurrencySymbol for moCSCurreny. If a
       /// property is null, string.Replace treats it as empty and removes the token.
       /// </summary>
       private static string ReplaceCodePayment(string strCode, PaymentClass oPayment,CurrencyClass moCSCurreny)
       {
           try
           {
               if (strCode.Contains(FIELD_VOUCHER_DATE))
               {
                   strCode = strCode.Replace(FIELD_VOUCHER_DATE, oPayment.DocDate);
               }
               if (strCode.Contains(FIELD_VOUCHER_NO))
               {
                   strCode = strCode.Replace(FIELD_VOUCHER_NO, oPayment.DocNo);
               }
               // Customer name and supplier name both come from CSName, so one template can serve
               // both sides of a payment.
               if (strCode.Contains(FIELD_CUSTOMER_NAME))
               {
                   strCode = strCode.Replace(FIELD_CUSTOMER_NAME, oPayment.CSName);
               }
               if (strCode.Contains(FIELD_SUPPLIER_NAME))
               {
                   strCode = strCode.Replace(FIELD_SUPPLIER_NAME, oPayment.CSName);
               }
               if (strCode.Contains(FIELD_AMOUNT))
               {
                   // The amount is inserted exactly as oPayment.Amount holds it, with the symbol
                   // prepended. It is not reformatted.
                   strCode = strCode.Replace(FIELD_AMOUNT, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + oPayment.Amount);
               }
               if (strCode.Contains(FIELD_AMOUNT_IN_WORDS))
               {
                   // oPayment.Amount is parsed with decimal.Parse under the current culture. Text
                   // that does not parse throws a FormatException, which is caught below. By then
                   // the amount token has already been replaced, but this and all later tokens are
                   // left as they are.
                   strCode = strCode.Replace(FIELD_AMOUNT_IN_WORDS, GetWordsFromNumber(decimal.Parse(oPayment.Amount), moCSCurreny.CurrencyCode, false));
               }
               if (strCode.Contains(FIELD_AMOUNT_IN_WORDS_EN))
               {
                   // Differs from the previous call only in passing true as the last argument to
                   // GetWordsFromNumber, for the separate _EN token.
                   strCode = strCode.Replace(FIELD_AMOUNT_IN_WORDS_EN, GetWordsFromNumber(decimal.Parse(oPayment.Amount), moCSCurreny.CurrencyCode,true));
               }
               if (strCode.Contains(FIELD_CURRENCY_CODE))
               {
                   strCode = strCode.Replace(FIELD_CURRENCY_CODE, moCSCurreny.CurrencyCode);
               }
               if (strCode.Contains(FIELD_BALANCE_DUE))
               {
                   // The balance due gets the same currency-symbol prefix as the amount and is
                   // also inserted unparsed.
                   strCode = strCode.Replace(FIELD_BALANCE_DUE, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + oPayment.BalanceDue);
               }
               if (strCode.Contains(FIELD_PAYMENT_MODE))
               {
                   strCode = strCode.Replace(FIELD_PAYMENT_MODE, oPayment.PaymentMode);
               }
               if (strCode.Contains(FIELD_PAYMENT_METHOD))
               {
                   // Payment method and payment mode both print PaymentMode.
                   strCode = strCode.Replace(FIELD_PAYMENT_METHOD, oPayment.PaymentMode);
               }
               if (strCode.Contains(FIELD_PAYEE))
               {
                   strCode = strCode.Replace(FIELD_PAYEE, oPayment.Payee);
               }
               if (strCode.Contains(FIELD_PAYER))
               {
                   strCode = strCode.Replace(FIELD_PAYER, oPayment.Payer);
               }
               if (strCode.Contains(FIELD_DESC))
               {
                   strCode = strCode.Replace(FIELD_DESC, oPayment.Description);
               }
           }
           catch (Exception ex)
           {
               MessageBox.Show(ex.Message);
           }
           return strCode;
       }

       /// <summary>
       /// Reads the global gVar.gMyCompany record. Because each property is read only after
       /// Contains succeeds, the record is only touched when the template holds at least one
       /// company token.
       /// </summary>
       private static string ReplaceCodeCompany(string strCode)
       {
           try
           {
               if (strCode.Contains(FIELD_COMPANY_NAME))
               {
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
                   // The bank-account token is the last one checked. A template with no company
                   // tokens passes through without reading gVar.gMyCompany at all.
                   strCode = strCode.Replace(FIELD_COMPANY_BANK_ACCOUNT, gVar.gMyCompany.CompanyBankAccount);
               }

           }
           catch (Exception ex)
           {
               MessageBox.Show(ex.Message);
           }
           return strCode;
       }

       /// <summary>
       /// Replaces the five custom-field tokens with columns custom_field1 to custom_field5 from
       /// row 0 of dtblDoc. This method has no try/catch, so an empty or null dtblDoc, or a missing
       /// column, throws out to the caller instead of showing a message box.
       /// </summary>
       private static string ReplaceCustomDocFiled(string strCode,DataTable dtblDoc)
       {
           if (strCode.Contains(FIELD_CUSTOM_FILED1))
           {
               // Row 0 is read again for each token, so every token present requires the table to
               // have at least one row.
               strCode = strCode.Replace(FIELD_CUSTOM_FILED1, dtblDoc.Rows[0]["custom_field1"].ToString());
           }
           if (strCode.Contains(FIELD_CUSTOM_FILED2))
           {
               strCode = strCode.Replace(FIELD_CUSTOM_FILED2, dtblDoc.Rows[0]["custom_field2"].ToString());
           }
           if (strCode.Contains(FIELD_CUSTOM_FILED3))
           {
               strCode = strCode.Replace(FIELD_CUSTOM_FILED3, dtblDoc.Rows[0]["custom_field3"].ToString());
           }
           if (strCode.Contains(FIELD_CUSTOM_FILED4))
           {
               strCode = strCode.Replace(FIELD_CUSTOM_FILED4, dtblDoc.Rows[0]["custom_field4"].ToString());
           }
           if (strCode.Contains(FIELD_CUSTOM_FILED5))
           {
               strCode = strCode.Replace(FIELD_CUSTOM_FILED5, dtblDoc.Rows[0]["custom_field5"].ToString());
           }
           
           
           return strCode;
       }

       /// <summary>
       /// Returns the system-parameter flag that governs custom fields for a message id. Ids 9, 10,
       /// 11, 16 and 20 share one flag. Any id not listed, including 120 and 264, which
       /// ReplaceCustomerDefaultContactAddr handles, yields false.
       /// </summary>
       private static bool IsEnabledCustomFileds(int msgId)
       {
           // Defaults to false, so an unknown msgId means custom fields are treated as disabled.
           bool isEnabled = false;
           switch (msgId)
           {
               case 1:
                   isEnabled = gVar.SysPara.EnabledQtnCustomFileds;
                   break;
               case 3:
                   isEnabled = gVar.SysPara.EnabledSoCustomFileds;
                   break;
               case 9:
               case 10:
               case 11:
               case 16:
               case 20:
                   isEnabled = gVar.SysPara.EnabledSbCustomFileds;
                   break;
               case 101:
                   isEnabled = gVar.SysPara.EnabledPoCustomFileds;
                   break;
               case 105:
                   isEnabled = gVar.SysPara.EnabledRiCustomFileds;
                   break;
           }
           // Nothing here calls ReplaceCustomDocFiled. The flag only takes effect where a caller
           // checks it first.
           return isEnabled;
       }
    }
}
