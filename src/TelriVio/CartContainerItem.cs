/*
 * Defines a tree node that holds other cart items. On command it adds an empty, editable child
 * container under itself and selects and expands itself. A double-click toggles expansion, but
 * only while drag and drop is enabled. After any change to its child collection, it points the
 * parent reference of every child at itself.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using BoardSharedStructures;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using ViewModelUtils;

namespace TelriVio
{
    public class CartContainerItem : CartItem
    {
        public RelayCommand AddContainerCommand { get; set; }
        public RelayCommand DoubleClickCommand { get; set; } 
        public CartContainerItem(CartItemModel model, CartViewModel pFirsParent, CartContainerItem pParent)
            : base(model, pFirsParent, pParent)
        {
            AddContainerCommand = new RelayCommand(addContainerChild);
            DoubleClickCommand = new RelayCommand(() =>
                                                        {
                                                            // Entering edit mode disables drag and drop on the
                                                            // item's top-level ancestor, so a double-click on
                                                            // that branch does not collapse the tree while a
                                                            // name is being typed.
                                                            if (IsDragDropEnabled)
                                                                IsExpanded = !IsExpanded;
                                                        });
            ((ObservableCollection<CartItem>)Children).CollectionChanged += TreeAccordionMenuContainer_CollectionChanged;
        }

        private void addContainerChild()
        {
            // The new container starts with an empty name in edit mode, so the user names it
            // straight away. Adding it raises CollectionChanged, and the handler sets its parent
            // again.
            Children.Add(new CartContainerItem(new CartItemModel() { IsContainer = true, Name = "" }, mFirsParent, this) { IsInEditMode = true, IsDragDropEnabled = true });
            IsSelected = true;
            IsExpanded = true;
            mFirsParent.SaveModifiedStructure();
        }

        protected virtual void TreeAccordionMenuContainer_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every child is re-parented on any collection change, not only the added ones. This
            // means an item dropped here from another container, or moved within it, points back
            // to this container afterwards.
            foreach (var child in Children)
            {
                child.setParent(this);
            }
        }
    }
}
