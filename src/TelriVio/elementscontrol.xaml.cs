/*
 * Shows the elements of one entity of a named database in a two-column list with a search box, and
 * reports single selections and double-clicks to listeners. Elements reach the list through
 * ElementsToDisplay. For a cached entity, a locally built list (the active list, built once, or
 * with ShowAll the whole list) is filtered by the search text. For an uncached entity, each read
 * asks the server for matches with a limit of 300. Changing EntityIdx or UserSelection drops the
 * cached lists and re-raises the bindable properties so the getters run again. Typing against an
 * uncached entity is debounced on a background worker before the refresh runs on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using BoardSharedStructures;
using System.Collections;
using System.ComponentModel;
using System.Threading;
using BoardUtilities;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for ElementsControl.xaml
    /// </summary>
    public partial class ElementsControl : BoardBaseClasses.BoardBindableUserControl
    {
        /// <summary>
        /// Raised with the single element that a selection change added; see
        /// ListOccurrences_SelectionChanged.
        /// </summary>
        public event ElementSelectedEventHandler ElementSelected;
        /// <summary>
        /// Raised with the first selected element when the list is double-clicked.
        /// </summary>
        public event ElementSelectedEventHandler ElementDoubleClicked;

        /// <summary>
        /// Largest number of elements requested from the server for an uncached entity; a reply of
        /// exactly this size is treated as truncated and shows InfoText.
        /// </summary>
        private const int MAX_NONCACHED_ELEMENTS = 300;
        /// <summary>
        /// With this at 1, every search text length, including empty, passes the check in
        /// ElementsToDisplay, so every debounced change queries the server.
        /// </summary>
        private const int MIN_SEARCH_CHARACTERS = 1;
        /// <summary>
        /// Milliseconds of typing silence the background worker waits before refreshing an uncached
        /// entity.
        /// </summary>
        private const int REMOTE_SEARCH_DELAY = 600;

        /// <summary>
        /// ShowAll defaults to false; ShowAllChanged re-raises the element lists and, when it turns
        /// on, preselects the active elements.
        /// </summary>
        private static DependencyProperty ShowAllProperty = DependencyProperty.Register("ShowAll", typeof(bool), typeof(ElementsControl), new PropertyMetadata(false, ShowAllChanged));
        public bool ShowAll
        {
            get { return (bool)GetValue(ShowAllProperty); }
            set { SetValue(ShowAllProperty, value); }
        }

        /// <summary>
        /// Key for the data dictionary lookup, the client and server filter tables and every server
        /// call.
        /// </summary>
        private String m_databaseName = null;
        private int m_entityIdx = 0;
        private ServerFilters m_serverFilters = null;
        /// <summary>
        /// When null, ServerFilters stays null and cached entities show their whole element list.
        /// </summary>
        private List<UserSelection> m_userSelection = null;
        private SelectionMode _selectionMode = SelectionMode.Extended;
        /// <summary>
        /// Default column widths in device-independent units, bound to the two GridView columns
        /// built by View.
        /// </summary>
        private double _codeColumnWidth = 80;
        private double _descColumnWidth = 260;
        private ScrollBarVisibility _HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;

        public ElementsControl()
        {
            InitializeComponent();
        }

        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get { return _HorizontalScrollBarVisibility; }
            set
            {
                _HorizontalScrollBarVisibility = value;
                NotifyPropertyChanged("HorizontalScrollBarVisibility");
            }
        }

        public double DescColumnWidth
        {
            get { return _descColumnWidth; }
            set
            {
                _descColumnWidth = value;
                NotifyPropertyChanged("DescColumnWidth");
            }
        }

        public double CodeColumnWidth
        {
            get { return _codeColumnWidth; }
            set
            {
                _codeColumnWidth = value;
                NotifyPropertyChanged("CodeColumnWidth");
            }
        }

        /// <summary>
        /// Built lazily on first read unless a view was assigned; a set replaces it and raises
        /// View.
        /// </summary>
        private ViewBase _view = null;
        public virtual ViewBase View
        {
            get
            {
                if (_view == null)
                {
                    GridView gridView = new GridView();
                    gridView.AllowsColumnReorder = false;

                    // Code column: the localized header is fixed at build time, the width is bound
                    // to CodeColumnWidth on this control, and the cells are bound to each
                    // element's Code.
                    GridViewColumn gridCodeColumn = new GridViewColumn();
                    gridCodeColumn.Header = BoardUtilities.Globalization.Localize.Me("Code");
                    Binding gridViewCodeWidth = new Binding("CodeColumnWidth");
                    gridViewCodeWidth.Source = this;
                    BindingOperations.SetBinding(gridCodeColumn, GridViewColumn.WidthProperty, gridViewCodeWidth);
                    gridCodeColumn.DisplayMemberBinding = new Binding("Code");
                    GridViewColumn gridDescColumn = new GridViewColumn();
                    // The description header is bound to CurrentEntity.Description with this
                    // control as source, so it follows entity changes because the EntityIdx setter
                    // raises CurrentEntity.
                    Binding gridViewHeader = new Binding("CurrentEntity.Description");
                    gridViewHeader.Source = this;
                    BindingOperations.SetBinding(gridDescColumn, GridViewColumn.HeaderProperty, gridViewHeader);
                    Binding gridViewDescWidth = new Binding("DescColumnWidth");
                    gridViewDescWidth.Source = this;
                    BindingOperations.SetBinding(gridDescColumn, GridViewColumn.WidthProperty, gridViewDescWidth);

                    gridDescColumn.DisplayMemberBinding = new Binding("Description");

                    gridView.Columns.Add(gridCodeColumn);
                    gridView.Columns.Add(gridDescColumn);

                    _view = gridView;
                }

                return _view;
            }
            set
            {
                _view = value;
                NotifyPropertyChanged("View");
            }
        }

        public String DatabaseName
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

        public int EntityIdx
        {
            get 
            {
                return m_entityIdx;
            }
            set
            {
                // Switching entity invalidates both cached lists; the notifications make bindings
                // re-read the header, the entity and the displayed elements.
                m_entityIdx = value;
                remoteActiveElements = null;
                localActiveElements = null;
                NotifyPropertyChanged("EntityIdx");
                NotifyPropertyChanged("CurrentEntity");
                NotifyPropertyChanged("ElementsToDisplay");
            }
        }

        public List<UserSelection> UserSelection
        {
            get 
            {
                return m_userSelection;
            }
            set 
            {
                // The cached server filters depend on the selection, so they are cleared together
                // with both element lists and refetched on the next read of ServerFilters.
                m_userSelection = value;
                m_serverFilters = null;
                localActiveElements = null;
                remoteActiveElements = null;
                NotifyPropertyChanged("UserSelection");
                NotifyPropertyChanged("AllElements");
                NotifyPropertyChanged("ElementsToDisplay");
            }
        }

        private ClientFilters ClientFilters
        {
            get
            {
                // Built anew on every read: a table with one entry mapping DatabaseName to the
                // current UserSelection, sent to the server for selection and retrieval.
                ClientFilters cf = new ClientFilters();
                GenericSerializableHashtable<String, List<UserSelection>> usHt = new GenericSerializableHashtable<string, List<UserSelection>>();
                usHt.Add(DatabaseName, UserSelection);
                cf.Selections = usHt;
                return cf;
            }
        }

        private ServerFilters ServerFilters
        {
            get
            {
                // The server filters are fetched once and then reused; a changed UserSelection
                // clears them, and a failed response leaves them null so the next read
                // asks again.
                if (m_serverFilters == null && UserSelection != null)
                {
                    // Sends the client-side selection to the server; only the Selections of a
                    // reply whose filters are initialized are copied into the cache.
                    BoardSharedStructures.SelectResponse resp = BoardServerInterface.BoardServerInterface.ExecuteSelection(ClientFilters, DatabaseName, null);
                    if (resp != null && resp.ServerFilters != null && resp.ServerFilters.IsInitialized)
                    {
                        m_serverFilters = new ServerFilters();
                        m_serverFilters.Selections = resp.ServerFilters.Selections;
                    }
                }
                return m_serverFilters;
            }
        }

        public Visibility InfoTextVisibility
        {
            get { return _infoTextVisibility; }
            set
            {
                _infoTextVisibility = value; NotifyPropertyChanged("InfoTextVisibility");
            }
        }
        private Visibility _infoTextVisibility = Visibility.Hidden;

        public String InfoText
        {
            get { return _infoText; }
            set
            {
                _infoText = value; NotifyPropertyChanged("InfoText");
            }
        }
        private String _infoText;

        public SelectionMode SelectionMode
        {
            get { return _selectionMode; }
            set
            {
                _selectionMode = value; NotifyPropertyChanged("SelectionMode");
            }
        }

        public Entity CurrentEntity
        {
            get
            {
                // Null when no data dictionary is found for DatabaseName; otherwise it is the
                // dictionary's entity for EntityIdx.
                return (CurrentDataDictionary == null ? null : CurrentDataDictionary.GetEntity(EntityIdx));
            }
        }


        public DataDictionary CurrentDataDictionary
        {
            get 
            {
                // Looked up from the shared context on every read, not cached.
                return BoardBaseClasses.BoardContext.Current.GetDataDictionary(DatabaseName);
            }
        }

        public virtual List<Element> AllElements
        {
            get 
            {
                // Only cached entities have a local list; the result is null for uncached or
                // missing entities, which ElementsToDisplay serves from the server instead.
                if (CurrentEntity == null)
                    return null;

                if (!CurrentEntity.Caching )
                   return null;

                if (ShowAll)
                    return new BoardClientLibrary.DataStructures.EntityElementsList(CurrentEntity, DatabaseName, "", BoardUtilities.SearchOption.Code).Elements;

                // The active list is built once and cached until EntityIdx or UserSelection changes; the ShowAll
                // list is rebuilt on every read.
                if (localActiveElements == null)
                    localActiveElements = GetLocalActiveElements();

                return localActiveElements;
            }
        }

        /// <summary>
        /// Finds the first server FilterParams whose EntityIdx matches the current entity and asks
        /// a fresh EntityElementsList for the active elements under it. Without usable server
        /// filters for this database, the whole element list is returned.
        /// </summary>
        private List<Element> GetLocalActiveElements()
        {
            if (ServerFilters != null && ServerFilters.IsInitialized && ServerFilters.Selections != null &&
               ServerFilters.Selections.ContainsKey(DatabaseName) && ServerFilters.Selections[DatabaseName] != null &&
               ServerFilters.Selections[DatabaseName].Count > 0)
            {
                FilterParams filterParams = null;
                // If no entry matches, filterParams stays null and is passed on as is.
                foreach (FilterParams fp in ServerFilters.Selections[DatabaseName])
                {
                    if (fp.EntityIdx == CurrentEntity.Idx)
                    {
                        filterParams = fp;
                        break;
                    }
                }
                return new BoardClientLibrary.DataStructures.EntityElementsList(CurrentEntity, DatabaseName, "", BoardUtilities.SearchOption.Code).GetActiveElements(filterParams);
            }
            else
                return new BoardClientLibrary.DataStructures.EntityElementsList(CurrentEntity, DatabaseName, "", BoardUtilities.SearchOption.Code).Elements;
        }

        /// <summary>
        /// Cached results: the remote list holds the last server reply for an uncached entity, the
        /// local one the active list of a cached entity; EntityIdx and UserSelection clear both.
        /// </summary>
        List<Element> remoteActiveElements = null;
        List<Element> localActiveElements = null;

        /// <summary>
        /// Each read recomputes the list and, for an uncached entity, makes a blocking server call,
        /// so bindings and Refresh decide how often the server is hit.
        /// </summary>
        public System.Collections.Generic.IList<Element> ElementsToDisplay
        {
            get
            {
                // The truncation notice is hidden first and shown again only if this read's reply
                // reaches the limit.
                InfoTextVisibility = Visibility.Hidden;

                if (CurrentEntity == null)
                    return null;


                if (CurrentEntity.Caching)
                {
                    // Filters the cached list with ElementMatchesFindBox, returning a new list
                    // each time.
                    return AllElements.FindAll(ElementMatchesFindBox);
                }
                else
                {
                    // If the search panel is not available yet, the previous server reply,
                    // possibly null, is returned unchanged.
                    if (SearchBoxPanel != null)
                    {
                        if (SearchBoxPanel.SearchText.Length == 0 || SearchBoxPanel.SearchText.Length >= MIN_SEARCH_CHARACTERS)
                        {

                            // ShowAll sends empty client filters so the server does not narrow by
                            // the user selection; the request passes 0 and MAX_NONCACHED_ELEMENTS
                            // along with the lowercased search text and search option.
                            ClientFilters clientFilters = ShowAll? new ClientFilters() : ClientFilters;
                            BoardServerInterface.ServerActions.RetrieveElementsParams retrieveElementsParams = 
                                new BoardServerInterface.ServerActions.RetrieveElementsParams(EntityIdx, clientFilters, 0, MAX_NONCACHED_ELEMENTS, 
                                    SearchBoxPanel.SearchText.ToLower(), SearchBoxPanel.SelectedSearchOption);

                            ElementsResponse er = BoardServerInterface.BoardServerInterface.RetrieveElements(DatabaseName, retrieveElementsParams, null);

                            // A null reply or a null element list clears the cached remote list,
                            // so the view shows nothing.
                            if (er == null || er.Elements == null)
                                remoteActiveElements = null;
                            else
                            {
                                // Example: a search matching 1,000 elements returns 300, so the
                                // notice reads "Displaying first 300 members."; a reply of 299
                                // shows nothing.
                                if (er.Elements.Count == MAX_NONCACHED_ELEMENTS)
                                {
                                    InfoText = string.Format(BoardUtilities.Globalization.Localize.Me("Displaying first {0} members."), er.Elements.Count);
                                    InfoTextVisibility = Visibility.Visible;
                                }
                                remoteActiveElements = er.Elements;
                            }
                        }
                    }

                    return remoteActiveElements;
                }
            }
        }

        /// <summary>
        /// Search rules: blank text matches everything; Description mode is a case-insensitive
        /// substring test; Code mode is a case-sensitive prefix test; any other option accepts a
        /// match on either field, skipping a null one.
        /// </summary>
        bool ElementMatchesFindBox(Element e)
        {
            if (e == null)
                return false;

            if (SearchBoxPanel.SearchText == null || String.IsNullOrEmpty(SearchBoxPanel.SearchText.Trim()))
                return true;

            if (SearchBoxPanel.SelectedSearchOption == BoardUtilities.SearchOption.Description)
                return (e.Description != null && e.Description.ToLower().Contains(SearchBoxPanel.SearchText.ToLower()));

            if (SearchBoxPanel.SelectedSearchOption == BoardUtilities.SearchOption.Code)
                return ((e.Code != null) && (e.Code.StartsWith(SearchBoxPanel.SearchText) == true));

            // Example: text "ab" against Code "ABC" and Description "Tabs" fails the Code prefix
            // test but passes on the description, so the element is kept.
            if (e.Description != null && e.Code != null)
                return (e.Description.ToLower().Contains(SearchBoxPanel.SearchText.ToLower())) ||
                        ((e.Code != null) && (e.Code.StartsWith(SearchBoxPanel.SearchText) == true));
            else if (e.Description == null)
                return ((e.Code != null) && (e.Code.StartsWith(SearchBoxPanel.SearchText) == true));
            else
                return (e.Description.ToLower().Contains(SearchBoxPanel.SearchText.ToLower()));

        }

        /// <summary>
        /// Cached entities are refiltered at once and scrolled to the top. Uncached ones go through
        /// the debouncing worker, which is created on first use and started only when idle, since
        /// the flag alone extends a running wait.
        /// </summary>
        private void SearchBox_SearchTextChanged(object sender, EventArgs e)
        {
            if (CurrentEntity == null)
                return;
            if (CurrentEntity.Caching)
            {
                NotifyPropertyChanged("ElementsToDisplay");
                if (ListOccurrences.Items.Count > 0)
                {
                    ListOccurrences.ScrollIntoView(ListOccurrences.Items[0]);
                }
            }
            else
            {
                // start background worker. 
                // when background worker finishes, notify ElementsToDisplay
                if (delaySearchWorker == null)
                {
                    delaySearchWorker = new BackgroundWorker();
                    delaySearchWorker.DoWork += new DoWorkEventHandler(delaySearchWorker_DoWork);
                }

                // Setting the flag while the worker sleeps makes it wait another full delay before
                // refreshing.
                textChanged = true;

                if (!delaySearchWorker.IsBusy)
                {
                    delaySearchWorker.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Runs off the UI thread and sleeps in REMOTE_SEARCH_DELAY steps until a whole step passes
        /// without typing. Example: keys at 0 ms and 300 ms sleep until 600 ms, see the flag, sleep
        /// to 1200 ms and then refresh.
        /// </summary>
        private void delaySearchWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            do
            {
                textChanged = false;
                Thread.Sleep(REMOTE_SEARCH_DELAY);
            } while (textChanged);

            // WPF controls belong to the UI thread, so the notification and the scroll are
            // marshalled there synchronously at Send priority; the server query then runs when the
            // binding re-reads ElementsToDisplay.
            BoardBaseClasses.BoardContext.Current.UIDispatcher.Invoke(DispatcherPriority.Send, new DispatcherOperationCallback(o =>
                 {
                     NotifyPropertyChanged("ElementsToDisplay");

                     if (ListOccurrences.Items.Count > 0)
                     {
                         ListOccurrences.ScrollIntoView(ListOccurrences.Items[0]);
                     }
                     return null;
                 }), null);
        }

        /// <summary>
        /// Shared between the UI thread, which sets it on each text change, and the worker, which
        /// clears it before each wait.
        /// </summary>
        bool textChanged = false;
        BackgroundWorker delaySearchWorker = null;

        /// <summary>
        /// Only a change that adds exactly one Element is reported; a change that adds several
        /// items at once, or a pure deselection, raises nothing.
        /// </summary>
        private void ListOccurrences_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems != null && e.AddedItems.Count == 1 && e.AddedItems[0] is Element)
                if (ElementSelected != null)
                    ElementSelected(e.AddedItems[0] as Element);
        }

        /// <summary>
        /// The ListView's own selection collection rather than a copy; null before the list exists.
        /// </summary>
        public IList SelectedElements
        {
            get 
            {
                if (ListOccurrences == null)
                    return null;

                return ListOccurrences.SelectedItems; 
            }
        }

        private void ListOccurrences_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Reports the first selected element, which in extended mode may differ from the row
            // that was clicked.
            if ((sender as ListView).SelectedItems != null && (sender as ListView).SelectedItems.Count > 0)
            {
                if (ElementDoubleClicked != null)
                    ElementDoubleClicked((sender as ListView).SelectedItems[0] as Element);
            }
        }

        /// <summary>
        /// Marks the entity's active elements as selected in the list by matching Idx, for cached
        /// entities only. Single mode selects the first active element found in the list and stops;
        /// other modes clear the selection and add every match.
        /// </summary>
        private void SelectActiveItems()
        {
            if (ListOccurrences == null)
                return;

            if (CurrentEntity == null || !CurrentEntity.Caching)
                return;

            if (ListOccurrences.SelectionMode == System.Windows.Controls.SelectionMode.Single)
            {
                foreach (Element e in GetLocalActiveElements())
	            {
		            foreach (Element oe in ListOccurrences.Items)
	                {
                        if (oe.Idx == e.Idx )
                        {
                            ListOccurrences.SelectedItem = oe;
                            return;
                        }
                    }
	            }
            }
            else
            {
                ListOccurrences.SelectedItems.Clear();
                List<Element> l = GetLocalActiveElements();
                // The null check guards the loop below, which asks for the active elements again.
                if (l != null)

                foreach (Element e in GetLocalActiveElements())
                {
                    foreach (Element oe in ListOccurrences.Items)
                    {
                        if (oe.Idx == e.Idx)
                        {
                            ListOccurrences.SelectedItems.Add(oe);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Property-changed callback for ShowAll: the element lists are re-raised on every change,
        /// and turning ShowAll on then highlights the active elements inside the full list.
        /// </summary>
        static void ShowAllChanged(DependencyObject dpo, DependencyPropertyChangedEventArgs e)
        {
            (dpo as ElementsControl).NotifyPropertyChanged("AllElements");
            (dpo as ElementsControl).NotifyPropertyChanged("ElementsToDisplay");

            if ((bool)e.NewValue)
                (dpo as ElementsControl).SelectActiveItems();
        }

        /// <summary>
        /// Updates the list of elements to display
        /// </summary>
        public void Refresh()
        {
            // Re-raising makes bindings rerun the ElementsToDisplay getter, which queries the
            // server again for an uncached entity.
            NotifyPropertyChanged("ElementsToDisplay");
        }

    }
}
