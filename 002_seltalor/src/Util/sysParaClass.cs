using System.Windows;

namespace seltalor.Util
{
    /// <summary>
    /// 基础信息配置，从database.SysPara获取
    /// </summary>
    class sysParaClass
    {
        #region  属性--------

        /// <summary>
        /// 启用双计量单位 
        /// </summary>
        public bool EnabledDoubleUnits { get; set; }

        /// <summary>
        /// 默认销售计量单位类型 -1=辅助计量单位优先;0=基本计量单位优先;1=第一辅助计量单位优先;2=第二辅助计量单位优先
        /// </summary>
        public int IsDefaultLUSales { get; set; }
        /// <summary>
        /// 默认采购计量单位类型  -1=辅助计量单位优先;0=基本计量单位优先;1=第一辅助计量单位优先;2=第二辅助计量单位优先
        /// </summary>
        public int IsDefaultLUPurchase { get; set; }
        /// <summary>
        /// 默认库存计量单位类型  _-1=辅助计量单位优先;0=基本计量单位优先;1=第一辅助计量单位优先;2=第二辅助计量单位优先
        /// </summary>
        public int IsDefaultLUInventory { get; set; }

        /// <summary>
        /// 销售价格是否含税 
        /// </summary>
        public bool IsSalesPriceTaxInclusive { get; set; }
        /// <summary>
        /// 采购价格是否含税 
        /// </summary>
        public bool IsPurchasePriceTaxInclusive { get; set; }

        /// <summary>
        /// 启用多币种 
        /// </summary>
        public bool EnableMCurrency { get; set; }
        /// <summary>
        /// 启用多币种采购 
        /// </summary>
        public bool EnableMCurrencyPurchase { get; set; }
        /// <summary>
        /// 启用多币种销售 
        /// </summary>
        public bool EnableMCurrencySales { get; set; }
        /// <summary>
        /// 大写金额转换时添加对应币种符号 
        /// </summary>
        public bool ShowCurrencySymbolForPrint { get; set; }
        /// <summary>
        /// 销售单中，默认的付款方式为“全额支付”
        /// </summary>
        public bool DefaultFullPaymentForSaleBill { get; set; }

        /// <summary>
        /// 启用禁止销售未订货产品  
        /// </summary>
        public bool EnabledProhibitNonOrderItem { get; set; }
        /// <summary>
        /// 启用零钱  
        /// </summary>
        public bool EnabledSmallChange { get; set; }

        /// <summary>
        /// 允许从多张订单中生成出货单  
        /// </summary>
        public bool AllowCreateSBFromMultipleSO { get; set; }

        /// <summary>
        /// 是否允许负库存 
        /// </summary>
        public bool AllowNegativeInventory { get; set; }

        /// <summary>
        /// 启用单行折扣  
        /// </summary>
        public bool EnabledSingleRowDiscount { get; set; }

    

        /// <summary>
        /// 启用销售单中的附加费 
        /// </summary>
        public bool EnabledOtherFeesSales { get; set; }

        /// <summary>
        /// 启用库存调整  
        /// </summary>
        public bool EnabledAdjustment { get; set; }
        /// <summary>
        /// 启用采购单总单折扣  
        /// </summary>
        public bool EnabledPurchaseWholeDiscount { get; set; }
        /// <summary>
        /// 启用最低售价  
        /// </summary>
        public bool EnabledMinPrice { get; set; }


        #region 货品编码相关设置
        /// <summary>
        /// 启用货品条码  
        /// </summary>
        public bool EnabledBarcode { get; set; }
        /// <summary>
        /// 启用品牌 
        /// </summary>
        public bool EnabledBrand { get; set; }
        /// <summary>
        /// 启用型号 
        /// </summary>
        public bool EnabledModel { get; set; }
        /// <summary>
        /// 启用规格 
        /// </summary>
        public bool EnabledSpec { get; set; }
        /// <summary>
        /// 启用多规格 
        /// </summary>
        public bool EnabledMultipleSpec { get; set; }
        /// <summary>
        /// 启用货位 
        /// </summary>
        public bool EnabledGoodsLocation { get; set; }
        /// <summary>
        /// 启用批次号 
        /// </summary>
        public bool EnabledBatchNo { get; set; }
        /// <summary>
        /// 启用有效期 
        /// </summary>
        public bool EnabledExpirationDate { get; set; }
        /// <summary>
        /// 启用复合码【Databar Expanded(Composite)】 
        /// </summary>
        public bool enabledGs1DatabarExpandedComposite { get; set; }
        /// <summary>
        /// 显示的年份长度
        /// </summary>
        public int displayed_year_length { get; set; }
        /// <summary>
        /// 年月日分割符号
        /// </summary>
        public string expiration_date_separator { get; set; }
        /// <summary>
        /// 是否显示年月的日期，如：2018年1月，固定用 01 日
        /// </summary>
        public bool show_day_of_expiration_date { get; set; }
        #endregion //货品编码相关设置

