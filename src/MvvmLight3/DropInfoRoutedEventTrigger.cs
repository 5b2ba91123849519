/*
 * Trigger that runs its attached actions when RadDragAndDropManager raises the drop-info event on
 * its attached element.
 */
using System.Windows;
using Telerik.Windows.Controls.DragDrop;

namespace MvvmLight3
{
    public class DropInfoRoutedEventTrigger : RoutedEventTrigger<DragDropEventArgs>
    {
        protected override RoutedEvent Event
        {
            get { return RadDragAndDropManager.DropInfoEvent; }
        }

        protected override void SubscribeToEvent()
        {
            RadDragAndDropManager.AddDropInfoHandler(AssociatedObject, OnEventInvoked);
        }
    }
}
