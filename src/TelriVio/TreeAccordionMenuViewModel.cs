/*
 * Builds the sliding tree-accordion menu from the current capsule's sliding-menu structure and
 * configurations, rebuilds it on capsule and design-mode messages, and writes edits back to the
 * capsule on save. Bulk changes go through one reusable action visitor: a method sets the action,
 * then Accept or Visit applies it, so each traversal must set its own action first. Edits set
 * NewChanges, which enables Save and Undo. Undo reloads the tree from the structure, and Save
 * copies the working configurations into the capsule.
 */
namespace TelriVio
{
    using BoardSharedStructures;
    using System;
    using System.Windows.Media;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.CommandWpf;
    using GalaSoft.MvvmLight.Messaging;
    using BoardUtilities;
    using BoardUtilities.Globalization;
    using System.Collections.Generic;
    using System.Linq;
    using ViewModelUtils;

    using System.Windows;

    public class TreeAccordionMenuViewModel : TreeAccordionMenuViewModelBase
    {
        /// <summary>
        /// Starts collapsed, and the design-mode handler shows it only while design mode is on and
        /// a capsule is loaded.
        /// </summary>
        private Visibility _toolboxVisibility = Visibility.Collapsed;

        /// <summary>
        /// Holds the last design-mode flag received by message. Search uses it to choose raw item
        /// names or their localized form.
        /// </summary>
        private bool _isDesignMode;

        /// <summary>
        /// LoadChildren copies this onto each newly loaded configuration set as its
        /// DefaultBackground.
        /// </summary>
        private readonly LinearGradientBrush _defaultItemBackground;

        private Brush _background = Brushes.White;

        public Brush Background
        {
            get { return this._background; }
            // Every assignment sets NewChanges, including the one LoadChildren makes while
            // loading. LoadChildren clears the flag again at its end.
            set
            {
                this._background = value;
                this.RaisePropertyChanged(ReflectorDependencyProperty.GetName(() => this.Background));
                this.NewChanges = true;
            }
        }

        /// <summary>
        /// Exposes ImageVisibility as a bool for binding and for the ShowImages value saved to the
        /// capsule. It has no setter, so code that changes ImageVisibility raises this property's
        /// change notice by hand.
        /// </summary>
        public bool ImagesVisibility
        {
            get { return this.ImageVisibility == Visibility.Visible; }
        }

        public Visibility ToolBoxVisibility
        {
            get { return this._toolboxVisibility; }

            set
            {
                this._toolboxVisibility = value;
                this.RaisePropertyChanged(ReflectorDependencyProperty.GetName(() => this.ToolBoxVisibility));
            }
        }

        /// <summary>
        /// Raises its own change notice on top of the base ItemsFilterBase value, and SearchCommand
        /// reads it.
        /// </summary>
        public string ItemsFilter
        {
            get { return this.ItemsFilterBase; }

            set
            {
                this.ItemsFilterBase = value;
                this.RaisePropertyChanged(ReflectorDependencyProperty.GetName(() => this.ItemsFilter));
            }
        }

        #region Commands

        public RelayCommand SearchCommand { get; private set; }

        public RelayCommand<bool> ShowImagesCommand { get; set; }

        public RelayCommand SaveCommand { get; set; }

        public RelayCommand UndoCommand { get; set; }
        #endregion

        /// <summary>
        /// The caller sets the action immediately before Accept or Visit, so each traversal applies
        /// the action set last.
        /// </summary>
        private readonly TreeAccordionItemActionVisitor _actionVisitor = new TreeAccordionItemActionVisitor();

        #region .ctor

