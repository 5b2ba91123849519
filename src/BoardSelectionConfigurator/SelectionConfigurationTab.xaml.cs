/*
 * Lets a user build per-entity selections for one database and shows every visible entity with its
 * count of active elements. Dialogs opened from entity buttons, such as the member picker and the
 * dynamic selection dialogs, feed their result through AddSelection or RemoveSelection into
 * Execute. Execute passes the list to the parent window's ExecuteSelections and takes the
 * response's client selection, active counts and server filters back into this control. New
 * actions push the resulting list onto SelectionHistory, while Back and Forward move the history
 * and replay its current entry without pushing. Reset-all either asks the server to reset, when
 * the profile requires it, or builds an IsEmpty filter for each entity locally.
 */
#region Using directives

using System;

using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using BoardSharedStructures;
using BoardCommonUtilities;

using System.ComponentModel;
using System.Collections;
using BoardClientLibrary.DataStructures;
using BoardClientLibrary;
using TelriVio;
using BoardBaseClasses;
using BoardProcedures;
using BoardUtilities;

using BoardClientLibrary.DataStructures;

using BoardSharedStructures.ExtensionMethods;
using BoardServerInterface;
using BoardClientLibrary;

#endregion

namespace BoardSelectionConfigurator
{
	public partial class SelectionConfigurationTab : BoardBindableUserControl, IBoardBaseWindow
    {
		#region fields
		/// <summary>
		/// When false, EntitiesFlatList's predicate flags temporal entities alongside the other
		/// hidden ones.
		/// </summary>
		private bool _doShowTemporalEntities = true;
		/// <summary>
		/// Global switch: when false, the member dialog's CanExclude is forced to false whatever
		/// the per-tree checks in EntityButtonClicked decide.
		/// </summary>
		private bool m_CanExclude = true;
		/// <summary>
		/// When true, entities whose core entity has AllowUserView false are flagged in
		/// EntitiesFlatList's predicate.
		/// </summary>
		private bool _considerUserView;
		/// <summary>
		/// Created lazily by the SelectionHistory getter; code reaches it through that property.
		/// </summary>
		private SelectionHistory m_selectionHistory = null;
		private string m_databaseName;
		public static double MAX_PERCENTBAR_WIDTH = 70;
		private bool m_isOffice;
		/// <summary>
		/// Maps an entity index to the active element count from the last server response; entities
		/// missing from it fall back to their ItemNumber.
		/// </summary>
		private GenericSerializableHashtable<int, int> m_activeElementsCount;
		/// <summary>
		/// Backing value for GraphicalView, used only when the running application is not a
		/// BoardBaseApplication.
		/// </summary>
		private bool m_graphicalView = false;
		#endregion

		#region constructors
		/// <summary>
		/// Same as the main constructor with temporal entities shown.
		/// </summary>
		public SelectionConfigurationTab(bool considerUserView, List<UserSelection> userSelection, string dbName, GenericSerializableHashtable<int, int> activeElementsCount, SelectionConfigurationWindow parentWindow, List<FilterParams> serverFilters)
			: this(considerUserView, userSelection, dbName, activeElementsCount, parentWindow, serverFilters, true)
		{
		}
		/// <summary>
		/// Every property is set before InitializeComponent, so bindings created by the XAML read
		/// populated values on their first evaluation.
		/// </summary>
		public SelectionConfigurationTab(bool considerUserView, List<UserSelection> userSelection, string dbName, GenericSerializableHashtable<int, int> activeElementsCount, SelectionConfigurationWindow parentWindow, List<FilterParams> serverFilters, bool doShowTemporalEntities)
        {
			_considerUserView = considerUserView;
			_doShowTemporalEntities = doShowTemporalEntities;
			this.ParentWindow = parentWindow;
			this.DatabaseName = dbName;
			this.ActiveElementsCount = activeElementsCount;
            // On a new instance the history has just been created by the getter, so the supplied
            // selection becomes its first entry whenever the history reports no current selection.
            if (CurrentUserSelection == null)
            {
				SelectionHistory.AddSelection(userSelection);
            }
			// A null argument leaves ServerSelection null; EntityButtonClicked treats that as a
			// cue to run the parent window's initial selection first.
			if(serverFilters != null)
			{
				ServerSelection = serverFilters;
			}
            InitializeComponent();
        }
		#endregion

