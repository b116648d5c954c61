/*
 * Holds one tab's search results: item view models, the total for the tab and an optional
 * last-page flag. AddItems appends pages, while Clear empties the list and resets Total.
 */
using System.Collections.Generic;
using System.Linq;

namespace LandeRel.Search
{
    public class TabSearchResults
    {
        public TabSearchResults() : this(Enumerable.Empty<SearchItemViewModel>())
        {
        }

        public TabSearchResults(IEnumerable<SearchItemViewModel> items)
        {
            // The items are copied into a list this class owns.
            Items = new List<SearchItemViewModel>(items);
        }

        public IList<SearchItemViewModel> Items { get; private set; }
        public int Total { get; set; }
        public bool? IsLastPage { get; set; }

        public void Clear()
        {
            Items.Clear();
            Total = 0;
        }

        public void AddItems(IEnumerable<SearchItemViewModel> items)
        {
            foreach (var item in items) Items.Add(item);
        }
    }
}