        public TreeAccordionMenuViewModel(bool isInSliding, Capsule capsule) : base(capsule)
        {
            this.IsInSlidingPanelVisibility = Visibility.Visible;

            // Drag and drop starts off, and each design-mode message turns it on or off for every
            // item.
            this.IsDragDropEnabled = false;
            // Without a capsule the tree stays empty until a CurrentCapsuleMessage carrying one
            // arrives.
            if (capsule != null)
            {
                this.NavigationStructure = capsule.SlidingMenuStructure;
                this.LoadChildren(this.NavigationStructure.Root.Folders);
                this.CreateScreensList(capsule.ScreenList);
            }

            Messenger.Default.Register<CurrentCapsuleMessage>(this, p =>
            {
                if (p.CurrentCapsule != null)
                {
                    this.CurrentCapsule = p.CurrentCapsule;
                    this.NavigationStructure = p.CurrentCapsule.SlidingMenuStructure;
                    this.LoadChildren(this.NavigationStructure.Root.Folders);
                    this.CreateScreensList(p.CurrentCapsule.ScreenList);
                }
                else
                {
                    this.CurrentCapsule = null;
                    // Items are cleaned up before the collection is cleared.
                    this.Children.ToList().ForEach(c => c.Cleanup());
                    this.Children.Clear();
                    this.NavigationStructure = null;
                }
                // Both properties depend on the capsule state, so they are re-announced after
                // either branch.
                this.RaisePropertyChanged(ReflectorDependencyProperty.GetName(() => this.ScreenListVisibility));
                this.RaisePropertyChanged(ReflectorDependencyProperty.GetName(() => this.ShowMenu));
            });

            Messenger.Default.Register<IsDesignModeMessage>(this, p => 
            { 
                this._isDesignMode = p.IsDesignMode;

                // For example, design mode on with no capsule still leaves the toolbox collapsed.
                this.ToolBoxVisibility = p.IsDesignMode && this.CurrentCapsule != null ? Visibility.Visible : Visibility.Collapsed;

                // The lambda captures this message, so every item receives the flag it carried.
                this._actionVisitor.SetAction(item => item.IsDragDropEnabled = p.IsDesignMode);
                this.Accept(this._actionVisitor);

                // Leaving design mode with an empty tree rebuilds the flat screen list, which
                // search then walks instead of the tree.
                if (this.Children.Count == 0 && !this._isDesignMode && this.CurrentCapsule != null)
                {
                    this.CreateScreensList(this.CurrentCapsule.ScreenList);
                }

                this.RaisePropertyChanged(ReflectorDependencyProperty.GetName(() => this.ScreenListVisibility));
                this.RaisePropertyChanged(ReflectorDependencyProperty.GetName(() => this.ShowMenu));
            });

            this.ShowImagesCommand = new RelayCommand<bool>(flag =>
            {
                // The menu-level visibility is pushed to every item by the visitor and counts as
                // an unsaved change.
                this.ImageVisibility = flag ? Visibility.Visible : Visibility.Collapsed;
                this.RaisePropertyChanged(() => this.ImagesVisibility);

                this._actionVisitor.SetAction(item => item.ImageVisibility = this.ImageVisibility);
                this.Accept(this._actionVisitor);

                this.NewChanges = true;
            });

            // Save and Undo can run only while NewChanges is set.
            this.SaveCommand = new RelayCommand(this.InsertIntoCapsule, () => this.NewChanges);

            this.UndoCommand = new RelayCommand(() =>
            {
                // Discards edits by rebuilding the tree from the stored structure and reloading
                // the capsule's configurations.
                this.LoadChildren(this.NavigationStructure.Root.Folders);
                this.NewChanges = false;
            }, () => this.NewChanges);

            this.SearchCommand = new RelayCommand(() =>
            {
                // An empty filter returns early and leaves the earlier results in
                // FilderedCollection untouched.
                if (string.IsNullOrEmpty(this.ItemsFilter))
                {
                    return;
                }

                // Matching is a case-insensitive substring test. For example, the filter "Rep"
                // lower-cases to "rep" and matches an item named "Monthly report".
                string path = this.ItemsFilter.ToLower();

                this._actionVisitor.SetAction(item =>
                {
                    var itemName = this._isDesignMode ? item.Name : Localize.Capsule(item.Name);
                    // Containers are skipped, and so are items whose ID is already in the results,
                    // so an ID met twice in the walk is listed once.
                    if (itemName != null && 
                        !(item is TreeAccordionMenuContainerViewModel) && 
                        this.FilderedCollection.Count(it => it.ID == item.ID) == 0 && 
                        itemName.ToLower().Contains(path))
                    {
                        this.FilderedCollection.Add(item);
                    }
                });

                // This branch reads IsInDesignMode, not the _isDesignMode field used for names
                // above.
                if (this.Children.Count == 0 && !this.IsInDesignMode)
                {
                    this.ScreensCollection.ToList().ForEach(item =>
                    {
                        this._actionVisitor.Visit(item);
                    });
                }
                else
                {
                    this.Accept(this._actionVisitor);
                }
            });
        }

        #endregion

        #region 

        /// <summary>
        /// This method inserts the children into capsule.
        /// </summary>
        private void InsertIntoCapsule()
        {
            // Requires both a capsule and pending changes, the same condition as the command's
            // CanExecute.
            if (this.CurrentCapsule != null && this.NewChanges)
            {
                var idx = this.InsertIntoCapsuleBase();

                // Trims the configuration list to idx + 1 entries. For example, idx 2 with five
                // items removes index 3 twice, leaving three.
                while (idx + 1 < this.ItemsConfigurations.Items.Count)
                {
                    this.ItemsConfigurations.Items.RemoveAt(idx + 1);
                }

                this.CurrentCapsule.SlidingMenuConfigurations.MenuItemsConfigurations = this.ItemsConfigurations;
                this.CurrentCapsule.SlidingMenuConfigurations.Background = this.Background;
                this.CurrentCapsule.SlidingMenuConfigurations.ShowImages = this.ImagesVisibility;
                this.CurrentCapsule.SlidingMenuConfigurations.SameTabCheked = this.IsSameTabChecked;

                // Clearing the flag disables Save and Undo until the next edit.
                this.NewChanges = false;
            }
        }

