/*
 * Lets the user drag one or several entries from two list views onto items of two tree views, and
 * delete selected tree entries with the Delete key. A mouse press on a list arms a one-shot
 * PreviewMouseMove handler. That handler rebuilds the shared selection buffer and writes it back
 * to the list, so a multi-selection survives the click that starts a drag. Releasing the button
 * without a drag instead resyncs the buffer from the list. The drag handler puts the buffer into
 * the payload, and the drop handler passes it, with the target tree item's view model, to the
 * DataContext's view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TelriVio.ViewModelUtils;
using Telerik.Windows.Controls;
using Telerik.Windows.DragDrop;
using Telerik.Windows.DragDrop.Behaviors;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for NewTreeCreator.xaml
    /// </summary>
    public partial class NewTreeCreator : UserControl
    {
        /// <summary>
        /// Selection buffer shared by both list views and handed to the drag payload; it is cleared
        /// and refilled in place, never replaced.
        /// </summary>
        private List<TreeAccordionMenuItemViewModel> selectedItemz =
            new List<TreeAccordionMenuItemViewModel>();

        /// <summary>
        /// Set by a Ctrl key-down in a list and cleared by any key-up there, including the release
        /// of a key other than Ctrl.
        /// </summary>
        private bool isCtrlPressed = false;

        public NewTreeCreator()
        {
            // Must run before the registrations below, because the list and tree controls they use
            // are created from the XAML here.
            InitializeComponent();
           
            //Invoked when the element is dragged
            DragDropManager.AddDragInitializeHandler(listView, OnWishListDragQuery);
            // Both lists share one drag handler and both trees share one drop handler, so each
            // list drags the same buffer and each tree treats a drop the same way.
            DragDropManager.AddDragInitializeHandler(listView2,OnWishListDragQuery);
            //Invoked when the element is dropped
            //TreeView
            DragDropManager.AddDropHandler(this.treeView1, OnWishlistDrop);
            DragDropManager.AddDropHandler(this.treeView12, OnWishlistDrop);
        }

        private void OnWishListDragQuery(object sender, DragInitializeEventArgs e)
        {
            //ListView of Wish List Source
            e.AllowedEffects = DragDropEffects.All;
            // The buffer travels under the key "DragData", the same key OnWishlistDrop reads back,
            // and AllowedEffects All leaves the effect to the drop target.
            IDragPayload payload = DragDropPayloadManager.GeneratePayload(null);
            payload.SetData("DragData", this.selectedItemz);
            e.Data = payload;
        }

        private void OnWishlistDrop(object sender, Telerik.Windows.DragDrop.DragEventArgs e)
        {
            // The object, which is being dropped.
            var draggedItem = DragDropPayloadManager.GetDataFromObject(e.Data, "DragData") as System.Collections.IList;
            // A drag whose payload lacks that key, or whose data is not an IList, ends here with
            // no change.
            if (draggedItem == null)
            {
                return;
            }

            // Walks up from the element under the pointer to the enclosing tree item, so a drop on
            // an item's text or icon still finds it; a drop on empty tree space yields null and is
            // ignored.
            RadTreeViewItem tvItem = e.OriginalSource as FrameworkElement != null ?  (e.OriginalSource as FrameworkElement).ParentOfType<RadTreeViewItem>() : null;

            if (tvItem == null)
            {
                return;
            }
            (DataContext as NewTreeCreatorViewModel).AddItemToTree(draggedItem, tvItem.DataContext as TreeAccordionMenuItemViewModel);
        }

        /// <summary>
        /// Runs once per mouse press, because it removes itself at once;
        /// listView_MouseLeftButtonDown subscribes it again on the next press.
        /// </summary>
        private void listView_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            ListView wishList = sender as ListView;
            if (wishList == null)
            {
                return;
            }

            //Unsubscribe from preview mouse move event that invokes the method.
            wishList.PreviewMouseMove -= listView_PreviewMouseMove;

            //The Wish List has multi-selection enabled
            if (wishList.SelectedItems.Count == 1)
            {
                TreeAccordionMenuItemViewModel selectedProduct =
                    wishList.SelectedItem as TreeAccordionMenuItemViewModel;

                // IDs are compared by their string form. Example: A and B are buffered, the user
                // presses on B, and the list now shows only B; B is found, so the buffer keeps A
                // and B and the drag carries both. Pressing an unbuffered item without Ctrl
                // restarts the buffer from that item.
                TreeAccordionMenuItemViewModel itemFound = selectedItemz.Where(p => p.ID.ToString() == selectedProduct.ID.ToString()).FirstOrDefault();
                //Clear the existing items, only if the clicked item doesn't exist.
                if (itemFound == null && !isCtrlPressed)
                {
                    selectedItemz.Clear();
                }
            }

            //Gather the selected items from the list view and add all of them to our internal collection.
            foreach (TreeAccordionMenuItemViewModel product in wishList.SelectedItems)
            {
                // Contains skips entries already buffered, so repeated moves add no duplicates.
                if (product != null
                    && !selectedItemz.Contains(product))
                {
                    selectedItemz.Add(product);
                }
            }

            // Writing the buffer back reselects items that the click had deselected in the list.
            updateSelectedItems(wishList, selectedItemz);
        }

        /// <summary>
        /// Update the selected items in the wish list
        /// </summary>
        /// <param name="listV"></param>
        /// <param name="selectedItemz"></param>
        private void updateSelectedItems(ListView listV,
            List<TreeAccordionMenuItemViewModel> selectedItemz)
        {
            // The list's selection is replaced wholesale, so afterwards it matches the buffer
            // exactly.
            listV.SelectedItems.Clear();

            foreach (TreeAccordionMenuItemViewModel selectedProduct in selectedItemz)
            {
                listV.SelectedItems.Add(selectedProduct);
            }
        }

        private void treeView1_KeyDown(object sender, KeyEventArgs e)
        {
            RadTreeView tree = sender as RadTreeView;
            if (tree == null || (tree != null && tree.SelectedItems == null))
            {
                return;
            }
            if (e.Key.Equals(Key.Delete))
            {
                // Runs from the last index down, so that if a deletion drops an item from
                // SelectedItems, the indices still to visit stay valid; entries of other types are
                // skipped.
                for (int i=tree.SelectedItems.Count - 1; i >= 0 ; i--)
                {
                    if (tree.SelectedItems[i] is TreeAccordionMenuItemViewModel)
                    {
                        (tree.SelectedItems[i] as TreeAccordionMenuItemViewModel).DeleteThisCommand.Execute(null);
                       
                    }
                }
            }
        }

        /// <summary>
        /// When the button is released without a drag, the buffer becomes exactly the list's
        /// current selection, dropping anything kept over from the press.
        /// </summary>
        private void listView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ListView wishList = sender as ListView;
            if (wishList == null)
            {
                return;
            }

            //Collect the selected items.
            selectedItemz.Clear();
            foreach (TreeAccordionMenuItemViewModel product in wishList.SelectedItems)
            {
                if (product != null
                    && !selectedItemz.Contains(product))
                {
                    selectedItemz.Add(product);
                }
            }
           
            updateSelectedItems(wishList,selectedItemz);
        }

        private void listView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListView wishList = sender as ListView;
            if (wishList == null)
            {
                return;
            }

            //Subscribe to preview mouse move event that the single click event could be handled properly.
            wishList.PreviewMouseMove += listView_PreviewMouseMove;
        }

        private void listView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.LeftCtrl) || e.Key.Equals(Key.RightCtrl))
            {
                isCtrlPressed = true;
            }
        }

        private void listView_KeyUp(object sender, KeyEventArgs e)
        {
            isCtrlPressed = false;
        }
    }
}
