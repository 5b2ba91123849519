/*
 * Two converters over layout analysis results. One pulls the entry kept under Guid.Empty out of
 * the per-block dictionary, and the other calls GetLayoutAnalysisAll each time the binding
 * re-evaluates its four inputs. Both work in one direction only, and ConvertBack throws.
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
    public class LayoutAnalysisConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This is the same placeholder BlockAnalysisConverter builds, so a missing result
            // looks identical through either converter.
            var defaultValue = new LayoutBlockParams
            {
                Histogram = 0,
                LayoutBlockTrafficLight = BoardUtilities.LayoutAnalysisTrafficLight.NA,
                Size = -1,
                SizeSelected = -1,
                Message = string.Empty
            };

            if (value == null || !(value is Dictionary<Guid, LayoutBlockParams>))
            {
                return defaultValue;
            }

            var layoutBlockParamsDictionary = (Dictionary<Guid, LayoutBlockParams>)value;

            if (!layoutBlockParamsDictionary.ContainsKey(Guid.Empty))
            {
                return defaultValue;
            }
            // The Guid.Empty entry is returned only alongside at least one other entry; a
            // dictionary holding just that key (Count 1) still yields the placeholder.
            if (layoutBlockParamsDictionary.Count <= 1)
            {
                return defaultValue;
            }
            return layoutBlockParamsDictionary[Guid.Empty];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class FullAnalysisConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Expects exactly four values in this order: DataDictionary, CoreLayout, ClientFilters
            // and List<int>. Any mismatch gives null rather than a placeholder object.
            if (values == null || values.Length != 4)
            {
                return null;
            }
            if (values[0] == null || !(values[0] is DataDictionary))
            {
                return null;
            }
            if (values[1] == null || !(values[1] is CoreLayout))
            {
                return null;
            }
            if (values[2] == null || !(values[2] is ClientFilters))
            {
                return null;
            }
            if (values[3] == null || !(values[3] is List<int>))
            {
                return null;
            }

            // Any exception from the analysis is caught and turned into null, so a failing
            // analysis leaves the bound target empty instead of propagating out of the binding.
            try
            {
                return LayoutAnalysis.LayoutAnalysis.GetLayoutAnalysisAll((DataDictionary)values[0], (CoreLayout)values[1], (ClientFilters)values[2],
                    (List<int>)values[3]);
            }
            catch
            {
                return null;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
