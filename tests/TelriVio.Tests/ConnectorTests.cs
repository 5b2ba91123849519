/*
 * Tests of the client's connector features, run against a live server connection: the SQL
 * federator's view models, REST and OData extraction through the client adapters, members created
 * on the fly, metadata export and database renaming. xUnit builds a new instance for each test, so
 * the constructor connects and registers services before every test, and Dispose disconnects after
 * it. The "Server" collection stops these tests from running in parallel with other tests that use
 * the same static Server state. Serve starts a short-lived HTTP listener on a free loopback port
 * for the adapters to call. Wait polls view models that finish loading in the background.
 */
using BoardServerInterface.ServerActions.Workspace;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using BoardCapsuleManager;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardSharedStructures;
using BoardSharedStructures.BoardConnector.Services;
using BoardSharedStructures.DBManagement;
using BoardSharedStructures.FastTrack;
using BoardSharedStructures.Odata;
using BoardSharedStructures.Odata.Model;
using BoardSharedStructures.REST;
using TelriVio.Adapters;
using GalaSoft.MvvmLight.Messaging;
using BoardUtilities;
using TelriVio.FastTrack.ViewModel;
using TelriVio.FastTrack.ViewModelUtils;
using Xunit;
using Server = BoardServerInterface.BoardServerInterface;

namespace TelriVio.Tests
{
    /// <summary>The SQL federator, the Extract Manager's connectors, new members on the fly, metadata extraction and database renaming.</summary>
    [Collection("Server")]
    public class ConnectorTests : IDisposable
    {
        public ConnectorTests()
        {
            // Server.Data is cleared before connecting, so every test starts from the state this
            // Connect call builds.
            Server.Data = null;
            var host = new HostDescription { Title = "localhost", Host = "localhost", Username = "Admin" };
            host.SetPassword("admin123");
            // The database names that Connect reports are copied into a new ObservableCollection
            // on the shared BoardContext.Current.
            BoardContext.Current.AvailableDatabases = new System.Collections.ObjectModel.ObservableCollection<string>(Server.Connect(false, host).AvailableDatabases);
            // ServiceLocator is static, so these registrations replace whatever an earlier test
            // left there and are shared by all code the test calls.
            ServiceLocator.BoardServerService = new BoardServerService();
            ServiceLocator.BackgroundWorkerService = new BackgroundWorkerService();
        }

        /// <summary>
        /// Runs after each test and pairs with the constructor's Connect.
        /// </summary>
        public void Dispose()
        {
            Server.Disconnect();
        }

