// Stand-in for the analytics server (see BoardServerInterface.cs): the entities tab of the DB Manager.
using System;
using System.Collections.Generic;
using System.Linq;
using BoardSharedStructures;
using BoardSharedStructures.DBManagement;
using BoardUtilities;

namespace BoardServerInterface
{
    public static partial class BoardServerInterface
    {
        /// <summary>Removes every member of the entity, its links in the relations, and clears the cube versions structured by it.</summary>
        public static ServerResponse ClearEntity(string databaseName, int entityIdx)
        {
            var database = Database(databaseName);
            database.ClearEntity(entityIdx);
            DataDictionaryChanged?.Invoke(databaseName);
            return new ServerResponse { Message = "Entity cleared.", DD = database.BuildDataDictionary() };
        }
    }

    public partial class ServerDatabase
    {
        public void ClearEntity(int entityIdx)
        {
            Elements.RemoveAll(e => e.Entity == entityIdx);
            foreach (var relation in Relations.Where(r => r.Less == entityIdx || r.More == entityIdx))
                relation.Links = "";
            foreach (var cube in Cubes)
                foreach (var version in cube.AllVersions.Where(v => v.EntityList.Contains(entityIdx)))
                    version.Cells.Clear();
            WriteLog("Log", string.Format("Entity {0} cleared.", Entities.First(e => e.Idx == entityIdx).Description));
        }
    }
}
