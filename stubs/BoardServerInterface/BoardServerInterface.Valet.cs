// Stand-in for the analytics server (see BoardServerInterface.cs): what the Valet wizard asks of it.
// The files are kept as delimited text in ServerData.xml.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using BoardSharedStructures;
using BoardSharedStructures.DBManagement;
using ValetSharedStructures;

namespace BoardServerInterface
{
    public static partial class BoardServerInterface
    {
        /// <summary>The names of the files in the server's Valet folder.</summary>
        public static List<string> GetValetRemoteFiles()
        {
            var user = CurrentUser;
            return Data.ValetFiles.Select(f => f.Name).ToList();
        }

        public static string GetValetRemoteFile(string fileName)
        {
            var user = CurrentUser;
            var file = Data.ValetFiles.FirstOrDefault(f => f.Name == fileName);
            if (file == null)
                throw new BoardClientException(string.Format("The file '{0}' is not in the server's Valet folder.", fileName));
            return file.Text;
        }

        /// <summary>
        /// Creates a database with its time entities (Year and Month, with Quarter and Day when asked) and
        /// the periods of the years given; with no years the periods come with the data loaded.
        /// </summary>
        public static void CreateNewTimeRange(DBManager_TimeProperties properties, string databaseName)
        {
            var user = CurrentUser;
            if (Data.Databases.Any(d => d.Name == databaseName))
                throw new BoardClientException(string.Format("The database '{0}' already exists.", databaseName));
            var database = new ServerDatabase { Name = databaseName };
            database.MergeTimeRange(properties);
            Data.Databases.Add(database);
        }

        /// <summary>Loads what the Valet wizard found in a source into a database.</summary>
        public static void ValetBlend(string databaseName, ValetBlendData data)
        {
            Database(databaseName).Blend(data);
        }

        /// <summary>Checks that a layout runs on a database: its entities and the cubes of its blocks must be the database's.</summary>
        public static void ExecuteLayoutToSpread(CoreLayout coreLayout, Guid screenGuid, string databaseName, ClientFilters filters)
        {
            var database = Database(databaseName);
            var missing = coreLayout.ByRowIdx.Concat(coreLayout.ByColIdx).FirstOrDefault(e => !database.Entities.Any(x => x.Idx == e));
            if (missing != 0)
                throw new BoardClientException(string.Format("The database '{0}' has no entity {1}.", databaseName, missing));
            if (coreLayout.Blocks.Values.OfType<InfocubeBlock>().Any(b => b.Cube == null || !database.Cubes.Any(c => c.Idx == b.Cube.Idx && c.Name == b.Cube.Name)))
                throw new BoardClientException(string.Format("A block of the layout shows a cube the database '{0}' does not have.", databaseName));
        }
    }
}