        /// <summary>
        /// 启用物流【采购单】 
        /// </summary>
        public bool EnabledShippingInPurchasing { get; set; }
        /// <summary>
        /// 启用物流【销售单】 
        /// </summary>
        public bool EnabledShippingInSales { get; set; }

        #region 销售税

        /// <summary>
        /// 启用销售税  
        /// </summary>
        public bool EnabledSalesTax { get; set; }
        /// <summary>
        /// 启用含税价格  
        /// </summary>
        public bool EnabledSalesTaxedPrice { get; set; }
        /// <summary>
        /// 销售税率，如 16% 
        /// </summary>
        public string SalesTaxRate { get; set; }
        /// <summary>
        /// 允许修改销售税率  
        /// </summary>
        public bool CanModifySalesTaxRate { get; set; }
        #endregion //销售税

        #region 采购税

        /// <summary>
        /// 启用采购税  
        /// </summary>
        public bool EnabledPurchaseTax { get; set; }
        /// <summary>
        /// 默认采购税率，如 16% 
        /// </summary>
        public string PurchaseTaxRate { get; set; }
        #endregion //采购税


        /// <summary>
        /// 只能有采购单生成采购入库单 
        /// </summary>
        public bool EnabledPurchaseBySO { get; set; }
        /// <summary>
        /// 报价时可按负库存来查询产品最新价格 
        /// </summary>
        public bool AllowMinusQtyQtn { get; set; }
        /// <summary>
        /// 下订单时可按负库存来查询产品最新价格  
        /// </summary>
        public bool AllowMinusQtySo { get; set; }
        /// <summary>
        /// 开单时可按负库存来查询产品最新价格 
        /// </summary>
        public bool AllowMinusQtyInv { get; set; }

        /// <summary>
        /// 启用自动根据最新将售价计算全部客户设置了“价格计算方式”的零售价 
        /// </summary>
        public bool AutoUpdatePP { get; set; }

        /// <summary>
        /// 启用根据采购价的变更重算货品的最新采购价
        /// </summary>
        public bool AutoUpdatePurchasePrice { get; set; }

        /// <summary>
        /// 数量小数点
        /// </summary>
        public int QtyDP { get; set; }

        /// <summary>
        /// 换算率小数点
        /// </summary>
        public int ConversationRateDP { get; set; }
        /// <summary>
        /// 折扣比例、折扣金额小数点
        /// </summary>
        public int DiscRateDP { get; set; }
        /// <summary>
        /// 成本价、最新成本小数点
        /// </summary>
        public int UnitCostDP { get; set; }
        /// <summary>
        /// 单价、零售价、基本零售价、基础零售价、销售价、最新价、含税价小数点
        /// </summary>
        public int PriceDP { get; set; }
        /// <summary>
        /// 金额小数点
        /// </summary>
        public int AmountDP { get; set; }
        /// <summary>
        /// 税率小数点
        /// </summary>
        public int TaxRateDP { get; set; }

        /// <summary>
        /// 汇率小数点
        /// </summary>
        public int ExchangeRateDP { get; set; }

        /// <summary>
        /// 查询时默认显示最近月数据
        /// </summary>
        public int DefaultShowRecentMonthsForQuery { get; set; }
        
        //单据自定义栏目

        /// <summary>
        /// Customer PO No  
        /// </summary>
        public bool EnabledCustomerPONo { get; set; }
        /// <summary>
        /// 启用销售箱单付款条款  
        /// </summary>
        public bool EnabledSalesPaymentTerms { get; set; }
        /// <summary>
        /// 启用出货单打印次数  
        /// </summary>
        public bool EnabledPrintSB { get; set; }
        /// <summary>
        /// 启用送货单打印次数 
        /// </summary>
        public bool EnabledPrintDN { get; set; }
        /// <summary>
        /// 启用销售单允许重复货品记录  
        /// </summary>
        public bool AllowSameItemOnList { get; set; }
        /// <summary>
        /// 启用销售单【出货单】、【出货单】中，启用“要求交货日期”和“出货日期”分开显示  
        /// </summary>
        public bool SeparateShipDateSO { get; set; }




