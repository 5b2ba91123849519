/*
 * Passes database-management calls straight to the static server interface: cube definition and
 * clearing, variances, entity clearing, entity row formats, and Beam scenarios and clusterings.
 * Two calls do more than forward. CubeDefine stores the index the server returns on the cube it
 * was given, and CheckIfThereIsANewDataDictionary replaces the context's cached dictionary only
 * when the server's differs. Small helpers tell whether an Office application is registered and
 * open a file with the system's application for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
            // Changes the cube passed in: its Idx becomes the index the server returns, so callers
            // read the new index from the same object.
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
            // The server is asked on every call; the answer is compared by value with the
            // context's copy through Utils.CompareObjects, and an equal one leaves the cached
            // instance in place.
            var current = Server.AskDataDictionary(databaseName);
            if (!Utils.CompareObjects(current, BoardContext.Current.GetDataDictionary(databaseName)))
                BoardContext.Current.SetDataDictionary(databaseName, current);
        }
    }
}

namespace BoardClientLibrary
{
    public partial class BoardServerService
    {
        /// <summary>
        /// Row formats are kept per entity under a name; load, save and delete each pass that name
        /// on, and save also passes whether the set is the default.
        /// </summary>
        public GenericSerializableHashtable<int, RowFormat> EntityRowsFormatLoad(string databaseName, int entityIdx, string name)
        {
            return Server.EntityRowsFormatLoad(databaseName, entityIdx, name);
        }

        public void EntityRowsFormatSave(string databaseName, int entityIdx, string name, GenericSerializableHashtable<int, RowFormat> formats, bool isDefault)
        {
            Server.EntityRowsFormatSave(databaseName, entityIdx, name, formats, isDefault);
        }

        public void EntityRowsFormatDelete(string databaseName, int entityIdx, string name)
        {
            Server.EntityRowsFormatDelete(databaseName, entityIdx, name);
        }
    }

}

namespace BoardClientLibrary
{
    public partial class BoardServerService
    {
        /// <summary>
        /// Beam scenarios and clusterings are listed per database and saved, removed or read back
        /// by name, each call forwarded as is.
        /// </summary>
        public List<BeamScenarioModel> GetBeamScenarios(string databaseName) { return Server.GetBeamScenarios(databaseName); }
        public void SaveBeamScenario(BeamScenarioModel model, string databaseName, string name) { Server.SaveBeamScenario(model, databaseName, name); }
        public void RemoveBeamScenario(string databaseName, string name) { Server.RemoveBeamScenario(databaseName, name); }
        public string LoadBeamScenarioResults(string databaseName, string name) { return Server.LoadBeamScenarioResults(databaseName, name); }
        public BLOBFileInfo GetBeamImage(string databaseName, string name) { return Server.GetBeamImage(databaseName, name); }
        public string GetBeamXls(string databaseName, string name) { return Server.GetBeamXls(databaseName, name); }
        public List<BeamClusteringModel> GetBeamClusterings(string databaseName) { return Server.GetBeamClusterings(databaseName); }
        public void SaveBeamClustering(BeamClusteringModel model, string databaseName, string name) { Server.SaveBeamClustering(model, databaseName, name); }
        public void RemoveBeamClustering(string databaseName, string name) { Server.RemoveBeamClustering(databaseName, name); }
        public string LoadBeamClusteringResults(string databaseName, string name) { return Server.LoadBeamClusteringResults(databaseName, name); }
    }

    public static partial class BoardClientUtils
    {
        /// <summary>Whether the Office application is installed (its automation class is registered).</summary>
        public static bool IsInstalled(OfficeApplication application)
        {
            // The ProgID is the enum value's name followed by ".Application"; GetTypeFromProgID
            // only looks the ProgID up in the registry and returns null when it is not registered.
            return Type.GetTypeFromProgID(application + ".Application") != null;
        }
    }
}

namespace BoardExcelUtilities
{
    public static class ExcelUtilities
    {
        /// <summary>Opens the file with the application the system opens it with (Excel for a workbook or CSV file).</summary>
        public static void OpenExcelFromPath(string path)
        {
            // Process.Start with a bare path goes through the shell's file association, so which
            // application opens depends on the file's extension; a missing file or one with no
            // association makes it throw.
            System.Diagnostics.Process.Start(path);
        }
    }
}
