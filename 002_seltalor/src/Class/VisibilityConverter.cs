using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace seltalor.Class
{
    // 1 (or true) shows the element, anything else collapses it; the grids bind int flags such as is_visible_view_icon.
    public class VisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && (value.ToString() == "1" || true.Equals(value)))
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