        /// <summary>
        /// 启用自定义单价类型  
        /// </summary>
        public bool EnabledCustomPriceType { get; set; }
        /// <summary>
        /// 启用自定义单价类型1 
        /// </summary>
        public bool EnabledCustomPriceType1 { get; set; }
        /// <summary>
        /// 启用自定义单价类型2  
        /// </summary>
        public bool EnabledCustomPriceType2 { get; set; }
        /// <summary>
        /// 启用自定义单价类型3  
        /// </summary>
        public bool EnabledCustomPriceType3 { get; set; }
        /// <summary>
        /// 启用自定义单价类型4 
        /// </summary>
        public bool EnabledCustomPriceType4 { get; set; }
        /// <summary>
        /// 启用自定义单价类型5  
        /// </summary>
        public bool EnabledCustomPriceType5 { get; set; }

        /// <summary>
        /// 自定义单价类型名，如：VIP单价1
        /// </summary>
        public string CustomPriceTypeName1 { get; set; }
        /// <summary>
        /// 自定义单价类型名，如：VIP单价2
        /// </summary>
        public string CustomPriceTypeName2 { get; set; }
        /// <summary>
        /// 自定义单价类型名，如：VIP单价3
        /// </summary>
        public string CustomPriceTypeName3 { get; set; }
        /// <summary>
        /// 自定义单价类型名，如：VIP单价4
        /// </summary>
        public string CustomPriceTypeName4 { get; set; }
        /// <summary>
        /// 自定义单价类型名，如：VIP单价5
        /// </summary>
        public string CustomPriceTypeName5 { get; set; }


        /// <summary>
        /// 启用商品自定义栏位  
        /// </summary>
        public bool EnabledGoodsUDF { get; set; }
        /// <summary>
        /// 启用商品自定义栏位1
        /// </summary>
        public bool EnabledGoodsUDF1 { get; set; }
        /// <summary>
        /// 启用商品自定义栏位2  
        /// </summary>
        public bool EnabledGoodsUDF2 { get; set; }
        /// <summary>
        /// 启用商品自定义栏位3  
        /// </summary>
        public bool EnabledGoodsUDF3 { get; set; }
        /// <summary>
        /// 启用商品自定义栏位4  
        /// </summary>
        public bool EnabledGoodsUDF4 { get; set; }
        /// <summary>
        /// 启用商品自定义栏位5  
        /// </summary>
        public bool EnabledGoodsUDF5 { get; set; }

        /// <summary>
        /// 商品自定义栏名，如：长度
        /// </summary>
        public string GoodsUDFName1 { get; set; }
        /// <summary>
        /// 商品自定义栏名，如：宽度
        /// </summary>
        public string GoodsUDFName2 { get; set; }
        /// <summary>
        /// 商品自定义栏名，如：高度
        /// </summary>
        public string GoodsUDFName3 { get; set; }
        /// <summary>
        /// 商品自定义栏名，如：体积
        /// </summary>
        public string GoodsUDFName4 { get; set; }
        /// <summary>
        /// 商品自定义栏名，如：毛重
        /// </summary>
        public string GoodsUDFName5 { get; set; }


        /// <summary>
        /// 启用报价单自定义栏位  
        /// </summary>
        public bool EnabledQtnCustomFileds { get; set; }
        /// <summary>
        /// 启用报价单自定义栏位1  
        /// </summary>
        public bool EnabledQtnCustomFiled1 { get; set; }
        /// <summary>
        /// 启用报价单自定义栏位2  
        /// </summary>
        public bool EnabledQtnCustomFiled2 { get; set; }
        /// <summary>
        /// 启用报价单自定义栏位3  
        /// </summary>
        public bool EnabledQtnCustomFiled3 { get; set; }
        /// <summary>
        /// 启用报价单自定义栏位4  
        /// </summary>
        public bool EnabledQtnCustomFiled4 { get; set; }
        /// <summary>
        /// 启用报价单自定义栏位5  
        /// </summary>
        public bool EnabledQtnCustomFiled5 { get; set; }

