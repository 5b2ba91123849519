/*
 * View model for one entry of a tree-shaped menu, holding its name, icon, styling and children,
 * with commands to rename, restyle, reorder, delete, set an icon and open the linked screen.
 * Entries link upward through Parent, and edits are reported to the top-level menu view model in
 * mFirsParent by setting its NewChanges and NeedToBeSaved flags. A new icon comes back through the
 * messenger: setIcon opens a dialog keyed by MyId, and the handler registered in the constructor
 * applies the icon from any BoardIconMessage carrying that id. Cleanup removes that registration
 * recursively and detaches the entry from its tree.
 */
using BoardBaseClasses;
using BoardClientLibrary;
using BoardSharedStructures;
using BoardSilverlightSharedStructures;
using TelriVio.EvvaRex.BoardSitemapCreatorViews;
using TelriVio.ViewModelUtils;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using objectIDList;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using TreeAccordionMenuStructures;
using ViewModelUtils;

namespace TelriVio
{
    public class TreeAccordionMenuItemViewModel : BoardViewModelBase, TreeAccordionItem<TreeAccordionMenuItemViewModel>
    {
        /// <summary>
        /// Top-level menu view model that receives change flags and supplies the same-tab setting;
        /// Cleanup sets it to null, after which edits report nothing.
        /// </summary>
        protected TreeAccordionMenuViewModelBase mFirsParent;
        private bool _isExpanded;
        /// <summary>
        /// Public field behind Icon; it stays null when the icon comes only from ImagePath.
        /// </summary>
        public ImageBrush icon;
        private bool _isEditable;
        private bool _isInEditMode;
        private bool _isDragDropEnabled;
        private Visibility _imagevisibility;
        private bool _isSelected;
        public MenuItemConfigurations ItemConfigurations { get; set; }
        public Visibility IsInSlidingPanelVisibility { get; set; }

        public RelayCommand RightButtonClicked { get; private set; }

        public RelayCommand BoldCommand { get; private set; }

        public RelayCommand ItalicCommand { get; private set; }

        public int Level { get; set; }

        public Guid ID { get; set; }
        public string WatermarkName { get; set; }
        private ObservableCollection<TreeAccordionMenuItemViewModel> mChildren;

        /// <summary>
        /// Write-only trigger for bindings: reading always gives false, assigning true marks the
        /// menu as changed and refocuses the sliding panel, and assigning false does nothing.
        /// </summary>
        public bool TextChanged
        {
            get
            { return false; }
            set
            {
                if (value)
                {
                    notifyChangesToParent();
                    setFocusToMenu();
                }
            }
        }

        public bool IsInEditMode
        {
            get { return _isInEditMode; }
            set
            {
                _isInEditMode = value;
                // Climbs to the ancestor just below the outermost container. Example: with Parent
                // P1, P1.Parent P2 and P2.Parent null, tPargs ends as P1; when P1.Parent is null,
                // or there is no Parent, it stays this. Storing a container in tPargs relies on
                // the container type deriving from this class.
                TreeAccordionMenuContainerViewModel par = this.Parent;
                TreeAccordionMenuItemViewModel tPargs = this;
                if (par != null)
                {
                    while (par.Parent != null)
                    {
                        tPargs = par;
                        par = par.Parent;
                    }
                }
                // Edit mode turns off drag and drop on that top-level entry, which through
                // IsDragDropEnabled also clears its IsEditable. When the entry is itself top-level
                // and edit mode is entering, the next step sets IsEditable back to true.
                tPargs.IsDragDropEnabled = !value;
                if (tPargs == this)
                {
                    if (value == true)
                    {
                        tPargs.IsEditable = value;
                    }
                }
                RaisePropertyChanged("IsInEditMode");
            }
        }

        public bool IsEditable
        {
            get { return _isEditable; }
            set
            {
                _isEditable = value;
                RaisePropertyChanged("IsEditable");
            }
        }

        public bool IsDragDropEnabled
        {
            get { return _isDragDropEnabled; }
            set
            {
                _isDragDropEnabled = value;
                // Editability follows drag and drop, so any write here overwrites an IsEditable
                // value set earlier.
                this.IsEditable = value;
                RaisePropertyChanged("IsDragDropEnabled");
                // The two visibilities are computed from this flag, so they are announced here and
                // not by their own getters.
                RaisePropertyChanged("IsDesignModeVisibility");
                RaisePropertyChanged("IsPlayModeVisibility");
            }
        }

