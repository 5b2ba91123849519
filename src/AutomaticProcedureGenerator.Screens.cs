using System;
using System.Windows;
using BoardBaseClasses;
using BoardClientLibrary;

namespace Procedures.Action
{
    /// <summary>Procedures the client makes and runs at once.</summary>
    public static partial class AutomaticProcedureGenerator
    {
        /// <summary>Shows the screen of the capsule at the path of the server's tree, opening the capsule when it is not the open one; newTab opens it in a tab of its own.</summary>
        public static void ExecuteGotoScreen(Guid screenId, string databaseName, string capsuleFullPath, bool newTab)
        {
            var main = BoardContext.Current.MainWindow;
            var capsule = BoardContext.Current.CurrentCapsule;
            if (capsule == null || !string.Equals(capsule.Path, capsuleFullPath, StringComparison.OrdinalIgnoreCase))
            {
                WorkspaceCommands.OpenCapsule.Execute(capsuleFullPath, main);
                capsule = BoardContext.Current.CurrentCapsule;
            }
            if (capsule == null || !capsule.ScreenList.ContainsKey(screenId))
                return;
            (newTab ? WorkspaceCommands.GoToScreen : WorkspaceCommands.GoToScreenSelf).Execute(capsule.ScreenList[screenId], main);
        }
    }
}
