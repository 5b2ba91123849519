// The smallest form of the connector sources that the Valet wizard reads from. The Extract Manager
// (connectors) owns these types and gives them their full members.
using System;
using System.Collections.Generic;

namespace BoardSharedStructures
{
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
