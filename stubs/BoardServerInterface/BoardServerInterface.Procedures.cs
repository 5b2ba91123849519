// Stand-in for the analytics server (see BoardServerInterface.cs): the procedures kept on the databases and the
// steps of procedures that run on the server (data readers, data flows, the cube and entity operations, extracts).
// Each step runs as a task of the current user ("FLW." and the step), which the client's progress window follows.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using BoardSharedStructures;
using BoardSharedStructures.Security;
using BoardUtilities;

namespace BoardServerInterface
{
    public partial class ServerData
    {
        [XmlElement("Procedure")] public List<ServerProcedure> Procedures { get; set; } = new List<ServerProcedure>();

        /// <summary>The forecast scenarios and clusterings (BEAM) of the databases.</summary>
        [XmlElement("Beam")] public List<ServerBeam> Beams { get; set; } = new List<ServerBeam>();

        /// <summary>The folder the database backups go to; empty for the default one.</summary>
        [XmlAttribute] public string BackupDirectory { get; set; }

        /// <summary>The Nexel configurations the write-back step writes, as the data file gives them.</summary>
        [XmlElement("NexelConfiguration")] public List<ServerNexelConfiguration> NexelConfigurationList { get; set; } = new List<ServerNexelConfiguration>();

        private List<NexelConfiguration> _nexelConfigurations;

        /// <summary>The Nexel configurations, kept (with their pending values) from the data file's: a layout of the cube's block by its entities.</summary>
        [XmlIgnore] public List<NexelConfiguration> NexelConfigurations
        {
            get
            {
                return _nexelConfigurations ?? (_nexelConfigurations = NexelConfigurationList.Select(c =>
                {
                    var layout = new CoreLayout { DatabaseName = c.Database };
                    var cube = Databases.Single(d => d.Name == c.Database).BuildDataDictionary().GetCube(c.Cube);
                    layout.ByRowIdx.AddRange(cube.Structure);
                    layout.AddBlockNoNotify(new InfocubeBlock(c.Database, false) { Cube = cube });
                    return new NexelConfiguration { Name = c.Name, CubeIdx = c.Cube, CoreLayout = layout, PendingValues = c.Values };
                }).ToList());
            }
        }

        /// <summary>The database procedures being edited, by "database/name", with the user who edits each.</summary>
        [XmlIgnore] public Dictionary<string, string> ProcedureLocks { get; } = new Dictionary<string, string>();
    }

    /// <summary>A procedure of a database, as the client serialized it.</summary>
    public class ServerProcedure
    {
        [XmlAttribute] public string Database { get; set; }
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Description { get; set; }
        [XmlText] public string Text { get; set; }
    }

    public class ServerNexelConfiguration
    {
        [XmlAttribute] public string Database { get; set; }
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public int Cube { get; set; }
        [XmlElement("Value")] public List<TypedPairValue> Values { get; set; } = new List<TypedPairValue>();
    }

    public class ServerBeam
    {
        [XmlAttribute] public string Database { get; set; }
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public bool Clustering { get; set; }
    }

    public static partial class BoardServerInterface
    {
        /// <summary>The procedures of the database, as "name#!!#description".</summary>
        public static List<string> GetDatabaseProcedures(string databaseName)
        {
            Database(databaseName);
            return Data.Procedures.Where(p => p.Database == databaseName).Select(p => p.Name + "#!!#" + p.Description).ToList();
        }

        /// <summary>The procedure as it was saved; null when the database has none of that name.</summary>
        public static string GetDatabaseProcedure(string databaseName, string name)
        {
            Database(databaseName);
            var procedure = Data.Procedures.FirstOrDefault(p => p.Database == databaseName && p.Name == name);
            return procedure == null ? null : procedure.Text;
        }

        public static void SaveDatabaseProcedure(string databaseName, string name, string description, string procedure)
        {
            var database = Database(databaseName);
            if (GetDbSecuritySettings(databaseName).DbAccessMode == DatabaseAccessMode.ReadOnly)
                throw new BoardServerException("Procedure not saved.", BoardErrorCodes.DB_ACCESS_DENIED);
            Data.Procedures.RemoveAll(p => p.Database == databaseName && p.Name == name);
            Data.Procedures.Add(new ServerProcedure { Database = databaseName, Name = name, Description = description, Text = procedure });
            database.WriteLog("Log", string.Format("Procedure {0} saved by {1}.", description, _user.Name));
        }

