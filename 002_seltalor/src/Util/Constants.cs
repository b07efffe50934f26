/*
 * Holds the integer and string codes that the program compares against database columns, menu ids
 * and settings. They are grouped into nested static classes, so a caller writes a qualified name
 * such as gVar.VoucherType.Invoice or MsgId.SalesOrder instead of a bare number. Almost every
 * member is a const, so its value is compiled into the code that uses it; values stored in the
 * database must also keep matching rows already saved. The one computed member is
 * sysConst.DIR_NAME, which rebuilds its folder path on each read. Two extension methods hand an
 * int back unchanged.
 */
namespace seltalor.Util
{
    partial class gVar
    {
        //open mode of a document tab (intOpType, OpenTab 2nd argument)
        public static class ENUM_OP_TYPE
        {
            /// <summary>
            /// Values run 1 to 7 with no gaps: the first four give the action a tab performs on its
            /// record, while 5 to 7 open a tab prefilled from another document.
            /// </summary>
            public const int OP_TYPE_ADD = 1;
            public const int OP_TYPE_EDIT = 2;
            public const int OP_TYPE_VIEW_ONLY = 3;
            public const int OP_TYPE_DELETE = 4;
            public const int OP_TYPE_FROM_ORDER = 5;                 //invoice from SO, PI from PO
            public const int OP_TYPE_FROM_SALES_ORDER_TO_PO = 6;
            public const int OP_TYPE_FROM_QUOTATION = 7;             //SO from quotation
        }

        //voucher_type_id of stock_io/money_io/voucher_no, from_doc_type(_id) of the link tables
        public static class VoucherType
        {
            /// <summary>
            /// Ids are not contiguous: sales documents sit in 2–6, purchase and stock documents in
            /// 10–16, money vouchers in 20–25, and transfer and count at 30–31. The same number is
            /// stored in several tables, so renumbering one would stop it matching rows already
            /// saved.
            /// </summary>
            public const int SalesOrder = 2;
            public const int Invoice = 3;
            public const int Return = 4;
            public const int Quotation = 5;
            public const int DepositDeduction = 6;
            public const int PurchaseOrder = 10;
            public const int Purchase = 12;
            public const int PurchaseReturn = 13;
            public const int StockInInternal = 14;
            public const int StockOutInternal = 15;
            public const int Freight = 16;
            public const int Receipt = 20;
            public const int Payment = 21;
            public const int PODeposit = 22;
            public const int SODeposit = 23;
            public const int Expense = 24;
            public const int Income = 25;
            public const int Transfer = 30;
            public const int StockCount = 31;
            /// <summary>
            /// The negative value cannot collide with any of the positive voucher type ids above.
            /// </summary>
            public const int OpeningBalance = -1;                    //statement line only, no voucher
        }

        //sb.status_id, pi.status_id
        public static class SBStatus
        {
            /// <summary>
            /// The same five codes serve both the sb and pi status columns; 2 and 3 separate fully
            /// settled from partly settled.
            /// </summary>
            public const int DRAFT = 0;                              //unpaid (not picked)
            public const int SAVED = 1;                              //picked
            public const int HAD_BEEN_SETTLE = 2;                    //paid
            public const int HAD_BEEN_SETTLE_PARTIAL = 3;            //part-paid
            public const int SENT = 4;                               //overpaid
        }

        /// <summary>
        /// Splits documents into three areas, numbered 1 to 3.
        /// </summary>
        public static class enumDocCategory
        {
            public const int SALES = 1;
            public const int PURCHASE = 2;
            public const int INVENTORY = 3;
        }

        //customer_supplier.type
        public static class CustomerSupplierType
        {
            /// <summary>
            /// One customer_supplier table holds both kinds of party, and type 1 or 2 tells them
            /// apart.
            /// </summary>
            public const int CCUSTOMER = 1;
            public const int CSUPPLIER = 2;
        }

        //customer_supplier.is_reserved
        public static class CS_Reserved_Type
        {
            /// <summary>
            /// 0 marks an ordinary record, and 1 and 2 mark the reserved MEMBER and CASH records.
            /// </summary>
            public const int NONE = 0;
            public const int MEMBER = 1;
            public const int CASH = 2;
        }

