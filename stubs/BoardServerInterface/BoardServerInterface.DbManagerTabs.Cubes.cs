// Stand-in for the analytics server (see BoardServerInterface.cs): the cubes tab of the DB Manager: cubes
// defined with their versions, grouped, deleted, cleared, verified, aligned and extracted.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BoardSharedStructures;
using BoardSharedStructures.DBManagement;
using BoardUtilities;

namespace BoardServerInterface
{
    public static partial class BoardServerInterface
    {
        /// <summary>
        /// Defines a cube (a new one when its index is below 1, or no cube has it) with its versions, and the cube
        /// groups. A version whose dimensions are unchanged keeps its cells; a new or changed one is filled from the
        /// first version (left empty in EMPTY mode). A changed data type, or other entities in the first version,
        /// clear the cube. A cube the forecasting engine asks for (beamCalling) is made a server cube (rubber).
        /// </summary>
        public static int CubeDefine(string databaseName, Cube cube, CubeVersionsCreationMode versionsCreationMode, List<DB_Group> cubeGroups, bool beamCalling, bool beamAutocomplete)
        {
            var database = Database(databaseName);
            if (!cube.Version.Contains(1))
                throw new BoardClientException("A cube needs its version 1.");
            var stored = database.Cubes.FirstOrDefault(c => c.Idx == cube.Idx && cube.Idx > 0);
            bool isNew = stored == null;
            if (isNew)
            {
                stored = new ServerCube { Idx = database.Cubes.Select(c => c.Idx).DefaultIfEmpty().Max() + 1, Rubber = beamCalling };
                stored.Name = string.IsNullOrEmpty(cube.Name) ? new string((cube.Extended ?? "Cube").Where(char.IsLetterOrDigit).ToArray()) + stored.Idx : cube.Name;
                database.Cubes.Add(stored);
                if (cube.Idx < 1)
                    foreach (var group in cubeGroups ?? new List<DB_Group>())
                        for (int i = 0; i < group.Items.Count; i++)
                            if (group.Items[i] == cube.Idx)
                                group.Items[i] = stored.Idx;
            }
            var first = cube.Version[1];
            var entities = first.Dimensions.Select(d => d.EntityIdx).ToList();
            if (!isNew && (stored.DataType != cube.DataType || !new HashSet<int>(stored.StructureList).SetEquals(entities)))
                stored.Cells.Clear();
            else if (!isNew)
            {
                var order = entities.Select(e => stored.StructureList.IndexOf(e)).ToList();
                foreach (var cell in stored.Cells)
                    cell.Key = string.Join(" ", order.Select(i => cell.KeyList[i]));
            }
            stored.Description = cube.Extended;
            stored.Structure = string.Join(" ", entities);
            stored.Sparse = string.Join(" ", first.Dimensions.Where(d => d.IsSparse).Select(d => d.EntityIdx));
            stored.ProtocolIdx = first.ProtocolIdx;
            stored.InRAM = first.InRAM;
            stored.DataType = cube.DataType;
            stored.BigDataMode = cube.BigDataMode;
            stored.SparsityLevel = cube.SparsityLevel;
            stored.VersioningLevel = cube.VersioningLevel;
            stored.MXCEntityIdx = cube.MXCEntityIdx;
            stored.BLOBExtension = cube.BLOBExtension;
            stored.Hidden = cube.Hidden;
            var versions = new List<ServerCubeVersion>();
            foreach (var v in cube.Version.Where(v => v.VersionNumber > 1).OrderBy(v => v.VersionNumber))
            {
                var version = new ServerCubeVersion { Number = v.VersionNumber, Entities = string.Join(" ", v.Dimensions.Select(d => d.EntityIdx)), Sparse = string.Join(" ", v.Dimensions.Where(d => d.IsSparse).Select(d => d.EntityIdx)), ProtocolIdx = v.ProtocolIdx, InRAM = v.InRAM };
                var old = stored.Versions.FirstOrDefault(o => o.Entities == version.Entities);
                if (old != null && stored.Cells.Count > 0)
                    version.Cells = old.Cells;
                else if (versionsCreationMode == CubeVersionsCreationMode.Default)
                    database.Align(stored, version);
                versions.Add(version);
            }
            stored.Versions = versions;
            if (cubeGroups != null)
                database.CubeGroups = cubeGroups.Select(Cloner.Clone).ToList();
            database.WriteLog("Log", string.Format("Cube {0} {1}{2}.", stored.Description, isNew ? "created" : "defined", beamAutocomplete ? " for a forecast" : ""));
            DataDictionaryChanged?.Invoke(databaseName);
            return stored.Idx;
        }

