// Product identification jobs: the finder chooser, its steps and leaves, image recognition (camera, gallery, no match,
// service down, the user's choice sent back) and the barcode scanner.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ApiServer;
using LandeRel.Calculators;
using LandeRel.Common.Extensions;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models;
using LandeRel.Common.Models.ImageRecognitionApi;
using LandeRel.Common.Services;
using LandeRel.Common.Views;
using LandeRel.Host;
using LandeRel.ImageRecognition;
using LandeRel.ProductIdentification;
using LandeRel.Search.Product;
using LandeRel.SpareParts;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using ZXing;
using ZXing.Common;
using IImageRecognitionService = LandeRel.Common.Services.IImageRecognitionService;

namespace LandeRel.Tests
{
    /// <summary>
    /// Tests that drive the product-identification screens through session.Screen, tapping by
    /// visible text or image name. Pages and results appear after the tap returns, so the tests
    /// poll with WaitUntil, close tutorial popups while they wait, and render the screen into the
    /// failure message.
    /// </summary>
    public class FinderTests
    {
        #region Helpers

        /// <summary>A reference image of the API stand-in's data.</summary>
        static string DataFile(string name) => Path.Combine(Path.GetDirectoryName(typeof(ApiStandIn).Assembly.Location), "ApiServerData", "files", name);

        /// <summary>A new user at Home taps "Product finder"; the chooser is shown, its tutorial closed.</summary>
        static HostSession OpenChooser()
        {
            // The order matters: start at Home, tap the tile, then close the chooser's tutorial so
            // the next tap reaches the chooser itself.
            var session = TestApp.StartAtHome();
            session.Screen.Tap("Product finder");
            TestApp.CloseTutorial(session);
            return session;
        }

        /// <summary>From the chooser, Continue on the cisterns finder with image recognition on: the camera page.</summary>
        static HostSession OpenCamera()
        {
            var session = OpenChooser();
            // The image-recognition switch is on unless changed (its preference defaults to true),
            // so Continue on the preselected cisterns finder opens the camera page.
            session.Screen.Tap("Continue");
            Assert.IsType<ImageRecognitionPage>(session.Screen.CurrentPage);
            return session;
        }

        /// <summary>Waits until a page of type T is shown (its tutorial closed) and returns it.</summary>
        static T WaitFor<T>(HostSession session) where T : Page
        {
            var screen = session.Screen;
            // Popups are closed inside every poll, so a tutorial that opens late is dismissed too.
            // If the time runs out, the message names the expected page and renders what is shown.
            Assert.True(screen.WaitUntil(() =>
            {
                while (screen.Popups.Count > 0) screen.Back();   // the page's tutorial
                return screen.CurrentPage is T;
            }), "expected " + typeof(T).Name + ", shown: " + screen.Render());
            // The cast matches the type the wait has just confirmed.
            return (T)screen.CurrentPage;
        }

        /// <summary>Waits until the screen (its tutorial closed) shows the text.</summary>
        static void WaitForText(HostSession session, string text)
        {
            var screen = session.Screen;
            Assert.True(screen.WaitUntil(() =>
            {
                while (screen.Popups.Count > 0) screen.Back();
                // The condition checks Render, while the failure message shows screen.Text.
                return screen.Render().Contains(text);
            }), text + " not in " + screen.Text);
        }

        /// <summary>Presses Back until the page shown is one the condition accepts.</summary>
        static void BackTo(HostSession session, Func<Page, bool> condition)
        {
            // Back is pressed at most ten times; if the condition still fails, the assertion
            // reports the rendered screen.
            for (int i = 0; i < 10 && !condition(session.Screen.CurrentPage); i++) session.Screen.Back();
            Assert.True(condition(session.Screen.CurrentPage), session.Screen.Render());
        }

