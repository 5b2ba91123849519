/*
 * Picks a relationship icon template for a grid column in a multi-binding whose values are the
 * column, the element holding the templates, and the model. Only tr columns can show
 * ParentTemplate or ChildTemplate, which are found by matching the column ID against the model's
 * relationship pairs. Every other case gets NoneTemplate.
 */
namespace ValetUI
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Controls;
    using System.Windows.Resources;
    using BoardClientLibrary.Valet;

    using DevExpress.Xpf.Grid;
    using DevExpress.Xpf.Editors;
    using ValetSharedStructures.TYPES_VLT;

    public class RelationshipToImageConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ValetColumn col = (ValetColumn)values[0];
            FrameworkElement element = (FrameworkElement)values[1];
            ValetModel model = (ValetModel)values[2];

            if (col.Type == ColTypeEnum.tr)
            {
                // Parent is tested first, so a column that is the parent in one pair and the child
                // in another shows ParentTemplate.
                if (model.RelationshipPairs.FirstOrDefault(x => x.Parent.ID == col.ID) != null)
                {
                    return (element.FindResource("ParentTemplate") as ControlTemplate);
                }
                else if (model.RelationshipPairs.FirstOrDefault(x => x.Child.ID == col.ID) != null)
                {
                    return (element.FindResource("ChildTemplate") as ControlTemplate);
                }
                else
                {
                    return (element.FindResource("NoneTemplate") as ControlTemplate);
                }
            }

            return (element.FindResource("NoneTemplate") as ControlTemplate);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Don't need
            throw new NotImplementedException();
        }
    }
}