        public Visibility IsDesignModeVisibility
        {
            get
            {
                // Exactly one of the design and play visibilities is Visible at any time.
                if (IsDragDropEnabled)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility IsPlayModeVisibility
        {
            get
            {
                if (IsDragDropEnabled)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public string ImagePath { get; set; }
        public ImageBrush Icon
        {
            get
            {
                // With no assigned brush, every read builds a new brush from ImagePath and does
                // not store it, so the icon field stays null.
                if (icon == null && !string.IsNullOrEmpty(ImagePath))
                {
                    ImageSource source = new ImageSourceConverter().ConvertFromString(ImagePath) as ImageSource;
                    return new ImageBrush(source);
                }
                return icon;
            }
            set
            {
                icon = value;
                RaisePropertyChanged("Icon");
                //even if the icon is loaded from persistence, this marks the parent as needing to be saved.
                notifyChangesToParent();
            }
        }

        public Visibility ImageVisibility
        {
            get
            {
                return _imagevisibility;
            }
            set
            {
                _imagevisibility = value;

                RaisePropertyChanged("ImageVisibility");
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                RaisePropertyChanged("IsExpanded");
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        public TreeAccordionMenuContainerViewModel Parent { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<TreeAccordionMenuItemViewModel> Children
        {
            get
            {
                // Created lazily so Children is never null.
                return mChildren ?? (mChildren = new ObservableCollection<TreeAccordionMenuItemViewModel>());
            }
            set
            {
                mChildren = value;
            }
        }

        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

  

        /// <summary>
        /// Returns null while Name is unset.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        public RelayCommand DeleteThisCommand { get; private set; }
        public RelayCommand GotoScreenCommand { get; private set; }
        public RelayCommand MoveUpCommand { get; private set; }
        public RelayCommand MoveDownCommand { get; private set; }
        public RelayCommand SetIconCommand { get; private set; }
        public RelayCommand DeleteIconCommand { get; private set; }
        public RelayCommand RenameCommand { get; private set; }

        public RelayCommand<RoutedEventArgs> OpenContextCommand { get; private set; }
        public RelayCommand<KeyboardFocusChangedEventArgs> PreviewLostKeyboardFocusCommand
        {
            get;
            private set;
        }

        public TreeAccordionMenuItemViewModel(TreeAccordionMenuContainerViewModel parent, TreeAccordionMenuViewModelBase firsParent)
        {
            Parent = parent;
            mFirsParent = firsParent;
            Messenger.Default.Register<BoardIconMessage>(this, p =>
            {
                // Only messages whose SenderId equals this entry's MyId apply, matching the id
                // that setIcon passes to the icon dialog.
                if (p.SenderId == this.MyId)
                {
                    // A message with a null icon is ignored, so removing an icon goes through
                    // DeleteIconCommand instead.
                    if (p.Icon != null)
                    {
                        this.Icon = p.Icon;
                        // The getter returns the stored brush, so Stretch is set on the brush
                        // taken from the message.
                        this.Icon.Stretch = Stretch.Uniform;
                    }
                }
            });

            BoldCommand = new RelayCommand(() =>
            {
                // Toggle: Normal becomes Bold, and any other weight, such as SemiBold, becomes
                // Normal.
                if (ItemConfigurations.FontWeight == FontWeights.Normal) ItemConfigurations.FontWeight = FontWeights.Bold;
                else ItemConfigurations.FontWeight = FontWeights.Normal;
            });

            ItalicCommand = new RelayCommand(() =>
            {
                // Toggle: Normal becomes Italic, and any other style, such as Oblique, becomes
                // Normal.
                if (ItemConfigurations.FontStyle == FontStyles.Normal) ItemConfigurations.FontStyle = FontStyles.Italic;
                else ItemConfigurations.FontStyle = FontStyles.Normal;
            });
            // Gives the context menu this entry as its DataContext, so the menu's commands bind to
            // this item, and makes the menu non-focusable so focus stays on the source element.
            OpenContextCommand = new RelayCommand<RoutedEventArgs>(p =>
            {
                if (p != null)
                {
                    if (p.Source is FrameworkElement)
                    {
                        (p.Source as FrameworkElement).Focus();
                        (p.Source as FrameworkElement).ContextMenu.DataContext = this;
                        (p.Source as FrameworkElement).ContextMenu.Focusable = false;
                        (p.Source as FrameworkElement).ContextMenu.IsOpen = true;
                    }
                }
            });

            // In WPF, handling PreviewLostKeyboardFocus cancels the focus change, so the element
            // keeps focus only while its context menu is open.
            PreviewLostKeyboardFocusCommand = new RelayCommand<KeyboardFocusChangedEventArgs>(p =>
            {
                if ((p.Source as FrameworkElement).ContextMenu == null)
                {
                    p.Handled = false;
                }
                else
                {
                    p.Handled = (p.Source as FrameworkElement).ContextMenu.IsOpen;
                }
            });

            DeleteThisCommand = new RelayCommand(() =>
            {
                removeThis();
                setFocusToMenu();
            });

            RenameCommand = new RelayCommand(() =>
            {
                IsInEditMode = true;
            });

            SetIconCommand = new RelayCommand(() =>
            {
                setIcon();
            });
            DeleteIconCommand = new RelayCommand(() =>
            {
                Icon = null;
            });
            MoveUpCommand = new RelayCommand(() =>
            {
                moveUp();
            }, () =>
            {
                // Enabled only when the entry has a parent and is not its first child; example: of
                // three siblings, index 0 cannot move up.
                return (Parent != null ? Parent.Children.IndexOf(this) > 0 : false);
            });

            MoveDownCommand = new RelayCommand(() =>
            {
                moveDown();
            }, () =>
            {
                // Enabled only when the entry is not its parent's last child; example: of three
                // siblings, index 2 cannot move down. Without a parent, both move commands stay
                // disabled.
                return (Parent != null ? Parent.Children.IndexOf(this) < Parent.Children.Count - 1 : false);
            });

            GotoScreenCommand = new RelayCommand(() =>
            {
                gotoScreen();
            });

            RightButtonClicked = new RelayCommand(() =>
             {
                 this.IsSelected = true;
             });
        }

        private void setFocusToMenu()
        {
            Messenger.Default.Send<SetFocusToSlidingPanelMenu>(new SetFocusToSlidingPanelMenu());
        }
        private void moveUp()
        {
            if (Parent != null)
            {
                var collection = Parent.Children;
                int ind = Parent.Children.IndexOf(this);
                // ObservableCollection.Move keeps the same instance in the collection and raises a
                // single Move notification for bindings.
                collection.Move(ind, ind - 1);
               
                setFocusToMenu();
            }
        }

        private void moveDown()
        {
            if (Parent != null)
            {
                var collection = Parent.Children;
                int ind = Parent.Children.IndexOf(this);
                collection.Move(ind, ind + 1);
                setFocusToMenu();                
            }
        }

        private void removeThis()
        {
            // Does nothing when the entry has no parent or is already gone from its parent's
            // children.
            if (Parent != null)
                if (Parent.Children.Contains(this))
                {
                    Parent.Children.Remove(this);
                    // The change is reported before Cleanup, because Cleanup sets mFirsParent to
                    // null and a later call would then do nothing.
                    this.notifyChangesToParent();
                    Cleanup();
                }
        }

        private void setIcon()
        {
            setFocusToMenu();
            // The dialog receives MyId, and its result returns as a BoardIconMessage handled in
            // the constructor.
            ServiceLocator.DialogService.ShowSelectBoardIconDialog(MyId, Icon);
        }

        private void gotoScreen()
        {
            // Only the copy shown in the sliding panel navigates; the top-level IsSameTabChecked
            // picks between the two workspace commands, and the screen is passed by Name.
            if (IsInSlidingPanelVisibility == Visibility.Visible)
            {
                var ss = BoardContext.Current.CurrentCapsule.ScreenList[this.ID];
                if (mFirsParent.IsSameTabChecked)
                {
                    WorkspaceCommands.GoToScreenSelf.Execute(Name, System.Windows.Application.Current.MainWindow);
                }
                else
                {
                    WorkspaceCommands.GoToScreen.Execute(Name, System.Windows.Application.Current.MainWindow);
                }
            }
        }

        protected void notifyChangesToParent()
        {
            // Nothing is flagged when no top-level view model is set, as after Cleanup.
            if (mFirsParent != null)
            {
                mFirsParent.NewChanges = true;
                mFirsParent.NeedToBeSaved = true;
            }
        }

        override public void Cleanup()
        {
            // Unregistering first stops icon messages from reaching the entry during teardown, and
            // children are cleaned before the collection is cleared, so every descendant
            // unregisters too.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<BoardIconMessage>(this);
            foreach (TreeAccordionMenuItemViewModel itm in this.Children)
            {
                itm.Cleanup();
            }

            base.Cleanup();
            Children.Clear();
            mFirsParent = null;
            this.Parent = null;
        }

        /// <summary>
        /// Pre-order walk: the visitor sees this entry before its children, and ToList snapshots
        /// the children, so a visitor that changes Children does not disturb the loop.
        /// </summary>
        public void Accept(ITreeAccordionItemVisitor visitor)
        {
            visitor.Visit(this);
            this.Children.ToList().ForEach(item => item.Accept(visitor));
        }
    }
}
