using System;
using System.Collections.Generic;
using BoardUtilities;

namespace BoardSharedStructures
{
    public static partial class ServiceLocator
    {
        public static IBackgroundWorkerService BackgroundWorkerService { get; set; }
    }

    /// <summary>Runs work off the calling thread and hands its result (or its error) back.</summary>
    public interface IBackgroundWorkerService
    {
        void Execute<TArgument, TResult>(TArgument argument, Func<TArgument, TResult> work, Action<TResult> completed, Action<Exception> failed);

        void Sleep(int milliseconds);
    }

    public partial interface IBoardServerService
    {
        /// <summary>The names of the FastTracks (SQL federator configurations) the server keeps.</summary>
        List<string> GetSQLFederatorProtocols();

        /// <summary>A database's connections, "@name" for a relational connection, "#name" for an ODBC data source.</summary>
        IEnumerable<string> DataReader_GetConnectionsList(string databaseName);

        DataReadSqlTablesResponse DataReader_GetSqlTablesList(string databaseName, string connectionName, string filter);

        /// <summary>The parents of a member, by the parent entity.</summary>
        GenericSerializableHashtable<int, int> RelationsMoreAggregateGetIdxs(string databaseName, int entityIdx, int elementIdx);
    }

    public partial interface IDialogService
    {
        /// <summary>Asks a name to save a FastTrack as; false when the user cancels.</summary>
        bool ShowFastTrackSaveAsDialog(string initialName, ref string chosenName);

        /// <summary>Asks a new name for a FastTrack; false when the user cancels.</summary>
        bool ShowFastTrackRenameDialog(string initialName, ref string newName);
    }
}
