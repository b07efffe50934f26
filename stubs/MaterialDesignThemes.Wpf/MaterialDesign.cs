// Stand-in for the MaterialDesignThemes.Wpf package (not served here): PackIcon, PopupBox and HintAssist,
// with only the members and icon kinds that the program's XAML and code use.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    public enum PackIconKind
    {
        ArrowLeft, Cart, CashMultiple, ChevronDoubleLeft, ChevronDoubleRight, ChevronLeft, ChevronRight,
        Cog, Menu, PageSearch, Truck, Warehouse
    }

    /// <summary>An icon drawn as its kind's name, in place of the package's vector glyphs.</summary>
    public class PackIcon : Control
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(PackIconKind), typeof(PackIcon), new PropertyMetadata(default(PackIconKind)));

        public PackIconKind Kind
        {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        static PackIcon()
        {
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(nameof(Kind)) { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
            TemplateProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(new ControlTemplate(typeof(PackIcon)) { VisualTree = text }));
        }
    }

    /// <summary>A toggle button that opens its content in a popup.</summary>
    [ContentProperty(nameof(PopupContent))]
    public class PopupBox : ContentControl
    {
        private readonly Popup mPopup = new Popup { Placement = PlacementMode.Bottom };
        private readonly ToggleButton mToggle = new ToggleButton { Content = "..." };

        public PopupBox()
        {
            mPopup.PlacementTarget = mToggle;
            mToggle.Checked += (s, e) => IsPopupOpen = true;
            mToggle.Unchecked += (s, e) => IsPopupOpen = false;
            mPopup.Closed += (s, e) => mToggle.IsChecked = false;
            var panel = new Grid();
            panel.Children.Add(mToggle);
            panel.Children.Add(mPopup);
            Content = panel;
        }

        public object PopupContent
        {
            get => mPopup.Child;
            set => mPopup.Child = value as UIElement ?? new ContentControl { Content = value };
        }

        public bool StaysOpen
        {
            get => mPopup.StaysOpen;
            set => mPopup.StaysOpen = value;
        }

        /// <summary>
        /// These are plain properties here, but dependency properties in the package, so XAML
        /// cannot bind to IsPopupOpen, StaysOpen or PopupContent in this stub.
        /// </summary>
        public bool IsPopupOpen
        {
            get => mPopup.IsOpen;
            set { mPopup.IsOpen = value; mToggle.IsChecked = value; }
        }
    }

    /// <summary>The watermark text of an input box, as an attached property.</summary>
    public static class HintAssist
    {
        public static readonly DependencyProperty HintProperty = DependencyProperty.RegisterAttached(
            "Hint", typeof(object), typeof(HintAssist), new PropertyMetadata(null, OnHintChanged));

        public static void SetHint(DependencyObject element, object value) => element.SetValue(HintProperty, value);

        public static object GetHint(DependencyObject element) => element.GetValue(HintProperty);

        private static void OnHintChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The hint becomes the element's tooltip and replaces any tooltip set before, while
            // the package draws it as a watermark inside the box.
            if (d is FrameworkElement fe)
                fe.ToolTip = e.NewValue;
        }
    }
}