        public static void DeleteDatabaseProcedure(string databaseName, string name)
        {
            Database(databaseName);
            Data.Procedures.RemoveAll(p => p.Database == databaseName && p.Name == name);
        }

        /// <summary>Takes (or releases) the lock on a database procedure for the current user; false when another user holds it.</summary>
        public static bool ProcedureLock(string databaseName, string name, bool acquire)
        {
            var user = CurrentUser;
            var key = databaseName + "/" + name;
            string holder;
            lock (Data.ProcedureLocks)
            {
                if (Data.ProcedureLocks.TryGetValue(key, out holder) && holder != user.Name)
                    return false;
                if (acquire)
                    Data.ProcedureLocks[key] = user.Name;
                else
                    Data.ProcedureLocks.Remove(key);
                return true;
            }
        }

        /// <summary>The names of the server's users (not of its Windows groups).</summary>
        public static List<string> GetPlainUsersList()
        {
            var user = CurrentUser;
            return Data.Users.Where(u => !u.Group).Select(u => u.Name).OrderBy(n => n).ToList();
        }

        /// <summary>The batch files (.bat, .cmd) of the database's data reader folder, which the server command step runs.</summary>
        public static List<DataReaderFile> GetBatchFiles(string databaseName)
        {
            Database(databaseName);
            return new[] { "*.bat", "*.cmd" }.SelectMany(p => DataReader_GetFileList(databaseName, "DataReaders", p)).OrderBy(f => f.FileName).ToList();
        }

        /// <summary>The text data readers the Valet step can load a file with, as "database: reader".</summary>
        public static List<string> GetProtocolList()
        {
            var user = CurrentUser;
            return Data.DataReaders.SelectMany(r => r.Protocols.OfType<AsciiDataReadProtocol>().Where(p => !p.TheobaldConnector && !p.IsConnector).Select(p => r.Database + ": " + p.Title)).ToList();
        }

        /// <summary>The current user's security profile's licence type (Board for a user with no profile).</summary>
        public static LicenseType GetUserProfileLicense()
        {
            var user = CurrentUser;
            var profile = Data.SecurityProfiles.FirstOrDefault(p => p.ProfileName == user.Profile);
            return profile == null ? LicenseType.Board : profile.License;
        }

        public static string GetBackupDirectory()
        {
            var user = CurrentUser;
            return Data.BackupDirectory ?? string.Empty;
        }

        public static List<string> GetBeamNames(string databaseName, bool clusterings)
        {
            Database(databaseName);
            return Data.Beams.Where(b => b.Database == databaseName && b.Clustering == clusterings).Select(b => b.Name).ToList();
        }

        public static List<NexelConfiguration> GetNexelConfigurations(string databaseName)
        {
            Database(databaseName);
            return Data.NexelConfigurations.Where(c => c.CoreLayout.DatabaseName == databaseName).Select(Cloner.Clone).ToList();
        }

        /// <summary>Makes a procedure the client runs a task of the current user ("FLW.Procedure"); gives the task's Guid.</summary>
        public static Guid BeginProcedureTask(string description)
        {
            var user = CurrentUser;
            var task = new BoardTaskInfo { TaskGuid = Guid.NewGuid(), FullMethodName = "FLW.Procedure", UserName = user.Name, Started = DateTime.Now, TaskDescription = description, CurrentOperationDescription = description };
            lock (Data.Tasks)
                Data.Tasks.Add(task);
            return task.TaskGuid;
        }

        /// <summary>Tells how far the procedure is, and which step it runs; false when the task was stopped (StopTask), so the procedure stops.</summary>
        public static bool UpdateProcedureTask(Guid taskGuid, byte percentCompleted, string step)
        {
            lock (Data.Tasks)
                foreach (var task in Data.Tasks.Where(t => t.TaskGuid == taskGuid))
                {
                    task.PercentCompleted = percentCompleted;
                    task.CurrentOperationDescription = step;
                    return true;
                }
            return false;
        }

        public static void EndProcedureTask(Guid taskGuid)
        {
            lock (Data.Tasks)
                Data.Tasks.RemoveAll(t => t.TaskGuid == taskGuid);
        }

