using System;
using System.Linq;
using System.Windows;
using System.Threading.Tasks;
using System.Windows.Controls;
using MySqlConnector;

namespace seltalor.Util
{
    /// <summary>
    /// 用户类，用来登陆的用户登陆的属性信息
    /// </summary>
    class UserClass
    {
        /// <summary>
        /// 用户ID 
        /// </summary>
        public int UserID { get; set; }
        /// <summary>
        /// 登陆账号 
        /// </summary>
        public string Username { get; set; }
        /// <summary>
        /// 员工全名 
        /// </summary>
        public string Fullname { get; set; }
        /// <summary>
        /// 超级管理员 ( 1 允许)
        /// </summary>
        public int IsAdmin { get; set; }
        /// <summary>
        /// 查看成本-权限 ( 1 允许)
        /// </summary>
        public int ViewCost { get; set; }
        /// <summary>
        /// 查看利润-权限 ( 1 允许)
        /// </summary>
        public int ViewProfit { get; set; }
        /// <summary>
        /// 重新计算成本--权限 ( 1 允许)
        /// </summary>
        public int CanRecalculateCost { get; set; }
        /// <summary>
        /// 修改他人单据--权限 ( 1 允许)
        /// </summary>
        public int EditOtherVoucher { get; set; }
        /// <summary>
        /// 修改销售价格-权限 ( 1 允许)
        /// </summary>
        public int EditSalesPrices { get; set; }
        /// <summary>
        /// 查看最低售价-权限 ( 1 允许)
        /// </summary>
        public int ViewMinPrice { get; set; }
        /// <summary>
        /// 变更币种汇率-权限 ( 1 允许)
        /// </summary>
        public int EditExRate { get; set; }

        #region 销售管理--权限


        /// <summary>
        /// 销售管理--权限（1 允许）
        /// </summary>
        public int EnabledSalesManagement { get; set; }

        /// <summary>
        /// 客户询价单-权限（1 允许）
        /// </summary>
        public int EPView { get; set; }
        /// <summary>
        /// 添加-权限（1 允许）
        /// </summary>
        public int EPEdit { get; set; }
        /// <summary>
        /// 删除-权限（1 允许）
        /// </summary>
        public int EPDelete { get; set; }
        /// <summary>
        /// 导出-权限（1 允许）
        /// </summary>
        public int EPExport { get; set; }

        /// <summary>
        /// 报价单-权限（1 允许）
        /// </summary>
        public int SqView { get; set; }
        /// <summary>
        /// 添加-权限（1 允许）
        /// </summary>
        public int SqAdd { get; set; }
        /// <summary>
        /// 修改-权限（1 允许）
        /// </summary>
        public int SqEdit { get; set; }
        /// <summary>
        /// 删除-权限（1 允许）
        /// </summary>
        public int SqDelete { get; set; }
        /// <summary>
        /// 打印-权限（1 允许）
        /// </summary>
        public int SqPrint { get; set; }
        /// <summary>
        /// 统计-权限（1 允许）
        /// </summary>
        public int SqViewSummary { get; set; }
        /// <summary>
        /// 导出报价单-权限（1 允许）
        /// </summary>
        public int SqListExport { get; set; }

        /// <summary>
        /// 销售单-权限（1 允许）
        /// </summary>
        public int SoView { get; set; }
        /// <summary>
        /// 添加-权限（1 允许）
        /// </summary>
        public int SoAdd { get; set; }
        /// <summary>
        /// 修改-权限（1 允许）
        /// </summary>
        public int SoEdit { get; set; }
        /// <summary>
        /// 删除-权限（1 允许）
        /// </summary>
        public int SoDelete { get; set; }
        /// <summary>
        /// 打印-权限（1 允许）
        /// </summary>
        public int SoPrint { get; set; }
        /// <summary>
        /// 统计-权限（1 允许）
        /// </summary>
        public int SoViewSummary { get; set; }
        /// <summary>
        /// 导出销售单-权限（1 允许）
        /// </summary>
        public int SoListExport { get; set; }

        /// <summary>
        /// 销售订单跟踪-权限（1 允许）
        /// </summary>
        public int SoFollowUpView { get; set; }
        /// <summary>
        /// 导出销售订单跟踪-权限（1 允许）
        /// </summary>
        public int SoFollowUpExport { get; set; }

        /// <summary>
        /// 出库单-权限（1 允许）
        /// </summary>
        public int SbView { get; set; }
        /// <summary>
        /// 添加-权限（1 允许）
        /// </summary>
        public int SbAdd { get; set; }
        /// <summary>
        /// 修改-权限（1 允许）
        /// </summary>
        public int SbEdit { get; set; }
        /// <summary>
        /// 删除-权限（1 允许）
        /// </summary>
        public int SbDelete { get; set; }
        /// <summary>
        /// 打印-权限（1 允许）
        /// </summary>
        public int SbPrint { get; set; }
        /// <summary>
        /// 统计-权限（1 允许）
        /// </summary>
        public int SbViewSummary { get; set; }
        /// <summary>
        /// 导出出库单-权限（1 允许）
        /// </summary>
        public int SbListExport { get; set; }

