/*
 * Mouse-down records the start point and the index of the item under the cursor. Mouse-move starts
 * a WPF drag of that item once the pointer passes the system drag distance, and may show an
 * adorner picture that DragOver moves with the cursor. Drop reads the item from the drag data and
 * finds its old index in the ItemsSource, which is -1 when it came from elsewhere, and the target
 * index. It then either hands both indexes to ProcessDrop or moves or inserts the item itself.
 * _start and _dragIndex carry state from mouse-down to mouse-move, and _adorner is set only during
 * DoDragDrop.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace TelriVio
{
    /// <summary>
    /// Drags the items of a ListView (whose ItemsSource is an ObservableCollection) to another place in it,
    /// or drops items dragged from elsewhere into it. ProcessDrop, when handled, decides what a drop does;
    /// otherwise the item is moved (or inserted) at the item under the cursor.
    /// </summary>
    public class ListViewDragDropManager<ItemType> where ItemType : class
    {
        private ListView _listView;
        /// <summary>
        /// Cleared as soon as a drag begins, so one press starts at most one drag.
        /// </summary>
        private Point? _start;
        private int _dragIndex = -1;
        private DragAdorner _adorner;

        public ListViewDragDropManager(ListView listView)
        {
            // Assigning through the setter hooks the mouse and drag events.
            ListView = listView;
        }

        public event EventHandler<ProcessDropEventArgs<ItemType>> ProcessDrop;

        public bool ShowDragAdorner { get; set; }

        public double DragAdornerOpacity { get; set; } = 0.7;

        /// <summary>Whether an item of this list is being dragged.</summary>
        public bool IsDragInProgress { get; private set; }

        public ListView ListView
        {
            get { return _listView; }
            set
            {
                if (_listView == value)
                    return;
                if (_listView != null)
                {
                    _listView.PreviewMouseLeftButtonDown -= OnMouseDown;
                    _listView.PreviewMouseMove -= OnMouseMove;
                    _listView.DragOver -= OnDragOver;
                    _listView.Drop -= OnDrop;
                }
                _listView = value;
                // AllowDrop must be true for DragOver and Drop to fire on the list.
                _listView.AllowDrop = true;
                // Preview events let the press and the move be seen before the ListView's own
                // selection handling can mark them handled.
                _listView.PreviewMouseLeftButtonDown += OnMouseDown;
                _listView.PreviewMouseMove += OnMouseMove;
                _listView.DragOver += OnDragOver;
                _listView.Drop += OnDrop;
            }
        }

        /// <summary>The index of the item under the cursor; -1 for none.</summary>
        private int IndexUnderCursor()
        {
            // Only items with a generated container are tested. Under virtualization, items
            // scrolled out of view have none and are skipped.
            for (int i = 0; i < _listView.Items.Count; i++)
            {
                var item = _listView.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                if (item == null)
                    continue;
                var point = global::EvvaRex.MouseUtilities.GetMousePosition(item);
                // The mouse position is in the item's coordinates, so a rect of the item's
                // RenderSize at the origin gives its bounds.
                if (new Rect(item.RenderSize).Contains(point))
                    return i;
            }
            return -1;
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            _start = e.GetPosition(_listView);
            // A press outside every item gives -1, and OnMouseMove then ignores the move.
            _dragIndex = IndexUnderCursor();
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (_start == null || _dragIndex < 0 || e.LeftButton != MouseButtonState.Pressed)
                return;
            var moved = e.GetPosition(_listView) - _start.Value;
            // The drag waits until the pointer passes the system minimum on either axis. With a
            // minimum of 4 on both axes, a move of (2, 3) is ignored and a move of (5, 0) starts
            // the drag.
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            var item = _listView.Items[_dragIndex] as ItemType;
            var container = _listView.ItemContainerGenerator.ContainerFromIndex(_dragIndex) as ListViewItem;
            _start = null;
            if (item == null)
                return;
            // The adorner is added only when it is enabled and a container exists to paint from.
            var layer = ShowDragAdorner && container != null ? AdornerLayer.GetAdornerLayer(_listView) : null;
            if (layer != null)
            {
                // It adorns the ListView itself, so the offsets OnDragOver takes relative to the
                // ListView put the picture at the cursor.
                _adorner = new DragAdorner(_listView, container.RenderSize, new VisualBrush(container)) { Opacity = DragAdornerOpacity };
                layer.Add(_adorner);
            }
            IsDragInProgress = true;
            try
            {
                // DoDragDrop blocks until the drop or the cancel; DragOver and Drop on this list
                // run during the call.
                DragDrop.DoDragDrop(_listView, item, DragDropEffects.Move | DragDropEffects.None);
            }
            finally
            {
                // Runs even when the drag is cancelled or throws, so the flag is cleared and the
                // adorner is removed.
                IsDragInProgress = false;
                if (layer != null)
                    layer.Remove(_adorner);
                _adorner = null;
            }
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            // Any data holding an ItemType is accepted, including items from other lists. The
            // picture moves only during this list's own drags, because _adorner is null otherwise.
            e.Effects = e.Data.GetDataPresent(typeof(ItemType)) ? DragDropEffects.Move : DragDropEffects.None;
            if (_adorner != null)
            {
                var point = global::EvvaRex.MouseUtilities.GetMousePosition(_listView);
                _adorner.SetOffsets(point.X, point.Y);
            }
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            var item = e.Data.GetData(typeof(ItemType)) as ItemType;
            var items = _listView.ItemsSource as ObservableCollection<ItemType>;
            e.Effects = DragDropEffects.None;
            if (item == null || items == null)
                return;
            // An old index of -1 means the item is not in this collection, so it is inserted
            // rather than moved.
            int oldIndex = items.IndexOf(item);
            int newIndex = IndexUnderCursor();
            // With no item under the cursor the drop goes to the end. In 5 items, a foreign item
            // gets index 5 (appended) and an own item gets index 4 (the last place).
            if (newIndex < 0)
                newIndex = oldIndex < 0 ? items.Count : items.Count - 1;
            // Dropping an item onto its own place does nothing and leaves Effects at None.
            if (oldIndex == newIndex)
                return;
            // A ProcessDrop handler decides what the drop does and sets args.Effects; the
            // collection is left untouched unless the handler changes it.
            var args = new ProcessDropEventArgs<ItemType>(items, item, oldIndex, newIndex, e.AllowedEffects);
            if (ProcessDrop != null)
                ProcessDrop(this, args);
            else
            {
                if (oldIndex < 0)
                    items.Insert(newIndex, item);
                else
                    items.Move(oldIndex, newIndex);
                args.Effects = DragDropEffects.Move;
            }
            // This effect is what the source's DoDragDrop call returns.
            e.Effects = args.Effects;
        }
    }
}
