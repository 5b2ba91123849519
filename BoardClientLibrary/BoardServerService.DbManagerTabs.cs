using System;
using System.Collections.Generic;
using BoardBaseClasses;
using BoardSharedStructures;
using BoardSharedStructures.DBManagement;
using BoardSilverlightSharedStructures;
using BoardUtilities;
using Server = BoardServerInterface.BoardServerInterface;

namespace BoardClientLibrary
{
    public partial class BoardServerService
    {
        public void CubeDefine(string databaseName, Cube cube, CubeVersionsCreationMode versionsCreationMode, List<DB_Group> cubeGroups, bool beamCalling, bool beamAutocomplete)
        {
            cube.Idx = Server.CubeDefine(databaseName, cube, versionsCreationMode, cubeGroups, beamCalling, beamAutocomplete);
        }

        public void ClearCube(string databaseName, string cubeName, bool useFilters, ClientFilters filters)
        {
            Server.ClearCube(databaseName, cubeName, useFilters, filters);
        }

        public void ClearCubes(string databaseName, bool useFilters, ClientFilters filters, List<string> cubes)
        {
            Server.ClearCubes(databaseName, useFilters, filters, cubes);
        }

        public ServerResponse CubeDefineVariances(string databaseName, Cube cube)
        {
            return Server.CubeDefineVariances(databaseName, cube);
        }

        public void ClearVariance(string databaseName, string cubeName, VarianceModeEnum variance)
        {
            Server.ClearVariance(databaseName, cubeName, variance);
        }

        public object ClearEntity(string databaseName, string profile, string user, int entityIdx)
        {
            return Server.ClearEntity(databaseName, entityIdx);
        }

        public void CheckIfThereIsANewDataDictionary(string databaseName)
        {
            var current = Server.AskDataDictionary(databaseName);
            if (!Utils.CompareObjects(current, BoardContext.Current.GetDataDictionary(databaseName)))
                BoardContext.Current.SetDataDictionary(databaseName, current);
        }
    }

    /// <summary>Runs work on a background worker; the completion runs on the thread that started it.</summary>
    public class BackgroundWorkerService : IBackgroundWorkerService
    {
        public void Execute<TInput, TOutput>(TInput input, Func<TInput, TOutput> work, Action<TOutput> completed, Action<Exception> failed)
        {
            var worker = new BoardBackgroundWorker<TInput, TOutput>();
            worker.DoWork += (o, e) => e.Result = work(e.Argument);
            worker.RunWorkerCompleted += (o, e) =>
            {
                if (e.Error == null)
                    completed(e.Result);
                else
                    failed(e.Error);
            };
            worker.RunWorkerAsync(input);
        }
    }
}