        /// <summary>
        /// 拣货单-权限（1 允许）
        /// </summary>
        public int PickingView { get; set; }

        /// <summary>
        /// 批量收款-权限（1 允许）
        /// </summary>
        public int ReceiveMoneyInBatch { get; set; }

        /// <summary>
        /// 拣货单-打印权限（1 允许）
        /// </summary>
        public int PickingPrint { get; set; }

        /// <summary>
        /// 销售详情报表-权限（1 允许）
        /// </summary>
        public int SalesDetailsView { get; set; }
        /// <summary>
        /// 导出销售详情-权限（1 允许）
        /// </summary>
        public int SalesDetailsExport { get; set; }

        /// <summary>
        /// 销量汇总表-权限（1 允许）
        /// </summary>
        public int SalesQtyView { get; set; }
        /// <summary>
        /// 导出销量汇总表-权限（1 允许）
        /// </summary>
        public int SalesQtyExport { get; set; }

        /// <summary>
        /// 销售员销量汇总表-权限（1 允许）
        /// </summary>
        public int SalesPerformanceView { get; set; }
        /// <summary>
        /// 导出销售员销量汇总表-权限（1 允许）
        /// </summary>
        public int SalesPerformanceExport { get; set; }

        /// <summary>
        /// 允许低于限价销售-权限（1 允许）
        /// </summary>
        public int AllowBelowLimitPriceSales { get; set; }

        /// <summary>
        /// 查看销售价、成本价最近时间趋势和增减百分比 -权限（1 允许）
        /// </summary>
        public int SoldExport { get; set; }
        
        #endregion //销售管理--权限

        #region 采购管理--权限

        /// <summary>
        /// 采购管理--权限（1 允许）
        /// </summary>
        public int EnabledPurchaseManagement { get; set; }
        /// <summary>
        /// 采购顾问报表-权限（1 允许）
        /// </summary>
        public int PurchaseAdviserView { get; set; }
        /// <summary>
        /// 编辑采购顾问-权限（1 允许）
        /// </summary>
        public int PurchaseAdviserEdit { get; set; }

        /// <summary>
        /// 采购单-权限（1 允许）
        /// </summary>
        public int PoView { get; set; }
        /// <summary>
        /// 添加-权限（1 允许）
        /// </summary>
        public int PoAdd { get; set; }
        /// <summary>
        /// 修改-权限（1 允许）
        /// </summary>
        public int PoEdit { get; set; }
        /// <summary>
        /// 删除-权限（1 允许）
        /// </summary>
        public int PoDelete { get; set; }
        /// <summary>
        /// 打印-权限（1 允许）
        /// </summary>
        public int PoPrint { get; set; }

        /// <summary>
        /// 入库单-权限（1 允许）
        /// </summary>
        public int PiView { get; set; }
        /// <summary>
        /// 添加-权限（1 允许）
        /// </summary>
        public int PiAdd { get; set; }
        /// <summary>
        /// 修改-权限（1 允许）
        /// </summary>
        public int PiEdit { get; set; }
        /// <summary>
        /// 删除-权限（1 允许）
        /// </summary>
        public int PiDelete { get; set; }
        /// <summary>
        /// 打印-权限（1 允许）
        /// </summary>
        public int PiPrint { get; set; }

        /// <summary>
        /// 采购详情报表-权限（1 允许）
        /// </summary>
        public int PurchaseDetailsView { get; set; }
        /// <summary>
        /// 导出采购详情-权限（1 允许）
        /// </summary>
        public int PurchaseDetailsExport { get; set; }



        #endregion //采购管理--权限

        #region 库存管理--权限


        /// <summary>
        /// 库存管理--权限（1 允许）
        /// </summary>
        public int EnabledInventoryManagement { get; set; }

        /// <summary>
        /// 调拨单-权限（1 允许）
        /// </summary>
        public int ItemTransferView { get; set; }
        /// <summary>
        /// 添加-权限（1 允许）
        /// </summary>
        public int ItemTransferAdd { get; set; }
        /// <summary>
        /// 修改-权限（1 允许）
        /// </summary>
        public int ItemTransferEdit { get; set; }
        /// <summary>
        /// 删除-权限（1 允许）
        /// </summary>
        public int ItemTransferDelete { get; set; }
        /// <summary>
        /// 打印-权限（1 允许）
        /// </summary>
        public int ItemTransferPrint { get; set; }

