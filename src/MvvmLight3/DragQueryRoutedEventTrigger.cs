/*
 * Trigger that runs its attached actions whenever RadDragAndDropManager raises the drag-query
 * event on the element it is attached to.
 */
using System.Windows;
using Telerik.Windows.Controls.DragDrop;

namespace MvvmLight3
{
    public class DragQueryRoutedEventTrigger : RoutedEventTrigger<DragDropQueryEventArgs>
    {
        protected override RoutedEvent Event
        {
            get { return RadDragAndDropManager.DragQueryEvent; }
        }

        protected override void SubscribeToEvent()
        {
            RadDragAndDropManager.AddDragQueryHandler(AssociatedObject, OnEventInvoked);
        }
    }
}
