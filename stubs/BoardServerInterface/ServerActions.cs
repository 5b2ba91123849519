// Stand-in for the analytics server's interface (see BoardServerInterface.cs): the parameters and
// answers of its element calls.
using System.Collections.Generic;
using BoardSharedStructures;
using BoardUtilities;

namespace BoardServerInterface.ServerActions
{
    /// <summary>Which elements of an entity to read: active under the filters, matching the search, from Start, at most Count.</summary>
    public class RetrieveElementsParams
    {
        public RetrieveElementsParams(int entityIdx, ClientFilters clientFilters, int start, int count, string searchText = null, SearchOption searchOption = SearchOption.NoSearch)
        {
            EntityIdx = entityIdx;
            ClientFilters = clientFilters;
            Start = start;
            Count = count;
            SearchText = searchText;
            SearchOption = searchOption;
        }

        public int EntityIdx { get; private set; }
        public ClientFilters ClientFilters { get; private set; }
        public int Start { get; private set; }
        public int Count { get; private set; }
        public string SearchText { get; private set; }
        public SearchOption SearchOption { get; private set; }
    }
}

namespace BoardSharedStructures
{
    public class ElementsResponse
    {
        public List<Element> Elements { get; set; }
    }
}
