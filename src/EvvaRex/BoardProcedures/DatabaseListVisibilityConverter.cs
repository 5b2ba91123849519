namespace EvvaRex.BoardProcedures
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Visible only when every bound value is Visible; an empty array also gives Visible. A
    /// value that is not a Visibility counts as not Visible.
    /// </summary>
    public class DatabaseListVisibilityConverter: IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            foreach (object a in values)
            {
                if (!(a is Visibility) || (Visibility)a != Visibility.Visible)
                {
                    return Visibility.Collapsed;
                }
            }
            return Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
