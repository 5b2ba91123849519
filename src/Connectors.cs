/*
 * Declares the contract for a FastTrack's SQL connections, the field types a user can pick, a
 * result viewer, and the messages that the Extract Manager's adapter panels exchange through the
 * MVVM Light messenger. The adapter view model base raises property changes for its state. For
 * busy state and status text it also broadcasts IsLoadingChangedMessage and
 * StatusMessageChangedMessage. The remaining classes are plain carriers, with no behaviour of
 * their own. Each one holds the connection, query, adapter or data its receiver needs for one
 * request, such as switching panels, applying, deleting, saving, restoring or browsing data.
 */
using System;

namespace TelriVio.FastTrack
{
    using ViewModel;

    /// <summary>The connections of a FastTrack and the SQL run on them; every outcome comes back as a message.</summary>
    public interface ISqlManager
    {
        bool IsCurrentlyUsingMDX { get; }
        /// <summary>
        /// Every call except InitializeConnections takes a senderId Guid alongside the database
        /// name.
        /// </summary>
        void InitializeConnections(string currentDatabase);
        void Connect(string currentDatabase, string connectionName, Guid senderId);
        void CreateProtocol(string currentDatabase, Guid senderId);
        void EditProtocol(string connectionName, string currentDatabase, Guid senderId);
        void ExecuteStatement(string currentDatabase, string SqlStatement, BoardSharedStructures.ProtocolConnection connection, Guid senderId, bool resetFields);
    }
}

namespace TelriVio.FastTrack.ViewModel
{
    /// <summary>A FastTrack field's type as the user picks it: a cube field read through ROLAP is a choice of its own.</summary>
    public enum FieldTypeWrapper
    {
        /// <summary>
        /// Cube and CubeROLAP are separate members, so a test for Cube alone does not match a field
        /// read through ROLAP.
        /// </summary>
        Code,
        Desc,
        Cube,
        CubeROLAP,
        Ignore
    }
}

namespace TelriVio
{
    /// <summary>Shows the rows an extraction gives.</summary>
    public interface IBoardResultViewer
    {
        /// <summary>
        /// The viewer receives the whole result as one DataTable rather than row by row.
        /// </summary>
        void ShowResult(System.Data.DataTable table);
    }

    /// <summary>The Extract Manager saved its connections and queries: lists of extractions read them again.</summary>
    public class RefreshConnectorListViewMessage
    {
    }
}

namespace TelriVio.Adapters
{
    using System.Collections.ObjectModel;
    using System.Data;
    using System.IO;
    using BoardSharedStructures;
    using GalaSoft.MvvmLight;

    /// <summary>
    /// Base for the adapter view models: it adds name validation to MVVM Light's ViewModelBase.
    /// </summary>
    public class ExtendedViewModelBase : ViewModelBase
    {
        /// <summary>Whether typed text may go into a name: no characters a file or path name refuses.</summary>
        public bool CheckValidName(string text)
        {
            // IndexOfAny returns -1 when none of the characters occurs, so an empty string passes
            // and a null text throws ArgumentNullException. The character set is the platform's
            // own, and it contains '/' on every platform.
            return text.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }
    }

    /// <summary>A view model of an adapter's panel: its busy state and status text are told to the panels that show them.</summary>
    public class AdapterViewModelBase : ExtendedViewModelBase
    {
        private bool _isLoading;
        private string _statusMessage;
        private bool _connected;

        /// <summary>
        /// The setter has no equality check, so assigning the same value again still raises
        /// PropertyChanged and sends another IsLoadingChangedMessage.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            // Bindings on this view model are notified first, and then every listener of
            // IsLoadingChangedMessage is told through the messenger.
            set { _isLoading = value; RaisePropertyChanged("IsLoading"); MessengerInstance.Send(new IsLoadingChangedMessage { IsLoading = value }); }
        }

        public string StatusMessage
        {
            get { return _statusMessage; }
            // The value is forwarded unchanged, null included, in a StatusMessageChangedMessage
            // after the local property change.
            set { _statusMessage = value; RaisePropertyChanged("StatusMessage"); MessengerInstance.Send(new StatusMessageChangedMessage { Message = value }); }
        }

