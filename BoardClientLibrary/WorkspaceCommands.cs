using System.Windows.Input;

namespace BoardClientLibrary
{
    /// <summary>The commands that the workspace of the main window handles.</summary>
    public static class WorkspaceCommands
    {
        /// <summary>Shows its parameter, a Notification.</summary>
        public static readonly RoutedUICommand ShowNotification = new RoutedUICommand("Show Notification", "ShowNotification", typeof(WorkspaceCommands));
        public static readonly RoutedUICommand Disconnect = new RoutedUICommand("Disconnect", "Disconnect", typeof(WorkspaceCommands));
        public static readonly RoutedUICommand CloseCapsule = new RoutedUICommand("Close Capsule", "CloseCapsule", typeof(WorkspaceCommands));
    }
}
