/*
 * Implements the DB manager panel for editing the entities of the current database: a grouped tree
 * list of working entity objects, a sparsity editor and a hierarchical graph of entities.
 * UpdateWindow rebuilds TempEntityGroups from DataDictionary, and EnableGUI reloads the sparsities
 * and starts a new, empty list of pending sparsity edits. Edits collect in the tree list's
 * ItemsChangedList, in TempEntityGroups and in m_sparsityOperations. SaveIsNeeded compares them
 * with DataDictionary, and Save validates them, sends them to the server on a background worker
 * and reloads through UpdateDataDictionary. The clear, replicate and maximize actions call the
 * server directly and also finish with a reload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;

using BoardSharedStructures;
using BoardSharedStructures.DBManagement;
using BoardSharedStructures.Grouping;

using BoardClientLibrary;
using BoardServerInterface;
using BoardServerInterface.ServerActions;
using BoardServerInterface.ServerActions.Workspace;

using TelriVio.TreeListView;

using BoardUtilities;
using BoardUtilities.Globalization;
using TelriVio;

namespace EvvaRex.DB_Manager
{
    public partial class EntityConfigurationControl : AbstractDBManagerControlWithDBComboBox, System.Windows.IWeakEventListener
    {

        #region Commands
        /// <summary>
        /// Each instance creates its own RoutedCommand objects. InitializeCommands binds them to
        /// their handlers before InitializeComponent runs.
        /// </summary>
        private RoutedCommand _rowFormatCommand = new RoutedCommand("RowFormatCommand", typeof(EntityConfigurationControl));

        public RoutedCommand RowFormatCommand
        {
            get { return _rowFormatCommand; }
        }

        /// <summary>
        /// The tab control is returned as the element the base class zooms.
        /// </summary>
        public override System.Windows.FrameworkElement ZoomableControl
        {
            get
            {
                return this.MainTabControl;
            }
        }

        /// <summary>
        /// Only runs when the command parameter is an Entity. The dialog receives the entity's Idx
        /// rather than the object, so it works from the saved database state, which is why pending
        /// edits block it.
        /// </summary>
        public void OnRowFormatExecute(object sender, ExecutedRoutedEventArgs e)
        {
            Entity entity = e.Parameter as Entity;
            if (entity == null)
                return;

            // Refuses to open while SaveIsNeeded reports any pending entity, group, cutoff,
            // booster or sparsity change.
            if (SaveIsNeeded())
            {
                BoardMessageBox.Show("You must save changes in order to perform this operation.");
                return;
            }

            RowFormatConfigurator control = new RowFormatConfigurator(entity.Idx, this.CurrentDatabase);
            BoardModalWindow boardModalWindow = new BoardModalWindow(control, control.ButtonOK)
            {
                Title = Localize.Me("Rows Template Configurator")
            };
            boardModalWindow.ShowDialog();

            // Refresh the information stored about the current profile.
            entity.NotifyChanged("Idx");
        }

        #region ViewElements
        private RoutedCommand _viewElementsCommand = new RoutedCommand("ViewElementsCommand", typeof(EntityConfigurationControl));
        public RoutedCommand ViewElementsCommand
        {
            get { return _viewElementsCommand; }
        }

        /// <summary>
        /// Passes the command parameter on as it is. ViewElements ignores anything that is not an
        /// Entity.
        /// </summary>
        public void OnViewElementsExecute(object sender, ExecutedRoutedEventArgs e)
        {
            Entity entity = e.Parameter as Entity;

            ViewElements(entity);
        }

        /// <summary>
        /// Shared by the command, the Edit button and clicks on the graph. The same save guard as
        /// the row format command applies.
        /// </summary>
        private void ViewElements(Entity entity)
        {
            if (entity == null)
                return;

            if (SaveIsNeeded())
            {
                BoardMessageBox.Show("You must save changes in order to perform this operation.");
                return;
            }

            // When an entity-globalization language is set and the entity has LangOn, a message is
            // shown and the dialog still opens, but as read-only, so element descriptions cannot
            // be edited in that language.
            bool readOnly = false;
            if (!string.IsNullOrEmpty(ClientSettings.Default.EntityGlobalizationLanguage) && entity.LangOn)
            {
                BoardMessageBox.Show("It's not possible to change the elements description until you change the Board Entity Items language option to the default.");
                readOnly = true;
            }

            // The dialog closes with the OK or Cancel button of the control. The close result
            // reaches this class through the weak listener registered next, not through the return
            // of ShowDialog.
            ElementsConfigurationControl control = new ElementsConfigurationControl(entity, this.CurrentDatabase, readOnly);
            BoardModalWindow boardModalWindow = new BoardModalWindow(control, control.OkButton, control.CancelButton)
            {
                Title = Localize.Me("Members")
            };
            // The subscription is weak, so the dialog does not keep this control alive.
            // ReceiveWeakEvent routes the notification to ViewElements_WindowClosed.
            TelriVio.DialogClosedEventManager.AddListener(boardModalWindow, this);
            boardModalWindow.ShowDialog(400, 650, true);

            // Once ShowDialog returns, bindings on the group container and the cutoff value are
            // told to re-read their values.
            NotifyPropertyChanged("TempEntityGroups");
            NotifyPropertyChanged("EntitiesCutOff");
        }

        /// <summary>
        /// Handles only events from DialogClosedEventManager and returns true for them. Events from
        /// any other manager are reported as unhandled by returning false.
        /// </summary>
        bool System.Windows.IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, System.EventArgs e)
        {
            if (managerType == typeof(TelriVio.DialogClosedEventManager))
            {
                ViewElements_WindowClosed(sender, e as TelriVio.DialogCloseEventArgs);
                return true;
            }
            else
            {
                return false;
            }
        }


        private void EditClick(object sender, RoutedEventArgs e)
        {
            // The clicked element's Tag is expected to hold the row's Entity. A different Tag type
            // would throw on the cast.
            Entity selected = (Entity)(((FrameworkElement)(sender)).Tag);
            ViewElements(selected);
        }

        /// <summary>
        /// The event's DialogContent is cast back to the control created in ViewElements. The data
        /// dictionary is reloaded only when OK closed the dialog, so Cancel leaves the current view
        /// and pending edits as they are.
        /// </summary>
        private void ViewElements_WindowClosed(object sender, TelriVio.DialogCloseEventArgs args)
        {
            ElementsConfigurationControl control = (ElementsConfigurationControl)args.DialogContent;

            if (control.OkButton == args.ClickedClosingButton)
            {
                UpdateDataDictionary(null);
            }
        }
        #endregion ViewElements

        #region ClearCommand
        private RoutedCommand _clearEntityCommand = new RoutedCommand("ClearEntityCommand", typeof(EntityConfigurationControl));
        public RoutedCommand ClearEntityCommand
        {
            get { return _clearEntityCommand; }
        }

        /// <summary>
        /// Clears the data of one entity on the server, after confirmation, and then swaps the
        /// refreshed server copy into the displayed group.
        /// </summary>
        public void OnClearEntityExecute(object sender, ExecutedRoutedEventArgs e)
        {
            Entity entity = e.Parameter as Entity;
            Entity replica = null;
            // The replica, if the entity has one, is looked up in DataDictionary before the server
            // call, so the completion handler can refresh it as well.
            if (entity != null && entity.IdxReplicated > 0)
                replica = this.DataDictionary.Entities[entity.IdxReplicated];

            if (entity != null)
            {
                if (BoardMessageBox.Show("Are you sure you want to clear this entity?\r\nEvery cube version structured by this entity will be cleared.", "Clear", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return;

                // The server call is made when the entity has no entry in ItemsChangedList, or has
                // an entry with any action other than NoAction. An entity recorded as NoAction is
                // skipped without a message.
                if (!_entityTreeListView.ItemsChangedList.ContainsKey(entity) || (_entityTreeListView.ItemsChangedList.ContainsKey(entity) && _entityTreeListView.ItemsChangedList[entity] != DBActionEnum.NoAction))
                {
                    BoardSilverlightSharedStructures.BoardDoWorkEventHandler<object, ServerResponse> doWorkEvent = (o, workEvents) =>
                    {
                        workEvents.Result = (ServerResponse) ServiceLocator.BoardServerService.ClearEntity(this.CurrentDatabase, String.Empty, String.Empty, entity.Idx);
                    };

                    RunWorkerCompletedDelegate<BoardSharedStructures.ServerResponse> workCompleted = (result) =>
                    {
                        // Nothing is refreshed when the response carries no data dictionary. On
                        // success, the entity's entry in ItemsChangedList is dropped, so the
                        // cleared entity no longer counts as a pending change.
                        if (result.DD != null)
                        {
                            this._entityTreeListView.ItemsChangedList.Remove(entity);

                            // We want to refresh the item, so we remove it from the list and re-add it with the new info.
                            Entity newEntity = result.DD.Entities[entity.Idx];
                            // If the server dictionary no longer has this Idx, the row is removed.
                            // Otherwise the new object is inserted at the old index. Example: an
                            // entity at position 3 of its group is removed and its replacement is
                            // inserted at 3, so the order of rows does not change.
                            if (newEntity == null)
                            {
                                this.TempEntityGroups.GetGroup(entity).AdvancedObservableDataModel.ObservableDataModel.Remove(entity);
                            }
                            else
                            {
                                Group<Entity> group = (this.TempEntityGroups.GetGroup(entity));
                                int index = group.AdvancedObservableDataModel.ObservableDataModel.IndexOf(entity);
                                group.AdvancedObservableDataModel.ObservableDataModel.Remove(entity);
                                group.AdvancedObservableDataModel.ObservableDataModel.Insert(index, newEntity);
                            }
                            // The replica goes through the same remove-or-replace steps, using its
                            // own Idx to look up the refreshed copy.
                            if (replica != null)
                            {
                                // Do the same for the replica
                                Entity newReplica = result.DD.Entities[replica.Idx];
                                if (newReplica == null)
                                {
                                    this.TempEntityGroups.GetGroup(entity).AdvancedObservableDataModel.ObservableDataModel.Remove(replica);
                                }
                                else
                                {
                                    Group<Entity> group = (this.TempEntityGroups.GetGroup(replica));
                                    int index = group.AdvancedObservableDataModel.ObservableDataModel.IndexOf(replica);
                                    group.AdvancedObservableDataModel.ObservableDataModel.Remove(replica);
                                    group.AdvancedObservableDataModel.ObservableDataModel.Insert(index, newReplica);
                                }
                            }
                        }
                    };
                    LaunchBackgroundWorker<object, ServerResponse>(doWorkEvent, workCompleted, null);
                }
            }
        }
        #endregion ClearCommand
        #endregion Commands

        /// <summary>
        /// Asks through ClearAllBox, which also offers a page size taken from
        /// DataDictionary.PageSize. On OK, it clears every entity on the server with the selected
        /// page size and then reloads.
        /// </summary>
        private void ButtonClearAll_Click(object sender, RoutedEventArgs e)
        {
            ClearAllBox control = new ClearAllBox(Localize.Me("Are you sure you want to clear all entitites?"), this.DataDictionary.PageSize);
            BoardModalWindow boardModalWindow = new BoardModalWindow(control, control.OkButton, control.CancelButton)
            {
                Title = Localize.Me("Clear All")
            };
            // The work is started from the WindowClosed handler, so Cancel or any other closing
            // button does nothing.
            boardModalWindow.WindowClosed += delegate(object s1, DialogCloseEventArgs args)
            {
                if (args.ClickedClosingButton == control.OkButton)
                {
                    BoardSilverlightSharedStructures.BoardDoWorkEventHandler<object, ServerResponse> doWorkEvent = (o, workEvents) =>
                    {
                        workEvents.Result = BoardServerInterface.BoardServerInterface.EntitiesClearAllAction(this.CurrentDatabase, control.SelectedPageSizeEnum);
                    };
                    RunWorkerCompletedDelegate<ServerResponse> workCompleted = (response) =>
                    {
                        UpdateDataDictionary(null);
                    };
                    LaunchBackgroundWorker<object, ServerResponse>(doWorkEvent, workCompleted, null);
                }
            };
            boardModalWindow.ShowDialog(false);
        }

        /// <summary>
        /// Drops all pending edits after confirmation. UpdateDataDictionary reloads the entities,
        /// and the sparsity edit list is emptied explicitly.
        /// </summary>
        private void ButtonUndo_Click(object sender, RoutedEventArgs e)
        {
            if (BoardMessageBox.Show("Any unsaved change will be lost. Do you want to proceed?", "Undo Pending Changes", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            UpdateDataDictionary(null);
            m_sparsityOperations.Clear();
        }


        #region Properties
        /// <summary>
        /// Set by the constructor before InitializeComponent, so bindings see the right mode from
        /// the start. In temporal mode only time entities are shown, and groups are neither built
        /// from DataDictionary nor saved.
        /// </summary>
        bool _isTemporal;
        public bool IsTemporal
        {
            get { return _isTemporal; }
            set { _isTemporal = value; NotifyPropertyChanged("IsTemporal"); }
        }

        /// <summary>
        /// The fixed column width depends only on IsTemporal. No change notification is raised for
        /// it.
        /// </summary>
        public double FixedWidthColumnTreeListView
        {
            get
            {
                if (IsTemporal)
                    return 21;
                else
                    return 61;
            }
        }

        /// <summary>
        /// Grouping is offered only outside temporal mode, which matches the single fixed "Time
        /// Entities" group that UpdateWindow builds there.
        /// </summary>
        public bool IsGroupingEnabled
        {
            get
            {
                return !_isTemporal;
            }
        }
        #endregion Properties

        #region Temporals
        /// <summary>
        /// Working copy of DataDictionary.EntitiesCutOff. UpdateWindow loads it, and SaveIsNeeded
        /// and Save compare it with the dictionary value.
        /// </summary>
        int _entitiesCutoff;

        GroupContainer<Entity, Group<Entity>> _tempEntityGroups;
        /// <summary>
        /// The working grouping of entity rows that the tree list edits. Setting it also notifies
        /// EntitiesCutOff, so both bindings refresh together after a rebuild.
        /// </summary>
        public GroupContainer<Entity, Group<Entity>> TempEntityGroups
        {
            get { return _tempEntityGroups; }
            set { _tempEntityGroups = value; NotifyPropertyChanged("TempEntityGroups"); NotifyPropertyChanged("EntitiesCutOff"); }
        }

        public int EntitiesCutOff
        {
            get { return _entitiesCutoff; }
            set { _entitiesCutoff = value; NotifyPropertyChanged("EntitiesCutOff"); }
        }

        bool _entitiesBooster;
        public bool EntitiesBooster
        {
            get { return _entitiesBooster; }
            set { _entitiesBooster = value; NotifyPropertyChanged("EntitiesBooster"); }
        }

        /// <summary>
        /// Builds a fresh DB_Group list on every read, one per displayed group with the same
        /// description, in display order, holding the Idx of each non-null entity.
        /// SaveGroupsIsNeeded compares this list with DataDictionary.EntityGroups, and Save sends
        /// it. An empty list is returned when TempEntityGroups is null.
        /// </summary>
        private List<DB_Group> GroupList
        {
            get
            {
                List<DB_Group> returnList = new List<DB_Group>();

                if (this.TempEntityGroups != null)
                {
                    DB_Group dbGroup;
                    foreach(Group<Entity> group in this.TempEntityGroups.AdvancedObservableDataModel.ObservableDataModel)
                    {
                        dbGroup = new DB_Group(group.Description);
                        returnList.Add(dbGroup);

                        // Null placeholders in a group are skipped, so they never produce an Idx
                        // entry.
                        foreach (Entity entity in group.AdvancedObservableDataModel.ObservableDataModel.Where(e => e != null))
                        {
                            dbGroup.Items.Add(entity.Idx);
                        }
                    }
                }
                return returnList;
            }
        }
        #endregion Temporals

        /// <summary>
        /// The bindings must exist before InitializeComponent so that command sources in the XAML
        /// can find their handlers.
        /// </summary>
        protected void InitializeCommands()
        {
            this.CommandBindings.Add(new CommandBinding(_rowFormatCommand, OnRowFormatExecute));
            this.CommandBindings.Add(new CommandBinding(_viewElementsCommand, OnViewElementsExecute));
            this.CommandBindings.Add(new CommandBinding(_clearEntityCommand, OnClearEntityExecute));
        }

        /// <summary>
        /// No footer or closing buttons are added. Saving is driven by the base class through
        /// SaveIsNeeded and Save.
        /// </summary>
        public override Button[] GetFooterButtons()
        {
            return new Button[] { }; //No extra Buttons
        }

        public override Button[] GetClosingButtons()
        {
            return new Button[] { }; //No Buttons
        }

        protected override void InitializeButtons()
        { }

        /// <summary>
        /// Order matters: the mode flag, the command bindings, then the XAML, then DataContext, so
        /// that every binding resolves against this instance.
        /// </summary>
        public EntityConfigurationControl(bool isTemporal)
        {
            _isTemporal = isTemporal;
            InitializeCommands();
            InitializeComponent();
            this.DataContext = this;

            // When the stored setting asks for it, the graph is expanded through the button
            // handler. The handler also writes true back to the setting and needs
            // GraphicalTreeview, which exists only after InitializeComponent.
            if (BoardSharedStructures.ClientSettings.Default.AutoExpandEntities)
                ButtonExpandGraph_Click(null, null);

            // Both columns start with a fixed width of zero.
            fwcMaxItemNr.FixedWidth = 0;
            fwcType.FixedWidth = 0;
        }

        public EntityConfigurationControl()
            : this(false)
        { }

        #region ValidationDelegates
        /// <summary>
        /// These four properties expose the private validators as CustomDelegate values that XAML
        /// validation rules can bind to.
        /// </summary>
        public CustomDelegate ValidateDescription_Delegate
        {
            get { return ValidateEntityDescription; }
        }

        public CustomDelegate ValidateCodeWidth_Delegate
        {
            get { return ValidateCodeWidth; }
        }

        public CustomDelegate ValidateDescWidth_Delegate
        {
            get { return ValidateDescWidth; }
        }

        public CustomDelegate ValidateMaxItemNumber_Delegate
        {
            get { return ValidateMaxItemNumber; }
        }

        /// <summary>
        /// Rejects anything that is not a non-blank string. It then checks for name clashes against
        /// every displayed entity except the one being edited. The comparison is exact and
        /// case-sensitive, so "Sales" and "sales" are allowed to coexist.
        /// </summary>
        private ValidationResult ValidateEntityDescription(System.Object value)
        {
            //Validate new entities's descriptions that their name does not exist
            if (!(value is string) || value == null || String.IsNullOrEmpty(((string)value).Trim()))
                return new ValidationResult(false, Localize.Me("Description cannot be empty"));

            // The validators find their entity through the last TextBox that raised TextChanged.
            // If none has fired yet, an exception is thrown instead of a validation result.
            if (tbBeingEdited == null)
                throw new Exception(Localize.Me("There isn't any TextBox to validate"));

            // The entity is the data item behind the TextBox's Text binding. If it is not an
            // Entity, the duplicate check is skipped and the value is accepted.
            Entity entity = tbBeingEdited.GetBindingExpression(TextBox.TextProperty).DataItem as Entity;
            if (entity != null)
            {
                foreach (Entity item in TempEntityGroups.ItemList)
                {
                    if (entity != item && item.Description != null && item.Description.Equals((string)value))
                    {
                        return new ValidationResult(false, Localize.Me("An entity with this name already exists."));
                    }
                }
            }

            return new ValidationResult(true, null);
        }

        /// <summary>
        /// The text must parse as a short, so "40000" fails because it exceeds 32767. Any parsable
        /// width is then accepted only if the entity currently holds no items.
        /// </summary>
        private ValidationResult ValidateCodeWidth(System.Object value)
        {
            short r;
            if (!(value is string) || !short.TryParse((string)value, out r))
                return new ValidationResult(false, Localize.Me("Incorrect format, this value must be an integer number"));

            return EntityMustBeEmpty(r);
        }

        /// <summary>
        /// Negative widths are rejected. A width that is non-zero and smaller than the entity's
        /// code width is also rejected. Example: with CodeWidth 10, a desc width of 8 fails, while
        /// 0 or 12 pass on to the empty-entity check.
        /// </summary>
        private ValidationResult ValidateDescWidth(System.Object value)
        {
            short r;
            if (!(value is string) || !short.TryParse((string)value, out r))
                return new ValidationResult(false, Localize.Me("Incorrect format, this value must be an integer number"));

            if (r < 0)
                return new ValidationResult(false, Localize.Me("This value must be a positive integer."));

            // The parsed short is passed in boxed form, so the "is short" test in
            // DescShorterThanCode succeeds for it.
            ValidationResult existLonger = DescShorterThanCode(r);
            if (!existLonger.IsValid)
                return existLonger;


            return EntityMustBeEmpty(r);
        }

        /// <summary>
        /// Shared final step for width changes. It refuses the change when the entity's
        /// CoreEntity.ItemNumber is greater than zero, so the entity has to be cleared first.
        /// </summary>
        private ValidationResult EntityMustBeEmpty(System.Object value)
        {
            if (tbBeingEdited == null)
                throw new Exception(Localize.Me("There isn't any TextBox to validate"));

            BindingExpression bE = tbBeingEdited.GetBindingExpression(TextBox.TextProperty);
            Entity entity = (Entity)bE.DataItem;
            if (entity.CoreEntity.ItemNumber > 0)
            {
                return new ValidationResult(false, Localize.Me("Before performing this change you must clear this Entity."));
            }

            return new ValidationResult(true, null);
        }

        /// <summary>
        /// Pending sparsity edits, keyed by SparsityName. The two change handlers add an entry only
        /// when no entry for that name exists, so each name appears at most once. EnableGUI
        /// replaces the list, Undo clears it, and the save worker clears the list it was given.
        /// </summary>
        private System.Collections.Generic.List<SparsityOperation> m_sparsityOperations = new System.Collections.Generic.List<SparsityOperation>();

        /// <summary>
        /// Zero means no description width and always passes. Otherwise the description width must
        /// be at least the code width.
        /// </summary>
        private ValidationResult DescShorterThanCode(System.Object value)
        {
            if (!(value is short))
                return new ValidationResult(false, Localize.Me("Incorrect format, this value must be an integer number"));

            if (tbBeingEdited == null)
                throw new Exception(Localize.Me("There isn't any TextBox to validate"));

            BindingExpression bE = tbBeingEdited.GetBindingExpression(TextBox.TextProperty);
            Entity entity = (Entity)bE.DataItem;
            // Example: with CodeWidth 6, the value 4 fails, while 6 or 0 pass.
            if (((short)value) != 0 && entity.CoreEntity.CodeWidth > ((short)value))
            {
                return new ValidationResult(false, Localize.Me("The description must have at least the same length as the code (or be set to 0)."));
            }

            return new ValidationResult(true, null);
        }

        /// <summary>
        /// Accepts any int. When the entity already holds items, the change is refused if the first
        /// cube using the entity has any non-empty version. Otherwise a backup reminder is shown
        /// and the value is accepted.
        /// </summary>
        private ValidationResult ValidateMaxItemNumber(System.Object value)
        {
            int r;
            if (!(value is string) || !int.TryParse((string)value, out r))
                return new ValidationResult(false, string.Format(Localize.Me("Incorrect format, this value must be an integer number smaller than {0}."), int.MaxValue));

            if (tbBeingEdited == null)
                throw new Exception(Localize.Me("There isn't any TextBox to validate"));

            BindingExpression bE = tbBeingEdited.GetBindingExpression(TextBox.TextProperty);
            Entity entity = (Entity)bE.DataItem;
            if (entity.CoreEntity.ItemNumber > 0)
            {
                Cube cube = this.DataDictionary.GetFirstCubeUsingEntity(entity.Idx);
                if (cube != null)
                {
                    // Only the first cube that GetFirstCubeUsingEntity returns is inspected, and a
                    // single non-empty version is enough to refuse the change.
                    bool cubeMustBeEmpty = cube.Version.Any(ver => !ver.IsEmpty);
                    if (cubeMustBeEmpty)
                    {
                        return new ValidationResult(false, string.Format(Localize.Me("This entity is used in the cube {0} and cannot be modified without clearing it."), cube.Extended));
                    }
                }
                // The reminder is shown from inside validation, so it appears each time validation
                // runs on an entity that holds items.
                ServiceLocator.MessageBoxService.Show(Localize.Me("Please make a backup before performing this action."));
            }

            return new ValidationResult(true, null);
        }
        #endregion ValidationDelegates
        /// <summary>
        /// Set by TextBox_TextChanged from the event's original source. Every validator above reads
        /// the entity from this TextBox's binding.
        /// </summary>
        private System.Windows.Controls.TextBox tbBeingEdited;
        private void TextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            TextBox tB = e.OriginalSource as TextBox;
            if (tB != null)
                tbBeingEdited = tB;
        }

        /// <summary>
        /// The first click on an unfocused box focuses it and selects all of its text. Marking the
        /// event handled stops the click from then placing the caret and undoing the selection.
        /// Clicks on a box that already has focus behave normally.
        /// </summary>
        private void TextBox_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox == null)
                return;

            if (textBox.IsFocused != true)
            {
                textBox.Focus();
                textBox.CaretIndex = 0;
                textBox.SelectAll();
                e.Handled = true;
            }
        }

        private void TextBox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox == null)
                return;

            textBox.SelectAll();
        }

        /// <summary>
        /// Tracks edits to a sparsity's maximum item number. The TextBox's Tag carries the Sparsity
        /// being edited.
        /// </summary>
        private void TextBoxMaxItemNumber_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox == null)
                return;

            Sparsity sparsity = textBox.Tag as Sparsity;
            if (sparsity == null)
                return;

            // Text that is not an int, including an empty box, is replaced with the pending value
            // for this sparsity, or with the stored MaxItemNr if none is pending. Setting Text
            // raises this handler again, now with valid text.
            int newMaxItemNumber;
            if (!int.TryParse(textBox.Text, out newMaxItemNumber))
            {
                //Put back the text to the original number
                foreach (SparsityOperation operation in m_sparsityOperations)
                {
                    if (operation.SparsityName == sparsity.Name)
                    {
                        textBox.Text = operation.NewMaxItemNumber.ToString();
                        return;
                    }
                }
                textBox.Text = sparsity.MaxItemNr.ToString();
                return;
            }

            // Example with stored MaxItemNr 100 and type Dense: typing 120 adds an entry (120,
            // Dense). Typing 150 updates it to 150. Typing 100 again, with the entry's type still
            // Dense, removes the entry, so no change remains pending.
            SparsityOperation previousSparsityOperation = null;
            foreach (SparsityOperation operation in m_sparsityOperations)
            {
                if (operation.SparsityName == sparsity.Name)
                {
                    // An entry is dropped only when both its type and the typed number equal the
                    // stored values. In every other case its number is updated and the handler
                    // returns.
                    if (operation.NewSparsityType == sparsity.SparsityType && newMaxItemNumber == sparsity.MaxItemNr)
                    {
                        previousSparsityOperation = operation;
                        break;
                    }
                    else
                    {
                        operation.NewMaxItemNumber = newMaxItemNumber;
                    }
                    return;
                }
            }

            if (previousSparsityOperation != null)
            {
                m_sparsityOperations.Remove(previousSparsityOperation);
                return;
            }

            // With no entry for this sparsity, one is created only when the typed number differs
            // from the stored one. It keeps the current type.
            if (newMaxItemNumber != sparsity.MaxItemNr)
                m_sparsityOperations.Add(new SparsityOperation(sparsity.Name, newMaxItemNumber, sparsity.SparsityType));
        }
        #region Save

        /// <summary>
        /// Decides whether one entry of ItemsChangedList must be sent. New entities (Idx 0 or
        /// below) and deletions always are. Any other entity is sent only when Utils.CompareObjects
        /// finds it differs from the DataDictionary entity with the same Idx. A null entity or a
        /// faulted state yields false.
        /// </summary>
        private bool SaveIsNeeded(Entity entity, DBActionEnum action)
        {
            if (entity == null || m_FaultedState)
                return false;


            if (entity.Idx <= 0 || action == DBActionEnum.DeleteFromDB)
                return true;
            else
                return !Utils.CompareObjects(entity, DataDictionary.Entities[entity.Idx]);
        }

        /// <summary>
        /// Groups are never saved in temporal mode or in a faulted state. Otherwise a save is
        /// needed when the built list differs from DataDictionary.EntityGroups.
        /// </summary>
        private bool SaveGroupsIsNeeded(List<DB_Group> groupList)
        {
            if (_isTemporal || m_FaultedState)
                return false;

            return !Utils.CompareObjects(groupList, DataDictionary.EntityGroups);
        }

        /// <summary>
        /// Returns true at the first pending difference it finds, checking in order: cutoff,
        /// booster, each changed entity, groups, pending sparsity edits. A faulted state reports
        /// nothing to save.
        /// </summary>
        public override bool SaveIsNeeded()
        {
            if (m_FaultedState)
                return false;

            if (DataDictionary.EntitiesCutOff != EntitiesCutOff)
            {
                return true;
            }

            if (DataDictionary.EntitiesBooster != EntitiesBooster)
            {
                return true;
            }

            foreach (Entity entity in _entityTreeListView.ItemsChangedList.Keys)
            {
                if (SaveIsNeeded(entity, _entityTreeListView.ItemsChangedList[entity]))
                    return true;
            }

            if (SaveGroupsIsNeeded(GroupList))
                return true;

            if (m_sparsityOperations != null && m_sparsityOperations.Count > 0)
                return true;

            return false;
        }

        /// <summary>
        /// Returns false without sending anything if a validation fails. It returns true when a
        /// background save was started, before that save has finished. When nothing differs, it
        /// returns false and no server call is made.
        /// </summary>
        public override bool Save()
        {
            if (m_FaultedState)
            {
                return false;
            }

            var result = string.Empty;

            // The max-item consistency check covers only the changed entities when there are any,
            // and every entity otherwise. A non-empty result is only a warning, and saving
            // continues.
            if (_entityTreeListView.ItemsChangedList.Keys.ToList().Count != 0)
            {
                result = DBManagerUtils.CheckMaxItemConsistency(this.DataDictionary, _entityTreeListView.ItemsChangedList.Keys.ToList());
                if (!string.IsNullOrEmpty(result))
                {
                    BoardMessageBox.Show(result, "Save Warning", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            else
            {
                result = DBManagerUtils.CheckMaxItemConsistency(this.DataDictionary, this.DataDictionary.Entities_Flat);
                if (!string.IsNullOrEmpty(result))
                {
                    BoardMessageBox.Show(result, "Save Warning", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            
            // Cutoff and booster are always included in the parameters, whether or not they
            // changed.
            EntitiesManagementParams parameters = new EntitiesManagementParams();
            parameters.EntitiesCutOff = this.EntitiesCutOff;
            parameters.EntitiesBooster = this.EntitiesBooster;
            // Entities marked for deletion skip validation. Every other changed entity must have a
            // description, a unique name and a valid desc width. The first failure shows a message
            // and aborts the whole save.
            foreach (Entity tempEntity in _entityTreeListView.ItemsChangedList.Keys)
            {
                //Enforcing some validations
                if (_entityTreeListView.ItemsChangedList[tempEntity] != DBActionEnum.DeleteFromDB)
                {
                    if (String.IsNullOrEmpty(tempEntity.Description))
                    {
                        BoardMessageBox.Show("Every entity must have a description.\r\nPlease set the description or remove the entity before saving.", "Save Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return false;
                    }

                    foreach (Entity item in TempEntityGroups.ItemList)
                    {
                        if (tempEntity != item && item.Description != null && item.Description.Equals(tempEntity.Description))
                        {
                            BoardMessageBox.Show("An entity with this name already exists.");
                            return false;
                        }
                    }

                    // These checks repeat the desc-width rules of ValidateDescWidth, because a
                    // value can reach the entity without passing through that validator.
                    if (tempEntity.CoreEntity.DescWidth < 0)
                    {
                        BoardMessageBox.Show(string.Format(Localize.Me("Entity '{0}' has a wrong Desc Width.\r\nPlease set it or remove the entity before saving."), tempEntity.Description), Localize.Me("Save Error"), MessageBoxButton.OK, MessageBoxImage.Exclamation, false);
                        return false;
                    }
                    if (tempEntity.CoreEntity.DescWidth != 0 && tempEntity.CoreEntity.DescWidth < tempEntity.CoreEntity.CodeWidth)
                    {
                        BoardMessageBox.Show(string.Format(Localize.Me("Entity '{0}' must have a Desc Width greater than the Code Width.\r\nPlease set it or remove the entity before saving."), tempEntity.Description), Localize.Me("Save Error"), MessageBoxButton.OK, MessageBoxImage.Exclamation, false);
                        return false;
                    }
                }

                //Verify if this an iteme that's changes or created
                if (SaveIsNeeded(tempEntity, _entityTreeListView.ItemsChangedList[tempEntity]))
                {
                    // Only entries that SaveIsNeeded confirms are sent. An unchanged entity left
                    // in ItemsChangedList is not sent.
                    parameters.EntitiesChanged.Add(tempEntity.CoreEntity, _entityTreeListView.ItemsChangedList[tempEntity]);
                }
            }

            // In temporal mode GroupList stays null. SaveGroupsIsNeeded returns false for temporal
            // mode before it reads the list.
            if (!_isTemporal)
            {
                parameters.GroupList = this.GroupList;
            }
            else
            {
                parameters.GroupList = null;
            }

            bool saveEntities = false;
            bool saveSparsity = false;

            if (m_sparsityOperations != null && m_sparsityOperations.Count > 0)
                saveSparsity = true;

            // Entities are committed when any entity, the grouping, the cutoff or the booster
            // differs. Sparsity edits are sent separately.
            if (parameters.EntitiesChanged.Count > 0 || SaveGroupsIsNeeded(parameters.GroupList) || DataDictionary.EntitiesCutOff != EntitiesCutOff || DataDictionary.EntitiesBooster != EntitiesBooster)
                saveEntities = true;

            // The current list is captured in a local variable. If EnableGUI replaces
            // m_sparsityOperations with a new list while the save runs, the worker still sends and
            // clears the list captured here.
            List<SparsityOperation> sparsityOperations = m_sparsityOperations;
            if (saveEntities || saveSparsity)
            {
                BoardSilverlightSharedStructures.BoardDoWorkEventHandler<object, ServerResponse> doWorkEvent = (o, workEvents) =>
                {
                    // Sparsities are saved before the entity commit. Only the entity commit sets
                    // the worker result, so a sparsity-only save completes with no response
                    // object.
                    if (saveSparsity)
                    {
                        BoardServerInterface.BoardServerInterface.SaveSparsities(CurrentDatabase, sparsityOperations);
                        sparsityOperations.Clear();
                    }
                    if (saveEntities)
                    {
                        workEvents.Result = BoardServerInterface.BoardServerInterface.CommitEntitiesChanges(CurrentDatabase, parameters);
                    }
                };

                // After the worker ends, the dictionary is reloaded and a full cube analysis is
                // run on the reloaded DataDictionary.
                RunWorkerCompletedDelegate<ServerResponse> workCompleted = (response) =>
                {
                    UpdateDataDictionary(null);
                    BoardClientLibrary.CubeAnalyzer.RunFullAnalysis(this.DataDictionary, false);
                };

                LaunchBackgroundWorker<object, ServerResponse>(doWorkEvent, workCompleted, null);

            }

            return saveEntities || saveSparsity;
        }
        #endregion Save

        #region Update UI
        /// <summary>
        /// Rebuilds TempEntityGroups from DataDictionary, discarding the current working rows.
        /// Entities are added through Cloner.Clone rather than taken directly, and SaveIsNeeded
        /// later compares the edited objects with DataDictionary.Entities. base.UpdateWindow and
        /// its callback run even when there is no dictionary or the state is faulted.
        /// </summary>
        protected override void UpdateWindow(OperationCallback OnAfterUpdateDelegate)
        {
            // The container is replaced before the data check, so a missing dictionary or a
            // faulted state leaves an empty tree.
            TempEntityGroups = new GroupContainer<Entity, Group<Entity>>();

            if (DataDictionary != null && !m_FaultedState)
            {
                NotifyPropertyChanged("Sparsities");

                EntitiesCutOff = this.DataDictionary.EntitiesCutOff;
                EntitiesBooster = this.DataDictionary.EntitiesBooster;

                if (_isTemporal)
                {
                    Group<Entity> group = new Group<Entity>("Time Entities");
                    this.TempEntityGroups.AdvancedObservableDataModel.ObservableDataModel.Add(group);
                    // Temporal mode scans only Idx 1 to 10 and keeps those flagged IsTime, all in
                    // one group.
                    for (int entityIdx = 1; entityIdx <= 10; entityIdx++)
                    {
                        if (this.DataDictionary.Entities.ContainsKey(entityIdx) && this.DataDictionary.Entities[entityIdx].IsTime)
                            group.AdvancedObservableDataModel.ObservableDataModel.Add(Cloner.Clone<Entity>(this.DataDictionary.Entities[entityIdx]));
                    }
                }
                else
                {
                    List<int> idxs = new List<int>();

                    Group<Entity> unassignedEntityGroup = null;
                    Group<Entity> group;
                    foreach (DB_Group dbGroup in this.DataDictionary.EntityGroups)
                    {
                        group = new Group<Entity>(dbGroup.Description);
                        // An existing group with this exact description is reused for ungrouped
                        // entities, rather than a second one being created.
                        if (dbGroup.Description == "Unassigned entities")
                            unassignedEntityGroup = group;

                        this.TempEntityGroups.AdvancedObservableDataModel.ObservableDataModel.Add(group);
                        foreach (int entityIdx in dbGroup.Items)
                        {
                            idxs.Add(entityIdx);
                            group.AdvancedObservableDataModel.ObservableDataModel.Add(Cloner.Clone<Entity>(this.DataDictionary.Entities[entityIdx]));
                        }
                    }


                    //Verify if we have all entities on groups
                    foreach (int idx in this.DataDictionary.Entities.Keys)
                    {
                        // Entities missing from every group, and not temporal or time entities,
                        // are collected into "Unassigned entities". That group is added at the end
                        // if the dictionary had none, so no ordinary entity is left out of the
                        // tree.
                        if (false == idxs.Contains(idx) && !this.DataDictionary.Entities[idx].IsTemporal && !this.DataDictionary.Entities[idx].IsTime)
                        {
                            if (unassignedEntityGroup == null)
                            {
                                unassignedEntityGroup = new Group<Entity>("Unassigned entities");
                                this.TempEntityGroups.AdvancedObservableDataModel.ObservableDataModel.Add(unassignedEntityGroup);
                            }

                            unassignedEntityGroup.AdvancedObservableDataModel.ObservableDataModel.Add(Cloner.Clone<Entity>(this.DataDictionary.Entities[idx]));
                        }
                    }
                }

                // Guarantees at least one group, so the scroll call below can always read index 0,
                // even for a database without entities or groups.
                if (this.TempEntityGroups.AdvancedObservableDataModel.Count == 0)
                {
                    Group<Entity> group = new Group<Entity>("Main group");
                    this.TempEntityGroups.AdvancedObservableDataModel.ObservableCollection.Add(group);
                }

                _entityTreeListView.ScrollGroupIntoView(this.TempEntityGroups.AdvancedObservableDataModel.ObservableDataModel[0]);

                EnableGUI();
            }
            base.UpdateWindow(OnAfterUpdateDelegate);
        }

        /// <summary>
        /// Every enable discards pending sparsity edits and fetches the sparsities again, so the
        /// sparsity editor always starts from the server's current values.
        /// </summary>
        protected override void EnableGUI()
        {
            base.EnableGUI();
            _mainContainer.IsEnabled = true;

            m_sparsityOperations = new System.Collections.Generic.List<SparsityOperation>();
            InitializeSparsities();
        }

        protected override void DisableGUI()
        {
            base.DisableGUI();
            _mainContainer.IsEnabled = false;
        }

        /// <summary>
        /// Gives a newly inserted row caching on and the first free name in the sequence "New
        /// Entity", "New Entity 1", "New Entity 2" and so on. Example: if "New Entity" and "New
        /// Entity 1" exist, the new row gets "New Entity 2".
        /// </summary>
        private void Entities_ItemInserted(object sender, ItemChangedEventArgs<Entity> args)
        {
            EntityTreeListViewControl list = sender as EntityTreeListViewControl;

            if (list != null)
            {
                args.ItemChanged.Caching = true;

                string baseName = Localize.Me("New Entity");
                string testName = baseName;
                int idx = 0;
                // The loop ends once a candidate matches no item's Extended. Each pass scans every
                // displayed entity, so a free name is always found eventually.
                while (true)
                {
                    bool exists = false;
                    foreach (Entity item in TempEntityGroups.ItemList)
                    {
                        if (item.Extended == testName)
                        {
                            exists = true;
                            break;
                        }
                    }

                    if (exists == false)
                    {
                        args.ItemChanged.Extended = testName;
                        break;
                    }
                    idx++;
                    testName = baseName + " " + idx;
                }
            }
        }
        #endregion Update UI

        #region GraphicalTreeView

        /// <summary>
        /// Raises change notification on set. UpdateWindow also notifies this property before
        /// InitializeSparsities replaces the list.
        /// </summary>
        public List<Sparsity> Sparsities
        {
            get { return m_sparsities; }
            set
            {
                m_sparsities = value;
                NotifyPropertyChanged("Sparsities");
            }
        }

        #region Variables definition

        System.Collections.Generic.List<Sparsity> m_sparsities;
        private HierarchicalGraph.HierarchicalGraphDirection m_graphDirection;
        private bool m_IsGraphTreeExpanded;

        #endregion

        /// <summary>
        /// Loads the sparsity list from the server synchronously. In a faulted state or in temporal
        /// mode the list is set to null instead.
        /// </summary>
        private void InitializeSparsities()
        {
            if (!m_FaultedState && !this.IsTemporal)
            {
                this.Sparsities = BoardServerInterface.BoardServerInterface.GetSparsities(this.CurrentDatabase); 
            }
            else
            {
                this.Sparsities = null;
            }
        }

        /// <summary>
        /// Same bookkeeping as the max-item handler, for the sparsity type. Example with stored
        /// MaxItemNr 100 and type Dense: choosing Sparse adds (100, Sparse). Choosing Dense again,
        /// while the entry still holds 100, removes it.
        /// </summary>
        private void ComboBoxSparsityType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBox comboBoxSparsityType = sender as System.Windows.Controls.ComboBox;

            if (comboBoxSparsityType == null)
                return;

            Sparsity sparsity = comboBoxSparsityType.Tag as Sparsity;

            if (sparsity == null)
                return;

            // When an entry exists and the selection and its number both match the stored values,
            // the entry is removed. Otherwise only its type is updated and the handler returns.
            SparsityOperation previousSparsityOperation = null;
            foreach (SparsityOperation operation in m_sparsityOperations)
            {
                if (operation.SparsityName == sparsity.Name)
                {
                    if ((SparseModeEnum)comboBoxSparsityType.SelectedItem == sparsity.SparsityType && operation.NewMaxItemNumber == sparsity.MaxItemNr)
                    {
                        previousSparsityOperation = operation;
                        break;
                    }
                    else
                    {
                        operation.NewSparsityType = (SparseModeEnum)comboBoxSparsityType.SelectedItem;
                    }
                    return;
                }
            }

            if (previousSparsityOperation != null)
            {
                m_sparsityOperations.Remove(previousSparsityOperation);
                return;
            }

            if (sparsity.SparsityType != (SparseModeEnum)comboBoxSparsityType.SelectedItem)
                m_sparsityOperations.Add(new SparsityOperation(sparsity.Name, sparsity.MaxItemNr, (SparseModeEnum)comboBoxSparsityType.SelectedItem));
        }

        /// <summary>
        /// Any selection is reset immediately, so the details list stays display-only.
        /// </summary>
        private void ListBoxSparsityDetails_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox listBox = sender as ListBox;

            if (listBox != null)
                listBox.SelectedIndex = -1; //Disable selecting items in this ListBox
        }

        /// <summary>
        /// Looks the slider up by name on the main window. Any exception during the lookup gives
        /// null instead of propagating.
        /// </summary>
        public System.Windows.Controls.Slider ZoomSlider
        {
            get
            {
                try
                {
                    return BoardBaseClasses.BoardContext.Current.MainWindow.FindName("scaleSlider") as System.Windows.Controls.Slider;
                }
                catch
                {
                    return null;
                }
            }
        }

        public HierarchicalGraph.HierarchicalGraphDirection GraphDirection
        {
            get { return m_graphDirection; }
            set { m_graphDirection = value; NotifyPropertyChanged("GraphDirection"); }
        }

        /// <summary>
        /// A new two-item list is returned on each read, offering only the left-to-right and
        /// bottom-up directions.
        /// </summary>
        public List<HierarchicalGraph.HierarchicalGraphDirection> Directions
        {
            get { return new List<HierarchicalGraph.HierarchicalGraphDirection>() { HierarchicalGraph.HierarchicalGraphDirection.LeftToRight, HierarchicalGraph.HierarchicalGraphDirection.BottomUp }; }
        }

        public bool IsGraphTreeExpanded
        {
            get
            {
                return m_IsGraphTreeExpanded;
            }
            set
            {
                m_IsGraphTreeExpanded = value;
                NotifyPropertyChanged("IsGraphTreeExpanded");
            }
        }

        /// <summary>
        /// The expanded or collapsed state is also written to AutoExpandEntities, which the
        /// constructor reads to expand the graph when the panel is next created.
        /// </summary>
        private void ButtonExpandGraph_Click(object sender, RoutedEventArgs e)
        {
            this.GraphicalTreeview.Items.Refresh();
            this.IsGraphTreeExpanded = true;
            BoardSharedStructures.ClientSettings.Default.AutoExpandEntities = true;
        }

        private void ButtonCollapseGraph_Click(object sender, RoutedEventArgs e)
        {
            this.GraphicalTreeview.Items.Refresh();
            this.IsGraphTreeExpanded = false;
            BoardSharedStructures.ClientSettings.Default.AutoExpandEntities = false;
        }

        /// <summary>
        /// Selection in the graph is undone as soon as it happens, so clicks only open the elements
        /// dialog.
        /// </summary>
        private void GraphicalTreeview_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeView tv = sender as TreeView;
            if (tv != null)
            {
                TreeViewUtils.UnselectItems(tv);
            }
        }

        /// <summary>
        /// Handles the MouseLeftButtonUp event of entities shown in the hierarchical graph. Opens the Elements Configuration popup window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GraphEntity_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Entity entity = null;

            try
            {
                // The click source can be the TextBlock or the Border of the entity template. Both
                // resolve to the ContentPresenter's Entity content, and a failed cast ignores the
                // click.
                if (e.Source is TextBlock)
                {
                    entity = (Entity)((ContentPresenter)((TextBlock)e.Source).TemplatedParent).Content;
                }
                else if (e.Source is Border)
                {
                    entity = (Entity)((ContentPresenter)((Border)e.Source).TemplatedParent).Content;
                }
                else
                    return;
            }
            catch (Exception)
            { return; }

            if (entity == null)
                return;


            this.ViewElements(entity);
        }

        /// <summary>
        /// Pressing Enter in a TextBox moves focus to the next element, the same way Tab does.
        /// </summary>
        private void TextBox_NavigateAway(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return && sender != null && sender is System.Windows.Controls.TextBox)
            {
                TextBox textBox = sender as TextBox;
                textBox.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
            }
        }
        #endregion

        #region ReplicateEntity
        /// <summary>
        /// Pending changes are handled first. Yes starts Save, No keeps them unsaved, and Cancel
        /// aborts the replication. The GUI is disabled only while the question is shown.
        /// </summary>
        private void ButtonReplicateEntity_Click(object sender, ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs e)
        {
            // Offers to save pending changes before replicating
            MessageBoxResult result;
            if (SaveIsNeeded())
            {
                this.DisableGUI();
                result = BoardMessageBox.Show(string.Format(Localize.Me("You have some pending changes on {0}. Save it now?"), this.CurrentDatabase), Localize.Me("Save Changes"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question, false);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        Save();
                        this.EnableGUI();
                        break;
                    case MessageBoxResult.No:
                        this.EnableGUI();
                        break;
                    case MessageBoxResult.Cancel:
                        this.EnableGUI();
                        return;
                }
            }

            // The replication dialog takes the database name. Its OK result is acted on only when
            // an entity was chosen in it.
            TelriVio.ReplicateEntityControl control = new ReplicateEntityControl(this.CurrentDatabase);
            BoardModalWindow boardModalWindow = new BoardModalWindow(control, control.OkButton, control.CancelButton)
            {
                Title = Localize.Me("Replicate Entity")
            };
            boardModalWindow.WindowClosed += delegate(object s1, DialogCloseEventArgs args)
            {
                if (args.ClickedClosingButton == control.OkButton)
                {
                    // The server replicates the chosen entity by its Idx, and the dictionary is
                    // then reloaded.
                    if (control.TempEntity != null)
                    {
                        BoardSilverlightSharedStructures.BoardDoWorkEventHandler<object, ServerResponse> doWorkEvent = (o, workEvents) =>
                        {
                            workEvents.Result = BoardServerInterface.BoardServerInterface.ReplicateEntity(this.CurrentDatabase, control.TempEntity.Idx);
                        };
                        RunWorkerCompletedDelegate<ServerResponse> workCompleted = (result2) =>
                        {
                            UpdateDataDictionary(null);
                        };
                        LaunchBackgroundWorker<object, ServerResponse>(doWorkEvent, workCompleted, null);
                    }
                }
            };
            boardModalWindow.ShowDialog(false);
        }
        #endregion

        /// <summary>
        /// Factor by which the maximum item number of the entities is increased.
        /// </summary>
        public float Multiplier { get => _multiplier; set => _multiplier = value; }

        /// <summary>
        /// Default factor of 1.20, passed to the server when the maximum item numbers are raised.
        /// </summary>
        private float _multiplier = 1.20f;

        /// <summary>
        /// After a backup warning and confirmation, the server is asked to raise the maximum item
        /// numbers by Multiplier. A progress window is shown while the work runs.
        /// </summary>
        private void MaximizeItemNr_Click(object sender, ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs e)
        {
            if (ServiceLocator.MessageBoxService.Show(Localize.Me("Please make a backup before performing this action.\r\nAre you sure you want to continue?"), Localize.Me("Increase Max Item Nr"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            // The progress window is created before the worker starts, so both the completion
            // handler and the failure handler can close it.
            EvvaRex.BoardProcedures.ProcedureRunningWindow pW = new EvvaRex.BoardProcedures.ProcedureRunningWindow(Procedures.ProcedureWindowEnum.ItemsLoad);
            BoardSilverlightSharedStructures.BoardDoWorkEventHandler<object, ServerResponse> doWorkEvent = (o, workEvents) =>
                {
                    workEvents.Result = BoardServerInterface.BoardServerInterface.MaximizeItemNr(this.CurrentDatabase, Multiplier);
                };

                TelriVio.RunWorkerCompletedDelegate<ServerResponse> workCompleted = (result) =>
                {
                    UpdateDataDictionary(null);
                    pW.Close();
                    ServiceLocator.MessageBoxService.Show("Operation completed successfully.");
                };

                // On failure only a generic message is shown, and the dictionary is not reloaded.
                TelriVio.RunWorkerFailedDelegate<ServerResponse> runWorkerFailed = (result) =>
                {
                    ServiceLocator.MessageBoxService.Show("An error occurred");
                    pW.Close();
                };

                LaunchBackgroundWorker<object, ServerResponse>(doWorkEvent, workCompleted, runWorkerFailed);

                // The window is shown after the worker has been launched.
                pW.Show(false, false);

        }
    }
}
