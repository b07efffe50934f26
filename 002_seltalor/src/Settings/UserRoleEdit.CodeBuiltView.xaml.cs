/*
 * Builds a role-permission editor in code: name and description fields, twelve bulk buttons, and a
 * scrolling list of check boxes, one per right, under a general row and five module boxes. A
 * module box enables its indented group when checked, and when unchecked disables the group and
 * clears every box in it. Row handlers make print, summary and generate boxes pull in their view
 * box, and a summary turned off clears linked export boxes. The 全选 and 全不选 handlers set IsChecked
 * box by box; code assignments raise the same events as clicks, so these links also run during
 * bulk changes.
 */
using seltalor.Purchase;
using seltalor.Sales;
using MaterialDesignThemes.Wpf;
using Microsoft.VisualBasic;
using System.Data;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Media3D;

using DataTable = System.Data.DataTable;
using TextBox = System.Windows.Controls.TextBox;

namespace seltalor.Settings
{
    /// <summary>
    /// UserRoleEdit 的交互逻辑
    /// </summary>
    public partial class UserRoleEdit : UserControl
    {
        /// <summary>
        /// The controls exist only after InitializeComponent runs. Every control field is null
        /// until then.
        /// </summary>
        public UserRoleEdit()
        {
            // Builds the tree through the private InitializeComponent of this class, which
            // subscribes UserControl_Loaded and ends by setting Content to dockMain.
            InitializeComponent();
        }

        #region 全局变量
        public UserRole vUserRole;
        #endregion

        #region 控件
        /// <summary>
        /// Root panel and the control's Content: spUserBaseInfo and spSave docked to the top, then
        /// a ScrollViewer holding spBaseInfo that takes the remaining space.
        /// </summary>
        private DockPanel dockMain;
        /// <summary>
        /// spUserBaseInfo holds the name and description fields, spSave the twelve buttons, and
        /// spBaseInfo the general row followed by the five module sections in display order.
        /// </summary>
        private StackPanel spUserBaseInfo, spSave, spBaseInfo;
        /// <summary>
        /// Fixed widths of 200 and 400; no handler is attached to either, so typing in them
        /// triggers none of the permission links.
        /// </summary>
        private TextBox txtRoleName, txtDescription;
        /// <summary>
        /// Placed left to right in spSave in the order InitializeComponent builds them, each with
        /// its Click handler attached once through NewButton.
        /// </summary>
        private Button btnSave, btnReadOnly, btnCheckEdit, btnUncheckEdit, btnCheckDelete, btnUncheckDelete;
        /// <summary>
        /// The last pair, btnCheckAll and btnUncheckAll, set all 202 permission boxes: 7 in the
        /// general row, 5 module boxes and 190 inside the module groups.
        /// </summary>
        private Button btnCheckPrint, btnUncheckPrint, btnCheckExport, btnUncheckExport, btnCheckAll, btnUncheckAll;

        //常规
        private TextBlock chkGeneral;
        /// <summary>
        /// The links among these boxes live in the 常规 handlers. Cost pulls in minimum-price
        /// viewing, and price editing pulls in cost.
        /// </summary>
        private CheckBox chkViewCost, chkViewProfit, chkRecalculateCost, chkEditVoucherCreatedByOthers, chkEditSalesPrices, chkAllowBelowMinPrice, chkViewMinPrice;

        //销售管理
        private CheckBox chkSalesM;
        /// <summary>
        /// Each sp* row is filled by NewRow, and spAllSaleM is the group that chkSalesM enables and
        /// disables.
        /// </summary>
        private StackPanel spAllSaleM, spCustomer, spSq, spSO, spSalesOrderFollowUp, spSB, spPicking, spSalesDetails, spSalesPerformance;
        /// <summary>
        /// spSSByGoods holds the title TextBlock of the 按商品销售统计 row; that row itself has no field.
        /// </summary>
        private TextBlock txtSq, txtSalesOrder, txtSalesBill, txtPicking, spSSByGoods, txtSalesPerformance;
        /// <summary>
        /// The 客户 row has six boxes, none with a handler of its own, so they change only through
        /// clicks, chkSalesM_Unchecked and the bulk buttons.
        /// </summary>
        private CheckBox chkViewCustomer, chkAddCustomer, chkEditCustomer, chkDeleteCustomer, chkImportCustomer, chkExportCustomer;
        /// <summary>
        /// The only linked quotation boxes are chkPrintSq and chkViewSqListSummary: each pulls in
        /// chkViewSq when checked, and the summary clears chkExportSqList when unchecked.
        /// </summary>
        private CheckBox chkViewSq, chkAddSq, chkEditSq, chkDeleteSq, chkPrintSq, chkViewSqListSummary, chkExportSqList;
        /// <summary>
        /// chkViewSoListSummary is the only linked box in the order row; checking it pulls in
        /// chkViewSalesOrder, and unchecking it clears chkExportSoList and
        /// chkExportSalesOrderFollowUp.
        /// </summary>
        private CheckBox chkViewSalesOrder, chkAddSalesOrder, chkEditSalesOrder, chkDeleteSalesOrder, chkPrintSalesOrder, chkViewSoListSummary, chkExportSoList;
        /// <summary>
        /// chkExportSalesOrderFollowUp is cleared by chkViewSoListSummary_Unchecked in the 销售订单
        /// row, the only link here that reaches from one row into another.
        /// </summary>
        private CheckBox chkViewSalesOrderFollowUp, chkExportSalesOrderFollowUp;
        /// <summary>
        /// chkViewSbListSummary is wired to chkViewSummarySb_Checked and
        /// chkViewSummarySb_Unchecked, whose names put the words in a different order from the box
        /// name.
        /// </summary>
        private CheckBox chkViewSalesBill, chkAddSalesBill, chkEditSalesBill, chkDeleteSalesBill, chkPrintSalesBill, chkViewSbListSummary, chkExportSbList;
        /// <summary>
        /// No handlers; chkReceiveMoneyInBatch sits in the 拣货单 row beside its view and print boxes.
        /// </summary>
        private CheckBox chkViewPicking, chkPrintPicking, chkReceiveMoneyInBatch;
        /// <summary>
        /// Report rows with view and export only, none linked, so export can be checked while view
        /// stays off.
        /// </summary>
        private CheckBox chkViewSalesDetails, chkExportSalesDetails, chkViewSSByGoods, chkExportSSByGoods, chkViewSalesPerformance, chkExportSalesPerformance;

        //采购管理
        private CheckBox chkPurchaseM;
        /// <summary>
        /// spAllPurchase is the group chkPurchaseM enables and disables; the other panels are its
        /// rows in display order.
        /// </summary>
        private StackPanel spAllPurchase, spSupplier, spPO, spCreatePOFromSO, spPI, spPurchaseDetails;
        /// <summary>
        /// Title blocks of three purchase rows; the supplier and purchase-details titles are
        /// created inline without fields.
        /// </summary>
        private TextBlock txtPO, txtCreatePOFromSO, txtPI;
        /// <summary>
        /// Sits directly in spAllPurchase between the 由销售单生成采购订单 row and the 采购入库单 row; it holds no
        /// state.
        /// </summary>
        private Separator lineCreatePOFromSO;
        private CheckBox chkViewSupplier, chkAddSupplier, chkEditSupplier, chkDeleteSupplier, chkImportSupplier, chkExportSupplier;
        /// <summary>
        /// Only chkAddPOFromSO carries a handler in the purchase group: checking it checks
        /// chkViewCreatePOFromSO, while unchecking the view box leaves 生成 as it is.
        /// </summary>
        private CheckBox chkViewPO, chkAddPO, chkEditPO, chkDeletePO, chkPrintPO, chkViewCreatePOFromSO, chkAddPOFromSO;
        /// <summary>
        /// Purchase-in and purchase-details boxes have no handlers, so each changes only itself.
        /// </summary>
        private CheckBox chkViewPI, chkAddPI, chkEditPI, chkDeletePI, chkPrintPI, chkViewPurchaseDetails, chkExportPurchaseDetails;

        //库存管理
        private CheckBox chkInventory;
        /// <summary>
        /// spInventory holds chkInventory followed by spAllInventory. The other modules have no
        /// such wrapper.
        /// </summary>
        private StackPanel spInventory, spAllInventory, spGoods, spGoodsCategory, spInternalStockOut, spInternalStockIn, spStockInOutDetails;
        /// <summary>
        /// Rows of spAllInventory from 盘点单 to 批号列表; the group holds ten rows with lineBatchNoList
        /// last.
        /// </summary>
        private StackPanel spStockCount, spTrans, spInventoryReport, spStockInOutSummaryReport, spBatchNoList;
        /// <summary>
        /// Title blocks for the inventory rows that have one as a field; the 商品 and 商品分类 titles are
        /// created inline.
        /// </summary>
        private TextBlock txtInternalStockOut, txtInternalStockIn, txtStockInOutDetails, txtStockCount, txtInventoryTrans;
        /// <summary>
        /// txtListNoList is the title of the 批号列表 row, whose boxes are chkViewBatchNoList and
        /// chkExportBatchNoList.
        /// </summary>
        private TextBlock txtInventoryReport, txtStockInOutSummaryReport, txtListNoList;
        /// <summary>
        /// Added last inside spAllInventory, after the 批号列表 row, so it lies within the group's
        /// indent rather than between modules.
        /// </summary>
        private Separator lineBatchNoList;
        /// <summary>
        /// The 商品 row holds nine boxes, including the two barcode options, the most of any row;
        /// none has a handler, so goods rights never pull each other in.
        /// </summary>
        private CheckBox chkViewGoods, chkAddGoods, chkEditGoods, chkDeleteGoods, chkImportGoods, chkEditGoodsInBatch, chkExportGoods, chkAutoGenBarcode_Add, chkPrintBarcode;
        private CheckBox chkViewGoodsCategory, chkAddGoodsCategory, chkEditGoodsCategory, chkDeleteGoodsCategory;
        private CheckBox chkViewInternalStockOut, chkAddInternalStockOut, chkEditInternalStockOut, chkDeleteInternalStockOut, chkPrintInternalStockOut;
        private CheckBox chkViewInternalStockIn, chkAddInternalStockIn, chkEditInternalStockIn, chkDeleteInternalStockIn, chkPrintInternalStockIn;
        private CheckBox chkViewStockInOutDetails, chkExportStockInOutDetails;
        /// <summary>
        /// chkImprotStockCount is the import box of the 盘点单 row and is referred to by that spelling
        /// everywhere it is used.
        /// </summary>
        private CheckBox chkViewStockCount, chkAddStockCount, chkEditStockCount, chkDeleteStockCount, chkImprotStockCount, chkExportStockCount;
        /// <summary>
        /// 调拨单 boxes; their row panel is spTrans and their title txtInventoryTrans.
        /// </summary>
        private CheckBox chkViewInventoryTrans, chkAddInventoryTrans, chkEditInventoryTrans, chkDeleteInventoryTrans, chkPrintInventoryTrans;
        private CheckBox chkViewInventoryReport, chkExportInventoryReport, chkViewStockInOutSummaryReport, chkExportStockInOutSummaryReport;
        private CheckBox chkViewBatchNoList, chkExportBatchNoList;