        /// <summary>A PNG file (in the session's data folder) showing the text as a barcode of the given format.</summary>
        static string BarcodeFile(HostSession session, BarcodeFormat format, string text)
        {
            // ZXing encodes the text as raw pixels, 400 by 240 with a margin of 20, in the given
            // barcode format.
            var pixels = new BarcodeWriterPixelData { Format = format, Options = new EncodingOptions { Width = 400, Height = 240, Margin = 20 } }.Write(text);
            using var bitmap = new SKBitmap(new SKImageInfo(pixels.Width, pixels.Height, SKColorType.Bgra8888, SKAlphaType.Premul));
            // The bytes are copied unchanged into a bitmap with the writer's width and height, so
            // the bitmap's color type has to match the writer's byte layout.
            System.Runtime.InteropServices.Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
            // The name is the text's hash in hex. String hashes can differ between processes but
            // not within one run, so each text keeps one file in the session's folder.
            var file = Path.Combine(session.DataDirectory, text.GetHashCode().ToString("x") + ".png");
            // Encoding the bitmap to PNG lets the camera or gallery hand over a normal image file.
            using (var png = bitmap.Encode(SKEncodedImageFormat.Png, 100)) File.WriteAllBytes(file, png.ToArray());
            return file;
        }

        /// <summary>
        /// Turns a finder step into the file names of its item images, the form the assertions
        /// compare.
        /// </summary>
        static string[] Items(Page finderPage) => ((ProductFinderStepViewModel)finderPage.BindingContext).ItemViewModels.Select(i => Path.GetFileName(i.ImageSource)).ToArray();

        /// <summary>The app's finder service, counting the finder-list fetches and leaving out the finders of one type.</summary>
        sealed class FinderList : IProductIdentificationService
        {
            /// <summary>
            /// The app's service is read here, before the constructor replaces the registration
            /// with this object, so the wrapper calls the original and not itself.
            /// </summary>
            readonly IProductIdentificationService mService = App.Current.Services.GetService<IProductIdentificationService>();
            public FinderList() { App.Current.Services.ConfigureService<IProductIdentificationService>(this); }
            public int Fetches { get; private set; }
            public string LeftOut { get; set; }
            /// <summary>
            /// Counts every finder-list fetch, sync or async, and removes finders whose Type equals
            /// LeftOut. A result with null Data (an error) is still counted and passes through
            /// unchanged.
            /// </summary>
            ProductFindersResult Count(ProductFindersResult result)
            {
                Fetches++;
                result.Data?.Productfinders.RemoveAll(finder => finder.Type == LeftOut);
                return result;
            }
            public ProductFindersResult GetProductfinders(string marketCode) => Count(mService.GetProductfinders(marketCode));
            public async Task<ProductFindersResult> GetProductfindersAsync(string marketCode) => Count(await mService.GetProductfindersAsync(marketCode));
            /// <summary>
            /// Item data and recognition mappings pass straight through and are not counted.
            /// </summary>
            public ProductFinderDataItemsResult GetData(string marketCode, string type) => mService.GetData(marketCode, type);
            public Task<ProductFinderDataItemsResult> GetDataAsync(string marketCode, string type) => mService.GetDataAsync(marketCode, type);
            public ImageRecognitionMappingsResult GetImageRecognitionMappings(string marketCode, string type) => mService.GetImageRecognitionMappings(marketCode, type);
        }

        #endregion

