// Core rules the start jobs rest on, through the app's own services: texts follow the saved market, recent searches.
using System.Linq;
using LandeRel.Common.Models;
using LandeRel.Common.Services;
using LandeRel.Resources;
using Xunit;

namespace LandeRel.Tests
{
    /// <summary>
    /// Tests of rules the app's start depends on: localized texts follow the saved market, and the
    /// recent-search list is trimmed and reordered.
    /// </summary>
    public class CoreTests
    {
        [Fact]
        public void StringsFollowTheSavedMarketAndFallBackToEnglish()
        {
            // Start does not open Home, and no market is saved yet, so the English text shows.
            using var session = TestApp.Start();
            Assert.Equal("Done", Strings.Done);   // no market yet
            // Saving a market changes Strings at once, with no restart of the session.
            MarketManager.SaveMarket("fr-CH");
            Assert.Equal("Terminé", Strings.Done);
            MarketManager.SaveMarket("de-DE");
            Assert.Equal("Fertig", Strings.Done);
            // A market code with no translation falls back to English.
            MarketManager.SaveMarket("xx-XX");
            Assert.Equal("Done", Strings.Done);
        }

        [Fact]
        public void RecentSearchesKeepTheNewestFiveOncePerTypeAndKey()
        {
            using var session = TestApp.Start();
            var recent = App.Current.Services.GetService<IRecentSearchService>();
            foreach (var key in new[] { "a", "b", "c", "d", "e", "f" })
                recent.SaveItem(new RecentSearchItem { SearchResultType = SearchResultTypes.Product, Key = key });
            // The same key under another result type is a separate entry.
            recent.SaveItem(new RecentSearchItem { SearchResultType = SearchResultTypes.SpareParts, Key = "d" });
            recent.SaveItem(new RecentSearchItem { SearchResultType = SearchResultTypes.Product, Key = "e" });   // moves up
            // Trace: after a to f only the newest five remain (f, e, d, c, b). Spare-part d goes
            // in front (d, f, e, d, c), which drops b. Re-saving product e moves it to the top and
            // leaves no duplicate: e, Spare Parts d, f, d, c.
            Assert.Equal(new[] { "Product e", "Spare Parts d", "Product f", "Product d", "Product c" },
                recent.GetRecentItems().Select(item => item.SearchResultType + " " + item.Key));
        }
    }
}
