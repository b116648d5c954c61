/*
 * Drives the bottom navigation bar: browsing the catalog, opening a tab, and opening or cancelling
 * search from a given tab.
 */
using LandeRel.Common.Views;

namespace LandeRel.Common.Services
{
    public interface IBottomNavigationService
    {
        void BrowseCatalog();
        void OpenTab(BottomNavigationTab bottomNavigationTab);
        void OpenSearch(BottomNavigationTab openFromBottomNavigationTab, string searchText = null);
        void CancelSearch(BottomNavigationTab cancelFromBottomNavigationTabTab);
    }
}
