// Product page, spare-part page, know-how documents and videos, gallery, text size and the page menus.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models;
using LandeRel.Common.Services;
using LandeRel.Common.Views;
using LandeRel.Host;
using LandeRel.MyStuff;
using LandeRel.Search.Product;
using LandeRel.SpareParts;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace LandeRel.Tests
{
    /// <summary>
    /// Each fact starts a fresh HostSession through Open, drives it by tapping rendered targets,
    /// and asserts on the rendered text, the app's services, and the side effects recorded by
    /// DesktopPlatform and the session's devices.
    /// </summary>
    public class ProductTests
    {
        /// <summary>
        /// Open waits for this exact text to appear in the rendered screen and then taps it, so it
        /// must match the hit's label character for character.
        /// </summary>
        const string Arco = "Flush plate Arco | 2 articles";

        /// <summary>
        /// Resolved from the running app's service provider on every access, so each fact sees the
        /// bookmarks of its own session's app.
        /// </summary>
        static IBookmarkService Bookmarks => App.Current.Services.GetService<IBookmarkService>();

        /// <summary>Starts at Home, searches and taps the hit, then waits for its page.</summary>
        static HostSession Open<TPage>(string search = "Arco", string hit = Arco) where TPage : Page
        {
            // The search bar is looked up among the Home page's logical descendants on the UI
            // thread, because the element tree is live UI state.
            var session = TestApp.StartAtHome();
            // a user taps the search bar (which clears it) before typing: the host's typing does both at once
            var bar = session.UiThread.Invoke(() => Descendants(session.Screen.CurrentPage).OfType<SearchBar>().First());
            // IsFocused is read-only, so it can only be set through its property key via
            // IElementController. The pause lets the focus reaction finish before the text
            // arrives, so that reaction cannot clear the text.
            session.UiThread.Invoke(() => ((IElementController)bar).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true));
            session.Screen.Wait(300);
            // Results arrive asynchronously, so WaitUntil re-renders until the hit's text appears.
            // On a timeout, the message is the screen text, which shows what was there instead.
            session.UiThread.Invoke(() => ((IElementController)bar).SetValueFromRenderer(SearchBar.TextProperty, search));
            Assert.True(session.Screen.WaitUntil(() => session.Screen.Render().Contains(hit)), session.Screen.Text);
            session.Screen.Tap(hit);
            // Tapping the hit navigates asynchronously, so Await blocks until a page of the
            // requested type is current.
            Await<TPage>(session);
            return session;
        }

        /// <summary>
        /// A depth-first, pre-order walk over LogicalChildren with the element itself first. For
        /// example, a page holding a grid that holds a bar yields page, grid, bar.
        /// </summary>
        static IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));

        /// <summary>Runs the screen until the page shows, closing the tutorial popups that come up meanwhile.</summary>
        static void Await<TPage>(HostSession session) where TPage : Page
        {
            var screen = session.Screen;
            Assert.True(screen.WaitUntil(() =>
            {
                // While waiting, any popup that is not a dialog is dismissed with Back. Dialogs
                // are left in place so a fact can answer them with Answer.
                if (screen.Popups.Any() && !screen.HasDialog) screen.Back();
                return screen.CurrentPage is TPage;
            }), screen.Render());
            // A tutorial can come with the page itself, so it is closed again once the page is
            // current.
            TestApp.CloseTutorial(session);
        }

        /// <summary>Runs the screen until it shows the text, closing the tutorial popups that come up meanwhile.</summary>
        static void Shows(HostSession session, string text) => Assert.True(session.Screen.WaitUntil(() =>
            session.Screen.Popups.Any() && !session.Screen.HasDialog ? !session.Screen.Back() : session.Screen.Render().Contains(text)), session.Screen.Text);

        /// <summary>Taps the n-th (0-based) target whose description starts with the text.</summary>
        static void TapNth(Screen screen, string text, int n = 0)
        {
            // Render refreshes Targets, which can be stale after the previous tap.
            screen.Render();
            // Each target is paired with its 0-based position, filtered by the prefix, and the
            // n-th match is tapped by position + 1, the number Tap takes. With targets "tap A",
            // "x", "tap B", text "tap" and n = 1, the match is at position 2, so Tap(3). ElementAt
            // throws if fewer than n + 1 targets match.
            screen.Tap(screen.Targets.Select((t, i) => (t, i)).Where(x => x.t.StartsWith(text)).ElementAt(n).i + 1);
        }

        /// <summary>Turns the phone: the screen, Forms' orientation and the layout of the page shown, as the phone does.</summary>
        static void Turn(HostSession session, bool landscape)
        {
            // Pixel size and density give the layout sizes below: 1920 / 3 = 640 and 1080 / 3 =
            // 360.
            DesktopPlatform.SetMainDisplayInfo(landscape
                ? new DisplayInfo(1920, 1080, 3, DisplayOrientation.Landscape, DisplayRotation.Rotation90, 60)
                : new DisplayInfo(1080, 1920, 3, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60));
            var page = session.Screen.CurrentPage;
            session.UiThread.Invoke(() =>
            {
                // Both the Forms orientation and a new layout are set, because pages can react to
                // either one. Both are set on the UI thread since they touch live elements.
                Device.Info.CurrentOrientation = landscape ? DeviceOrientation.Landscape : DeviceOrientation.Portrait;
                page.Layout(landscape ? new Rectangle(0, 0, 640, 360) : new Rectangle(0, 0, 360, 640));
            });
            // Settle lets the size and orientation handlers run before the caller asserts.
            session.Screen.Settle();
        }

        [Fact]
        public void AProductHitOpensTheFullProductWithImagesAndTabsSavedAsRecentAndACombinableRowOpensThatProduct()
        {
            // Only one render is taken, and every check below reads that snapshot.
            using var session = Open<ProductPage>();
            var screen = session.Screen.Render();
            // the hit has no "can be combined" list: its rows come from the full product
            foreach (var text in new[] { "item: (p-arco.png)", "item: (p-arco-2.png)", "FLUSH PLATE ARCO", "\"Product\"", "\"Spare parts\"", "\"Know-how\"", "Flush plate Vela | 1 article" })
                Assert.Contains(text, screen);
            // Single also proves that opening the hit recorded exactly one recent item, keyed by
            // the product's key.
            var recent = App.Current.Services.GetService<IRecentSearchService>().GetRecentItems().Single();
            Assert.Equal(("PRO_10001", SearchResultTypes.Product), (recent.Key, recent.SearchResultType));

            // A combinable row is a link. Shows waits for the other product's upper-case title.
            session.Screen.Tap("Flush plate Vela | 1 article");
            Shows(session, "FLUSH PLATE VELA");
        }

        [Fact]
        public void TheProductsTabListsItsSectionsEachExpandButtonShowsAllAndCollapsesAndItsLinksOpen()
        {
            using var session = Open<ProductPage>();
            var screen = session.Screen;
            // Each check renders anew, so text that appears later in the loading still counts.
            foreach (var text in new[] { "246 mm", "• For concealed cisterns Nova 12 cm", "• Dual flush", "• Fixing frame", "• Cistern", "115.770.DW.5", "chrome", "Front actuation" })
                Assert.Contains(text, screen.Render());
            // technical data and additional information (four items in one group) show three until expanded
            foreach (var (button, hidden) in new[] { (0, "13 mm"), (1, "Mounting without screws") })
            {
                Assert.DoesNotContain(hidden, screen.Render());
                TapNth(screen, "tap SHOW MORE", button);
                Assert.Contains(hidden, screen.Render());
                TapNth(screen, "tap SHOW LESS");
                Assert.DoesNotContain(hidden, screen.Render());
            }

            screen.Tap("Flush plates overview");
            // Opening a PDF link hands it to the platform, which records the URL in Opened; the
            // URL is built from the API's base URL.
            Assert.Contains(session.Api.BaseUrl + "/catalog-data/files/overview-flush.pdf", DesktopPlatform.Opened);
            screen.Tap("Installation frame WC 112 cm | 2 articles");
            Shows(session, "INSTALLATION FRAME WC 112 CM");
        }

        [Fact]
        public void TheSparePartsTabShowsTheFirstSparePartAndOpenDetailsPushesItsPageOnlyWhileTheCatalogueIsReachable()
        {
            using var session = Open<ProductPage>();
            var screen = session.Screen;
            screen.Tap("Spare parts");
            Shows(session, "ACTUATOR MECHANISM FOR FLUSH PLATES");
            Assert.Contains("Actuator rods", screen.Text);

            // Offline, the details arrow does nothing, so the product page stays current.
            DesktopPlatform.SetNetworkAccess(NetworkAccess.None);
            screen.Tap("imagebutton icon_arrow_right");
            Assert.IsType<ProductPage>(screen.CurrentPage);
            // After going back online, Settle lets the app see the change before the arrow is
            // tapped again.
            DesktopPlatform.SetNetworkAccess(NetworkAccess.Internet);
            screen.Settle();
            screen.Tap("imagebutton icon_arrow_right");
            Await<SparePartsPage>(session);
            Assert.Contains("\"Information\"", screen.Render());
        }

        [Fact]
        public void KnowHowListsDocumentsThenVideosOpensEachOnlineAndItsRowMenuBookmarksAndShares()
        {
            using var session = Open<ProductPage>();
            var screen = session.Screen;
            screen.Tap("Know-how");
            TestApp.CloseTutorial(session);
            screen.Render();
            // "tap (icon_" is 10 characters long, so the next 3 characters are "pdf" or "vid". A
            // target "tap (icon_video)" yields "vid". The expected sequence also fixes the order:
            // documents first, then videos.
            Assert.Equal(new[] { "pdf", "vid", "vid" }, screen.Targets.Where(t => t.StartsWith("tap (icon_pdf") || t.StartsWith("tap (icon_video")).Select(t => t.Substring(10, 3)));

            TapNth(screen, "tap (icon_pdf)");
            Await<PdfDocumentPage>(session);
            Assert.Contains("pdf loaded " + session.Api.BaseUrl + "/catalog-data/files/ii-arco.pdf", screen.Render());
            screen.Back();
            Await<ProductPage>(session);
            // The first video row is the one opened here, and again offline below.
            TapNth(screen, "tap (icon_video)");
            Await<VideoPage>(session);
            Assert.Contains("video loaded https://www.youtube.com/embed/LRvidArco01?rel=0", screen.Render());
            screen.Back();
            Await<ProductPage>(session);
            // offline the video link is not reachable: nothing opens
            DesktopPlatform.SetNetworkAccess(NetworkAccess.None);
            TapNth(screen, "tap (icon_video)");
            Assert.IsType<ProductPage>(screen.CurrentPage);
            DesktopPlatform.SetNetworkAccess(NetworkAccess.Internet);

            // Answer picks the action in the menu dialog. Ellipsis 0 belongs to the document row
            // and ellipsis 1 to the first video, which is why the shared link is a video's.
            TapNth(screen, "tap (icon_ellipsis)");
            screen.Answer("BOOKMARK");
            Assert.Equal("Installation instructions Arco", Bookmarks.DocumentSaveItems.GetBookmarkedItems().Single().Material.Description);
            TapNth(screen, "tap (icon_ellipsis)");
            screen.Answer("REMOVE BOOKMARK");
            Assert.Empty(Bookmarks.DocumentSaveItems.GetBookmarkedItems());
            TapNth(screen, "tap (icon_ellipsis)", 1);
            screen.Answer("SHARE");
            Assert.Equal(new[] { "https://www.youtube.com/embed/LRvidArco01?rel=0" }, session.Devices.Share.SharedLinks);
        }

        [Fact]
        public void TheFullScreenButtonOpensTheGalleryAtTheCurrentImageAndCloseReturns()
        {
            using var session = Open<ProductPage>();
            var screen = session.Screen;
            // Tapping the second carousel item moves the carousel to it, and the full-screen
            // gallery must open at that item.
            screen.Tap("item (p-arco-2.png)");   // swipe to the second image
            screen.Tap("button icon_fullscreen");
            Await<FullscreenGalleryPage>(session);
            // SelectedIndex is 0-based, so 1 is the second image.
            Assert.Equal(1, ((FullscreenGalleryPageViewModel)screen.CurrentPage.BindingContext).SelectedIndex);
            // Two targets match the dark close icon, and the second one closes the gallery.
            TapNth(screen, "button icon_close_dark", 1);
            Await<ProductPage>(session);
            // Tapping the image itself opens the gallery as well.
            screen.Tap("tap (p-arco.png)");
            Await<FullscreenGalleryPage>(session);
        }

        [Fact]
        public void TheTextSizeBubbleChangesTheSizeWithinItsLimitsAndATapOutsideClosesIt()
        {
            using var session = Open<ProductPage>();
            var screen = session.Screen;
            // FontSizeProvider is a shared singleton, so the size is read straight from it rather
            // than from the screen.
            var sizes = FontSizeProvider.Instance;
            screen.Tap("toolbar <icon_textsize>");
            // The smaller button starts disabled, so the size starts at its lower limit.
            Assert.Contains("icon_smallertext_disabled", screen.Render());
            // drawn at its size, as the phone does: the divider between the halves is light gray
            var canvas = session.UiThread.Invoke(() => Descendants(screen.CurrentPage).OfType<SKCanvasView>().Single());
            var divider = SKColors.Empty;
            canvas.PaintSurface += (s, e) => divider = e.Surface.PeekPixels().GetPixelColor(100, 40);
            session.UiThread.Invoke(() => canvas.Layout(new Rectangle(0, 0, 200, 80)));
            Assert.Equal(new SKColor(0xF3, 0xF3, 0xF3), divider);
            const string bubble = "tap (icon_smaller";   // the tap area outside, then smaller, then bigger
            // Index 2 is the bigger button. Five taps are enough to reach the upper limit of 22,
            // after which the bigger button shows disabled.
            for (int i = 0; i < 5; i++) TapNth(screen, bubble, 2);
            Assert.Equal(22, sizes.SectionContentSize);
            Assert.Contains("icon_biggertext_disabled", screen.Render());
            // Five taps on index 1 bring the size back down to 14.
            for (int i = 0; i < 5; i++) TapNth(screen, bubble, 1);
            Assert.Equal(14, sizes.SectionContentSize);
            // Index 0 is the area outside the bubble, and tapping it removes the bubble's buttons
            // from the screen.
            TapNth(screen, bubble, 0);
            Assert.DoesNotContain("icon_smallertext", screen.Render());
        }

        [Fact]
        public void TheMenuSavesTheBookmarkWithItsOfflineCopyRemovesItSharesTheCatalogueLinkAndShowsTheDataSheet()
        {
            using var session = Open<ProductPage>();
            var screen = session.Screen;
            // With this preference set to true, bookmarking also downloads the product. The
            // download is asynchronous, so the status is polled until it reads OfflineAvailable.
            App.Current.Services.GetService<IPreferencesProvider>().Set(LandeRel.PreferenceKeys.BookmarkProductDownloadKey, true.ToString());
            screen.Tap("toolbar Bookmark");
            Assert.True(screen.WaitUntil(() => Bookmarks.ProductSaveItems.GetBookmarkedItems().SingleOrDefault()?.BookmarkItemStatus == BookmarkItemStatus.OfflineAvailable), screen.Render());
            screen.Tap("toolbar Remove bookmark");
            Assert.Empty(Bookmarks.ProductSaveItems.GetBookmarkedItems());

            screen.Tap("toolbar Share");
            // The expected link comes from the same manager the app uses. It runs on a pool thread
            // and its Result is awaited, so the test thread is not the one the call continues on.
            var link = Task.Run(() => OnlineSettingsManager.GetCatalogUrlAsync("PRO_10001")).Result;
            Assert.True(screen.WaitUntil(() => session.Devices.Share.SharedLinks.Contains(link)), link);
            screen.Tap("toolbar View data sheet (PDF)");
            Await<PdfDocumentPage>(session);
            Shows(session, "pdf loaded " + session.Api.BaseUrl + "/catalog-svc/en-GB/products/PRO_10001/datasheet.pdf");
        }

        [Fact]
        public void ASparePartShowsItsArticlesMainArticlesInformationAndRelatedPartsAndItsLinksOpenOtherSpareParts()
        {
            using var session = Open<SparePartsPage>("Fill valve", "Fill valve type 380");
            var screen = session.Screen;
            // Opening a spare-part hit records a recent item of the spare-parts type.
            Assert.Equal(SearchResultTypes.SpareParts, App.Current.Services.GetService<IRecentSearchService>().GetRecentItems().Single().SearchResultType);
            // An article row is no link, so the spare part's title still shows after the tap.
            screen.Tap("Float");   // an article row is no link
            Assert.Contains("FILL VALVE TYPE 380", screen.Render());

            screen.Tap("Information");
            foreach (var text in new[] { "Fits cisterns Nova 12 cm from 2005", "3/8\"", "109.721.00.1", "Flush valve type 212 | 2005" })
                Assert.Contains(text, screen.Render());
            Assert.DoesNotContain("109.740.00.1", screen.Text);   // the seventh main article
            // SHOW MORE reveals the main articles beyond those first shown, and SHOW LESS hides
            // them again.
            screen.Tap("SHOW MORE");
            Assert.Contains("109.740.00.1", screen.Render());
            screen.Tap("SHOW LESS");
            Assert.DoesNotContain("109.740.00.1", screen.Render());
            // The related part's image opens that spare part.
            screen.Tap("tap (sp-212.png)");
            Shows(session, "FLUSH VALVE TYPE 212");

            screen.Back();
            Await<SparePartsPage>(session);
            screen.Tap("Article list");
            screen.Tap("Flush valve type 212");   // a spare-part row is a link
            Shows(session, "FLUSH VALVE TYPE 212");

            // back at Home, the closed pages' views are let go (the display events do not hold them)
            var closed = session.UiThread.Invoke(() => new WeakReference(Descendants(screen.CurrentPage).OfType<SparePartsView>().Single()));
            // Two Backs close both spare-part pages and return to Home.
            screen.Back();
            screen.Back();
            Shows(session, "Recently viewed");
            // Collecting, running finalizers and collecting again also frees objects released by
            // finalizers. If IsAlive stays true, something still holds the view.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            Assert.False(closed.IsAlive);
        }

        [Fact]
        public void TheSparePartMenuBookmarksSharesAndShowsTheDataSheetAndItsTextSizeBubbleOpens()
        {
            using var session = Open<SparePartsPage>("Fill valve", "Fill valve type 380");
            var screen = session.Screen;
            screen.Tap("toolbar <icon_textsize>");
            // On this page the text-size bubble opens with its bigger button active.
            Assert.Contains("icon_biggertext_active", screen.Render());
            screen.Tap("toolbar Bookmark");
            Assert.Equal("SPA_240001", Bookmarks.SparePartSaveItems.GetBookmarkedItems().Single().SaveItem.SparePartOverview.Key);
            // After bookmarking, the toolbar shows Remove bookmark at position [2].
            Assert.Contains("toolbar [2] Remove bookmark", screen.Render());
            screen.Tap("toolbar Share");
            // The shared link is recognised by its ending, which carries the spare part's key.
            Assert.True(screen.WaitUntil(() => session.Devices.Share.SharedLinks.Any(l => l.EndsWith("nr=SPA_240001"))), screen.Text);
            screen.Tap("toolbar View data sheet (PDF)");
            Await<PdfDocumentPage>(session);
            Shows(session, "/catalog-svc/en-GB/spare-parts/SPA_240001/datasheet.pdf (");
        }

        [Fact]
        public void ADocumentPageShowsThePdfAndBookmarksItAndAPdfThatFailsShowsTheErrorViewWhoseButtonCloses()
        {
            using var session = Open<ProductPage>();
            var screen = session.Screen;
            screen.Tap("Know-how");
            TestApp.CloseTutorial(session);
            TapNth(screen, "tap (icon_pdf)");
            Await<PdfDocumentPage>(session);
            // No OK button shows while the PDF loads.
            Assert.DoesNotContain("\"OK\"", screen.Render());
            screen.Tap("toolbar Bookmark");
            Assert.Single(Bookmarks.DocumentSaveItems.GetBookmarkedItems());
            screen.Tap("toolbar Remove bookmark");
            Assert.Empty(Bookmarks.DocumentSaveItems.GetBookmarkedItems());

            // a PDF link of a web page opens this way (the Android web view client)
            var url = session.Api.BaseUrl + "/catalog-svc/en-GB/products/PRO_99999/datasheet.pdf";
            // The page is pushed straight onto MainNavigation, with the URL passed as both
            // arguments. This datasheet fails to load, which brings up the error view.
            session.UiThread.Invoke(() => App.Current.MainNavigation.PushAsync(new PdfDocumentPage(url, url)));
            Shows(session, "pdf failed " + url);
            // The error view's OK closes the failed page, leaving the earlier document page
            // current, as its file name shows.
            screen.Tap("button OK");
            Await<PdfDocumentPage>(session);
            Assert.Contains("ii-arco.pdf", screen.Render());
        }

        [Fact]
        public void TheVideoPageHidesTheStatusBarInLandscapeShowsItInPortraitAndItsMenuBookmarksAndShares()
        {
            using var session = Open<ProductPage>();
            var screen = session.Screen;
            screen.Tap("Know-how");
            TestApp.CloseTutorial(session);
            TapNth(screen, "tap (icon_video)");
            Await<VideoPage>(session);
            try
            {
                // The try/finally puts the display back to portrait even when an assert fails, so
                // later facts start in portrait.
                Turn(session, true);
                Assert.True(session.Devices.Orientation.StatusBarHidden);
                Turn(session, false);
                Assert.False(session.Devices.Orientation.StatusBarHidden);
            }
            finally { DesktopPlatform.SetMainDisplayInfo(new DisplayInfo(1080, 1920, 3, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60)); }

            screen.Tap("toolbar Bookmark");
            // The bookmark keeps the video's YouTube id, the one in the shared embed link.
            Assert.Equal("LRvidArco01", Bookmarks.VideoSaveItems.GetBookmarkedItems().Single().Material.YoutubeId);
            screen.Tap("toolbar Share");
            Assert.Equal(new[] { "https://www.youtube.com/embed/LRvidArco01?rel=0" }, session.Devices.Share.SharedLinks);
        }
    }
}
