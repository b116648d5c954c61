/*
 * Drives the image-recognition screen: SetStatus turns a status into the flags that show the
 * camera, spinner, status text, warning or error popover. Image bytes from the gallery command or
 * from SetImageBytes are uploaded on the main thread. The service first supplies the prediction
 * URL for the current market, then the predictions, and any predicted models open the cisterns
 * product finder. Several getters fold in HasError, so OnHasErrorChanged re-raises their
 * notifications whenever the error flag flips. Connectivity changes reset the no-connection
 * popover and re-pick the image quality.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LandeRel.Common.Extensions;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models.ImageRecognitionApi;
using LandeRel.Common.Models.SparePartsApi;
using LandeRel.Common.Services;
using LandeRel.ProductIdentification;
using LandeRel.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LandeRel.ImageRecognition
{
    public class ImageRecognitionViewModel : BaseViewModel
    {
        private bool mFlashAvailable;
        private CameraFlashMode mFlashMode;
        private bool mHasWarning;
        private string mWarningText;
        private FormattedString mStatusText;
        private bool mHasNavigationBar;
        private string mWarningTitle;
        private bool mShowCamera;
        private bool mShowStatus;
        private bool mShowSpinner;
        private readonly INetworkInfoService mNetworkInfoService;
        private QualityLevel mImageQualityLevel;

        public ImageRecognitionViewModel(IApp app, IPageInteractionContext context, string headerTitle) : base(app, context)
        {
            HeaderTitle = headerTitle;

            CloseCommand = new Command(PopAsync);
            // Retry only returns the screen to Ready on the main thread; it does not re-upload the
            // last image.
            TryAgainCommand = new Command(o =>
                DeviceEx.BeginInvokeOnMainThreadTestSafe(() => SetStatus(ImageRecognitionStatus.Ready)));
            mNetworkInfoService = App.Services.GetService<INetworkInfoService>();
            // Quality is picked here and again on each connectivity change: Medium on a fast
            // connection, Low otherwise.
            ImageQualityLevel = GetImageQualityLevel();

            // Opens the finder with no image or predictions; the no-service popover offers this as
            // its second action.
            OpenProductFinderCommand = new CanNavigateAsyncCommand(this, () => TryOpenProductFinderAsync("cisterns"));

            OpenGalleryCommand = new CanNavigateAsyncCommand(this, async () =>
            {
                // Wait hides the camera and the status while the gallery service is awaited.
                SetStatus(ImageRecognitionStatus.Wait);
                var imageBytes = await App.Services.GetService<IImageGalleryService>().GetImageBytes(ImageQualityLevel);
                // A null result returns to Ready without uploading anything.
                if (imageBytes == null)
                {
                    SetStatus(ImageRecognitionStatus.Ready);
                    return;
                }

                // Processing shows the spinner before the upload starts; SetImageBytes also clears
                // any warning.
                SetStatus(ImageRecognitionStatus.Processing);
                SetImageBytes(imageBytes);
            });

            SetStatus(ImageRecognitionStatus.Ready);
            // The no-connection popover is set before the current network access is checked, in
            // the same order as OnConnectivityChanged.
            ErrorPopover = ErrorPopover.GetNoConnectionPopover();
            UpdateHasError(Connectivity.NetworkAccess);
        }

        /// <summary>
        /// Reads true whenever HasError is true, whatever value was last stored; the ShowStatus
        /// setter also writes the stored value.
        /// </summary>
        public bool HasNavigationBar
        {
            get => mHasNavigationBar || HasError;
            set => SetValue(ref mHasNavigationBar, value);
        }

        public ICommand OpenProductFinderCommand { get; }
        public ICommand CloseCommand { get; }
        public ICommand TryAgainCommand { get; }
        public ICommand OpenGalleryCommand { get; }
        public string HeaderTitle { get; }

        /// <summary>
        /// Any warning or error hides the camera even if the status asked for it; for example
        /// NoService sets HasError, so this reads false.
        /// </summary>
        public bool ShowCamera
        {
            get => mShowCamera && !HasWarning && !HasError;
            set => SetValue(ref mShowCamera, value);
        }

        public QualityLevel ImageQualityLevel
        {
            get => mImageQualityLevel;
            set => SetValue(ref mImageQualityLevel, value);
        }

        /// <summary>
        /// The setter copies the value into HasNavigationBar, so Processing, NoResults and
        /// NoService show the bar, and Ready and Wait hide it unless HasError holds.
        /// </summary>
        public bool ShowStatus
        {
            get => mShowStatus || HasError;
            set
            {
                SetValue(ref mShowStatus, value);
                HasNavigationBar = value;
            }
        }

        public bool ShowSpinner
        {
            get => mShowSpinner;
            set => SetValue(ref mShowSpinner, value);
        }

        public FormattedString StatusText
        {
            // While HasError is true the text reads empty, so only the error popover carries a
            // message.
            get => HasError ? string.Empty : mStatusText;
            set => SetValue(ref mStatusText, value);
        }

        public string WarningTitle
        {
            get => mWarningTitle;
            set => SetValue(ref mWarningTitle, value);
        }

        public string WarningText
        {
            get => mWarningText;
            set => SetValue(ref mWarningText, value);
        }

        public bool HasWarning
        {
            // An error outranks a warning: this reads false while HasError is true, so the two
            // never show at once.
            get => mHasWarning && !HasError;
            set => SetValue(ref mHasWarning, value);
        }

        public CameraFlashMode FlashMode
        {
            get => mFlashMode;
            set
            {
                // FlashImageSource depends on both the mode and availability, so both setters
                // re-raise it.
                SetValue(ref mFlashMode, value);
                RaisePropertyChanged(nameof(FlashImageSource));
            }
        }

        public bool FlashAvailable
        {
            get => mFlashAvailable;
            set
            {
                SetValue(ref mFlashAvailable, value);
                RaisePropertyChanged(nameof(FlashImageSource));
            }
        }

        public string FlashImageSource
        {
            get
            {
                // No flash gives an empty source; otherwise Off maps to the no-flash icon and On,
                // Auto and Torch to the flash icon, and any other mode throws.
                if (!FlashAvailable)
                {
                    return "";
                }

                switch (mFlashMode)
                {
                    case CameraFlashMode.Off:
                        return "icon_no_flash";

                    case CameraFlashMode.On:
                    case CameraFlashMode.Auto:
                    case CameraFlashMode.Torch:
                        return "icon_flash";
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Clearing the warning first removes a NoResults message left from an earlier attempt
        /// before the next upload.
        /// </summary>
        internal void SetImageBytes(byte[] imageBytes)
        {
            HasWarning = false;
            UploadImage(imageBytes);
        }

        internal void SetStatusProcessing()
        {
            // Posting to the main thread lets callers on other threads show the spinner.
            Device.BeginInvokeOnMainThread(() => SetStatus(ImageRecognitionStatus.Processing));
        }

        /// <summary>
        /// Runs on the main thread, so each SetStatus call updates bound properties there. Every
        /// path ends in a status or navigation: an error string from either service call or an
        /// empty prediction URL gives NoService, while no predicted models or any thrown exception
        /// gives NoResults.
        /// </summary>
        private void UploadImage(byte[] imageBytes)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    var marketCode = MarketManager.CurrentMarketCode;
                    // The analytics call is not awaited, so the endpoint lookup starts without
                    // waiting for it.
                    App.TrackMarketEventAsync(AnalyticsKeys.ImageRecognitionServiceEventName);
                    var imageRecognitionService = App.Services.GetService<Common.Services.IImageRecognitionService>();
                    var endpointResult = await imageRecognitionService.GetHome(MarketManager.CurrentMarketCode);
                    if (!string.IsNullOrEmpty(endpointResult.Error))
                    {
                        SetStatus(ImageRecognitionStatus.NoService);
                        return;
                    }

                    var baseUrl = endpointResult.Data.ActuatorsPredictionsPostUrl;
                    if (string.IsNullOrEmpty(baseUrl))
                    {
                        SetStatus(ImageRecognitionStatus.NoService);
                        return;
                    }

                    var result = await imageRecognitionService.UploadImage(marketCode, baseUrl, imageBytes);
                    if (!string.IsNullOrEmpty(result.Error))
                    {
                        SetStatus(ImageRecognitionStatus.NoService);
                        return;
                    }

                    if (result.Data == null || result.Data.PredictedModels?.Any() != true)
                    {
                        SetStatus(ImageRecognitionStatus.NoResults);
                        return;
                    }

                    // The top of the stack is read before the finder is pushed, so it still refers
                    // to the camera page; removing it afterwards makes Back from the finder skip
                    // the camera.
                    var cameraPage = Context.Navigation.NavigationStack.LastOrDefault();
                    await TryOpenProductFinderAsync("cisterns", ImageSourceEx.FromByteArray(imageBytes), result.Data);
                    // HasError or HasWarning means the finder did not open (a failed lookup or a
                    // NoResults outcome), so the camera page stays.
                    if (!HasError && !HasWarning)
                    {
                        Context.Navigation.RemovePage(cameraPage);
                    }
                }
                catch (Exception)
                {
                    SetStatus(ImageRecognitionStatus.NoResults);
                }
            });
        }

        private void CreateNoServicePopover()
        {
            // Retry resets the screen to Ready, and the second button opens the finder for manual
            // identification.
            ErrorPopover = ErrorPopover.GetGeneralRetryPopover(Strings.ImageRecognitionServiceUnavailableText,
                TryAgainCommand, Strings.ImageRecognitionTryAgain, OpenProductFinderCommand,
                Strings.ImageRecognitionIdentifyManually);
        }

        /// <summary>
        /// Opens the first finder of the given type, compared ignoring case, from the current
        /// market's finders. A service error is thrown into the catch, which sets HasError and
        /// shows a retry popover. An empty item list gives NoResults, and no matching finder opens
        /// nothing and leaves the status unchanged.
        /// </summary>
        private async Task TryOpenProductFinderAsync(string productFinderType)
        {
            try
            {
                var productFinderResult =
                    App.Services.GetService<IProductIdentificationService>().GetProductfinders(MarketManager.CurrentMarketCode);

                if (!string.IsNullOrEmpty(productFinderResult.Error))
                {
                    throw new Exception(productFinderResult.Error);
                }

                App.TrackMarketEventAsync(AnalyticsKeys.ProductFinderEventName);
                // With duplicate types the first listed finder wins.
                var productFinder = productFinderResult.Data.Productfinders
                    .Where(finder => finder.Type.Equals(productFinderType, StringComparison.InvariantCultureIgnoreCase))
                    .FirstOrDefault();
                if (productFinder != null)
                {
                    var productFinderTypeViewModel = ProductFinderTypeViewModel.CreateProductFinderTypeViewModel(App,
                        Context,
                        productFinderResult.Data.Title,
                        productFinder.Type,
                        productFinder.ImagePath,
                        productFinder.ImagePath,
                        productFinder.Title);
                    if (!productFinderTypeViewModel.ItemViewModels.Any())
                    {
                        SetStatus(ImageRecognitionStatus.NoResults);
                        return;
                    }

                    await  NavigateToPageAsync(new FinderPage
                    {
                        BindingContext = productFinderTypeViewModel
                    }, true);
                }
            }
            catch (Exception e)
            {
                // Any exception, including the rethrown service error, ends here with its message
                // in the retry popover.
                HasError = true;
                CreateGeneralRetryPopover(e.Message, new CanNavigateAsyncCommand(this, OpenProductFindersAsync));
            }
        }
        
        /// <summary>
        /// Same as the overload above, but it passes the captured image and the predictions, so the
        /// finder opens already narrowed to the predicted models, and a missing finder shows the
        /// NoResults warning.
        /// </summary>
        private async Task TryOpenProductFinderAsync(string productFinderType, ImageSource imageSource, PredictionDto predictionDto)
        {
            try
            {
                var productFinderResult =
                    App.Services.GetService<IProductIdentificationService>().GetProductfinders(MarketManager.CurrentMarketCode);

                if (!string.IsNullOrEmpty(productFinderResult.Error))
                {
                    throw new Exception(productFinderResult.Error);
                }

                App.TrackMarketEventAsync(AnalyticsKeys.ProductFinderEventName);
                var productFinder = productFinderResult.Data.Productfinders
                    .Where(finder => finder.Type.Equals(productFinderType, StringComparison.InvariantCultureIgnoreCase))
                    .FirstOrDefault();
                if (productFinder != null)
                {
                    var productFinderTypeViewModel = ProductFinderTypeViewModel.CreateProductFinderTypeViewModel(App,
                        Context,
                        productFinderResult.Data.Title,
                        productFinder.Type,
                        productFinder.ImagePath,
                        imageSource,
                        productFinder.Title,
                        predictionDto,
                        false);
                    // An empty item list after narrowing shows the NoResults warning instead of an
                    // empty finder.
                    if (!productFinderTypeViewModel.ItemViewModels.Any())
                    {
                        SetStatus(ImageRecognitionStatus.NoResults);
                        return;
                    }

                    await  NavigateToPageAsync(new FinderPage
                    {
                        BindingContext = productFinderTypeViewModel
                    }, true);
                }
                else
                {
                    // Without a finder of this type nothing opens, so the warning keeps the user
                    // on the camera page.
                    SetStatus(ImageRecognitionStatus.NoResults);
                }
            }
            catch (Exception e)
            {
                // The error flag set here is what UploadImage checks to keep the camera page on
                // the stack.
                HasError = true;
                CreateGeneralRetryPopover(e.Message, new CanNavigateAsyncCommand(this, OpenProductFindersAsync));
            }
        }
        
        private QualityLevel GetImageQualityLevel()
        {
            // Only two levels are used; Medium needs the network service to report a fast
            // connection.
            return mNetworkInfoService.IsConnectedFast() ? QualityLevel.Medium : QualityLevel.Low;
        }

        /// <summary>
        /// Sets every screen flag for a state in one place. Ready, Wait, Processing and NoResults
        /// clear HasError first. NoService sets it last, after the no-service popover is built, so
        /// the popover exists when the error flag flips. Wait and NoResults leave StatusText as it
        /// was.
        /// </summary>
        private void SetStatus(ImageRecognitionStatus status)
        {
            switch (status)
            {
                case ImageRecognitionStatus.Ready:
                    HasError = false;
                    HasWarning = false;
                    ShowCamera = true;
                    ShowStatus = false;
                    ShowSpinner = false;
                    StatusText = GetImageRecognitionStatusReady();
                    break;

                case ImageRecognitionStatus.Wait:
                    HasError = false;
                    HasWarning = false;
                    ShowCamera = false;
                    ShowStatus = false;
                    ShowSpinner = false;
                    break;

                case ImageRecognitionStatus.Processing:
                    HasError = false;
                    HasWarning = false;
                    ShowCamera = false;
                    ShowStatus = true;
                    ShowSpinner = true;
                    StatusText = Strings.ImageRecognitionStatusProcessing;
                    break;

                case ImageRecognitionStatus.NoResults:
                    HasError = false;
                    HasWarning = true;
                    ShowCamera = false;
                    ShowStatus = true;
                    ShowSpinner = false;
                    WarningTitle = Strings.ImageRecognitionFailedTitle;
                    WarningText = Strings.ImageRecognitionFailed;
                    break;

                case ImageRecognitionStatus.NoService:
                    HasWarning = false;
                    ShowCamera = false;
                    ShowStatus = true;
                    StatusText = string.Empty;
                    ShowSpinner = false;
                    CreateNoServicePopover();
                    HasError = true;
                    break;
            }
        }

        private static FormattedString GetImageRecognitionStatusReady()
        {
            // Two-line Ready prompt: a bold 12-point heading, a newline span, then a 10-point
            // subtext, both dark blue.
            return new FormattedString
            {
                Spans =
                {
                    new Span
                    {
                        Text = Strings.ImageRecognitionStatusReady,
                        FontFamily = WeltaviaFonts.GetFontFamily("WeltaviaBoldFont"),
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Colors.WeltaviaDarkBlue,
                        FontSize = 12
                    },
                    new Span
                    {
                        Text = "\n"
                    },
                    new Span
                    {
                        Text = Strings.ImageRecognitionStatusReadySubText,
                        FontFamily = WeltaviaFonts.GetFontFamily("WeltaviaMediumFont"),
                        TextColor = Colors.WeltaviaDarkBlue,
                        FontSize = 10
                    }
                }
            };
        }

        /// <summary>
        /// On every connectivity change the no-connection popover replaces any no-service or retry
        /// popover, the error flag is recomputed from the new access, and the image quality is
        /// picked again.
        /// </summary>
        protected override void OnConnectivityChanged(ConnectivityChangedEventArgs connectivityChangedEventArgs)
        {
            base.OnConnectivityChanged(connectivityChangedEventArgs);
            ErrorPopover = ErrorPopover.GetNoConnectionPopover();
            UpdateHasError(connectivityChangedEventArgs.NetworkAccess);
            ImageQualityLevel = GetImageQualityLevel();
        }

        protected override void OnHasErrorChanged(bool value)
        {
            // Each property raised here reads HasError in its getter, so bindings must re-read it
            // when the flag changes; a new property with that dependency needs a line here too.
            base.OnHasErrorChanged(value);
            RaisePropertyChanged(nameof(ShowCamera));
            RaisePropertyChanged(nameof(ShowStatus));
            RaisePropertyChanged(nameof(HasNavigationBar));
            RaisePropertyChanged(nameof(StatusText));
            RaisePropertyChanged(nameof(HasWarning));
        }
    }
}
