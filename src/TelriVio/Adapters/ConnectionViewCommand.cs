/*
 * Base for connection view models that routes two messenger messages to handlers a subclass must
 * supply. The base ConnectionWindowViewModel constructor runs first and sets the adapter, database
 * name, selection and commands. This constructor then registers for SaveConnectionRequestedMessage
 * and ManageCurrentConnectionCommand. When the same messenger is used, the
 * ManageCurrentConnectionCommand sent by SendCommandEditConnection reaches this instance's
 * ManageConnection.
 */
using BoardClientLibrary;
using BoardServerInterface;
using BoardSharedStructures;
using TelriVio.Adapters;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Windows;
using System.Windows.Controls;
namespace TelriVio.Adapters
{
    public abstract class ConnectionViewCommand : ConnectionWindowViewModel
    {
        #region Abstract Methods
        protected abstract void ManageConnection(ManageCurrentConnectionCommand message);
        protected abstract void SaveConnection(SaveConnectionRequestedMessage message);

        #endregion
        protected ConnectionViewCommand(BoardConnectorAdapter adapter, string dbName, BoardConnectorConnectionWrapper selectedConnection)
            : base(adapter, dbName, selectedConnection)
        {

            this.MessengerInstance.Register<SaveConnectionRequestedMessage>(this, message => this.SaveConnection(message));
            this.MessengerInstance.Register<ManageCurrentConnectionCommand>(this, message => this.ManageConnection(message));
        }
    }
}