        /// <summary>Runs a step as a task of the current user, so that the progress window follows it.</summary>
        private static T RunStep<T>(string databaseName, string step, string description, Func<ServerDatabase, T> run)
        {
            var database = Database(databaseName);
            var task = new BoardTaskInfo { TaskGuid = Guid.NewGuid(), FullMethodName = "FLW." + step, UserName = _user.Name, Started = DateTime.Now, TaskDescription = description, CurrentOperationDescription = description };
            lock (Data.Tasks)
                Data.Tasks.Add(task);
            try
            {
                var result = run(database);
                database.WriteLog("Log", description + ": done.");
                return result;
            }
            catch (Exception e)
            {
                database.WriteLog("Errors", description + ": " + e.Message);
                throw;
            }
            finally
            {
                lock (Data.Tasks)
                    Data.Tasks.Remove(task);
            }
        }

        /// <summary>Runs a data reader; a text reader reads only the file given (when one is), or the path or URL given.</summary>
        public static DataReaderRunResponse RunDataReader(string databaseName, int protocolIdx, string fileName, string path)
        {
            return RunStep(databaseName, "DataReader", "Data reader " + protocolIdx, database => WithProtocol(databaseName, protocolIdx, p =>
            {
                if (path != null && p.HTTPMode)
                    p.URL = path;
                else if (path != null)
                    p.Path = path;
                if (fileName != null)
                    p.Files = new List<DataReaderFile> { new DataReaderFile(fileName) };
            }));
        }