		#region properties
		/// <summary>
		/// Fixed value on every read, with no setter and no change notification.
		/// </summary>
		public int DynamicSelectionColumnWidth {
			get {
				return 34;
			}
		}
		public int EntityColumnWidth {
			get {
				return 275;
			}
		}
		public bool DoShowTemporalEntities 
		{
			get 
			{ 
				return _doShowTemporalEntities; 
			}
			set 
			{ 
				_doShowTemporalEntities = value;
				NotifyPropertyChanged("DoShowTemporalEntities");
			}
		}

		/// <summary>
		/// Read-only view of the history's current entry; it raises no notification of its own, so
		/// Execute and ExecuteResetAll raise "CurrentUserSelection" themselves after changing the
		/// history.
		/// </summary>
		public List<UserSelection> CurrentUserSelection
		{
			get
			{
				return this.SelectionHistory.CurrentSelection;
			}
        }

		public SelectionHistory SelectionHistory
		{
			get
			{
                // Because the getter recreates the history when the field is null, setting the
                // property to null makes the next read start an empty history.
                return m_selectionHistory ?? (m_selectionHistory = new SelectionHistory());
			}

			set
			{
				m_selectionHistory = value;
				NotifyPropertyChanged("SelectionHistory");
			}
		}

		public List<FilterParams> ServerSelection { get; set; }

		public string DatabaseName
		{
			get
			{
				return m_databaseName;
			}
			set
			{
				m_databaseName = value;
				NotifyPropertyChanged("DatabaseName");
			}
		}

		public SelectionConfigurationWindow ParentWindow { get; set; }

		/// <summary>
		/// The getter never returns null: after ExecuteResetAll assigns null, the next read yields
		/// an empty table, so every entity in EntitiesFlatList shows its ItemNumber.
		/// </summary>
		public GenericSerializableHashtable<int, int> ActiveElementsCount
		{
			get
			{
				if (m_activeElementsCount == null)
				{
					m_activeElementsCount = new GenericSerializableHashtable<int, int>();
				}
				return m_activeElementsCount;
			}
			set
			{
				m_activeElementsCount = value;
				NotifyPropertyChanged("ActiveElementsCount");
			}
		}

		public bool CanExclude
		{
			get
			{
				return m_CanExclude;
			}
			set
			{
				m_CanExclude = value;
				NotifyPropertyChanged("CanExclude");
			}
		}

		public bool IsOfficeAddIn
		{
			get
			{
				return m_isOffice;
			}

			set
			{
				m_isOffice = value;
				NotifyPropertyChanged("IsOfficeAddIn");
			}
		}


		/// <summary>
		/// Inside a BoardBaseApplication the value is persisted in the client setting
		/// ShowGraphicalSelect; otherwise it lives in m_graphicalView, and that branch raises no
		/// change notification.
		/// </summary>
		public bool GraphicalView
		{
			get
			{
				if (Application.Current == null || !(Application.Current is BoardBaseApplication))
				{
					return m_graphicalView;
				}

				return BoardSharedStructures.ClientSettings.Default.ShowGraphicalSelect;
			}

			set
			{
				if (Application.Current == null || !(Application.Current is BoardBaseApplication))
				{
					m_graphicalView = value;
					return;
				}

				BoardSharedStructures.ClientSettings.Default.ShowGraphicalSelect = value;
				NotifyPropertyChanged("GraphicalView");
			}
		}

		/// <summary>
		/// Rebuilt on every read. For example, with ActiveElementsCount holding {5: 12}, entity 5
		/// shows 12, while entity 7, absent from the table, shows its core entity's ItemNumber.
		/// </summary>
		public List<EntityToDisplay> EntitiesFlatList
		{
			get
			{
				List<EntityToDisplay> returnVal = new List<EntityToDisplay>();

				// The predicate is true for disabled entities, for temporal ones when temporal
				// display is off, and for entities not allowed in user view when the user view is
				// considered. This requires a non-empty DatabaseName, because
				// CurrentDataDictionary is null otherwise.
				IEnumerable<Entity> ents = CurrentDataDictionary.GetEntityTreeAsList(ent => (!_doShowTemporalEntities && ent.IsTemporal) || (_considerUserView && ent.CoreEntity.AllowUserView == false) || ent.Enabled == false);

				foreach (Entity ent in ents)
				{
					EntityToDisplay entity = new EntityToDisplay(ent);

					if (ActiveElementsCount != null && ActiveElementsCount.ContainsKey(ent.Idx))
					{
						entity.ElementStatusIsActiveCount = ActiveElementsCount[ent.Idx];
					}
					else
					{
						entity.ElementStatusIsActiveCount = ent.CoreEntity.ItemNumber;
					}
					returnVal.Add(entity);
				}

				return returnVal;
			}
		}