        /// <summary>
        /// Checks the condition before each sleep, so a condition that is already true returns at
        /// once. Otherwise it polls every 20 ms and fails the test through the assertion once 20
        /// seconds have passed, instead of hanging.
        /// </summary>
        private static void Wait(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "timed out");
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// The federator's view models over the stand-in: SqlManager's connection and statement replies come as the messages it
        /// sends (its own reply handlers show message boxes, which Mono cannot load).
        /// </summary>
        [Fact]
        public void FastTrackQueryIsBuiltSavedAndRunIntoTheDatabase()
        {
            var main = new MainViewModel("Sales");
            // The view model loads its queries asynchronously. Queries being set and NeedsSaving
            // being false together mark a finished load with no pending edits.
            Wait(() => main.Queries != null && !main.NeedsSaving());
            Assert.Equal(new[] { "Sales warehouse" }, main.AvailableConnections);
            var query = (TextualQueryViewModel)main.Queries.SelectedQuery;
            Assert.Equal("Track 1", query.Name);
            // The connection result is delivered as a StatusChangedMessage carrying the query's
            // Guid, which ties it to this query, and IsConnected is set from it at once.
            var connection = Server.DataReader_GetConnection("Sales", "Sales warehouse");
            Messenger.Default.Send(new StatusChangedMessage(connection, true, query.Guid));
            Assert.True(query.IsConnected);
            query.SqlStatement = "SELECT s.city, c.name, s.amount FROM public.sales s JOIN public.cities c ON c.code = s.city";
            // The statement is run on the server directly. Its table is then sent both parsed into
            // fields and raw, and the query builds its Fields and CurrentSample from that.
            var table = Server.DataReader_GetSqlDataTable("Sales", new ODBCDataReadProtocol { ProtocolConnection = connection, SqlSelect = query.SqlStatement });
            Messenger.Default.Send(new QueryExecutedMessage(SqlQuery.ParseDataTable(table), query.Guid, table, true));
            // The two text columns come back as Code fields and the numeric amount as a Cube
            // field.
            Assert.Equal("Code Code Cube", string.Join(" ", query.Fields.Select(f => f.FieldTypeWrapper)));
            Assert.Equal("Milano", query.CurrentSample["name"]);
            // Fields 0 and 1 share the name "City", with field 1 switched to Desc. Field 2's name
            // has spaces around it, and the saved copy later reads "City amount", so the padding
            // is trimmed by the time it is saved.
            query.Fields[0].AsName = "City";
            query.Fields[1].FieldTypeWrapper = FieldTypeWrapper.Desc;
            query.Fields[1].AsName = "City";
            query.Fields[2].AsName = " City amount ";
            // The copy of "Track 1" is named "Track 11", and a second copy later becomes "Track
            // 12": the original name followed by a running number.
            query.DuplicateQueryCommand.Execute(null);
            Assert.Equal(new[] { "Track 1", "Track 11" }, main.Queries.Queries.Select(q => q.Name));
            // Renaming the configuration marks it as needing to be saved, and Save clears that
            // flag.
            main.SelectedConfiguration = "City sales";
            Assert.True(main.NeedsSaving());
            main.SaveCommand.Execute(null);
            Assert.False(main.NeedsSaving());

            // Reads back what Save wrote. Index 1 is the duplicate, which carries the field names
            // set before it was copied.
            var saved = Server.LoadSQLFederator("City sales");
            Assert.Equal("City amount", ((SqlQuery)saved.Queries[1]).Fields[2].AsName);
            Assert.Equal(6, Server.ExecuteFastTrack("Sales", "City sales", saved));
            var sales = Server.Data.Databases.Single(d => d.Name == "Sales");
            // The cube takes its name from the trimmed AsName of field 2, and the Desc field
            // supplies the description of member MI.
            Assert.Equal(60, sales.Cubes.Single(c => c.Name == "City amount").Cells.Single(c => c.Key == "3").Value);
            Assert.Equal("Milano", sales.ElementsOf(3).Single(e => e.Code == "MI").Description);

            // Dropped forward onto a query that is not the last, a query lands right after it in both lists.
            query.DuplicateQueryCommand.Execute(null);
            // Query is at index 0 and is dropped onto index 1, "Track 11", so it moves to just
            // after that query. The configuration's own query list has to follow the same order.
            main.Queries.MoveQuery(query, (TextualQueryViewModel)main.Queries.Queries[1]);
            Assert.Equal(new[] { "Track 11", "Track 1", "Track 12" }, main.Queries.Queries.Select(q => q.Name));
            Assert.Equal(new[] { "Track 11", "Track 1", "Track 12" }, main.Configuration.Queries.Select(q => q.QueryTitle));
        }

