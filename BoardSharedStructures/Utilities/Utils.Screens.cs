using System.Windows;
using System.Windows.Media;
using BoardSharedStructures;

namespace BoardUtilities
{
    public static partial class Utils
    {
        /// <summary>Lays out the drawn screen when no window shows it, so that images can be made of it and of its controls.</summary>
        public static void InitializeScreenForImageGeneration(Screen screen)
        {
            var page = screen == null ? null : screen.PageDesigner as UIElement;
            if (page == null || VisualTreeHelper.GetParent(page) != null)
                return;
            page.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            page.Arrange(new Rect(page.DesiredSize));
            page.UpdateLayout();
        }
    }
}

namespace BoardUtilities
{
    /// <summary>The name of a property, from an expression that reads it: GetName(() => this.Background) gives "Background".</summary>
    public static class ReflectorDependencyProperty
    {
        public static string GetName<T>(System.Linq.Expressions.Expression<System.Func<T>> property)
        {
            return ((System.Linq.Expressions.MemberExpression)property.Body).Member.Name;
        }
    }

    /// <summary>Shows an enumeration value by its [Description] (its name when it has none).</summary>
    public class EnumValueDescriptionConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is System.Enum ? ((System.Enum)value).GetDescription() : value;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