        /// <summary>
        /// 报价单自定义栏名，如：客户负责人
        /// </summary>
        public string QtnCustomFiledName1 { get; set; }
        /// <summary>
        /// 报价单自定义栏名，如：洽谈状态
        /// </summary>
        public string QtnCustomFiledName2 { get; set; }
        /// <summary>
        /// 报价单自定义栏名，如：附件数
        /// </summary>
        public string QtnCustomFiledName3 { get; set; }
        /// <summary>
        /// 报价单自定义栏名，如：销售编码
        /// </summary>
        public string QtnCustomFiledName4 { get; set; }
        /// <summary>
        /// 报价单自定义栏名，如：寄送方式
        /// </summary>
        public string QtnCustomFiledName5 { get; set; }


        /// <summary>
        /// 启用销售单自定义栏位 
        /// </summary>
        public bool EnabledSoCustomFileds { get; set; }
        /// <summary>
        /// 启用销售单自定义栏位1 
        /// </summary>
        public bool EnabledSoCustomFiled1 { get; set; }
        /// <summary>
        /// 启用销售单自定义栏位2 
        /// </summary>
        public bool EnabledSoCustomFiled2 { get; set; }
        /// <summary>
        /// 启用销售单自定义栏位3  
        /// </summary>
        public bool EnabledSoCustomFiled3 { get; set; }
        /// <summary>
        /// 启用销售单自定义栏位4  
        /// </summary>
        public bool EnabledSoCustomFiled4 { get; set; }
        /// <summary>
        /// 启用销售单自定义栏位5  
        /// </summary>
        public bool EnabledSoCustomFiled5 { get; set; }

        /// <summary>
        /// 销售单自定义栏名，如：客户负责人
        /// </summary>
        public string SoCustomFiledName1 { get; set; }
        /// <summary>
        /// 销售单自定义栏名，如：洽谈状态
        /// </summary>
        public string SoCustomFiledName2 { get; set; }
        /// <summary>
        /// 销售单自定义栏名，如：附件数
        /// </summary>
        public string SoCustomFiledName3 { get; set; }
        /// <summary>
        /// 销售单自定义栏名，如：销售编码
        /// </summary>
        public string SoCustomFiledName4 { get; set; }
        /// <summary>
        /// 销售单自定义栏名，如：寄送方式
        /// </summary>
        public string SoCustomFiledName5 { get; set; }
    

        /// <summary>
        /// 启用出库单自定义栏位  
        /// </summary>
        public bool EnabledSbCustomFileds { get; set; }
        /// <summary>
        /// 启用出库单自定义栏位1  
        /// </summary>
        public bool EnabledSbCustomFiled1 { get; set; }
        /// <summary>
        /// 启用出库单自定义栏位2  
        /// </summary>
        public bool EnabledSbCustomFiled2 { get; set; }
        /// <summary>
        /// 启用出库单自定义栏位3  
        /// </summary>
        public bool EnabledSbCustomFiled3 { get; set; }
        /// <summary>
        /// 启用出库单自定义栏位4  
        /// </summary>
        public bool EnabledSbCustomFiled4 { get; set; }
        /// <summary>
        /// 启用出库单自定义栏位5  
        /// </summary>
        public bool EnabledSbCustomFiled5 { get; set; }

        /// <summary>
        /// 出库单自定义栏名，如：客户负责人
        /// </summary>
        public string SbCustomFiledName1 { get; set; }
        /// <summary>
        /// 出库单自定义栏名，如：洽谈状态
        /// </summary>
        public string SbCustomFiledName2 { get; set; }
        /// <summary>
        /// 出库单自定义栏名，如：附件数
        /// </summary>
        public string SbCustomFiledName3 { get; set; }
        /// <summary>
        /// 出库单自定义栏名，如：销售编码
        /// </summary>
        public string SbCustomFiledName4 { get; set; }
        /// <summary>
        /// 出库单自定义栏名，如：寄送方式
        /// </summary>
        public string SbCustomFiledName5 { get; set; }


        /// <summary>
        /// 启用采购单自定义栏位  
        /// </summary>
        public bool EnabledPoCustomFileds { get; set; }
        /// <summary>
        /// 启用采购单自定义栏位1
        /// </summary>
        public bool EnabledPoCustomFiled1 { get; set; }
        /// <summary>
        /// 启用采购单自定义栏位2  
        /// </summary>
        public bool EnabledPoCustomFiled2 { get; set; }
        /// <summary>
        /// 启用采购单自定义栏位3  
        /// </summary>
        public bool EnabledPoCustomFiled3 { get; set; }
        /// <summary>
        /// 启用采购单自定义栏位4  
        /// </summary>
        public bool EnabledPoCustomFiled4 { get; set; }
        /// <summary>
        /// 启用采购单自定义栏位5  
        /// </summary>
        public bool EnabledPoCustomFiled5 { get; set; }

