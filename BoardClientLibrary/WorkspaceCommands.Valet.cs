using System.Windows.Input;

namespace BoardClientLibrary
{
    public static partial class WorkspaceCommands
    {
        /// <summary>Switches the screens between design and run.</summary>
        public static readonly RoutedUICommand DesignMode = new RoutedUICommand("Design Mode", "DesignMode", typeof(WorkspaceCommands));
        /// <summary>Adds a screen to the current capsule and shows it; its parameter, a TemporaryScreen, names it and its database.</summary>
        public static readonly RoutedUICommand NewScreenWithParameters = new RoutedUICommand("New Screen", "NewScreenWithParameters", typeof(WorkspaceCommands));
        public static readonly RoutedUICommand RefreshScreen = new RoutedUICommand("Refresh Screen", "RefreshScreen", typeof(WorkspaceCommands));
    }
}