        //price_level_id
        public static class enumPriceLevel
        {
            /// <summary>
            /// Levels 1 to 3 are named tiers and 4 to 8 are the lettered levels A to E, eight
            /// consecutive ids in all.
            /// </summary>
            public const int PRICE_RETAIL = 1;
            public const int PRICE_WHOLESALE = 2;
            public const int PRICE_SPECIAL = 3;
            public const int PRICE_LEVEL_A = 4;
            public const int PRICE_LEVEL_B = 5;
            public const int PRICE_LEVEL_C = 6;
            public const int PRICE_LEVEL_D = 7;
            public const int PRICE_LEVEL_E = 8;
        }

        public static class ENUM_PRINT_TYPES
        {
            /// <summary>
            /// Selects where a print job goes: printer, on-screen preview or export.
            /// </summary>
            public const int PRINT_TYPE_PRINTER = 1;
            public const int PRINT_TYPE_PREVIEW = 2;
            public const int PRINT_TYPE_EXPORT = 3;
        }

        public static class YesNo
        {
            /// <summary>
            /// Names the 0/1 values of flags that are stored as ints.
            /// </summary>
            public const int No = 0;
            public const int Yes = 1;
        }

        public static class ENUM_MOVE_PAGE
        {
            /// <summary>
            /// Four paging commands, numbered 1 to 4.
            /// </summary>
            public const int MOVE_PAGE_FIRST = 1;
            public const int MOVE_PAGE_PREV = 2;
            public const int MOVE_PAGE_NEXT = 3;
            public const int MOVE_PAGE_LAST = 4;
        }

        //ids of sysFun.cboLoadDateRangeForStatement
        public static class DateRangeCompareType
        {
            /// <summary>
            /// The ids jump from 1 and 2 to 8 and 20, so they cannot serve as list positions.
            /// </summary>
            public const int TODAY = 1;
            public const int CURRENT_WEEK = 2;                       //last 7 days
            public const int THIS_MONTH = 8;
            public const int CUSTOM = 20;
        }

        //import template types of ExcelHelper.GetImportTemplateName
        public const int INDEX_CUSTOMER = 1;
        /// <summary>
        /// The INDEX_ values sit directly in gVar rather than in a nested class, so they are
        /// written gVar.INDEX_SUPPLIER and so on; 1 to 5 pick one of five import templates.
        /// </summary>
        public const int INDEX_SUPPLIER = 2;
        public const int INDEX_PERSONALISED_PRICE = 3;
        public const int INDEX_ITEMS = 4;
        public const int INDEX_INV_ADJUSTMENT = 5;

        public static class enumTextLength
        {
            /// <summary>
            /// Length limit of 100 for the PO comment text.
            /// </summary>
            public const int PO_COMMENT = 100;
        }

        //gLicense.EditionType
        public static class LicenseType
        {
            /// <summary>
            /// Edition codes 4 and 5, compared against gLicense.EditionType.
            /// </summary>
            public const int INT_SW_ADVANCED = 4;
            public const int INT_SW_PRO = 5;
        }
    }

