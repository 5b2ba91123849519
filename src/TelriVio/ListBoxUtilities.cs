using System.Windows.Controls;
using System.Windows;

namespace TelriVio
{
    public static class ListBoxUtilities
    {
        /// <summary>
        /// Queries the specified ListBox for the row that currently resides under the mouse
        /// pointer.
        /// </summary>
        /// <returns>A ListBoxItem object that represents the row under the mouse pointer.</returns>
        public static ListBoxItem GetListBoxItemUnderMouseOver(ListBox listBox)
        {
            TreeListView.VisualHitTest visualHitTest = new TreeListView.VisualHitTest();
            // The as cast yields null when whatever lies under the mouse is not a ListBoxItem, so
            // callers must handle null.
            ListBoxItem currentItem = visualHitTest.FindHitTestControl<ListBox, ListBoxItem>(listBox) as ListBoxItem;
            return currentItem;
        }
    }

}
