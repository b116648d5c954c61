/*
 * Hands out the typed API clients for catalog, spare parts, mobile apps and image recognition,
 * reports whether the network reaches the internet, and downloads an item by URL, reporting
 * completion through a callback.
 */
using System.Threading;
using PropertyChanged;

namespace LandeRel.Common.Services
{
    /// <summary>
    /// Processes the api requests.
    /// </summary>
    public interface IApiServices
    {
        bool IsNetworkAccessInternet { get; }

        ICatalogApiClient GetCatalogApiClient();
        ISparePartsApiClient GetSparePartsApiClient();
        IMobileAppsApiClient GetMobileAppsApiClient();
        IImageRecognitionApiClient GetImageRecognitionApiClient();
        ICatalogApiClient CreateCatalogDataApiClient(bool createProxy);
        void DownloadItemAsync(string url, CancellationTokenSource downloadCancellationTokenSource, System.Action<AsyncDownloadCompletedEventArgs> downloadAction);
    }
}
