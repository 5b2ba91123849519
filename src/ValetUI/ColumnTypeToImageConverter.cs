/*
 * Picks the control template that shows a column's type icon in a multi-binding. The first bound
 * value is the column type and the second is the element whose resources are searched, so the
 * template keys must be reachable from that element. The types cube, tr, td and desc each map to
 * one key, and any other type yields null, which leaves no template.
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

    public class ColumnTypeToImageConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ColTypeEnum colType = (ColTypeEnum)values[0];
            FrameworkElement element = (FrameworkElement)values[1];

            if (colType == ColTypeEnum.cube)
            {
                // FindResource searches upward from the element and throws if no resource has the
                // key. The as cast gives null if the resource found is not a ControlTemplate.
                return (element.FindResource("CubeTemplate") as ControlTemplate);
            }
            else if (colType == ColTypeEnum.tr)
            {
                return (element.FindResource("CodeTemplate") as ControlTemplate);
            }
            else if (colType == ColTypeEnum.td)
            {
                return (element.FindResource("DateTemplate") as ControlTemplate);
            }
            else if (colType == ColTypeEnum.desc)
            {
                return (element.FindResource("DescTemplate") as ControlTemplate);
            }
            return null;
        }

        public object[] ConvertBack(object value,  Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Don't need
            throw new NotImplementedException();
        }
    }
}
