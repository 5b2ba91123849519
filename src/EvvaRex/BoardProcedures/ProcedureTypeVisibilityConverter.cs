namespace EvvaRex.BoardProcedures
{
    using Procedures;
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Shows an element only when the bound ProcedureType equals the type named in
    /// ConverterParameter.
    /// </summary>
    public class ProcedureTypeVisibilityConverter: IValueConverter
    {
        /// <summary>
        /// Converts Visibility parameter to value.
        /// </summary>
        /// <param name="value">Mapping Function Value</param>
        /// <param name="targetType">Target</param>
        /// <param name="parameter">Parameter</param>
        /// <param name="culture">Language</param>
        /// <returns>Visibility Value</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A missing or non-string parameter hides the element.
            if (parameter == null || !(parameter is string))
                return Visibility.Collapsed;

            // The parameter must exactly match an enum member name, or Enum.Parse throws.
            var procedureType = Enum.Parse(typeof(ProcedureType), (string)parameter);
            // The bound value has to be a ProcedureType; any other value makes this cast throw.
            if ((ProcedureType)procedureType == (ProcedureType)value)
                return Visibility.Visible;
            else
                return Visibility.Collapsed;
        }

        /// <summary>
        /// > Convert Back.<br />
        /// Thrown exception.
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="targetType">Target</param>
        /// <param name="parameter">Parameter</param>
        /// <param name="culture">Language</param>
        /// <returns>Exception</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
