/*
 * Display converters for layout analysis results. StopLightTextForBlockConverter chains
 * BlockAnalysisConverter into StopLightTextConverter, so a block's dictionary entry becomes a
 * localized sentence, and StopLightConverter maps the same traffic light to one of four flag
 * images. QuerySizeConverter formats a cell count with a suffix that steps by a factor of a
 * thousand. Input that is not a LayoutBlockParams, and the NA light, fall to the empty message or
 * the gray flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Media;
using System.Windows.Data;
using BoardSharedStructures;

using BoardUtilities.Globalization;

namespace BoardLayoutConfigurator
{
    public class StopLightTextForBlockConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast cannot fail, because BlockAnalysisConverter returns either a dictionary
            // value or its placeholder, and the placeholder's NA light becomes the empty message.
            var lbp = (LayoutBlockParams) new BlockAnalysisConverter().Convert(value, targetType, parameter, culture);
           
            // targetType and parameter are passed as null because StopLightTextConverter reads
            // only the value.
            return new StopLightTextConverter().Convert(lbp, null, null, culture);
        }
   
        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }

    public class StopLightTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // All three messages go through Localize.Me on each call, before the input is checked.
            var disabled = Localize.Me("This layout cannot be executed.");
            var executedOffline = Localize.Me("This layout needs to use one or more logical views.");
            var executedOnline = Localize.Me("This layout can access physical data.");

            // The empty default is not localized. It covers null input, input of another type, NA,
            // and any other light value.
            const string defaultMessage = "";

            if (value == null || !(value is LayoutBlockParams))
            {
                return defaultMessage;
            }

            switch (((LayoutBlockParams)value).LayoutBlockTrafficLight)
            {
                case BoardUtilities.LayoutAnalysisTrafficLight.Green:
                    return executedOnline;
                case BoardUtilities.LayoutAnalysisTrafficLight.Yellow:
                    return executedOffline;
                case BoardUtilities.LayoutAnalysisTrafficLight.Red:
                    return disabled;
                case BoardUtilities.LayoutAnalysisTrafficLight.NA:
                    return defaultMessage;
                default:
                    return defaultMessage;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }

    public class StopLightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The four images are built from pack URIs on every call rather than cached, and only
            // one of them is returned.
            var redBmp = (ImageSource)new ImageSourceConverter().ConvertFromString("pack://application:,,,/TelriVio;component/DortaDex/Common/Images/RedFlag.png");
            var yellowBmp = (ImageSource)new ImageSourceConverter().ConvertFromString("pack://application:,,,/TelriVio;component/DortaDex/Common/Images/YellowFlag.png");
            var greenBmp = (ImageSource)new ImageSourceConverter().ConvertFromString("pack://application:,,,/TelriVio;component/DortaDex/Common/Images/GreenFlag.png");
            var grayBmp = (ImageSource)new ImageSourceConverter().ConvertFromString("pack://application:,,,/TelriVio;component/DortaDex/Common/Images/GrayFlag.png");

            if (value == null || !(value is LayoutBlockParams))
            {
                return grayBmp;
            }
            switch (((LayoutBlockParams)value).LayoutBlockTrafficLight)
            {
                case BoardUtilities.LayoutAnalysisTrafficLight.Green:
                    return  greenBmp ;
                case BoardUtilities.LayoutAnalysisTrafficLight.Yellow:
                    return yellowBmp;
                case BoardUtilities.LayoutAnalysisTrafficLight.Red:
                    return redBmp;
               case BoardUtilities.LayoutAnalysisTrafficLight.NA:
                    return grayBmp;
                default:
                    return grayBmp;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class QuerySizeConverter : IValueConverter
    {
        /// <summary>
        /// Built lazily on first access and shared by every instance. SortedDictionary keeps the
        /// keys in ascending order, and the loop in Convert relies on that order to pick the
        /// smallest fitting unit.
        /// </summary>
        private static SortedDictionary<double, string> _abbreviations;

        private static SortedDictionary<double, string> Abbreviations
        {
            get
            {
                if (_abbreviations == null)
                {
                    _abbreviations = new SortedDictionary<double, string>();
                    _abbreviations.Add(Math.Pow(10, 0), "");
                    _abbreviations.Add(Math.Pow(10, 3), "K");
                    _abbreviations.Add(Math.Pow(10, 6), "M");
                    _abbreviations.Add(Math.Pow(10, 9), "G");
                    _abbreviations.Add(Math.Pow(10, 12), "T");
                }
                return _abbreviations;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed long is accepted, so an int or any other type shows "-", the same as a
            // negative count.
            if (!(value is long) || (long)value < 0)
            {
                return "-";
            }
            var intVal = (long) value;
            if (intVal == 0)
            {
                return Localize.Me("No cells");
            }
            // Takes the first unit whose next step up exceeds the count. For example, 2,400,000
            // fails at 1 and 1000, then fits under 10^6 × 1000, so Math.Round(2.4) gives 2 and the
            // result is "2M cells".
            foreach (var keyVal in Abbreviations.Keys)
            {
                var key = (double) keyVal;

                // The 10^12 key matches unconditionally, so larger counts stay in T; for example,
                // 5×10^15 becomes "5000T cells".
                if (intVal < key * 1000 || key >= Math.Pow(10, 12))
                {
                    // Math.Round with no mode rounds midpoints to even, so 2,500 gives 2K while
                    // 3,500 gives 4K. Rounding can also reach a full unit: 999,600 becomes "1000K
                    // cells".
                    var test = Math.Round(intVal/key, 0);
                    return test + Abbreviations[key] + " " + Localize.Me("cells");
                }
            }
            return "-";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