        //财务管理
        private CheckBox chkFundM;
        /// <summary>
        /// spAllFound is the finance group that chkFundM enables and disables; the other panels are
        /// its rows.
        /// </summary>
        private StackPanel spAllFound, spReceipt, spPayment, spIncome, spExpense, spRunningAccount;
        /// <summary>
        /// Statement and due rows of the finance group, each holding view and export only.
        /// </summary>
        private StackPanel spCustomerStatement, spCustomerDue, spSupplierStatement, spSupplierDue;
        /// <summary>
        /// Only the 收款单 title has a field; the other finance titles are created inline.
        /// </summary>
        private TextBlock txtReceipt;
        /// <summary>
        /// No finance box has a handler of its own, so they change only through clicks,
        /// chkFundM_Unchecked and the bulk buttons.
        /// </summary>
        private CheckBox chkViewReceipt, chkAddReceipt, chkEditReceipt, chkDeleteReceipt, chkPrintReceipt;
        /// <summary>
        /// 付款单 boxes; their names use PaymentBill while their row panel is spPayment.
        /// </summary>
        private CheckBox chkViewPaymentBill, chkAddPaymentBill, chkEditPaymentBill, chkDeletePaymentBill, chkPrintPaymentBill;
        private CheckBox chkViewIncome, chkAddIncome, chkEditIncome, chkDeleteIncome;
        private CheckBox chkViewExpense, chkAddExpense, chkEditExpense, chkDeleteExpense;
        private CheckBox chkViewRunningAccount, chkExportRunningAccount, chkViewCustomerStatement, chkExportCustomerStatement;
        private CheckBox chkViewCustomerDue, chkExportCustomerDue, chkViewSupplierStatement, chkExportSupplierStatement;
        private CheckBox chkViewSupplierDue, chkExportSupplierDue;

        //系统设置
        private CheckBox chkSettings;
        /// <summary>
        /// spAllSettings is the settings group toggled by chkSettings; the rest here and on the
        /// next line are its eighteen rows.
        /// </summary>
        private StackPanel spAllSettings, spCompanyInfo, spSysPara, spPrintTemplate, spUser, spDept, spEmployee, spWarehouse, spUnit, spSpec;
        private StackPanel spCurrency, spEP, spPaymentTerms, spSA, spDeliveryMethods, spDeliveryStatus, spIncomeCategory, spExpenseCategory, spStartLetters;
        private TextBlock txtEP;
        /// <summary>
        /// chkEditPrintTemplateSettings, labelled 设置, is the only box of the 打印模板 row, which has no
        /// view box.
        /// </summary>
        private CheckBox chkViewCompanyInfo, chkEditCompanyInfo, chkViewSysPara, chkEditSysPara, chkEditPrintTemplateSettings;
        private CheckBox chkViewUser, chkAddUser, chkEditUser, chkDeleteUser;
        private CheckBox chkViewDept, chkAddDept, chkEditDept, chkDeleteDept;
        private CheckBox chkViewEmployee, chkAddEmployee, chkEditEmployee, chkDeleteEmployee;
        private CheckBox chkViewWarehouse, chkAddWarehouse, chkEditWarehouse, chkDeleteWarehouse;
        private CheckBox chkViewUnit, chkAddUnit, chkEditUnit, chkDeleteUnit;
        private CheckBox chkViewSpec, chkAddSpec, chkEditSpec, chkDeleteSpec;
        private CheckBox chkViewCurrency, chkAddCurrency, chkEditCurrency, chkDeleteCurrency;
        /// <summary>
        /// The EP row has view, edit and delete but no add box.
        /// </summary>
        private CheckBox chkViewEP, chkEditEP, chkDeleteEP;
        private CheckBox chkViewPaymentTerms, chkAddPaymentTerms, chkEditPaymentTerms, chkDeletePaymentTerms;
        private CheckBox chkViewSA, chkAddSA, chkEditSA, chkDeleteSA;
        private CheckBox chkViewDeliveryMethods, chkAddDeliveryMethods, chkEditDeliveryMethods, chkDeleteDeliveryMethods;
        private CheckBox chkViewDeliveryStatus, chkAddDeliveryStatus, chkEditDeliveryStatus, chkDeleteDeliveryStatus;
        private CheckBox chkViewIncomeCategory, chkAddIncomeCategory, chkEditIncomeCategory, chkDeleteIncomeCategory;
        private CheckBox chkViewExpenseCategory, chkAddExpenseCategory, chkEditExpenseCategory, chkDeleteExpenseCategory;
        /// <summary>
        /// Last settings row, with view and edit for 单号前缀.
        /// </summary>
        private CheckBox chkViewStartLetters, chkEditStartLetters;

