/*
 * Keeps bookmarks of one storage type in local storage. Each bookmark is a JSON file in a folder
 * named "<id>.<StorageTypeName>" under the shared bookmark path, next to the files downloaded for
 * offline use. The list of bookmarks is loaded from storage on first use and cached; Save and
 * Remove keep that cache in step with the files, and a market change drops it after running the
 * subclass's Convert. Download builds the item's download map with GetDownloads, runs the
 * subclass's DownloadItems on a background task, and the subclass reports finished files to
 * UpdateDownloadState, which marks the item offline-available when its counter reaches the size of
 * the map. Connectivity is tracked so that losing the internet cancels running downloads and makes
 * online image paths come back null.
 */
using Newtonsoft.Json;
using LandeRel.Common.Extensions;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.MyStuff;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Image = LandeRel.Common.Models.CatalogApi.Image;

namespace LandeRel.Common.Services
{
    /// <summary>
    /// Subclasses supply the folder suffix, the preference key for the convert version, the item
    /// id, the download map and how the downloads run; this base handles paths, the cache,
    /// persistence and the status changes.
    /// </summary>
    public abstract class BookmarkService<T, TBookmarkedItem> : IBookmarkItemService<T, TBookmarkedItem>
        where TBookmarkedItem : BookmarkItem<T>
    {
        private readonly ILocalStorage mLocalStorage;
        /// <summary>
        /// Set in the constructor and updated on each connectivity event. While it is false,
        /// Download only records a status, and GetImagePath gives null for items that are not
        /// offline-available.
        /// </summary>
        private bool mHasInternet;
        /// <summary>
        /// Stays null until GetBookmarkedItems first loads it, and is reset to null on a market
        /// change so the next read reloads it from the files.
        /// </summary>
        private IList<TBookmarkedItem> mBookmarkedItems;

        protected abstract string StorageTypeName { get; }

        protected abstract string ConvertVersionKey { get; }

        protected abstract void Convert();

        protected abstract void DownloadItems(BookmarkItem<T> bookmarkItem, string saveItemId);

        protected abstract string GetSaveItemId(IBookmarkItem bookmarkItem);

        /// <summary>
        /// Runs once for each closed generic type before that type is first used, so
        /// App.Current.Services must already be set up by then.
        /// </summary>
        static BookmarkService()
        {
            PreferencesProvider = App.Current.Services.GetService<IPreferencesProvider>();
        }

        protected BookmarkService(ILocalStorage localStorage, IConnectivityProvider connectivityProvider)
        {
            mLocalStorage = localStorage;
            mHasInternet = connectivityProvider.NetworkAccess == NetworkAccess.Internet;
            // When connectivity drops, every cached item's download token is cancelled; the
            // handler stays attached for as long as the provider lives.
            connectivityProvider.ConnectivityChanged += (sender, connectivityChangedEventArgs) =>
                {
                    mHasInternet = connectivityChangedEventArgs.NetworkAccess == NetworkAccess.Internet;
                    if (!mHasInternet)
                    {
                        CancelAllDownloads();
                    }
                };

            // A market change converts legacy data again and then empties the cache, so items
            // written by Convert are picked up on the next load.
            MessagingCenter.Subscribe<MarketChangedMessage>(this, "MarketChangedMessage", message =>
            {
                Convert();
                mBookmarkedItems = null;
            });
        }

        internal static IPreferencesProvider PreferencesProvider { get; }

        /// <summary>
        /// Reads the version string stored under ConvertVersionKey, or an empty string if none was
        /// stored, and parses it.
        /// </summary>
        protected Version GetLastConvertVersion()
        {
            var lastConvertVersionString = PreferencesProvider.Get(ConvertVersionKey, string.Empty);
            return AppInfoEx.ParseVersion(lastConvertVersionString);
        }

        protected void SetLastConvertVersion()
        {
            var version = AppInfoEx.GetVersionString(false);
            PreferencesProvider.Set(ConvertVersionKey, version);
        }

        /// <summary>
        /// Only items in the cached list are touched, so this returns without doing anything when
        /// the list has not been loaded yet.
        /// </summary>
        private void CancelAllDownloads()
        {
            if (mBookmarkedItems == null)
            {
                return;
            }

            foreach (var bookmarkedItem in mBookmarkedItems)
            {
                // Marked cancelled first, so the cancelled callbacks do not finish it as offline
                // available, and it resumes when the connection returns.
                if (bookmarkedItem.BookmarkItemStatus == BookmarkItemStatus.Downloading)
                {
                    bookmarkedItem.BookmarkItemStatus = BookmarkItemStatus.DownloadCancelled;
                    SaveBookmarkItem(GetSaveItemId(bookmarkedItem), bookmarkedItem);
                }

                // Every cached item's token is cancelled, not only the tokens of items that are
                // downloading.
                CancelDownload(bookmarkedItem);
            }
        }

        protected void CancelDownload(TBookmarkedItem bookmarkedItem)
        {
            bookmarkedItem.CancellationTokenSourceCancel();
        }

        /// <summary>
        /// Example: for id "k1" and type "products", the document becomes "&lt;hash&gt;.pdf" in the
        /// folder "k1.products" under the bookmark path; ".pdf" is used when the URL has no
        /// extension.
        /// </summary>
        public string GetDownloadFileName(IBookmarkItem bookmarkItem, string documentUrl)
        {
            var saveItemId = GetSaveItemId(bookmarkItem);
            var fileName = GetFileKey(documentUrl, ".pdf");
            var storageFileName = GetRelativeDownloadFileName(saveItemId, fileName);
            return mLocalStorage.GetFilePath(storageFileName);
        }

        /// <summary>
        /// The names are produced lazily by Select, once for each URL as the result is enumerated.
        /// </summary>
        public IEnumerable<string> GetImageFileNames(BookmarkItem<T> bookmarkItem, IEnumerable<string> imageFileUrls)
        {
            var saveItemId = GetSaveItemId(bookmarkItem);
            return imageFileUrls.Select(imageFileUrl => GetImageFileName(saveItemId, imageFileUrl));
        }

        /// <summary>
        /// Offline-available items point to their local image file. Any other item gets the remote
        /// URI while online and null while offline.
        /// </summary>
        public string GetImagePath(BookmarkItem<T> bookmarkItem, string imageUri)
        {
            if (bookmarkItem?.BookmarkItemStatus == BookmarkItemStatus.OfflineAvailable)
            {
                return GetImageFileName(bookmarkItem, imageUri);
            }

            return (!mHasInternet) ? null : imageUri;
        }

        public string GetImageFileName(BookmarkItem<T> bookmarkItem, string imageFileUrl)
        {
            var saveItemId = GetSaveItemId(bookmarkItem);
            return GetImageFileName(saveItemId, imageFileUrl);
        }

        /// <summary>
        /// Returns null for a null or empty URL, because GetFileKey gives no name for it.
        /// </summary>
        private string GetImageFileName(string saveItemId, string imageFileUrl)
        {
            var fileName = GetFileKey(imageFileUrl, null);
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }

            var storageFileName = GetRelativeDownloadFileName(saveItemId, fileName);
            return mLocalStorage.GetImageFilePath(storageFileName);
        }

