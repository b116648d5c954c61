// My stuff jobs: bookmarks from the pages listed per tab and market, offline copies per tab, opening a bookmark online /
// offline / neither, the row menu, downloads across a connection drop, market change and first selection, old versions.
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LandeRel.Common.Models;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Common.Services;
using LandeRel.Host;
using LandeRel.MyStuff;
using LandeRel.Resources;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xunit;

namespace LandeRel.Tests
{
    /// <summary>
    /// These helpers read PopupNavigation's stack directly to find tutorial popups, and they stop
    /// at dialogs so the test can answer them.
    /// </summary>
    public class MyStuffTests
    {
        /// <summary>
        /// App.Current is read on each use, so the service always comes from the app that is
        /// running at that moment, also after a session has been replaced.
        /// </summary>
        static IBookmarkService Bookmarks => App.Current.Services.GetService<IBookmarkService>();

        /// <summary>Runs the screen until it shows the text, closing the tutorial popups that come up meanwhile.</summary>
        static bool Shows(HostSession session, string text, int ms = 5000) => session.Screen.WaitUntil(() =>
        {
            // A dialog takes precedence over popups: when one is shown, or no popup is up, the
            // poll only checks the rendered text.
            if (!PopupNavigation.Instance.PopupStack.Any() || session.Screen.HasDialog) return session.Screen.Render().Contains(text);
            // Otherwise one popup is closed and the poll reports not yet done, so the wait goes
            // on.
            session.Screen.Back();
            return false;
        }, ms);

        /// <summary>Closes the tutorial popups that are shown or come up within 0.3 s.</summary>
        static void Calm(HostSession session)
        {
            while (!session.Screen.HasDialog && session.Screen.WaitUntil(() => PopupNavigation.Instance.PopupStack.Any(), 300)) session.Screen.Back();
        }

        /// <summary>Taps the target (after closing a shown tutorial), then closes the tutorial it may bring.</summary>
        static void Go(HostSession session, string target)
        {
            while (PopupNavigation.Instance.PopupStack.Any()) session.Screen.Back();
            // Calm after the tap closes any tutorial the new page brings.
            session.Screen.Tap(target);
            Calm(session);
        }

        /// <summary>Answers the open dialog, then closes the tutorial that may come up.</summary>
        static void Answer(HostSession session, string button)
        {
            // Answering can lead to a page with its own tutorial, which Calm closes.
            session.Screen.Answer(button);
            Calm(session);
        }

        /// <summary>The Back key, then closes the tutorial that may come up.</summary>
        static void Back(HostSession session)
        {
            session.Screen.Back();
            Calm(session);
        }

        /// <summary>Taps the n-th (0-based) target of that description.</summary>
        static void TapNth(HostSession session, string text, int n)
        {
            // Calm first, so a late popup cannot change the list that Render then refreshes.
            Calm(session);
            session.Screen.Render();
            // Exact matches keep their positions, and the nth one is tapped by a 1-based index.
            // For targets a, x, b, x and n = 1, the second x sits at index 3, so Tap(4) is called.
            // ElementAt throws when fewer than n + 1 targets match.
            session.Screen.Tap(session.Screen.Targets.Select((t, i) => (t, i)).Where(x => x.t == text).ElementAt(n).i + 1);
        }

        /// <summary>
        /// Each bookmark of the en-GB market gets a subfolder here, named by its key and type, such
        /// as PRO_10001.products.
        /// </summary>
        static string Folder(HostSession session) => Path.Combine(session.DataDirectory, "files", "bookmark", "en-GB");

        /// <summary>Bookmarks the product of the API as its page's Bookmark item does.</summary>
        static BookmarkItem<ProductDefinition> BookmarkProduct(string key, string name = null)
        {
            // The lookup runs on the thread pool, and Result blocks until the product comes back.
            var product = Task.Run(() => App.Current.Services.GetService<IProductSearchService>().GetProduct("en-GB", key)).Result;
            // A given name replaces the API's name before saving, so a later refresh from the API
            // shows up as a name change.
            product.Name = name ?? product.Name;
            var item = new BookmarkItem<ProductDefinition>(product);
            Bookmarks.ProductSaveItems.Save(item);
            return item;
        }

