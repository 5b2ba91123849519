/*
 * Gives every connector adapter one set of calls for making blank connections and queries,
 * building its main and login views, and loading connections and queries from its service. Calls
 * made on the base adapter type are routed by reflection to a static class in this namespace named
 * after the adapter's runtime class. Each such class declares the same six method names with its
 * concrete adapter and service types. View getters keep the first view they build in static
 * properties, so each adapter type gets one main view and one login view per process. Connection
 * and query lists are fetched from the service on every call.
 */
using BoardSharedStructures.BoardConnector.Services;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Controls;
using BoardClientLibrary;
using BoardSharedStructures;
using System.Collections.ObjectModel;
using BoardUtilities.Globalization;
using BoardSharedStructures.GoogleBigQuery;

namespace TelriVio
{
    /// <summary>
    /// Base-type entry points. Each method forwards its own name and its arguments to
    /// InvokeExtensionMethod, so a wrapper and its per-adapter counterparts must keep the same name
    /// and the same parameter order.
    /// </summary>
    public static class BoardConnectorAdapterExtension
    {
        public static UserControl AdapterView { set; get; }

        public static UserControl LoginView { set; get; }

        public static List<BoardConnectorConnection> Connections { set; get; }

        public static List<BoardConnectorQuery> Queries { set; get; }

        /// <summary>
        /// The concrete type returned is whatever the matching extension builds, for example a
        /// SalesforceConnection for a SalesforceAdapter.
        /// </summary>
        public static BoardConnectorConnection GetNewConnection(this BoardConnectorAdapter adapter)
        {
            return InvokeExtensionMethod<BoardConnectorConnection>(MethodBase.GetCurrentMethod().Name, adapter, new object[] { adapter });
        }
        
        /// <summary>
        /// The connection is passed on unchanged, and the per-adapter method attaches it to the new
        /// query.
        /// </summary>
        public static BoardConnectorQuery GetNewQuery(this BoardConnectorAdapter adapter, BoardConnectorConnection connection)
        {
            return InvokeExtensionMethod<BoardConnectorQuery>(MethodBase.GetCurrentMethod().Name, adapter, new object[] { adapter, connection });
        }

        /// <summary>
        /// The service is typed as the interface here, but reflection hands it to a method that
        /// expects a concrete service such as RESTService. A service of another type makes Invoke
        /// throw an ArgumentException.
        /// </summary>
        public static UserControl GetAdapterView(this BoardConnectorAdapter adapter, IBoardConnectorCommunicator service, ObservableCollection<BoardConnectorConnectionWrapper> wrappedConnections)
        {
            return InvokeExtensionMethod<UserControl>(MethodBase.GetCurrentMethod().Name, adapter, new object[] { adapter, service, wrappedConnections });
        }

        /// <summary>
        /// After the first call for a given adapter type this returns the cached login view,
        /// whatever service and collection are passed later.
        /// </summary>
        public static UserControl GetLoginView(this BoardConnectorAdapter adapter, IBoardConnectorCommunicator service, ObservableCollection<BoardConnectorConnectionWrapper> wrappedConnections)
        {
            return InvokeExtensionMethod<UserControl>(MethodBase.GetCurrentMethod().Name, adapter, new object[] { adapter, service, wrappedConnections });
        }

        /// <summary>
        /// Each call goes back to the service, and the result is not kept here.
        /// </summary>
        public static List<BoardConnectorConnection> GetConnections(this BoardConnectorAdapter adapter, IBoardConnectorCommunicator service)
        {
            return InvokeExtensionMethod<List<BoardConnectorConnection>>(MethodBase.GetCurrentMethod().Name, adapter, new object[] { adapter, service });
        }
        
        /// <summary>
        /// Like GetConnections, this fetches a new list on every call.
        /// </summary>
        public static List<BoardConnectorQuery> GetQueries(this BoardConnectorAdapter adapter, IBoardConnectorCommunicator service)
        {
            return InvokeExtensionMethod<List<BoardConnectorQuery>>(MethodBase.GetCurrentMethod().Name, adapter, new object[] { adapter, service });
        }
        
