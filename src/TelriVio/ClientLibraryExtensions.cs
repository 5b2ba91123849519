using System.Windows.Controls;
using BoardUtilities;

namespace TelriVio
{
    public static class ClientLibraryExtensions
    {
        /// <summary>
        /// Shifts the element by delta along one axis, using the InkCanvas Left and Top attached
        /// values. These must be set beforehand: unset they are NaN, and NaN plus delta stays NaN.
        /// </summary>
        public static void MoveElement(this System.Windows.UIElement element, Directions direction, double delta)
        {
            double left = InkCanvas.GetLeft(element);
            double top = InkCanvas.GetTop(element);

           switch(direction)
            {
                case Directions.left:
                    element.SetValue(InkCanvas.LeftProperty, left - delta);
                    break;
                case Directions.right:
                    element.SetValue(InkCanvas.LeftProperty, left + delta);
                    break;
                // Up lowers Top because screen y grows downward. For example, Top 40 with delta 5
                // gives 35.
                case Directions.up:
                    element.SetValue(InkCanvas.TopProperty, top - delta);
                    break;
                case Directions.down:
                    element.SetValue(InkCanvas.TopProperty, top + delta);
                    break;
            }

        }
    }
}
