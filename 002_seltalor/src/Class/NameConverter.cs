/*
 * Three WPF value converters that ignore the target type, parameter and culture and return the
 * incoming value unchanged in both directions.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace seltalor.Class
{
    // InventoryAdjustmentList.xaml declares these three converters but binds none of them, so each passes the value through.
    public class NameConverter : IValueConverter
    {
        /// <summary>
        /// Convert and ConvertBack on all three classes return the same object, so a binding that
        /// uses any of them behaves as if it had no converter.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }

    public class NameConverterForAssemblyQty : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }

    public class NameConverterForQty : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
