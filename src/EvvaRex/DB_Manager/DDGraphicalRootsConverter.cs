using System;
using BoardSharedStructures;
using BoardSharedStructures.DBManagement;
using System.Windows.Data;

namespace EvvaRex.DB_Manager
{
    /// <summary>
    /// Takes a temporal flag and a <see cref="DataDictionary"/> and returns either the temporal
    /// or the non-temporal roots of the data dictionary.
    /// </summary>
    public class DDGraphicalRootsConverter : IMultiValueConverter
    {
        #region Converter Implementation

        /// <summary>
        /// Expects exactly two bound values, a bool temporal flag first and a DataDictionary
        /// second; anything else, including a binding still unresolved, yields null instead of
        /// throwing.
        /// </summary>
        public object Convert(object[] values, 
            Type targetType, object parameter, 
            System.Globalization.CultureInfo culture)
        {
            if (values == null || values.Length != 2 
                || values[0] == null || !(values[0] is bool)
                || values[1] == null || !(values[1] is DataDictionary))
            {
                return null;
            }
            if ((bool)values[0]) // is Temporal Entity
            {
                return ((DataDictionary)values[1]).Roots_TemporalActive;
            }
            return ((DataDictionary)values[1]).Roots_NoTemporal;
        }

        public object[] ConvertBack(object value,
            Type[] targetTypes, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // The converter is one-way; a two-way binding through it throws here.
            throw new NotSupportedException();
        }

        #endregion
    }
}
