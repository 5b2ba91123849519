/*
 * Value converter that enables the message-body button by action type. A string parameter tells
 * whether the button is on the properties tab: there it is enabled only for BroadcastingActionTXT,
 * and elsewhere for every other type. Null is always false. Converting back treats the parameter
 * as a Type and creates an instance of it when it implements an interface named ISimpleAction.
 */
using System;
using System.Reflection;
using System.Windows.Data;
using Procedures.Action;

namespace EvvaRex.BoardProcedures
{
    public class IsMessageBodyButtonEnabledConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return false;
            }

            Type type = value.GetType();
            var paramValue = parameter as string;
            // bool.Parse accepts only "true" or "false", ignoring case; a null or empty parameter
            // means false, and any other text such as "yes" throws FormatException.
            var isOnPropertiesTab = bool.Parse(String.IsNullOrEmpty(paramValue) ? "false" : paramValue);

            if (isOnPropertiesTab)
            {
                // Exact type equality is used, so subclasses of BroadcastingActionTXT count as
                // other types.
                return (type == typeof(BroadcastingActionTXT));
            }

            return (type != typeof(BroadcastingActionTXT));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value is ignored; a parameter that is not a Type throws
            // InvalidCastException.
            var type = (Type)parameter;

            if (type == null)
            {
                return null;
            }

            Type[] interfaces = type.GetInterfaces();
            foreach (Type iinterfaces in interfaces)
            {
                if (iinterfaces.Name.Equals("ISimpleAction"))
                {
                    // Activator.CreateInstance needs a parameterless constructor on the type.
                    return Activator.CreateInstance(type);
                }
            }

            return null;
        }
    }
}