        /// <summary>
        /// storageFileName is relative to the item's folder, and the stored content is deserialized
        /// as TSaveItem.
        /// </summary>
        public TSaveItem GetDownloadFile<TSaveItem>(IBookmarkItem bookmarkItem, string storageFileName)
        {
            var saveItemId = GetSaveItemId(bookmarkItem);
            var relativeDownloadFileName = GetRelativeDownloadFileName(saveItemId, storageFileName);
            return mLocalStorage.Load<TSaveItem>(relativeDownloadFileName);
        }

        /// <summary>
        /// Deletes the item's whole folder, including its JSON and downloads, then removes the
        /// cached entry that has the same save id.
        /// </summary>
        public void Remove(IBookmarkItem bookmarkItem)
        {
            var saveItemId = GetSaveItemId(bookmarkItem);
            var folderPath = GetRelativeStorageFolder(saveItemId);
            mLocalStorage.RemoveFolder(folderPath);

            var item = GetBookmarkedItems().Where(bookmarkedItem => GetSaveItemId(bookmarkedItem) == saveItemId).FirstOrDefault();
            RemoveBookmarkedItem(item);
        }

        private void RemoveBookmarkedItem(TBookmarkedItem bookmarkItem)
        {
            if (bookmarkItem == null)
            {
                return;
            }

            mBookmarkedItems.Remove(bookmarkItem);
        }

