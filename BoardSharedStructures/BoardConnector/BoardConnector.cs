using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using BoardSharedStructures.BoardConnector.Services;
using BoardSharedStructures.GoogleBigQuery;
using BoardSharedStructures.Odata;
using BoardSharedStructures.REST;
using BoardSharedStructures.Salesforce;
using BoardSharedStructures.Yahoo;
using GalaSoft.MvvmLight;

namespace BoardApiContract.API
{
    /// <summary>How a REST connection authenticates.</summary>
    public enum AUTHTYPE
    {
        AUTH_ANONYMOUS,
        AUTH_BASIC,
        AUTH_CUSTOM,
        AUTH_OAUTH2
    }
}

namespace BoardSharedStructures
{
    /// <summary>The web sources the Extract Manager reads, one adapter each (in this order).</summary>
    public enum BoardConnectorExtractionType
    {
        ODATA,
        Salesforce,
        REST,
        Yahoo,
        GoogleBigQuery
    }

    /// <summary>What the Extract Manager is asked to make or show.</summary>
    public enum BoardConnectorOperationType
    {
        Connection,
        Query,
        NewConnection,
        NewXtract
    }

    public enum RESTCONNECTIONSUBTYPE
    {
        PLAIN
    }

    /// <summary>The kinds of statement a Yahoo query sends: a select, the list of tables, the columns of a table.</summary>
    public enum QueryTypeDefinition
    {
        Select,
        ShowTables,
        Describe
    }

    /// <summary>A named connection of the Extract Manager to a web source.</summary>
    [Serializable]
    [XmlInclude(typeof(ODataConnection)), XmlInclude(typeof(SalesforceConnection)), XmlInclude(typeof(RESTConnection)), XmlInclude(typeof(YahooConnection)), XmlInclude(typeof(GoogleBigQueryConnection))]
    public abstract class BoardConnectorConnection
    {
        protected BoardConnectorConnection()
        {
        }

        protected BoardConnectorConnection(string connectionName)
        {
            ConnectionName = connectionName;
        }

        [XmlAttribute] public string ConnectionName { get; set; }
        [XmlAttribute] public string Description { get; set; }
        /// <summary>Seconds a call may take (0: the source's own limit).</summary>
        [XmlAttribute] public int ConnectionTimeout { get; set; }
        [XmlAttribute] public string Username { get; set; }
        [XmlAttribute] public string Password { get; set; }

        public abstract BoardConnectorExtractionType GetAdapterType();

        public override string ToString()
        {
            return ConnectionName;
        }
    }

    /// <summary>An extraction of the Extract Manager: a statement run on one of the connections of its adapter.</summary>
    [Serializable]
    [XmlInclude(typeof(ODataQuery)), XmlInclude(typeof(SalesforceQuery)), XmlInclude(typeof(RESTQuery)), XmlInclude(typeof(YahooQuery)), XmlInclude(typeof(GoogleBigQueryQuery))]
    public abstract class BoardConnectorQuery
    {
        protected BoardConnectorQuery()
        {
        }

        protected BoardConnectorQuery(BoardConnectorConnection connection, string name, string statement)
        {
            Connection = connection;
            Name = name;
            Statement = statement;
        }

        [XmlAttribute] public string Name { get; set; }
        public string Statement { get; set; }
        public BoardConnectorConnection Connection { get; set; }

        /// <summary>Whether the query is the one chosen in a list.</summary>
        [XmlIgnore] public bool IsUsed { get; set; }

        /// <summary>The name of the query's adapter, as lists group queries by it.</summary>
        [XmlIgnore]
        public string AdapterName
        {
            get { return BoardConnectorAdapter.FriendlyNameOf(GetAdapterType()); }
        }

        public abstract BoardConnectorExtractionType GetAdapterType();

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>The client side of a web source: its service, and its connections and queries as the Extract Manager loads them.</summary>
    public abstract class BoardConnectorAdapter
    {
        public abstract BoardConnectorExtractionType AdapterType { get; }

        public string FriendlyName
        {
            get { return FriendlyNameOf(AdapterType); }
        }

        public string ImageUrl
        {
            get { return "pack://application:,,,/TelriVio;component/EvvaRex/Adapters/BoardConnectorView/View/Images/" + AdapterType + ".png"; }
        }

        /// <summary>The database whose connections and queries the adapter loads.</summary>
        public string DbName { get; set; }

