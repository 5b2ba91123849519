/*
 * Holds small shared pieces of the model: a serializable path that names the less, more and
 * implicit entities of a relation to normalize, a user selection built from an entity, a comparer
 * that orders entities by index, and an abstract list base. That base reads its items one at a
 * time through the abstract indexer and Count, and routes the non-generic IList and ICollection
 * members to the generic abstract ones.
 */
using System;
using System.Collections.Generic;

namespace BoardSharedStructures
{
    /// <summary>A relation to normalize: the links of the less entity to the more one, derived through the implicit (intermediate) entity.</summary>
    [Serializable]
    public class NormalizationPath
    {
        /// <summary>
        /// Leaves every index at 0 and CanExec false.
        /// </summary>
        public NormalizationPath() { }

        public NormalizationPath(int lessEntityIdx, int moreEntityIdx, int implicitIdx, bool canExec)
        {
            LessEntityIdx = lessEntityIdx;
            MoreEntityIdx = moreEntityIdx;
            ImplicitIdx = implicitIdx;
            CanExec = canExec;
        }

        public int LessEntityIdx { get; set; }
        public int MoreEntityIdx { get; set; }
        public int ImplicitIdx { get; set; }
        /// <summary>Whether the normalization runs this path.</summary>
        public bool CanExec { get; set; }
    }

    public partial class UserSelection
    {
        /// <summary>
        /// Takes only the entity's Idx and passes it, with the mode, to the index-based
        /// constructor.
        /// </summary>
        public UserSelection(BoardSilverlightSharedStructures.IEntity entity, UserSelectionMode mode) : this(entity.Idx, mode) { }
    }
}

namespace BoardSharedStructures.Utilities.Comparator
{
    /// <summary>Orders entities by index.</summary>
    public class EntityIdxComparer : IComparer<Entity>
    {
        public int Compare(Entity x, Entity y)
        {
            // Ascending, so an entity with Idx 3 sorts before one with Idx 7; equal indices give
            // 0.
            return x.Idx.CompareTo(y.Idx);
        }
    }
}

namespace BoardUtilities
{
    /// <summary>
    /// A list whose items are read one by one through its indexer (a list control asks only for the rows it shows);
    /// it raises property changes for bindings.
    /// </summary>
    public abstract class BoardBindableAbstractList<T> : BoardBaseClasses.BoardBindableClass, IList<T>, System.Collections.IList
    {
        public abstract int Count { get; }
        public abstract T this[int index] { get; set; }
        public abstract int IndexOf(T item);
        public abstract void Insert(int index, T item);
        public abstract void RemoveAt(int index);
        public abstract void Add(T item);
        public abstract void Clear();
        public abstract bool Contains(T item);
        public abstract void CopyTo(T[] array, int arrayIndex);
        public abstract bool IsReadOnly { get; }
        public abstract bool Remove(T item);

        public IEnumerator<T> GetEnumerator()
        {
            // Count is read again on each step, so items come one by one through the indexer and
            // the loop follows any change in Count.
            for (int i = 0; i < Count; i++)
                yield return this[i];
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        object System.Collections.IList.this[int index]
        {
            get { return this[index]; }
            set { this[index] = (T)value; }
        }

        /// <summary>
        /// The non-generic view reports read-only and fixed size whatever the subclass returns for
        /// IsReadOnly, yet its Add, Insert and Remove still forward to the abstract members.
        /// </summary>
        bool System.Collections.IList.IsReadOnly { get { return true; } }
        bool System.Collections.IList.IsFixedSize { get { return true; } }
        int System.Collections.ICollection.Count { get { return Count; } }
        object System.Collections.ICollection.SyncRoot { get { return this; } }
        bool System.Collections.ICollection.IsSynchronized { get { return false; } }
        /// <summary>
        /// Returning Count - 1 as the new item's position holds only when Add appends at the end.
        /// </summary>
        int System.Collections.IList.Add(object value) { Add((T)value); return Count - 1; }
        /// <summary>
        /// A value that is not a T, null included, gives false here and -1 in IndexOf instead of a
        /// failed cast.
        /// </summary>
        bool System.Collections.IList.Contains(object value) { return value is T && IndexOf((T)value) >= 0; }
        int System.Collections.IList.IndexOf(object value) { return value is T ? IndexOf((T)value) : -1; }
        void System.Collections.IList.Insert(int index, object value) { Insert(index, (T)value); }
        void System.Collections.IList.Remove(object value) { Remove((T)value); }
        void System.Collections.IList.Clear() { Clear(); }
        void System.Collections.IList.RemoveAt(int index) { RemoveAt(index); }
        /// <summary>
        /// Copies through SetValue, so the array's element type only has to accept each item.
        /// </summary>
        void System.Collections.ICollection.CopyTo(Array array, int index)
        {
            for (int i = 0; i < Count; i++)
                array.SetValue(this[i], index + i);
        }
    }
}
