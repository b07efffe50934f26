/*
 * Holds license and feature settings: activation and local-trial flags, company name, activation
 * and after-sales times as plain strings, machine and licence codes, an edition type, and integer
 * fields named for individual feature permissions such as purchase shipping, inventory alert and
 * taxed price.
 */
namespace seltalor.Util
{
    class LicenseClass
    {
        public int IsActived { get; set; }
        public int IsLocalTrial { get; set; }
        public string CompanyName { get; set; }
        public string ActivatedTime { get; set; }
        public string AfterSalesServiceTime { get; set; }//售后服务时间
        public string MachineCode { get; set; }
        public string LicenceCode { get; set; }
        public int EditionType { get; set; }
        public int CanUsePurchaseShipping { get; set; }
        public int CanUseInventoryAlert { get; set; }
        public int CanUseTaxedPrice { get; set; }

        public int CanUsePickup { set; get; }//采购协同
        public int OfflineAuth { set; get; }//是否能离线授权
        public int CanUseMultiProductPic { set; get; }//是否能多张商品图片
        public int CanUseSmallChange { set; get; }//是否能零钱功能
    }
}
