using System.Collections.Generic;
using System.Linq;
using BoardServerInterface.ServerActions;
using BoardSharedStructures;
using BoardSilverlightSharedStructures;
using BoardUtilities;

namespace BoardClientLibrary.DataStructures
{
    /// <summary>The elements of an entity that match a search, read from the server.</summary>
    public class EntityElementsList
    {
        private readonly IEntity _entity;
        private readonly string _databaseName;
        private readonly string _searchText;
        private readonly SearchOption _searchOption;
        private List<Element> _elements;

        public EntityElementsList(IEntity entity, string databaseName, string searchText = null, SearchOption searchOption = SearchOption.NoSearch)
        {
            _entity = entity;
            _databaseName = databaseName;
            _searchText = searchText;
            _searchOption = searchOption;
        }

        /// <summary>When set, only the elements these selections leave active are read.</summary>
        public ClientFilters ClientFilters { get; set; }

        /// <summary>The most elements read at once; 0 for all of them.</summary>
        public int MaxNonCachedElements { get; set; }

        /// <summary>The matching elements, read the first time they are asked for.</summary>
        public List<Element> Elements
        {
            get
            {
                if (_elements == null)
                    LoadElements();
                return _elements;
            }
        }

        public void LoadElements()
        {
            var parameters = new RetrieveElementsParams(_entity.Idx, ClientFilters, 0, MaxNonCachedElements, _searchText, _searchOption);
            _elements = BoardServerInterface.BoardServerInterface.RetrieveElements(_databaseName, parameters, null).Elements;
        }

        /// <summary>The element of that index; null when there is none (index 0: no element).</summary>
        public Element GetElement(int elementIdx)
        {
            return Elements.FirstOrDefault(e => e.Idx == elementIdx);
        }

        /// <summary>The element of that code; null when there is none.</summary>
        public Element GetElementByCode(string code)
        {
            return Elements.FirstOrDefault(e => e.Code == code);
        }

        /// <summary>The matching elements that the server's filter on the entity leaves active.</summary>
        public List<Element> GetActiveElements(FilterParams filter)
        {
            return GetActiveElements(filter, Elements);
        }

        /// <summary>The elements of the list that the server's filter on the entity leaves active.</summary>
        public List<Element> GetActiveElements(FilterParams filter, List<Element> elements)
        {
            return elements.Where(e => filter == null || filter.IsActive(e.Idx)).ToList();
        }
    }
}
