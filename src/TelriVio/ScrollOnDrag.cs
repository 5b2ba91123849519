/*
 * Attached bool property that, once set true on a ScrollViewer, scrolls it vertically while
 * something is dragged near its top or bottom edge. Setting it false removes the DragOver handler
 * again, and on other element types it has no effect.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelriVio 
{
    public class ScrollOnDrag
    {
        public static void SetScrollOnDrag(DependencyObject target, bool value)
        {
            target.SetValue(ScrollOnDragProperty, value);
        }

        public static bool GetScrollOnDrag(DependencyObject target)
        {
            return (bool) target.GetValue(ScrollOnDragProperty);
        }

        public static DependencyProperty ScrollOnDragProperty =
            DependencyProperty.RegisterAttached("ScrollOnDrag", typeof (bool), typeof (ScrollViewer),
                                                new PropertyMetadata(false, ScrollOnDragChanged));

        public static void ScrollOnDragChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var scroll = sender as ScrollViewer;
            if (scroll == null)
            {
                return;
            }

            if ((bool) e.NewValue)
            {
                scroll.DragOver += scroll_DragOver;
            }
            else
            {
                scroll.DragOver -= scroll_DragOver;
            }
        }

        private static void scroll_DragOver(object sender, DragEventArgs e)
        {
            var scroll = sender as ScrollViewer;
            if (scroll == null)
            {
                return;
            }

            var currentPosition = e.GetPosition(scroll);

            double y = currentPosition.Y;
            var distanceToBottom = scroll.ActualHeight - y;

            double minDistance = double.MaxValue;
            int direction = 1;

            // Only the 50-pixel bands at each edge scroll. The top band is checked first and
            // scrolls up, so in a viewer 100 pixels tall or less, a point lying in both bands
            // scrolls up.
            if (y <= 50)
            {
                minDistance = y;
                direction = -1;
            }
            else if (distanceToBottom <= 50)
            {
                minDistance = distanceToBottom;
            }

            // Closer to the edge scrolls faster on each DragOver event: under 15 pixels moves 20,
            // under 25 moves 15, under 35 moves 10, and up to 50 moves 5. For example, y = 20 in
            // the top band moves the offset by 15 * -1, so it scrolls 15 up.
            int valueToMove = 0;
            if (minDistance < 15)
            {
                valueToMove = 20;
            }
            else if (minDistance < 25)
            {
                valueToMove = 15;
            }
            else if (minDistance < 35)
            {
                valueToMove = 10;
            }
            else if(minDistance <= 50)
            {
                valueToMove = 5;
            }

            if (valueToMove != 0)
            {
                scroll.ScrollToVerticalOffset(scroll.VerticalOffset + valueToMove*direction);
            }
        }
    }
}