        public static void CubeGroupsDefine(string databaseName, List<DB_Group> groups)
        {
            Database(databaseName).CubeGroups = groups.Select(Cloner.Clone).ToList();
            DataDictionaryChanged?.Invoke(databaseName);
        }

        public static ServerResponse CubeDelete(string databaseName, string cubeName, List<DB_Group> groups)
        {
            var database = Database(databaseName);
            var cube = database.CubeNamed(cubeName);
            database.Cubes.Remove(cube);
            database.CubeGroups = groups.Select(Cloner.Clone).ToList();
            foreach (var group in database.CubeGroups)
                group.Items.Remove(cube.Idx);
            database.WriteLog("Log", string.Format("Cube {0} deleted.", cube.Description));
            DataDictionaryChanged?.Invoke(databaseName);
            return new ServerResponse { Message = "Cube deleted.", DD = database.BuildDataDictionary() };
        }

        /// <summary>Clears a cube in every version; with filters, only its cells at the selected members.</summary>
        public static void ClearCube(string databaseName, string cubeName, bool useFilters, ClientFilters filters)
        {
            var database = Database(databaseName);
            var cube = database.CubeNamed(cubeName);
            var active = useFilters ? database.ActiveUnder(filters) : null;
            foreach (var version in cube.AllVersions)
                version.Cells.RemoveAll(c => ServerDatabase.IsActive(c, version.EntityList, active));
            foreach (var variance in cube.Variances)
                variance.Cells.RemoveAll(c => ServerDatabase.IsActive(c, cube.StructureList, active));
            database.WriteLog("Log", string.Format("Cube {0} cleared{1}.", cube.Description, active == null ? "" : " on the selection"));
            DataDictionaryChanged?.Invoke(databaseName);
        }

        public static void ClearCubes(string databaseName, bool useFilters, ClientFilters filters, List<string> cubes)
        {
            foreach (var cube in cubes)
                ClearCube(databaseName, cube, useFilters, filters);
        }

        /// <summary>Clears every cube of the database, which is then stored with the page size given.</summary>
        public static ServerResponse CubesClearAllAction(string databaseName, PageSize pageSize)
        {
            var database = Database(databaseName);
            foreach (var cube in database.Cubes)
                ClearCube(databaseName, cube.Name, false, null);
            database.PageSize = pageSize;
            DataDictionaryChanged?.Invoke(databaseName);
            return new ServerResponse { Message = "All cubes cleared.", DD = database.BuildDataDictionary() };
        }

        /// <summary>Each cube's size (its cells in every version, 16 bytes each) and the first and last period it holds data for.</summary>
        public static GenericSerializableHashtable<int, TypedPair<CubeSize, CubesLoadedPeriodsType>> CubeSizesAndPeriodsRequest(string databaseName)
        {
            var database = Database(databaseName);
            var result = new GenericSerializableHashtable<int, TypedPair<CubeSize, CubesLoadedPeriodsType>>();
            foreach (var cube in database.Cubes)
            {
                var structure = cube.StructureList;
                int t = structure.FindIndex(e => database.Entities.Any(x => x.Idx == e && x.Temporal));
                var periods = t < 0 ? new List<string>() : cube.Cells.Select(c => database.Elements.FirstOrDefault(e => e.Entity == structure[t] && e.Idx == c.KeyList[t])).Where(e => e != null).Select(e => e.Code).OrderBy(c => c, StringComparer.Ordinal).ToList();
                result[cube.Idx] = new TypedPair<CubeSize, CubesLoadedPeriodsType>(new CubeSize { Bytes = cube.AllVersions.Sum(v => v.Cells.Count) * 16L },
                    new CubesLoadedPeriodsType { From = periods.FirstOrDefault(), To = periods.LastOrDefault() });
            }
            return result;
        }

        /// <summary>The checksum (the sum of the values) of each version of the cube; aligned versions have the same.</summary>
        public static GenericSerializableHashtable<int, double> DBManagement_CubeVerify(string databaseName, Cube cube)
        {
            var database = Database(databaseName);
            var result = new GenericSerializableHashtable<int, double>();
            foreach (var version in database.Cubes.First(c => c.Idx == cube.Idx).AllVersions)
                result[version.Number] = version.Cells.Sum(c => c.Value);
            return result;
        }