        /// <summary>A small web service on this machine: each path answers its text (JSON unless it starts with "&lt;").</summary>
        private static HttpListener Serve(out string url, params string[] pathsAndAnswers)
        {
            // Port 0 lets the OS pick a free port, which is read and then released so that
            // HttpListener can bind it.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            // HttpListener prefixes must end with "/", which also makes url plus a relative
            // statement form a full path.
            url = "http://localhost:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // Arguments come in pairs: each even index is a path and the next index is its answer.
            // Integer division drops a trailing unpaired value, and a repeated path makes
            // ToDictionary throw.
            var answers = Enumerable.Range(0, pathsAndAnswers.Length / 2).ToDictionary(i => pathsAndAnswers[2 * i], i => pathsAndAnswers[2 * i + 1]);
            // The background thread does not keep the test process alive. When the caller's using
            // block disposes the listener, GetContext throws HttpListenerException, which is
            // swallowed, and the loop then ends because IsListening is false.
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        var context = listener.GetContext();
                        string answer;
                        // Lookup uses PathAndQuery, so a key must match the request's path and
                        // query string exactly. An unknown request gets a 404 with an empty body.
                        answers.TryGetValue(context.Request.Url.PathAndQuery, out answer);
                        context.Response.StatusCode = answer == null ? 404 : 200;
                        context.Response.ContentType = answer != null && answer.StartsWith("<") ? "application/xml" : "application/json";
                        var bytes = Encoding.UTF8.GetBytes(answer ?? "");
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                    catch (HttpListenerException)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        /// <summary>An extraction made in the REST adapter's query panel, browsed through its service and the server from a REST service on this machine.</summary>
        [Fact]
        public void RestExtractIsCreatedAndBrowsed()
        {
            string url;
            // The second item has no "page" object, and the nested "page.name" of the first item
            // becomes a column of its own.
            using (Serve(out url, "/visits?by=month", "{\"count\":2,\"items\":[{\"month\":\"2026-01\",\"visits\":340,\"page\":{\"name\":\"home\"}},{\"month\":\"2026-02\",\"visits\":410}]}"))
            {
                // The static DatabaseName is set before GetAdapter is called.
                AdaptersFactoryForClient.DatabaseName = "Sales";
                var adapter = (RESTAdapter)AdaptersFactoryForClient.GetAdapter(BoardConnectorExtractionType.REST);
                var connection = new BoardConnectorConnectionWrapper { AdapterName = adapter.FriendlyName, Connection = new RESTConnection("Visits service") { Url = url } };
                var container = new BoardConnectorContainerWrapper { AdapterName = adapter.FriendlyName, Adapter = adapter, Type = adapter.AdapterType, Connections = { connection } };
                var panel = new TelriVio.REST.ViewModel.MainViewModel((RESTService)adapter.Service, container.Connections, adapter, "Sales", null, null);
                // What the new-extract panel sends for the connection chosen (its adapter's blank query comes from the UI extension, which Mono cannot load).
                Messenger.Default.Send(new QueryChangedMessage { CurrentConnection = connection, CurrentQuery = new BoardConnectorQueryWrapper(new RESTQuery(connection.Connection, "", "")) });
                // The message alone selects the connection and the blank query on the panel.
                Assert.Same(connection, panel.SelectedCurrentConnection);
                Assert.Equal("", panel.SelectedQuery.Query.Name);

                panel.Statement = "visits?by=month";
                // CommandQuery is the connection's Url followed by the statement. Because url ends
                // with "/", the request path matches the served key "/visits?by=month".
                Assert.Equal(url + "visits?by=month", panel.CommandQuery);
                DataTable shown = null;
                // The handler captures the table that the browse command sends. The assertions
                // right after Execute rely on that message arriving before Execute returns.
                Messenger.Default.Register<ShowDataRequestedMessage>(this, m => shown = m.Data);
                panel.BrowseDataCommandClick.Execute(null);
                // Columns follow the first item, with the nested object flattened to a dotted
                // name. The second row's visits value reads "410".
                Assert.Equal(new[] { "month", "visits", "page.name" }, shown.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                Assert.Equal("410", Convert.ToString(shown.Rows[1]["visits"]));
            }
        }

        /// <summary>
        /// An EDMX document with one entity type, Order: key Id, five structural properties and a
        /// navigation property Buyer, plus one entity set, Orders.
        /// </summary>
        private const string ShopMetadata = "<edmx:Edmx Version=\"4.0\" xmlns:edmx=\"http://docs.oasis-open.org/odata/ns/edmx\"><edmx:DataServices><Schema Namespace=\"Shop\" xmlns=\"http://docs.oasis-open.org/odata/ns/edm\">"
            + "<EntityType Name=\"Order\"><Key><PropertyRef Name=\"Id\" /></Key><Property Name=\"Id\" Type=\"Edm.Int32\" Nullable=\"false\" /><Property Name=\"Month\" Type=\"Edm.String\" />"
            + "<Property Name=\"City\" Type=\"Edm.String\" /><Property Name=\"Product\" Type=\"Edm.String\" /><Property Name=\"Amount\" Type=\"Edm.Decimal\" /><NavigationProperty Name=\"Buyer\" Type=\"Shop.Order\" /></EntityType>"
            + "<EntityContainer Name=\"Container\"><EntitySet Name=\"Orders\" EntityType=\"Shop.Order\" /></EntityContainer></Schema></edmx:DataServices></edmx:Edmx>";

        /// <summary>An OData service on this machine read through the OData adapter's service, then loaded by a connector data reader.</summary>
        [Fact]
        public void ODataExtractIsReadAndLoadedByAConnectorReader()
        {
            string url;
            // Four paths are served: the metadata, the count, the full select the reader loads,
            // and the preview request limited by $top=50.
            using (Serve(out url, "/$metadata", ShopMetadata, "/Orders/$count", "2",
                "/Orders?$select=Month,City,Product,Amount", "{\"value\":[{\"Month\":\"2026-12\",\"City\":\"MI\",\"Product\":\"P3\",\"Amount\":5},{\"Month\":\"2026-11\",\"City\":\"BO\",\"Product\":\"P2\",\"Amount\":7.5}]}",
                "/Orders?$select=Month&$top=50", "{\"value\":[{\"Month\":\"2026-12\"}]}"))
            {
                AdaptersFactoryForClient.DatabaseName = "Sales";
                var adapter = AdaptersFactoryForClient.GetAdapter(BoardConnectorExtractionType.ODATA);
                var service = (ODataService)adapter.Service;
                var connection = new ODataConnection("Shop") { Url = url };
                Assert.True(service.Login(connection, Server.Login));
                var orders = service.LoadData(connection, Server.GetAllTables).EntitySets.Single();
                Assert.Equal("Orders", orders.Name);
                // Structural properties keep their declaration order, and the navigation property
                // is listed apart from them.
                Assert.Equal("Id Month City Product Amount", string.Join(" ", orders.EntityType.AllProperties.OfType<EntityTypeStructuralProperty>().Select(p => p.Name)));
                Assert.Equal("Buyer", orders.EntityType.AllProperties.OfType<EntityTypeNavigationProperty>().Single().Name);
                var query = new ODataQuery(connection, "Shop orders", "Orders?$select=Month,City,Product,Amount");
                // The expected 2 matches both the served $count answer and the number of rows in
                // the full select.
                Assert.Equal(2, Server.ExecuteCount("Sales", adapter, query, connection));
                // Registering the connection and the query on the server is what lets the data
                // reader below find the query by its name, "Shop orders".
                Server.BoardConnector_SetConnections("Sales", new List<BoardConnectorConnection> { connection });
                Server.BoardConnector_SetQueries("Sales", new List<BoardConnectorQuery> { query });

                // The extraction columns follow the $select list of the query.
                var columns = Server.DataReader_ParseBoardConnectorQuery("Sales", "Shop orders").ExtractionMetadataList;
                Assert.Equal("Month City Product Amount", string.Join(" ", columns.Select(c => c.FieldName)));
                // Tab-delimited CSV read over HTTP. Start values 1 to 4 map the fields by position
                // onto Month, City, Product and Amount, the first three going to entities 2, 3 and
                // 5 and the last to cube 1.
                var protocol = new AsciiDataReadProtocol { Title = "Shop", BoardConnectorQueryName = "Shop orders", CSVMode = true, HTTPMode = true, CSVDelimiter = "\t" };
                protocol.Fields.Add(new AsciiDataReadField { Type = DBManagerDataReaderFieldTypeEnum.Date, EntityIdx = 2, Start = 1 });
                protocol.Fields.Add(new AsciiDataReadField { Type = DBManagerDataReaderFieldTypeEnum.Date, EntityIdx = 3, Start = 2 });
                protocol.Fields.Add(new AsciiDataReadField { Type = DBManagerDataReaderFieldTypeEnum.Date, EntityIdx = 5, Start = 3 });
                protocol.Fields.Add(new AsciiDataReadField { Type = DBManagerDataReaderFieldTypeEnum.Cube, HyperCubeIdx = 1, Start = 4, Mode = DBManagerReadTypeEnum.Replace });
                int idx = Server.DataReader_SetBoardConnectorProtocol("Sales", protocol, null);
                Assert.Equal(idx, Server.DataReader_GetProtocols("Sales", false).ConnectorProtocols.Single().Idx);
                Assert.Equal(2, Server.DataReader_RunProtocol("Sales", idx).RowsRead);
                var revenue = Server.Data.Databases.Single(d => d.Name == "Sales").Cubes.Single(c => c.Name == "Revenue");
                // The second served row has an Amount of 7.5, and that value is read back from
                // Revenue.
                Assert.Equal(7.5, revenue.Cells.Single(c => c.Key == "4 4 2").Value);

                // The panel's preview asks the service for at most 50 rows.
                var wrapper = new BoardConnectorConnectionWrapper { AdapterName = adapter.FriendlyName, Connection = connection };
                // Only a request carrying $top=50 has an answer, so the preview only gets data if
                // the panel asks for at most 50 rows.
                var panel = new TelriVio.Odata.ViewModel.MainViewModel(service, new ObservableCollection<BoardConnectorConnectionWrapper> { wrapper }, adapter, "Sales", null, null);
                panel.SelectedCurrentConnection = wrapper;
                panel.Statement = "Orders?$select=Month";
                DataTable shown = null;
                Messenger.Default.Register<ShowDataRequestedMessage>(this, m => shown = m.Data);
                panel.BrowseDataCommandClick.Execute(null);
                // The served preview has exactly one row, and Single fails if any other number
                // comes back.
                Assert.Equal("2026-12", Convert.ToString(shown.Rows.Cast<DataRow>().Single()["Month"]));
            }
        }

        /// <summary>A member made on the fly under a parent made with it, the codes checked as the element builder checks them.</summary>
        [Fact]
        public void NewMemberIsCheckedAndGoesUnderItsNewParent()
        {
            // Registered before the CheckElement calls below.
            ServiceLocator.DataDictionaryService = BoardContext.Current;
            var city = BoardContext.Current.GetDataDictionary("Sales").Entities[3];
            // A code with a leading space is rejected, and so is "TURIN-CITY", while "TO" passes.
            Assert.False(CheckElement.CodeIsValid(" TO", city));
            Assert.False(CheckElement.CodeIsValid("TURIN-CITY", city));
            Assert.True(CheckElement.CodeIsValid("TO", city));
            // A 31-character description is rejected.
            Assert.False(CheckElement.DescriptionIsValid(new string('x', 31), city));
            // "MI" already exists in City. "TO" counts as existing only while a pending add
            // operation holds it.
            Assert.True(CheckElement.CodeExists(new Element(), city, "Sales", "MI", new List<Element>(), null));
            var pending = new ObservableCollection<Operation> { new AddElementOperation(new Element(0, "TO", "Turin")) };
            Assert.True(CheckElement.CodeExists(new Element(), city, "Sales", "TO", new List<Element>(), pending));
            Assert.False(CheckElement.CodeExists(new Element(), city, "Sales", "TO", new List<Element>(), null));

            var configuration = new ATOEntityConfigurationHashtable();
            configuration.Add(3, new ATOEntityConfigurationStructure { Insert = true });
            // A repeated key throws as a Dictionary does, while a missing key reads as null
            // instead of throwing.
            Assert.Throws<ArgumentException>(() => configuration.Add(3, new ATOEntityConfigurationStructure()));
            Assert.Null(configuration[4]);
            var region = new ATONewElement { DbName = "Sales", EntityIdx = 4, ThisElement = new Element(0, "SE", "South Europe") };
            // The Region member SE is created together with Turin through MoreAggElements. The
            // return value is the new City member's index.
            int turin = Server.InsertNewElement("Sales", new ATONewElement { DbName = "Sales", EntityIdx = 3, ThisElement = new Element(0, "TO", "Turin"), MoreAggElements = { region } });
            // The result is indexed by entity, so parents[4] is Turin's Region member.
            var parents = ServiceLocator.BoardServerService.RelationsMoreAggregateGetIdxs("Sales", 3, turin);
            Assert.Equal("SE", Server.GetElementByIdx("Sales", 4, parents[4]).Code);
            // The code "TO" now exists, so a second insert fails even though its description
            // differs.
            Assert.Throws<BoardClientException>(() => Server.InsertNewElement("Sales", new ATONewElement { DbName = "Sales", EntityIdx = 3, ThisElement = new Element(0, "TO", "Torino") }));
        }

        /// <summary>A database's metadata written to a folder and a capsule's screens moved to a renamed database.</summary>
        [Fact]
        public void MetadataIsWrittenAndDatabaseNamesAreMapped()
        {
            // A unique folder under the temp path, deleted once the file has been read.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var file = MetaDataExtractor.WriteDatabase(folder, BoardContext.Current.GetDataDictionary("Sales"));
            var xml = XDocument.Load(file).Root;
            // City's Parents attribute names Region, and Revenue's Entities attribute lists its
            // dimensions in order.
            Assert.Equal("Region", xml.Elements("Entity").Single(e => (string)e.Attribute("Name") == "City").Attribute("Parents").Value);
            Assert.Equal("Month,City,Product", xml.Elements("Cube").Single(e => (string)e.Attribute("Name") == "Revenue").Attribute("Entities").Value);
            Directory.Delete(folder, true);

            var capsule = new Capsule();
            capsule.Screens[Guid.NewGuid()] = new Screen { DefaultDatabase = "Sales" };
            capsule.Screens[Guid.NewGuid()] = new Screen { DefaultDatabase = "Finance" };
            // Only the Sales screen matches, so Apply reports 1 change.
            Assert.Equal(1, RenameDatabaseName.Apply(capsule, new[] { new RenameDatabaseName { OldDbName = "Sales", NewDbName = "Sales 2027" } }));
            // Screens are keyed by random Guids, so the names are sorted before they are compared.
            Assert.Equal(new[] { "Finance", "Sales 2027" }, capsule.Screens.Values.Select(s => s.DefaultDatabase).OrderBy(n => n));
        }
    }
}
