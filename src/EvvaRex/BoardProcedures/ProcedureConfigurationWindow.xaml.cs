/*
 * Hosts the editor for one procedure at a time, used in a workspace or, when the capsule is null,
 * in the database manager. The selector picks a procedure and the handlers wired in Init load it.
 * The loaded object becomes TempProcedure, the copy being edited, and m_CurrentProcedureString is
 * its stored serialization. Switching procedures, closing and running compare a fresh
 * serialization against that baseline to find unsaved edits. Actions are edited in modal windows
 * reached through routed commands or tree insertions, and most edits rerun ProcedureAnalyzer,
 * whose result drives the run-unattended icon and tooltip. User, capsule and batch-file lists load
 * in the background once the control initializes, and the control stays disabled until that load
 * finishes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BoardBaseClasses;
using BoardServerInterface;
using BoardSharedStructures;
using BoardSharedStructures.Grouping;
using BoardSilverlightSharedStructures;
using TelriVio;
using TelriVio.TreeListView;
using BoardUtilities;
using BoardUtilities.Globalization;
using BoardClientLibrary;
using EvvaRex.BoardProcedures;
using BoardCapsuleManager;
using Procedures;
using Procedures.Action;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using Button = System.Windows.Controls.Button;
using ExecuteRoutedEventArgs = ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs;
using UserControl = System.Windows.Controls.UserControl;


namespace EvvaRex.BoardProcedures
{
    public partial class ProcedureConfigurationWindow : UserControl, INotifyPropertyChanged, IBoardBaseWindow, ISaveAndClose
    {
        /// <summary>
        /// Backing field of TempProcedure. Close clears it directly, so it skips the property's
        /// notifications and analysis.
        /// </summary>
        private Procedure m_tempProcedure;
        /// <summary>
        /// Capsule passed to every CapsuleManager call and to the action editor. A null value is
        /// what IsInDBManager reports as the database-manager mode.
        /// </summary>
        private readonly Capsule m_CurrentCapsule;
        /// <summary>
        /// Filled by the background worker started in the Initialized handler. On success its first
        /// entry is an inserted empty string. These three lists are handed to each
        /// ActionConfigurationWindow.
        /// </summary>
        private List<string> m_Users;
        private List<string> m_Capsules;
        private List<DataReaderFile> m_BatchFiles;
        /// <summary>
        /// Serialized text of the procedure as last loaded or saved. The unsaved-change checks in
        /// selection, CanClose and RunProcedureClick only prompt when both this and the current
        /// serialization are non-empty. Setting it to String.Empty therefore silences those
        /// prompts, while Save still writes because the strings differ.
        /// </summary>
        private string m_CurrentProcedureString;
        private readonly bool m_IsWindowed;
        /// <summary>
        /// Width given to the comment column. The LastColumnWidth setter keeps it at 200 or more.
        /// </summary>
        private double m_lastColumnWidth;
        private String _toggleDisableButtonText = Localize.Me("Disable");
        /// <summary>
        /// One flag for the whole procedure, not read back from the actions. Each click applies its
        /// new value to every action alike.
        /// </summary>
        private bool _toggleDisable;
        private bool m_ShowBottomButtons = true;
        /// <summary>
        /// Cache filled lazily by the ProcedureAnalyzerResult getter and replaced by each new
        /// analysis.
        /// </summary>
        private ProcedureAnalyzerResults m_ProcedureAnalyzerResult;
        /// <summary>
        /// Action that OnDeleteActionCommandExecute refuses to delete, matched by ID.
        /// </summary>
        private IAction m_HighlightedAction;

        /// <summary>
        /// Gets whether the procedure is opened in the database manager rather than in a workspace.
        /// </summary>
        public Boolean IsInDBManager
        {
            get { return m_CurrentCapsule == null; }
        }

        /// <summary>
        /// Exposed so XAML can bind to the command. InitializeCommands binds it to
        /// OnSetActionCommandExecute.
        /// </summary>
        public RoutedCommand SetActionCommand
        {
            get { return m_SetActionCommand; }
        }

        public IAction HighlightedAction
        {
            // Raises a change notification so bindings that mark the protected action update.
            set
            {
                m_HighlightedAction = value;
                NotifyPropertyChanged("HighlightedAction");
            }
            get { return m_HighlightedAction; }
        }


        /// <summary>
        /// Created in a field initializer, so it exists before the constructor calls Init and
        /// InitializeCommands binds it.
        /// </summary>
        readonly RoutedCommand m_SetActionCommand = new RoutedCommand("SetActionCommand", typeof(ProcedureConfigurationWindow));
        /// <summary>
        /// Ignores parameters that are not ISimpleAction. Existing actions open with isNew false,
        /// so cancelling the editor leaves them untouched.
        /// </summary>
        public void OnSetActionCommandExecute(Object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is ISimpleAction action)
            {
                EditAction(action, false);
            }
        }

        /// <summary>
        /// Opens the action editor modally and applies its outcome when it closes. On Save, each
        /// group that holds the original action (PersistentAction) gets the edited copy
        /// (TempAction) in the same slot, and the procedure is analyzed again. For a newly inserted
        /// action, the Cancel button removes it from every group that holds it. The editor receives
        /// the user, capsule and batch-file lists loaded at initialization.
        /// </summary>
        private void EditAction(ISimpleAction action, bool isNew)
        {
            var actionConfigurationWindow = new ActionConfigurationWindow(
                action, TempProcedure, m_CurrentCapsule, m_Users, m_Capsules, m_BatchFiles);
            
            var win = new BoardModalWindow(actionConfigurationWindow, new[] { actionConfigurationWindow.CancelButton, actionConfigurationWindow.SaveButton })
            {
                Title = Localize.Me("Action configuration")
            };

            win.WindowClosed += (sender, args) => 
            {
                // Compares by reference against the editor's own Save button to tell which of the
                // two dialog buttons closed it.
                if (args.ClickedClosingButton == ((ActionConfigurationWindow) args.DialogContent).SaveButton)
                {
                    // Every group is scanned and the loop does not stop at the first match, so an
                    // action object present in several groups is replaced in each.
                    foreach (ActionsGroup actionsGroup in TempProcedure.AdvancedObservableDataModel.ObservableDataModel)
                    {
                        if (actionsGroup.AdvancedObservableDataModel.ObservableDataModel.Contains(
                            ((ActionConfigurationWindow) args.DialogContent).PersistentAction))
                        {
                            // RemoveAt followed by Insert at the same index keeps the action's
                            // position. For example, an action at index 2 is replaced by its
                            // edited copy, which also lands at index 2.
                            int index = actionsGroup.AdvancedObservableDataModel.ObservableDataModel.IndexOf(
                                ((ActionConfigurationWindow) args.DialogContent).PersistentAction);
                            actionsGroup.AdvancedObservableDataModel.ObservableDataModel.RemoveAt(index);
                            actionsGroup.AdvancedObservableDataModel.ObservableDataModel.Insert(
                                index, ((ActionConfigurationWindow) args.DialogContent).TempAction);
                        }
                    }

                    ProcedureAnalyzerResult = ProcedureAnalyzer.Analyze(BoardContext.Current.CurrentCapsule, TempProcedure);
                }
                else if (isNew)
                {
                    // Only the Cancel button removes the new action. Closing the dialog any other
                    // way leaves it in the procedure.
                    if (args.ClickedClosingButton == ((ActionConfigurationWindow) args.DialogContent).CancelButton)
                    {
                        foreach (ActionsGroup actionsGroup in TempProcedure.AdvancedObservableDataModel.ObservableDataModel)
                        {
                            if (actionsGroup.AdvancedObservableDataModel.ObservableDataModel.Contains(
                                ((ActionConfigurationWindow) args.DialogContent).PersistentAction))
                            {
                                int index = actionsGroup.AdvancedObservableDataModel.ObservableDataModel.IndexOf(
                                    ((ActionConfigurationWindow) args.DialogContent).PersistentAction);
                                actionsGroup.AdvancedObservableDataModel.ObservableDataModel.RemoveAt(index);
                            }
                        }
                    }
                }
            };
            win.ShowDialog();
        }

        public RoutedCommand DeleteActionCommand
        {
            get { return m_DeleteActionCommand; }
        }

        /// <summary>
        /// Routed command for deleting an action, bound in InitializeCommands to
        /// OnDeleteActionCommandExecute.
        /// </summary>
        readonly RoutedCommand m_DeleteActionCommand = new RoutedCommand("DeleteActionCommand", typeof(ProcedureConfigurationWindow));
        /// <summary>
        /// Deletes the action passed as the command parameter from the first group that holds that
        /// exact object, then reruns the analysis. Parameters that are not ISimpleAction are
        /// ignored.
        /// </summary>
        public void OnDeleteActionCommandExecute(Object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is ISimpleAction action)
            {
                // The check uses ID rather than reference, so a different object carrying the
                // highlighted action's ID is refused too.
                if (HighlightedAction != null && action.ID == HighlightedAction.ID)
                {
                    // Is not possible to delete the highlighted action
                    BoardMessageBox.Show("You can't delete this step.", "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                foreach (ActionsGroup actionsGroup in TempProcedure.AdvancedObservableDataModel.ObservableDataModel) // For each group
                {
                    // Reset for each group. Once a removal happens the loop breaks, so an action
                    // object listed in several groups is removed only from the first one.
                    Boolean deletedAction = false;
                    // Cast is lazy, so the elements are only converted when Any walks them, and
                    // Any stops at the first reference match.
                    IEnumerable<ISimpleAction> obs = actionsGroup.ObservableCollection.Cast<ISimpleAction>();

                    if (obs.Any(tmpAction => tmpAction == action)) // Search the action in this group
                    {
                        actionsGroup.Remove(action);
                        ProcedureAnalyzerResult = ProcedureAnalyzer.Analyze(BoardContext.Current.CurrentCapsule, TempProcedure);
                        deletedAction = true;
                    }

                    if (deletedAction) // If the action was successfully deleted, end this cycle
                        break;
                }
            }
        }

        /// <summary>
        /// Analysis of TempProcedure against the context's current capsule. Reading it computes the
        /// analysis on first use. Setting it also notifies the run-unattended image and tooltip,
        /// which are derived from it.
        /// </summary>
        public ProcedureAnalyzerResults ProcedureAnalyzerResult
        {
            // The ?? with assignment stores the first analysis, so later reads reuse it until the
            // setter replaces it.
            get => m_ProcedureAnalyzerResult ?? (m_ProcedureAnalyzerResult = ProcedureAnalyzer.Analyze(
                       BoardContext.Current.CurrentCapsule, TempProcedure));
            set
            {
                m_ProcedureAnalyzerResult = value;
                NotifyProcedureAnalyzerResults();
            }
        }

        /// <summary>
        /// Gets or sets the temp procedure.
        /// </summary>
        /// <value>The temp procedure.</value>
        public Procedure TempProcedure
        {
            get { return m_tempProcedure; }
            // Assigning a procedure notifies ProcedureBehaviour and ProcedureWindowEnum as well,
            // because both read through TempProcedure. It then replaces the cached analysis.
            set
            {
                m_tempProcedure = value;
                NotifyPropertyChanged("TempProcedure");
                NotifyPropertyChanged("ProcedureBehaviour");
                NotifyPropertyChanged("ProcedureWindowEnum");
                // This is the only Analyze call in the class that passes false as a third
                // argument.
                ProcedureAnalyzerResult = ProcedureAnalyzer.Analyze(BoardContext.Current.CurrentCapsule,
                    TempProcedure, false);
            }
        }

        /// <summary>
        /// Fixed by the constructor's isWindowed argument; the class has no setter for it.
        /// </summary>
        public bool IsWindowed
        {
            get { return m_IsWindowed; }
        }

        /// <summary>
        /// Notifies on every set so bindings on the bottom buttons follow the value, which starts
        /// as true.
        /// </summary>
        public bool ShowBottomButtons
        {
            get => m_ShowBottomButtons;
            set
            {
                m_ShowBottomButtons = value;
                NotifyPropertyChanged("ShowBottomButtons");
            }
        }

        public delegate void SaveProcedureHandler(Procedure procedure);

        /// <summary>
        /// Raised only by Save(string), after a successful write and after the baseline has been
        /// updated.
        /// </summary>
        public event SaveProcedureHandler ProcedureSaved;
 
        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        protected void OnProcedureSaved(Procedure procedure)
        {
            if (ProcedureSaved != null)
                ProcedureSaved(procedure);
        }

        public Button OKButton
        {
            get { return _okButton; }
        }

        public Button CancelButton
        {
            get { return _cancelButton; }
        }

        /// <summary>
        /// Clamps the comment column to at least 200. For example, 150 becomes 200, 350 stays 350,
        /// and exactly 200 takes the else branch with the same result.
        /// </summary>
        public double LastColumnWidth
        {
            get { return m_lastColumnWidth; }
            set
            {
                if (value > 200)
                    m_lastColumnWidth = value;
                else
                    m_lastColumnWidth = 200;
                NotifyPropertyChanged("LastColumnWidth");
            }
        }

        /// <summary>
        /// Sums ActualWidth of the columns in the "gvcc" resource, leaving out the one whose header
        /// text equals the localized "Comment". For example, columns of 100, 150 and a comment
        /// column of 300 give 250. FindResource throws when the key is missing; the null check only
        /// covers a resource of another type.
        /// </summary>
        public double TotalWidthWithoutCommentColumn
        {
            get
            {
                double retValue = 0d;
                var gvcc = FindResource("gvcc") as GridViewColumnCollection;

                if (gvcc != null)
                {
                    foreach (GridViewColumn column in gvcc)
                    {
                        // The match is on the localized header text, so the comment column's
                        // header must be exactly that localized string to be excluded.
                        if (column.Header.ToString() != Localize.Me("Comment"))
                            retValue += column.ActualWidth;
                    }
                }

                return retValue;
            }
        }

        /// <summary>
        /// Gets or sets the name of the database.
        /// </summary>
        /// <value>The name of the database.</value>
        public string DatabaseName 
        {
            // Stored on the ProcedureSelector control, not in this class.
            get { return ProcedureSelector.DatabaseName; } 
            set { ProcedureSelector.DatabaseName = value; }
        }

        /// <summary>
        /// Gets or sets the type of the proc.
        /// </summary>
        /// <value>The type of the proc.</value>
        public ProcedureType ProcType 
        {
            // Reads and writes the selected item of the selector's procedure-type list, cast to
            // ProcedureType.
            get { return (ProcedureType)ProcedureSelector.ProcedureTypeListBox.SelectedItem; }
            set { ProcedureSelector.ProcedureTypeListBox.SelectedItem = value; }
        }

        public bool IsOfficeAddIn
        {
            // Always false here, and the setter discards any value.
            get => false;
            set{}
        }

        public ProcedureBehaviours ProcedureBehaviour
        {
            // Falls back to Queue when no procedure is loaded. The setter writes straight into
            // TempProcedure, so it needs a loaded procedure.
            get => TempProcedure?.ProcedureBehaviour ?? ProcedureBehaviours.Queue;
            set
            {
                TempProcedure.ProcedureBehaviour = value;
                NotifyPropertyChanged("ProcedureBehaviour");
            }
        }

        public ProcedureWindowEnum ProcedureWindowEnum
        {
            // Falls back to OpenWindow when no procedure is loaded. The setter, like
            // ProcedureBehaviour's, needs TempProcedure to be non-null.
            get => TempProcedure?.ProcedureWindowEnum ?? ProcedureWindowEnum.OpenWindow;
            set
            {
                TempProcedure.ProcedureWindowEnum = value;
                NotifyPropertyChanged("ProcedureWindowEnum");
            }
        }

        /// <summary>
        /// Gets or sets the toggle disable button text.
        /// </summary>
        /// <value>The toggle disable button text.</value>
        public String ToggleDisableButtonText
        {
            // Starts as the localized "Disable". ToggleDisable_Button_Click switches it between
            // "Enable" and "Disable".
            get { return _toggleDisableButtonText; }
            set
            {
                _toggleDisableButtonText = value;
                NotifyPropertyChanged("ToggleDisableButtonText");
            }
        }

        /// <summary>
        /// Gets the is paste enabled.
        /// </summary>
        /// <value>The is paste enabled.</value>
        public Boolean IsPasteEnabled
        {
            get
            {
                // Needs both a copied procedure in the shared context and an enabled copy button.
                // The copy button is only enabled by EnableGUI, which together with DisableGUI and
                // Copy_Button_Click raises the change notification for this property.
                return (BoardContext.Current.CopiedProcedure != null) && (_copyButton.IsEnabled);
            }
        }

        /// <summary>
        /// Initializes the commands.
        /// </summary>
        protected void InitializeCommands()
        {
            CommandBindings.Add(new CommandBinding(m_SetActionCommand, OnSetActionCommandExecute));
            CommandBindings.Add(new CommandBinding(m_DeleteActionCommand, OnDeleteActionCommandExecute));
        }

        /// <summary>
        /// Disables the GUI.
        /// </summary>
        void DisableGUI()
        {
            ToggleDisableButton.IsEnabled = false;
            ClearAllBreakpointsButton.IsEnabled = false;
            RunProcedureButton.IsEnabled = false;
            _saveButton.IsEnabled = false;
            _saveAsButton.IsEnabled = false;
            _copyButton.IsEnabled = false;
            _renameButton.IsEnabled = false;
            _behaviourCombo.IsEnabled = false;
            _behaviourLabel.IsEnabled = false;
            _windowCombo.IsEnabled = false;
            _windowLabel.IsEnabled = false;
            _clearButton.IsEnabled = false;
            _deleteButton.IsEnabled = false;
            _procedureTreeList.IsEnabled = false;
            // IsPasteEnabled depends on _copyButton.IsEnabled, which raises no notification of its
            // own, so it is refreshed here by hand.
            NotifyPropertyChanged("IsPasteEnabled");
        }

        /// <summary>
        /// Enables the GUI.
        /// </summary>
        void EnableGUI()
        {
            ToggleDisableButton.IsEnabled = true;
            ClearAllBreakpointsButton.IsEnabled = true;
            RunProcedureButton.IsEnabled = true;
            _copyButton.IsEnabled = true;
            _windowCombo.IsEnabled = true;
            _windowLabel.IsEnabled = true;
            _saveButton.IsEnabled = true;
            _saveAsButton.IsEnabled = true;
            _renameButton.IsEnabled = true;
            _behaviourCombo.IsEnabled = true;
            _behaviourLabel.IsEnabled = true;
            _clearButton.IsEnabled = true;
            _deleteButton.IsEnabled = true;
            _procedureTreeList.IsEnabled = true;
            NotifyPropertyChanged("IsPasteEnabled");
        }

        /// <summary>
        /// The image and tooltip are computed from ProcedureAnalyzerResult, so they have to be
        /// re-read each time the result changes.
        /// </summary>
        void NotifyProcedureAnalyzerResults()
        {
            NotifyPropertyChanged("ProcedureAnalyzerResult");
            NotifyPropertyChanged("RunUnattendedImage");
            NotifyPropertyChanged("RunUnattendedToolTip");
        }

        /// <summary>
        /// Shows the permissions icon when the analysis gives a reason the client cannot disconnect
        /// quickly, and the plain run icon otherwise. Both come from pack URIs through the shared
        /// static converter.
        /// </summary>
        public BitmapSource RunUnattendedImage
        {
            get
            {
                return 
                    ProcedureAnalyzerResult.CantDoFastDisconnectWhenUnattendedReason != null 
                    ? imageConverter.ConvertFromString("pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/32/Database-Permissions.png") as BitmapSource 
                    : imageConverter.ConvertFromString("pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/32/Database-Run.png") as BitmapSource;
            }
        }

        /// <summary>
        /// Builds the tooltip from the explanation, then the reason when there is one, then each
        /// problem on its own line. For example, the reason "R" and problems "P1" and "P2" give the
        /// waiting message, then "R", "P1" and "P2" on the following lines.
        /// </summary>
        public string RunUnattendedToolTip
        {
            get
            {
                // The steps that cannot run as they are follow, one a line.
                return (ProcedureAnalyzerResult.CantDoFastDisconnectWhenUnattendedReason != null
                    ? Localize.Me("If you run this procedure unattended the client will wait the end of the procedure to close.")
                        + "\r\n" + ProcedureAnalyzerResult.CantDoFastDisconnectWhenUnattendedReason
                    : Localize.Me("If you run this procedure unattended the client will close as soon as the procedure is sent to the server"))
                    + string.Concat(ProcedureAnalyzerResult.Problems.Select(p => "\r\n" + p));
            }
        }

        /// <summary>
        /// Initialize the window
        /// </summary>
        private void Init()
        {
            DataContext = this;
            InitializeCommands();
            Initialized += ProcedureConfigurationWindow_Initialized;
            Loaded += ProcedureConfigurationWindow_Loaded;

            InitializeComponent();

            // Runs before the selector switches procedures. If the current procedure's
            // serialization differs from the baseline, the user is asked whether to save it. Yes
            // saves, and No drops the edits without saving. No prompt appears when either string
            // is empty.
            ProcedureSelector.PreviewNewProcedureSelected += 
                procedure =>
                    {
                        DisableGUI();
                        string serializedProcedure = SerializationHelper.SerializeProcedureToString(TempProcedure);

                        if(!String.IsNullOrEmpty(serializedProcedure) && !String.IsNullOrEmpty(m_CurrentProcedureString) &&
                            m_CurrentProcedureString != serializedProcedure )
                        {
                            string msg = String.Format(Localize.Me("Are you sure you want to save procedure '{0}'?"), TempProcedure.Description);
                            if (BoardMessageBox.Show(msg, Localize.Me("Save Procedure"), MessageBoxButton.YesNo,  false) == MessageBoxResult.Yes)
                            {
                                Save(serializedProcedure);
                            }
                        }
                        EnableGUI();
                    };

            // Loads the newly selected procedure and takes the stored text that comes with it as
            // the new baseline. It then checks the procedure's databases, which re-enables the
            // GUI. A null selection just clears TempProcedure.
            ProcedureSelector.NewProcedureSelected +=
                coreProcedure =>
                    {
                        DisableGUI();

                        if (coreProcedure != null)
                        {
                            TypedPair<Procedure, string> newTuple = BoardCapsuleManager.CapsuleManager.LoadProcedure(m_CurrentCapsule, coreProcedure);
                            if (newTuple != null)
                            {
                                TempProcedure = newTuple.First;
                                m_CurrentProcedureString = newTuple.Second;
                                CheckProcedureForInvalidDatabases(coreProcedure);
                            }
                            else
                            {
                                // Cleared first so the previous procedure is no longer shown while
                                // the user decides whether to attempt a repair.
                                TempProcedure = null;
                                if (BoardMessageBox.Show("The procedure is not readable.\r\nDo you want to attempt a repair?",
                                        "Corrupted Procedure", MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                                    MessageBoxResult.Yes)
                                {
                                    try
                                    {
                                        // RepairProcedure throws on failure, which lands in the
                                        // catch below. A null result leaves TempProcedure null and
                                        // the GUI disabled.
                                        var recoveredProcedure = RepairProcedure(m_CurrentCapsule, coreProcedure);

                                        if (recoveredProcedure != null)
                                        {
                                            WorkspaceCommands.ShowNotification.Execute(new Notification("Procedure fixed.",
                                                BoardMessageBoxImageEnum.Information), this);
                                            TempProcedure = recoveredProcedure;
                                            CheckProcedureForInvalidDatabases(coreProcedure);
                                        }
                                    }
                                    catch
                                    {
                                        WorkspaceCommands.ShowNotification.Execute(
                                            new Notification("Unable to fix procedure.",
                                                BoardMessageBoxImageEnum.Exclamation), this);

                                        // After a failed repair, a capsule procedure is removed
                                        // from the current capsule's list and deselected. A
                                        // database procedure stays listed.
                                        if (coreProcedure.ProcedureType == ProcedureType.Capsule &&
                                            BoardContext.Current.CurrentCapsule.ProceduresList.Contains(coreProcedure))
                                        {
                                            BoardContext.Current.CurrentCapsule.ProceduresList.Remove(coreProcedure);
                                            ProcedureSelector.DeselectProcedure();
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            TempProcedure = null;
                        }

                        // Brings the first row into view so a newly loaded procedure is shown from
                        // the top.
                        if (_procedureTreeList.Items.Count > 0)
                        {
                            _procedureTreeList.ScrollIntoView(_procedureTreeList.Items[0]);
                        }
                    };

            // The control starts with editing disabled until a procedure is selected and checked.
            DisableGUI();
        }

        /// <summary>
        /// Checks the action's database existence.
        /// </summary>
        private void CheckProcedureForInvalidDatabases(CoreProcedure cp)
        {
            // For each action:
            //		Check if the DB exist:
            //      If yes:
            //			All fine
            //      if not:
            //			Show a window to ask to choose another one
            // After all the changes if the procedure has been edited it will be saved
            bool saveCapsule = false;
            if (cp.ProcedureType == ProcedureType.Capsule)
            {
                // A missing default database is handled first, so actions that used it are renamed
                // together with it and are not asked about one by one below.
                if (!(BoardContext.Current.AvailableDatabases.Contains(TempProcedure.DefaultDatabase)))
                {
                    MessageBoxResult result = BoardMessageBox.Show(
                        string.Format("The database '{0}' could not be found.\r\nDo you want to choose a new one?", TempProcedure.DefaultDatabase),
                        String.Empty, MessageBoxButton.YesNo, false);
                    if (result.Equals(MessageBoxResult.Yes))
                    {
                        SetProcedureNameWindow spnw = new SetProcedureNameWindow(ClientSettings.Default.GetLastDatabase(BoardContext.Current.ConnectedHost), TempProcedure.ProcedureType, true, true)
                                                          {
                                                              Procedure = TempProcedure
                                                          };

                        BoardModalWindow win = new BoardModalWindow(spnw, new[] { spnw.OkButton, spnw.CancelButton })
                        {
                            Title = Localize.Me("Choose a new database")
                        };

                        win.WindowClosed += (sender, e) =>
                        {
                            if (e.ClickedClosingButton == spnw.OkButton)
                            {
                                // Actions are retargeted before DefaultDatabase is overwritten,
                                // because the comparison reads the old DefaultDatabase. In the
                                // opposite order, no action would match.
                                foreach (ActionsGroup group in TempProcedure.AdvancedObservableDataModel.ObservableDataModel)
                                {
                                    foreach (ISimpleAction action in group.ObservableCollection)
                                    {
                                        if (action.DatabaseName == TempProcedure.DefaultDatabase)
                                        {
                                            action.DatabaseName = spnw.DatabaseName;
                                        }
                                    }
                                }

                                TempProcedure.DefaultDatabase = spnw.DatabaseName;
                                // The change is also written into the matching entry of the
                                // context capsule's list and into the passed cp. IndexOf returns
                                // -1 when cp is not in that list, and then only cp is updated.
                                int index = BoardContext.Current.CurrentCapsule.ProceduresList.IndexOf(cp);
                                if (index > -1)
                                {
                                    BoardContext.Current.CurrentCapsule.ProceduresList[index].DefaultDatabase = spnw.DatabaseName;
                                }
                                cp.DefaultDatabase = spnw.DatabaseName;
                                saveCapsule = true;
                            }
                            else
                            {
                                // Cancelling the replacement empties the baseline, so the
                                // unsaved-change prompts stop firing for this procedure.
                                m_CurrentProcedureString = String.Empty;
                            }
                        };
                        
                        win.ShowDialog();
                    }
                    else
                    {
                        m_CurrentProcedureString = String.Empty;

                        return;
                    }
                }

                foreach (Group<ISimpleAction> group in TempProcedure.AdvancedObservableDataModel.ObservableDataModel)
                {
                    foreach (ISimpleAction action in group.ObservableCollection)
                    {
                        if (!(BoardContext.Current.AvailableDatabases.Contains(action.DatabaseName)))
                        {
                            // The old name is captured before the dialog so the close handler can
                            // retarget every action that uses it. Actions renamed this way already
                            // hold an available database when the loop reaches them, so the user
                            // is asked once per missing database.
                            string oldDb = action.DatabaseName;
                            MessageBoxResult result =
                                BoardMessageBox.Show(string.Format("The database '{0}' could not be found.\r\nDo you want to choose a new one?", action.DatabaseName), 
                                    String.Empty, MessageBoxButton.YesNo, false);
                            if (result.Equals(MessageBoxResult.Yes))
                            {
                                SetProcedureNameWindow spnw = new SetProcedureNameWindow(ClientSettings.Default.GetLastDatabase(BoardContext.Current.ConnectedHost), 
                                    TempProcedure.ProcedureType, true, true) { Procedure = TempProcedure };

                                BoardModalWindow win = new BoardModalWindow(spnw, new[] { spnw.OkButton, spnw.CancelButton })
                                {
                                    Title = Localize.Me("Choose a new database")
                                };

                                win.WindowClosed += (sender, e) =>
                                {
                                    if (e.ClickedClosingButton == spnw.OkButton)
                                    {
                                        saveCapsule = true;
                                        foreach (ActionsGroup gr in TempProcedure.AdvancedObservableDataModel.ObservableDataModel)
                                        {
                                            foreach (ISimpleAction act in gr.ObservableCollection)
                                            {
                                                if (act.DatabaseName == oldDb)
                                                {
                                                    act.DatabaseName = spnw.DatabaseName;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        m_CurrentProcedureString = String.Empty;
                                    }
                                };

                                win.ShowDialog();
                            }
                            else
                            {
                                m_CurrentProcedureString = String.Empty;
                                return;
                            }
                        }
                    }
                }
                // Save serializes the procedure again. The result differs from the baseline, or
                // the baseline is empty, so the changed databases are written.
                if (saveCapsule)
                    Save();
            }

            ProcedureAnalyzerResult = ProcedureAnalyzer.Analyze(BoardContext.Current.CurrentCapsule, TempProcedure);
            NotifyPropertyChanged("ProcedureBehaviour");
            NotifyPropertyChanged("ProcedureWindowEnum");
            EnableGUI();
        }

        /// <summary>
        /// Reads the raw stored text of the procedure and hands it to XAMLFixer.Repair with
        /// Deserializer as the parsing callback. The returned object is cast to Procedure.
        /// Exceptions propagate to the caller in the selection handler.
        /// </summary>
        private static Procedure RepairProcedure(Capsule cps, CoreProcedure cp)
        {
            var serializedObject = BoardCapsuleManager.CapsuleManager.LoadProcedureString(cps, cp);
            return (Procedure)XAMLFixer.Repair(serializedObject, Deserializer);
        }

        /// <summary>
        /// Adapter that gives XAMLFixer.Repair a string-to-object function built on the normal
        /// procedure deserializer.
        /// </summary>
        private static object Deserializer(string serializedObject)
        {
            return SerializationHelper.DeserializeProcedureFromString(serializedObject);
        }

        /// <summary>
        /// Handles the Loaded event of the ProcedureConfigurationWindow control.
        /// </summary>
        private void ProcedureConfigurationWindow_Loaded(object sender, EventArgs e)
        {
            // Called after all resources are loaded but before rendering.
            Loaded -= ProcedureConfigurationWindow_Loaded;
            // The comment column takes the rest of the control's width. For example, ActualWidth
            // 900 with 600 taken by the other columns gives 300. With only 100 left, the setter
            // raises it to 200. The handler detaches itself first, so this runs once.
            LastColumnWidth = ActualWidth - TotalWidthWithoutCommentColumn;
        }

        /// <summary>
        /// Handles the Initialized event of the ProcedureConfigurationWindow control.
        /// </summary>
        private void ProcedureConfigurationWindow_Initialized(object sender, EventArgs e)
        {
            // used to get user list
            Initialized -= ProcedureConfigurationWindow_Initialized;

            IsEnabled = false;

            var gettingUsers = new BoardBackgroundWorker<Object, ServerData>();
            gettingUsers.DoWork += (o, workEvents) =>
            {
                workEvents.Result = new ServerData();
                workEvents.Result.Users = BoardServerInterface.BoardServerInterface.GetPlainUsersList();
                workEvents.Result.BatchFiles = BoardServerInterface.BoardServerInterface.GetBatchFiles(BoardContext.Current.AvailableDatabases[0]);
                FullSelectableDirectory capsules = BoardServerInterface.BoardServerInterface.GetCapsulesTree();
                workEvents.Result.Capsules = capsules.GetFiles();
            };

            gettingUsers.RunWorkerCompleted += (o, workEvents) =>
            {
                List<string> users = workEvents.Result.Users ?? new List<string>();
                // The empty entry is inserted at the front of the list that the server call
                // returned.
                users.Insert(0, string.Empty);
                m_Users = users;
                m_Capsules = workEvents.Result.Capsules ?? new List<string>();
                m_BatchFiles = workEvents.Result.BatchFiles ?? new List<DataReaderFile>();
                IsEnabled = true;
            };

            gettingUsers.RunWorkerFailed += (o, workEvents) =>
            {
                m_BatchFiles = new List<DataReaderFile>();
                m_Capsules = new List<string>();
                m_Users = new List<string>();
                IsEnabled = true;
            };

            gettingUsers.RunWorkerAsync();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcedureConfigurationWindow"/> class.
        /// </summary>
        /// <param name="cps">The capsule.</param>
        public ProcedureConfigurationWindow(Capsule cps) : this(cps, false)
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcedureConfigurationWindow"/> class.
        /// </summary>
        /// <param name="cps">The capsule.</param>
        /// <param name="isWindowed">if set to <c>true</c> [is windowed].</param>
        public ProcedureConfigurationWindow(Capsule cps, Boolean isWindowed)
        {
            if (BoardContext.Current.DenyProcedureEditing)
                throw new BoardSecurityException("You are not allowed to edit procedures");

            m_IsWindowed = isWindowed;
            m_CurrentCapsule = cps;
            Init();
        }

        /// <summary>
        /// The selection is set only after the chained constructor has run Init, so the selector's
        /// selection handlers are already attached.
        /// </summary>
        public ProcedureConfigurationWindow(Capsule cps, bool isWindowed, CoreProcedure coreProcedure) : this(cps, isWindowed)
        {
            ProcedureSelector.SelectedProcedure = coreProcedure;
        }

        /// <summary>
        /// Nothing happens without a loaded procedure. The success notification appears only when
        /// Save returns true.
        /// </summary>
        private void Save_Button_Click(Object sender, RoutedEventArgs e)
        {
            if (TempProcedure != null)
            {
                if (Save())
                    WorkspaceCommands.ShowNotification.Execute(new Notification(String.Format(Localize.Me("The procedure '{0}' has been successfully saved."), TempProcedure.Description), false), this);
            }
        }

        /// <summary>
        /// Uses the procedure's default database, or the last one used on the connected host when
        /// that is null. The current procedure goes into the dialog, so the shared close handler
        /// clones it.
        /// </summary>
        private void SaveAs_Button_Click(Object sender, RoutedEventArgs e)
        {
            string databaseName = TempProcedure.DefaultDatabase ?? ClientSettings.Default.GetLastDatabase(BoardContext.Current.ConnectedHost);
            SetProcedureNameWindow spnw = new SetProcedureNameWindow(databaseName, TempProcedure.ProcedureType, true, false) { Procedure = TempProcedure };

            BoardModalWindow win = new BoardModalWindow(spnw, new[] { spnw.OkButton, spnw.CancelButton })
            {
                Title = Localize.Me("Save procedure as")
            };

            win.WindowClosed += SetProcedureNameWindowClosed;
            win.ShowDialog();
        }

        /// <summary>
        /// Shared close handler for Save As and New. It leaves when the OK button was not used or
        /// the name is already taken. Otherwise it builds the procedure, gives it a new GUID as
        /// Name and the dialog's name, database and type, stores it and selects it in the selector.
        /// Storage errors are shown as a message box.
        /// </summary>
        void SetProcedureNameWindowClosed(object sender, DialogCloseEventArgs args)
        {
            var spnw = (SetProcedureNameWindow)args.DialogContent;

            if (args.ClickedClosingButton != spnw.OkButton)
                return;

            if (IsProcedureNameAlreadyUsed(spnw))
                return;

            Procedure clonedProcedure;

            if (spnw.Procedure == null)
            {
                clonedProcedure = new Procedure();
                // Creates an ActionsGroup through its parameterless constructor, so the new
                // procedure starts with one group for actions to go into.
                var group = (ActionsGroup)Activator.CreateInstance(typeof(ActionsGroup));
                clonedProcedure.AdvancedObservableDataModel.ObservableDataModel.Add(group);
            }
            else
            {
                // Save As works on a XAML clone, so the procedure being edited keeps its own Name
                // and contents.
                clonedProcedure = spnw.Procedure.XamlClone();
            }

            // A fresh GUID keeps the copy's identifier apart from the source's. Description holds
            // the name the user typed.
            clonedProcedure.Name = Guid.NewGuid().ToString();
            clonedProcedure.Description = spnw.ProcedureName;
            clonedProcedure.DefaultDatabase = spnw.DatabaseName;
            clonedProcedure.ProcedureType = spnw.ProcedureType;

            CoreProcedure cp;

            try
            {
                cp = BoardCapsuleManager.CapsuleManager.SaveProcedure(m_CurrentCapsule, clonedProcedure, 
                    SerializationHelper.SerializeProcedureToString(clonedProcedure));
                ProcedureSelector.SelectNewProcedure(cp);
            }
            catch (Exception ex)
            {
                BoardMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// For capsule procedures, the typed name is compared with the Description of each
        /// procedure in the current capsule. For database procedures, it is compared with the
        /// server's list for the chosen database. Equals is exact and case-sensitive. On the first
        /// match a message is shown and true is returned.
        /// </summary>
        private bool IsProcedureNameAlreadyUsed(SetProcedureNameWindow spnw)
        {
            if (spnw.ProcedureType == ProcedureType.Capsule)
            {
                foreach (CoreProcedure procedure in m_CurrentCapsule.ProceduresList)
                {
                    if (spnw.ProcedureName.Equals(procedure.Description))
                    {
                        string errorMessage = String.Format(Localize.Me("A capsule procedure with name '{0}' already exists."), spnw.ProcedureName);
                        BoardMessageBox.Show(errorMessage, Localize.Me("Procedure Name"), MessageBoxButton.OK, false);
                        return true;
                    }
                }
            }
            else
            {
                //Use the shared list.
                List<string> dbProcedures = BoardServerInterface.BoardServerInterface.GetDatabaseProcedures(spnw.DatabaseName);
                foreach (string stringProc in dbProcedures)
                {
                    int i = stringProc.IndexOf(@"#!!#");
                    // Takes the text after the first "#!!#" when the marker is found past index 0.
                    // For example, "ab#!!#Sales" gives i = 2 and Substring(6, 5), which is
                    // "Sales". Entries without the marker, or that start with it, are compared
                    // whole.
                    string tmpPDescription = i > 0 ? stringProc.Substring(i + 4, stringProc.Length - i - 4) : stringProc;

                    if (spnw.ProcedureName.Equals(tmpPDescription))
                    {
                        string errorMessage = String.Format(Localize.Me("A capsule procedure with name '{0}' already exists."), spnw.ProcedureName);
                        BoardMessageBox.Show(errorMessage, Localize.Me("Procedure Name"), MessageBoxButton.OK, false);
                        return true;
                    }
                }
            }

            return false;
        }

        private Boolean CanCreateNewProcedure()
        {
            // Capsule procedures can always be created. Database procedures need a database chosen
            // in the selector's combo.
            return (ProcedureSelector.SelectedProcedureType == ProcedureType.Capsule || 
                   (ProcedureSelector.SelectedProcedureType == ProcedureType.Database && ProcedureSelector.DatabaseListCombo.SelectedItem != null));
        }

        private void NewProcedure_Click(Object sender, RoutedEventArgs e)
        {
            if(!CanCreateNewProcedure())
            {
                BoardMessageBox.Show("Please select a database");
                return;
            }

            // Falls back to the last database used on the connected host when the selector has
            // none.
            string databaseName = ProcedureSelector.DatabaseName ?? ClientSettings.Default.GetLastDatabase(BoardContext.Current.ConnectedHost);

            // No Procedure is assigned here, which tells SetProcedureNameWindowClosed to build an
            // empty procedure instead of cloning.
            SetProcedureNameWindow spnw = new SetProcedureNameWindow(databaseName, ProcedureSelector.SelectedProcedureType, true, false);
            
            BoardModalWindow win = new BoardModalWindow(spnw, new[] { spnw.OkButton, spnw.CancelButton })
            {
                Title = Localize.Me("Create new procedure")
            };

            win.WindowClosed += SetProcedureNameWindowClosed;
            win.ShowDialog();
        }

        /// <summary>
        /// After confirmation, deletes the selected procedure from storage and then from the
        /// matching in-memory list: the capsule list for capsule procedures, the selector's
        /// database list otherwise. It then deselects it.
        /// </summary>
        private void Delete_Button_Click(Object sender, RoutedEventArgs e)
        {
            CoreProcedure proc = ProcedureSelector.SelectedProcedure;

            if (proc != null)
            {
                string msg = String.Format(Localize.Me("Are you sure you want to delete procedure '{0}'?"), proc.Description);

                if (BoardMessageBox.Show(msg, Localize.Me("Delete procedure"), MessageBoxButton.YesNo,  false) == MessageBoxResult.Yes)
                {
                    BoardCapsuleManager.CapsuleManager.DeleteProcedure(m_CurrentCapsule, proc);

                    if (proc.ProcedureType == ProcedureType.Capsule)
                    {
                        m_CurrentCapsule.ProceduresList.Remove(proc);
                    }
                    else
                    {
                        ProcedureSelector.DatabaseProcedures.Remove(proc);
                    }

                    ProcedureSelector.DeselectProcedure();
                }
            }
        }

        /// <summary>
        /// Reloads the stored procedure instead of using TempProcedure, so unsaved edits are
        /// dropped too. Clear empties it, and one empty group is added so actions can be inserted
        /// again. The result becomes TempProcedure but is not saved, so the baseline still holds
        /// the stored text and the procedure reads as changed.
        /// </summary>
        private void Clear_Button_Click(Object sender, RoutedEventArgs e)
        {
            CoreProcedure proc = ProcedureSelector.SelectedProcedure;

            if (proc != null)
            {
                string msg = String.Format(Localize.Me("Are you sure you want to clear procedure '{0}'?"), proc.Description);

                if (BoardMessageBox.Show(msg, Localize.Me("Clear Procedure"), MessageBoxButton.YesNo,  false) == MessageBoxResult.Yes)
                {
                    var procedurePair = BoardCapsuleManager.CapsuleManager.LoadProcedure(m_CurrentCapsule, proc);
                    
                    if (procedurePair != null)
                    {
                        Procedure procedure = procedurePair.First;

                        // For database procedures, the selector entry's DefaultDatabase wins over
                        // the one in the stored text.
                        if (proc.ProcedureType == ProcedureType.Database && proc.DefaultDatabase != procedure.DefaultDatabase)
                        {
                            procedure.DefaultDatabase = proc.DefaultDatabase;
                        }

                        procedure.Clear();
                        var group = (ActionsGroup)Activator.CreateInstance(typeof(ActionsGroup));
                        procedure.AdvancedObservableDataModel.ObservableDataModel.Add(group);
                        TempProcedure = procedure;
                    }
                }
            }
        }

        private void Copy_Button_Click(Object sender, RoutedEventArgs e)
        {
            BoardContext.Current.CopiedProcedure = TempProcedure;

            // The paste button's enabled state depends on CopiedProcedure, so it is refreshed
            // after a copy.
            NotifyPropertyChanged("IsPasteEnabled");
        }

        /// <summary>
        /// Pastes a XAML clone of the copied procedure into the current one. The clone keeps the
        /// target's Name, Description and type, so saving overwrites the current procedure and does
        /// not create another. Nothing is saved until the user saves.
        /// </summary>
        private void Paste_Button_Click(Object sender, RoutedEventArgs e)
        {
            Procedure proc = BoardContext.Current.CopiedProcedure.XamlClone();
            
            if (proc != null && TempProcedure != null)
            {
                proc.Name = TempProcedure.Name;
                proc.Description = TempProcedure.Description;
                proc.ProcedureType = TempProcedure.ProcedureType;

                // When the target is a database procedure with a different default database, every
                // pasted action is moved to the target's database. For capsule targets, the
                // actions keep their own databases and only the default is taken over.
                if (proc.DefaultDatabase != TempProcedure.DefaultDatabase && TempProcedure.ProcedureType == ProcedureType.Database)
                {
                    proc.DefaultDatabase = TempProcedure.DefaultDatabase;
                    foreach (ActionsGroup group in proc.AdvancedObservableDataModel.ObservableDataModel)
                    {
                        foreach (ISimpleAction action in group.ObservableCollection)
                        {
                            action.DatabaseName = TempProcedure.DefaultDatabase;
                        }
                    }
                }

                proc.DefaultDatabase = TempProcedure.DefaultDatabase;

                TempProcedure = proc;
            }
        }

        /// <summary>
        /// Flips the shared flag and sets every action to it, whatever each one's state was. For
        /// example, with one action enabled and one disabled, the first click disables both and the
        /// second enables both.
        /// </summary>
        private void ToggleDisable_Button_Click(Object sender, RoutedEventArgs e)
        {
            _toggleDisable = !_toggleDisable;
            ToggleDisableButtonText = _toggleDisable ? Localize.Me("Enable") : Localize.Me("Disable");

            foreach (ActionsGroup group in TempProcedure.AdvancedObservableDataModel.ObservableDataModel)
            {
                foreach (ISimpleAction action in group.ObservableCollection)
                {
                    action.IsDisabled = _toggleDisable;
                }
            }

            ProcedureAnalyzerResult = ProcedureAnalyzer.Analyze(BoardContext.Current.CurrentCapsule, TempProcedure);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name when anyone is subscribed.
        /// </summary>
        protected virtual void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion

        #region IBoardBaseWindow Members

        /// <summary>
        /// Allows closing unless there are unsaved edits and the user cancels, or the save fails.
        /// Yes writes through CapsuleManager directly, so the analysis, baseline update and
        /// ProcedureSaved event of Save(string) do not happen here. No closes without saving.
        /// </summary>
        public Boolean CanClose()
        {
            string serializedProcedure = SerializationHelper.SerializeProcedureToString(TempProcedure);

            if (!String.IsNullOrEmpty(serializedProcedure) && !String.IsNullOrEmpty(m_CurrentProcedureString) &&
                m_CurrentProcedureString != serializedProcedure)
            {
                MessageBoxResult result = BoardMessageBox.Show("Save changes to the current procedure?", 
                    "Close", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                    
                if (result == MessageBoxResult.Yes)
                {
                    try
                    {
                        BoardCapsuleManager.CapsuleManager.SaveProcedure(m_CurrentCapsule, TempProcedure, serializedProcedure);
                    }
                    catch (Exception exc)
                    {
                        BoardMessageBox.Show(exc.Message);
                        return false;
                    }
                }
                else if (result == MessageBoxResult.Cancel)
                    return false;
            }

            return true;
        }

        public void Close()
        {
            // With no database selected, locks are released for the capsule's procedures (when a
            // capsule is open). Otherwise they are released for the selected database's procedures.
            var proceduresToClose = String.IsNullOrEmpty(ProcedureSelector.DatabaseName) && BoardContext.Current.CurrentCapsule != null
                ? BoardContext.Current.CurrentCapsule.ProceduresList 
                : ProcedureSelector.DatabaseProcedures;

            // Each procedure in the chosen list is released against the context's current capsule,
            // including when the list is the database procedures.
            foreach (CoreProcedure p in proceduresToClose)
            {
                LockManager.Current.RemoveProcedure(BoardContext.Current.CurrentCapsule, p);
            }

            // Cleared through the field, so no change notifications or analysis run during close.
            m_tempProcedure = null;
            ProcedureSelector.SelectedProcedure = null;
            ProcedureSelector.DatabaseProcedures.Clear();
        }

        /// <summary>
        /// Reports whether the current serialization differs from the baseline, together with that
        /// serialization. Unlike the prompt checks it does not skip empty strings, so an empty
        /// baseline counts as changed against any non-empty text.
        /// </summary>
        public TypedPair<Boolean, String> SaveIsNeeded()
        {
            string serializedProcedure = SerializationHelper.SerializeProcedureToString(TempProcedure);

            return new TypedPair<bool, string>((m_CurrentProcedureString != serializedProcedure), serializedProcedure);
        }

        public bool Save()
        {
            // Serializes the current procedure and delegates, so the text written is the state at
            // the moment of the call.
            return Save(SerializationHelper.SerializeProcedureToString(TempProcedure));
        }

        /// <summary>
        /// Returns false when the write fails. A failed write shows a notification and keeps the
        /// old baseline, so the procedure still reads as unsaved.
        /// </summary>
        public bool Save(string curProcedureString)
        {
            // The analysis is refreshed on every call, even when nothing is written.
            ProcedureAnalyzerResult = ProcedureAnalyzer.Analyze(BoardContext.Current.CurrentCapsule, TempProcedure);

            // Unchanged text returns true without writing. On success the given text becomes the
            // new baseline before ProcedureSaved is raised.
            if(m_CurrentProcedureString != curProcedureString)
            {
                try
                {
                    BoardCapsuleManager.CapsuleManager.SaveProcedure(m_CurrentCapsule, TempProcedure, curProcedureString);
                    m_CurrentProcedureString = curProcedureString;
                    OnProcedureSaved(TempProcedure);
                }
                catch
                {
                    WorkspaceCommands.ShowNotification.Execute(
                        new Notification("Cannot save procedure.", BoardClientLibrary.BoardMessageBoxImageEnum.Error), this);
                    return false;
                }
            }

            return true;
        }

        #endregion

        /// <summary>
        /// An action inserted in the tree is opened as new, so cancelling its editor removes it
        /// again.
        /// </summary>
        private void ProcedureTreeList_ItemInsertedEvent(object sender, ItemChangedEventArgs<ISimpleAction> e)
        {
            if(e.ItemChanged != null)
                EditAction(e.ItemChanged, true);
        }

        private void _procedureTreeList_OnTreeListViewUpdated(object sender, RoutedEventArgs e)
        {
            // Raises a change notification for TempProcedure so bindings that depend on it re-read
            // after the tree changes it.
            NotifyPropertyChanged("TempProcedure");
        }

        /// <summary>
        /// Collects the existing names the same way IsProcedureNameAlreadyUsed does and passes them
        /// to an InputBox that refuses them. On OK with a procedure selected, it first deletes the
        /// stored procedure. It then sets the new description on both the procedure and the
        /// selector entry and saves. The list is refreshed only when Save succeeds.
        /// </summary>
        private void Rename_Button_Click(object sender, ExecuteRoutedEventArgs e)
        {
            List<string> procedureNameList = new List<string>();

            if (TempProcedure.ProcedureType == ProcedureType.Capsule)
            {
                foreach (CoreProcedure procedure in m_CurrentCapsule.ProceduresList)
                {
                    procedureNameList.Add(procedure.Description);
                }
            }
            else
            {
                //Use the shared list.
                List<string> dbProcedures = BoardServerInterface.BoardServerInterface.GetDatabaseProcedures(DatabaseName);
                foreach (string stringProc in dbProcedures)
                {
                    int i = stringProc.IndexOf(@"#!!#");
                    procedureNameList.Add(i > 0 ? stringProc.Substring(i + 4, stringProc.Length - i - 4) : stringProc);
                }
            }

            InputBox spnw = new InputBox(Localize.Me("Rename procedure"), Localize.Me("Rename as:"), 
                procedureNameList, String.Empty, Visibility.Visible,
                Localize.Me("A procedure with this name already exist."), true, ForbiddenTextAction.Refuse);

            BoardModalWindow win = new BoardModalWindow(spnw, new[] { spnw.OkButton, spnw.CancelButton })
            {
                Title = Localize.Me("Rename procedure")
            };

            win.WindowClosed += (sender1, e1) =>
            {
                if (e1.ClickedClosingButton == spnw.OkButton && ProcedureSelector.SelectedProcedure != null)
                {
                    BoardCapsuleManager.CapsuleManager.DeleteProcedure(m_CurrentCapsule, ProcedureSelector.SelectedProcedure);
                    TempProcedure.Description = spnw.Text;
                    ProcedureSelector.SelectedProcedure.Description = spnw.Text;
                    if (Save())
                        ProcedureSelector.RefreshProcedures();
                }
            };

            win.ShowDialog();
        }

        /// <summary>
        /// Runs the current procedure after making sure unsaved edits are stored. Then a selection
        /// with empty client filters is sent to the procedure's default database, and the filters
        /// from the response are handed to the runner with a XAML clone. The run therefore works on
        /// a copy, not the object being edited. Any exception shows one generic error.
        /// </summary>
        private void RunProcedureClick(object sender, ExecuteRoutedEventArgs e)
        {
            // Check if the procedure is saved
            string serializedProcedure = SerializationHelper.SerializeProcedureToString(TempProcedure);

            if (!String.IsNullOrEmpty(serializedProcedure) && !String.IsNullOrEmpty(m_CurrentProcedureString) && m_CurrentProcedureString != serializedProcedure)
            {
                string msg = String.Format(Localize.Me("Are you sure you want to save procedure '{0}'?"), TempProcedure.Description);
                // The || short-circuits, so Save runs only after Yes. Answering No, or a failed
                // save, stops the run.
                if (BoardMessageBox.Show(msg, Localize.Me("Save Procedure"), MessageBoxButton.YesNo,  false) != MessageBoxResult.Yes || !Save(serializedProcedure))
                    return;
            }

            try
            {
                //Sync the RunTime Filters with the Server.
                SelectResponse response = BoardServerInterface.BoardServerInterface.ExecuteSelection(new ClientFilters(), TempProcedure.DefaultDatabase);

                //Run the procedure
                ClientProcedureRunner.RunProcedure(TempProcedure.XamlClone(), response.ClientFilters);
            }
            catch
            {
                BoardMessageBox.Show("Unable to run procedure.", "Procedure Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Turns off the breakpoint on every action. It does not reanalyze or save, so the change
        /// shows up as unsaved against the baseline.
        /// </summary>
        private void ClearAllBreakpointsClick(object sender, ExecuteRoutedEventArgs e)
        {
            foreach (ActionsGroup group in TempProcedure.AdvancedObservableDataModel.ObservableDataModel)
            {
                foreach (ISimpleAction action in group.ObservableCollection)
                {
                    action.IsBreakpointEnabled = false;
                }
            }
        }

        /// <summary>
        /// Event handler that runs the analysis again on demand and notifies the results.
        /// </summary>
        private void RefreshProcedureAnalyzer(object sender, RoutedEventArgs e)
        {
            ProcedureAnalyzerResult = ProcedureAnalyzer.Analyze(BoardContext.Current.CurrentCapsule, TempProcedure);
        }

        /// <summary>
        /// One converter shared by all instances, used by RunUnattendedImage to turn pack URIs into
        /// images.
        /// </summary>
        private static readonly ImageSourceConverter imageConverter = new ImageSourceConverter();
    }
}
