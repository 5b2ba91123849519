/*
 * Base for triggers that run their actions when a drag-and-drop routed event reaches the element
 * they are attached to. Each subclass names one RadDragAndDropManager event and registers
 * OnEventInvoked for it on AssociatedObject in SubscribeToEvent. OnEventInvoked passes the event
 * arguments to InvokeActions. Subscription happens on attach, and again when EventName changes
 * while an element is attached.
 */
using System.Windows;
using System.Windows.Interactivity;
using Telerik.Windows.Controls.DragDrop;

namespace MvvmLight3
{
    public abstract class RoutedEventTrigger<T> : EventTriggerBase<FrameworkElement> where T : RoutedEventArgs
    {
        public static readonly DependencyProperty EventNameProperty =
            DependencyProperty.Register(
                "EventName",
                typeof(string),
                typeof(RoutedEventTrigger<T>),
                new PropertyMetadata(null, OnEventNameChanged));

        public string EventName
        {
            get { return (string)GetValue(EventNameProperty); }
            set { SetValue(EventNameProperty, value); }
        }

        private static void OnEventNameChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            var source = o as RoutedEventTrigger<T>;
            // Before the trigger is attached there is no element to register on, so a change made
            // then is left for OnAttached to pick up.
            if ((source != null) && (source.AssociatedObject != null))
            {
                source.SubscribeToEvent();
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            if (AssociatedObject != null)
            {
                SubscribeToEvent();
            }
        }

        protected abstract RoutedEvent Event { get; }

        protected abstract void SubscribeToEvent();

        protected virtual void OnEventInvoked(object o, T args)
        {
            InvokeActions(args);
        }

        /// <summary>
        /// Hands the EventName property to the base class. Which routed event is handled is fixed
        /// by each subclass's SubscribeToEvent.
        /// </summary>
        protected override string GetEventName()
        {
            return EventName;
        }
    }
    public class DragInfoRoutedEventTrigger : RoutedEventTrigger<DragDropEventArgs>
    {
        protected override RoutedEvent Event
        {
            get { return RadDragAndDropManager.DragInfoEvent; }
        }

        protected override void SubscribeToEvent()
        {
            RadDragAndDropManager.AddDragInfoHandler(AssociatedObject, OnEventInvoked);
        }
    }
}
