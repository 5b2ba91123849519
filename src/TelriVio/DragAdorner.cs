/*
 * Draws a rectangle filled with a brush on an element's adorner layer, at an offset the caller
 * keeps moving. With the element constructor the brush is a VisualBrush of that element, so the
 * rectangle mirrors it at its rendered size. SetOffsets stores the offset and asks the enclosing
 * AdornerLayer to update, which leads to OnRender drawing at the new place. A subclass in the
 * TreeListView namespace reuses the same drawing. Attached flags let item styles mark the item
 * being dragged and the item under the cursor.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace TelriVio
{
    /// <summary>Shows a picture of the dragged element over the element it is dragged across, at the offsets SetOffsets gives.</summary>
    public class DragAdorner : Adorner
    {
        private readonly Rectangle _picture;
        private double _left;
        private double _top;

        /// <summary>
        /// RenderSize is read once here, so a later resize of the element does not resize the
        /// picture; the VisualBrush still shows the element's current look.
        /// </summary>
        public DragAdorner(UIElement owner, UIElement adornElement)
            : this(owner, adornElement.RenderSize, new VisualBrush(adornElement))
        {
        }

        public DragAdorner(UIElement owner, Size size, Brush brush)
            : base(owner)
        {
            _picture = new Rectangle(size, brush);
            // The picture is not hit-testable, so the mouse and drop events still reach the
            // elements beneath it.
            IsHitTestVisible = false;
        }

        public void SetOffsets(double left, double top)
        {
            _left = left;
            _top = top;
            // Parent is an AdornerLayer only after the adorner has been added to one. Before that
            // the offsets are just stored and are used on the next render.
            var layer = Parent as AdornerLayer;
            if (layer != null)
                layer.Update(AdornedElement);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // The offsets are relative to the adorned element's top-left corner; with no pen, no
            // outline is drawn.
            drawingContext.DrawRectangle(_picture.Brush, null, new Rect(new Point(_left, _top), _picture.Size));
        }

        /// <summary>
        /// A private struct that keeps size and brush together; it is not the WPF Rectangle shape.
        /// </summary>
        private struct Rectangle
        {
            public Rectangle(Size size, Brush brush)
            {
                Size = size;
                Brush = brush;
            }

            public Size Size;
            public Brush Brush;
        }
    }
}

namespace TelriVio.TreeListView
{
    /// <summary>
    /// The same picture adorner in the TreeListView namespace, offering only the size-and-brush
    /// constructor.
    /// </summary>
    public class DragAdorner : TelriVio.DragAdorner
    {
        public DragAdorner(UIElement owner, Size size, Brush brush) : base(owner, size, brush) { }
    }

    /// <summary>Attached flags a list view item's style can show: the item being dragged, and the item under the drag cursor.</summary>
    public static class ListViewItemDragState
    {
        public static readonly DependencyProperty IsBeingDraggedProperty = DependencyProperty.RegisterAttached("IsBeingDragged", typeof(bool), typeof(ListViewItemDragState));

        public static readonly DependencyProperty IsUnderDragCursorProperty = DependencyProperty.RegisterAttached("IsUnderDragCursor", typeof(bool), typeof(ListViewItemDragState));

        public static bool GetIsBeingDragged(DependencyObject item) { return (bool)item.GetValue(IsBeingDraggedProperty); }

        public static void SetIsBeingDragged(DependencyObject item, bool value) { item.SetValue(IsBeingDraggedProperty, value); }

        public static bool GetIsUnderDragCursor(DependencyObject item) { return (bool)item.GetValue(IsUnderDragCursorProperty); }

        public static void SetIsUnderDragCursor(DependencyObject item, bool value) { item.SetValue(IsUnderDragCursorProperty, value); }
    }

    public delegate void ItemDeletedEventHandler<Item>(object sender, ItemChangedEventArgs<Item> e);
}
