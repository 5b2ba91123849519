/*
 * Picks the LayoutBlockParams stored for one block out of a Guid-keyed dictionary. It falls back
 * to a placeholder whenever the two binding values are missing, of the wrong type, or match no
 * entry.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;
using BoardSharedStructures;
using System.Collections.Generic;
using LayoutAnalysis;

namespace BoardLayoutConfigurator
{
    public class BlockAnalysisConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The placeholder is returned on every failed lookup: an NA light, sizes of -1 and an
            // empty message, which the stop-light converters show as a gray flag and blank text.
            var defaultValue = new LayoutBlockParams
            {
                Histogram = 0,
                LayoutBlockTrafficLight = BoardUtilities.LayoutAnalysisTrafficLight.NA,
                Size = -1,
                SizeSelected = -1,
                Message = string.Empty
            };

            if (values == null || values.Length != 2)
            {
                return defaultValue;
            }
            if (values[0] == null || !(values[0] is Dictionary<Guid, LayoutBlockParams>))
            {
                return defaultValue;
            }

            var layoutBlockParamsDictionary = (Dictionary<Guid, LayoutBlockParams>)values[0];
            // A Guid that is absent from the dictionary, or present with a null value, also gets
            // the placeholder, so callers never receive null from this converter.
            if (!(values[1] is Guid) || !layoutBlockParamsDictionary.ContainsKey((Guid)values[1]) || layoutBlockParamsDictionary[(Guid)values[1]] == null)
            {
                return defaultValue;
            }
            return layoutBlockParamsDictionary[(Guid)values[1]];
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
