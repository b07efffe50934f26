using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace seltalor.Util
{
    public static class ReadOnlyHelper
    {
        /// <summary>
        /// Walks the logical tree under parent, so it also works before the view is shown. Text
        /// boxes and grids become read-only, other inputs are disabled; plain buttons are left alone.
        /// </summary>
        public static void SetReadOnlyMode(DependencyObject parent, bool blnReadOnly)
        {
            if (parent == null) return;

            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                if (child is TextBoxBase txt)
                {
                    txt.IsReadOnly = blnReadOnly;
                }
                else if (child is DataGrid grd)
                {
                    grd.IsReadOnly = blnReadOnly;
                }
                else if (child is ToggleButton || child is ComboBox || child is PasswordBox || child is DatePicker || child is Slider)
                {
                    ((UIElement)child).IsEnabled = !blnReadOnly;
                }

                if (child is DependencyObject obj)
                {
                    SetReadOnlyMode(obj, blnReadOnly);
                }
            }
        }
    }
}
