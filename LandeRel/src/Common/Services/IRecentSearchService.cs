/*
 * Keeps the list of recent search items: returns the stored items, adds one, or clears them all.
 */
using System.Collections.Generic;
using LandeRel.Common.Models;
using PropertyChanged;

namespace LandeRel.Common.Services
{
    public interface IRecentSearchService
    {
        IList<RecentSearchItem> GetRecentItems();
        void SaveItem(RecentSearchItem item);
        void Clear();
    }
}