        [Fact]
        public void ProductFinderListsTheMarketsFindersAndKeepsTheImageRecognitionSwitch()
        {
            using var session = TestApp.StartAtHome();
            session.Screen.Tap("icon_search");   // the Search tab's button (Home's: OpenChooser)
            TestApp.CloseTutorial(session);
            // The Search tab reaches the same chooser through its own product-identifier icon.
            session.Screen.Tap("icon_product_identifier");
            WaitFor<ChooserPage>(session);
            var screen = session.Screen.Render();
            // The counts in brackets are the item counts shown for each finder: 8 cisterns and 3
            // urinal controls.
            foreach (var text in new[] { "Identify your product step by step", "Cisterns", "Concealed and exposed cisterns", "(8)", "Urinal controls", "(3)", "Switch on" })
                Assert.Contains(text, screen);

            session.Screen.Tap("Switch");
            Assert.Contains("Switch off", session.Screen.Render());
            // The default passed is true, so reading false proves the switch tap wrote the
            // preference.
            Assert.False(App.Current.Services.GetService<IPreferencesProvider>().GetBoolean(PreferenceKeys.OpenCisternImageRecognition, true));
            session.Screen.Tap("Continue");
            // With the switch off, Continue skips the camera and opens the finder's first step
            // with its four cistern images.
            Assert.Equal(new[] { "cistern-nova.png", "cistern-tera.png", "cistern-alta.png", "cistern-orba.png" }, Items(WaitFor<FinderPage>(session)));
        }

        [Fact]
        public void ContinueLeadsThroughTheStepsTheTreeNames()
        {
            using var session = OpenChooser();
            var screen = session.Screen;
            // Switching recognition off makes Continue go to the steps and not the camera.
            screen.Tap("Switch");
            screen.Tap("Continue");
            WaitFor<FinderPage>(session);
            screen.Tap("cistern-tera.png");
            screen.Tap("Continue");
            Assert.Equal(new[] { "pa-label-1.png", "pa-label-2.png" }, Items(WaitFor<FinderPage>(session)));
            // A row here is tapped by its text, not its image.
            screen.Tap("PA 2015");
            screen.Tap("Continue");
            Assert.Equal(new[] { "inner-212.png" }, Items(WaitFor<FinderPage>(session)));
            // Tapping the image opens the fullscreen gallery; the assertion after it checks the
            // gallery shows only that image.
            screen.Tap("tap (inner-212.png)");
            Assert.Equal(new[] { "inner-212.png" }, ((FullscreenGalleryPageViewModel)WaitFor<FullscreenGalleryPage>(session).BindingContext).ItemsSource.Cast<string>().Select(Path.GetFileName));
            // Back closes the gallery and returns to the step, where Continue goes on to the leaf.
            screen.Back();
            screen.Tap("Continue");
            // This branch ends in a spare part, read from the page's view model.
            Assert.Equal("Flush valve type 212", ((SparePartsPageViewModel)WaitFor<SparePartsPage>(session).BindingContext).Name);

            // The steps are left until the page whose view model is the finder type's own first
            // step.
            BackTo(session, page => page.BindingContext is ProductFinderTypeViewModel);
            screen.Tap("cistern-alta.png");
            screen.Tap("Continue");
            // Each row is waited for before it is tapped, because the next step renders only after
            // the previous Continue.
            foreach (var row in new[] { "2005 - today", "14 cm", "3/8\"", "22 cm" })
            {
                WaitForText(session, row);
                screen.Tap(row);
                screen.Tap("Continue");
            }
            // a child of the finder's own type starts the finder again
            Assert.Equal(4, Items(WaitFor<FinderPage>(session)).Length);
        }

