/*
 * Turns a bound collection of strings into one display string, such as ["a","b","c"] giving "a, b,
 * c"; a null, empty or non-string-collection value shows as "-", and converting back throws.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;

namespace TelriVio
{
    [ValueConversion(typeof(ObservableCollection<string>), typeof(string))]
    public class ListStringConverter : IValueConverter 
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ObservableCollection<string> lst = value as ObservableCollection<string>;
            if (lst == null || lst.Count == 0)
            {
                return "-";
            }
            string outLst = string.Empty;
            for (int i = 0; i < lst.Count; i++ )
            {
                outLst += lst[i];
                // The separator is added after every item but the last, so a single item yields
                // just that item.
                if (i < lst.Count - 1)
                {
                    outLst += ", ";
                }
            }
            return outLst;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