        public IBoardConnectorCommunicator Service { get; protected set; }

        public List<BoardConnectorConnection> Connections { get; set; } = new List<BoardConnectorConnection>();

        public List<BoardConnectorQuery> Queries { get; set; } = new List<BoardConnectorQuery>();

        public ObservableCollection<BoardConnectorConnectionWrapper> WrappedConnections { get; private set; } = new ObservableCollection<BoardConnectorConnectionWrapper>();

        /// <summary>Wraps the loaded connections, each with the queries that name it.</summary>
        public void setWrappedConnections()
        {
            WrappedConnections = new ObservableCollection<BoardConnectorConnectionWrapper>(Connections.Select(c => new BoardConnectorConnectionWrapper
            {
                AdapterName = FriendlyName,
                Connection = c,
                Queries = new ObservableCollection<BoardConnectorQueryWrapper>(Queries.Where(q => q.Connection != null && q.Connection.ConnectionName == c.ConnectionName).Select(q => new BoardConnectorQueryWrapper(q)))
            }));
        }

        public static string FriendlyNameOf(BoardConnectorExtractionType type)
        {
            switch (type)
            {
                case BoardConnectorExtractionType.ODATA: return "OData";
                case BoardConnectorExtractionType.GoogleBigQuery: return "Google BigQuery";
                default: return type.ToString();
            }
        }
    }

    public static class AdaptersFactoryForClient
    {
        /// <summary>The database the adapters made from now on work on (the Extract Manager's).</summary>
        public static string DatabaseName { get; set; }

        public static BoardConnectorAdapter GetAdapter(BoardConnectorExtractionType type)
        {
            BoardConnectorAdapter adapter;
            switch (type)
            {
                case BoardConnectorExtractionType.ODATA: adapter = new ODataAdapter(); break;
                case BoardConnectorExtractionType.Salesforce: adapter = new SalesforceAdapter(); break;
                case BoardConnectorExtractionType.REST: adapter = new RESTAdapter(); break;
                case BoardConnectorExtractionType.Yahoo: adapter = new YahooAdapter(); break;
                default: adapter = new GoogleBigQueryAdapter(); break;
            }
            adapter.DbName = DatabaseName;
            return adapter;
        }

        public static BoardConnectorAdapter GetAdapter(BoardConnectorQuery query)
        {
            return GetAdapter(query.GetAdapterType());
        }
    }

    public class BoardConnectorQueryWrapper : ObservableObject
    {
        private BoardConnectorQuery _query;

        public BoardConnectorQueryWrapper(BoardConnectorQuery query)
        {
            _query = query;
        }

        public BoardConnectorQuery Query
        {
            get { return _query; }
            set { Set(ref _query, value); }
        }
    }

    public class BoardConnectorConnectionWrapper : ObservableObject
    {
        private BoardConnectorConnection _connection;

        public string AdapterName { get; set; }

        public BoardConnectorConnection Connection
        {
            get { return _connection; }
            set { Set(ref _connection, value); }
        }

        public ObservableCollection<BoardConnectorQueryWrapper> Queries { get; set; } = new ObservableCollection<BoardConnectorQueryWrapper>();
    }

    /// <summary>An adapter with its connections, as the Extract Manager lists them.</summary>
    public class BoardConnectorContainerWrapper
    {
        public string AdapterName { get; set; }
        public string IconPath { get; set; }
        public BoardConnectorAdapter Adapter { get; set; }
        public BoardConnectorExtractionType Type { get; set; }
        public ObservableCollection<BoardConnectorConnectionWrapper> Connections { get; set; } = new ObservableCollection<BoardConnectorConnectionWrapper>();
    }

    /// <summary>A column a web source gives, by name and type.</summary>
    [Serializable]
    public class BoardConnectorField
    {
        public string FieldName { get; set; }
        public string Type { get; set; }
    }

    /// <summary>A table (entity set, object) of a web source with its columns.</summary>
    [Serializable]
    public class BoardConnectorTable
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public List<BoardConnectorField> Fields { get; set; } = new List<BoardConnectorField>();
    }

    /// <summary>The columns a connector query gives, as the connector reader maps them.</summary>
    [Serializable]
    public class BoardConnectorQueryMetaData
    {
        public List<BoardConnectorField> ExtractionMetadataList { get; set; } = new List<BoardConnectorField>();
    }
}