        /// <summary>Starts the app in the phone stand-in host (a new process) on the data folder, runs the commands, quits.</summary>
        static string RunHost(string data, params string[] commands)
        {
            // The host executable lies next to the test assembly and is given the data folder.
            var start = new ProcessStartInfo(Path.Combine(System.AppContext.BaseDirectory, "LandeRel.Host"), $"--data \"{data}\"")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true
            };
            using var host = Process.Start(start);
            // Commands go one per line with "q" added last; for example, ("offline", "b") sends
            // "offline\nb\nq\n".
            host.StandardInput.Write(string.Join("\n", commands.Append("q")) + "\n");
            // Output is read to its end before waiting, so a host that writes more than the pipe
            // holds cannot block both processes.
            var output = host.StandardOutput.ReadToEnd();
            host.WaitForExit();
            return output;
        }

        [Fact]
        public void AProductSparePartDocumentAndVideoBookmarkedOnTheirPagesAreListedPerTabNewestFirstUnderTheMarket()
        {
            using var session = TestApp.StartAtHome();
            var screen = session.Screen;
            screen.TypeInto("search Search products", "Arco");
            // The search suggestion shows the product's name with its article count, and the wait
            // allows up to 15 s.
            Assert.True(Shows(session, "Flush plate Arco | 2 articles", 15000), screen.Text);
            Go(session, "Flush plate Arco | 2 articles");
            // The toolbar Bookmark on the product page saves the product.
            Go(session, "toolbar Bookmark");
            Go(session, "Know-how");
            // The first ellipsis menu belongs to the document row and the second to the first
            // video. Each BOOKMARK answer saves that item.
            TapNth(session, "tap (icon_ellipsis)", 0);
            Answer(session, "BOOKMARK");   // the document
            TapNth(session, "tap (icon_ellipsis)", 1);
            Answer(session, "BOOKMARK");   // the first video
            Go(session, "Spare parts");
            // The arrow opens the spare part's page, whose toolbar bookmarks it.
            Go(session, "icon_arrow_right");
            Go(session, "toolbar Bookmark");
            // Two Backs leave the spare part's page and then the product's page.
            Back(session);
            Back(session);

            Go(session, "icon_profile");
            Assert.Contains("row: (p-arco.png) | Flush plate Arco | 2 articles", screen.Render());
            Go(session, "Spare parts");
            // The spare-parts tab lists the bookmarked part with its year range.
            Assert.Contains("row: (sp-actuator.png) | Actuator mechanism for flush plates | 2010 - 2024", screen.Render());
            Go(session, "Know-how");
            // The icon name in each row's first parentheses tells a video from a PDF.
            var rows = Regex.Matches(screen.Render(), @"row: \((icon_\w+)\)").Select(m => m.Groups[1].Value);
            Assert.Equal(new[] { "icon_video", "icon_pdf" }, rows);   // newest first
            // Products and spare parts get folders named by key and type. Documents and videos get
            // one folder each, checked by suffix only.
            var folders = Directory.GetDirectories(Folder(session)).Select(Path.GetFileName).ToList();
            Assert.Contains("PRO_10001.products", folders);
            Assert.Contains("SPA_240003.spareparts", folders);
            Assert.Single(folders, f => f.EndsWith(".documents"));
            Assert.Single(folders, f => f.EndsWith(".videos"));
        }

        [Fact]
        public void OfflineAvailableDownloadsTheTabsItemsWithImagesAndPdfsAndOffClearsThem()
        {
            using var session = TestApp.StartAtHome();
            BookmarkProduct("PRO_10001");
            Go(session, "icon_profile");
            // The switch on the products tab makes the tab's bookmarks available offline.
            Go(session, "switch");
            // Shows waits until the row carries the offline icon.
            Assert.True(Shows(session, "2 articles | (icon_offline_available)"), session.Screen.Text);
            // The product's folder now holds the spare part's JSON, at least one image and the two
            // PDFs.
            var files = Directory.GetFiles(Path.Combine(Folder(session), "PRO_10001.products")).Select(Path.GetFileName).ToList();
            Assert.Contains("SPA_240003.json", files);
            Assert.Contains(files, f => f.EndsWith(".png"));
            Assert.Equal(2, files.Count(f => f.EndsWith(".pdf")));   // the installation instructions and the data sheet

            Go(session, "switch");
            // Switching off removes the icon and leaves only the product's own JSON.
            Assert.Contains("row: (p-arco.png) | Flush plate Arco | 2 articles | (icon_ellipsis)", session.Screen.Render());
            Assert.Equal(new[] { "PRO_10001.json" }, Directory.GetFiles(Path.Combine(Folder(session), "PRO_10001.products")).Select(Path.GetFileName));
        }

