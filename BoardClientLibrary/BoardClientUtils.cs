using System;
using System.Windows;
using System.Windows.Media;

namespace BoardClientLibrary
{
    public static partial class BoardClientUtils
    {
        /// <summary>The nearest element of the given type above the element in the visual tree; null when there is none.</summary>
        public static DependencyObject FindVisualParent(DependencyObject element, Type type)
        {
            for (var parent = element == null ? null : VisualTreeHelper.GetParent(element); parent != null; parent = VisualTreeHelper.GetParent(parent))
                if (type.IsInstanceOfType(parent))
                    return parent;
            return null;
        }

        /// <summary>Keeps the window holding the element on the screen's work area (the add-in's host places its own).</summary>
        public static void ResizeContainer(FrameworkElement element, bool isOfficeAddIn)
        {
            var window = Window.GetWindow(element);
            if (window == null || isOfficeAddIn)
                return;
            var area = SystemParameters.WorkArea;
            window.Width = Math.Min(window.ActualWidth, area.Width);
            window.Height = Math.Min(window.ActualHeight, area.Height);
            window.Left = Math.Max(area.Left, Math.Min(window.Left, area.Right - window.Width));
            window.Top = Math.Max(area.Top, Math.Min(window.Top, area.Bottom - window.Height));
        }
    }
}
