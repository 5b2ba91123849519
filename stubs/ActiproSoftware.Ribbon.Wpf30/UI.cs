// Stand-in for the Actipro ribbon ScreenTipService (vendor library not served by any registry): an attached screen tip header shown as the tooltip.
using System.Windows;

namespace ActiproSoftware.Windows.Controls.Ribbon.UI
{
    public static class ScreenTipService
    {
        public static readonly DependencyProperty ScreenTipHeaderProperty = DependencyProperty.RegisterAttached(
            "ScreenTipHeader", typeof(object), typeof(ScreenTipService), new FrameworkPropertyMetadata(null, OnScreenTipHeaderChanged));

        private static void OnScreenTipHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as FrameworkElement;
            if (element != null)
            {
                element.ToolTip = e.NewValue;
            }
        }
    }
}
