// API jobs: each route family of the four remote APIs, through the app's own services (as App wires them to the API
// stand-in), called as the view models call them; Home's categories and search; the offline path.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using ApiServer;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Common.Models.ImageRecognitionApi;
using LandeRel.Common.Services;
using LandeRel.Home;
using LandeRel.Resources;
using LandeRel.Search;
using Refit;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace LandeRel.Tests
{
    public class ApiTests
    {
        /// <summary>A service of the running app.</summary>
        static T Get<T>() => App.Current.Services.GetService<T>();

        /// <summary>Runs an async call off the UI thread (whose context only the screen pumps) and waits for it.</summary>
        static T Run<T>(Func<Task<T>> call) => Task.Run(call).GetAwaiter().GetResult();

        static HomeTabViewModel HomeViewModel(Element e) =>
            e.BindingContext as HomeTabViewModel ?? ((IElementController)e).LogicalChildren.Select(HomeViewModel).FirstOrDefault(vm => vm != null);

        static string Market => MarketManager.CurrentMarketCode;

        [Fact]
        public void HomeShowsTheServedRootCategoriesAndItsSearchListsAProduct()
        {
            using var session = TestApp.StartAtHome();
            var home = session.Screen.Render();
            foreach (var name in new[] { "Bathroom systems", "Installation systems", "Supply systems", "Drainage systems", "Tools", "Weltavia series" })
                Assert.Contains(name, home);
            Assert.DoesNotContain("Flush plate Arco", home);

            // Focusing clears the bar (HomeTab.HandleSearchBarFocused); each text change reaches the view model through
            // its own Task.Run, so the clearing must land before the typed text or it may arrive last and wipe the results.
            session.Screen.TypeInto("search Search products", "");
            Assert.True(session.Screen.WaitUntil(() => HomeViewModel(session.Screen.CurrentPage).CurrentSearchMode != SearchMode.None));
            session.Screen.TypeInto("search Search products", "arco");
            Assert.True(session.Screen.WaitUntil(() => session.Screen.Render().Contains("Flush plate Arco")), session.Screen.Text);
        }

        [Fact]
        public void TextSearchFindsByNamePagesRetriesFuzzyAndReportsEmptyAndUnknownArticles()
        {
            using var session = TestApp.StartAtHome();
            var search = Get<ITextSearchService>();

            var first = Run(() => search.Search("flush plate", 1, 0));   // two products, one spare part ("...flush plates")
            Assert.Null(first.Error);
            Assert.Equal((2, 1, false), (first.TotalProducts, first.Products.Count, first.IsProductsLastPage));
            Assert.Equal("SPA_240003", first.SpareParts.Single().SparePartOverview.Key);
            var second = Run(() => search.Search("flush plate", 1, 1));
            Assert.True(second.IsProductsLastPage);
            Assert.NotEqual(first.Products[0].Key, second.Products[0].Key);

            Assert.Equal("PRO_10001", Run(() => search.Search("Acro", 20, 0)).Products.Single().Key);   // nothing exact: retried fuzzy
            Assert.Equal("PRO_10001", Run(() => search.Search("115.770", 20, 0)).Products.Single().Key);   // incomplete article number

            var empty = Run(() => search.Search("qwertzuiop", 20, 0));
            Assert.Equal((0, 0, 0, false), (empty.TotalProducts, empty.Products.Count, empty.TotalSpareParts, empty.NotFound));

            Assert.Equal("PRO_10006", Run(() => search.SearchByArticleNumber("109.781.00.1")).Products.Single().Key);
            Assert.True(Run(() => search.SearchByArticleNumber("999.999.99.9")).NotFound);   // 404
        }

        [Fact]
        public void CategoryTreeAndCategoryListingsComeFromTheCatalog()
        {
            using var session = TestApp.StartAtHome();
            var categories = Get<ICategorySearchService>();

            var root = Run(() => categories.SearchCategory("ROC_374547", 2, CategoryContentFilter.Products)).Category;   // CategoryIds.Root
            Assert.Equal(new[] { "MAC_298910", "MAC_100002", "MAC_100003", "MAC_100004", "MAC_100005" }, root.Subcategories.Select(c => c.Id));
            var bathroom = root.Subcategories[0];
            Assert.Equal(new[] { "CAT_298911", "CAT_298914" }, bathroom.Subcategories.Select(c => c.Id));   // furniture has no products
            Assert.Null(bathroom.Subcategories[0].Subcategories);   // depth 2
            Assert.Equal("BRC_378836", Run(() => categories.SearchCategory("SRC_374549", 2, CategoryContentFilter.Products)).Category.Subcategories.Single().Id);
            Assert.False(string.IsNullOrEmpty(Run(() => categories.SearchCategory("CAT_000000", 2, CategoryContentFilter.Products)).Error));   // 404

            var products = Run(() => categories.GetProductsForCategory("CAT_298912", 60));   // ordered by the category's order hints
            Assert.Equal(new[] { "PRO_10002", "PRO_10001" }, products.Results.Select(p => p.Key));
            Assert.Equal(new[] { "SPA_240001", "SPA_240002" }, Run(() => categories.GetSparePartsForCategory("CAT_100022", 60)).Results.Select(s => s.SparePartOverview.Key));
        }

        [Fact]
        public void ProductAndSparePartLookupsFindByKeyAndThrowNotFoundForAnUnknownKey()
        {
            using var session = TestApp.StartAtHome();
            var products = Get<IProductSearchService>();
            var spareParts = Get<ISparePartsSearchService>();

            var product = Run(() => products.GetProduct(Market, "PRO_10001"));
            Assert.Equal(("10001", "Flush plate Arco", 2), (product.ProductId, product.Name, product.Articles.ArticlesList.Count));
            Assert.Equal("Fill valve type 380", Run(() => spareParts.SearchSparePartById("SPA_240001")).SparePartOverview.Name);

            Assert.Equal(HttpStatusCode.NotFound, Run(() => Assert.ThrowsAsync<ApiException>(() => products.GetProduct(Market, "PRO_99999"))).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Run(() => Assert.ThrowsAsync<ApiException>(() => spareParts.SearchSparePartById("SPA_999999"))).StatusCode);
        }

        [Fact]
        public void EanSearchFindsTheProductOfAnArticleEanAndReportsNothingForAnUnknownOne()
        {
            using var session = TestApp.StartAtHome();
            var ean = Get<IEanSearchService>();

            var found = Run(() => ean.SearchEan("4025416000099"));   // the second article of PRO_10006
            Assert.Equal(("10006", "PRO_10006"), (found.ProductNumber, found.Product.Key));

            var unknown = Run(() => ean.SearchEan("4025416999999"));
            Assert.Equal((null, null, null, null), (unknown.Error, unknown.ProductNumber, unknown.Product, unknown.WebUrl));
            Assert.Equal("https://example.com/x", Run(() => ean.SearchEan("https://example.com/x")).WebUrl);
        }

        [Fact]
        public void ProductIdentificationListsTheFindersAndServesAFinderTreeAndItsMappings()
        {
            using var session = TestApp.StartAtHome();
            var identification = Get<IProductIdentificationService>();

            var finders = Run(() => Task.FromResult(identification.GetProductfinders(Market))).Data.Productfinders;
            Assert.Equal(new[] { "cisterns", "urinals" }, finders.Select(f => f.Type));
            Assert.Equal(8, finders[0].ItemCount);   // the leaves of the cisterns tree

            var tree = Run(() => Task.FromResult(identification.GetData(Market, "cisterns"))).Data;
            Assert.Equal("Which cistern do you have?", tree.MainTitle);
            Assert.Equal(new[] { "cis-nova", "cis-tera", "cis-alta", "cis-orba" }, tree.Children.Select(c => c.Id));
            Assert.Equal("Concealed cistern Nova 12 cm", tree.Children[0].Data["name"]);
            Assert.Equal("PRO_10001", tree.Children[0].Children[0].Children[0].Data.Values.Single());
            Assert.Contains("cistern-tera.png", Run(() => Task.FromResult(identification.GetImageRecognitionMappings(Market, "cisterns"))).Data["tera-8"]);

            Assert.False(string.IsNullOrEmpty(Run(() => Task.FromResult(identification.GetData(Market, "boilers"))).Error));   // 404
        }

        [Fact]
        public void ImageRecognitionPredictsTheModelOfAnUploadedReferenceImageAndTakesTheChoice()
        {
            using var session = TestApp.StartAtHome();
            var recognition = Get<Common.Services.IImageRecognitionService>();
            var image = File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(typeof(ApiStandIn).Assembly.Location), "ApiServerData", "files", "cistern-tera.png"));

            var home = Run(() => recognition.GetHome(Market));
            Assert.Null(home.Error);
            var prediction = Run(() => recognition.UploadImage(Market, home.Data.ActuatorsPredictionsPostUrl, image)).Data;
            Assert.Equal("tera-8", prediction.PredictedModels.OrderByDescending(m => m.Value).First().Key);

            var choice = (PredictionDto)prediction.Clone();
            choice.ExpectedModel = "tera-8";
            Assert.Equal("tera-8", Run(() => Task.FromResult(recognition.UploadPrediction(Market, choice))).Data.ExpectedModel);
            choice.PredictionId = Guid.NewGuid().ToString();
            Assert.False(string.IsNullOrEmpty(Run(() => Task.FromResult(recognition.UploadPrediction(Market, choice))).Error));   // 404
        }

        [Fact]
        public void OnlineSettingsManagerReadsTheServedSettings()
        {
            using var session = TestApp.StartAtHome();
            var api = TestApp.Api.BaseUrl;

            Assert.Equal(api + "/catalog-data", OnlineSettingsManager.GetCatalogDataApiBaseUrl());
            Assert.Equal(api + "/spareparts", OnlineSettingsManager.GetSparePartsApiUrl());
            Assert.Equal("standin-subscription-key", OnlineSettingsManager.GetApiKey());
            Assert.Contains("live-chat", Run(OnlineSettingsManager.GetLiveChatSnippetAsync));
            Assert.Equal(3, Run(OnlineSettingsManager.GetAppsAsync).Count());
            Assert.Equal(api + "/catalog-svc/pages/imprint.html?market=en-GB", Run(OnlineSettingsManager.GetImprintUrlAsync));
            Assert.Equal(new[] { "flow-rate", "pipe-sizing", "noise" }, Run(OnlineSettingsManager.GetToolSettingsAsync).Select(t => t.Id));
            Assert.Equal(api + "/catalog-svc/pages/product.html?market=en-GB&nr=10001", Run(() => OnlineSettingsManager.GetCatalogUrlAsync("10001")));
        }

        [Fact]
        public void OfflineTheSettingsServiceAnswersNullAndTheCatalogIsUnreachable()
        {
            using var session = TestApp.StartAtHome();
            var settings = Get<IOnlineSettingsService>();
            Assert.True(ConnectivityProvider.IsCatalogReachable());
            try
            {
                DesktopPlatform.SetNetworkAccess(NetworkAccess.None);
                Assert.False(Get<IApiServices>().IsNetworkAccessInternet);
                Assert.Null(Run(() => Task.FromResult(settings.GetOnlineSettings())));
                Assert.Null(Run(() => settings.GetOnlineSettingsAsync(Market)));
                Assert.Null(Run(() => settings.GetCatalogMarketSettingAsync(Market)));
                Assert.False(ConnectivityProvider.IsCatalogReachable());
            }
            finally
            {
                DesktopPlatform.SetNetworkAccess(NetworkAccess.Internet);
                TestApp.CloseTutorial(session);   // Home shows it again once online: let that happen in this session
            }
            Assert.NotNull(Run(() => settings.GetOnlineSettingsAsync(Market)).Data);
            Assert.True(ConnectivityProvider.IsCatalogReachable());
        }
    }
}
