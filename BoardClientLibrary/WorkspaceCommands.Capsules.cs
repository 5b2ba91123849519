using System.Windows.Input;

namespace BoardClientLibrary
{
    public static partial class WorkspaceCommands
    {
        /// <summary>Opens the screen template named by the parameter, to edit it.</summary>
        public static readonly RoutedUICommand GoToScreenTemplate = new RoutedUICommand("Go To Screen Template", "GoToScreenTemplate", typeof(WorkspaceCommands));

        /// <summary>Opens the screen of the current capsule named by the parameter, in a tab of its own.</summary>
        public static readonly RoutedUICommand GoToScreen = new RoutedUICommand("Go To Screen", "GoToScreen", typeof(WorkspaceCommands));

        /// <summary>Shows the screen of the current capsule named by the parameter in the selected screen tab.</summary>
        public static readonly RoutedUICommand GoToScreenSelf = new RoutedUICommand("Go To Screen", "GoToScreenSelf", typeof(WorkspaceCommands));

        /// <summary>Removes the screen template whose Guid is the parameter from the current capsule.</summary>
        public static readonly RoutedUICommand RemoveTemplateFromManager = new RoutedUICommand("Remove Template", "RemoveTemplateFromManager", typeof(WorkspaceCommands));
    }
}