        /// <summary>
        /// Loads the children.
        /// </summary>
        /// <param name="folders">The folders.</param>
        private void LoadChildren(IEnumerable<SiteMapContainer> folders)
        {
            // The configurations come through Cloner.Clone and get a new executer, so
            // configuration actions mark this view model as changed.
            this.ItemsConfigurations = (MenuItemsConfigurations)Cloner.Clone(this.CurrentCapsule.SlidingMenuConfigurations.MenuItemsConfigurations);
            this.ItemsConfigurations.ActionExecuter = new SlidingMenuNewChangesActioneExecuter(this);
            // This assignment sets NewChanges as a side effect, and the end of this method clears
            // it.
            this.Background = this.CurrentCapsule.SlidingMenuConfigurations.Background;
            this.ImageVisibility = this.CurrentCapsule.SlidingMenuConfigurations.ShowImages ? Visibility.Visible : Visibility.Collapsed;
            // ImagesVisibility is computed from ImageVisibility, so its change is raised
            // explicitly.
            this.RaisePropertyChanged(() => this.ImagesVisibility);
            this.IsSameTabChecked = this.CurrentCapsule.SlidingMenuConfigurations.SameTabCheked;
            this.ItemsConfigurations.DefaultBackground = this._defaultItemBackground;

            this.Children.ToList().ForEach(item => item.Cleanup());
            this.Children.Clear();
            this.Children = null;

            foreach (var container in folders)
            {
                // Only folders with an ID become level-0 containers, and other entries are
                // skipped. Guid.Parse throws if a folder ID is not a valid GUID.
                if (container is SiteMapFolder && container.ID != null)
                {
                    var folder = (SiteMapFolder)container;

                    var child = new TreeAccordionMenuContainerViewModel(this, this)
                    {  
                        ID = Guid.Parse(folder.ID), 
                        Level = 0, 
                        WatermarkName = "Double click to edit".Me(), 
                        Name = folder.Name, 
                        ImageVisibility = this.ImageVisibility,
                        IsDragDropEnabled = this.IsDragDropEnabled,
                        Icon = container.Icon,
                        ImagePath = container.DefaultIcon,
                        ItemConfigurations = this.ItemsConfigurations.getContainerConfiguration(0),
                        IsInSlidingPanelVisibility = this.IsInSlidingPanelVisibility
                    };

                    this.Create(child, ((SiteMapFolder)container).Folders, 0);

                    this.Children.Add(child);
                }
            }

            // Loading resets both change flags, then re-attaches events and announces the new
            // Children for bindings.
            this.NewChanges = false;
            this.NeedToBeSaved = false;
            this.AttachEvent();
            this.RaisePropertyChanged(() => this.Children);
        }

        /// <summary>
        /// Called when [screen renamed].
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="newName">New name of the.</param>
        public void ScreenRenamed(Guid id, string newName)
        {
            // Renames every item carrying the ID, wherever it sits in the tree.
            this._actionVisitor.SetAction(item =>
            {
                if (item.ID == id)
                {
                    item.Name = newName;
                }
            });

            this.Accept(this._actionVisitor);
        }

        /// <summary>
        /// Called when [screen deleted].
        /// </summary>
        /// <param name="id">The id.</param>
        public void ScreenDeleted(Guid id)
        {
            // Matches are collected first and deleted only after the walk, so the tree does not
            // change while the visitor traverses it. Deletion runs in reverse order of discovery.
            var toDelete = new List<TreeAccordionMenuItemViewModel>();

            this._actionVisitor.SetAction(item =>
            {
                if (item.ID == id)
                {
                    toDelete.Add(item);
                }
            });

            this.Accept(this._actionVisitor);

            for (int i = toDelete.Count - 1; i >= 0; i--)
            {
                toDelete[i].DeleteThisCommand.Execute(null);
            }

            // Rebuilds the screen list and re-runs the current search afterwards. This needs
            // CurrentCapsule to be set.
            this.CreateScreensList(this.CurrentCapsule.ScreenList);
            this.SearchCommand.Execute(null);
        }

        /// <summary>
        /// Cleanups this instance.
        /// </summary>
        public override void Cleanup()
        {
            // Handlers are unregistered before the capsule and structure are cleared, so no
            // message handler runs against the cleared state.
            Messenger.Default.Unregister<CurrentScreenMessage>(this);
            Messenger.Default.Unregister<CurrentCapsuleMessage>(this);
            Messenger.Default.Unregister<IsDesignModeMessage>(this);
            base.Cleanup();

            this.CurrentCapsule = null;
            this.NavigationStructure = null;
        }
        #endregion
    }
}
