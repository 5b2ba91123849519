/*
 * Drives a procedure debugging window from a DebugProcedureCommandsArgs whose Context holds the
 * running procedure, its call stack and its filters. The Continue, Next and Stop handlers first
 * offer to save edits, then write the chosen ContinueDebugAction back into that same args object.
 * On construction the window finds the procedure, checks database edit rights and hosts an editor
 * that highlights the action on top of the call stack. When that editor saves, the call stack is
 * remapped onto the new actions by ID. Watched layouts live in
 * BoardContext.Current.WatchedLayouts, and the handlers add, edit, remove and run them against the
 * debug filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using BoardClientLibrary;
using BoardClientLibrary.DataStructures;
using BoardClientLibrary.ProcedureActions;
using BoardClientLibrary.RegionMessageStructures;
using BoardServerInterface.ServerActions;
using BoardSharedStructures;
using BoardSharedStructures.Security;
using BoardUtilities;
using BoardUtilities.Globalization;
using BoardServerInterface;
using BoardLayoutConfigurator;
using TelriVio;
using Localize=BoardUtilities.Globalization.Localize;
using Button=System.Windows.Controls.Button;
using MessageBox=BoardUtilities.BoardMessageBox;
using Procedures.Action;
using BoardBaseClasses;
using Procedures;


namespace EvvaRex.BoardProcedures
{
	/// <summary>
	/// Interaction logic for DebugProcedureWindow.xaml
	/// </summary>
	public partial class DebugProcedureWindow
	{

        /// <summary>
        /// Source of the debug Context, and also the window's output: the button handlers report
        /// the user's choice only by setting ContinueDebugAction on this object.
        /// </summary>
        private readonly DebugProcedureCommandsArgs m_DebugProcedureCommandsArgs;
        /// <summary>
        /// Backing field for SelectedSavedSelection.
        /// </summary>
        private string m_SelectedSavedSelection;
        /// <summary>
        /// Backing field for Database; the constructor seeds it with the last database used on the
        /// connected host.
        /// </summary>
        private string m_Database;
        /// <summary>
        /// Stays null when the procedure cannot be found or the user lacks edit rights, which is
        /// why CheckForSaveProcedure tests it before use.
        /// </summary>
        private ProcedureConfigurationWindow m_ProcedureConfigurator;

        public string SelectedSavedSelection
        {
            get
            {
                return m_SelectedSavedSelection;
            }
            set
            {
                m_SelectedSavedSelection = value;
                // The notification carries the property name as a literal string, so renaming the
                // property means updating this string too.
                NotifyPropertyChanged("SelectedSavedSelection");
            }
        }

        /// <summary>
        /// Peeks at the top of the call stack without popping it and returns null when the stack is
        /// empty. The highlight, CanUseDataflowLayout and both data-flow handlers all rely on this.
        /// </summary>
        public IAction NextAction
        {
            get
            {
                if (m_DebugProcedureCommandsArgs.Context.CallStack.Count > 0)
                {
                    return m_DebugProcedureCommandsArgs.Context.CallStack.Peek();
                }
                return null;
            }
        }

        /// <summary>
        /// Rebuilt on every read by walking every group of the procedure model, then every action
        /// in each group, and collecting the name of each SaveCurrentSelectionAction in that order.
        /// Duplicate names are kept.
        /// </summary>
        public List<string> CurrentSavedSelections
        {
            get {
                List<string> saves = new List<string>();
                foreach (ActionsGroup group in m_DebugProcedureCommandsArgs.Context.Procedure.AdvancedObservableDataModel.ObservableDataModel)
                {
                    foreach (ISimpleAction action in group.ObservableCollection)
                    {
                        if (action is SaveCurrentSelectionAction)
                        {
                            saves.Add(((SaveCurrentSelectionAction) action).SaveName);
                        }
                    }
                }
                return saves;
            }
        }

        /// <summary>
        /// False on an empty stack as well, because the null that NextAction returns is not a
        /// DataFlowAction.
        /// </summary>
        public bool CanUseDataflowLayout
        {
            get
            {
                return NextAction is DataFlowAction;
            }
        }

        /// <summary>
        /// Recomputed from the live debug filters on every read, so it reflects the current
        /// selection state.
        /// </summary>
        public List<string> ActivePagers
        {
            get { return GetPagersAsListOfString(m_DebugProcedureCommandsArgs.Context.Filters); }
        }

        
        /// <summary>
        /// Produces one line per user selection that has at least one element and whose entity
        /// resolves in that database's dictionary, in the form "[db] entity: e1, e2". Null
        /// selection lists, empty element lists and unknown entities are skipped silently. For
        /// example, database Sales, entity Customer shown ByType, with elements coded C1 and C2,
        /// gives "[Sales] Customer: C1, C2".
        /// </summary>
        public static List<string> GetPagersAsListOfString(ClientFilters filters)
        {
            List<string> list = new List<string>();
            foreach (string database in filters.Pages.Keys)
            {
                List<UserSelection> userSelections = filters.Pages[database];
                if (userSelections != null)
                {
                    foreach (UserSelection userSelection in userSelections)
                    {
                        if (userSelection.ElementsList.Count > 0)
                        {
                            // The dictionary lookup happens once per qualifying selection, inside
                            // the loop, not once per database.
                            DataDictionary data = BoardContext.Current.GetDataDictionary(database);
                            Entity entity = data.GetEntity(userSelection.EntityIdx);
                            if (entity != null)
                            {
                                StringBuilder selStr = new StringBuilder();
                                selStr.Append("[" + database + "] " + entity + ": ");
                                foreach (UserSelectionElement element in userSelection.ElementsList)
                                {
                                    // One server lookup per selected element. Elements the server
                                    // does not return are left out of the line rather than failing
                                    // it.
                                    Element selElText = ServiceLocator.BoardServerService.GetElementByIdx(database, userSelection.EntityIdx, element.ElementIdx);
                                    if (selElText != null)
                                    {
                                        // The entity's display mode decides whether code,
                                        // description, or both are shown. Any mode other than
                                        // ByType or ByDesc falls through to CodeAndDesc.
                                        if (entity.CoreEntity.Display == DisplayEnum.ByType)
                                        {
                                            selStr.Append(selElText.Code + ", ");
                                        }
                                        else if (entity.CoreEntity.Display == DisplayEnum.ByDesc)
                                        {
                                            selStr.Append(selElText.Description + ", ");
                                        }
                                        else
                                        {
                                            selStr.Append(selElText.CodeAndDesc + ", ");
                                        }
                                    }
                                }
                                // Only a trailing ", " is trimmed. If no element resolved, the
                                // line still ends in ": " (for example "[Sales] Customer: "),
                                // because that text does not end with ", ".
                                if (selStr.ToString().EndsWith(", "))
                                {
                                    selStr.Remove(selStr.Length - 2, 2);
                                }
                                list.Add(selStr.ToString());
                            }
                        }
                    }
                }
            }
            return list;
        }

        public DebugProcedureWindow(DebugProcedureCommandsArgs args)
        {
            // Stored before anything else because InitProcedureWindow and NextAction both read it.
            m_DebugProcedureCommandsArgs = args;
            Database = ClientSettings.Default.GetLastDatabase(BoardContext.Current.ConnectedHost);
            InitializeComponent();
            // Must run after InitializeComponent, because it sizes and fills the host element
            // named ProcedureConfigurationWindow.
            InitProcedureWindow();
        }

        private void InitProcedureWindow()
        {
            CoreProcedure procedureToShow = null;
            try
            {
                // Searches the open capsule first. The loop does not break, so if several
                // procedures share the name, the last one wins.
                if (BoardContext.Current.CurrentCapsule != null)
                {
                    foreach (CoreProcedure coreProcedure in BoardContext.Current.CurrentCapsule.ProceduresList)
                    {
                        if (coreProcedure.Name == m_DebugProcedureCommandsArgs.Context.Procedure.Name)
                        {
                            procedureToShow = coreProcedure;
                        }
                    }
                }
                // If the capsule has no match, the procedure list of the procedure's default
                // database is used as a fallback.
                if (procedureToShow == null)
                {
                    List<string> procedures = BoardServerInterface.BoardServerInterface.GetDatabaseProcedures(m_DebugProcedureCommandsArgs.Context.Procedure.DefaultDatabase);
                    if (procedures != null)
                    {
                        // Database entries may carry a name and a description joined by this
                        // marker; the + 4 skips its four characters. For example, "Load#!!#Loads
                        // data" yields name "Load" and description "Loads data". A marker at index
                        // 0 is not treated as a separator.
                        const string db = "#!!#";
                        foreach (string proc in procedures)
                        {
                            string nameOfNewProc;
                            string desc = null;
                            var index = proc.IndexOf(db);
                            if (index > 0)
                            {
                                nameOfNewProc = proc.Substring(0, index);
                                desc = proc.Substring(index + 4, proc.Length - index - 4);
                            }
                            else
                            {
                                nameOfNewProc = proc;
                            }
                            if (nameOfNewProc == m_DebugProcedureCommandsArgs.Context.Procedure.Name)
                            {
                                // Creates a database-type procedure for the match. As with the
                                // capsule search, the last matching entry wins.
                                procedureToShow =
                                    new CoreProcedure(nameOfNewProc, desc, m_DebugProcedureCommandsArgs.Context.Procedure.DefaultDatabase, ProcedureType.Database);
                            }
                        }
                    }
                }
            } catch
            {
                //Do nothing
            }

            // Any lookup failure was swallowed above and ends here too. The editor area collapses
            // to zero height and m_ProcedureConfigurator stays null.
            if (procedureToShow == null)
            {
                ProcedureConfigurationWindow.Height = 0;
                return;
            }

            // Only database procedures need a permission check; capsule procedures go straight to
            // the editor.
            if (procedureToShow.ProcedureType == ProcedureType.Database)
            {
                try
                {
                    // Throwing here routes both a non-editable access mode and any failure of the
                    // security lookup itself into the same catch, so both show the same permission
                    // message.
                    if (BoardContext.Current.GetDbSecuritySettings(m_DebugProcedureCommandsArgs.Context.Procedure.DefaultDatabase).DbAccessMode != DatabaseAccessMode.Editable)
                    {
                        throw new BoardServerException(string.Empty, BoardErrorCodes.DatabasePermissionDenied);
                    }
                }
                catch
                {
                    BoardMessageBox.Show(string.Format(Localize.Me("Database Permission Denied.{0}{1}"), "\r\n", BoardExceptionDescription.GetErrorDescription(BoardErrorCodes.DatabasePermissionDenied)), Localize.Me("Error"), MessageBoxButton.OK, MessageBoxImage.Exclamation, false);
                    ProcedureConfigurationWindow.Height = 0;
                    return;
                }
            }

            // Highlighting NextAction shows which action the debugger will run next.
            m_ProcedureConfigurator = new ProcedureConfigurationWindow(BoardContext.Current.CurrentCapsule, true, procedureToShow)
            {
                ShowBottomButtons = false,
                HighlightedAction = NextAction
            };

            // After a save, the call stack still holds action objects from the previous model.
            // Each entry is therefore re-resolved by ID against the saved procedure so the
            // debugger keeps going with the new objects.
            m_ProcedureConfigurator.ProcedureSaved += (procedure) =>
            {
                m_DebugProcedureCommandsArgs.Context.Procedure = procedure;

                List<IAction> actualCallStack = new List<IAction>();
                // Draining pops entries from top to bottom, and the later Reverse puts them back
                // in bottom-first order so the pushes rebuild the same stacking. For example,
                // bottom-to-top [G, A] pops as A then G, reverses to [G, A], and pushing G then A
                // leaves A on top again.
                while (m_DebugProcedureCommandsArgs.Context.CallStack.Count > 0)
                {
                    actualCallStack.Add(m_DebugProcedureCommandsArgs.Context.CallStack.Peek());
                    m_DebugProcedureCommandsArgs.Context.CallStack.Pop();
                }
                actualCallStack.Reverse();

                // An entry with no matching ID in the new model is simply dropped, so the rebuilt
                // stack can be shorter than before. Each entry's search stops at the first group
                // where a match was found.
                foreach (IAction action in actualCallStack)
                {
                    foreach (ActionsGroup activeGroup in procedure.AdvancedObservableDataModel.ObservableDataModel)
                    {
                        bool found = false;
                        if (activeGroup.ID == action.ID)
                        {
                            m_DebugProcedureCommandsArgs.Context.CallStack.Push(activeGroup);
                            found = true;
                        }
                        foreach (ISimpleAction activeAction in activeGroup.ObservableCollection)
                        {
                            if (activeAction.ID == action.ID)
                            {
                                m_DebugProcedureCommandsArgs.Context.CallStack.Push(activeAction);
                                found = true;
                                break;
                            }
                        }
                        if (found)
                        {
                            break;
                        }
                    }
                }
                // Re-highlights using the rebuilt stack, whose top may have changed or vanished.
                m_ProcedureConfigurator.HighlightedAction = NextAction;
            };

            ProcedureConfigurationWindow.Content = m_ProcedureConfigurator;
        }

        /// <summary>
        /// Exposes the XAML buttons to code outside this class.
        /// </summary>
        public Button ButtonContinue
        {
            get { return Button_Continue; }
        }

        public Button ButtonStop
        {
            get { return Button_Stop; }
        }

        public Button ButtonNext
        {
            get { return Button_Next; }
        }

        /// <summary>
        /// Asks the editor whether unsaved changes exist and, on Yes, saves using the value the
        /// editor returned alongside that flag. The polling-delay reset below runs even when there
        /// is no editor.
        /// </summary>
        private void CheckForSaveProcedure()
        {
            if (m_ProcedureConfigurator != null)
            {
                TypedPair<bool, string> save = m_ProcedureConfigurator.SaveIsNeeded();
                if (save.First)
                {
                    var res = BoardMessageBox.Show("The procedure has been modified.\r\nDo you want to save the changes?", "Save Procedure", MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
                    if (res == MessageBoxResult.Yes)
                    {
                        m_ProcedureConfigurator.Save(save.Second);
                    }
                }
            }
            //restore update delay
            BoardMailboxChecker.Current.PollingDelay = 1;
        }

        private void Button_Continue_OnClick(object sender, RoutedEventArgs e)
        {
            // The save prompt comes first, so any save finishes before ContinueDebugAction
            // changes.
            CheckForSaveProcedure();
            //Continue execution
            m_DebugProcedureCommandsArgs.ContinueDebugAction = ContinueDebugAction.Continue;
        }

        private void Button_Next_OnClick(object sender, RoutedEventArgs e)
        {
            CheckForSaveProcedure();
            //Continue execution up to the next step
            m_DebugProcedureCommandsArgs.ContinueDebugAction = ContinueDebugAction.Next;
        }

        private void Button_Stop_OnClick(object sender, RoutedEventArgs e)
        {
            CheckForSaveProcedure();
            //Interrupt execution
            m_DebugProcedureCommandsArgs.ContinueDebugAction = ContinueDebugAction.Stop;
        }

        /// <summary>
        /// Hands the shared debug Context and current action to the procedure selection window, so
        /// selections made there act on the same context.
        /// </summary>
        private void SelectionButton_Click(object sender, ExecuteRoutedEventArgs e)
        {
            ProcedureCommandsArgs args1 = new ProcedureCommandsArgs
            {
                Context = m_DebugProcedureCommandsArgs.Context,
                CurrentAction = m_DebugProcedureCommandsArgs.CurrentAction
            };
            WorkspaceCommands.OpenSelectWindowForProcedures.Execute(args1, BoardContext.Current.MainWindow);
        }

        private void DataFlowLayoutButton_Click(object sender, ExecuteRoutedEventArgs e)
        {
            // Does nothing unless the next action is a data flow with a layout.
            DataFlowAction action = NextAction as DataFlowAction;
            if (action != null && action.DataFlowLayout.CoreLayout != null)
            {
                // The watch run works on the result of Cloner.Clone rather than the action's own
                // CoreLayout, because ExtractLayoutForWatch adds rows and pages to the layout it
                // is given.
                DataViewLayout layToExe = new DataViewLayout()
                                          { CoreLayout = Cloner.Clone(action.DataFlowLayout.CoreLayout) };
                try
                {
                    // The wait cursor is cleared on both the success and the failure path. Any
                    // exception, including one thrown while building the watch layout, ends in the
                    // same "Cannot execute layout." message.
                    MouseManager.SetWait();
                    ExtractLayoutForWatch(action, layToExe, m_DebugProcedureCommandsArgs.Context.Filters);
                    // Runs against the debug filters, passing the current screen name and capsule
                    // path, or empty strings when either is absent.
                    LayoutResponse response = BoardServerInterface.BoardServerInterface.ExecuteLayoutToSpread(layToExe.CoreLayout, Guid.Empty, layToExe.CoreLayout.DatabaseName, m_DebugProcedureCommandsArgs.Context.Filters, null, BoardContext.Current.CurrentScreen == null ? String.Empty : BoardContext.Current.CurrentScreen.ScreenName, BoardContext.Current.CurrentCapsule == null ? string.Empty : BoardContext.Current.CurrentCapsule.Path, Guid.Empty);

                    ExecuteCustomDebugLayout exeArg = new ExecuteCustomDebugLayout()
                    {
                        Layout = layToExe,
                        Response = response
                    };
                    // The cursor is restored before the result is displayed.
                    MouseManager.SetToNull();
                    WorkspaceCommands.RunDebugLayout.Execute(exeArg, BoardContext.Current.MainWindow);
                }
                catch
                {
                    BoardMessageBox.Show("Cannot execute layout.", "Server error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    MouseManager.SetToNull();
                }
            }
        }

        /// <summary>
        /// Adds axes to the layout in place so the target cube of a data flow can be viewed. The
        /// dimension entity with the most items becomes the row axis. Every other dimension entity
        /// not already selected in the current filters becomes a drill page fixed to a single
        /// element.
        /// </summary>
        private  static void ExtractLayoutForWatch(DataFlowAction dataflowAction, Layout layout,
                                                   ClientFilters cFilters)
        {
            DataDictionary dataDictionary = BoardContext.Current.GetDataDictionary(layout.CoreLayout.DatabaseName);
            // The target block is found by the data flow's TargetLetter.
            InfocubeBlock cubeToExecBlock = dataflowAction.DataFlowLayout.GetBlockBasedOnLetter(dataflowAction.DataFlowLayout.TargetLetter);
            // Runs the current filters through the server so that both the client selections and
            // the server filters for this database are available below.
            SelectResponse selResponse = BoardServerInterface.BoardServerInterface.
                                         ExecuteSelection(cFilters, layout.CoreLayout.DatabaseName, null);
            if (cubeToExecBlock != null)
            {
                List<LayoutEntityByPage> layoutEntityByRows = new List<LayoutEntityByPage>();
                // Uses the cube version with the largest SizeLog.
                CubeVersion cubeVersion = cubeToExecBlock.Cube.Version.OrderByDescending(x => x.SizeLog).FirstOrDefault();

                Entity biggerEntity = null;
                foreach (Dimension dimension in cubeVersion.Dimensions)
                {
                    Entity currDestEntity = dataDictionary.GetEntity(dimension.EntityIdx);
                    if (currDestEntity != null)
                    {
                        // The first resolved entity seeds the choice, and only a strictly larger
                        // ItemNumber replaces it, so ties keep the earlier dimension. For example,
                        // item counts 12, 500, 500 select the second dimension.
                        if (biggerEntity == null)
                        {
                            biggerEntity = currDestEntity;
                        }
                        if (biggerEntity.CoreEntity.ItemNumber < currDestEntity.CoreEntity.ItemNumber)
                        {
                            biggerEntity = currDestEntity;
                        }

                        // True when the resolved selection for this database already restricts
                        // this entity to at least one element. Such entities get no page, since
                        // the filter already constrains them.
                        bool isPresent =
                            selResponse.ClientFilters.Pages.ContainsKey(layout.CoreLayout.DatabaseName) && selResponse.ClientFilters.Pages[layout.CoreLayout.DatabaseName] != null
                            && selResponse.ClientFilters.Pages[layout.CoreLayout.DatabaseName].Count(x => x.EntityIdx == currDestEntity.Idx && x.ElementsList.Count > 0) > 0;

                        if (!isPresent)
                        {
                            // The element is the first active element under the first server
                            // filter on this entity; failing that, the entity's first element. An
                            // entity with no elements gets no page.
                            EntityElementsList entityElementsList = new EntityElementsList(currDestEntity, layout.CoreLayout.DatabaseName, string.Empty, SearchOption.ContainsCodeAndDesc);
                            Element elToUse = null;
                            if (selResponse.ServerFilters != null && selResponse.ServerFilters.Selections.ContainsKey(layout.CoreLayout.DatabaseName))
                            {
                                var filters = selResponse.ServerFilters.Selections[layout.CoreLayout.DatabaseName];
                                foreach (FilterParams filterParams in filters.Where(flt => flt.EntityIdx == currDestEntity.Idx))
                                {
                                    elToUse = entityElementsList.GetActiveElements(filterParams).FirstOrDefault();
                                    break;
                                }
                            } 
                            if (elToUse == null)
                            {
                                elToUse = entityElementsList.Elements.FirstOrDefault();
                            }
                         
                            if (elToUse != null)
                            {
                                var layoutByRows = new LayoutEntityByPage();
                                // Page text follows the same display-mode rule as
                                // GetPagersAsListOfString.
                                if (currDestEntity.CoreEntity.Display == DisplayEnum.ByType)
                                {
                                    layoutByRows.CurrentElementDescription =
                                        elToUse.Code;
                                }
                                else if (currDestEntity.CoreEntity.Display ==
                                         DisplayEnum.ByDesc)
                                {
                                    layoutByRows.CurrentElementDescription =
                                        elToUse.Description;
                                }
                                else
                                {
                                    layoutByRows.CurrentElementDescription =
                                        elToUse.CodeAndDesc;
                                }
                                layoutByRows.CurrentElementIdx =
                                    elToUse.Idx;
                                layoutByRows.EntityIdx =
                                    currDestEntity.Idx;
                                // Each unselected dimension becomes a drillable page positioned on
                                // the chosen element.
                                layoutByRows.Group = EntityGroup.Page;
                                layoutByRows.IsDrillBy = true;
                                layoutEntityByRows.Add(layoutByRows);
                            }
                        }
                    }
                }
                if (biggerEntity != null)
                {
                    // The largest entity may have collected a page entry too; excluding it keeps
                    // it from being both row and page.
                    layout.CoreLayout.ByRowIdx.Add(biggerEntity.Idx);
                    layout.CoreLayout.EntitiesByPage.AddRange(layoutEntityByRows.Where(x => x.EntityIdx != biggerEntity.Idx));
                }
            }
        }

        /// <summary>
        /// Returns the shared list itself, not a copy. It lives on BoardContext.Current rather than
        /// in this window, so changes here show up wherever that list is used.
        /// </summary>
        public List<DataViewLayout> WatchedLayouts
        {
            get {
                return BoardContext.Current.WatchedLayouts;
            }
        }

        /// <summary>
        /// Returns a fresh copy on every read, so callers cannot change the context's list through
        /// it.
        /// </summary>
        public List<string> AvailableDatabases
        {
            get 
            {
                List<string> databases = new List<string>(BoardContext.Current.AvailableDatabases.Count);
                databases.AddRange(BoardContext.Current.AvailableDatabases);
                return databases;
        }
        }

        /// <summary>
        /// Target database for new custom layouts. AddCustomLayoutButtonClick acts only when this
        /// value is among AvailableDatabases.
        /// </summary>
        public string Database
        {
            get
            {
                return m_Database;
            }
            set
            {
                m_Database = value;
                NotifyPropertyChanged("Database");
            }
        }

        private void CopyDataFlowToCustom(object sender, RoutedEventArgs e)
        {
            // Like the data-flow run, this adds a cloned copy of the next data flow's layout, here
            // as a permanent watch entry.
            DataFlowAction action = NextAction as DataFlowAction;
            if (action != null && action.DataFlowLayout.CoreLayout != null)
            {
                DataViewLayout layToadd = new DataViewLayout()
                                          { CoreLayout = Cloner.Clone(action.DataFlowLayout.CoreLayout) };


                // Blank titles get a localized "Untitled" so the list entry has visible text.
                if (string.IsNullOrEmpty(layToadd.CoreLayout.Title))
                {
                    layToadd.CoreLayout.Title = Localize.Me("Untitled");
                }

                BoardContext.Current.WatchedLayouts.Add(layToadd);
                NotifyPropertyChanged("WatchedLayouts");
                // WatchedLayouts is a plain List<T>, which raises no collection-change events, so
                // the list view is refreshed by hand.
                WatchedLayoutsListView.Items.Refresh();
            }
        }

        private void AddCustomLayoutButtonClick(object sender, ExecuteRoutedEventArgs e)
        {
            // When Database is not one of the available databases (for example when it is null),
            // the click does nothing.
            if (AvailableDatabases.Contains(Database))
            {
                DataViewLayout layout = new DataViewLayout(Database);
                LayoutWindow lw = new LayoutWindow(layout, m_DebugProcedureCommandsArgs.Context.Filters, null, null, false);
                BoardModalWindow win = new BoardModalWindow(
                    lw,
                    lw.OkButton, lw.CancelButton, lw.ApplyButton) { Title = Localize.Me("Layout") };
                // Only OK or Apply adds the edited layout; any other closing button discards it.
                win.WindowClosed += delegate (object snd, DialogCloseEventArgs ergs)
                {
                    if (ergs.ClickedClosingButton == lw.OkButton || ergs.ClickedClosingButton == lw.ApplyButton)
                    {
                        DataViewLayout dataViewLayout = lw.PersistentUserLayout as DataViewLayout;

                        if (dataViewLayout != null)
                        {
                            if (string.IsNullOrEmpty(dataViewLayout.CoreLayout.Title))
                            {
                                dataViewLayout.CoreLayout.Title = Localize.Me("Untitled");
                            }
                            BoardContext.Current.WatchedLayouts.Add(dataViewLayout);
                            NotifyPropertyChanged("WatchedLayouts");
                            WatchedLayoutsListView.Items.Refresh();
                        }
                    }
                };
                win.ShowDialog(850, 700, true);
            }
        }

        private void RemoveWatchedLayout(object sender, ExecuteRoutedEventArgs e)
        {
            // The layout to remove is carried in the Tag of the clicked element.
            DataViewLayout dv = ((FrameworkElement)sender).Tag as DataViewLayout;
            if (dv != null)
            {
                BoardContext.Current.WatchedLayouts.Remove(dv);
                NotifyPropertyChanged("WatchedLayouts");
                WatchedLayoutsListView.Items.Refresh();
            }
        }

        /// <summary>
        /// Opens the tagged layout in the layout editor and, on OK or Apply, swaps the result into
        /// the watched list.
        /// </summary>
        private void EditWatchedLayout(object sender, ExecuteRoutedEventArgs e)
        {
            DataViewLayout layoutToExecute = ((FrameworkElement)sender).Tag as DataViewLayout;
            if (layoutToExecute != null)
            {
                LayoutWindow lw = new LayoutWindow(layoutToExecute, m_DebugProcedureCommandsArgs.Context.Filters, null, null, false);
                BoardModalWindow win = new BoardModalWindow(
                    lw,
                    lw.OkButton, lw.CancelButton, lw.ApplyButton) { Title = Localize.Me("Layout") };
                win.WindowClosed += delegate(object snd, DialogCloseEventArgs ergs)
                                        {
                                            if (ergs.ClickedClosingButton == lw.OkButton || ergs.ClickedClosingButton == lw.ApplyButton)
                                            {
                                                DataViewLayout dataViewLayout = lw.PersistentUserLayout as DataViewLayout;

                                                if (dataViewLayout != null)
                                                {
                                                    if (string.IsNullOrEmpty(dataViewLayout.CoreLayout.Title))
                                                    {
                                                        dataViewLayout.CoreLayout.Title = Localize.Me("Untitled");
                                                    }
                                                    // The result is written back at the original index,
                                                    // so the list order is preserved after editing.
                                                    int index = BoardContext.Current.WatchedLayouts.IndexOf(layoutToExecute);
                                                    BoardContext.Current.WatchedLayouts.Remove(layoutToExecute);
                                                    BoardContext.Current.WatchedLayouts.Insert(index, dataViewLayout);
                                                    NotifyPropertyChanged("WatchedLayouts");
                                                    WatchedLayoutsListView.Items.Refresh();
                                                }
                                            }
                                        };
                win.ShowDialog(850, 700, true);
            }
        }

        /// <summary>
        /// Runs a watched layout exactly as stored, with no rows or pages added, against the
        /// current debug filters and then shows it in the debug layout view.
        /// </summary>
        private void ExecuteWatchedLayout(object sender, ExecuteRoutedEventArgs e)
        {
            DataViewLayout layout = ((FrameworkElement)sender).Tag as DataViewLayout;
            if (layout != null)
            {
                // Runs a cloned copy, so the stored watch entry is not the object handed to the
                // server and view.
                DataViewLayout layToExe = new DataViewLayout()
                                          { CoreLayout = Cloner.Clone(layout.CoreLayout) };
                try
                {
                    MouseManager.SetWait();
                    LayoutResponse response = BoardServerInterface.BoardServerInterface.ExecuteLayoutToSpread(layToExe.CoreLayout, Guid.Empty, layToExe.CoreLayout.DatabaseName, m_DebugProcedureCommandsArgs.Context.Filters, null, BoardContext.Current.CurrentScreen == null ? String.Empty : BoardContext.Current.CurrentScreen.ScreenName, BoardContext.Current.CurrentCapsule == null ? string.Empty : BoardContext.Current.CurrentCapsule.Path, Guid.Empty);

                    ExecuteCustomDebugLayout exeArg = new ExecuteCustomDebugLayout()
                    {
                        Layout = layToExe,
                        Response = response
                    };
                    // As in the data-flow handler, the cursor is restored before the result is
                    // shown, and any failure shows the same server error message.
                    MouseManager.SetToNull();
                    WorkspaceCommands.RunDebugLayout.Execute(exeArg, BoardContext.Current.MainWindow);
                }
                catch
                {
                    BoardMessageBox.Show("Cannot execute layout.", "Server error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    MouseManager.SetToNull();
                }
            }
        }
	}
}
