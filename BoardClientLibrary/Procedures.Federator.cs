using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using BoardSharedStructures;
using BoardUtilities;

namespace Procedures
{
    public static partial class ClientProcedureRunner
    {
        /// <summary>Runs the actions of the procedure under the selection; shows what the server reports.</summary>
        public static void RunProcedure(Procedure procedure, ClientFilters filters)
        {
            MouseManager.SetWait();
            try
            {
                var reports = new List<string>();
                foreach (var group in procedure.AdvancedObservableDataModel.ObservableDataModel)
                    foreach (var mdx in group.ObservableCollection.OfType<Action.MdxAction>())
                        reports.Add(BoardServerInterface.BoardServerInterface.RunFederator(mdx.DatabaseName, mdx.ConnectionName, mdx.CubeName, mdx.IncludedEntities.Keys.ToList(),
                            mdx.ForcedBaseEntities.Select(f => f.String).ToList(), mdx.ForcedMeasures.Select(f => f.String).ToList()));
                BoardMessageBox.Show(string.Join(Environment.NewLine, reports), procedure.Description, MessageBoxButton.OK, MessageBoxImage.Information, false);
            }
            finally
            {
                MouseManager.SetToNull();
            }
        }
    }
}

namespace BoardClientLibrary
{
    /// <summary>A screen that edits an action of a procedure (the one its parts show).</summary>
    public interface IActionContainer : INotifyPropertyChanged
    {
        Procedures.Action.ISimpleAction TempAction { get; set; }
    }
}