        /// <summary>
        /// 采购单自定义栏名，如：客户负责人
        /// </summary>
        public string PoCustomFiledName1 { get; set; }
        /// <summary>
        /// 采购单自定义栏名，如：洽谈状态
        /// </summary>
        public string PoCustomFiledName2 { get; set; }
        /// <summary>
        /// 采购单自定义栏名，如：附件数
        /// </summary>
        public string PoCustomFiledName3 { get; set; }
        /// <summary>
        /// 采购单自定义栏名，如：销售编码
        /// </summary>
        public string PoCustomFiledName4 { get; set; }
        /// <summary>
        /// 采购单自定义栏名，如：寄送方式
        /// </summary>
        public string PoCustomFiledName5 { get; set; }


        /// <summary>
        /// 启用入库单自定义栏位  
        /// </summary>
        public bool EnabledRiCustomFileds { get; set; }
        /// <summary>
        /// 启用入库单自定义栏位1
        /// </summary>
        public bool EnabledRiCustomFiled1 { get; set; }
        /// <summary>
        /// 启用入库单自定义栏位2  
        /// </summary>
        public bool EnabledRiCustomFiled2 { get; set; }
        /// <summary>
        /// 启用入库单自定义栏位3  
        /// </summary>
        public bool EnabledRiCustomFiled3 { get; set; }   
        /// <summary>
        /// 启用入库单自定义栏位4  
        /// </summary>
        public bool EnabledRiCustomFiled4 { get; set; }
        /// <summary>
        /// 启用入库单自定义栏位5  
        /// </summary>
        public bool EnabledRiCustomFiled5 { get; set; }

        /// <summary>
        /// 入库单自定义栏名，如：客户负责人
        /// </summary>
        public string RiCustomFiledName1 { get; set; }
        /// <summary>
        /// 入库单自定义栏名，如：洽谈状态
        /// </summary>
        public string RiCustomFiledName2 { get; set; }
        /// <summary>
        /// 入库单自定义栏名，如：附件数
        /// </summary>
        public string RiCustomFiledName3 { get; set; }
        /// <summary>
        /// 入库单自定义栏名，如：销售编码
        /// </summary>
        public string RiCustomFiledName4 { get; set; }
        /// <summary>
        /// 入库单自定义栏名，如：寄送方式
        /// </summary>
        public string RiCustomFiledName5 { get; set; }

        /// <summary>
        /// 单据编号中包含时间
        /// </summary>
        public bool VoucherNoIncludeTime { get; set; }

        /// <summary>
        /// 自动检测软件新版本 
        /// </summary>
        public bool AutoCheckNewVersionWhenStartup { get; set; }

        /// <summary>
        /// 关于界面显示升级按钮 
        /// </summary>
        public bool ShowUpgradeBtnOnAbout { get; set; }


        /// <summary>
        /// 启用产品预警（当商品库存数量低于预警值时在销售、采购界面会予以提示）  
        /// </summary>
        public bool EnabledInventoryAlert { get; set; }

        /// <summary>
        /// 产品预警包含子仓
        /// </summary>
        public bool IsSubWarehouseAlert { get; set; }


        /// <summary>
        /// 启用单品多图  
        /// </summary>
        public bool EnabledMultiProductPic { get; set; }

        /// <summary>
        /// 启用货品列表中隐藏一些缺少的关键信息的显示
        /// </summary>
        public bool EnabledGoodsDetails { get; set; }


        /// <summary>
        /// 启用拣货 
        /// </summary>
        public bool EnabledPicking { get; set; }


        #region 配送相关信息

        /// <summary>
        /// 启用配送方式[销售配送管理]  
        /// </summary>
        public bool EnabledDeliveryWay { get; set; }
        /// <summary>
        /// Print Delivery Date on Commercial Invoice  
        /// </summary>
        public bool EnabledDeliveryDateOnInvoice { get; set; }
        /// <summary>
        /// 启用配送状态  
        /// </summary>
        public bool EnabledDeliveryStatus { get; set; }
        #endregion //配送相关信息


        #endregion  属性--------


    }
}
