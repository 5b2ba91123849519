using System;
using System.Collections.Generic;
using BoardSharedStructures.DBManagement;
using BoardUtilities;

namespace BoardSharedStructures
{
    public static partial class ServiceLocator
    {
        public static IBackgroundWorkerService BackgroundWorkerService { get; set; }
    }

    /// <summary>Runs work away from the window's thread, then its completion (or failure) back on it.</summary>
    public interface IBackgroundWorkerService
    {
        void Execute<TInput, TOutput>(TInput argument, Func<TInput, TOutput> work, Action<TOutput> completed, Action<Exception> failed);
    }

    public partial interface IBoardServerService
    {
        /// <summary>The cubes, entities, members and screens of the database whose names contain the text, by kind.</summary>
        Dictionary<CrawlerSourceEnum, List<TypedPair<Guid, CrawlerResult>>> CrawlerFind(string databaseName, string text);

        /// <summary>The databases the crawler can search.</summary>
        List<string> CrawlerGetDbList();

        /// <summary>For each entity the entity aggregates into, the member the given member belongs to, by entity.</summary>
        GenericSerializableHashtable<int, int> RelationsMoreAggregateGetIdxs(string databaseName, int entityIdx, int memberIdx);

        /// <summary>Runs the layout on the selection; the capsule, screen and object name say what asks for it.</summary>
        LayoutResponse ExecuteLayout(CoreLayout layout, ClientFilters filters, string capsulePath, Guid screenId, string objectName);

        /// <summary>Reads the database's structure again when the server changed it.</summary>
        void CheckIfThereIsANewDataDictionary(string databaseName);

        void ClearCube(string databaseName, string cubeName, bool useFilters, ClientFilters filters);

        void ClearCubes(string databaseName, bool useFilters, ClientFilters filters, List<string> cubes);

        /// <summary>Empties the cubes structured by the entity.</summary>
        void ClearEntity(string databaseName, string path, string fileName, int entityIdx);

        /// <summary>Creates or changes the cube, with the database's cube groups.</summary>
        void CubeDefine(string databaseName, Cube cube, CubeVersionsCreationMode versionsCreationMode, List<DB_Group> cubeGroups, bool beamCalling, bool beamAutocomplete);
    }

    public partial interface IDialogService
    {
        /// <summary>Edits the cube; the owner saves it.</summary>
        void ShowCubeVersionsConfigurator(Cube cube, ICubeVersionsOwner owner);
    }

    /// <summary>How the versions of a new or changed cube are made.</summary>
    public enum CubeVersionsCreationMode
    {
        Default,
        EMPTY
    }

    /// <summary>What a cube editor saves its cube through.</summary>
    public interface ICubeVersionsOwner
    {
        string CurrentDatabase { get; }

        DataDictionary DataDictionary { get; }

        event SimpleEvent WindowsUpdated;

        void AddCube(Cube cube, CubeVersionsCreationMode versionsCreationMode, OperationCallback onAfterUpdate);

        void SaveCube(Cube cube, CubeVersionsCreationMode versionsCreationMode, OperationCallback onAfterUpdate);
    }
}
