/*
 * Multi-binding converter that makes an element visible only when the bound Entity's Idx equals
 * the bound Int32 level. Any other value count or type collapses it, and converting back throws.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using BoardSharedStructures;
using System.Windows;
using BoardUtilities.Globalization;

namespace EvvaRex.DB_Manager
{
	public class IsMXCEntityToVisibilityConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			if (values.Length != 2)
			{
				return Visibility.Collapsed;
			}

			// The level must be a boxed Int32; a boxed Int16 or Int64 fails this test and
			// collapses.
			if (!(values[0] is Entity) || !(values[1] is Int32))
			{
				return Visibility.Collapsed;
			}

			Entity entity = (Entity)values[0];
			Int32 chosenLevel = (Int32)values[1];

			// Example: Idx 3 with level 3 gives Visible, while level 4 gives Collapsed.
			if (chosenLevel == entity.Idx)
			{
				return Visibility.Visible;
			}
			else
			{
				return Visibility.Collapsed;
			}
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new Exception(Localize.Me("The method or operation is not implemented."));
		}
	}
}
