/*
 * Picks a data template by item kind: IGroup items get the GroupTemplate resource, other IItem
 * values get ElementTemplate, and anything else gets null.
 */
using System.Windows.Controls;
using System.Windows;
using BoardSharedStructures.Grouping;

namespace TelriVio.TreeListView
{
    public class TreeViewItemTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            string attribute;

            // This check comes before the IItem check, so an object that implements both
            // interfaces gets the group template.
            if (item is IGroup)
            {
                attribute = "GroupTemplate";
            }
            else if(item is IItem)
            {
                attribute = "ElementTemplate";
            }
            else
            {
                return null;
            }

            
            return (DataTemplate)((FrameworkElement)container).FindResource(attribute);
        }
    }
}
