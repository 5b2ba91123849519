/*
 * A WPF multi-value converter that returns the first bound value cast to RelationshipPair; the
 * second value is cast to SummaryRelationshipsDetailsViewModel, and converting back throws
 * NotSupportedException.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using BoardClientLibrary.Valet;

namespace ValetUI
{
    public class RelationshipConverter : System.Windows.Data.IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //values[0] will contain the actual value of the bound property,
            //values[1] will contain the data context.
            RelationshipPair obj = (RelationshipPair)values[0];
            // Like the cast above, this throws InvalidCastException for a value of another type,
            // while null passes through.
            SummaryRelationshipsDetailsViewModel viewModel = (SummaryRelationshipsDetailsViewModel)values[1];
            return obj;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
