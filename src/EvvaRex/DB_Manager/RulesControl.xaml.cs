/*
 * Loads the rules of the selected database into a grouped tree list, lets the user add, edit,
 * clear and delete them, and sends the result back to the server. GetRules fetches the rules and
 * then the data dictionary in chained background workers, wraps each RecordRule in a RuleWrapper
 * and builds TempRulesGroups from the stored DB_Group snapshot. Edits change the wrapped
 * RecordRule objects in place. CreateNewRulesList collects them again for Save and for
 * SaveIsNeeded, which compares them with the snapshot. m_OldRules and m_OldRulesGroups hold that
 * snapshot; it is replaced after a load and after a successful save.
 */
using System;
using System.Collections.Generic;

using System.Xml;
using System.Xml.Linq;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Data;

using BoardClientLibrary;
using BoardSilverlightSharedStructures;
using BoardSharedStructures;
using ValetSharedStructures;

using TelriVio;
using TelriVio.TreeListView;
using TelriVio.EvvaRex.DB_Manager.Interfaces;
using BoardSharedStructures.Security;
using BoardSharedStructures.Grouping;
using BoardUtilities;
using BoardUtilities.Globalization;
using BoardBaseClasses;
using BoardSharedStructures.DBManagement;

namespace EvvaRex.DB_Manager
{
    /// <summary>
    /// Interaction logic for RulesControl.xaml
    /// </summary>
    public partial class RulesControl : AbstractDBManagerControlWithDBComboBox, IRulesTab
    {
        /// <summary>
        /// The data dictionary.
        /// </summary>
        private DataDictionary m_DD;

        /// <summary>
        /// Rules groups.
        /// </summary>
        private GroupContainer<RuleWrapper, Group<RuleWrapper>> m_tempRulesGroups;

        /// <summary>
        /// The list of rules groups from the database.
        /// </summary>
        private List<DB_Group> m_OldRulesGroups;

        /// <summary>
        /// The list of rules in the database.
        /// </summary>
        private List<RecordRule> m_OldRules;

        /// <summary>
        /// The zoomable control.
        /// </summary>
        public override FrameworkElement ZoomableControl
        {
            get
            {
                // Zooming applies to the rules tree list only, not to the whole tab.
                return _RulesTreeListView;
            }
        }

        /// <summary>
        /// Working copy of the grouped rules shown in the tree list. The setter raises the change
        /// notification even when it is given the same instance, which is why the clear and delete
        /// paths assign the field to itself to make bindings re-read it.
        /// </summary>
        public GroupContainer<RuleWrapper, Group<RuleWrapper>> TempRulesGroups
        {
            get
            {
                return m_tempRulesGroups;
            } 
            set
            {
                m_tempRulesGroups = value;
                NotifyPropertyChanged("TempRulesGroups");
            }
        }

        /// <summary>
        /// Turns each working group into a DB_Group holding its description and the Idx of its
        /// rules in display order; the rules themselves are added by CreateNewRulesList. It
        /// dereferences TempRulesGroups, so a null value throws; SaveIsNeeded checks for null
        /// before reaching it.
        /// </summary>
        public List<DB_Group> GetRulesGroups()
        {
            List<DB_Group> rulesGroups = new List<DB_Group>();
            foreach (Group<RuleWrapper> g in TempRulesGroups.AdvancedObservableDataModel.ObservableDataModel)
            {
                DB_Group dbg = new DB_Group();
                dbg.Description = g.Description;
                foreach (RuleWrapper rw in g.AdvancedObservableDataModel.ObservableDataModel)
                {
                    dbg.Items.Add(rw.Idx);
                }
                rulesGroups.Add(dbg);
            }
            return rulesGroups;
        }

        protected override void InitializeButtons()
        {
        }

        /// <summary>
        /// Gets the RulesControl's closing buttons.
        /// </summary>
        /// <returns>The RulesControl's closing buttons.</returns>
        public override Button[] GetClosingButtons()
        {
            // Returns an empty array, so this tab contributes no closing buttons; GetFooterButtons
            // below does the same for footer buttons.
            return new Button[] { };
        }

        /// <summary>
        /// Gets the RulesControl's footer buttons.
        /// </summary>
        /// <returns>The RulesControl's footer buttons.</returns>
        public override Button[] GetFooterButtons()
        {
            return new Button[] { };
        }

