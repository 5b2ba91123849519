/*
 * Tells a multi-binding whether the item in values[1] is a cube or an entity in the data
 * dictionary of the server named by values[0]; a non-string server or a missing dictionary gives
 * false.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using BoardBaseClasses;
using BoardServerInterface;
using ScriptManager;

namespace TelriVio.FastTrack.View
{
    public class IsDataDictionaryFieldConverter: BaseConverter<IsDataDictionaryFieldConverter>, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var server = values[0] as string;

            if (server != null)
            {
                var dd = BoardContext.Current.GetDataDictionary(server);

                if (dd != null)
                {
                    // Each candidate's Extended.Equals is called with values[1], so matching
                    // follows Extended's own equality; cubes are checked first and the first hit
                    // ends the search.
                    if (dd.Cubes.Any(x => x.Extended.Equals(values[1])) || dd.Entities_NormalAll.Any(x => x.Extended.Equals(values[1])))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