        [Fact]
        public void LeavesOpenTheProductOrSparePartAndTheUrinalChooserTheRetrofitAdvisor()
        {
            // OpenChooser leaves the switch on, so it is switched off here to reach the steps.
            using var session = OpenChooser();
            var screen = session.Screen;
            screen.Tap("Switch");
            screen.Tap("Continue");
            WaitFor<FinderPage>(session);
            // No item is tapped on these steps, so Continue goes on with what each page has
            // selected.
            screen.Tap("Continue");
            WaitFor<FinderPage>(session);
            screen.Tap("Continue");   // "PRO_10001": a product
            Assert.Equal("Flush plate Arco", ((ProductPageViewModel)WaitFor<ProductPage>(session).BindingContext).Name);

            // Back is pressed until the chooser shows again, to try the urinal finder.
            BackTo(session, page => page is ChooserPage);
            screen.Tap("Urinal controls");
            screen.Tap("Continue");
            WaitFor<FinderPage>(session);
            screen.Tap("urinal-mono.png");
            screen.Tap("Continue");   // one child: straight to its spare part
            Assert.Equal("Trap seal set", ((SparePartsPageViewModel)WaitFor<SparePartsPage>(session).BindingContext).Name);
            // Back from the spare part returns to the urinal step, ready for the next item.
            screen.Back();
            screen.Tap("urinal-pura.png");
            screen.Tap("Continue");
            // This leaf opens a chooser page of its own, not a product.
            WaitFor<ChooserPage>(session);
            screen.Tap("Continue");   // the spare part, selected first
            Assert.Equal("Urinal control electronics", ((SparePartsPageViewModel)WaitFor<SparePartsPage>(session).BindingContext).Name);
            BackTo(session, page => page is ChooserPage);
            screen.Tap("Retrofit advisor");
            screen.Tap("Continue");
            var advisor = WaitFor<CalculatorPage>(session);
            // The advisor's URL carries the selected image's name as its ufcimage query value.
            Assert.EndsWith("/catalog-svc/pages/ura.html?ufcimage=urinal-pura.png", ((CalculatorViewModel)advisor.BindingContext).Url);
            // an article link in the advisor (the phone's web view client hands over its article number)
            session.UiThread.Invoke(() => ((CalculatorViewModel)advisor.BindingContext).OpenArticleCommand.Execute("116.025.00.1"));
            Assert.Equal("Urinal control Pura", ((ProductPageViewModel)WaitFor<ProductPage>(session).BindingContext).Name);
        }

        [Fact]
        public void OfflineOrAFailedListTheChooserShowsTheErrorWithRetry()
        {
            // The first session has its own block, so it is disposed before the second one starts.
            using (var session = TestApp.StartAtHome())
            {
                // The network goes off after start and before the chooser is opened, so its first
                // list fetch fails.
                DesktopPlatform.SetNetworkAccess(NetworkAccess.None);
                TestApp.CloseTutorial(session);
                session.Screen.Tap("Product finder");
                WaitFor<ChooserPage>(session);
                WaitForText(session, "No internet connection");
                // No Retry is tapped: the list has to load by itself once the network returns.
                DesktopPlatform.SetNetworkAccess(NetworkAccess.Internet);
                WaitForText(session, "Urinal controls");
            }

            // the spare-parts API failing (the app's own switch for trying its error handling)
            using var failing = TestApp.StartAtHome();
            // Created after the session starts, so it wraps and replaces that app's finder
            // service.
            var finders = new FinderList();
            // The flag is reset in finally, so a failed assertion cannot leave the API failing for
            // later tests.
            AppSettings.IsSparePartsApiBroken = true;
            try
            {
                failing.Screen.Tap("Product finder");
                WaitFor<ChooserPage>(failing);
                WaitForText(failing, "Something went wrong");
                failing.Screen.Tap("Retry");   // still failing
                WaitForText(failing, "Something went wrong");
                Assert.Equal(2, finders.Fetches);   // one fetch each, no second one from the error it set
            }
            finally { AppSettings.IsSparePartsApiBroken = false; }
            // With the flag off, Retry fetches a list that now loads.
            failing.Screen.Tap("Retry");
            WaitForText(failing, "Cisterns");
            Assert.DoesNotContain("Something went wrong", failing.Screen.Text);
        }

