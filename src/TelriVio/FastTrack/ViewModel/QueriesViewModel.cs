/*
 * Presents the configuration's SQL queries as an observable list of query view models and keeps
 * that list and Configuration.Queries in step as queries are added, duplicated, removed and
 * reordered. Child view models ask for removal and duplication through Messenger messages, which
 * the constructor registers and Cleanup unregisters. The run command sends the Query objects of
 * every selected item in one RunSelectedQueriesMessage. SelectedQuery tracks the current item, and
 * IsSelected acts as a select-all switch over the whole list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using BoardSharedStructures;
using BoardSharedStructures.FastTrack;
using TelriVio.FastTrack.ViewModelUtils;
using BoardUtilities;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;

namespace TelriVio.FastTrack.ViewModel
{
    public class QueriesViewModel : FederatorViewModelBase
    {
        private ObservableCollection<QueryViewModelBase> _queries;
        private QueryViewModelBase _selectedQuery;
       
        public ObservableCollection<QueryViewModelBase> Queries
        {
            get
            {
                return _queries;
            }
            private set
            {
                _queries = value;
                RaisePropertyChanged("Queries");
            }
        }
       
        public bool IsSelected
        {
            get
            {
                if (Queries == null || Queries.Count == 0)
                {
                    return false;
                }

                // True only when every query is selected; an empty list, no selection and a mixed
                // selection all give false.
                if (Queries.Count(q => q.IsSelected) == Queries.Count)
                {
                    return true;
                }
                else if (Queries.Count(q=>!q.IsSelected) == Queries.Count)
                {
                    return false;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                if (Queries != null)
                {
                    // Pushes the value onto every child, so setting true selects all queries and
                    // false clears them all.
                    Queries.ToList().ForEach(q => q.IsSelected = value);
                }
                RaisePropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Sets and gets the SelectedQuery property.
        /// </summary>
        public QueryViewModelBase SelectedQuery
        {
            get
            {
                return _selectedQuery;
            }
            set
            {
                _selectedQuery = value;
                RaisePropertyChanged("SelectedQuery");
                // IsQuerySelected is derived from SelectedQuery and has no setter, so its change
                // is raised here.
                RaisePropertyChanged("IsQuerySelected");
            }
        }

        /// <summary>
        /// Sets and gets the IsQuerySelected property.
        /// </summary>
        public bool IsQuerySelected
        {
            get
            {
                return SelectedQuery != null;
            }
        }

        /// <summary>
        /// Add new text or constructed query
        /// </summary>
        public RelayCommand AddSqlCommand { get; private set; }
        
        /// <summary>
        /// Run all selected  queries.
        /// </summary>
        public RelayCommand RunSelectedQueriesCommand { get; private set; }

        /// <summary>
        /// Constructor of the QueriesViewModel class
        /// </summary>
        /// <param name="main"> </param>
        public QueriesViewModel(MainViewModel main)
            : base(main)
        {
            InitializeQueries();
            AddSqlCommand = new RelayCommand(AddNewQuery);
            // Can run only while Main.CanRunAll is true; the message carries the selected queries'
            // Query objects in list order.
            RunSelectedQueriesCommand = new RelayCommand(()=> Messenger.Default.Send(new RunSelectedQueriesMessage(  
                                                                                Queries.Where(x=>x.IsSelected).Select(x=>x.Query)
                                                                                                                               .ToList())), 
                                                                              ()=>Main.CanRunAll);
            
            // Registered with this instance as recipient, which lets Cleanup unregister exactly
            // these handlers.
            Messenger.Default.Register<RemoveQueryMessage>(this, m => { ExecuteRemove(m.QueryViewModel); });
            Messenger.Default.Register<DuplicateQueryMessage>(this, m => { ExecuteDuplicate(m.QueryViewModel); });
            Messenger.Default.Register<DragQueryMessage>(this, m => { ExecuteDrag(m.QueryViewModel); });
        }

        /// <summary>
        /// Free ressources.
        /// </summary>
        public override void Cleanup()
        {
            // Each child is cleaned up before the list is cleared; the message handlers are
            // removed last.
            if (Queries != null)
            {
                foreach (var query in Queries)
                {
                    query.Cleanup();
                }

                Queries.Clear();
            }
            base.Cleanup();

            Messenger.Default.Unregister<RemoveQueryMessage>(this);
            Messenger.Default.Unregister<DuplicateQueryMessage>(this);
            Messenger.Default.Unregister<DragQueryMessage>(this);
        }

        private void ExecuteDrag(QueryViewModelBase queryViewModel)
        {
        }

        /// <summary>
        /// Duplicate a query
        /// </summary>
        /// <param name="viewModel"></param>
        private void ExecuteDuplicate(QueryViewModelBase viewModel)
        {
            if (viewModel == null)
            {
                return;
            }
            
            // Picks the smallest i from 1 for which no item's Name equals the source title plus i.
            // Example: title "Track 1" with "Track 11" present gives i = 2, so the copy is titled
            // "Track 12".
            var newQueryTitleIndex = 1;
            for (var i = 1; i < int.MaxValue; i++)
            {
                if (Queries.Count(q => q.Name == viewModel.Query.QueryTitle + i) == 0)
                {
                    newQueryTitleIndex = i;
                    break;
                }
            }

            // The clone gets its own title, so renaming it leaves the source query untouched.
            var copy = Cloner.Clone(viewModel.Query as SqlQuery);
            copy.QueryTitle = copy.QueryTitle + newQueryTitleIndex;
            Configuration.Queries.Add(copy);
            // The copy takes the current select-all state, read before it is added.
            var queryViewModel = new TextualQueryViewModel(copy, Main) { IsSelected = IsSelected };
            queryViewModel.RefreshFieldNames();
            Queries.Add(queryViewModel);
            // Selection is set to the source view model, not the copy.
            SelectedQuery = viewModel;
        }

        /// <summary>
        /// Remove a query
        /// </summary>
        /// <param name="queryViewModel"></param>
        private void ExecuteRemove(QueryViewModelBase queryViewModel)
        {
            if (queryViewModel == null)
            {
                return;
            }

            // Confirmation is asked only when IsSet() holds for the query; a No or a closed dialog
            // cancels the whole removal.
            if (queryViewModel.Query.IsSet())
            {
                if (ServiceLocator.MessageBoxService.Show("Do you really want to delete this query?", "Delete",
                                                   System.Windows.MessageBoxButton.YesNo,
                                                   System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
                {
                    return;
                }
            }

            //Remove the query from teh configuration.

            if (Configuration.Queries.Contains(queryViewModel.Query))
            {
                Configuration.Queries.Remove(queryViewModel.Query);
            }

            var viewModel = queryViewModel;
            if (Queries.Contains(viewModel))
            {
                Queries.Remove(viewModel);
            }
            // Cleanup runs even when the view model was not in the list.
            viewModel.Cleanup();

            // When queries remain, selection moves to the first one.
            if (Queries.Count > 0)
            {
                SelectedQuery = Queries[0];
            }
        }

        /// <summary>
        /// Initialize all the query viewmodels from the configuration, and register a new query if needed.
        /// </summary>
        private void InitializeQueries()
        {
            Queries = new ObservableCollection<QueryViewModelBase>();
            // With no configuration the list stays empty and no default query is made.
            if (Configuration != null)
            {
                // Only SqlQuery entries get a view model; other query types stay in the
                // configuration without one.
                foreach (var query in Configuration.Queries.OfType<SqlQuery>())
                {
                    Queries.Add(new TextualQueryViewModel(query, Main));
                }

                // An empty configuration gets a default query, so the list never starts empty when
                // a configuration exists.
                if (Queries.Count == 0)
                {
                    AddNewQuery();
                }
                else
                {
                    SelectedQuery = Queries[0];
                }
            }
        }

        /// <summary>
        /// Add a new query with a title matching a non used track number, to the configuration and the QueryViewModelBase list.
        /// </summary>
        private void AddNewQuery()
        {
            // Finds the lowest unused "Track n" name. Example: with "Track 1" and "Track 3"
            // present, i = 2 is free, so the new query is "Track 2".
            var newQueryTitleIndex = 1;
            for (var i = 1; i < int.MaxValue; i++)
            {
                if (Queries.Count(q => q.Name == "Track " + i) == 0)
                {
                    newQueryTitleIndex = i;
                    break;
                }
            }
            var newQuery = new SqlQuery() { QueryTitle = "Track " + newQueryTitleIndex };
            Configuration.Queries.Add(newQuery);
            // Inherits the select-all state, read before adding, so a fully selected list stays
            // fully selected.
            var newQueryViewModel = new TextualQueryViewModel(newQuery, Main) {IsSelected = IsSelected};
            Queries.Add(newQueryViewModel);
            SelectedQuery = newQueryViewModel;
        }

        /// <summary>
        /// Change of database, forward to all query viewmodels
        /// </summary>
        public override void OnDatabaseChanged()
        {
            // The base handler runs first, then each child query is told of the change.
            base.OnDatabaseChanged();
            foreach (var query in Queries)
            {
                query.OnDatabaseChanged();
            }
        }

        /// <summary>
        /// Move a query in the Queries collection.
        /// </summary>
        /// <param name="query"></param>
        /// <param name="destinationQuery"></param>
        public void MoveQuery(TextualQueryViewModel query, TextualQueryViewModel destinationQuery)
        {
            // Both items must be in the list; an unknown query or target leaves everything as it
            // is.
            var source = Queries.IndexOf(query);
            var destination = Queries.IndexOf(destinationQuery);
            if (source < 0 || destination < 0)
            {
                return;
            }
            Queries.Remove(query);
            Configuration.Queries.Remove(query.Query);

            // Removal shifted every later item down by one, so when moving forward the destination
            // index now stands one past the target and the query lands after it. Example: four
            // queries, moving index 0 onto index 1; after removal the target sits at 0, and
            // inserting at 1 puts the query right after it.

            if (destination < Queries.Count)
            {
                // The same index is used for both lists, which relies on Configuration.Queries and
                // Queries holding the same queries in the same order. Moving backward, for example
                // index 2 onto index 0, inserts at 0 and places the query before its target.
                Configuration.Queries.Insert(destination, query.Query);
                Queries.Insert(destination, query);
            }
            else
            {
                // The index equals the count only when moving forward onto the last item. Example:
                // three queries, moving index 0 onto index 2 leaves two items, so the query is
                // appended after the target.
                Configuration.Queries.Add(query.Query);
                Queries.Add(query);
            }
        }
    }
}
