/*
 * Holds process-wide static state shared across the app. This includes the trial flag and server
 * id read by MySqlUtil.GetConnectionStr, and the owner id used to filter queries. It also holds
 * cached lookup tables, such as the payment-mode table PaymentModeClass fills on demand, and many
 * boolean flags that start false. Nothing here synchronizes access or resets values, so each field
 * keeps its last assigned value until the process ends. Collections are created up front, while
 * DataTable caches and configuration objects start null and must be checked before use.
 */
using AnimatedWindow.Utils;
using seltalor.Util;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows.Controls;


namespace seltalor.Util
{
    partial class gVar
    {
        //database version, compare with version querying from DB when login ok.
        public static int DBVersion;
        /// <summary>
        /// When true, MySqlUtil.GetConnectionStr builds the trial string from ServerID and ignores
        /// mysql.ini.
        /// </summary>
        public static bool gblnIsUsingOnlineTrial = false;
        /// <summary>
        /// Trial server id read by GetConnectionStr in trial mode. It should be one of the
        /// MySqlUtil.SERVER_ID values; any other value falls to the Hong Kong host in
        /// GetTrialConnectionStringByServerId.
        /// </summary>
        public static int ServerID = MySqlUtil.SERVER_ID_HONGKONG;
        /// <summary>
        /// Until assigned, these start values mean no trial days left and not expired.
        /// </summary>
        public static int TrialDaysRemainning = 0;
        public static bool gblnHasExpired = false;
        //this is for distinguish the software from the international version or from Microsoft Store.
        public static bool gblnIsInstalledInternationalSW = false;
        public static bool gblnIsFromMSStore = false;    //this is for distinguish the software is for app store
        public static bool gblnIsCrossCountries = false; //dataset from server is different with sysPara.ini's
        public static bool gblnAlreadyShowMsgForNoNeedUpgrade = false;
        public static bool gblnAlreadyShowUpgradePage = false;
        /// <summary>
        /// 1.0 is the identity factor, so nothing is scaled until a different value is assigned.
        /// </summary>
        public static double gdblScreenScale = 1.0;

        /// <summary>
        /// The NeedRefresh and NeedReload flags are process-wide booleans that start false. This
        /// class neither sets nor clears them, so each keeps its last value until some code changes
        /// it.
        /// </summary>
        public static bool NeedRefreshCategory_Goods = false;
        public static bool NeedRefreshGoods_Goods = false;
        public static bool NeedRefreshGoods_SelectGoods = false;
        public static bool NeedRefreshSpecType_GoodsEdit = false;
        public static bool NeedRefreshSpec_GoodsEdit = false;
        public static bool NeedRefreshGoods_dtAllGoods = false;
        public static bool NeedRefreshGoods_Popup = false;
        public static bool NeedRefreshCategory_MultiSpec = false;
        public static bool NeedRefreshSpec_MultiSpec = false;
        public static bool NeedRefreshPic = false;

        public static bool NeedReloadCustomerComboBox = false;
        public static bool NeedReloadCustomerGrid = false;
        /// <summary>
        /// Ids of the last customer and supplier added; both are null until one is recorded.
        /// </summary>
        public static string gstrCustomerIDLastAdded = null;
        public static string gstrSupplierIDLastAdded = null;
        public static bool NeedRefreshCustomer_Customer = false;
        public static bool NeedRefreshCustomer_Qtn = false;
        public static bool NeedRefreshCustomer_SO = false;
        public static bool NeedRefreshCustomer_SO_FOLLOW_UP = false;
        public static bool NeedRefreshCustomer_Invoice = false;
        public static bool NeedRefreshCustomer_SalesReturn = false;
        public static bool NeedRefreshCustomer_CustomerStatement = false;
        public static bool NeedRefreshCustomer_CustomerDue = false;
        public static bool NeedRefreshCustomer_GrossProfit = false;
        public static bool NeedRefreshCustomer_ReceivePayment = false;
        public static bool NeedRefreshCustomer_ExclusivePrice = false;
        public static bool NeedRefreshCustomer_Sold = false;
        public static bool NeedRefreshCustomer_QtnList = false;
        public static bool NeedRefreshCustomer_SOList = false;
        public static bool NeedRefreshCustomer_InvoiceList = false;
        public static bool NeedRefreshCustomer_SalesQtyReport = false;
        public static bool NeedRefreshCustomer_ReceivePaymentQuery = false;
        public static bool NeedRefreshData_ExclusivePrice = false;

