using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardSharedStructures;
using BoardSharedStructures.FastTrack;
using GalaSoft.MvvmLight.Messaging;
using BoardUtilities;
using TelriVio.FastTrack.ViewModel;
using TelriVio.FastTrack.ViewModelUtils;
using Xunit;
using Server = BoardServerInterface.BoardServerInterface;

namespace TelriVio.Tests
{
    /// <summary>The SQL federator, the Extract Manager's connectors, new members on the fly, metadata extraction and database renaming (jobs 31 to 37).</summary>
    [Collection("Server")]
    public class ConnectorTests : IDisposable
    {
        public ConnectorTests()
        {
            Server.Data = null;
            var host = new HostDescription { Title = "localhost", Host = "localhost", Username = "Admin" };
            host.SetPassword("admin123");
            BoardContext.Current.AvailableDatabases = new System.Collections.ObjectModel.ObservableCollection<string>(Server.Connect(false, host).AvailableDatabases);
            ServiceLocator.BoardServerService = new BoardServerService();
            ServiceLocator.BackgroundWorkerService = new BackgroundWorkerService();
        }

        public void Dispose()
        {
            Server.Disconnect();
        }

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
            Wait(() => main.Queries != null && !main.NeedsSaving());
            Assert.Equal(new[] { "Sales warehouse" }, main.AvailableConnections);
            var query = (TextualQueryViewModel)main.Queries.SelectedQuery;
            Assert.Equal("Track 1", query.Name);
            var connection = Server.DataReader_GetConnection("Sales", "Sales warehouse");
            Messenger.Default.Send(new StatusChangedMessage(connection, true, query.Guid));
            Assert.True(query.IsConnected);
            query.SqlStatement = "SELECT s.city, c.name, s.amount FROM public.sales s JOIN public.cities c ON c.code = s.city";
            var table = Server.DataReader_GetSqlDataTable("Sales", new ODBCDataReadProtocol { ProtocolConnection = connection, SqlSelect = query.SqlStatement });
            Messenger.Default.Send(new QueryExecutedMessage(SqlQuery.ParseDataTable(table), query.Guid, table, true));
            Assert.Equal("Code Code Cube", string.Join(" ", query.Fields.Select(f => f.FieldTypeWrapper)));
            Assert.Equal("Milano", query.CurrentSample["name"]);
            query.Fields[0].AsName = "City";
            query.Fields[1].FieldTypeWrapper = FieldTypeWrapper.Desc;
            query.Fields[1].AsName = "City";
            query.Fields[2].AsName = " City amount ";
            query.DuplicateQueryCommand.Execute(null);
            Assert.Equal(new[] { "Track 1", "Track 11" }, main.Queries.Queries.Select(q => q.Name));
            main.SelectedConfiguration = "City sales";
            Assert.True(main.NeedsSaving());
            main.SaveCommand.Execute(null);
            Assert.False(main.NeedsSaving());

            var saved = Server.LoadSQLFederator("City sales");
            Assert.Equal("City amount", ((SqlQuery)saved.Queries[1]).Fields[2].AsName);
            Assert.Equal(6, Server.ExecuteFastTrack("Sales", "City sales", saved));
            var sales = Server.Data.Databases.Single(d => d.Name == "Sales");
            Assert.Equal(60, sales.Cubes.Single(c => c.Name == "City amount").Cells.Single(c => c.Key == "3").Value);
            Assert.Equal("Milano", sales.ElementsOf(3).Single(e => e.Code == "MI").Description);
            main.Cleanup();
        }
    }
}
