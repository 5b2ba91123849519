using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardSharedStructures;
using BoardSilverlightSharedStructures;
using BoardUtilities;
using BoardUtilities.Globalization;
using Telerik.Windows.Controls.Navigation;

namespace TelriVio
{
	/// <summary>
	/// One-way converter that maps a location to a boolean so a binding can tell remote mode from
	/// local mode.
	/// </summary>
	public class RemoteTrueConverter : IValueConverter
	{
		#region IValueConverter Members

		/// <summary>
		/// Converts a value.
		/// </summary>
		/// <param name="value">The value produced by the binding source.</param>
		/// <param name="targetType">The type of the binding target property.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Only a boxed LocationEnum equal to Remote yields true; null, any other enum value or
			// an object of another type yields false instead of throwing.
			if (value != null && value is LocationEnum && (LocationEnum)value == LocationEnum.Remote) return true;
			return false;
		}

		/// <summary>
		/// Converting back is not supported.
		/// </summary>
		/// <param name="value">The value that is produced by the binding target.</param>
		/// <param name="targetType">The type to convert to.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>Never returns.</returns>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The converter is one-way, so a TwoWay binding that pushes a value back through it
			// will throw.
			throw new NotSupportedException();
		}

		#endregion
	}
}
