/*
 * Relation data source for analytical relations between two entities. When both entities are
 * cached, Init loads every element of both and pairs each less element with the more element named
 * in the persistent relations array; Count is then the number of loaded less elements. Otherwise
 * nothing is loaded up front, and Count is the less entity's item number. In that case the base
 * indexer calls RequestElements to fetch pairs from the server in pages.
 */
using System.Linq;
using BoardSharedStructures;
using BoardClientLibrary.DataStructures;
using BoardUtilities;
using BoardServerInterface;

namespace EvvaRex.DB_Manager.Relations
{
    public class AnalyticalRelationsDataSource : ElementToElementRelationsDataSource
    {
        private int _count;

        public override int Count
        {
            get {
                if (this._lessEntity.Caching && _moreEntity.Caching)
                {
                    return this._count;
                }
                else
                {
                    // In the non-cached case the count comes from the entity's metadata, not from
                    // loaded rows.
                    return _lessEntity != null ? _lessEntity.CoreEntity.ItemNumber : 0;
                }
            }
        }

        public AnalyticalRelationsDataSource(RelationsControl control, Entity lessEntity, Entity moreEntity, string dbName, int[] initialRelations)
            : base(control, lessEntity, moreEntity, dbName, initialRelations)
        {
        }

        protected override void Init()
        {
            if (this._lessEntity.Caching && this._moreEntity.Caching)
            {
                EntityElementsList moreElements = new EntityElementsList(this._moreEntity, this._dbName);
                EntityElementsList lessElements = new EntityElementsList(this._lessEntity, this._dbName);

                moreElements.LoadElements();
                lessElements.LoadElements();

                this._count = lessElements.Elements.Count;

                foreach (Element lessElement in lessElements.Elements)
                {
                    // The more element is looked up by the value stored at the less element's
                    // index, so the persistent array must cover every less index.
                    RelationsList.Add(new KeyedItem<Element,Element>(lessElement, moreElements.GetElement(this._persistentRelations[lessElement.Idx])));
                }
            }
        }

        protected override void RequestElements(int index)
        {
            // request next 1000 elemenent from the specified index
            int total = this.Count - this.RelationsList.Count;

            // Example: with Count 5000, 1000 rows loaded and index 2500, total is 4000, which
            // exceeds 1000. numElements is then 2500 - 1000 + 1000 = 2500, which loads through
            // position 3499. When 1000 or fewer rows remain, all of them are fetched.
            int numElements = total;
            if (total > _requestIncrement)
            {
                numElements = index - this._relationsList.Count + _requestIncrement;
            }

            // The start position is one-based and one past the rows already held, so each page
            // continues where the last one ended.
            GenericSerializableHashtable<Element, Element> elements = BoardServerInterface.BoardServerInterface.RelationElementsGetAll(
                this._control.CurrentDatabase, this._lessEntity.Idx, this._moreEntity.Idx, this._relationsList.Count + 1, numElements, false);
            foreach (Element element in elements.Keys)
            {
                this.RelationsList.Add(new KeyedItem<Element, Element>(element, elements[element]));
            }
        }
    }
}
