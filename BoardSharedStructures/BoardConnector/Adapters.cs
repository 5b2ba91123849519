/*
 * Declares an adapter, a connection type and a query type for each of the five web source kinds,
 * plus model and helper types those sources use. Each adapter's constructor makes its service and
 * passes the adapter to it, and AdapterType reports the source kind. Each connection and query
 * reports the same kind through GetAdapterType, which is how
 * AdaptersFactoryForClient.GetAdapter(query) picks the matching adapter. Properties marked
 * XmlAttribute are stored as attributes, and the base classes' XmlInclude lists let the serializer
 * read and write these derived types.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Xml.Serialization;
using BoardApiContract.API;
using BoardSharedStructures.BoardConnector.Services;

namespace BoardSharedStructures.Odata
{
    public class ODataAdapter : BoardConnectorAdapter
    {
        public ODataAdapter()
        {
            // Service and adapter refer to each other. The factory sets DbName only after this
            // constructor returns, so DbName is still null while the service is being made.
            Service = new ODataService(this);
        }

        /// <summary>
        /// This value also drives FriendlyName ("OData") and ImageUrl, which adds the enum's name,
        /// giving "ODATA.png".
        /// </summary>
        public override BoardConnectorExtractionType AdapterType
        {
            get { return BoardConnectorExtractionType.ODATA; }
        }
    }

    /// <summary>An OData service, by the address of its root (ending with "/").</summary>
    [Serializable]
    public class ODataConnection : BoardConnectorConnection
    {
        public ODataConnection() { }
        public ODataConnection(string name) : base(name) { }
        /// <summary>
        /// Stored as an attribute of the connection's XML element, along with the base class's
        /// name, timeout and credentials.
        /// </summary>
        [XmlAttribute] public string Url { get; set; }
        /// <summary>
        /// This must match ODataAdapter.AdapterType; the factory uses the query's kind to build the
        /// adapter it runs on.
        /// </summary>
        public override BoardConnectorExtractionType GetAdapterType() { return BoardConnectorExtractionType.ODATA; }
    }

    /// <summary>A query of an OData service: an entity set with its query options, e.g. "Orders?$select=Id,Total&amp;$top=100".</summary>
    [Serializable]
    public class ODataQuery : BoardConnectorQuery
    {
        public ODataQuery() { }
        public ODataQuery(BoardConnectorConnection connection, string name, string statement) : base(connection, name, statement) { }
        public override BoardConnectorExtractionType GetAdapterType() { return BoardConnectorExtractionType.ODATA; }
    }

    public static class ODataUtils
    {
        /// <summary>
        /// All returns true for an empty string, so an empty box counts as a number. char.IsDigit
        /// also accepts Unicode decimal digits other than 0 to 9. A null text throws.
        /// </summary>
        public static bool ValidateStringAsNumber(string text)
        {
            return text.All(char.IsDigit);
        }

        /// <summary>Keeps only the digits of text pasted into a number box.</summary>
        public static void isTextPasteValid(object sender, TextChangedEventArgs e)
        {
            // The "as" cast lets any sender that is not a TextBox through untouched.
            var box = sender as TextBox;
            if (box == null || ValidateStringAsNumber(box.Text))
                return;
            // For example, "12a3" becomes "123". Setting Text raises TextChanged again, but then
            // the text is all digits and the handler returns at once, so it does not loop.
            box.Text = new string(box.Text.Where(char.IsDigit).ToArray());
            // Replacing Text moves the caret to the start, so it is put back at the end, here at
            // index 3.
            box.CaretIndex = box.Text.Length;
        }
    }
}

namespace BoardSharedStructures.Odata.Model
{
    /// <summary>
    /// The common interface lets one AllProperties collection hold both structural and navigation
    /// properties.
    /// </summary>
    public interface IEntityTypeProperty
    {
        string Name { get; }
    }

    public class EntityTypeStructuralProperty : IEntityTypeProperty
    {
        public string Name { get; set; }
        public string Type { get; set; }
    }

    public class EntityTypeNavigationProperty : IEntityTypeProperty
    {
        public string Name { get; set; }
    }

    public class EntityType
    {
        public string Name { get; set; }
        /// <summary>
        /// It is an ObservableCollection so bound lists follow additions. It starts empty, never
        /// null, unless it is set to null.
        /// </summary>
        public ObservableCollection<IEntityTypeProperty> AllProperties { get; set; } = new ObservableCollection<IEntityTypeProperty>();
    }

    public class EntitySet
    {
        public string Name { get; set; }
        /// <summary>
        /// The set holds a reference to its type, so several sets can share one EntityType
        /// instance.
        /// </summary>
        public EntityType EntityType { get; set; }
    }

    /// <summary>The entity sets an OData service offers.</summary>
    public class EntityContainer
    {
        public ObservableCollection<EntitySet> EntitySets { get; set; } = new ObservableCollection<EntitySet>();
    }
}

namespace BoardSharedStructures.REST
{
    public class RESTAdapter : BoardConnectorAdapter
    {
        public RESTAdapter()
        {
            // Like the OData adapter, this sets its protected Service once, here, handing the
            // service this adapter.
            Service = new RESTService(this);
        }

        public override BoardConnectorExtractionType AdapterType
        {
            get { return BoardConnectorExtractionType.REST; }
        }
    }

    /// <summary>A REST service: its address, and how it authenticates (basic: user and password; custom: two request headers).</summary>
    [Serializable]
    public class RESTConnection : BoardConnectorConnection
    {
        public RESTConnection() { }
        public RESTConnection(string name) : base(name) { }
        [XmlAttribute] public string Url { get; set; }
        /// <summary>
        /// Besides basic and custom, the enum also has anonymous and OAuth2 members.
        /// </summary>
        [XmlAttribute] public AUTHTYPE AuthType { get; set; }
        /// <summary>
        /// PLAIN is the only subtype, so this is always PLAIN.
        /// </summary>
        [XmlAttribute] public RESTCONNECTIONSUBTYPE SubType { get; set; }
        [XmlAttribute] public string Param1 { get; set; }
        [XmlAttribute] public string Value1 { get; set; }
        [XmlAttribute] public string Param2 { get; set; }
        [XmlAttribute] public string Value2 { get; set; }
        public override BoardConnectorExtractionType GetAdapterType() { return BoardConnectorExtractionType.REST; }
    }

    /// <summary>A query of a REST service: the path and query string added to the connection's address; it answers JSON.</summary>
    [Serializable]
    public class RESTQuery : BoardConnectorQuery
    {
        public RESTQuery() { }
        public RESTQuery(BoardConnectorConnection connection, string name, string statement) : base(connection, name, statement) { }
        public override BoardConnectorExtractionType GetAdapterType() { return BoardConnectorExtractionType.REST; }
    }
}

namespace BoardSharedStructures.Salesforce
{
    public class SalesforceAdapter : BoardConnectorAdapter
    {
        public SalesforceAdapter()
        {
            Service = new SalesforceService(this);
        }

        public override BoardConnectorExtractionType AdapterType
        {
            get { return BoardConnectorExtractionType.Salesforce; }
        }
    }

    [Serializable]
    public class SalesforceConnection : BoardConnectorConnection
    {
        public SalesforceConnection() { }
        public SalesforceConnection(string name) : base(name) { }
        /// <summary>
        /// The token goes with the Username and Password the base connection stores.
        /// </summary>
        [XmlAttribute] public string SecurityToken { get; set; }
        public override BoardConnectorExtractionType GetAdapterType() { return BoardConnectorExtractionType.Salesforce; }
    }

    /// <summary>A SOQL query, e.g. "SELECT Id, Name FROM Account LIMIT 50".</summary>
    [Serializable]
    public class SalesforceQuery : BoardConnectorQuery
    {
        public SalesforceQuery() { }
        public SalesforceQuery(BoardConnectorConnection connection, string name, string statement) : base(connection, name, statement) { }
        public override BoardConnectorExtractionType GetAdapterType() { return BoardConnectorExtractionType.Salesforce; }
    }

    public static class SalesforceUtils
    {
        /// <summary>The object a SOQL statement reads (after FROM); empty when there is none.</summary>
        public static string FindTableName(string statement)
        {
            // \w+ takes letters, digits and underscores, so "SELECT Id FROM My_Obj__c WHERE x"
            // gives "My_Obj__c". Only the first FROM is used, the match ignores case, and a null
            // statement gives an empty string.
            var match = Regex.Match(statement ?? string.Empty, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase);
            return match.Success ? match.Groups[1].Value : string.Empty;
        }
    }
}

namespace BoardSharedStructures.Salesforce.Model
{
    public class TableModel : BoardConnectorTable
    {
        public override string ToString()
        {
            // This gives two lines, for example "Name: Account\nLabel: Accounts".
            return string.Format("Name: {0}\nLabel: {1}", Name, Label);
        }
    }

    public class FieldModel : BoardConnectorField
    {
        /// <summary>
        /// Name is a read-only view of FieldName, so it changes only through FieldName.
        /// </summary>
        public string Name { get { return FieldName; } }
        public string Label { get; set; }

        public override string ToString()
        {
            // Type is the base field's type string.
            return string.Format("Name: {0}\nLabel: {1}\nType: {2}", Name, Label, Type);
        }
    }
}

namespace BoardSharedStructures.Yahoo
{
    public class YahooAdapter : BoardConnectorAdapter
    {
        public YahooAdapter()
        {
            Service = new YahooService(this);
        }

        public override BoardConnectorExtractionType AdapterType
        {
            get { return BoardConnectorExtractionType.Yahoo; }
        }
    }

    /// <summary>A YQL service, by its address (e.g. http://query.yahooapis.com/v1/public/yql).</summary>
    [Serializable]
    public class YahooConnection : BoardConnectorConnection
    {
        public YahooConnection() { }
        public YahooConnection(string name) : base(name) { }
        [XmlAttribute] public string Url { get; set; }
        /// <summary>
        /// As on REST connections, PLAIN is the only value.
        /// </summary>
        [XmlAttribute] public RESTCONNECTIONSUBTYPE SubType { get; set; }
        public override BoardConnectorExtractionType GetAdapterType() { return BoardConnectorExtractionType.Yahoo; }
    }

    /// <summary>A YQL query: a select, SHOW TABLES, or DESC of the table the statement names.</summary>
    [Serializable]
    public class YahooQuery : BoardConnectorQuery
    {
        public YahooQuery() { }
        public YahooQuery(BoardConnectorConnection connection, string name, string statement) : base(connection, name, statement) { }
        /// <summary>
        /// With no attribute in the XML this stays at Select, the enum's first member.
        /// </summary>
        [XmlAttribute] public QueryTypeDefinition QueryType { get; set; }
        public override BoardConnectorExtractionType GetAdapterType() { return BoardConnectorExtractionType.Yahoo; }

        /// <summary>The YQL of the query.</summary>
        public static string GetYql(QueryTypeDefinition type, string statement)
        {
            // ShowTables ignores the statement. Describe with "weather.forecast" gives "desc
            // weather.forecast", and Select passes the statement through unchanged.
            return type == QueryTypeDefinition.ShowTables ? "show tables" : type == QueryTypeDefinition.Describe ? "desc " + statement : statement;
        }

        /// <summary>The request added to the service's address: "?q=" and the YQL, answered as JSON.</summary>
        public static string GetCompleteStatement(QueryTypeDefinition type, string statement)
        {
            // EscapeDataString encodes the whole YQL as one query value. For example, Select with
            // "select title from rss" gives "?q=select%20title%20from%20rss&format=json", and a
            // null statement with Select gives "?q=&format=json".
            return "?q=" + Uri.EscapeDataString(GetYql(type, statement ?? string.Empty)) + "&format=json";
        }
    }
}

namespace BoardSharedStructures.GoogleBigQuery
{
    public class GoogleBigQueryAdapter : BoardConnectorAdapter
    {
        public GoogleBigQueryAdapter()
        {
            Service = new GoogleBigQueryService(this);
        }

        public override BoardConnectorExtractionType AdapterType
        {
            get { return BoardConnectorExtractionType.GoogleBigQuery; }
        }
    }

    /// <summary>A BigQuery project and dataset, reached with a service account's key (certificate file and its password).</summary>
    [Serializable]
    public class GoogleBigQueryConnection : BoardConnectorConnection
    {
        public GoogleBigQueryConnection() { }
        public GoogleBigQueryConnection(string name) : base(name) { }
        /// <summary>
        /// The file and its password are the service account's key. The email, project and dataset
        /// pick who signs in and where the tables are read.
        /// </summary>
        [XmlAttribute] public string CertificateFilePath { get; set; }
        [XmlAttribute] public string ServiceAccountEmail { get; set; }
        [XmlAttribute] public string ProjectID { get; set; }
        [XmlAttribute] public string DatasetID { get; set; }
        public override BoardConnectorExtractionType GetAdapterType() { return BoardConnectorExtractionType.GoogleBigQuery; }
    }

    [Serializable]
    public class GoogleBigQueryQuery : BoardConnectorQuery
    {
        public GoogleBigQueryQuery() { }
        public GoogleBigQueryQuery(BoardConnectorConnection connection, string name, string statement) : base(connection, name, statement) { }
        public override BoardConnectorExtractionType GetAdapterType() { return BoardConnectorExtractionType.GoogleBigQuery; }
    }
}

namespace BoardSharedStructures.GoogleBigQuery.Model
{
    public class BigQueryField : BoardConnectorField
    {
        /// <summary>
        /// As in FieldModel, Name mirrors FieldName so views can bind to Name.
        /// </summary>
        public string Name { get { return FieldName; } }
    }

    public class BigQueryTable : BoardConnectorTable
    {
    }
}
