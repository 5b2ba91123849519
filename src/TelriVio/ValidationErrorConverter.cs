/*
 * Turns a WPF ValidationError into text for display. It returns the innermost exception's message
 * when an exception caused the error, otherwise the error's ErrorContent unchanged; any other
 * value gives null.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Globalization;

namespace TelriVio
{
    public class ValidationErrorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || !(value is ValidationError))
                return null;
            ValidationError ve = (ValidationError)value;
            if (ve.Exception == null)
                return ve.ErrorContent;
            else
            {
                Exception exception = ve.Exception;
                // Walks to the innermost exception, so a wrapper around a FormatException shows
                // the FormatException's message.
                while (exception.InnerException != null)
                    exception = exception.InnerException;
                return exception.Message;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