        /// <summary>
        /// The target class name is built from the runtime type of the adapter, e.g. an
        /// ODataAdapter maps to "TelriVio.ODataAdapterExtension". The class must live in that
        /// namespace and be loadable by Type.GetType without an assembly-qualified name.
        /// </summary>
        private static T InvokeExtensionMethod<T>(string methodName, BoardConnectorAdapter adapter, object[] parameters)
        {
            // Only the short class name is used, so the adapter's own namespace does not matter.
            // BoardSharedStructures.Salesforce.SalesforceAdapter yields
            // "TelriVio.SalesforceAdapterExtension".
            var typeName="TelriVio." + adapter.GetType().Name + "Extension";
            var type = Type.GetType(typeName);
            if (type == null)
            {
                // Raised when no class with the derived name can be found, such as for an adapter
                // type that has no extension class here.
                throw new Exception(Localize.Me("Extension UILibrary not found"));
            }
            // GetMethod(string) matches a public method by name alone. Each extension class must
            // therefore declare only one method of each name, because overloads would make it
            // throw AmbiguousMatchException.
            var method = type.GetMethod(methodName);
            // The extension methods are static, so the target argument is ignored and the adapter
            // reaches the method as the first entry of parameters. The cast needs the returned
            // object to fit T, for example a GoogleBigQueryConnection as BoardConnectorConnection.
            return (T)method.Invoke(adapter, parameters);
        }

    }

    /// <summary>
    /// Handles GoogleBigQueryAdapter. Its view properties are statics of this class, separate from
    /// those of the other adapter extensions.
    /// </summary>
    public static class GoogleBigQueryAdapterExtension
    {
        public static UserControl AdapterView { set; get; }

        public static UserControl LoginView { set; get; }

        public static List<BoardConnectorConnection> Connections { set; get; }

        public static List<BoardConnectorQuery> Queries { set; get; }

        public static BoardConnectorConnection GetNewConnection(this GoogleBigQueryAdapter adapter)
        {
            // Every call returns a new connection built from an empty string argument, and nothing
            // is cached.
            return new GoogleBigQueryConnection("");
        }

        public static BoardConnectorQuery GetNewQuery(this GoogleBigQueryAdapter adapter, BoardConnectorConnection connection)
        {
            // The new query is bound to the given connection, and its two other constructor
            // arguments start empty.
            return new GoogleBigQueryQuery(connection, "", "");
        }

        public static UserControl GetAdapterView(this GoogleBigQueryAdapter adapter, GoogleBigQueryService service, ObservableCollection<BoardConnectorConnectionWrapper> wrappedConnections)
        {
            // Once set, the cached view is returned as it is, so the service and
            // wrappedConnections of later calls have no effect. Setting AdapterView back to null
            // makes the next call build a new view.
            if (AdapterView != null) return AdapterView;
            // The view model gets the service, the shared connection collection, the adapter and
            // its DbName, and its last two arguments are null.
            AdapterView = new GoogleBigQuery.View.MainView (
                new GoogleBigQuery.ViewModel.MainViewModel(service, wrappedConnections, adapter, adapter.DbName, null, null));
            return AdapterView;
        }

        public static UserControl GetLoginView(this GoogleBigQueryAdapter adapter, GoogleBigQueryService service, ObservableCollection<BoardConnectorConnectionWrapper> wrappedConnections)
        {
            // Follows the same caching rule as GetAdapterView, kept in the separate LoginView
            // property.
            if (LoginView != null) return LoginView;
            LoginView = new GoogleBigQuery.View.LoginView (
                new GoogleBigQuery.ViewModel.LoginViewModel(service, wrappedConnections, adapter, adapter.DbName, null));
            return LoginView;
        }

        public static List<BoardConnectorConnection> GetConnections(this GoogleBigQueryAdapter adapter, GoogleBigQueryService service)
        {
            // Passes the BoardConnector_GetConnections identifier from BoardServerInterface to the
            // service and returns that list directly.
            return service.getConnections(BoardServerInterface.BoardServerInterface.BoardConnector_GetConnections);
        }