        /// <summary>Loads a file of the Valet folder with the text reader named "database: reader".</summary>
        public static DataReaderRunResponse RunValetLoad(string fileName, string protocolName)
        {
            var user = CurrentUser;
            var reader = Data.DataReaders.SelectMany(r => r.Protocols.OfType<AsciiDataReadProtocol>().Select(p => new { r.Database, Protocol = p })).FirstOrDefault(x => x.Database + ": " + x.Protocol.Title == protocolName);
            if (reader == null)
                throw new BoardClientException(string.Format("There is no data reader '{0}'.", protocolName));
            var folder = Path.Combine(Path.GetTempPath(), "TelriVio", "Valet");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, fileName), GetValetRemoteFile(fileName));
            return RunStep(reader.Database, "Valet", "Valet load of " + fileName, database => WithProtocol(reader.Database, reader.Protocol.Idx, p =>
            {
                p.HTTPMode = false;
                p.Path = folder;
                p.Files = new List<DataReaderFile> { new DataReaderFile(fileName) };
            }));
        }

        /// <summary>Runs the protocol with the changes made to it for this run only.</summary>
        private static DataReaderRunResponse WithProtocol(string databaseName, int protocolIdx, Action<AsciiDataReadProtocol> change)
        {
            var protocols = Readers(databaseName).Protocols;
            var stored = protocols.FirstOrDefault(p => p.Idx == protocolIdx);
            var ascii = stored as AsciiDataReadProtocol;
            if (ascii == null)
                return DataReader_RunProtocol(databaseName, protocolIdx);
            var changed = Cloner.Clone(ascii);
            change(changed);
            protocols[protocols.IndexOf(stored)] = changed;
            try
            {
                return DataReader_RunProtocol(databaseName, protocolIdx);
            }
            finally
            {
                protocols[protocols.IndexOf(changed)] = stored;
            }
        }

        /// <summary>Computes the cells of the target block's cube from the expression, at every combination of the members selected; gives the cells written.</summary>
        public static int ExecuteDataFlow(string databaseName, CoreLayout layout, string targetLetter, string expression, ClientFilters filters)
        {
            return RunStep(databaseName, "DataFlow", "Data flow " + expression, database => database.DataFlow(layout, targetLetter, expression, database.ActiveOf(filters)));
        }

        /// <summary>The total of the cube in the selection.</summary>
        public static double GetCubeTotal(string databaseName, string cubeName, ClientFilters filters)
        {
            var database = Database(databaseName);
            var cube = database.Cubes.FirstOrDefault(c => c.Name == cubeName);
            if (cube == null)
                throw new BoardClientException(string.Format("The database '{0}' has no cube {1}.", databaseName, cubeName));
            var active = database.ActiveOf(filters);
            return cube.Cells.Where(c => database.InSelection(cube, c, active)).Sum(c => c.Value);
        }

        /// <summary>The members of the entity that the cube holds a non-zero value for in the selection.</summary>
        public static List<int> GetElementsWithData(string databaseName, int cubeIdx, int entityIdx, ClientFilters filters)
        {
            var database = Database(databaseName);
            var cube = database.Cube(cubeIdx);
            var active = database.ActiveOf(filters);
            var selected = new ServerCube { Idx = cube.Idx, Structure = cube.Structure, Cells = cube.Cells.Where(c => database.InSelection(cube, c, active)).ToList() };
            return database.ElementsWithData(selected, entityIdx).OrderBy(i => i).ToList();
        }

        /// <summary>Removes the cells of the cube in the selection; gives how many.</summary>
        public static int ClearCube(string databaseName, int cubeIdx, ClientFilters filters)
        {
            return RunStep(databaseName, "ClearCube", "Clear cube " + cubeIdx, database =>
            {
                var cube = database.Cube(cubeIdx);
                var active = database.ActiveOf(filters);
                return cube.Cells.RemoveAll(c => database.InSelection(cube, c, active));
            });
        }

        /// <summary>Drops the cells at members that do not exist and merges the cells of the same key; gives the cells dropped.</summary>
        public static int AlignCube(string databaseName, int cubeIdx)
        {
            return RunStep(databaseName, "CubeAlign", "Align cube " + cubeIdx, database =>
            {
                var cube = database.Cube(cubeIdx);
                var structure = cube.StructureList;
                var members = structure.Select(e => new HashSet<int>(database.Elements.Where(el => el.Entity == e).Select(el => el.Idx))).ToList();
                int before = cube.Cells.Count;
                cube.Cells = cube.Cells.Where(c => c.KeyList.Count == structure.Count && c.KeyList.Select((k, i) => members[i].Contains(k)).All(b => b))
                    .GroupBy(c => c.Key).Select(g => new ServerCell { Key = g.Key, Value = g.Sum(c => c.Value) }).ToList();
                return before - cube.Cells.Count;
            });
        }

        /// <summary>Drops the links from or to members that do not exist, in the hierarchy of the entity (every hierarchy for 0); gives how many.</summary>
        public static int NormalizeTree(string databaseName, int entityIdx)
        {
            int dropped = RunStep(databaseName, "NormalizeTree", "Normalize hierarchy " + entityIdx, database =>
            {
                var tree = entityIdx == 0 ? null : database.TreeOf(entityIdx);
                int count = 0;
                foreach (var relation in database.Relations.Where(r => tree == null || tree.Contains(r.Less)))
                {
                    var links = relation.LinkMap;
                    var kept = links.Where(l => database.Elements.Any(e => e.Entity == relation.Less && e.Idx == l.Key) && database.Elements.Any(e => e.Entity == relation.More && e.Idx == l.Value)).ToList();
                    count += links.Count - kept.Count;
                    relation.Links = string.Join(" ", kept.Select(l => l.Key + ":" + l.Value));
                }
                return count;
            });
            DataDictionaryChanged?.Invoke(databaseName);
            return dropped;
        }

        /// <summary>
        /// Copies the database restricted to the selection: one copy, or one per selected member of the entity, or one
        /// per user (on the user's own selection too); gives the names of the copies.
        /// </summary>
        public static List<string> CreateDataMart(string databaseName, int entityIdx, List<string> users, ClientFilters filters)
        {
            return RunStep(databaseName, "DataMart", "Data mart of " + databaseName, database =>
            {
                var parts = new List<KeyValuePair<string, List<UserSelection>>>();
                List<UserSelection> selections;
                filters.Selections.TryGetValue(databaseName, out selections);
                selections = selections ?? new List<UserSelection>();
                if (users != null && users.Count > 0)
                    foreach (var user in Data.Users.Where(u => users.Contains(u.Name)))
                    {
                        List<UserSelection> own;
                        user.UserSelections.TryGetValue(databaseName, out own);
                        parts.Add(new KeyValuePair<string, List<UserSelection>>(databaseName + " " + user.Name, selections.Concat(own ?? new List<UserSelection>()).ToList()));
                    }
                else if (entityIdx != 0)
                    foreach (var member in database.Elements.Where(e => e.Entity == entityIdx && database.IsActive(database.ComputeActive(selections), entityIdx, e.Idx)).ToList())
                    {
                        var one = new UserSelection(entityIdx, UserSelectionMode.Include);
                        one.ElementsList.Add(new UserSelectionElement(member.Idx));
                        parts.Add(new KeyValuePair<string, List<UserSelection>>(databaseName + " " + member.Code, selections.Where(s => s.EntityIdx != entityIdx).Concat(new[] { one }).ToList()));
                    }
                else
                    parts.Add(new KeyValuePair<string, List<UserSelection>>(databaseName + " Data mart", selections));
                foreach (var part in parts)
                {
                    var copy = database.Restricted(part.Key, database.ComputeActive(part.Value));
                    Data.Databases.RemoveAll(d => d.Name == copy.Name);
                    Data.Databases.Add(copy);
                }
                return parts.Select(p => p.Key).ToList();
            });
        }

        /// <summary>Runs a batch file of the database's data reader folder; gives its exit code.</summary>
        public static int RunServerCommand(string databaseName, string fileName)
        {
            return RunStep(databaseName, "ServerCommand", "Run " + fileName, database =>
            {
                var file = Path.Combine(ServerPath("DataReaders"), Path.GetFileName(fileName));
                if (!File.Exists(file))
                    throw new BoardClientException(string.Format("The server has no batch file '{0}'.", fileName));
                bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
                using (var process = Process.Start(new ProcessStartInfo(windows ? "cmd.exe" : "/bin/sh", (windows ? "/c \"" : "\"") + file + "\"") { UseShellExecute = false, CreateNoWindow = true }))
                {
                    process.WaitForExit();
                    return process.ExitCode;
                }
            });
        }

        /// <summary>Writes the cells of the cube's version in the selection (version 1, or none chosen, is the cube's structure) as CSV: the members' codes, then the value.</summary>
        public static int ExtractCube(string databaseName, int cubeIdx, short version, string outputFile, ClientFilters filters)
        {
            return RunStep(databaseName, "ExtractCube", "Extract cube " + cubeIdx, database =>
            {
                var cube = database.Cube(cubeIdx).AllVersions.First(v => v.Number == Math.Max(version, (short)1));
                var active = database.ActiveOf(filters);
                var structure = cube.EntityList;
                var lines = cube.Cells.Where(c => ServerDatabase.IsActive(c, structure, active))
                    .Select(c => string.Join(",", c.KeyList.Select((k, i) => database.CodeOf(structure[i], k)).Concat(new[] { c.Value.ToString(CultureInfo.InvariantCulture) }))).ToList();
                File.WriteAllLines(ServerPath(outputFile), lines);
                return lines.Count;
            });
        }

        /// <summary>Writes the members of the entity as CSV: code, description.</summary>
        public static int ExtractEntity(string databaseName, int entityIdx, string outputFile)
        {
            return RunStep(databaseName, "ExtractEntity", "Extract entity " + entityIdx, database =>
            {
                var lines = database.ElementsOf(entityIdx).Select(e => e.Code + "," + e.Description).ToList();
                File.WriteAllLines(ServerPath(outputFile), lines);
                return lines.Count;
            });
        }

        /// <summary>Writes the hierarchy above the entity as CSV: each member's code, then the codes of the members it aggregates into, level by level.</summary>
        public static int ExtractTree(string databaseName, int entityIdx, string outputFile)
        {
            return RunStep(databaseName, "ExtractTree", "Extract hierarchy " + entityIdx, database =>
            {
                var lines = new List<string>();
                foreach (var element in database.ElementsOf(entityIdx))
                {
                    var codes = new List<string> { element.Code };
                    int entity = entityIdx, member = element.Idx, parent;
                    for (var relation = database.Relations.FirstOrDefault(r => r.Less == entity); relation != null && relation.LinkMap.TryGetValue(member, out parent); relation = database.Relations.FirstOrDefault(r => r.Less == entity))
                    {
                        entity = relation.More;
                        member = parent;
                        codes.Add(database.CodeOf(entity, member));
                    }
                    lines.Add(string.Join(",", codes));
                }
                File.WriteAllLines(ServerPath(outputFile), lines);
                return lines.Count;
            });
        }

        /// <summary>Writes the values a Nexel configuration holds into its cube; gives how many.</summary>
        public static int NexelWriteBack(string databaseName, string configurationName)
        {
            var configuration = Data.NexelConfigurations.FirstOrDefault(c => c.CoreLayout.DatabaseName == databaseName && c.Name == configurationName);
            if (configuration == null)
                throw new BoardClientException(string.Format("The database '{0}' has no Nexel configuration '{1}'.", databaseName, configurationName));
            return RunStep(databaseName, "NexelWriteBack", "Nexel write back " + configurationName, database =>
            {
                var cube = database.Cube(configuration.CubeIdx);
                foreach (var value in configuration.PendingValues)
                {
                    cube.Cells.RemoveAll(c => c.Key == value.Key);
                    cube.Cells.Add(new ServerCell { Key = value.Key, Value = value.Value });
                }
                int count = configuration.PendingValues.Count;
                configuration.PendingValues.Clear();
                return count;
            });
        }

        /// <summary>Puts the text in the mailbox of every user; gives how many.</summary>
        public static int Broadcast(string text)
        {
            var sender = CurrentUser;
            var users = Data.Users.Where(u => !u.Group).ToList();
            foreach (var user in users)
                Data.Messages.Add(new ServerMessage { Guid = Guid.NewGuid(), To = user.Name, Source = sender.Name, Text = text });
            return users.Count;
        }

        /// <summary>Computes a layout on the selection: a row per combination of the members of its entities, a value per block.</summary>
        public static LayoutResponse ExecuteLayoutToSpread(CoreLayout coreLayout, Guid screenGuid, string databaseName, ClientFilters filters, object context, string screenName, string capsulePath, Guid objectId)
        {
            ExecuteLayoutToSpread(coreLayout, screenGuid, databaseName, filters);
            var database = Database(databaseName);
            var response = database.Compute(coreLayout, database.ActiveOf(filters ?? new ClientFilters()));
            response.Table = TableOf(response);
            return response;
        }
    }

    public partial class ServerDatabase
    {
        public ServerCube Cube(int idx)
        {
            var cube = Cubes.FirstOrDefault(c => c.Idx == idx);
            if (cube == null)
                throw new BoardClientException(string.Format("The database '{0}' has no cube {1}.", Name, idx));
            return cube;
        }

        public string CodeOf(int entity, int element)
        {
            var found = Elements.FirstOrDefault(e => e.Entity == entity && e.Idx == element);
            return found == null ? element.ToString() : found.Code;
        }

        /// <summary>The active members of each entity under the selection of this database, a page replacing the selection on its entity (null: all).</summary>
        public Dictionary<int, HashSet<int>> ActiveOf(ClientFilters filters)
        {
            List<UserSelection> selections;
            filters.ConvertPagesIntoSelects(Cloner.Clone(filters)).Selections.TryGetValue(Name, out selections);
            return ComputeActive(selections);
        }

        public bool IsActive(Dictionary<int, HashSet<int>> active, int entity, int element)
        {
            HashSet<int> members;
            return !active.TryGetValue(entity, out members) || members == null || members.Contains(element);
        }

        public bool InSelection(ServerCube cube, ServerCell cell, Dictionary<int, HashSet<int>> active)
        {
            var structure = cube.StructureList;
            var key = cell.KeyList;
            return key.Count == structure.Count && structure.Select((e, i) => IsActive(active, e, key[i])).All(b => b);
        }

        /// <summary>The entities of the hierarchy of the entity.</summary>
        public HashSet<int> TreeOf(int entityIdx)
        {
            var tree = new HashSet<int> { entityIdx };
            bool grown = true;
            while (grown)
                grown = Relations.Where(r => tree.Contains(r.Less) != tree.Contains(r.More)).Select(r => tree.Add(r.Less) | tree.Add(r.More)).ToList().Any(b => b);
            return tree;
        }

        /// <summary>The sum of the cube's cells in the selection at the members given (by entity) that its cells aggregate into.</summary>
        private double ValueAt(ServerCube cube, Dictionary<int, HashSet<int>> active, IList<int> entities, IList<int> members)
        {
            var structure = cube.StructureList;
            double sum = 0;
            foreach (var cell in cube.Cells.Where(c => InSelection(cube, c, active)))
            {
                var key = cell.KeyList;
                bool matches = true;
                for (int i = 0; i < entities.Count && matches; i++)
                {
                    int? mapped = null;
                    for (int j = 0; j < structure.Count && !mapped.HasValue; j++)
                        mapped = MapUp(structure[j], key[j], entities[i]);
                    matches = !mapped.HasValue || mapped.Value == members[i];
                }
                if (matches)
                    sum += cell.Value;
            }
            return sum;
        }

        /// <summary>Every combination of the active members of the entities (one empty combination for none).</summary>
        private List<int[]> Combinations(IList<int> entities, Dictionary<int, HashSet<int>> active)
        {
            var combinations = new List<int[]> { new int[0] };
            foreach (var entity in entities)
            {
                var members = ElementsOf(entity).Select(e => e.Idx).Where(i => IsActive(active, entity, i)).ToList();
                combinations = combinations.SelectMany(c => members.Select(m => c.Concat(new[] { m }).ToArray())).ToList();
                if (combinations.Count > 100000)
                    throw new BoardClientException("The calculation covers too many combinations of members; select fewer.");
            }
            return combinations;
        }

        /// <summary>The value of a block at the members: a cube block's cells, an algorithm block's algorithm over the other blocks.</summary>
        private double? BlockValue(CoreLayout layout, Block block, Dictionary<int, HashSet<int>> active, IList<int> entities, IList<int> members, int depth)
        {
            var cubeBlock = block as InfocubeBlock;
            if (cubeBlock != null && cubeBlock.Cube != null)
                return ValueAt(Cube(cubeBlock.Cube.Idx), active, entities, members);
            var algorithm = block as AlgorithmBlock;
            if (algorithm == null || string.IsNullOrEmpty(algorithm.Algorithm) || depth > 8)
                return null;
            return Utils.EvaluateAlgorithm(algorithm.Algorithm, letter =>
            {
                var other = layout.Blocks.Values.FirstOrDefault(b => b.Letter == letter);
                return other == null ? null : BlockValue(layout, other, active, entities, members, depth + 1);
            });
        }

        public int DataFlow(CoreLayout layout, string targetLetter, string expression, Dictionary<int, HashSet<int>> active)
        {
            var target = layout.Blocks.Values.OfType<InfocubeBlock>().FirstOrDefault(b => b.Letter == targetLetter);
            if (target == null || target.Cube == null || string.IsNullOrEmpty(expression))
                throw new BoardClientException("The data flow has no target cube block or no expression.");
            var cube = Cube(target.Cube.Idx);
            var structure = cube.StructureList;
            var results = new List<KeyValuePair<string, double>>();
            foreach (var members in Combinations(structure, active))
            {
                var value = Utils.EvaluateAlgorithm(expression, letter =>
                {
                    var block = layout.Blocks.Values.FirstOrDefault(b => b.Letter == letter);
                    return block == null ? null : BlockValue(layout, block, active, structure, members, 0);
                });
                if (value.HasValue)
                    results.Add(new KeyValuePair<string, double>(string.Join(" ", members), value.Value));
            }
            foreach (var result in results)
            {
                cube.Cells.RemoveAll(c => c.Key == result.Key);
                if (result.Value != 0)
                    cube.Cells.Add(new ServerCell { Key = result.Key, Value = result.Value });
            }
            return results.Count(r => r.Value != 0);
        }

        public LayoutResponse Compute(CoreLayout layout, Dictionary<int, HashSet<int>> active)
        {
            var entities = layout.ByRowIdx.Concat(layout.ByColIdx).ToList();
            var blocks = layout.BlocksDisplayTable;
            var response = new LayoutResponse();
            response.Headings.AddRange(entities.Select(e => Entities.First(x => x.Idx == e).Description).Concat(blocks.Select(b => b.Label)));
            foreach (var members in Combinations(entities, active))
            {
                var row = new LayoutResponseRow();
                row.Headings.AddRange(members.Select((m, i) => CodeOf(entities[i], m)));
                row.Values.AddRange(blocks.Select(b => BlockValue(layout, b, active, entities, members, 0)));
                if (entities.Count == 0 || row.Values.Any(v => v.HasValue && v.Value != 0))
                    response.Rows.Add(row);
            }
            return response;
        }

        /// <summary>A copy of the database with only the active members, their links and the cells at them.</summary>
        public ServerDatabase Restricted(string name, Dictionary<int, HashSet<int>> active)
        {
            var copy = new ServerDatabase { Name = name, Entities = Entities.ToList() };
            copy.Elements = Elements.Where(e => IsActive(active, e.Entity, e.Idx)).ToList();
            copy.Relations = Relations.Select(r => new ServerRelation { Less = r.Less, More = r.More, Links = string.Join(" ", r.LinkMap.Where(l => IsActive(active, r.Less, l.Key)).Select(l => l.Key + ":" + l.Value)) }).ToList();
            copy.Cubes = Cubes.Select(c => new ServerCube { Idx = c.Idx, Name = c.Name, Description = c.Description, Structure = c.Structure, Cells = c.Cells.Where(cell => InSelection(c, cell, active)).Select(cell => new ServerCell { Key = cell.Key, Value = cell.Value }).ToList() }).ToList();
            return copy;
        }
    }
}
