/*
 * A list view item subclass with only an empty public constructor.
 */
using BoardSharedStructures.Grouping;
using System.Windows.Controls;

namespace TelriVio.TreeListView
{
    public class TreeListViewItem:ListViewItem
    {
        public TreeListViewItem()
        {
        }

    }
}
