/*
 * Clears a tree view's selection by unselecting the selected item's container, the item itself, or
 * its nearest TreeViewItem visual parent, whichever is found first.
 */
using System.Windows.Controls;
using BoardClientLibrary;
using System.Windows;

namespace TelriVio
{
    public class TreeViewUtils
    {
        public static void UnselectItems(TreeView tw)
        {
            if (tw.SelectedItem == null) return;
            
            // The tree view's own generator only knows top-level items, so a nested selection
            // yields null here.
            TreeViewItem item = tw.ItemContainerGenerator.ContainerFromItem(tw.SelectedItem) as TreeViewItem;
            if (item != null)
            {
                item.IsSelected = false;
                return;
            }

            var element = tw.SelectedItem as FrameworkElement;

            if (element == null) return;

            if (element is TreeViewItem)
            {
                ((TreeViewItem)element).IsSelected = false;
                return;
            }

            var parent = BoardClientUtils.FindVisualParent(element, typeof(TreeViewItem));

            if (parent == null || !(parent is TreeViewItem)) return;

            ((TreeViewItem)parent).IsSelected = false;            
        }
    }
}