        /// <summary>
        /// Builds the whole visual tree in code. New check boxes start unchecked and raise no
        /// Unchecked at construction, so every module group starts enabled until its module box
        /// first changes. The two top rows are docked and added before the ScrollViewer because
        /// LastChildFill gives the remaining space to the last child added. Sections go into
        /// spBaseInfo in display order. Inventory goes in wrapped in spInventory; the other modules
        /// add their box and group directly.
        /// </summary>
        private void InitializeComponent()
        {
            Loaded += UserControl_Loaded;

            //基本信息
            txtRoleName = new TextBox { Width = 200, Margin = new Thickness(0, 0, 16, 0) };
            txtDescription = new TextBox { Width = 400 };
            spUserBaseInfo = NewRow(NewTitle("角色名称"), txtRoleName, NewTitle("描述"), txtDescription);

            //按钮
            spSave = NewRow(
                btnSave = NewButton("保存", btnSave_Click),
                btnReadOnly = NewButton("只读", btnReadOnly_Click),
                btnCheckEdit = NewButton("全选修改", btnCheckEdit_Click),
                btnUncheckEdit = NewButton("取消修改", btnUncheckEdit_Click),
                btnCheckDelete = NewButton("全选删除", btnCheckDelete_Click),
                btnUncheckDelete = NewButton("取消删除", btnUncheckDelete_Click),
                btnCheckPrint = NewButton("全选打印", btnCheckPrint_Click),
                btnUncheckPrint = NewButton("取消打印", btnUncheckPrint_Click),
                btnCheckExport = NewButton("全选导出", btnCheckExport_Click),
                btnUncheckExport = NewButton("取消导出", btnUncheckExport_Click),
                btnCheckAll = NewButton("全选", btnCheckAll_Click),
                btnUncheckAll = NewButton("全不选", btnUncheckAll_Click));

            //常规
            StackPanel spGeneral = NewRow(
                chkGeneral = NewTitle("常规"),
                chkViewCost = NewCheckBox("查看成本", chkViewCost_Checked, chkViewCost_Unchecked),
                chkViewProfit = NewCheckBox("查看利润"),
                chkRecalculateCost = NewCheckBox("重新计算成本"),
                chkEditVoucherCreatedByOthers = NewCheckBox("修改他人创建的单据"),
                chkEditSalesPrices = NewCheckBox("修改销售价格", chkEditSalesPrices_Checked, chkEditSalesPrices_Unchecked),
                chkAllowBelowMinPrice = NewCheckBox("允许低于最低售价"),
                chkViewMinPrice = NewCheckBox("查看最低售价"));

            //销售管理
            chkSalesM = NewCheckBox("销售管理", chkSalesM_Checked, chkSalesM_Unchecked);
            spAllSaleM = NewGroup(
                spCustomer = NewRow(NewTitle("客户"),
                    chkViewCustomer = NewCheckBox("查看"),
                    chkAddCustomer = NewCheckBox("新增"),
                    chkEditCustomer = NewCheckBox("修改"),
                    chkDeleteCustomer = NewCheckBox("删除"),
                    chkImportCustomer = NewCheckBox("导入"),
                    chkExportCustomer = NewCheckBox("导出")),
                spSq = NewRow(txtSq = NewTitle("销售报价单"),
                    chkViewSq = NewCheckBox("查看"),
                    chkAddSq = NewCheckBox("新增"),
                    chkEditSq = NewCheckBox("修改"),
                    chkDeleteSq = NewCheckBox("删除"),
                    chkPrintSq = NewCheckBox("打印", chkPrintSq_Checked),
                    chkViewSqListSummary = NewCheckBox("查看汇总", chkViewSqListSummary_Checked, chkViewSqListSummary_Unchecked),
                    chkExportSqList = NewCheckBox("导出")),
                spSO = NewRow(txtSalesOrder = NewTitle("销售订单"),
                    chkViewSalesOrder = NewCheckBox("查看"),
                    chkAddSalesOrder = NewCheckBox("新增"),
                    chkEditSalesOrder = NewCheckBox("修改"),
                    chkDeleteSalesOrder = NewCheckBox("删除"),
                    chkPrintSalesOrder = NewCheckBox("打印"),
                    chkViewSoListSummary = NewCheckBox("查看汇总", chkViewSoListSummary_Checked, chkViewSoListSummary_Unchecked),
                    chkExportSoList = NewCheckBox("导出")),
                spSalesOrderFollowUp = NewRow(NewTitle("销售订单跟踪"),
                    chkViewSalesOrderFollowUp = NewCheckBox("查看"),
                    chkExportSalesOrderFollowUp = NewCheckBox("导出")),
                spSB = NewRow(txtSalesBill = NewTitle("销售单"),
                    chkViewSalesBill = NewCheckBox("查看"),
                    chkAddSalesBill = NewCheckBox("新增"),
                    chkEditSalesBill = NewCheckBox("修改"),
                    chkDeleteSalesBill = NewCheckBox("删除"),
                    chkPrintSalesBill = NewCheckBox("打印"),
                    chkViewSbListSummary = NewCheckBox("查看汇总", chkViewSummarySb_Checked, chkViewSummarySb_Unchecked),
                    chkExportSbList = NewCheckBox("导出")),
                spPicking = NewRow(txtPicking = NewTitle("拣货单"),
                    chkViewPicking = NewCheckBox("查看"),
                    chkPrintPicking = NewCheckBox("打印"),
                    chkReceiveMoneyInBatch = NewCheckBox("批量收款")),
                spSalesDetails = NewRow(NewTitle("销售明细"),
                    chkViewSalesDetails = NewCheckBox("查看"),
                    chkExportSalesDetails = NewCheckBox("导出")),
                NewRow(spSSByGoods = NewTitle("按商品销售统计"),
                    chkViewSSByGoods = NewCheckBox("查看"),
                    chkExportSSByGoods = NewCheckBox("导出")),
                spSalesPerformance = NewRow(txtSalesPerformance = NewTitle("销售业绩"),
                    chkViewSalesPerformance = NewCheckBox("查看"),
                    chkExportSalesPerformance = NewCheckBox("导出")));

            //采购管理
            chkPurchaseM = NewCheckBox("采购管理", chkPurchaseM_Checked, chkPurchaseM_Unchecked);
            spAllPurchase = NewGroup(
                spSupplier = NewRow(NewTitle("供应商"),
                    chkViewSupplier = NewCheckBox("查看"),
                    chkAddSupplier = NewCheckBox("新增"),
                    chkEditSupplier = NewCheckBox("修改"),
                    chkDeleteSupplier = NewCheckBox("删除"),
                    chkImportSupplier = NewCheckBox("导入"),
                    chkExportSupplier = NewCheckBox("导出")),
                spPO = NewRow(txtPO = NewTitle("采购订单"),
                    chkViewPO = NewCheckBox("查看"),
                    chkAddPO = NewCheckBox("新增"),
                    chkEditPO = NewCheckBox("修改"),
                    chkDeletePO = NewCheckBox("删除"),
                    chkPrintPO = NewCheckBox("打印")),
                spCreatePOFromSO = NewRow(txtCreatePOFromSO = NewTitle("由销售单生成采购订单"),
                    chkViewCreatePOFromSO = NewCheckBox("查看"),
                    chkAddPOFromSO = NewCheckBox("生成", chkAddPOFromSO_Checked)),
                lineCreatePOFromSO = new Separator(),
                spPI = NewRow(txtPI = NewTitle("采购入库单"),
                    chkViewPI = NewCheckBox("查看"),
                    chkAddPI = NewCheckBox("新增"),
                    chkEditPI = NewCheckBox("修改"),
                    chkDeletePI = NewCheckBox("删除"),
                    chkPrintPI = NewCheckBox("打印")),
                spPurchaseDetails = NewRow(NewTitle("采购明细"),
                    chkViewPurchaseDetails = NewCheckBox("查看"),
                    chkExportPurchaseDetails = NewCheckBox("导出")));

            //库存管理
            chkInventory = NewCheckBox("库存管理", chkInventory_Checked, chkInventory_Unchecked);
            spAllInventory = NewGroup(
                spGoods = NewRow(NewTitle("商品"),
                    chkViewGoods = NewCheckBox("查看"),
                    chkAddGoods = NewCheckBox("新增"),
                    chkEditGoods = NewCheckBox("修改"),
                    chkDeleteGoods = NewCheckBox("删除"),
                    chkImportGoods = NewCheckBox("导入"),
                    chkEditGoodsInBatch = NewCheckBox("批量修改"),
                    chkExportGoods = NewCheckBox("导出"),
                    chkAutoGenBarcode_Add = NewCheckBox("新增时自动生成条码"),
                    chkPrintBarcode = NewCheckBox("打印条码")),
                spGoodsCategory = NewRow(NewTitle("商品分类"),
                    chkViewGoodsCategory = NewCheckBox("查看"),
                    chkAddGoodsCategory = NewCheckBox("新增"),
                    chkEditGoodsCategory = NewCheckBox("修改"),
                    chkDeleteGoodsCategory = NewCheckBox("删除")),
                spInternalStockOut = NewRow(txtInternalStockOut = NewTitle("其他出库单"),
                    chkViewInternalStockOut = NewCheckBox("查看"),
                    chkAddInternalStockOut = NewCheckBox("新增"),
                    chkEditInternalStockOut = NewCheckBox("修改"),
                    chkDeleteInternalStockOut = NewCheckBox("删除"),
                    chkPrintInternalStockOut = NewCheckBox("打印")),
                spInternalStockIn = NewRow(txtInternalStockIn = NewTitle("其他入库单"),
                    chkViewInternalStockIn = NewCheckBox("查看"),
                    chkAddInternalStockIn = NewCheckBox("新增"),
                    chkEditInternalStockIn = NewCheckBox("修改"),
                    chkDeleteInternalStockIn = NewCheckBox("删除"),
                    chkPrintInternalStockIn = NewCheckBox("打印")),
                spStockInOutDetails = NewRow(txtStockInOutDetails = NewTitle("出入库明细"),
                    chkViewStockInOutDetails = NewCheckBox("查看"),
                    chkExportStockInOutDetails = NewCheckBox("导出")),
                spStockCount = NewRow(txtStockCount = NewTitle("盘点单"),
                    chkViewStockCount = NewCheckBox("查看"),
                    chkAddStockCount = NewCheckBox("新增"),
                    chkEditStockCount = NewCheckBox("修改"),
                    chkDeleteStockCount = NewCheckBox("删除"),
                    chkImprotStockCount = NewCheckBox("导入"),
                    chkExportStockCount = NewCheckBox("导出")),
                spTrans = NewRow(txtInventoryTrans = NewTitle("调拨单"),
                    chkViewInventoryTrans = NewCheckBox("查看"),
                    chkAddInventoryTrans = NewCheckBox("新增"),
                    chkEditInventoryTrans = NewCheckBox("修改"),
                    chkDeleteInventoryTrans = NewCheckBox("删除"),
                    chkPrintInventoryTrans = NewCheckBox("打印")),
                spInventoryReport = NewRow(txtInventoryReport = NewTitle("库存报表"),
                    chkViewInventoryReport = NewCheckBox("查看"),
                    chkExportInventoryReport = NewCheckBox("导出")),
                spStockInOutSummaryReport = NewRow(txtStockInOutSummaryReport = NewTitle("出入库汇总表"),
                    chkViewStockInOutSummaryReport = NewCheckBox("查看"),
                    chkExportStockInOutSummaryReport = NewCheckBox("导出")),
                spBatchNoList = NewRow(txtListNoList = NewTitle("批号列表"),
                    chkViewBatchNoList = NewCheckBox("查看"),
                    chkExportBatchNoList = NewCheckBox("导出")),
                lineBatchNoList = new Separator());
            spInventory = new StackPanel();
            spInventory.Children.Add(chkInventory);
            spInventory.Children.Add(spAllInventory);

            //财务管理
            chkFundM = NewCheckBox("财务管理", chkFundM_Checked, chkFundM_Unchecked);
            spAllFound = NewGroup(
                spReceipt = NewRow(txtReceipt = NewTitle("收款单"),
                    chkViewReceipt = NewCheckBox("查看"),
                    chkAddReceipt = NewCheckBox("新增"),
                    chkEditReceipt = NewCheckBox("修改"),
                    chkDeleteReceipt = NewCheckBox("删除"),
                    chkPrintReceipt = NewCheckBox("打印")),
                spPayment = NewRow(NewTitle("付款单"),
                    chkViewPaymentBill = NewCheckBox("查看"),
                    chkAddPaymentBill = NewCheckBox("新增"),
                    chkEditPaymentBill = NewCheckBox("修改"),
                    chkDeletePaymentBill = NewCheckBox("删除"),
                    chkPrintPaymentBill = NewCheckBox("打印")),
                spIncome = NewRow(NewTitle("其他收入"),
                    chkViewIncome = NewCheckBox("查看"),
                    chkAddIncome = NewCheckBox("新增"),
                    chkEditIncome = NewCheckBox("修改"),
                    chkDeleteIncome = NewCheckBox("删除")),
                spExpense = NewRow(NewTitle("其他支出"),
                    chkViewExpense = NewCheckBox("查看"),
                    chkAddExpense = NewCheckBox("新增"),
                    chkEditExpense = NewCheckBox("修改"),
                    chkDeleteExpense = NewCheckBox("删除")),
                spRunningAccount = NewRow(NewTitle("资金流水"),
                    chkViewRunningAccount = NewCheckBox("查看"),
                    chkExportRunningAccount = NewCheckBox("导出")),
                spCustomerStatement = NewRow(NewTitle("客户对账单"),
                    chkViewCustomerStatement = NewCheckBox("查看"),
                    chkExportCustomerStatement = NewCheckBox("导出")),
                spCustomerDue = NewRow(NewTitle("客户应收款"),
                    chkViewCustomerDue = NewCheckBox("查看"),
                    chkExportCustomerDue = NewCheckBox("导出")),
                spSupplierStatement = NewRow(NewTitle("供应商对账单"),
                    chkViewSupplierStatement = NewCheckBox("查看"),
                    chkExportSupplierStatement = NewCheckBox("导出")),
                spSupplierDue = NewRow(NewTitle("供应商应付款"),
                    chkViewSupplierDue = NewCheckBox("查看"),
                    chkExportSupplierDue = NewCheckBox("导出")));

            //系统设置
            chkSettings = NewCheckBox("系统设置", chkSettings_Checked, chkSettings_Unchecked);
            spAllSettings = NewGroup(
                spCompanyInfo = NewRow(NewTitle("公司信息"),
                    chkViewCompanyInfo = NewCheckBox("查看"),
                    chkEditCompanyInfo = NewCheckBox("修改")),
                spSysPara = NewRow(NewTitle("系统参数"),
                    chkViewSysPara = NewCheckBox("查看"),
                    chkEditSysPara = NewCheckBox("修改")),
                spPrintTemplate = NewRow(NewTitle("打印模板"),
                    chkEditPrintTemplateSettings = NewCheckBox("设置")),
                spUser = NewRow(NewTitle("用户"),
                    chkViewUser = NewCheckBox("查看"),
                    chkAddUser = NewCheckBox("新增"),
                    chkEditUser = NewCheckBox("修改"),
                    chkDeleteUser = NewCheckBox("删除")),
                spDept = NewRow(NewTitle("部门"),
                    chkViewDept = NewCheckBox("查看"),
                    chkAddDept = NewCheckBox("新增"),
                    chkEditDept = NewCheckBox("修改"),
                    chkDeleteDept = NewCheckBox("删除")),
                spEmployee = NewRow(NewTitle("员工"),
                    chkViewEmployee = NewCheckBox("查看"),
                    chkAddEmployee = NewCheckBox("新增"),
                    chkEditEmployee = NewCheckBox("修改"),
                    chkDeleteEmployee = NewCheckBox("删除")),
                spWarehouse = NewRow(NewTitle("仓库"),
                    chkViewWarehouse = NewCheckBox("查看"),
                    chkAddWarehouse = NewCheckBox("新增"),
                    chkEditWarehouse = NewCheckBox("修改"),
                    chkDeleteWarehouse = NewCheckBox("删除")),
                spUnit = NewRow(NewTitle("单位"),
                    chkViewUnit = NewCheckBox("查看"),
                    chkAddUnit = NewCheckBox("新增"),
                    chkEditUnit = NewCheckBox("修改"),
                    chkDeleteUnit = NewCheckBox("删除")),
                spSpec = NewRow(NewTitle("规格"),
                    chkViewSpec = NewCheckBox("查看"),
                    chkAddSpec = NewCheckBox("新增"),
                    chkEditSpec = NewCheckBox("修改"),
                    chkDeleteSpec = NewCheckBox("删除")),
                spCurrency = NewRow(NewTitle("币种"),
                    chkViewCurrency = NewCheckBox("查看"),
                    chkAddCurrency = NewCheckBox("新增"),
                    chkEditCurrency = NewCheckBox("修改"),
                    chkDeleteCurrency = NewCheckBox("删除")),
                spEP = NewRow(txtEP = NewTitle("EP"),
                    chkViewEP = NewCheckBox("查看"),
                    chkEditEP = NewCheckBox("修改"),
                    chkDeleteEP = NewCheckBox("删除")),
                spPaymentTerms = NewRow(NewTitle("付款条件"),
                    chkViewPaymentTerms = NewCheckBox("查看"),
                    chkAddPaymentTerms = NewCheckBox("新增"),
                    chkEditPaymentTerms = NewCheckBox("修改"),
                    chkDeletePaymentTerms = NewCheckBox("删除")),
                spSA = NewRow(NewTitle("收货地址"),
                    chkViewSA = NewCheckBox("查看"),
                    chkAddSA = NewCheckBox("新增"),
                    chkEditSA = NewCheckBox("修改"),
                    chkDeleteSA = NewCheckBox("删除")),
                spDeliveryMethods = NewRow(NewTitle("送货方式"),
                    chkViewDeliveryMethods = NewCheckBox("查看"),
                    chkAddDeliveryMethods = NewCheckBox("新增"),
                    chkEditDeliveryMethods = NewCheckBox("修改"),
                    chkDeleteDeliveryMethods = NewCheckBox("删除")),
                spDeliveryStatus = NewRow(NewTitle("送货状态"),
                    chkViewDeliveryStatus = NewCheckBox("查看"),
                    chkAddDeliveryStatus = NewCheckBox("新增"),
                    chkEditDeliveryStatus = NewCheckBox("修改"),
                    chkDeleteDeliveryStatus = NewCheckBox("删除")),
                spIncomeCategory = NewRow(NewTitle("收入类别"),
                    chkViewIncomeCategory = NewCheckBox("查看"),
                    chkAddIncomeCategory = NewCheckBox("新增"),
                    chkEditIncomeCategory = NewCheckBox("修改"),
                    chkDeleteIncomeCategory = NewCheckBox("删除")),
                spExpenseCategory = NewRow(NewTitle("支出类别"),
                    chkViewExpenseCategory = NewCheckBox("查看"),
                    chkAddExpenseCategory = NewCheckBox("新增"),
                    chkEditExpenseCategory = NewCheckBox("修改"),
                    chkDeleteExpenseCategory = NewCheckBox("删除")),
                spStartLetters = NewRow(NewTitle("单号前缀"),
                    chkViewStartLetters = NewCheckBox("查看"),
                    chkEditStartLetters = NewCheckBox("修改")));

            spBaseInfo = new StackPanel { Margin = new Thickness(8) };
            spBaseInfo.Children.Add(spGeneral);
            spBaseInfo.Children.Add(chkSalesM);
            spBaseInfo.Children.Add(spAllSaleM);
            spBaseInfo.Children.Add(chkPurchaseM);
            spBaseInfo.Children.Add(spAllPurchase);
            spBaseInfo.Children.Add(spInventory);
            spBaseInfo.Children.Add(chkFundM);
            spBaseInfo.Children.Add(spAllFound);
            spBaseInfo.Children.Add(chkSettings);
            spBaseInfo.Children.Add(spAllSettings);

            dockMain = new DockPanel { LastChildFill = true };
            DockPanel.SetDock(spUserBaseInfo, Dock.Top);
            DockPanel.SetDock(spSave, Dock.Top);
            dockMain.Children.Add(spUserBaseInfo);
            dockMain.Children.Add(spSave);
            dockMain.Children.Add(new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                Content = spBaseInfo
            });

