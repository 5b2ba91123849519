/*
 * A tree container node that holds child containers and screen items and keeps their Parent links
 * in step with the tree. New containers come from AddContainerCommand; screens come from
 * addChilds, called directly or fed by a ScreensListMessage from the open-screens dialog that
 * AddChildCommand shows with this node's id. Every change to Children reports an edit upward and
 * re-links Parent references for the whole tree from the root down. Cleanup releases the message
 * registration and the collection handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using BoardSharedStructures;
using BoardUtilities;
using BoardUtilities.Globalization;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using ViewModelUtils;

namespace TelriVio
{
  public class TreeAccordionMenuContainerViewModel : TreeAccordionMenuItemViewModel
  {
    public RelayCommand<string> AddContainerCommand { get; set; }

    public RelayCommand AddChildCommand { get; set; }

    public RelayCommand DoubleClickCommand { get; set; }

    public TreeAccordionMenuContainerViewModel( TreeAccordionMenuContainerViewModel parent, TreeAccordionMenuViewModelBase firstParent ) : base(parent, firstParent)
    {
      // Accepts only the screens list from the dialog this node opened, matched by its id.
      Messenger.Default.Register<ScreensListMessage>( this, p => 
      {
        if (p.SenderId != MyId) return;
          addChilds( p.ScreensList );
      } );

      AddContainerCommand = new RelayCommand<string>( addContainerChild );
      AddChildCommand = new RelayCommand( addChild );
      // Double click toggles expansion only on nodes with drag and drop enabled; other nodes keep
      // their state.
      DoubleClickCommand = new RelayCommand(() =>
                                              {
                                                if (IsDragDropEnabled)
                                                {
                                                  IsExpanded = !IsExpanded;
                                                }
                                              });

      Children.CollectionChanged += TreeAccordionMenuContainer_CollectionChanged;
    }

    /// <summary>
    /// Removing before adding makes the call safe to repeat and hooks the handler to Children after
    /// that collection has been replaced.
    /// </summary>
    public void AttachEvent()
    {
      Children.CollectionChanged -= TreeAccordionMenuContainer_CollectionChanged;
      Children.CollectionChanged += TreeAccordionMenuContainer_CollectionChanged;
    }

    /// <summary>
    /// An edit is reported only for a non-empty list. Each screen ID not already among this node's
    /// direct children becomes a child one level deeper that takes its configuration from the root;
    /// IDs elsewhere in the tree are not checked. The node is expanded even when nothing was added.
    /// </summary>
    public void addChilds( Dictionary<Guid, string> screensList )
    {
      if (screensList != null && screensList.Count > 0)
      {
        notifyChangesToParent();
      }     

      foreach (var item in screensList)
      {
        var exists = Children.FirstOrDefault(p => p.ID.ToString() == item.Key.ToString());
        if (exists == null)
        {
          var child = new TreeAccordionMenuItemViewModel(this, mFirsParent)
          {
            ID = item.Key,
            Level = Level + 1,
            Name = item.Value,
            IsDragDropEnabled = true,
            ImageVisibility = ImageVisibility,
            ImagePath = "pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/16/screen_16.png",
            ItemConfigurations = mFirsParent.ItemsConfigurations.getChildConfiguration(),
            IsInSlidingPanelVisibility = IsInSlidingPanelVisibility
          };
          Children.Add(child);
        }
      }

      IsExpanded = true;
    }

    /// <summary>
    /// Any add, remove or move under this node counts as an edit and may have moved items between
    /// containers, so Parent links are refreshed.
    /// </summary>
    void TreeAccordionMenuContainer_CollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
    {
      notifyChangesToParent();
      setParents();
    }

    /// <summary>
    /// Climbs Parent links to the root and re-links the whole tree from there; a chain ending at a
    /// parentless node that is not the root does nothing.
    /// </summary>
    private void setParents()
    {
      if ( this is TreeAccordionMenuViewModelBase)
      {
        setParentToChildren(this, Children);
      }
      else if(Parent != null)
      {
        Parent.setParents();
      }
    }

    /// <summary>
    /// Depth-first: gives each child its container as Parent, recursing into nested containers.
    /// </summary>
    private void setParentToChildren( TreeAccordionMenuContainerViewModel parent, IEnumerable<TreeAccordionMenuItemViewModel> children)
    {
      foreach (var iteminter in children)
      {
        iteminter.Parent = parent;
        if (iteminter is TreeAccordionMenuContainerViewModel)
        {
          setParentToChildren((TreeAccordionMenuContainerViewModel)iteminter, iteminter.Children);
        }
      }
    }

    /// <summary>
    /// When called on the root (no Parent), the existing top-level children are collapsed so that
    /// only the new container is shown expanded.
    /// </summary>
    void addContainerChild( string name )
    {
      if ( Parent == null )
      {
        foreach ( TreeAccordionMenuItemViewModel child in Children )
        {
          child.IsExpanded = false;
        }
      }
      // The new container is one level deeper and starts in edit mode except when added directly
      // under the root (level -1).
      Children.Add(new TreeAccordionMenuContainerViewModel( this, mFirsParent )
      {
        ID = Guid.NewGuid(),
        Level = Level + 1,
        Name = name,
        WatermarkName = Localize.Me("Double click to edit"),
        IsDragDropEnabled = true,
        IsExpanded = true,
        ImageVisibility = ImageVisibility,
        ImagePath = "pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/16/OpenCapsule.png",
        ItemConfigurations = mFirsParent.ItemsConfigurations.getContainerConfiguration( Level+1 ),
        IsInSlidingPanelVisibility = IsInSlidingPanelVisibility,
        IsInEditMode = (Level == -1) ? false : true,
      });

      IsSelected = true;
      IsExpanded = true;
    }

    void addChild()
    {
      // Opens the screen picker tagged with this node's id; the chosen screens come back through
      // the ScreensListMessage handler registered in the constructor.
      ServiceLocator.DialogService.ShowOpenScreensDialog(MyId, ScreenType.HTML);
    }
    
    /// <summary>
    /// Undoes the constructor's message registration and collection handler before the base
    /// cleanup.
    /// </summary>
    public override void Cleanup()
    {
      Messenger.Default.Unregister<ScreensListMessage>( this );
      Children.CollectionChanged -= TreeAccordionMenuContainer_CollectionChanged;
      base.Cleanup();
    }
  }
}