        /// <summary>
        /// 盘货单-权限（1 允许）
        /// </summary>
        public int StockCountView { get; set; }
        /// <summary>
        /// 添加-权限（1 允许）
        /// </summary>
        public int StockCountAdd { get; set; }
        /// <summary>
        /// 修改-权限（1 允许）
        /// </summary>
        public int StockCountEdit { get; set; }
        /// <summary>
        /// 删除-权限（1 允许）
        /// </summary>
        public int StockCountDelete { get; set; }
        /// <summary>
        /// 导入盘货清单-权限（1 允许）
        /// </summary>
        public int StockCountImport { get; set; }
        /// <summary>
        /// 导出盘货清单-权限（1 允许）
        /// </summary>
        public int StockCountExport { get; set; }

        /// <summary>
        /// 库存调整(入库)-权限（1 允许）
        /// </summary>
        public int InternalStockInView { get; set; }
        /// <summary>
        /// 添加-权限（1 允许）
        /// </summary>
        public int InternalStockInAdd { get; set; }
        /// <summary>
        /// 修改-权限（1 允许）
        /// </summary>
        public int InternalStockInEdit { get; set; }
        /// <summary>
        /// 删除-权限（1 允许）
        /// </summary>
        public int InternalStockInDelete { get; set; }
        /// <summary>
        /// 打印-权限（1 允许）
        /// </summary>
        public int InternalStockInPrint { get; set; }

        /// <summary>
        /// 库存调整(出库)-权限（1 允许）
        /// </summary>
        public int InternalStockOutView { get; set; }
        /// <summary>
        /// 添加-权限（1 允许）
        /// </summary>
        public int InternalStockOutAdd { get; set; }
        /// <summary>
        /// 修改-权限（1 允许）
        /// </summary>
        public int InternalStockOutEdit { get; set; }
        /// <summary>
        /// 删除-权限（1 允许）
        /// </summary>
        public int InternalStockOutDelete { get; set; }
        /// <summary>
        /// 打印-权限（1 允许）
        /// </summary>
        public int InternalStockOutPrint { get; set; }

        /// <summary>
        /// 进销存明细表-权限（1 允许）
        /// </summary>
        public int InternalStockInOutDetailsView { get; set; }
        /// <summary>
        /// 导出进销存明细表-权限（1 允许）
        /// </summary>
        public int InternalStockInOutDetailsExport { get; set; }

        /// <summary>
        /// 库存报表-权限（1 允许）
        /// </summary>
        public int InventoryReportView { get; set; }
        /// <summary>
        /// 导出库存报表-权限（1 允许）
        /// </summary>
        public int InventoryReportExport { get; set; }

        /// <summary>
        /// 进销存汇总表-权限（1 允许）
        /// </summary>
        public int StockInOutSummaryReportView { get; set; }
        /// <summary>
        /// 导出进销存汇总表报表-权限（1 允许）
        /// </summary>
        public int StockInOutSummaryReportExport { get; set; }

        /// <summary>
        /// 批次号清单-权限（1 允许）
        /// </summary>
        public int BatchNoListView { get; set; }
        /// <summary>
        /// 导出批次号清单-权限（1 允许）
        /// </summary>
        public int BatchNoListExport { get; set; }


        #endregion //库存管理--权限

        #region 资金管理--权限


        /// <summary>
        /// 资金管理--权限（1 允许）
        /// </summary>
        public int EnabledFundManagement { get; set; }
        /// <summary>
        /// 收款单-权限（1 允许）
        /// </summary>
        public int ReceivePaymentView { get; set; }
        /// <summary>
        /// 添加-权限（1 允许）
        /// </summary>
        public int ReceivePaymentAdd { get; set; }
        /// <summary>
        /// 修改-权限（1 允许）
        /// </summary>
        public int ReceivePaymentEdit { get; set; }
        /// <summary>
        /// 删除-权限（1 允许）
        /// </summary>
        public int ReceivePaymentDelete { get; set; }
        /// <summary>
        /// 打印-权限（1 允许）
        /// </summary>
        public int ReceivePaymentPrint { get; set; }

        /// <summary>
        /// 付款单-权限（1 允许）
        /// </summary>
        public int MakePaymentView { get; set; }
        /// <summary>
        /// 添加-权限（1 允许）
        /// </summary>
        public int MakePaymentAdd { get; set; }
        /// <summary>
        /// 修改-权限（1 允许）
        /// </summary>
        public int MakePaymentEdit { get; set; }
        /// <summary>
        /// 删除-权限（1 允许）
        /// </summary>
        public int MakePaymentDelete { get; set; }
        /// <summary>
        /// 打印-权限（1 允许）
        /// </summary>
        public int MakePaymentPrint { get; set; }

