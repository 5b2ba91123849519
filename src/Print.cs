// The print, export and share dialogs' own types (src/EvvaRex: BoardPrintDialog, BoardConfigurePrintDialog,
// DateTimeConfigWindow, ShareDialog).
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using BoardBaseClasses;
using BoardSharedStructures;

namespace EvvaRex
{
    /// <summary>The page orientation a screen's pages are forced to; Default follows the printer.</summary>
    public enum ForcePageLayoutEnum
    {
        Default,
        Landscape,
        Portrait
    }

    /// <summary>An element of the screen in the print lists.</summary>
    public class PrintElement
    {
        public string Description { get; set; }
        public BoardBaseControl Element { get; set; }
        public Guid ID { get; set; }
    }

    /// <summary>A pager of the screen, as the print configuration offers it.</summary>
    public class PagerListItem
    {
        public PagerListItem(string name, Guid id)
        {
            Name = name;
            ID = id;
        }

        public string Name { get; private set; }
        public Guid ID { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>Which formats the date and time window offers.</summary>
    public enum ShowDateOrTimeEnum
    {
        ShowOnlyDate,
        ShowOnlyTime,
        // The print template's commands name them so.
        Date = ShowOnlyDate,
        Time = ShowOnlyTime
    }

    /// <summary>What a screen is shared as: a picture, or a link file with or without its selection.</summary>
    public enum ShareType
    {
        Snapshot,
        FileWithoutFilters,
        FileWithFilters
    }
}

namespace EvvaRex
{
    /// <summary>The brush of a text that Utils.ConvertBrushToString wrote; none (the property's default) for an empty text.</summary>
    public class BrushStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (object)BoardUtilities.Utils.ConvertStringToBrush(value as string) ?? DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>Visible for a message about a waiting procedure, which can be executed.</summary>
    public class ProcedureMessageVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is AbstractProcedureMessage ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

// Imported by the print dialog, which uses none of its types.
namespace Procedures.Action { }
