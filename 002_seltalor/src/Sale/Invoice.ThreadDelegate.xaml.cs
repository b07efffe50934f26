/*
 * Adds a nested parameterless, void-returning delegate type to the partial Invoice user control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Printing;
using System.Windows.Xps.Packaging;
using System.Windows.Documents.Serialization;
using System.Windows.Threading;

namespace seltalor.Sale
{
    public partial class Invoice : UserControl
    {
        /// <summary>
        /// Any instance or static method taking no arguments and returning nothing converts to this
        /// type.
        /// </summary>
        delegate void ThreadDelegate();
    }
}
