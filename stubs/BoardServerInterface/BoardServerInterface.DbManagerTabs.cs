// Stand-in for the analytics server (see BoardServerInterface.cs): the DB Manager's tabs: the log, the
// verification of a database, backups, and the procedures the client starts on a database.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BoardSharedStructures;
using BoardUtilities;

namespace BoardServerInterface
{
    public static partial class BoardServerInterface
    {
        public static readonly string[] LogSections = { "Log", "Errors", "Federator" };

        /// <summary>The database's log, one text per section; cleared after reading when asked.</summary>
        public static GenericSerializableHashtable<string, string> GetLog(string databaseName, bool clear)
        {
            var database = Database(databaseName);
            var log = new GenericSerializableHashtable<string, string>();
            foreach (var section in LogSections)
                log[section] = string.Join(Environment.NewLine, database.Log.Where(l => l.Section == section).Select(l => l.Time.ToString("yyyy-MM-dd HH:mm:ss") + "  " + l.Text));
            if (clear)
                database.Log.Clear();
            return log;
        }

        /// <summary>
        /// Runs a procedure of the server as a task of the current user (so the client's progress window sees
        /// it), writes its outcome to the database's log and returns it.
        /// </summary>
        public static string RunProcedure(string databaseName, string method, string description, Func<ServerDatabase, string> run)
        {
            var database = Database(databaseName);
            var task = new BoardTaskInfo { TaskGuid = Guid.NewGuid(), FullMethodName = "FLW." + method, UserName = _user.Name, Started = DateTime.Now, TaskDescription = description, CurrentOperationDescription = description };
            lock (Data.Tasks)
                Data.Tasks.Add(task);
            try
            {
                var result = run(database);
                task.PercentCompleted = 100;
                database.WriteLog("Log", description + ": " + result);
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

        /// <summary>
        /// Checks a database: members without a parent in a relation, links to members that do not exist,
        /// cells of cubes at members that do not exist, entities over their maximum item number. Optimizing
        /// also drops the invalid links and cells and the cells that hold zero.
        /// </summary>
        public static string DBVerify(string databaseName, bool optimize)
        {
            return RunProcedure(databaseName, "DBVerify", (optimize ? "Optimize database " : "Verify database ") + databaseName, database =>
            {
                var report = new StringBuilder();
                Func<int, HashSet<int>> members = entity => new HashSet<int>(database.Elements.Where(e => e.Entity == entity).Select(e => e.Idx));
                foreach (var relation in database.Relations)
                {
                    HashSet<int> less = members(relation.Less), more = members(relation.More);
                    var links = relation.LinkMap;
                    var broken = links.Where(l => !less.Contains(l.Key) || !more.Contains(l.Value)).Select(l => l.Key).ToList();
                    int orphans = less.Count(e => !links.ContainsKey(e));
                    if (broken.Count > 0)
                        report.AppendLine(string.Format("{0} links from {1} to {2} name members that do not exist.", broken.Count, EntityName(database, relation.Less), EntityName(database, relation.More)));
                    if (orphans > 0)
                        report.AppendLine(string.Format("{0} members of {1} have no {2}.", orphans, EntityName(database, relation.Less), EntityName(database, relation.More)));
                    if (optimize && broken.Count > 0)
                        relation.Links = string.Join(" ", links.Where(l => !broken.Contains(l.Key)).Select(l => l.Key + ":" + l.Value));
                }
                foreach (var entity in database.Entities.Where(e => database.Elements.Count(el => el.Entity == e.Idx) > e.MaxItemNumber))
                    report.AppendLine(string.Format("{0} holds more members than its maximum item number ({1}).", entity.Description, entity.MaxItemNumber));
                foreach (var cube in database.Cubes)
                {
                    var structure = cube.StructureList;
                    var sets = structure.Select(members).ToList();
                    var invalid = cube.Cells.Where(c => c.KeyList.Count != structure.Count || c.KeyList.Where((k, i) => !sets[i].Contains(k)).Any()).ToList();
                    var zero = cube.Cells.Where(c => c.Value == 0).Except(invalid).ToList();
                    if (invalid.Count > 0)
                        report.AppendLine(string.Format("{0} cells of the cube {1} are at members that do not exist.", invalid.Count, cube.Description));
                    if (optimize && invalid.Count + zero.Count > 0)
                    {
                        cube.Cells.RemoveAll(c => invalid.Contains(c) || zero.Contains(c));
                        report.AppendLine(string.Format("{0} cells of the cube {1} removed.", invalid.Count + zero.Count, cube.Description));
                    }
                }
                return report.Length == 0 ? "No problems found." : report.ToString().TrimEnd();
            });
        }

        private static string EntityName(ServerDatabase database, int idx)
        {
            var entity = database.Entities.FirstOrDefault(e => e.Idx == idx);
            return entity == null ? idx.ToString() : entity.Description;
        }

        /// <summary>The databases the server keeps a backup of.</summary>
        public static List<string> GetAvailableDatabasesToRestore()
        {
            var user = CurrentUser;
            return Data.Backups.Select(b => b.Name).ToList();
        }

        /// <summary>Puts a database back as its backup holds it, in place of the database of that name if there is one.</summary>
        public static void RestoreDatabase(string databaseName)
        {
            var user = CurrentUser;
            var backup = Data.Backups.FirstOrDefault(b => b.Name == databaseName);
            if (backup == null)
                throw new BoardClientException(string.Format("There is no backup of the database '{0}'.", databaseName));
            var restored = backup.Copy();
            int index = Data.Databases.FindIndex(d => d.Name == databaseName);
            if (index < 0)
                Data.Databases.Add(restored);
            else
                Data.Databases[index] = restored;
            restored.WriteLog("Log", "Database restored from its backup.");
            DataDictionaryChanged?.Invoke(databaseName);
        }
    }
}
