/*
 * A WPF user control that lets the user pick members of one entity and turn them into an include
 * or exclude selection. The entity comes from the board context's data dictionary through
 * DatabaseName and EntityIdx. Caching entities load every element once into two view-model lists,
 * one with all members and one with the active ones. Other entities query the server as the search
 * text changes, capped at 300 rows, and keep the rows in remoteActiveElements until something
 * nulls it. Clicks and keys move rows between the source grid and the selection grid through
 * MakeSelection and UndoSelection, which keep SelectedElements, SelectedIdxs and each view model's
 * IsSelected flag in step under one static lock. The Select and Exclude buttons build
 * NewUserSelection and set Result and ExitButton, and the static OpenElementsWindowForPager shows
 * the control as a modal dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows.Media;
using BoardClientLibrary.DataStructures;
using BoardSharedStructures;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using TelriVio.Common;

using BoardUtilities;
using BoardUtilities.Globalization;

namespace BoardSelectionConfigurator
{
    /// <summary>
    /// Interaction logic for SelectMembersWindow.xaml
    /// </summary>
    public partial class SelectMembersWindow : BoardBaseClasses.BoardBindableUserControl, BoardBaseClasses.IBoardBaseWindow, IDisposable
    {
        /// <summary>
        /// Callback type that OpenElementsWindowForPager runs after its dialog closes, handing back
        /// the control so the caller can read Result, ExitButton and NewUserSelection.
        /// </summary>
        public delegate void OpenElementsWindowDelegate(SelectMembersWindow ocw);
        /// <summary>
        /// Row cap for non-cached queries. ElementsToDisplay treats a result count exactly equal to
        /// this value as truncated and shows the info text.
        /// </summary>
        private const int MAX_NONCACHED_ELEMENTS = 300;
        /// <summary>
        /// Minimum search length before a non-cached query runs. At 1 the length test in
        /// ElementsToDisplay passes for every text, the empty one included.
        /// </summary>
        private const int MIN_SEARCH_CHARACTERS = 1;
        /// <summary>
        /// Quiet period in milliseconds that the debounce worker waits for typing to stop before it
        /// re-queries non-cached members.
        /// </summary>
        private const Int32 REMOTE_SEARCH_DELAY = 400;

        /// <summary>
        /// Static, so every instance shares this one lock. It guards the paired edits of
        /// SelectedElements and SelectedIdxs.
        /// </summary>
        private static readonly object selectedElementsLock = new object();

        #region Dependency Properties

        #region UI
        /// <summary>
        /// Also picks which search box SearchBoxPanel returns: the first panel when Visible, the
        /// second (popup) panel otherwise.
        /// </summary>
        public Visibility ExtendedUIElementsVisibility
        {
            get { return (Visibility)GetValue(ExtendedUIElementsVisibilityProperty); }
            set { SetValue(ExtendedUIElementsVisibilityProperty, value); }
        }
        public static DependencyProperty ExtendedUIElementsVisibilityProperty = DependencyProperty.Register(
                                                        "ExtendedUIElementsVisibility", typeof(Visibility), typeof(SelectMembersWindow),
                                                        new PropertyMetadata(Visibility.Visible));

        public Visibility PopupSearchVisibility
        {
            get { return (Visibility)GetValue(PopupSearchVisibilityProperty); }
            set { SetValue(PopupSearchVisibilityProperty, value); }
        }
        public static DependencyProperty PopupSearchVisibilityProperty = DependencyProperty.Register(
                                                        "PopupSearchVisibility", typeof(Visibility), typeof(SelectMembersWindow),
                                                        new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Read by InitializeColumnWidths to lay out the source grid and by ElementsToDisplay to
        /// order rows. Vertical puts active members first; horizontal keeps the source order.
        /// </summary>
        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }
        /// <summary>
        /// OrientationChanged re-sizes the columns and rebinds the rows, so the orientation can be
        /// changed after the control is shown.
        /// </summary>
        public static DependencyProperty OrientationProperty = DependencyProperty.Register(
                                                        "Orientation", typeof(Orientation), typeof(SelectMembersWindow),
                                                        new PropertyMetadata(Orientation.Vertical, OrientationChanged));

        bool m_isSimpleMode;
        /// <summary>
        /// Simple mode also makes ShowOnlyActiveElements true (unless the value is forced) and lets
        /// InitializeSelectionWindow preload the selection. The setter notifies the two computed
        /// visibilities because both read this flag.
        /// </summary>
        public bool IsSimpleMode
        {
            get { return m_isSimpleMode; }
            set 
            { 
                m_isSimpleMode = value;
                NotifyPropertyChanged("IsSimpleMode");
                NotifyPropertyChanged("ExpanderVisibility");
                NotifyPropertyChanged("ExcludeButtonVisibility");
            }
        }

        #region IsInsideSelector
        bool m_isInsideSelector = true;
        /// <summary>
        /// Defaults to true and is set again by the constructor. The setter notifies
        /// AllElementsGridWidth and ExpanderVisibility, which derive from it.
        /// </summary>
        public bool IsInsideSelector
        {
            get { return m_isInsideSelector; }
            set 
            { 
                m_isInsideSelector = value;
                NotifyPropertyChanged("AllElementsGridWidth");
                NotifyPropertyChanged("IsInsideSelector");
                NotifyPropertyChanged("ExpanderVisibility");
            }
        }

        bool m_isInsideSelectorPopup;
        public bool IsInsideSelectorPopup
        {
            get { return m_isInsideSelectorPopup; }
            set
            {
                m_isInsideSelectorPopup = value;
                NotifyPropertyChanged("IsInsideSelectorPopup");
            }
        }
        #endregion

        #region Buttons and extra buttons
        /// <summary>
        /// Created on demand by the ExtraButtons getter, so reads never see null.
        /// </summary>
        List<Button> m_extraButtons;

        /// <summary>
        /// Star width when embedded in a selector and Auto otherwise. SecondColumnWidth below is
        /// its mirror: zero when embedded, star otherwise.
        /// </summary>
        public GridLength FirstColumnWidth 
        {
            get { return IsInsideSelector ? new GridLength(1,GridUnitType.Star) : GridLength.Auto; }
        }

        public GridLength SecondColumnWidth
        {
            get { return IsInsideSelector ? new GridLength(0): new GridLength(1,GridUnitType.Star); }
        }

        /// <summary>
        /// A null assigned here (the constructor passes null when no buttons are given) turns into
        /// a fresh empty list on the next read, so callers can enumerate without a null check.
        /// </summary>
        public List<Button> ExtraButtons
        {
            get {
                if (m_extraButtons == null)
                {
                    m_extraButtons = new List<Button>();
                }
                return m_extraButtons;
            }
            set 
            { 
                m_extraButtons = value; 
                NotifyPropertyChanged("ExtraButtons");
            }
        }

        Button m_exitButton;
        /// <summary>
        /// Records the button that ended the interaction. Select, Exclude and the extra buttons set
        /// it. Callers use it after a modal close to tell which one was pressed.
        /// </summary>
        public Button ExitButton
        {
            get { return m_exitButton; } 
            private set { m_exitButton = value; }
        }

        /// <summary>
        /// Shown only in the full window, that is, neither simple mode nor embedded in a selector.
        /// </summary>
        public Visibility ExpanderVisibility
        {
            get 
            {
                if (!IsSimpleMode && !IsInsideSelector)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }
        #endregion

        /// <summary>
        /// A fixed 500 outside a selector. Inside one it returns NaN, which WPF treats as automatic
        /// width.
        /// </summary>
        public double AllElementsGridWidth
        {
            get 
            { 
                if (!IsInsideSelector) 
                {
                    return 500;
                } 
                return double.NaN; 
            }
        }
        /// <summary>
        /// The Select, Exclude and extra-button handlers each set this to true, and nothing here
        /// sets it back to false.
        /// </summary>
        public bool Result
        {
            get { return m_result; }
            private set
            {
                m_result = value;
                NotifyPropertyChanged("Result");
            }
        }
        bool m_result = false;

        #region IsOfficeAddIn
        bool m_isOffice = false;
        public bool IsOfficeAddIn
        {
            get { return m_isOffice; }
            set
            {
                m_isOffice = value;
                NotifyPropertyChanged("IsOfficeAddIn");
            }
        }
        #endregion

        #region Display
        /// <summary>
        /// Indicates whether the Descriptions or the codes should be displayed for the elements
        /// or whether the control will use the DisplayMode specified by the Entity Object. Default value is CodeDesc.CodeAndDescription
        /// </summary>
        
        BoardUtilities.CodeDesc m_displayMode = CodeDesc.CodeAndDescription;
        /// <summary>
        /// HideCode and HideDesc read this value each time they are evaluated. The setter raises no
        /// change notification.
        /// </summary>
        public BoardUtilities.CodeDesc DisplayMode
        {
            get { return m_displayMode; }
            set
            {
                m_displayMode = value;
            }
        }

        /// <summary>
        /// DisplayAsSetUp defers to the entity's own Display setting and hides the code only for
        /// DESC_ONLY. Description hides the code, Code and CodeAndDescription keep it. With no
        /// entity the code is shown.
        /// </summary>
        public bool HideCode
        {
            get
            {
                switch (m_displayMode)
                {
                    case BoardUtilities.CodeDesc.DisplayAsSetUp:
                        if(CurrentEntity == null) return false;
                        return CurrentEntity.CoreEntity.Display == DisplayEnum.DESC_ONLY;
                    case BoardUtilities.CodeDesc.Description:
                        return true;
                    case BoardUtilities.CodeDesc.Code:
                        return false;
                    case BoardUtilities.CodeDesc.CodeAndDescription:
                        return false;
                }
                return false;
            }
        }

        /// <summary>
        /// Mirror of HideCode: DisplayAsSetUp hides the description only for CODE_ONLY, and the
        /// Code mode hides it. Every other case keeps it.
        /// </summary>
        public bool HideDesc
        {
            get
            {
                switch (m_displayMode)
                {
                    case BoardUtilities.CodeDesc.DisplayAsSetUp:
                        if (CurrentEntity == null) return false;
                        return CurrentEntity.CoreEntity.Display == DisplayEnum.CODE_ONLY;
                    case BoardUtilities.CodeDesc.Description:
                        return false;
                    case BoardUtilities.CodeDesc.Code:
                        return true;
                    case BoardUtilities.CodeDesc.CodeAndDescription:
                        return false;
                }
                return false;
            }
        }
        #endregion

        #region CanSelect
        bool m_canSelect = true;
        /// <summary>
        /// Reports false whenever nothing is selected, whatever the stored flag says. For example,
        /// with the flag true and zero selected elements the result is false. AddToSelection and
        /// RemoveFromSelection raise this property so bindings update.
        /// </summary>
        public bool CanSelect
        {
            get
            {
                if (SelectedElements.Count == 0) return false;
                return m_canSelect;
            }
            set 
            { 
                m_canSelect = value;
                NotifyPropertyChanged("CanSelect");
                NotifyPropertyChanged("CurrentSelectionMode");
            }
        }
        #endregion

        #region CanExclude
        bool m_canExclude;
        /// <summary>
        /// The stored flag starts false, so excluding stays unavailable until a caller sets it. As
        /// with CanSelect, an empty selection always reads as false.
        /// </summary>
        public bool CanExclude
        {
            get
            {
                if (SelectedElements.Count == 0) return false;
                return m_canExclude;
            }
            set 
            { 
                m_canExclude = value;
                NotifyPropertyChanged("CanExclude");
                NotifyPropertyChanged("CurrentSelectionMode");
            }
        }
        #endregion

        #region CurrentSelectionMode
        /// <summary>
        /// Exclude only when selecting is off and excluding is on. Both need a non-empty selection,
        /// so CanSelect=false, CanExclude=true with two picks gives Exclude, and the same flags
        /// with no picks give Include.
        /// </summary>
        public UserSelectionMode CurrentSelectionMode
        {
            get
            {
                if (!CanSelect && CanExclude) return UserSelectionMode.Exclude;
                return UserSelectionMode.Include;
            }
        }
        #endregion

        #region HideExclude
        bool m_hideExclude;
        public bool HideExclude
        {
            get { return m_hideExclude; }
            set
            {
                m_hideExclude = value;
                NotifyPropertyChanged("HideExclude");
                NotifyPropertyChanged("ExcludeButtonVisibility");
            }
        }
        #endregion

        #region Button Visibilities
        /// <summary>
        /// Hidden in simple mode and when embedded. Otherwise it follows HideExclude, which the
        /// constructor sets equal to IsSimpleMode.
        /// </summary>
        public Visibility ExcludeButtonVisibility
        {
            get
            {
                if (IsSimpleMode || IsInsideSelector)
                    return Visibility.Collapsed;
                else 
                {
                    if (!HideExclude)
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Collapsed;
                }
            }
        }

        #region Cancel Button
        private Visibility _cancelButtonVisibility = Visibility.Visible;
        public Visibility CancelButtonVisibility
        {
            get { return _cancelButtonVisibility; }
            set 
            {
                _cancelButtonVisibility = value;
                NotifyPropertyChanged("CancelButtonVisibility");        
            }
        }
        #endregion

        #region Select Button
        private Visibility _selectButtonVisibility = Visibility.Visible;
        public Visibility SelectButtonVisibility
        {
            get { return _selectButtonVisibility; }
            set
            {
                _selectButtonVisibility = value;
                NotifyPropertyChanged("SelectButtonVisibility");
            }
        }
        #endregion

        #region Select Button Label

        /// <summary>
        /// Localized once when the field is initialized. Assigning a new label replaces it as
        /// given.
        /// </summary>
        string m_selectButtonLabel = Localize.Me("Select");
        public string SelectButtonLabel
        {
            get { return m_selectButtonLabel; }
            set 
            { 
                m_selectButtonLabel = value;
                NotifyPropertyChanged("SelectButtonLabel");
            }
        }

        /// <summary>
        /// The constructor turns this on for embedded use, at the same time as it hides the regular
        /// Cancel and Select buttons.
        /// </summary>
        private Visibility _selectorEmbeddedButtonsVisibility = Visibility.Collapsed;
        public Visibility SelectorEmbeddedButtonsVisibility
        {
            get { return _selectorEmbeddedButtonsVisibility; }
            set 
            {
                _selectorEmbeddedButtonsVisibility = value;
                NotifyPropertyChanged("SelectorEmbeddedButtonsVisibility");
            }
        }

        private Visibility _SelectorResetButtonVisibility = Visibility.Collapsed;
        public Visibility SelectorResetButtonVisibility
        {
            get { return _SelectorResetButtonVisibility; }
            set
            {
                _SelectorResetButtonVisibility = value;
                NotifyPropertyChanged("SelectorResetButtonVisibility");
            }
        }
        #endregion

        #endregion

        #region Selection mode
        bool m_isSingleElement = false;
        /// <summary>
        /// When true the source grid allows one row, MakeSelection keeps at most one element, and a
        /// double click presses Select.
        /// </summary>
        bool IsSingleElement
        {
            get { return m_isSingleElement; }
            set
            {
                m_isSingleElement = value;
                NotifyPropertyChanged("IsSingleElement");
            }
        }

        /// <summary>
        /// Set from the constructor. When true, InitializeSelectionWindow preloads the incoming
        /// user selection before the XAML is built.
        /// </summary>
        bool ShowInitialSelection { get; set; }

        bool m_closeOnSingleClick = false;
        /// <summary>
        /// When true, a mouse release on the source grid without Ctrl held adds the rows and then
        /// raises Select's click at once.
        /// </summary>
        public bool CloseOnSingleClick
        {
            get { return m_closeOnSingleClick; }
            set 
            { 
                m_closeOnSingleClick = value;
                NotifyPropertyChanged("CloseOnSingleClick");
            }
        }

        Element m_singleSelectedElement;
        /// <summary>
        /// CreateFinalSelection sets this to the first selected element. An empty selection leaves
        /// the earlier value in place.
        /// </summary>
        public Element SingleSelectedElement
        {
            get { return m_singleSelectedElement; }
            private set 
            { 
                m_singleSelectedElement = value;
                NotifyPropertyChanged("SingleSelectedElement");
            }
        }

        bool m_mustSelectAtLeastOne = false;
        /// <summary>
        /// When true, Select and Exclude refuse an empty selection: they show a message box, mark
        /// the click handled and build no selection.
        /// </summary>
        public bool MustSelectAtLeastOne
        {
            get { return m_mustSelectAtLeastOne; }
            set
            {
                m_mustSelectAtLeastOne = value;
                NotifyPropertyChanged("MustSelectAtLeastOne");
            }
        }
        #endregion

        #endregion

        #endregion

        #region Visibility properties

        /// <summary>
        /// Hidden when embedded, when inactive members are always shown, or in simple mode. For
        /// non-caching entities the toggle is always shown. For caching ones it is shown only if
        /// inactive members exist: with 120 members all active, both lists have 120 entries and it
        /// collapses.
        /// </summary>
        public Visibility ShowInactiveVisibility
        {
            get
            {
                if (IsInsideSelector) return Visibility.Collapsed;
                if (AlwaysShowInactiveMembers) return Visibility.Collapsed;
                if (IsSimpleMode) return Visibility.Collapsed;
                // While the active list is still null, the toggle collapses only when the full
                // list is null too.
                if (CurrentEntity.Caching)
                {
                    if (_filteredLocalElements == null || _filteredLocalElements == null) 
                    {
                        if (_filteredLocalElements == _unFilteredLocalElements)
                            return Visibility.Collapsed;
                        else 
                            return Visibility.Visible;
                    }
                    if (_filteredLocalElements.Count == _unFilteredLocalElements.Count) return Visibility.Collapsed; 
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        } 
        
        #region InfoText
        /// <summary>
        /// Every read of ElementsToDisplay resets this (Collapsed when embedded, Hidden otherwise).
        /// Only the capped non-cached paths make it Visible again.
        /// </summary>
        private Visibility _infoTextVisibility;
        public Visibility InfoTextVisibility
        {
            get { return _infoTextVisibility; }
            set 
            { 
                _infoTextVisibility = value;
                NotifyPropertyChanged("InfoTextVisibility");
            }
        }

        private string _infoText;
        public string InfoText
        {
            get { return _infoText; }
            set
            {
                _infoText = value;
                NotifyPropertyChanged("InfoText");
            }
        }
        #endregion

        #region ShowOnlyActiveElements

        /// <summary>
        /// When true, ShowOnlyActiveElements returns the inverse of ShowInactiveElements and skips the
        /// caching, always-show and saved-setting rules.
        /// </summary>
        private bool showInactiveElementsValueForced = false;

        /// <summary>
        /// The getter resolves in this order: a forced value (the inverse of the
        /// ShowInactiveElements property), non-caching entities (always true), always-show mode
        /// (false), simple mode (true), then the saved client setting. The setter changes only side
        /// effects, because the getter never reads a stored value of its own.
        /// </summary>
        public bool ShowOnlyActiveElements
        {
            get
            {
                if (showInactiveElementsValueForced) return !ShowInactiveElements;

                if (!CurrentEntity.Caching) return true;
                if (AlwaysShowInactiveMembers) return false;
                if (IsSimpleMode) return true;
                return BoardSharedStructures.ClientSettings.Default.SelectWindowHideInactiveElements;
            }
            set
            {
                // Switching to active-only empties the whole selection, view-model flags included,
                // under the shared lock. Afterwards it raises the properties derived from the
                // selection.
                if (value)
                {
                    lock (selectedElementsLock)
                    {
                        foreach (MemberViewModel item in SelectedElements)
                        {
                            item.IsSelected = false;
                        }
                        SelectedElements.Clear();
                        SelectedIdxs.Clear();
                    }

                    NotifyPropertyChanged("CanSelect");
                    NotifyPropertyChanged("CanExclude");
                    NotifyPropertyChanged("CurrentSelectionMode");
                }
                // Writes the choice to the shared client settings and saves it immediately, except
                // in always-show mode, where the saved preference is left alone.
                if (!AlwaysShowInactiveMembers)
                {
                    BoardSharedStructures.ClientSettings.Default.SelectWindowHideInactiveElements = value;
                    BoardSharedStructures.ClientSettings.Default.Save(true);
                }
                // Dropping the non-cached rows makes the next ElementsToDisplay read run a new
                // query with the new active-only flag.
                if (!CurrentEntity.Caching) remoteActiveElements = null;
                NotifyPropertyChanged("ElementsToDisplay");
                NotifyPropertyChanged("ShowOnlyActiveElements");
            }
        }

        private bool m_alwaysShowInactiveMembers = false;
        /// <summary>
        /// Set only by the constructor. When true, ShowOnlyActiveElements reads false (unless
        /// forced), the toggle is hidden and the saved preference is never written.
        /// </summary>
        private bool AlwaysShowInactiveMembers
        {
            get { return m_alwaysShowInactiveMembers; }
            set 
            {
                m_alwaysShowInactiveMembers = value;
                NotifyPropertyChanged("AlwaysShowInactiveMembers");
            }
        }
        #endregion

        #region DatabaseName
        string m_databaseName;
        /// <summary>
        /// Key used to find the data dictionary, and through it the entity. It must be set before
        /// anything reads CurrentEntity.
        /// </summary>
        public string DatabaseName
        {
            get { return m_databaseName; }
            set
            {
                m_databaseName = value;
                NotifyPropertyChanged("DatabaseName");
            }
        }
        #endregion

        #region EntityIdx

        int m_entityIdx;
        /// <summary>
        /// The setter notifies CurrentEntity and ElementsToDisplay, since both are computed from
        /// this index on each read.
        /// </summary>
        public int EntityIdx
        {
            get { return m_entityIdx; }
            set
            {
                m_entityIdx = value;
                NotifyPropertyChanged("EntityIdx");
                NotifyPropertyChanged("CurrentEntity");
                NotifyPropertyChanged("ElementsToDisplay");
            }
        }
        #endregion

        #region NewUserSelection
        BoardSharedStructures.UserSelection m_newUserSelection;
        /// <summary>
        /// Built by CreateFinalSelection from SelectedElements. Callers read it after Select or
        /// Exclude has run.
        /// </summary>
        public BoardSharedStructures.UserSelection NewUserSelection
        {
            get { return m_newUserSelection; }
            set { m_newUserSelection = value; }
        }
        #endregion

        #region Current Entity and elements to display

        /// <summary>
        /// Resolved afresh on each read. It is null only when there is no data dictionary. Most
        /// members dereference it directly, so a valid DatabaseName and EntityIdx are a
        /// precondition for nearly every member.
        /// </summary>
        public BoardSharedStructures.Entity CurrentEntity
        {
            get
            {
                if (CurrentDataDictionary == null) return null;
                return CurrentDataDictionary.GetEntity(EntityIdx);
            }
        }

        /// <summary>
        /// Looks up the dictionary through the current board context by database name on every
        /// access.
        /// </summary>
        public DataDictionary CurrentDataDictionary
        {
            get { return (BoardBaseClasses.BoardContext.Current).GetDataDictionary(DatabaseName); }
        }

        // cached element records
        List<MemberViewModel> _filteredLocalElements;
        /// <summary>
        /// The full view-model list of a caching entity. The active list holds the same instances,
        /// so a selection flag set through one list shows in the other. Nulling either list makes
        /// the next AllElements read rebuild both.
        /// </summary>
        List<MemberViewModel> _unFilteredLocalElements;

        /// <summary>
        /// Elements that were selected when the user switched to active-only. While it is
        /// non-empty, AllElements uses it as the active set and GetElementsToDisplay returns it in
        /// place of the server result.
        /// </summary>
        @List<Element> m_temporarySelection = new @List<Element>();

        // The non-cached elements
        List<MemberViewModel> remoteActiveElements;

        /// <summary>
        /// Null for a missing or non-caching entity. On the first read, or after a list is nulled,
        /// it loads every element with an empty search and works out the active set. It wraps each
        /// element in one view model, adds it to the full list, and adds it to the active list too
        /// when its index is active. A failure while loading returns null for that read. The list
        /// returned depends on ShowOnlyActiveElements.
        /// </summary>
        public List<MemberViewModel> AllElements
        {
            get
            {
                if (CurrentEntity == null) return null;
                if (!CurrentEntity.Caching)
                    return null;

                if(_filteredLocalElements == null || _unFilteredLocalElements == null)
                {
                    try
                    {
                        var results = new EntityElementsList(CurrentEntity, DatabaseName, String.Empty, BoardUtilities.SearchOption.StartsWith);
                        var allelements = results.Elements;

                        HashSet<int> activelements;
                        // A second element list asks which of the already loaded elements are
                        // active under the current server selection. Their indexes go into a hash
                        // set so each membership test inside the loop is constant time.
                        if (m_temporarySelection.Count == 0)
                        {
                            activelements = new HashSet<int>(new EntityElementsList(CurrentEntity, DatabaseName, String.Empty, BoardUtilities.SearchOption.StartsWith).GetActiveElements(CurrentServerSelection, allelements).Select(el => el.Idx));
                        }
                        else
                        {
                            // The saved temporary selection overrides the server's active set, so
                            // the members picked before the switch are the ones marked active and
                            // listed in active-only mode.
                            activelements = new HashSet<int>(m_temporarySelection.Select(el => el.Idx));
                        }
                        
                        _unFilteredLocalElements = new List<MemberViewModel>();
                        _filteredLocalElements = new List<MemberViewModel>();

                        foreach (var item in allelements)
                        {
                            var vm = new MemberViewModel(item);
                            _unFilteredLocalElements.Add(vm);

                            if (activelements.Contains(item.Idx))
                            {
                                _filteredLocalElements.Add(vm);
                                vm.IsActive = true;
                            }
                        }

                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }

                if (ShowOnlyActiveElements)
                    return _filteredLocalElements;
                else
                    return _unFilteredLocalElements;
            }
        }

        /// <summary>
        /// Returns the saved temporary selection when it has entries. Otherwise it returns the
        /// elements the list reports active under CurrentServerSelection.
        /// </summary>
        public List<Element> GetElementsToDisplay(EntityElementsList els)
        {
            if (m_temporarySelection != null && m_temporarySelection.Count > 0 )
            {
                return m_temporarySelection;
            }
            return els.GetActiveElements(CurrentServerSelection);
        }

        /// <summary>
        /// Caching entities: filters AllElements through ElementMatchesFindBox. Non-caching
        /// entities: reuses remoteActiveElements when present, otherwise queries with the search
        /// text and stores the rows there. Each read builds a new list object, but the view models
        /// inside come from the cached lists, so MakeSelection can index two reads in a row and get
        /// the same instances as long as the caches are kept.
        /// </summary>
        public IList<MemberViewModel> ElementsToDisplay
        {
            get 
            {
                // Resetting first hides a stale cap message. Only the capped non-cached paths
                // below make it visible again.
                InfoTextVisibility = IsInsideSelector ? Visibility.Collapsed : Visibility.Hidden;
                if (CurrentEntity == null) return new List<MemberViewModel>();
                if (CurrentEntity.Caching)
                {
                    var allElements = AllElements;
                    if (allElements != null)
                    {
                        // Horizontal keeps the source order. Vertical uses LINQ's stable
                        // OrderByDescending on IsActive, so active members come first and each
                        // group keeps its original order.
                        if (Orientation == Orientation.Horizontal)
                        {
                            return new List<MemberViewModel>(allElements.FindAll(new Predicate<MemberViewModel>(ElementMatchesFindBox)));
                        }
                        else
                        {
                            var lst = new List<MemberViewModel>(allElements.FindAll(new Predicate<MemberViewModel>(ElementMatchesFindBox))
                                .OrderByDescending(e =>
                                e.IsActive));
                            return lst;
                        }
                    }

                    return new List<MemberViewModel>();
                }
                else
                {
                    // A non-null cache means no new query. The debounce worker, the active-only
                    // setter and the selection refresh null it to force one.
                    if (remoteActiveElements != null)
                    {
                        // Has it been capped at MAX_NONCACHED_ELEMENTS ?
                        if (remoteActiveElements.Count == MAX_NONCACHED_ELEMENTS)
                        {
                            // Only the visibility is restored here. InfoText keeps the message
                            // written by the query that filled the cache.
                            InfoTextVisibility = Visibility.Visible;
                        }

                        if (Orientation == Orientation.Horizontal)
                        {
                            return new List<MemberViewModel>(remoteActiveElements);
                        }
                        else
                        {
                            return new List<MemberViewModel>(remoteActiveElements.OrderByDescending(e => e.IsActive));
                        }
                    }
                    
                    // Call new EntityElementsList with the filter box content as a filter
                    if (SearchBoxPanel != null)
                    {
                        // We do this when empty too because we may have
                        // just cleared the search box and we want the text 
                        // restored
                        if (SearchText.Length == 0 || SearchText.Length >= MIN_SEARCH_CHARACTERS)
                        {
                            // Client filters go with the query only for active-only display (or
                            // when forced), and only when a server selection and tree filters both
                            // exist. They are filed under this control's database name.
                            ClientFilters selections = null;
                            if(ShowOnlyActiveElements || m_ForceUseOfClientFilters) 
                            
                            {
                                if (CurrentServerSelection != null && TreeClientFilters != null)
                                {
                                    // There are active clientfilters and inactive elements must not be shown
                                    selections = new ClientFilters();
                                    selections.Selections.Add(DatabaseName, TreeClientFilters);
                                }
                            }

                            // The search text is lower-cased before the query, and the search
                            // option comes from whichever search box is currently active.
                            var els = new EntityElementsList(CurrentEntity, DatabaseName, SearchText.ToLower(), SearchBoxPanel.SelectedSearchOption);
                            els.ClientFilters = selections;
                            
                            // Since filtering by client filters is going to happen over the cap (which we want) 
                            // this cap must be enforced again after this has been applied
                            els.MaxNonCachedElements = MAX_NONCACHED_ELEMENTS;
                            els.LoadElements();

                            var fullresultElements = els.Elements;
                            // client would be active elements
                            List<Element> activeElements = GetElementsToDisplay(els);

                            // An empty query result, or active-only display with no active list,
                            // leaves the cache null. The final return then gives an empty list.
                            if (fullresultElements == null || (ShowOnlyActiveElements  && activeElements == null))
                            {
                                remoteActiveElements = null;
                            }
                            else
                            {
                                // Exactly the cap counts as truncated: 300 rows shows "Displaying
                                // first 300 members.", while 299 rows shows nothing.
                                if (fullresultElements.Count == MAX_NONCACHED_ELEMENTS)
                                {
                                    InfoText = String.Format(BoardUtilities.Globalization.Localize.Me("Displaying first {0} members."), fullresultElements.Count);
                                    InfoTextVisibility = Visibility.Visible;
                                }

                                remoteActiveElements = new List<MemberViewModel>();

                                // Active-only builds rows from the active elements and flags them
                                // all active. The full view builds rows from every result and
                                // flags a row active when the active list contains its element,
                                // which relies on Element equality.
                                if (ShowOnlyActiveElements)
                                {
                                    foreach (var item in activeElements)
                                    {
                                        MemberViewModel vm = new MemberViewModel(item);
                                        // they must be since we're only displaying active ones
                                        vm.IsActive = true;

                                        // Fresh view models are created on every query, so the
                                        // checked state is restored from SelectedIdxs. Without
                                        // this, selected rows would show as unselected after a
                                        // search.
                                        if (SelectedIdxs.Contains(item.Idx))
                                        {
                                            vm.IsSelected = true;
                                        }
                                        remoteActiveElements.Add(vm);
                                    }
                                }
                                else
                                {
                                    foreach (var item in fullresultElements)
                                    {
                                        MemberViewModel vm = new MemberViewModel(item);

                                        if (activeElements != null && activeElements.Contains(item))
                                        {
                                            vm.IsActive = true;
                                        }
                                        else
                                        {
                                            vm.IsActive = false;
                                        }

                                        if (SelectedIdxs.Contains(item.Idx))
                                        {
                                            vm.IsSelected = true;
                                        }
                                        remoteActiveElements.Add(vm);
                                    }
                                }
                            }
                        }
                    }

                    // Reached with null when the search box does not exist yet or the query
                    // produced nothing usable.
                    if(remoteActiveElements == null) return new List<MemberViewModel>();

                    if (Orientation == Orientation.Horizontal)
                    {
                        return new List<MemberViewModel>(remoteActiveElements);
                    }
                    else
                    {
                        return new List<MemberViewModel>(remoteActiveElements.OrderByDescending(e => e.IsActive));
                    }
                
                }
            }
        }

        /// <summary>
        /// An empty or whitespace search matches every element. Otherwise it compares
        /// case-insensitively by lower-casing both sides. EntireWord looks for the text inside the
        /// description, StartsWith checks the code prefix, and any other option accepts either. For
        /// example, "ab" matches code "AB12" or description "Cable". Only the emptiness check
        /// trims, so the comparisons use the text as typed.
        /// </summary>
        private bool ElementMatchesFindBox(@MemberViewModel e)
        {
            if (e == null) return false;
            if (SearchText == null || string.IsNullOrEmpty(SearchText.Trim()))
                return true;

            if (SearchBoxPanel.SelectedSearchOption == BoardUtilities.SearchOption.EntireWord)
            {
                return e.Description != null && e.Description.ToLower().Contains(SearchText.ToLower());
            }
            else if (SearchBoxPanel.SelectedSearchOption == BoardUtilities.SearchOption.StartsWith)
            {
                return e.Code != null && e.Code.ToLower().StartsWith(SearchText.ToLower());
            }
            else
            {
                if (e.Description != null && e.Code != null)
                {   
                    return e.Description.ToLower().Contains(SearchText.ToLower()) || 
                        e.Code.ToLower().StartsWith(SearchText.ToLower());
                }

                if (e.Description == null)
                {
                    return e.Code.ToLower().StartsWith(SearchText.ToLower());
                }
                return e.Description.ToLower().Contains(SearchText.ToLower());
            }
        }

        /// <summary>
        /// Created on demand by MamageSearch. textChanged is set on the UI thread and cleared by
        /// the worker, which is how the worker notices further typing.
        /// </summary>
        BackgroundWorker delaySearchWorker = null;
        bool textChanged = false;
        /// <summary>
        /// Each pass clears the flag and sleeps 400 ms, and passes repeat while new typing set the
        /// flag meanwhile. Trace: typing at 0 ms starts the worker, another key at 300 ms sets the
        /// flag, the check at 400 ms loops again, and the refresh fires at 800 ms, 500 ms after the
        /// last key.
        /// </summary>
        private void delaySearchWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            do
            {
                textChanged = false;
                System.Threading.Thread.Sleep(REMOTE_SEARCH_DELAY);
            } while (textChanged);

            // The refresh runs synchronously on the UI thread at Send priority. Clearing the cache
            // makes the next ElementsToDisplay read query with the current text.
            BoardBaseClasses.BoardContext.Current.UIDispatcher.Invoke(DispatcherPriority.Send,
                new DispatcherOperationCallback(
                    delegate
                    {
                        remoteActiveElements = null;
                        NotifyPropertyChanged("ElementsToDisplay");
                        return null;
                    }), null);

        }

        #endregion

        #region Search functionality

        /// <summary>
        /// Each change goes through SearchTextChanged to MamageSearch, which refreshes at once for
        /// caching entities and through the debounce otherwise.
        /// </summary>
        public string SearchText
        {
            get { return (string)GetValue(SearchTextProperty); }
            set { SetValue(SearchTextProperty, value); }
        }
        public static DependencyProperty SearchTextProperty = DependencyProperty.Register(
                                                        "SearchText", typeof(string), typeof(SelectMembersWindow),
                                                        new PropertyMetadata(String.Empty, SearchTextChanged));

        /// <summary>
        /// Filtering reads the search box's own SelectedSearchOption. A change to this property
        /// only triggers a refresh through MamageSearch.
        /// </summary>
        public BoardUtilities.SearchOption SearchOption
        {
            get { return (BoardUtilities.SearchOption)GetValue(SearchOptionProperty); }
            set { SetValue(SearchOptionProperty, value); }
        }
        public static readonly DependencyProperty SearchOptionProperty = DependencyProperty.Register(
                                                        "SearchOption", typeof(BoardUtilities.SearchOption), typeof(SelectMembersWindow),
                                                        new PropertyMetadata(SearchOptionChanged));

        /// <summary>
        /// Any change sets the forced flag, and from then on ShowOnlyActiveElements is simply the
        /// inverse of this value.
        /// </summary>
        public bool ShowInactiveElements
        {
            get { return (bool)GetValue(ShowInactiveElementsProperty); }
            set { SetValue(ShowInactiveElementsProperty, value); }
        }

        public static DependencyProperty ShowInactiveElementsProperty = DependencyProperty.Register(
                                                        "ShowInactiveElements", typeof(bool), 
                                                        typeof(SelectMembersWindow),
                                                        new PropertyMetadata(false, ShowInactiveElementsChanged));

        public Brush ActiveElementsColor
        {
            get { return (Brush)GetValue(ActiveElementsColorProperty); }
            set { SetValue(ActiveElementsColorProperty, value); }
        }

        public static DependencyProperty ActiveElementsColorProperty = DependencyProperty.Register(
                                                        "ActiveElementsColor", typeof(Brush),
                                                        typeof(SelectMembersWindow),
                                                        new PropertyMetadata(Brushes.Black));

        public Brush BackgroundColor
        {
            get { return (Brush) GetValue(BackgroundColorProperty); }
            set { SetValue(BackgroundColorProperty, value); }
        }

        public static DependencyProperty BackgroundColorProperty = DependencyProperty.Register(
                                                        "BackgroundColor", typeof(Brush),
                                                        typeof(SelectMembersWindow),
                                                        new PropertyMetadata(Brushes.White));

        /// <summary>
        /// Both panels come from the XAML, so this returns null until InitializeComponent has run.
        /// ElementsToDisplay checks for that before a non-cached query.
        /// </summary>
        TelriVio.BoardSearchBox SearchBoxPanel
        {
            get 
            {
                if (ExtendedUIElementsVisibility == Visibility.Visible)
                {
                    return SearchBoxPanel1;
                }
                return SearchBoxPanel2;
            }
        }

        private void SearchBox_SearchTextChanged(object sender, EventArgs e)
        {
            MamageSearch(this);
        }

        private static void SearchTextChanged(DependencyObject dpo, DependencyPropertyChangedEventArgs e)
        {
            SelectMembersWindow obj = (SelectMembersWindow)dpo;
            MamageSearch(obj);
        }

        /// <summary>
        /// Caching entities only need a rebind, since filtering is local. Otherwise it flags the
        /// change and starts the worker only if it is idle. A running worker sees the flag and
        /// extends its wait, so a burst of typing produces one query.
        /// </summary>
        private static void MamageSearch(SelectMembersWindow obj)
        {
            if (obj.CurrentEntity.Caching)
            {
                obj.NotifyPropertyChanged("ElementsToDisplay");
            }
            else
            {
                if (obj.delaySearchWorker == null)
                {
                    obj.delaySearchWorker = new BackgroundWorker();
                    obj.delaySearchWorker.DoWork += new DoWorkEventHandler(obj.delaySearchWorker_DoWork);
                }

                obj.textChanged = true;
                if (!obj.delaySearchWorker.IsBusy)
                {
                    obj.delaySearchWorker.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Sets the forced flag permanently, then reloads the selection from the stored user and
        /// server selections, which discards picks made in the grid. Finally it raises every
        /// property that depends on the active-only state.
        /// </summary>
        private static void ShowInactiveElementsChanged(DependencyObject dpo, DependencyPropertyChangedEventArgs e)
        {
          ((SelectMembersWindow)dpo).showInactiveElementsValueForced = true;          
          ((SelectMembersWindow)dpo).RefreshWithNewSelection(((SelectMembersWindow)dpo).CurrentUserSelection, ((SelectMembersWindow)dpo).CurrentServerSelection);            
          ((SelectMembersWindow)dpo).NotifyPropertyChanged("ElementsToDisplay");
          ((SelectMembersWindow)dpo).NotifyPropertyChanged("ShowOnlyActiveElements");
          ((SelectMembersWindow)dpo).NotifyPropertyChanged("CanSelect");
          ((SelectMembersWindow)dpo).NotifyPropertyChanged("CanExclude");
          ((SelectMembersWindow)dpo).NotifyPropertyChanged("CurrentSelectionMode");
        }

        private static void SearchOptionChanged(DependencyObject dpo, DependencyPropertyChangedEventArgs e)
        {
            SelectMembersWindow obj = (SelectMembersWindow)dpo;
            MamageSearch(obj);
        }

        /// <summary>
        /// Re-sizes the columns first so the grid layout matches the new orientation before the
        /// rows are rebound.
        /// </summary>
        private static void OrientationChanged(DependencyObject dpo, DependencyPropertyChangedEventArgs e)
        {
            SelectMembersWindow obj = (SelectMembersWindow)dpo;
            obj.RefreshColumnSizeForSelector();
            obj.NotifyPropertyChanged("ElementsToDisplay");
        }

        #endregion

        #region Show Inactive elements command

        /// <summary>
        /// Created on first access and shared by all instances, because the field is static.
        /// </summary>
        public static RibbonCommand ShowInactiveMembersCommand
        {
            get 
            {
                if (showInactiveMembersCommand == null)
                {
                    showInactiveMembersCommand = new RibbonCommand("ShowInactiveMembersCommand", typeof(SelectMembersWindow),
                        Localize.Me("Show Inactive Members"),
                        null, "pack://application:,,,/TelriVio;component/EvvaRex/BoardSelectionConfigurator/ShowInactive.png");
                }
                return showInactiveMembersCommand;
            }
        }

        static RibbonCommand showInactiveMembersCommand;

        /// <summary>
        /// Enabled only for caching entities. When the parameter is checkable, its checked state
        /// shows whether inactive members are visible.
        /// </summary>
        private void ShowInactive_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            CheckableCommandParameter checkPars = e.Parameter as CheckableCommandParameter;
            if (checkPars != null)
            {
                checkPars.IsChecked = !ShowOnlyActiveElements;
                checkPars.Handled = true;
            }
            e.CanExecute = CurrentEntity.Caching;
        }

        /// <summary>
        /// Showing all members now: saves the picks as the temporary selection and drops both
        /// lists, so the rebuilt active list is exactly those picks. Active-only now: re-applies
        /// the current picks, or selects all active members if nothing is picked. The toggle comes
        /// last, so when switching to active-only the setter clears the selection only after it has
        /// been saved.
        /// </summary>
        private void ShowInactive_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!ShowOnlyActiveElements)
            {
                // Saving the current selection so we can restore it once we're back
                m_temporarySelection.Clear();
                // SelectedElements is cleared by the ShowOnlyActiveElements setter at the end, so
                // the elements are copied out first.
                foreach (var item in SelectedElements)
                {
                    m_temporarySelection.Add(item.Element);
                }
                // Nulling both lists makes the next AllElements read rebuild them with the
                // temporary selection as the active set.
                _filteredLocalElements = null;
                _unFilteredLocalElements = null;
            }
            else
            {
                // Restoring selection in AddElementsMode (not for caching so far)
                if (SelectedElements.Count > 0)
                {
                    // A snapshot, because SelectedElements is cleared below before the same items
                    // are added back.
                    List<MemberViewModel> temporaryPreviousSelection = new List<MemberViewModel>(SelectedElements);

                    // Clear the selection by setting
                    // the IsSelected property of all items to false
                    if (AllElements != null)
                    {
                        // Clears the flags across the list only when the active count differs from
                        // the entity's ItemNumber. Re-adding the snapshot then sets IsSelected
                        // again on each saved item.
                        if (AllElements.FindAll(
                                target => target.IsActive).Count !=
                            CurrentEntity.CoreEntity.ItemNumber)
                        {
                            foreach (MemberViewModel item in AllElements)
                            {
                                if (item.IsSelected)
                                {
                                    item.IsSelected = false;
                                }
                            }
                        }
                    }

                    lock (selectedElementsLock)
                    {
                        SelectedElements.Clear();
                        SelectedIdxs.Clear();
                        foreach (MemberViewModel el in temporaryPreviousSelection)
                        {
                            AddToSelection(el);
                        }
                    }
                }
                else
                {
                    // With nothing picked, every active member gets selected, unless the active
                    // count equals the entity's ItemNumber.
                    if (AllElements != null)
                    {
                        if (AllElements.FindAll(
                                target => target.IsActive).Count !=
                            CurrentEntity.CoreEntity.ItemNumber)
                        {
                            foreach (MemberViewModel item in AllElements)
                            {
                                if (item.IsActive)
                                {
                                    AddToSelection(item);
                                }
                            }
                        }
                    }
                }
            }
            NotifyPropertyChanged("ElementsToDisplay");
            NotifyPropertyChanged("ShowOnlyActiveElements");
            NotifyPropertyChanged("CanSelect");
            NotifyPropertyChanged("CanExclude");
            NotifyPropertyChanged("CurrentSelectionMode");
            // Toggled after the notifications above. The setter then persists the choice and
            // raises ElementsToDisplay and ShowOnlyActiveElements again.
            ShowOnlyActiveElements = !ShowOnlyActiveElements;
        }

        #endregion

        /// <summary>
        /// This will list all selected selectable items. It will not return any already selected ones.
        /// </summary>
        public List<int> SelectedIdxs
        {
            // Created on demand. It holds the indexes of SelectedElements and lets fresh
            // non-cached view models get their IsSelected flag back. RefreshWithNewSelection fills
            // it from the incoming selection before matching rows are found.
            get
            {
                if (m_selectedIdxs == null)
                {
                    m_selectedIdxs = new List<int>();
                }
                return m_selectedIdxs;
            }
            set { m_selectedIdxs = value; }
        }
        List<int> m_selectedIdxs;

        /// <summary>
        /// Created on demand. It is the source for CreateFinalSelection and the selection grid.
        /// AddToSelection and RemoveFromSelection keep it in step with SelectedIdxs, but assigning
        /// a new collection here does not touch the indexes.
        /// </summary>
        public ObservableCollection<MemberViewModel> SelectedElements
        {
            get 
            {
                if (m_selectedElements == null)
                {
                    m_selectedElements = new ObservableCollection<MemberViewModel>();
                }
                return m_selectedElements; 
            }
            set
            {
                m_selectedElements = value;
                NotifyPropertyChanged("SelectedElements");
            }
        }
        ObservableCollection<MemberViewModel> m_selectedElements;

        /// <summary>
        /// The initial selection
        /// </summary>
        public BoardSharedStructures.UserSelection CurrentUserSelection
        {
            // Read by ShowInactiveElementsChanged and by InitializeSelectionWindow to rebuild the
            // selection.
            get { return m_CurrentUserSelection; }
            set 
            { 
                m_CurrentUserSelection = value;
                NotifyPropertyChanged("CurrentUserSelection");
            }
        }
        BoardSharedStructures.UserSelection m_CurrentUserSelection;

        /// <summary>
        /// Used by non-cached queries as client filters, keyed by DatabaseName, when active members
        /// only are wanted or client filters are forced.
        /// </summary>
        public List<BoardSharedStructures.UserSelection> TreeClientFilters
        {
            get { return m_TreeClientFilters; }
            set
            {
                m_TreeClientFilters = value;
                NotifyPropertyChanged("TreeClientFilters");
            }
        }
        List<BoardSharedStructures.UserSelection> m_TreeClientFilters;

        /// <summary>
        /// The initial FilterParams
        /// </summary>
        public BoardSharedStructures.FilterParams CurrentServerSelection
        {
            // Decides which elements count as active, and it must be non-null before client
            // filters are sent with a non-cached query.
            get { return m_CurrentServerSelection; }
            set 
            { 
                m_CurrentServerSelection = value;
                NotifyPropertyChanged("CurrentServerSelection");
            }
        }
        BoardSharedStructures.FilterParams m_CurrentServerSelection;
        // Forces the client to ignore server filters, this is very much related to values being cached remotely
        // Where we have no active elements for a selection made against child related filters
        bool m_ForceUseOfClientFilters = false;

        #endregion

        #region Constructor

        /// <summary>
        /// Each shorter overload forwards to the next one and fills the new parameter with false or
        /// null. Only the longest overload does any work.
        /// </summary>
        public SelectMembersWindow(int entityIdx, BoardSharedStructures.UserSelection currentUserSelection, BoardSharedStructures.FilterParams currentServerSelection, string dbName, bool IsOffice)
            : this(entityIdx, currentUserSelection, currentServerSelection, dbName, IsOffice, false)
        { }

        public SelectMembersWindow(int entityIdx, BoardSharedStructures.UserSelection currentUserSelection, BoardSharedStructures.FilterParams currentServerSelection, string dbName, bool IsOffice, bool IsSingleElement)
            : this(entityIdx, currentUserSelection, currentServerSelection, dbName, IsOffice, IsSingleElement, false)
        { }

        public SelectMembersWindow(int entityIdx, BoardSharedStructures.UserSelection currentUserSelection, BoardSharedStructures.FilterParams currentServerSelection, string dbName, bool IsOffice, bool IsSingleElement, bool isSimpleMode)
            : this(entityIdx, currentUserSelection, currentServerSelection, dbName, IsOffice, IsSingleElement, isSimpleMode, null)
        { }

        public SelectMembersWindow(int entityIdx,
            BoardSharedStructures.UserSelection currentUserSelection,
            BoardSharedStructures.FilterParams currentServerSelection,
            string dbName,
            bool IsOffice,
            bool IsSingleElement,
            bool isSimpleMode,
            List<System.Windows.Controls.Button> extraButtons)
            : this(entityIdx, currentUserSelection, currentServerSelection, dbName, IsOffice, IsSingleElement, isSimpleMode, extraButtons, false)
        { }


        public SelectMembersWindow(int entityIdx,
            BoardSharedStructures.UserSelection currentUserSelection,
            BoardSharedStructures.FilterParams currentServerSelection,
            string dbName,
            bool isOffice,
            bool IsSingleElement,
            bool isSimpleMode,
            List<System.Windows.Controls.Button> extraButtons,
            bool alwaysShowInactiveMembers)
            : this(entityIdx, currentUserSelection, currentServerSelection, dbName, isOffice, IsSingleElement, isSimpleMode, extraButtons, alwaysShowInactiveMembers, false)
        { }

        public SelectMembersWindow(int entityIdx,
            BoardSharedStructures.UserSelection currentUserSelection,
            BoardSharedStructures.FilterParams currentServerSelection,
            string dbName,
            bool isOffice,
            bool IsSingleElement,
            bool isSimpleMode,
            List<System.Windows.Controls.Button> extraButtons,
            bool alwaysShowInactiveMembers,
            bool showInitialUserSelection)
            : this(entityIdx, currentUserSelection, currentServerSelection, dbName, isOffice, IsSingleElement, isSimpleMode, extraButtons, alwaysShowInactiveMembers, showInitialUserSelection, null) { }

        public SelectMembersWindow(int entityIdx,
            BoardSharedStructures.UserSelection currentUserSelection,
            BoardSharedStructures.FilterParams currentServerSelection,
            string dbName,
            bool isOffice,
            bool IsSingleElement,
            bool isSimpleMode,
            List<System.Windows.Controls.Button> extraButtons,
            bool alwaysShowInactiveMembers,
            bool showInitialUserSelection,
            List<BoardSharedStructures.UserSelection> FullTreeClientFilters)
            :this(entityIdx, currentUserSelection, currentServerSelection, dbName, isOffice, IsSingleElement, isSimpleMode, extraButtons, alwaysShowInactiveMembers,
                showInitialUserSelection, FullTreeClientFilters, false, false) {}
        
            public SelectMembersWindow(int entityIdx,
            BoardSharedStructures.UserSelection currentUserSelection,
            BoardSharedStructures.FilterParams currentServerSelection,
            string dbName,
            bool isOffice,
            bool IsSingleElement,
            bool isSimpleMode,
            List<System.Windows.Controls.Button> extraButtons,
            bool alwaysShowInactiveMembers,
            bool showInitialUserSelection,
            List<BoardSharedStructures.UserSelection> FullTreeClientFilters,
            bool isInsideSelectorControl,
            bool isInsideSelectorControlPopup)
            : this(entityIdx, currentUserSelection, currentServerSelection, dbName, isOffice, IsSingleElement, isSimpleMode, extraButtons, alwaysShowInactiveMembers, 
                showInitialUserSelection, FullTreeClientFilters, isInsideSelectorControl, isInsideSelectorControlPopup, false, false) { }

            public SelectMembersWindow(int entityIdx,
            BoardSharedStructures.UserSelection currentUserSelection,
            BoardSharedStructures.FilterParams currentServerSelection,
            string dbName,
            bool isOffice,
            bool IsSingleElement,
            bool isSimpleMode,
            List<System.Windows.Controls.Button> extraButtons,
            bool alwaysShowInactiveMembers,
            bool showInitialUserSelection,
            List<BoardSharedStructures.UserSelection> FullTreeClientFilters,
            bool isInsideSelectorControl,
            bool isInsideSelectorControlPopup,
            bool selectionModeWindowsStyle,
            bool forceUseOfClientFilters)
        {
            // Stored first, because MakeSelection reads it to choose between toggling and
            // replacing on a plain click.
            this.selectionModeWindowsStyle = selectionModeWindowsStyle;
            
            // An embedded control forces the value, so ShowOnlyActiveElements follows the
            // ShowInactiveElements property. That property defaults to false, so embedded controls
            // start in active-only mode.
            if (isInsideSelectorControl)
            {
                this.showInactiveElementsValueForced = true;
            }
            
            this.IsInsideSelector = isInsideSelectorControl;
            this.IsInsideSelectorPopup = isInsideSelectorControlPopup;
            this.IsSimpleMode = isSimpleMode;
            // Simple mode also hides the Exclude button through this flag.
            this.HideExclude = IsSimpleMode;
            this.AlwaysShowInactiveMembers = alwaysShowInactiveMembers;
            this.TreeClientFilters = FullTreeClientFilters;
            this.IsOfficeAddIn = isOffice;
            // The Office add-in uses a fixed width of 751.
            if (IsOfficeAddIn)
            {
                this.Width = 751;
            }
            this.IsSingleElement = IsSingleElement;

            // The database and entity are set before anything below resolves CurrentEntity, which
            // InitializeSelectionWindow needs.
            this.DatabaseName = dbName;

            this.EntityIdx = entityIdx;
            this.CurrentServerSelection = currentServerSelection;
            this.CurrentUserSelection = currentUserSelection;
            this.ShowInitialSelection = showInitialUserSelection;
            this.m_ForceUseOfClientFilters = forceUseOfClientFilters;
            // A null list becomes an empty one through the getter, so the loop below is safe to
            // run.
            this.ExtraButtons = extraButtons;

            // Gives each extra button a left margin, a minimum width and a click handler, so that
            // pressing it sets Result and ExitButton like the built-in buttons.
            foreach (Button item in this.ExtraButtons)
            {
                item.Margin = new Thickness(10, 0, 0, 0);
                item.MinWidth = 60;
                item.Click += new RoutedEventHandler(ExtraBtn_Click);
            }

            // Runs before InitializeComponent, so it works only on data (AllElements and the
            // selection collections) and touches no grid.
            if (ShowInitialSelection)
            {
                InitializeSelectionWindow();
            }
            
            if (IsInsideSelector)
            {
                CancelButtonVisibility = Visibility.Collapsed;
                SelectButtonVisibility = Visibility.Collapsed;
                SelectorEmbeddedButtonsVisibility = Visibility.Visible;
            }
            // Called last. The named XAML elements (grids, search boxes, buttons) do not exist
            // before this, so the steps above must not touch them.
            InitializeComponent();
        }

        /// <summary>
        /// The condition reduces to simple mode or inactive members shown, and only caching
        /// entities are handled. An incoming selection adds each element still present in
        /// AllElements and skips indexes that no longer exist. With no selection, every active
        /// member is selected, unless the active count equals the entity's ItemNumber.
        /// </summary>
        private void InitializeSelectionWindow()
        {
            if (IsSimpleMode || (!IsSimpleMode && !ShowOnlyActiveElements))
            {
                if (CurrentEntity.Caching)
                {
                    if (CurrentUserSelection != null)
                    {
                        foreach (UserSelectionElement el in CurrentUserSelection.ElementsList)
                        {
                            MemberViewModel vm = AllElements.Find(target => target.Idx == el.ElementIdx);
                            // I have to consider the possibility that this selection is outdated
                            if (vm != null)
                            {
                                AddToSelection(vm);
                            }
                        }
                    }
                    // In this case we keep the whole thing selected except the inactive elements
                    else if (AllElements != null)
                    {
                        if (AllElements.FindAll(
                                target => target.IsActive).Count !=
                            CurrentEntity.CoreEntity.ItemNumber)
                        {
                            foreach (MemberViewModel item in AllElements)
                            {
                                if (item.IsActive)
                                {
                                    AddToSelection(item);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates the state of the window with the new elements
        /// </summary>
        /// <param name="newUserSelection"></param>
        /// <param name="newServerSelection"></param>
        public void RefreshWithNewSelection(BoardSharedStructures.UserSelection newUserSelection, 
            BoardSharedStructures.FilterParams newServerSelection)
        {
            // Replaces the stored selections and rebuilds SelectedIdxs from the new indexes under
            // the lock. It then marks matching rows. For caching entities the list is rebuilt
            // first, so the view models are new. For non-caching entities the rows come from
            // ElementsToDisplay, which may reuse the cache or query again.
            CurrentUserSelection = newUserSelection;
            CurrentServerSelection = newServerSelection;

            lock(selectedElementsLock)
            {
                SelectedElements.Clear();
                SelectedIdxs.Clear();
                if (newUserSelection != null)
                {
                    foreach (UserSelectionElement sel in newUserSelection.ElementsList)
                    {
                        SelectedIdxs.Add(sel.ElementIdx);
                    }
                }
                
                if (CurrentEntity.Caching) 
                {
                    // Nulling the active list alone is enough, because AllElements rebuilds both
                    // lists whenever either one is null.
                    _filteredLocalElements = null;
                    GetSelectedElements(newUserSelection, AllElements);
                }
                else
                {
                    GetSelectedElements(newUserSelection, ElementsToDisplay);
                }
            }
            NotifyPropertyChanged("ElementsToDisplay");
        }

        /// <summary>
        /// Sets every listed row's IsSelected to whether its index is in the selection, and adds
        /// newly selected rows to SelectedElements once each. With indexes {3,7} and rows 3 and 5,
        /// row 3 is added, row 5 is unchecked, and 7 stays only in SelectedIdxs.
        /// </summary>
        private void GetSelectedElements(BoardSharedStructures.UserSelection newUserSelection, IEnumerable<MemberViewModel> lst)
        {
            if (lst != null && newUserSelection != null)
            {
                HashSet<int> sel = new HashSet<int>(newUserSelection.ElementsList.Select(e => e.ElementIdx));
                foreach (@MemberViewModel element in lst)
                {
                    element.IsSelected = sel.Contains(element.Idx);
                    if (element.IsSelected && !SelectedElements.Contains(element))
                    {
                        SelectedElements.Add(element);
                    }
                }
            }
        }

        /// <summary>
        /// Builds no new selection, so NewUserSelection keeps whatever value it had before.
        /// </summary>
        void ExtraBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Result = true;
            ExitButton = sender as Button;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Runs after the XAML is built, so the grids and panels exist here. An embedded control
        /// that is not a popup drops its minimum width, margins, borders, labels and alternate-row
        /// shading. The extra buttons then get a top margin of 10, keeping the left margin set in
        /// the constructor, and are added to their panel.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            if (IsInsideSelector)
            {
                if (!IsInsideSelectorPopup)
                {
                    // Force the control to size down (its width)
                    this.MinWidth = 0.0;
                    // Removing all external formatting
                    this.mainGrid.Margin = new Thickness(0);
                    this.SourceDataGrid.BorderThickness = new Thickness(0);
                    this.SourceDataGrid.Margin = new Thickness(0);
                    this.SourceDataGrid.FieldLayoutSettings.LabelLocation = LabelLocation.Hidden;
                    this.SourceDataGrid.FieldLayoutSettings.HighlightAlternateRecords = false;
                }

                RefreshColumnSizeForSelector();
            }
         
            foreach (var item in ExtraButtons)
            {
                item.Margin = new Thickness(item.Margin.Left, 10, item.Margin.Right, item.Margin.Bottom);
                this.ExtraButtonsStackPanel.Children.Add(item);
            }
        }

        /// <summary>
        /// In the Office add-in the expander always starts open, and mouse presses whose source is
        /// the expander itself are marked handled. Elsewhere it restores the saved expanded state.
        /// </summary>
        private void Expander_Initialized(object sender, EventArgs e)
        {
            if (IsOfficeAddIn)
            {
                (sender as ActiproSoftware.Windows.Controls.AnimatedExpander).IsExpanded = true;
                (sender as ActiproSoftware.Windows.Controls.AnimatedExpander).PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(SelectMembersWindow_PreviewMouseDown);
            }
            else
            {
                (sender as ActiproSoftware.Windows.Controls.AnimatedExpander).IsExpanded = BoardSharedStructures.ClientSettings.Default.SelectSelectionAreaExpanded;
            }
        }

        /// <summary>
        /// Saves the expanded state right away so the next window opens the same way.
        /// </summary>
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            BoardSharedStructures.ClientSettings.Default.SelectSelectionAreaExpanded = true;
            BoardSharedStructures.ClientSettings.Default.Save(true);
        }

        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            BoardSharedStructures.ClientSettings.Default.SelectSelectionAreaExpanded = false;
            BoardSharedStructures.ClientSettings.Default.Save(true);
        }

        void SelectMembersWindow_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.Source == sender)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Reacts only when the event's original source is a data grid and rows are highlighted. It
        /// moves those rows into the selection and then, with close-on-single-click on and Ctrl not
        /// held, presses Select.
        /// </summary>
        private void SourceDataGrid_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is XamDataGrid == false) return;

            XamDataGrid grid = sender as XamDataGrid;

            if (grid == null || grid.SelectedItems.Records.Count == 0) return;

            MakeSelection();

            if (CloseOnSingleClick && ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control))
            {
                SelectButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, sender));
            }
        }

        /// <summary>
        /// The same check on the selection grid, which then removes the highlighted rows from the
        /// selection.
        /// </summary>
        private void SelectionDataGrid_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is XamDataGrid == false) return;

            XamDataGrid grid = sender as XamDataGrid;

            if (grid == null || grid.SelectedItems.Records.Count == 0) return;

            UndoSelection();
        }

        /// <summary>
        /// Enter moves the highlighted rows. In an embedded non-popup control, releasing Ctrl also
        /// presses Select, so a run of Ctrl-clicks is committed when the key comes up.
        /// </summary>
        private void SourceDataGrid_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                MakeSelection();
            }

            if (IsInsideSelector && !IsInsideSelectorPopup && (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl))
            {
                SelectButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, sender));
            }

        }

        private void SelectionDataGrid_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                UndoSelection();
            }
        }


        /// <summary>
        /// Only single-element mode treats a double click as pressing Select.
        /// </summary>
        void DataRecord_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (IsSingleElement)
            {
                Button_Select.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, this));
            }
        }

        /// <summary>
        /// Clears the view-model flags as well as both collections, so the source grid no longer
        /// shows anything as selected.
        /// </summary>
        private void ButtonClearAll_Click(object sender, RoutedEventArgs e)
        {
            lock (selectedElementsLock)
            {
                foreach (var item in SelectedElements)
                {
                    item.IsSelected = false;
                }
                SelectedElements.Clear();
                SelectedIdxs.Clear();
            }

            NotifyPropertyChanged("CanSelect");
            NotifyPropertyChanged("CanExclude");
            NotifyPropertyChanged("CurrentSelectionMode");
        }

        private void ButtonClear_Click(object sender, RoutedEventArgs e)
        {
            UndoSelection();
        }

        /// <summary>
        /// Set from the constructor. When true, a plain click replaces the selection and a
        /// Ctrl-click toggles rows. When false, every click toggles.
        /// </summary>
        bool selectionModeWindowsStyle = false;

        /// <summary>
        /// Maps each highlighted record's DataItemIndex to the current ElementsToDisplay and skips
        /// indexes out of range. Windows style, no Ctrl, picks {A,B}, clicking C gives {C};
        /// Ctrl-clicking B instead gives {A}. Single-element mode empties the selection first and
        /// stops after the first valid row. Clearing the grid's highlight at the end makes the next
        /// click start fresh.
        /// </summary>
        void MakeSelection()
        {
            lock (selectedElementsLock)
            {
                if (IsSingleElement)
                {
                    foreach (var item in SelectedElements)
                    {
                        item.IsSelected = false;
                    }
                    SelectedElements.Clear();
                }

                if (selectionModeWindowsStyle)
                {
                    if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        foreach (var item in SelectedElements)
                        {
                            item.IsSelected = false;
                        }

                        SelectedElements.Clear();
                        SelectedIdxs.Clear();
                    }
                }

                foreach (DataRecord row in SourceDataGrid.SelectedItems.Records)
                {
                    if (row.DataItemIndex >= 0 && row.DataItemIndex < ElementsToDisplay.Count)
                    {
                        var item = ElementsToDisplay[row.DataItemIndex];
                        if (!selectionModeWindowsStyle)
                        {
                            if (SelectedElements.Contains(item))
                            {
                                RemoveFromSelection(item);
                            }
                            else
                            {
                                AddToSelection(item);
                            }
                        }
                        else
                        {
                            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                            {
                                if (SelectedElements.Contains(item))
                                {
                                    RemoveFromSelection(item);
                                }
                                else
                                {
                                    AddToSelection(item);
                                }
                            }
                            else
                            {
                                AddToSelection(item);
                            }
                        }

                        if (IsSingleElement)
                        {
                            break;
                        }
                    }
                }
                SourceDataGrid.SelectedItems.Records.Clear();
            }
        }

        /// <summary>
        /// Collects the rows first and removes them afterwards, because each removal shifts the
        /// indexes of later rows. The DataItemIndex values point into SelectedElements, the
        /// selection grid's source.
        /// </summary>
        void UndoSelection()
        {
            List<MemberViewModel> removeAt;
            lock (selectedElementsLock)
            {
                removeAt = new List<MemberViewModel>();
                foreach (DataRecord row in SelectionDataGrid.SelectedItems.Records)
                {
                    if (row.DataItemIndex >= 0 && row.DataItemIndex < SelectedElements.Count)
                    {
                        MemberViewModel vm = SelectedElements[row.DataItemIndex];
                        if (vm != null && SelectedElements.Contains(vm))
                        {
                            removeAt.Add(vm);
                        }
                    }
                }
                foreach (MemberViewModel item in removeAt)
                {
                    RemoveFromSelection(item);
                }
            }
        }

        /// <summary>
        /// Updates the view-model flag and both collections together, then notifies the properties
        /// that depend on the selection count.
        /// </summary>
        void RemoveFromSelection(MemberViewModel item)
        {
            item.IsSelected = false;
            SelectedElements.Remove(item);
            SelectedIdxs.Remove(item.Idx);
            NotifyPropertyChanged("CanSelect");
            NotifyPropertyChanged("CanExclude");
            NotifyPropertyChanged("CurrentSelectionMode");
        }

        /// <summary>
        /// Does not check for duplicates. Callers test Contains first wherever an element might
        /// already be present.
        /// </summary>
        void AddToSelection(MemberViewModel item)
        {
            item.IsSelected = true;
            SelectedElements.Add(item);
            SelectedIdxs.Add(item.Idx);
            NotifyPropertyChanged("CanSelect");
            NotifyPropertyChanged("CanExclude");
            NotifyPropertyChanged("CurrentSelectionMode");
        }
        #endregion

        #region ClosingButtons
        public Button ButtonCancel
        {
            get { return this.Button_Cancel; }
        }

        /// <summary>
        /// Builds a new array on every read: the four built-in buttons followed by any extra
        /// buttons. OpenElementsWindowForPager hands it to the modal window as the buttons that
        /// close it.
        /// </summary>
        public Button[] ClosingButtons
        {
            get
            {
                List<Button> lst = new List<Button>
                {
                   Button_Cancel,
                   Button_Exclude,
                   Button_Select,
                   Button_Reset
                };
                
                lst.AddRange(ExtraButtons);
                return lst.ToArray();
            }
        }
        #endregion

        #region Events

        public Button SelectButton
        {
            get { return this.Button_Select; }
        }

        public Button ExcludeButton
        {
            get { return this.Button_Exclude; }
        }

        #region ButtonReset_Clicked

        public delegate void ItemsSelectedEventHandler(object sender, ItemsSelectedEventArgs e);
        /// <summary>
        /// Raised only by Select, with the new selection as its argument. Exclude and the extra
        /// buttons do not raise it.
        /// </summary>
        public event ItemsSelectedEventHandler ItemsSelected;

        public event RoutedEventHandler ButtonReset_Clicked;
        /// <summary>
        /// Passes the click on to subscribers with this control as the sender.
        /// </summary>
        void ButtonReset_Click(object sender, RoutedEventArgs e)
        {
            if (ButtonReset_Clicked != null)
            {
                ButtonReset_Clicked(this, e);
            }
        }
        #endregion

        #region ButtonSelect_Click

        /// <summary>
        /// Validates, builds the include selection, records the exit button, sets Result, and only
        /// then raises ItemsSelected. Subscribers therefore see a finished NewUserSelection and a
        /// true Result.
        /// </summary>
        void ButtonSelect_Click(object sender, RoutedEventArgs e)
        {
            if (MustSelectAtLeastOne)
            {
                if (SelectedElements == null || SelectedElements.Count == 0)
                {
                    BoardUtilities.BoardMessageBox.Show("Please select a member.",
                                                        "No Member Selected",
                                                        System.Windows.MessageBoxButton.OK,
                                                        System.Windows.MessageBoxImage.Exclamation);
                    e.Handled = true;
                    return;
                }
            }

            CreateFinalSelection(UserSelectionMode.Include);

            ExitButton = sender as Button;
            this.Result = true;

            if (ItemsSelected != null)
            {
                ItemsSelected(this, new ItemsSelectedEventArgs(m_newUserSelection));
            }
        }
        #endregion
        
        #region ButtonExclude_Click
        /// <summary>
        /// The same steps as Select with an exclude selection, except that ItemsSelected is not
        /// raised.
        /// </summary>
        void ButtonExclude_Click(object sender, RoutedEventArgs e)
        {
            if (MustSelectAtLeastOne)
            {
                if (SelectedElements == null || SelectedElements.Count == 0)
                {
                    BoardUtilities.BoardMessageBox.Show("Please select a member.",
                                                        "No Member Selected",
                                                        System.Windows.MessageBoxButton.OK,
                                                        System.Windows.MessageBoxImage.Exclamation);
                    e.Handled = true;
                    return;
                }
            }
            CreateFinalSelection(UserSelectionMode.Exclude);
            ExitButton = sender as Button;
            this.Result = true;
        }
        #endregion
        
        #region CreateFinalSelection
        
        /// <summary>
        /// Creates a new selection for this entity with the given mode. It lists the indexes in
        /// SelectedElements order, and the first picked element becomes SingleSelectedElement. An
        /// empty selection produces an empty list.
        /// </summary>
        void CreateFinalSelection(BoardSharedStructures.UserSelectionMode mode)
        {
            // new selection
            m_newUserSelection = new BoardSharedStructures.UserSelection(EntityIdx, mode);

            if (SelectedElements != null)
            {
               foreach (MemberViewModel el in SelectedElements)
                {
                    m_newUserSelection.ElementsList.Add(new UserSelectionElement(el.Idx));
                }
            }

            if (SelectedElements != null && SelectedElements.Count > 0)
            {
                SingleSelectedElement = SelectedElements[0].Element;
            }
        }
        #endregion



        #endregion

        /// <summary>
        /// Single-element mode limits the source grid to one selected row before the columns are
        /// sized.
        /// </summary>
        private void SourceDataGrid_Initialized(object sender, EventArgs e)
        {
            ((XamDataGrid)sender).FieldLayouts[0].Settings.SelectionTypeField = IsSingleElement ? SelectionType.Single : SelectionType.Default;
            InitializeColumnWidths((XamDataGrid)sender,false);            
        }

        /// <summary>
        /// The selection grid has no index column, so the first width slot is ignored when sizing
        /// it.
        /// </summary>
        private void SelectionDataGrid_Initialized(object sender, EventArgs e)
        {
            InitializeColumnWidths((XamDataGrid)sender, true);
        }

        public void RefreshColumnSizeForSelector()
        {
            InitializeColumnWidths(SourceDataGrid, false);
        }

        /// <summary>
        /// An embedded control resizes its columns on every size change so the description column
        /// keeps filling the width.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            if (IsInsideSelector)
            {
                RefreshColumnSizeForSelector();
            }
        }

        /// <summary>
        /// Uses the width of one "W" as a character unit. Vertical: index 20 (0 for the selection
        /// grid), code clamped to 3-10 units plus 12. Grid 400, visible scrollbar (22), code width
        /// 6, W 11: code 78, description 400-78-20-22=280; outside a selector at least description
        /// width 30 → 342. Horizontal: each item gets the larger of its share and its longest text.
        /// </summary>
        private void InitializeColumnWidths(XamDataGrid grid, bool ignoreFirstColumn)
        {
            var dataGridWidth = (Double.IsNaN(grid.Width) ? grid.ActualWidth : grid.Width);
            var DataGridHeight = (Double.IsNaN(grid.Height) ? grid.ActualHeight : grid.Height);

            // Find the text width of one W
            TextBlock block = new TextBlock();

            // The TextBlock is arranged with no parent, and its rounded-up ActualWidth serves as
            // the width of one character.
            const string sSizeText = "W";
            block.Text = sSizeText;
            block.Arrange(new @Rect(0,0,0,0));

            var WcharWidth = Math.Ceiling(block.ActualWidth);

            //"Extra" items that need their width to be added into the width calculation for the individual columns
            double Extra_LeftPadding = 12;
            double Extra_ScrollBarWidth = 2;

            // Slots 0-2 hold the index, code and description widths. The selection grid puts slots
            // 1 and 2 on its fields 0 and 1.
            Double[] columnWidths = new Double[3];

            if (grid == SourceDataGrid)
            {
                // Only the source grid switches layout. Vertical shows fields 0-2 with auto fit,
                // and horizontal shows only field 3 with no auto fit.
                grid.ViewSettings.Orientation = Orientation;
                grid.FieldLayouts[0].Fields[0].Visibility = Orientation == Orientation.Vertical ? Visibility.Visible : Visibility.Collapsed;
                grid.FieldLayouts[0].Fields[1].Visibility = Orientation == Orientation.Vertical ? Visibility.Visible : Visibility.Collapsed;
                grid.FieldLayouts[0].Fields[2].Visibility = Orientation == Orientation.Vertical ? Visibility.Visible : Visibility.Collapsed;
                grid.FieldLayouts[0].Fields[3].Visibility = Orientation == Orientation.Horizontal ? Visibility.Visible : Visibility.Collapsed;

                grid.FieldLayouts[0].Settings.AutoFitMode =
                    Orientation == Orientation.Vertical ? AutoFitMode.Default : AutoFitMode.Never;
            }

            try
            {
                if (Orientation == Orientation.Vertical)
                {
                    // A visible vertical scrollbar adds 20 to the reserved width, making it 22.
                    if (grid.ScrollInfo != null && grid.ScrollInfo.ScrollOwner.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                    {
                        Extra_ScrollBarWidth = Extra_ScrollBarWidth + 20;
                    }

                    // In the Find dialog we don't need a column to display the index
                    columnWidths[0] = ignoreFirstColumn ? 0 : 20;

                    // If the Desc is 0 or hideDesc is desired we
                    // need to use all the available width
                    if (CurrentEntity.CoreEntity.DescWidth == 0 || HideDesc)
                    {
                        // With no description column, or the description hidden, the code column
                        // takes all the width left after the index column and the scrollbar.
                        columnWidths[1] = dataGridWidth - columnWidths[0] - Extra_ScrollBarWidth;
                    }
                    else
                    {
                        if (HideCode)
                        {
                            columnWidths[1] = 0;
                        }
                        else
                        {
                            columnWidths[1] = (Math.Min(Math.Max(CurrentEntity.CoreEntity.CodeWidth, (Int16)3), (Int16)10) * WcharWidth + Extra_LeftPadding);
                        }
                    }
                    // For the form dialog we need to fill up the entire width,
                    // so the description column will have all the extra space
                    // (or all of it if it's the only column)
                    if (IsInsideSelector)
                    {
                        // Inside a selector the description takes exactly the leftover width.
                        // Outside it never gets narrower than its configured width, which can make
                        // the grid scroll sideways.
                        columnWidths[2] = (dataGridWidth - columnWidths[1] - columnWidths[0] - Extra_ScrollBarWidth);
                    }
                    else
                    {
                        columnWidths[2] = Math.Max((dataGridWidth - columnWidths[1] - columnWidths[0] - Extra_ScrollBarWidth), CurrentEntity.CoreEntity.DescWidth * WcharWidth + Extra_LeftPadding);
                    }

                    // A negative leftover, for example in a grid narrower than its fixed columns,
                    // is clamped to zero.
                    columnWidths[2] = Math.Max(0, columnWidths[2]);

                    if (!ignoreFirstColumn)
                    {
                        grid.FieldLayouts[0].Fields[0].Width = new FieldLength(Math.Max(0, columnWidths[0]), FieldLengthUnitType.Pixel);
                        grid.FieldLayouts[0].Fields[1].Width = new FieldLength(Math.Max(0, columnWidths[1]), FieldLengthUnitType.Pixel);
                        grid.FieldLayouts[0].Fields[1].Visibility = HideCode ? Visibility.Collapsed : Visibility.Visible;
                        grid.FieldLayouts[0].Fields[2].Visibility = CurrentEntity.CoreEntity.DescWidth > 0 ? Visibility.Visible : Visibility.Collapsed;
                        grid.FieldLayouts[0].Fields[2].Width = new FieldLength(Math.Max(0, columnWidths[2]), FieldLengthUnitType.Pixel);
                        grid.FieldLayouts[0].Fields[2].Visibility = HideDesc ? Visibility.Collapsed : Visibility.Visible;
                    }
                    else
                    {
                        grid.FieldLayouts[0].Fields[0].Width = new FieldLength(Math.Max(0, columnWidths[1]), FieldLengthUnitType.Pixel);
                        grid.FieldLayouts[0].Fields[0].Visibility = HideCode ? Visibility.Collapsed : Visibility.Visible;
                        grid.FieldLayouts[0].Fields[1].Visibility = CurrentEntity.CoreEntity.DescWidth > 0 ? Visibility.Visible : Visibility.Collapsed;
                        grid.FieldLayouts[0].Fields[1].Width = new FieldLength(Math.Max(0, columnWidths[2]), FieldLengthUnitType.Pixel);
                        grid.FieldLayouts[0].Fields[1].Visibility = HideDesc ? Visibility.Collapsed : Visibility.Visible;
                    }
                }

                else
                {
                    // Horizontal layout needs rows to measure, so an empty or non-list data source
                    // leaves the width unchanged.
                    if (grid.DataSource != null && grid.DataSource as List<MemberViewModel> != null && (grid.DataSource as List<MemberViewModel>).Count > 0)
                    {
                        var maxCodeLength = HideCode ? 0 : (grid.DataSource as List<MemberViewModel>).Max(element => element.Code.Length);
                        var maxDesclength = HideDesc ? 0 : (grid.DataSource as List<MemberViewModel>).Max(element => element.Description.Length);
                        Double MinWidth = maxCodeLength * WcharWidth + maxDesclength * WcharWidth + Extra_ScrollBarWidth;
                        Double actualwidth = 0;
                        // Width 603 with 10 rows gives (603-3)/10 = 60 each. A longest code of 4
                        // and description of 10 with W 11 needs 154+2 = 156, so 156 is used.
                        actualwidth = (dataGridWidth - 3) / (grid.DataSource as List<MemberViewModel>).Count;
                        grid.FieldLayouts[0].Fields[3].Width = new FieldLength(Math.Max(actualwidth, MinWidth), FieldLengthUnitType.Pixel);
                    }
                }
            }
            catch
            {


            }
        }

        /// <summary>
        /// Enter closes the search popup. Escape puts back the filter text captured when the popup
        /// opened.
        /// </summary>
        private void PopupButton_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                (sender as ActiproSoftware.Windows.Controls.Ribbon.Controls.PopupButton).IsPopupOpen = false;
            }
            else if (e.Key == Key.Escape)
            {
                SearchBoxPanel2.TextBox_Filter.Text = this.originalSearchFilter;
            }
        }

        private string originalSearchFilter = string.Empty;
        /// <summary>
        /// Captures the filter text so that Escape can restore it.
        /// </summary>
        private void PopupButton_PopupOpened(object sender, RoutedEventArgs e)
        {
            this.originalSearchFilter = SearchBoxPanel2.TextBox_Filter.Text;
        }

        /// <summary>
        /// Every size change is passed to the container resizing helper, along with the Office
        /// add-in flag.
        /// </summary>
        private void this_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            BoardClientLibrary.BoardClientUtils.ResizeContainer(this, this.IsOfficeAddIn);
        }

        /// <summary>
        /// Resolves the server filter and client selection for one entity through a fresh selection
        /// round trip, opens the modal picker (single-element unless multiElement is set), and calls
        /// onCloseDelegate after the dialog closes.
        /// </summary>
        public static void OpenElementsWindowForPager(string dbName, BoardSharedStructures.Screen ownerScreen, int selectedEntityIdx, bool noAll, bool multiElement, BoardSharedStructures.Element selectedElement, OpenElementsWindowDelegate onCloseDelegate)
        {
            // Starts from the client selection stored on the screen for this entity.
            ClientFilters selections = (ClientFilters) ownerScreen.Filters;

            UserSelection sel = selections.GetClientSelection(dbName, selectedEntityIdx);
            
            // Initialize as this entity instruction is a grid so it requires all serverfilters
            FilterParams serverFilter = null;
            // Runs the screen's selection on its default database. From the response it takes the
            // first server filter for this entity and, if present, the refined client selection.
            // Without a response both starting values stay as they are.
            SelectResponse selectresult = BoardServerInterface.BoardServerInterface.ExecuteSelection(selections, ownerScreen.DefaultDatabase);
            if (selectresult != null)
            {
                if (selectresult.ServerFilters != null)
                {
                    if (selectresult.ServerFilters.Selections.ContainsKey(dbName))
                    {
                        if (selectresult.ServerFilters.Selections[dbName] != null)
                        {
                            foreach (var item in selectresult.ServerFilters.Selections[dbName])
                            {
                                if (item.EntityIdx == selectedEntityIdx)
                                {
                                    serverFilter = item;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (selectresult.ClientFilters != null)
                {
                    if (selectresult.ClientFilters.ContainsClientSelection(dbName, selectedEntityIdx))
                    {
                        sel = selectresult.ClientFilters.GetClientSelection(dbName, selectedEntityIdx);
                    }
                }
            }

            // Not Office, single-element unless multiElement is set, simple mode (which also hides
            // Exclude), no extra buttons, not always-show, no preload, and the screen's client
            // selections for this database as tree filters.
            SelectMembersWindow ocw = new SelectMembersWindow(
                selectedEntityIdx, 
                sel,
                serverFilter, 
                dbName, 
                false, 
                !multiElement, 
                true, 
                null, 
                false,
                false,
                selections.Selections[dbName]);

            // Marks the given element as picked. It looks in the cached list first, then in the
            // non-cached rows. If neither holds it, a new view model goes straight into both
            // collections without AddToSelection, so its IsSelected flag is not set.
            if(selectedElement != null)
            {
                MemberViewModel foundMVMForSleectedElement = null;
                if(ocw.AllElements != null)
                {
                    foundMVMForSleectedElement = ocw.AllElements.FirstOrDefault(target => target.Idx == selectedElement.Idx);
                }
                if (foundMVMForSleectedElement ==null && ocw.remoteActiveElements != null)
                {
                    foundMVMForSleectedElement = ocw.remoteActiveElements.FirstOrDefault(target => target.Idx == selectedElement.Idx);
                }
                if (foundMVMForSleectedElement != null)
                {
                    ocw.AddToSelection(foundMVMForSleectedElement);
                }
                else
                {
                    ocw.SelectedElements.Add(new MemberViewModel(selectedElement));
                    ocw.SelectedIdxs.Add(selectedElement.Idx);
                }
            }

            // noAll turns on the non-empty check for Select and Exclude.
            ocw.MustSelectAtLeastOne = noAll;
            // The modal window is built around this control and its closing buttons. ShowDialog
            // blocks until one of them closes it, and the callback then reads the control's
            // result.
            TelriVio.BoardModalWindow window = new TelriVio.BoardModalWindow(ocw, ocw.ClosingButtons) { Title = BoardUtilities.Globalization.Localize.Me("Members") };
            // Waiting until the User finish making a selection
            window.ShowDialog(false);
            onCloseDelegate(ocw);
        }

        #region IDisposable Members

        /// <summary>
        /// Drops the ItemsSelected subscribers and does nothing else.
        /// </summary>
        public void Dispose()
        {
            if (ItemsSelected != null) ItemsSelected = null;
        }

        #endregion
    }
}
