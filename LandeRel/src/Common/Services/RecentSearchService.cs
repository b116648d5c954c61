/*
 * Keeps a most-recent-first list of search items in "recent_search.json" through ILocalStorage,
 * capped at recentItemsCount entries. Each save reads the whole list, puts the new item in front,
 * removes duplicates and trims the list before writing it back.
 */
using System.Collections.Generic;
using System.Linq;

namespace LandeRel.Common.Services
{
    public class RecentSearchService : IRecentSearchService
    {
        private const string StorageFileName = "recent_search.json";

        private readonly int mRecentItemsCount;
        private readonly ILocalStorage mLocalStorage;

        public RecentSearchService(ILocalStorage localStorage, int recentItemsCount)
        {
            mLocalStorage = localStorage;
            mRecentItemsCount = recentItemsCount;
        }

        /// <summary>
        /// A missing, empty or unreadable file gives an empty array, because Load returns null in
        /// those cases.
        /// </summary>
        public IList<Models.RecentSearchItem> GetRecentItems()
        {
            return mLocalStorage.Load<Models.RecentSearchItem[]>(StorageFileName) ?? new Models.RecentSearchItem[] { };
        }

        public void SaveItem(Models.RecentSearchItem recentSearchItem)
        {
            var recentItems = GetRecentItems();

            // Distinct keeps the first occurrence, so saving an item already in the list moves it
            // to the front instead of adding it twice. For example, with a cap of 3 and a stored
            // list [A, B, C], saving B gives [B, A, B, C], then [B, A, C]. A cap of 0 or less
            // saves an empty list.
            var newRecentItems = new[] { recentSearchItem }.Concat(recentItems)
                .Distinct(new RecentSearchItemEqualityComparer())
                .Take(mRecentItemsCount)
                .ToArray();

            mLocalStorage.Save(StorageFileName, newRecentItems);

        }

        public void Clear()
        {
            mLocalStorage.Save(StorageFileName, new Models.RecentSearchItem[] { });
        }

        /// <summary>
        /// Treats two items as the same search when both SearchResultType and Key match. Two nulls
        /// are equal, and a null never equals a non-null item.
        /// </summary>
        private class RecentSearchItemEqualityComparer : IEqualityComparer<Models.RecentSearchItem>
        {
            public bool Equals(Models.RecentSearchItem x, Models.RecentSearchItem y)
            {
                if (x == null)
                    return y == null;
                if (y == null)
                    return false;

                return x.SearchResultType == y.SearchResultType && x.Key == y.Key;
            }

            public int GetHashCode(Models.RecentSearchItem obj)
            {
                // Null fields are hashed as empty strings, so items that Equals treats as equal
                // get equal hashes.
                return (obj?.SearchResultType ?? "").GetHashCode() ^ (obj?.Key ?? "").GetHashCode();
            }
        }
    }
}
