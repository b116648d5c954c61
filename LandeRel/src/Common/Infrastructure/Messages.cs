using LandeRel.Common.Views;

namespace LandeRel.Common.Infrastructure
{
    // MessagingCenter payloads; each is sent with its class name as the message key.

    /// <summary>
    /// Sent before the market code is saved.
    /// </summary>
    public class MarketChangingMessage
    {
        public MarketChangingMessage(string oldMarketCode, string newMarketCode)
        {
            OldMarketCode = oldMarketCode;
            NewMarketCode = newMarketCode;
        }

        public string OldMarketCode { get; }

        public string NewMarketCode { get; }
    }

    /// <summary>
    /// Sent after the market code was saved.
    /// </summary>
    public class MarketChangedMessage
    {
        public MarketChangedMessage(string oldMarketCode, string newMarketCode)
        {
            OldMarketCode = oldMarketCode;
            NewMarketCode = newMarketCode;
        }

        public string OldMarketCode { get; }

        public string NewMarketCode { get; }
    }

    /// <summary>
    /// Asks the Home tab to open the catalogue.
    /// </summary>
    public class BrowseCatalogMessage
    {
    }

    /// <summary>
    /// Opens the search with a text, coming from the given tab.
    /// </summary>
    public class OpenSearchMessage
    {
        public OpenSearchMessage(BottomNavigationTab openFromBottomNavigationTab, string searchText)
        {
            OpenFromBottomNavigationTab = openFromBottomNavigationTab;
            SearchText = searchText;
        }

        public BottomNavigationTab OpenFromBottomNavigationTab { get; }

        public string SearchText { get; }
    }

    /// <summary>
    /// Cancels the search that was opened from the given tab.
    /// </summary>
    public class CancelSearchMessage
    {
        public CancelSearchMessage(BottomNavigationTab cancelFromBottomNavigationTabTab)
        {
            CancelFromBottomNavigationTabTab = cancelFromBottomNavigationTabTab;
        }

        public BottomNavigationTab CancelFromBottomNavigationTabTab { get; }
    }

    /// <summary>
    /// Asks the bottom navigation to show the given tab.
    /// </summary>
    public class BottomNavigationTabMessage
    {
        public BottomNavigationTabMessage(BottomNavigationTab bottomNavigationTab)
        {
            BottomNavigationTab = bottomNavigationTab;
        }

        public BottomNavigationTab BottomNavigationTab { get; }
    }

    /// <summary>
    /// Asks the bottom navigation to refresh its tabs (after a market was chosen).
    /// </summary>
    public class RefreshNavigationTabMessage
    {
    }

    /// <summary>
    /// Sent when a bottom navigation tab became the shown one.
    /// </summary>
    public class OnActivatedMessage
    {
        public OnActivatedMessage(BottomNavigationTab bottomNavigationTab)
        {
            BottomNavigationTab = bottomNavigationTab;
        }

        public BottomNavigationTab BottomNavigationTab { get; }
    }
}