        /// <summary>
        /// Checks the stored JSON file rather than the cached list.
        /// </summary>
        public bool IsBookmarked(IBookmarkItem bookmarkItem)
        {
            var saveItemId = GetSaveItemId(bookmarkItem);
            var fileName = GetRelativeStorageFileName(saveItemId);
            return mLocalStorage.FileExists(fileName, true);
        }

        /// <summary>
        /// Legacy data is one array file; if Load returns null, an empty array is returned instead.
        /// </summary>
        protected IList<TOldBookmarkedItem> GetOldBookmarkedItems<TOldBookmarkedItem>(string storageFileName)
        {
            return mLocalStorage.Load<TOldBookmarkedItem[]>(storageFileName) ?? new TOldBookmarkedItem[0];
        }

        protected void RemoveOldBookmarkedItems(string storageFileName)
        {
            mLocalStorage.RemoveFile(storageFileName);
        }

        public IList<TBookmarkedItem> GetBookmarkedItems()
        {
            if (mBookmarkedItems != null)
            {
                return mBookmarkedItems;
            }

            mBookmarkedItems = LoadBookmarkedItems();

            return mBookmarkedItems;
        }

        private IList<TBookmarkedItem> LoadBookmarkedItems()
        {
            // The callback copies the id that LoadFiles gives for each stored file into that
            // item's SaveItemId.
            var bookmarkedItems = mLocalStorage.LoadFiles<TBookmarkedItem>(BookmarkService.RelativeStoragePath, StorageTypeName, (bookmarkedItem, saveItemId) => bookmarkedItem.SaveItemId = saveItemId);
            return bookmarkedItems?.ToList();
        }

        /// <summary>
        /// Any cached entry with the same save id is removed first, so saving the same item twice
        /// leaves a single entry.
        /// </summary>
        private void AddBookmarkedItem(TBookmarkedItem bookmarkedItemToAdd)
        {
            var saveItemId = GetSaveItemId(bookmarkedItemToAdd);

            var item = GetBookmarkedItems().Where(bookmarkedItem => GetSaveItemId(bookmarkedItem) == saveItemId).FirstOrDefault();
            RemoveBookmarkedItem(item);
            mBookmarkedItems.Add(bookmarkedItemToAdd);
        }

        /// <summary>
        /// Cancels the item's downloads and deletes its stored files, then sets it back to
        /// OnlyOnlineAvailable and rewrites its JSON, so the bookmark itself is kept.
        /// </summary>
        public void ClearBookmarkCache(IBookmarkItem bookmarkItem)
        {
            bookmarkItem.CancellationTokenSourceCancel();

            var saveItemId = GetSaveItemId(bookmarkItem);
            var folderName = GetRelativeStorageFolder(saveItemId);
            mLocalStorage.RemoveFiles(folderName, saveItemId);

            bookmarkItem.BookmarkItemStatus = BookmarkItemStatus.OnlyOnlineAvailable;
            SaveBookmarkItem(saveItemId, bookmarkItem);
        }

        public void Save(IBookmarkItem bookmarkItem)
        {
            // The timestamp is UTC ticks taken at the moment of saving.
            bookmarkItem.Timestamp = DateTime.UtcNow.Ticks;

            var saveItemId = GetSaveItemId(bookmarkItem);
            AddBookmarkedItem(bookmarkItem as TBookmarkedItem);

            SaveBookmarkItem(saveItemId, bookmarkItem);
        }

        private void Save(string fileName, byte[] data)
        {
            mLocalStorage.Save(fileName, data);
        }

        protected void Save<TSaveItem>(string fileName, TSaveItem saveItem)
        {
            mLocalStorage.Save(fileName, saveItem);
        }

        /// <summary>
        /// The id is written onto the item before it is stored, so each JSON file holds its own id.
        /// </summary>
        protected void SaveBookmarkItem(string saveItemId, IBookmarkItem bookmarkItem)
        {
            bookmarkItem.SaveItemId = saveItemId;

            var fileName = GetRelativeStorageFileName(saveItemId);
            mLocalStorage.Save(fileName, bookmarkItem);
        }

