/*
 * Refits a ListView's auto-width GridView columns to their content, for use as a SizeChanged
 * handler.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BoardClientLibrary
{
    public static partial class BoardClientUtils
    {
        /// <summary>Fits the Auto-width columns of a list's grid view to their content again.</summary>
        public static void ResizeListViewAutoColumns(object sender, SizeChangedEventArgs e)
        {
            var list = sender as ListView;
            var view = list == null ? null : list.View as GridView;
            if (view == null)
                return;
            foreach (var column in view.Columns.Where(c => double.IsNaN(c.Width)))
            {
                // Width is already NaN, so setting NaN alone would change nothing; passing through
                // the actual width first makes the column measure its content again.
                column.Width = column.ActualWidth;
                column.Width = double.NaN;
            }
        }
    }
}
