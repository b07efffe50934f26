namespace seltalor.Util
{
    partial class ExcelHelper
    {
        /// <summary>
        /// First sheet row of data in the shipped import templates. ImportInventoryAdjustmentFromExcel
        /// reads the stock count template from row 5.
        /// </summary>
        public enum StartRowForReadyImportTemplate
        {
            InventoryAdjustment = 5
        }
    }
}