        public static bool NeedReloadSupplier = false;
        public static bool NeedRefreshSupplier_Supplier = false;
        public static bool NeedRefreshSupplier_PO = false;
        public static bool NeedRefreshSupplier_PI = false;
        public static bool NeedRefreshSupplier_PI_RETURN = false;
        public static bool NeedRefreshSupplier_PI_ExpressCompany = false;
        public static bool NeedRefreshSupplier_ReceiveItemsDetails = false;
        public static bool NeedRefreshSupplier_SupplierStatement = false;
        public static bool NeedRefreshSupplier_SupplierDue = false;
        public static bool NeedRefreshSupplier_MakePayment = false;
        public static bool NeedRefreshSupplier_MakePaymentQuery = false;
        public static bool NeedRefreshSupplier_PurchaseAdviser = false;
        public static bool NeedRefreshSupplier_POQuery = false;
        public static bool NeedRefreshSupplier_RIQuery = false;
        public static bool NeedRefreshData_SupplierDue = false;

        public static bool NeedRefreshData_CustomerDue = false;
        public static bool NeedRefreshStatement_CustomerStatement = false;
        public static bool NeedRefreshStatement_SupplierStatement = false;
        public static bool NeedRefreshCategory_GoodsCategory = false;

        public static bool NeedRefreshQtnList = false;
        public static bool NeedRefreshSOList = false;
        public static bool NeedRefreshSOFollowUp = false;
        public static bool NeedRefreshInvoiceList = false;
        public static bool NeedRefreshPicking = false;
        public static bool NeedRefreshPaymentSB = false;

        public static bool NeedRefreshSalespersonQtn = false;
        public static bool NeedRefreshSalespersonSo = false;
        public static bool NeedRefreshSalespersonSoFollowUp = false;
        public static bool NeedRefreshSalespersonInvoice = false;
        public static bool NeedRefreshSalespersonGrossProfit = false;

        public static bool NeedRefreshPurchaseAdvise = false;
        public static bool NeedRefreshPOQuery = false;
        public static bool NeedRefreshReceiveItemsQuery = false;
        public static bool NeedRefreshPaymentReceiveItems = false;
        public static bool NeedRefreshInternalStockinQuery = false;
        public static bool NeedRefreshInternalStockoutQuery = false;

        public static bool NeedRefreshWarehouse = false;
        public static bool NeedReloadWarehouse = false;
        public static bool NeedRefreshGoodsTransferQuery = false;
        public static bool NeedRefreshStockCountQuery = false;
        public static bool NeedRefreshReceivePaymentQuery = false;
        public static bool NeedRefreshOtherIncomeQuery = false;
        public static bool NeedRefreshOtherExpenseQuery = false;
        public static bool NeedRefreshMakePaymentQuery = false;
        public static bool NeedRefreshRunningAccount = false;

        /// <summary>
        /// PaymentModeClass.cboLoadPaymentMode does not read these flags; it reloads only through
        /// its blnRefershData argument or an empty cache.
        /// </summary>
        public static bool NeedRefreshPaymentMode = false;
        public static bool NeedRefreshPaymentMode_sb = false;
        public static bool NeedRefreshPaymentMode_so = false;
        public static bool NeedRefreshPaymentMode_po = false;
        public static bool NeedRefreshPaymentMode_ri = false;
        public static bool NeedRefreshPaymentMode_ReceivePayment = false;
        public static bool NeedRefreshPaymentMode_MakePayment = false;
        public static bool NeedRefreshPaymentMode_RunningAccount = false;

        public static bool NeedRefreshDeliveryStatus_DeliveryStatusWindow = false;
        public static bool NeedRefreshDeliveryStatus_Invoice = false;
        public static bool NeedRefreshDeliveryStatus_InvoiceList = false;

        public static bool NeedRefreshDeliveryMethods_DeliveryMethodsWindow = false;
        public static bool NeedRefreshDeliveryMethods_Qtn = false;
        public static bool NeedRefreshDeliveryMethods_QtnList = false;
        public static bool NeedRefreshDeliveryMethods_SO = false;
        public static bool NeedRefreshDeliveryMethods_Invoice = false;
        public static bool NeedRefreshDeliveryMethods_Picking = false;

        public static bool NeedRefreshPaymentTerms_PaymentTerms = false;
        public static bool NeedRefreshPaymentTerms_qtn = false;
        public static bool NeedRefreshPaymentTerms_so = false;
        public static bool NeedRefreshPaymentTerms_sb = false;
        public static bool NeedRefreshPaymentTerms_ri = false;
        public static bool NeedRefreshPaymentTerms_po = false;

        public static bool NeedRefreshUnit_Unit = false;
        public static bool NeedRefreshUnit_EditGoods = false;

        public static bool NeedRefreshCurrency_Currency = false;
        public static bool NeedRefreshCurrency_EditCS = false;

        public static bool NeedRefresh_InventoryReport = false;
        public static bool NeedRefresh_InventoryDetail = false;
        public static bool NeedRefresh_BatchNoList = false;
        public static bool NeedRefreshGrossProfit = false;
        public static bool NeedRefreshNetProfit = false;

        public static bool NeedRefresh_Roles = false;

