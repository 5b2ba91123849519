/*
 * One-way converter that hides an element for a null or empty string and shows it otherwise.
 * Hidden keeps the element's layout space, unlike Collapsed. ConvertBack is unsupported.
 */
using System;
using System.Windows.Data;
using System.Windows;
using BoardUtilities.Developer;

namespace TelriVio
{
	[ValueConversion(typeof(string), typeof(System.Windows.Visibility))]
	public class StringVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return string.IsNullOrEmpty((string)value) ? Visibility.Hidden : Visibility.Visible;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