        /// <summary>
        /// Case-insensitive substring match on Extended, so typing "cust" keeps an entity whose
        /// Extended text is "Customer". Empty search text or a missing text box returns the full
        /// list.
        /// </summary>
        public IEnumerable<EntityToDisplay> EntitiesFlatListFiltered
        {
            get
            {
                if (this.TextBoxSearchEntity != null && !String.IsNullOrEmpty(this.TextBoxSearchEntity.Text))
                {
                    return this.EntitiesFlatList.Where(e => e.Extended.ToLowerInvariant().Contains(this.TextBoxSearchEntity.Text.ToLowerInvariant()));
                }

                return this.EntitiesFlatList;
            }
        }

		/// <summary>
		/// Null when DatabaseName is empty; otherwise the dictionary comes from the current
		/// BoardContext.
		/// </summary>
		public DataDictionary CurrentDataDictionary
		{
			get
			{
				if (String.IsNullOrEmpty(this.DatabaseName))
				{
					return null;
				}

				return BoardContext.Current.GetDataDictionary(this.DatabaseName);
			}
		}
		#endregion

		#region event handlers

        /// <summary>
        /// Re-raises GraphicalView after loading so the bindings pick up the persisted setting.
        /// </summary>
        private void ThisWin_Loaded(object sender, RoutedEventArgs e)
        {
			NotifyPropertyChanged("GraphicalView");
        }

		/// <summary>
		/// The button's Tag carries the entity index; the focus runs with sparsity off.
		/// </summary>
		private void EntityFocus_Click(object sender, RoutedEventArgs e)
		{
			int entityIdx = (int)((FrameworkElement)sender).Tag;
			this.ExecuteSelectionTo(this.CurrentUserSelection, entityIdx, false);
		}

		/// <summary>
		/// Opens the time or non-time dynamic selection dialog depending on whether the entity is
		/// temporal, and applies the result only when OK closes it.
		/// </summary>
		private void EntityDynamicSelection_Click(object sender, RoutedEventArgs e)
		{
			int entityIdx = (int)((FrameworkElement)sender).Tag;
			IDynamicSelectionConfigurationDialog cntrl;

			bool isTemporal = CurrentDataDictionary.Entities[entityIdx].IsTemporal;
			if (isTemporal)
			{
				cntrl = new DynamicSelectionConfigurationTime(this.CurrentUserSelection, entityIdx, DatabaseName);
			}
			else
			{
				cntrl = new DynamicSelectionConfigurationNonTime(this.CurrentUserSelection, entityIdx, DatabaseName);
			}

			BoardModalWindow win;
            BoardModalWindow x = new BoardModalWindow(cntrl as FrameworkElement, new Button[] { cntrl.CancelButton, cntrl.OKButton });
            x.HideApplicationName = true;
			x.Title = BoardUtilities.Globalization.Localize.Me("Dynamic Selection on <") + BoardContext.Current.GetDataDictionary(DatabaseName).Entities[entityIdx].Description + ">";
			win = x;
			win.WindowClosed += (sender2, args) =>
			{
				IDynamicSelectionConfigurationDialog control = args.DialogContent as IDynamicSelectionConfigurationDialog;

				// Cancel, or closing without a button, leaves the selection untouched.
				if (control == null || args.ClickedClosingButton == null || args.ClickedClosingButton != control.OKButton)
				{
					return;
				}

				// OK with no new selection means the dynamic selection on this entity is cleared:
				// the entity's entry is removed from the Cloner result and the remaining list is
				// executed and pushed onto the history.
				if (control.NewUserSelection == null)
				{
					List<UserSelection> sel = Cloner.Clone<List<UserSelection>>(this.CurrentUserSelection);
					if (sel == null)
					{
						sel = new List<UserSelection>();
					}

					this.RemoveSelection(sel, entityIdx);

					this.ExecuteSelection(sel, true);
					return;
				}
				else
				{
					this.AddSelection(control.NewUserSelection);
				}
			};
			// A temporal dialog opens at 530 by 250 and a non-temporal one at 380 by 70, each
			// placed near the mouse cursor.
			if (isTemporal)
			{
				win.ShowDialog(530, 250, WindowsOpeningPosition(530, 250).X, WindowsOpeningPosition(530, 250).Y, false, true, true);
			}
			else
			{
				win.ShowDialog(380, 70, WindowsOpeningPosition(380, 70).X, WindowsOpeningPosition(380, 70).Y, false, true, true);
			}
		}