        public static List<BoardConnectorQuery> GetQueries(this GoogleBigQueryAdapter adapter, GoogleBigQueryService service)
        {
            // Passes BoardConnector_GetQueries in the same way, with no caching.
            return service.getQueries(BoardServerInterface.BoardServerInterface.BoardConnector_GetQueries);
        }

    }
    
    /// <summary>
    /// Has the same shape as the BigQuery extension, using the OData connection, query, service and
    /// view types.
    /// </summary>
    public static class ODataAdapterExtension
    {
        public static UserControl AdapterView { set; get; }

        public static UserControl LoginView { set; get; }

        public static List<BoardConnectorConnection> Connections { set; get; }

        public static List<BoardConnectorQuery> Queries { set; get; }

        public static BoardConnectorConnection GetNewConnection(this BoardSharedStructures.Odata.ODataAdapter adapter)
        {
            // Gives a new blank connection on each call, with no SubType set.
            return new BoardSharedStructures.Odata.ODataConnection("");
        }

        public static BoardConnectorQuery GetNewQuery(this BoardSharedStructures.Odata.ODataAdapter adapter, BoardConnectorConnection connection)
        {
            return new BoardSharedStructures.Odata.ODataQuery(connection, "", "");
        }

        public static UserControl GetAdapterView(this BoardSharedStructures.Odata.ODataAdapter adapter, BoardSharedStructures.BoardConnector.Services.ODataService service, ObservableCollection<BoardConnectorConnectionWrapper> wrappedConnections)
        {
            // The first caller's service and collection stay bound to the OData main view until
            // AdapterView is cleared.
            if (AdapterView != null) return AdapterView;
            AdapterView = new TelriVio.Odata.View.MainView (
                new TelriVio.Odata.ViewModel.MainViewModel(service, wrappedConnections, adapter, adapter.DbName, null, null));
            return AdapterView;
        }

        public static UserControl GetLoginView(this BoardSharedStructures.Odata.ODataAdapter adapter, BoardSharedStructures.BoardConnector.Services.ODataService service, ObservableCollection<BoardConnectorConnectionWrapper> wrappedConnections)
        {
            // Caches the OData login view on the same terms as its main view.
            if (LoginView != null) return LoginView;
            LoginView = new TelriVio.Odata.View.LoginView (
                new TelriVio.Odata.ViewModel.LoginViewModel(service, wrappedConnections, adapter, adapter.DbName, null));
            return LoginView;
        }

        public static List<BoardConnectorConnection> GetConnections(this BoardSharedStructures.Odata.ODataAdapter adapter, BoardSharedStructures.BoardConnector.Services.ODataService service)
        {
            // Reads from the OData service with the shared connections identifier.
            return service.getConnections(BoardServerInterface.BoardServerInterface.BoardConnector_GetConnections);
        }

        public static List<BoardConnectorQuery> GetQueries(this BoardSharedStructures.Odata.ODataAdapter adapter, BoardSharedStructures.BoardConnector.Services.ODataService service)
        {
            return service.getQueries(BoardServerInterface.BoardServerInterface.BoardConnector_GetQueries);
        }
    }
    
    /// <summary>
    /// Handles RESTAdapter with the REST service and views.
    /// </summary>
    public static class RESTAdapterExtension
    {
        public static UserControl AdapterView { set; get; }

        public static UserControl LoginView { set; get; }

        public static List<BoardConnectorConnection> Connections { set; get; }

        public static List<BoardConnectorQuery> Queries { set; get; }

        public static BoardConnectorConnection GetNewConnection(this BoardSharedStructures.REST.RESTAdapter adapter)
        {
            // Unlike the BigQuery, OData and Salesforce connections, REST connections start with
            // SubType set to PLAIN.
            return new BoardSharedStructures.REST.RESTConnection("") { SubType = BoardSharedStructures.RESTCONNECTIONSUBTYPE.PLAIN };
        }

