// Home, catalogue and search jobs: Home's recent items, tiles, search hand-over and offline view; the catalogue pages
// (sub-categories, a leaf's products/spare parts, documents); the Search tab (tabs, hits, nothing found, offline, market change).
using System.Linq;
using LandeRel.Search;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace LandeRel.Tests
{
    /// <summary>
    /// Each test opens its own session through TestApp and disposes it with using. The helpers keep
    /// no state of their own and act only on the session passed to them.
    /// </summary>
    public class HomeSearchTests
    {
        /// <summary>
        /// This is the target text of the shown search bar. Typing into it fills the bar without
        /// searching, and a later tap on the same target submits the typed text.
        /// </summary>
        const string SearchBar = "search Search products";

        /// <summary>Waits until the screen shows the text, closing the tutorial popups that come up meanwhile.</summary>
        static bool Shows(Host.HostSession session, string text, int ms = 5000) =>
            session.Screen.WaitUntil(() => session.Screen.Popups.Any() ? !session.Screen.Back() : session.Screen.Render().Contains(text), ms);

        /// <summary>Opens the Search tab and closes its tutorial.</summary>
        static void OpenSearchTab(Host.HostSession session)
        {
            // The tutorial is closed right after the tab opens, so the next step reaches the tab's
            // own controls.
            session.Screen.Tap("icon_search");
            TestApp.CloseTutorial(session);
        }

        /// <summary>Types the text into the shown search bar and submits it.</summary>
        static void Search(Host.HostSession session, string text)
        {
            session.Screen.TypeInto(SearchBar, text);
            // The tap submits what was just typed. Callers then wait for a result count.
            session.Screen.Tap(SearchBar);
        }

        /// <summary>
        /// Pre-order walk of the logical tree: the element comes first, then each child's own walk
        /// in order. For a page whose children are A and B, with C inside A, it yields page, A, C,
        /// B, so OfType(...).First() returns the earliest match in that order.
        /// </summary>
        static System.Collections.Generic.IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));

        /// <summary>
        /// Types into Home's search bar as a user does: a tap focuses it (which clears it), then the text comes. (The screen's
        /// typing focuses and types at once, and the two text changes race on their way to the view model.)
        /// </summary>
        static void TypeOnHome(Host.HostSession session, string text)
        {
            // Bar is called inside each Invoke below, so the tree walk runs on the UI thread and
            // each step looks the bar up on whatever page is current at that moment.
            LandeRelSearchBar Bar() => Descendants(session.Screen.CurrentPage).OfType<LandeRelSearchBar>().First();
            // IsFocused has a read-only key, so the focus is set through the element controller
            // with that key, the way a renderer reports it.
            session.UiThread.Invoke(() => ((IElementController)Bar()).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true));
            session.Screen.Wait(300);
            // The text also arrives through SetValueFromRenderer, as a renderer passes on typed
            // input.
            session.UiThread.Invoke(() => ((IElementController)Bar()).SetValueFromRenderer(Xamarin.Forms.SearchBar.TextProperty, text));
        }

        [Fact]
        public void ASuggestionOpensItsPageAndHomeThenListsItAsRecent()
        {
            using var session = TestApp.StartAtHome();
            // A fresh session has no recent items, so the later check for this heading proves that
            // the visit added it.
            Assert.DoesNotContain("Recently viewed", session.Screen.Render());
            TypeOnHome(session, "pro_100");   // all 9 products: suggestions show 5 of them
            Assert.True(Shows(session, "| PRODUCT"), session.Screen.Text);
            // Exactly five targets end in "| PRODUCT", although nine products match the query.
            Assert.Equal(5, session.Screen.Targets.Count(t => t.EndsWith("| PRODUCT")));
            // A second query replaces the first; among its suggestions is the spare part that is
            // tapped next.
            TypeOnHome(session, "flush plate");
            Assert.True(Shows(session, "Actuator mechanism"), session.Screen.Text);
            session.Screen.Tap("Actuator mechanism");
            // A spare-part suggestion opens SparePartsPage, not a product page.
            Assert.True(Shows(session, "(SparePartsPage)"), session.Screen.Text);

            // Back returns to Home. The tutorial that may come up there is closed before the
            // screen is rendered.
            session.Screen.Back();
            TestApp.CloseTutorial(session);
            var home = session.Screen.Render();
            Assert.Contains("Recently viewed", home);
            // The recent entry is a tappable row with the spare part's image and its full name.
            Assert.Contains("tap: (sp-actuator.png) | Actuator mechanism for flush plates", home);
            Assert.DoesNotContain("KNOW-HOW", home);   // the suggestions are gone
        }

        [Fact]
        public void HomeSearchRunsInTheSearchTabAndItsCancelReturnsHome()
        {
            using var session = TestApp.StartAtHome();
            TypeOnHome(session, "flush plate");
            Assert.True(Shows(session, "Actuator mechanism"), session.Screen.Text);
            // A tap on Home's bar while suggestions are shown submits the text. The result count
            // then appears in the Search tab.
            session.Screen.Tap(SearchBar);
            Assert.True(Shows(session, "5 Results"), session.Screen.Text);
            // The navigation path in the screen text shows that the tab itself switched.
            Assert.Contains("(NavigationContentPage/SearchTab)", session.Screen.Text);

            // the search bar's close icon, as its renderer handles it
            session.UiThread.Invoke(() =>
            {
                var bar = Descendants(session.Screen.CurrentPage).OfType<LandeRelSearchBar>().First();
                bar.Text = string.Empty;
                bar.Unfocus();
                bar.BackCommand.Execute(null);
            });
            // Leaving the Search tab can bring up Home's tutorial, which is closed before
            // rendering.
            TestApp.CloseTutorial(session);
            var home = session.Screen.Render();
            Assert.Contains("(NavigationContentPage/HomeTab)", home);
            // Home's bar is empty again, and none of the earlier hits is listed.
            Assert.Contains("SearchBar \"\"", home);
            Assert.DoesNotContain("Flush plate Arco", home);
        }

        [Fact]
        public void TilesOpenTheCatalogueAndTheWebTileTheBrowserWhenTheMarketNamesOne()
        {
            // Each block has its own session, disposed at the block's end before the next market
            // starts.
            using (var session = TestApp.StartAtHome())
            {
                // The tile opens its category page, whose upper-case title and first sub-category
                // are both checked.
                session.Screen.Tap("Bathroom systems");
                Assert.True(Shows(session, "WC and urinal"), session.Screen.Text);
                Assert.Contains("BATHROOM SYSTEMS", session.Screen.Text);
                // The toolbar close icon leaves the catalogue page, so the next tile can be tapped
                // on Home.
                session.Screen.Tap("toolbar <icon_close_dark>");
                // "See all" opens the root catalogue, titled BROWSE CATALOGUE.
                session.Screen.Tap("See all");
                Assert.True(Shows(session, "Web catalogue"), session.Screen.Text);
                Assert.Contains("BROWSE CATALOGUE", session.Screen.Text);
                session.Screen.Tap("toolbar <icon_close_dark>");
                // The web tile is matched by its cover, icon and title together.
                session.Screen.Tap("tap (cover_webcatalog) | (icon_nav_collections) | Web catalogue");
                // DesktopPlatform.Opened records the URLs the app handed to the platform. This
                // waits up to 3 s for the first one.
                Assert.True(session.Screen.WaitUntil(() => DesktopPlatform.Opened.Any(), 3000));
                // Single also proves that exactly one URL was opened; its query carries the market
                // code.
                Assert.Contains("/catalog-svc/pages/webcatalog.html?market=en-GB", DesktopPlatform.Opened.Single());
            }

            using (var session = TestApp.StartAtHome("France"))   // its settings name no web catalogue
            {
                // France's Home has loaded its other tiles, so the missing web tile does not mean
                // the page was still loading.
                Assert.True(Shows(session, "Weltavia series"), session.Screen.Text);
                Assert.DoesNotContain("(cover_webcatalog) | (icon_nav_collections) | Web", session.Screen.Text);
            }
        }

        [Fact]
        public void OfflineHomeShowsTheErrorViewAndLoadsTheTilesOnceOnline()
        {
            // Start, unlike StartAtHome, begins at the country choice, so access can be cut before
            // Home loads for the first time.
            using var session = TestApp.Start();
            session.Screen.Tap("United Kingdom");
            session.Screen.Tap("Done");
            // With access off before "Let's go", Home's first load runs offline.
            DesktopPlatform.SetNetworkAccess(NetworkAccess.None);
            session.Screen.Tap("Let's go");
            TestApp.CloseTutorial(session);
            Assert.Contains("No internet connection", session.Screen.Render());
            // RETRY while still offline keeps the error view and loads no tiles.
            session.Screen.Tap("RETRY");
            Assert.Contains("No internet connection", session.Screen.Render());
            Assert.DoesNotContain("Bathroom systems", session.Screen.Text);

            // Once access returns, the tiles load without another RETRY tap. Shows closes any
            // tutorial that comes up as Home fills.
            DesktopPlatform.SetNetworkAccess(NetworkAccess.Internet);
            TestApp.CloseTutorial(session);
            Assert.True(Shows(session, "Bathroom systems"), session.Screen.Text);
            Assert.DoesNotContain("No internet connection", session.Screen.Text);
        }

        [Fact]
        public void SubCategoriesLeadToALeafWhoseProductsAndSparePartsOpenTheirPages()
        {
            using var session = TestApp.StartAtHome();
            session.Screen.Tap("Bathroom systems");
            Assert.True(Shows(session, "WC and urinal"));
            // Each tap goes one level down: the category, then its sub-category, then the leaf
            // Flush plates.
            session.Screen.Tap("tap (c-wc.png) | WC and urinal");
            Assert.True(Shows(session, "Urinal controls"), session.Screen.Text);
            session.Screen.Tap("tap (c-flush.png) | Flush plates");
            // The leaf opens on its products, which list both flush plates and no spare part.
            Assert.True(Shows(session, "tap: (p-arco.png) | Flush plate Arco"), session.Screen.Text);
            Assert.Contains("tap: (p-vela.png) | Flush plate Vela", session.Screen.Text);
            Assert.DoesNotContain("Actuator", session.Screen.Text);
            // The Spare parts switch shows the leaf's spare parts instead and hides its products.
            session.Screen.Tap("Spare parts");
            Assert.True(Shows(session, "tap: (sp-actuator.png) | Actuator mechanism"), session.Screen.Text);
            Assert.DoesNotContain("Flush plate Arco", session.Screen.Text);
            // A spare part's image opens its page, whose title shows the name in upper case.
            session.Screen.Tap("tap (sp-actuator.png)");
            Assert.True(Shows(session, "ACTUATOR MECHANISM FOR FLUSH PLATES"), session.Screen.Text);
            session.Screen.Back();
            TestApp.CloseTutorial(session);
            // Products is tapped to switch the leaf back before a product row is tapped.
            session.Screen.Tap("Products");
            session.Screen.Tap("tap (p-arco.png) | Flush plate Arco");
            Assert.True(Shows(session, "(ProductPage)"), session.Screen.Text);
            session.Screen.Back();
            TestApp.CloseTutorial(session);

            // Back pops the leaf inside the tab; the spare-parts footer switches the same page to the category's spare parts
            Assert.True(session.Screen.Back());
            // The footer pairs "Spare parts" with the category name. The rows that follow belong
            // to WC and urinal, not to the leaf.
            session.Screen.Tap("Spare parts | WC and urinal");
            Assert.True(Shows(session, "tap: (sp-seal.png) | Trap seal set"), session.Screen.Text);
            Assert.Contains("tap: (sp-electronics.png) | Urinal control electronics", session.Screen.Text);
            Assert.Contains("WC AND URINAL", session.Screen.Text);
        }

        [Fact]
        public void TheDocumentsCellListsTheCategorysDocumentsAndARowOpensIt()
        {
            using var session = TestApp.StartAtHome();
            session.Screen.Tap("Bathroom systems");
            // The documents cell shows the category's PDF count and is tapped only after it has
            // loaded.
            Assert.True(Shows(session, "2 PDF"), session.Screen.Text);
            session.Screen.Tap("Documents | 2 PDF");
            Assert.True(Shows(session, "Price list bathroom systems"), session.Screen.Text);
            Assert.Contains("(CatalogDocumentsPage)", session.Screen.Text);
            // The row is matched by its PDF icon and title. Opening it hands the file's URL to the
            // platform.
            session.Screen.Tap("tap (icon_pdf) | Bathroom systems brochure");
            Assert.True(session.Screen.WaitUntil(() => DesktopPlatform.Opened.Any(), 3000));
            // EndsWith checks only the file path, not the server address in front of it.
            Assert.EndsWith("/catalog-data/files/brochure-bath.pdf", DesktopPlatform.Opened.Single());
        }

        [Fact]
        public void SearchTabsShowTheirTotalsAndAKnowHowHitOpensTheProductsKnowHow()
        {
            using var session = TestApp.StartAtHome();
            OpenSearchTab(session);
            Search(session, "flush plate");
            // The combined count of 5 is the sum of the tabs checked below: 2 products, 1 spare
            // part and 2 know-how items.
            Assert.True(Shows(session, "5 Results"), session.Screen.Text);
            session.Screen.Tap("Products");
            // Render refreshes the screen text after each tab switch. Checks on the same state
            // then read Text without rendering again.
            Assert.Contains("2 Results", session.Screen.Render());
            Assert.DoesNotContain("SPARE PART", session.Screen.Text);
            session.Screen.Tap("Spare parts");
            Assert.Contains("1 Results", session.Screen.Render());
            Assert.DoesNotContain("| PRODUCT", session.Screen.Text);
            session.Screen.Tap("Know-how");
            Assert.Contains("2 Results", session.Screen.Render());

            // The know-how hit is a row with the product's image, its name and a PDF icon. Tapping
            // it opens that product's page.
            session.Screen.Tap("row (p-vela.png) | Flush plate Vela | (icon_pdf)");
            Assert.True(Shows(session, "(ProductPage)"), session.Screen.Text);
            Assert.Contains("tap: KnowHowItemView", session.Screen.Text);   // on its know-how tab
            Assert.Contains("Installation instructions Vela", session.Screen.Text);
        }

        [Fact]
        public void ReachingTheEndOfTheHitsAppendsTheNextPage()
        {
            using var session = TestApp.StartAtHome();
            OpenSearchTab(session);
            Search(session, "gasket");   // 21 spare parts, 20 a page
            // With 21 hits and 20 a page, the total already says 21 while only the first page is
            // loaded.
            Assert.True(Shows(session, "21 Results"), session.Screen.Text);
            // Rows are counted by their "row " target prefix, so exactly 20 are on screen.
            Assert.Equal(20, session.Screen.Targets.Count(t => t.StartsWith("row ")));
            Assert.DoesNotContain("Gasket 21", session.Screen.Text);

            // Scrolling to the end asks for the second page, which holds the one remaining hit.
            session.Screen.Tap("scroll to-end");
            Assert.True(Shows(session, "Gasket 21"), session.Screen.Text);
            // 20 + 1 = 21 rows, so the second page is appended, not swapped in.
            Assert.Equal(21, session.Screen.Targets.Count(t => t.StartsWith("row ")));
            // The total stays at 21 as pages load.
            Assert.Contains("21 Results", session.Screen.Text);
        }

        [Fact]
        public void NothingFoundOffersItsOptionsAndBrowsingOpensTheRootCatalogueOnHome()
        {
            using var session = TestApp.StartAtHome();
            OpenSearchTab(session);
            Search(session, "nothingmatches");
            // With no hits, the page shows its message and all three alternatives.
            Assert.True(Shows(session, "We could not find anything"), session.Screen.Text);
            foreach (var option in new[] { "BARCODE SCANNER", "PRODUCT FINDER", "BROWSE CATALOGUE" })
                Assert.Contains(option, session.Screen.Text);

            // This button opens CatalogPage. Closing that page then lands on the Home tab rather
            // than back on Search.
            session.Screen.Tap("button icon_scan_rect_white");
            TestApp.CloseTutorial(session);
            Assert.True(Shows(session, "BROWSE CATALOGUE"), session.Screen.Text);
            Assert.Contains("(CatalogPage)", session.Screen.Text);
            session.Screen.Tap("toolbar <icon_close_dark>");
            Assert.Contains("(NavigationContentPage/HomeTab)", session.Screen.Render());
        }

        [Fact]
        public void ShortTextsAreNotSearchedAndOfflineTheSearchIsDisabledUntilOnline()
        {
            using var session = TestApp.StartAtHome();
            OpenSearchTab(session);
            // The text holds only two letters between spaces, and the search is expected not to
            // run.
            Search(session, " fl ");
            session.Screen.Wait(300);
            // After 300 ms neither a count nor the no-hit message is shown, so no search ran.
            Assert.DoesNotContain("Results", session.Screen.Render());
            Assert.DoesNotContain("We could not find anything", session.Screen.Text);

            DesktopPlatform.SetNetworkAccess(NetworkAccess.None);
            // Cutting access brings the error view with RETRY to the Search tab.
            Assert.True(Shows(session, "RETRY"), session.Screen.Text);
            session.Screen.TypeInto(SearchBar, "flush plate");
            // Text typed while offline leaves the search control disabled.
            Assert.Contains("(disabled)", session.Screen.Render());
            session.Screen.Tap("RETRY");
            // RETRY while still offline keeps the error.
            Assert.True(Shows(session, "No internet connection"), session.Screen.Text);

            DesktopPlatform.SetNetworkAccess(NetworkAccess.Internet);
            TestApp.CloseTutorial(session);
            // Back online, a tap on the bar submits the text typed while offline, and its five
            // hits come in.
            session.Screen.Tap(SearchBar);
            Assert.True(Shows(session, "5 Results"), session.Screen.Text);
        }

        [Fact]
        public void AMarketChangeClearsTheSearchTextAndResults()
        {
            using var session = TestApp.StartAtHome();
            OpenSearchTab(session);
            Search(session, "flush plate");
            // Results are on screen before the market change, so their absence afterwards means
            // they were cleared.
            Assert.True(Shows(session, "5 Results"), session.Screen.Text);

            // The More tab's Country row leads to the country list. Deutschland and Done switch
            // the market.
            session.Screen.Tap("icon_menu_burger");
            session.Screen.Tap("Country");
            session.Screen.Tap("Deutschland");
            session.Screen.Tap("Done");
            session.Screen.Tap("icon_search");
            TestApp.CloseTutorial(session);
            var search = session.Screen.Render();
            // The empty bar now shows a German placeholder, so the Search tab took up the new
            // market.
            Assert.Contains("SearchBar \"\" (Produkte", search);
            Assert.DoesNotContain("Flush plate", search);
            // No German result count is shown, so the old search was not run again.
            Assert.DoesNotContain("Ergebnisse", search);
        }
    }
}
