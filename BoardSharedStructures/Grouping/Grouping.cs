/*
 * Keeps a two-level list of groups and their items and turns it into the flat list of rows a tree
 * list view shows. GroupsObservableDataModel watches its own collection of groups and, through
 * subscriptions it adds and removes, each group's collection of items; any change in either
 * rebuilds the flat list. Rows are cached per data object, so a group's expanded state survives
 * each rebuild, and each row calls back to rebuild the list when it is expanded or collapsed.
 * GroupContainer holds that model and finds items across its groups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace BoardSharedStructures.Grouping
{
    /// <summary>Something a grouped list shows: a group or one of its items.</summary>
    public interface IItem { }

    public interface IIdxItem : IItem
    {
        int Idx { get; }
    }

    public interface ITreeListViewItem { }

    public interface IGroup : IItem
    {
        string Description { get; set; }
    }

    /// <summary>One level of a grouped list: the groups of a container, or the items of a group.</summary>
    public interface IObservableDataModel
    {
        IList ObservableCollection { get; }

        int Count { get; }
    }

    public class AdvancedObservableDataModel<T> : IObservableDataModel
    {
        private readonly ObservableCollection<T> _items = new ObservableCollection<T>();

        public ObservableCollection<T> ObservableDataModel
        {
            get { return _items; }
        }

        public IList ObservableCollection
        {
            get { return _items; }
        }

        public int Count
        {
            get { return _items.Count; }
        }
    }

    /// <summary>A row of the flat list that a tree list view shows: a group, or an item under its group.</summary>
    public interface ITreeListViewItemContainer : INotifyPropertyChanged
    {
        object Data { get; }

        /// <summary>The level the row's data is in: the groups for a group, its group's items for an item.</summary>
        IObservableDataModel Parent { get; }

        bool IsExpanded { get; set; }

        bool IsGroup { get; }
    }

    public class TreeListViewItemContainer : ITreeListViewItemContainer
    {
        private readonly Action _expandedChanged;
        /// <summary>
        /// Rows start expanded, so a new group shows its items at once.
        /// </summary>
        private bool _isExpanded = true;

        public TreeListViewItemContainer(object data, IObservableDataModel parent, Action expandedChanged)
        {
            Data = data;
            Parent = parent;
            _expandedChanged = expandedChanged;
        }

        public object Data { get; private set; }

        public IObservableDataModel Parent { get; internal set; }

        public bool IsGroup
        {
            get { return Data is IGroup; }
        }

        public bool IsItem
        {
            get { return !IsGroup; }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                // Setting the same value returns early, so no event fires and the list is not
                // rebuilt.
                if (_isExpanded == value) return;
                _isExpanded = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsExpanded"));
                // The callback runs after the change event; from GroupsObservableDataModel it is
                // Flatten, which rebuilds the flat list with this row's items shown or hidden.
                _expandedChanged?.Invoke();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    public class Group<T> : IGroup, INotifyPropertyChanged where T : class, IItem
    {
        private string _description;

        public Group() : this(string.Empty) { }

        public Group(string description)
        {
            _description = description;
        }

        public string Description
        {
            get { return _description; }
            set
            {
                // The event fires on every set, even when the text is the same.
                _description = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Description"));
            }
        }

        public AdvancedObservableDataModel<T> AdvancedObservableDataModel { get; } = new AdvancedObservableDataModel<T>();

        /// <summary>The group's items.</summary>
        [System.Runtime.Serialization.IgnoreDataMember]
        public IList ObservableCollection
        {
            get { return AdvancedObservableDataModel.ObservableCollection; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public override string ToString()
        {
            return Description;
        }
    }

    /// <summary>The groups of a container, with the flat list of rows (each group, then its items while it is expanded) that a tree list view shows.</summary>
    public class GroupsObservableDataModel<T, G> : AdvancedObservableDataModel<G> where T : class, IItem where G : Group<T>
    {
        /// <summary>
        /// One row per group or item, keyed by its data object and reused across rebuilds, so
        /// IsExpanded is kept when the flat list is rebuilt.
        /// </summary>
        private readonly Dictionary<object, TreeListViewItemContainer> _rows = new Dictionary<object, TreeListViewItemContainer>();

        public GroupsObservableDataModel()
        {
            // Only the groups collection is watched here; each group's item collection is
            // subscribed to in GroupsChanged.
            ObservableDataModel.CollectionChanged += GroupsChanged;
        }

        public ObservableCollection<ITreeListViewItemContainer> ObservableFlatDataModel { get; } = new ObservableCollection<ITreeListViewItemContainer>();

        private void GroupsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Reset (such as Clear) carries no OldItems, so the groups that have rows are
            // unhooked instead.
            if (e.Action == NotifyCollectionChangedAction.Reset)
                foreach (var group in _rows.Keys.OfType<G>())
                    group.AdvancedObservableDataModel.ObservableDataModel.CollectionChanged -= ItemsChanged;
            // Removed groups stop triggering rebuilds; for a Move the same group is in both
            // OldItems and NewItems, so it is unhooked and hooked again and keeps a single
            // subscription.
            foreach (G group in e.OldItems ?? new G[0])
                group.AdvancedObservableDataModel.ObservableDataModel.CollectionChanged -= ItemsChanged;
            foreach (G group in e.NewItems ?? new G[0])
                group.AdvancedObservableDataModel.ObservableDataModel.CollectionChanged += ItemsChanged;
            // The flat list is rebuilt after every change to the groups.
            Flatten();
        }

        private void ItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Flatten();
        }

        private TreeListViewItemContainer Row(object data, IObservableDataModel parent)
        {
            TreeListViewItemContainer row;
            // An existing row is reused; Parent is set each time because an item may now sit in
            // another group's collection.
            if (!_rows.TryGetValue(data, out row))
                _rows[data] = row = new TreeListViewItemContainer(data, parent, Flatten);
            row.Parent = parent;
            return row;
        }

        private void Flatten()
        {
            // The whole flat list is rebuilt: for groups A (items a1, a2, expanded) and B (item
            // b1, collapsed) it becomes A, a1, a2, B.
            ObservableFlatDataModel.Clear();
            foreach (var group in ObservableDataModel)
            {
                var row = Row(group, this);
                ObservableFlatDataModel.Add(row);
                if (row.IsExpanded)
                    foreach (var item in group.AdvancedObservableDataModel.ObservableDataModel)
                        ObservableFlatDataModel.Add(Row(item, group.AdvancedObservableDataModel));
            }
        }

        /// <summary>Moves a dragged group to the place of the group shown at the destination row (the destination's own group when it is an item).</summary>
        public void Move(ITreeListViewItemContainer source, ITreeListViewItemContainer destination, bool destinationIsGroup)
        {
            var group = source.Data as G;
            // For an item row the target is the group holding it; an item row whose data is not a
            // T, or that no group holds, gives null and nothing moves.
            var target = destinationIsGroup ? destination.Data as G : ObservableDataModel.FirstOrDefault(g => g.AdvancedObservableDataModel.ObservableDataModel.Contains(destination.Data as T));
            if (group == null || target == null || group == target) return;
            // ObservableCollection.Move takes the group out and inserts it at the target's index:
            // in [A, B, C], moving A onto C gives [B, C, A], and C onto A gives [C, A, B]. The
            // change then reaches GroupsChanged, which rebuilds the rows.
            ObservableDataModel.Move(ObservableDataModel.IndexOf(group), ObservableDataModel.IndexOf(target));
        }
    }

    public class GroupContainer<T, G> where T : class, IItem where G : Group<T>
    {
        public GroupsObservableDataModel<T, G> AdvancedObservableDataModel { get; } = new GroupsObservableDataModel<T, G>();

        /// <summary>The group that holds the item; null when none does.</summary>
        public G GetGroup(T item)
        {
            // Groups are searched in order, so an item held by two groups gives the first of them.
            return AdvancedObservableDataModel.ObservableDataModel.FirstOrDefault(g => g.AdvancedObservableDataModel.ObservableDataModel.Contains(item));
        }

        /// <summary>Every item, group by group.</summary>
        [System.Runtime.Serialization.IgnoreDataMember]
        public List<T> ItemList
        {
            // A new list on each call, built from the groups in order and each group's items in
            // order; later changes to the groups do not show in it.
            get { return AdvancedObservableDataModel.ObservableDataModel.SelectMany(g => g.AdvancedObservableDataModel.ObservableDataModel).ToList(); }
        }
    }
}
