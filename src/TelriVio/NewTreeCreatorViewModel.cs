/*
 * Edits a capsule's site map as a tree of containers and screens. The constructor builds the tree
 * from the capsule's folders, a separate one-item Root collection that shows the capsule root's
 * name and icon, and a name-sorted Screens list of every capsule screen. Commands route new
 * containers and selected screens to the selected container, to the selected screen's parent, or
 * to the top level, and they also delete items and clear icons. A root-icon flag lets an icon
 * message from the icon dialog also reach Root[0]. Save writes the tree and Root[0]'s name and
 * icon back into the capsule, then runs Cleanup, which releases the message registrations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BoardSharedStructures;
using System.Windows;
using System.Xml.Serialization;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace TelriVio
{

  using ViewModelUtils;

  public class NewTreeCreatorViewModel : TreeAccordionMenuViewModelBase
  {
    /// <summary>
    /// Set only while SetAllContainersIcon runs the icon dialog, so that the icon message handler
    /// also applies the chosen icon to Root[0]; icon messages started by other commands leave
    /// Root[0] unchanged.
    /// </summary>
    private bool _setRootIcon;

    #region Public Properties
    public RelayCommand<IList> SelectedItemsCommand { get; private set; }

    public RelayCommand<IList> DeleteItemsCommand { get; private set; }

    public ObservableCollection<TreeAccordionMenuItemViewModel> Screens { get; set; }

    public ObservableCollection<TreeAccordionMenuContainerViewModel> Root { get; set; }
    
    public RelayCommand AddNewContainer { get; private set; }

    public RelayCommand DeleteIcons { get; private set; }

    public RelayCommand SetAllContainersIcon { get; private set; }

    /// <summary>
    /// Setting the filter goes through ItemsFilterBase, which empties FilderedCollection; the
    /// results are then refilled from Screens only for a non-empty value, so a null or empty filter
    /// leaves no results.
    /// </summary>
    public string ItemsFilter
    {
      get
      {
        return ( ItemsFilterBase );
      }
      set
      {
        ItemsFilterBase = value;
        if ( !String.IsNullOrEmpty( value ) )
        {
          updateSearch( ItemsFilterBase, Screens );
        }
      }
    }

    /// <summary>
    /// Adds each screen whose name contains the filter, ignoring case; for example the filter "log"
    /// matches "Login" and "Catalog". Only the flat Screens list is searched, not the tree, and
    /// matches are appended, so the results must have been cleared first.
    /// </summary>
    private void updateSearch( string path, IEnumerable<TreeAccordionMenuItemViewModel> container )
    {
      foreach ( var item in container )
      {
        if ( item.Name.ToLower().Contains( path.ToLower() ) )
        {
          FilderedCollection.Add( item );
        }
      }
    }

    private TreeAccordionMenuItemViewModel _mSelectedItem;
    public TreeAccordionMenuItemViewModel SelectedTreeItem
    {
      get
      {
        return _mSelectedItem;
      }
      set
      {
        // IsGroupEnabled and IsChildSelected are computed from the selection, so they are
        // re-announced together with it.
        _mSelectedItem = value;
        RaisePropertyChanged("SelectedTreeItem");
        RaisePropertyChanged("IsGroupEnabled");
        RaisePropertyChanged("IsChildSelected");
      }
    }

    public bool IsGroupEnabled
    {
      get
      {
        // True for any selected container, including Root[0].
        return SelectedTreeItem is TreeAccordionMenuContainerViewModel;
      }
    }

    public bool IsChildSelected
    {
      get
      {
        return ( SelectedTreeItem != null );
      }
    }

    #endregion

    #region CTor
    public NewTreeCreatorViewModel( Capsule capsule )
      : base( capsule )
    {
      IsInSlidingPanelVisibility = Visibility.Collapsed;
      IsDragDropEnabled = true;
      if ( capsule != null )
      {
        NavigationStructure = capsule.SiteMapDefinition;
        // Builds the editable tree from the capsule's top-level folders into Children; Root[0]
        // below is not part of that tree.
        LoadChildren( NavigationStructure.Root.Folders );
      }

      // Root holds one container with no parent that shows the capsule root's name and icon; it is
      // never added to Children, so Save, DeleteIcons and Cleanup handle it separately.
      Root = new ObservableCollection<TreeAccordionMenuContainerViewModel>()
      {
        new TreeAccordionMenuContainerViewModel( null, this )
        {
          Icon = capsule.SiteMapDefinition.Root.Icon,
          Name = capsule.SiteMapDefinition.Root.Name,
          IsDragDropEnabled = false,
          ItemConfigurations = ItemsConfigurations.getContainerConfiguration( 0 ),
          ImagePath = "pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/16/OpenCapsule.png",
          IsInSlidingPanelVisibility = Visibility.Collapsed,
          IsEditable = true,
        },
      };

      Screens = new ObservableCollection<TreeAccordionMenuItemViewModel>();

      // Wraps every capsule screen (ID to name) as a draggable item with no parent, then adds them
      // to Screens sorted by name.
      var tmpScreensList = capsule.ScreenList.Keys.Cast<Guid>().Select( item => new TreeAccordionMenuItemViewModel(null, this) { Name = capsule.ScreenList[ item ], ID = item, ImagePath = "pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/16/screen_16.png", IsInSlidingPanelVisibility = Visibility.Collapsed, IsDragDropEnabled = true } ).ToList();
      var tmpScreens = tmpScreensList.OrderBy( item => item.Name );
      var sortedItems = tmpScreens.ToList();
      sortedItems.ForEach(item => Screens.Add(item));
      tmpScreensList.Clear();
      
      AddNewContainer = new RelayCommand( () =>
      {
        // A selected container that has a parent receives the new container; Root[0] has no
        // parent, so selecting it falls through to the last branch.
        if ( SelectedTreeItem != null && SelectedTreeItem is TreeAccordionMenuContainerViewModel && SelectedTreeItem.Parent != null )
        {
          ((TreeAccordionMenuContainerViewModel)SelectedTreeItem).AddContainerCommand.Execute(null);
        }
        else if ( SelectedTreeItem != null && !( SelectedTreeItem is TreeAccordionMenuContainerViewModel ) && SelectedTreeItem.Parent != null )
        {
          // A selected screen inside the tree gets a sibling container in its own parent.
          SelectedTreeItem.Parent.AddContainerCommand.Execute( null );
        }
        else
        {
          // With nothing selected or a parentless item selected, the container goes to the top
          // level; because this root has no parent, the existing top-level containers are
          // collapsed first. The null argument leaves the new container without a name.
          AddContainerCommand.Execute( null );
        }
      } );

      SelectedItemsCommand = new RelayCommand<IList>( p =>
                                                      {
                                                        if ( p != null )
                                                        {
                                                          AddItemToTree(p, SelectedTreeItem);
                                                        }
                                                      } );
      DeleteItemsCommand = new RelayCommand<IList>( p =>
                                                    {
                                                      if (p != null)
                                                      {
                                                        // Walks from the end so that, if deleting an item
                                                        // also removes it from the bound selection list p,
                                                        // the indexes still to be visited stay valid.
                                                        for (int itemIndex = p.Count - 1; itemIndex >= 0; itemIndex--)
                                                        {
                                                          if (p[itemIndex] is TreeAccordionMenuItemViewModel)
                                                          {
                                                            ((TreeAccordionMenuItemViewModel) p[itemIndex]).DeleteThisCommand.Execute(null);
                                                          }
                                                        }
                                                      }
                                                    } );

      DeleteIcons = new RelayCommand( () =>
      {
        // Clears icons on every tree item recursively, then on Root[0], which the recursion does
        // not reach.
        DeleteAllIcons( Children );
        Root[ 0 ].Icon = null;
      } );

      SetAllContainersIcon = new RelayCommand( () =>
                                               {
                                                 // Raised before the dialog opens so that the handler
                                                 // registered below sees it when the icon message
                                                 // arrives.
                                                 _setRootIcon = true;
                                                 SetContainersIcon.Execute( null );                       
                                                 // The dialog is modal: a cancelled one sent nothing and leaves the flag set.
                                                 _setRootIcon = false;
                                               } );

      // Runs alongside the base class handler for the same message, which applies the icon to the
      // tree; this one also copies it to Root[0] and lowers the flag.
      Messenger.Default.Register<BoardIconMessage>(this, p =>
      {
        if (p.SenderId == MyId && _setRootIcon)
        {
          Root[0].Icon = p.Icon;
          _setRootIcon = false;
        }
      });
        
      // Building the tree raised change notifications; resetting here keeps a freshly opened
      // editor from showing as modified.
      NewChanges = false;
    }
    #endregion

    /// <summary>
    /// Takes only the view-model items from the selection and routes them like AddNewContainer:
    /// into a selected non-root container, into a selected screen's parent, or to the top level.
    /// Two selected items with the same ID make ToDictionary throw; IDs already among the target's
    /// children are skipped by addChilds.
    /// </summary>
    public void AddItemToTree( IList p, TreeAccordionMenuItemViewModel selectedTreeItem )
    {
      var pV = p.OfType<TreeAccordionMenuItemViewModel>();
      var screensList = pV.ToDictionary( item => item.ID, item => item.Name );

      if ( selectedTreeItem != null && selectedTreeItem is TreeAccordionMenuContainerViewModel && selectedTreeItem.Parent != null )
        {
          ( (TreeAccordionMenuContainerViewModel ) selectedTreeItem ).addChilds(screensList);
        }
        else if ( selectedTreeItem != null && !( selectedTreeItem is TreeAccordionMenuContainerViewModel ) && selectedTreeItem.Parent != null )
        {
          selectedTreeItem.Parent.addChilds( screensList );
        }
        else
        {
          addChilds( screensList );
        }
    }

    /// <summary>
    /// Depth-first: clears each item's icon, then its children's.
    /// </summary>
    private void DeleteAllIcons( IEnumerable<TreeAccordionMenuItemViewModel> container )
    {
      foreach ( var item in container )
      {
        item.Icon = null;
        DeleteAllIcons( item.Children );
      }
    }
    
    private void LoadChildren( IList<SiteMapContainer> folders )
    {
      // The configurations are created before Create runs, because Create reads them for every
      // item it builds.
      ItemsConfigurations = new MenuItemsConfigurations();
      ItemsConfigurations.ActionExecuter = new SlidingMenuNewChangesActioneExecuter(this);
      // Old items are cleaned up and the collection dropped before rebuilding; Create then fills
      // Children again starting from level -1, so top-level items get level 0.
      foreach (var item in Children)
      {
        item.Cleanup();
      }
      Children.Clear();
      Children = null;
      Create(this, folders, -1);
      // NeedToBeSaved is reset on its own because setting NewChanges to false does not clear it.
      NewChanges = false;
      NeedToBeSaved = false;
      // Children was replaced, so the collection-changed handler is hooked to the new instance;
      // AttachEvent removes it first so it is never attached twice.
      AttachEvent();
      RaisePropertyChanged("Children");
    }

    public void Save()
    {
      // Writes Children into the capsule's folders only when NewChanges is set, then copies
      // Root[0]'s name and icon, which the tree copy does not include.
      InsertIntoCapsuleBase();
      CurrentCapsule.SiteMapDefinition.Root.Name = Root[0].Name;
      CurrentCapsule.SiteMapDefinition.Root.Icon = Root[0].icon;
      // Unregisters this editor's message handlers, so Save is meant to be the last call on it.
      Cleanup();
    }
    #region Cleanup

    public override void Cleanup()
    {
      // Root[0] is outside Children, so it is cleaned up here before the base class cleans the
      // tree.
      if ( Root != null && Root.Count > 0 )
      {
        Root[0].Cleanup();
      }  
      Messenger.Default.Unregister<BoardIconMessage>( this );
      base.Cleanup();
    }
    #endregion
  }
}
