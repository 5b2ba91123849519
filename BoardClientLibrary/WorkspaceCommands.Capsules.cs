using System.Windows.Input;

namespace BoardClientLibrary
{
    public static partial class WorkspaceCommands
    {
        /// <summary>Opens the screen template named by the parameter, to edit it.</summary>
        public static readonly RoutedUICommand GoToScreenTemplate = new RoutedUICommand("Go To Screen Template", "GoToScreenTemplate", typeof(WorkspaceCommands));

        /// <summary>Removes the screen template whose Guid is the parameter from the current capsule.</summary>
        public static readonly RoutedUICommand RemoveTemplateFromManager = new RoutedUICommand("Remove Template", "RemoveTemplateFromManager", typeof(WorkspaceCommands));
    }
}
