namespace EvvaRex.BoardProcedures
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Visible only when every bound value is Visible; an empty array also gives Visible. Every
    /// value has to be a Visibility, or the cast in the loop throws.
    /// </summary>
    public class DatabaseListVisibilityConverter: IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            foreach (Visibility a in values)
            {
                if (a != Visibility.Visible)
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
