using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using BoardBaseClasses;
using BoardSharedStructures;
using Procedures;
using Procedures.Action;
using BoardUtilities;
using BoardServerInterface;
using System.Windows;
using DevExpress.Xpf.Core;
using System.IO;
using Microsoft.Win32;
using GalaSoft.MvvmLight.Messaging;
using ViewModelUtils;
using BoardClientLibrary;
using TelriVio;
using BoardUtilities.Globalization;
using System.Windows.Input;
using BoardToolbox.Controls;

namespace EvvaRex.BoardProcedures
{
    /// <summary>
    /// Interaction logic for ActionConfigurationWindow.xaml
    /// </summary>
    public partial class ActionConfigurationWindow : UserControl, System.ComponentModel.INotifyPropertyChanged, BoardBaseClasses.IBoardBaseWindow, IActionContainer
    {
        //all objects in this set are there to prevent leaking from their containing window
        readonly List<DataReaderFile> m_BatchFiles;
        readonly List<string> m_Capsules;
        readonly List<string> m_Users;
        readonly Procedure m_Procedure;
        readonly ISimpleAction _persistentAction;
        
        public bool IsOfficeAddIn { get; set; }
        private Capsule m_CurrentCapsule;
        private DataReadProtocols m_DataReadProtocols;

        private static RibbonCommand m_ShowDelegatedUserCommand;
        public static RibbonCommand ShowDelegatedUserCommand
        {
            get
            {
                // The command is created lazily and shared by all instances of the panel, so the
                // F8 gesture is registered once.
                if (m_ShowDelegatedUserCommand == null)
                {
                    m_ShowDelegatedUserCommand = new RibbonCommand("ShowDelegatedUserCommand", typeof(ActionConfigurationWindow));

                    m_ShowDelegatedUserCommand.InputGestures.Add(new KeyGesture(Key.F8));
                }
                return m_ShowDelegatedUserCommand;
            }
        }

        private void ShowDelegatedUserCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The F8 gesture toggles a client-wide setting and persists it at once. It is not part
            // of the edited action and is not undone by Cancel.
            ClientSettings.Default.ShowWorkflow = !ClientSettings.Default.ShowWorkflow;
            ClientSettings.Default.Save(true);
        }

        public Visibility CanEnableRunAsAdministrator
        {
            get 
            {
                // Running as administrator is offered only when the database is read-only for the
                // user and the profile has no select right on it. Both conditions come from the
                // security settings of the currently selected database.
                if (BoardBaseClasses.BoardContext.Current.GetDbSecuritySettings(DatabaseName).DbAccessMode == BoardSharedStructures.Security.DatabaseAccessMode.ReadOnly &&
                    !BoardBaseClasses.BoardContext.Current.GetDbSecuritySettings(DatabaseName).HasSelectOnProfile)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed; 
            }
        }

