// More-tab jobs (rows, market change, support, app hub, live chat, tutorial reset), the Tools tab and analytics.
using System.Linq;
using LandeRel.Common.Models;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Common.Services;
using LandeRel.Host;
using LandeRel.MyStuff;
using LandeRel.Resources;
using Microsoft.AppCenter.Analytics;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace LandeRel.Tests
{
    /// <summary>
    /// Each test opens its own session. Tests that cut network access restore it before they end.
    /// </summary>
    public class MoreTests
    {
        /// <summary>
        /// Starts at Home in the given market, opens the More tab through the burger icon and
        /// closes its tutorial. The caller owns and disposes the returned session.
        /// </summary>
        static HostSession StartAtMore(string country = "United Kingdom")
        {
            var session = TestApp.StartAtHome(country);
            session.Screen.Tap("icon_menu_burger");
            TestApp.CloseTutorial(session);
            return session;
        }

        /// <summary>Taps target and waits until the phone was asked to open url.</summary>
        static void TapOpens(HostSession session, string target, string url)
        {
            session.Screen.Tap(target);
            // Only the last opened URL is compared, so an earlier opening in the same test does
            // not satisfy the wait. The list is read under a lock on itself, and the expected URL
            // becomes the failure message.
            Assert.True(session.Screen.WaitUntil(() => { lock (DesktopPlatform.Opened) return DesktopPlatform.Opened.LastOrDefault() == url; }, 3000), url);
        }

        [Fact]
        public void MoreTabListsTheMarketsRowsAndOpensFeedbackAndTheSettingsPages()
        {
            using var session = StartAtMore();
            var text = session.Screen.Render();
            // Every listed row must appear in one render, including the version row.
            foreach (var row in new[] { "Country | United Kingdom", "SUPPORT", "Feedback", "Weltavia apps", "Version 1.0" })
                Assert.Contains(row, text);
            Assert.DoesNotContain("Language", text);   // one market in the country

            // Feedback hands a mailto URI to the platform. The other rows open catalogue service
            // pages.
            TapOpens(session, "Feedback", "mailto:feedback@uk.example.com");
            // The settings pages are built from the session's API address, and each carries the
            // market code as its query.
            var pages = session.Api.BaseUrl + "/catalog-svc/pages/";
            TapOpens(session, "Imprint", pages + "imprint.html?market=en-GB");
            TapOpens(session, "Terms of use", pages + "terms.html?market=en-GB");
            TapOpens(session, "Privacy policy", pages + "privacy.html?market=en-GB");
        }

        [Fact]
        public void LanguageDoneFromMoreSavesTheMarketReturnsToMoreAndEveryTabAndServiceFollows()
        {
            using var session = StartAtMore();
            var screen = session.Screen;
            // A bookmark and a recent search saved in the old market give the change something to
            // clear.
            var bookmarks = session.App.Services.GetService<IBookmarkService>();
            bookmarks.ProductSaveItems.Save(new BookmarkItem<ProductDefinition>(new ProductDefinition { ProductId = "p1", Key = "p1", Name = "Tap" }));
            var recent = session.App.Services.GetService<IRecentSearchService>();
            recent.SaveItem(new RecentSearchItem { SearchResultType = SearchResultTypes.Product, Key = "p1" });

            System.GC.Collect();   // the app's market-change handler must outlive a collection
            screen.Tap("Country");
            // This country offers more than one language, so one is picked before Done.
            screen.Tap("Schweiz / Suisse");
            screen.Tap("Français");
            screen.Tap("Done");
            Assert.True(screen.HasDialog);   // the market's bookmarks are gone: the bookmark services heard the change
            screen.Answer("OK");

            Assert.Equal("fr-CH", MarketManager.CurrentMarketCode);
            // Both services are empty now, so they dropped the old market's items.
            Assert.False(bookmarks.AnyBookmarkedItems());
            Assert.Empty(recent.GetRecentItems());
            // The support service already returns the new market's link.
            Assert.Contains("https://example.com/ch-fr/support", session.App.Services.GetService<ISupportService>().GetSupportItems().Select(i => i.Data));
            var text = screen.Render();
            Assert.Contains("(NavigationContentPage/MoreTab)", text);   // not the country page again
            Assert.Contains("Langue | Français", text);
            // The More tab's rows, including the analytics switch, are relabelled in French.
            Assert.Contains("Autoriser les statistiques", text);
            Assert.DoesNotContain("Votre avis", text);   // fr-CH has no feedback address
            screen.Tap("icon_home");
            TestApp.CloseTutorial(session);
            // Home's search placeholder follows the new language as well.
            Assert.Contains("Rechercher produits", screen.Render());
        }

        [Fact]
        public void SupportPageDialsMailsOpensTheLinksAndTheLiveChat()
        {
            using var session = StartAtMore("Deutschland");
            session.Screen.Tap("SUPPORT");
            // The phone row opens a tel: URI, and the mail row a mailto: URI.
            TapOpens(session, "+49 000 0000", "tel:+49 000 0000");
            TapOpens(session, "service@de.example.com", "mailto:service@de.example.com");
            TapOpens(session, "Support-Website", "https://example.com/de/support");
            TapOpens(session, "Händler finden", "https://example.com/de/dealers");
            session.Screen.Tap("Live-Chat");
            // Live chat opens a page inside the app instead of handing a URL to the platform.
            Assert.Contains("(LiveChatPage)", session.Screen.Render());
        }

        [Fact]
        public void LiveChatShowsTheErrorViewOfflineAndTheSettingsSnippetOnline()
        {
            using var session = StartAtMore("Deutschland");
            session.Screen.Tap("SUPPORT");
            DesktopPlatform.SetNetworkAccess(NetworkAccess.None);
            TestApp.CloseTutorial(session);   // the network change wakes earlier sessions' home tabs
            session.Screen.Tap("Live-Chat");
            // The web view is taken by name once, so the same instance is checked across the
            // network change.
            var webView = session.Screen.CurrentPage.FindByName<WebView>("mWebview");
            Assert.Contains("Keine Internetverbindung", session.Screen.Render());
            // While offline, no source is set, so nothing loads.
            Assert.Null(webView.Source);

            DesktopPlatform.SetNetworkAccess(NetworkAccess.Internet);
            TestApp.CloseTutorial(session);
            // Back online, the view becomes visible and gets a source without another tap.
            Assert.True(session.Screen.WaitUntil(() => webView.IsVisible && webView.Source != null));
            // The source is HTML built in the app, holding the chat snippet's waiting text.
            Assert.Contains("An agent will be with you shortly.", ((HtmlWebViewSource)webView.Source).Html);
            Assert.DoesNotContain("Keine Internetverbindung", session.Screen.Render());
            // The render is stored in s once per poll, so both checks read the same snapshot: the
            // HTML has loaded and the spinner is gone.
            Assert.True(session.Screen.WaitUntil(() => session.Screen.Render() is var s && s.Contains("WebView web loaded (html") && !s.Contains("(spinner)")), session.Screen.Text);
        }

        [Fact]
        public void AppHubListsThisPlatformsAppsOpensTheStoreAndShowsTheErrorViewOffline()
        {
            using var session = StartAtMore();
            var screen = session.Screen;
            screen.Tap("Weltavia apps");
            var text = screen.Render();
            Assert.Contains("Weltavia Pipe Calc", text);
            // The hub lists only apps that have an entry for this platform's store.
            Assert.DoesNotContain("Weltavia Showroom", text);   // no Android store entry
            // "Open" hands that app's store page to the platform.
            TapOpens(session, "Open", "https://play.example.com/store/apps/details?id=com.weltavia.planner");

            DesktopPlatform.SetNetworkAccess(NetworkAccess.None);
            TestApp.CloseTutorial(session);   // the network change wakes earlier sessions' home tabs
            Assert.Contains("No internet connection", screen.Render());
            // Offline, the error view replaces the app list.
            Assert.DoesNotContain("Weltavia Planner", screen.Render());
            DesktopPlatform.SetNetworkAccess(NetworkAccess.Internet);
            TestApp.CloseTutorial(session);
            // Online again, the list reloads without a tap.
            Assert.True(screen.WaitUntil(() => screen.Render().Contains("Weltavia Planner")));
        }

        [Fact]
        public void ToolsOpenAnAppToolOnTheCalculatorPageAndABrowserToolOutside()
        {
            using var session = TestApp.StartAtHome();
            var screen = session.Screen;
            screen.Tap("icon_tools");
            TestApp.CloseTutorial(session);
            var pages = session.Api.BaseUrl + "/catalog-svc/pages/";
            // The web tool is handed to the platform's browser with the market in its URL.
            TapOpens(session, "Pipe sizing (web)", pages + "pipe-sizing.html?market=en-GB");

            screen.Tap("Flow rate calculator");
            Assert.Contains("FLOW RATE CALCULATOR (CalculatorPage)", screen.Render());
            // The app tool opens CalculatorPage, whose web view loaded the tool's page with the
            // same market query.
            Assert.Contains(session.Renderers.Loaded, page => page.StartsWith($"web loaded {pages}flow-rate.html?market=en-GB"));
            screen.Tap("icon_close_dark");
            // Closing the calculator returns to the Tools tab, listed as CalculatorsTab in the
            // navigation path.
            Assert.Contains("(NavigationContentPage/CalculatorsTab)", screen.Render());
        }

        [Fact]
        public void EventsCarryTheMarketCodeAndStopWhenTheSwitchIsOff()
        {
            using var session = StartAtMore();
            // Counts the recorded events with that name, under the same lock as the read below.
            int Count(string name) { lock (Analytics.TrackedEvents) return Analytics.TrackedEvents.Count(e => e.Name == name); }

            session.App.TrackMarketEventAsync("more-test", "Country");
            // The tracking call is not awaited, so the test waits until exactly one event with
            // that name is recorded.
            Assert.True(session.Screen.WaitUntil(() => Count("more-test") == 1));
            System.Collections.Generic.IDictionary<string, string> properties;
            lock (Analytics.TrackedEvents) properties = Analytics.TrackedEvents.Last(e => e.Name == "more-test").Properties;
            Assert.Equal("en-GB", properties["Country"]);
            // Both the Country and the Market properties carry the market code.
            Assert.Equal("en-GB", properties["Market"]);

            // The switch on the More tab turns analytics off.
            session.Screen.Tap("switch");
            Assert.False(session.App.AppCenterEnabled);   // stored: the next start leaves App Center off
            session.App.TrackMarketEventAsync("more-test", "Country");
            session.Screen.Wait(300);
            // After 300 ms the count is still one, so the second call recorded nothing.
            Assert.Equal(1, Count("more-test"));
        }

        [Fact]
        public void VersionTapShowsTheTestingSectionWhoseResetShowsACompletedTutorialAgain()
        {
            // A fresh start runs onboarding first: country, Done, then "Let's go" into Home with
            // its tutorials.
            using var session = TestApp.Start();
            var screen = session.Screen;
            screen.Tap("United Kingdom");
            screen.Tap("Done");
            screen.Tap("Let's go");
            // Each round waits up to 300 ms for a popup and swipes past it. The loop ends when no
            // popup comes or after 30 swipes.
            for (int i = 0; i < 30 && screen.WaitUntil(() => screen.Popups.Any(), 300); i++)
                screen.Tap("swipe-left");   // the intro, the home steps and the tab bar's steps to the end
            screen.Tap("icon_menu_burger");
            screen.Tap("icon_home");
            // Switching tabs brings no popup within 500 ms, so every tutorial counts as completed.
            Assert.False(screen.WaitUntil(() => screen.Popups.Any(), 500));

            screen.Tap("icon_menu_burger");
            // Tapping Version reveals the testing section with Reset tutorials.
            screen.Tap("Version");
            screen.Tap("Reset tutorials");
            screen.Tap("icon_home");
            // After the reset, Home's tutorial comes up again, starting at its Quick tour step.
            Assert.True(screen.WaitUntil(() => screen.Render().Contains("Quick tour")));
        }
    }
}
