/*
 * A grouped, editable tree list view whose routed commands add, insert, delete and reorder items
 * and groups in a GroupContainer taken from DataContext, while keeping a per-item record of
 * pending database actions. Each Execute handler is static, registered once per closed generic
 * type, and casts the sender back to this control; when grouping is disabled it shows a read-only
 * warning instead. Item additions, deletions and binding edits feed ItemAdded, ItemDeleted and
 * ItemEdited, which merge into ItemsChangedList, and that list is emptied whenever ItemsSource
 * changes. Item inserts, deletes and drags raise TreeListViewUpdated, with inserts and deletes
 * raising their own item event first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using BoardSharedStructures.Grouping;
using BoardUtilities;
using BoardUtilities.Globalization;

namespace TelriVio.TreeListView {
    /// <summary>
    /// TreeListViewControl
    /// </summary>
    public class TreeListViewControl<Item, ItemGroup, ItemPlaceHolder> : TelriVio.TreeListView.TreeListView
                                                                         where Item : class, BoardSharedStructures.Grouping.IItem
                                                                         where ItemGroup : Group<Item>
                                                                         where ItemPlaceHolder : Item {

        //  Events
        #region Events
        private ItemDeletedEventHandler<Item> m_ItemDeletedEvent;
        /// <summary>
        /// Subscribers are added and removed with a lock-free retry loop: the handler list is read,
        /// combined with or stripped of the delegate, and swapped in by CompareExchange only if the
        /// field still holds the value read; if another thread changed it meanwhile, the loop
        /// repeats with the newer list.
        /// </summary>
        public event ItemDeletedEventHandler<Item> ItemDeletedEvent {
            add {
                ItemDeletedEventHandler<Item> eventHandler;
                // CompareExchange returns the field's prior value into currentValue, so the loop
                // ends once the swap found the field unchanged.
                ItemDeletedEventHandler<Item> currentValue = m_ItemDeletedEvent;
                do {
                    eventHandler = currentValue;
                    ItemDeletedEventHandler<Item> newValue = (ItemDeletedEventHandler<Item>)Delegate.Combine(eventHandler, value);
                    currentValue = System.Threading.Interlocked.CompareExchange(ref m_ItemDeletedEvent, newValue, eventHandler);
                }
                while (currentValue != eventHandler);
            }
            remove {
                ItemDeletedEventHandler<Item> eventHandler;
                ItemDeletedEventHandler<Item> currentValue = m_ItemDeletedEvent;
                do {
                    eventHandler = currentValue;
                    ItemDeletedEventHandler<Item> newValue = (ItemDeletedEventHandler<Item>)Delegate.Remove(eventHandler, value);
                    currentValue = System.Threading.Interlocked.CompareExchange(ref m_ItemDeletedEvent, newValue, eventHandler);
                }
                while (currentValue != eventHandler);
            }
        }

        private ItemDeletedEventHandler<Item> m_ItemInsertedEvent;
        /// <summary>
        /// Uses the same delegate type and lock-free accessors as ItemDeletedEvent; it is raised by
        /// NotifyItemInserted after a placeholder is inserted or appended.
        /// </summary>
        public event ItemDeletedEventHandler<Item> ItemInsertedEvent {
            add {
                ItemDeletedEventHandler<Item> eventHandler;
                ItemDeletedEventHandler<Item> currentValue = m_ItemInsertedEvent;
                do {
                    eventHandler = currentValue;
                    ItemDeletedEventHandler<Item> newValue = (ItemDeletedEventHandler<Item>)Delegate.Combine(eventHandler, value);
                    currentValue = System.Threading.Interlocked.CompareExchange(ref m_ItemInsertedEvent, newValue, eventHandler);
                }
                while (currentValue != eventHandler);
            }
            remove {
                ItemDeletedEventHandler<Item> eventHandler;
                ItemDeletedEventHandler<Item> currentValue = m_ItemInsertedEvent;
                do {
                    eventHandler = currentValue;
                    ItemDeletedEventHandler<Item> newValue = (ItemDeletedEventHandler<Item>)Delegate.Remove(eventHandler, value);
                    currentValue = System.Threading.Interlocked.CompareExchange(ref m_ItemInsertedEvent, newValue, eventHandler);
                }
                while (currentValue != eventHandler);
            }
        }

        private RoutedEventHandler m_TreeListViewUpdated;
        /// <summary>
        /// Raised after each item insert, delete or item drag handled here, with this control as
        /// sender and a fresh RoutedEventArgs; uses the same compare-and-swap accessors.
        /// </summary>
        public event RoutedEventHandler TreeListViewUpdated {
            add {
                var eventHandler = this.m_TreeListViewUpdated;
                RoutedEventHandler currentValue;
                do {
                    currentValue = eventHandler;
                    RoutedEventHandler value2 = (RoutedEventHandler)Delegate.Combine(currentValue, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.m_TreeListViewUpdated, value2, currentValue);
                } while (eventHandler != currentValue);
            }
            remove {
                var eventHandler = this.m_TreeListViewUpdated;
                RoutedEventHandler currentValue;
                do {
                    currentValue = eventHandler;
                    RoutedEventHandler value2 = (RoutedEventHandler)Delegate.Remove(currentValue, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.m_TreeListViewUpdated, value2, currentValue);
                } while (eventHandler != currentValue);
            }
        }
        #endregion

        #region Notifications
        private void NotifyItemDeleted(Item item) {
            // Copying the field into a local before the null check means a concurrent unsubscribe
            // cannot leave a null delegate to be invoked. The general update event follows whether
            // or not anyone listens for deletions.
            ItemDeletedEventHandler<Item> itemChanged = this.m_ItemDeletedEvent;
            if (itemChanged != null) {
                var args = new ItemChangedEventArgs<Item>(item);
                itemChanged(this, args);
            }

            this.NotifyTreeListViewUpdated();
        }

        private void NotifyTreeListViewUpdated() {
            var treeListViewUpdated = this.m_TreeListViewUpdated;
            if (treeListViewUpdated != null) {
                var eventArgs = new RoutedEventArgs();
                treeListViewUpdated(this, eventArgs);
            }
        }

        /// <summary>
        /// Same pattern as NotifyItemDeleted, raising ItemInsertedEvent and then
        /// TreeListViewUpdated.
        /// </summary>
        private void NotifyItemInserted(Item item) {
            ItemDeletedEventHandler<Item> itemChanged = this.m_ItemInsertedEvent;
            if (itemChanged != null) {
                var args = new ItemChangedEventArgs<Item>(item);
                itemChanged(this, args);
            }

            this.NotifyTreeListViewUpdated();
        }
        #endregion

        //  Commands
        #region Command Handlers
        public static void OnExpandAllExecute(object sender, ExecutedRoutedEventArgs e) {
            // The class binding hands over the control it was registered on as sender. Every entry
            // of Items is cast to TreeListViewItemContainer and has IsExpanded set.
            var treeListView = (TreeListViewControl<Item, ItemGroup, ItemPlaceHolder>)sender;
            e.Handled = true;
            if (treeListView.IsGroupingEnabled) {
                for (int i = 0; i < treeListView.Items.Count; i++) {
                    ((TreeListViewItemContainer)treeListView.Items[i]).IsExpanded = true;
                }
            }
            else {
                ShowReadOnlyMessageBox();
            }
        }

        /// <summary>
        /// Always enabled; the disabled-grouping case is handled inside the Execute handler by
        /// showing a warning.
        /// </summary>
        public static void OnExpandAllCanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }

        public static void OnCollapseAllExecute(object sender, ExecutedRoutedEventArgs e) {
            // Mirror of OnExpandAllExecute, clearing IsExpanded on every entry.
            var treeListView = (TreeListViewControl<Item, ItemGroup, ItemPlaceHolder>)sender;
            e.Handled = true;
            if (treeListView.IsGroupingEnabled) {
                for (int i = 0; i < treeListView.Items.Count; i++) {
                    ((TreeListViewItemContainer)treeListView.Items[i]).IsExpanded = false;
                }
            }
            else {
                ShowReadOnlyMessageBox();
            }
        }

        public static void OnCollapseAllCanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }

        public static void OnInsertGroupExecute(object sender, ExecutedRoutedEventArgs e) {
            var treeListView = (TreeListViewControl<Item, ItemGroup, ItemPlaceHolder>)sender;
            e.Handled = true;

            if (treeListView.IsGroupingEnabled) {
                // The parameter decides placement: the whole container appends a group titled with
                // the plain "New Group" text and scrolls to it, while a group parameter gets a
                // numbered title and is placed right after that group.
                if (e.Parameter is GroupContainer<Item, ItemGroup>) {
                    var newGroup = (ItemGroup)Activator.CreateInstance(typeof(ItemGroup));
                    newGroup.Description = Localize.Me("New Group");

                    treeListView.GroupContainer.AdvancedObservableDataModel.ObservableDataModel.Add(newGroup);
                    treeListView.ScrollGroupIntoView(newGroup);
                    return;
                }

                if (e.Parameter is ItemGroup) {
                    int groupNumber = 1;
                    bool unique = false;

                    // Each pass scans all groups and bumps the number on every title equal to "New
                    // Group {n}" for the current n; passes repeat until one finds no match.
                    // Example: titles "New Group 2" then "New Group 1": pass one matches 1 and
                    // moves to 2, pass two matches 2 and moves to 3, pass three matches nothing,
                    // giving "New Group 3".
                    while (!unique) {
                        bool match = false;

                        foreach (ItemGroup group in treeListView.GroupContainer.AdvancedObservableDataModel.ObservableDataModel) {
                            if (group.Description == string.Format(Localize.Me("New Group {0}"), groupNumber)) {
                                groupNumber += 1;
                                match = true;
                            }
                        }

                        if (!match) {
                            unique = true; // a unique group number was generated
                        }
                    }

                    var newGroup = (ItemGroup)Activator.CreateInstance(typeof(ItemGroup));
                    newGroup.Description = string.Format(Localize.Me("New Group {0}"), groupNumber);

                    // With three groups and the parameter at index 2 the new group is appended;
                    // with the parameter at index 0 it is inserted at index 1.
                    int indexOfParentGroup = treeListView.GroupContainer.AdvancedObservableDataModel.ObservableDataModel.IndexOf((ItemGroup)e.Parameter);
                    if (indexOfParentGroup == treeListView.GroupContainer.AdvancedObservableDataModel.ObservableDataModel.Count - 1) {
                        // The parent group is last so add the new group at the end
                        treeListView.GroupContainer.AdvancedObservableDataModel.ObservableDataModel.Add(newGroup);
                    }
                    else {
                        // Otherwise insert the new group right after the parent group
                        treeListView.GroupContainer.AdvancedObservableDataModel.ObservableDataModel.Insert(indexOfParentGroup + 1, newGroup);
                    }
                }
            }
            else {
                ShowReadOnlyMessageBox();
            }
        }

        public static void OnInsertGroupCanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }

        public static void OnInsertItemExecute(object sender, ExecutedRoutedEventArgs e) {
            var treeListView = (TreeListViewControl<Item, ItemGroup, ItemPlaceHolder>)sender;
            e.Handled = true;

            if (treeListView.IsGroupingEnabled) {
                // The parameter is the item the placeholder should follow; its owning group is
                // looked up through the container.
                var item = (Item)e.Parameter;                
                ItemGroup group = treeListView.GroupContainer.GetGroup(item);

                // A new ItemPlaceHolder is built through its parameterless constructor and stored
                // as an Item; it lands directly after the target, so an item at index 2 gets the
                // placeholder at index 3.
                var placeHolder = (Item)((ItemPlaceHolder)Activator.CreateInstance(typeof(ItemPlaceHolder)));
                group.AdvancedObservableDataModel.ObservableDataModel.Insert(group.AdvancedObservableDataModel.ObservableDataModel.IndexOf(item) + 1, placeHolder);

                // Recording the Add before raising ItemInsertedEvent means handlers already find
                // the placeholder in ItemsChangedList.
                treeListView.ItemAdded(placeHolder);
                treeListView.NotifyItemInserted(placeHolder);
            }
            else {
                ShowReadOnlyMessageBox();
            }
        }

        public static void OnDeleteItemExecute(object sender, ExecutedRoutedEventArgs e) {
            // Confirmation comes before anything else; answering No returns without marking the
            // command handled.
            MessageBoxResult result = BoardMessageBox.Show("Are you sure you want to delete this item?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result != MessageBoxResult.Yes) {
                return;
            }
            var treeListView = (TreeListViewControl<Item, ItemGroup, ItemPlaceHolder>)sender;
            e.Handled = true;

            if (treeListView.IsGroupingEnabled) {
                var selectedItem = (Item)e.Parameter;
                ItemGroup itemGroup = treeListView.GroupContainer.GetGroup(selectedItem);

                // The item leaves its group's collection first, then ItemDeleted folds the
                // deletion into ItemsChangedList, then listeners are told.
                itemGroup.AdvancedObservableDataModel.ObservableDataModel.Remove(selectedItem);

                treeListView.ItemDeleted(selectedItem);
                treeListView.NotifyItemDeleted(selectedItem);
            }
            else {
                ShowReadOnlyMessageBox();
            }
        }

        public static void OnDeleteGroupExecute(object sender, ExecutedRoutedEventArgs e) {
            var treeListView = (TreeListViewControl<Item, ItemGroup, ItemPlaceHolder>)sender;
            e.Handled = true;

            if (treeListView.IsGroupingEnabled) {
                var itemGroup = (ItemGroup)e.Parameter;

                // Only an empty group may be removed, and only while at least one other group
                // remains; the last empty group is kept without any message. No entry in
                // ItemsChangedList and no update event follow a group removal.
                if (itemGroup.AdvancedObservableDataModel.Count == 0) {
                    if (treeListView.GroupContainer.AdvancedObservableDataModel.Count > 1) {
                        treeListView.GroupContainer.AdvancedObservableDataModel.ObservableDataModel.Remove(itemGroup);
                    }
                }
                else {
                    BoardMessageBox.Show("The group must be empty.", "Delete Group", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            else {
                ShowReadOnlyMessageBox();
            }
        }

        public static void OnAddItemExecute(object sender, ExecutedRoutedEventArgs e) {
            var treeListView = (TreeListViewControl<Item, ItemGroup, ItemPlaceHolder>)sender;
            e.Handled = true;

            if (treeListView.IsGroupingEnabled) {
                // Here the parameter is the group itself, and the placeholder is appended at its
                // end rather than after a chosen item.
                var itemGroup = (ItemGroup)e.Parameter;

                var placeHolder = (Item)((ItemPlaceHolder)Activator.CreateInstance(typeof(ItemPlaceHolder)));
                itemGroup.AdvancedObservableDataModel.ObservableDataModel.Add(placeHolder);

                treeListView.ItemAdded(placeHolder);
                treeListView.NotifyItemInserted(placeHolder);
            }
            else {
                ShowReadOnlyMessageBox();
            }
        }

        public static void OnButtonAddItemExecute(object sender, ExecutedRoutedEventArgs e) {
            var treeListView = (TreeListViewControl<Item, ItemGroup, ItemPlaceHolder>)sender;
            e.Handled = true;

            if (treeListView.IsGroupingEnabled) {
                // This variant always targets the first group, so at least one group must exist;
                // it also scrolls the new placeholder into view before notifying.
                ItemGroup itemGroup = treeListView.GroupContainer.AdvancedObservableDataModel.ObservableDataModel[0];

                var placeHolder = (Item)((ItemPlaceHolder)Activator.CreateInstance(typeof(ItemPlaceHolder)));
                itemGroup.AdvancedObservableDataModel.ObservableDataModel.Add(placeHolder);

                treeListView.ItemAdded(placeHolder);
                treeListView.ScrollItemIntoView(placeHolder);
                treeListView.NotifyItemInserted(placeHolder);
            }
            else {
                ShowReadOnlyMessageBox();
            }
        }
        #endregion

        #region Item Changes
        /// <summary>
        /// An item already present keeps its earlier action, so re-adding does not overwrite a
        /// pending Delete or Save.
        /// </summary>
        protected virtual void ItemAdded(Item item) {
            if (this.ItemsChangedList.ContainsKey(item)) {
                // The control has not cleared from the past use
                return;
            }
            this.ItemsChangedList.Add(item, DBActionEnum.Add);
        }

        /// <summary>
        /// Merges a deletion into the pending actions: an absent item becomes Delete, a pending Add
        /// cancels out and the entry is dropped, and any other pending action is replaced by
        /// Delete. Example: add then delete leaves no entry; edit (Save) then delete leaves Delete.
        /// </summary>
        private void ItemDeleted(Item item) {
            if (!this.ItemsChangedList.ContainsKey(item)) {
                this.ItemsChangedList.Add(item, DBActionEnum.Delete);
            }
            else if (this.ItemsChangedList[item] == DBActionEnum.Add) {
                // If it was added and it has been deleted then it doesn't need to be stored
                this.ItemsChangedList.Remove(item);
            }
            else {
                this.ItemsChangedList[item] = DBActionEnum.Delete;
            }
        }

        protected virtual void ItemEdited(Item item) {
            // Edits are recorded as Save only for items with no pending action, so a new item
            // stays Add and a deleted one stays Delete.
            if (!this.ItemsChangedList.ContainsKey(item)) {
                this.ItemsChangedList.Add(item, DBActionEnum.Save);
            }
        }
        #endregion

        #region Properties
        public GroupContainer<Item, ItemGroup> GroupContainer {
            get {
                // Reads the container straight from DataContext on every access; a DataContext of
                // another type makes the cast throw.
                return (GroupContainer<Item, ItemGroup>)this.DataContext;
            }
        }

        /// <summary>
        /// Pending database action per item, created lazily on first access and emptied in
        /// OnItemsSourceChanged.
        /// </summary>
        public Dictionary<Item, DBActionEnum> ItemsChangedList {
            get {
                if (this.m_itemsChangedList == null) {
                    this.m_itemsChangedList = new Dictionary<Item, DBActionEnum>();
                }
                return this.m_itemsChangedList;
            }
        } private Dictionary<Item, DBActionEnum> m_itemsChangedList;
        #endregion

        #region Command Bindings

        /// <summary>
        /// Called from every constructor; the class bindings are registered only on the first call
        /// for each closed type.
        /// </summary>
        protected static void InitializeCommands() {
            if (s_commandsInitialized) {
                return;
            }
            s_commandsInitialized = true;
            var insertItemCommandBinding = new CommandBinding(
                TreeListViewCommands.InsertItemCommand,
                OnInsertItemExecute);

            // Only insert-group, expand-all and collapse-all get explicit CanExecute handlers,
            // each of which returns true.
            var insertGroupCommandBinding = new CommandBinding(
                TreeListViewCommands.InsertGroupCommand,
                OnInsertGroupExecute,
                OnInsertGroupCanExecute);

            var deleteGroupCommandBinding = new CommandBinding(
                TreeListViewCommands.DeleteGroupCommand,
                OnDeleteGroupExecute);

            var deleteItemCommandBinding = new CommandBinding(
                TreeListViewCommands.DeleteItemCommand,
                OnDeleteItemExecute);

            var addItemCommandBinding = new CommandBinding(
                TreeListViewCommands.AddItemCommand,
                OnAddItemExecute);

            var buttonAddItemCommandBinding = new CommandBinding(
                TreeListViewCommands.ButtonAddItemCommand,
                OnButtonAddItemExecute);

            var expandAllCommandBinding = new CommandBinding(
                TreeListViewCommands.ExpandAllGroupsCommand,
                OnExpandAllExecute,
                OnExpandAllCanExecute);

            var collapseAllCommandBinding = new CommandBinding(
                TreeListViewCommands.CollapseAllGroupsCommand,
                OnCollapseAllExecute,
                OnCollapseAllCanExecute);

            // Class bindings apply to every instance of this closed type, which is why the
            // handlers are static and take the control from sender.
            CommandManager.RegisterClassCommandBinding(typeof(TreeListViewControl<Item, ItemGroup, ItemPlaceHolder>), insertItemCommandBinding);
            CommandManager.RegisterClassCommandBinding(typeof(TreeListViewControl<Item, ItemGroup, ItemPlaceHolder>), insertGroupCommandBinding);
            CommandManager.RegisterClassCommandBinding(typeof(TreeListViewControl<Item, ItemGroup, ItemPlaceHolder>), deleteGroupCommandBinding);
            CommandManager.RegisterClassCommandBinding(typeof(TreeListViewControl<Item, ItemGroup, ItemPlaceHolder>), deleteItemCommandBinding);
            CommandManager.RegisterClassCommandBinding(typeof(TreeListViewControl<Item, ItemGroup, ItemPlaceHolder>), addItemCommandBinding);
            CommandManager.RegisterClassCommandBinding(typeof(TreeListViewControl<Item, ItemGroup, ItemPlaceHolder>), buttonAddItemCommandBinding);
            CommandManager.RegisterClassCommandBinding(typeof(TreeListViewControl<Item, ItemGroup, ItemPlaceHolder>), expandAllCommandBinding);
            CommandManager.RegisterClassCommandBinding(typeof(TreeListViewControl<Item, ItemGroup, ItemPlaceHolder>), collapseAllCommandBinding);
        }
        #endregion

        #region DragDrop TemplateSelectors
        /// <summary>
        /// Default Constructor
        /// </summary>
        public TreeListViewControl() {
            // The template selector is set, commands are registered for this closed type, and
            // SourceUpdated is handled so binding writes count as edits; WPF raises SourceUpdated
            // only for bindings with NotifyOnSourceUpdated set.
            this.ItemTemplateSelector = new TreeViewItemTemplateSelector();
            InitializeCommands();
            this.AddHandler(Binding.SourceUpdatedEvent, new EventHandler<DataTransferEventArgs>(this.OnSourceUpdated));
            // The drag manager is bound to this control; its IsEnabled is refreshed from
            // CanEditGroups in OnRender.
            m_DragMgr = new ListViewDragDropManager<ItemGroup, Item, ItemPlaceHolder, TreeListViewItemContainer>(this);
        }

        /// <summary>
        /// Used if an Item is edited and needs to be added to the saved changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnSourceUpdated(object sender, DataTransferEventArgs args) {
            // The binding expression is looked up on the event's original source for the property
            // that was written, and only when its data item is an Item is that item passed to
            // ItemEdited.
            if (sender is FrameworkElement) {
                var element = (FrameworkElement)args.OriginalSource;
                BindingExpression bindingExpression = element.GetBindingExpression(args.Property);

                if (bindingExpression.DataItem is Item) {
                    var item = (Item)bindingExpression.DataItem;
                    ItemEdited(item);
                }
            }
        }


        protected virtual void ExecuteDragDropAction(IList<Item> source, IList<Item> destination, int sourceIndex, int destinationIndex) {
            // The item is removed by value first and destinationIndex is applied to the
            // destination after that removal; an index at or beyond the destination count appends.
            // Example: destination count 3 and index 3 gives Add at the end.
            Item prev = source[sourceIndex];
            source.Remove(prev);
            if (destinationIndex < destination.Count) {
                destination.Insert(destinationIndex, prev);
            }
            else {
                destination.Add(prev);
            }

            this.NotifyTreeListViewUpdated();
        }

        /// <summary>
        /// Allows the user to drag and drop an item throughout the TreeView
        /// </summary>
        /// <param name="source">Item being dragged</param>
        /// <param name="destination">Item that takes spot of dragged item</param>
        public override void DoDragAndDrop(object source, object destination) {
            // Both arguments must be containers present in the group container's flat model;
            // anything else returns silently.
            if (IsGroupingEnabled) {
                if ((!(source is ITreeListViewItemContainer)) || (!(destination is ITreeListViewItemContainer))) {
                    return;
                }

                var groupContainer = GroupContainer;

                if (groupContainer == null) {
                    return;
                }

                // Destination and source have to be contained in the group container
                if (!groupContainer.AdvancedObservableDataModel.ObservableFlatDataModel.Contains((ITreeListViewItemContainer)source)) {
                    return;
                }
                if (!groupContainer.AdvancedObservableDataModel.ObservableFlatDataModel.Contains((ITreeListViewItemContainer)destination)) {
                    return;
                }

                //  Group over Group
                if (((ITreeListViewItemContainer)source).Data is ItemGroup) {
                    if (((ITreeListViewItemContainer)destination).Data is ItemGroup) {
                        groupContainer.AdvancedObservableDataModel.Move((ITreeListViewItemContainer)source, (ITreeListViewItemContainer)destination, true);
                    }
                    else if (((ITreeListViewItemContainer)destination).Data is Item) {
                        groupContainer.AdvancedObservableDataModel.Move((ITreeListViewItemContainer)source, (ITreeListViewItemContainer)destination, false);
                    }
                }
                    //  Item over Group
                else if (((ITreeListViewItemContainer)source).Data is Item) {
                    // A parent collection that is not an IList<Item> yields null here and ends the
                    // drop further down.
                    IList<Item> sourceList = ((ITreeListViewItemContainer)source).Parent.ObservableCollection as IList<Item>;

                    IList<Item> destinationList;
                    int destinationIndex = -1;

                    if (((ITreeListViewItemContainer)destination).Data is ItemGroup) {
                        var destinationGroup = (ItemGroup)((ITreeListViewItemContainer)destination).Data;
                        destinationList = destinationGroup.AdvancedObservableDataModel.ObservableDataModel;
                        // Dropping on a group header targets the end of that group's list.
                        destinationIndex = destinationList.Count;
                    }
                    else if (((ITreeListViewItemContainer)destination).Data is Item) {
                        destinationList = ((ITreeListViewItemContainer)destination).Parent.ObservableCollection as IList<Item>;

                        if (destinationList != null) {
                            destinationIndex = destinationList.IndexOf(((ITreeListViewItemContainer)destination).Data as Item);

                            // Since the item can be placed on top / bottom half of the item, if the 
                            // source is after the desination and the item is in a different group then the 
                            // bottom half offset needs to be added
                            if (destinationIndex + 1 == destinationList.Count && sourceList != destinationList) {
                                // Example: source in another group and a destination list of 4
                                // with the target at index 3: the index becomes 4 and the item is
                                // appended; with the target at index 2 it stays 2 and the item
                                // goes before the target.
                                destinationIndex = destinationIndex + 1;
                            }
                        }
                    }
                    else {
                        return;
                    }

                    if (sourceList == null || destinationList == null) {
                        return;
                    }

                    int sourceIndex = sourceList.IndexOf(((ITreeListViewItemContainer)source).Data as Item);

                    //  Desination or source can't be found
                    if (sourceIndex < 0 || destinationIndex < 0) {
                        return;
                    }
                    //  Source is the same as the destination
                    if (sourceList == destinationList && sourceIndex == destinationIndex) {
                        return;
                    }

                    // Only item moves reach ExecuteDragDropAction, which subclasses may override
                    // and which raises TreeListViewUpdated.
                    this.ExecuteDragDropAction(sourceList, destinationList, sourceIndex, destinationIndex);
                }
            }
            else {
                ShowReadOnlyMessageBox();
            }
        }

        private static void ShowReadOnlyMessageBox() {
            // Shared warning for every command or drag attempted while grouping is disabled.
            BoardMessageBox.Show("Grouping structure is read-only", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        #endregion

        #region Scroll methods
        public void ScrollItemIntoView(Item item) {
            // Searches the displayed containers for the one holding this item and scrolls to the
            // first match; nothing happens if none holds it.
            foreach (TreeListViewItemContainer groupItem in this.Items) {
                if (groupItem.Data == item) {
                    this.ScrollIntoView(groupItem);
                    break;
                }
            }
        }

        public void ScrollGroupIntoView(ItemGroup group) {
            // Same search as ScrollItemIntoView, matching a group instead of an item.
            foreach (TreeListViewItemContainer groupItem in this.Items) {
                if (groupItem.Data == group) {
                    this.ScrollIntoView(groupItem);
                    break;
                }
            }
        }
        #endregion

        #region Drag Drop methods
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue) {
            // Pending actions belong to the previous source, so they are dropped before the base
            // class switches to the new one.
            this.ItemsChangedList.Clear();
            base.OnItemsSourceChanged(oldValue, newValue);
        }

        protected override void OnRender(DrawingContext drawingContext) {
            // Drag-and-drop follows CanEditGroups, re-read on every render.
            m_DragMgr.IsEnabled = CanEditGroups;
            base.OnRender(drawingContext);
        }

        #endregion

        private ListViewDragDropManager<ItemGroup, Item, ItemPlaceHolder, TreeListViewItemContainer> m_DragMgr;

        /// <summary>
        /// Static fields of a generic class exist once per closed type, so each instantiation
        /// registers its own class bindings.
        /// </summary>
        private static bool s_commandsInitialized;
    }
}