        /// <summary>
        /// 其它收入单-权限（1 允许）
        /// </summary>
        public int IncomeView { get; set; }
        /// <summary>
        /// 添加-权限（1 允许）
        /// </summary>
        public int IncomeAdd { get; set; }
        /// <summary>
        /// 修改-权限（1 允许）
        /// </summary>
        public int IncomeEdit { get; set; }
        /// <summary>
        /// 删除-权限（1 允许）
        /// </summary>
        public int IncomeDelete { get; set; }

        /// <summary>
        /// 其它支出单-权限（1 允许）
        /// </summary>
        public int ExpenseView { get; set; }
        /// <summary>
        /// 添加-权限（1 允许）
        /// </summary>
        public int ExpenseAdd { get; set; }
        /// <summary>
        /// 修改-权限（1 允许）
        /// </summary>
        public int ExpenseEdit { get; set; }
        /// <summary>
        /// 删除-权限（1 允许）
        /// </summary>
        public int ExpenseDelete { get; set; }

        /// <summary>
        /// 客户对账单-权限（1 允许）
        /// </summary>
        public int CustomerStatementView { get; set; }
        /// <summary>
        /// 导出客户对账单-权限（1 允许）
        /// </summary>
        public int CustomerStatementExport { get; set; }

        /// <summary>
        /// 客户应收款一览-权限（1 允许）
        /// </summary>
        public int CustomerDueView { get; set; }
        /// <summary>
        /// 导出客户应收款-权限（1 允许）
        /// </summary>
        public int CustomerDueExport { get; set; }

        /// <summary>
        /// 供应商对账单-权限（1 允许）
        /// </summary>
        public int SupplierStatementView { get; set; }
        /// <summary>
        /// 导出供应商对账单-权限（1 允许）
        /// </summary>
        public int SupplierStatementExport { get; set; }

        /// <summary>
        /// 供应商应付款一览-权限（1 允许）
        /// </summary>
        public int SupplierDueView { get; set; }
        /// <summary>
        /// 导出供应商应付款-权限（1 允许）
        /// </summary>
        public int SupplierDueExport { get; set; }

        /// <summary>
        /// 资金往来明细表-权限（1 允许）
        /// </summary>
        public int RunningAccountView { get; set; }
        /// <summary>
        /// 导出资金往来明细表-权限（1 允许）
        /// </summary>
        public int RunningAccountExport { get; set; }
        


        #endregion //资金管理--权限

        #region 基础资料--权限


        /// <summary>
        /// 基础资料--权限（1 允许）
        /// </summary>
        public int EnabledBaseDataManagement { get; set; }

        /// <summary>
        /// 仓库-权限（1 允许）
        /// </summary>
        public int WarehouseView { get; set; }
        /// <summary>
        /// 添加-权限（1 允许）
        /// </summary>
        public int WarehouseAdd { get; set; }
        /// <summary>
        /// 修改-权限（1 允许）
        /// </summary>
        public int WarehouseEdit { get; set; }
        /// <summary>
        /// 删除-权限（1 允许）
        /// </summary>
        public int WarehouseDelete { get; set; }

        /// <summary>
        /// 货品-权限（1 允许）
        /// </summary>
        public int GoodsView { get; set; }
        /// <summary>
        /// 添加-权限（1 允许）
        /// </summary>
        public int GoodsAdd { get; set; }
        /// <summary>
        /// 修改-权限（1 允许）
        /// </summary>
        public int GoodsEdit { get; set; }
        /// <summary>
        /// 删除-权限（1 允许）
        /// </summary>
        public int GoodsDelete { get; set; }
        /// <summary>
        /// 导入-权限（1 允许）
        /// </summary>
        public int GoodsImport { get; set; }
        /// <summary>
        /// 批量修改-权限（1 允许）
        /// </summary>
        public int GoodsModifyInBatch { get; set; }        
        /// <summary>
        /// 导出-权限（1 允许）
        /// </summary>
        public int GoodsExport { get; set; }

        /// <summary>
        /// 货品-条码打印-权限（1 允许）
        /// </summary>
        public int BarcodePrint { get; set; }
        /// <summary>
        /// 货品-条码自动生成-权限（1 允许）
        /// </summary>
        public int BarcodeAutoGen { get; set; }

        /// <summary>
        /// 商品类别-权限（1 允许）
        /// </summary>
        public int GoodsCategoryView { get; set; }
        /// <summary>
        /// 添加-权限（1 允许）
        /// </summary>
        public int GoodsCategoryAdd { get; set; }
        /// <summary>
        /// 修改-权限（1 允许）
        /// </summary>
        public int GoodsCategoryEdit { get; set; }
        /// <summary>
        /// 删除-权限（1 允许）
        /// </summary>
        public int GoodsCategoryDelete { get; set; }

