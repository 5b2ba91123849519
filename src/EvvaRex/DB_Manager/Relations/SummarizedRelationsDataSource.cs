using System;
using System.Collections.Generic;
using System.Linq;
using BoardUtilities;
using BoardSharedStructures;
using System.Collections.ObjectModel;
using BoardServerInterface.ServerActions;
using BoardClientLibrary.DataStructures;
using BoardBaseClasses;

namespace EvvaRex.DB_Manager.Relations
{
    /// <summary>
    /// Displays a relation from a less entity to a more entity in a summarized format.
    /// </summary>
    public class SummarizedRelationsDataSource : AbstractRelationsDataSource<ObservableCollection<int>>
    {
        #region Members

        private RelationSummarizedKeyedCollection _relationsList;
        private Dictionary<int, ObservableCollection<int>> _allRelations;

        /// <summary>
        /// A cache of the results of the server.
        /// </summary>
        public RelationSummarizedKeyedCollection RelationsList
        {
            get
            {
                if (_relationsList == null)
                {
                    _relationsList = new RelationSummarizedKeyedCollection();
                }
                return _relationsList;
            }
            set { _relationsList = value; }
        }

        #endregion

        #region Properties

        /// <summary>
        /// This method defines if we're using a RelationsDataStructure or holding all items in memory.
        /// </summary>
        public bool IsVirtualized
        {
            // Virtualized means the more entity is not cached, so rows are fetched page by page as
            // indexes are read.
            get
            {
                return (_moreEntity != null && !_moreEntity.Caching);
            }
        }

        /// <summary>
        /// Gets a KeyedItem of Element (key) and his relations (value).
        /// </summary>
        /// <param name="element">The element to look for.</param>
        /// <returns></returns>
        public KeyedItem<Element, ObservableCollection<int>> this[Element element]
        {
            get { return RelationsList[element]; }
        }

        /// <summary>
        /// Returns the KeyedItem located in the index position. If the index position does not exist and EntityCatched is false
        /// will try to request to the server.
        /// </summary>
        /// <param name="index">The index</param>
        /// <returns></returns>
        public override KeyedItem<Element, ObservableCollection<int>> this[int index]
        {
            get 
            {
                // Reading a row beyond those loaded but below Count triggers a server fetch before
                // indexing; a non-virtualized list throws for such an index.
                if (IsVirtualized && index >= RelationsList.Count && index < Count)
                {
                    RequestElements(index);
                }
                return RelationsList[index]; 
            }
            // Setting a row is ignored.
            set { }
        }