        [Fact]
        public void ABookmarkedProductOpensOnlineAndRefreshesItsCopyThenOpensFromTheCopyAfterARestartOfflineElseShowsTheRetryError()
        {
            // Both sessions below use this folder, so the second start reads what the first one
            // wrote.
            var data = TestApp.NewDataDirectory();
            using (var session = TestApp.StartAtHome(dataDirectory: data))
            {
                // The bookmark is saved under a wrong name so that the refresh becomes visible.
                BookmarkProduct("PRO_10001", "Old name");
                Go(session, "icon_profile");
                Go(session, "switch");
                Assert.True(Shows(session, "Old name | 2 articles | (icon_offline_available)"), session.Screen.Text);
                Go(session, "Old name");
                // The opened page shows the API's name, not the stored one.
                Assert.Contains("Label \"FLUSH PLATE ARCO\"", session.Screen.Render());   // from the API
                // Waits up to 30 s until both the bookmark in memory and its JSON file carry the
                // API's name.
                Assert.True(session.Screen.WaitUntil(() => Bookmarks.ProductSaveItems.GetBookmarkedItems().Single().SaveItem.Name == "Flush plate Arco"
                    && File.ReadAllText(Path.Combine(Folder(session), "PRO_10001.products", "PRO_10001.json")).Contains("\"Name\":\"Flush plate Arco\""), 30000));
            }

            // A second session on the same data folder; the first was disposed at the end of its
            // block.
            using (var session = TestApp.Start(data))
            {
                Calm(session);
                // Access is cut before the bookmark opens, so the page can only come from the
                // offline copy.
                DesktopPlatform.SetNetworkAccess(NetworkAccess.None);
                Go(session, "icon_profile");
                Go(session, "Flush plate Arco");
                // The page's two images are local file paths, and each must exist.
                var images = Regex.Matches(session.Screen.Render(), @"item: \((/[^)]+)\)").Select(m => m.Groups[1].Value).ToList();
                Assert.Equal(2, images.Count);
                Assert.All(images, image => Assert.True(File.Exists(image), image));   // the same file names as in the first run
                Back(session);

                DesktopPlatform.SetNetworkAccess(NetworkAccess.Internet);
                // With the flag set, opening online shows the generic error and marks the bookmark
                // Broken.
                AppSettings.IsCatalogApiBroken = true;
                try
                {
                    Go(session, "Flush plate Arco");
                    Assert.True(Shows(session, Strings.GenericErrorText), session.Screen.Text);
                    Assert.Equal(BookmarkItemStatus.Broken, Bookmarks.ProductSaveItems.GetBookmarkedItems().Single().BookmarkItemStatus);
                }
                finally
                {
                    // The flag is static, so it is reset in finally; a failed assert then cannot
                    // leave it set for later tests.
                    AppSettings.IsCatalogApiBroken = false;
                }
            }

            // a start in a new process (hash codes of strings differ per process) finds the copy's files too
            var output = RunHost(data, "offline", "b", "b", "b", "icon_profile", "b", "b", "r");
            // The last row naming the product gives the image path that the new process rendered.
            var image = Regex.Matches(output, @"row: \((/[^)]+)\) \| Flush plate Arco").Last().Groups[1].Value;
            Assert.True(File.Exists(image), output);
        }

