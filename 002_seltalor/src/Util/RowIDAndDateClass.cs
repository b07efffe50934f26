namespace seltalor.Util
{
    /// <summary>
    /// Row id and voucher date of the first receipt line found for a goods item.
    /// </summary>
    class RowIDAndDateClass
    {
        public string RowID { get; set; }
        public string Date { get; set; }
    }
}