        /// <summary>
        /// 规格-权限（1 允许）
        /// </summary>
        public int SpecView { get; set; }
        /// <summary>
        /// 添加-权限（1 允许）
        /// </summary>
        public int SpecAdd { get; set; }
        /// <summary>
        /// 修改-权限（1 允许）
        /// </summary>
        public int SpecEdit { get; set; }
        /// <summary>
        /// 删除-权限（1 允许）
        /// </summary>
        public int SpecDelete { get; set; }

        /// <summary>
        /// 客户-权限（1 允许）
        /// </summary>
        public int CustomerView { get; set; }
        /// <summary>
        /// 添加-权限（1 允许）
        /// </summary>
        public int CustomerAdd { get; set; }
        /// <summary>
        /// 修改-权限（1 允许）
        /// </summary>
        public int CustomerEdit { get; set; }
        /// <summary>
        /// 删除-权限（1 允许）
        /// </summary>
        public int CustomerDelete { get; set; }
        /// <summary>
        /// 导入-权限（1 允许）
        /// </summary>
        public int CustomerImport { get; set; }
        /// <summary>
        /// 导出-权限（1 允许）
        /// </summary>
        public int CustomerExport { get; set; }

        /// <summary>
        /// 供应商-权限（1 允许）
        /// </summary>
        public int SupplierView { get; set; }
        /// <summary>
        /// 添加-权限（1 允许）
        /// </summary>
        public int SupplierAdd { get; set; }
        /// <summary>
        /// 修改-权限（1 允许）
        /// </summary>
        public int SupplierEdit { get; set; }
        /// <summary>
        /// 删除-权限（1 允许）
        /// </summary>
        public int SupplierDelete { get; set; }
        /// <summary>
        /// 导入-权限（1 允许）
        /// </summary>
        public int SupplierImport { get; set; }
        /// <summary>
        /// 导出-权限（1 允许）
        /// </summary>
        public int SupplierExport { get; set; }

        /// <summary>
        /// 计量单位-权限（1 允许）
        /// </summary>
        public int UnitView { get; set; }
        /// <summary>
        /// 添加-权限（1 允许）
        /// </summary>
        public int UnitAdd { get; set; }
        /// <summary>
        /// 修改-权限（1 允许）
        /// </summary>
        public int UnitEdit { get; set; }
        /// <summary>
        /// 删除-权限（1 允许）
        /// </summary>
        public int UnitDelete { get; set; }

        /// <summary>
        /// 币种-权限（1 允许）
        /// </summary>
        public int CurrencyView { get; set; }
        /// <summary>
        /// 添加-权限（1 允许）
        /// </summary>
        public int CurrencyAdd { get; set; }
        /// <summary>
        /// 修改-权限（1 允许）
        /// </summary>
        public int CurrencyEdit { get; set; }
        /// <summary>
        /// 删除-权限（1 允许）
        /// </summary>
        public int CurrencyDelete { get; set; }

        /// <summary>
        /// 付款方式-权限（1 允许）
        /// </summary>
        public int PaymentModeView { get; set; }
        /// <summary>
        /// 添加-权限（1 允许）
        /// </summary>
        public int PaymentModeAdd { get; set; }
        /// <summary>
        /// 修改-权限（1 允许）
        /// </summary>
        public int PaymentModeEdit { get; set; }
        /// <summary>
        /// 删除-权限（1 允许）
        /// </summary>
        public int PaymentModeDelete { get; set; }

        /// <summary>
        /// 付款条款-权限（1 允许）
        /// </summary>
        public int PaymentTermsView { get; set; }
        /// <summary>
        /// 添加-权限（1 允许）
        /// </summary>
        public int PaymentTermsAdd { get; set; }
        /// <summary>
        /// 修改-权限（1 允许）
        /// </summary>
        public int PaymentTermsEdit { get; set; }
        /// <summary>
        /// 删除-权限（1 允许）
        /// </summary>
        public int PaymentTermsDelete { get; set; }

        /// <summary>
        /// 其它收入类别-权限（1 允许）
        /// </summary>
        public int IncomeCategoryView { get; set; }
        /// <summary>
        /// 添加-权限（1 允许）
        /// </summary>
        public int IncomeCategoryAdd { get; set; }
        /// <summary>
        /// 修改-权限（1 允许）
        /// </summary>
        public int IncomeCategoryEdit { get; set; }
        /// <summary>
        /// 删除-权限（1 允许）
        /// </summary>
        public int IncomeCategoryDelete { get; set; }

        /// <summary>
        /// 其它支出类别-权限（1 允许）
        /// </summary>
        public int ExpenseCategoryView { get; set; }
        /// <summary>
        /// 添加-权限（1 允许）
        /// </summary>
        public int ExpenseCategoryAdd { get; set; }
        /// <summary>
        /// 修改-权限（1 允许）
        /// </summary>
        public int ExpenseCategoryEdit { get; set; }
        /// <summary>
        /// 删除-权限（1 允许）
        /// </summary>
        public int ExpenseCategoryDelete { get; set; }

