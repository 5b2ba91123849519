using System.Windows.Input;

namespace BoardClientLibrary
{
    public static partial class WorkspaceCommands
    {
        /// <summary>Shows the DB Manager on the database its parameter (an ObjectValueCommandParameter) names.</summary>
        public static readonly RoutedUICommand ChangeAdminDb = new RoutedUICommand("Change Admin Database", "ChangeAdminDb", typeof(WorkspaceCommands));
    }
}
