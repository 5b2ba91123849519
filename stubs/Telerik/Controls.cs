// Stand-in for the Telerik WPF base controls (vendor library not served by any registry): XAML namespace map, routed event args, tab control, themes and tree helpers.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.Navigation")]

namespace Telerik.Windows
{
    /// <summary>
    /// Base of the routed event args that these controls raise.
    /// </summary>
    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }
    }

    /// <summary>
    /// Tells when a pressed mouse has moved far enough to start a drag.
    /// </summary>
    internal static class DragGesture
    {
        internal static bool Started(Point pressed, Point current)
        {
            return Math.Abs(current.X - pressed.X) >= SystemParameters.MinimumHorizontalDragDistance
                || Math.Abs(current.Y - pressed.Y) >= SystemParameters.MinimumVerticalDragDistance;
        }
    }
}

namespace Telerik.Windows.Controls
{
    public class RadTabControl : TabControl
    {
    }

    /// <summary>
    /// A set of resources that StyleManager merges into the element it is set on.
    /// </summary>
    [TypeConverter(typeof(ThemeConverter))]
    public class Theme
    {
        protected internal Theme()
        {
            Resources = new ResourceDictionary();
        }

        internal ResourceDictionary Resources { get; }
    }

    /// <summary>
    /// Makes the window and control backgrounds of the element transparent.
    /// </summary>
    public class TransparentTheme : Theme
    {
        public TransparentTheme()
        {
            Resources[SystemColors.WindowBrushKey] = Brushes.Transparent;
            Resources[SystemColors.ControlBrushKey] = Brushes.Transparent;
        }
    }

    /// <summary>
    /// Turns a theme name written in XAML, such as "Office_Blue", into its theme.
    /// </summary>
    public class ThemeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            switch (value as string)
            {
                case "Office_Blue":
                    var theme = new Theme();
                    var lightBlue = new SolidColorBrush(Color.FromRgb(0xD5, 0xE4, 0xF2));
                    theme.Resources[SystemColors.ControlBrushKey] = lightBlue;
                    theme.Resources[SystemColors.MenuBarBrushKey] = lightBlue;
                    theme.Resources[SystemColors.HighlightBrushKey] = new SolidColorBrush(Color.FromRgb(0x3D, 0x7B, 0xC4));
                    return theme;
                case "Transparent":
                    return new TransparentTheme();
                default:
                    return base.ConvertFrom(context, culture, value);
            }
        }
    }

    public static class StyleManager
    {
        public static readonly DependencyProperty ThemeProperty = DependencyProperty.RegisterAttached(
            "Theme", typeof(Theme), typeof(StyleManager), new PropertyMetadata(null, OnThemeChanged));

        public static Theme GetTheme(DependencyObject element)
        {
            return (Theme)element.GetValue(ThemeProperty);
        }

        public static void SetTheme(DependencyObject element, Theme value)
        {
            element.SetValue(ThemeProperty, value);
        }

        private static void OnThemeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as FrameworkElement;
            if (element == null)
            {
                return;
            }

            if (e.OldValue != null)
            {
                element.Resources.MergedDictionaries.Remove(((Theme)e.OldValue).Resources);
            }

            if (e.NewValue != null)
            {
                element.Resources.MergedDictionaries.Add(((Theme)e.NewValue).Resources);
            }
        }
    }

    public static class ParentOfTypeExtensions
    {
        /// <summary>
        /// The nearest ancestor of the element, in the visual tree or else the logical tree, that is a T.
        /// </summary>
        public static T ParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            for (var parent = GetParent(element); parent != null; parent = GetParent(parent))
            {
                if (parent is T found)
                {
                    return found;
                }
            }

            return null;
        }

        internal static DependencyObject GetParent(DependencyObject element)
        {
            if (element is Visual || element is Visual3D)
            {
                return VisualTreeHelper.GetParent(element) ?? LogicalTreeHelper.GetParent(element);
            }

            return LogicalTreeHelper.GetParent(element);
        }
    }
}
