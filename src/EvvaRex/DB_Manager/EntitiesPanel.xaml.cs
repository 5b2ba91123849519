/*
 * Turns a bound Entity into a background brush: red when its item count is above its maximum,
 * otherwise a vertical gradient whose hue runs from red to green as the remaining capacity (100
 * minus Saturation) grows. Any value that is not an Entity gets a transparent brush.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using BoardSharedStructures;

namespace EvvaRex.DB_Manager
{
    public class EntityMaxItemBackgroundConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Entity)
            {
                var entity = value as Entity;

                if (entity.CoreEntity.MaxItemNumber < entity.CoreEntity.ItemNumber)
                    return System.Windows.Media.Brushes.Red;

                // porc is the remaining capacity in percent. For example, Saturation 20 gives 80,
                // so the else branch sets the bottom colour to R 102, G 255 and the top colour to
                // R 80, G 200.
                double porc = ((double)(100 - entity.CoreEntity.Saturation));

                System.Windows.Media.Color valColorB;
                System.Windows.Media.Color valColorH;

                valColorB = new System.Windows.Media.Color();
                valColorB.A = 255;
                valColorB.B = 0;
                valColorH = new System.Windows.Media.Color();
                valColorH.A = 255;
                valColorH.B = 0;

                // Up to 50, red stays full and green rises, so porc 0 is pure red and porc 50 is
                // yellow. Above 50, green stays full and red falls to 0 at porc 100. The top stop
                // is the same hue with a peak of 200 instead of 255.
                if (porc <= 50)
                {
                    valColorB.G = (byte)(5.1 * (porc));
                    valColorB.R = 255;
                    valColorH.G = (byte)(4 * porc);
                    valColorH.R = 200;
                }
                else
                {
                    valColorB.G = 255;
                    valColorB.R = (byte)(-5.1 * porc + 510);
                    valColorH.G = 200;
                    valColorH.R = (byte)(-4 * porc + 400);

                }

                var lg = new System.Windows.Media.LinearGradientBrush
                {
                    EndPoint = new System.Windows.Point(0.5, 1),
                    StartPoint = new System.Windows.Point(0.5, 0),
                    GradientStops =
                    {
                        new System.Windows.Media.GradientStop(valColorH,0),
                        new System.Windows.Media.GradientStop(valColorB,1)
                    }
                };

                return lg;
            }
            return System.Windows.Media.Brushes.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