        [Fact]
        public void AKnowHowTapOpensThePdfOnlineOrItsDownloadedFileOrTheVideoPageAlsoAfterTheNextStart()
        {
            var data = TestApp.NewDataDirectory();
            using var session = TestApp.StartAtHome(dataDirectory: data, ownApi: true);
            // The product's first document and first video are bookmarked under the product's
            // name.
            var product = BookmarkProduct("PRO_10001").SaveItem;
            Bookmarks.DocumentSaveItems.Save(new ProductRelatedMaterial<Document>(product.Name, product.Documents.List[0]));
            Bookmarks.VideoSaveItems.Save(new ProductRelatedMaterial<Video>(product.Name, product.Videos.List[0]));
            Go(session, "icon_profile");
            Go(session, "Know-how");

            Go(session, "row (icon_video)");
            // A video row opens VideoPage.
            Assert.Contains("(VideoPage)", session.Screen.Render());
            Back(session);
            Go(session, "row (icon_pdf)");
            // Online, a PDF row loads the document's own URL.
            Assert.True(Shows(session, "pdf loaded " + product.Documents.List[0].Url), session.Screen.Text);
            Back(session);

            Go(session, "switch");
            Assert.True(Shows(session, "(icon_offline_available)"), session.Screen.Text);
            DesktopPlatform.SetNetworkAccess(NetworkAccess.None);
            Go(session, "row (icon_pdf)");
            // Offline, after the tab's download, the PDF loads from a file: URL whose path must
            // exist.
            var file = Regex.Match(session.Screen.Render(), @"pdf loaded file://(\S+)").Groups[1].Value;
            Assert.True(File.Exists(file), session.Screen.Text);
            // Disposed here so the next session on the same folder starts after this one has
            // closed.
            session.Dispose();

            // the next start finds the API at the address the bookmark keeps
            using var next = TestApp.Start(data, ownApi: true);
            Calm(next);
            Go(next, "icon_profile");
            Go(next, "Know-how");
            Go(next, "row (icon_pdf)");
            // The next start loads the PDF from its own URL again while online.
            Assert.True(Shows(next, "pdf loaded " + product.Documents.List[0].Url), next.Screen.Text);
        }

        [Fact]
        public void TheRowMenuSharesShowsTheDataSheetDownloadsClearsAndRemovesAsTheStateAllows()
        {
            using var session = TestApp.StartAtHome();
            var screen = session.Screen;
            // Only the key and name are set, as on a product taken from a search hit.
            var hit = new BookmarkItem<ProductDefinition>(new ProductDefinition { Key = "PRO_10002", Name = "Flush plate Vela" });   // a search hit's partial product
            Bookmarks.ProductSaveItems.Save(hit);
            BookmarkProduct("PRO_10001");
            Go(session, "icon_profile");
            // Menu opens the first row's menu and returns the rendered screen.
            string Menu() { Go(session, "tap (icon_"); return screen.Render(); }

            // Before a download, the menu offers going offline and does not offer removing offline
            // data.
            Assert.Contains("AVAILABLE OFFLINE", Menu());
            Assert.DoesNotContain("REMOVE OFFLINE DATA", screen.Text);
            Answer(session, "SHARE");
            // The shared link names PRO_10001, so the first row is Arco, the later-saved bookmark.
            Assert.True(screen.WaitUntil(() => session.Devices.Share.SharedLinks.Any(l => l.Contains("nr=PRO_10001"))));
            Menu();
            Answer(session, "AVAILABLE OFFLINE");
            Assert.True(Shows(session, "(icon_offline_available)"), screen.Text);
            // After the download, the menu offers removing the offline data instead of
            // downloading.
            Assert.Contains("REMOVE OFFLINE DATA", Menu());
            Assert.DoesNotContain("AVAILABLE OFFLINE", screen.Text);
            Answer(session, "REMOVE OFFLINE DATA");
            // Removing the offline data takes the row's offline icon away.
            Assert.DoesNotContain("(icon_offline_available)", screen.Render());
            Menu();
            Answer(session, "VIEW DATA SHEET (PDF)");
            // The data sheet opens from the API's product path for the market.
            Assert.True(Shows(session, "pdf loaded " + TestApp.Api.BaseUrl + "/catalog-svc/en-GB/products/PRO_10001/datasheet.pdf"), screen.Text);
            Go(session, "icon_profile");   // back to the tab's first page
            Menu();
            Answer(session, "REMOVE BOOKMARK");
            // Removing the bookmark also deletes its folder.
            Assert.DoesNotContain("Flush plate Arco", screen.Render());
            Assert.False(Directory.Exists(Path.Combine(Folder(session), "PRO_10001.products")));

            // the partial product is loaded before its download, without blocking the screen
            Menu();
            // The first row is now the partial Vela bookmark. Its download fills in the product,
            // which then has CanBeCombinedWith set.
            Answer(session, "AVAILABLE OFFLINE");
            Assert.True(Shows(session, "(icon_offline_available)"), screen.Text);
            Assert.NotNull(hit.SaveItem.CanBeCombinedWith);
        }

