/*
 * Binding converter that passes any non-null value through and turns null into a fixed pack URI of
 * an image packaged with the application; converting back is not supported.
 */
using System;
using System.Globalization;
using BoardSilverlightSharedStructures;
using System.Windows.Data;

namespace EvvaRex.DB_Manager
{
    public class BitmapToImageSourceConverter : BaseConverter<BitmapToImageSourceConverter>, IValueConverter
    {
        public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            if  (value == null)
                return "pack://application:,,,/TelriVio;component/EvvaRex/DB_Manager/Beam/Predictive/ChartWatermark.png";
            return value;
        }

        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            throw new NotSupportedException();
        }
    }
}
