/*
 * Specializes SimulatedDragDrop for tree view items. Its three constructors pass their arguments
 * through to the base class. It finds the dragged item and the drop target by hit-testing and then
 * looking up the visual tree for the nearest element of the expected item type. On mouse down it
 * can also attach a semi-transparent adorner copy of the dragged element to the source control's
 * adorner layer.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using BoardClientLibrary;
using TelriVio.FastTrack.ViewModel;

namespace TelriVio
{
    public class TreeViewItemDragDrop<TDraggableItem, TSourceContainer, TDestinationItem, TDestinationContainer> : SimulatedDragDrop<TDraggableItem, TSourceContainer, TDestinationItem, TDestinationContainer>
        where TDraggableItem : DependencyObject
        where TSourceContainer : DependencyObject
        where TDestinationItem : DependencyObject
        where TDestinationContainer : DependencyObject
    {
        public TreeViewItemDragDrop(FrameworkElement DraggableControl, FrameworkElement DroppableControl)
            : base(DraggableControl, DroppableControl)
        {
        }
        public TreeViewItemDragDrop(FrameworkElement DraggableControl, FrameworkElement DroppableControl, bool graph, bool dropOnHimself)
            : base(DraggableControl, DroppableControl, graph, dropOnHimself)
        {
        }
        public TreeViewItemDragDrop(FrameworkElement draggableControl, FrameworkElement droppableControl, bool GraphicalCursor, bool allowDropOnHimslef, bool disableScrolling)
            : base(draggableControl, droppableControl, GraphicalCursor, allowDropOnHimslef, disableScrolling)
        { }

        protected override void SetDragDropData(TDraggableItem item)
        {
            DragDropData = item;
        }
        protected override void RetrieveDestination()
        {
            // The as-cast yields null when no ancestor of type TDestinationItem is found, so
            // DragDropDestination can end up null.
            object destination = BoardClientUtils.FindVisualParent((FrameworkElement)FindHitTestControl(typeof(TDestinationItem)), typeof(TDestinationItem)) as TDestinationItem;
            DragDropDestination = (FrameworkElement)destination;
        }

        /// <summary>
        /// Runs on every preview mouse down on the source, so the payload and the source are reset
        /// even if no drag follows.
        /// </summary>
        protected override void PreviewMouseDown_Handler(object sender, MouseButtonEventArgs e)
        {
            SetDragDropData(BoardClientUtils.FindVisualParent((FrameworkElement)FindHitTestControl(typeof(TDraggableItem)), typeof(TDraggableItem)) as TDraggableItem);
            DragDropSource = (FrameworkElement)sender;

            if (m_GraphicalCursor)
            {
                // Any adorner left from an earlier press is removed first, so only one is attached
                // at a time.
                RemoveAdorner();
                UIElement adornerData = DragDropData as UIElement;
                // A payload that is not a UIElement, including null, gets no adorner; the payload
                // and source set above stay in place.
                if (adornerData == null)
                {
                    return;
                }
                adorner = new DragAdorner(DragDropSource, adornerData);
                // The adorner is drawn at 60% opacity and offset by the press point within the
                // source; for example, a press at (12, 30) passes 12 and 30 to SetOffsets.
                adorner.Opacity = 0.6;
                adorner.SetOffsets(e.GetPosition(DragDropSource).X, e.GetPosition(DragDropSource).Y);
                AdornerLayer.GetAdornerLayer(DragDropSource).Add(adorner);
            }

        }
    }
}