        /// <summary>
        /// Buttons.
        /// </summary>
        private Button _cancelButton = new Button();
        private Button _okButton = new Button();

        /// <summary>
        /// Delete rule command.
        /// </summary>
        public RoutedCommand DeleteRuleCommand
        {
            get
            {
                return _deleteRuleCommand;
            }
        }
        /// <summary>
        /// Routed commands owned by this control and bound to handlers in InitializeCommands, so
        /// they execute when raised from an element inside this control's tree.
        /// </summary>
        private RoutedCommand _deleteRuleCommand = new RoutedCommand("DeleteRuleCommand", typeof(RulesControl));

        /// <summary>
        /// Clear rule command.
        /// </summary>
        public RoutedCommand ClearRuleCommand
        {
            get
            {
                return _clearRuleCommand;
            }
        }
        private RoutedCommand _clearRuleCommand = new RoutedCommand("ClearRuleCommand", typeof(RulesControl));

        /// <summary>
        /// Edit rule command.
        /// </summary>
        public RoutedCommand EditRuleCommand
        {
            get
            {
                return _editRuleCommand;
            }
        }
        private RoutedCommand _editRuleCommand = new RoutedCommand("EditRuleCommand", typeof(RulesControl));

        public void OnDeleteRuleExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // The rule comes from the command parameter; a command raised without a RuleWrapper
            // parameter is ignored.
            RuleWrapper wrapper = e.Parameter as RuleWrapper;
            if (wrapper != null)
                DeleteRule(wrapper, true);
        }
        public void OnClearRuleExecute(object sender, ExecutedRoutedEventArgs e)
        {
            RuleWrapper wrapper = e.Parameter as RuleWrapper;
            if (wrapper != null)
            {
                // Clearing runs only after a Yes answer. It keeps the rule's title and entity and
                // only empties its rule elements.
                if (BoardMessageBox.Show("Are you sure you want to clear this rule?", "Rules", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }

                // Every wrapper equal to the given one is cleared, across all groups, with no
                // early exit.
                foreach (Group<RuleWrapper> g in m_tempRulesGroups.AdvancedObservableDataModel.ObservableDataModel)
                {
                    foreach (RuleWrapper w in g.AdvancedObservableDataModel.ObservableDataModel)
                    {
                        if (w.Equals(wrapper))
                        {
                            w.Rule.RuleElement = new RuleElementType[] { };
                        }
                    }
                }

                // Self-assignment raises the TempRulesGroups notification so bindings pick up the
                // emptied elements.
                TempRulesGroups = m_tempRulesGroups;
            }
        }
        public void OnEditRuleExecute(object sender, ExecutedRoutedEventArgs e)
        {
            RuleWrapper wrapper = e.Parameter as RuleWrapper;
            if (wrapper != null)
            {
                EditRule(wrapper, false);
            }
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            // The clicked element's Tag carries the row's RuleWrapper; a Tag of any other type
            // makes the cast throw.
            RuleWrapper wrapper = (RuleWrapper)((FrameworkElement)sender).Tag;
            EditRule(wrapper, false);
        }

        /// <summary>
        /// Opens a modal EditRuleControl on the wrapper's rule with the current data dictionary and
        /// database. isNew marks a rule just inserted in the tree: cancelling the dialog for such a
        /// rule removes it again without asking, while cancelling an edit of an existing rule
        /// leaves it as it was.
        /// </summary>
        private void EditRule(RuleWrapper wrapper, bool isNew)
        {
            EditRuleControl ruleEditControl = new EditRuleControl(wrapper.Rule, m_DD, CurrentDatabase);
            BoardModalWindow dlg = new BoardModalWindow(ruleEditControl, ruleEditControl.GetClosingButtons());
            dlg.Title = Localize.Me("Rules");
            dlg.WindowClosed += (sender, args) =>
            {
                // On save, the dialog's rule is matched to a wrapper by Idx rather than by
                // reference, and only the first match across all groups is updated. Title, entity
                // and rule elements are copied into that wrapper's existing RecordRule, which is
                // the object CreateNewRulesList later collects.
                if (((EditRuleControl)args.DialogContent).SaveButton == args.ClickedClosingButton)
                {
                    bool found;
                    foreach (Group<RuleWrapper> g in m_tempRulesGroups.AdvancedObservableDataModel.ObservableDataModel)
                    {
                        found = false;
                        foreach (RuleWrapper w in g.AdvancedObservableDataModel.ObservableDataModel)
                        {
                            if (w.Idx.Equals(((EditRuleControl)args.DialogContent).Rule.Idx))
                            {
                                RecordRule modifiedRule = ((EditRuleControl)args.DialogContent).Rule;
                                w.Rule.Title = modifiedRule.Title;
                                w.Rule.EntityIdx = modifiedRule.EntityIdx;
                                w.Rule.RuleElement = ((EditRuleControl)args.DialogContent).RuleElementTypes;
                                found = true;
                                break;
                            }
                        }
                        if (found)
                            break;
                    }
                    // The values were set on the RecordRule directly, not through the wrapper, so
                    // the tree list items are refreshed explicitly to show them.
                    NotifyPropertyChanged("TempRulesGroups");
                    _RulesTreeListView.Items.Refresh();
                }
                else if (((EditRuleControl)args.DialogContent).CancelButton == args.ClickedClosingButton)
                {
                    if (isNew)
                    {
                        DeleteRule(wrapper, false);
                    }
                }
            };
            dlg.ShowDialog();
        }
        /// <summary>
        /// Removes the wrapper from the first group that contains it and asks first only when
        /// askConfirmation is true. The tree's delete event and the cancelling of a new rule both
        /// pass false.
        /// </summary>
        private void DeleteRule(RuleWrapper wrapper, bool askConfirmation)
        {
            if (askConfirmation && BoardMessageBox.Show(string.Format(Localize.Me("Are you sure you want to delete rule '{0}'?"), wrapper.Rule.Title), Localize.Me("Rules"), MessageBoxButton.YesNo, MessageBoxImage.Question, false) != MessageBoxResult.Yes)
            {
                return;
            }

            bool found;
            foreach (Group<RuleWrapper> g in m_tempRulesGroups.AdvancedObservableDataModel.ObservableDataModel)
            {
                found = false;
                foreach (RuleWrapper w in g.AdvancedObservableDataModel.ObservableDataModel)
                {
                    // The inner loop only records a match. Removal waits until the group has been
                    // fully enumerated, and the outer loop stops right after it, so no collection
                    // is changed while it is being enumerated.
                    if (w.Equals(wrapper))
                    {
                        found = true;
                    }
                }

                if (found)
                {
                    g.AdvancedObservableDataModel.ObservableCollection.Remove(wrapper);
                    break;
                }
            }

            // The notification is raised even when no group held the wrapper.
            TempRulesGroups = m_tempRulesGroups;
        }

        #region Command Overrides
        /// <summary>
        /// Enables the GUI for editing.
        /// </summary>
        protected override void EnableGUI()
        {
            base.EnableGUI();
            _RulesTreeListView.IsEnabled = true;
            _okButton.IsEnabled = true;
            _cancelButton.IsEnabled = true;
        }

        /// <summary>
        /// Disables the GUI during loading and saving.
        /// </summary>
        protected override void DisableGUI()
        {
            // DisableGUI is called before each server round trip, and EnableGUI from the handler
            // that ends it, so the tree list stays locked while data is in flight.
            base.DisableGUI();
            _RulesTreeListView.IsEnabled = false;
            _okButton.IsEnabled = false;
            _cancelButton.IsEnabled = false;
        }

        /// <summary>
        /// clean up the window if something goes wrong
        /// </summary>
        protected override void CleanUpOnError()
        {
            base.CleanUpOnError();
            //clean up the internal memory
            TempRulesGroups = null;
            m_DD = null;
        }
        #endregion

        /// <summary>
        /// Initializes RulesControl's commands.
        /// </summary>
        protected void InitializeCommands()
        {
            this.CommandBindings.Add(new CommandBinding(_deleteRuleCommand, OnDeleteRuleExecute));
            this.CommandBindings.Add(new CommandBinding(_clearRuleCommand, OnClearRuleExecute));
            this.CommandBindings.Add(new CommandBinding(_editRuleCommand, OnEditRuleExecute));
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        public RulesControl()
        {
            InitializeCommands();

            InitializeComponent();

            // With the control as its own DataContext, bindings in the XAML resolve against this
            // control's properties.
            DataContext = this;
            _RulesTreeListView.ItemInsertedEvent += (sender, eventArgs) =>
            {
                // An inserted row gets the current dictionary, a placeholder title and EntityIdx
                // 0, which EntityName shows as empty. It is marked user-created only when the
                // license is exactly FULL_ACCESS.
                RuleWrapper wrapper = eventArgs.ItemChanged;
                wrapper.DD = m_DD;
                wrapper.Rule.Title = Localize.Me("[Untitled]");
                wrapper.Rule.EntityIdx = 0;
                wrapper.Rule.IsUserCreated = LicenseUtils.IsExactly(LicenseType.FULL_ACCESS);

                // set the rule index
                int idx = 1;
                // The new index is one more than the largest Idx in any group: for existing Idx 1,
                // 4, 2, idx goes 1 to 2, then to 5, and stays 5. With no rules it stays 1.
                foreach (Group<RuleWrapper> g in TempRulesGroups.AdvancedObservableDataModel.ObservableDataModel)
                {
                    foreach (RuleWrapper w in g.AdvancedObservableDataModel.ObservableDataModel)
                    {
                        if (idx <= w.Idx)
                        {
                            idx = w.Idx + 1;
                        }
                    }
                }
                wrapper.Rule.RuleIdx = idx;

                //do some stuff with the wrapper
                this.EditRule(wrapper, true);
            };

            // Deletion from the tree goes through DeleteRule without confirmation.
            _RulesTreeListView.ItemDeletedEvent += (sender, eventArgs) =>
            {
                this.DeleteRule(eventArgs.ItemChanged, false);
            };
        }

        private void UpdateListView()
        {
            // Scrolls back to the first row after a reload; with no rows there is nothing to
            // scroll to.
            if (_RulesTreeListView.Items.Count > 0)
            {
                _RulesTreeListView.ScrollIntoView(_RulesTreeListView.Items[0]);
            }
        }

        protected override void UpdateWindow(OperationCallback OnAfterUpdateDelegate)
        {
            // Rules are loaded only when a database name is set. GetRules hands the load to
            // background workers, and base.UpdateWindow is then called with the callback.
            if (!CurrentDatabase.Equals(string.Empty))
            {
                GetRules(CurrentDatabase);
            }

            base.UpdateWindow(OnAfterUpdateDelegate);
        }

        public override bool SaveIsNeeded()
        {
            // A faulted tab, or one with nothing loaded, never reports a pending save. When no
            // snapshot exists, the loaded rules count as new.
            if (m_FaultedState || TempRulesGroups == null)
            {
                return false;
            }

            // determine if these are new rules
            if (m_OldRulesGroups == null || m_OldRules == null)
            {
                return true;
            }

            // determine if the rules are the same
            RulesXmlList newRulesList = CreateNewRulesList();
            RulesXmlList rulesList = new RulesXmlList()
            {
                Groups = m_OldRulesGroups,
                Records = m_OldRules
            };
            // The old and new lists are compared by serializing both with the same
            // DataContractSerializer and comparing the XML text, so any difference in values,
            // group membership or order counts as a change.
            DataContractSerializer serializer = new DataContractSerializer(typeof(RulesXmlList));
            var oldStrWriter = new StringWriter();
            using (var oldxmlWriter = XmlWriter.Create(oldStrWriter))
            {
                serializer.WriteObject(oldxmlWriter, rulesList);
            }
            string oldRuleXml = oldStrWriter.ToString();

            var newStrWriter = new StringWriter();
            using (var newXmlWriter = XmlWriter.Create(newStrWriter))
            {
                serializer.WriteObject(newXmlWriter, newRulesList);
            }
            string newRuleXml = newStrWriter.ToString();
            return newRuleXml != oldRuleXml;
        }

        /// <summary>
        /// Saves changes to the server.
        /// </summary>
        public override bool Save()
        {
            if (m_FaultedState)
            {
                return false;
            }

            // The list is built before the worker starts, so the new snapshot taken when the save
            // completes is copied from the same instance sent to the server.
            RulesXmlList rulesList = CreateNewRulesList();

            DisableGUI();

            // do work asynchronously
            BoardSilverlightSharedStructures.BoardBackgroundWorker<RulesGroupsArgument, bool> worker = new BoardBackgroundWorker<RulesGroupsArgument , bool>();
            worker.DoWork += (o, workEvents) =>
            {
                BoardServerInterface.BoardServerInterface.SetRules(workEvents.Argument.Rules, workEvents.Argument.dbName);
            };

            worker.RunWorkerCompleted += (o, workEvents) =>
            {
                // The snapshot is replaced only after the server call completes, so after a
                // failure SaveIsNeeded still reports the unsaved changes.
                RulesXmlList savedCopy = BoardUtilities.Cloner.Clone(rulesList);
                m_OldRulesGroups = savedCopy.Groups;
                m_OldRules = savedCopy.Records; 
                EnableGUI();
            };

            worker.RunWorkerFailed += (o, workEvents) =>
            {
                // The GUI is re-enabled before rethrowing, so an error does not leave the tab
                // locked. Without an Error object a generic message is shown instead.
                EnableGUI();

                if (workEvents.Error != null)
                { //here so we can step into the stack trace
                    throw workEvents.Error;
                }

                // otherwise show error and return
                BoardMessageBox.Show("Cannot save rules.", "Server Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            };

            // send rules to the database
            RulesGroupsArgument rga = new RulesGroupsArgument()
            {
                dbName = CurrentDatabase,
                Rules = rulesList
            };
            worker.RunWorkerAsync(rga);

            // Returns true as soon as the worker is started; the outcome is handled later by the
            // worker's handlers.
            return true;
        }

        /// <summary>
        /// Builds the list that is both saved and compared. It holds the group records from
        /// GetRulesGroups and every wrapped RecordRule, taken group by group in display order. The
        /// RecordRule objects are the live ones being edited, as returned by each wrapper.
        /// </summary>
        private RulesXmlList CreateNewRulesList()
        {
            List<DB_Group> rGroups = GetRulesGroups();
            List<RecordRule> rRules = new List<RecordRule>();
            // retrieve the data
            foreach (Group<RuleWrapper> g in TempRulesGroups.AdvancedObservableDataModel.ObservableDataModel)
            {
                foreach (RuleWrapper w in g.AdvancedObservableDataModel.ObservableDataModel)
                {
                    rRules.Add(w.Rule);
                }
            }

            return new RulesXmlList()
            {
                Groups = (rGroups),
                Records = rRules
            };
        }

        /// <summary>
        /// Retrieves the rules from the database.
        /// </summary>
        public void GetRules(string DBName)
        {
            // Loads in two stages. The rules list comes first; its completion handler then fetches
            // the data dictionary needed for entity names. The tree is built only when both have
            // arrived.
            DisableGUI();

            // The previous snapshot is emptied in place and the dictionary dropped until the new
            // data arrives.
            if (m_OldRules != null)
            {
                m_OldRules.Clear();
            }

            if (m_OldRulesGroups != null)
            {
                m_OldRulesGroups.Clear();
            }

            m_DD = null;

            // do work asynchronously
            BoardBackgroundWorker<string, RulesXmlList> worker = new BoardBackgroundWorker<string, RulesXmlList>();
            worker.DoWork += (o, workEvents) =>
            {
                workEvents.Result = BoardServerInterface.BoardServerInterface.GetRules(workEvents.Argument);
            };

            worker.RunWorkerCompleted += (o, workEvents) =>
            {
                // Keeps the GUI locked while the dictionary is still being fetched.
                DisableGUI();

                // get the data dictionary
                BoardBackgroundWorker<string, DataDictionary> ddGetter = new BoardBackgroundWorker<string, DataDictionary>();
                ddGetter.DoWork += (o2, workEvents2) =>
                {
                    workEvents2.Result = BoardContext.Current.GetDataDictionary(workEvents2.Argument);
                };

                ddGetter.RunWorkerCompleted += (o2, workEvents2) =>
                {
                    m_DD = workEvents2.Result;

                    // now populate the rules
                    List<RuleWrapper> rules = null;
                    // A null result from the server leaves rules null, so ParseIdxGroups receives
                    // no rules; the snapshot lines of the outer handler store empty lists in that
                    // case.
                    if (workEvents.Result != null)
                    {
                        rules = new List<RuleWrapper>();
                        foreach (RecordRule rule in workEvents.Result.Records)
                        {
                            rules.Add(new RuleWrapper(rule, m_DD));
                        }
                    }

                    // Groups are rebuilt from m_OldRulesGroups. The rules completion handler
                    // assigns it right after starting this worker.
                    TempRulesGroups = TreeListView.ParseIdxGroups<RuleWrapper>(
                        m_OldRulesGroups, rules, false);

                    UpdateListView();

                    // enable gui
                    EnableGUI();
                };

                ddGetter.RunWorkerFailed += (o2, workEvents2) =>
                {
                    EnableGUI();

                    if (workEvents2.Error != null)
                    { //here so we can step into the stack trace
                        throw workEvents2.Error;
                    }

                    // otherwise show error and return
                    BoardMessageBox.Show("Cannot get data dictionary.", "Server Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                };

                ddGetter.RunWorkerAsync(DBName);

                // save the rules
                RulesXmlList loadedCopy = BoardUtilities.Cloner.Clone(workEvents.Result);
                this.m_OldRulesGroups = loadedCopy != null ? loadedCopy.Groups : new List<DB_Group>();
                this.m_OldRules = loadedCopy != null ? loadedCopy.Records : new List<RecordRule>();
            };

            worker.RunWorkerFailed += (o, workEvents) =>
            {
                // As in Save, the GUI is unlocked before an error is rethrown or reported, and the
                // snapshot stays emptied.
                EnableGUI();

                if (workEvents.Error != null)
                { //here so we can step into the stack trace
                    throw workEvents.Error;
                }

                // otherwise show error and return
                BoardMessageBox.Show("Cannot get rules list.", "Server Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            };

            // retrieve rules from the database
            worker.RunWorkerAsync(DBName);
        }
    }
    #region Helper Classes
    /// <summary>
    /// Carries the database name and the rule list into the save worker, which reads them from its
    /// Argument.
    /// </summary>
    sealed class RulesGroupsArgument
    {
        public string dbName;
        public RulesXmlList Rules;
    }

    #region RuleWrapper
    /// <summary>
    /// Rule wrapper.
    /// </summary>
    public sealed class RuleWrapper : IIdxItem, IItem, ITreeListViewItem, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The wrapped rule is fixed for the wrapper's lifetime; edits change this RecordRule in
        /// place.
        /// </summary>
        readonly RecordRule m_Rule;
        private DataDictionary m_DD;

        public RuleWrapper(RecordRule rule, DataDictionary dd)
        {
            m_Rule = rule;
            m_DD = dd;
        }

        /// <summary>
        /// Leaves DD null; it must be assigned before EntityName is read for a rule with a nonzero
        /// EntityIdx.
        /// </summary>
        public RuleWrapper()
        {
            m_Rule = new RecordRule();
        }

        public DataDictionary DD
        {
            get
            {
                return m_DD;
            }
            set
            {
                m_DD = value;
            }
        }

        /// <summary>
        /// Gets the name of the rule's entity
        /// </summary>
        public string EntityName
        {
            get 
            {
                // EntityIdx 0 means no entity and yields an empty name without touching the
                // dictionary; any other value is looked up in DD.Entities.
                if (m_Rule.EntityIdx == 0)
                    return string.Empty;
                return m_DD.Entities[m_Rule.EntityIdx].Description;
            }
        }

        /// <summary>
        /// Gets the name of the rule
        /// </summary>
        public string Title
        {
            get
            {
                return m_Rule.Title;
            }
        }

        /// <summary>
        /// Gets the rule itself
        /// </summary>
        public RecordRule Rule
        {
            get
            {
                return m_Rule;
            }
        }

        /// <summary>
        /// Delegates to the rule's Idx. GetRulesGroups stores it, and EditRule matches edited rules
        /// by it.
        /// </summary>
        public int Idx
        {
            get
            {
                return m_Rule.Idx;
            }
        }

        /// <summary>
        /// NonSerialized on the event's backing field keeps subscribers out of serialized copies of
        /// the wrapper.
        /// </summary>
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Notify property changed.
        /// </summary>
        /// <param name="name">Name of property to be notified.</param>
        private void NotifyPropertyChanged(String name)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }
    }
    #endregion
    public class IsRuleEditableConverter : System.Windows.Data.IValueConverter
    {

        /// <summary>
        /// Under a TRIAL license every rule is editable. Under FULL_ACCESS the bound value decides
        /// and must be a bool for the cast to succeed. Any other license returns false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (LicenseUtils.IsExactly(LicenseType.TRIAL))
            {
                return true;
            } 
            else if (LicenseUtils.IsExactly(LicenseType.FULL_ACCESS))
            {
                return (bool)value;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way conversion is supported.
            throw new NotSupportedException();
        }
    }
    #endregion
}