        /// <summary>Whether the source's tables have been read for the chosen connection.</summary>
        public bool Connected
        {
            get { return _connected; }
            // Unlike IsLoading and StatusMessage, this setter sends no message, so other panels
            // learn of it only by binding to this view model.
            set { _connected = value; RaisePropertyChanged("Connected"); }
        }
    }

    public class NewOperationRequestMessage
    {
        public BoardConnectorOperationType OperationType { get; set; }
        public BoardConnectorExtractionType SelectedAdapter { get; set; }
        public string Name { get; set; }
    }

    public class SwitchToConnectionPanelMessage
    {
        /// <summary>
        /// The property name starts in lower case; senders and receivers must use it as written.
        /// </summary>
        public BoardConnectorConnectionWrapper connection { get; set; }
    }

    public class SwitchToQueryPanelMessage
    {
        public BoardConnectorQueryWrapper SelectedQuery { get; set; }
        public BoardConnectorConnectionWrapper SelectedConnection { get; set; }
    }

    /// <summary>
    /// It carries both the wrapper as it was and the edited one, plus a flag telling whether the
    /// connection is new.
    /// </summary>
    public class ApplyConnectionRequestedMessage
    {
        public BoardConnectorConnectionWrapper OriginalConnectionWrapper { get; set; }
        public BoardConnectorConnectionWrapper NewConnectionWrapper { get; set; }
        public bool IsNewConnection { get; set; }
    }

    /// <summary>
    /// The class name is spelled Requsted, and senders and receivers must use it that way. It pairs
    /// the original and edited connection with the original and edited query.
    /// </summary>
    public class ApplyQueryRequstedMessage
    {
        public BoardConnectorConnectionWrapper OriginalConnection { get; set; }
        public BoardConnectorConnectionWrapper NewConnection { get; set; }
        public BoardConnectorQueryWrapper OriginalQueryWrapper { get; set; }
        public BoardConnectorQueryWrapper NewQueryWrapper { get; set; }
        public bool IsNewQuery { get; set; }
    }

    public class DeleteConnectionRequestedMessage
    {
        public BoardConnectorConnectionWrapper CurrentConnection { get; set; }
    }

    public class DeleteQueryRequestedMessage
    {
        public BoardConnectorConnectionWrapper CurrentConnection { get; set; }
        public BoardConnectorQueryWrapper SelectedQuery { get; set; }
    }

    public class ShowDataRequestedMessage
    {
        public DataTable Data { get; set; }
    }

    public class UpdateConnectionMessage
    {
        public BoardConnectorAdapter Adapter { get; set; }
        public ObservableCollection<BoardConnectorConnectionWrapper> WrappedConnections { get; set; }
    }

    public class SaveConnectionRequestedMessage
    {
        public BoardConnectorAdapter Adapter { get; set; }
    }

    public class SaveQueryRequestedMessage
    {
        public BoardConnectorAdapter Adapter { get; set; }
    }

    public class RestoreOriginalValuesRequestedMessage
    {
        public BoardConnectorExtractionType SelectedAdapter { get; set; }
        public BoardConnectorOperationType OperationType { get; set; }
    }

    /// <summary>
    /// Despite the Command suffix, this is a plain message class carrying the unwrapped
    /// BoardConnectorConnection.
    /// </summary>
    public class ManageCurrentConnectionCommand
    {
        public BoardConnectorConnection CurrentConnection { get; set; }
    }

    /// <summary>
    /// This message carries the raw connection, while QueryChangedMessage carries wrappers of both
    /// the connection and the query.
    /// </summary>
    public class ConnectionChangedMessage
    {
        public BoardConnectorConnection CurrentConnection { get; set; }
    }

    public class QueryChangedMessage
    {
        public BoardConnectorConnectionWrapper CurrentConnection { get; set; }
        public BoardConnectorQueryWrapper CurrentQuery { get; set; }
    }

    public class BrowseDataRequestedMessage
    {
        public BoardConnectorQueryWrapper SelectedQuery { get; set; }
        public int MaxItemNumber { get; set; }
    }

    /// <summary>
    /// Sent by the IsLoading setter of AdapterViewModelBase.
    /// </summary>
    public class IsLoadingChangedMessage
    {
        public bool IsLoading { get; set; }
    }

    /// <summary>
    /// Sent by the StatusMessage setter of AdapterViewModelBase.
    /// </summary>
    public class StatusMessageChangedMessage
    {
        public string Message { get; set; }
    }
}
