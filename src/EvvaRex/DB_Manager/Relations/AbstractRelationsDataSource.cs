/*
 * Base for read-only list adapters that pair elements of a less entity with elements of a more
 * entity. Relations are held as int arrays indexed by less-element index, with the related
 * more-element index as the value. The constructor keeps the initial array as the persistent copy,
 * clones it as the current, editable copy, and then calls the subclass's Init. SetRelations and
 * SetRelation edit only the current array, and every list-mutating member throws.
 */
using System.Collections.Generic;
using BoardSharedStructures;
using BoardUtilities;
using BoardUtilities.Globalization;

namespace EvvaRex.DB_Manager.Relations
{
    public abstract class AbstractRelationsDataSource<T> : BoardBindableAbstractList<KeyedItem<Element, T>>
    {
        /// <summary>
        /// Page size for subclasses that load relation rows from the server in chunks.
        /// </summary>
        protected const int _requestIncrement = 1000;

        protected RelationsControl _control;
        protected Entity _lessEntity;
        protected Entity _moreEntity;
        protected string _dbName;

        /// <summary>
        /// Null when no initial relations were given; SetRelations and SetRelation then throw
        /// NullReferenceException.
        /// </summary>
        protected int[] _currentRelations;
        public int[] CurrentRelations { get { return _currentRelations; } }
        protected int[] _persistentRelations;

        public AbstractRelationsDataSource(RelationsControl control, Entity lessEntity, Entity moreEntity, string dbName, int[] initialRelations)
        {
            _persistentRelations = initialRelations;
            _currentRelations = null;
            if (_persistentRelations != null)
            {
                // The array is cloned, so edits to the current copy leave the persistent one
                // unchanged.
                _currentRelations = (int[]) _persistentRelations.Clone();
            }

            _control = control;
            _lessEntity = lessEntity;
            _moreEntity = moreEntity;
            _dbName = dbName;
            // Init is called last, so it can rely on every field set above. It runs before the
            // body of the subclass constructor.
            this.Init();
        }

        #region IList<KeyedItem<Element, List<Element>>> Members

        abstract public override int Count { get; }

        abstract public override KeyedItem<Element, T> this[int index] { get; set; }

        protected abstract void Init();

        abstract public override int IndexOf(KeyedItem<Element, T> item);


        virtual public void SetRelations(int moreElementIdx, IList<int> lessElementsIdx)
        {
            // The loop starts at 1, so slot 0 is never cleared. Every less element currently
            // mapped to moreElementIdx is reset to 0 before the new set is written. Example: with
            // current [0, 5, 5, 7], SetRelations(5, [3]) gives [0, 0, 0, 5].
            for (int i = 1; i < this._currentRelations.Length; i++)
            {
                if (this._currentRelations[i] == moreElementIdx)
                {
                    this._currentRelations[i] = 0;
                }
            }

            // A null list only clears the existing relations of that more element.
            if (lessElementsIdx == null)
            {
                return;
            }

            foreach (int index in lessElementsIdx)
            {
                // Negative indices are skipped; non-negative ones must be below the array length.
                if (index >= 0)
                {
                    this._currentRelations[index] = moreElementIdx;
                }
            }
        }

        public void SetRelation(int moreElementIdx, int lessElementIdx)
        {
            // Unlike SetRelations, this leaves other less elements mapped to the same more element
            // untouched.
            this._currentRelations[lessElementIdx] = moreElementIdx;
        }

        /// <summary>
        /// Structural changes are not supported: this member and every collection member below
        /// throw, including the IsReadOnly getter.
        /// </summary>
        public override void Insert(int index, KeyedItem<Element, T> item)
        {
            throw new System.Exception(Localize.Me("The method or operation is not implemented."));
        }
        
        public override void RemoveAt(int index)
        {
            throw new System.Exception(Localize.Me("The method or operation is not implemented."));
        }

        #endregion

        #region ICollection<KeyedItem<Element, List<Element>>> Members

        public  override void Add(KeyedItem<Element, T> item)
        {
            throw new System.Exception(Localize.Me("The method or operation is not implemented."));
        }

        public  override void Clear()
        {
            throw new System.Exception(Localize.Me("The method or operation is not implemented."));
        }

        public override bool Contains(KeyedItem<Element, T> item)
        {
            throw new System.Exception(Localize.Me("The method or operation is not implemented."));
        }

        public override void CopyTo(KeyedItem<Element, T>[] array, int arrayIndex)
        {
            throw new System.Exception(Localize.Me("The method or operation is not implemented."));
        }

        public override bool IsReadOnly
        {
            get { throw new System.Exception(Localize.Me("The method or operation is not implemented.")); }
        }

        public override bool Remove(KeyedItem<Element, T> item)
        {
            throw new System.Exception(Localize.Me("The method or operation is not implemented."));
        }

        #endregion
    }
}
