/*
 * Supplies the app's REST API clients and downloads raw bytes over HTTP. ApiServices resolves
 * clients from an injected container. While it is subscribed to a connectivity provider, it asks
 * that container to rebuild the four client types whenever access changes to Internet. The static
 * Create methods build Refit clients, optionally wrapped in proxy types. GetHttpClient picks an
 * HttpClient by matching a URL against configured base URLs, so catalog requests carry a
 * subscription key and mobile-apps requests carry credentials and a version User-Agent.
 * DownloadItemAsync uses that selection and reports its outcome through a caller-supplied
 * callback.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Threading;
using LandeRel.Common.Extensions;
using LandeRel.Common.Infrastructure;
using Refit;
using Xamarin.Essentials;

namespace LandeRel.Common.Services
{
	/// <summary>
	/// Result handed to the download callback; Content holds the response bytes on success and is
	/// null when built by the error/cancel constructor.
	/// </summary>
	public class AsyncDownloadCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private readonly byte[] mContent;

        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="T:LandeRel.Common.Services.AsyncDownloadCompletedEventArgs"/> class.
        /// </summary>
        /// <param name="content">Content is response data.</param>
        public AsyncDownloadCompletedEventArgs(byte[] content)
            : this(content, null, false, null)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:LandeRel.Common.Services.AsyncDownloadCompletedEventArgs"/> class.
        /// </summary>
        /// <param name="error">Error.</param>
        /// <param name="cancelled">If set to <c>true</c> cancelled.</param>
        public AsyncDownloadCompletedEventArgs(Exception error, bool cancelled)
            : this(null, error, cancelled, null)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:LandeRel.Common.Services.AsyncDownloadCompletedEventArgs"/> class.
        /// </summary>
        /// <param name="content">Content is response data.</param>
        /// <param name="error">Error.</param>
        /// <param name="cancelled">If set to <c>true</c> cancelled.</param>
        /// <param name="userState">State of the user, item like file stream.</param>
        public AsyncDownloadCompletedEventArgs(byte[] content, Exception error, bool cancelled, object userState)
            : base(error, cancelled, userState)
        {
            mContent = content;
        }
        #endregion

        #region Properties 
        /// <summary>
        /// Gets the content. This is the data from request within the download.
        /// </summary>
        /// <value>The content.</value>
        public byte[] Content
        {
            get { return (mContent); }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="T:LandeRel.Common.Services.AsyncDownloadCompletedEventArgs"/> has error.
        /// </summary>
        /// <value><c>true</c> if has error; otherwise, <c>false</c>.</value>
        public bool HasError
        {
            // Derived only from the base Error, independent of Cancelled, so a failure can be told
            // apart from a plain cancel even though both set Cancelled.
            get { return(Error != null); }
        }
        #endregion
    }

    /// <summary>
    /// Resolves API clients from the container and tracks connectivity so those clients are rebuilt
    /// once the device is back online.
    /// </summary>
    public class ApiServices : IApiServices
    {
        /// <summary>
        /// The provider whose ConnectivityChanged event this instance is subscribed to; it may be
        /// null.
        /// </summary>
        private IConnectivityProvider mConnectivityProvider;

        public ApiServices(IContainer services, IConnectivityProvider connectivityProvider)
        {
            Services = services;
            // Going through UpdateConnectivityProvider rather than assigning the field is what
            // attaches the connectivity handler.
            UpdateConnectivityProvider(connectivityProvider);
        }

        private IContainer Services { get; }

        #region IApiServices implementation

        /// <summary>
        /// With a null provider the lifted comparison is null == Internet, so the result is false
        /// rather than an exception.
        /// </summary>
        public bool IsNetworkAccessInternet => mConnectivityProvider?
                                                .NetworkAccess == NetworkAccess.Internet;

        /// <summary>
        /// The handler is detached from the previous provider before the new one is stored, so a
        /// replaced provider can no longer trigger OnConnectivityChanged on this instance.
        /// </summary>
        private void UpdateConnectivityProvider(IConnectivityProvider connectivityProvider)
        {
            if (mConnectivityProvider != null)
            {
                mConnectivityProvider.ConnectivityChanged -= OnConnectivityChanged;
            }

            mConnectivityProvider = connectivityProvider;

            if (mConnectivityProvider != null)
            {
                mConnectivityProvider.ConnectivityChanged += OnConnectivityChanged;
            }
        }

        /// <summary>
        /// Only a change to Internet acts; changes to any other access level are ignored.
        /// </summary>
        private void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs connectivityChangedEventArgs)
        {
            if (connectivityChangedEventArgs.NetworkAccess == NetworkAccess.Internet)
            {
                // Recreate REST Api API Client when comming online
                Services.RestLacyServiceWithNoValue<ICatalogApiClient>();
                Services.RestLacyServiceWithNoValue<ISparePartsApiClient>();
                Services.RestLacyServiceWithNoValue<IMobileAppsApiClient>();
                Services.RestLacyServiceWithNoValue<IImageRecognitionApiClient>();
            }
        }

        /// <summary>
        /// The container is asked on every call, so callers that re-fetch after a reconnect get the
        /// instance the container holds after the rebuild in OnConnectivityChanged.
        /// </summary>
        public ICatalogApiClient GetCatalogApiClient()
        {
            return(Services.GetService<ICatalogApiClient>());
        }

        public ISparePartsApiClient GetSparePartsApiClient()
        {
            return(Services.GetService<ISparePartsApiClient>());
        }

        public IMobileAppsApiClient GetMobileAppsApiClient()
        {
            return(Services.GetService<IMobileAppsApiClient>());
        }

        public IImageRecognitionApiClient GetImageRecognitionApiClient()
        {
            return(Services.GetService<IImageRecognitionApiClient>());
        }

        /// <summary>
        /// The callback can run from the cancellation registration, which executes synchronously on
        /// whichever thread calls Cancel. An invalid or relative url makes new Uri throw, and that
        /// exception is reported through the catch below.
        /// </summary>
        public async void DownloadItemAsync(string url, CancellationTokenSource downloadCancellationTokenSource,
            Action<AsyncDownloadCompletedEventArgs> downloadAction)
        {
            try
            {
                // A cancel before the request starts is reported like one that happens after it.
                if (downloadCancellationTokenSource.IsCancellationRequested)
                {
                    downloadAction?.Invoke(
                            new AsyncDownloadCompletedEventArgs(null, true));
                    return;
                }

                // The client and the registration are disposed when this block exits, after the
                // success or status callback has run.
                using (HttpClient httpClient = GetHttpClient(url))
                {
                    var uri = new Uri(url);
                    // Cancelling the token reports a cancelled result from this callback; the
                    // catch below then leaves the cancel it causes unreported.
                    using (var tokenRegistration = downloadCancellationTokenSource.Token.Register(() =>
                    {
                        httpClient?.CancelPendingRequests();
                        downloadAction?.Invoke(
                                new AsyncDownloadCompletedEventArgs(null, true));
                    }))
                    {
                        // Passing the token also aborts GetAsync itself; the resulting
                        // OperationCanceledException lands in the catch, which stays silent
                        // because the registration already reported the cancel.
                        var resultMessage = await httpClient.GetAsync(uri, downloadCancellationTokenSource.Token);
                        // A non-success status is reported as a failure, with its status as the
                        // Error.
                        if (!resultMessage.IsSuccessStatusCode)
                        {
                            downloadAction?.Invoke(
                                new AsyncDownloadCompletedEventArgs(new HttpRequestException(resultMessage.ReasonPhrase, null, resultMessage.StatusCode), true));
                            return;
                        }

                        // GetAsync's default completion option has already buffered the body, so
                        // this returns the buffered bytes.
                        var result = await resultMessage.Content.ReadAsByteArrayAsync();
                        downloadAction?.Invoke(
                            new AsyncDownloadCompletedEventArgs(result));
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are reported with both Error and Cancelled set, so HasError is true for
                // these; a cancel was already reported by the token registration.
                if (downloadCancellationTokenSource?.IsCancellationRequested != true)
                {
                    downloadAction?.Invoke(
                        new AsyncDownloadCompletedEventArgs(ex, true));
                }
            }
        }

        /// <summary>
        /// Chooses the handler by base-URL prefix and falls back to a plain client for any other
        /// host.
        /// </summary>
        internal static HttpClient GetHttpClient(string url)
        {
            // Catalog data is checked before catalog services, so if one base URL were a prefix of
            // the other, the first match would win.
            // Each base URL is read once: without loaded settings every read fetches them again.
            var catalogDataApiBaseUrl = OnlineSettingsManager.GetCatalogDataApiBaseUrl();
            // For example, with a catalog data base of "X/data", a url of "x/DATA/img.png" matches
            // because the comparison ignores case, so the keyed catalog client is returned.
            if (!string.IsNullOrEmpty(catalogDataApiBaseUrl) &&
                url.StartsWith(catalogDataApiBaseUrl,
                StringComparison.InvariantCultureIgnoreCase))
            {
                // The base address is set, but the download passes an absolute Uri, so the address
                // only matters to other users of this client.
                return CatalogApiHttpClient(catalogDataApiBaseUrl);
            }

            var catalogServicesApiBaseUrl = OnlineSettingsManager.GetCatalogServicesApiBaseUrl();
            if (!string.IsNullOrEmpty(catalogServicesApiBaseUrl) &&
                url.StartsWith(catalogServicesApiBaseUrl,
                StringComparison.InvariantCultureIgnoreCase))
            {
                return CatalogApiHttpClient(catalogServicesApiBaseUrl);
            }

            if (url.StartsWith(AppSettings.MobileAppsApiBaseUrl,
                StringComparison.InvariantCultureIgnoreCase))
            {
                return MobileAppsApiHttpClient(
                    AppSettings.MobileAppsApiBaseUrl, 
                    AppInfoEx.GetVersionString(false));
            }
            
            // The plain client carries no key, credentials or base address; its caller passes an
            // absolute Uri.
            return new HttpClient();
        }

        /// <summary>
        /// Attaches the catalog subscription-key header to each request sent through it. With a
        /// null or empty key, requests go out without the header.
        /// </summary>
        private sealed class CatalogApiCredentialHttpClientHandler : HttpClientHandler
        {
            private readonly string mApiKey;

            public CatalogApiCredentialHttpClientHandler(string apiKey)
            {
                mApiKey = apiKey;
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                if (!string.IsNullOrEmpty(mApiKey))
                {
                    request.Headers.Add("Ocp-Apim-Subscription-Key", mApiKey);
                }

                return base.SendAsync(request, cancellationToken);
            }
        }

        /// <summary>
        /// The API key is read once, when the client is created, so a key changed later only
        /// reaches clients created afterwards.
        /// </summary>
        private static HttpClient CatalogApiHttpClient(string baseAddress)
        {
            return new HttpClient(new CatalogApiCredentialHttpClientHandler(OnlineSettingsManager.GetApiKey()))
            {
                BaseAddress = new Uri(baseAddress)
            };
        }

        private sealed class MobileAppsApiCredentialHttpClientHandler : HttpClientHandler
        {
            private readonly string mVersionString;

            internal MobileAppsApiCredentialHttpClientHandler(string versionString)
            {
                mVersionString = versionString;
                // HttpClientHandler uses these credentials to answer server authentication
                // challenges; they are read from settings when the handler is constructed.
                Credentials = new NetworkCredential(AppSettings.MobileAppsUserName, AppSettings.MobileAppsPassword);
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // Adds a product token whose version is the string captured at construction, so
                // every request from this client reports the same app version.
                request.Headers.UserAgent.Add(new ProductInfoHeaderValue("Weltavia.Pro", mVersionString));
                return base.SendAsync(request, cancellationToken);
            }
        }

        private static HttpClient MobileAppsApiHttpClient(string baseAddress, string versionString)
        {
            return new HttpClient(new MobileAppsApiCredentialHttpClientHandler(versionString))
            {
                BaseAddress = new Uri(baseAddress)
            };
        }

        /// <summary>
        /// Returns null when no catalog data base URL is configured; otherwise returns the Refit
        /// client, wrapped in a proxy when createProxy is true.
        /// </summary>
        public ICatalogApiClient CreateCatalogDataApiClient(bool createProxy)
        {
            string baseAddress = OnlineSettingsManager.GetCatalogDataApiBaseUrl();
            if (string.IsNullOrEmpty(baseAddress))
            { 
                return null;
            }

            if (!createProxy)
            {
                return GetRestServiceCatalogDataApiClient(baseAddress);
            }

            return new CatalogApiClientProxy(GetRestServiceCatalogDataApiClient(baseAddress));
        }

        private static ICatalogApiClient GetRestServiceCatalogDataApiClient(string baseAddress)
        {
            // Built on CatalogApiHttpClient, so Refit calls carry the subscription key just as
            // downloads do.
            return RestService.For<ICatalogApiClient>(CatalogApiHttpClient(baseAddress), new RefitSettings(new NewtonsoftJsonContentSerializer()));
        }

        public static IMobileAppsApiClient CreateMobileAppsApiClient(bool createProxy, string versionString)
        {
            string baseAddress = AppSettings.MobileAppsApiBaseUrl;
            // Null only when the mobile-apps base URL setting is empty.
            if (string.IsNullOrEmpty(baseAddress))
            {
                return null;
            }

            // The local function captures baseAddress and versionString, so the direct client and
            // the proxied client are built identically.
            IMobileAppsApiClient GetRestServiceMobileAppsApiClient()
            {
                return RestService.For<IMobileAppsApiClient>(MobileAppsApiHttpClient(baseAddress, versionString), new RefitSettings(new NewtonsoftJsonContentSerializer()));
            }

            if (!createProxy)
            {
                return GetRestServiceMobileAppsApiClient();
            }

            return new MobileAppsApiClientProxy(GetRestServiceMobileAppsApiClient());
        }

        /// <summary>
        /// Returns null when no spare-parts URL is configured.
        /// </summary>
        public static ISparePartsApiClient CreateSparePartsApiClient(bool createProxy)
        {
            string baseAddress = OnlineSettingsManager.GetSparePartsApiUrl();

            ISparePartsApiClient GetRestServiceSparePartsApiClient()
            {
                // Built from the base address alone, unlike the catalog clients, so no
                // subscription-key handler is attached.
                return RestService.For<ISparePartsApiClient>(baseAddress, new RefitSettings(new NewtonsoftJsonContentSerializer()));
            }

            if (string.IsNullOrEmpty(baseAddress))
            {
                return null;
            }

            if (!createProxy)
            {
                return GetRestServiceSparePartsApiClient();
            }

            return new SparePartsApiClientProxy(GetRestServiceSparePartsApiClient());
        }

        /// <summary>
        /// Unlike the other factories, this one has no base-URL check and never returns null.
        /// </summary>
        public static IImageRecognitionApiClient CreateImageRecognitionApiClient(bool createProxy)
        {
            // The no-argument call binds to this local function, which shadows the enclosing
            // method's name; it does not recurse into the outer method.
            IImageRecognitionApiClient CreateImageRecognitionApiClient()
            {
                return new ImageRecognitionApiClient();
            }

            if (!createProxy)
            {
                return CreateImageRecognitionApiClient();
            }

            return new ImageRecognitionApiClientProxy(CreateImageRecognitionApiClient());
        }

        #endregion
    }
}
