namespace seltalor.GoodsFolder
{
    /// <summary>
    /// A spec type shown as a check box on the goods edit page. GridColNo is the spec column
    /// (1-3) of the variant grid the type fills, 0 while it fills none.
    /// </summary>
    public class SpecTypeClass
    {
        public string SpecTypeID { get; set; }
        public string SpecTypeName { get; set; }
        public bool IsChecked { get; set; }
        public int GridColNo { get; set; }
    }

    /// <summary>
    /// A spec value of a spec type, shown as a check box on the goods edit page.
    /// </summary>
    public class SpecClass
    {
        public int SN { get; set; }
        public string SpecTypeID { get; set; }
        public string SpecTypeName { get; set; }
        public string SpecID { get; set; }
        public string SpecName { get; set; }
        public bool IsChecked { get; set; }
    }
}
