using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace TelriVio
{
    /// <summary>
    /// Drags the items of a ListView: the dragged item goes out as the drag's data (in its own type's format), so
    /// another list can take it; dropped on its own list it moves to the place it is dropped on.
    /// </summary>
    public class ListViewDragDropManager<T> where T : class
    {
        private ListView _listView;
        private Point _start;
        private T _item;
        private DragAdorner _adorner;

        public ListViewDragDropManager(ListView listView)
        {
            ListView = listView;
            DragAdornerOpacity = 0.7;
        }

        public bool ShowDragAdorner { get; set; }
        public double DragAdornerOpacity { get; set; }

        /// <summary>Whether an item of this list is being dragged.</summary>
        public bool IsDragInProgress { get; private set; }

        public ListView ListView
        {
            get { return _listView; }
            set
            {
                if (_listView != null)
                {
                    _listView.PreviewMouseLeftButtonDown -= OnMouseDown;
                    _listView.PreviewMouseMove -= OnMouseMove;
                    _listView.Drop -= OnDrop;
                }
                _listView = value;
                if (_listView != null)
                {
                    _listView.PreviewMouseLeftButtonDown += OnMouseDown;
                    _listView.PreviewMouseMove += OnMouseMove;
                    _listView.Drop += OnDrop;
                }
            }
        }

        private T ItemAt(Point point)
        {
            var element = _listView.InputHitTest(point) as DependencyObject;
            var container = element == null ? null : ItemsControl.ContainerFromElement(_listView, element) as ListViewItem;
            return container == null ? null : _listView.ItemContainerGenerator.ItemFromContainer(container) as T;
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            _start = e.GetPosition(_listView);
            _item = ItemAt(_start);
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            var position = e.GetPosition(_listView);
            if (_item == null || e.LeftButton != MouseButtonState.Pressed || IsDragInProgress
                || (System.Math.Abs(position.X - _start.X) < SystemParameters.MinimumHorizontalDragDistance && System.Math.Abs(position.Y - _start.Y) < SystemParameters.MinimumVerticalDragDistance))
                return;
            var container = (UIElement)_listView.ItemContainerGenerator.ContainerFromItem(_item);
            var layer = AdornerLayer.GetAdornerLayer(_listView);
            if (ShowDragAdorner && container != null && layer != null)
            {
                _adorner = new DragAdorner(_listView, container.RenderSize, new VisualBrush(container) { Opacity = DragAdornerOpacity });
                layer.Add(_adorner);
                _listView.GiveFeedback += OnGiveFeedback;
            }
            IsDragInProgress = true;
            try
            {
                DragDrop.DoDragDrop(_listView, new DataObject(_item), DragDropEffects.Move);
            }
            finally
            {
                IsDragInProgress = false;
                _item = null;
                _listView.GiveFeedback -= OnGiveFeedback;
                if (_adorner != null)
                    layer.Remove(_adorner);
                _adorner = null;
            }
        }

        private void OnGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            var position = Mouse.GetPosition(_listView);
            _adorner.SetOffsets(position.X, position.Y);
        }

        /// <summary>A drop of this list's own item on the list moves the item to the place it is dropped on.</summary>
        private void OnDrop(object sender, DragEventArgs e)
        {
            var items = _listView.ItemsSource as IList;
            if (!IsDragInProgress || _item == null || items == null)
                return;
            var target = ItemAt(e.GetPosition(_listView));
            int to = target == null ? items.Count - 1 : items.IndexOf(target);
            if (to < 0 || target == _item)
                return;
            items.Remove(_item);
            items.Insert(to, _item);
        }
    }
}
