/*
 * Passes connector queries to the static server interface and returns its answers unchanged: the
 * SQL federator protocols, a database's connection names, and the SQL tables of one connection
 * narrowed by a filter.
 */
using System.Collections.Generic;
using BoardSharedStructures;
using Server = BoardServerInterface.BoardServerInterface;

namespace BoardClientLibrary
{
    public partial class BoardServerService
    {
        public List<string> GetSQLFederatorProtocols()
        {
            return Server.GetSQLFederatorProtocols();
        }

        public IEnumerable<string> DataReader_GetConnectionsList(string databaseName)
        {
            return Server.DataReader_GetConnectionsList(databaseName);
        }

        public DataReadSqlTablesResponse DataReader_GetSqlTablesList(string databaseName, string connectionName, string filter)
        {
            return Server.DataReader_GetSqlTablesList(databaseName, connectionName, filter);
        }
    }
}
