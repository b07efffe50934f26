using System;
using System.Windows;
using System.Windows.Markup;

namespace seltalor.Class
{
    /// <summary>
    /// {sv:MLField Key=NNNNN}: the language text of the key, as a dynamic resource so it follows gFun.LanguageChange.
    /// </summary>
    public class MLField : MarkupExtension
    {
        public string Key { get; set; }

        public MLField()
        {
        }

        public MLField(string key)
        {
            Key = key;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new DynamicResourceExtension(Key).ProvideValue(serviceProvider);
        }
    }
}
