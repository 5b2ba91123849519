// Stand-in for the Telerik RadDragAndDropManager (vendor library not served by any registry): runs a mouse drag from a source element to a drop target, asking both through routed query events.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Telerik.Windows.Controls.DragDrop
{
    /// <summary>
    /// Only one press and one running drag exist at a time, because they are kept in static fields.
    /// A move with the left button down over the element that was pressed starts a drag once
    /// DragGesture.Started agrees; the drag runs only if DragQuery answers true and the window
    /// takes mouse capture. The window's move, release and lost-capture handlers then drive the
    /// drag: each move hit-tests under the mouse, walks up to the nearest element marked as a drop
    /// target, and asks it through DropQuery only when the destination changes. Finish clears the
    /// drag's shared state before raising the final events.
    /// </summary>
    public enum DragStatus
    {
        DragQuery,
        DragInProgress,
        DropDestinationQuery,
        DropComplete,
        DragCancel
    }

    /// <summary>
    /// What is being dragged and where; one instance travels with a drag through all its events.
    /// </summary>
    public class DragDropOptions
    {
        public object Payload { get; set; }

        /// <summary>
        /// Shown next to the mouse while dragging: an element, or content for a ContentControl.
        /// </summary>
        public object DragCue { get; set; }

        public DragDropEffects Effects { get; set; }

        public DragStatus Status { get; internal set; }

        /// <summary>
        /// The drop target under the mouse, or the item container under the mouse when the target is an items control.
        /// </summary>
        public FrameworkElement Destination { get; internal set; }
    }

    public class DragDropEventArgs : RadRoutedEventArgs
    {
        public DragDropEventArgs(RoutedEvent routedEvent, object source, DragDropOptions options)
            : base(routedEvent, source)
        {
            Options = options;
        }

        public DragDropOptions Options { get; }
    }

    public class DragDropQueryEventArgs : DragDropEventArgs
    {
        public DragDropQueryEventArgs(RoutedEvent routedEvent, object source, DragDropOptions options)
            : base(routedEvent, source, options)
        {
        }

        /// <summary>
        /// Set to true to let the drag start (DragQuery) or the drop happen (DropQuery).
        /// </summary>
        public bool? QueryResult { get; set; }
    }

    public class DragVisualCue : ContentControl
    {
        public DragVisualCue()
        {
            Opacity = 0.8;
            IsHitTestVisible = false;
        }
    }

    /// <summary>
    /// An element with a DragQuery handler is a drag source and one with a DropQuery or DropInfo handler a
    /// drop target. Dragging past the system distance raises DragQuery on the source; if it answers true the
    /// drag runs with the mouse captured by the window, raising DropQuery on each new destination, and on
    /// release DropInfo on an accepting target, then DragInfo on the source (DropComplete or DragCancel).
    /// </summary>
    public static class RadDragAndDropManager
    {
        public static readonly RoutedEvent DragQueryEvent = Register<DragDropQueryEventArgs>("DragQuery");
        public static readonly RoutedEvent DropQueryEvent = Register<DragDropQueryEventArgs>("DropQuery");
        public static readonly RoutedEvent DragInfoEvent = Register<DragDropEventArgs>("DragInfo");
        public static readonly RoutedEvent DropInfoEvent = Register<DragDropEventArgs>("DropInfo");

        private static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(RadDragAndDropManager), new PropertyMetadata(false));

        private static FrameworkElement pressed;
        private static Point pressedPoint;
        private static FrameworkElement source;
        private static FrameworkElement target;
        private static UIElement root;
        private static DragDropOptions options;
        private static bool accepted;
        private static Popup cue;

        public static void AddDragQueryHandler(DependencyObject target, EventHandler<DragDropQueryEventArgs> handler)
        {
            var element = (UIElement)target;
            element.AddHandler(DragQueryEvent, handler);
            element.PreviewMouseLeftButtonDown -= OnSourcePress;
            element.PreviewMouseLeftButtonDown += OnSourcePress;
            element.PreviewMouseLeftButtonUp -= OnSourceRelease;
            element.PreviewMouseLeftButtonUp += OnSourceRelease;
            element.PreviewMouseMove -= OnSourceMove;
            element.PreviewMouseMove += OnSourceMove;
        }

        public static void AddDropQueryHandler(DependencyObject target, EventHandler<DragDropQueryEventArgs> handler)
        {
            var element = (UIElement)target;
            element.AddHandler(DropQueryEvent, handler);
            element.SetValue(IsDropTargetProperty, true);
        }

        public static void AddDragInfoHandler(DependencyObject target, EventHandler<DragDropEventArgs> handler)
        {
            var element = (UIElement)target;
            element.AddHandler(DragInfoEvent, handler);
        }

        public static void AddDropInfoHandler(DependencyObject target, EventHandler<DragDropEventArgs> handler)
        {
            var element = (UIElement)target;
            element.AddHandler(DropInfoEvent, handler);
            element.SetValue(IsDropTargetProperty, true);
        }

        /// <summary>
        /// An empty cue as wide as the dragged element.
        /// </summary>
        public static DragVisualCue GenerateVisualCue(FrameworkElement element)
        {
            return new DragVisualCue { Width = element.ActualWidth };
        }

        private static RoutedEvent Register<T>(string name)
        {
            return EventManager.RegisterRoutedEvent(name, RoutingStrategy.Bubble, typeof(EventHandler<T>), typeof(RadDragAndDropManager));
        }

        private static void OnSourcePress(object sender, MouseButtonEventArgs e)
        {
            pressed = (FrameworkElement)sender;
            pressedPoint = e.GetPosition(pressed);
        }

        private static void OnSourceRelease(object sender, MouseButtonEventArgs e)
        {
            pressed = null;
        }

        private static void OnSourceMove(object sender, MouseEventArgs e)
        {
            if (sender != pressed || options != null || e.LeftButton != MouseButtonState.Pressed || !DragGesture.Started(pressedPoint, e.GetPosition(pressed)))
            {
                return;
            }

            var element = pressed;
            pressed = null;
            var query = new DragDropQueryEventArgs(DragQueryEvent, element, new DragDropOptions());
            element.RaiseEvent(query);
            var window = PresentationSource.FromVisual(element)?.RootVisual as UIElement;
            if (query.QueryResult != true || window == null || !window.CaptureMouse())
            {
                return;
            }

            root = window;
            source = element;
            options = query.Options;
            options.Status = DragStatus.DragInProgress;
            root.PreviewMouseMove += OnDragMove;
            root.PreviewMouseLeftButtonUp += OnDragRelease;
            root.LostMouseCapture += OnDragLost;
            if (options.DragCue != null)
            {
                cue = new Popup
                {
                    AllowsTransparency = true,
                    IsHitTestVisible = false,
                    Placement = PlacementMode.Relative,
                    PlacementTarget = root,
                    Child = options.DragCue as UIElement ?? new ContentControl { Content = options.DragCue },
                    IsOpen = true
                };
            }

            source.RaiseEvent(new DragDropEventArgs(DragInfoEvent, source, options));
            OnDragMove(root, e);
        }

        private static void OnDragMove(object sender, MouseEventArgs e)
        {
            var position = e.GetPosition(root);
            if (cue != null)
            {
                cue.HorizontalOffset = position.X + 12;
                cue.VerticalOffset = position.Y + 12;
            }

            var hit = root.InputHitTest(position) as DependencyObject;
            var over = DropTargetOf(hit);
            var destination = over is ItemsControl items ? items.ContainerFromElement(hit) as FrameworkElement ?? over : over;
            if (destination == options.Destination)
            {
                return;
            }

            options.Destination = destination;
            target = over;
            accepted = false;
            if (over != null)
            {
                options.Status = DragStatus.DropDestinationQuery;
                var query = new DragDropQueryEventArgs(DropQueryEvent, over, options);
                over.RaiseEvent(query);
                accepted = query.QueryResult == true;
                options.Status = DragStatus.DragInProgress;
            }
        }

        private static void OnDragRelease(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            Finish(accepted);
        }

        private static void OnDragLost(object sender, MouseEventArgs e)
        {
            Finish(false);
        }

        private static void Finish(bool drop)
        {
            var dragged = source;
            var dropTarget = target;
            var finished = options;
            root.PreviewMouseMove -= OnDragMove;
            root.PreviewMouseLeftButtonUp -= OnDragRelease;
            root.LostMouseCapture -= OnDragLost;
            root.ReleaseMouseCapture();
            if (cue != null)
            {
                cue.IsOpen = false;
            }

            root = null;
            source = null;
            target = null;
            options = null;
            accepted = false;
            cue = null;

            finished.Status = drop ? DragStatus.DropComplete : DragStatus.DragCancel;
            if (drop)
            {
                dropTarget.RaiseEvent(new DragDropEventArgs(DropInfoEvent, dropTarget, finished));
            }

            dragged.RaiseEvent(new DragDropEventArgs(DragInfoEvent, dragged, finished));
        }

        private static FrameworkElement DropTargetOf(DependencyObject element)
        {
            for (var current = element; current != null; current = ParentOfTypeExtensions.GetParent(current))
            {
                if (current is FrameworkElement candidate && (bool)candidate.GetValue(IsDropTargetProperty))
                {
                    return candidate;
                }
            }

            return null;
        }
    }
}
