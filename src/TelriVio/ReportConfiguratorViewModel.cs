/*
 * Builds a tree of cubes, entities and ranking functions that the user can drag onto screen
 * layouts, plus a flat list of search results. A DatabaseChangedMessage loads the data dictionary
 * for the new database. Cubes and entities come from the layouts of the open screen's executable
 * controls, or from the whole dictionary when those give nothing. The first read caches the tree.
 * Later reads build a fresh tree and merge it into the cached one in place, using IsVisited flags
 * that a shared visitor resets afterwards. Cleanup removes the messenger registrations that the
 * constructor makes.
 */
using System;
using System.Windows;
using System.Linq;
using System.Windows.Input;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardProcedures.EntityDims;
using BoardSharedStructures;
using BoardSilverlightSharedStructures;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using LayoutAnalysis;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using TelriVio.ViewModelUtils;
using BoardUtilities;
using ViewModelUtils;
using ScriptManager;
using Cube = BoardSharedStructures.Cube;
using DataDictionary = BoardSharedStructures.DataDictionary;
using BoardUtilities.Globalization;

namespace TelriVio 
{
	/// <summary>
	/// This class contains properties that the main View can data bind to.
	/// <para>
	/// Use the <strong>mvvminpc</strong> snippet to add bindable properties to this ViewModel.
	/// </para>
	/// <para>
	/// You can also use Blend to data bind with the tool's support.
	/// </para>
	/// <para>
	/// See http://www.galasoft.ch/mvvm/getstarted
	/// </para>
	/// </summary>
	public class ReportConfiguratorViewModel
		: BoardViewModelBase
	{
		// Only for Silverlight
		private class SilverlightPortabilityFactory : PortabilityFactory
		{
			/// <summary>
			/// Returns an ObservableCollection, so bound views see inserts and removals.
			/// </summary>
			public override Collection<T> CreateList<T>()
		    {
				return new ObservableCollection<T>();
			}		
		}
		
		/// <summary>
		/// One visitor serves counting, collapsing and clearing IsVisited, because SetAction
		/// replaces its action before each traversal.
		/// </summary>
		private readonly ReportConfiguratorVisitor _visitor = new ReportConfiguratorVisitor();
		
		#region Commands

		public RelayCommand SearchCommand { get; private set; }
		public RelayCommand EditCommand { get; private set; }
		public RelayCommand RefreshCommand { get; private set; }
		/// <summary>
		/// The parameter is the pressed element, and its DataContext is the item to drag.
		/// </summary>
		public RelayCommand<FrameworkElement> ItemMouseDownCommand { get; private set; }

		#endregion

		#region Private Fields

		private bool _ignoreScreenLayouts;
        private string _database;
		private IDataDictionary _dataDictionary;
        private string _itemsFilter;
        /// <summary>
        /// Holds the ranking-function sequence once it has been created.
        /// </summary>
        private IEnumerable<Tuple<string, int>> _rankingFunctions;
		private PortabilityFactory _pf = new SilverlightPortabilityFactory();
        /// <summary>
        /// The cached tree that later reads merge into; null forces the next read to build it from
        /// scratch.
        /// </summary>
        private Collection<ReportConfiguratorItem> _reportConfiguratorItems;

		#endregion

        #region Filtered items

		/// <summary>
		/// Rebuilt on every read, so it is not cached. Unlike the tree, it passes false and a
		/// localizing function where the tree passes true and an identity function.
		/// </summary>
		public ICollection<ReportConfiguratorItem> FilteredReportConfiguratorItems
		{
			get
			{
				if (string.IsNullOrWhiteSpace(ItemsFilter) || _dataDictionary == null)
				{
					return new List<ReportConfiguratorItem>();
				}
				Tuple<IList<ICube>, IDictionary<int, IEntity>> cubesAndEntities = GetCubesAndEntities();
				return 
                    ReportConfiguratorViewModelUtils.GetReportConfigurationItemsWithoutGroups(
                        _database,
                        cubesAndEntities.Item1,
                        _dataDictionary.GetCubesGroups(),
                        cubesAndEntities.Item2, 
                        _dataDictionary.GetEntitiesGroups(), 
                        RankingFunctions, 
                        false, 
                        ItemsFilter,
                        Localize.CapsuleWithCheckDesignMode);
			}
		}

		/// <summary>
		/// A filter of only spaces gives true here, while FilteredReportConfiguratorItems returns
		/// an empty list for it.
		/// </summary>
		public bool ShowSearchResult
		{
			get { return !string.IsNullOrEmpty(ItemsFilter); }
		}

        public string ItemsFilter
		{
			get { return _itemsFilter; }
			set
			{
				// Raises only its own change; the result list and ShowSearchResult refresh when
				// SearchCommand runs.
				_itemsFilter = value;
				RaisePropertyChanged("ItemsFilter");
			}
		}

        #endregion

		public ReportConfiguratorViewModel()
		{
            // Searching only raises change notifications; bindings then re-read the getters, which
            // rebuild the results.
            System.Action itemsFilter = () =>
					{
						RaisePropertyChanged("FilteredReportConfiguratorItems");
						RaisePropertyChanged("ShowSearchResult");
					};
			SearchCommand = new RelayCommand(itemsFilter);
			ItemMouseDownCommand = new RelayCommand<FrameworkElement>(DragStarted);
			EditCommand = new RelayCommand(() =>
			    {
			        // With no open screen, or a screen that denies layout configuration, no
			        // drop-target message is sent.
			        if (BoardContext.Current.CurrentScreen == null || BoardContext.Current.CurrentScreen.DenyLayoutConfigurationOnScreen) return;
			        Messenger.Default.Send(new ShowLayoutDropTargetsMessage());
			    });
            // Sends RefreshScreen to the main window with a null parameter.
            RefreshCommand = new RelayCommand(() => WorkspaceCommands.RefreshScreen.Execute(null, BoardContext.Current.MainWindow));
			RegisterMessages();
		}
		#region Drag and Drop

		private void DragStarted(FrameworkElement sourceControl)
		{
            if (sourceControl == null || sourceControl.DataContext == null) 
                return;
		    // When no screen is open or the screen denies layout configuration, no drag starts and
		    // no drag message is sent.
		    if (BoardContext.Current.CurrentScreen == null || BoardContext.Current.CurrentScreen.DenyLayoutConfigurationOnScreen) return;

		    // Elements whose DataContext is not a ReportConfiguratorItem, or whose item disables
		    // drag and drop, start no drag.
		    var itemToMove = sourceControl.DataContext as ReportConfiguratorItem;
			if (itemToMove == null || !itemToMove.IsDragDropEnabled)
			    return;

			Messenger.Default.Send(new LayoutDragStartedMessage(itemToMove));

			// Declared as null first so the lambda can refer to itself when it unsubscribes.
			QueryContinueDragEventHandler queryContinueDrag = null;
			queryContinueDrag =
				(s, e) =>
					{
						// The drag goes on while the action is Continue, Escape is not pressed and
						// the left button is held. Any other state detaches the handler, so the
						// completed message is sent once.
						if (e.Action == DragAction.Continue && !e.EscapePressed
							&& (e.KeyStates & DragDropKeyStates.LeftMouseButton) == DragDropKeyStates.LeftMouseButton) 
							return;
						RemoveQueryContinueHandler(sourceControl, queryContinueDrag);
						Messenger.Default.Send(new LayoutDragCompletedMessage());
					};
			AddQueryContinueHandler(sourceControl, queryContinueDrag);

			// DragDrop.DoDragDrop runs until the drag ends, so the handler must be attached before
			// this call.
			DoDragDrop(sourceControl, new ReportConfiguratorDDContainer(itemToMove));
		}

	    #endregion

		public IDataDictionary DataDictionary
		{
            get { return _dataDictionary; }
		    private set
		    {
		        _dataDictionary = value;
		        // Clearing the cache makes the next read build a fresh tree instead of merging
		        // items from the previous dictionary.
		        _reportConfiguratorItems = null;
		        RaisePropertyChanged("DataDictionary");
		        RaisePropertyChanged("ReportConfiguratorItems");
		        RaisePropertyChanged("FilteredReportConfiguratorItems");
		    }
		}

		#region Properties

		/// <summary>
		/// Gets or sets a value indicating whether screen layouts are ignored.
		/// </summary>
		/// <value>
		/// true if screen layouts are ignored; otherwise, false.
		/// </value>
		public bool IgnoreScreenLayouts
		{
			get { return _ignoreScreenLayouts; }
			set
			{
				_ignoreScreenLayouts = value;
				RaisePropertyChanged("IgnoreScreenLayouts");
				// The cache is kept, so the next read merges a tree built from the other source
				// into the existing items.
				RaisePropertyChanged("ReportConfiguratorItems");
				RaisePropertyChanged("FilteredReportConfiguratorItems");
				RaisePropertyChanged("ShowSearchResult");
			}
		}

        private IEnumerable<Tuple<string, int>> RankingFunctions
        {
            // The cached value is the iterator itself, so each enumeration runs
            // GetRankingFunctions again and localizes the descriptions again.
            get { return _rankingFunctions ?? (_rankingFunctions = GetRankingFunctions()); }
        }

        private static IEnumerable<Tuple<string, int>> GetRankingFunctions()
        {
            foreach (RankingFunctionsEnum f in Enum.GetValues(typeof(RankingFunctionsEnum)))
            {
                // Pairs each enum value's localized description with its integer value.
                yield return new Tuple<string, int>(Localize.Me(EnumUtils.GetDescription(f)), (int)f);
            }
        }

	    public Collection<ReportConfiguratorItem> ReportConfiguratorItems
	    {
	        get
	        {
	            // With no dictionary, a new empty collection is returned and nothing is cached.
	            if (_dataDictionary == null)
	                return new ObservableCollection<ReportConfiguratorItem>();

	            var cubesAndEntities = GetCubesAndEntities();

	            var items = ReportConfiguratorViewModelUtils.GetReportConfigurationItems(
	                _database,
	                cubesAndEntities.Item1,
	                _dataDictionary.GetCubesGroups(),
	                cubesAndEntities.Item2,
	                _dataDictionary.GetEntitiesGroups(),
	                RankingFunctions,
	                true,
	                ItemsFilter,
	                it => it);

	            if (_reportConfiguratorItems == null)
	            {
	                var tooManyItems = false;

	                // On the first build, the nodes under each top-level item are counted. If any
	                // item reaches more than 50, for example 51, every node in every tree is
	                // collapsed. A count of exactly 50 leaves the tree as built.
	                foreach (var item in items)
	                {
	                    var count = 0;
	                    _visitor.SetAction(it => count++);
	                    item.Accept(_visitor);
	                    if (count <= 50)
                            continue;
	                    tooManyItems = true;
	                    break;
	                }

	                if (tooManyItems)
	                {
	                    foreach (var item in items)
	                    {
	                        _visitor.SetAction(it => it.IsExpanded = false);
	                        item.Accept(_visitor);
	                    }
	                }

	                // Runs after any collapsing, so the first top-level item always shows
	                // expanded.
	                if (items.Count > 0)
	                    items[0].IsExpanded = true;

	                _reportConfiguratorItems = items;
	                return _reportConfiguratorItems;
	            }
	            try
	            {
	                // Merging in place keeps the existing item instances, and with them state such
	                // as IsExpanded, across three levels. The top two levels match by name; the
	                // third matches by type and key.
	                MergeCollection(_reportConfiguratorItems, items);
	                // The loop pairs index i of the cache with index i of the fresh tree. Any
	                // exception in this pairing falls to the catch.
	                for (var i = 0; i < items.Count; i++)
	                {
	                    MergeCollection(_reportConfiguratorItems[i].Children, items[i].Children);
                        for (var j = 0; j < items[i].Children.Count; j++)
                        {
                            MergeCollectionWithCheckType(_reportConfiguratorItems[i].Children[j].Children, items[i].Children[j].Children);
                        }
	                }
	                // Clears IsVisited across the cached tree so the next merge starts with every
	                // old item unmatched.
	                _visitor.SetAction(it => it.IsVisited = false);
	                foreach (var child in _reportConfiguratorItems)
	                {
	                    child.Accept(_visitor);
	                }
	            }
	            catch
	            {
	                // On failure, the freshly built tree replaces the cache and the merged state
	                // is discarded.
	                _reportConfiguratorItems = items;
	            }
                
	            return _reportConfiguratorItems;
	        }
	    }

        /// <summary>
        /// Each new item claims the first unvisited old item with the same Name, so duplicate names
        /// pair one to one. A matched item stays where it is, and an unmatched new item is inserted
        /// at index i. Example: old [A,B,C] and new [A,D,C] give [A,D,B,C] after the loop and
        /// [A,D,C] after removal. Old [B,A] and new [A,B] stay [B,A].
        /// </summary>
        private void MergeCollection(
            Collection<ReportConfiguratorItem> oldList,
            Collection<ReportConfiguratorItem> newList)
        {
            for (int i = 0; i < newList.Count; i++)
            {
                var item = oldList.FirstOrDefault(item1 => item1.Name == newList.ElementAt(i).Name && !item1.IsVisited);
                if (item != null)
                {
                    item.IsVisited = true;
                }
                else
                {
                    newList[i].IsVisited = true;
                    oldList.Insert(i, newList[i]);
                }
            }
            // Walking backwards keeps removals from shifting the entries still to be checked.
            for (int j = oldList.Count - 1; j >= 0; j--)
            {
                if (oldList[j].IsVisited) continue;
                oldList.Remove(oldList[j]);
            }
        }

        /// <summary>
        /// Cube and entity items match by Idx, and ranking functions match by Function. An item
        /// that finds no typed match falls back to a Name match against old items of any type.
        /// Visited items are not excluded, so two new items with the same key map to one old item.
        /// </summary>
        private void MergeCollectionWithCheckType(
            Collection<ReportConfiguratorItem> oldList,
            Collection<ReportConfiguratorItem> newList)
        {
            for (int i = 0; i < newList.Count; i++)
            {
                ReportConfiguratorItem item;
                if (newList.ElementAt(i) is CubeReportConfiguratorItem &&
                    (item = oldList.OfType<CubeReportConfiguratorItem>()
                        .FirstOrDefault(item1 => item1.Idx == ((CubeReportConfiguratorItem)newList.ElementAt(i)).Idx)) != null)
                    item.IsVisited = true;
                else if (newList.ElementAt(i) is EntityReportConfiguratorItem &&
                         (item = oldList.OfType<EntityReportConfiguratorItem>()
                             .FirstOrDefault(item1 => item1.Idx == ((EntityReportConfiguratorItem)newList.ElementAt(i)).Idx)) != null)
                    item.IsVisited = true;
                else if (newList.ElementAt(i) is RankingFunctionReportConfiguratorItem &&
                         (item = oldList.OfType<RankingFunctionReportConfiguratorItem>()
                             .FirstOrDefault(item1 => item1.Function == ((RankingFunctionReportConfiguratorItem)newList.ElementAt(i)).Function)) != null)
                    item.IsVisited = true;
                else if ((item = oldList.FirstOrDefault(item1 => item1.Name == newList.ElementAt(i).Name)) != null)
                    item.IsVisited = true;
                else
                {
                    // An unmatched item is marked visited so the removal pass keeps it.
                    newList[i].IsVisited = true;
                    oldList.Insert(i, newList[i]);
                }
            }
            for (int j = oldList.Count - 1; j >= 0; j--)
            {
                if (oldList[j].IsVisited) continue;
                oldList.Remove(oldList[j]);
            }
        }
		#endregion


        /// <summary>
        /// Gets or sets the database ID.
        /// </summary>
        /// <value>
        /// The database ID.
        /// </value>
        public string Database
        {
            get { return _database; }

            private set
            {
                // A new value loads its dictionary. If loading throws, the dictionary becomes
                // null, which leaves both lists empty.
                if (_database != value)
                {
                    _database = value;

                    try
                    {
                        DataDictionary = BoardContext.Current.GetDataDictionary(value);
                    }
                    catch (Exception)
                    {
                        DataDictionary = null;
                    }
                    // Clears the search text for the new database.
                    ItemsFilter = null;
                }
                else
                {
                    // Setting the same database only asks bindings to re-read both lists.
                    RaisePropertyChanged("ReportConfiguratorItems");
                    RaisePropertyChanged("FilteredReportConfiguratorItems");
                }

                RaisePropertyChanged("Database");
            }
        }
        #region Message Registration

        private void RegisterMessages()
        {
            Messenger.Default.Register<DatabaseChangedMessage>(
                this,
                m => Database = m.Database);

            Messenger.Default.Register<UpdatedDataDictionaryMessage>(
                this,
                m =>
                {
                    // Ignores updates for other databases. Setting DataDictionary also clears the
                    // cached tree.
                    if (Database == m.Database)
                        DataDictionary = m.DataDictionary;
                });

			Messenger.Default.Register<LayoutNeedsRefreshingMessage>(
				this,
				m =>
					{
						RaisePropertyChanged("FilteredReportConfiguratorItems");
                        RaisePropertyChanged("ReportConfiguratorItems");
					});

			Messenger.Default.Register<LayoutModifiedMessage>(
				this,
				m =>
					{
						// Only a change to the currently open screen's layout refreshes the lists.
						if (BoardContext.Current.CurrentScreen != null && BoardContext.Current.CurrentScreen.Guid == m.Screen)
						{
							RaisePropertyChanged("ReportConfiguratorItems");
							RaisePropertyChanged("FilteredReportConfiguratorItems");
						}
					});
        }

        #endregion

        #region Cleanup

        /// <summary>
        /// Unregisters the same four message types that RegisterMessages subscribes to.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            // Remove all registered messages.
            Messenger.Default.Unregister<DatabaseChangedMessage>(this);
            Messenger.Default.Unregister<LayoutModifiedMessage>(this);            
			Messenger.Default.Unregister<LayoutNeedsRefreshingMessage>(this);
			Messenger.Default.Unregister<UpdatedDataDictionaryMessage>(this);
        }

