// Stand-in for the Actipro ribbon command plumbing (vendor library not served by any registry): runs and queries commands for the ribbon controls.
using System;
using System.Windows;
using System.Windows.Input;

namespace ActiproSoftware.Windows.Controls.Ribbon.Controls.Commands
{
    internal static class CommandHelper
    {
        public static bool CanExecute(ICommand command, object parameter, IInputElement target)
        {
            var routed = command as RoutedCommand;
            return routed != null ? routed.CanExecute(parameter, target) : command.CanExecute(parameter);
        }

        public static void Execute(ICommand command, object parameter, IInputElement target)
        {
            if (command == null || !CanExecute(command, parameter, target))
            {
                return;
            }
            var routed = command as RoutedCommand;
            if (routed != null)
            {
                routed.Execute(parameter, target);
            }
            else
            {
                command.Execute(parameter);
            }
        }

        public static void Rehook(object oldCommand, object newCommand, EventHandler handler)
        {
            if (oldCommand is ICommand)
            {
                ((ICommand)oldCommand).CanExecuteChanged -= handler;
            }
            if (newCommand is ICommand)
            {
                ((ICommand)newCommand).CanExecuteChanged += handler;
            }
        }
    }
}
