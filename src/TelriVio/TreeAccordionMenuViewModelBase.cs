/*
 * The tree's root node: a container at level -1 that is its own first parent, so every item reads
 * its menu configurations from it. It converts between the capsule's site map and view models,
 * with Create building the tree from folders and CopyStructure writing it back, which
 * InsertIntoCapsuleBase does only when NewChanges is set. It also holds the filter state behind
 * the search and visibility properties, a name-sorted screen list, and the icon commands. Each
 * icon command stores which items should receive an icon before opening the dialog, and the
 * BoardIconMessage handler applies the returned icon to those items through a visitor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using BoardSharedStructures;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace TelriVio
{
  using BoardProcedures;
  using BoardUtilities;
  using BoardUtilities.Globalization;
  using ViewModelUtils;

  public class TreeAccordionMenuViewModelBase :TreeAccordionMenuContainerViewModel
  {
    #region Members

    /// <summary>
    /// Chosen by SetChildrenIcon or SetContainersIcon before the dialog opens and read when its
    /// icon message arrives; it keeps the last choice until another command replaces it.
    /// </summary>
    Func<TreeAccordionMenuItemViewModel, bool> _iconRecipientPredicate;
    protected Capsule CurrentCapsule;
    protected SiteMapDefinition NavigationStructure;
    bool _sameTab = true;

    public bool IsSameTabChecked
    {
      get
      {
        return ( _sameTab );
      }
      set
      {
        _sameTab = value;
        RaisePropertyChanged( "IsSameTabChecked" );
        // Changing this option counts as an edit of the tree.
        notifyChangesToParent();
      }
    }

    #endregion

    #region Public Properties

    private readonly SetContainersIconTreeAccordionItemVisitor _iconsVisitor = new SetContainersIconTreeAccordionItemVisitor();

    public MenuItemsConfigurations ItemsConfigurations { get; set; }

    private ObservableCollection<TreeAccordionMenuItemViewModel> _filderedCollection;
    public ObservableCollection<TreeAccordionMenuItemViewModel> FilderedCollection
    {
      get
      {
        // Created on first read, so bindings never see null.
        return _filderedCollection ?? ( _filderedCollection = new ObservableCollection<TreeAccordionMenuItemViewModel>() );
      }
      set
      {
        _filderedCollection = value;
      }
    }

    private ObservableCollection<TreeAccordionMenuItemViewModel> _screensCollection;
    public ObservableCollection<TreeAccordionMenuItemViewModel> ScreensCollection
    {
      get
      {
        return _screensCollection ?? ( _screensCollection = new ObservableCollection<TreeAccordionMenuItemViewModel>() );
        }
      set
      {
        _screensCollection = value;
      }      
    }

    public bool NeedToBeSaved { get; set; }
    
    private string _itemsFilter;
    /// <summary>
    /// Visible while no filter is set and the tree either has items or accepts drops; for example,
    /// an empty tree with drag and drop off shows the screen list instead.
    /// </summary>
    public Visibility ShowMenu
    {
      get
      {
        return (Children.Count > 0 || (Children.Count == 0 && IsDragDropEnabled)) && String.IsNullOrEmpty(ItemsFilterBase) ? Visibility.Visible : Visibility.Collapsed;
      }
    }

    public Visibility ScreenListVisibility
    {
      get
      {
        // The other case of ShowMenu for an empty tree: visible only with no children, drag and
        // drop off and no filter.
        return Children.Count == 0 && !IsDragDropEnabled && String.IsNullOrEmpty(ItemsFilterBase) ? Visibility.Visible : Visibility.Collapsed;
      }
    }

    public Visibility ShowSearchResult
    {
      get
      {
        return String.IsNullOrEmpty(ItemsFilterBase) ? Visibility.Collapsed : Visibility.Visible;
      }
    }

    public string ItemsFilterBase
    {
      get
      {
        return ( _itemsFilter );
      }
      set
      {
        // Every property that depends on the filter is re-announced and old results are dropped;
        // refilling FilderedCollection is left to the caller.
        _itemsFilter = value;
        RaisePropertyChanged( "ItemsFilter" );
        RaisePropertyChanged("ItemsFilterBase");
        RaisePropertyChanged("ShowSearchResult");
        RaisePropertyChanged("ScreenListVisibility");
        RaisePropertyChanged("ShowMenu");
        FilderedCollection.Clear();
      }
    }
 
    private bool _newChanges;
    public bool NewChanges
    {
      get
      {
        return ( _newChanges );
      }
      set
      {
        _newChanges = value;
        // Setting true also raises NeedToBeSaved; setting false leaves NeedToBeSaved as it was, so
        // it has to be reset separately.
        if ( value )
        {
          NeedToBeSaved = value;
        }
        RaisePropertyChanged( "NewChanges" );
      }
    }

    /// <summary>
    /// Bindable command for clearing the filter
    /// </summary>
    public RelayCommand ClearFilterCommand { get; set; }

    /// <summary>
    /// Bindable command for setting the children's icon
    /// </summary>
    public RelayCommand SetChildrenIcon { get; set; }

    /// <summary>
    /// Bindable command for setting the containers' icons
    /// </summary>
    public RelayCommand SetContainersIcon { get; set; }

    #endregion

    #region CTor

    public TreeAccordionMenuViewModelBase( Capsule capsule )
      : base( null, null )
    {
      // Level -1 makes top-level children level 0, because children are created at Level + 1.
      Level = -1;
      // The base constructor received a null first parent; the root is set as its own first parent
      // so that children can reach ItemsConfigurations.
      mFirsParent = this;
      CurrentCapsule = capsule;

      // Applies the chosen icon only for a dialog opened by this root, and ignores a message
      // without an icon (a cancelled dialog sends none).
      Messenger.Default.Register<BoardIconMessage>( this, p =>
      {
        if ( p.SenderId != MyId || p.Icon == null ) return;
        _iconsVisitor.SetDependency( p.Icon, _iconRecipientPredicate );
        Accept( _iconsVisitor );
      } );

      ClearFilterCommand = new RelayCommand(() =>
                                              {
                                                // Clearing the filter through ItemsFilterBase also
                                                // empties the results and restores the menu
                                                // visibilities.
                                                ItemsFilterBase = null;
                                              });
      SetChildrenIcon = new RelayCommand( () =>
                                          {
                                            // Screens only: every item that is not a container
                                            // receives the icon.
                                            _iconRecipientPredicate = item => !( item is TreeAccordionMenuContainerViewModel );
                                            ServiceLocator.DialogService.ShowSelectBoardIconDialog( MyId, Icon );
                                          } );

      SetContainersIcon = new RelayCommand( () =>
                                            {
                                              // Containers only receive the icon.
                                              _iconRecipientPredicate = item => item is TreeAccordionMenuContainerViewModel;
                                              ServiceLocator.DialogService.ShowSelectBoardIconDialog( MyId, Icon );
                                            } );
    }
    #endregion
    
    /// <summary>
    /// Rebuilds the capsule's folder list in place from Children and returns the deepest container
    /// level copied, or -1 when nothing was written or the tree holds no containers. Example: a
    /// top-level folder (level 0) holding a folder (level 1) returns 1. NewChanges is cleared
    /// afterwards; NeedToBeSaved is not.
    /// </summary>
    protected int InsertIntoCapsuleBase()
    {
      int level = -1;
      if ( CurrentCapsule != null && NewChanges )
      {
        var newStructure = NavigationStructure.Root.Folders;
        newStructure.Clear();
        CopyStructure( Children, newStructure, ref level );
        NavigationStructure.NotifyChanges();
        NavigationStructure.SetParents();
        NewChanges = false;

      }
      return ( level );
    }

    /// <summary>
    /// Recursively builds view models from site-map entries; each call raises level by one, so a
    /// call with -1 gives top-level items level 0 and their nested folders level 1. Every entry
    /// that is not a SiteMapFolder is cast to SiteMapNode, which throws for any other type, and
    /// every ID must parse as a Guid.
    /// </summary>
    protected void Create( TreeAccordionMenuContainerViewModel vm, ICollection<SiteMapContainer> folders, int level )
    {
      level++;

      foreach ( var container in folders )
      {
        if ( container is SiteMapFolder )
        {
          var folder = (SiteMapFolder)container;

          var newFolderVm = new TreeAccordionMenuContainerViewModel(vm, this)        
            {
              ID = Guid.Parse( folder.ID ),
              Level = level,
              WatermarkName = Localize.Me("Double click to edit"),
              Name = folder.Name,
              ImageVisibility = ImageVisibility,
              IsDragDropEnabled = IsDragDropEnabled,
              Icon = container.Icon,
              ImagePath = container.DefaultIcon,
              ItemConfigurations = ItemsConfigurations.getContainerConfiguration(level),
              IsInSlidingPanelVisibility = IsInSlidingPanelVisibility
            };
          // Nested folders are built first, so the folder joins vm's children already complete.
          Create( newFolderVm, folder.Folders, level );
          vm.Children.Add( newFolderVm );
        }
        else
        {
          var node = (SiteMapNode)container;
          vm.Children.Add(new TreeAccordionMenuItemViewModel(vm, this)
            {
              ID = Guid.Parse( node.ID ),
              Level = level,
              Name = node.RealName,
              ImageVisibility = ImageVisibility,
              IsDragDropEnabled = IsDragDropEnabled,
              Icon = container.Icon,
              ImagePath = container.DefaultIcon,
              ItemConfigurations = ItemsConfigurations.getChildConfiguration(),
              IsInSlidingPanelVisibility = IsInSlidingPanelVisibility
            });
        }
      }
    }

    /// <summary>
    /// Screens are listed sorted by name, each with its own ID, also when two share a name.
    /// </summary>
    protected void CreateScreensList( GenericSerializableHashtable<Guid, string> screens )
    {
      // Names and IDs are copied into parallel arrays; sorting the names with the IDs as the
      // companion array moves each ID along with its name. Array.Sort is not stable, so screens
      // with equal names have no fixed order.
      var screensString = new string[screens.Count];
      screens.Values.CopyTo(screensString, 0);
      var screenIds = new Guid[screens.Count];
      screens.Keys.CopyTo(screenIds, 0);
      Array.Sort(screensString, screenIds);
      ScreensCollection.Clear();

      for (int i = 0; i < screensString.Length; i++)
      {
        var screen = screensString[i];
        var itemVm = new TreeAccordionMenuItemViewModel(null, this)
        {
          ID = screenIds[i],
          Name = screen,
          ImagePath = "pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/16/screen_16.png",
        };
        ScreensCollection.Add(itemVm);
      }
    }

    /// <summary>
    /// Mirrors the tree into site-map entries: containers become SiteMapFolder with their children
    /// copied into Folders, other items become SiteMapNode, and IDs are stored as Guid strings.
    /// level is raised to the deepest container's Level; screen items do not count.
    /// </summary>
    protected void CopyStructure(IList<TreeAccordionMenuItemViewModel> items, IList<SiteMapContainer> structureItems, ref int level )
    {
      foreach (var item in items)
      {
        if (item is TreeAccordionMenuContainerViewModel)
        {
          var node = new SiteMapFolder(item.Name) { ID = item.ID.ToString(), Icon = item.icon };
          structureItems.Add(node);
          CopyStructure(item.Children, node.Folders, ref level );
          if ( item.Level > level ) level = item.Level;
        }
        else
        {
          var node = new SiteMapNode { Name = item.Name, Icon = item.icon, ID = item.ID.ToString() };
          structureItems.Add(node);
        }
      }
    }

    #region Cleanup

    /// <summary>
    /// Releases the icon message handler and both icon commands, then the base class detaches the
    /// container's own handlers.
    /// </summary>
    public override void Cleanup()
    {
      Messenger.Default.Unregister<BoardIconMessage>( this );
      SetChildrenIcon = null;
      SetContainersIcon = null;
      base.Cleanup();
    }

    #endregion
  }
}