        public static int gintCurLanguageID = 0;                //zh-cn =0

        /// <summary>
        /// Category selection state starts empty, with no id or name and level -1.
        /// </summary>
        public static string CategoryID = null;
        public static string CategoryName = null;
        public static int CategoryLevel = -1;

        /// <summary>
        /// Null until assigned, so readers must check it before use.
        /// </summary>
        public static ToolTip SmallTooltip = null;

        /// <summary>
        /// Created at start, so it is never null before first use and can be bound at once; as an
        /// ObservableCollection, adds and removes notify bound controls.
        /// </summary>
        public static ObservableCollection<WarehouseModel> glstWarehouse = new ObservableCollection<WarehouseModel>();

        /// <summary>
        /// Import and export flags, all false at start; a running routine sees a change only when
        /// it reads the field again.
        /// </summary>
        public static bool gblnNeedToCancelImportGoods = false;
        public static bool gblnNeedToCancelImportCustomer = false;
        public static bool gblnNeedToCancelImportEP = false;
        public static bool gblnNeedToCancelImportSupplier = false;
        public static bool gblnNeedToCancelImportInventoryAdjustment = false;
        public static bool gblnExporting = false;

        /// <summary>
        /// Both start null; MySqlUtil opens its own IniFile on mysql.ini rather than using these.
        /// </summary>
        public static IniFile giniConfig = null;
        public static IniFile giniLocal = null;

        /// <summary>
        /// The user, license, system parameter and barcode objects start null.
        /// </summary>
        public static UserClass gUser = null;
        /// <summary>
        /// Default owner id "0" is what every owner_id filter uses until it is assigned, for
        /// example in the payment-mode queries of PaymentModeClass.
        /// </summary>
        public static string gstrOwnerID = "0";
        public static LicenseClass gLicense = null;
        public static sysParaClass SysPara = null;
        public static BarcodeClass BarcodePara = null;
        /// <summary>
        /// Unlike the other configuration objects, this one is created at start, so it is never
        /// null before first assignment.
        /// </summary>
        public static CurrencyClass PrimaryCurrency = new CurrencyClass();

        /// <summary>
        /// Print parameter collection, created empty at start.
        /// </summary>
        public static ObservableCollection<PrintParaClass> gcolPrintParas = new ObservableCollection<PrintParaClass>();

        /// <summary>
        /// Lookup lists, created empty at start.
        /// </summary>
        public static List<IDTextClass> lstPriceType = new List<IDTextClass>();
        public static List<IDTextClass> lstSalesOrderStatus = new List<IDTextClass>();
        public static List<IDTextClass> lstQtnStatus = new List<IDTextClass>();
        public static List<IDTextClass> lstPOStatus = new List<IDTextClass>();
        public static List<IDTextClass> lstRowsPerPage = new List<IDTextClass>();

        /// <summary>
        /// Category DataSet, empty at start.
        /// </summary>
        public static DataSet gDSGoodsCategory = new DataSet();

        /// <summary>
        /// Customer and supplier collections, empty at start and observable for binding.
        /// </summary>
        public static ObservableCollection<CSClass> gcolCustomers = new ObservableCollection<CSClass>();
        public static ObservableCollection<CSClass> gcolSuppliers = new ObservableCollection<CSClass>();


        /// <summary>
        /// DataTable caches start null; callers test for null, and PaymentModeClass also treats an
        /// empty table as not loaded.
        /// </summary>
        public static DataTable dataTableAllWarehouses = null;
        public static DataTable dataTableActiveWarehouses = null;

        public static DataTable dtblVoucherNoStartLetter = null;
        public static DataTable dtCurrencies = null;
        /// <summary>
        /// Payment-mode cache with payment_mode_id and payment_mode_name rows for the current
        /// owner. cboLoadPaymentMode loads it, shares it with every combo box it fills, and sets it
        /// back to null before each reload.
        /// </summary>
        public static DataTable dtblPaymentMode = null;
        public static DataTable dtblDeliveryStatus = null;
        public static DataTable dtblDeliveryMethods = null;
        public static DataTable dtblCommonCurrency = null;
        public static DataTable dtblSalespersons = null;     //include valid=-1, user_id is null, route_name="到店消费"
        public static DataTable dtblActiveSalespersons = null;

        /// <summary>
        /// Both reserved customer ids start at -1 until assigned.
        /// </summary>
        public static int CustomerIDReservedRetail = -1;
        public static int CustomerIDReservedWholesale = -1;
        /// <summary>
        /// Company object, null until assigned.
        /// </summary>
        public static CompanyClass gMyCompany = null;

        /// <summary>
        /// Currency list created at start, separate from the dtCurrencies table.
        /// </summary>
        public static ObservableCollection<CurrencyClass> colCurrencies = new ObservableCollection<CurrencyClass>();
    }

}