        /// <summary>
        /// Both paths are relative to the bookmark root.
        /// </summary>
        protected void MoveBookmarkFolder(string relativeSourceBookmarkFolderPath, string relativeDestinationBookmarkFolderPath)
        {
            var sourceBookmarkFolderPath = Path.Combine(BookmarkService.RelativeStoragePath, relativeSourceBookmarkFolderPath);
            var destinationBookmarkFolderPath = Path.Combine(BookmarkService.RelativeStoragePath, relativeDestinationBookmarkFolderPath);
            mLocalStorage.MoveFolder(sourceBookmarkFolderPath, destinationBookmarkFolderPath);
        }

        protected void MoveBookmarkFile(string relativeSourceBookmarkFilePath, string relativeDestinationBookmarkFilePath)
        {
            var sourceBookmarkFilePath = Path.Combine(BookmarkService.RelativeStoragePath, relativeSourceBookmarkFilePath);
            var destinationBookmarkFilePath = Path.Combine(BookmarkService.RelativeStoragePath, relativeDestinationBookmarkFilePath);
            mLocalStorage.MoveFile(sourceBookmarkFilePath, destinationBookmarkFilePath);
        }

        public void Download(BookmarkItem<T> bookmarkItem)
        {
            var saveItemId = GetSaveItemId(bookmarkItem);

            // While offline, items that are already offline-available or cancelled stay as they
            // are; any other status is stored as DownloadCancelled.
            if (!mHasInternet)
            {
                switch (bookmarkItem.BookmarkItemStatus)
                {
                    case BookmarkItemStatus.OfflineAvailable:
                    case BookmarkItemStatus.DownloadCancelled:
                        break;
                    default:
                        bookmarkItem.BookmarkItemStatus = BookmarkItemStatus.DownloadCancelled;
                        SaveBookmarkItem(saveItemId, bookmarkItem);
                        break;
                }

                return;
            }

            // Cancels any earlier run and creates a fresh token source, so callbacks from the old
            // run still hold the old, cancelled source.
            bookmarkItem.CancellationTokenSourceCancel();
            bookmarkItem.CreateCancellationTokenSource();

            var saveItem = bookmarkItem.SaveItem;
            bookmarkItem.BookmarkItemStatus = BookmarkItemStatus.Downloading;
            bookmarkItem.Downloads = GetDownloads(saveItem);

            // DownloadItems runs off the calling thread. The call with counter 0 finishes an item
            // with an empty map straight away: for a map of 0 entries, 0 < 0 is false, so the item
            // becomes OfflineAvailable.
            Task.Run(() => DownloadItems(bookmarkItem, saveItemId));
            UpdateDownloadState(bookmarkItem, saveItemId, 0);
        }

