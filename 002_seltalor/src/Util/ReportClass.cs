/*
 * Two plain data holders with no logic. InitialCostClass keeps quantity, unit cost and amount as
 * decimals, and Amount is stored rather than computed from Qty and UnitCost. PaymentClass holds
 * each payment field, including amounts and dates, as a string.
 */
using System;
using System.IO.Packaging;
using System.Windows.Markup;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;
using System.Windows;
using NPOI.SS.Formula.Functions;
using System.Data.SqlClient;
using System.Data.Common;
using System.Windows.Xps;
namespace seltalor.Util
{
    public class InitialCostClass
    {
        public decimal Qty { get; set; }
        public decimal UnitCost { get; set; }
        public decimal Amount { get; set; }
    }
    public class PaymentClass
    {
        public String DocDate { get; set; }
        public String DocNo { get; set; }
        public String CSName { get; set; }
        /// <summary>
        /// Amount and BalanceDue are strings, so any formatting happens before assignment, and
        /// summing them needs parsing first.
        /// </summary>
        public String Amount { get; set; }
        public String PaymentMode { get; set; }
        public String Payee { get; set; }
        public String Payer { get; set; }
        public String Description { get; set; }
        public String BalanceDue { get; set; }
        public String CurrencyCode { get; set; }
    }
}
