using System;
using System.Collections.Generic;
using BoardBaseClasses;
using BoardSharedStructures;
using BoardSharedStructures.DBManagement;
using BoardUtilities;

namespace BoardClientLibrary
{
    public partial class BoardServerService
    {
        public Dictionary<CrawlerSourceEnum, List<TypedPair<Guid, CrawlerResult>>> CrawlerFind(string databaseName, string text)
        {
            return BoardServerInterface.BoardServerInterface.CrawlerFind(databaseName, text);
        }

        public List<string> CrawlerGetDbList()
        {
            return BoardServerInterface.BoardServerInterface.CrawlerGetDbList();
        }

        public GenericSerializableHashtable<int, int> RelationsMoreAggregateGetIdxs(string databaseName, int entityIdx, int memberIdx)
        {
            return BoardServerInterface.BoardServerInterface.RelationsMoreAggregateGetIdxs(databaseName, entityIdx, memberIdx);
        }

        public LayoutResponse ExecuteLayout(CoreLayout layout, ClientFilters filters, string capsulePath, Guid screenId, string objectName)
        {
            return BoardServerInterface.BoardServerInterface.ExecuteLayout(layout, filters);
        }

        public void CheckIfThereIsANewDataDictionary(string databaseName)
        {
            BoardContext.Current.SetDataDictionary(databaseName, BoardServerInterface.BoardServerInterface.AskDataDictionary(databaseName));
        }

        public void ClearCube(string databaseName, string cubeName, bool useFilters, ClientFilters filters)
        {
            BoardServerInterface.BoardServerInterface.ClearCube(databaseName, cubeName, useFilters, filters);
        }

        public void ClearCubes(string databaseName, bool useFilters, ClientFilters filters, List<string> cubes)
        {
            BoardServerInterface.BoardServerInterface.ClearCubes(databaseName, useFilters, filters, cubes);
        }

        public void ClearEntity(string databaseName, string path, string fileName, int entityIdx)
        {
            BoardServerInterface.BoardServerInterface.ClearEntity(databaseName, entityIdx);
        }

        /// <summary>The cube groups are the client's (the dictionary keeps them); the server changes the cube.</summary>
        public void CubeDefine(string databaseName, Cube cube, CubeVersionsCreationMode versionsCreationMode, List<DB_Group> cubeGroups, bool beamCalling, bool beamAutocomplete)
        {
            BoardServerInterface.BoardServerInterface.CubeDefine(databaseName, cube);
        }
    }

    /// <summary>Runs work on a pool thread; its completion and failure come back on the thread that started it.</summary>
    public class BackgroundWorkerService : IBackgroundWorkerService
    {
        public void Execute<TInput, TOutput>(TInput argument, Func<TInput, TOutput> work, Action<TOutput> completed, Action<Exception> failed)
        {
            var worker = new BoardSilverlightSharedStructures.BoardBackgroundWorker<TInput, TOutput>();
            worker.DoWork += (s, e) => e.Result = work(e.Argument);
            worker.RunWorkerCompleted += (s, e) => completed(e.Result);
            worker.RunWorkerFailed += (s, e) => failed(e.Error);
            worker.RunWorkerAsync(argument);
        }
    }
}

namespace BoardClientLibrary
{
    public partial class BoardServerService
    {
        public GenericSerializableHashtable<int, RowFormat> EntityRowsFormatLoad(string databaseName, int entityIdx, string name)
        {
            return BoardServerInterface.BoardServerInterface.EntityRowsFormatLoad(databaseName, entityIdx, name);
        }

        public void EntityRowsFormatSave(string databaseName, int entityIdx, string name, GenericSerializableHashtable<int, RowFormat> rowsFormat, bool isDefault)
        {
            BoardServerInterface.BoardServerInterface.EntityRowsFormatSave(databaseName, entityIdx, name, rowsFormat, isDefault);
        }

        public void EntityRowsFormatDelete(string databaseName, int entityIdx, string name)
        {
            BoardServerInterface.BoardServerInterface.EntityRowsFormatDelete(databaseName, entityIdx, name);
        }
    }
}
