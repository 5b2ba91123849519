using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace ValetUI
{
    /// <summary>
    /// The view models' MvvmLight RelayCommands tell no change of CanExecute by themselves: a button
    /// with Requery set asks its command again whenever WPF re-queries the commands (input, focus).
    /// </summary>
    public static class CommandRequery
    {
        public static readonly DependencyProperty RequeryProperty = DependencyProperty.RegisterAttached("Requery", typeof(bool), typeof(CommandRequery), new PropertyMetadata(false, RequeryChanged));
        private static readonly DependencyProperty HandlerProperty = DependencyProperty.RegisterAttached("Handler", typeof(EventHandler), typeof(CommandRequery));

        public static bool GetRequery(DependencyObject d) { return (bool)d.GetValue(RequeryProperty); }
        public static void SetRequery(DependencyObject d, bool value) { d.SetValue(RequeryProperty, value); }

        private static void RequeryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (ButtonBase)d;
            // RequerySuggested keeps its handlers weakly: the button keeps this one alive.
            EventHandler handler = (s, a) =>
            {
                var raise = button.Command == null ? null : button.Command.GetType().GetMethod("RaiseCanExecuteChanged", Type.EmptyTypes);
                if (raise != null)
                    raise.Invoke(button.Command, null);
            };
            button.SetValue(HandlerProperty, handler);
            CommandManager.RequerySuggested += handler;
        }
    }

    /// <summary>A wizard step's Position (from 1) as the index of its tab (from 0).</summary>
    public class StepPositionToIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (int)value - 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (int)value + 1;
        }
    }
}
