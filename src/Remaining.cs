using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using BoardUtilities.Globalization;

namespace TelriVio
{
    /// <summary>The colour picker's optional buttons (the converter parameter of ColorButtonVisibilityMultiConverter).</summary>
    public enum ColorPickerMenuItems
    {
        Transparent,
        MoreOptions,
        ColorTextboxVisibility,
        ResetDefault
    }

    /// <summary>An editor that a data-view cell opens to enter its value.</summary>
    public interface IDataEntryHelper
    {
        object Value { get; }
    }

    /// <summary>A tab of the layout options.</summary>
    public interface ILayoutOptionsTab
    {
        event RoutedEventHandler StopLightChangeEvent;
    }

    public interface IResizingAdorner
    {
    }

    public interface IObserver
    {
        void Notify(object anObject);
    }

    public interface IObservable
    {
        void Register(IObserver anObserver);
        void UnRegister(IObserver anObserver);
        void NotifyObservers(object anObject);
    }

    /// <summary>The docking host a ManagedContent window belongs to.</summary>
    public class DockManager
    {
    }

    /// <summary>The pane of a DockManager that holds a ManagedContent.</summary>
    public class Pane
    {
    }

    /// <summary>The children of a PageElement.</summary>
    public class PageElementCollection : ObservableCollection<PageElement>
    {
        public PageElementCollection(PageElement owner)
        {
            Owner = owner;
        }

        public PageElement Owner { get; private set; }
    }

    public static class BackgroundWorkerExtensions
    {
        /// <summary>Execute with an untyped argument and result (callers that pass a null argument).</summary>
        public static void Execute(this BoardSharedStructures.IBackgroundWorkerService service, object argument, Func<object, object> work, Action<object> completed, Action<Exception> failed)
        {
            service.Execute<object, object>(argument, work, completed, failed);
        }
    }

    /// <summary>The "What's this?" help of FontDialog's fields, by the field's x:Name.</summary>
    public static class ToolTipMessage
    {
        static readonly Dictionary<string, string> Messages = new Dictionary<string, string>
        {
            { "FontFamily", "The family of the font; type to find it in the list." },
            { "FontStyle", "Normal, italic or oblique letters." },
            { "FontWeight", "How thick the letters are drawn." },
            { "FontSize", "The size of the letters, in points." },
            { "FontStretch", "How wide the letters are drawn." }
        };

        public static string GetToolTipMessage(string controlName)
        {
            string key = (controlName ?? "").Replace("TextBox", "").Replace("ListBox", "");
            string message;
            return Localize.Me(Messages.TryGetValue(key, out message) ? message : "No help for this field.");
        }
    }

    /// <summary>The font FontDialog edits.</summary>
    public class WPFFont
    {
        public static readonly double[] FontSizes = { 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72 };

        public FontFamily FontFamily { get; set; } = SystemFonts.MessageFontFamily;
        public FontStyle FontStyle { get; set; } = FontStyles.Normal;
        public FontWeight FontWeight { get; set; } = FontWeights.Normal;
        public FontStretch FontStretch { get; set; } = FontStretches.Normal;
        public double FontSize { get; set; } = 12;
        public TextDecorationCollection TextDecorationCollection { get; set; }
        public SolidColorBrush Foreground { get; set; } = Brushes.Black;
    }
}

namespace BoardUtilities
{
    /// <summary>A control that shows the user something is in progress.</summary>
    public interface IWaitControl
    {
    }

    /// <summary>A control that readies its content (all of it, not only what is in view) before it is printed.</summary>
    public interface IBoardInitializeForPrinting
    {
        void InitializeContentForPrinting();
    }
}