		/// <summary>
		/// Starts at the cursor and pulls the window back when it would reach the primary screen's
		/// edge. For example, with the cursor at (1800, 400), width 530 and a screen 1920 wide,
		/// 1800+530 reaches 1920, so X becomes 1920-580=1340; with height 250 on a 1080-high
		/// screen, Y stays at 400.
		/// </summary>
		System.Drawing.Point WindowsOpeningPosition(double width, double height)
		{
			System.Drawing.Point pos = System.Windows.Forms.Cursor.Position;
			if((pos.X + width) >= SystemParameters.PrimaryScreenWidth)
			{
				pos.X = (int) (SystemParameters.PrimaryScreenWidth - (width + 50));
			}
			if ((pos.Y + height) >= SystemParameters.PrimaryScreenHeight)
			{
				pos.Y = (int)(SystemParameters.PrimaryScreenHeight - (height + 50));
			}

			return pos;
		}

		/// <summary>
		/// Resets an entity. A Tree value of 0 drops only that entity's selection; otherwise every
		/// selection on an entity of the same tree is dropped, so resetting a tree-3 entity clears
		/// all tree-3 selections. The wait cursor is restored in finally even when a lookup throws.
		/// </summary>
		void EntityReset_Click(object sender, RoutedEventArgs e)
		{
            try
            {
                MouseManager.SetWait();
                int entityIdx = (int)(((FrameworkElement)sender).Tag);
                int tree = CurrentDataDictionary.GetEntity(entityIdx).Tree;

                List<UserSelection> selection = new List<UserSelection>();

                if (this.CurrentUserSelection != null)
                {
                    if (tree == 0)
                    {
                        foreach (UserSelection sel in this.CurrentUserSelection)
                        {
                            if (sel.EntityIdx != entityIdx)
                            {
                                selection.Add(sel);
                            }
                        }
                    }
                    else //tree selection
                    {
                        foreach (UserSelection sel in this.CurrentUserSelection)
                        {
                            if (CurrentDataDictionary.Entities[sel.EntityIdx].Tree != tree)
                            {
                                selection.Add(sel);
                            }
                        }
                    }
                }

                this.ExecuteSelection(selection, true);
            }
            finally
            {
                MouseManager.SetToNull();
            }

		}

        /// <summary>
        /// Applies the member dialog's result only when it was closed with Select or Exclude and
        /// actually produced a selection.
        /// </summary>
        private void Occurrences_WindowClosed(object sender, DialogCloseEventArgs args)
        {
            SelectMembersWindow control = args.DialogContent as SelectMembersWindow;

            if (control == null || args.ClickedClosingButton == null || (args.ClickedClosingButton != control.Button_Select && args.ClickedClosingButton != control.Button_Exclude))
            {
                return;
            }

            if (control.NewUserSelection == null)
            {
                return;
            }

            AddSelection(control.NewUserSelection);
        }
        /// <summary>
        /// Replaces any existing selection on the same entity, drops dynamic selections on that
        /// entity's tree, appends the new one and executes it with a history push, so each entity
        /// holds at most one entry afterwards.
        /// </summary>
        private void AddSelection(UserSelection newUserSelection)
        {
            List<UserSelection> expandedSelection = Cloner.Clone<List<UserSelection>>(CurrentUserSelection);
            if (expandedSelection == null)
            {
                expandedSelection = new List<UserSelection>();
            }

            this.RemoveSelection(expandedSelection, newUserSelection.EntityIdx);
            this.RemoveDynamicSelectionOnSameTree(expandedSelection, newUserSelection);

            expandedSelection.Add(newUserSelection);
            this.ExecuteSelection(expandedSelection, true);
		}

