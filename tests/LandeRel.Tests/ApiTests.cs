// API rules: the app's own services (as App wires them to the API stand-in), called as the view models call them: text
// search paging, fuzzy retry and empty answers, lookups of unknown keys, a cancelled download, the offline path.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Common.Models.ImageRecognitionApi;
using LandeRel.Common.Services;
using LandeRel.Resources;
using LandeRel.Search;
using Refit;
using Xamarin.Essentials;
using Xunit;

namespace LandeRel.Tests
{
    /// <summary>
    /// xUnit tests that call the app's own services the way its view models do. Each test opens a
    /// session with using, so the session is disposed even when an assertion fails, and it resolves
    /// services only after that start.
    /// </summary>
    public class ApiTests
    {
        /// <summary>A service of the running app.</summary>
        static T Get<T>() => App.Current.Services.GetService<T>();

        /// <summary>Runs an async call off the UI thread (whose context only the screen pumps) and waits for it.</summary>
        static T Run<T>(Func<Task<T>> call) => Task.Run(call).GetAwaiter().GetResult();

        /// <summary>
        /// This is a property, so it reads the current market code on every use; a market saved
        /// during the session is the one the lookups send.
        /// </summary>
        static string Market => MarketManager.CurrentMarketCode;

        [Fact]
        public void TextSearchFindsByNamePagesRetriesFuzzyAndReportsEmptyAndUnknownArticles()
        {
            using var session = TestApp.StartAtHome();
            var search = Get<ITextSearchService>();

            // The arguments read as query, page size and page index. With two matching products
            // and a page size of 1, page 0 holds one product and is not the last page; page 1
            // holds the other and is the last.
            var first = Run(() => search.Search("flush plate", 1, 0));   // two products, one spare part ("...flush plates")
            Assert.Null(first.Error);
            Assert.Equal((2, 1, false), (first.TotalProducts, first.Products.Count, first.IsProductsLastPage));
            // Single also checks that exactly one spare part came back, next to the products.
            Assert.Equal("SPA_240003", first.SpareParts.Single().SparePartOverview.Key);
            var second = Run(() => search.Search("flush plate", 1, 1));
            Assert.True(second.IsProductsLastPage);
            // Different keys on the two pages show the paging moves on and does not repeat the
            // first product.
            Assert.NotEqual(first.Products[0].Key, second.Products[0].Key);

            // The stored name is "Arco" (see the lookup test below), so "Acro" with its letters
            // swapped can only match through the fuzzy retry.
            Assert.Equal("PRO_10001", Run(() => search.Search("Acro", 20, 0)).Products.Single().Key);   // nothing exact: retried fuzzy
            Assert.Equal("PRO_10001", Run(() => search.Search("115.770", 20, 0)).Products.Single().Key);   // incomplete article number

            // The tuple checks four values at once. An empty answer has zero products and zero
            // spare parts but NotFound false, so it is kept apart from a 404.
            var empty = Run(() => search.Search("qwertzuiop", 20, 0));
            Assert.Equal((0, 0, 0, false), (empty.TotalProducts, empty.Products.Count, empty.TotalSpareParts, empty.NotFound));

            // A full article number finds exactly one product.
            Assert.Equal("PRO_10006", Run(() => search.SearchByArticleNumber("109.781.00.1")).Products.Single().Key);
            Assert.True(Run(() => search.SearchByArticleNumber("999.999.99.9")).NotFound);   // 404
        }