        [Fact]
        public void ShutterUploadsThePhotoAtTheConnectionsQualityAndOpensThePredictedModelsFirst()
        {
            using var session = TestApp.StartAtHome();
            // A slow connection has to lower the camera's upload quality to Low.
            session.Devices.NetworkInfo.Fast = false;
            session.Screen.Tap("Product finder");
            TestApp.CloseTutorial(session);
            session.Screen.Tap("Continue");
            var camera = WaitFor<ImageRecognitionPage>(session).FindByName<CameraView>("mCameraView");
            Assert.Equal(QualityLevel.Low, camera.ImageQualityLevel);

            // The shutter takes this file as the photo.
            session.Renderers.ChooseCameraFile = () => DataFile("cistern-tera.png");
            session.Screen.Tap("icon_camera");
            var finder = WaitFor<FinderPage>(session);
            // The predicted model comes first, followed by the item for an unsatisfying result.
            Assert.Equal(new[] { "cistern-tera.png", "icon_search_unsatisfying" }, Items(finder));
            // The camera page is removed from the stack, so Back from the results does not return
            // to it.
            Assert.DoesNotContain(finder.Navigation.NavigationStack, page => page is ImageRecognitionPage);
            session.Screen.Tap("icon_search_unsatisfying");   // swipe to it
            session.Screen.Tap("Identify manually");
            // Identifying manually opens the full cisterns step with all four items.
            Assert.Equal(4, Items(WaitFor<FinderPage>(session)).Length);
        }

        [Fact]
        public void GalleryUploadsTheChosenImageAndCancelReturnsToReady()
        {
            using var session = OpenCamera();
            var viewModel = (ImageRecognitionViewModel)session.Screen.CurrentPage.BindingContext;
            // A null file stands for the user cancelling the gallery.
            session.Devices.Gallery.ChooseFile = () => null;
            session.Screen.Tap("icon_gallery");
            // After a cancel the camera stays shown, ready again.
            Assert.True(viewModel.ShowCamera);
            WaitForText(session, "Point the camera at the product");

            session.Devices.Gallery.ChooseFile = () => DataFile("cistern-alta.png");
            session.Screen.Tap("icon_gallery");
            // The chosen gallery image becomes the first predicted item.
            Assert.Equal("cistern-alta.png", Items(WaitFor<FinderPage>(session))[0]);
        }

        [Fact]
        public void NoMatchWarnsWithTryAgainAndTheServiceDownOffersRetryAndManualIdentification()
        {
            using var session = OpenCamera();
            var screen = session.Screen;
            // The file goes in the session's data folder.
            var noModel = Path.Combine(session.DataDirectory, "no-model.bin");
            File.WriteAllBytes(noModel, Enumerable.Repeat((byte)'A', 1000).ToArray());   // bytes like no model's picture
            session.Renderers.ChooseCameraFile = () => noModel;
            screen.Tap("icon_camera");
            // With no model found, the camera page shows a warning with Try again.
            WaitForText(session, "Product not recognised");
            screen.Tap("Try again");
            WaitForText(session, "Point the camera at the product");
            screen.Tap("icon_camera");
            WaitForText(session, "Product not recognised");
            screen.Tap("Identify manually");
            Assert.Equal(4, Items(WaitFor<FinderPage>(session)).Length);

            // Back is pressed until the camera page returns; Try again then clears its warning
            // before the service is broken.
            BackTo(session, page => page is ImageRecognitionPage);
            screen.Tap("Try again");
            AppSettings.IsImageRecognitionApiBroken = true;   // the app's own switch for trying its error handling
            try
            {
                screen.Tap("icon_camera");
                WaitForText(session, "Image recognition is currently unavailable");
            }
            finally { AppSettings.IsImageRecognitionApiBroken = false; }
            // The buttons of this error appear in capitals in the screen text.
            Assert.Contains("IDENTIFY MANUALLY", screen.Text);
            screen.Tap("TRY AGAIN");
            WaitForText(session, "Point the camera at the product");

            // a recognised model, but the market's list no longer has the cisterns finder: the camera page stays, warning
            new FinderList { LeftOut = "cisterns" };
            // The photo is one a model is recognised from, yet the finder list no longer has its
            // finder.
            session.Renderers.ChooseCameraFile = () => DataFile("cistern-tera.png");
            screen.Tap("icon_camera");
            WaitForText(session, "Product not recognised");
            // The warning is shown on the camera page itself; no finder step opens.
            Assert.IsType<ImageRecognitionPage>(screen.CurrentPage);
        }

