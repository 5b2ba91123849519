using System.Collections.Generic;
using BoardSharedStructures;
using BoardUtilities.Globalization;
using BoardException = BoardSharedStructures.BoardClientException;


namespace EvvaRex.BoardProcedures
{
    using BoardBaseClasses;
    using BoardClientLibrary;
    using BoardSharedStructures.Security;
    using TelriVio;
    using BoardUtilities;
    using Procedures;
    using Security;
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using Utilities;

    /// <summary>
    /// Interaction logic for ProcedureSelector.xaml
    /// </summary>
    public partial class ProcedureSelector : BoardBindableUserControl
    {
        /// <summary>
        /// Handler for a New Procedure selection event
        /// </summary>
        /// <param name="cp">New Selected CoreProcedure</param>
        public delegate void NewProcedureSelectedHandler(CoreProcedure cp);

        /// <summary>
        /// Holds the DatabaseProcedures.
        /// </summary>
        private List<CoreProcedure> m_DatabaseProcedures;

        /// <summary>
        /// Holds the SelectedProcedure to build a new Mapping Function
        /// </summary>
        private CoreProcedure m_SelectedProcedure;

        /// <summary>
        /// Remembers De procedure that was unselected
        /// </summary>
        private CoreProcedure m_UnSelectedProcedure;

        /// <summary>
        /// Holds the SelectedProcedureType to build a new Mapping Function
        /// </summary>
        private ProcedureType m_SelectedProcedureType;

        /// <summary>
        /// Holds the DataBase Name
        /// </summary>
        private string m_DatabaseName;

        /// <summary>
        /// Set only while SelectProcedure changes SelectedProcedureType, so that a type change made
        /// from code does not clear the selection through ProcedureType_SelectionChanged.
        /// </summary>
        private bool disableSelectionChangedEvent;

        /// <summary>
        /// When true, choosing a database first requires ReadWrite access to it; a database without
        /// that access is refused and the previous name stays.
        /// </summary>
        public static DependencyProperty SelectProcedureForEditingProperty =
            DependencyProperty.Register("SelectProcedureForEditing", typeof(bool), typeof(ProcedureSelector), new PropertyMetadata(false));

        public bool SelectProcedureForEditing
        {
            get
            {
                return (bool)GetValue(SelectProcedureForEditingProperty);
            }
            set
            {
                SetValue(SelectProcedureForEditingProperty, value);
            }
        }

        /// <summary>
        /// Get the list of ProcedureTypes
        /// </summary>
        public List<ProcedureType> ProcedureTypes
        {
            // A new list on every read; the order sets the order of the items in the procedure
            // type list box.
            get { return new List<ProcedureType>() { ProcedureType.CapsuleStoredProcedure, ProcedureType.DatabaseStoredProcedure}; }
        }

        /// <summary>
        /// Gets/Sets the selected CoreProcedure
        /// </summary>
        public CoreProcedure SelectedProcedure
        {
            get { return m_SelectedProcedure; }
            set
            {
                // The preview fires with the outgoing procedure before the field changes, which is
                // how OnPreviewNewProcedureSelected records it as the unselected procedure for
                // unlocking.
                OnPreviewNewProcedureSelected(m_SelectedProcedure);
                m_SelectedProcedure = value;
                OnNewProcedureSelected(m_SelectedProcedure);
                NotifyPropertyChanged("SelectedProcedure");
            }
        }

        /// <summary>
        /// Get and set the Selected ProcedureType
        /// </summary>
        public ProcedureType SelectedProcedureType
        {
            get { return m_SelectedProcedureType; }
            set
            {
                m_SelectedProcedureType = value;
                NotifyPropertyChanged("SelectedProcedureType");
            }
        }