		private void RemoveDynamicSelectionOnSameTree(List<UserSelection> sel, UserSelection newUserSelection)
		{
			ClientFilters.RemoveDynamicSelectionOnSameTree(sel, newUserSelection.EntityIdx, CurrentDataDictionary);
		}

		/// <summary>
		/// Removes only the first entry for the entity; the loop stops at the first match.
		/// </summary>
		private void RemoveSelection(List<UserSelection> sel, int entityIdx)
		{
			UserSelection toRemove = null;

			foreach (UserSelection us in sel)
			{
				if (us.EntityIdx == entityIdx)
				{
					toRemove = us;
					break;
				}
			}
			if (toRemove != null)
			{
				sel.Remove(toRemove);
			}
		}
		/// <summary>
		/// Moves the history and replays its entry without pushing, so the history position is not
		/// disturbed; at the oldest entry nothing happens.
		/// </summary>
		private void ButtonBack_Click(object sender, RoutedEventArgs e)
		{
			if (!this.SelectionHistory.CanMoveBack)
			{
				return;
			}
			this.SelectionHistory.MoveBack();
			this.ExecuteSelection(this.CurrentUserSelection, false);
		}
		/// <summary>
		/// Mirror of ButtonBack_Click for the newer entry.
		/// </summary>
		private void ButtonForward_Click(object sender, RoutedEventArgs e)
		{
			if (!this.SelectionHistory.CanMoveForward)
			{
				return;
			}

			this.SelectionHistory.MoveForward();
			this.ExecuteSelection(this.CurrentUserSelection, false);
		}

		private void ResetAll_Click(object sender, RoutedEventArgs e)
		{
			this.ExecuteResetAll();
		}
        
		/// <summary>
		/// Clears the history first. When the profile has select-on-profile, the server performs
		/// the reset; a null response drops to the manual path instead.
		/// </summary>
		private void ExecuteResetAll()
		{
            try
            {
                MouseManager.SetWait();
                this.SelectionHistory.Clear();
                bool doManual = BoardContext.Current.GetDbSecuritySettings(this.DatabaseName).HasSelectOnProfile;
                if (doManual)
                {
                    SelectResponse response = BoardServerInterface.BoardServerInterface.ResetAllSelection(this.DatabaseName);
                    if (response == null)
                    {
                        doManual = false;
                    }
                    else
                    {
                        if (this.ParentWindow.ServerFilters == null)
                        {
                            this.ParentWindow.ServerFilters = new ServerFilters();
                        }

                        // The existing entry for this database is removed first so Add inserts a
                        // fresh one.
                        if(this.ParentWindow.ServerFilters.Selections.ContainsKey(this.DatabaseName))
                        {
                            this.ParentWindow.ServerFilters.Selections.Remove(this.DatabaseName);
                        }
                        this.ParentWindow.ServerFilters.Selections.Add(this.DatabaseName, response.ServerFilters.Selections[DatabaseName]);

                        if (this.ParentWindow.ClientFilters.Selections.ContainsKey(this.DatabaseName))
                        {
                            this.ParentWindow.ClientFilters.Selections.Remove(this.DatabaseName);
                        }
                        this.ParentWindow.ClientFilters.Selections.Add(this.DatabaseName, new List<UserSelection>());

                        // Counts are replaced only when the response carries a non-null entry for
                        // this database; otherwise the previous counts stay.
                        if (response.ClientFilters.IsInitialized && response.ClientFilters.ActiveCountSelection != null && response.ClientFilters.ActiveCountSelection.ContainsKey(this.DatabaseName) && response.ClientFilters.ActiveCountSelection[this.DatabaseName] != null)
                        {
                            this.ActiveElementsCount = response.ClientFilters.ActiveCountSelection[this.DatabaseName];
                        }

                        this.SelectionHistory.AddSelection(new List<UserSelection>());
                        this.ServerSelection = response.ServerFilters.Selections[this.DatabaseName];
                    }
                }
                // Manual reset: the history gets an empty selection, every entity gets an IsEmpty
                // filter, and the counts become null so the list falls back to each entity's
                // ItemNumber.
                if (doManual == false)
                {
                    this.SelectionHistory.AddSelection(new List<UserSelection>());
                    this.ServerSelection = new List<FilterParams>();
                    foreach (int en in this.CurrentDataDictionary.Entities.Keys)
                    {
                        FilterParams fp = new FilterParams
                        {
                            EntityIdx = en,
                            FilterMode = FiltersTypeEnum.IsEmpty
                        };
                        this.ServerSelection.Add(fp);
                    }
                    this.ActiveElementsCount = null;
                }

                NotifyPropertyChanged("CurrentUserSelection");
                NotifyPropertyChanged("EntitiesFlatList");
                NotifyPropertyChanged("EntitiesFlatListFiltered");
            }
            finally
            {
                MouseManager.SetToNull();
            }

		}

