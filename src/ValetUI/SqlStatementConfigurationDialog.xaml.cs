/*
 * Dialog that acts as its own view model for configuring a SQL source. It binds to itself, lists
 * the server's SQL connections, loads the table list whenever a connection is chosen, and proposes
 * a "Select * from" statement for the selected table. Initial values come from the shared
 * ValetModel, assigned in the constructor before InitializeComponent. Validation texts and their
 * visibility are re-raised whenever the connection or statement changes. OK clears the model's
 * source and writes connection, statement and table back; ClosingButtons hands the OK and Cancel
 * buttons to the hosting window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Ioc;
using System.ComponentModel;
using BoardUtilities;
using System.Windows.Controls.Primitives;
using BoardClientLibrary.Valet;

namespace ValetUI
{
    public partial class SqlStatementConfigurationDialog : UserControl, INotifyPropertyChanged
    {
        #region Member data

        public String m_SelectedConnection;
        public String m_statement;
        public String m_SelectedTable;
        private IList<String> tables = null;
        private ValetModel m_Model = null;

        #endregion Member data

        #region Properties

        public RelayCommand OkCommand { get; private set; }

        // Cancel button is pased manually in order to create a new instance of the Dialog and be sure the state is cleaned.
        public Button[] ClosingButtons
        {
            // Builds a new array on each read from the XAML buttons, so it is usable only after
            // InitializeComponent.
            get { return new Button[] { this.OKBtn, this.CancelBtn }; }
        }        

        public Visibility ConnectionValidationErrorVisibility
        {
            get
            {
                if (!String.IsNullOrEmpty(this.ConnectionValidationError))
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        public String ConnectionValidationError
        {
            get
            {
                if (!IsConnectionSet())
                    return "Mandatory field";

                // Once a connection is set, an empty table list from the server is reported as an
                // empty or unreachable database.
                if (Tables.Count == 0)
                    return "Database empty or unavailable.";
                
                return String.Empty;
            }
        }

        private bool IsConnectionSet()
        {
            return !String.IsNullOrEmpty(this.SelectedConnection);
        }

        public String SelectedConnection
        {
            get
            {
                return m_SelectedConnection;
            }
            set
            {
                this.m_SelectedConnection = value;
                this.NotifyPropertyChanged("SelectedConnection");
                this.NotifyPropertyChanged("ConnectionValidationErrorVisibility");
                this.NotifyPropertyChanged("ConnectionValidationError");
                // Each connection change queries the server for that connection's tables,
                // including the initial value taken from the model.
                RefreshTables();
            }
        }

        public String StatementValidationError
        {
            get
            {
                if (!IsStatementSet())
                    return "Mandatory field";

                return String.Empty;
            }
        }

        private bool IsStatementSet()
        {
            return !String.IsNullOrEmpty(this.Statement) && !String.IsNullOrWhiteSpace(this.Statement);
        }

        public Visibility StatementValidationErrorVisibility
        {
            get
            {
                if (!String.IsNullOrEmpty(StatementValidationError))
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        public String Statement
        {
            get
            {
                return m_statement;
            }
            set
            {
                this.m_statement = value;
                this.NotifyPropertyChanged("Statement");
                this.NotifyPropertyChanged("StatementValidationErrorVisibility");
                this.NotifyPropertyChanged("StatementValidationError");
            }
        }
        #endregion Properties

        internal void Dispose()
        {
        }

        public String SelectedTable
        {
            get
            {
                return m_SelectedTable;
            }
            set
            {
                // Decided before the field changes: the statement is regenerated only if it is
                // empty or still equals the text generated for the previous table. With table
                // Orders and statement "Select * from Orders", choosing Customers rewrites it to
                // "Select * from Customers"; once the user has edited the statement, choosing
                // another table leaves it alone.
                bool refreshStatement =
                    String.IsNullOrEmpty(this.Statement)
                    || this.Statement == "Select * from "+m_SelectedTable;

                m_SelectedTable = value;
                this.NotifyPropertyChanged("SelectedTable");
                if (refreshStatement)
                    RefreshStatement();
            }
        }

        public IList<String> Tables
        {
            get
            {
                return this.tables;
            }
            set
            {
                this.tables = value;
                this.NotifyPropertyChanged("Tables");
            }
        }

        public IList<String> Connections
        {
            get
            {
                List<String> connectionsList= new List<String>();
                // A new copy is built on each read of the property.
                connectionsList.AddRange(ServerCallService.Service.SqlConnections);
                
                return connectionsList;
            }
        }

        private ValetModel Model
        {
            get
            {
                return this.m_Model;
            }
            set
            {
                this.m_Model = value;
                this.NotifyPropertyChanged("Model");
                // The connection goes through its setter, so the table list and validation state
                // are filled from the model.
                SelectedConnection = this.m_Model.ConnectionString;
                Statement = this.m_Model.Statement;
                // Set on the field, not the property, so the statement just loaded from the model
                // is not replaced by a generated one.
                m_SelectedTable = this.m_Model.TableName;
                NotifyPropertyChanged("SelectedTable");
            }
        }

        private void RefreshTables()
        {
            try
            {
                MouseManager.SetWait();
                // The wait cursor shows during the server call and is reset in finally even if the
                // call throws.
                this.Tables = ServerCallService.Service.GetTables(SelectedConnection);

                // Re-raised after the tables arrive, because the connection setter raised them
                // before the table list for the new connection was known.
                NotifyPropertyChanged("ConnectionValidationError");
                NotifyPropertyChanged("ConnectionValidationErrorVisibility");
            }
            finally
            {
                MouseManager.SetToNull();
            }
        }

        private void RefreshStatement()
        {
            this.Statement = "Select * from "+SelectedTable;
        }

        public SqlStatementConfigurationDialog(ValetModel model)
        {
            // Runs before DataContext and InitializeComponent, so no binding is attached yet and
            // the bindings read the initial values when they attach.
            this.Model = model;
            
            this.DataContext = this;
            
            // OK needs a connection and a non-blank statement; the table selection is not checked.
            this.OkCommand = new RelayCommand(this.OkClicked, () => this.IsFormValid());
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            lstConnections.Focus();
        }
        
        private void OkClicked()
        {
            // The model's source is cleared first, then the three SQL fields are written from the
            // dialog's state.
            this.Model.CleanValetSource();
            this.Model.Statement = this.Statement;
            this.Model.ConnectionString = SelectedConnection;
            this.Model.TableName = SelectedTable;
        }
        private bool IsFormValid()
        {
            return IsConnectionSet() && IsStatementSet();
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void NotifyPropertyChanged(String info)
        {
            // Guards against raising the event when nothing has subscribed, as during
            // construction.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        #endregion INotifyPropertyChanged
    }
}
