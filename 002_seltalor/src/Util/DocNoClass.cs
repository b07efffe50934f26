namespace seltalor.Util
{
    /// <summary>
    /// Highest document number per owner, document type and year, kept in memory by the payment
    /// repairs of DBClass; IsNew marks the entries still to be written to voucher_no.
    /// </summary>
    public class DocNoClass
    {
        public int OwnerID { get; set; }
        public int DocTypeID { get; set; }
        public int Year { get; set; }
        public int MaxNo { get; set; }
        public int UserID { get; set; }
        public bool IsNew { get; set; }
    }
}