	    #endregion
        private Tuple<IList<ICube>, IDictionary<int, IEntity>> GetCubesAndEntities()
        {
            var cubes = new List<ICube>();
            var entities = new Dictionary<int, IEntity>();

            // Layouts are read only when they are not ignored and a screen is open; otherwise the
            // lists stay empty and the fallback applies.
            if (!IgnoreScreenLayouts && BoardContext.Current.CurrentScreen != null)
            {
                var scrObjects = 
                    BoardContext.Current.CurrentScreen.ScreenObjects.OfType<IBoardToolboxControlWithLayout>();
                if (scrObjects != null)
                {
                    // Only controls whose CanExecute returns true contribute.
                    foreach (var scrObject in scrObjects.Where(o => o.CanExecute()))
                    {
                        // Both analysis calls cast _dataDictionary to the concrete DataDictionary
                        // type, so they need that type to be stored there.
                        foreach (var entityIdx in 
                            LayoutAnalysis.LayoutAnalysis.GetLayoutAxes((DataDictionary)_dataDictionary, scrObject.Layout.CoreLayout, false))
                        {
                            // Keying by entity index drops entities that several layouts share.
                            if (!entities.ContainsKey(entityIdx))
                                entities.Add(entityIdx, _dataDictionary.GetEntities()[entityIdx]);
                        }
                        foreach (Cube cube in LayoutAnalysis.LayoutAnalysis.GetLayoutCubes((DataDictionary)_dataDictionary, scrObject.Layout.CoreLayout))
                        {
                            if (!cubes.Contains(cube))
                                cubes.Add(cube);
                        }
                    }
                }
            }

            // When no layout yields a cube or an entity, for example when layouts are ignored, the
            // whole dictionary's cubes and entities are used.
            return cubes.Count == 0 && entities.Count == 0 ? 
                new Tuple<IList<ICube>, IDictionary<int, IEntity>>(_dataDictionary.GetCubes(), _dataDictionary.GetEntities()) : 
                new Tuple<IList<ICube>, IDictionary<int, IEntity>>(cubes, entities);
        }

        private void AddQueryContinueHandler(UIElement target, QueryContinueDragEventHandler handler)
        {
            target.QueryContinueDrag += handler;
        }

        private void RemoveQueryContinueHandler(UIElement target, QueryContinueDragEventHandler handler)
        {
            target.QueryContinueDrag -= handler;
        }

        private void DoDragDrop(DependencyObject source, Object data)
        {
            // Offers only the Move effect to drop targets.
            DragDrop.DoDragDrop(source, data, DragDropEffects.Move);
        }
    }
}
