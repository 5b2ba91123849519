/*
 * Picks the list of names a multi-binding shows from the field type in values[0]: code fields get
 * values[1], cube kinds get values[2], ignored fields an empty list, and description fields a
 * filtered copy of values[1].
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using TelriVio.FastTrack.View;
using TelriVio.FastTrack.ViewModel;

namespace TelriVio.FastTrack.View
{
    public class FieldNamesConverter : BaseConverter<FieldNamesConverter>, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Nothing is chosen until values[1] and values[2] are both real values, not null or
            // DependencyProperty.UnsetValue; otherwise, or for a wrapper value with no case, the
            // result is null.
            if (values[0] is FieldTypeWrapper && values[1] != null && values[2] != null
                && values[1] != DependencyProperty.UnsetValue
                && values[2] != DependencyProperty.UnsetValue)
            {
                switch ((FieldTypeWrapper)values[0])
                {
                    case FieldTypeWrapper.Ignore:
                        return new ObservableCollection<string>();
                    case FieldTypeWrapper.Code:
                        return values[1];
                    case FieldTypeWrapper.Desc:                       
				        return FilterDescs(values);

                    case FieldTypeWrapper.Cube:
                    case FieldTypeWrapper.CubeROLAP:
                        return values[2];
                }
            }
            return null;
        }

        private static object FilterDescs(object[] values)
        {
            var fields = (ObservableCollection<FieldViewModel>)values[3];
            var strings = (ObservableCollection<string>)values[1];

            // Keeps a name when some field in values[3] has IsCode and that name as its AsName or
            // FieldName; e.g. names A, B, C with one code field B give [B]. The result is a new
            // List snapshot.
            var seed = strings.Where(x => fields.Any(@field =>  @field.IsCode && (@field.AsName == x || @field.FieldName == x))).ToList();
            return seed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