        /// <summary>The app's recognition service, keeping what the service answered to each choice sent back.</summary>
        sealed class RecordingRecognition : IImageRecognitionService
        {
            /// <summary>
            /// The app's recognition service, which every call is passed on to.
            /// </summary>
            readonly IImageRecognitionService mService;
            public RecordingRecognition(IImageRecognitionService service) { mService = service; }
            public PredictionResult Answer { get; private set; }
            public Task<HomeResult> GetHome(string marketCode) => mService.GetHome(marketCode);
            public Task<PredictionResult> UploadImage(string marketCode, string url, byte[] imageBytes) => mService.UploadImage(marketCode, url, imageBytes);
            /// <summary>
            /// The assignment keeps only the latest answer, and the same answer is returned to the
            /// app.
            /// </summary>
            public PredictionResult UploadPrediction(string marketCode, PredictionDto predictionDto) => Answer = mService.UploadPrediction(marketCode, predictionDto);
        }

        [Fact]
        public void GoingOnFromAPredictedItemSendsTheChoiceBack()
        {
            using var session = OpenCamera();
            // The app's service is read before ConfigureService replaces it, so the recorder wraps
            // the original.
            var recording = new RecordingRecognition(App.Current.Services.GetService<IImageRecognitionService>());
            App.Current.Services.ConfigureService<IImageRecognitionService>(recording);
            session.Renderers.ChooseCameraFile = () => DataFile("cistern-nova.png");
            session.Screen.Tap("icon_camera");
            WaitFor<FinderPage>(session);
            session.Screen.Tap("Continue");
            // Nothing awaits the choice being sent after Continue, so the test polls until an
            // answer arrives.
            Assert.True(session.Screen.WaitUntil(() => recording.Answer != null));
            Assert.Equal("nova-12", recording.Answer.Data.ExpectedModel);   // as the service stored it
        }

        [Fact]
        public void BarcodeOpensTheProductTheWebPageOrNothingFound()
        {
            using var session = TestApp.StartAtHome();
            var screen = session.Screen;
            // Each scan first closes any tutorial Home shows, then opens the scanner and hands the
            // camera the barcode file.
            void Scan(string file)
            {
                TestApp.CloseTutorial(session);
                screen.Tap("Barcode scanner");
                WaitFor<BarcodeScannerPage>(session);
                session.Renderers.ChooseCameraFile = () => file;
                screen.Tap("icon_camera");
            }

            Scan(BarcodeFile(session, BarcodeFormat.EAN_13, "4025416000068"));
            Assert.Equal("Urinal control Pura", ((ProductPageViewModel)WaitFor<ProductPage>(session).BindingContext).Name);
            // Home is recognised by "/HomeTab)" in the rendered screen.
            BackTo(session, page => screen.Render().Contains("/HomeTab)"));

            // A QR code holding a web address is handed to the platform to open, not to the
            // catalog.
            Scan(BarcodeFile(session, BarcodeFormat.QR_CODE, "https://www.example.com/pura"));
            // DesktopPlatform.Opened records each URI the browser, launcher or dialer was asked to
            // open.
            Assert.True(screen.WaitUntil(() => DesktopPlatform.Opened.Contains("https://www.example.com/pura")));

            // A code the catalog does not know leads to the nothing-found page.
            Scan(BarcodeFile(session, BarcodeFormat.EAN_13, "402541699999"));
            WaitFor<NothingFoundPage>(session);
            WaitForText(session, "Barcode not found");
            // From that page the product-identifier icon opens the chooser.
            screen.Tap("icon_product_identifier");
            WaitFor<ChooserPage>(session);

            BackTo(session, page => screen.Render().Contains("/HomeTab)"));
            screen.Tap("Barcode scanner");
            WaitFor<BarcodeScannerPage>(session);
            screen.Back();   // cancel
            TestApp.CloseTutorial(session);
            // Cancelling the scanner returns to the Home tab.
            Assert.Contains("/HomeTab)", screen.Render());
        }
    }
}