            Content = dockMain;
        }

        /// <summary>
        /// The fixed width of 160 lines up the first check box of every row, whatever the title
        /// length.
        /// </summary>
        private static TextBlock NewTitle(string text)
        {
            // Centering vertically keeps the title level with the check boxes beside it in the
            // same horizontal row.
            return new TextBlock { Text = text, Width = 160, VerticalAlignment = VerticalAlignment.Center };
        }

        /// <summary>
        /// Handlers are attached when the box is created. Every later IsChecked change made from
        /// code, including the bulk buttons and the dependency handlers, therefore runs them. A
        /// null argument skips that subscription. Checked and Unchecked fire only when the value
        /// actually changes.
        /// </summary>
        private static CheckBox NewCheckBox(string content, RoutedEventHandler isChecked = null, RoutedEventHandler isUnchecked = null)
        {
            // The right margin of 16 spaces the boxes within a row. IsChecked keeps the CheckBox
            // default of false, so no right starts granted.
            CheckBox checkBox = new CheckBox { Content = content, Margin = new Thickness(0, 0, 16, 0), VerticalAlignment = VerticalAlignment.Center };
            // Handlers may name boxes built later in InitializeComponent: chkViewCost_Checked uses
            // chkViewMinPrice, which is created after chkViewCost. This works because no box
            // changes value, and so no handler runs, before InitializeComponent has finished and
            // every field is set.
            if (isChecked != null) checkBox.Checked += isChecked;
            if (isUnchecked != null) checkBox.Unchecked += isUnchecked;
            // The caller stores the returned box in its field and passes it into NewRow within the
            // same expression.
            return checkBox;
        }

        /// <summary>
        /// Unlike NewCheckBox, the click handler here is required and always attached.
        /// </summary>
        private static Button NewButton(string content, RoutedEventHandler click)
        {
            // A right margin of 8 spaces the buttons along spSave.
            Button button = new Button { Content = content, Margin = new Thickness(0, 0, 8, 0) };
            button.Click += click;
            return button;
        }

