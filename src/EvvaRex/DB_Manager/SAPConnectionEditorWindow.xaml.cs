namespace EvvaRex.DB_Manager
{
    using System.Windows;
    using System.Windows.Controls;

    using BoardBaseClasses;
    using BoardSharedStructures;
    using BoardUtilities;

    /// <summary>
    /// Interaction logic for EditSAPConnectionWindow.xaml
    /// </summary>
    public partial class EditSAPConnectionWindow : BoardBindableUserControl
    {
        #region Member Variables
        /// <summary>
        /// This holds a clone, or a fresh connection when adding; the caller's object is never
        /// touched here.
        /// </summary>
        private TheobaldConnection _connection;
        #endregion

        #region Properties
        /// <summary>
        /// Determines whether or not we are adding a new SAP connection.
        /// </summary>
        public bool IsNew { get; set; }

        /// <summary>
        /// Only a connection that already exists can be deleted, so Delete shows for it alone.
        /// </summary>
        public bool IsExisting
        {
            get { return !this.IsNew; }
        }

        /// <summary>
        /// The connection that is used by this screen.
        /// </summary>
        public TheobaldConnection Connection 
        { 
            get 
            {
                return this._connection;
            }
            set
            {
                this._connection = value;
                // Notifies bindings so the screen shows the new connection when it is replaced
                // after construction.
                this.NotifyPropertyChanged("Connection");
            }
        }

        /// <summary>
        /// Provides a handle to the ok button of the window.
        /// </summary>
        public Button OkButton
        {
            get { return this._okButton; }
        }

        /// <summary>
        /// Provides a handle to the cancel button of the window.
        /// </summary>
        public Button CancelButton
        {
            get { return this._cancelButton; }
        }

        /// <summary>
        /// Provides a handle to the delete button of the window.
        /// </summary>
        public Button DeleteButton
        {
            get { return this._deleteButton; }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the EditSAPConnectionWindow class.
        /// </summary>
        /// <param name="connection">The connection being edited.</param>
        public EditSAPConnectionWindow(TheobaldConnection connection)
        {
            // Purposefully clone the object here because we do not want to modifiy the host object on this screen until "OK" is clicked.            
            this._connection = (connection != null) ? Cloner.Clone(connection) : new TheobaldConnection();

            //If we are adding then connection passed in will be null.
            this.IsNew = (connection == null);
            // The connection and IsNew are set before InitializeComponent so the bindings see them
            // on first load.
            this.InitializeComponent();
        }

        #region Event Handlers

        /// <summary>
        /// The user is attempting to Delete the connection.
        /// This gives the user one last chance here to cancel their request.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteClick(object sender, RoutedEventArgs e)
        {
            // Any answer other than Yes marks the click as handled, which stops the delete from
            // reaching the handlers further along.
            if (!MessageBoxResult.Yes.Equals(BoardMessageBox.Show("Are you sure you want to remove this connection?", "Remove Connection", MessageBoxButton.YesNo, MessageBoxImage.Warning)))
            {
                e.Handled = true;
            }
        }

        #endregion
    }
}
