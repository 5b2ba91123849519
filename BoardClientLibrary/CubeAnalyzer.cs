using System.Linq;
using System.Windows;
using BoardBaseClasses;
using BoardSharedStructures;

namespace BoardClientLibrary
{
    /// <summary>Looks for what is wrong with the structure of cubes.</summary>
    public static class CubeAnalyzer
    {
        /// <summary>Tells the user when the cube is structured by two entities of which one aggregates into the other (the less detailed is redundant); with showIfOk also when it is fine.</summary>
        public static void RunAnalysis(DataDictionary dataDictionary, Cube cube, bool showIfOk)
        {
            var redundant = cube.Structure.Where(e => cube.Structure.Any(other => other != e && dataDictionary.AggregatesInto(other, e))).Select(dataDictionary.GetEntity).Where(e => e != null).ToList();
            string message = redundant.Count > 0
                ? string.Format("The cube {0} is structured by {1}, which its other entities already give.", cube.Description, string.Join(", ", redundant.Select(e => e.Description)))
                : showIfOk ? string.Format("The structure of the cube {0} is fine.", cube.Description) : null;
            if (message != null && BoardContext.Current.MainWindow != null)
                WorkspaceCommands.ShowNotification.Execute(new Notification(message, redundant.Count > 0), BoardContext.Current.MainWindow);
        }
    }
}