        /// <summary>
        /// Gets/Sets the DatabaseName
        /// </summary>
        public string DatabaseName
        {
            get { return m_DatabaseName; }
            set
            {
                // Null or empty clears the name without any permission check or reload, and leaves
                // the loaded procedure list and selection untouched.
                if (string.IsNullOrEmpty(value))
                {
                    m_DatabaseName = value;
                    NotifyPropertyChanged("DatabaseName");
                    return;
                }

                //Inspecting the database access permissions
                //When there are no Permissions a BoardServerException exception is thrown
                if (SelectProcedureForEditing)
                {
                    try
                    {
                        // A denied access mode is turned into an exception so that it and any
                        // failure of the security lookup itself share the single warning path
                        // below.
                        if (BoardContext.Current.GetDbSecuritySettings(value).DbAccessMode != DatabaseAccessMode.ReadWrite)
                            throw new BoardServerException("", BoardErrorCodes.DB_ACCESS_DENIED);
                    }
                    catch
                    {
                        BoardMessageBox.Show(
                            string.Format(Localize.Me("Database Permission Denied.{0}{1}"), "\r\n",
                                Localize.Me(BoardExceptionDescription.GetErrorDescription(BoardErrorCodes.
                                    DB_ACCESS_DENIED))),
                            Localize.Me("Error"), MessageBoxButton.OK, MessageBoxImage.Warning, false);
                        // Returning here leaves m_DatabaseName unchanged, so a bound combo keeps
                        // showing the rejected value until the name is notified again.
                        return;
                    }
                }


                // The grid stays disabled while the server call runs and is re-enabled in finally,
                // whether loading succeeded or failed.
                SelectorGrid.IsEnabled = false;
                try
                {
                    DatabaseProcedures.Clear();
                    List<string> procedures = BoardServerInterface.BoardServerInterface.GetDatabaseProcedures(value);
                    if (procedures != null)
                    {
                        foreach (string procedure in procedures)
                        {
                            string name, description = null;
                            // Server entries look like "name#!!#description": for
                            // "Load#!!#Nightly" the name is "Load" and the description "Nightly".
                            // A separator at index 0, or none, keeps the whole entry as the name
                            // with no description.
                            int seperatorLocation = procedure.IndexOf("#!!#");
                            if (seperatorLocation > 0)
                            {
                                name = procedure.Substring(0, seperatorLocation);
                                description = procedure.Substring(seperatorLocation + 4, procedure.Length - seperatorLocation - 4);
                            }
                            else
                            {
                                name = procedure;
                            }


                            DatabaseProcedures.Add(new CoreProcedure(name, description, value, ProcedureType.DatabaseStoredProcedure));
                        }
                    }
                }
                catch (Exception ex)
                {
                    string msg;
                    if (ex is BoardException)
                        msg = "Error: " + ex.Message;
                    else
                        msg = String.Format(Localize.Me("Cannot retrieve database procedure: internal error ({0})"), ex.Message);

                    BoardMessageBox.Show(msg, Localize.Me("Error"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                finally
                {
                    // The name is stored even when loading failed, so the database counts as
                    // selected with an empty or partial list.
                    m_DatabaseName = value;
                    NotifyPropertyChanged("DatabaseName");
                    NotifyPropertyChanged("DatabaseProcedures");
                    NotifyPropertyChanged("DatabaseProcedureList");
                    // Any change of database clears the selection, which also goes through the
                    // unlock and notification logic.
                    SelectedProcedure = null;
                    SelectorGrid.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Gets/Sets the list of procedures stored in the database.
        /// </summary>
        public List<CoreProcedure> DatabaseProcedures
        {
            // Created lazily so callers never see null, even before any database has been chosen.
            get
            {
                if (m_DatabaseProcedures == null)
                    m_DatabaseProcedures = new List<CoreProcedure>();
                return m_DatabaseProcedures;
            }
            set { m_DatabaseProcedures = value; }
        }

        /// <summary>
        /// Gets / Sets the list of <see cref="CoreProcedure"/> (s) linked to the current capsule
        /// </summary>
        public ObservableCollection<CoreProcedure> CapsuleProcedureList
        {
            get
            {
                // Null with no open capsule; the combo bound to this then has no items source.
                if (BoardContext.Current.CurrentCapsule == null) return null;

                // A new collection on every read, so raising "CapsuleProcedureList" makes the
                // combo pick up the capsule's current procedures.
                var list = new ObservableCollection<CoreProcedure>();
                foreach (var cp in BoardContext.Current.CurrentCapsule.ProceduresList)
                {
                    list.Add(cp);
                }
                return list;
            }
        }

        /// <summary>
        /// Gets/Sets the list of procedures stored in the database.
        /// </summary>
        public ObservableCollection<CoreProcedure> DatabaseProcedureList
        {
            get
            {
                // Copied afresh on every read, so changes to DatabaseProcedures reach the combo
                // only after "DatabaseProcedureList" is raised.
                var list = new ObservableCollection<CoreProcedure>();

                foreach (var cp in DatabaseProcedures)
                {
                    list.Add(cp);
                }
                return list;
            }
        }

        /// <summary>
        /// Also decides locking: while true, selecting a procedure does not take a lock through
        /// LockManager.
        /// </summary>
        public bool IsEditProcedureVisible
        {
            get { return _isEditProcedureButtonVisible; }
            set { _isEditProcedureButtonVisible = value; NotifyPropertyChanged("IsEditProcedureVisible"); }
        }
        private bool _isEditProcedureButtonVisible = true;


        /// <summary>
        /// Initializes a new instance of the <see cref="ProcedureSelector"/> class.
        /// </summary>
        public ProcedureSelector()
        {
            // Set Selected ProcedureType to CapsuleStoredProcedure if Capsule is not null
            if (BoardContext.Current.CurrentCapsule == null)
                SelectedProcedureType = ProcedureType.DatabaseStoredProcedure;
            else
                SelectedProcedureType = ProcedureType.CapsuleStoredProcedure;

            // SelectedProcedureType is set before InitializeComponent, so the list box binds to
            // the right type on first load and raises no change handling while the control is
            // uninitialised.
            InitializeComponent();
        }

        private void ProcedureTypeListBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Without a capsule the capsule option stays listed but is disabled. ContainerFromItem
            // gives null if the item has no container yet, in which case nothing is disabled.
            if (BoardContext.Current.CurrentCapsule == null)
            {
                var item = ProcedureTypeListBox.ItemContainerGenerator.ContainerFromItem(ProcedureType.CapsuleStoredProcedure) as ListBoxItem;
                if (item != null)
                    item.IsEnabled = false;
            }
        }

        private void ProcedureType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.disableSelectionChangedEvent || 
                !IsInitialized || // This check is important. There is a race condition starting up where these method will be invoked before the initialization has ended.
                !IsVisible)
                return;

            // Switching type clears the selection, since a procedure of one type is not shown in
            // the other type's combo.
            SelectedProcedure = null;
        }

        private void EditProcedure_Click(object sender, ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs e)
        {
            if (SelectedProcedure == null)
                return;

            //Check database security when the procedure is Database Stored Proc
            if (SelectedProcedureType == ProcedureType.DatabaseStoredProcedure)
            {
                try
                {
                    // Unlike the database setter, this check runs whatever
                    // SelectProcedureForEditing is set to.
                    if (BoardContext.Current.GetDbSecuritySettings(m_DatabaseName).DbAccessMode != DatabaseAccessMode.ReadWrite)
                        throw new BoardServerException("", BoardErrorCodes.DB_ACCESS_DENIED);
                }
                catch
                {
                    BoardMessageBox.Show(
                        string.Format(Localize.Me("Database Permission Denied.{0}{1}"), "\r\n",
                            Localize.Me(BoardExceptionDescription.GetErrorDescription(BoardErrorCodes.
                                DB_ACCESS_DENIED))),
                        Localize.Me("Error"), MessageBoxButton.OK, MessageBoxImage.Warning, false);
                    return;
                }
            }


            ProcedureConfigurationWindow procedureConfig = new ProcedureConfigurationWindow(BoardContext.Current.CurrentCapsule, true, SelectedProcedure);


            BoardModalWindow modalWindow = new BoardModalWindow(procedureConfig, procedureConfig.OKButton, procedureConfig.CancelButton) { Title = Localize.Me("Procedure Configuration") };
            modalWindow.WindowClosed += (o, args) =>
                {
                    // The procedure is unlocked however the dialog closes; SelectedProcedure is
                    // read at close time, not when the dialog opened.
                    LockManager.Current.RemoveProcedure(BoardContext.Current.CurrentCapsule, SelectedProcedure);
                };
            modalWindow.ShowDialog(1024, 650);
        }

        /// <summary>
        /// Select a procedure.
        /// </summary>
        /// <param name="procedureToSelect">New procedure to select.</param>
        public void SelectProcedure(CoreProcedure procedureToSelect)
        {
            if (procedureToSelect != null)
            {
                // Update DB information
                if (procedureToSelect.ProcedureType == ProcedureType.DatabaseStoredProcedure &&
                    DatabaseName != procedureToSelect.DefaultDatabase)
                    DatabaseName = procedureToSelect.DefaultDatabase;

                // Update Proc Type
                if (SelectedProcedureType != procedureToSelect.ProcedureType)
                {
                    this.disableSelectionChangedEvent = true;

                    SelectedProcedureType = procedureToSelect.ProcedureType;

                    this.disableSelectionChangedEvent = false;
                }

                // Description and default database are copied from the matching listed entry,
                // matched only by Name, onto the passed object, which then becomes the selection.
                var procedureToEdit = procedureToSelect.ProcedureType != ProcedureType.DatabaseStoredProcedure ?
                    CapsuleProcedureList.FirstOrDefault(x => x.Name == procedureToSelect.Name) :
                    DatabaseProcedures.FirstOrDefault(x => x.Name == procedureToSelect.Name);

                if (procedureToEdit != null)
                {
                    procedureToSelect.Description = procedureToEdit.Description;
                    procedureToSelect.DefaultDatabase = procedureToEdit.DefaultDatabase;
                }
            }
            SelectedProcedure = procedureToSelect;
        }

        /// <summary>
        /// Selects a procedure and performs the necessary steps to make sure data is up to date in the current datacontext.
        /// </summary>
        /// <param name="procedureToSelect">Procedure to select.</param>
        public void SelectNewProcedure(CoreProcedure procedureToSelect)
        {
            // Added only when it belongs to the database already loaded; otherwise SelectProcedure
            // switches database and reloads the list from the server.
            if (procedureToSelect.ProcedureType == ProcedureType.DatabaseStoredProcedure && procedureToSelect.DefaultDatabase == DatabaseName)
            {
                DatabaseProcedures.Add(procedureToSelect);
                NotifyPropertyChanged("DatabaseProcedureList");
            }

            else if (procedureToSelect.ProcedureType == ProcedureType.CapsuleStoredProcedure)
            {                
                NotifyPropertyChanged("CapsuleProcedureList");
            }

            SelectProcedure(procedureToSelect);
        }

        /// <summary>
        /// Deselects a procedure and performs the necessary steps to make sure data is up to date in the current datacontext.
        /// </summary>
        public void DeselectProcedure()
        {
            NotifyPropertyChanged("CapsuleProcedureList");
            NotifyPropertyChanged("DatabaseProcedureList");
            SelectedProcedure = null;
        }

        /// <summary>
        /// Forces the update of the comboboxes
        /// </summary>
        public void RefreshProcedures()
        {
            CapsuleProceduresCombo.Items.Refresh();
            DatabaseProceduresCombo.Items.Refresh();
        }

        /// <summary>
        /// This event is raised when a New Procedure has been selected.
        /// </summary>
        public event NewProcedureSelectedHandler NewProcedureSelected;

        /// <summary>
        /// This event is raised before a New Procedure is selected.
        /// </summary>
        public event NewProcedureSelectedHandler PreviewNewProcedureSelected;

        /// <summary>
        /// Notifies when a new CoreProcedure has been selected.
        /// </summary>
        /// <param name="newCp">New Selected CoreProcedure</param>
        protected void OnNewProcedureSelected(CoreProcedure newCp)
        {
            // With no NewProcedureSelected subscriber nothing is unlocked or locked at all.
            if (NewProcedureSelected == null) return;

            // Unlock
            if (m_UnSelectedProcedure != null && !Equals(newCp, m_UnSelectedProcedure))
            {
                LockManager.Current.RemoveProcedure(BoardContext.Current.CurrentCapsule, m_UnSelectedProcedure);
            }

            // Reselecting the procedure that was just unselected neither locks it again nor
            // notifies.
            if (newCp != null && Equals(newCp, m_UnSelectedProcedure)) return;

            // Try obtain lock
            bool permission = newCp == null || IsEditProcedureVisible || LockManager.Current.AddProcedure(BoardContext.Current.CurrentCapsule, newCp);

            // Notify selection change.
            if (permission)
            {
                NewProcedureSelected(newCp);
            }
            else
            {
                // When the lock is refused the selection is cleared without NotifyPropertyChanged,
                // and the recursive call with null notifies listeners of the empty selection.
                m_SelectedProcedure = null;
                m_UnSelectedProcedure = null;

                OnNewProcedureSelected(m_SelectedProcedure);
            }
        }

        /// <summary>
        /// Notifies before a new CoreProcedure is selected.
        /// </summary>
        /// <param name="oldCp">Old Selected CoreProcedure</param>
        protected void OnPreviewNewProcedureSelected(CoreProcedure oldCp)
        {
            // The outgoing procedure is recorded only when there are preview subscribers, so
            // without them no unlock happens on the next selection.
            if (PreviewNewProcedureSelected != null)
            {
                PreviewNewProcedureSelected(oldCp);
                m_UnSelectedProcedure = oldCp;
            }
        }

        /// <summary>
        /// Is thrown when the selected database changes
        /// </summary>
        private void DatabaseListCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Re-raises the name so that a combo showing a rejected database reads back the value
            // actually kept.
            NotifyPropertyChanged("DatabaseName");
        }
    }
}