    //msgId: menu/tab id, print template id, sys_para_print.msg_id, INI key
    public static class MsgId
    {
        /// <summary>
        /// One number ties a screen's tab, print layout and saved INI settings together. Ids
        /// cluster by area: sales below 100, purchase 101–122, goods in the 200s, money 250–271 and
        /// inventory 350–363.
        /// </summary>
        public const int Quotation = 1;
        public const int SalesOrder = 3;
        public const int TaxRateSales = 8;
        public const int Receipt = 9;
        public const int BillOfSale = 10;
        public const int SaleReturn = 11;
        public const int Picking = 13;
        public const int DeliveryNote = 16;
        public const int CashSale = 20;
        public const int Customer = 30;
        public const int CustomerSpecificPrice = 33;
        public const int SalesVolume = 50;
        public const int SalesPerformance = 52;
        public const int SalesDetail = 53;
        public const int PurchaseOrder = 101;
        public const int PurchaseOrderList = 102;
        public const int WarehouseReceipt = 105;
        public const int PurchaseReturn = 106;
        public const int PurchaseReceiptList = 107;
        public const int SupplierStatement = 120;
        public const int PurchaseDetails = 122;
        public const int Goods = 200;
        public const int AddGoods = 201;
        public const int EditGoods = 202;
        public const int ViewGoods = 203;
        public const int Barcode = 212;
        public const int ReceivePayment = 250;
        public const int ReceiptList = 251;
        public const int MakePayment = 252;
        public const int Expense = 258;
        public const int ExpenseList = 259;
        public const int CustomerStatement = 264;
        public const int CustomerAR = 271;
        public const int InventoryTransfer = 350;
        public const int InventoryCount = 352;
        public const int EmployeeReturnsGoods = 354;
        public const int InternalStockInList = 355;
        public const int GoodsRequisition = 356;
        public const int InventoryReport = 360;
        public const int InventoryDetails = 361;
        public const int BatchNoList = 363;
    }

    //so.status_id, po.status_id
    public static class EnumSalesOrderStatus
    {
        /// <summary>
        /// WIP lies between UNFINISHED and CLOSE, but per its comment it is a filter value that
        /// covers OPEN and UNFINISHED.
        /// </summary>
        public const int OPEN = 0;
        public const int UNFINISHED = 1;                             //partly shipped/received
        public const int WIP = 2;                                    //list filter: 0 or 1
        public const int CLOSE = 3;
    }

    //sq.status_id
    public static class QtnStatus
    {
        /// <summary>
        /// Cancelled is 10, not 2, leaving a gap after Closed.
        /// </summary>
        public const int Opening = 0;
        public const int Closed = 1;
        public const int Cancelled = 10;
    }

    public static class sysConst
    {
        /// <summary>
        /// DefaultID is the text "-1" for ids handled as strings. The sort flags are 1 for
        /// descending and 2 for ascending. The two INI strings are prefixes for section and key
        /// names, which join a user id or a MsgId.
        /// </summary>
        public const string DefaultID = "-1";
        public const int DescSort = 1;
        public const int AscSort = 2;
        public const string TAX_RATE_SALES = "TAX_RATE_SALES";
        public const string INI_SECTION_PREFIXION = "USER_ID";
        public const string INI_MSGID_PRIFIXION = "ID";
        /// <summary>
        /// START_DATE and END_DATE are the names of values, not the dates themselves.
        /// </summary>
        public const string START_DATE = "START_DATE";
        public const string END_DATE = "END_DATE";
        //offline authorisation folder
        public static string DIR_NAME { get { return sysFun.CreateProramDataDir() + "\\Auth"; } }
    }

    public static class EnumColumn
    {
        /// <summary>
        /// Rows per page default to 20, and 500 is the upper bound.
        /// </summary>
        public const int PageSize = 20;
        public const int MaxPageSize = 500;
    }

    public static class EnumStatus
    {
        /// <summary>
        /// 0 as a status filter means no status restriction.
        /// </summary>
        public const int ALL = 0;
    }

    //gintCurLanguageID
    public static class LanguageEnum
    {
        /// <summary>
        /// Language ids are 0, 1 and 14, not a consecutive range.
        /// </summary>
        public const int CHINESE = 0;
        public const int TRADITIONAL_CHINESE_HK = 1;
        public const int TRADITIONAL_CHINESE = 14;
    }

    public static class ModuleClass
    {
        public static class monthOfYear
        {
            /// <summary>
            /// The only month given a constant is December, 12.
            /// </summary>
            public const int msgi100669_December = 12;
        }
    }

    public static class IntCodeExtensions
    {
        /// <summary>
        /// ToInt and Code both return their argument unchanged, so VoucherType.Invoice.Code()
        /// yields 3.
        /// </summary>
        public static int ToInt(this int i)
        {
            return i;
        }

        public static int Code(this int i)
        {
            return i;
        }
    }
}
