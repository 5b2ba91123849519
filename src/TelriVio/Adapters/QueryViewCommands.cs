/*
 * Base for query view models that routes four messenger messages to handlers a subclass must
 * implement: browsing data, connection changes, query changes and saving. The handlers are
 * registered after the QueryWindowViewModel constructor has run. When the same messenger is used,
 * the inherited BrowseDataRequest and SendCommandEditQuery, and reads of CurrentAdapter, send
 * messages that come back to BrowseData and UpdateCurrentQuery.
 */
using BoardClientLibrary;
using BoardServerInterface;
using BoardSharedStructures;
using TelriVio.Adapters;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace TelriVio.Adapters
{
    public abstract class QueryViewCommands : QueryWindowViewModel
    {
        #region Abstract Methods

        protected abstract void UpdateCurrentConnection(ConnectionChangedMessage message);
        protected abstract void UpdateCurrentQuery(QueryChangedMessage message);
        protected abstract void SaveQuery(SaveQueryRequestedMessage message);
        protected abstract void BrowseData(BrowseDataRequestedMessage message);

        #endregion
        #region Constructors
        protected QueryViewCommands(BoardConnectorAdapter value, string dbName, BoardConnectorConnectionWrapper selectedConnection, BoardConnectorQueryWrapper selectedQuery)
            : base(value, dbName, selectedConnection, selectedQuery)
        {

            this.MessengerInstance.Register<BrowseDataRequestedMessage>(this, (message) => this.BrowseData(message));

            this.MessengerInstance.Register<ConnectionChangedMessage>(this, (message) => this.UpdateCurrentConnection(message));

            this.MessengerInstance.Register<QueryChangedMessage>(this, (message) => this.UpdateCurrentQuery(message));

            this.MessengerInstance.Register<SaveQueryRequestedMessage>(this, (message) => this.SaveQuery(message));
        }
        #endregion
    }
}
