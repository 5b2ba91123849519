/*
 * Returns one fixed string for any input and ignores every binding value. Converting back is not
 * supported and throws.
 */
namespace TelriVio.TreeListView
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using BoardUtilities.Globalization;

    public class IndexConverter : IMultiValueConverter
    {

    object IMultiValueConverter.Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return "bla bla bla";
        }

        object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The message goes through the Me extension before the exception is thrown.
            throw new Exception("The method or operation is not implemented.".Me());
        }
    }
}