        /// <summary>
        /// Horizontal row with 4 above and below. Children are added in argument order, which is
        /// their left-to-right display order. No arguments gives an empty row.
        /// </summary>
        private static StackPanel NewRow(params UIElement[] children)
        {
            // A margin of 4 above and below separates consecutive rows inside a group.
            StackPanel row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 4) };
            foreach (UIElement child in children)
            {
                // A UIElement can have only one parent panel, so each control must be passed to
                // exactly one NewRow or NewGroup call.
                row.Children.Add(child);
            }
            return row;
        }

        /// <summary>
        /// Vertical group indented 24 on the left, so its rows sit under the module box placed
        /// before it.
        /// </summary>
        private static StackPanel NewGroup(params UIElement[] children)
        {
            // A left margin of 24 indents the rows under their module box, and a bottom margin of
            // 8 separates the group from the next module.
            StackPanel group = new StackPanel { Margin = new Thickness(24, 0, 0, 8) };
            foreach (UIElement child in children)
            {
                group.Children.Add(child);
            }
            return group;
        }
        #endregion

        #region 准备工作
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }
        #endregion

        #region 事件
        /// <summary>
        /// Each module box is set before its children, so its Checked handler re-enables the group.
        /// Child IsChecked assignments take effect whether or not the group is enabled. chkViewCost
        /// = true already sets chkViewMinPrice through chkViewCost_Checked, so the later line for
        /// that box raises no event.
        /// </summary>
        private void btnCheckAll_Click(object sender, RoutedEventArgs e)
        {
            //常规
            chkViewCost.IsChecked = true;
            // chkViewProfit has no handler; in the general row only the cost and price-editing
            // boxes raise anything here.
            chkViewProfit.IsChecked = true;
            chkEditVoucherCreatedByOthers.IsChecked = true;
            // Raises chkEditSalesPrices_Checked, which sets chkViewCost to true; cost is already
            // true, so the chain stops there.
            chkEditSalesPrices.IsChecked = true;
            // chkAllowBelowMinPrice has no handler and is not pulled in by cost, so only this
            // assignment sets it.
            chkAllowBelowMinPrice.IsChecked = true;
            chkViewMinPrice.IsChecked = true;
            // Set last though displayed third; no handler links it to the others, so its position
            // in this list has no effect.
            chkRecalculateCost.IsChecked = true;
            //销售管理
            chkSalesM.IsChecked = true;
            // chkSalesM, set just above, ran chkSalesM_Checked, which only re-enabled spAllSaleM;
            // the 38 sales boxes are checked by the assignments from here on.
            chkViewCustomer.IsChecked = true;
            chkAddCustomer.IsChecked = true;
            chkEditCustomer.IsChecked = true;
            chkDeleteCustomer.IsChecked = true;
            chkImportCustomer.IsChecked = true;
            chkExportCustomer.IsChecked = true;
            chkViewSq.IsChecked = true;
            chkAddSq.IsChecked = true;
            chkEditSq.IsChecked = true;
            chkDeleteSq.IsChecked = true;
            // Raises chkPrintSq_Checked, which sets chkViewSq; that box was already set true
            // earlier in this row, so nothing further is raised.
            chkPrintSq.IsChecked = true;
            // chkViewSqListSummary_Checked also sets chkViewSq and finds it true already.
            chkViewSqListSummary.IsChecked = true;
            chkExportSqList.IsChecked = true;
            chkViewSalesOrder.IsChecked = true;
            chkAddSalesOrder.IsChecked = true;
            chkEditSalesOrder.IsChecked = true;
            chkDeleteSalesOrder.IsChecked = true;
            chkPrintSalesOrder.IsChecked = true;
            // chkViewSoListSummary_Checked sets chkViewSalesOrder, already true from its own
            // assignment earlier in this row.
            chkViewSoListSummary.IsChecked = true;
            chkExportSoList.IsChecked = true;
            chkViewSalesOrderFollowUp.IsChecked = true;
            chkExportSalesOrderFollowUp.IsChecked = true;
            chkViewSalesBill.IsChecked = true;
            chkAddSalesBill.IsChecked = true;
            chkEditSalesBill.IsChecked = true;
            chkDeleteSalesBill.IsChecked = true;
            chkPrintSalesBill.IsChecked = true;
            // Runs chkViewSummarySb_Checked, which finds chkViewSalesBill already true.
            chkViewSbListSummary.IsChecked = true;
            chkExportSbList.IsChecked = true;
            chkViewPicking.IsChecked = true;
            chkPrintPicking.IsChecked = true;
            chkReceiveMoneyInBatch.IsChecked = true;
            chkViewSalesDetails.IsChecked = true;
            chkExportSalesDetails.IsChecked = true;
            chkViewSSByGoods.IsChecked = true;
            chkExportSSByGoods.IsChecked = true;
            chkViewSalesPerformance.IsChecked = true;
            chkExportSalesPerformance.IsChecked = true;
            //采购管理
            chkPurchaseM.IsChecked = true;
            // chkPurchaseM's Checked handler re-enabled spAllPurchase; its 20 boxes follow, with
            // one link at chkAddPOFromSO.
            chkViewSupplier.IsChecked = true;
            chkAddSupplier.IsChecked = true;
            chkEditSupplier.IsChecked = true;
            chkDeleteSupplier.IsChecked = true;
            chkImportSupplier.IsChecked = true;
            chkExportSupplier.IsChecked = true;
            chkViewPO.IsChecked = true;
            chkAddPO.IsChecked = true;
            chkEditPO.IsChecked = true;
            chkDeletePO.IsChecked = true;
            chkPrintPO.IsChecked = true;
            chkViewCreatePOFromSO.IsChecked = true;
            // chkAddPOFromSO_Checked sets chkViewCreatePOFromSO, which the assignment just before
            // already checked.
            chkAddPOFromSO.IsChecked = true;
            chkViewPI.IsChecked = true;
            chkAddPI.IsChecked = true;
            chkEditPI.IsChecked = true;
            chkDeletePI.IsChecked = true;
            chkPrintPI.IsChecked = true;
            chkViewPurchaseDetails.IsChecked = true;
            chkExportPurchaseDetails.IsChecked = true;
            //库存管理
            chkInventory.IsChecked = true;
            // chkInventory, set just above, sits inside spInventory rather than directly in
            // spBaseInfo, but its Checked handler enables spAllInventory the same way. 42 boxes
            // follow, none linked.
            chkViewGoods.IsChecked = true;
            chkAddGoods.IsChecked = true;
            chkEditGoods.IsChecked = true;
            chkDeleteGoods.IsChecked = true;
            chkImportGoods.IsChecked = true;
            chkEditGoodsInBatch.IsChecked = true;
            chkExportGoods.IsChecked = true;
            chkAutoGenBarcode_Add.IsChecked = true;
            chkPrintBarcode.IsChecked = true;
            chkViewGoodsCategory.IsChecked = true;
            chkAddGoodsCategory.IsChecked = true;
            chkEditGoodsCategory.IsChecked = true;
            chkDeleteGoodsCategory.IsChecked = true;
            // Stock-in boxes are set before stock-out here, the reverse of display order; no
            // handler links the two rows, so the order makes no difference.
            chkViewInternalStockIn.IsChecked = true;
            chkAddInternalStockIn.IsChecked = true;
            chkEditInternalStockIn.IsChecked = true;
            chkDeleteInternalStockIn.IsChecked = true;
            chkPrintInternalStockIn.IsChecked = true;
            chkViewInternalStockOut.IsChecked = true;
            chkAddInternalStockOut.IsChecked = true;
            chkEditInternalStockOut.IsChecked = true;
            chkDeleteInternalStockOut.IsChecked = true;
            chkPrintInternalStockOut.IsChecked = true;
            chkViewStockInOutDetails.IsChecked = true;
            chkExportStockInOutDetails.IsChecked = true;
            chkViewStockCount.IsChecked = true;
            chkAddStockCount.IsChecked = true;
            chkEditStockCount.IsChecked = true;
            chkDeleteStockCount.IsChecked = true;
            chkImprotStockCount.IsChecked = true;
            chkExportStockCount.IsChecked = true;
            chkViewInventoryTrans.IsChecked = true;
            chkAddInventoryTrans.IsChecked = true;
            chkEditInventoryTrans.IsChecked = true;
            chkDeleteInventoryTrans.IsChecked = true;
            chkPrintInventoryTrans.IsChecked = true;
            chkViewInventoryReport.IsChecked = true;
            chkExportInventoryReport.IsChecked = true;
            chkViewStockInOutSummaryReport.IsChecked = true;
            chkExportStockInOutSummaryReport.IsChecked = true;
            chkViewBatchNoList.IsChecked = true;
            chkExportBatchNoList.IsChecked = true;
            //财务管理
            chkFundM.IsChecked = true;
            // None of the 28 finance boxes after the module box has a handler, so each assignment
            // changes one box and nothing else.
            chkViewReceipt.IsChecked = true;
            chkAddReceipt.IsChecked = true;
            chkEditReceipt.IsChecked = true;
            chkDeleteReceipt.IsChecked = true;
            chkPrintReceipt.IsChecked = true;
            chkViewPaymentBill.IsChecked = true;
            chkAddPaymentBill.IsChecked = true;
            chkEditPaymentBill.IsChecked = true;
            chkDeletePaymentBill.IsChecked = true;
            chkPrintPaymentBill.IsChecked = true;
            chkViewIncome.IsChecked = true;
            chkAddIncome.IsChecked = true;
            chkEditIncome.IsChecked = true;
            chkDeleteIncome.IsChecked = true;
            chkViewExpense.IsChecked = true;
            chkAddExpense.IsChecked = true;
            chkEditExpense.IsChecked = true;
            chkDeleteExpense.IsChecked = true;
            chkViewRunningAccount.IsChecked = true;
            chkExportRunningAccount.IsChecked = true;
            chkViewCustomerStatement.IsChecked = true;
            chkExportCustomerStatement.IsChecked = true;
            chkViewCustomerDue.IsChecked = true;
            chkExportCustomerDue.IsChecked = true;
            chkViewSupplierStatement.IsChecked = true;
            chkExportSupplierStatement.IsChecked = true;
            chkViewSupplierDue.IsChecked = true;
            chkExportSupplierDue.IsChecked = true;
            //系统设置
            chkSettings.IsChecked = true;
            // Settings is the largest section: 62 boxes follow the module box, none with a handler
            // of its own.
            chkViewCompanyInfo.IsChecked = true;
            chkEditCompanyInfo.IsChecked = true;
            chkViewSysPara.IsChecked = true;
            chkEditSysPara.IsChecked = true;
            chkEditPrintTemplateSettings.IsChecked = true;
            chkViewUser.IsChecked = true;
            chkAddUser.IsChecked = true;
            chkEditUser.IsChecked = true;
            chkDeleteUser.IsChecked = true;
            chkViewDept.IsChecked = true;
            chkAddDept.IsChecked = true;
            chkEditDept.IsChecked = true;
            chkDeleteDept.IsChecked = true;
            chkViewEmployee.IsChecked = true;
            chkAddEmployee.IsChecked = true;
            chkEditEmployee.IsChecked = true;
            chkDeleteEmployee.IsChecked = true;
            chkViewWarehouse.IsChecked = true;
            chkAddWarehouse.IsChecked = true;
            chkEditWarehouse.IsChecked = true;
            chkDeleteWarehouse.IsChecked = true;
            chkViewUnit.IsChecked = true;
            chkAddUnit.IsChecked = true;
            chkEditUnit.IsChecked = true;
            chkDeleteUnit.IsChecked = true;
            chkViewSpec.IsChecked = true;
            chkAddSpec.IsChecked = true;
            chkEditSpec.IsChecked = true;
            chkDeleteSpec.IsChecked = true;
            chkViewCurrency.IsChecked = true;
            chkAddCurrency.IsChecked = true;
            chkEditCurrency.IsChecked = true;
            chkDeleteCurrency.IsChecked = true;
            chkViewEP.IsChecked = true;
            chkEditEP.IsChecked = true;
            chkDeleteEP.IsChecked = true;
            chkViewPaymentTerms.IsChecked = true;
            chkAddPaymentTerms.IsChecked = true;
            chkEditPaymentTerms.IsChecked = true;
            chkDeletePaymentTerms.IsChecked = true;
            chkViewSA.IsChecked = true;
            chkAddSA.IsChecked = true;
            chkEditSA.IsChecked = true;
            chkDeleteSA.IsChecked = true;
            chkViewDeliveryMethods.IsChecked = true;
            chkAddDeliveryMethods.IsChecked = true;
            chkEditDeliveryMethods.IsChecked = true;
            chkDeleteDeliveryMethods.IsChecked = true;
            chkViewDeliveryStatus.IsChecked = true;
            chkAddDeliveryStatus.IsChecked = true;
            chkEditDeliveryStatus.IsChecked = true;
            chkDeleteDeliveryStatus.IsChecked = true;
            chkViewIncomeCategory.IsChecked = true;
            chkAddIncomeCategory.IsChecked = true;
            chkEditIncomeCategory.IsChecked = true;
            chkDeleteIncomeCategory.IsChecked = true;
            chkViewExpenseCategory.IsChecked = true;
            chkAddExpenseCategory.IsChecked = true;
            chkEditExpenseCategory.IsChecked = true;
            chkDeleteExpenseCategory.IsChecked = true;
            chkViewStartLetters.IsChecked = true;
            // After this assignment all 202 permission boxes are checked and all five module
            // groups are enabled, whatever the starting state.
            chkEditStartLetters.IsChecked = true;
        }

        /// <summary>
        /// Setting a module box to false fires its Unchecked handler, which already clears that
        /// module's children. The child lines after it then find false and raise no events. With
        /// everything checked, chkSalesM = false clears all 38 sales boxes before the next line
        /// runs. The general row has no module box, so these lines are its only clearing.
        /// chkViewCost = false also clears chkAllowBelowMinPrice and chkViewMinPrice through
        /// chkViewCost_Unchecked.
        /// </summary>
        private void btnUncheckAll_Click(object sender, RoutedEventArgs e) {
            //常规
            chkViewCost.IsChecked = false;
            // chkViewProfit has no handler, so this clears only itself.
            chkViewProfit.IsChecked = false;
            chkEditVoucherCreatedByOthers.IsChecked = false;
            // Runs chkEditSalesPrices_Unchecked, which sets the two minimum-price boxes to false;
            // if cost was on, they are already false and nothing more is raised.
            chkEditSalesPrices.IsChecked = false;
            // Still needed when 查看成本 and 修改销售价格 were both already off: neither assignment above
            // then raises Unchecked, and a minimum-price box the user checked directly is cleared
            // only here.
            chkAllowBelowMinPrice.IsChecked = false;
            chkViewMinPrice.IsChecked = false;
            chkRecalculateCost.IsChecked = false;

            //销售管理
            chkSalesM.IsChecked = false;
            // If chkSalesM was true, the assignment above ran chkSalesM_Unchecked, which disabled
            // the group and cleared these 38 boxes. On a new control it starts false with the
            // group enabled, so a user can check 客户 查看 without the module box; the module
            // assignment then raises nothing and this line is what clears it.
            chkViewCustomer.IsChecked = false;
            chkAddCustomer.IsChecked = false;
            chkEditCustomer.IsChecked = false;
            chkDeleteCustomer.IsChecked = false;
            chkImportCustomer.IsChecked = false;
            chkExportCustomer.IsChecked = false;
            chkViewSq.IsChecked = false;
            chkAddSq.IsChecked = false;
            chkEditSq.IsChecked = false;
            chkDeleteSq.IsChecked = false;
            chkPrintSq.IsChecked = false;
            chkViewSqListSummary.IsChecked = false;
            chkExportSqList.IsChecked = false;
            chkViewSalesOrder.IsChecked = false;
            chkAddSalesOrder.IsChecked = false;
            chkEditSalesOrder.IsChecked = false;
            chkDeleteSalesOrder.IsChecked = false;
            chkPrintSalesOrder.IsChecked = false;
            chkViewSoListSummary.IsChecked = false;
            chkExportSoList.IsChecked = false;
            chkViewSalesOrderFollowUp.IsChecked = false;
            chkExportSalesOrderFollowUp.IsChecked = false;
            chkViewSalesBill.IsChecked = false;
            chkAddSalesBill.IsChecked = false;
            chkEditSalesBill.IsChecked = false;
            chkDeleteSalesBill.IsChecked = false;
            chkPrintSalesBill.IsChecked = false;
            chkViewSbListSummary.IsChecked = false;
            chkExportSbList.IsChecked = false;
            chkViewPicking.IsChecked = false;
            chkPrintPicking.IsChecked = false;
            chkReceiveMoneyInBatch.IsChecked = false;
            chkViewSalesDetails.IsChecked = false;
            chkExportSalesDetails.IsChecked = false;
            chkViewSSByGoods.IsChecked = false;
            chkExportSSByGoods.IsChecked = false;
            chkViewSalesPerformance.IsChecked = false;
            chkExportSalesPerformance.IsChecked = false;
            //采购管理
            chkPurchaseM.IsChecked = false;
            // Same two cases as sales: chkPurchaseM_Unchecked clears these 20 boxes only when the
            // module box was true; otherwise these assignments do it.
            chkViewSupplier.IsChecked = false;
            chkAddSupplier.IsChecked = false;
            chkEditSupplier.IsChecked = false;
            chkDeleteSupplier.IsChecked = false;
            chkImportSupplier.IsChecked = false;
            chkExportSupplier.IsChecked = false;
            chkViewPO.IsChecked = false;
            chkAddPO.IsChecked = false;
            chkEditPO.IsChecked = false;
            chkDeletePO.IsChecked = false;
            chkPrintPO.IsChecked = false;
            chkViewCreatePOFromSO.IsChecked = false;
            chkAddPOFromSO.IsChecked = false;
            chkViewPI.IsChecked = false;
            chkAddPI.IsChecked = false;
            chkEditPI.IsChecked = false;
            chkDeletePI.IsChecked = false;
            chkPrintPI.IsChecked = false;
            chkViewPurchaseDetails.IsChecked = false;
            chkExportPurchaseDetails.IsChecked = false;
            //库存管理
            chkInventory.IsChecked = false;
            // 42 inventory boxes follow, with the same two cases as the sales section.
            chkViewGoods.IsChecked = false;
            chkAddGoods.IsChecked = false;
            chkEditGoods.IsChecked = false;
            chkDeleteGoods.IsChecked = false;
            chkImportGoods.IsChecked = false;
            chkEditGoodsInBatch.IsChecked = false;
            chkExportGoods.IsChecked = false;
            chkAutoGenBarcode_Add.IsChecked = false;
            chkPrintBarcode.IsChecked = false;
            chkViewGoodsCategory.IsChecked = false;
            chkAddGoodsCategory.IsChecked = false;
            chkEditGoodsCategory.IsChecked = false;
            chkDeleteGoodsCategory.IsChecked = false;
            chkViewInternalStockIn.IsChecked = false;
            chkAddInternalStockIn.IsChecked = false;
            chkEditInternalStockIn.IsChecked = false;
            chkDeleteInternalStockIn.IsChecked = false;
            chkPrintInternalStockIn.IsChecked = false;
            chkViewInternalStockOut.IsChecked = false;
            chkAddInternalStockOut.IsChecked = false;
            chkEditInternalStockOut.IsChecked = false;
            chkDeleteInternalStockOut.IsChecked = false;
            chkPrintInternalStockOut.IsChecked = false;
            chkViewStockInOutDetails.IsChecked = false;
            chkExportStockInOutDetails.IsChecked = false;
            chkViewStockCount.IsChecked = false;
            chkAddStockCount.IsChecked = false;
            chkEditStockCount.IsChecked = false;
            chkDeleteStockCount.IsChecked = false;
            chkImprotStockCount.IsChecked = false;
            chkExportStockCount.IsChecked = false;
            chkViewInventoryTrans.IsChecked = false;
            chkAddInventoryTrans.IsChecked = false;
            chkEditInventoryTrans.IsChecked = false;
            chkDeleteInventoryTrans.IsChecked = false;
            chkPrintInventoryTrans.IsChecked = false;
            chkViewInventoryReport.IsChecked = false;
            chkExportInventoryReport.IsChecked = false;
            chkViewStockInOutSummaryReport.IsChecked = false;
            chkExportStockInOutSummaryReport.IsChecked = false;
            chkViewBatchNoList.IsChecked = false;
            chkExportBatchNoList.IsChecked = false;
            //财务管理
            chkFundM.IsChecked = false;
            // 28 finance boxes follow, with the same two cases.
            chkViewReceipt.IsChecked = false;
            chkAddReceipt.IsChecked = false;
            chkEditReceipt.IsChecked = false;
            chkDeleteReceipt.IsChecked = false;
            chkPrintReceipt.IsChecked = false;
            chkViewPaymentBill.IsChecked = false;
            chkAddPaymentBill.IsChecked = false;
            chkEditPaymentBill.IsChecked = false;
            chkDeletePaymentBill.IsChecked = false;
            chkPrintPaymentBill.IsChecked = false;
            chkViewIncome.IsChecked = false;
            chkAddIncome.IsChecked = false;
            chkEditIncome.IsChecked = false;
            chkDeleteIncome.IsChecked = false;
            chkViewExpense.IsChecked = false;
            chkAddExpense.IsChecked = false;
            chkEditExpense.IsChecked = false;
            chkDeleteExpense.IsChecked = false;
            chkViewRunningAccount.IsChecked = false;
            chkExportRunningAccount.IsChecked = false;
            chkViewCustomerStatement.IsChecked = false;
            chkExportCustomerStatement.IsChecked = false;
            chkViewCustomerDue.IsChecked = false;
            chkExportCustomerDue.IsChecked = false;
            chkViewSupplierStatement.IsChecked = false;
            chkExportSupplierStatement.IsChecked = false;
            chkViewSupplierDue.IsChecked = false;
            chkExportSupplierDue.IsChecked = false;
            //系统设置
            chkSettings.IsChecked = false;
            // 62 settings boxes follow, with the same two cases.
            chkViewCompanyInfo.IsChecked = false;
            chkEditCompanyInfo.IsChecked = false;
            chkViewSysPara.IsChecked = false;
            chkEditSysPara.IsChecked = false;
            chkEditPrintTemplateSettings.IsChecked = false;
            chkViewUser.IsChecked = false;
            chkAddUser.IsChecked = false;
            chkEditUser.IsChecked = false;
            chkDeleteUser.IsChecked = false;
            chkViewDept.IsChecked = false;
            chkAddDept.IsChecked = false;
            chkEditDept.IsChecked = false;
            chkDeleteDept.IsChecked = false;
            chkViewEmployee.IsChecked = false;
            chkAddEmployee.IsChecked = false;
            chkEditEmployee.IsChecked = false;
            chkDeleteEmployee.IsChecked = false;
            chkViewWarehouse.IsChecked = false;
            chkAddWarehouse.IsChecked = false;
            chkEditWarehouse.IsChecked = false;
            chkDeleteWarehouse.IsChecked = false;
            chkViewUnit.IsChecked = false;
            chkAddUnit.IsChecked = false;
            chkEditUnit.IsChecked = false;
            chkDeleteUnit.IsChecked = false;
            chkViewSpec.IsChecked = false;
            chkAddSpec.IsChecked = false;
            chkEditSpec.IsChecked = false;
            chkDeleteSpec.IsChecked = false;
            chkViewCurrency.IsChecked = false;
            chkAddCurrency.IsChecked = false;
            chkEditCurrency.IsChecked = false;
            chkDeleteCurrency.IsChecked = false;
            chkViewEP.IsChecked = false;
            chkEditEP.IsChecked = false;
            chkDeleteEP.IsChecked = false;
            chkViewPaymentTerms.IsChecked = false;
            chkAddPaymentTerms.IsChecked = false;
            chkEditPaymentTerms.IsChecked = false;
            chkDeletePaymentTerms.IsChecked = false;
            chkViewSA.IsChecked = false;
            chkAddSA.IsChecked = false;
            chkEditSA.IsChecked = false;
            chkDeleteSA.IsChecked = false;
            chkViewDeliveryMethods.IsChecked = false;
            chkAddDeliveryMethods.IsChecked = false;
            chkEditDeliveryMethods.IsChecked = false;
            chkDeleteDeliveryMethods.IsChecked = false;
            chkViewDeliveryStatus.IsChecked = false;
            chkAddDeliveryStatus.IsChecked = false;
            chkEditDeliveryStatus.IsChecked = false;
            chkDeleteDeliveryStatus.IsChecked = false;
            chkViewIncomeCategory.IsChecked = false;
            chkAddIncomeCategory.IsChecked = false;
            chkEditIncomeCategory.IsChecked = false;
            chkDeleteIncomeCategory.IsChecked = false;
            chkViewExpenseCategory.IsChecked = false;
            chkAddExpenseCategory.IsChecked = false;
            chkEditExpenseCategory.IsChecked = false;
            chkDeleteExpenseCategory.IsChecked = false;
            chkViewStartLetters.IsChecked = false;
            // Unlike 全选, this leaves a group enabled when its module box was already false, so
            // each group's IsEnabled afterwards depends on where it started: disabled if its
            // module box was on, enabled if it was never checked.
            chkEditStartLetters.IsChecked = false;

        }

        #region 常规
        /// <summary>
        /// Turning on cost viewing also turns on 查看最低售价. WPF raises Checked for IsChecked set from
        /// code as well, so this runs whenever chkEditSalesPrices_Checked sets cost on. On a blank
        /// role, checking 修改销售价格 ends with three boxes checked: 修改销售价格, 查看成本 and 查看最低售价. Setting a
        /// box that is already true raises nothing, so the handlers cannot loop.
        /// </summary>
        private void chkViewCost_Checked(object sender, RoutedEventArgs e)
        {
            // chkViewMinPrice has no handler, so the chain ends here. chkAllowBelowMinPrice is not
            // pulled in and must be checked on its own.
            chkViewMinPrice.IsChecked = true;
        }

        /// <summary>
        /// Turning off cost viewing clears both minimum-price rights. It does not touch 修改销售价格, so
        /// that box can stay checked with cost off. Unchecking and re-checking 修改销售价格 is what pulls
        /// cost back in.
        /// </summary>
        private void chkViewCost_Unchecked(object sender, RoutedEventArgs e)
        {
            // Neither box has a handler, so clearing them raises nothing further. Turning cost
            // back on re-adds only chkViewMinPrice, so chkAllowBelowMinPrice stays clear until set
            // again.
            chkAllowBelowMinPrice.IsChecked = false;
            chkViewMinPrice.IsChecked = false;
        }

        /// <summary>
        /// Editing sales prices needs cost viewing. Setting chkViewCost here fires
        /// chkViewCost_Checked in turn, which adds 查看最低售价.
        /// </summary>
        private void chkEditSalesPrices_Checked(object sender, RoutedEventArgs e)
        {
            // If cost is already on, this assignment raises nothing, and chkViewMinPrice keeps
            // whatever value it has. For example, with cost on and 查看最低售价 unchecked by hand,
            // checking 修改销售价格 leaves 查看最低售价 unchecked.
            chkViewCost.IsChecked = true;
        }

        /// <summary>
        /// Clears the same two minimum-price boxes as chkViewCost_Unchecked. It leaves chkViewCost
        /// as it is, so dropping price editing keeps cost viewing but removes the minimum-price
        /// rights.
        /// </summary>
        private void chkEditSalesPrices_Unchecked(object sender, RoutedEventArgs e)
        {
            chkAllowBelowMinPrice.IsChecked = false;
            chkViewMinPrice.IsChecked = false;
        }

        #endregion

        #region 销售管理
        /// <summary>
        /// Enabling only. The children keep their current values, which after an uncheck are all
        /// false.
        /// </summary>
        private void chkSalesM_Checked(object sender, RoutedEventArgs e)
        {
            // After a module uncheck every child is false, so the user sees an enabled group with
            // nothing checked; 全选 checks the children with its own assignments.
            spAllSaleM.IsEnabled = true;
        }

        /// <summary>
        /// A disabled group still keeps its checked boxes, so each child is cleared explicitly as
        /// well as disabled. A cleared child that has its own Unchecked handler runs it too. For
        /// example, chkViewSqListSummary clears chkExportSqList, which is also cleared on the line
        /// after it.
        /// </summary>
        private void chkSalesM_Unchecked(object sender, RoutedEventArgs e)
        {
            // IsEnabled on the panel is inherited by its rows and boxes, blocking clicks but not
            // the IsChecked assignments below.
            spAllSaleM.IsEnabled = false;

            // Customer boxes have no handlers; each assignment changes only its own box.
            chkViewCustomer.IsChecked = false;
            chkAddCustomer.IsChecked = false;
            chkEditCustomer.IsChecked = false;
            chkDeleteCustomer.IsChecked = false;
            chkImportCustomer.IsChecked = false;
            chkExportCustomer.IsChecked = false;
            
            // chkViewSq has no Unchecked handler; clearing it leaves print and summary to their
            // own assignments below.
            chkViewSq.IsChecked = false;
            chkAddSq.IsChecked = false;
            chkEditSq.IsChecked = false;
            chkDeleteSq.IsChecked = false;
            // chkPrintSq has only a Checked handler, so setting it false raises nothing.
            chkPrintSq.IsChecked = false;
            chkViewSqListSummary.IsChecked = false;
            chkExportSqList.IsChecked = false;

            // chkViewSalesOrder has no handler, so clearing it does not touch the summary; its own
            // assignment below does.
            chkViewSalesOrder.IsChecked = false;
            chkAddSalesOrder.IsChecked = false;
            chkEditSalesOrder.IsChecked = false;
            chkDeleteSalesOrder.IsChecked = false;
            chkPrintSalesOrder.IsChecked = false;
            // Runs chkViewSoListSummary_Unchecked, which clears chkExportSoList and
            // chkExportSalesOrderFollowUp first; their assignments below then find false and raise
            // nothing.
            chkViewSoListSummary.IsChecked = false;
            chkExportSoList.IsChecked = false;
            chkViewSalesOrderFollowUp.IsChecked = false;
            chkExportSalesOrderFollowUp.IsChecked = false;

            chkViewSalesBill.IsChecked = false;
            chkAddSalesBill.IsChecked = false;
            chkEditSalesBill.IsChecked = false;
            chkDeleteSalesBill.IsChecked = false;
            chkPrintSalesBill.IsChecked = false;
            // chkViewSummarySb_Unchecked clears chkExportSbList before the next assignment reaches
            // it.
            chkViewSbListSummary.IsChecked = false;
            chkExportSbList.IsChecked = false;

            // From the picking row to the end of the group no box has a handler.
            chkViewPicking.IsChecked = false;
            chkPrintPicking.IsChecked = false;
            chkReceiveMoneyInBatch.IsChecked = false;

            chkViewSalesDetails.IsChecked = false;
            chkExportSalesDetails.IsChecked = false;

            chkViewSSByGoods.IsChecked = false;
            chkExportSSByGoods.IsChecked = false;

            chkViewSalesPerformance.IsChecked = false;
            // Last of the 38 sales boxes; the 按商品销售统计 boxes just above are reached through their
            // own fields though that row panel has none.
            chkExportSalesPerformance.IsChecked = false;
        }

        #endregion

        #region 销售报价单
        /// <summary>
        /// Printing a quotation pulls in viewing it. Unchecking view does not clear print.
        /// </summary>
        private void chkPrintSq_Checked(object sender, RoutedEventArgs e)
        {
            // When chkViewSq is already checked this assignment raises nothing; chkViewSq has no
            // handler of its own, so the chain is one step long.
            chkViewSq.IsChecked = true;
        }

        /// <summary>
        /// The quotation summary needs quotation viewing.
        /// </summary>
        private void chkViewSqListSummary_Checked(object sender, RoutedEventArgs e)
        {            
            // Same target as chkPrintSq_Checked; checking print and summary in turn sets chkViewSq
            // once, and the second assignment finds it true.
            chkViewSq.IsChecked = true;
        }

        /// <summary>
        /// Export in this row follows the summary box rather than the view box: turning off the
        /// summary clears export.
        /// </summary>
        private void chkViewSqListSummary_Unchecked(object sender, RoutedEventArgs e)
        {
            // chkExportSqList has no handler, so nothing follows. Checking export pulls in
            // nothing, so the user can check it again with the summary off.
            chkExportSqList.IsChecked = false;
        }

        #endregion

        #region 销售订单
        /// <summary>
        /// The order summary needs order viewing.
        /// </summary>
        private void chkViewSoListSummary_Checked(object sender, RoutedEventArgs e)
        {
            // chkViewSalesOrder has no handler; checking it by hand does not check the summary.
            chkViewSalesOrder.IsChecked = true;
        }

        /// <summary>
        /// Turning off the order summary clears list export in this row and also export in the
        /// separate 销售订单跟踪 row. chkViewSalesOrderFollowUp is left as it is.
        /// </summary>
        private void chkViewSoListSummary_Unchecked(object sender, RoutedEventArgs e)
        {
            // Neither export box has a handler, so these two assignments end the chain.
            chkExportSoList.IsChecked = false;
            chkExportSalesOrderFollowUp.IsChecked = false;
        }

        #endregion

        #region 销售单
        /// <summary>
        /// The sales bill summary needs bill viewing.
        /// </summary>
        private void chkViewSummarySb_Checked(object sender, RoutedEventArgs e)
        {
            // chkViewSalesBill has no handler, so the chain stops here.
            chkViewSalesBill.IsChecked = true;
        }

        /// <summary>
        /// Turning off the bill summary clears bill list export.
        /// </summary>
        private void chkViewSummarySb_Unchecked(object sender, RoutedEventArgs e)
        {
            // chkExportSbList can be checked again afterwards; no handler requires the summary for
            // it.
            chkExportSbList.IsChecked = false;
        }

        #endregion

        #region 采购管理
        /// <summary>
        /// Enabling only; child values are left unchanged.
        /// </summary>
        private void chkPurchaseM_Checked(object sender, RoutedEventArgs e)
        {
            // Runs on clicks and on 全选; the children keep whatever values they held while
            // disabled.
            spAllPurchase.IsEnabled = true;
        }

        /// <summary>
        /// Same pattern as chkSalesM_Unchecked for the purchase group: disable, then clear each
        /// listed box.
        /// </summary>
        private void chkPurchaseM_Unchecked(object sender, RoutedEventArgs e)
        {
            // As in the sales group, disabling blocks clicks only; each assignment below still
            // takes effect.
            spAllPurchase.IsEnabled = false;

            chkViewSupplier.IsChecked = false;
            chkAddSupplier.IsChecked = false;
            chkEditSupplier.IsChecked = false;
            chkDeleteSupplier.IsChecked = false;
            chkImportSupplier.IsChecked = false;
            chkExportSupplier.IsChecked = false;

            chkViewPO.IsChecked = false;
            chkAddPO.IsChecked = false;
            chkEditPO.IsChecked = false;
            chkDeletePO.IsChecked = false;
            chkPrintPO.IsChecked = false;
            // chkAddPOFromSO has only a Checked handler, so clearing these two raises nothing, in
            // either order.
            chkViewCreatePOFromSO.IsChecked = false;
            chkAddPOFromSO.IsChecked = false;

            chkViewPI.IsChecked = false;
            chkAddPI.IsChecked = false;
            chkEditPI.IsChecked = false;
            chkDeletePI.IsChecked = false;
            chkPrintPI.IsChecked = false;

            chkViewPurchaseDetails.IsChecked = false;
            chkExportPurchaseDetails.IsChecked = false;
        }
        #endregion

        #region 由销售单批量生成采购订单
        /// <summary>
        /// Generating purchase orders from sales needs viewing that screen.
        /// </summary>
        private void chkAddPOFromSO_Checked(object sender, RoutedEventArgs e)
        {
            // chkViewCreatePOFromSO has no handler; unchecking it later leaves 生成 checked.
            chkViewCreatePOFromSO.IsChecked = true;
        }

        #endregion

        #region 库存管理
        /// <summary>
        /// Enabling only; child values are left unchanged.
        /// </summary>
        private void chkInventory_Checked(object sender, RoutedEventArgs e)
        {
            spAllInventory.IsEnabled = true;
        }

        /// <summary>
        /// Same pattern as chkSalesM_Unchecked. Only the boxes listed here are cleared.
        /// </summary>
        private void chkInventory_Unchecked(object sender, RoutedEventArgs e)
        {
            // Disabling is inherited by all ten rows, blocking clicks while the 42 assignments
            // below still take effect.
            spAllInventory.IsEnabled = false;
            chkViewGoods.IsChecked = false;
            chkAddGoods.IsChecked = false;
            chkEditGoods.IsChecked = false;
            chkDeleteGoods.IsChecked = false;
            chkImportGoods.IsChecked = false;
            chkEditGoodsInBatch.IsChecked = false;
            chkExportGoods.IsChecked = false;

            // The barcode boxes belong to the 商品 row even though they are cleared after a blank
            // line.
            chkAutoGenBarcode_Add.IsChecked = false;
            chkPrintBarcode.IsChecked = false;

            chkViewGoodsCategory.IsChecked = false;
            chkAddGoodsCategory.IsChecked = false;
            chkEditGoodsCategory.IsChecked = false;
            chkDeleteGoodsCategory.IsChecked = false;

            // Stock-in is cleared before stock-out, the reverse of display order; the rows share
            // no handlers, so the order is free.
            chkViewInternalStockIn.IsChecked = false;
            chkAddInternalStockIn.IsChecked = false;
            chkEditInternalStockIn.IsChecked = false;
            chkDeleteInternalStockIn.IsChecked = false;
            chkPrintInternalStockIn.IsChecked = false;

            chkViewInternalStockOut.IsChecked = false;
            chkAddInternalStockOut.IsChecked = false;
            chkEditInternalStockOut.IsChecked = false;
            chkDeleteInternalStockOut.IsChecked = false;
            chkPrintInternalStockOut.IsChecked = false;

            chkViewStockInOutDetails.IsChecked = false;
            chkExportStockInOutDetails.IsChecked = false;

            chkViewStockCount.IsChecked = false;
            chkAddStockCount.IsChecked = false;
            chkEditStockCount.IsChecked = false;
            chkDeleteStockCount.IsChecked = false;
            chkImprotStockCount.IsChecked = false;
            chkExportStockCount.IsChecked = false;

            chkViewInventoryTrans.IsChecked = false;
            chkAddInventoryTrans.IsChecked = false;
            chkEditInventoryTrans.IsChecked = false;
            chkDeleteInventoryTrans.IsChecked = false;
            chkPrintInventoryTrans.IsChecked = false;

            chkViewInventoryReport.IsChecked = false;
            chkExportInventoryReport.IsChecked = false;

            chkViewStockInOutSummaryReport.IsChecked = false;
            chkExportStockInOutSummaryReport.IsChecked = false;

            chkViewBatchNoList.IsChecked = false;
            // Last of the 42 inventory boxes; lineBatchNoList after the 批号列表 row holds no state to
            // clear.
            chkExportBatchNoList.IsChecked = false;
            
        }
        #endregion

        #region 财务管理
        /// <summary>
        /// Enabling only; child values are left unchanged.
        /// </summary>
        private void chkFundM_Checked(object sender, RoutedEventArgs e)
        {
            spAllFound.IsEnabled = true;
        }

        /// <summary>
        /// Same pattern as chkSalesM_Unchecked for the finance group.
        /// </summary>
        private void chkFundM_Unchecked(object sender, RoutedEventArgs e)
        {
            // None of the 28 finance boxes has a handler, so each assignment below changes exactly
            // one box.
            spAllFound.IsEnabled = false;

            chkViewReceipt.IsChecked = false;
            chkAddReceipt.IsChecked = false;
            chkEditReceipt.IsChecked = false;
            chkDeleteReceipt.IsChecked = false;
            chkPrintReceipt.IsChecked = false;

            chkViewPaymentBill.IsChecked = false;
            chkAddPaymentBill.IsChecked = false;
            chkEditPaymentBill.IsChecked = false;
            chkDeletePaymentBill.IsChecked = false;
            chkPrintPaymentBill.IsChecked = false;

            chkViewIncome.IsChecked = false;
            chkAddIncome.IsChecked = false;
            chkEditIncome.IsChecked = false;
            chkDeleteIncome.IsChecked = false;

            chkViewExpense.IsChecked = false;
            chkAddExpense.IsChecked = false;
            chkEditExpense.IsChecked = false;
            chkDeleteExpense.IsChecked = false;

            chkViewRunningAccount.IsChecked = false;
            chkExportRunningAccount.IsChecked = false;

            chkViewCustomerStatement.IsChecked = false;
            chkExportCustomerStatement.IsChecked = false;

            chkViewCustomerDue.IsChecked = false;
            chkExportCustomerDue.IsChecked = false;

            chkViewSupplierStatement.IsChecked = false;
            chkExportSupplierStatement.IsChecked = false;

            chkViewSupplierDue.IsChecked = false;
            chkExportSupplierDue.IsChecked = false;
        }
        #endregion

        #region 系统设置
        /// <summary>
        /// Enabling only; child values are left unchanged.
        /// </summary>
        private void chkSettings_Checked(object sender, RoutedEventArgs e) {
            spAllSettings.IsEnabled = true;
        }

        /// <summary>
        /// Same pattern as chkSalesM_Unchecked for the settings group.
        /// </summary>
        private void chkSettings_Unchecked(object sender, RoutedEventArgs e) {
            // Disables all eighteen settings rows, then clears their 62 boxes; none has a handler,
            // so no further events follow.
            spAllSettings.IsEnabled = false;
            chkViewCompanyInfo.IsChecked = false;
            chkEditCompanyInfo.IsChecked = false;

            chkViewSysPara.IsChecked = false;
            chkEditSysPara.IsChecked = false;

            // The 打印模板 row has this single box.
            chkEditPrintTemplateSettings.IsChecked = false;

            chkViewUser.IsChecked = false;
            chkAddUser.IsChecked = false;
            chkEditUser.IsChecked = false;
            chkDeleteUser.IsChecked = false;

            chkViewDept.IsChecked = false;
            chkAddDept.IsChecked = false;
            chkEditDept.IsChecked = false;
            chkDeleteDept.IsChecked = false;

            chkViewEmployee.IsChecked = false;
            chkAddEmployee.IsChecked = false;
            chkEditEmployee.IsChecked = false;
            chkDeleteEmployee.IsChecked = false;

            chkViewWarehouse.IsChecked = false;
            chkAddWarehouse.IsChecked = false;
            chkEditWarehouse.IsChecked = false;
            chkDeleteWarehouse.IsChecked = false;

            chkViewUnit.IsChecked = false;
            chkAddUnit.IsChecked = false;
            chkEditUnit.IsChecked = false;
            chkDeleteUnit.IsChecked = false;

            chkViewSpec.IsChecked = false;
            chkAddSpec.IsChecked = false;
            chkEditSpec.IsChecked = false;
            chkDeleteSpec.IsChecked = false;

            chkViewCurrency.IsChecked = false;
            chkAddCurrency.IsChecked = false;
            chkEditCurrency.IsChecked = false;
            chkDeleteCurrency.IsChecked = false;

            // Three boxes with no add, matching the EP row.
            chkViewEP.IsChecked = false;
            chkEditEP.IsChecked = false;
            chkDeleteEP.IsChecked = false;

            chkViewPaymentTerms.IsChecked = false;
            chkAddPaymentTerms.IsChecked = false;
            chkEditPaymentTerms.IsChecked = false;
            chkDeletePaymentTerms.IsChecked = false;

            chkViewSA.IsChecked = false;
            chkAddSA.IsChecked = false;
            chkEditSA.IsChecked = false;
            chkDeleteSA.IsChecked = false;

            chkViewDeliveryMethods.IsChecked = false;
            chkAddDeliveryMethods.IsChecked = false;
            chkEditDeliveryMethods.IsChecked = false;
            chkDeleteDeliveryMethods.IsChecked = false;

            chkViewDeliveryStatus.IsChecked = false;
            chkAddDeliveryStatus.IsChecked = false;
            chkEditDeliveryStatus.IsChecked = false;
            chkDeleteDeliveryStatus.IsChecked = false;

            chkViewIncomeCategory.IsChecked = false;
            chkAddIncomeCategory.IsChecked = false;
            chkEditIncomeCategory.IsChecked = false;
            chkDeleteIncomeCategory.IsChecked = false;

            chkViewExpenseCategory.IsChecked = false;
            chkAddExpenseCategory.IsChecked = false;
            chkEditExpenseCategory.IsChecked = false;
            chkDeleteExpenseCategory.IsChecked = false;

            chkViewStartLetters.IsChecked = false;
            // Last box of the settings group, and the last assignment any module-uncheck handler
            // makes.
            chkEditStartLetters.IsChecked = false;
        }
        #endregion
        #endregion
    }
}
