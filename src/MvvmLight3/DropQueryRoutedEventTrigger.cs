/*
 * Trigger that runs its attached actions whenever RadDragAndDropManager raises the drop-query
 * event on the element it is attached to.
 */
using System.Windows;
using Telerik.Windows.Controls.DragDrop;

namespace MvvmLight3
{
    public class DropQueryRoutedEventTrigger : RoutedEventTrigger<DragDropQueryEventArgs>
    {
        protected override RoutedEvent Event
        {
            get { return RadDragAndDropManager.DropQueryEvent; }
        }

        protected override void SubscribeToEvent()
        {
            RadDragAndDropManager.AddDropQueryHandler(AssociatedObject, OnEventInvoked);
        }
    }
}
