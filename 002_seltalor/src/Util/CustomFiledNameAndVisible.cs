/*
 * Holds five custom column names, each with its own visibility flag, paired by number. For
 * example, name2 goes with is_visible2. The class carries data only.
 */
namespace seltalor.Util
{
    /// <summary>
    /// 序时簿的自定义字段
    /// </summary>
    public class CustomFiledNameAndVisible
    {
        public string  name1 { get; set; }
        public string  name2 { get; set; }
        public string  name3 { get; set; }
        public string  name4 { get; set; }
        public string  name5 { get; set; }
        public bool  is_visible1 { get; set; }
        public bool  is_visible2 { get; set; }
        public bool  is_visible3 { get; set; }
        public bool  is_visible4 { get; set; }
        public bool  is_visible5 { get; set; }
    }
}
