/*
 * Code-behind for the query list and field editor. Telerik drag-and-drop handlers on the query
 * list let a selected query be dropped on another, reordering through QueriesViewModel.MoveQuery.
 * Other handlers keep field aliases consistent after edits, set the ROLAP flag on all listed
 * fields and ask the bound TextualQueryViewModel to refresh field names.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TelriVio.FastTrack.ViewModel;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.DragDrop;

namespace TelriVio.FastTrack.View
{
    using DragDropEventArgs = Telerik.Windows.Controls.DragDrop.DragDropEventArgs;

    /// <summary>
    /// Interaction logic for QueriesView.xaml
    /// </summary>
    public partial class QueriesView : UserControl
    {
        public QueriesView()
        {
            InitializeComponent();
            RadDragAndDropManager.AddDropQueryHandler(queryLB, OnDropQuery);
            RadDragAndDropManager.AddDragQueryHandler(queryLB, OnDragQuery);
            RadDragAndDropManager.AddDragInfoHandler(queryLB, OnDragInfo);
            RadDragAndDropManager.AddDropInfoHandler(queryLB, OnDropInfo);
        }

        private void OnDropInfo(object sender, DragDropEventArgs e)
        {
            var queryItem = e.Options.Destination as ListBoxItem;
            var queryDropped = e.Options.Payload as TextualQueryViewModel;
            // Moves only on a completed drop onto a different query item; dropping a query on
            // itself or outside an item does nothing.
            if (e.Options.Status == DragStatus.DropComplete && queryDropped != null && queryItem != null && queryItem.DataContext is TextualQueryViewModel && queryItem.DataContext != queryDropped)
            {
                ((QueriesViewModel)DataContext).MoveQuery(queryDropped, (TextualQueryViewModel)queryItem.DataContext);
            }
        }

        private void OnDragQuery(object sender, DragDropQueryEventArgs e)
        {
            var queryLB = sender as ListBox;
            if (queryLB == null) return;
            // The drag always carries the selected item, not necessarily the one under the
            // pointer.
            var query = queryLB.SelectedItem;
            var itemToDrag = (ListBoxItem)queryLB.ItemContainerGenerator.ContainerFromItem(query);
            if (e.Options.Status == DragStatus.DragQuery && itemToDrag != null)
            {
                var dragVisualCue = RadDragAndDropManager.GenerateVisualCue(itemToDrag);
                dragVisualCue.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                dragVisualCue.Content = itemToDrag.DataContext;
                dragVisualCue.ContentTemplate = itemToDrag.ContentTemplate;
                e.Options.DragCue = dragVisualCue;
                e.Options.Payload = itemToDrag.DataContext;
            }
            // The drag is approved even when no container was found, but then no payload is set,
            // so OnDropQuery will not accept the drop.
            e.QueryResult = true;
            e.Handled = true;
        }

        private void OnDragInfo(object sender, DragDropEventArgs e)
        {
        }

        private void OnDropQuery(object sender, DragDropQueryEventArgs e)
        {
            var transferredObject = e.Options.Payload as TextualQueryViewModel;
            // Only the drop-destination phase with a query payload sets QueryResult here.
            if (e.Options.Status == DragStatus.DropDestinationQuery && transferredObject != null)
            {
                e.QueryResult = true;
                e.Handled = true;
            }
        }

        private void ComboBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as QueriesViewModel;
            var query = viewModel.SelectedQuery;
            var combo = sender as ComboBox;
            if (query == null || combo == null) return;
            var field = combo.DataContext as FieldViewModel;
            if (field == null) return;
            var oldName = field.AsName;
            if (oldName == combo.Text) return;
            field.AsName = combo.Text;
            query.RefreshFieldNames();
            // The combo is re-read from the field after the refresh so it shows the alias as the
            // query left it.
            combo.Text = field.AsName;

            // For a code field, description fields that followed its name are renamed too: those
            // aliased with the old alias, or with the field name if there was none. Example: code
            // alias Customer changed to Client turns a description alias Customer into Client.
            if (field.IsCode)
            {
                // update the field name on the row with ?
                var descRow = query.Fields.Where(x => x.IsDesc && (string.IsNullOrWhiteSpace(oldName) ? x.AsName == field.FieldName : x.AsName == oldName)).ToList();
                var newName = string.IsNullOrWhiteSpace(field.AsName) ? field.FieldName : field.AsName;
                descRow.ForEach(x => x.AsName = newName);
            }

        }

        private void RolapButton_Click(object sender, RoutedEventArgs e)
        {
            // Value throws if the toggle is in the indeterminate (null) state.
            var b = ((System.Windows.Controls.Primitives.ToggleButton)sender).IsChecked.Value;
            for (int i = 0; i < listView.Items.Count; i++)
            {
                var field = listView.Items[i] as FieldViewModel;
                if (field != null)
                {
                    field.IsRolap = b;
                }
            }
            RefreshFieldNames();
        }

        private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks on a grid whose first child is disabled are swallowed before the child sees
            // them.
            if (!((Grid)sender).Children[0].IsEnabled)
                e.Handled = true;
        }

        private void RefreshFieldNames()
        {
            var queryViewModel = listView.DataContext as TextualQueryViewModel;
            if (queryViewModel == null) return;
            queryViewModel.RefreshFieldNames();
        }

        private void RefreshFieldNames(object sender, RoutedEventArgs e)
        {
            RefreshFieldNames();
        }
    }
}