        public Visibility ShowTryForceHBMPMode
        {
            get
            {
                // The force option is exposed only to users who have layout scripts shown in their
                // client settings.
                return ClientSettings.Default.ShowLayoutScript ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool HighPerformanceModeChecked
        {
            get
            {
                return TempAction is DataFlowAction && !((DataFlowAction)TempAction).BackCompatible;
            }
            set
            {
                // The action stores the inverse flag: high performance mode on means
                // BackCompatible false.
                if (TempAction is DataFlowAction)
                    ((DataFlowAction)TempAction).BackCompatible = !value;

                // Turning high performance mode off also clears the try-force option, since
                // forcing it makes no sense once the mode is off.
                if (!value && TempAction is DataFlowAction)
                    ((DataFlowAction)TempAction).TryForceHBMPMode = value;

                NotifyPropertyChanged("HighPerformanceModeChecked");
            }
        }

        private MessageBoxResponseActionEnum m_InteractiveGoto;
        public MessageBoxResponseActionEnum InteractiveGotoAction
        {
            get
            {
                return m_InteractiveGoto;
            }
            set
            {
                m_InteractiveGoto = value;
                NotifyPropertyChanged("InteractiveGotoAction");
            }
        }

        private bool m_InteractiveGetBack;
        public bool InteractiveIsChanged
        {
            get
            {
                return m_InteractiveIsChanged;
            }
            set
            {
                m_InteractiveIsChanged = value;
                NotifyPropertyChanged("InteractiveIsChanged");
            }
        }

        private bool m_InteractiveIsChanged;
        public bool InteractiveGetBack
        {
            get
            {
                return m_InteractiveGetBack;
            }
            set
            {
                m_InteractiveGetBack = value;
                NotifyPropertyChanged("InteractiveGetBack");
            }
        }

        public Capsule CurrentCapsule
        {
            get { return m_CurrentCapsule; }
            set
            {
                m_CurrentCapsule = value;
                NotifyPropertyChanged("CurrentCapsule");
                NotifyPropertyChanged("CurrentScreens");
            }
        }

        public ICollection<string> CurrentScreens
        {
            get
            {
                if (CurrentCapsule != null)
                {
                    var temp = new List<string>();
                    // The screen names are copied and sorted alphabetically for display. The Guid
                    // keys stay in ScreenList and are looked up again by name when a screen is
                    // chosen.
                    foreach (string screen in CurrentCapsule.ScreenList.Values)
                    {
                        temp.Add(screen);
                    }
                    temp.Sort();
                    return temp;
                }
                // Without a current capsule the screen combos get null and show nothing.
                return null;
            }
        }

        private void UpdateProcedureSelector()
        {
            var temp = TempAction as CallProcedureAction;
            if (temp != null && temp.ProcedureToExecute != null && ProcedureSelector != null)
            {
                var newProcedure = temp.ProcedureToExecute;
                ProcedureSelector.SelectedProcedureType = newProcedure.ProcedureType;
                // The database name is pushed only for database procedures. Other procedure types
                // are identified by the procedure alone.
                if (ProcedureSelector.SelectedProcedureType == ProcedureType.Database)
                {
                    ProcedureSelector.DatabaseName = newProcedure.DefaultDatabase;
                }

                ProcedureSelector.SelectedProcedure = newProcedure;
                // This writes the same instance back. Nothing changes unless the selector's
                // setters above replaced state on the action through events.
                temp.ProcedureToExecute = newProcedure;

            }
        }

        private void ProcedureSelector_NewProcedureSelected(CoreProcedure cp)
        {
            var temp = TempAction as CallProcedureAction;
            if (temp != null)
            {
                temp.ProcedureToExecute = cp;
            }

        }

        /// <summary>
        /// Get the procedure for building relevant lists of allowable functions in DF version <=2
        /// </summary>
        public Procedure Procedure { get { return m_Procedure; } }

        /// <summary>
        /// Gets the action on which we operate
        /// </summary>
        /// <remarks>
        /// This action is accessed when copying it from the window, to add it to the dropped action
        /// </remarks>
        public ISimpleAction PersistentAction { get { return _persistentAction; } }

        /// <summary>
        /// Gets whether or not an action has been copied and can be pasted
        /// </summary>
        public bool IsPasteActionEnabled
        {
            get { return BoardContext.Current.CopiedProcedureAction != null; }
        }

        /// <summary>
        /// Gets whether or not the expression of the data flow action is displayed
        /// </summary>
        public Visibility ExpressionDFVisibility
        {
            get
            {
                var temp = TempAction as DataFlowAction;
                // The expression line is shown only for a data flow action with a non-empty
                // expression. Any other action type hides it.
                if (temp == null || String.IsNullOrEmpty(temp.DataFlowLayout.Expression))
                    return Visibility.Collapsed;
                return Visibility.Visible;

            }

        }

        public bool EnableLoopOverAllMembers
        {
            get
            {
                var temp = TempAction as DataFlowAction;
                if (temp != null && temp.DataFlowLayout.Expression != null)
                {
                    // Looping over all members is offered only when the data flow expression
                    // refers to exactly one distinct block. For example, blocks with IDs A, A, A
                    // give true, while A, B give false. An expression with no blocks also gives
                    // false.
                    var blocks = Utils.GetBlocksFromAlgorithm(temp.DataFlowLayout, temp.DataFlowLayout.Expression);
                    Block firstBlock = null;
                    foreach (var block in blocks)
                    {
                        if (firstBlock == null)
                        {
                            firstBlock = block;
                        }
                        else if (firstBlock.ID != block.ID)
                        {
                            return false;
                        }
                    }
                    return (firstBlock != null);
                }
                return false;
            }
        }

        /// <summary>
        /// Copies the current action to the clipboard
        /// </summary>
        private void CopyAction_Click(object sender, RoutedEventArgs e)
        {
            // The live edited object is stored, not a copy, so later edits in this window show up
            // in the copied action too.
            BoardContext.Current.CopiedProcedureAction = TempAction;

            // The Paste button binds to a shared context value that has no change notification of
            // its own. The window has to raise it after storing the copy.
            NotifyPropertyChanged("IsPasteActionEnabled");
        }

        /// <summary>
        /// Replaces the current action by the new one, but do not change the order of the action.
        /// </summary>
        private void PasteAction_Click(object sender, RoutedEventArgs e)
        {
            // don't alter the unique identifier.
            var temp = TempAction.ID;

            // The shared copied action is cloned below, so each paste yields an object of its
            // own.
            var action = BoardContext.Current.CopiedProcedureAction;
            if (action == null)
                return;

            // Don't lose what you've specified.
            const string title = "Paste action";
            if (BoardMessageBox.Show("The current action will be replaced. Do you want to continue?", title, MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;

            // If the action database is different, assume we're pasting an action into another database's procedure.
            if (action.DatabaseName != this.DatabaseName)
            {
                if (m_Procedure.ProcedureType == ProcedureType.Object)
                    DatabaseName = action.DatabaseName;
                else
                {
                    BoardMessageBox.Show("The current action targets a different database.\nYou cannot do that on a database procedure.", title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }

            // Setting TempAction raises the full notification list and re-syncs the database from
            // the combo box. The combo box selection was just moved by the DatabaseName change
            // through its binding.
            TempAction = BoardUtilities.Cloner.XamlClone(action);
            TempAction.ID = temp;
            // The tab shown is chosen from the radio buttons of the new action type, so the user
            // sees the pasted action's settings.
            SelectTheTabWithActiveAction();
        }

        public List<string> Users { get { return m_Users; } }

        public List<string> Capsules { get { return m_Capsules; } }

        public List<Cube> Cubes { get { return DataDictionary.Cubes; } }

        public List<Cube> CubesWithVariations { get { return DataDictionary.CubesWithVariations; } }

        public List<DataReaderFile> BatchFiles { get { return m_BatchFiles; } }

        public List<string> GoToScreenCapsules
        {
            get
            {
                // The capsule list is copied so the reordering below does not touch the list owned
                // by the caller. The current capsule is moved or added to the front, so it appears
                // first without a duplicate.
                var gotoCapsules = new List<string>(m_Capsules);
                if (BoardContext.Current.CurrentCapsule != null)
                {
                    if (gotoCapsules.Contains(BoardContext.Current.CurrentCapsule.Path))
                    {
                        gotoCapsules.Remove(BoardContext.Current.CurrentCapsule.Path);
                    }
                    gotoCapsules.Insert(0, BoardContext.Current.CurrentCapsule.Path);
                }
                return gotoCapsules;
            }

        }

        public List<string> ProtocolList
        {
            get { return BoardServerInterface.BoardServerInterface.GetProtocolList(); }
        }

        public List<string> FilesToLoad
        {
            get { return BoardServerInterface.BoardServerInterface.GetValetRemoteFiles(); }

        }

        public string ValetFileToLoad
        {
            get
            {
                if (TempAction is ExecuteValetAction)
                {
                    return ((ExecuteValetAction)TempAction).FileToLoad;
                }
                return null;

            }
            set
            {
                if (TempAction is ExecuteValetAction)
                {
                    ((ExecuteValetAction)TempAction).FileToLoad = value;
                }
            }
        }

        public string ValetProtocolSelected
        {
            get
            {
                if (TempAction is ExecuteValetAction)
                {
                    return ((ExecuteValetAction)TempAction).Protocol;
                }
                return null;

            }
            set
            {
                if (TempAction is ExecuteValetAction)
                {
                    ((ExecuteValetAction)TempAction).Protocol = value;
                }
            }
        }

        private ISimpleAction _tempAction;
        public ISimpleAction TempAction
        {
            get { return _tempAction; }
            set
            {
                // A null value is ignored, so TempAction never goes back to null once it has been
                // set. Every getter that reads TempAction.DatabaseName relies on this.
                if (value != null)
                {
                    _tempAction = value;
                    DataContext = TempAction;

                    //Ensure the action we're editing targets the correct database,
                    //which won't be true if we're pasting an action into another database's procedure.
                    //The preferred, however slower, approach would be to rebuild the UI each time decieded
                    //that the database corresponding to the pasted action doesn't match the controls.
                    if (_availableDatabases != null && _availableDatabases.SelectedItem != null)
                    {
                        TempAction.DatabaseName = (string) _availableDatabases.SelectedItem;     
                    }

                    //Reinitialize things that shouldn't permeate actions while editing them
                    m_DataReadProtocols = null;

                    InteractiveGotoAction = MessageBoxResponseActionEnum.DoNothing;
                    InteractiveGetBack = false;

                    //Manage the screen that are named after the action members.  Tiresome things, but typo-prone.
                    NotifyPropertyChanged("TempAction");
                    NotifyPropertyChanged("Detail");
                    NotifyPropertyChanged("IfStatement");
                    NotifyPropertyChanged("CubeParameterForSelectEntityBasedOnCubeAction");
                    NotifyPropertyChanged("CubeParameterForCubeAlignAction");
                    NotifyPropertyChanged("CubeParameterForClearCubeAction");
                    NotifyPropertyChanged("EntityParameterForSelectAction");
                    NotifyPropertyChanged("EntityParameterForSelectEntityBasedOnCubeAction");
                    NotifyPropertyChanged("EntityParameterForResetEntityAction");
                    NotifyPropertyChanged("EntityParameterForResetTreeEntityAction");
                    NotifyPropertyChanged("BasedOnCubesSource");
                    NotifyPropertyChanged("EntityParameterForClearEntityAction");
                    NotifyPropertyChanged("EntityParameterForDataMartAction");
                    NotifyPropertyChanged("SelectedASCIIDataReader");
                    NotifyPropertyChanged("SelectedSQLDataReader");
                    NotifyPropertyChanged("SelectedSAPDataReader");
                    NotifyPropertyChanged("SelectedDataReaderFile");
                    NotifyPropertyChanged("SelectedDataReaderNewFile");
                    NotifyPropertyChanged("DataDictionary");
                    NotifyPropertyChanged("SelectedMdxCube");
                    NotifyPropertyChanged("ProcedureExecutionSide");
                    NotifyPropertyChanged("SelectedGoToScreen");
                    NotifyPropertyChanged("SelectedBroadcastingScreen");
                    NotifyPropertyChanged("Dataviews");
                    NotifyPropertyChanged("ScreenLayouts");
                    NotifyPropertyChanged("SelectedDataView");
                    NotifyPropertyChanged("DataviewBlocks");
                    NotifyPropertyChanged("SelectedDWEmailBlock");
                    NotifyPropertyChanged("SelectedGoToCapsule");
                    NotifyPropertyChanged("SelectedGoToScreenCapsule");
                    NotifyPropertyChanged("SelectedBatchFile");
                    NotifyPropertyChanged("CurrentSavedSelections");
                    NotifyPropertyChanged("FilePath");
                    NotifyPropertyChanged("DirectoryPath");
                    NotifyPropertyChanged("UseSelectedEntity");
                    NotifyPropertyChanged("PrintFile");
                    NotifyPropertyChanged("SaveFile");
                    NotifyPropertyChanged("ApplyDataSelection");
                    NotifyPropertyChanged("EnableLoopOverAllMembers");
                    NotifyPropertyChanged("CustomString");
                    NotifyPropertyChanged("NexelConfigurations");
                    NotifyPropertyChanged("SelectedNexelConfiguration");
                    NotifyPropertyChanged("ExpressionDFVisibility");
                    NotifyPropertyChanged("HighPerformanceModeChecked");
                    // The extract-related names are raised in a separate method because the
                    // DatabaseName setter also needs them.
                    NotifyExtract();

                    // The procedure selector is a control, not a binding, so it has to be pushed
                    // the new CallProcedureAction target explicitly.
                    UpdateProcedureSelector();
                }
            }
        }

        /// <summary>
        /// Notifies the changes of the properties used by the extract actions
        /// </summary>
        private void NotifyExtract()
        {
            NotifyPropertyChanged("SelectedExtractEntity");
            NotifyPropertyChanged("SelectedExtractCube");
            NotifyPropertyChanged("ExtractCubeVersions");
            NotifyPropertyChanged("ExtractOutputFile");
            NotifyPropertyChanged("SelectedExtractCubeVersion");
            NotifyPropertyChanged("Trees");
            NotifyPropertyChanged("SelectedExtractTree");
        }
        
        /// <summary>
        /// Provides DataDictionary information about the current database
        /// </summary>
        public DataDictionary DataDictionary { get { return BoardContext.Current.GetDataDictionary(DatabaseName); } }

        /// <summary>
        /// Groups entities in the database by their assigned group.
        /// </summary>
        public System.ComponentModel.ICollectionView EntitiesGroupsList
        {
            get
            {
                // GetDefaultView returns one shared view per source collection, so the group and
                // sort descriptions are added only when missing. Otherwise every read of this
                // property would stack another grouping level on the same list.
                var view = System.Windows.Data.CollectionViewSource.GetDefaultView(DataDictionary.Entities_NormalAll);
                if (view.GroupDescriptions.OfType<System.Windows.Data.PropertyGroupDescription>().Count(x => x.PropertyName == "AssignedGroup") == 0)
                {
                    view.GroupDescriptions.Add(new System.Windows.Data.PropertyGroupDescription("AssignedGroup"));
                }
                if (view.SortDescriptions.Count(x => x.PropertyName == "AssignedPosition") == 0)
                {
                    view.SortDescriptions.Add(new System.ComponentModel.SortDescription("AssignedPosition", System.ComponentModel.ListSortDirection.Ascending));
                }
                return view;
            }
        }

        /// <summary>
        /// Gets list of beam scenarios
        /// </summary>
        public List<BeamScenarioModel> BeamScenarios
        {
            get { return BoardSharedStructures.ServiceLocator.BoardServerService.GetBeamScenarios(DatabaseName); }
        }

        public List<BeamClusteringModel> BeamClusterings
        {
            get { return BoardSharedStructures.ServiceLocator.BoardServerService.GetBeamClusterings(DatabaseName); }
        }
        
        /// <summary>
        /// Gets and sets the database name this action was configured to target
        /// </summary>
        public string DatabaseName
        {
            get { return TempAction.DatabaseName; }
            set
            {
                //If we're trying to switch databases in a way we allow, prepare for our new reign.
                if(value != TempAction.DatabaseName && value != null)
                {
                    // Once the edited clone has been replaced, a database switch discards the
                    // current settings in favour of an empty PlaceholderAction. Settings tied to
                    // cubes, entities and readers of the old database would not resolve against
                    // the new data dictionary. The constructor sets the database on the clone
                    // directly, so the action is kept.
                    if (TempAction != _persistentAction)
                    {
                        TempAction = new PlaceholderAction();
                    }
                    // This assignment goes to the object that is current after the possible swap
                    // above. Either the placeholder or the persistent action is retargeted.
                    TempAction.DatabaseName = value;
                    //Reinitialize things that shouldn't permeate actions while editing them, or that vary with the database we're targetting
                    m_DataReadProtocols = null;

                    NotifyPropertyChanged("DatabaseName");
                    NotifyPropertyChanged("DataDictionary");
                    NotifyPropertyChanged("Cubes");
                    NotifyPropertyChanged("EntitiesGroupsList");
                    NotifyPropertyChanged("SQLDataReaders");
                    NotifyPropertyChanged("SAPDataReaders");
                    NotifyPropertyChanged("ConnectorDataReaders");
                    NotifyPropertyChanged("ASCIIDataReaders");
                    NotifyPropertyChanged("EntityParameterForSelectAction");
                    NotifyPropertyChanged("EntityParameterForSelectEntityBasedOnCubeAction");
                    NotifyPropertyChanged("EntityParameterForResetEntityAction");
                    NotifyPropertyChanged("EntityParameterForResetTreeEntityAction");
                    NotifyPropertyChanged("BasedOnCubesSource");
                    NotifyPropertyChanged("EntityParameterForClearEntityAction");
                    NotifyPropertyChanged("EntityParameterForDataMartAction");
                    NotifyPropertyChanged("CubeParameterForSelectEntityBasedOnCubeAction");
                    NotifyPropertyChanged("CubeParameterForCubeAlignAction");
                    NotifyPropertyChanged("CubeParameterForClearCubeAction");
                    NotifyPropertyChanged("SelectedMdxCube");
                    NotifyExtract();
                    NotifyPropertyChanged("SelectedSQLDataReader");
                    NotifyPropertyChanged("SelectedASCIIDataReader");
                    NotifyPropertyChanged("SelectedSAPDataReader");
                    NotifyPropertyChanged("EnableLoopOverAllMembers");
                    _nexelConfigurations = null;
                    NotifyPropertyChanged("NexelConfigurations");
                    NotifyPropertyChanged("SelectedNexelConfiguration");
                    // The combo boxes are refreshed as well as notified, because the protocol
                    // objects stay the same instances once fetched. The displayed items would not
                    // re-evaluate from the property change alone.
                    if (ASCIIComboBox != null)
                    {
                        ASCIIComboBox.Items.Refresh();
                    }
                    if (SQLComboBox != null)
                    {
                        SQLComboBox.Items.Refresh();
                    }
                    if (SAPComboBox != null)
                    {
                        SAPComboBox.Items.Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// returns the window's SaveButton
        /// </summary>
        public Button SaveButton { get { return _saveButton; } }

        /// <summary>
        /// returns the window's CancelButton
        /// </summary>
        public Button CancelButton { get { return _cancelButton; } }

        public ProcedureExecutionSide ProcedureExecutionSide
        {
            get
            {
                return TempAction.GetProcedureExecutionSide();
            }
        }

        /// <summary>
        /// returns a string about the default backup directory, to help in displaying it
        /// </summary>
        public string DefaultBackupDirectory
        {
            get
            {
                if (!String.IsNullOrEmpty(BoardContext.Current.BackupDirectory))
                {
                    return String.Format(Localize.Me("Default backup directory: {0}"), BoardContext.Current.BackupDirectory);
                }
                return Localize.Me("Default backup directory: [Board path]\\Database\\_Backup");
            }
        }

        /// <summary>
        /// Gets the collection of datareaders that current database supports
        /// </summary>
        public DataReadProtocols MixedDataReaders
        {
            get
            {
                // The protocols are fetched from the server once per database and cached. The
                // cache is cleared whenever TempAction or DatabaseName changes. The "all files"
                // entry is inserted only at fetch time, so it is never added twice to the same
                // objects.
                if (m_DataReadProtocols == null)
                {
                    m_DataReadProtocols = BoardServerInterface.BoardServerInterface.DataReader_GetProtocols(DatabaseName, false);
                    AddAllToFileSelection(m_DataReadProtocols.AsciiProtocols);
                }

                return m_DataReadProtocols;
            }
        }

        /// <summary>
        /// An entry named by READALLFILES is placed first in each reader's file list, so "all
        /// files" is always the first choice.
        /// </summary>
        private static void AddAllToFileSelection(IEnumerable<AsciiDataReadProtocol> protocols)
        {
            foreach (AsciiDataReadProtocol protocol in protocols)
            {
                protocol.Files.Insert(0, new DataReaderFile(AsciiDataReadProtocol.READALLFILES));
            }
        }

        /// <summary>
        /// Gets a list of available SQL datareaders
        /// </summary>
        public IEnumerable<ODBCDataReadProtocol> SQLDataReaders { get { return MixedDataReaders.SortedODBCProtocols; } }

        /// <summary>
        /// Gets a list of available SAP datareaders
        /// </summary>
        public IEnumerable<AsciiDataReadProtocol> SAPDataReaders { get { return MixedDataReaders.SortedSAPProtocols; } }

        /// <summary>
        /// Gets a list of available connector datareaders
        /// </summary>
        public IEnumerable<AsciiDataReadProtocol> ConnectorDataReaders { get { return MixedDataReaders.SortedConnectorProtocols; } }

        /// <summary>
        /// Gets a list of available ASCII datareaders
        /// </summary>
        public IEnumerable<AsciiDataReadProtocol> ASCIIDataReaders { get { return MixedDataReaders.SortedAsciiProtocols; } }

        /// <summary>
        /// Gets, or sets the directory path, used by broadcast
        /// </summary>
        public string DirectoryPath
        {
            get
            {
                if (TempAction is BroadcastingAction)
                {
                    return ((BroadcastingAction)TempAction).FilePath;
                }
                return null;
            }
            set
            {
                if (TempAction is BroadcastingAction)
                {
                    ((BroadcastingAction)TempAction).FilePath = value;
                }
                NotifyPropertyChanged("DirectoryPath");
            }
        }

        /// <summary>
        /// Gets, or sets the file path, used by print and export
        /// </summary>
        public string FilePath
        {
            get
            {
                // The checks run in order, and the first type that matches decides which FilePath
                // is used.
                if (TempAction is AbstractExportAction)
                {
                    return ((AbstractExportAction)TempAction).FilePath;
                }
                if (TempAction is LayoutExportAction)
                {
                    return ((LayoutExportAction)TempAction).FilePath;
                }
                if (TempAction is RefreshOfficeFilesAction)
                {
                    return ((RefreshOfficeFilesAction)TempAction).FilePath;
                }
                if (TempAction is WriteInLogAction)
                {
                    return ((WriteInLogAction)TempAction).FilePath;
                }
                if (TempAction is CompareFileAction)
                {
                    return ((CompareFileAction)TempAction).FilePath;
                }
                return null;
            }
            set
            {
                // For export actions a null path is ignored. For the other file actions null is
                // stored as given.
                if (TempAction is AbstractExportAction && value != null)
                {
                    ((AbstractExportAction)TempAction).FilePath = value;
                }
                else if (TempAction is LayoutExportAction)
                {
                    ((LayoutExportAction)TempAction).FilePath = value;
                }
                else if (TempAction is RefreshOfficeFilesAction)
                {
                    ((RefreshOfficeFilesAction)TempAction).FilePath = value;
                }
                else if (TempAction is WriteInLogAction)
                {
                    ((WriteInLogAction)TempAction).FilePath = value;
                }
                else if (TempAction is CompareFileAction)
                {
                    ((CompareFileAction)TempAction).FilePath = value;
                }
                NotifyPropertyChanged("FilePath");
            }
        }

        /// <summary>
        /// Gets, or sets the file to be first selected by the compare action  
        /// </summary>
        public string FilePath1
        {
            get
            {
                if (TempAction is CompareFileAction)
                {
                    return ((CompareFileAction)TempAction).FilePath1;
                }
                return null;
            }
            set
            {
                if (TempAction is CompareFileAction)
                {
                    ((CompareFileAction)TempAction).FilePath1 = value;
                }
                NotifyPropertyChanged("FilePath1");
            }
        }

        /// <summary>
        /// Gets, or sets the file to be compared with the first selected  
        /// </summary>
        public string FilePath2
        {
            get
            {
                if (TempAction is CompareFileAction)
                {
                    return ((CompareFileAction)TempAction).FilePath2;
                }
                return null;
            }
            set
            {
                if (TempAction is CompareFileAction)
                {
                    ((CompareFileAction)TempAction).FilePath2 = value;
                }
                NotifyPropertyChanged("FilePath2");
            }
        }

        /// <summary>
        /// Gets, or sets the string to be written in the Log File  
        /// </summary>
        public string CustomString
        {
            get
            {
                if (TempAction is WriteInLogAction)
                {
                    return ((WriteInLogAction)TempAction).CustomString;
                }
                return null;
            }
            set
            {
                if (TempAction is WriteInLogAction)
                {
                    ((WriteInLogAction)TempAction).CustomString = value;
                }
                NotifyPropertyChanged("CustomString");
            }
        }

        /// <summary>
        /// Gets, or sets wether or not the excel file should be printed after being refreshed.
        /// </summary>
        public bool PrintFile
        {
            get
            {
                return TempAction is RefreshOfficeFilesAction && ((RefreshOfficeFilesAction)TempAction).PrintFile;
            }
            set
            {
                if (TempAction is RefreshOfficeFilesAction)
                {
                    ((RefreshOfficeFilesAction)TempAction).PrintFile = value;
                }
                NotifyPropertyChanged("PrintFile");
            }
        }

        /// <summary>
        /// Gets, or sets wether or not the excel file should be saved after being refreshed.
        /// </summary>
        public bool SaveFile
        {
            get
            {
                return TempAction is RefreshOfficeFilesAction && ((RefreshOfficeFilesAction)TempAction).SaveFile;
            }
            set
            {
                if (TempAction is RefreshOfficeFilesAction)
                {
                    ((RefreshOfficeFilesAction)TempAction).SaveFile = value;
                }
                NotifyPropertyChanged("SaveFile");
            }
        }

        /// <summary>
        /// Gets, or sets wether or not the Office actions in the procedure will be warned about selection changes,
        /// and can then apply them to their spreadsheets as needed.
        /// </summary>
        public bool ApplyDataSelection
        {
            get
            {
                return TempAction is RefreshOfficeFilesAction && ((RefreshOfficeFilesAction)TempAction).ApplyDataSelection;
            }
            set
            {
                if (TempAction is RefreshOfficeFilesAction)
                {
                    ((RefreshOfficeFilesAction)TempAction).ApplyDataSelection = value;
                }
                NotifyPropertyChanged("ApplyDataSelection");
            }
        }

        public BoardPrintJobSettings PrintJobSettings
        {
            get
            {
                if (TempAction is AbstractPrintAction)
                {
                    return ((AbstractPrintAction)TempAction).PrintJobSettings;
                }

                return null;
            }
            set
            {
                if (TempAction is AbstractPrintAction)
                {
                    ((AbstractPrintAction)TempAction).PrintJobSettings = value;
                }
                NotifyPropertyChanged("PrintJobSettings");
            }
        }

        /// <summary>
        /// Gets wether or not the edited procedure is a database procedure
        /// </summary>
        public bool DatabaseProcedure
        {
            get
            {
                return Procedure.ProcedureType == ProcedureType.Database;
            }
        }

        /// <summary>
        /// Inits a new ActionConfigurationWindow, choosing what to edit (action content or configuration options) 
        /// accordingly to isReadOnly. It creates a temporary object being a copy of the state of the action to keep design logic.
        /// </summary>
        /// <param name="action">The action to edit</param>
        public ActionConfigurationWindow(ISimpleAction action, Procedure procedure, Capsule currentCapsule, List<string> users, List<string> capsules, List<DataReaderFile> batchFiles)
        {
            // Initialized is hooked before InitializeComponent runs, so the handler fires once the
            // XAML tree exists and can select the tab of the checked radio button. The handler
            // unhooks itself, so it runs once per instance.
            Initialized += ActionConfigurationWindow_Loaded;

            //Starts hooking things that shouldn't leak
            m_Users = users;
            // These lists are stored as given and are not copied. Their owner keeps them, and this
            // control only reads them, except where a copy is made locally, as in
            // GoToScreenCapsules and ConfigureUsersForDataMart.
            m_Capsules = capsules;
            m_Procedure = procedure;
            m_BatchFiles = batchFiles;

            //Starts configuring things that should immediately reflect on the configured action
            CurrentCapsule = currentCapsule;
            //Must set the DataContext first, because the databasename for placeholder action is actually refering to the target action
            //Setting the trempaction sets datacontext

            TempAction = BoardUtilities.Cloner.XamlClone(action);
            // The untouched action is kept for comparison: the DatabaseName setter only swaps in a
            // placeholder when the edited action is no longer this same instance. Because
            // TempAction was just set to a clone, that test is true from here on. A later database
            // change therefore replaces the clone with a new PlaceholderAction.
            _persistentAction = action;
            //Then only can the database name be changed.
            TempAction.DatabaseName = String.IsNullOrEmpty(action.DatabaseName) ? procedure.DefaultDatabase : action.DatabaseName;
            //Displays the initial content
            InitializeComponent();

            //This does not work in InitializeComponent because the initialization of the window combo box does not notify the binding src change
            _availableDatabases.SelectedItem = DatabaseName;

            //Configures content that needs to be fully loaded at this point
            ProcedureSelector.NewProcedureSelected += ProcedureSelector_NewProcedureSelected;
            // This runs again here because the call made inside the TempAction setter during
            // construction found ProcedureSelector still null and did nothing.
            UpdateProcedureSelector();           
            Width = 900;
            // Database procedures get a shorter panel: 700 instead of 740 device-independent
            // pixels. The width is fixed at 900 either way.
            Height = DatabaseProcedure ? 700 : 740;
        }

        private void ActionConfigurationWindow_Loaded(object sender, EventArgs e)
        {
            Initialized -= ActionConfigurationWindow_Loaded;
            SelectTheTabWithActiveAction();
        }

        /// <summary>
        /// This method walks the tabs in order and selects the first one holding a checked radio
        /// button, then stops. If none is checked, the selected tab is left unchanged.
        /// </summary>
        private void SelectTheTabWithActiveAction()
        {
            foreach (TabItem item in _ActionsTabControl.Items)
            {
                var radio = BoardClientUtils.FindLogicControl(item, typeof(RadioButton));
                foreach (RadioButton control in radio)
                {
                    // A null IsChecked, the indeterminate state, counts as unchecked.
                    if (control.IsChecked.GetValueOrDefault())
                    {
                        _ActionsTabControl.SelectedItem = BoardClientUtils.FindParent(control, typeof(TabItem));
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Gets, or sets when TempAction of type InteractiveSelectionAction, whether or not the currently selected entity should be used.
        /// </summary>
        public bool UseSelectedEntity
        {
            get
            {
                return TempAction is InteractiveSelectionAction && ((InteractiveSelectionAction)TempAction).UseSelectedEntity;
            }
            set
            {
                if (TempAction is InteractiveSelectionAction)
                {
                    ((InteractiveSelectionAction)TempAction).UseSelectedEntity = value;

                    // Turning off "use selected entity" also clears the stored entity, so the
                    // entity combo box is raised to show it empty.
                    if (!value)
                    {
                        ((InteractiveSelectionAction)TempAction).Entity = null;
                        NotifyPropertyChanged("EntityParameterForSelectAction");
                    }
                }
            }
        }

        /// <summary>
        /// Gets, or sets when TempAction of type InteractiveSelectionAction, the entity on which we must be activated
        /// </summary>
        public Entity EntityParameterForSelectAction
        {
            get
            {
                if (TempAction is InteractiveSelectionAction && ((InteractiveSelectionAction)TempAction).Entity != null)
                {
                    // The stored parameter keeps only the entity index. The live entity is
                    // resolved from the current data dictionary, so an entity missing there shows
                    // as null.
                    return DataDictionary.GetEntity(((InteractiveSelectionAction)TempAction).Entity.EntityIdx);
                }
                return null;
            }
            set
            {
                if (TempAction is InteractiveSelectionAction && value != null)
                {
                    ((InteractiveSelectionAction)TempAction).Entity = new Procedures.Interfaces.EntityParameter(value);
                }
            }
        }

        /// <summary>
        /// Gets, or sets when TempAction of type SelectEntityBasedOnCubeAction, the entity basis on which we must be activated
        /// </summary>
        public Entity EntityParameterForSelectEntityBasedOnCubeAction
        {
            get
            {
                if (TempAction is SelectEntityBasedOnCubeAction && ((SelectEntityBasedOnCubeAction)TempAction).Entity != null)
                {
                    return DataDictionary.GetEntity(((SelectEntityBasedOnCubeAction)TempAction).Entity.EntityIdx);
                }
                return null;
            }
            set
            {
                if (value != null && TempAction is SelectEntityBasedOnCubeAction)
                {
                    ((SelectEntityBasedOnCubeAction)TempAction).Entity = new Procedures.Interfaces.EntityParameter(value);
                    // The list of related cubes depends on the entity just chosen.
                    NotifyPropertyChanged("BasedOnCubesSource");
                }
            }

        }

        /// <summary>
        /// Gets, or sets when TempAction of type SelectEntityBasedOnCubeAction, the list of cubes that the user can base entity
        /// selection on, as a term of boundary.
        /// This list is refreshed each time the EntityParameterForSelectEntityBasedOnCubeAction is being updated,
        /// basically because the "are there values" algorithm needs the selected entity to actually verify that to make sens
        /// </summary>
        public System.ComponentModel.ICollectionView BasedOnCubesSource
        {
            // A new view with grouping and sorting is built on every read. That is acceptable
            // because the entity setter raises this property each time the entity changes. The
            // related cubes depend on the selected entity, so the list is empty (null) until an
            // entity is chosen.
            get
            {
                if (EntityParameterForSelectEntityBasedOnCubeAction != null)
                {
                    var cubes = BoardSilverlightSharedStructures.IDataDictionaryUtils.GetRelatedCubes(EntityParameterForSelectEntityBasedOnCubeAction, DataDictionary);
                    var view = System.Windows.Data.CollectionViewSource.GetDefaultView(cubes);
                    view.GroupDescriptions.Add(new System.Windows.Data.PropertyGroupDescription("AssignedGroup"));
                    view.SortDescriptions.Add(new System.ComponentModel.SortDescription("AssignedPosition", System.ComponentModel.ListSortDirection.Ascending));
                    return view;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets, or sets when TempAction of type SelectEntityBasedOnCubeAction, the cubes on which we must be activated
        /// </summary>
        public Cube CubeParameterForSelectEntityBasedOnCubeAction
        {
            get
            {
                if (TempAction is SelectEntityBasedOnCubeAction && ((SelectEntityBasedOnCubeAction)TempAction).Cube != null)
                {
                    // Cubes are resolved by name against the current database's dictionary.
                    return DataDictionary.GetCube(((SelectEntityBasedOnCubeAction)TempAction).Cube.CubeName);
                }
                return null;
            }
            set
            {
                if (TempAction is SelectEntityBasedOnCubeAction && value != null)
                {
                    ((SelectEntityBasedOnCubeAction)TempAction).Cube = new Procedures.Interfaces.CubeParameter(value);
                }
            }
        }

        /// <summary>
        /// Gets, or sets when TempAction of type CubeAlignAction, the cubes on which we must be activated
        /// </summary>
        public Cube CubeParameterForCubeAlignAction
        {
            get
            {
                var temp = TempAction as CubeAlignAction;
                if (temp != null && temp.Cube != null)
                {
                    return DataDictionary.GetCube(temp.Cube.CubeName);
                }
                return null;
            }
            set
            {
                if (TempAction as CubeAlignAction != null && value != null)
                {
                    ((CubeAlignAction)TempAction).Cube = new Procedures.Interfaces.CubeParameter(value);
                }
            }
        }

        /// <summary>
        /// Gets, or sets when TempAction of type ClearCubeAction, the cubes on which we must be activated
        /// </summary>
        public Cube CubeParameterForClearCubeAction
        {
            get
            {
                var temp = TempAction as ClearCubeAction;
                if (temp != null && temp.Cube != null)
                {
                    return DataDictionary.GetCube(temp.Cube.CubeName);
                }
                return null;
            }
            set
            {
                if (TempAction as ClearCubeAction != null && value != null)
                {
                    ((ClearCubeAction)TempAction).Cube = new Procedures.Interfaces.CubeParameter(value);
                }
            }
        }

        /// <summary>
        /// Gets, or sets when TempAction of type CreateDataMartAction, the entity on which we must be activated
        /// </summary>
        public Entity EntityParameterForDataMartAction
        {
            get
            {
                if (TempAction is CreateDataMartAction && ((CreateDataMartAction)TempAction).Entity != null)
                {
                    return DataDictionary.GetEntity(((CreateDataMartAction)TempAction).Entity.EntityIdx);
                }
                return null;
            }
            set
            {
                if (TempAction is CreateDataMartAction && value != null)
                {
                    ((CreateDataMartAction)TempAction).Entity = new Procedures.Interfaces.EntityParameter(value);
                }
            }
        }

        /// <summary>
        /// Gets, or sets when TempAction of type ClearEntityAction, the entity on which we must be activated
        /// </summary>
        public Entity EntityParameterForClearEntityAction
        {
            get
            {
                if (TempAction is ClearEntityAction && ((ClearEntityAction)TempAction).Entity != null)
                {
                    return DataDictionary.GetEntity(((ClearEntityAction)TempAction).Entity.EntityIdx);
                }
                return null;
            }
            set
            {
                if (TempAction is ClearEntityAction && value != null)
                {
                    ((ClearEntityAction)TempAction).Entity = new Procedures.Interfaces.EntityParameter(value);
                }
                NotifyPropertyChanged("EntityParameterForClearEntityAction");
            }
        }

        /// <summary>
        /// Gets, or sets when TempAction of type GoToScreenAction, the capsule on which we must be activated
        /// </summary>
        public string SelectedGoToScreenCapsule
        {
            get
            {
                if (TempAction is GoToScreenAction)
                {
                    // Reading this getter has side effects. It may load the stored capsule from
                    // the server and make it current, and it rewrites the action's CapsulePath
                    // with the current capsule's path. When the action has no path yet, it adopts
                    // the capsule the panel was opened with.
                    if (!String.IsNullOrEmpty(((GoToScreenAction)TempAction).CapsulePath))
                    {
                        SetNewCurrentCapsule(((GoToScreenAction)TempAction).CapsulePath);
                    }

                    if(CurrentCapsule != null)
                    {
                        ((GoToScreenAction)TempAction).CapsulePath = CurrentCapsule.Path;
                        return CurrentCapsule.Path;
                    }
                }
                // An empty string, not null, is returned when nothing applies, so the combo box
                // shows no selection instead of failing on null.
                return string.Empty;
            }
            set
            {
                if (TempAction is GoToScreenAction && value != null)
                {
                    SetNewCurrentCapsule(value);

                    ((GoToScreenAction)TempAction).CapsulePath = value;
                }
                NotifyPropertyChanged("SelectedGoToCapsule");
            }

        }

        private void SetNewCurrentCapsule(string value)
        {
            // The capsule is reloaded only when the requested path differs from the current one.
            // This keeps the many getter calls from hitting the server repeatedly.
            if (CurrentCapsule == null || (CurrentCapsule != null && CurrentCapsule.Path != value))
            {
                if (!String.IsNullOrEmpty(value))
                {
                    // A path that cannot be loaded leaves the previous capsule in place, so the
                    // screen lists keep showing that capsule's screens.
                    try
                    {
                        var temp = BoardServerInterface.BoardServerInterface.GetCapsule(value);
                        CurrentCapsule = temp;
                    }
                    catch
                    {
                        // Don't crash because capsule path not found!
                    }
                }
            }
        }

        /// <summary>
        /// Gets, or sets when TempAction of type GotoCapsuleAction, the capsule on which we must be activated
        /// </summary>
        public string SelectedGoToCapsule
        {
            get
            {
                if (TempAction is GoToCapsuleAction)
                {
                    return ((GoToCapsuleAction)TempAction).CapsulePath;
                }
                return string.Empty;
            }
            set
            {
                if (TempAction is GoToCapsuleAction && value != null)
                {
                    ((GoToCapsuleAction)TempAction).CapsulePath = value;
                }
                NotifyPropertyChanged("SelectedGoToCapsule");
            }
        }

        /// <summary>
        /// Gets, or sets when TempAction of type ServerCommandAction, the file on which we must be activated
        /// </summary>
        public DataReaderFile SelectedBatchFile
        {
            get
            {
                if (TempAction is ServerCommandAction)
                {
                    return ((ServerCommandAction)TempAction).File;

                }
                return null;
            }
            set
            {
                if (TempAction is ServerCommandAction && value != null)
                {
                    ((ServerCommandAction)TempAction).File = value;
                }
                NotifyPropertyChanged("SelectedBatchFile");
            }
        }

        private List<BoardUtilities.IBoardToolboxControlWithLayout> m_ScreenLayouts;
        public List<BoardUtilities.IBoardToolboxControlWithLayout> ScreenLayouts
        {
            get
            {
                if (SelectedGoToScreen != null)
                {
                    // The screen's whole designer tree is searched on every read. Only controls
                    // that carry a layout can be targets of a block selection.
                    var screen = BoardCapsuleManager.CapsuleManager.GetScreen(CurrentCapsule, SelectedGoToScreen);
                    m_ScreenLayouts = screen.PageDesigner.AllChildren.OfType<BoardUtilities.IBoardToolboxControlWithLayout>().Where(o => o.Layout != null).ToList();
                }
                else
                {
                    m_ScreenLayouts = null;
                }
                return m_ScreenLayouts;
            }
            set
            {
                m_ScreenLayouts = value;
                NotifyPropertyChanged("ScreenLayouts");
            }
        }

        private List<UIElement> m_dataviews;
        public List<UIElement> Dataviews
        {
            get
            {
                if (SelectedGoToScreen != null)
                {
                    var screen = BoardCapsuleManager.CapsuleManager.GetScreen(CurrentCapsule, SelectedGoToScreen);

                    // Controls are matched by full type name, so both the classic and the
                    // DevExpress grid data views qualify without a reference to their types.
                    m_dataviews = screen.PageDesigner.AllChildren.OfType<UIElement>().ToList().FindAll(x => x.GetType().ToString() == "BoardToolbox.Controls.DataViewControl"
                                                                            || x.GetType().ToString() == "BoardToolbox.Controls.DXGrid.DXDataViewControl");
                }
                else
                {
                    m_dataviews = null;
                }
                return m_dataviews;
            }
            set
            {
                m_dataviews = value;
                NotifyPropertyChanged("Dataviews");
            }
        }

        public IEnumerable<Block> DataviewBlocks
        {
            get
            {
                if (SelectedDataView != null && SelectedDataView.Layout != null)
                {
                    // The blocks are ordered by their data flow label for display.
                    return SelectedDataView.Layout.CoreLayout.Blocks.Values.ToList().OrderBy(b1 => b1.DataFlowLabel);
                }
                return null;
            }
        }

        /// <summary>
        /// Gets, or sets when TempAction of type BroadcastingAction, the delivery Manager block on which we must be activated
        /// </summary>
        public Block SelectedDWBlock
        {
            get
            {
                // A stored block ID is looked up through the indexer, which requires a selected
                // data view whose layout still contains that block.
                if (TempAction is BroadcastingAction && ((BroadcastingAction)TempAction).SelectedDWEmailBlockID != Guid.Empty)
                {
                    return SelectedDataView.Layout.CoreLayout.Blocks[((BroadcastingAction)TempAction).SelectedDWEmailBlockID];
                }
                else if (TempAction is BlockSelectionAction && ((BlockSelectionAction)TempAction).SelectionBlockID != Guid.Empty)
                {
                    return SelectedDataView.Layout.CoreLayout.Blocks[((BlockSelectionAction)TempAction).SelectionBlockID];
                }
                return null;
            }
            set
            {
                if (TempAction is BroadcastingAction)
                {
                    ((BroadcastingAction)TempAction).SelectedDWEmailBlockID = value != null ? value.ID : Guid.Empty;
                }
                else if (TempAction is BlockSelectionAction)
                {
                    ((BlockSelectionAction)TempAction).SelectionBlockID = value != null ? value.ID : Guid.Empty;
                }
                NotifyPropertyChanged("SelectedDWBlock");
            }
        }

        /// <summary>
        /// Gets, or sets when TempAction of type BroadcastingActionTXT, the delivery Manager block on which we must be activated
        /// </summary>
        public Block SelectedDwBodyBlock
        {
            get
            {
                // The body block of a TXT broadcasting action is tested first. A block-selection
                // action falls back to its single selection block, the same one SelectedDWBlock
                // uses.
                if (TempAction is BroadcastingActionTXT && ((BroadcastingActionTXT)TempAction).SelectedDwEmailBodyBlockId != Guid.Empty)
                {
                    return SelectedDataView.Layout.CoreLayout.Blocks[((BroadcastingActionTXT)TempAction).SelectedDwEmailBodyBlockId];
                }
                if (TempAction is BlockSelectionAction && ((BlockSelectionAction)TempAction).SelectionBlockID != Guid.Empty)
                {
                    return SelectedDataView.Layout.CoreLayout.Blocks[((BlockSelectionAction)TempAction).SelectionBlockID];
                }
                return null;
            }
            set
            {
                if (TempAction is BroadcastingActionTXT)
                {
                    ((BroadcastingActionTXT)TempAction).SelectedDwEmailBodyBlockId = value != null ? value.ID : Guid.Empty;
                }
                else if (TempAction is BlockSelectionAction)
                {
                    ((BlockSelectionAction)TempAction).SelectionBlockID = value != null ? value.ID : Guid.Empty;
                }
                NotifyPropertyChanged("SelectedDwBodyBlock");
            }
        }

        /// <summary>
        /// Gets, or sets when TempAction of type BroadcastingAction or BlockSelectionAction, the dataview on which we must be activated
        /// </summary>
        public IBoardToolboxControlWithLayout SelectedDataView
        {
            get
            {
                if (TempAction is BroadcastingAction && Dataviews != null)
                {
                    // The stored Guid is resolved against the current screen's data views. After a
                    // screen change the old ID may match nothing and yield null.
                    return (IBoardToolboxControlWithLayout)Dataviews.Find(x => ((IBoardToolboxControlWithLayout)x).ID == ((BroadcastingAction)TempAction).SelectedDataViewID);
                }
                if (TempAction is BlockSelectionAction && ScreenLayouts != null)
                {
                    return ScreenLayouts.Find(x => x.ID == ((BlockSelectionAction)TempAction).SelectedDataViewID);
                }
                return null;
            }
            set
            {
                if (TempAction is BroadcastingAction)
                {
                    ((BroadcastingAction)TempAction).SelectedDataViewID = value != null ? value.ID : Guid.Empty;
                }
                else if (TempAction is BlockSelectionAction)
                {
                    ((BlockSelectionAction)TempAction).SelectedDataViewID = value != null ? value.ID : Guid.Empty;
                }
                NotifyPropertyChanged("SelectedDataView");
                // The block list depends on the chosen data view, so it is raised together with
                // it.
                NotifyPropertyChanged("DataviewBlocks");
            }
        }

        /// <summary>
        /// Gets, or sets when TempAction of type GotoScreenAction, the screen on which we must be activated
        /// </summary>
        public string SelectedGoToScreen
        {
            get
            {
                if (CurrentCapsule != null && TempAction is GoToScreenAction)
                {
                    // The capsule stored on a go-to-screen action wins over the one the panel was
                    // opened with. The screen ID is then looked up in that capsule.
                    SetNewCurrentCapsule(((GoToScreenAction)TempAction).CapsulePath);

                    // Screens are matched by Guid key, so renaming a screen keeps the stored
                    // selection valid. An ID that is not found gives null, shown as no selection.
                    foreach (Guid key in CurrentCapsule.ScreenList.Keys)
                    {
                        if (((GoToScreenAction)TempAction).GoToScreenID == key)
                        {
                            return CurrentCapsule.ScreenList[key];
                        }
                    }
                }
                else if (CurrentCapsule != null && TempAction is BroadcastingAction)
                {
                    foreach (Guid key in CurrentCapsule.ScreenList.Keys)
                    {
                        if (((BroadcastingAction)TempAction).GoToScreenID == key)
                        {
                            return CurrentCapsule.ScreenList[key];
                        }
                    }

                }
                else if (CurrentCapsule != null && TempAction is BlockSelectionAction)
                {
                    foreach (Guid key in CurrentCapsule.ScreenList.Keys)
                    {
                        if (((BlockSelectionAction)TempAction).GoToScreenID == key)
                        {
                            return CurrentCapsule.ScreenList[key];
                        }
                    }

                }
                return null;
            }
            set
            {
                if (TempAction is GoToScreenAction && value != null)
                {
                    // For go-to-screen the screen name also becomes the action's Detail text, used
                    // as its summary.
                    TempAction.Detail = value;
                    // The name is mapped back to its Guid key. If two screens share a name, the
                    // last match in enumeration order wins.
                    foreach (string str in CurrentCapsule.ScreenList.Values)
                    {
                        if (str == value)
                        {
                            ((GoToScreenAction)TempAction).GoToScreenID = CurrentCapsule.ScreenList.GetKey(str);
                        }
                    }
                }
                else if (TempAction is BroadcastingAction && value != null)
                {
                    foreach (string str in CurrentCapsule.ScreenList.Values)
                    {
                        if (str == value)
                        {
                            ((BroadcastingAction)TempAction).GoToScreenID = CurrentCapsule.ScreenList.GetKey(str);
                        }
                    }
                }
                else if (TempAction is BlockSelectionAction && value != null)
                {
                    foreach (string str in CurrentCapsule.ScreenList.Values)
                    {
                        if (str == value)
                        {
                            ((BlockSelectionAction)TempAction).GoToScreenID = CurrentCapsule.ScreenList.GetKey(str);
                        }
                    }
                }
                // Dependent lists are raised because the data views and layouts are read from the
                // newly chosen screen.
                NotifyPropertyChanged("SelectedGoToScreen");
                NotifyPropertyChanged("Dataviews");
                NotifyPropertyChanged("ScreenLayouts");
                NotifyPropertyChanged("SelectedDataview");
            }

        }

        /// <summary>
        /// Gets, or sets when TempAction of type CreateASCIIFileAction or DataReadAction, the datareader on which we must be activated
        /// </summary>
        public AsciiDataReadProtocol SelectedASCIIDataReader
        {
            get
            {
                if (TempAction is ASCIIDataReaderAction)
                {
                    // A ProtocolIdx of 0 means no reader has been chosen yet.
                    if (((ASCIIDataReaderAction)TempAction).ProtocolIdx == 0)
                        return null;

                    // The stored index is resolved against the readers of the current database. An
                    // index missing there gives null, and the combo box shows nothing.
                    return ASCIIDataReaders.FirstOrDefault(dpr => dpr.Idx.Equals(((ASCIIDataReaderAction)TempAction).ProtocolIdx));
                  
                }
                return null;
            }
            set
            {
                if (TempAction is ASCIIDataReaderAction && value != null)
                {
                    ((ASCIIDataReaderAction)TempAction).ProtocolName = value.Title;
                    ((ASCIIDataReaderAction)TempAction).ProtocolIdx = value.Idx;

                    // For an HTTP reader the reader's URL is used as a starting path, but only
                    // when the user has not typed one. A path already entered is kept.
                    if (value.HTTPMode && String.IsNullOrEmpty(SelectedDataReaderNewFile))
                    {
                        SelectedDataReaderNewFile = value.URL;
                    }

                    NotifyPropertyChanged("SelectedASCIIDataReader");
                    // Changing the reader changes the file list, so the file selection and the
                    // typed path are raised too.
                    NotifyPropertyChanged("SelectedDataReaderFile");
                    NotifyPropertyChanged("SelectedDataReaderNewFile");
                }
            }
        }

        /// <summary>
        /// Gets, or sets when TempAction of type CreateSAPFileAction or DataReadSAPAction, the datareader on which we must be activated
        /// </summary>
        public DataReadProtocol SelectedSAPDataReader
        {
            get
            {
                if (TempAction is SAPDataReaderAction)
                {
                    if (((SAPDataReaderAction)TempAction).ProtocolIdx == 0)
                        return null;

                    foreach (var dpr in SAPDataReaders)
                    {
                        if (dpr.Idx.Equals(((SAPDataReaderAction)TempAction).ProtocolIdx))
                        {
                            return dpr;
                        }
                    }
                }
                return null;
            }
            set
            {
                if (TempAction is SAPDataReaderAction && value != null)
                {
                    ((SAPDataReaderAction)TempAction).ProtocolName = value.Title;
                    ((SAPDataReaderAction)TempAction).ProtocolIdx = value.Idx;
                    NotifyPropertyChanged("SelectedSAPDataReader");
                }
            }
        }

        /// <summary>
        /// Gets, or sets when TempAction of type BoardConnectorDataReaderAction, the datareader on which we must be activated
        /// </summary>
        public DataReadProtocol SelectedConnectorDataReader
        {
            get
            {
                var connectorAction = TempAction as BoardConnectorDataReaderAction;

                if (connectorAction == null || connectorAction.ProtocolIdx == 0)
                    return null;

                return ConnectorDataReaders.FirstOrDefault(dr => dr.Idx.Equals(connectorAction.ProtocolIdx));
               
            }
            set
            {
                var action = TempAction as BoardConnectorDataReaderAction;
                if (action == null || value == null)
                    return;

                action.ProtocolName = value.Title;
                action.ProtocolIdx = value.Idx;
                NotifyPropertyChanged("SelectedConnectorDataReader");
            }
        }

        /// <summary>
        /// Gets, or sets when TempAction of type CreateODBCFileAction or DataReadODBCAction, the datareader on which we must be activated
        /// </summary>
        public DataReadProtocol SelectedSQLDataReader
        {
            get
            {
                if (TempAction is SQLDataReaderAction)
                {
                    if (((SQLDataReaderAction)TempAction).ProtocolIdx == 0)
                        return null;

                    foreach (var dpr in SQLDataReaders)
                    {
                        if (dpr.Idx.Equals(((SQLDataReaderAction)TempAction).ProtocolIdx))
                        {
                            return dpr;
                        }
                    }
                }
                return null;
            }
            set
            {
                if (TempAction is SQLDataReaderAction && value != null)
                {
                    ((SQLDataReaderAction)TempAction).ProtocolName = value.Title;
                    ((SQLDataReaderAction)TempAction).ProtocolIdx = value.Idx;
                    NotifyPropertyChanged("SelectedSQLDataReader");
                }
            }
        }

        /// <summary>
        /// Gets, or sets the new HTTP path of an ASCII datareader. We have an extra variable because the default one <see cref="SelectedDataReaderFile"/> collide with a combobox in the UI and thus, cannot be altered by the user
        /// </summary>
        public string SelectedDataReaderNewFile
        {
            get
            {
                if (TempAction is ASCIIDataReaderAction)
                {
                    return ((ASCIIDataReaderAction)TempAction).NewPath;
                }
                return null;
            }
            set
            {
                if (TempAction is ASCIIDataReaderAction && value != null)
                {
                    ((ASCIIDataReaderAction)TempAction).NewPath = value;
                }
            }
        }

        /// <summary>
        /// Gets, or sets when TempAction of type CreateASCIIFileAction or DataReadAction, the file for that datareader on which we must be activated
        /// </summary>
        public DataReaderFile SelectedDataReaderFile
        {
            get
            {
                if (TempAction is ASCIIDataReaderAction && ((ASCIIDataReaderAction)TempAction).File != null)
                {
                    // The file stored on the action is matched by file name against the combo box
                    // items. The combo box then gets back one of its own instances and shows it as
                    // selected.
                    foreach (DataReaderFile dp in _dataReaderFilesComboBox.Items)
                    {
                        if (dp.FileName.Equals(((ASCIIDataReaderAction)TempAction).File.FileName))
                        {
                            return dp;
                        }
                    }
                }
                return null;
            }
            set
            {
                if (TempAction is ASCIIDataReaderAction && value != null)
                {
                    ((ASCIIDataReaderAction)TempAction).File = value;
                }
            }
        }

        /// <summary>
        /// Gets, or sets when TempAction of type ExtractEntityAction, the entity on which we must be activated
        /// </summary>
        public Entity SelectedExtractEntity
        {
            get
            {
                if (TempAction is ExtractEntityAction && ((ExtractEntityAction)TempAction).Entity != null)
                {
                    return DataDictionary.GetEntity(((ExtractEntityAction)TempAction).Entity.EntityIdx);
                }
                return null;
            }
            set
            {
                if (TempAction is ExtractEntityAction && value != null)
                {
                    ((ExtractEntityAction)TempAction).Entity = new Procedures.Interfaces.EntityParameter(value);
                    NotifyPropertyChanged("ExtractOutputFile");
                }
            }
        }

        /// <summary>
        /// Gets, or sets when TempAction of type ExtractCubeAction, the cube on which we must be activated
        /// </summary>
        public Cube SelectedExtractCube
        {
            get
            {
                if (TempAction is ExtractCubeAction && ((ExtractCubeAction)TempAction).Cube != null)
                {
                    return DataDictionary.GetCube(((ExtractCubeAction)TempAction).Cube.CubeName);
                }
                return null;
            }
            set
            {
                var temp = TempAction as ExtractCubeAction;
                if (temp != null && value != null)
                {
                    temp.Cube = new Procedures.Interfaces.CubeParameter(value);
                    // A new cube changes the list of versions and possibly the output name, so
                    // those dependants are raised.
                    NotifyPropertyChanged("ExtractCubeVersions");
                    NotifyPropertyChanged("SelectedExtractCubeVersion");
                    NotifyPropertyChanged("ExtractOutputFile");
                }
            }
        }

        /// <summary>
        /// Gets all the available selections with their names that will be populated in their resulting combobox in the UI.
        /// </summary>
        public List<string> CurrentSavedSelections
        {
            get
            {
                var temps = new List<string>();
                // The list of saved selection names is gathered from every
                // SaveCurrentSelectionAction in every group of the procedure, in procedure order.
                // Duplicate names are kept.
                foreach (var group in Procedure.AdvancedObservableDataModel.ObservableDataModel)
                {
                    foreach (var action in group.ObservableCollection)
                    {
                        if (action is SaveCurrentSelectionAction)
                        {
                            temps.Add(((SaveCurrentSelectionAction)action).SaveName);
                        }
                    }
                }
                return temps;
            }
        }

        /// <summary>
        /// Gets all the cube with dimensions values stored as string, in order to feed the extract UI <see cref="ExtractCubeAction"/>. 
        /// </summary>
        public List<string> ExtractCubeVersions
        {
            get
            {
                if (DataDictionary != null && SelectedExtractCube != null)
                {
                    return DataDictionary.CubeVersionsToString(SelectedExtractCube);
                }
                return new List<string>();
            }
        }

        /// <summary>
        /// Gets, or sets when TempAction of type ExtractCubeAction, the version of the cube on which we must be activated
        /// </summary>
        public string SelectedExtractCubeVersion
        {
            get
            {
                // The stored version number is shown only if the selected cube still has it.
                // Otherwise null is shown.
                if (TempAction is ExtractCubeAction && DataDictionary != null && SelectedExtractCube != null && SelectedExtractCube.Version.Contains(((ExtractCubeAction)TempAction).Version))
                {
                    return DataDictionary.CubeDimensionsToString(SelectedExtractCube.ExtractVersion(((ExtractCubeAction)TempAction).Version));
                }
                return null;
            }
            set
            {
                if (TempAction is ExtractCubeAction)
                {
                    // A null selection stores version 0.
                    if (value != null)
                    {
                        ((ExtractCubeAction)TempAction).Version = DataDictionary.CubeVersionFromString(SelectedExtractCube, value).VersionNumber;
                    }
                    else
                    {
                        ((ExtractCubeAction)TempAction).Version = 0;
                    }
                }
                NotifyPropertyChanged("ExtractOutputFile");
            }
        }

        /// <summary>
        /// Gets information about the trees used in DB Manager, so that it appears in the UI among other trees.
        /// </summary>
        public List<Entity> Trees
        {
            get
            {
                if (DataDictionary != null)
                {
                    return DataDictionary.TreesForDBManager;
                }
                return new List<Entity>();
            }
        }

        private Entity AllEntity
        {
            get
            {
                // A synthetic entity with index 0 named "ALL" stands for every tree. A new
                // instance is built on each read.
                return new Entity(0, Localize.Me("ALL"), 0, 0, 0, 0, SortByEnum.SortByNumberAsc, DisplayEnum.Sum, false, true, true, true, 0, 0, 0, 0, 0.0f, 0, 0, false, String.Empty, false, false, String.Empty);
            }
        }

        /// <summary>
        /// Gets information about the trees used in DB Manager, so that it appears in the UI among other trees.
        /// </summary>
        public List<Entity> TreesWithAll
        {
            get
            {
                var temp = new List<Entity>();
                temp.Add(AllEntity);
                if (DataDictionary != null)
                {
                    temp.AddRange(DataDictionary.TreesForDBManager);
                    return temp;
                }
                // Without a data dictionary the list returned is empty, not just "ALL".
                return new List<Entity>();
            }
        }

        /// <summary>
        /// Gets, or sets when TempAction of type ExtractTreeAction, the entity on which we must be activated
        /// </summary>
        public Entity SelectedExtractTree
        {
            get
            {
                if (TempAction is ExtractTreeAction && ((ExtractTreeAction)TempAction).Entity != null)
                {
                    return DataDictionary.GetEntity(((ExtractTreeAction)TempAction).Entity.EntityIdx);
                }
                return null;
            }
            set
            {
                if (TempAction is ExtractTreeAction)
                {
                    ((ExtractTreeAction)TempAction).Entity = new Procedures.Interfaces.EntityParameter(value);
                    NotifyPropertyChanged("ExtractOutputFile");
                }
            }
        }

        /// <summary>
        ///  Gets, or sets when TempAction of type AbstractExtractAction, the full path of the file in which we must extract
        /// </summary>
        public string ExtractOutputFile
        {
            get
            {
                if (TempAction is AbstractExtractAction)
                {
                    return ((AbstractExtractAction)TempAction).OutputFile;
                }
                return null;
            }
            set
            {
                if (TempAction is AbstractExtractAction)
                {
                    ((AbstractExtractAction)TempAction).OutputFile = value;
                    NotifyPropertyChanged("ExtractOutputFile");
                }
            }
        }

        /// <summary>
        /// Gets, or sets when TempAction of type ShowMessageAction, the icon that must be displayed in the message box
        /// </summary>
        public BoardMessageBoxImageEnum SelectedMessageBoxIcon
        {
            get
            {
                if (TempAction is ShowMessageAction)
                {
                    return ((ShowMessageAction)TempAction).MessageBoxImage;

                }
                return BoardMessageBoxImageEnum.None;
            }
            set
            {
                if (TempAction is ShowMessageAction)
                {
                    ((ShowMessageAction)TempAction).MessageBoxImage = value;
                }
            }
        }

        /// <summary>
        /// Gets, or sets when TempAction of type NormalizeTreeAction, the entity on which we must be activated
        /// </summary>
        public Entity SelectedNormalizeTree
        {
            get
            {
                if (TempAction is NormalizeTreeAction)
                {
                    // An entity index of 0, or no entity at all, means every tree, matching the
                    // synthetic ALL entry offered in TreesWithAll.
                    if (((NormalizeTreeAction)TempAction).Entity == null || ((NormalizeTreeAction)TempAction).Entity.EntityIdx == 0)
                    {
                        return AllEntity;
                    }
                    return DataDictionary.GetEntity(((NormalizeTreeAction)TempAction).Entity.EntityIdx);
                }
                return null;
            }
            set
            {
                if (TempAction is NormalizeTreeAction)
                {
                    ((NormalizeTreeAction)TempAction).Entity = new Procedures.Interfaces.EntityParameter(value);
                }
            }
        }

        /// <summary>
        /// Gets, or sets when TempAction of type GoToGroupAction, the number of iterations of the action on which we must be activated
        /// </summary>
        public int IterationParameterForGoToGroupAction
        {
            get
            {
                if (TempAction is GoToGroupAction)
                {
                    return ((GoToGroupAction)TempAction).Iterations;
                }
                // When the action is not a go-to-group action, 1 is reported as the iteration
                // count.
                return 1;
            }
            set
            {
                var temp = TempAction as GoToGroupAction;
                if (temp != null)
                {
                    temp.Iterations = value;
                }
            }
        }

        /// <summary>
        /// Gets, or sets when TempAction of type GoToGroupAction, the destination group  in the procedure on which we must be activated
        /// </summary>
        public ActionsGroup SelectedGroup
        {
            get
            {
                if (TempAction is GoToGroupAction)
                {
                    return Procedure.GetGroup(((GoToGroupAction)TempAction).GoToID);
                }
                return null;
            }
            set
            {
                var temp = TempAction as GoToGroupAction;
                if (temp != null)
                {
                    // Both the group description and its ID are stored. GetGroup resolves the
                    // group by ID when reading back.
                    temp.GroupName = value.Description;
                    temp.GoToID = value.ID;
                }
            }
        }

        /// <summary>
        /// Gets, or sets when TempAction of type ShowMessageAction, the group where the resulting "if" branch will go
        /// </summary>
        public ActionsGroup ShowMessageYesActionGroup
        {
            get
            {
                if (TempAction is ShowMessageAction)
                {
                    return Procedure.GetGroup(((ShowMessageAction)TempAction).YesActionGroup);
                }
                return null;
            }
            set
            {
                if (TempAction is ShowMessageAction)
                {
                    ((ShowMessageAction)TempAction).YesActionGroup = value.ID;
                }
            }
        }

        /// <summary>
        /// Gets, or sets when TempAction of type ShowMessageAction, the group where the resulting "else" branch will go
        /// </summary>
        public ActionsGroup ShowMessageNoActionGroup
        {
            get
            {
                if (TempAction is ShowMessageAction)
                {
                    return Procedure.GetGroup(((ShowMessageAction)TempAction).NoActionGroup);
                }
                return null;
            }
            set
            {
                if (TempAction is ShowMessageAction)
                {
                    ((ShowMessageAction)TempAction).NoActionGroup = value.ID;
                }
            }
        }

        /// <summary>
        /// Opens the configuration window of a selection action
        /// </summary>
        private void OpenSelectWindow_ButtonClick(object sender, RoutedEventArgs e)
        {
            // The select dialog opens only when the action's database is among those available and
            // the user's profile allows select. The filters chosen are written back only on OK, in
            // SelectionWindowClosed.
            if (TempAction is SelectionAction)
            {
                if (BoardContext.Current.AvailableDatabases.Contains(TempAction.DatabaseName))
                {
                    if (BoardContext.Current.DenySelect)
                    {
                        BoardMessageBox.Show("Your security profile does not allow this operation.", "Operation Denied", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }

                    var selectWindow = new BoardSelectionConfigurator.SelectionConfigurationWindow(false, ((SelectionAction)TempAction).Filters, TempAction.DatabaseName, null) { IsOfficeAddIn = IsOfficeAddIn };
                    var mWin = new BoardModalWindow(selectWindow, selectWindow.Button_Ok, selectWindow.Button_Cancel)
                    {
                        Title = Localize.Me("Select Configurator")
                    };

                    mWin.WindowClosed += SelectionWindowClosed;

                    // 668 by 700 is the dialog size. The last argument is passed the same way for
                    // the other large configurators.
                    mWin.ShowDialog(668, 700, true);
                }
                else
                {
                    BoardMessageBox.Show("This database does not exist.");
                }
            }
        }
        
        /// <summary>
        /// Handles the configuration window of a select action closing. It sets the temporary action if 
        /// users clicked on Ok to the selection filters chosen by the user. Else, it does nothing. 
        /// </summary>
        private void SelectionWindowClosed(object sender, DialogCloseEventArgs args)
        {
            if (TempAction is SelectionAction)
            {
                // Only OK copies the filters and rebuilds the summary text, so Cancel leaves the
                // action unchanged.
                if (args.ClickedClosingButton == ((BoardSelectionConfigurator.SelectionConfigurationWindow)args.DialogContent).Button_Ok)
                {
                    ((SelectionAction)TempAction).Filters = ((BoardSelectionConfigurator.SelectionConfigurationWindow)args.DialogContent).ClientFilters;
                    ((SelectionAction)TempAction).UpdateSelectText();
                }
            }
        }

        /// <summary>
        /// Opens the configuration window of an if then else action
        /// </summary>
        private void OpenIfThenElseConfigurationWindow(object sender, RoutedEventArgs e)
        {
            if (TempAction is IfThenElseAction)
            {
                // Creation of the ifthen else configuration window
                var ifThenElseConfigurationWindow = new IfThenElseWindow((IfThenElseAction)TempAction, Procedure) { IsOfficeAddIn = IsOfficeAddIn };

                // Creation of the modal window in which we display the ifthenelse configuration window
                var mWin = new BoardModalWindow(ifThenElseConfigurationWindow, ifThenElseConfigurationWindow.OkButton, ifThenElseConfigurationWindow.CancelButton)
                {
                    Title = Localize.Me("If Then Else Configuration Window")
                };

                // On close of the modal configuration window, update the temporary ifthenelse action and
                // the header
                mWin.WindowClosed += IfThenElse_WindowClosed;

                mWin.ShowDialog();
            }
        }

        /// <summary>
        /// Handles the configuration window of an if then else action closing. It sets the temporary action if
        /// users clicked on Ok to the if then else configuration that the user choosed 
        /// </summary>
        private void IfThenElse_WindowClosed(object sender, DialogCloseEventArgs args)
        {
            if (args.ClickedClosingButton == ((IfThenElseWindow)args.DialogContent).OkButton)
            {
                var ifThenElseConfigurationWindow = (IfThenElseWindow)args.DialogContent;
                // The action returned by the sub-window replaces the current one. Its summary is
                // rebuilt first, because the TempAction setter does not rebuild it.
                ifThenElseConfigurationWindow.TempAction.Detail = ifThenElseConfigurationWindow.TempAction.RefreshActionDetail(Procedure, DataDictionary);
                this.TempAction = ifThenElseConfigurationWindow.TempAction;
            }
        }

        /// <summary>
        /// Opens the configuration window of a DataFlow action
        /// </summary>
        private void OpenDataFlowConfigurationWindow(object sender, RoutedEventArgs e)
        {
            var dataflowAction = TempAction as DataFlowAction;
            if (dataflowAction == null)
                return;

            // Layout editing depends on the user's profile. When it is denied the dialog never
            // opens.
            if (BoardContext.Current.DenyLayout)
            {
                BoardMessageBox.Show("Your security profile does not allow this operation.", "Operation Denied", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Creation of the dataflow footer
            var expressionFooter = new DataFlowExpressionControl();

            // Create and link the layout configuration window
            var layoutWindow = new BoardLayoutConfigurator.LayoutWindow(dataflowAction.DataFlowLayout, new ClientFilters(), expressionFooter);

            // Update the dataflow footer layout window link and its expression
            expressionFooter.Expression = dataflowAction.DataFlowLayout.Expression;
            // The footer starts from the layout's stored expression and target block. It is wired
            // to the layout window, so block changes reach the expression editor.
            expressionFooter.TargetBlock = dataflowAction.DataFlowLayout.GetBlockBasedOnLetter(dataflowAction.DataFlowLayout.TargetLetter);
            expressionFooter.SetHandlers(layoutWindow);

            // Exchange space with Add-In environment
            layoutWindow.IsOfficeAddIn = IsOfficeAddIn;

            // Creation of the modal window in which we display the layoutconfigurator
            var mWin = new BoardModalWindow(layoutWindow, layoutWindow.OkButton, layoutWindow.CancelButton, layoutWindow.ApplyButton)
            {
                Title = Localize.Me("Data Flow")
            };

            mWin.WindowClosed += DataFlow_WindowClosed;

            mWin.ShowDialog(850, 700, true);
        }

        /// <summary>
        /// Handles the configuration window of a data flow action closing. It sets the temporary dataflow action if
        /// users clicked on Ok to the dataflow configuration that the user choosed 
        /// </summary>
        private void DataFlow_WindowClosed(object sender, DialogCloseEventArgs args)
        {
            // OK and Apply both copy the edited layout, its expression and the target letter into
            // the action. Any other button discards them.
            if (args.ClickedClosingButton == ((BoardLayoutConfigurator.LayoutWindow)args.DialogContent).OkButton ||
                args.ClickedClosingButton == ((BoardLayoutConfigurator.LayoutWindow)args.DialogContent).ApplyButton)
            {
                var footer = (DataFlowExpressionControl)((BoardLayoutConfigurator.LayoutWindow)args.DialogContent).BlocksFooter;
                ((DataFlowAction)TempAction).DataFlowLayout = (DataFlowLayout)((BoardLayoutConfigurator.LayoutWindow)args.DialogContent).TempUserLayout;
                ((DataFlowAction)TempAction).DataFlowLayout.Expression = footer.Expression;
                if (footer.TargetBlock != null)
                {
                    ((DataFlowAction)TempAction).DataFlowLayout.TargetLetter = footer.TargetBlock.Letter;
                    // The summary has the form "target label = expression", for example "Margin =
                    // b1-b2".
                    TempAction.Detail = footer.TargetBlock.Label + " = " + footer.Expression;
                }
                // The footer handlers are removed before the layout window is disposed, so the
                // footer keeps no references to it.
                footer.RemoveHandlers((BoardLayoutConfigurator.LayoutWindow)args.DialogContent);

                NotifyPropertyChanged("TempAction");
            }
            // Loop over all members depends on the expression, so it is raised whichever way the
            // dialog closed.
            NotifyPropertyChanged("EnableLoopOverAllMembers");
            ((BoardLayoutConfigurator.LayoutWindow)args.DialogContent).Dispose();
        }

        /// <summary>
        ///  Launches a modal window on the Configuration of a Nexel Configuration Write Back action. 
        /// </summary>
        private void EditNexelConfigurationClick(object sender, RoutedEventArgs e)
        {
            var action = TempAction as NexelWriteBackAction;
            if (action == null)
                return;

            if (BoardContext.Current.DenyLayout)
            {
                BoardMessageBox.Show("Your security profile does not allow this operation.", "Operation Denied", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Nothing opens when the stored configuration name is not among the current database's
            // configurations.
            var nexelConfiguration = NexelConfigurations.FirstOrDefault(x => x.Name == action.ConfigurationName);
            if (nexelConfiguration == null)
                return;
            var layout = new DataViewLayout() { CoreLayout = nexelConfiguration.CoreLayout };

            // The configuration's layout is run on the server with all its blocks visible. The
            // result is then sent to the point-and-click window through the messenger, not opened
            // here.
            LayoutResponse response = BoardSharedStructures.ServiceLocator.BoardServerService.ExecuteLayout(layout.GetLayoutWithAllBlocksVisible(true).CoreLayout, nexelConfiguration.ClientFilters, String.Empty, Guid.Empty, String.Empty);
            Messenger.Default.Send(new ShowPointAndClickWindowMessage(action.ConfigurationName, layout, response, nexelConfiguration.ClientFilters));
 
        }

        /// <summary>
        /// Manages the <see cref="TempAction"/> property changed event
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Manages the NotifyPropertyChanged event
        /// </summary>
        /// <param name="info"></param>
        protected virtual void NotifyPropertyChanged(string info)
        {
            // The handler is null until some listener subscribes.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Simulates the execution of an action given its current state in the window.
        /// </summary>
        private void TestButton_Click(object sender, RoutedEventArgs e)
        {
            // The action is run with a null argument, as a test of its current settings.
            TempAction.Execute(null);
        }

        /// <summary>
        /// Configures the broadcasting action's message body
        /// </summary>
        private void BroadcastingMessageBody_Click(object sender, RoutedEventArgs e)
        {
            if (TempAction is BroadcastingAction)
            {
                var annotationWindow = new AnnotationWindow
                {
                    SerializedAnnotation = ((BroadcastingAction)TempAction).MessageBody
                };

                var okButton = new Button
                {
                    IsDefault = true,
                    Content = Localize.Me("OK"),
                    Margin =  new Thickness(5)
                };
                var cancelButton = new Button
                {
                    IsCancel = true,
                    Content = Localize.Me("Cancel"),
                    Margin = new Thickness(5)
                };

                annotationWindow.GetButtonsPlaceHolder().Children.Add(cancelButton);
                annotationWindow.GetButtonsPlaceHolder().Children.Add(okButton);

                var mWin = new BoardModalWindow(annotationWindow, okButton) { Title = Localize.Me("Message Body") };
                mWin.WindowClosed += mWin_ScreenAnnotationClosed;
                mWin.ShowDialog(600, 450);
            }
        }

        /// <summary>
        /// Resolves the configuration of the broadcasting action's message body
        /// </summary>
        private void mWin_ScreenAnnotationClosed(object sender, DialogCloseEventArgs args)
        {
            // Only a non-cancel button stores the edited message body (Cancel and the title bar's X leave no button).
            if (args.DialogContent is AnnotationWindow && args.ClickedClosingButton != null && !(args.ClickedClosingButton.IsCancel))
            {
                ((BroadcastingAction)TempAction).MessageBody = ((AnnotationWindow)args.DialogContent).SerializedAnnotation;
            }
        }

        /// <summary>
        /// Allows the user to browse for the directory to broadcast the files
        /// </summary>
        private void BroadcastingDirectory_Click(object sender, RoutedEventArgs e)
        {
            var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog
            {
                ShowNewFolderButton = true,
                SelectedPath = DirectoryPath
            };
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                DirectoryPath = folderBrowserDialog.SelectedPath;
            }
        }

        /// <summary>
        /// Allows the user to set the export file name for all export action
        /// </summary>
        private void ExportFileName_Click(object sender, RoutedEventArgs e)
        {

            // The save dialog filter depends on the export format. A format not listed here gets
            // an empty filter.
            var printFormat = ((AbstractPrintAction)TempAction).PrintType;

            string filter = String.Empty;
            if (printFormat == PrintType.Excel)
            {
                filter = ReportingUtilities.GetExcelDialogFilter(false);
            }

            else if (printFormat == PrintType.PowerPoint)
            {
                filter = ReportingUtilities.GetPowerPointDialogFilter(false);
            }
            else if (printFormat == PrintType.Word)
            {
                filter = ReportingUtilities.GetWordDialogFilter(false);
            }
            else if (printFormat == PrintType.RTF)
            {
                filter = ReportingUtilities.GetRTFDialogFilter();
            }

            var saveFileDialog = new SaveFileDialog { Filter = filter, FileName = FilePath };
            if (saveFileDialog.ShowDialog() == true)
            {
                FilePath = saveFileDialog.FileName;
            }
        }

        /// <summary>
        /// a convenient method to display a fileopen dialog, in the way that is consistent across the actionconfigurator.
        /// </summary>
        /// <param name="defaultExt"></param>
        /// <param name="filter"></param>
        /// <param name="originalFilePath"></param>
        /// <returns></returns>
        private static string ShowOpenFileDialog(string defaultExt, string filter, string originalFilePath)
        {
            var openFileDialog = new OpenFileDialog
            {
                CheckFileExists = true,
                CheckPathExists = true,
                DefaultExt = defaultExt,
                Filter = filter,
                FileName = System.IO.Path.GetFileName(originalFilePath)
            };
            if (openFileDialog.ShowDialog() == true)
            {
                return openFileDialog.FileName;
            }
            // When the dialog is cancelled the original path comes back, so the caller's
            // assignment leaves the value unchanged.
            return originalFilePath;
        }

        /// <summary>
        /// Allows the user to select the file name for the WriteInLogAction
        /// </summary>
        private void ChooseLogToWrite_Click(object sender, RoutedEventArgs e)
        {

            if ((TempAction is WriteInLogAction || TempAction is CompareFileAction))
            {
                FilePath = ShowOpenFileDialog(".txt", "Text Documents (*.txt) | *.txt", FilePath);
            }
        }

        private void ChooseFile1ToCompare_Click(object sender, RoutedEventArgs e)
        {
            if (TempAction is CompareFileAction)
            {
                FilePath1 = ShowOpenFileDialog(".*", "All Files (*.*) | *.*", FilePath1);
            }
        }

        private void ChooseFile2ToCompare_Click(object sender, RoutedEventArgs e)
        {
            if (TempAction is CompareFileAction)
            {
                FilePath2 = ShowOpenFileDialog(".*", "All Files (*.*) | *.*", FilePath2);
            }
        }

        /// <summary>
        /// Opens the Printer configuration window
        /// </summary>
        private void OpenPrintDialog_Click(object sender, RoutedEventArgs e)
        {
            // The action keeps the chosen settings only when the user confirms.
            var settings = PrintJobSettings ?? ClientSettings.Default.PrintSettings;
            if(ReportingUtilities.ConfigurePrinterSettings(out settings))
                PrintJobSettings = settings;

        }

        /// <summary>
        /// Clears the printer specific settings
        /// </summary>
        private void ClearPrinterSettings_Click(object sender, RoutedEventArgs e)
        {
            // A null value means the action has no printer settings of its own, which are then
            // taken from the client defaults.
            PrintJobSettings = null;
        }

        /// <summary>
        /// Configures the layout export to Excel
        /// </summary>
        private void ConfigureLayout4Export_Click(object sender, RoutedEventArgs e)
        {
            // A layout is created on first use, bound to the panel's current database.
            if (((LayoutExportAction)TempAction).CoreLayout == null)
            {
                ((LayoutExportAction)TempAction).CoreLayout = new CoreLayout { DatabaseName = this.DatabaseName };
            }

            var layoutWindow = new BoardLayoutConfigurator.LayoutWindow(new DataViewLayout { CoreLayout = ((LayoutExportAction)TempAction).CoreLayout }, null, true);
            var mWin = new BoardModalWindow(layoutWindow, layoutWindow.OkButton, layoutWindow.CancelButton, layoutWindow.ApplyButton);
            mWin.WindowClosed += ConfigureLayout4Export_WindowClosed;
            mWin.ShowDialog(850, 700, true);
        }

        private void ConfigureLayout4Export_WindowClosed(object sender, DialogCloseEventArgs e)
        {
            if (e.ClickedClosingButton == ((BoardLayoutConfigurator.LayoutWindow)e.DialogContent).OkButton ||
                e.ClickedClosingButton == ((BoardLayoutConfigurator.LayoutWindow)e.DialogContent).ApplyButton)
            {
                ((LayoutExportAction)TempAction).CoreLayout = ((BoardLayoutConfigurator.LayoutWindow)e.DialogContent).TempUserLayout.CoreLayout;
                // On OK or Apply the edited core layout replaces the action's one. The window is
                // disposed either way.
                NotifyPropertyChanged("TempAction");
            }
            ((BoardLayoutConfigurator.LayoutWindow)e.DialogContent).Dispose();
        }

        /// <summary>
        /// Sets the export ASCII file output name
        /// </summary>
        private void SetExtractOutputName_Click(object sender, RoutedEventArgs e)
        {
            var saveFileDialog = new SaveFileDialog
            {
                FileName = ExtractOutputFile,
                Filter = Localize.Me("All Files") + " (*.*) | *.*"
            };
            if (saveFileDialog.ShowDialog() == true)
            {
                ExtractOutputFile = saveFileDialog.FileName;
            }
        }

        /// <summary>
        /// Sets the text file name to write to
        /// </summary>
        private void SetTextFileOutputName_Click(object sender, RoutedEventArgs e)
        {
            var saveFileDialog = new SaveFileDialog
            {
                FileName = FilePath,
                Filter = Localize.Me("All Files") + " (*.*) | *.*"
            };
            if (saveFileDialog.ShowDialog() == true)
            {
                FilePath = saveFileDialog.FileName;
            }
        }

        /// <summary>
        /// Opens the configuration window for associating users to a datamart action
        /// </summary>
        private void ConfigureUsersForDataMart(object sender, RoutedEventArgs e)
        {
            if (TempAction is CreateDataMartAction)
            {
                // The user list is copied before sorting, so the caller's list keeps its order.
                var availableUsers = new List<string>(Users);
                availableUsers.Sort();

                var view = new SwappableStringListviews(availableUsers, ((CreateDataMartAction)TempAction).Users);
                var mWin = new BoardModalWindow(view, view.GetClosingButtons()) { Title = Localize.Me("Included Users") };
                mWin.WindowClosed += ConfigureUsersForDataMartClosed;
                mWin.ShowDialog();
            }
        }

        /// <summary>
        /// After configuring the users to associate to a datamart action, the action itself must be updated, which is done there.
        /// </summary>
        private void ConfigureUsersForDataMartClosed(object sender, DialogCloseEventArgs e)
        {
            ((BoardModalWindow)sender).WindowClosed -= ConfigureUsersForDataMartClosed;
            List<string> list = ((SwappableStringListviews)e.DialogContent).ReturnList;
            // A null list, as from a cancelled dialog, leaves the action's users unchanged.
            if (list != null)
            {
                ((CreateDataMartAction)TempAction).Users = list;
            }
        }

        private void ManageMessageIcon()
        {
            // An error icon is not allowed together with the notification style. Whichever change
            // makes the two meet, the notification flag is turned off again after the message.
            if ((TempAction is ShowMessageAction) && (((ShowMessageAction)TempAction).MessageBoxImage == BoardMessageBoxImageEnum.Error) && ((ShowMessageAction)TempAction).ShowAsNotification)
            {
                BoardMessageBox.Show("An Error message cannot be displayed as a notification");
                ((ShowMessageAction)TempAction).ShowAsNotification = false;
            }

        }
        private void MessageIcon_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ManageMessageIcon();
        }

        private void ShowAsNotificationCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            ManageMessageIcon();
        }

        private List<NexelConfiguration> _nexelConfigurations;
        public List<NexelConfiguration> NexelConfigurations
        {
            get
            {
                // The list is fetched once per database. The DatabaseName setter clears it so it
                // is fetched again.
                return _nexelConfigurations ?? (_nexelConfigurations = BoardSharedStructures.ServiceLocator.BoardServerService.GetNexelConfigurations(DatabaseName));
            }
        }

        /// <summary>
        /// Gets, or sets the configuration's name to be used for Nexel Data write back.
        /// </summary>
        public NexelConfiguration SelectedNexelConfiguration
        {
            get
            {
                if (TempAction is NexelWriteBackAction)
                {
                    return NexelConfigurations.FirstOrDefault(x => x.Name == ((NexelWriteBackAction)TempAction).ConfigurationName);
                }
                return null;
            }
            set
            {
                if (TempAction is NexelWriteBackAction && value != null)
                {
                    ((NexelWriteBackAction)TempAction).ConfigurationName = value.Name;
                }
                NotifyPropertyChanged("SelectedNexelConfiguration");
            }
        }
    }
}
