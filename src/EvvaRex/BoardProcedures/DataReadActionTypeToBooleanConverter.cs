/*
 * One-way WPF value converter that returns true when the bound object is an SQL, ASCII, SAP or
 * board connector data-reader action, or derives from one of them, and false for anything else,
 * including null.
 */
using System;
using System.Windows.Data;
using Procedures.Action;

namespace EvvaRex.BoardProcedures
{
    public class DataReadActionTypeToBooleanConverter : IValueConverter
    {
        public object Convert(object value,
            Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // These instances exist only to obtain each reader's Type, and all four are built
                // again on every call.
                var boardActionType = (new SQLDataReaderAction()).GetType();
                var asciiActionType =  (new ASCIIDataReaderAction()).GetType();
                var sapActionType = (new SAPDataReaderAction()).GetType();
                var boardConnectorActionType = (new BoardConnectorDataReaderAction()).GetType();
                Type type = value.GetType();
                // The name test matches the type itself by its short name, with no namespace
                // checked, and IsSubclassOf adds derived types; IsSubclassOf alone is false for
                // the type itself.
                if (type.Name.Equals(boardActionType.Name) || type.IsSubclassOf(boardActionType))
                {
                    return true;
                }
                if (type.Name.Equals(asciiActionType.Name) || type.IsSubclassOf(asciiActionType))
                {
                    return true;
                }
                if (type.Name.Equals(sapActionType.Name) || type.IsSubclassOf(sapActionType))
                {
                    return true;
                }
                if (type.Name.Equals(boardConnectorActionType.Name) || type.IsSubclassOf(boardConnectorActionType))
                {
                    return true;
                }
            }
            return false;
        }

        public object ConvertBack(object value,
            Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Converting back throws, so a binding using this converter must be one-way.
            throw new NotSupportedException();
        }
    }
}
