/*
 * Provides a dialog for creating or editing one member of an entity together with the parent
 * members it must be related to. Each direct relation of the entity becomes an ATONewElement in a
 * lazily built list, preloaded from the edited element's current aggregates or from the configured
 * default element. The user picks parents in ElementCombo controls or creates them in a nested
 * ElementBuilder, whose result is merged back into both the relation list and
 * CurrentATONewElement.MoreAggElements. On OK the code, the description and every parent are
 * checked, the relations are merged into MoreAggElements, and only the outermost window calls
 * Save, which passes CurrentATONewElement to InsertNewElement.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardClientLibrary.DataStructures;
using BoardServerInterface;
using BoardSharedStructures;
using BoardUtilities;
using BoardUtilities.Globalization;
using EvvaRex.DB_Manager;
using Button = System.Windows.Controls.Button;

namespace TelriVio.EvvaRex
{
  public partial class ElementBuilder : BoardBindableUserControl
  {
    /// <summary>
    /// Runs when a nested builder opened by CreateNewMember closes; it unsubscribes first so the
    /// same window never triggers it twice, and it ignores any close that did not come from that
    /// builder's OK button.
    /// </summary>
    private void CreateNewMemberWindowClosed(object sender, DialogCloseEventArgs e)
    {
      var win = (BoardModalWindow)sender;
      win.WindowClosed -= CreateNewMemberWindowClosed;
      ElementBuilder elBuilder = e.DialogContent as ElementBuilder;
      if (elBuilder == null || e.ClickedClosingButton != elBuilder.OKButton)
        return;
      ATONewElement thisATONewElement = elBuilder.CurrentATONewElement;
      // The new element replaces the entry with the same EntityIdx at the same position,
      // inheriting its configuration; for example with relations [A, B, C] and a new B, B is
      // removed at 1 and the new one is inserted at 1, giving [A, B', C].
      int idx = ParentRelations.Count - 1;
      for (int ii = ParentRelations.Count - 1; ii >= 0; --ii)
      {
        ATONewElement tmpATONewElement = ParentRelations[ii];
        if (thisATONewElement.EntityIdx == tmpATONewElement.EntityIdx)
        {
          thisATONewElement.Configuration = tmpATONewElement.Configuration;//... merging old configuration in to new one ...
          ParentRelations.RemoveAt(ii);
          idx = ii;
          break;
        }
      }
      ParentRelations.Insert(idx, thisATONewElement);
      // The same replacement is done in MoreAggElements, where Math.Max keeps the insert position
      // at 0 when the list is empty; the configuration is not copied here.
      idx = Math.Max(0, CurrentATONewElement.MoreAggElements.Count - 1);
      for (int ii = CurrentATONewElement.MoreAggElements.Count - 1; ii >= 0; --ii)
      {
        ATONewElement tmpATONewElement = CurrentATONewElement.MoreAggElements[ii];
        if (thisATONewElement.EntityIdx == tmpATONewElement.EntityIdx)
        {
          CurrentATONewElement.MoreAggElements.RemoveAt(ii);
          idx = ii;
          break;
        }
      }
      CurrentATONewElement.MoreAggElements.Insert(idx, thisATONewElement);
      // Both names are raised so the plain list and its filtered view both rebind to the replaced
      // entry.
      NotifyPropertyChanged("ParentRelations");
      NotifyPropertyChanged("FilteredParentRelations");
    }

    /// <summary>
    /// True for the builders made by the public constructors and false for the nested ones made in
    /// CreateNewMember, so only the outer window saves.
    /// </summary>
    private readonly bool _isFirstWindow;

    private bool IsEditing
    {
      get { return _ElementToEdit != null; }
    }

    private Entity _entity;
    private string _dbName;
    private List<ATONewElement> _ParentRelations;
    private readonly ATONewElement _CurrentATONewElement;
    private readonly Element _ElementToEdit;
    private readonly ATOEntityConfigurationHashtable _configuration;
    /// <summary>
    /// Set when an entity globalization language is configured and the entity has LangOn;
    /// IsDescriptionEnabled then returns false.
    /// </summary>
    private bool m_disableDescEditing;
    private int m_NewElementIdx;
    /// <summary>
    /// Set after Enter has clicked OK, so the next Enter key-up is ignored; any other key clears
    /// it.
    /// </summary>
    private bool _disableEnter;

    /// <summary>
    /// Hides relations whose configuration is not visible by default; hidden relations stay in
    /// ParentRelations and are still checked and saved on OK.
    /// </summary>
    private static bool FilterOutHidden(object item)
    {
      return ((ATONewElement)item).Configuration.DefaultVisibility;
    }

    public Button OKButton
    {
      get { return ButtonOk; }
    }

    public Button CancelButton
    {
      get { return ButtonCancel; }
    }

    /// <summary>
    /// Remaining capacity of the entity, for example 100 maximum items with 40 used gives 60.
    /// </summary>
    public int ItemsAvailables
    {
      get { return CurrentEntity.CoreEntity.MaxItemNumber - CurrentEntity.CoreEntity.ItemNumber; }
    }

    public bool IsDescriptionEnabled
    {
      get
      {
        if (m_disableDescEditing)
          return false;
        return CurrentEntity.IsDescriptionEnabled;
      }
    }

    public ATONewElement CurrentATONewElement
    {
      get { return _CurrentATONewElement; }
    }

    public string Title
    {
      get
      {
        if (!IsEditing)
          return Localize.Me("Create a new member");
        return Localize.Me("Edit member");
      }
    }

    public string Header
    {
      get
      {
        if (IsEditing)
          return string.Format(Localize.Me("Edit a member in entity '{0}'."), CurrentEntity.Description);
        return string.Format(Localize.Me("Insert a new member in entity '{0}'."), CurrentEntity.Description);
      }
    }

    public string DbName
    {
      get { return _dbName; }
      private set
      {
        _dbName = value;
        NotifyPropertyChanged("DbName");
      }
    }

    public Entity CurrentEntity
    {
      get { return _entity; }
      private set
      {
        _entity = value;
        NotifyPropertyChanged("CurrentEntity");
      }
    }

    public List<ATONewElement> ParentRelations
    {
      // Built once on first access and cached, so DbName, CurrentEntity and the element to edit
      // must already be set; the constructor sets all three before InitializeComponent.
      get
      {
        if (_ParentRelations == null)
        {
          // In edit mode the server returns a map from parent entity index to the element index
          // the edited member is currently related to; for a new member the map is empty.
          var dataToEditAggregates = IsEditing
                                       ? ServiceLocator.BoardServerService.RelationsMoreAggregateGetIdxs(
                                         DbName, CurrentEntity.Idx, _ElementToEdit.Idx)
                                       : new GenericSerializableHashtable<int, int>();

          _ParentRelations = new List<ATONewElement>();
          foreach (Entity directRel in BoardClientUtils.FindDirectRelations(_entity))
          {
            var newRel = new ATONewElement { EntityIdx = directRel.Idx };
            if (dataToEditAggregates.Contains(directRel.Idx))
            {
              var idx = dataToEditAggregates[directRel.Idx];
              // A failed lookup is swallowed and leaves ThisElement null, which CheckParentElement
              // later reports as a missing relation.
              try
              {
                newRel.ThisElement = ServiceLocator.BoardServerService.GetElementByIdx(DbName, directRel.Idx, idx);
              }
              catch
              {
              }
            }

            if (_configuration != null && _configuration[newRel.EntityIdx] != null)
            {
              newRel.Configuration = _configuration[newRel.EntityIdx];
              // The configured default parent is used only when DefaultElementIdx is positive and
              // no existing relation was loaded, so in edit mode the current parent wins over the
              // default.
              if (_configuration[newRel.EntityIdx].DefaultElementIdx > 0 && newRel.ThisElement == null)
              {
                try
                {
                  newRel.ThisElement = ServiceLocator.BoardServerService.GetElementByIdx(DbName, directRel.Idx, _configuration[newRel.EntityIdx].DefaultElementIdx);
                }
                catch { }
              }
              newRel.AutoIncremental = newRel.Configuration.Incremental;
            }
            else
            {
              // Relations without a configuration entry get a visible one that allows neither
              // editing nor inserting.
              newRel.Configuration = new ATOEntityConfigurationStructure
                                       {
                                         Database = DbName,
                                         DefaultVisibility = true,
                                         Edit = false,
                                         Insert = false
                                       };
            }
            newRel.DbName = DbName;
            _ParentRelations.Add(newRel);
          }
        }
        return _ParentRelations;
      }
    }

    public ICollectionView FilteredParentRelations
    {
      get
      {
        // The default view is shared for the same list, so setting the filter on each read keeps
        // applying it to that one view.
        ICollectionView view = CollectionViewSource.GetDefaultView(ParentRelations);
        view.Filter = FilterOutHidden;
        return view;
      }
    }

    public int NewElementIdx
    {
      get { return m_NewElementIdx; }
    }

    public ElementBuilder(string dbName, int entityIdx, Element elementToEdit, ATOEntityConfigurationHashtable configuration)
      : this(dbName, entityIdx, true, elementToEdit, configuration)
    {
    }

    public ElementBuilder(string dbName, int entityIdx, ATOEntityConfigurationHashtable configuration)
      : this(dbName, entityIdx, true, null, configuration)
    {
    }

    /// <summary>
    /// CurrentEntity is looked up by entityIdx in the data dictionary of dbName; configuration may
    /// be null, in which case no element gets a configuration here.
    /// </summary>
    private ElementBuilder(string dbName, int entityIdx, bool isFirstWindow, Element elementToEdit, ATOEntityConfigurationHashtable configuration)
    {
      _configuration = configuration;
      _isFirstWindow = isFirstWindow;
      DbName = dbName;
      CurrentEntity = BoardContext.Current.GetDataDictionary(DbName).Entities[entityIdx];
      if (!string.IsNullOrEmpty(ClientSettings.Default.EntityGlobalizationLanguage) && CurrentEntity.LangOn)
        m_disableDescEditing = true;

      _CurrentATONewElement = new ATONewElement
                                  {
                                    DbName = DbName,
                                    EntityIdx = CurrentEntity.Idx
                                  };

      // The member being built takes its own configuration and auto-increment flag only when the
      // map holds an entry for its entity.
      if (_configuration != null && _configuration.ContainsKey(_CurrentATONewElement.EntityIdx))
      {
        _CurrentATONewElement.Configuration = _configuration[_CurrentATONewElement.EntityIdx];
        _CurrentATONewElement.AutoIncremental = _CurrentATONewElement.Configuration.Incremental;
      }
      // Assigned before InitializeComponent because Title and Header read IsEditing through
      // bindings.
      _ElementToEdit = elementToEdit;

      InitializeComponent();
    }

    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);
      NewElementCode.Focus();
      // In edit mode the code is shown but locked, while the description stays editable.
      if (IsEditing)
      {
        NewElementCode.Text = _ElementToEdit.Code;
        NewElementCode.IsEnabled = false;
        NewElementDesc.Text = _ElementToEdit.Description;
      }
      // Incremental codes cannot be typed; for a new member the description defaults to today's
      // date and the code shows zero padded to CodeWidth, for example width 5 builds the format
      // {0:D5} and gives 00000.
      if (CurrentATONewElement.Configuration != null && CurrentATONewElement.Configuration.Incremental)
      {
        NewElementCode.IsEnabled = false;
        if (!IsEditing)
        {
          NewElementDesc.Text = DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
          NewElementCode.Text = string.Format("{0:D" + CurrentATONewElement.Entity.CoreEntity.CodeWidth + "}", 0);
        }
      }
    }

    private void ButtonOk_Click(object sender, RoutedEventArgs e)
    {
      var thisElement = new Element
                          {
                            Code = NewElementCode.Text
                          };
      // An empty description box leaves Description unset rather than storing an empty string.
      if (!string.IsNullOrEmpty(NewElementDesc.Text))
        thisElement.Description = NewElementDesc.Text;
      if (_ElementToEdit != null)
        thisElement.Idx = _ElementToEdit.Idx;
      // For cached entities the locally cached elements are loaded for the code check; otherwise
      // an empty list is passed.
      var elements = CurrentEntity.Caching
                       ? (new EntityElementsList(CurrentEntity, DbName, string.Empty, SearchOption.Only_Locals)).Elements
                       : new List<Element>();
      if (!ElementsConfigurationControl.CheckElementCode(thisElement, CurrentEntity, DbName, elements, null, !IsEditing))
      {
        // Marking the click handled and returning leaves the member unsaved and the input in
        // place.
        e.Handled = true;
        return;
      }
      if (!ElementsConfigurationControl.CheckElementDescription(thisElement, CurrentEntity))
      {
        e.Handled = true;
        return;
      }

      // Every relation, visible or hidden, must have a parent element set before anything is
      // stored.
      foreach (ATONewElement parentElement in ParentRelations)
      {
        if (!CheckParentElement(parentElement))
        {
          e.Handled = true;
          return;
        }
      }

      _CurrentATONewElement.ThisElement = thisElement;
      // Relations are added to MoreAggElements only when no entry for that entity exists yet, so
      // parents already merged in from nested builders are kept instead of duplicated.
      foreach (ATONewElement parentElement in ParentRelations)
      {
        bool found = false;
        foreach (var atoNewElem in _CurrentATONewElement.MoreAggElements)
        {
          if (atoNewElem.EntityIdx == parentElement.EntityIdx)
          {
            found = true;
            break;
          }
        }
        if (!found)
          _CurrentATONewElement.MoreAggElements.Add(parentElement);
      }

      if (_isFirstWindow)
        Save();
    }

    /// <summary>
    /// Sends the whole CurrentATONewElement, including MoreAggElements, in one call; the wait
    /// cursor is reset in finally even when the call throws, and the exception still reaches the
    /// caller.
    /// </summary>
    public void Save()
    {
      if (_CurrentATONewElement != null)
      {
        MouseManager.SetWait();
        try
        {
          int idx = BoardServerInterface.BoardServerInterface.InsertNewElement(DbName, _CurrentATONewElement);
          // NewElementIdx is the edited element's index in edit mode and the index returned by the
          // server otherwise.
          m_NewElementIdx = _ElementToEdit != null ? _ElementToEdit.Idx : idx;
        }
        finally
        {
          MouseManager.SetToNull();
        }
      }
    }

    private bool CheckParentElement(ATONewElement pe)
    {
      if (pe.ThisElement == null)
      {
        BoardMessageBox.Show(
          string.Format(Localize.Me("You have to set a relation for the entity '{0}'."), BoardContext.Current.GetDataDictionary(DbName).Entities[pe.EntityIdx].Description),
          Localize.Me("Invalid Relation"), MessageBoxButton.OK, MessageBoxImage.Warning, false);
        return false;
      }
      return true;
    }

    /// <summary>
    /// The invoking control's Tag must hold the relation; the nested builder targets that parent
    /// entity, is not a first window, edits nothing and shares this configuration, and opens offset
    /// 20 right and 20 up from the owner window when Top is above 20.
    /// </summary>
    private void CreateNewMember(object sender, ExecuteRoutedEventArgs e)
    {
      var atoElement = ((FrameworkElement)sender).Tag as ATONewElement;
      if (atoElement == null)
        return;
      var elBuilder = new ElementBuilder(DbName, atoElement.EntityIdx, false, null, _configuration);
      BoardModalWindow modal = new BoardModalWindow(elBuilder, new[] { elBuilder.OKButton, elBuilder.CancelButton }) { Title = IsEditing ? Localize.Me("Edit member") : Localize.Me("Create a new member") };
      modal.WindowClosed += CreateNewMemberWindowClosed;
      Window win = BoardClientUtils.FindParent(this, typeof(Window)) as Window;
      modal.ShowDialog(750, 500, win.Left + 20, win.Top > 20 ? win.Top - 20 : win.Top, true, false, true);
    }

    private void This_KeyUp(object sender, KeyEventArgs e)
    {
      // Enter clicks OK unless it came from inside an ElementCombo; for example Enter clicks, a
      // second Enter is ignored and clears the flag, and a third Enter clicks again.
      if (e.Key == Key.Return && !_disableEnter && BoardClientUtils.FindParent((FrameworkElement)e.OriginalSource, typeof(ElementCombo)) == null)
      {
        ButtonOk.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        _disableEnter = true;
      }
      else
        _disableEnter = false;
    }

    private void ElementCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      var combo = (ElementCombo)sender;
      foreach (var parentElement in ParentRelations)
        if (parentElement.EntityIdx == combo.CurrentEntity.Idx)
        {
          // A selection that is not an Element stores null, which fails the parent check on OK.
          parentElement.ThisElement = combo.SelectedItem as Element;
          break;
        }
    }

    /// <summary>
    /// Runs once per combo to preselect the relation's current parent; if that element is missing
    /// from the combo's list, the unfiltered list is fetched again with it appended, and any
    /// exception leaves the combo unselected.
    /// </summary>
    private void ElementCombo_Loaded(object sender, RoutedEventArgs e)
    {
      ElementCombo ec = (ElementCombo)sender;
      ec.Loaded -= ElementCombo_Loaded;
      try
      {
        foreach (ATONewElement pe in ParentRelations)
        {
          if (pe.EntityIdx == ec.CurrentEntity.Idx && pe.ThisElement != null)
          {
            var tmpEl = pe.ThisElement;
            bool found = false;
            foreach (Element el in ec.ItemsSource)
            {
              if (el.Idx == tmpEl.Idx)
              {
                found = true; break;
              }
            }
            if (!found)
            {
              var newEls = ec.GetFilteredElements(null);
              newEls.Add(tmpEl);
              ec.ItemsSource = newEls;
            }
            ec.SelectedItem = tmpEl;
            break;
          }
        }
      }
      catch
      {
      }
    }
  }
}
