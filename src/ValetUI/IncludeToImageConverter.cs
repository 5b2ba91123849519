/*
 * Chooses the icon template for an entity's include flag in a multi-binding. The first value is
 * the flag and the second is the element whose resources hold IncludedTemplate and
 * ExcludedTemplate. A missing key makes FindResource throw, and a resource that is not a
 * ControlTemplate yields null.
 */
namespace ValetUI
{
    using System;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Controls;
    using System.Windows.Resources;
    using BoardClientLibrary.Valet;

    using DevExpress.Xpf.Grid;
    using DevExpress.Xpf.Editors;
    using ValetSharedStructures.TYPES_VLT;

    public class IncludeToImageConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool include = (bool)values[0];
            FrameworkElement element = (FrameworkElement)values[1];

            if (include)
            {
                return (element.FindResource("IncludedTemplate") as ControlTemplate);
            }
            else
            {
                return (element.FindResource("ExcludedTemplate") as ControlTemplate);
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Don't need
            throw new NotImplementedException();
        }
    }
}
