/*
 * Backs a WPF control that edits the MDX settings of the TempAction held by an enclosing
 * IActionContainer. The server's connection list is split by prefix into SQL and ODBC names.
 * Picking a connection loads its cube list, and picking a cube loads a dimension-to-hierarchies
 * map. The user's choice of entities and per-entity hierarchies is written into
 * MdxAction.IncludedEntities. When it loads, the control attaches to the parent container's
 * PropertyChanged, and each TempAction change clears the connection cache and re-raises every
 * bound property so bindings re-read against the new action.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using ActiproSoftware.Windows.Controls.Ribbon;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using BoardClientLibrary;
using Procedures.Action;
using BoardServerInterface;
using BoardSilverlightSharedStructures;
using TelriVio;
using BoardUtilities;
using BoardUtilities.Globalization;
using EvvaRex.DB_Manager;
using EvvaRex.Servers;
using ComboBox = System.Windows.Controls.ComboBox;
using UserControl = System.Windows.Controls.UserControl;
using BoardBaseClasses;
using BoardSharedStructures;

namespace EvvaRex.BoardProcedures
{
    /// <summary>
    /// Interaction logic for MdxConfigurationTabControl.xaml
    /// </summary>
    public partial class MdxConfigurationTabControl : BoardBindableUserControl
    {
        #region SqlObjects

        /// <summary>
        /// Lazy cache for SqlConnections; null means the next read calls GetSqlConnections, which
        /// refills this list and m_ODBCConnections together.
        /// </summary>
        private List<string> m_SqlConnections;
        private List<string> m_ODBCConnections;

        #endregion SqlObjects

        #region Commands

        /// <summary>
        /// Static command shared by every instance; the getter creates it on first access and
        /// returns the same object afterwards.
        /// </summary>
        private static RibbonCommand m_MdxDimensionCheckboxCommand;
        public static RibbonCommand MdxDimensionCheckboxCommand
        {
            get { return m_MdxDimensionCheckboxCommand ?? (m_MdxDimensionCheckboxCommand = new RibbonCommand("MdxDimensionCheckboxCommand", typeof(MdxConfigurationTabControl))); }
        }

        #endregion Commands

        #region Logs + Audit

        /// <summary>
        /// Starts Collapsed; the setter raises change notification so bound elements update.
        /// </summary>
        private Visibility m_FederatorImageVisibility = Visibility.Collapsed;
        public Visibility FederatorImageVisibility
        {
            get
            {
                return m_FederatorImageVisibility;
            }
            set
            {
                m_FederatorImageVisibility = value; 
                NotifyPropertyChanged("FederatorImageVisibility");
            }
        }

        private string m_FederatorLogText;
        public string FederatorLogText
        {
            get { return m_FederatorLogText; }
            set
            {
                m_FederatorLogText = value;
                NotifyPropertyChanged("FederatorLogText");
            }
        }
        #endregion Logs + Audit

        #region Temp stuff 

        /// <summary>
        /// Reads the action from DataContext with a direct cast, so a null DataContext gives null
        /// but a non-null DataContext of another type throws an InvalidCastException.
        /// </summary>
        public Procedures.Action.ISimpleAction TempAction
        {
            get
            {
                var actionContainer = (IActionContainer) DataContext;
                if (actionContainer != null) return actionContainer.TempAction;
                return null;
            }
        }

        #endregion Temp stuff 

        #region Lifecycle
        public MdxConfigurationTabControl()
        {
            // Subscribed before InitializeComponent so the handler is attached before the control
            // can load.
            Loaded += MdxConfigurationTabControl_Loaded;
            InitializeComponent();
        }

        private void MdxConfigurationTabControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaching first means the parent is hooked up once even if Loaded fires again;
            // otherwise parent_PropertyChanged would be attached repeatedly and NotifyProperties
            // would run several times per change.
            Loaded -= MdxConfigurationTabControl_Loaded;
            // Walks up from the sender to the nearest IActionContainer; when none is found, no
            // subscription is made but the initial notifications below still run.
            var parent = BoardClientUtils.FindParent((FrameworkElement)sender, typeof(IActionContainer)) as IActionContainer;
            if (parent != null)
            {
                parent.PropertyChanged += parent_PropertyChanged;
            }
            NotifyProperties();
        }

        /// <summary>
        /// Re-raises every bound property after TempAction changes, so all bindings re-read against
        /// the new action.
        /// </summary>
        private void NotifyProperties()
        {
            NotifyPropertyChanged("TempAction");
            // Cleared before SqlConnections is notified so the binding's re-read fetches the list
            // for the new action's database instead of returning the old cache.
            m_SqlConnections = null;
            NotifyPropertyChanged("SqlConnections");
            // Raised after SqlConnections because the SqlTables getter checks membership in
            // SqlConnections.
            NotifyPropertyChanged("SqlTables");

            NotifyPropertyChanged("MasterMdxEntity");
            NotifyPropertyChanged("MdxDimensionsHierarchies");
            NotifyPropertyChanged("MdxIncludedEntities");
            NotifyPropertyChanged("IncludedEntityDetail");
            NotifyPropertyChanged("ConnectionButtonLabel");
            NotifyPropertyChanged("MdxSelectedConnectionType");
        }

        private void parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a TempAction change on the container triggers a refresh; other container
            // properties are ignored.
            if (e.PropertyName == "TempAction")
                NotifyProperties();
        }

        #endregion Lifecycle

        #region SQL Export section
        public List<string> SqlConnections
        {
            get
            {
                // A null cache triggers a fetch; an empty list does not, so an empty result is not
                // refetched until NotifyProperties resets the cache.
                if (m_SqlConnections == null)
                    GetSqlConnections();
                return m_SqlConnections;
            }
        }

        public List<string> ODBCConnections
        {
            get
            {
                if (m_ODBCConnections == null)
                    GetSqlConnections();
                return m_ODBCConnections;
            }
        }

        private void GetSqlConnections()
        {
            m_SqlConnections = new List<string>();
            m_ODBCConnections = new List<string>();
            if (TempAction != null)
            {
                string[] connections = BoardServerInterface.BoardServerInterface.DataReader_GetConnectionsList(TempAction.DatabaseName);
                foreach (String conName in connections)
                {
                    if (conName.StartsWith("@"))
                    {
                        var conNameTrimmed = conName.TrimStart("@".ToCharArray());
                        m_SqlConnections.Add(conNameTrimmed);
                    }
                    else if (conName.StartsWith("#"))
                        m_ODBCConnections.Add(conName.TrimStart("#".ToCharArray()));
                }
                // Both lists are sorted so combo boxes show names alphabetically regardless of
                // server order.
                m_SqlConnections.Sort();
                m_ODBCConnections.Sort();
            }
        }

        /// <summary>
        /// Returns the cube list only when the action is an MdxAction whose ConnectionName is one
        /// of the SQL connections; otherwise it returns null. Because this is a getter, each
        /// binding re-read calls the server again, and a failure or an empty result shows a warning
        /// box.
        /// </summary>
        public List<string> SqlTables
        {
            get
            {
                var mdxAction = TempAction as MdxAction;
                if (mdxAction != null && SqlConnections.Contains(mdxAction.ConnectionName))
                {
                    try
                    {
                        MouseManager.SetWait();
                        // The empty third argument is passed as-is; the result's Tables collection
                        // is what gets bound.
                        var cubes = BoardServerInterface.BoardServerInterface.DataReader_GetSqlTablesList(mdxAction.DatabaseName, mdxAction.ConnectionName, string.Empty);
                        // Resets the wait cursor before the emptiness check, so the cursor is
                        // restored both before the warning and on the success path.
                        MouseManager.SetToNull();
                        
                        if(cubes.Tables.Count == 0)
                        {
                            BoardMessageBox.Show("Cannot load cubes: empty or not available database.", "Server error", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return null;
                        }
                        
                        return cubes.Tables;
                    }
                    catch
                    {
                        // The catch resets the cursor too, because an exception from the server
                        // call skips the reset above.
                        MouseManager.SetToNull();
                        BoardMessageBox.Show("Cannot load cubes: empty or not available database.", "Server error", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return null;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Builds a new icon-plus-text panel on every read, so raising ConnectionButtonLabel is
        /// enough to rebuild the button content.
        /// </summary>
        public StackPanel ConnectionButtonLabel
        {
            get
            {
                var buttonPanel = new StackPanel()
                {
                    Orientation = Orientation.Horizontal
                };

                var img = new Image()
                    {
                        Source = new BitmapImage(new Uri("pack://application:,,,/TelriVio;component/DortaDex/Common/Images/connect.png")),
                        Width = 16,
                        Height = 16,
                        Margin = new Thickness(0, 0, 5, 0)
                    };
                buttonPanel.Children.Add(img);

                // With no selection (SelectedIndex -1) the label reads "New Connection"; with any
                // selection it reads "Edit Connection".
                var txb = new TextBlock()
                {
                    Text = ((SqlConnectionsComboBox.SelectedIndex == -1) ? Localize.Me("New Connection") : Localize.Me("Edit Connection"))
                };
                buttonPanel.Children.Add(txb);
                return buttonPanel;
            }
        }

        /// <summary>
        /// Refetches the table list only when something was selected (AddedItems non-empty); a pure
        /// deselection only refreshes the button label.
        /// </summary>
        private void UpdateMdxCubesList(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                NotifyPropertyChanged("SqlTables");
            }
            NotifyPropertyChanged("ConnectionButtonLabel");
        }

        /// <summary>
        /// Opens the connection dialog in one of two modes. With no selected connection, the dialog
        /// starts empty; with a selection, the stored connection is fetched first, and a fetch
        /// failure aborts with an error box. Both modes pass the ODBC names to the dialog.
        /// </summary>
        private void NewSqlConnectionClick(object sender, RoutedEventArgs e)
        {
            if (TempAction == null)
            {
                return;
            }

            CreateNewConnection newConnection;
            if (SqlConnectionsComboBox.SelectedIndex == -1)
            {
                newConnection = new CreateNewConnection(ODBCConnections);
            }
            else
            {
                try
                {
                    // The selected item's text is used as the connection name to fetch from the
                    // server.
                    ProtocolConnection con = BoardServerInterface.BoardServerInterface.DataReader_GetConnection(TempAction.DatabaseName, SqlConnectionsComboBox.SelectedItem.ToString());
                    newConnection = new CreateNewConnection(ODBCConnections, Cloner.Clone(con));
                }
                catch
                {
                    BoardMessageBox.Show("Cannot load connection.", "Server error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }

            var mw = new BoardModalWindow(newConnection, newConnection.ClosingButtons)
            {
                Title = Localize.Me("Connection params")
            };
            // The clicked button is identified by reference against the dialog's OK and delete
            // buttons; any other button does nothing.
            mw.WindowClosed += delegate(object sender2, DialogCloseEventArgs args2)
                {
                    if (args2.ClickedClosingButton == ((CreateNewConnection)args2.DialogContent)._okButton)
                    {
                        ProtocolConnection currNewConnection = ((CreateNewConnection)args2.DialogContent).Connection;

                        MouseManager.SetWait();
                        var back = new BoardBackgroundWorker<ProtocolConnection, bool>();
                        // The database name is captured here, so DoWork uses only this value and
                        // its argument rather than reading TempAction from the worker.
                        var dbName = TempAction.DatabaseName;
                        back.DoWork += (o, workEvents) => { workEvents.Result = BoardServerInterface.BoardServerInterface.DataReader_SaveConnection(dbName, workEvents.Argument); };
                        back.RunWorkerCompleted += (o, workEvents) =>
                            {
                                MouseManager.SetToNull();
                                if (workEvents.Result)
                                {
                                    // Insert position does not matter because the list is sorted
                                    // right after; the Contains check keeps an edited existing
                                    // connection from appearing twice.
                                    if (!SqlConnections.Contains(currNewConnection.ConName))
                                        SqlConnections.Insert(0, currNewConnection.ConName);
                                    SqlConnections.Sort();
                                    NotifyPropertyChanged("SqlConnections");
                                    // Items.Refresh makes the combo box re-read the list after it
                                    // was changed in place.
                                    SqlConnectionsComboBox.Items.Refresh();

                                    // Selects the saved name only when it is not already selected,
                                    // so editing the current connection does not reassign
                                    // SelectedItem.
                                    if (SqlConnectionsComboBox.SelectedItem == null ||
                                        SqlConnectionsComboBox.SelectedItem.ToString() != currNewConnection.ConName)
                                        SqlConnectionsComboBox.SelectedItem = currNewConnection.ConName;
                                }
                                else
                                {
                                    // A false result from the server counts as failure; a thrown
                                    // exception goes to RunWorkerFailed, which shows the same
                                    // message.
                                    BoardMessageBox.Show("Cannot save connection.", "Server error", MessageBoxButton.OK, MessageBoxImage.Error);
                                }
                            };
                        back.RunWorkerFailed += (param0, param1) =>
                            {
                                MouseManager.SetToNull();
                                BoardMessageBox.Show("Cannot save connection.", "Server error", MessageBoxButton.OK, MessageBoxImage.Error);
                            };
                        back.RunWorkerAsync(currNewConnection);
                    }
                    else if (args2.ClickedClosingButton == ((CreateNewConnection)args2.DialogContent)._deleteButton)
                    {
                        MouseManager.SetWait();
                        // The delete call returns the remaining connection names, which replace
                        // the cached SQL list.
                        var back = new BoardBackgroundWorker<string, string[]>();
                        var dbName = TempAction.DatabaseName;
                        back.DoWork += (o, workEvents) => { workEvents.Result = BoardServerInterface.BoardServerInterface.DataReader_DeleteConnection(dbName, workEvents.Argument); };
                        back.RunWorkerCompleted += (o, workEvents) =>
                            {
                                MouseManager.SetToNull();
                                // The list is rebuilt in place from the '@'-prefixed names only;
                                // the ODBC list is left as it was.
                                SqlConnections.Clear();
                                foreach (var conName in workEvents.Result)
                                    if (conName.StartsWith("@"))
                                        SqlConnections.Add(conName.TrimStart("@".ToCharArray()));
                                SqlConnections.Sort();
                                // Selection is cleared because the deleted connection may have
                                // been the selected one.
                                SqlConnectionsComboBox.SelectedIndex = -1;
                                NotifyPropertyChanged("SqlConnections");
                                SqlConnectionsComboBox.Items.Refresh();
                            };
                        back.RunWorkerFailed += (param0, param1) =>
                            {
                                MouseManager.SetToNull();
                                BoardMessageBox.Show("Cannot delete connection.", "Server error", MessageBoxButton.OK, MessageBoxImage.Error);
                            };
                        // Reads the name from the dialog's connection, the same content passed to
                        // the handler as args2.DialogContent.
                        var args = ((CreateNewConnection)mw.DialogContent).Connection.ConName;
                        back.RunWorkerAsync(args);
                    }
                };
            mw.ShowDialog(false);
        }
        #endregion SQL Export section

        #region MDX Export Section
        /// <summary>
        /// Appends an empty placeholder entry for the user to fill in, then notifies the action and
        /// re-reads the list view items.
        /// </summary>
        private void ButtonAddForcedEntity(object sender, ExecuteRoutedEventArgs args)
        {
            if(TempAction is MdxAction)
            {
                ((MdxAction) TempAction).ForcedBaseEntities.Add(new StringWrapper(""));
                ((MdxAction)TempAction).NotifyForcedBaseEntities();
                RulesListView.Items.Refresh();
            }
        }

        private void RemoveForcedBaseEntities(object sender, ExecuteRoutedEventArgs args)
        {
            // Each row's remove button carries its StringWrapper in Tag; anything else in Tag
            // makes the call a no-op.
            var wrappedString = ((FrameworkElement)sender).Tag as StringWrapper;
            if(wrappedString != null && TempAction is MdxAction)
            {
                ((MdxAction) TempAction).ForcedBaseEntities.Remove(wrappedString);
                ((MdxAction) TempAction).NotifyForcedBaseEntities();
                RulesListView.Items.Refresh();
            }
        }

        private void RemoveIncludedEntities(object sender, ExecuteRoutedEventArgs e)
        {
            // Tag holds the entity key; removing the key also drops that entity's selected
            // hierarchies.
            var cubeName = ((FrameworkElement)sender).Tag as string;
            if(cubeName != null && TempAction is MdxAction)
            {
                ((MdxAction)TempAction).IncludedEntities.Remove(cubeName);
                NotifyPropertyChanged("MdxIncludedEntities");
            }
        }
        
        /// <summary>
        /// Requires a cube to be chosen on the action. The left side of the dialog lists every
        /// dimension of the loaded cube in sorted order, and the right side lists the currently
        /// included ones.
        /// </summary>
        private void ButtonConfigureIncludedEntity(object sender, EventArgs args)
        {
            if (TempAction is MdxAction)
            {
                if(((MdxAction)TempAction).CubeName == null)
                {
                    BoardMessageBox.Show("Please select a cube first", "Missing cube", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                var allEntities = new List<string>(MdxDimensionsHierarchies.Keys);
                allEntities.Sort();
                var swappableStringLists = new SwappableStringListviews(allEntities, ((MdxAction)TempAction).IncludedEntities.Keys);
                var dimensionsWindow = new BoardModalWindow(swappableStringLists, swappableStringLists.GetClosingButtons())
                {
                    Title = Localize.Me("Included Entities")
                };
                dimensionsWindow.WindowClosed += MdxIncludedEntitiesWindowClosed;
                dimensionsWindow.ShowDialog();
            }
        }

        /// <summary>
        /// The handler detaches itself because a new window is created each time the dialog is
        /// opened.
        /// </summary>
        private void MdxIncludedEntitiesWindowClosed(object sender, DialogCloseEventArgs e)
        {
            ((BoardModalWindow) sender).WindowClosed -= MdxIncludedEntitiesWindowClosed;
            var included = ((MdxAction)TempAction).IncludedEntities;
            var newList = ((SwappableStringListviews)e.DialogContent).ReturnList;

            // A null ReturnList leaves the included entities unchanged.
            if (newList != null)
            {
                //Remove what is not checked anymore
                included = included.Where(x => newList.Contains(x.Key)).ToDictionary(pair => pair.Key, pair => pair.Value);
          
                foreach(var dim in newList.Where(dim => !included.ContainsKey(dim)))
                {
                    included.Add(dim, new List<string>());
                }

                ((MdxAction)TempAction).IncludedEntities = included;
                NotifyPropertyChanged("MdxIncludedEntities");
            }
        }

        /// <summary>
        /// A new list is built on each read. Its items are the same localized strings that
        /// MdxSelectedConnectionType returns, so the selection matches by string equality.
        /// </summary>
        public List<string> MdxConnectionTypes
        {
            get
            {
                return new List<string>
                {
                    Localize.Me("MS Analysis Services"), 
                    Localize.Me("SAP Business Warehouse"), 
                };
            }
        }

        public string MdxSelectedConnectionType
        {
            get
            {
                // Without an MdxAction, this falls back to MS Analysis Services.
                var action = TempAction as MdxAction;
                if (action != null)
                {
                    if (!action.IsBW)
                        return Localize.Me("MS Analysis Services");
                    return Localize.Me("SAP Business Warehouse");
                }
                return Localize.Me("MS Analysis Services");
            }
            set
            {
                var action = TempAction as MdxAction;
                if(action != null && value != null)
                {
                    // IsBW is derived from the displayed, localized text: "SAP Business Warehouse"
                    // gives true, and the other option gives false. A null value leaves IsBW
                    // unchanged but still raises notification.
                    action.IsBW = value.Contains("SAP");
                }
                NotifyPropertyChanged("MdxSelectedConnectionType");
            }
        }
      
        /// <summary>
        /// Holds the dimensions of the currently selected cube, mapping each dimension name to its
        /// hierarchy names.
        /// </summary>
        private Dictionary<string, List<string>> m_MdxDimensionsHierarchies;
        public Dictionary<string, List<string>> MdxDimensionsHierarchies
        {
            get
            {
                // Never returns null: a null field, including after a failed cube load, yields a
                // fresh empty dictionary.
                return m_MdxDimensionsHierarchies ?? (m_MdxDimensionsHierarchies = new Dictionary<string, List<string>>());
            }
            set
            {
                m_MdxDimensionsHierarchies = value;
                // Clears the selected entity because it may not exist in the new cube; its setter
                // also raises IncludedEntityDetail.
                MasterMdxEntity = null;
                NotifyPropertyChanged("MdxDimensionsHierarchies");
                NotifyPropertyChanged("MdxIncludedEntities");
            }
        }

        /// <summary>
        /// Returns a sorted copy of the included entity names, or an empty list when the action is
        /// not an MdxAction.
        /// </summary>
        public List<string> MdxIncludedEntities
        {
            get
            {
                var list = new List<string>();
                if (TempAction is MdxAction)
                {
                    var dims = ((MdxAction)TempAction).IncludedEntities;
                    list.AddRange(dims.Keys);
                    list.Sort();
                }
                return list;
            }
        }

        /// <summary>
        /// Lists every hierarchy of the selected entity from the loaded cube map, not just the
        /// included ones; the checked state comes from MdxDimensionCheckboxCanExecute.
        /// </summary>
        public List<String> IncludedEntityDetail
        {
            get
            {
                var list = new List<string>();
                if (TempAction is MdxAction && MasterMdxEntity != null && MdxDimensionsHierarchies.ContainsKey(MasterMdxEntity))
                {
                    list.AddRange(MdxDimensionsHierarchies[MasterMdxEntity]);
                    list.Sort();
                }
                return list;
            }
        }

        /// <summary>
        /// Assumes TempAction is an MdxAction. The entity's entry is replaced by all of its
        /// hierarchies, so it is added even if it was not included before. Example: map
        /// B:[h1,h2,h1] gives included B:[h1,h2], because the Contains check skips repeats.
        /// </summary>
        private void ButtonSelectAllMdxHierarchies(object sender, ExecuteRoutedEventArgs e)
        {
            Dictionary<string, List<string>> included = ((MdxAction)TempAction).IncludedEntities;
            if (MasterMdxEntity != null && MdxDimensionsHierarchies.ContainsKey(MasterMdxEntity))
            {
                if (included.ContainsKey(MasterMdxEntity))
                    included.Remove(MasterMdxEntity);
                included.Add(MasterMdxEntity, new List<string>());
                foreach (var hierarchy in MdxDimensionsHierarchies[MasterMdxEntity])
                    if (!included[MasterMdxEntity].Contains(hierarchy))
                        included[MasterMdxEntity].Add(hierarchy);
                NotifyPropertyChanged("IncludedEntityDetail");
                // Re-reading the detail items makes each checkbox query CanExecute again and show
                // its new checked state.
                MdxEntityDetail.Items.Refresh();
            }
        }

        /// <summary>
        /// Sets each checkbox's checked state: the box is checked when its Tag hierarchy appears in
        /// the included list of the selected entity. It also marks the command as handled and
        /// executable.
        /// </summary>
        private void MdxDimensionCheckboxCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var dimension = ((FrameworkElement)e.OriginalSource).Tag as string;
            var cp = e.Parameter as ICheckableCommandParameter;
            var mdxAction = TempAction as MdxAction;

            if (mdxAction != null && cp != null)
            {
                Dictionary<string, List<string>> included = mdxAction.IncludedEntities;
                e.CanExecute = true;
                cp.Handled = true;

                if (included.ContainsKey(MasterMdxEntity) && included[MasterMdxEntity].Contains(dimension))
                    cp.IsChecked = true;
                else
                    cp.IsChecked = false;
            }
        }

        /// <summary>
        /// Adds the Tag hierarchy to the selected entity when cp.IsChecked is false or null,
        /// creating the entity's entry if needed, and removes it when IsChecked is true. Removing
        /// the last hierarchy leaves the entity with an empty list rather than dropping the entity.
        /// </summary>
        private void MdxDimensionCheckboxExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var dimension = ((FrameworkElement)e.OriginalSource).Tag as string;
            var cp = e.Parameter as ICheckableCommandParameter;
            Dictionary<string, List<string>> included = ((MdxAction) TempAction).IncludedEntities;
            // Does nothing unless the selected entity exists in the loaded cube map and a
            // checkable parameter was passed.
            if (MdxDimensionsHierarchies.ContainsKey(MasterMdxEntity) && cp != null)
            {
                if (!cp.IsChecked.GetValueOrDefault())
                {
                    if (!included.ContainsKey(MasterMdxEntity))
                        included.Add(MasterMdxEntity, new List<string>());

                    if (!included[MasterMdxEntity].Contains(dimension))
                        included[MasterMdxEntity].Add(dimension);
                }
                else
                {
                    if (included.ContainsKey(MasterMdxEntity) && included[MasterMdxEntity].Contains(dimension))
                        included[MasterMdxEntity].Remove(dimension);
                }
                NotifyPropertyChanged("IncludedEntityDetail");
                MdxEntityDetail.Items.Refresh();
            }
        }

        /// <summary>
        /// The entity whose hierarchies appear in the detail list; changing it also re-raises
        /// IncludedEntityDetail.
        /// </summary>
        private string m_MasterMdxEntity;
        public string MasterMdxEntity
        {
            get { return m_MasterMdxEntity; }
            set
            {
                m_MasterMdxEntity = value;
                NotifyPropertyChanged("MasterMdxEntity");
                NotifyPropertyChanged("IncludedEntityDetail");
            }
        }

        /// <summary>
        /// Loads the dimension map for the first newly selected cube name. A failure sets the map
        /// to null, which the getter turns into an empty map. Either way, the setter clears
        /// MasterMdxEntity, and the finally block restores the cursor.
        /// </summary>
        private void FederatorCubeOnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var mdxAction = TempAction as MdxAction;
            if(e.AddedItems.Count > 0 && mdxAction != null)
            {
                try
                {
                    MouseManager.SetWait();
                    MdxDimensionsHierarchies = BoardServerInterface.BoardServerInterface.DataReader_GetMdxDimensions(mdxAction.DatabaseName, mdxAction.ConnectionName, e.AddedItems[0] as string);
                }
                catch
                {
                    MdxDimensionsHierarchies = null;
                }
                finally
                {
                    MouseManager.SetToNull();
                }
            }
        }
        #endregion MDX Export Section

        #region Logs
        /// <summary>
        /// Shows the "Federator" entry of the server log. Any exception, including one from a
        /// missing TempAction, leaves the text empty.
        /// </summary>
        private void RefreshLogText(object sender, RoutedEventArgs e)
        {
            try
            {
                GenericSerializableHashtable<string, string> log = BoardServerInterface.BoardServerInterface.GetLog(TempAction.DatabaseName, false);
                FederatorLogText = log["Federator"];
            }
            catch
            {
                FederatorLogText = String.Empty;
            }
        }

        /// <summary>
        /// The row's Tag carries the StringWrapper to remove; afterwards only the measures list
        /// view is re-read.
        /// </summary>
        private void RemoveForcedMeasures(object sender, ExecuteRoutedEventArgs e)
        {
            var wrappedString = ((FrameworkElement)sender).Tag as StringWrapper;
            if (wrappedString != null && TempAction is MdxAction)
            {
                ((MdxAction) TempAction).ForcedMeasures.Remove(wrappedString);
                ForcedMeasuresListView.Items.Refresh();
            }
        }

        /// <summary>
        /// Appends an empty placeholder measure for the user to fill in, then re-reads the list
        /// view items.
        /// </summary>
        private void ButtonAddForcedMeasures(object sender, ExecuteRoutedEventArgs args)
        {
            if (TempAction is MdxAction)
            {
                ((MdxAction) TempAction).ForcedMeasures.Add(new StringWrapper(""));
                ForcedMeasuresListView.Items.Refresh();
            }
        }
        #endregion Logs
    }
}
