namespace seltalor.Util
{
    /// <summary>
    /// Both members are strings, so callers convert numeric IDs themselves.
    /// </summary>
    class IDTextClass
    {
        //用于保存 id 和 text 的类，用于combox的绑定源，也可以用于AutoSuggestBox的绑定源
        public string id { get; set; }
        public string text { get; set; }
    }
}