        [Fact]
        public void ADroppedConnectionCancelsARunningDownloadThatResumesWhenItReturns()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint
            // below.
            var slowServer = new TcpListener(IPAddress.Loopback, 0);   // accepts, never answers
            slowServer.Start();
            try
            {
                using var session = TestApp.StartAtHome();
                // The document's URL points at that listener, so its download stays in progress
                // until cancelled.
                var url = $"http://127.0.0.1:{((IPEndPoint)slowServer.LocalEndpoint).Port}/slow.pdf";
                var document = new ProductRelatedMaterial<Document>("Flush plate Arco", new Document { Url = url, Description = "Slow", Languages = new[] { "EN" } });
                Bookmarks.DocumentSaveItems.Save(document);
                Go(session, "icon_profile");
                Go(session, "Know-how");
                Go(session, "switch");
                // The status Downloading shows that the request is in flight.
                Assert.True(session.Screen.WaitUntil(() => document.BookmarkItemStatus == BookmarkItemStatus.Downloading));

                DesktopPlatform.SetNetworkAccess(NetworkAccess.None);
                // Dropping access cancels the download: the row shows the cancelled icon and the
                // status changes.
                Assert.True(Shows(session, "Slow | EN | (icon_offline_cancelled)"), session.Screen.Text);
                Assert.Equal(BookmarkItemStatus.DownloadCancelled, document.BookmarkItemStatus);
                // The only JSON file under the market folder stores the cancelled status.
                Assert.Contains("\"BookmarkItemStatus\":3", File.ReadAllText(Directory.GetFiles(Folder(session), "*.json", SearchOption.AllDirectories).Single()));

                DesktopPlatform.SetNetworkAccess(NetworkAccess.Internet);
                // Once access returns, the download restarts without a tap.
                Assert.True(session.Screen.WaitUntil(() => document.BookmarkItemStatus == BookmarkItemStatus.Downloading), document.BookmarkItemStatus.ToString());
            }
            finally
            {
                // The listener is stopped in finally, so the port is freed even when an assert
                // fails.
                slowServer.Stop();
            }
        }

        [Fact]
        public void TheFirstMarketTakesEarlierBookmarksAndAChangeShowsTheOtherMarketsAfterTheRemovedBookmarksAlert()
        {
            var data = TestApp.NewDataDirectory();
            // Data shaped as an older version left it: a stored market en-NT and one product
            // bookmark under that market's folder.
            File.WriteAllText(Path.Combine(data, "preferences.json"), "{\"MarketCode\":\"en-NT\"}");   // an older version's market
            Directory.CreateDirectory(Path.Combine(data, "files", "bookmark", "en-NT", "PRO_10001.products"));
            File.WriteAllText(Path.Combine(data, "files", "bookmark", "en-NT", "PRO_10001.products", "PRO_10001.json"),
                "{\"SaveItem\":{\"Key\":\"PRO_10001\",\"Name\":\"Flush plate Arco\"}}");
            using var session = TestApp.StartAtHome(dataDirectory: data);
            var screen = session.Screen;
            // No dialog appears at start: the bookmark is carried over, not reported as removed.
            Assert.False(screen.HasDialog);
            Go(session, "icon_profile");
            Assert.Contains("row: Flush plate Arco", screen.Render());
            // The bookmark now lists under the new market and sits in the en-GB folder.
            Assert.True(Directory.Exists(Path.Combine(Folder(session), "PRO_10001.products")));

            // Goes to the More tab, through its country row, picks the country and confirms with
            // the toolbar button.
            void ChooseCountry(string country)
            {
                Go(session, "icon_menu_burger");
                Go(session, "icon_arrow_right");   // the country row
                Go(session, country);
                Go(session, "toolbar ");
            }
            ChooseCountry("Deutschland");
            // Leaving the market reports its bookmarks as removed, and the new market's My stuff
            // tab is empty.
            Assert.True(Shows(session, "ALERT : " + Strings.RemovedBookmarksAlert), screen.Text);
            Answer(session, "OK");
            Go(session, "icon_profile");
            Assert.Contains(Strings.CategoriesNoContent, screen.Render());

            ChooseCountry("United Kingdom");
            // Germany had no bookmarks to remove, so no alert comes.
            Assert.False(screen.HasDialog);   // no bookmarks in Germany
            Go(session, "icon_profile");
            // Back in the UK, the first market's bookmark shows again.
            Assert.Contains("row: Flush plate Arco", screen.Render());
        }

        [Fact]
        public void BookmarksOfAnOlderVersionAreConvertedOnce()
        {
            var data = TestApp.NewDataDirectory();
            var files = Path.Combine(data, "files");
            // Data shaped as an older version: market and versions stored, one list file per kind,
            // and a video folder named by an old-style id.
            Directory.CreateDirectory(Path.Combine(files, "bookmark", "en-GB", "7.videos"));
            File.WriteAllText(Path.Combine(data, "preferences.json"), "{\"MarketCode\":\"en-GB\",\"MarketCodeVersion\":\"1.0\",\"OnboardingVersion\":\"1.0\"}");
            File.WriteAllText(Path.Combine(files, AppSettings.OldMyStuffProductsStorageFileName), "[{\"Key\":\"PRO_10001\",\"Name\":\"Flush plate Arco\"}]");
            File.WriteAllText(Path.Combine(files, AppSettings.OldMyStuffSparePartsStorageFileName), "[{\"SparePartOverview\":{\"Key\":\"SPA_240003\",\"Name\":\"Actuator mechanism\"}}]");
            File.WriteAllText(Path.Combine(files, AppSettings.OldMyStuffDocumentsStorageFileName),
                "[{\"ProductName\":\"Flush plate Arco\",\"Material\":{\"Url\":\"http://127.0.0.1:9/ii.pdf\",\"Description\":\"Instructions\",\"Languages\":[\"EN\"]}}]");
            File.WriteAllText(Path.Combine(files, AppSettings.OldMyStuffVideosStorageFileName), "[{\"ProductName\":\"Flush plate Arco\",\"Material\":{\"YoutubeId\":\"LRvidArco01\"}}]");
            File.WriteAllText(Path.Combine(files, "bookmark", "en-GB", "7.videos", "7.json"), "{\"ProductName\":\"Flush plate Vela\",\"Material\":{\"YoutubeId\":\"LRvidPlate2\"}}");   // an older id

            // The market is already stored in the data, so the app is started with it directly.
            using var session = TestApp.Start(data);
            Calm(session);
            Go(session, "icon_profile");
            Assert.Contains("row: Flush plate Arco", session.Screen.Render());
            Go(session, "Spare parts");
            Assert.Contains("row: Actuator mechanism", session.Screen.Render());
            Go(session, "Know-how");
            // Three know-how rows: the listed document, the listed video and the video from the
            // old folder.
            Assert.Equal(3, Regex.Matches(session.Screen.Render(), "row: ").Count);
            Assert.Contains("Flush plate Vela", session.Screen.Text);
            // No mystuff_*.json file remains, so a later start finds nothing left to convert.
            Assert.Empty(Directory.GetFiles(files, "mystuff_*.json"));
            // The new folder id is the MD5 hash of the video id and the product name joined by
            // "|".
            var videoId = Common.Extensions.ObjectExtensions.GetMd5Hash("LRvidPlate2|Flush plate Vela");
            Assert.True(Directory.Exists(Path.Combine(Folder(session), videoId + ".videos")));   // moved to its hash-based id
            Assert.False(Directory.Exists(Path.Combine(Folder(session), "7.videos")));
            // The stored convert version marks the conversion as done.
            Assert.Equal("1.0", Preferences.Get(PreferenceKeys.BookmarkVideoConvertVersionKey, null));
        }
    }
}
