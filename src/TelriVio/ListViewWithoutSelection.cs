/*
 * A ListView with deferred scrolling that undoes each selection as soon as it is made.
 */
using System.Windows.Controls;
using System.Windows;

namespace TelriVio
{
    public class ListViewWithoutSelection : ListView
    {
        public ListViewWithoutSelection()
        {
            ScrollViewer.SetIsDeferredScrollingEnabled(this, true);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                // Clearing raises this again with no added items, which the check skips.
                this.SelectedIndex = -1;
                e.Handled = true;
            }
        }
    }
}