		/// <summary>
		/// Focuses on an entity. If the entity is not cached, has no server filter, or has more
		/// than 200 active elements, the server performs the focus. Otherwise the active elements
		/// become a static selection built here, so 150 active elements give a 150-element static
		/// selection, while 201 go to the server.
		/// </summary>
		private void ExecuteSelectionTo(List<UserSelection> userSelection, int entityIdx, bool useSparsity)
		{
            try
            {
                MouseManager.SetWait();
                // Returns early on a null selection; the finally block still restores the cursor.
                if (userSelection == null)
                {
                    return;
                }

                if (this.CurrentDataDictionary.GetEntity(entityIdx).Caching == false)
                {
                    ExecuteFocus(userSelection, entityIdx, useSparsity);
                    return;
                }

                FilterParams filter = null;
                if (this.ServerSelection != null)
                {
                    filter = this.ServerSelection.Find(target => target.EntityIdx == entityIdx);
                }

                if (filter == null)
                {
                    ExecuteFocus(userSelection, entityIdx, useSparsity);
                    return;
                }

                EntityElementsList el = new EntityElementsList(this.CurrentDataDictionary.GetEntity(entityIdx), DatabaseName, null, BoardUtilities.SearchOption.FromAllSearch);
                List<Element> activeElements = el.GetActiveElements(filter);

                if (activeElements.Count > 200)
                {
                    ExecuteFocus(userSelection, entityIdx, useSparsity);
                    return;
                }

                int currentTree = CurrentDataDictionary.GetEntity(entityIdx).Tree;

                // Drops all selections on the focused entity's tree, including the entity itself.
                // An entity with Tree 0 belongs to no tree, so only its own selection is dropped.
                List<UserSelection> newUserSelection = userSelection.FindAll(target => target.EntityIdx != entityIdx && (currentTree == 0 || CurrentDataDictionary.GetEntity(target.EntityIdx).Tree != currentTree));

                UserSelection us = new UserSelection(entityIdx, UserSelectionMode.StaticSelection);
                foreach (Element elem in activeElements)
                {
                    us.ElementsList.Add(new UserSelectionElement(elem.Idx));
                }
                newUserSelection.Add(us);

                ExecuteSelection(newUserSelection, true, entityIdx, useSparsity);
            }
            finally
            {
                MouseManager.SetToNull();
            }
		}

        /// <summary>
        /// Public entry point with no focus target, marked by -1.
        /// </summary>
        public void ExecuteSelection(List<UserSelection> userSelection, bool pushOnHistory)
        {
            this.Execute(userSelection, pushOnHistory, false, -1, false);
        }

        private void ExecuteSelection(List<UserSelection> userSelection, bool pushOnHistory, int entityIdxTo, bool useSparsityOnFocus)
        {
            this.Execute(userSelection, pushOnHistory, false, entityIdxTo, useSparsityOnFocus);
        }

        private void ExecuteFocus(List<UserSelection> userSelection, int entityIdxTo, bool useSparsityOnFocus)
        {
            this.Execute(userSelection, true, true, entityIdxTo, useSparsityOnFocus);
        }


