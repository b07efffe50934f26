namespace seltalor.Util
{
    using System;





    using System.Runtime.InteropServices;
    using System.Windows;

    using NPOI.HSSF.Util;
    using NPOI.SS.UserModel;
    using NPOI.XSSF.Model;
    using NPOI.XSSF.UserModel;
    using ZXing;
    using ZXing.Common;

    /// <summary>
    /// excel帮助类
    /// </summary>
    internal partial class ExcelHelper
    {
        /// <summary>
        /// excel中限制的最大列数
        /// </summary>
        public const int MAX_EXCEL_COLUMN = 40 ;

        /// <summary>
        /// excel字段[version_no]的标签
        /// </summary>
        public const string FIELD_VERSION_NO = "[version_no]" ;

        #region 导入商品excel模板相关常量

        /// <summary>
        /// 第一行的序号
        /// </summary>
        public const int ROW_NO_TITLE_GOODS_IMPORT = 9 ;

        /// <summary>
        /// 起始行号， 从  1 开始编号
        /// </summary>
        public const int ROW_NO_START_GOODS_IMPORT = 10 ;

        /// <summary>
        /// 起始列编号， 从 0 开始编号
        /// </summary>
        public const int COLUMN_START_NO_INITIAL_DATA_GOODS_IMPORT = 44 ;

        /// <summary>
        /// 商品编码的列号
        /// </summary>
        public const string COLUMN_GOODS_CODE_GOODS_IMPORT = "A" ;

        /// <summary>
        /// 条码范围
        /// </summary>
        public const string COLUMN_BARCODE_RANGE_GOODS_IMPORT = "B:B" ;

        /// <summary>
        /// 条码的列号
        /// </summary>
        public const string COLUMN_BARCODE_GOODS_IMPORT = "B" ;

        /// <summary>
        /// 商品名称的列号
        /// </summary>
        public const string COLUMN_GOODS_NAME_GOODS_IMPORT = "E" ;

        /// <summary>
        /// 型号所在的列号
        /// </summary>
        public const string COLUMN_MODEL_GOODS_IMPORT = "F" ;

        /// <summary>
        /// 型号范围
        /// </summary>
        public const string COLUMN_MODEL_RANGE_GOODS_IMPORT = "F:F" ;

        /// <summary>
        /// 分类的列号
        /// </summary>
        public const string COLUMN_CATEGORY_GOODS_IMPORT = "C" ;

        /// <summary>
        /// 品牌的列号
        /// </summary>
        public const string COLUMN_BRAND_GOODS_IMPORT = "D" ;

        /// <summary>
        /// 品牌范围
        /// </summary>
        public const string COLUMN_BRAND_RANGE_GOODS_IMPORT = "D:D" ;


        /// <summary>
        /// 规格的列号
        /// </summary>
        public const string COLUMN_SPEC_GOODS_IMPORT = "G" ;

        /// <summary>
        /// 多规格1的列号
        /// </summary>
        public const string COLUMN_MULTI_SPEC1_GOODS_IMPORT = "H" ;

        /// <summary>
        /// 多规格2的列号
        /// </summary>
        public const string COLUMN_MULTI_SPEC2_GOODS_IMPORT = "I" ;

        /// <summary>
        /// 多规格3的列号
        /// </summary>
        public const string COLUMN_MULTI_SPEC3_GOODS_IMPORT = "J" ;

        /// <summary>
        /// 单规格范围
        /// </summary>
        public const string COLUMN_SINGLE_SPEC_RANGE_GOODS_IMPORT = "G:G" ;

        /// <summary>
        /// 多规格范围 
        /// </summary>
        public const string COLUMN_MULTI_SPEC_RANGE_GOODS_IMPORT = "H:J" ;

        /// <summary>
        /// 多规格1范围 
        /// </summary>
        public const string COLUMN_MULTI_SPEC1_RANGE_GOODS_IMPORT = "H:H" ;

        /// <summary>
        /// 多规格2范围 
        /// </summary>
        public const string COLUMN_MULTI_SPEC2_RANGE_GOODS_IMPORT = "I:I" ;

        /// <summary>
        /// 多规格3范围 
        /// </summary>
        public const string COLUMN_MULTI_SPEC3_RANGE_GOODS_IMPORT = "J:J" ;

        /// <summary>
        /// 规格范围
        /// </summary>
        public const string COLUMN_SPEC_RANGE_GOODS_IMPORT = "G:J" ;

        /// <summary>
        /// 小单位的列号
        /// </summary>
        public const string COLUMN_SMALL_UNIT_GOODS_IMPORT = "K" ;

        /// <summary>
        /// 大单位的列号
        /// </summary>
        public const string COLUMN_LU_GOODS_IMPORT = "L" ;

        /// <summary>
        /// 换算比例的列号
        /// </summary>
        public const string COLUMN_CONVERSION_RATE_GOODS_IMPORT = "M" ;

        /// <summary>
        /// 大单位范围
        /// </summary>
        public const string COLUMN_RANGE_LU_GOODS_IMPORT = "L:M" ;

        /// <summary>
        /// 进货币制的列号
        /// </summary>
        public const string COLUMN_CURRENCY_PURCHASE_GOODS_IMPORT = "N" ;

        /// <summary>
        /// 进货价格的列号
        /// </summary>
        public const string COLUMN_PURCHASING_PRICE_GOODS_IMPORT = "O" ;

        /// <summary>
        /// 进货价格(大单位)的列号
        /// </summary>
        public const string COLUMN_PURCHASING_PRICE_LU_GOODS_IMPORT = "P" ;

        /// <summary>
        /// 汇率的列号
        /// </summary>
        public const string COLUMN_EX_RATE_GOODS_IMPORT = "Q" ;

        /// <summary>
        /// 零售价的列号
        /// </summary>
        public const string COLUMN_RETAIL_PRICE_GOODS_IMPORT = "R" ;

        /// <summary>
        /// 批发价的列号
        /// </summary>
        public const string COLUMN_WHOLESALE_PRICE_GOODS_IMPORT = "S" ;

        /// <summary>
        /// 自定义价格1的列号
        /// </summary>
        public const string COLUMN_CUSTOM_PRICE1_GOODS_IMPORT = "T" ;

        /// <summary>
        /// 自定义价格2的列号
        /// </summary>
        public const string COLUMN_CUSTOM_PRICE2_GOODS_IMPORT = "U" ;

        /// <summary>
        /// 自定义价格3的列号
        /// </summary>
        public const string COLUMN_CUSTOM_PRICE3_GOODS_IMPORT = "V" ;

        /// <summary>
        /// 自定义价格4的列号
        /// </summary>
        public const string COLUMN_CUSTOM_PRICE4_GOODS_IMPORT = "W" ;

        /// <summary>
        /// 自定义价格5的列号
        /// </summary>
        public const string COLUMN_CUSTOM_PRICE5_GOODS_IMPORT = "X" ;

        /// <summary>
        /// 最低价的列号
        /// </summary>
        public const string COLUMN_LIMIT_PRICE_GOODS_IMPORT = "Y" ;

        /// <summary>
        /// 大单位价格范围
        /// </summary>
        public const string COLUMN_RANGE_PRICE_OF_LU_GOODS_IMPORT = "Z:AG" ;

        /// <summary>
        /// (大单位)零售价的列号
        /// </summary>
        public const string COLUMN_RETAIL_PRICE_LU_GOODS_IMPORT = "Z" ;

        /// <summary>
        /// (大单位)批发价的列号
        /// </summary>
        public const string COLUMN_WHOLESALE_PRICE_LU_GOODS_IMPORT = "AA" ;

        /// <summary>
        /// (大单位)自定义价格1的列号
        /// </summary>
        public const string COLUMN_CUSTOM_PRICE1_LU_GOODS_IMPORT = "AB" ;

        /// <summary>
        /// (大单位)自定义价格2的列号
        /// </summary>
        public const string COLUMN_CUSTOM_PRICE2_LU_GOODS_IMPORT = "AC" ;

        /// <summary>
        /// (大单位)自定义价格3的列号
        /// </summary>
        public const string COLUMN_CUSTOM_PRICE3_LU_GOODS_IMPORT = "AD" ;

        /// <summary>
        /// (大单位)自定义价格4的列号
        /// </summary>
        public const string COLUMN_CUSTOM_PRICE4_LU_GOODS_IMPORT = "AE" ;

        /// <summary>
        /// (大单位)自定义价格5的列号
        /// </summary>
        public const string COLUMN_CUSTOM_PRICE5_LU_GOODS_IMPORT = "AF" ;

        /// <summary>
        /// (大单位)最低价的列号
        /// </summary>
        public const string COLUMN_LIMIT_PRICE_LU_GOODS_IMPORT = "AG" ;

        /// <summary>
        /// 备注的列号
        /// </summary>
        public const string COLUMN_REMARK_GOODS_IMPORT = "AH" ;

        /// <summary>
        /// 启用批次号范围
        /// </summary>
        public const string COLUMN_RANGE_ENABLE_BATCH_NO = "AI:AI" ;

        /// <summary>
        /// 启用批次号的列
        /// </summary>
        public const string COLUMN_ENABLE_BATCH_NO = "AI" ;

        /// <summary>
        /// 自定义字段1的列号
        /// </summary>
        public const string COLUMN_UDF1_GOODS_IMPORT = "AJ" ;

        /// <summary>
        /// 自定义字段2的列号
        /// </summary>
        public const string COLUMN_UDF2_GOODS_IMPORT = "AK" ;

        /// <summary>
        /// 自定义字段3的列号
        /// </summary>
        public const string COLUMN_UDF3_GOODS_IMPORT = "AL" ;

        /// <summary>
        /// 自定义字段4的列号
        /// </summary>
        public const string COLUMN_UDF4_GOODS_IMPORT = "AM" ;

        /// <summary>
        /// 自定义字段5的列号
        /// </summary>
        public const string COLUMN_UDF5_GOODS_IMPORT = "AN" ;

        /// <summary>
        /// 自定义字段范围
        /// </summary>
        public const string COLUMN_RANGE_UDF_GOODS_IMPORT = "AJ:AN" ;

        /// <summary>
        /// 自定义字段范围1
        /// </summary>
        public const string COLUMN_RANGE_UDF1_GOODS_IMPORT = "AJ:AJ" ;

        /// <summary>
        /// 自定义字段范围2
        /// </summary>
        public const string COLUMN_RANGE_UDF2_GOODS_IMPORT = "AK:AK" ;

        /// <summary>
        /// 自定义字段范围3
        /// </summary>
        public const string COLUMN_RANGE_UDF3_GOODS_IMPORT = "AL:AL" ;

        /// <summary>
        /// 自定义字段范围4
        /// </summary>
        public const string COLUMN_RANGE_UDF4_GOODS_IMPORT = "AM:AM" ;

        /// <summary>
        /// 自定义字段范围5
        /// </summary>
        public const string COLUMN_RANGE_UDF5_GOODS_IMPORT = "AN:AN" ;

        /// <summary>
        /// 商品详情的列号
        /// </summary>
        public const string COLUMN_ITEM_DETAIL_GOODS_IMPORT = "AO" ;

        /// <summary>
        /// 追踪库存的列号
        /// </summary>
        public const string COLUMN_TRACK_INVENTORY_GOODS_IMPORT = "AP" ;

        /// <summary>
        /// 安全库存
        /// </summary>
        public const string COLUMN_MIN_STOCK_GOODS_IMPORT = "AQ" ;

        /// <summary>
        /// 期初库存
        /// </summary>
        public const string COLUMN_INITIAL_INVENTORY_BEGIN_GOODS_IMPORT = "AR" ;

        /// <summary>
        /// 商品编码列的索引
        /// </summary>
        public const int INDEX_GOODS_CODE_GOODS_IMPORT = 1 ;

        /// <summary>
        /// 条码列的索引
        /// </summary>
        public const int INDEX_BARCODE_GOODS_IMPORT = 2 ;

        /// <summary>
        /// 商品分类列的索引
        /// </summary>
        public const int INDEX_CATEGORY_GOODS_IMPORT = 3 ;

        /// <summary>
        /// 品牌列的索引
        /// </summary>
        public const int INDEX_BRAND_NAME_GOODS_IMPORT = 4 ;

        /// <summary>
        /// 商品名称列的索引
        /// </summary>
        public const int INDEX_GOODS_NAME_GOODS_IMPORT = 5 ;

        /// <summary>
        /// 型号列的索引
        /// </summary>
        public const int INDEX_MODEL_GOODS_IMPORT = 6 ;

        /// <summary>
        /// 规格列的索引
        /// </summary>
        public const int INDEX_SPEC_GOODS_IMPORT = 7 ;

        /// <summary>
        /// 多规格1列的索引
        /// </summary>
        public const int INDEX_MULTI_SPEC1_GOODS_IMPORT = 8 ;

        /// <summary>
        /// 多规格2列的索引
        /// </summary>
        public const int INDEX_MULTI_SPEC2_GOODS_IMPORT = 9 ;

        /// <summary>
        /// 多规格3列的索引
        /// </summary>
        public const int INDEX_MULTI_SPEC3_GOODS_IMPORT = 10 ;

        /// <summary>
        /// 小单位列的索引
        /// </summary>
        public const int INDEX_SMALL_UNIT_GOODS_IMPORT = 11 ;

        /// <summary>
        /// 大单位列的索引
        /// </summary>
        public const int INDEX_LU_GOODS_IMPORT = 12 ;

        /// <summary>
        /// 换算比例列的索引
        /// </summary>
        public const int INDEX_CONVERSION_RATE_GOODS_IMPORT = 13 ;

        /// <summary>
        /// 进货币制列的索引
        /// </summary>
        public const int INDEX_CURRENCY_PURCHASE_GOODS_IMPORT = 14 ;

        /// <summary>
        /// 进货价列的索引
        /// </summary>
        public const int INDEX_PURCHASING_PRICE_GOODS_IMPORT = 15 ;

        /// <summary>
        /// 进货价(大单位)列的索引
        /// </summary>
        public const int INDEX_PURCHASING_PRICE_LU_GOODS_IMPORT = 16 ;

        /// <summary>
        /// 汇率列的索引
        /// </summary>
        public const int INDEX_EX_RATE_GOODS_IMPORT = 17 ;

        /// <summary>
        /// 零售价列的索引
        /// </summary>
        public const int INDEX_RETAIL_PRICE_GOODS_IMPORT = 18 ;

        /// <summary>
        /// 批发价列的索引
        /// </summary>
        public const int INDEX_WHOLESALE_PRICE_GOODS_IMPORT = 19 ;

        /// <summary>
        /// 商品自定义价格1列的索引
        /// </summary>
        public const int INDEX_CUSTOM_PRICE1_GOODS_IMPORT = 20 ;

        /// <summary>
        /// 自定义价格2列的索引
        /// </summary>
        public const int INDEX_CUSTOM_PRICE2_GOODS_IMPORT = 21 ;

        /// <summary>
        /// 自定义价格3列的索引
        /// </summary>
        public const int INDEX_CUSTOM_PRICE3_GOODS_IMPORT = 22 ;

        /// <summary>
        /// 自定义价格4列的索引
        /// </summary>
        public const int INDEX_CUSTOM_PRICE4_GOODS_IMPORT = 23 ;

        /// <summary>
        /// 自定义价格5列的索引
        /// </summary>
        public const int INDEX_CUSTOM_PRICE5_GOODS_IMPORT = 24 ;

        /// <summary>
        /// 最低价列的索引
        /// </summary>
        public const int INDEX_LIMIT_PRICE_GOODS_IMPORT = 25 ;

        /// <summary>
        /// 零售价(大单位)列的索引
        /// </summary>
        public const int INDEX_RETAIL_PRICE_LU_GOODS_IMPORT = 26 ;

        /// <summary>
        /// 批发价(大单位)列的索引
        /// </summary>
        public const int INDEX_WHOLESALE_PRICE_LU_GOODS_IMPORT = 27 ;

        /// <summary>
        /// 商品自定义价格1(大单位)列的索引
        /// </summary>
        public const int INDEX_CUSTOM_PRICE1_LU_GOODS_IMPORT = 28 ;

        /// <summary>
        /// 自定义价格2(大单位)列的索引
        /// </summary>
        public const int INDEX_CUSTOM_PRICE2_LU_GOODS_IMPORT = 29 ;

        /// <summary>
        /// 自定义价格3(大单位)列的索引
        /// </summary>
        public const int INDEX_CUSTOM_PRICE3_LU_GOODS_IMPORT = 30 ;

        /// <summary>
        /// 自定义价格4(大单位)列的索引
        /// </summary>
        public const int INDEX_CUSTOM_PRICE4_LU_GOODS_IMPORT = 31 ;

        /// <summary>
        /// 自定义价格5(大单位)列的索引
        /// </summary>
        public const int INDEX_CUSTOM_PRICE5_LU_GOODS_IMPORT = 32 ;

        /// <summary>
        /// 最低价(大单位)列的索引
        /// </summary>
        public const int INDEX_LIMIT_PRICE_LU_GOODS_IMPORT = 33 ;

        /// <summary>
        /// 备注列的索引
        /// </summary>
        public const int INDEX_REMARK_GOODS_IMPORT = 34 ;

        /// <summary>
        /// 启用批次号对应列的索引
        /// </summary>
        public const int INDEX_ENABLE_BATCH_NO = 35 ;

        /// <summary>
        /// 自定义字段1列的索引
        /// </summary>
        public const int INDEX_UDF1_GOODS_IMPORT = 36 ;

        /// <summary>
        /// 自定义字段2列的索引
        /// </summary>
        public const int INDEX_UDF2_GOODS_IMPORT = 37 ;

        /// <summary>
        /// 自定义字段3列的索引
        /// </summary>
        public const int INDEX_UDF3_GOODS_IMPORT = 38 ;

        /// <summary>
        /// 自定义字段4列的索引
        /// </summary>
        public const int INDEX_UDF4_GOODS_IMPORT = 39 ;

        /// <summary>
        /// 自定义字段5列的索引
        /// </summary>
        public const int INDEX_UDF5_GOODS_IMPORT = 40 ;

        /// <summary>
        /// 商品详情列的索引
        /// </summary>
        public const int INDEX_ITEM_DETAIL_GOODS_IMPORT = 41 ;

        /// <summary>
        /// 追踪库存的列的索引
        /// </summary>
        public const int INDEX_TRACK_INVENTORY_GOODS_IMPORT = 42 ;

        /// <summary>
        /// 安全库存对应的列索引
        /// </summary>
        public const int INDEX_MIN_STOCK_GOODS_IMPORT = 43 ;

        /// <summary>
        /// 起始列序号，起始值为 0
        /// </summary>
        public const int INDEX_START_NO_INITIAL_DATA_GOODS_IMPORT = 44 ;
        #endregion

        #region Excel导入管理客户模板

        /// <summary>
        /// 起始行的行号
        /// </summary>
        public const int ROW_NO_START_CUSTOMER_IMPORT = 9 ;
        /// <summary>
        /// 客户编码的列号
        /// </summary>
        public const int COL_NO_CODE_CUSTOMER_IMPORT = 1 ;

        /// <summary>
        /// 客户名称的列号
        /// </summary>
        public const int COL_NO_NAME_CUSTOMER_IMPORT = 2 ;

        /// <summary>
        /// 价格类型的列号
        /// </summary>
        public const int COL_NO_PRICE_TYPE_CUSTOMER_IMPORT = 3 ;

        /// <summary>
        /// 往来币制的列号
        /// </summary>
        public const int COL_NO_CURRENCY_CODE_CUSTOMER_IMPORT = 4 ;

        /// <summary>
        /// 期初应收款的列号
        /// </summary>
        public const int COL_NO_INITIAL_RECEIVABLES_CUSTOMER_IMPORT = 5 ;

        /// <summary>
        /// 汇率的列号
        /// </summary>
        public const int COL_NO_EX_RATE_CUSTOMER_IMPORT = 6 ;

        /// <summary>
        /// 客户分类的列号
        /// </summary>
        public const int COL_NO_CATEGORY_CUSTOMER_IMPORT = 7 ;

        /// <summary>
        /// 付款条件的列号
        /// </summary>
        public const int COL_NO_PAYMENT_TERMS_CUSTOMER_IMPORT = 8 ;

        /// <summary>
        /// 税号的列号
        /// </summary>
        public const int COL_NO_TAX_NO_CUSTOMER_IMPORT = 9 ;

        /// <summary>
        /// 备注的列号
        /// </summary>
        public const int COL_NO_DESC_CUSTOMER_IMPORT = 10 ;

        /// <summary>
        /// 联系人的列号
        /// </summary>
        public const int COL_NO_CONTACT_CUSTOMER_IMPORT = 11 ;

        /// <summary>
        /// 电话的列号
        /// </summary>
        public const int COL_NO_TEL_CUSTOMER_IMPORT = 12 ;

        /// <summary>
        /// 传真的列号
        /// </summary>
        public const int COL_NO_FAX_CUSTOMER_IMPORT = 13 ;

        /// <summary>
        /// 邮箱的列号
        /// </summary>
        public const int COL_NO_EMAIL_CUSTOMER_IMPORT = 14 ;
        /// <summary>
        ///备注 的列号
        /// </summary>
        public const int COL_NO_REMARK_CUSTOMER_IMPORT = 15 ;

        /// <summary>
        /// 地址的列号
        /// </summary>
        public const int COL_NO_ADDR_CUSTOMER_IMPORT = 16 ;
        /// <summary>
        /// 配送方式的列号
        /// </summary>
        public const int COL_NO_DELIVERY_WAY_CUSTOMER_IMPORT = 17 ;
        /// <summary>
        /// 配送线路的列号
        /// </summary>
        public const int COL_NO_ROUTE_CUSTOMER_IMPORT = 18 ;

        #endregion
        #region 导入供应商对应的excel常量

        /// <summary>
        /// 供应商编码的列号
        /// </summary>
        public const int COL_NO_CODE_SUPPLIER_IMPORT = 1 ;

        /// <summary>
        /// 供应商名称的列号
        /// </summary>
        public const int COL_NO_NAME_SUPPLIER_IMPORT = 2 ;

        /// <summary>
        /// 往来币制的列号
        /// </summary>
        public const int COL_NO_CURRENCY_CODE_SUPPLIER_IMPORT = 3 ;

        /// <summary>
        /// 期初应付款的列号
        /// </summary>
        public const int COL_NO_INITIAL_PAYABLE_SUPPLIER_IMPORT = 4 ;

        /// <summary>
        /// 汇率的列号
        /// </summary>
        public const int COL_NO_EX_RATE_SUPPLIER_IMPORT = 5 ;

        /// <summary>
        /// 供应商分类的列号
        /// </summary>
        public const int COL_NO_CATEGORY_SUPPLIER_IMPORT = 6 ;

        /// <summary>
        /// 付款条件的列号
        /// </summary>
        public const int COL_NO_PAYMENT_TERMS_SUPPLIER_IMPORT = 7 ;

        /// <summary>
        /// 备注的列号
        /// </summary>
        public const int COL_NO_DESC_SUPPLIER_IMPORT = 8 ;

        /// <summary>
        /// 联系人的列号
        /// </summary>
        public const int COL_NO_CONTACT_SUPPLIER_IMPORT = 9 ;

        /// <summary>
        /// 电话的列号
        /// </summary>
        public const int COL_NO_TEL_SUPPLIER_IMPORT = 10 ;

        /// <summary>
        /// 传真的列号
        /// </summary>
        public const int COL_NO_FAX_SUPPLIER_IMPORT = 11 ;

        /// <summary>
        /// 邮箱的列号
        /// </summary>
        public const int COL_NO_EMAIL_SUPPLIER_IMPORT = 12 ;

        /// <summary>
        ///供应商备注的列号
        /// </summary>
        public const int COL_NO_REMARK_SUPPLIER_IMPORT = 13 ;

        /// <summary>
        /// 地址的列号
        /// </summary>
        public const int COL_NO_ADDR_SUPPLIER_IMPORT = 14 ;

        /// <summary>
        /// 起始行的行号
        /// </summary>
        public const int ROW_NO_START_SUPPLIER_IMPORT = 9 ;

        #endregion
        #region 导入盘点单常量

        /// <summary>
        /// 序号的列的索引
        /// </summary>
        public const int INDEX_SN_IA_IMPORT = 1 ;

        /// <summary>
        /// 商品编码的列索引
        /// </summary>
        public const int INDEX_ITEM_CODE_IA_IMPORT = 2 ;

        /// <summary>
        /// 条码的索引
        /// </summary>
        public const int INDEX_BARCODE_IA_IMPORT = 3 ;

        /// <summary>
        /// 商品名称的索引
        /// </summary>
        public const int INDEX_ITEM_NAME_IA_IMPORT = 4 ;

        /// <summary>
        /// 型号的索引
        /// </summary>
        public const int INDEX_MODEL_IA_IMPORT = 5 ;

        /// <summary>
        /// 规格的索引
        /// </summary>
        public const int INDEX_SPEC_IA_IMPORT = 6 ;

        /// <summary>
        /// 分类的索引
        /// </summary>
        public const int INDEX_CATEGORY_IA_IMPORT = 7 ;

        /// <summary>
        /// 库存单位的索引
        /// </summary>
        public const int INDEX_UNIT_IA_IMPORT = 8 ;

        /// <summary>
        /// 实点数量的索引
        /// </summary>
        public const int INDEX_ACTUAL_QTY_IA_IMPORT = 9 ;

        #endregion

        #region "用于模板中的域"

        /// <summary>
        /// 域[租户名称](公司名称）
        /// </summary>
        public const string FIELD_COMPANY_NAME = "[company_name]" ;

        /// <summary>
        /// 域公司联系人
        /// </summary>
        public const string FIELD_COMPANY_CONTACT = "[company_contact]" ;

        /// <summary>
        /// 域公司地址
        /// </summary>
        public const string FIELD_COMPANY_ADDRESS = "[company_address]" ;

        /// <summary>
        /// 域手机
        /// </summary>
        public const string FIELD_COMPANY_MOBILE = "[company_mobile]" ;

        /// <summary>
        /// 域电话
        /// </summary>
        public const string FIELD_COMPANY_TEL = "[company_tel]" ;

        /// <summary>
        /// 域传真
        /// </summary>
        public const string FIELD_COMPANY_FAX = "[company_fax]" ;

        /// <summary>
        /// 域银行账户（公司）
        /// </summary>
        public const string FIELD_COMPANY_BANK_ACCOUNT = "[company_bank_account]" ;

        /// <summary>
        /// 域邮箱
        /// </summary>
        public const string FIELD_COMPANY_EMAIL = "[company_email]" ;

        /// <summary>
        /// 域[company_attn] 公司备注栏以<br />来换行,<br />最后若有空值也是换行
        /// </summary>
        public const string FIELD_COMPANY_ATTN = "[company_attn]" ;

        /// <summary>
        /// 域客户编码
        /// </summary>
        public const string FIELD_CUSTOMER_CODE = "[customer_code]" ;

        /// <summary>
        /// 域客户名称
        /// </summary>
        public const string FIELD_CUSTOMER_NAME = "[customer_name]" ;

        /// <summary>
        /// 域客户联系人
        /// </summary>
        public const string FIELD_CUSTOMER_CONTACT = "[customer_contact]" ;

        /// <summary>
        /// 域客户电话
        /// </summary>
        public const string FIELD_CUSTOMER_TEL = "[customer_tel]" ;

        /// <summary>
        /// 域手机号码
        /// </summary>
        public const string FIELD_CUSTOMER_MOBILE = "[customer_mobile]" ;

        /// <summary>
        /// 域客户地址
        /// </summary>
        public const string FIELD_CUSTOMER_ADDRESS = "[customer_address]" ;

        /// <summary>
        /// 域客户邮箱
        /// </summary>
        public const string FIELD_CUSTOMER_EMAIL = "[customer_email]" ;

        /// <summary>
        /// 域客户备注
        /// </summary>
        public const string FIELD_CUSTOMER_REMARK = "[customer_remark]" ;

        /// <summary>
        /// 域客户订单号
        /// </summary>
        public const string FIELD_CUSTOMER_PO_NO = "[customer_po_no]" ;

        /// <summary>
        /// 域送货单号
        /// </summary>
        public const string FIELD_PO_NO = "[po_no]" ;

        /// <summary>
        /// 域付款条件
        /// </summary>
        public const string FIELD_PAYMENT_TERMS = "[payment_terms]" ;

        /// <summary>
        /// 域[payment_mode] 付款方式
        /// </summary>
        public const string FIELD_PAYMENT_MODE = "[payment_mode]" ;

        /// <summary>
        /// 域[payment_method] 付款方式
        /// </summary>
        public const string FIELD_PAYMENT_METHOD = "[payment_method]" ;

        /// <summary>
        /// 域[payee] 收款人
        /// </summary>
        public const string FIELD_PAYEE = "[payee]" ;

        /// <summary>
        /// 域[payer] 付款人
        /// </summary>
        public const string FIELD_PAYER = "[payer]" ;

        /// <summary>
        /// 域客户税号
        /// </summary>
        public const string FIELD_CUSTOMER_TAX_NO = "[customer_tax_no]" ;
        /// <summary>
        /// 域[custom_field1] 自定义客户字段1
        /// </summary>
        public const string FIELD_CUSTOM_FILED1 = "[custom_field1]" ;
        /// <summary>
        /// 域[custom_field2] 自定义客户字段2
        /// </summary>
        public const string FIELD_CUSTOM_FILED2 = "[custom_field2]" ;
        /// <summary>
        /// 域[custom_field3] 自定义客户字段3
        /// </summary>
        public const string FIELD_CUSTOM_FILED3 = "[custom_field3]" ;
        /// <summary>
        /// 域[custom_field4] 自定义客户字段4
        /// </summary>
        public const string FIELD_CUSTOM_FILED4 = "[custom_field4]" ;
        /// <summary>
        /// 域[custom_field5] 自定义客户字段5
        /// </summary>
        public const string FIELD_CUSTOM_FILED5 = "[custom_field5]" ;

        /// <summary>
        /// 域客户attn字段
        /// </summary>
        public const string FIELD_CUSTOMER_ATTN = "[customer_attn]" ;

        /// <summary>
        /// 客户传真
        /// </summary>
        public const string FIELD_CUSTOMER_FAX = "[customer_fax]" ;

        /// <summary>
        /// 域送货地址
        /// </summary>
        public const string FIELD_SHIPPING_ADDRESS = "[shipping_address]" ;

        /// <summary>
        /// 域[shipping_attn] 送货地址attn
        /// </summary>
        public const string FIELD_SHIPPING_ATTN = "[shipping_attn]" ;

        /// <summary>
        /// 域[shipping_contact] 送货地址联系人
        /// </summary>
        public const string FIELD_SHIPPING_CONTACT = "[shipping_contact]" ;

        /// <summary>
        /// 域[shipping_tel 送货地址电话
        /// </summary>
        public const string FIELD_SHIPPING_TEL = "[shipping_tel]" ;

        /// <summary>
        /// 域[shipping_mobile 送货地址手机
        /// </summary>
        public const string FIELD_SHIPPING_MOBILE = "[shipping_mobile]" ;

        /// <summary>
        /// 域[shipping_fax]送货地址传真
        /// </summary>
        public const string FIELD_SHIPPING_FAX = "[shipping_fax]" ;

        /// <summary>
        /// 域[shipping_email]送货地址邮箱
        /// </summary>
        public const string FIELD_SHIPPING_EMAIL = "[shipping_email]" ;

        /// <summary>
        /// 域[shipping_remark]送货地址备注
        /// </summary>
        public const string FIELD_SHIPPING_REMARK = "[shipping_remark]" ;

        /// <summary>
        /// 域[invoice_no]发票号码 
        /// </summary>
        public const string FIELD_INVOICE_NO = "[invoice_no]" ;

        /// <summary>
        /// 域 [invoice_date] 开票日期
        /// </summary>
        public const string FIELD_INVOICE_DATE = "[invoice_date]" ;

        /// <summary>
        /// 域[so_no] 销售单号
        /// </summary>
        public const string FIELD_SO_NO = "[so_no]" ;

        /// <summary>
        /// 域 [delivery_status] 送货状态 
        /// </summary>
        public const string FIELD_DELIVERY_STATUS = "[delivery_status]" ;

        /// <summary>
        /// 域单据号1
        /// </summary>
        public const string FIELD_DOCUMENT_NO1 = "[document_no1]" ;

        /// <summary>
        /// 域客户名称1
        /// </summary>
        public const string FIELD_CUSTOMER_NAME1 = "[customer_name1]" ;

        /// <summary>
        /// 域[qty1] 本次入库数量（或出库数量）
        /// </summary>
        public const string FIELD_QTY1 = "[qty1]" ;

        /// <summary>
        /// 域[amount1] 本次入库金额（或本次出库金额）
        /// </summary>
        public const string FIELD_AMOUNT1 = "[amount1]" ;

        /// <summary>
        /// 域单据号2
        /// </summary>
        public const string FIELD_DOCUMENT_NO2 = "[document_no2]" ;

        /// <summary>
        /// 域客户名称2
        /// </summary>
        public const string FIELD_CUSTOMER_NAME2 = "[customer_name2]" ;

        /// <summary>
        /// 域[qty2] 累计入库数量（或出库数量）
        /// </summary>
        public const string FIELD_QTY2 = "[qty2]" ;

        /// <summary>
        /// 域[amount2] 累计入库金额（或累计出库金额）
        /// </summary>
        public const string FIELD_AMOUNT2 = "[amount2]" ;

        /// <summary>
        /// 域[voucher_no] 单据编号
        /// </summary>
        public const string FIELD_VOUCHER_NO = "[voucher_no]" ;

        /// <summary>
        /// 域[total_voucher] 总计（单据数量）
        /// </summary>
        public const string FIELD_TOTAL_VOUCHER = "[total_voucher]" ;

        /// <summary>
        /// 域[voucher_no_of_sales_order 销售订单编号
        /// </summary>
        public const string FIELD_VOUCHER_NO_OF_SALES_ORDER = "[voucher_no_of_sales_order]" ;

        /// <summary>
        /// 域[voucher_date] 单据日期
        /// </summary>
        public const string FIELD_VOUCHER_DATE = "[voucher_date]" ;

        /// <summary>
        /// 域[doc_time]
        /// </summary>
        public const string FIELD_DOC_TIME = "[doc_time]" ;

        /// <summary>
        /// 域[voucher_date_range] 单据日期范围
        /// </summary>
        public const string FIELD_VOUCHER_DATE_RANGE = "[voucher_date_range]" ;

        /// <summary>
        /// 域[voucher_type] 单据类型
        /// </summary>
        public const string FIELD_VOUCHER_TYPE = "[voucher_type]" ;

        /// <summary>
        /// 域[salesman] 业务员
        /// </summary>
        public const string FIELD_SALESMAN = "[salesman]" ;

        /// <summary>
        /// 域[sales_cellphone] 业务员电话
        /// </summary>
        public const string FIELD_SALES_CELLPHONE = "[sales_cellphone]" ;

        /// <summary>
        /// 域[sales_email] 业务员邮箱
        /// </summary>
        public const string FIELD_SALES_EMAIL = "[sales_email]" ;

        /// <summary>
        /// 域[included_tax] 单据中商品含税（true或false）
        /// </summary>
        public const string FIELD_INCLUDED_TAX = "[included_tax]" ;

        /// <summary>
        /// 域[tax_rate] 单据的税率
        /// </summary>
        public const string FIELD_TAX_RATE = "[tax_rate]" ;

        /// <summary>
        /// 域[tax]单据的税额
        /// </summary>
        public const string FIELD_TAX = "[tax]" ;

        /// <summary>
        /// 域[total_tax]单据的总税额
        /// </summary>
        public const string FIELD_TOTAL_TAX = "[total_tax]" ;

        /// <summary>
        /// 域[shipping] 订单的合计运费
        /// </summary>
        public const string FIELD_SHIPPING = "[shipping]" ;

        /// <summary>
        /// 域 [total_shipping] 订单的总运费
        /// </summary>
        public const string FIELD_TOTAL_SHIPPING = "[total_shipping]" ;

        /// <summary>
        /// 域[total_other_fees] 其它费用总额
        /// </summary>
        public const string FIELD_TOTAL_OTHER_FEES = "[total_other_fees]" ;

        /// <summary>
        /// 域[invoice_type] 开票类型
        /// </summary>
        public const string FIELD_INVOICE_TYPE = "[invoice_type]" ;

        /// <summary>
        /// 域[delivery_way] 配送方式
        /// </summary>
        public const string FIELD_DELIVERY_WAY = "[delivery_way]" ;

        /// <summary>
        /// 域[delivery_date] 预计送达日期
        /// </summary>
        public const string FIELD_DELIVERY_DATE = "[delivery_date]" ;

        /// <summary>
        /// 域[license_plate_no] 车牌号
        /// </summary>
        public const string FIELD_LICENSE_PLATE_NO = "[license_plate_no]" ;

        /// <summary>
        /// 域[route] 配送路线
        /// </summary>
        public const string FIELD_ROUTE = "[route]" ;

        /// <summary>
        /// 域[total] 合计（商品合计）
        /// </summary>
        public const string FIELD_TOTAL = "[total]" ;

        /// <summary>
        /// 域[sn] 商品序号
        /// </summary>
        public const string FIELD_SN = "[sn]" ;

        /// <summary>
        /// 域[brand] 品牌
        /// </summary>
        public const string FIELD_BRAND = "[brand]" ;

        /// <summary>
        /// 域[goods_code] 商品编码
        /// </summary>
        public const string FIELD_GOODS_CODE = "[goods_code]" ;

        /// <summary>
        /// 域[goods_info]商品型号/商品规格信息
        /// </summary>
        public const string FIELD_GOODS_INFO = "[goods_info]" ;

        /// <summary>
        /// 域 [barcode] 商品条码
        /// </summary>
        public const string FIELD_BARCODE = "[barcode]" ;

        /// <summary>
        /// 域[barcode_pic] 商品条码图片
        /// </summary>
        public const string FIELD_BARCODE_PIC = "[barcode_pic]" ;

        /// <summary>
        /// 域 [retail_price] 商品零售价
        /// </summary>
        public const string FIELD_RETAIL_PRICE = "[retail_price]" ;

        /// <summary>
        /// 域 [wholesale_price] 商品批发价
        /// </summary>
        public const string FIELD_WHOLESALE_PRICE = "[wholesale_price]" ;

        /// <summary>
        /// 域[custom_price1] 自定义价格1
        /// </summary>
        public const string FIELD_CUSTOM_PRICE1 = "[custom_price1]" ;

        /// <summary>
        /// 域[custom_price2] 自定义价格2
        /// </summary>
        public const string FIELD_CUSTOM_PRICE2 = "[custom_price2]" ;

        /// <summary>
        /// 域[custom_price3] 自定义价格3
        /// </summary>
        public const string FIELD_CUSTOM_PRICE3 = "[custom_price3]" ;

        /// <summary>
        /// 域[custom_price4] 自定义价格4
        /// </summary>
        public const string FIELD_CUSTOM_PRICE4 = "[custom_price4]" ;

        /// <summary>
        /// 域[custom_price5] 自定义价格5
        /// </summary>
        public const string FIELD_CUSTOM_PRICE5 = "[custom_price5]" ;

        /// <summary>
        /// 域[retail_price_lu] 商品零售价(大单位)
        /// </summary>
        public const string FIELD_RETAIL_PRICE_LU = "[retail_price_lu]" ;

        /// <summary>
        /// 域[wholesale_price_lu] 商品批发价(大单位)
        /// </summary>
        public const string FIELD_WHOLESALE_PRICE_LU = "[wholesale_price_lu]" ;

        /// <summary>
        /// 域[custom_price1_lu] 自定义价格1(大单位)
        /// </summary>
        public const string FIELD_CUSTOM_PRICE1_LU = "[custom_price1_lu]" ;

        /// <summary>
        /// 域[custom_price2_lu] 自定义价格2(大单位)
        /// </summary>
        public const string FIELD_CUSTOM_PRICE2_LU = "[custom_price2_lu]" ;

        /// <summary>
        /// 域[custom_price3_lu] 自定义价格3(大单位)
        /// </summary>
        public const string FIELD_CUSTOM_PRICE3_LU = "[custom_price3_lu]" ;

        /// <summary>
        /// 域[custom_price4_lu] 自定义价格4(大单位)
        /// </summary>
        public const string FIELD_CUSTOM_PRICE4_LU = "[custom_price4_lu]" ;

        /// <summary>
        /// 域[custom_price5_lu] 自定义价格5(大单位)
        /// </summary>
        public const string FIELD_CUSTOM_PRICE5_LU = "[custom_price5_lu]" ;

        /// <summary>
        /// 域[goods_name] 商品名称
        /// </summary>
        public const string FIELD_GOODS_NAME = "[goods_name]" ;

        /// <summary>
        /// 域[model] 商品型号
        /// </summary>
        public const string FIELD_MODEL = "[model]" ;

        /// <summary>
        /// 域[spec] 商品规格
        /// </summary>
        public const string FIELD_SPEC = "[spec]" ;

        /// <summary>
        /// 域[category] 商品分类
        /// </summary>
        public const string FIELD_CATEGORY = "[category]" ;

        /// <summary>
        /// 域[warehouse] 仓库
        /// </summary>
        public const string FIELD_WAREHOUSE = "[warehouse]" ;

        /// <summary>
        /// 域[current_warehouse] 当前仓库
        /// </summary>
        public const string FIELD_CURRENT_WAREHOUSE = "[current_warehouse]" ;

        /// <summary>
        /// 域[warehouse_from]调出仓
        /// </summary>
        public const string FIELD_WAREHOUSE_FROM = "[warehouse_from]" ;

        /// <summary>
        /// 域[warehouse_to]调入仓
        /// </summary>
        public const string FIELD_WAREHOUSE_TO = "[warehouse_to]" ;

        /// <summary>
        /// 域[max_number_of_goods] 单据中商品行数
        /// </summary>
        public const string MAX_NUMBER_OF_GOODS = "[max_number_of_goods]" ;

        /// <summary>
        /// 域 [small_unit] 小单位
        /// </summary>
        public const string FIELD_SMALL_UNIT = "[small_unit]" ;

        /// <summary>
        /// 域[large_unit] 大单位
        /// </summary>
        public const string FIELD_LARGE_UNIT = "[large_unit]" ;

        /// <summary>
        /// 域[unit] 单位
        /// </summary>
        public const string FIELD_UNIT = "[unit]" ;

        /// <summary>
        /// 域[qty] 数量
        /// </summary>
        public const string FIELD_QTY = "[qty]" ;
        /// <summary>
        /// 域 已收数量
        /// </summary>
        public const string FIELD_RECEIVED_QTY = "[received_qty]" ;
        /// <summary>
        /// 域 未收数量
        /// </summary>
        public const string FIELD_UNRECEIVED_QTY = "[unreceived_qty]" ;
        /// <summary>
        /// 域 商品原价
        /// </summary>
        public const string FIELD_ORIGINAL_PRICE = "[original_price]" ;
        /// <summary>
        /// 域 [unit_price] 商品单价
        /// </summary>
        public const string FIELD_UNIT_PRICE = "[unit_price]" ;
        /// <summary>
        /// 域 [displayed_price] 可自定义价格(按excel中配置的不同)
        /// </summary>
        public const string FIELD_DISPLAYED_PRICE = "[displayed_price]" ;
        /// <summary>
        /// 域[off] 折扣率（折扣数）
        /// </summary>
        public const string FIELD_OFF = "[off]" ;

        /// <summary>
        /// 域[amount] 金额
        /// </summary>
        public const string FIELD_AMOUNT = "[amount]" ;
        /// <summary>
        /// 域[displayed_amount] 可显示的商品金额(按excel中配置的不同), 
        /// 修改记录：本域对应有含/未标记，故而未用(tax)等
        /// </summary>
        public const string FIELD_DISPLAYED_AMOUNT = "[displayed_amount]" ;
        /// <summary>
        /// 域[amount_dis]可自定义金额(按excel中配置的不同)
        /// </summary>
        public const string FIELD_AMOUNT_DIS = "[amount_dis]" ;

        /// <summary>
        /// 域[balance_due] 余欠
        /// </summary>
        public const string FIELD_BALANCE_DUE = "[balance_due]" ;

        /// <summary>
        /// 域[big_unit] 大单位
        /// </summary>
        public const string FIELD_BIG_UNIT = "[big_unit]" ;

        /// <summary>
        /// 域[conversion_rate]换算比例
        /// </summary>
        public const string FIELD_CONVERSION_RATE = "[conversion_rate]" ;

        /// <summary>
        /// 域[qty_for_big_unit] 数量(大单位)
        /// </summary>
        public const string FIELD_QTY_FOR_BIG_UNIT = "[qty_for_big_unit]" ;

        /// <summary>
        /// 域[qty_lu_not_show_unit] 数量（大单位，但不显示计量单位，用于无计量单位的情况）
        /// </summary>
        public const string FIELD_QTY_LARGE_UNIT_NOT_SHOW_UNIT = "[qty_lu_not_show_unit]" ;

        /// <summary>
        /// 域[qty_small_unit] 数量[小单位])
        /// </summary>
        public const string FIELD_QTY_SMALL_UNIT = "[qty_small_unit]" ;

        /// <summary>
        /// 单项税率
        /// </summary>
        private const string FIELD_TAX_RATE_PER_ROW = "[tax_rate_per_row]" ;

        /// <summary>
        /// 商品单项税率
        /// </summary>
        private const string FIELD_ITEM_TAX_RATE = "[item_tax_rate]" ;

        /// <summary>
        /// 单项税额
        /// </summary>
        private const string FIELD_TAX_PER_ROW = "[tax_per_row]" ;

        /// <summary>
        /// 商品单项税额
        /// </summary>
        private const string FIELD_ITEM_TAX = "[item_tax]" ;

        /// <summary>
        /// 域[taxed_price]不含税单价
        /// </summary>
        private const string FIELD_TAXED_PRICE = "[taxed_price]" ;

        /// <summary>
        /// 域[after_tax_price]未税单价，与[taxed_price]相同
        /// </summary>
        private const string FIELD_AFTER_TAX_PRICE = "[after_tax_price]" ;

        /// <summary>
        /// 域[tax_inclusive_price]含税单价
        /// </summary>
        private const string FIELD_TAX_INCLUSIVE_PRICE = "[tax_inclusive_price]" ;

        /// <summary>
        /// 域[taxed_disc_price]不含税折后价
        /// </summary>
        private const string FIELD_TAXED_DISC_PRICE = "[taxed_disc_price]" ;

        /// <summary>
        /// 域[after_tax_disc_price]未税折后价
        /// </summary>
        private const string FIELD_AFTER_TAX_DISC_PRICE = "[after_tax_disc_price]" ;

        /// <summary>
        /// 域[tax_inclusive_disc_price]含税折后价
        /// </summary>
        private const string FIELD_TAX_INCLUSIVE_DISC_PRICE = "[tax_inclusive_disc_price]" ;

        /// <summary>
        /// 域 可自定义金额（税标未指定）
        /// </summary>
        private const string FIELD_TAXED_AMOUNT = "[taxed_amount]" ;

        /// <summary>
        /// 域 可自定义金额（未税）
        /// </summary>
        private const string FIELD_AFTER_TAX_AMOUNT = "[after_tax_amount]" ;

        /// <summary>
        /// 域[tax_inclusive_amount]可自定义金额（含税）价格
        /// </summary>
        private const string FIELD_TAX_INCLUSIVE_AMOUNT = "[tax_inclusive_amount]" ;

        /// <summary>
        /// 域[taxed_subtotal]本单据中商品不含税金额小计
        /// </summary>
        private const string FIELD_TAXED_SUBTOTAL = "[taxed_subtotal]" ;

        /// <summary>
        /// 域[after_tax_subtotal] 本单据中商品未税金额小计
        /// </summary>
        private const string FIELD_AFTER_TAX_SUBTOTAL = "[after_tax_subtotal]" ;

        /// <summary>
        /// 域[tax_inclusive_subtotal]本单据中商品含税金额小计
        /// </summary>
        private const string FIELD_TAX_INCLUSIVE_SUBTOTAL = "[tax_inclusive_subtotal]" ;

        /// <summary>
        /// 域 [brief] 简要信息(如单据中本次出入库的数量以及余量)
        /// </summary>
        public const string FIELD_BRIEF = "[brief]" ;

        /// <summary>
        /// 域 [related_unit] 往来单位
        /// </summary>
        public const string FIELD_RELATED_UNIT = "[related_unit]" ;

        /// <summary>
        /// 域 [account] 账户
        /// </summary>
        public const string FIELD_ACCOUNT = "[account]" ;

        /// <summary>
        /// 域 [income] 收入
        /// </summary>
        public const string FIELD_INCOME = "[income]" ;

        /// <summary>
        /// 域 [expense]支出
        /// </summary>
        public const string FIELD_EXPENSE = "[expense]" ;

        /// <summary>
        /// 域[total_income] 收入总计
        /// </summary>
        public const string FIELD_TOTAL_INCOME = "[total_income]" ;

        /// <summary>
        /// 域[total_expense] 支出总计
        /// </summary>
        public const string FIELD_TOTAL_EXPENSE = "[total_expense]" ;

        /// <summary>
        /// 域[total_balance] 结余总计
        /// </summary>
        public const string FIELD_TOTAL_BALANCE = "[total_balance]" ;

        /// <summary>
        /// 域[currency_code_of_freight] 运费币制编码,如CNY
        /// </summary>
        public const string FIELD_CURRENCY_CODE_OF_FREIGHT = "[currency_code_of_freight]" ;

        /// <summary>
        /// 域[currency_symbol_of_freight] 运费币制符号
        /// </summary>
        public const string FIELD_CURRENCY_SYMBOL_OF_FREIGHT = "[currency_symbol_of_freight]" ;

        /// <summary>
        /// 域[unit_cost_of_freight]运费单价
        /// </summary>
        public const string FIELD_UNIT_COST_OF_FRIGHT = "[unit_cost_of_freight]" ;

        /// <summary>
        /// 域[amount_of_freight]运费金额
        /// </summary>
        public const string FIELD_AMOUNT_OF_FRIGHT = "[amount_of_freight]" ;

        /// <summary>
        /// 域[frieght_paid]是否已付运费（true或false）
        /// </summary>
        public const string FIELD_FRIGHT_PAID = "[frieght_paid]" ;

        /// <summary>
        /// 域[tracking_no] 运单号
        /// </summary>
        public const string FIELD_TRACKING_NO = "[tracking_no]" ;

        /// <summary>
        /// 域[freight_company] 物流公司
        /// </summary>
        public const string FIELD_FREIGHT_COMPANY = "[freight_company]" ;

        /// <summary>
        /// 域 [total_freight] 总运费
        /// </summary>
        public const string FIELD_TOTAL_FREIGHT = "[total_freight]" ;

        /// <summary>
        /// 域[currency_code]币制编码,如CNY
        /// </summary>
        public const string FIELD_CURRENCY_CODE = "[currency_code]" ;

        /// <summary>
        /// 域[currency_symbol] 币制符号
        /// </summary>
        public const string FIELD_CURRENCY_SYMBOL = "[currency_symbol]" ;

        /// <summary>
        /// 域[primary_currency] 原币制符号
        /// </summary>
        public const string FIELD_PRIMARY_CURRENCY = "[primary_currency]" ;

        /// <summary>
        /// 域[batch_no]批次号
        /// </summary>
        public const string FIELD_BATCH_NO = "[batch_no]" ;

        /// <summary>
        /// 域[expiration_date]有效期
        /// </summary>
        public const string FIELD_EXPIRATION_DATE = "[expiration_date]" ;
        /// <summary>
        /// 期初数量
        /// </summary>
        public const string FIELD_BEGINNING_QTY = "[beginning_qty]" ;

        /// <summary>
        /// 本期入库数量
        /// </summary>
        public const string FIELD_STOCK_IN_QTY = "[stock_in_qty]" ;

        /// <summary>
        /// 本期出库数量
        /// </summary>
        public const string FIELD_STOCK_OUT_QTY = "[stock_out_qty]" ;

        /// <summary>
        /// 期末数量
        /// </summary>
        public const string FIELD_END_QTY = "[end_qty]" ;

        /// <summary>
        /// 入库数量（大单位）
        /// </summary>
        public const string FIELD_STOCK_IN_QTY_BIG_UNIT = "[stock_in_qty_big_unit]" ;

        /// <summary>
        /// 出库数量（大单位）
        /// </summary>
        public const string FIELD_STOCK_OUT_QTY_BIG_UNIT = "[stock_out_qty_big_unit]" ;

        /// <summary>
        /// 结余（大单位）
        /// </summary>
        public const string FIELD_BALANCE_BIG_UNIT = "[balance_big_unit]" ;

        /// <summary>
        /// 期末库存
        /// </summary>
        public const string FIELD_ENDING_INVENTORY = "[ending_inventory]" ;

        /// <summary>
        /// 期初单价
        /// </summary>
        public const string FIELD_BEGINNING_UNIT_COST = "[beginning_unit_cost]" ;

        /// <summary>
        /// 入库单价
        /// </summary>
        public const string FIELD_STOCK_IN_UNIT_COST = "[stock_in_unit_cost]" ;

        /// <summary>
        /// 出库单价
        /// </summary>
        public const string FIELD_STOCK_OUT_UNIT_COST = "[stock_out_unit_cost]" ;

        /// <summary>
        /// 期末单价
        /// </summary>
        public const string FIELD_END_UNIT_COST = "[end_unit_cost]" ;

        /// <summary>
        /// 期初金额
        /// </summary>
        public const string FIELD_BEGINNING_AMOUNT = "[beginning_amount]" ;

        /// <summary>
        /// 入库金额
        /// </summary>
        public const string FIELD_STOCK_IN_AMOUNT = "[stock_in_amount]" ;

        /// <summary>
        /// 出库金额
        /// </summary>
        public const string FIELD_STOCK_OUT_AMOUNT = "[stock_out_amount]" ;

        /// <summary>
        /// 期末金额
        /// </summary>
        public const string FIELD_END_AMOUNT = "[end_amount]" ;

        /// <summary>
        /// 期初数量总计
        /// </summary>
        public const string FIELD_TOTAL_BEGINNING_QTY = "[total_beginning_qty]" ;

        /// <summary>
        /// 入库数量总计
        /// </summary>
        public const string FIELD_TOTAL_STOCK_IN_QTY = "[total_stock_in_qty]" ;

        /// <summary>
        /// 出库数量总计
        /// </summary>
        public const string FIELD_TOTAL_STOCK_OUT_QTY = "[total_stock_out_qty]" ;

        /// <summary>
        /// 期末数量总计
        /// </summary>
        public const string FIELD_TOTAL_END_QTY = "[total_end_qty]" ;

        /// <summary>
        /// 期初金额总计
        /// </summary>
        public const string FIELD_TOTAL_BEGINNING_AMOUNT = "[total_beginning_amount]" ;

        /// <summary>
        /// 入库金额总计
        /// </summary>
        public const string FIELD_TOTAL_STOCK_IN_AMOUNT = "[total_stock_in_amount]" ;

        /// <summary>
        /// 出库金额总计
        /// </summary>
        public const string FIELD_TOTAL_STOCK_OUT_AMOUNT = "[total_stock_out_amount]" ;

        /// <summary>
        /// 期末金额总计
        /// </summary>
        public const string FIELD_TOTAL_END_AMOUNT = "[total_end_amount]" ;

        /// <summary>
        /// 域[unit_cost]成本单价
        /// </summary>
        public const string FIELD_UNIT_COST = "[unit_cost]" ;

        /// <summary>
        /// 域[cost_amount]成本金额
        /// </summary>
        public const string FIELD_COST_AMOUNT = "[cost_amount]" ;

        /// <summary>
        /// 域[gross_profit]毛利
        /// </summary>
        public const string FIELD_GROSS_PROFIT = "[gross_profit]" ;

        /// <summary>
        /// 域[gross_profit_rate]毛利率
        /// </summary>
        public const string FIELD_GROSS_PROFIT_RATE = "[gross_profit_rate]" ;

        /// <summary>
        /// 域[total_cost]成本总计
        /// </summary>
        public const string FIELD_TOTAL_COST = "[total_cost]" ;

        /// <summary>
        /// 域[total_gross_profit]毛利总计
        /// </summary>
        public const string FIELD_TOTAL_GROSS_PROFIT = "[total_gross_profit]" ;

        /// <summary>
        /// 域[total_gross_profit_rate]毛利率总计
        /// </summary>
        public const string FIELD_TOTAL_GROSS_PROFIT_RATE = "[total_gross_profit_rate]" ;

        /// <summary>
        /// 域[total_net_profit]净利润总计
        /// </summary>
        public const string FIELD_TOTAL_NET_PROFIT = "[total_net_profit]" ;

        /// <summary>
        /// 域[goods_location] 商品所在储位
        /// </summary>
        public const string FIELD_GOODS_LOCATION = "[goods_location]" ;

        /// <summary>
        /// 域[remark] 单据的备注
        /// </summary>
        public const string FIELD_REMARK = "[remark]" ;

        /// <summary>
        /// 域[udf1] 自定义1
        /// </summary>
        public const string FIELD_UDF1 = "[udf1]" ;

        /// <summary>
        /// 域[udf2] 自定义2
        /// </summary>
        public const string FIELD_UDF2 = "[udf2]" ;

        /// <summary>
        /// 域[udf3] 自定义3
        /// </summary>
        public const string FIELD_UDF3 = "[udf3]" ;

        /// <summary>
        /// 域[udf4] 自定义4
        /// </summary>
        public const string FIELD_UDF4 = "[udf4]" ;

        /// <summary>
        /// 域[udf5] 自定义5
        /// </summary>
        public const string FIELD_UDF5 = "[udf5]" ;
        /// <summary>
        /// 领域[UDF1] {0}
        /// </summary>
        public const string FIELD_UDF1_TITLE = "自定义1" ;
        /// <summary>
        /// 领域[UDF2] {0}
        /// </summary>
        public const string FIELD_UDF2_TITLE = "自定义2" ;
        /// <summary>
        /// 领域[UDF3] {0}
        /// </summary>
        public const string FIELD_UDF3_TITLE = "自定义3" ;
        /// <summary>
        /// 领域[UDF4] {0}
        /// </summary>
        public const string FIELD_UDF4_TITLE = "自定义4" ;
        /// <summary>
        /// 领域[UDF5] {0}
        /// </summary>
        public const string FIELD_UDF5_TITLE = "自定义5" ;
        /// <summary>
        /// 域[total_inventory] (不含税/未标记)合计库存
        /// </summary>
        public const string FIELD_TOTAL_INVENTORY = "[total_inventory]" ;

        /// <summary>
        /// 域[total_qty] 商品数量总计
        /// </summary>
        public const string FIELD_TOTAL_QTY = "[total_qty]" ;

        /// <summary>
        /// 域[total_doc] 单据金额总计（按应收款计算）
        /// </summary>
        public const string FIELD_TOTAL_DOC = "[total_doc]" ;

        /// <summary>
        /// 域[total_number] 商品行数总计
        /// </summary>
        public const string FIELD_TOTAL_NUMBER = "[total_number]" ;

        /// <summary>
        /// 域[discount_rate] 整单折扣率
        /// </summary>
        public const string FIELD_DISCOUNT_RATE = "[discount_rate]" ;

        /// <summary>
        /// 域[discount] 整单折扣金额
        /// </summary>
        public const string FIELD_DISCOUNT = "[discount]" ;

        /// <summary>
        /// 域[subtotal] 小计【含税/未标记小计）
        /// </summary>
        public const string FIELD_SUBTOTAL = "[subtotal]" ;

        /// <summary>
        /// 域[other_fees] 其它费用
        /// </summary>
        public const string FIELD_OTHER_FEES = "[other_fees]" ;

        /// <summary>
        /// 域[total_amount] [含税/未标记]合计应收
        /// </summary>
        public const string FIELD_TOTAL_AMOUNT = "[total_amount]" ;

        /// <summary>
        /// 域[adjustment] 本次调整金额
        /// </summary>
        public const string FIELD_ADJUSTMENT = "[adjustment]" ;

        /// <summary>
        /// 域[total_amount_dis] 可自定义总金额(可部分调整商品金额,容许负数)
        /// </summary>
        public const string FIELD_TOTAL_AMOUNT_DIS = "[total_amount_dis]" ;

        /// <summary>
        /// 域[total_original_amount] 商品原价总计
        /// </summary>
        public const string FIELD_TOTAL_ORIGINAL_AMOUNT = "[total_original_amount]" ;

        /// <summary>
        /// 域[total_discount] 本单据中折扣总额
        /// </summary>
        public const string FIELD_TOTAL_DISCOUNT = "[total_discount]" ;

        /// <summary>
        /// 域[total_subtotal] 本单据中小计
        /// </summary>
        public const string FIELD_TOTAL_SUBTOTAL = "[total_subtotal]" ;

        /// <summary>
        /// 域[total_this_collection] 本次收款总计
        /// </summary>
        public const string FIELD_TOTAL_THIS_COLLECTION = "[total_this_collection]" ;

        /// <summary>
        /// 域[sales revenue] 销售收入
        /// </summary>
        public const string FIELD_SALES_REVENUE = "[sales revenue]" ;

        /// <summary>
        /// 域[total_sales_revenue] 销售收入总计
        /// </summary>
        public const string FIELD_TOTAL_SALES_REVENUE = "[total_sales_revenue]" ;

        /// <summary>
        /// 域[grand_total] 单据总金额
        /// </summary>
        public const string FIELD_GRAND_TOTAL = "[grand_total]" ;
        /// <summary>
        /// 域 [grand_total_after_disc] 单据总金额（折后）
        /// </summary>
        public const string FIELD_GRAND_TOTAL_AFTER_DISC = "[grand_total_after_disc]" ;

        /// <summary>
        /// 域[amount_in_words] 单据总金额（大写）
        /// </summary>
        public const string FIELD_AMOUNT_IN_WORDS = "[amount_in_words]" ;
        /// <summary>
        /// 域[amount_in_words_en] 单据总金额（大写英文）
        /// </summary>
        public const string FIELD_AMOUNT_IN_WORDS_EN = "[amount_in_words_en]" ;

        /// <summary>
        /// 域[this_collection] 本次收款
        /// </summary>
        public const string FIELD_THIS_COLLECTION = "[this_collection]" ;

        /// <summary>
        /// 域[due_added] 新增欠(欠类型单据)新增欠款金额,应付和应收时要注意
        /// </summary>
        public const string FIELD_DUE_ADDED = "[due_added]" ;

        /// <summary>
        /// 域[due_beginning] 客户期初欠款
        /// </summary>
        public const string FIELD_DUE_BEGINNING = "[due_beginning]" ;

        /// <summary>
        /// 域[due_balance] 新增后变为多少欠款
        /// </summary>
        public const string FIELD_DUE_BALANCE = "[due_balance]" ;

        /// <summary>
        /// 域[amount_received] 领款/存款//预收 领/存/收（预收款的金额）
        /// </summary>
        public const string FIELD_AMOUNT_RECEIVED = "[amount_received]" ;

        /// <summary>
        /// 域[change] 找零
        /// </summary>
        public const string FIELD_CHANGE = "[change]" ;

        /// <summary>
        /// 域[net_received] 领款/存款/预收 领/存/收（预收款的金额）
        /// </summary>
        public const string FIELD_NET_RECEIVED = "[net_received]" ;

        /// <summary>
        /// 域[this_payment] 本次付款金额
        /// </summary>
        public const string FIELD_THIS_PAYMENT = "[this_payment]" ;

        /// <summary>
        /// 域[total_paid] 本次实付金额
        /// </summary>
        public const string FIELD_TOTAL_PAID = "[total_paid]" ;

        /// <summary>
        /// 域[total_added] 新增欠(欠类型单据的合计新增欠)
        /// </summary>
        private const string FIELD_TOTAL_ADDED = "[total_added]" ;

        /// <summary>
        /// 域[total_due] 新增欠后的欠款总额
        /// </summary>
        private const string FIELD_TOTAL_DUE = "[total_due]" ;

        /// <summary>
        /// 域[beginning]期初余额，本域使用余额
        /// </summary>
        public const string FIELD_BEGINNING = "[beginning]" ;

        /// <summary>
        /// 域[debit] 借方
        /// </summary>
        public const string FIELD_DEBIT = "[debit]" ;

        /// <summary>
        /// 域[credit] 贷方
        /// </summary>
        public const string FIELD_CREDIT = "[credit]" ;

        /// <summary>
        /// 域[balance] 余额
        /// </summary>
        public const string FIELD_BALANCE = "[balance]" ;

        /// <summary>
        /// 域[beginning_balance] 期初余额
        /// </summary>
        public const string FIELD_BEGINNING_BALANCE = "[beginning_balance]" ;

        /// <summary>
        /// 域[total_beginning] 期初余额合计
        /// </summary>
        public const string FIELD_TOTAL_BEGINNING = "[total_beginning]" ;

        /// <summary>
        /// 域[closing_balance] 期末结余
        /// </summary>
        public const string FIELD_CLOSING_BALANCE = "[closing_balance]" ;

        /// <summary>
        /// 域[total_credit] 贷方总计
        /// </summary>
        public const string FIELD_TOTAL_CREDIT = "[total_credit]" ;

        /// <summary>
        /// 域[total_debit] 借方总计
        /// </summary>
        public const string FIELD_TOTAL_DEBIT = "[total_debit]" ;

        /// <summary>
        /// excel单元格默认居左
        /// </summary>
        public const int ALIGNMENT_LEFT = 1 ;

        /// <summary>
        /// excel单元格居中
        /// </summary>
        public const int ALIGNMENT_CENTER = 2 ;

        /// <summary>
        /// excel单元格居右
        /// </summary>
        public const int ALIGNMENT_RIGHT = 3 ;

        /// <summary>
        /// 域[deposit]存款
        /// </summary>
        public const string FIELD_DEPOSIT = "[deposit]" ;

        /// <summary>
        /// 域[deposit_deduction]存款扣除
        /// </summary>
        public const string FIELD_DEPOSIT_DEDUCTION = "[deposit_deduction]" ;

        /// <summary>
        /// 域[settlement_account]结算账户
        /// </summary>
        public const string FIELD_SETTLEMENT_ACCOUNT = "[settlement_account]" ;

        /// <summary>
        /// 域[payment_type]付款方式
        /// </summary>
        public const string FIELD_PAYMENT_TYPE = "[payment_type]" ;

        /// <summary>
        /// 域[transaction_time]往来时间
        /// </summary>
        public const string FIELD_TRANSACTION_TIME = "[transaction_time]" ;

        /// <summary>
        /// 域[this_debt]本次欠款/预付款
        /// </summary>
        public const string FIELD_THIS_DEBT = "[this_debt]" ;

        /// <summary>
        /// 域[total_debt]往来欠款总额
        /// </summary>
        public const string FIELD_TOTAL_DEBT = "[total_debt]" ;

        /// <summary>
        /// 域[desc]描述
        /// </summary>
        public const string FIELD_DESC = "[desc]" ;

        /// <summary>
        /// 域[notes]备注
        /// </summary>
        public const string FIELD_NOTES = "[notes]" ;

        /// <summary>
        /// 域[length]长
        /// </summary>
        public const string FIELD_LENGTH = "[length]" ;

        /// <summary>
        /// 域[width]宽
        /// </summary>
        public const string FIELD_WIDTH = "[width]" ;

        /// <summary>
        /// 域[height]高
        /// </summary>
        public const string FIELD_HEIGHT = "[height]" ;

        /// <summary>
        /// 域[created_by] 创建人
        /// </summary>
        public const string FIELD_CREATED_BY = "[created_by]" ;
        /// <summary>
        /// 域[handled_by] 经手人
        /// </summary>
        public const string FIELD_HANDLED_BY = "[handled_by]" ;

        /// <summary>
        /// 域[modified_by] 修改人
        /// </summary>
        public const string FIELD_MODIFIED_BY = "[modified_by]" ;

        /// <summary>
        /// 域[received_from] 领款人/存款人
        /// </summary>
        public const string FIELD_RECEIVED_FROM = "[received_from]" ;

        /// <summary>
        /// 域[prepared_by] 领款人/存款人/制单人
        /// </summary>
        public const string FIELD_PREPARED_BY = "[prepared_by]" ;

        /// <summary>
        /// 域[statement_date]对账单日期
        /// </summary>
        public const string FIELD_STATEMENT_DATE = "[statement_date]" ;

        /// <summary>
        /// 域[year] 年份
        /// </summary>
        public const string FIELD_YEAR = "[year]" ;

        /// <summary>
        /// 域 [ar_of_jan] 1月应收
        /// </summary>
        private const string FIELD_AR_OF_JAN = "[ar_of_jan]" ;

        /// <summary>
        /// 域 [ar_of_feb] 2月应收
        /// </summary>
        private const string FIELD_AR_OF_FEB = "[ar_of_feb]" ;

        /// <summary>
        /// 域 [ar_of_mar] 3月应收
        /// </summary>
        private const string FIELD_AR_OF_MAR = "[ar_of_mar]" ;

        /// <summary>
        /// 域 [ar_of_apr] 4月应收
        /// </summary>
        private const string FIELD_AR_OF_APR = "[ar_of_apr]" ;

        /// <summary>
        /// 域 [ar_of_may] 5月应收
        /// </summary>
        private const string FIELD_AR_OF_MAY = "[ar_of_may]" ;

        /// <summary>
        /// 域 [ar_of_jun] 6月应收
        /// </summary>
        private const string FIELD_AR_OF_JUN = "[ar_of_jun]" ;

        /// <summary>
        /// 域 [ar_of_jul] 7月应收
        /// </summary>
        private const string FIELD_AR_OF_JUL = "[ar_of_jul]" ;

        /// <summary>
        /// 域 [ar_of_aug] 8月应收
        /// </summary>
        private const string FIELD_AR_OF_AUG = "[ar_of_aug]" ;

        /// <summary>
        /// 域 [ar_of_sep] 9月应收
        /// </summary>
        private const string FIELD_AR_OF_SEP = "[ar_of_sep]" ;

        /// <summary>
        /// 域 [ar_of_oct] 10月应收
        /// </summary>
        private const string FIELD_AR_OF_OCT = "[ar_of_oct]" ;

        /// <summary>
        /// 域 [ar_of_nov] 11月应收
        /// </summary>
        private const string FIELD_AR_OF_NOV = "[ar_of_nov]" ;

        /// <summary>
        /// 域 [ar_of_dec] 12月应收
        /// </summary>
        private const string FIELD_AR_OF_DEC = "[ar_of_dec]" ;

        /// <summary>
        /// 域 [ap_of_jan] 1月应付
        /// </summary>
        private const string FIELD_AP_OF_JAN = "[ap_of_jan]" ;

        /// <summary>
        /// 域 [ap_of_feb] 2月应付
        /// </summary>
        private const string FIELD_AP_OF_FEB = "[ap_of_feb]" ;

        /// <summary>
        /// 域 [ap_of_mar] 3月应付
        /// </summary>
        private const string FIELD_AP_OF_MAR = "[ap_of_mar]" ;

        /// <summary>
        /// 域 [ap_of_apr] 4月应付
        /// </summary>
        private const string FIELD_AP_OF_APR = "[ap_of_apr]" ;

        /// <summary>
        /// 域 [ap_of_may] 5月应付
        /// </summary>
        private const string FIELD_AP_OF_MAY = "[ap_of_may]" ;

        /// <summary>
        /// 域 [ap_of_jun] 6月应付
        /// </summary>
        private const string FIELD_AP_OF_JUN = "[ap_of_jun]" ;

        /// <summary>
        /// 域 [ap_of_jul] 7月应付
        /// </summary>
        private const string FIELD_AP_OF_JUL = "[ap_of_jul]" ;

        /// <summary>
        /// 域 [ap_of_aug] 8月应付
        /// </summary>
        private const string FIELD_AP_OF_AUG = "[ap_of_aug]" ;

        /// <summary>
        /// 域 [ap_of_sep] 9月应付
        /// </summary>
        private const string FIELD_AP_OF_SEP = "[ap_of_sep]" ;

        /// <summary>
        /// 域 [ap_of_oct] 10月应付
        /// </summary>
        private const string FIELD_AP_OF_OCT = "[ap_of_oct]" ;

        /// <summary>
        /// 域 [ap_of_nov] 11月应付
        /// </summary>
        private const string FIELD_AP_OF_NOV = "[ap_of_nov]" ;

        /// <summary>
        /// 域 [ap_of_dec] 12月应付
        /// </summary>
        private const string FIELD_AP_OF_DEC = "[ap_of_dec]" ;

        /// <summary>
        /// 域 [supplier_code] 供应商编码
        /// </summary>
        private const string FIELD_SUPPLIER_CODE = "[supplier_code]" ;

        /// <summary>
        /// 域 [supplier_name]供应商名称
        /// </summary>
        private const string FIELD_SUPPLIER_NAME = "[supplier_name]" ;

        /// <summary>
        /// 域 [supplier_contact] 供应商联系人
        /// </summary>
        private const string FIELD_SUPPLIER_CONTACT = "[supplier_contact]" ;

        /// <summary>
        /// 域 [supplier_tel] 供应商电话
        /// </summary>
        private const string FIELD_SUPPLIER_TEL = "[supplier_tel]" ;

        /// <summary>
        /// 域 [supplier_fax] 供应商传真
        /// </summary>
        private const string FIELD_SUPPLIER_FAX = "[supplier_fax]" ;

        /// <summary>
        /// 域 [supplier_mobile] 供应商手机号
        /// </summary>
        private const string FIELD_SUPPLIER_MOBILE = "[supplier_mobile]" ;

        /// <summary>
        /// 域 [supplier_email] 供应商邮箱
        /// </summary>
        private const string FIELD_SUPPLIER_EMAIL = "[supplier_email]" ;

        /// <summary>
        /// 域 [supplier_address] 供应商地址
        /// </summary>
        private const string FIELD_SUPPLIER_ADDRESS = "[supplier_address]" ;

        /// <summary>
        /// 域 [supplier_remark] 供应商备注
        /// </summary>
        private const string FIELD_SUPPLIER_REMARK = "[supplier_remark]" ;

        /// <summary>
        /// 域 [ship_date] 发货日期
        /// </summary>
        private const string FIELD_SHIP_DATE = "[ship_date]" ;

        /// <summary>
        /// 域 [buyer] 采购员
        /// </summary>
        private const string FIELD_BUYER = "[buyer]" ;

        /// <summary>
        /// 域 [total_records] 总记录数，如总计有几笔记录
        /// </summary>
        public const string FIELD_TOTAL_RECORDS = "[total_records]" ;

        /// <summary>
        /// 域 [total_rows] 总行数(不等于总记录数，如发向,进货单 是按单据分组计数的)
        /// </summary>
        public const string FIELD_TOTAL_ROWS = "[total_rows]" ;

        /// <summary>
        /// 域 [inventory] 库存
        /// </summary>
        private const string FIELD_INVENTORY = "[inventory]" ;

        /// <summary>
        /// 域 [purchased_qty] 采购总数
        /// </summary>
        private const string FIELD_PURCHASED_QTY = "[purchased_qty]" ;

        /// <summary>
        /// 域 [deadline] 截止日期
        /// </summary>
        public const string FIELD_DEADLINE = "[deadline]" ;

        /// <summary>
        /// 域 [count] 商品笔数
        /// </summary>
        private const string FIELD_COUNT = "[count]" ;

        /// <summary>
        /// 域 [total_count] 合计商品笔数
        /// </summary>
        private const string FIELD_TOTAL_COUNT = "[total_count]" ;

        /// <summary>
        /// 域 [pl_qty] 数量盈亏
        /// </summary>
        private const string FIELD_PL_QTY = "[pl_qty]" ;

        /// <summary>
        /// 域 [total_pl_qty] 数量盈亏总计
        /// </summary>
        private const string FIELD_TOTAL_PL_QTY = "[total_pl_qty]" ;

        /// <summary>
        /// 域 [pl_amount] 金额盈亏
        /// </summary>
        private const string FIELD_PL_AMOUNT = "[pl_amount]" ;

        /// <summary>
        /// 域 [total_pl_amount] 金额盈亏总计
        /// </summary>
        private const string FIELD_TOTAL_PL_AMOUNT = "[total_pl_amount]" ;

        /// <summary>
        /// 域 [inventory_of_big_unit] 库存数量(大单位显示)
        /// </summary>
        private const string FIELD_INVENTORY_OF_BIG_UNIT = "[inventory_of_big_unit]" ;

        /// <summary>
        /// 域 [purchased_qty_big_unit] 采购总数(大单位)
        /// </summary>
        private const string FIELD_PURCHASED_QTY_BIG_UNIT = "[purchased_qty_big_unit]" ;

        /// <summary>
        /// 域 [total_qty_big_unit] 合计数量(大单位)
        /// </summary>
        private const string FIELD_TOTAL_QTY_BIG_UNIT = "[total_qty_big_unit]" ;

        /// <summary>
        /// 域 [min_inventory] 安全库存/最低库存
        /// </summary>
        private const string FIELD_MIN_INVENTORY = "[min_inventory]" ;

        /// <summary>
        /// 域 [inventory1] 多规格库存1
        /// </summary>
        private const string FIELD_INVENTORY1 = "[inventory1]" ;

        /// <summary>
        /// 域 [inventory2] 多规格库存2
        /// </summary>
        private const string FIELD_INVENTORY2 = "[inventory2]" ;

        /// <summary>
        /// 域 [inventory3] 多规格库存3
        /// </summary>
        private const string FIELD_INVENTORY3 = "[inventory3]" ;

        /// <summary>
        /// 域 [inventory4] 多规格库存4
        /// </summary>
        private const string FIELD_INVENTORY4 = "[inventory4]" ;

        /// <summary>
        /// 域 [inventory5] 多规格库存5
        /// </summary>
        private const string FIELD_INVENTORY5 = "[inventory5]" ;

        /// <summary>
        /// 域 [corresponding_unit] 相应单位（要根据需要单位价格）
        /// </summary>
        private const string FIELD_CORRESPONDING_UNIT = "[corresponding_unit]" ;

        /// <summary>
        /// 域 [increased_qty] 递增数量（进货可连续加，小票打印单据中设置）
        /// </summary>
        private const string FIELD_INCREASED_QTY = "[increased_qty]" ;

        /// <summary>
        /// Declares the user32 ShowWindow call, which changes how the window behind hWnd is shown;
        /// nCmdShow picks the action, and SW_RESTORE (9) below is the value this class keeps for
        /// it. Restoring a minimized window puts it back at its earlier size and place, and
        /// SetForegroundWindow alone does not un-minimize a window. The bool result says whether
        /// the window was visible before the call, not whether the call worked, so false on a
        /// hidden window is normal. SetLastError is not set on this import, so
        /// Marshal.GetLastWin32Error says nothing about this call.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Declares the user32 SetForegroundWindow call, which tries to make the window behind hWnd
        /// the active one and give it keyboard focus. Windows may refuse this when the calling
        /// process is not in the foreground; the call then returns false and may only flash the
        /// taskbar button. A false result leaves the window as it was, so callers must not count on
        /// the window having focus afterwards. As with ShowWindow, SetLastError is not set here, so
        /// no error code can be read back.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Declares the user32 GetWindowThreadProcessId call. It returns the id of the thread that
        /// created the window behind Hwnd and writes that window's process id to PID. For a handle
        /// that is not a valid window the return value is 0, so check it before using PID. Unlike
        /// the two calls above, this one is public and can be used from outside the class. The DLL
        /// name differs in case from the other imports, which changes nothing, since Windows looks
        /// up DLL names without regard to case.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "GetWindowThreadProcessId")]
        public static extern int GetWindowThreadProcessId(IntPtr Hwnd, out int PID);
        #endregion
        /// <summary>
        /// ShowWindow 还原窗口的参数
        /// </summary>
        private const int SW_RESTORE = 9 ;
    }
}
