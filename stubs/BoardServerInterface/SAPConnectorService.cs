// Stand-in for the SAP connector service (an HTTP service outside the server that lists the SAP extractions it
// offers and gives their rows as CSV). It answers the addresses under its URL in process, from the data file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using BoardSharedStructures;
using BoardUtilities;

namespace BoardServerInterface
{
    public class SAPConnectorService
    {
        [XmlAttribute] public string URL { get; set; }
        [XmlElement("Extraction")] public List<SAPExtraction> Extractions { get; set; } = new List<SAPExtraction>();

        /// <summary>The address of an extraction's rows.</summary>
        public string ExtractionURL(string name)
        {
            return URL.TrimEnd('/') + "/extract?name=" + Uri.EscapeDataString(name) + "&format=csv";
        }

        /// <summary>The CSV lines (the column names first) of the extraction an address names; null when the address is not this service's.</summary>
        public string[] Read(string url)
        {
            if (!url.StartsWith(URL.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase))
                return null;
            var extraction = Extractions.FirstOrDefault(e => url.StartsWith(ExtractionURL(e.Name), StringComparison.OrdinalIgnoreCase));
            if (extraction == null)
                throw new BoardClientException("The SAP connector has no such extraction: " + url);
            return new[] { string.Join(",", extraction.Columns.Select(c => c.Name)) }.Concat(extraction.Rows).ToArray();
        }
    }

    public class SAPExtraction : SAPRepositoryQuery
    {
        [XmlElement("Column")] public List<SerializableExtractionMetadata> Columns { get; set; } = new List<SerializableExtractionMetadata>();
        /// <summary>The rows, as CSV lines.</summary>
        [XmlElement("Row")] public List<string> Rows { get; set; } = new List<string>();
    }

    public partial class ServerData
    {
        [XmlElement("SAPConnector")] public List<SAPConnectorService> SAPConnectors { get; set; } = new List<SAPConnectorService>();
    }

    public partial class ServerDataReaders
    {
        [XmlElement("TheobaldConnection")] public List<TheobaldConnection> TheobaldConnections { get; set; } = new List<TheobaldConnection>();
    }

    public static partial class BoardServerInterface
    {
        public static List<TheobaldConnection> DataReader_TheobaldGetConnections(string databaseName)
        {
            return Readers(databaseName).TheobaldConnections.Select(Cloner.Clone).ToList();
        }

        /// <summary>Adds the connection, or replaces the one of the same name.</summary>
        public static void DataReader_TheobaldSaveConnection(string databaseName, TheobaldConnection connection)
        {
            var readers = Readers(databaseName);
            readers.TheobaldConnections.RemoveAll(c => c.Name == connection.Name);
            readers.TheobaldConnections.Add(Cloner.Clone(connection));
        }

        public static void DataReader_TheobaldRemoveConnection(string databaseName, TheobaldConnection connection)
        {
            Readers(databaseName).TheobaldConnections.RemoveAll(c => c.Name == connection.Name);
        }

        private static SAPConnectorService SAPConnector(string url)
        {
            var service = Data.SAPConnectors.FirstOrDefault(s => string.Equals(s.URL.TrimEnd('/'), (url ?? string.Empty).TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
            if (service == null)
                throw new BoardClientException("No SAP connector service answers at " + url);
            return service;
        }

        /// <summary>The extractions the SAP connector service at the address offers.</summary>
        public static SAPRepositoryMetadata DataReader_GetSAPQueries(string databaseName, string url)
        {
            Database(databaseName);
            return new SAPRepositoryMetadata { RepositoryMetadataList = SAPConnector(url).Extractions.Select(e => new SAPRepositoryQuery { Name = e.Name, Type = e.Type, Created = e.Created, LastChange = e.LastChange, LastRun = e.LastRun }).ToList() };
        }

        /// <summary>The columns of an extraction and the address of its rows.</summary>
        public static SAPQueryMetaData DataReader_ParseSAPQuery(string databaseName, string url, string query)
        {
            Database(databaseName);
            var service = SAPConnector(url);
            var extraction = service.Extractions.First(e => e.Name == query);
            return new SAPQueryMetaData { ExtractionMetadataList = extraction.Columns.Select(Cloner.Clone).ToList(), BaseURL = service.ExtractionURL(query) };
        }
    }
}