        /// <summary>
        /// 配送路线-权限（1 允许）
        /// </summary>
        public int RouteView { get; set; }
        /// <summary>
        /// 添加-权限（1 允许）
        /// </summary>
        public int RouteAdd { get; set; }
        /// <summary>
        /// 修改-权限（1 允许）
        /// </summary>
        public int RouteEdit { get; set; }
        /// <summary>
        /// 删除-权限（1 允许）
        /// </summary>
        public int RouteDelete { get; set; }

        /// <summary>
        /// 配送状态-权限（1 允许）
        /// </summary>
        public int DeliveryStatusView { get; set; }
        /// <summary>
        /// 添加-权限（1 允许）
        /// </summary>
        public int DeliveryStatusAdd { get; set; }
        /// <summary>
        /// 修改-权限（1 允许）
        /// </summary>
        public int DeliveryStatusEdit { get; set; }
        /// <summary>
        /// 删除-权限（1 允许）
        /// </summary>
        public int DeliveryStatusDelete { get; set; }

        /// <summary>
        /// 配送方式-权限（1 允许）
        /// </summary>
        public int DeliveryMethodsView { get; set; }
        /// <summary>
        /// 添加-权限（1 允许）
        /// </summary>
        public int DeliveryMethodsAdd { get; set; }
        /// <summary>
        /// 修改-权限（1 允许）
        /// </summary>
        public int DeliveryMethodsEdit { get; set; }
        /// <summary>
        /// 删除-权限（1 允许）
        /// </summary>
        public int DeliveryMethodsDelete { get; set; }
        
        #endregion //基础资料--权限

        #region 设置--权限

        /// <summary>
        /// 设置--权限（1 允许）
        /// </summary>
        public int EnabledSettingsManagement { get; set; }

        /// <summary>
        /// 公司资料-权限（1 允许）
        /// </summary>
        public int CompanyInfoView { get; set; }
        /// <summary>
        /// 修改公司资料-权限（1 允许）
        /// </summary>
        public int CompanyInfoEdit { get; set; }
        /// <summary>
        /// 参数设置-权限（1 允许）
        /// </summary>
        public int SysParaView { get; set; }
        /// <summary>
        /// 修改参数-权限（1 允许）
        /// </summary>
        public int SysParaEdit { get; set; }
        /// <summary>
        /// 打印模板编辑-权限（1 允许）
        /// </summary>
        public int PrintTemplateEdit { get; set; }
        /// <summary>
        /// 单据序列-权限（1 允许）
        /// </summary>
        public int VoucherStartLettlersView { get; set; }
        /// <summary>
        /// 修改单据序列-权限（1 允许）
        /// </summary>
        public int VoucherStartLettlersEdit { get; set; }

        /// <summary>
        /// 员工-权限（1 允许）
        /// </summary>
        public int EmployeeView { get; set; }
        /// <summary>
        /// 添加-权限（1 允许）
        /// </summary>
        public int EmployeeAdd { get; set; }
        /// <summary>
        /// 修改-权限（1 允许）
        /// </summary>
        public int EmployeeEdit { get; set; }
        /// <summary>
        /// 删除-权限（1 允许）
        /// </summary>
        public int EmployeeDelete { get; set; }

        /// <summary>
        /// 部门-权限（1 允许）
        /// </summary>
        public int DeptView { get; set; }
        /// <summary>
        /// 添加-权限（1 允许）
        /// </summary>
        public int DeptAdd { get; set; }
        /// <summary>
        /// 修改-权限（1 允许）
        /// </summary>
        public int DeptEdit { get; set; }
        /// <summary>
        /// 删除-权限（1 允许）
        /// </summary>
        public int DeptDelete { get; set; }

        /// <summary>
        /// 用户-权限（1 允许）
        /// </summary>
        public int UserView { get; set; }
        /// <summary>
        /// 添加-权限（1 允许）
        /// </summary>
        public int UserAdd { get; set; }
        /// <summary>
        /// 修改-权限（1 允许）
        /// </summary>
        public int UserEdit { get; set; }
        /// <summary>
        /// 删除-权限（1 允许）
        /// </summary>
        public int UserDelete { get; set; }      

        /// <summary>
        /// 添加-权限（1 允许）
        /// </summary>
        public int RoleAdd { get; set; }
        /// <summary>
        /// 修改-权限（1 允许）
        /// </summary>
        public int RoleEdit { get; set; }
        /// <summary>
        /// 删除-权限（1 允许）
        /// </summary>
        public int RoleDelete { get; set; }