        /// <summary>Aligns one version of the cube with its first version (every version for 0).</summary>
        public static string CubeAlign(string databaseName, int cubeIdx, short version)
        {
            return RunProcedure(databaseName, "CubeAlign", "Align cube", database =>
            {
                var cube = database.Cubes.First(c => c.Idx == cubeIdx);
                var versions = cube.Versions.Where(v => version == 0 || v.Number == version).ToList();
                foreach (var v in versions)
                    database.Align(cube, v);
                return string.Format("{0} versions of the cube {1} aligned.", versions.Count, cube.Description);
            });
        }

        /// <summary>Writes the cells of a version (its members' codes and the value) to a CSV file of the server's Extractions folder.</summary>
        public static string CubeExtract(string databaseName, int cubeIdx, short version, bool withHeader)
        {
            return RunProcedure(databaseName, "CubeExtract", "Extract cube", database =>
            {
                var cube = database.Cubes.First(c => c.Idx == cubeIdx);
                var v = cube.AllVersions.First(x => x.Number == version);
                var entities = v.EntityList;
                var codes = entities.Select(e => database.Elements.Where(x => x.Entity == e).ToDictionary(x => x.Idx, x => x.Code)).ToList();
                var lines = v.Cells.Select(c => string.Join(",", c.KeyList.Select((k, i) => codes[i].ContainsKey(k) ? codes[i][k] : "").Concat(new[] { c.Value.ToString(CultureInfo.InvariantCulture) }))).ToList();
                if (withHeader)
                    lines.Insert(0, string.Join(",", entities.Select(e => database.Entities.First(x => x.Idx == e).Name).Concat(new[] { cube.Name })));
                var folder = ServerPath("Extractions");
                Directory.CreateDirectory(folder);
                var file = Path.Combine(folder, string.Format("{0}_{1}_v{2}.csv", databaseName, cube.Name, version));
                File.WriteAllLines(file, lines);
                return string.Format("{0} cells extracted to {1}.", v.Cells.Count, file);
            });
        }

        /// <summary>Keeps the variances the cube has, computing the new ones: each value's change on the previous period.</summary>
        public static ServerResponse CubeDefineVariances(string databaseName, Cube cube)
        {
            var database = Database(databaseName);
            var stored = database.Cubes.First(c => c.Idx == cube.Idx);
            stored.Variances.RemoveAll(v => !cube.VarianceModeList.Contains(v.Mode));
            foreach (var mode in cube.VarianceModeList.Where(m => stored.Variances.All(v => v.Mode != m)))
                stored.Variances.Add(new ServerVariance { Mode = mode, Cells = VarianceCells(database, stored, mode) });
            DataDictionaryChanged?.Invoke(databaseName);
            return new ServerResponse { Message = "Variances defined.", DD = database.BuildDataDictionary() };
        }

        private static List<ServerCell> VarianceCells(ServerDatabase database, ServerCube cube, VarianceModeEnum mode)
        {
            var structure = cube.StructureList;
            int t = structure.FindIndex(e => database.Entities.Any(x => x.Idx == e && x.Temporal));
            var result = new List<ServerCell>();
            if (t < 0)
                return result;
            var periods = database.Elements.Where(e => e.Entity == structure[t]).OrderBy(e => e.Code, StringComparer.Ordinal).Select(e => e.Idx).ToList();
            var values = cube.Cells.ToDictionary(c => c.Key, c => c.Value);
            foreach (var cell in cube.Cells)
            {
                var key = cell.KeyList;
                int p = periods.IndexOf(key[t]);
                if (p <= 0)
                    continue;
                key[t] = periods[p - 1];
                double previous;
                values.TryGetValue(string.Join(" ", key), out previous);
                result.Add(new ServerCell { Key = cell.Key, Value = mode == VarianceModeEnum.Delta ? cell.Value - previous : previous == 0 ? 0 : (cell.Value - previous) / previous });
            }
            return result;
        }

        /// <summary>Clears the values of one variance of the cube (of every variance for None).</summary>
        public static void ClearVariance(string databaseName, string cubeName, VarianceModeEnum variance)
        {
            foreach (var v in Database(databaseName).CubeNamed(cubeName).Variances.Where(v => variance == VarianceModeEnum.None || v.Mode == variance))
                v.Cells.Clear();
        }

        public static ROLAPDataReadProtocol DataReader_GetROLAPProtocol(string databaseName, int idx)
        {
            return GetProtocol<ROLAPDataReadProtocol>(databaseName, idx);
        }
    }
}
