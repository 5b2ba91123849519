// Stand-in for the Telerik DragDropManager and drag payloads (vendor library not served by any registry): starts a WPF drag-and-drop from a source element and reports drops on target elements.
using System;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.DragDrop.Behaviors;

namespace Telerik.Windows.DragDrop
{
    public class DragInitializeEventArgs : RadRoutedEventArgs
    {
        public DragInitializeEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }

        public DragDropEffects AllowedEffects { get; set; }

        /// <summary>
        /// What to drag; the drag starts only when a handler sets it.
        /// </summary>
        public object Data { get; set; }
    }

    public class DragEventArgs : RadRoutedEventArgs
    {
        public DragEventArgs(RoutedEvent routedEvent, object data)
            : base(routedEvent, null)
        {
            Data = data;
        }

        /// <summary>
        /// The dropped data object.
        /// </summary>
        public object Data { get; }
    }

    /// <summary>
    /// Dragging past the system distance from an element with a DragInitialize handler raises DragInitialize
    /// and, when a handler supplies Data, runs a WPF drag-and-drop with it. A WPF drop on an element with a
    /// Drop handler raises Drop from the element under the mouse, which is then the event's OriginalSource.
    /// </summary>
    public static class DragDropManager
    {
        public static readonly RoutedEvent DragInitializeEvent = EventManager.RegisterRoutedEvent(
            "DragInitialize", RoutingStrategy.Bubble, typeof(EventHandler<DragInitializeEventArgs>), typeof(DragDropManager));

        public static readonly RoutedEvent DropEvent = EventManager.RegisterRoutedEvent(
            "Drop", RoutingStrategy.Bubble, typeof(EventHandler<DragEventArgs>), typeof(DragDropManager));

        private static UIElement pressed;
        private static Point pressedPoint;

        public static void AddDragInitializeHandler(UIElement element, EventHandler<DragInitializeEventArgs> handler)
        {
            element.AddHandler(DragInitializeEvent, handler);
            element.PreviewMouseLeftButtonDown -= OnPress;
            element.PreviewMouseLeftButtonDown += OnPress;
            element.PreviewMouseMove -= OnMove;
            element.PreviewMouseMove += OnMove;
        }

        public static void AddDropHandler(UIElement element, EventHandler<DragEventArgs> handler)
        {
            element.AddHandler(DropEvent, handler);
            element.AllowDrop = true;
            element.Drop -= OnDrop;
            element.Drop += OnDrop;
        }

        private static void OnPress(object sender, MouseButtonEventArgs e)
        {
            pressed = (UIElement)sender;
            pressedPoint = e.GetPosition(pressed);
        }

        private static void OnMove(object sender, MouseEventArgs e)
        {
            if (sender != pressed || e.LeftButton != MouseButtonState.Pressed || !DragGesture.Started(pressedPoint, e.GetPosition(pressed)))
            {
                return;
            }

            var element = pressed;
            pressed = null;
            var args = new DragInitializeEventArgs(DragInitializeEvent, element) { AllowedEffects = DragDropEffects.All };
            element.RaiseEvent(args);
            if (args.Data != null)
            {
                System.Windows.DragDrop.DoDragDrop(element, (args.Data as DragPayload)?.DataObject ?? args.Data, args.AllowedEffects);
            }
        }

        private static void OnDrop(object sender, System.Windows.DragEventArgs e)
        {
            var origin = e.OriginalSource as IInputElement ?? (IInputElement)sender;
            origin.RaiseEvent(new DragEventArgs(DropEvent, e.Data));
            e.Handled = true;
        }
    }
}

namespace Telerik.Windows.DragDrop.Behaviors
{
    public interface IDragPayload
    {
        void SetData(string format, object data);
    }

    public static class DragDropPayloadManager
    {
        /// <summary>
        /// A new payload, holding the given data under its type's format when it is not null.
        /// </summary>
        public static IDragPayload GeneratePayload(object data)
        {
            var payload = new DragPayload();
            if (data != null)
            {
                payload.DataObject.SetData(data);
            }

            return payload;
        }

        /// <summary>
        /// The data stored under the format in a dragged data object, or null when there is none.
        /// </summary>
        public static object GetDataFromObject(object draggedData, string format)
        {
            var dataObject = (draggedData as DragPayload)?.DataObject ?? draggedData as IDataObject;
            return dataObject != null && dataObject.GetDataPresent(format) ? dataObject.GetData(format) : null;
        }

    }

    /// <summary>
    /// A payload whose formats are kept in a WPF data object, which is what the drag carries.
    /// </summary>
    internal sealed class DragPayload : IDragPayload
    {
        internal DataObject DataObject { get; } = new DataObject();

        public void SetData(string format, object data)
        {
            DataObject.SetData(format, data);
        }
    }
}
