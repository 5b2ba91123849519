/*
 * Intermediate base for relation sources whose items pair one less element with one more element.
 * The pairs are held in a lazily created RelationsKeyedCollection. The integer indexer loads on
 * demand: when either entity is not cached, reading past the loaded rows but within Count first
 * calls the subclass's RequestElements.
 */
using System;
using BoardSharedStructures;
using BoardUtilities;
using BoardClientLibrary.DataStructures;
using BoardServerInterface;
using BoardUtilities.Globalization;

namespace EvvaRex.DB_Manager.Relations
{
    public abstract class ElementToElementRelationsDataSource : AbstractRelationsDataSource<Element>
    {
        protected RelationsKeyedCollection _relationsList;

        public ElementToElementRelationsDataSource(RelationsControl control, Entity lessEntity, Entity moreEntity, string dbName, int[] relations)
            : base(control, lessEntity, moreEntity, dbName, relations)
        {
        }

        abstract protected void RequestElements(int index);

        /// <summary>
        /// Looks the element up as a key in the keyed collection; rows that are not yet loaded are
        /// not fetched here.
        /// </summary>
        public KeyedItem<Element, Element> this[Element element]
        {
            get {
                return this.RelationsList[element];
            }
        }


        /// <summary>
        /// The backing field stays null until this property is first read, so the subclasses read
        /// it through this property before using the field.
        /// </summary>
        protected RelationsKeyedCollection RelationsList{
            get
            {
                if (this._relationsList == null)
                {
                    this._relationsList = new RelationsKeyedCollection();
                }

                return this._relationsList;
            }
        }

        public override KeyedItem<Element, Element> this[int index]
        {
            get
            {
                if (this.IsVirtualized() && index >= this.RelationsList.Count && index < this.Count)
                {
                    this.RequestElements(index);
                }

                // An index outside the loaded rows returns null rather than throwing, including
                // when a request did not fill that position.
                if (index >= 0 && index < this.RelationsList.Count)
                {
                    return this.RelationsList[index];
                }
                    
                return null;
            }
            // The setter ignores any assigned value.
            set
            {
            }
        }

        /// <summary>
        /// True when at least one of the two entities is not cached, which is the case in which
        /// AnalyticalRelationsDataSource.Init loads nothing.
        /// </summary>
        protected bool IsVirtualized()
        {
            return (!_lessEntity.Caching || !_moreEntity.Caching);
        }

        public override int IndexOf(KeyedItem<Element, Element> item)
        {
            return this.RelationsList.IndexOf(item);
        }
    }
}
