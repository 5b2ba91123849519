/*
 * Exposes an entity's elements as a list of wrappers, each pairing an element with the formula of
 * its matching rule. When the entity is cached, the constructor loads every element up front.
 * Otherwise the indexer fetches batches from the server when an index past the loaded wrappers is
 * read. Count is the entity's item number plus an offset that Add and Remove adjust, so it can be
 * larger than the number of loaded wrappers. RuleElementWrapper holds one element and its formula,
 * and rebuilds a RuleElementType from them on request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BoardSharedStructures;
using BoardUtilities.Globalization;
using BoardUtilities;
using BoardClientLibrary.DataStructures;
using BoardServerInterface.ServerActions;
using BoardProcedures;

namespace EvvaRex.DB_Manager
{
    public class VirtualizedRulesList : BoardBindableAbstractList<RuleElementWrapper>
    {
        /// <summary>
        /// Rules are matched to elements by ElementIdx, and the first rule whose ElementIdx equals
        /// an element's Idx supplies that element's formula.
        /// </summary>
        List<RuleElementType> _rules;
        Entity _entity;
        readonly string _dbName;
        /// <summary>
        /// Wrappers loaded so far, in server order, with any items passed to Add placed in front of
        /// them.
        /// </summary>
        List<RuleElementWrapper> _list;
        /// <summary>
        /// Number of Add calls minus number of Remove calls; Count adds this to the server item
        /// count.
        /// </summary>
        int _offset;
        /// <summary>
        /// Number of elements fetched through the indexer so far; the next fetch starts at position
        /// _itemsRequestedNumber + 1.
        /// </summary>
        int _itemsRequestedNumber;

        public VirtualizedRulesList(Entity entity, string dbName, List<RuleElementType> rules)
        {
            _entity = entity;
            _dbName = dbName;
            _rules = rules;
            _list = new List<RuleElementWrapper>();

            // With caching, all elements come from EntityElementsList at once; without it, the
            // list starts empty and the indexer fills it.
            if (_entity.Caching)
            {
                EntityElementsList lElements = new EntityElementsList(_entity, dbName);
                RuleElementWrapper lRuleElementCFG;

                foreach (Element lEmt in lElements.Elements)
                {
                    lRuleElementCFG = new RuleElementWrapper(lEmt);
                    // This is a linear scan per element, and an element with no matching rule
                    // keeps the empty formula it starts with.
                    foreach (RuleElementType lRule in _rules)
                    {
                        if (lRule.ElementIdx == lEmt.Idx)
                        {
                            lRuleElementCFG.Formula = lRule.Formula;
                            break;
                        }
                    }
                    _list.Add(lRuleElementCFG);
                }

                _itemsRequestedNumber = 0;
            }
        }

        #region IList<RuleElementWrapper> Members

        public override int IndexOf(RuleElementWrapper item)
        {
            return _list.IndexOf(item);
        }

        public override void Insert(int index, RuleElementWrapper item)
        {
            throw new Exception(Localize.Me("The method or operation is not implemented."));
        }

        public override void RemoveAt(int index)
        {
            throw new Exception(Localize.Me("The method or operation is not implemented."));
        }

        public override RuleElementWrapper this[int index]
        {
            get
            {
                // A fetch happens only when the index lies past the loaded wrappers and
                // unrequested server items remain. The batch covers the gap plus 100; for example,
                // with 50 loaded and index 60, it asks for 60 - 50 + 100 = 110 elements.
                if (index >= _list.Count)
                    if (_itemsRequestedNumber < _entity.CoreEntity.ItemNumber)
                    {
                        List<Element> lItems = BoardServerInterface.BoardServerInterface.RetrieveElements(_dbName, new RetrieveElementsParams(_entity.Idx, new ClientFilters(), _itemsRequestedNumber + 1, index - _list.Count + 100)).Elements;
                        RuleElementWrapper lCFGItem;

                        foreach (Element lItm in lItems)
                        {
                            lCFGItem = new RuleElementWrapper(lItm);
                            foreach (RuleElementType lRule in _rules)
                            {
                                if (lRule.ElementIdx == lItm.Idx)
                                {
                                    lCFGItem.Formula = lRule.Formula;
                                    break;
                                }
                            }
                            _list.Add(lCFGItem);
                        }
                        // The counter advances by the number actually returned, which can be
                        // smaller than the number asked for.
                        _itemsRequestedNumber += lItems.Count;
                    }
                // If no fetch happened or too few items came back, the List indexer throws
                // ArgumentOutOfRangeException.
                return _list[index];
            }
            set
            {
                throw new BoardClientException(Localize.Me("This is a readonly list"), ExceptionTypeEnum.GENERIC_CLIENT_ERROR);
            }
        }

        #endregion

        #region ICollection<RuleElementWrapper,string> Members

        public override void Add(RuleElementWrapper item)
        {
            // New items go to position 0 and shift every loaded wrapper up by one, while _offset
            // keeps Count in step.
            _list.Insert(0, item);
            _offset++;
        }

        public override void Clear()
        {
            throw new Exception(Localize.Me("The method or operation is not implemented."));
        }

        public override bool Contains(RuleElementWrapper item)
        {
            throw new Exception(Localize.Me("The method or operation is not implemented."));
        }

        public override void CopyTo(RuleElementWrapper[] array, int arrayIndex)
        {
            throw new Exception(Localize.Me("The method or operation is not implemented."));
        }

        public override int Count
        {
            get { 
                // For example, with 200 server items and two Add calls, Count is 202.
                return _entity.CoreEntity.ItemNumber + _offset; 
            }
        }

        public override bool IsReadOnly
        {
            get { return false; }
        }

        public override bool Remove(RuleElementWrapper item)
        {
            // The offset is decremented before removal, and the result reports whether the item
            // was in the loaded list.
            _offset--;
            return _list.Remove(item);
        }

        #endregion

    }

    public class RuleElementWrapper
    {
        private Element m_Element;
        private string m_Formula = string.Empty;

        public string Formula
        {
            get { return m_Formula; }
            set { m_Formula = value; }
        }

        public string Description
        {
            // Formats the text as "[Code] - Description", so Element must be non-null.
            get { return "[" + this.m_Element.Code + "] - " + this.m_Element.Description; }
        }

        public Element Element
        {
            get
            {
                return m_Element;
            }
            set
            {
                m_Element = value;
            }
        }

        /// <summary>
        /// Each read builds a new RuleElementType, so changes to the returned object do not reach
        /// this wrapper.
        /// </summary>
        public RuleElementType RuleElementType
        {
            get
            {
                return new RuleElementType()
                {
                    ElementIdx = m_Element.Idx,
                    Formula = m_Formula
                };
            }
        }

        public RuleElementWrapper(Element e)
        {
            m_Element = e;
        }
    }
}
