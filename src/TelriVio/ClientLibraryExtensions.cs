using System.Windows.Controls;
using BoardUtilities;

namespace TelriVio
{
    public static class ClientLibraryExtensions
    {
        /// <summary>
        /// Shifts the element by delta along one axis, using the Canvas Left and Top attached
        /// values. These must be set beforehand: unset they are NaN, and NaN plus delta stays NaN.
        /// </summary>
        public static void MoveElement(this System.Windows.UIElement element, Directions direction, double delta)
        {
            double left = Canvas.GetLeft(element);
            double top = Canvas.GetTop(element);

           switch(direction)
            {
                case Directions.Left:
                    element.SetValue(Canvas.LeftProperty, left - delta);
                    break;
                case Directions.Right:
                    element.SetValue(Canvas.LeftProperty, left + delta);
                    break;
                // Up lowers Top because screen y grows downward. For example, Top 40 with delta 5
                // gives 35.
                case Directions.Up:
                    element.SetValue(Canvas.TopProperty, top - delta);
                    break;
                case Directions.Down:
                    element.SetValue(Canvas.TopProperty, top + delta);
                    break;
            }

        }
    }
}
