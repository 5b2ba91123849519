/*
 * Wraps one CartItemModel as a node in the cart tree and exposes commands to open, delete, rename
 * and show a context menu for it. Through the Control and Filters properties, a layout item stores
 * its toolbox control and filters as XAML strings inside LayoutModel, and reparses them on every
 * read. Edit mode and drag-and-drop are linked: renaming disables dragging on the item's top-level
 * branch. Deleting removes the item from its parent, drops its layout entry or closes its room
 * screen, and may remove a top-level container that has become empty. Accept walks the subtree for
 * visitors.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardSharedStructures;
using BoardSilverlightSharedStructures;
using TelriVio.ViewModelUtils;
using BoardUtilities;
using BoardUtilities.Globalization;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using ViewModelUtils;

namespace TelriVio
{
    public class CartItem : BoardViewModelBase, TreeAccordionItem<CartItem>
    {
        /// <summary>
        /// The root CartViewModel. It is used to remove layout entries and to remove emptied
        /// top-level containers.
        /// </summary>
        public CartViewModel mFirsParent { get; set; }
        /// <summary>
        /// Left and Top are reset to -1 after each open, so a stored position is passed to
        /// OpenBlackBoard at most once.
        /// </summary>
        public double Left { get; set; }
        public double Top { get; set; }
        public RelayCommand ExecuteActionCommand { get; private set; }
        public RelayCommand DeleteCommand { get; private set; }
        public RelayCommand<RoutedEventArgs> OpenContextCommand { get; set; }
        public RelayCommand RenameCommand { get; private set; }

        /// <summary>
        /// The backing list is created lazily as an ObservableCollection. The setter casts its
        /// value, so assigning any other Collection type throws InvalidCastException.
        /// CartContainerItem relies on the list being observable to subscribe to CollectionChanged.
        /// </summary>
        public Collection<CartItem> Children
        {
            get { return mChildren ?? (mChildren = new ObservableCollection<CartItem>()); }
            set { mChildren = (ObservableCollection<CartItem>)value; }
        }

        public CartItemModel Model { get; set; }

        /// <summary>
        /// ID and IsRoom read and write through Model with no null check, unlike Name, so they need
        /// a non-null Model.
        /// </summary>
        public Guid ID
        {
            get { return Model.ID; }
            set { Model.ID = value; }
        }

        public bool IsRoom
        {
            get { return Model.IsRoom; }
            set { Model.IsRoom = value; }
        }

        public string WatermarkName { get; set; }

        private bool isDragDropEnabled;
        public bool IsDragDropEnabled
        {
            get
            {
                return isDragDropEnabled;
            }
            set
            {
                isDragDropEnabled = value;
                RaisePropertyChanged("IsDragDropEnabled");
            }
        }

        private bool mIsOpen;
        /// <summary>
        /// Opening or closing also switches drag and drop on or off. No change notification is
        /// raised for IsOpen itself.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return mIsOpen;
            }
            set
            {
                mIsOpen = value;
                IsDragDropEnabled = value;
            }
        }

        public string ImagePath { get; set; }

        private bool isExpanded;
        public bool IsExpanded
        {
            get
            {
                return isExpanded;
            }
            set
            {
                isExpanded = value;
                RaisePropertyChanged("IsExpanded");
            }
        }

        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }
        public ImageBrush icon;


        private bool mIsInEditMode;
        /// <summary>
        /// The setter walks up the parent chain until it reaches the node whose parent has no
        /// parent. That node is the top-level branch. For root, then A, then B, then this item, the
        /// loop stops with chief = A. With no parent, chief is this item. Drag and drop on chief
        /// stays off while editing. Leaving edit mode also sends focus back to the cart panel.
        /// </summary>
        public bool IsInEditMode
        {
            get
            {
                return mIsInEditMode;
            }
            set
            {
                mIsInEditMode = value;
                if (!value)
                {
                    setFocusToCart();
                }
                var parent = mParent;
                var chief = this;
                if (parent != null)
                {
                    while (parent.mParent != null)
                    {
                        chief = parent;
                        parent = parent.mParent;
                    }
                }
                chief.IsDragDropEnabled = !value;
                RaisePropertyChanged("IsInEditMode");
            }
        }
        protected CartContainerItem mParent;
        private ObservableCollection<CartItem> mChildren;
        /// <summary>
        /// With no Model, Name reads as empty and a write is dropped, but PropertyChanged is still
        /// raised.
        /// </summary>
        public string Name
        {
            get
            {
                if (Model == null)
                {
                    return string.Empty;
                }
                return Model.Name;
            }
            set
            {
                if (Model != null)
                {
                    Model.Name = value;
                }
                RaisePropertyChanged("Name");
            }
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Items start with drag and drop enabled. initialize() creates the remaining commands and
        /// resets the stored position.
        /// </summary>
        public CartItem(CartItemModel model, CartViewModel pFirsParent, CartContainerItem pParent)
        {
            Model = model;
            mFirsParent = pFirsParent;
            mParent = pParent;
            IsDragDropEnabled = true;
            ExecuteActionCommand = new RelayCommand(() => executeAction());
            DeleteCommand = new RelayCommand(() => deleteThis());
            RenameCommand = new RelayCommand(() => IsInEditMode = true);
            initialize();
        }




        /// <summary>
        /// Called by the owning container whenever its child collection changes.
        /// </summary>
        public void setParent(CartContainerItem pParent)
        {
            mParent = pParent;
        }

        /// <summary>
        /// Runs after this item has been removed. It deletes the parent from the root's children
        /// only if the parent is a top-level container (its own parent is the root), now has no
        /// children, and is not the default desktops container.
        /// </summary>
        private void tryToRemoveFirstParent()
        {
            if (mParent != null && mFirsParent == mParent.mParent && mParent.Children.Count == 0 && mParent.ID != CartConstants.DEFAULT_MY_DESKTOPS_ID)
            {
                mFirsParent.Children.Remove(mParent);
            }
        }

        /// <summary>
        /// Cleanup recurses, so cleaning a container cleans its whole subtree.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            foreach (var child in Children)
            {
                child.Cleanup();
            }
        }

        /// <summary>
        /// Pre-order depth-first walk: the visitor sees this item before any of its descendants.
        /// </summary>
        public void Accept(CartItemVisitor visitor)
        {
            visitor.Visit(this);
            
            foreach( var child in Children)
            {
                child.Accept(visitor);
            }
        }

        public SerializableLayoutAndFilters LayoutModel { get; set; } 
        public RelayCommand<KeyboardFocusChangedEventArgs> PreviewLostKeyboardFocusCommand { get; private set; }

        /// <summary>
        /// Each get parses the stored XAML again, so every read returns a new control object. The
        /// result is null if the XAML is not an IBoardToolboxControlWithLayout. Both accessors
        /// require LayoutModel to be set.
        /// </summary>
        public IBoardToolboxControlWithLayout Control
        {
            get
            {
                return XamlReader.Parse(LayoutModel.ControlForSerialization) as IBoardToolboxControlWithLayout;
            }
            set
            {
                LayoutModel.ControlForSerialization = XamlWriter.Save(value);
            }
        }



        /// <summary>
        /// Stores a XAML clone of the filters with Pages cleared, after it has been passed through
        /// value.ConvertPagesIntoSelects. Clearing the clone rather than value leaves the caller's
        /// Pages list as it was.
        /// </summary>
        public ClientFilters Filters
        {
            get
            {
                return XamlReader.Parse(LayoutModel.FiltersForSerialization) as ClientFilters;
            }
            set
            {
                ClientFilters emptys = Cloner.XamlClone(value);
                emptys.Pages.Clear();
                emptys = value.ConvertPagesIntoSelects(emptys);
                LayoutModel.FiltersForSerialization = XamlWriter.Save(emptys);
            }
        }

        private void initialize()
        {
            // Focuses the clicked element and opens its context menu with this item as
            // DataContext, so the menu's commands bind to this node.
            OpenContextCommand = new RelayCommand<RoutedEventArgs>(p =>
                                                                       {
                                                                           if (p != null && p.Source is FrameworkElement)
                                                                           {


                                                                               FrameworkElement fe = p.Source as FrameworkElement;
                                                                               fe.Focus();
                                                                               fe.ContextMenu.DataContext = this;
                                                                               fe.ContextMenu.Focusable = false;
                                                                               fe.ContextMenu.IsOpen = true;
                                                                           }
                                                                       });
            // Marking PreviewLostKeyboardFocus as handled cancels the focus change in WPF. As a
            // result, focus stays on the element while its context menu is open, and moves freely
            // otherwise.
            PreviewLostKeyboardFocusCommand = new RelayCommand<KeyboardFocusChangedEventArgs>(p =>
                                                                        {
                                                                            if (((FrameworkElement)p.Source).ContextMenu == null)
                                                                            {
                                                                                p.Handled = false;
                                                                                return;
                                                                            }

                                                                            p.Handled = ((FrameworkElement)p.Source).ContextMenu.IsOpen;
                                                                        });

            // -1 for both coordinates is the value Left and Top return to after each open.
            Left = Top = -1;
        }

        /// <summary>
        /// Containers do nothing here. A room opens by its own ID. A layout item rebuilds its
        /// control and takes the selections stored under the control's database name, or an empty
        /// list when none are stored. It then opens on the default blackboard screen at the stored
        /// position and announces the database change.
        /// </summary>
        private void executeAction()
        {
            if (this is CartContainerItem) return;
            CompositeContainerCommandArg arg;
            if (IsRoom)
            {
                arg = new CompositeContainerCommandArg { ID = ID, IsRoom = true };
            }
            else
            {
                IBoardToolboxControlWithLayout lControl = Control;
                lControl.Layout.CoreLayout.Selections = Filters.Selections[lControl.Layout.CoreLayout.DatabaseName];
                if (lControl.Layout.CoreLayout.Selections == null) lControl.Layout.CoreLayout.Selections = new System.Collections.Generic.List<UserSelection>();
                arg = new CompositeContainerCommandArg { Control = lControl, Title = this.Name, ID = ScreenConstants.DEFAULT_BLACKBOARD_SCREEN_ID, IsRoom = false, Left = Left, Top = Top };
                // The position is cleared as soon as it has been copied into the argument, so a
                // later open without a new position gets -1.
                Left = Top = -1;
                Messenger.Default.Send(new global::ViewModelUtils.DatabaseChangedMessage(lControl.Layout.CoreLayout.DatabaseName));
            }
            WorkspaceCommands.OpenBlackBoard.Execute(arg, Application.Current.MainWindow);
        }

        private void setFocusToCart()
        {
            Messenger.Default.Send(new SetFocusToSlidingPanelCart());
        }

        /// <summary>
        /// Order matters here. The layout entry and the parent link are removed first, and rooms
        /// also close and delete their screen. tryToRemoveFirstParent runs last, because it checks
        /// that the parent's child count has reached zero.
        /// </summary>
        private void deleteThis()
        {
            if (!IsRoom && !(this is CartContainerItem) && mFirsParent != null)
            {
                mFirsParent.RemoveLayout(ID);
            }
            if (mParent != null && mParent.Children != null && mParent.Children.Count > 0)
            {
                mParent.Children.Remove(this);
            }
            if (IsRoom)
            {
                WorkspaceCommands.CloseScreen.Execute(ID, BoardContext.Current.MainWindow);
                BoardCapsuleManager.CapsuleManager.DeleteScreen(BoardContext.Current.CurrentBlackBoardCapsule, ID, ScreenType.MainBlackBoard);
            }
            tryToRemoveFirstParent();
            setFocusToCart();
        }
    }
}
