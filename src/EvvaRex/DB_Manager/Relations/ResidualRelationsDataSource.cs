using System;
using System.Collections.Generic;
using System.Linq;
using BoardUtilities;
using BoardSharedStructures;
using BoardBaseClasses;
using BoardClientLibrary.DataStructures;

namespace EvvaRex.DB_Manager.Relations
{
    /// <summary>
    /// Stands for one less entity and many more entities.
    /// </summary>
    public class ResidualRelationsDataSource : ElementToElementRelationsDataSource
    {

        #region Members
        private int _count;

        #endregion

        /// <summary>
        /// Override Count with it's logic.
        /// </summary>
        public override int Count
        {
            get
            {
                return _count;
            }
        }

        #region Constructors

        /// <summary>
        /// Creates a data source of the elements without a relation.
        /// </summary>
        /// <param name="control">The control the relationship is attached to.</param>
        /// <param name="lessEntity">The less entity of the relationship.</param>
        /// <param name="moreEntity">The more entity of the relationship.</param>
        /// <param name="dbName">The dbName of the collection.</param>
        /// <param name="relations">The relations already visited.</param>
        public ResidualRelationsDataSource(RelationsControl control, Entity lessEntity, Entity moreEntity, string dbName, int[] relations)
            : base (control, lessEntity, moreEntity, dbName, relations)
	    {
	    }

        #endregion

        /// <summary>
        /// Counts the elements without a relation and, if the less entity is cached, adds them to the RelationsList.
        /// </summary>
        protected override void Init()
        {
            _count = 0;
            // 1.- Count.
            for (int i = 1; i < _persistentRelations.Length; i++)
            {
                if (_persistentRelations[i] == 0)
                {
                    _count++;
                }
            }

            // 2.- Update _relationsList.
            if (_lessEntity.Caching)
            {
                List<Element> visitedElements = new List<Element>();
                EntityElementsList elements = new BoardClientLibrary.DataStructures.EntityElementsList(_lessEntity, _control.CurrentDatabase, null, SearchOption.PartialMatch);
                elements.LoadElements();
                foreach (Element elem in elements.Elements)
                {
                    // Assumes every loaded element's Idx lies within _persistentRelations, or
                    // indexing throws.
                    if (_persistentRelations[elem.Idx] == 0)
                    {
                        visitedElements.Add(elem);
                    }
                }
                foreach (Element ve in visitedElements)
                {
                    RelationsList.Add(new KeyedItem<Element, Element>(ve, null));
                }
            }
        }

        /// <summary>
        /// Stands for a connection with the server to retrieve the corresponding data to the RelationsList.
        /// </summary>
        /// <param name="index">Requested index to the element.</param>
        protected override void RequestElements(int index)
        {
            // Requests are paged: when at least one increment remains, it asks for enough rows to
            // reach the requested index plus one increment. Example: 20 loaded, index 35,
            // increment 50 gives count 65.
            int remainingRelations = Count - RelationsList.Count;
            GenericSerializableHashtable<Element, Element> htResponse = null;

            int count = remainingRelations;
            if (remainingRelations >= _requestIncrement)
            {
                count = (index - _relationsList.Count) + _requestIncrement;
            }
            // Start position is one-based, so it continues at the first element not yet in the
            // list.
            htResponse = BoardServerInterface.BoardServerInterface.RelationElementsGetAll(_control.CurrentDatabase, _lessEntity.Idx, _moreEntity.Idx, _relationsList.Count + 1, count, true);

            foreach (Element elem in htResponse.Keys)
            {
                RelationsList.Add(new KeyedItem<Element, Element>(elem, htResponse[elem]));
            }
        }
    }
}