        [Fact]
        public void LookupsFindByKeyAndAnUnknownKeyThrowsNotFoundOrGivesAnError()
        {
            using var session = TestApp.StartAtHome();
            var products = Get<IProductSearchService>();
            var spareParts = Get<ISparePartsSearchService>();

            var product = Run(() => products.GetProduct(Market, "PRO_10001"));
            // The product's id, name and article count are compared in one tuple.
            Assert.Equal(("10001", "Flush plate Arco", 2), (product.ProductId, product.Name, product.Articles.ArticlesList.Count));
            Assert.Equal("Fill valve type 380", Run(() => spareParts.SearchSparePartById("SPA_240001")).SparePartOverview.Name);

            // Run waits for Assert.ThrowsAsync, which returns the caught Refit ApiException, so
            // its StatusCode can be compared.
            Assert.Equal(HttpStatusCode.NotFound, Run(() => Assert.ThrowsAsync<ApiException>(() => products.GetProduct(Market, "PRO_99999"))).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Run(() => Assert.ThrowsAsync<ApiException>(() => spareParts.SearchSparePartById("SPA_999999"))).StatusCode);

            // 404s that the services turn into an error
            Assert.False(string.IsNullOrEmpty(Run(() => Get<ICategorySearchService>().SearchCategory("CAT_000000", 2, CategoryContentFilter.Products)).Error));
            // The synchronous GetData runs inside the lambda that Run starts with Task.Run, so it
            // too runs off the UI thread; Task.FromResult only fits it to Run's signature.
            Assert.False(string.IsNullOrEmpty(Run(() => Task.FromResult(Get<IProductIdentificationService>().GetData(Market, "boilers"))).Error));
            // A fresh Guid as the id guarantees no stored prediction matches.
            var unknownPrediction = new PredictionDto { PredictionId = Guid.NewGuid().ToString(), ExpectedModel = "tera-8" };
            Assert.False(string.IsNullOrEmpty(Run(() => Task.FromResult(Get<Common.Services.IImageRecognitionService>().UploadPrediction(Market, unknownPrediction))).Error));
        }

        [Fact]
        public void ADownloadCancelledWhileItsRequestRunsIsReportedOnce()
        {
            // Port 0 lets the system choose a free port. The listener takes the connection but
            // never replies, so the download stays in flight until it is cancelled.
            var slowServer = new TcpListener(IPAddress.Loopback, 0);   // accepts, never answers
            slowServer.Start();
            try
            {
                using var session = TestApp.StartAtHome();
                var reports = new ConcurrentQueue<AsyncDownloadCompletedEventArgs>();
                var cancellation = new CancellationTokenSource();
                // The URL uses the port chosen at Start. reports.Enqueue is the completion
                // callback, so every report the download sends is collected.
                Get<IApiServices>().DownloadItemAsync($"http://127.0.0.1:{((IPEndPoint)slowServer.LocalEndpoint).Port}/slow.pdf", cancellation, reports.Enqueue);
                // This waits up to five seconds for the app to connect, so the Cancel below lands
                // while the request is really running.
                Assert.True(slowServer.AcceptTcpClientAsync().Wait(5000));
                cancellation.Cancel();
                // The delay leaves room for a late second report; Single then fails on zero
                // reports or on two.
                Task.Delay(1000).Wait();
                Assert.True(reports.Single().Cancelled);
            }
            finally
            {
                // The listener is stopped in finally, which frees the port even when an assertion
                // fails.
                slowServer.Stop();
            }
        }

        [Fact]
        public void OfflineTheSettingsServiceAnswersNullAndTheCatalogIsUnreachable()
        {
            using var session = TestApp.StartAtHome();
            var settings = Get<IOnlineSettingsService>();
            // This baseline shows the catalog is reachable before the network is switched off.
            Assert.True(ConnectivityProvider.IsCatalogReachable());
            try
            {
                // From here the platform reports no network access; the sync and async settings
                // calls must answer null and not throw.
                DesktopPlatform.SetNetworkAccess(NetworkAccess.None);
                Assert.False(Get<IApiServices>().IsNetworkAccessInternet);
                Assert.Null(Run(() => Task.FromResult(settings.GetOnlineSettings())));
                Assert.Null(Run(() => settings.GetOnlineSettingsAsync(Market)));
                Assert.Null(Run(() => settings.GetCatalogMarketSettingAsync(Market)));
                Assert.False(ConnectivityProvider.IsCatalogReachable());
            }
            finally
            {
                // Internet access is restored in finally, so a failing assertion cannot leave
                // later tests offline.
                DesktopPlatform.SetNetworkAccess(NetworkAccess.Internet);
                TestApp.CloseTutorial(session);   // Home shows it again once online: let that happen in this session
            }
            // Once online again, the same call answers with data.
            Assert.NotNull(Run(() => settings.GetOnlineSettingsAsync(Market)).Data);
            Assert.True(ConnectivityProvider.IsCatalogReachable());
        }
    }
}