        /// <summary>
        /// The response's client selection for this database replaces the list passed in, so the
        /// history records what the server returned rather than the request. Counts are updated
        /// before the push, and the notifications come last so bindings see the final state. Server
        /// filters are taken whenever the key is present, even with a null value.
        /// </summary>
        private void Execute(List<UserSelection> userSelection, bool pushOnHistory, bool isSelectionTo, int entityIdxTo, bool useSparsityOnFocus)
        {
            SelectResponse response = this.ParentWindow.ExecuteSelections(this.DatabaseName, userSelection, isSelectionTo, entityIdxTo, useSparsityOnFocus);

            if (response.ClientFilters.IsInitialized && response.ClientFilters.Selections != null && response.ClientFilters.Selections.ContainsKey(this.DatabaseName) && response.ClientFilters.Selections[this.DatabaseName] != null)
            {
                userSelection = response.ClientFilters.Selections[this.DatabaseName];
            }

            if (response.ClientFilters.IsInitialized && response.ClientFilters.ActiveCountSelection != null && response.ClientFilters.ActiveCountSelection.ContainsKey(this.DatabaseName) && response.ClientFilters.ActiveCountSelection[this.DatabaseName] != null)
            {
                this.ActiveElementsCount = response.ClientFilters.ActiveCountSelection[this.DatabaseName];
            }

            // Only new actions push; Back and Forward pass false.
            if (pushOnHistory)
            {
                this.SelectionHistory.AddSelection(Cloner.Clone(userSelection));
            }
            if (response.ServerFilters.IsInitialized && response.ServerFilters.Selections != null && response.ServerFilters.Selections.ContainsKey(this.DatabaseName))
            {
                this.ServerSelection = response.ServerFilters.Selections[DatabaseName];
            }

            NotifyPropertyChanged("CurrentUserSelection");
            NotifyPropertyChanged("EntitiesFlatList");
            NotifyPropertyChanged("EntitiesFlatListFiltered");
        }

        /// <summary>
        /// Opens the member dialog for the clicked entity. Tags that are not ints are ignored, and
        /// a null ServerSelection triggers the parent window's initial selection first.
        /// </summary>
        private void EntityButtonClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                FrameworkElement obj = sender as FrameworkElement;
                if(obj == null)
                {
                    return;
                }

                if (obj.Tag == null || (obj.Tag is int) == false)
                {
                    return;
                }

                if(this.ServerSelection == null)
                {
                    this.ParentWindow.ExecuteInitialSelection();
                }

                int entityIdx = (int)obj.Tag;

                //search if there is a select on tree, if yes do not allow select on of this same tree
				bool canExclude = true;
				bool canSelect = true;
                bool isexcludingTree = false;
                // If the entity itself already has a ComplementSelection, selecting is disabled
                // and the dialog opens in excluding-tree mode. Otherwise, exclusion is disabled
                // when another entity on the same non-zero tree is complemented: with A and B on
                // tree 2 and B excluded, clicking A gives canExclude false. Tree 0 never matches.
                if (this.CurrentUserSelection != null && this.CurrentUserSelection.Count > 0)
                {
                    DataDictionary dd = BoardContext.Current.GetDataDictionary(this.DatabaseName);
                    int tree = dd.GetEntity(entityIdx).Tree;

                    bool isSameExclusion = false;
                    foreach (UserSelection us in this.CurrentUserSelection)
                    {
                        if (us.EntityIdx == entityIdx && us.Mode == UserSelectionMode.ComplementSelection)
                        {
                            isSameExclusion = true;
							canSelect = false;
							canExclude = true;
                            isexcludingTree = true;
                            break;
                        }
                    }

                    if (!isSameExclusion)
                    {
                        foreach (UserSelection us in this.CurrentUserSelection)
                        {
                            if (dd.GetEntity(us.EntityIdx).Tree != 0 && dd.GetEntity(us.EntityIdx).Tree == tree && us.Mode == UserSelectionMode.ComplementSelection)
                            {
                                canExclude = false;
                                break;
                            }
                        }
                    }
                }

                //The selection dialog needs current userselection to manage active element count and needs Bso-server filter to be able to manage first filter on scrollable list
                UserSelection currentUs = null;
                // The first existing selection on this entity, or null when there is none.
                if (this.CurrentUserSelection != null)
                {
                    foreach (UserSelection us in this.CurrentUserSelection)
                    {
                        if (us.EntityIdx == entityIdx)
                        {
                            currentUs = us;
                            break;
                        }
                    }
                }

                // The first server filter for this entity, or null.
                FilterParams currentFilters = null;
                if (this.ServerSelection != null)
                {
                    foreach (FilterParams fp in this.ServerSelection)
                    {
                        if (fp.EntityIdx == entityIdx)
                        {
                            currentFilters = fp;
                            break;
                        }
                    }
                }

