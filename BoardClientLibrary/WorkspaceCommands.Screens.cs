using System.Windows.Input;

namespace BoardClientLibrary
{
    public static partial class WorkspaceCommands
    {
        /// <summary>Opens the blackboard: a room (its Guid) or a new desktop with a mini-screen's control (CompositeContainerCommandArg).</summary>
        public static readonly RoutedUICommand OpenBlackBoard = new RoutedUICommand("Open BlackBoard", "OpenBlackBoard", typeof(WorkspaceCommands));

        /// <summary>Closes the tab of the screen whose Guid is the parameter.</summary>
        public static readonly RoutedUICommand CloseScreen = new RoutedUICommand("Close Screen", "CloseScreen", typeof(WorkspaceCommands));

        /// <summary>Opens the capsule at the path (of the server's capsule tree) given as parameter.</summary>
        public static readonly RoutedUICommand OpenCapsule = new RoutedUICommand("Open Capsule", "OpenCapsule", typeof(WorkspaceCommands));
    }
}
