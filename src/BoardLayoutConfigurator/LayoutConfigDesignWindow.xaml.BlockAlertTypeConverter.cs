/*
 * Turns three boolean binding values into the array of AlertTypeEnum values a block may be given.
 * The third flag takes precedence over the first, and the second counts only when both of the
 * others are false.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using BoardSharedStructures;
using BoardUtilities;
using GalaSoft.MvvmLight.Messaging;

namespace BoardLayoutConfigurator
{
    public class BlockAlertTypeConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any slot that is not a bool yields null, and at least three values are expected.
            if (!(values[0] is bool) || !(values[1] is bool) || !(values[2] is bool)) return null;

            var choices = Enum.GetValues(typeof(AlertTypeEnum));

            if ((bool)values[2]) return choices.Cast<AlertTypeEnum>().Where(lvalue => lvalue != AlertTypeEnum.NONE).ToArray();

            if ((bool)values[0]) return choices.Cast<AlertTypeEnum>().Where(lvalue => lvalue != AlertTypeEnum.NONE && lvalue != AlertTypeEnum.ACCEPTABLE && lvalue != AlertTypeEnum.YIELD && lvalue != AlertTypeEnum.PENDING).ToArray();

            // On this path the second flag only decides whether NONE stays in the list, while
            // ACCEPTABLE, YIELD and PENDING are always dropped.
            return choices.Cast<AlertTypeEnum>().Where(lvalue => ((bool)values[1] || lvalue != AlertTypeEnum.NONE) && lvalue != AlertTypeEnum.ACCEPTABLE && lvalue != AlertTypeEnum.YIELD && lvalue != AlertTypeEnum.PENDING).ToArray();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