        public static BoardConnectorQuery GetNewQuery(this BoardSharedStructures.REST.RESTAdapter adapter, BoardConnectorConnection connection)
        {
            return new BoardSharedStructures.REST.RESTQuery(connection, "", "");
        }

        public static UserControl GetAdapterView(this BoardSharedStructures.REST.RESTAdapter adapter, BoardSharedStructures.BoardConnector.Services.RESTService service, ObservableCollection<BoardConnectorConnectionWrapper> wrappedConnections)
        {
            // Builds the REST main view only once, and later calls return the same instance.
            if (AdapterView != null) return AdapterView;
            AdapterView = new TelriVio.REST.View.MainView(
                new TelriVio.REST.ViewModel.MainViewModel(service, wrappedConnections, adapter, adapter.DbName, null, null));
            return AdapterView;
        }

        public static UserControl GetLoginView(this BoardSharedStructures.REST.RESTAdapter adapter, BoardSharedStructures.BoardConnector.Services.RESTService service, ObservableCollection<BoardConnectorConnectionWrapper> wrappedConnections)
        {
            // Caches the REST login view separately from the main view, by the same rule.
            if (LoginView != null) return LoginView;
            LoginView = new TelriVio.REST.View.LoginView(
                new TelriVio.REST.ViewModel.LoginViewModel(service, wrappedConnections, adapter, adapter.DbName, null));
            return LoginView;
        }

        public static List<BoardConnectorConnection> GetConnections(this BoardSharedStructures.REST.RESTAdapter adapter, BoardSharedStructures.BoardConnector.Services.RESTService service)
        {
            // Gets the list from the REST service on every call.
            return service.getConnections(BoardServerInterface.BoardServerInterface.BoardConnector_GetConnections);
        }

        public static List<BoardConnectorQuery> GetQueries(this BoardSharedStructures.REST.RESTAdapter adapter, BoardSharedStructures.BoardConnector.Services.RESTService service)
        {
            return service.getQueries(BoardServerInterface.BoardServerInterface.BoardConnector_GetQueries);
        }
    }

    /// <summary>
    /// Handles SalesforceAdapter with the Salesforce service and views.
    /// </summary>
    public static class SalesforceAdapterExtension
    {
        public static UserControl AdapterView { set; get; }

        public static UserControl LoginView { set; get; }

        public static List<BoardConnectorConnection> Connections { set; get; }

        public static List<BoardConnectorQuery> Queries { set; get; }

        public static BoardConnectorConnection GetNewConnection(this BoardSharedStructures.Salesforce.SalesforceAdapter adapter)
        {
            // Builds a plain connection from an empty string argument, with no SubType set.
            return new BoardSharedStructures.Salesforce.SalesforceConnection("");
        }

        public static BoardConnectorQuery GetNewQuery(this BoardSharedStructures.Salesforce.SalesforceAdapter adapter, BoardConnectorConnection connection)
        {
            return new BoardSharedStructures.Salesforce.SalesforceQuery(connection, "", "");
        }

        public static UserControl GetAdapterView(this BoardSharedStructures.Salesforce.SalesforceAdapter adapter, BoardSharedStructures.BoardConnector.Services.SalesforceService service, ObservableCollection<BoardConnectorConnectionWrapper> wrappedConnections)
        {
            // Keeps the first Salesforce main view for later calls, so its view model keeps the
            // first service and collection it was given.
            if (AdapterView != null) return AdapterView;
            AdapterView = new TelriVio.Salesforce.View.MainView(
                new TelriVio.Salesforce.ViewModel.MainViewModel(service, wrappedConnections, adapter, adapter.DbName, null, null));
            return AdapterView;
        }

        public static UserControl GetLoginView(this BoardSharedStructures.Salesforce.SalesforceAdapter adapter, BoardSharedStructures.BoardConnector.Services.SalesforceService service, ObservableCollection<BoardConnectorConnectionWrapper> wrappedConnections)
        {
            // Follows the same cache rule for the Salesforce login view.
            if (LoginView != null) return LoginView;
            LoginView = new TelriVio.Salesforce.View.LoginView(
                new TelriVio.Salesforce.ViewModel.LoginViewModel(service, wrappedConnections, adapter, adapter.DbName, null));
            return LoginView;
        }

