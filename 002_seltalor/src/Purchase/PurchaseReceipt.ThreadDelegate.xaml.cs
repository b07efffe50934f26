/*
 * Declares, inside the PurchaseReceipt control, a private delegate type for methods that take and
 * return nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Drawing.Imaging;
using System.Windows.Media.Animation;

namespace seltalor.Purchase
{
    /// <summary>
    /// Interaction logic for PurchaseReceipt.xaml
    /// </summary>
    public partial class PurchaseReceipt : UserControl
    {
        /// <summary>
        /// Any parameterless void method can be wrapped in this delegate type.
        /// </summary>
        private delegate void ThreadDelegate();
    }
}