        /// <summary>
        /// Fetches one map entry, whose key is the local file name and whose value is the URL. The
        /// outcome goes to downloadAction: Cancelled is false on success, true with an error on
        /// failure, and true without an error on cancel.
        /// </summary>
        protected async void DownloadItemAsync(BookmarkItem<T> bookmarkItem, string saveItemId, KeyValuePair<string, string> bookmarkItemDownload, Action<AsyncCompletedEventArgs> downloadAction)
        {
            var downloadCancellationTokenSource = bookmarkItem.DownloadCancellationTokenSource;
            try
            {
                // If the token was cancelled before the request starts, a cancel is reported
                // without any network call.
                if (downloadCancellationTokenSource.IsCancellationRequested)
                {
                    downloadAction?.Invoke(new AsyncCompletedEventArgs(null, true, null));
                    return;
                }

                using (var httpClient = ApiServices.GetHttpClient(bookmarkItemDownload.Value))
                {
                    var downloadUri = new Uri(bookmarkItemDownload.Value);

                    // Cancelling the token aborts the request and reports a cancelled result (the
                    // catch below leaves the cancel unreported); the registration is disposed once
                    // the request block ends.
                    using (downloadCancellationTokenSource.Token.Register(() =>
                    {
                        httpClient?.CancelPendingRequests();
                        downloadAction?.Invoke(new AsyncCompletedEventArgs(null, true, null));
                    }))
                    {
                        HttpResponseMessage response = await httpClient.GetAsync(downloadUri, downloadCancellationTokenSource.Token);
                        if (!response.IsSuccessStatusCode)
                        {
                            // A non-success status is reported as a failure, with its status as
                            // the error.
                            downloadAction?.Invoke(new AsyncCompletedEventArgs(new HttpRequestException(response.ReasonPhrase, null, response.StatusCode), true, null));
                            return;
                        }

                        var bytes = await response.Content.ReadAsByteArrayAsync();
                        // The bytes are saved in the item's folder under the map key.
                        Save(GetRelativeDownloadFileName(saveItemId, bookmarkItemDownload.Key), bytes);
                        downloadAction?.Invoke(new AsyncCompletedEventArgs(null, false, null));
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions raised after cancellation are not reported, because the token
                // registration has already reported the cancel.
                if (downloadCancellationTokenSource?.IsCancellationRequested != true)
                {
                    downloadAction?.Invoke(new AsyncCompletedEventArgs(ex, true, null));
                }
            }
        }

        /// <summary>
        /// The item is completed only when the counter has reached the number of downloads and the
        /// item is still Downloading. For example, with 5 downloads, counts 1 to 4 return early and
        /// count 5 saves the item as OfflineAvailable and disposes its token source.
        /// </summary>
        protected void UpdateDownloadState(BookmarkItem<T> bookmarkItem, string saveItemId, int downloadCounter)
        {
            if (downloadCounter < bookmarkItem.Downloads.Count)
            {
                return;
            }

            if (bookmarkItem.BookmarkItemStatus != BookmarkItemStatus.Downloading)
            {
                return;
            }

            bookmarkItem.BookmarkItemStatus = BookmarkItemStatus.OfflineAvailable;
            SaveBookmarkItem(saveItemId, bookmarkItem);
            bookmarkItem.CancellationTokenSourceDispose();
        }

        /// <summary>
        /// Local name is the URL's MD5 hash plus its extension, e.g. a URL ending in ".png"
        /// gives "&lt;hash&gt;.png"; with no extension the default is used, and null leaves none.
        /// </summary>
        protected string GetFileKey(string fileUrl, string defaultFileExtension)
        {
            if (string.IsNullOrEmpty(fileUrl))
            {
                return null;
            }

            var fileExtension = Path.GetExtension(fileUrl);
            if (string.IsNullOrEmpty(fileExtension))
            {
                fileExtension = defaultFileExtension;
            }

            return fileUrl.GetLowerInvariantMd5Hash() + fileExtension;
        }

        /// <summary>
        /// The bookmark JSON is "&lt;id&gt;.json" inside the folder
        /// "&lt;id&gt;.&lt;StorageTypeName&gt;".
        /// </summary>
        private string GetRelativeStorageFileName(string id)
        {
            var fileName = id + ".json";
            var path = GetRelativeStorageFolder(id);
            return Path.Combine(path, fileName);
        }

        protected string GetRelativeDownloadFileName(string folderId, string fileName)
        {
            var path = GetRelativeStorageFolder(folderId);
            return Path.Combine(path, fileName);
        }

        private string GetRelativeStorageFolder(string folderId)
        {
            // For example, id "k1" with type "products" gives "k1.products" under
            // BookmarkService.RelativeStoragePath.
            var folderName = folderId + "." + StorageTypeName;
            return Path.Combine(BookmarkService.RelativeStoragePath, folderName);
        }

        /// <summary>
        /// By default the map is empty, so Download completes the item at once. Keys are local file
        /// names and values are source URLs.
        /// </summary>
        protected virtual Dictionary<string, string> GetDownloads(T saveItem)
        {
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// The small, large and thumbnail URLs are each added if present.
        /// </summary>
        protected void AddImageImages(Dictionary<string, string> downloads, Image image)
        {
            if (image == null)
            {
                return;
            }

            AddImageFromUrl(downloads, image.Small);
            AddImageFromUrl(downloads, image.Large);
            AddImageFromUrl(downloads, image.Thumbnail);
        }

        private void AddImageFromUrl(Dictionary<string, string> downloads, string imageFileUrl)
        {
            if (string.IsNullOrEmpty(imageFileUrl))
            {
                return;
            }

            var fileName = GetFileKey(imageFileUrl, null);
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            // The same URL always hashes to the same key, so an image shared by several galleries
            // is downloaded only once.
            if (downloads.ContainsKey(fileName))
            {
                return;
            }

            downloads.Add(fileName, imageFileUrl);
        }
    }
}
