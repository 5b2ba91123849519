/*
 * The root of the cart tree, itself a container with no Model and no parent. It builds the tree
 * from saved models, or from an empty default desktops container when there are none. Messages add
 * layout items under a per-database top-level container and add rooms under the default desktops
 * container. An ID-to-layout dictionary is shared with the items, which remove their entries on
 * delete. getModel writes the current tree shape back into the models. A name search fills a flat
 * result list, and the filter text switches between the tree and the results.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using BoardClientLibrary;
using TelriVio.ViewModelUtils;
using BoardUtilities.Globalization;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using BoardUtilities;
using BoardSharedStructures;
using BoardSilverlightSharedStructures;
using ViewModelUtils;

namespace TelriVio
{
    public class CartViewModel : CartContainerItem
    {
        // Mapping of item ID -> layout.
        private readonly GenericSerializableHashtable<Guid, SerializableLayoutAndFilters> _layoutsDictionary;

        /// <summary>
        /// With a null Model, the root's Name reads as empty, and its ID or IsRoom cannot be read.
        /// Both message registrations are undone in Cleanup.
        /// </summary>
        public CartViewModel(IEnumerable<CartItemModel> items, GenericSerializableHashtable<Guid, SerializableLayoutAndFilters> layoutsDictionary)
            : base(null, null, null)
        {
            _layoutsDictionary = layoutsDictionary;
            
            Messenger.Default.Register<NewMiniScreenMessage>(this, p => addItem(p.Name, p.Control, p.Filters));
            Messenger.Default.Register<AddNewRoomMessage>(this, p => addNewRoom(p.Name, p.ID));
            if (items == null)
            {
                Children.Add(new CartContainerItem(getDefaultRoomItem(),this,null));
            }
            else
            {
                GetContainerVMItems(items, this);
            }
            updateIcons(Children);
            Initialize();
        }

        /// <summary>
        /// Collapses the top-level nodes, then looks for the first top-level node whose name
        /// contains the control's database name. This is a substring match, so a database named
        /// Sales would also match a node named SalesArchive. A new Guid keys the layout in the
        /// dictionary.
        /// </summary>
        private void addItem(string pName, IBoardToolboxControlWithLayout pControl,  ClientFilters pFilters)
        {
            foreach( var child in Children)
            {
                child.IsExpanded = false;
            }
            pControl.PrepareForPinboard();
            var DBNode = Children.FirstOrDefault(p => p.Name.Contains(pControl.Layout.CoreLayout.DatabaseName));
            var model = new SerializableLayoutAndFilters();
            var emptyId = Guid.NewGuid();
            _layoutsDictionary.Add(emptyId, model);
            CartItem item;
            if (DBNode != null)
            {
                // LayoutModel must come before Control and Filters in the initializer, because
                // their setters write XAML into it.
                item = new CartItem(new CartItemModel(), this, (CartContainerItem)DBNode) { ID = emptyId, Name = pName,LayoutModel = model, Control = pControl, Filters = pFilters , IsDragDropEnabled = true};
                DBNode.Children.Add(item);
                DBNode.IsExpanded = true;
            }
            else
            {
                var cItemDatabase = new CartContainerItem(new CartItemModel() { IsContainer = true, }, this, null);
                cItemDatabase.Name = pControl.Layout.CoreLayout.DatabaseName;
                cItemDatabase.IsExpanded = true;
                cItemDatabase.IsDragDropEnabled = true;
                cItemDatabase.ImagePath = "/BoardSharedStructures;component/BoardSilverlightSharedStructures/SharedImages/DBIcon7d.png";
                item = new CartItem(new CartItemModel(), this, cItemDatabase) { ID = emptyId, Name = pName, LayoutModel = model, Control = pControl, Filters = pFilters , IsDragDropEnabled = true };
                cItemDatabase.Children.Add(item);
                // Inserts before the last top-level entry so that entry stays at the end. With
                // three children the index is 2, and with none it is 0.
                Children.Insert(Children.Count > 0 ? Children.Count - 1 : 0, cItemDatabase);
                cItemDatabase.IsExpanded = true;
            }
            pControl.AfterPinboard();
        }

        /// <summary>
        /// Finds or creates the default desktops container and appends a room item to it. Rooms are
        /// given no LayoutModel.
        /// </summary>
        private void addNewRoom(string pName, Guid pID)
        {
            CartItem item = Children.FirstOrDefault(p => p.ID == CartConstants.DEFAULT_MY_DESKTOPS_ID);
            if (item == null)
            {
                item =
                    new CartContainerItem(getDefaultRoomItem(), this, null)
                        { ImagePath = "pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/32/Pinboard.png" };
                Children.Add(item);
            }
            var roomItem = new CartItem(new CartItemModel(), this, (CartContainerItem) item)
                               { Name = pName, ID = pID, IsDragDropEnabled = true, IsRoom = true };
            item.Children.Add(roomItem);
            item.IsExpanded = true;
        }


        public Collection<CartItemModel> getModel()
        {
            return getContainerItems(Children);
        }

        /// <summary>
        /// Recursively rebuilds each container model's Children from the current view-model tree,
        /// so drag-and-drop moves appear in the returned models. The models are changed in place.
        /// </summary>
        private Collection<CartItemModel> getContainerItems(IEnumerable<CartItem> children)
        {
            Collection<CartItemModel> result = new Collection<CartItemModel>();
            foreach (var item in children)
            {
                if (item is CartContainerItem)
                {
                    item.Model.Children = getContainerItems(item.Children);
                }
                result.Add(item.Model);
            }
            return result;
        }

        public void RemoveLayout(Guid layoutToRemove)
        {
            _layoutsDictionary.Remove(layoutToRemove);
        }

        public void SaveModifiedStructure()
        {
        }

        private CartItem getItem(CartItemModel model, CartViewModel pFirsParent, CartContainerItem pParent)
        {
            // Rooms keep no layout; a saved layout item without an entry in the dictionary throws
            // KeyNotFoundException.
            return new CartItem(model, pFirsParent, pParent) { LayoutModel = model.IsRoom ? null : _layoutsDictionary[model.ID] };
        }

        /// <summary>
        /// Unregisters the two messages registered in the constructor, after the base class has
        /// cleaned up the whole subtree.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<NewMiniScreenMessage>(this);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<AddNewRoomMessage>(this);
        }


        public RelayCommand SearchCommand { get; private set; }
        /// <summary>
        /// The flat list of search hits. It is emptied whenever the filter text changes and
        /// refilled only by SearchCommand.
        /// </summary>
        public ObservableCollection<CartItem> FilderedCollection
        {
            get { return mFilderedCollection ?? (mFilderedCollection = new ObservableCollection<CartItem>()); }
            set { mFilderedCollection = value; }
        }
        /// <summary>
        /// ShowMenu and ShowSearchResult are complementary: the tree shows while the filter is null
        /// or empty, and the results show otherwise.
        /// </summary>
        public Visibility ShowMenu
        {
            get
            {
                if (!string.IsNullOrEmpty(ItemsFilterBase))
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }

        }
        public Visibility ShowSearchResult
        {
            get
            {
                if (string.IsNullOrEmpty(ItemsFilterBase))
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }
        private ObservableCollection<CartItem> mFilderedCollection;
        private string mItemsFilter;
        /// <summary>
        /// Changing the filter refreshes both visibility properties and clears old results, so
        /// typing hides stale hits until the search runs again.
        /// </summary>
        public string ItemsFilterBase
        {
            get
            {
                return mItemsFilter;
            }
            set
            {
                mItemsFilter = value;
                RaisePropertyChanged("ItemsFilterBase");
                RaisePropertyChanged("ShowSearchResult");
                RaisePropertyChanged("ShowMenu");
                FilderedCollection.Clear();
            }
        }
        public string ItemsFilter
        {
            get
            {
                return ItemsFilterBase;
            }
            set
            {
                ItemsFilterBase = value;
                RaisePropertyChanged("ItemsFilter");
            }
        }



        private CartItemModel getDefaultRoomItem()
        {
            return new CartItemModel()
                       {
                            IsContainer = true, 
						    ID = CartConstants.DEFAULT_MY_DESKTOPS_ID, 
						    Name = Localize.Me(CartConstants.DEFAULT_MY_DESKTOPS_NAME),
							Children = new ObservableCollection<CartItemModel>()
                       };
        }

        /// <summary>
        /// Recurses into containers but never lists them. Only leaf items whose lower-cased name
        /// contains the lower-cased filter are added. For example, the filter Rev matches an item
        /// named Q1 revenue.
        /// </summary>
        private void UpdateSearch(string path, IEnumerable<CartItem> container)
        {
            foreach (var item in container)
            {
                if (item is CartContainerItem)
                {
                    UpdateSearch(path, item.Children);
                }
                else if (item.Name.ToLower().Contains(path.ToLower()))
                {
                    FilderedCollection.Add(item);
                }
            }
        }

        /// <summary>
        /// Expands and selects the default desktops container when there is one. It also answers
        /// new-name requests by visiting that container's subtree. Because Accept visits the
        /// container first, the container's own name is collected too.
        /// </summary>
        private void Initialize()
        {
            var books = GetBooks();
            if (books != null)
            {
                books.IsExpanded = true;
                books.IsSelected = true;
            }

            SearchCommand = new RelayCommand(() => {
                FilderedCollection.Clear();
                if(!string.IsNullOrEmpty(ItemsFilter))
                    UpdateSearch(ItemsFilterBase, Children);
            });

            Messenger.Default.Register<GalaSoft.MvvmLight.Messaging.NotificationMessageAction<GetNewBookNameMessage>>(this, (m) =>
            {
                var currentBooks = GetBooks();
                var finder = new CartItemBookNameFinder();
                if (currentBooks != null)
                {
                    currentBooks.Accept(finder);
                }
                var bookname = finder.GetNewBookName();
                m.Execute(new GetNewBookNameMessage(bookname));

            });
            RaisePropertyChanged("EmptyCartPanelVisibility");
        }

        /// <summary>
        /// Depth-first: each child container is filled with its own subtree before it is added to
        /// its parent. Every item gets this root as its first parent.
        /// </summary>
        private void GetContainerVMItems(IEnumerable<CartItemModel> children, CartContainerItem parent)
        {
            foreach (var item in children)
            {
                if (item.IsContainer)
                {
                    CartContainerItem emptyv = new CartContainerItem(item, this, parent);
                    GetContainerVMItems(item.Children, emptyv);
                    parent.Children.Add(emptyv);
                }
                else
                {
                    parent.Children.Add(getItem(item, this, parent));
                }
            }
        }

        private CartItem GetBooks()
        {
            return
                Children.FirstOrDefault(
                    p => p.ID == CartConstants.DEFAULT_MY_DESKTOPS_ID);
        }


        /// <summary>
        /// Only the given level is updated; the constructor passes the top-level children. The
        /// default desktops node gets the pinboard icon and is named with
        /// CartConstants.DEFAULT_MY_DESKTOPS_NAME as is, whereas getDefaultRoomItem passes it
        /// through Localize.Me. Every other node gets the database icon.
        /// </summary>
        private void updateIcons(IEnumerable<CartItem> items)
        {
            if (items != null)
            {
                foreach (var item in items)
                {
                    if (item.ID == CartConstants.DEFAULT_MY_DESKTOPS_ID)
                    {
                        item.ImagePath = "/BoardSharedStructures;component/BoardSilverlightSharedStructures/SharedImages/Pinboard.png";
                        item.Name = CartConstants.DEFAULT_MY_DESKTOPS_NAME;
                    }
                    else
                    {
                        item.ImagePath = "/BoardSharedStructures;component/BoardSilverlightSharedStructures/SharedImages/DBIcon7d.png";
                    }
                }
            }
        }
        /// <summary>
        /// The empty-cart panel shows when there are no top-level nodes, or only one and it has no
        /// children, such as an empty default desktops container.
        /// </summary>
        public Visibility EmptyCartPanelVisibility
        {
            get
            {
                return (Children.Count == 0 || (Children.Count == 1 && Children[0].Children.Count == 0)) ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Keeps the base re-parenting of the top-level children, then refreshes the empty-cart
        /// panel visibility.
        /// </summary>
        protected override void TreeAccordionMenuContainer_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            base.TreeAccordionMenuContainer_CollectionChanged(sender, e);
            RaisePropertyChanged("EmptyCartPanelVisibility");
        }
    }
}