        #endregion //设置--权限


        /// <summary>
        /// 用户是否可查看最低售价（根据基础参数和用户权限）
        /// </summary>
        /// <returns>用户是否可查看最低售价</returns>
        public bool CanViewMinPrice()
        {
            // The system switch is checked first, so when minimum prices are off this returns
            // false even for an administrator. All checks read the global gVar.gUser, not this
            // instance's fields, so calling them on any UserClass object answers for the logged-in
            // user.
            if (gVar.SysPara.EnabledMinPrice)
            {
                // Rights are int flags, and only exactly 1 grants one; 0, 2 or -1 all deny.
                // IsAdmin == 1 grants the right whatever the individual flag holds.
                if (gVar.gUser.ViewMinPrice == 1 || gVar.gUser.IsAdmin == 1)
                {
                    return true;
                }
            }
            // Reached when the feature is off, or when it is on but neither the right nor the
            // admin flag equals 1.
            return false;
        }

        /// <summary>
        /// 用户是否可查看成本（根据基础参数和用户权限）
        /// </summary>
        /// <returns>用户是否可查看成本</returns>
        public bool CanViewCost()
        {
            // Unlike the minimum-price check, no system parameter gates this. Cost visibility
            // depends only on the user's own flag or the admin flag.
            if (gVar.gUser.ViewCost == 1 || gVar.gUser.IsAdmin == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 用户是否可修改客户（根据用户权限）
        /// </summary>
        /// <returns>用户是否可修改客户</returns>
        public bool CanEditCustomer()
        {
            // Only the per-user flag and the admin override decide this. No system parameter is
            // consulted.
            if (gVar.gUser.CustomerEdit == 1 || gVar.gUser.IsAdmin == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 用户是否可修改供应商（根据用户权限）
        /// </summary>
        /// <returns>用户是否可修改供应商</returns>
        public bool CanEditSupplier()
        {
            // Same rule as for customers: the supplier edit flag equal to 1, or admin equal to 1,
            // grants the right.
            if (gVar.gUser.SupplierEdit == 1 || gVar.gUser.IsAdmin == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 加载员工列表到cbo
        /// </summary>
        /// <param name="cbo">cbo</param>
        public static async void cboLoadUsers(ComboBox cbo, bool blnOnlyForAllowLogin = false, bool blnAddVoidItem = true)
        {
            // Any failure while building the query or filling the combo box is caught below.
            // Nothing reaches the caller, and the caller cannot await this method.
            try
            {
                // Only users with forbid_login equal to 0 are listed. Later conditions are
                // appended with AND, so each one narrows this base set.
                string strSql = "select user_id,username from user where forbid_login=0 ";
                // In online trial mode the owner condition is always appended. Otherwise it is
                // appended only when an owner id is set, so without one every owner's users are
                // listed.
                if (gVar.gblnIsUsingOnlineTrial)
                {
                    strSql += "  and owner_id=" + gVar.gstrOwnerID;

                }
                else
                {
                    // The null check applies only outside trial mode. A null owner id there leaves
                    // the list unrestricted by owner.
                    if (gVar.gstrOwnerID != null)
                    {
                        strSql += "  and owner_id=" + gVar.gstrOwnerID;

                    }
                }
                // This must stay after every appended condition, because ORDER BY has to follow
                // the WHERE clause. The list is sorted by login name, not by full name.
                strSql += " order by username ";

                // blnAddVoidItem is passed straight through. Because this method is async void,
                // the caller regains control before the combo box is filled, and it cannot observe
                // completion or errors.
                await sysFun.cboLoadFromDB(cbo, strSql, blnAddVoidItem);
            }
            catch (Exception ex)
            {
                // Errors are shown in a message box and not rethrown, so the combo box may keep
                // its earlier items or be only partly filled.
                MessageBox.Show(ex.Message);

            }
        }
        /// <summary>
        /// 根据UserID获取用户名 
        /// </summary>
        /// <param name="strUserID"></param>
        /// <returns></returns>
        public static async Task<string> GetUserName(string strUserID)
        {
            
            // The id is bound as a parameter, and there is no owner condition, unlike the user
            // list above. Nothing is caught here, so a failing query surfaces to the awaiting
            // caller.
            return await MySqlUtil.GetSingleValueAsync("select username from user where user_id=@user_id", null, null, new MySqlParameter("@user_id", strUserID));
            
        }

        /// <summary>
        /// 是否有被使用
        /// </summary>
        /// <param name="strRoleID">角色ID</param>
        /// <returns>是否用被使用</returns>
        public static async Task<bool> IsRoleUsing(string strRoleID)
        {
            // Starts as false, so if the query fails the role is reported as not in use.
            bool blnExisted = false;
            try
            {
                // Only users under the current owner count; users under other owners who share the
                // role id are ignored. "limit 0,1" stops at the first matching row, because only
                // existence matters.
                blnExisted = await MySqlUtil.ExistsAsync("select owner_id from user where  role_id=@role_id and owner_id=@owner_id limit 0,1 ", null, null, new MySqlParameter("@role_id", strRoleID), new MySqlParameter("@owner_id", gVar.gstrOwnerID));

            }
            catch (Exception ex)
            {
                // The failure is shown and swallowed, and the method falls through to return
                // false.
                MessageBox.Show(ex.Message);
            }
            return blnExisted;
        }

        /// <summary>
        /// 用户是否被使用
        /// </summary>
        /// <param name="strUserID">用户ID</param>
        /// <returns>是否被使用</returns>
        public static async Task<bool> IsUsing(string strUserID)
        {
            // Starts as false. Any table that returns a row makes the method return true at once,
            // so later tables are not queried.
            bool blnExisted = false;
            try
            {
            // Sales tables also count approval: a user who only approved a sb, so or po counts as
            // in use. The other tables match only created_by or modified_by. No check here is
            // limited by owner, so references under any owner count.
            blnExisted = await MySqlUtil.ExistsAsync("select * from sb where  created_by=@user_id or modified_by=@user_id or approved_by=@user_id limit 0,1 ", null, null, new MySqlParameter("@user_id", strUserID));
            // Returning as soon as one table matches keeps the number of queries to the minimum
            // needed for a yes.
            if (blnExisted)
            {
                return blnExisted;
            }
            blnExisted = await MySqlUtil.ExistsAsync("select * from so where  created_by=@user_id or modified_by=@user_id or approved_by=@user_id limit 0,1 ", null, null, new MySqlParameter("@user_id", strUserID));
            if (blnExisted)
            {
                return blnExisted;
            }
            // pi is checked only on created_by and modified_by, unlike po and the sales tables,
            // which also check approved_by.
            blnExisted = await MySqlUtil.ExistsAsync("select * from pi where  created_by=@user_id or modified_by=@user_id limit 0,1 ", null, null, new MySqlParameter("@user_id", strUserID));
            if (blnExisted)
            {
                return blnExisted;
            }
            // po is checked on approved_by as well as created_by and modified_by, like the sales
            // tables.
            blnExisted = await MySqlUtil.ExistsAsync("select * from po where  created_by=@user_id or modified_by=@user_id or approved_by=@user_id limit 0,1 ", null, null, new MySqlParameter("@user_id", strUserID));
            if (blnExisted)
            {
                return blnExisted;
            }


            // From here on, the fund and stock tables are checked only on created_by and
            // modified_by.
            blnExisted = await MySqlUtil.ExistsAsync("select * from receipt where  created_by=@user_id or modified_by=@user_id limit 0,1 ", null, null, new MySqlParameter("@user_id", strUserID));
            if (blnExisted)
            {
                return blnExisted;
            }
            blnExisted = await MySqlUtil.ExistsAsync("select * from payment_bill where  created_by=@user_id or modified_by=@user_id limit 0,1 ", null, null, new MySqlParameter("@user_id", strUserID));
            if (blnExisted)
            {
                return blnExisted;
            }
            blnExisted = await MySqlUtil.ExistsAsync("select * from internal_stockin where  created_by=@user_id or modified_by=@user_id limit 0,1 ", null, null, new MySqlParameter("@user_id", strUserID));
            if (blnExisted)
            {
                return blnExisted;
            }
            blnExisted = await MySqlUtil.ExistsAsync("select * from internal_stockout where  created_by=@user_id or modified_by=@user_id limit 0,1 ", null, null, new MySqlParameter("@user_id", strUserID));
            if (blnExisted)
            {
                return blnExisted;
            }
            blnExisted = await MySqlUtil.ExistsAsync("select * from goods_transfer where  created_by=@user_id or modified_by=@user_id limit 0,1 ", null, null, new MySqlParameter("@user_id", strUserID));
            if (blnExisted)
            {
                return blnExisted;
            }
             // stock_count is the last of the ten tables. If it matches, the method returns true,
             // as for every earlier table.
             blnExisted = await MySqlUtil.ExistsAsync("select * from stock_count where  created_by=@user_id or modified_by=@user_id limit 0,1 ", null, null, new MySqlParameter("@user_id", strUserID));
            if (blnExisted)
            {
                return blnExisted;
            }
            }
            catch (Exception ex)
            {
                // Whichever query fails, the value returned is false, since any earlier match
                // would already have returned. A database error therefore reports the user as
                // unused.
                MessageBox.Show(ex.Message);
            }
            // False here means that none of the ten tables references the user, or that a query
            // failed.
            return blnExisted;
        }
    }
}
