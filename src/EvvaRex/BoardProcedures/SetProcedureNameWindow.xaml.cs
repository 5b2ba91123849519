/*
 * Dialog content for naming a procedure and choosing whether it is a capsule or database procedure
 * with a default database. The first constructor serves a new procedure and can hide the type and
 * name inputs; the second takes an existing Procedure and preselects its default database.
 * OnInitialized checks a radio button from the stored type, and the OK handler validates the name
 * and database and, for an existing procedure, whether the chosen type fits its actions. Every
 * failed check shows a message and marks the click event handled.
 */
using BoardBaseClasses;
using BoardProcedures;
using BoardSharedStructures;
using BoardUtilities;
using System;
using System.Windows;
using System.Windows.Controls;
using Board;
using System.ComponentModel;

namespace EvvaRex.BoardProcedures
{
    /// <summary>
    /// Logica di interazione per SetProcedureNameWindow.xaml
    /// </summary>
    public partial class SetProcedureNameWindow : UserControl, IBoardBaseWindow, INotifyPropertyChanged
    {
        public string ProcedureName { get; set; }

        public Procedures.Procedure Procedure { get; set; }
        /// <summary>
        /// Read from the radio buttons each time: Capsule if that button is checked, otherwise
        /// Database if checked, otherwise All.
        /// </summary>
        public Procedures.ProcedureType ProcedureType
        {
            get
            {
                if (CapsuleRadioButton.IsChecked == true)
                {
                    return Procedures.ProcedureType.Capsule;
                }
                if (DatabaseRadioButton.IsChecked == true)
                {
                    return Procedures.ProcedureType.Database;
                }
                return Procedures.ProcedureType.All;
            }
        }

        /// <summary>
        /// Type given at construction; it only sets the initial radio button and, in the first
        /// constructor, the database list's visibility, while ProcedureType follows the user's
        /// later choice.
        /// </summary>
        readonly Procedures.ProcedureType m_ProcedureType;

        public string DatabaseName { get; set; }
        public bool IsOfficeAddIn { get; set; }

        public SetProcedureNameWindow(string dbName, Procedures.ProcedureType type, bool hideProcedureTypeSelection, bool hideProcedureNameSelection)
        {
            this.m_ProcedureType = type;
            InitializeComponent();
            _nameTextBox.Focus();
            _availableDatabases.SelectedItem = dbName;
            HideProcedureTypeSelection = hideProcedureTypeSelection;
            HideProcedureNameSelection = hideProcedureNameSelection;
            // The database list is shown only for the Capsule type; for Database or All it is
            // collapsed.
            _availableDatabases.Visibility = (this.m_ProcedureType == Procedures.ProcedureType.Capsule ? Visibility.Visible : Visibility.Collapsed);
        }

        /// <summary>
        /// Leaves both hide flags at false and does not change the database list's visibility.
        /// </summary>
        public SetProcedureNameWindow(Procedures.Procedure procedure)
        {
            this.m_ProcedureType = procedure.ProcedureType;
            InitializeComponent();
            _nameTextBox.Focus();
            _availableDatabases.SelectedItem = procedure.DefaultDatabase;
            this.Procedure = procedure;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Without a current capsule the capsule option is disabled and Database is checked,
            // whatever type was passed in.
            if (BoardContext.Current.CurrentCapsule != null)
            {
                if (this.m_ProcedureType == Procedures.ProcedureType.Capsule)
                {
                    CapsuleRadioButton.IsChecked = true;
                }
                else
                {
                    DatabaseRadioButton.IsChecked = true;
                }
            }
            else
            {
                DatabaseRadioButton.IsChecked = true;
                CapsuleRadioButton.IsEnabled = false;
            }

        }

        private bool m_HideProcedureTypeSelection = false;
        public bool HideProcedureTypeSelection
        {
            get
            {
                return m_HideProcedureTypeSelection;
            }
            set
            {
                m_HideProcedureTypeSelection = value;
                NotifyPropertyChanged("HideProcedureTypeSelection");
            }
        }

        private bool m_HideProcedureNameSelection = false;
        public bool HideProcedureNameSelection
        {
            get
            {
                return m_HideProcedureNameSelection;
            }
            set
            {
                m_HideProcedureNameSelection = value;
                NotifyPropertyChanged("HideProcedureNameSelection");
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            string incorrectChar = null;
            // The invalid-character check runs first, so a bad name is reported even when the
            // database is also missing.
            if (Utils.StringContainsInvalidChars(ProcedureName, out incorrectChar))
            {
                BoardMessageBox.Show(string.Format("'{0}' cannot be saved because it includes characters that cannot be used in a procedure, such as {1}.\nYou should rename this procedure.", ProcedureName, incorrectChar), "Procedure Name Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Exclamation);
                e.Handled = true;
                return;
            }

            if (string.IsNullOrEmpty(DatabaseName))
            {
                BoardMessageBox.Show("You must select a default database for the procedure.", "Missing informations", MessageBoxButton.OK);
                e.Handled = true;
                return;
            }

            // An empty name is accepted when the name input is hidden.
            if (string.IsNullOrEmpty(ProcedureName) && HideProcedureNameSelection == false)
            {
                BoardMessageBox.Show("You must select a name for the procedure.", "Missing informations", MessageBoxButton.OK);
                e.Handled = true;
                return;
            }

            if (Procedure != null)
            {
                // Turning a capsule procedure into a database one is refused if any action uses a
                // database other than the chosen one; actions on databases A and B with A chosen
                // fail at the B action, and the loop stops there so the message shows once.
                if (Procedure.ProcedureType == Procedures.ProcedureType.Capsule && ProcedureType == Procedures.ProcedureType.Database)
                {
                    foreach (var actionItem in Procedure.ItemList)
                    {
                        if (actionItem.DatabaseName != this.DatabaseName)
                        {
                            BoardMessageBox.Show("You can't save a multidatabase procedure as a database procedure.", "Invalid parameters", MessageBoxButton.OK);
                            e.Handled = true;
                            break;
                        }
                    }
                }
                else if (Procedure.ProcedureType == Procedures.ProcedureType.Database && ProcedureType == Procedures.ProcedureType.Database
                    && Procedure.DefaultDatabase != this.DatabaseName)
                {
                    // A database procedure kept as a database procedure must keep its default
                    // database; choosing Capsule or All skips both checks.
                    BoardMessageBox.Show("You can't save a database procedure on a different database.", "Invalid parameters", MessageBoxButton.OK);
                    e.Handled = true;
                }
            }
        }
    #region INotifyPropertyChanged Membri di

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; the hide flags call it, while
        /// ProcedureName, DatabaseName and IsOfficeAddIn are auto-properties that raise nothing.
        /// </summary>
        protected virtual void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion

        public Button OkButton
        {
            get { return _okButton; }
        }
            public Button CancelButton
        {
            get { return _cancelButton; }
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {

        }
    }
}