        public static List<BoardConnectorConnection> GetConnections(this BoardSharedStructures.Salesforce.SalesforceAdapter adapter, BoardSharedStructures.BoardConnector.Services.SalesforceService service)
        {
            // Passes the shared connections identifier to the Salesforce service.
            return service.getConnections(BoardServerInterface.BoardServerInterface.BoardConnector_GetConnections);
        }

        public static List<BoardConnectorQuery> GetQueries(this BoardSharedStructures.Salesforce.SalesforceAdapter adapter, BoardSharedStructures.BoardConnector.Services.SalesforceService service)
        {
            return service.getQueries(BoardServerInterface.BoardServerInterface.BoardConnector_GetQueries);
        }
    }
    
    /// <summary>
    /// Handles YahooAdapter with the Yahoo service and views.
    /// </summary>
    public static class YahooAdapterExtension
    {
        public static UserControl AdapterView { set; get; }

        public static UserControl LoginView { set; get; }

        public static List<BoardConnectorConnection> Connections { set; get; }

        public static List<BoardConnectorQuery> Queries { set; get; }

        public static BoardConnectorConnection GetNewConnection(this BoardSharedStructures.Yahoo.YahooAdapter adapter)
        {
            // Yahoo connections use the REST subtype enum and also start as PLAIN.
            return new BoardSharedStructures.Yahoo.YahooConnection("") { SubType = BoardSharedStructures.RESTCONNECTIONSUBTYPE.PLAIN  };
        }

        public static BoardConnectorQuery GetNewQuery(this BoardSharedStructures.Yahoo.YahooAdapter adapter, BoardConnectorConnection connection)
        {
            // Binds the new query to the given connection, with its other two arguments empty.
            var q = new BoardSharedStructures.Yahoo.YahooQuery(connection, "", "");
            return q;
        }

        public static UserControl GetAdapterView(this BoardSharedStructures.Yahoo.YahooAdapter adapter, BoardSharedStructures.BoardConnector.Services.YahooService service, ObservableCollection<BoardConnectorConnectionWrapper> wrappedConnections)
        {
            // Keeps one Yahoo main view per process, as the other extensions do.
            if (AdapterView != null) return AdapterView;
            AdapterView = new TelriVio.Yahoo.View.MainView (
                new TelriVio.Yahoo.ViewModel.MainViewModel(service, wrappedConnections, adapter, adapter.DbName, null, null));
            return AdapterView;

        }

        public static UserControl GetLoginView(this BoardSharedStructures.Yahoo.YahooAdapter adapter, BoardSharedStructures.BoardConnector.Services.YahooService service, ObservableCollection<BoardConnectorConnectionWrapper> wrappedConnections)
        {
            // Caches the Yahoo login view in LoginView.
            if (LoginView != null) return LoginView;
            LoginView = new TelriVio.Yahoo.View.LoginView (
                new TelriVio.Yahoo.ViewModel.LoginViewModel(service, wrappedConnections, adapter, adapter.DbName, null));
            return LoginView;
        }

        public static List<BoardConnectorConnection> GetConnections(this BoardSharedStructures.Yahoo.YahooAdapter adapter, BoardSharedStructures.BoardConnector.Services.YahooService service)
        {
            // Reads from the Yahoo service with the same shared connections identifier the other
            // adapters use.
            return service.getConnections(BoardServerInterface.BoardServerInterface.BoardConnector_GetConnections);
        }

        public static List<BoardConnectorQuery> GetQueries(this BoardSharedStructures.Yahoo.YahooAdapter adapter, BoardSharedStructures.BoardConnector.Services.YahooService service)
        {
            // Passes the shared queries identifier and returns the service's list unchanged.
            return service.getQueries(BoardServerInterface.BoardServerInterface.BoardConnector_GetQueries);
        }
    }
}
