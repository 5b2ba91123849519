// The smallest form of the SQL and connector sources that the Valet wizard reads from. The DB Manager's
// SQL readers and the Extract Manager (connectors) own these types and give them their full members.
using System;
using System.Collections.Generic;

namespace BoardSharedStructures
{
    /// <summary>An ODBC connection the server reads SQL sources through.</summary>
    [Serializable]
    public class ProtocolConnection
    {
        public string ConName { get; set; }
    }

    /// <summary>A SQL statement to run on a connection.</summary>
    [Serializable]
    public class ODBCDataReadProtocol
    {
        public ProtocolConnection ProtocolConnection { get; set; }
        public string SqlSelect { get; set; }
    }

    [Serializable]
    public class DataReadSqlTablesResponse
    {
        public List<string> Tables { get; set; } = new List<string>();
    }

    [Serializable]
    public class BoardConnectorConnection
    {
        public string Name { get; set; }
    }

    /// <summary>An extraction defined in the Extract Manager: a query of an adapter (a web source) on one of its connections.</summary>
    [Serializable]
    public class BoardConnectorQuery
    {
        public string Name { get; set; }
        public string AdapterName { get; set; }
        public string Statement { get; set; }
        public BoardConnectorConnection Connection { get; set; }
        /// <summary>Whether the query is the one chosen in the list.</summary>
        public bool IsUsed { get; set; }
    }

    /// <summary>The client side of a web source that connector queries run on.</summary>
    public class BoardConnectorAdapter
    {
        public string Name { get; set; }
    }

    public static class AdaptersFactoryForClient
    {
        public static BoardConnectorAdapter GetAdapter(BoardConnectorQuery query)
        {
            return new BoardConnectorAdapter { Name = query.AdapterName };
        }
    }
}
