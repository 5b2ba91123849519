// The procedures' helpers of the client: the database list of their dialogs, their converters and messages.
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using BoardBaseClasses;
using BoardSharedStructures;

namespace TelriVio
{
    /// <summary>The databases of the connected server, for the database lists of the procedure dialogs.</summary>
    public class DatabasesProxy
    {
        public static DatabasesProxy DatabasesProvider { get; } = new DatabasesProxy();

        public ObservableCollection<string> Databases
        {
            get { return BoardContext.Current.AvailableDatabases; }
        }
    }

    /// <summary>True gives Collapsed, false Visible.</summary>
    public class BoolNegateVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool && (bool)value ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Visibility.Visible.Equals(value);
        }
    }
}

namespace EvvaRex.BoardProcedures
{
    /// <summary>
    /// Whether the step is of the kind given as parameter; choosing the kind (true) gives a new step of it, which the
    /// step window then edits (through IsMessageBodyButtonEnabledConverter.ConvertBack, which makes it).
    /// </summary>
    public class ActionTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && value.GetType() == parameter as Type;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return true.Equals(value) ? new IsMessageBodyButtonEnabledConverter().ConvertBack(value, targetType, parameter, culture) ?? Binding.DoNothing : Binding.DoNothing;
        }
    }
}

namespace ViewModelUtils
{
    /// <summary>Asks for the point-and-click window of a layout the server computed.</summary>
    public class ShowPointAndClickWindowMessage : GalaSoft.MvvmLight.Messaging.MessageBase
    {
        public ShowPointAndClickWindowMessage(string title, DataViewLayout layout, LayoutResponse response, ClientFilters filters)
        {
            Title = title;
            Layout = layout;
            Response = response;
            Filters = filters;
        }

        public string Title { get; private set; }

        public DataViewLayout Layout { get; private set; }

        public LayoutResponse Response { get; private set; }

        public ClientFilters Filters { get; private set; }
    }
}

// Namespaces that the procedures' files import but that hold none of the types those files use.
namespace EvvaRex.Dialogs { }
namespace EvvaRex.Enums { }
namespace BoardClientLibrary.RegionMessageStructures { }
namespace BoardClientLibrary.Desktop.SecuritySheet { }
namespace BoardSharedStructures.DataDictionaryDynamicMembers { }
namespace TelriVio.EvvaRex.DataDictionaryItemsWindow { }
namespace BoardProcedures.DataFlow.Kino { }
namespace Security { }
namespace Utilities { }
namespace Board { }

namespace EvvaRex.BoardProcedures
{
    /// <summary>Whether two steps are the same step (the same ID): the step the debug window shows next is highlighted.</summary>
    public class SameActionConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var first = values[0] as Procedures.Action.IAction;
            var second = values[1] as Procedures.Action.IAction;
            return first != null && second != null && first.ID == second.ID;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
