/*
 * Specializes SimulatedDragDrop for list view items; both constructors pass their arguments
 * straight through to the base class.
 */
using System.Windows;
using BoardClientLibrary;

namespace TelriVio
{
    public class ListViewItemDragDrop<TDraggableItem, TSourceContainer, TDestinationItem, TDestinationContainer> : SimulatedDragDrop<TDraggableItem, TSourceContainer, TDestinationItem, TDestinationContainer>
        where TDraggableItem : DependencyObject
        where TSourceContainer : DependencyObject
        where TDestinationItem : DependencyObject
        where TDestinationContainer : DependencyObject
    {
        public ListViewItemDragDrop(FrameworkElement DraggableControl, FrameworkElement DroppableControl)
            : base(DraggableControl, DroppableControl)
        {
        }
        public ListViewItemDragDrop(FrameworkElement DraggableControl, FrameworkElement DroppableControl, bool graph, bool dropOnHimself)
            : base(DraggableControl, DroppableControl, graph, dropOnHimself)
        {
        }
        /// <summary>
        /// The drag payload is the dragged item itself, with no wrapping or conversion.
        /// </summary>
        protected override void SetDragDropData(TDraggableItem item)
        {
            DragDropData = item;
        }
    }
}