        /// <summary>
        /// Count refers to the total number of relations retrieved if EntityCached is true, if not will look for the corresponding
        /// count of the more entity.
        /// </summary>
        public override int Count
        {
            get
            {
                if (_moreEntity != null)
                {
                    // Count is the more entity's total item number, not the number of rows loaded.
                    return _moreEntity.CoreEntity.ItemNumber;
                }
                else
                {
                    return 0;
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a summarized data source of the relation.
        /// </summary>
        /// <param name="control">The control the relationship is attached to.</param>
        /// <param name="lessEntity">The less entity of the relationship.</param>
        /// <param name="moreEntity">The more entity of the relationship.</param>
        /// <param name="dbName">The dbName of the collection.</param>
        /// <param name="relations">The relations already visited.</param>
        public SummarizedRelationsDataSource(RelationsControl control, Entity lessEntity, Entity moreEntity, string dbName, int[] relations)
            : base(control, lessEntity, moreEntity, dbName, relations)
        {
        }

        #endregion

        /// <summary>
        /// Initializes the data.
        /// </summary>
        protected override void Init()
        {
            // Inverts the flat array where each slot i holds its parent idx into a map from parent
            // idx to its children. Example: array [_, 5, 5, 7] gives {5: [1,2], 7: [3]}.
            _allRelations = new Dictionary<int, ObservableCollection<int>>();

            if (_currentRelations != null)
            {
                for (int i = 1; i < _persistentRelations.Length; i++)
                {
                    int parentIdx = this._persistentRelations[i];

                    // A zero or negative parent means no relation, so that slot is left out of the
                    // map.
                    if (parentIdx > 0)
                    {
                        if (!_allRelations.ContainsKey(parentIdx))
                        {
                            _allRelations.Add(parentIdx, new ObservableCollection<int>());
                        }
                        _allRelations[parentIdx].Add(i);
                    }
                }
            }

            InitRelationsDataStructure();
        }

        /// <summary>
        /// Initializes the elements of the relations list.
        /// </summary>
        private void InitRelationsDataStructure()
        {
            // Rebuilding discards previously paged rows; for an uncached more entity the list
            // starts empty and is refilled on demand.
            RelationsList = new RelationSummarizedKeyedCollection();

            if (this._moreEntity.Caching)
            {
                EntityElementsList moreElements = new EntityElementsList(_moreEntity, _dbName, null, SearchOption.PartialMatch);
                moreElements.LoadElements();

                foreach (Element el in moreElements.Elements)
                {

                    // Cached elements with no children still get an empty collection so every row
                    // has a non-null Value.
                    if (_allRelations.ContainsKey(el.Idx))
                    {
                        RelationsList.Add(new KeyedItem<Element, ObservableCollection<int>>(el, _allRelations[el.Idx]));
                    }
                    else
                    {
                        RelationsList.Add(new KeyedItem<Element, ObservableCollection<int>>(el, new ObservableCollection<int>()));
                    }
                }
            }
        }

        public override void SetRelations(int moreElementIdx, IList<int> lessElementsIdx)
        {
            // A null list leaves the relations unchanged; an empty list clears them.
            if (lessElementsIdx == null)
            {
                return;
            }

            if (_allRelations.ContainsKey(moreElementIdx))
            {
                _allRelations[moreElementIdx].Clear();
            }
            else
            {
                _allRelations.Add(moreElementIdx, new ObservableCollection<int>());
            }

            foreach (int lessIndex in lessElementsIdx)
            {
                // Negative indexes are dropped from the local map but still passed on to the base
                // class.
                if (lessIndex >= 0)
                {
                    _allRelations[moreElementIdx].Add(lessIndex);
                }
            }

            base.SetRelations(moreElementIdx, lessElementsIdx);

            // We update our data with the new relations.
            InitRelationsDataStructure();
        }

        /// <summary>
        /// Executes a retrieve elements from the server to load the value retrieved and cached to the RelationsList.
        /// </summary>
        /// <param name="index"></param>
        protected void RequestElements(int index)
        {
            int remainingRelations = Count - RelationsList.Count;
            ElementsResponse elemRes = null;

            int count = remainingRelations;
            // Unlike the residual source this uses a strict comparison, so exactly one increment
            // remaining is fetched in one call.
            if (remainingRelations > _requestIncrement)
            {
                count = (index - RelationsList.Count) + _requestIncrement;
            }
            RetrieveElementsParams parameters = new RetrieveElementsParams(_moreEntity.Idx, null, RelationsList.Count + 1, count, null, SearchOption.PartialMatch);
            elemRes = BoardServerInterface.BoardServerInterface.RetrieveElements(_dbName, parameters, null);

            foreach (Element elem in elemRes.Elements)
            {

                if (_allRelations.ContainsKey(elem.Idx))
                {
                    RelationsList.Add(new KeyedItem<Element, ObservableCollection<int>>(elem, _allRelations[elem.Idx]));
                }
                else
                {
                    RelationsList.Add(new KeyedItem<Element, ObservableCollection<int>>(elem, new ObservableCollection<int>()));
                }
            }
        }

        /// <summary>
        /// Returns the index of the element.
        /// </summary>
        /// <param name="item">The element to look for.</param>
        /// <returns></returns>
        public override int IndexOf(KeyedItem<Element, ObservableCollection<int>> item)
        {
            return RelationsList.IndexOf(item);
        }
    }
}