                SelectMembersWindow control = new SelectMembersWindow(entityIdx, currentUs, currentFilters, this.DatabaseName, this.IsOfficeAddIn, false, false, null, isexcludingTree, true, CurrentUserSelection);
				if (this.CanExclude == false)//ok for both script selection and api selection
				{
					control.CanExclude = false;
				}
				else
				{
					control.CanExclude = canExclude;
				}
				control.CanSelect = canSelect;
				BoardModalWindow win = new BoardModalWindow(control, new Button[] { control.Button_Cancel, control.Button_Select, control.Button_Exclude });
                win.WindowClosed += new DialogClosing(this.Occurrences_WindowClosed);
                // In the Office add-in the dialog is given a fixed size of 1024 by 670.
                if (this.IsOfficeAddIn)
                {
                    control.Width = 1024;
                    win.ShowDialog(1024, 670);
                }
                else
                {
                    win.ShowDialog(false);
                }
            }
            catch (Exception ex)
            {
                // Inside the add-in a failure becomes a warning box; elsewhere the exception
                // propagates.
                if (this.IsOfficeAddIn)
                {
                    BoardUtilities.BoardMessageBox.Show("Cannot initialize dialog.", "Initialization Failed", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                }
                else
                {
                    throw (ex);
                }
            }
        }
        
        /// <summary>
        /// Clears the list's selection as soon as a row is added, so rows never stay selected. The
        /// follow-up event has no added items, so this does not loop.
        /// </summary>
        private void EntitySelected(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                this.lstEntities.SelectedIndex = -1;
                e.Handled = true;
            }
        }

        #endregion

		#region GraphicalView

		#region properties
		/// <summary>
		/// Defaults to left to right.
		/// </summary>
		HierarchicalGraph.HierarchicalGraphDirection m_graphDirection = HierarchicalGraph.HierarchicalGraphDirection.LeftToRight;
		public HierarchicalGraph.HierarchicalGraphDirection GraphDirection
		{
			get
			{
				return m_graphDirection;
			}
			set
			{
				m_graphDirection = value;
				NotifyPropertyChanged("GraphDirection");
			}
		}

		/// <summary>
		/// Returns a new two-item list on each read.
		/// </summary>
		public List<HierarchicalGraph.HierarchicalGraphDirection> Directions
		{
			get
			{
				return new List<HierarchicalGraph.HierarchicalGraphDirection>
				{
					HierarchicalGraph.HierarchicalGraphDirection.LeftToRight,
					HierarchicalGraph.HierarchicalGraphDirection.BottomUp
				};
			}
		}
		bool m_IsGraphTreeExpanded=false;
		public bool IsGraphTreeExpanded 
		{ 
			get { return m_IsGraphTreeExpanded; }
			set
			{
				m_IsGraphTreeExpanded = value;
				NotifyPropertyChanged("IsGraphTreeExpanded");
			}
		}

		#endregion

		#region event handlers

		/// <summary>
		/// Refreshes the tree's items and then sets the flag, which raises its change notification.
		/// </summary>
		private void ButtonExpandGraph_Click(object sender, RoutedEventArgs e)
		{
			GraphicalTreeview.Items.Refresh();
			IsGraphTreeExpanded = true;
		}

		private void ButtonCollapseGraph_Click(object sender, RoutedEventArgs e)
		{
			GraphicalTreeview.Items.Refresh();
			IsGraphTreeExpanded = false;
		}

		private void GraphicalTreeview_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			TreeViewUtils.UnselectItems((TreeView)sender);
		}

		#endregion
		#endregion

		#region destructor
		/// <summary>
		/// Runs on garbage collection; it clears the history and then drops the reference through
		/// the setter.
		/// </summary>
		~SelectionConfigurationTab()
		{
			this.SelectionHistory.Clear();
			this.SelectionHistory = null;
		}
		#endregion


		/// <summary>
		/// Re-raises the filtered list so its binding re-reads the search text.
		/// </summary>
		private void TextBoxSearchEntity_TextChanged(object sender, TextChangedEventArgs e)
        {
            NotifyPropertyChanged("EntitiesFlatListFiltered");
        }

        /// <summary>
        /// Setting the text to empty raises TextChanged, which refreshes the filtered list back to
        /// the full list.
        /// </summary>
        private void TextBoxSearchEntityReset_Click(object sender, ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs e)
        {
            if(this.TextBoxSearchEntity != null)
            {
                this.TextBoxSearchEntity.Text = string.Empty;
            }
        }

    }



}
