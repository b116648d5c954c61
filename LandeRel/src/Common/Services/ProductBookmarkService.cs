/*
 * Bookmarks product definitions, using the product key as the id and "products" as the folder
 * type. When constructed and on each market change, it turns every product in the legacy
 * single-file list into its own bookmark and then deletes the legacy file. Its download map
 * gathers language-filtered documents, images from the product, article, accessory and
 * combinable-item galleries, the data sheet PDF, and the first spare-part key, which is tagged
 * with a marker value. DownloadItems fetches files over HTTP through the base class and spare
 * parts through the search service, counting completions until the base marks the item
 * offline-available.
 */
using LandeRel.Common.Extensions;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.MyStuff;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LandeRel.Common.Services
{
    internal sealed class ProductBookmarkService : BookmarkService<ProductDefinition, BookmarkItem<ProductDefinition>>
    {
        private readonly ISparePartsSearchService mSparePartsSearchService;

        public ProductBookmarkService(ILocalStorage localStorage, IConnectivityProvider connectivityProvider)
            : base(localStorage, connectivityProvider)
        {
            // The spare-parts search service is taken from the app's service container.
            mSparePartsSearchService = App.Current.Services.GetService<ISparePartsSearchService>();
            Convert();
        }

        /// <summary>
        /// The setting is stored as the text of the bool and read back with false as the default.
        /// </summary>
        internal static bool DownloadItem
        {
            get => PreferencesProvider.GetBoolean(PreferenceKeys.BookmarkProductDownloadKey, false);
            set => PreferencesProvider.Set(PreferenceKeys.BookmarkProductDownloadKey, value.ToString());
        }

        protected override string StorageTypeName => "products";

        protected override string ConvertVersionKey => PreferenceKeys.BookmarkProductConvertVersionKey;

        /// <summary>
        /// Each legacy product is stored as a new bookmark through Save, which stamps its
        /// timestamp, writes its JSON and adds it to the cache; the legacy file is removed
        /// afterwards.
        /// </summary>
        protected override void Convert()
        {
            var oldBookmarkedItems = GetOldBookmarkedItems<ProductDefinition>(AppSettings.OldMyStuffProductsStorageFileName);
            foreach (var oldBookmarkedItem in oldBookmarkedItems)
            {
                Save(new BookmarkItem<ProductDefinition>(oldBookmarkedItem));
            }

            RemoveOldBookmarkedItems(AppSettings.OldMyStuffProductsStorageFileName);
        }

        protected override Dictionary<string, string> GetDownloads(ProductDefinition saveItem)
        {
            var downloads = new Dictionary<string, string>();
            // Document keys keep the URL's own extension; a URL without an extension gets none,
            // because the default passed here is null.
            var productDocuments = saveItem.Documents.LanguageFilteredList();
            foreach (var document in productDocuments)
            {
                var fileUrl = document.Url;
                var fileKey = GetFileKey(fileUrl, null);
                downloads.Add(fileKey, fileUrl);
            }

            // These local functions all add to the same downloads map through AddImageImages,
            // which skips keys that are already present.
            void AddGalleryImages(IList<Image> galleryList)
            {
                if (galleryList == null)
                {
                    return;
                }

                AddImages(galleryList);
            }

            void AddArticleImages(IEnumerable<Article> articles)
            {
                if (articles == null)
                {
                    return;
                }

                foreach (var article in articles)
                {
                    AddImages(article.Gallery?.List);
                }
            }

            void AddAccessoryImages(IList<Accessory> accessories)
            {
                if (accessories == null)
                {
                    return;
                }

                foreach (var accessory in accessories)
                {
                    AddImages(accessory.Gallery?.List);
                }
            }

            void AddCanBeCombinedWithItemImages(IList<CanBeCombinedWithItem> canBeCombinedWithItems)
            {
                if (canBeCombinedWithItems == null)
                {
                    return;
                }

                foreach (var canBeCombinedWithItem in canBeCombinedWithItems)
                {
                    AddImages(canBeCombinedWithItem.Gallery?.List);
                }
            }

            void AddImages(IEnumerable<Image> images)
            {
                if (images == null)
                {
                    return;
                }

                foreach (var image in images)
                {
                    AddImageImages(downloads, image);
                }
            }
            AddGalleryImages(saveItem.Gallery?.List);
            AddArticleImages(saveItem.Articles?.ArticlesList);
            AddAccessoryImages(saveItem.Accessories?.List);
            AddCanBeCombinedWithItemImages(saveItem.CanBeCombinedWith?.List);

            var dataSheetUrl = saveItem.GetProductDataSheetPdfUrl();
            // The data sheet uses ".pdf" when its URL has no extension.
            downloads.Add(GetFileKey(dataSheetUrl, ".pdf"), dataSheetUrl);

            // Only the key of the first spare-parts entry is fetched. Its map value is the marker
            // text "SparePartDefinitionKey" instead of a URL, and DownloadItems uses that marker
            // to send it to the search service.
            var sparePartsKey = saveItem.SpareParts?.List?.FirstOrDefault()?.Key;
            if (string.IsNullOrEmpty(sparePartsKey))
            {
                return downloads;
            }

            downloads.Add(sparePartsKey, "SparePartDefinitionKey");

            return downloads;
        }

        protected override void DownloadItems(BookmarkItem<ProductDefinition> bookmarkItem, string saveItemId)
        {
            // Shared by every callback below and bumped with Interlocked from several threads.
            int downloadCounter = 0;
            // Each entry starts its own download; the callbacks may arrive on any thread and in
            // any order.
            foreach (KeyValuePair<string, string> downloadItem in bookmarkItem.Downloads)
            {
                // The marker is compared without regard to case.
                if ("SparePartDefinitionKey".Equals(downloadItem.Value, StringComparison.InvariantCultureIgnoreCase))
                {
                    DownloadItemAsync(bookmarkItem, downloadItem.Key, saveItemId, DownloadSparePartAsyncCallback);
                }
                else
                {
                    DownloadItemAsync(bookmarkItem, saveItemId, downloadItem, DownloadFileAsyncCallback);
                }
            }

            void DownloadSparePartAsyncCallback(AsyncCompletedEventArgs asyncCompletedEventArgs)
            {
                DownloadAsyncCallback(asyncCompletedEventArgs, true);
            }

            void DownloadFileAsyncCallback(AsyncCompletedEventArgs asyncCompletedEventArgs)
            {
                DownloadAsyncCallback(asyncCompletedEventArgs, false);
            }

            // Only spare-part callbacks can cancel the whole item. File callbacks count as
            // finished even when they report a failure or a cancel.
            void DownloadAsyncCallback(AsyncCompletedEventArgs asyncCompletedEventArgs, bool canCancelDownload)
            {
                // Once the item has left Downloading, because it was cancelled or completed, late
                // callbacks are ignored.
                if (bookmarkItem.BookmarkItemStatus != BookmarkItemStatus.Downloading)
                {
                    return;
                }

                // Failures are also reported with Cancelled set to true, so a failed spare-part
                // search cancels the remaining downloads and stores the item as DownloadCancelled.
                if (canCancelDownload && asyncCompletedEventArgs.Cancelled)
                {
                    CancelDownload(bookmarkItem);
                    bookmarkItem.BookmarkItemStatus = BookmarkItemStatus.DownloadCancelled;
                    SaveBookmarkItem(saveItemId, bookmarkItem);
                    return;
                }

                // For example, with 3 downloads, the third increment returns 3 and
                // UpdateDownloadState marks the item OfflineAvailable.
                UpdateDownloadState(bookmarkItem, saveItemId, Interlocked.Increment(ref downloadCounter));
            }
        }

        private void DownloadItemAsync(BookmarkItem<ProductDefinition> bookmarkItem, string sparePartsKey, string saveItemId, Action<AsyncCompletedEventArgs> downloadAction)
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    // The status is checked before the search and again after it, so an item
                    // cancelled in the meantime is not written.
                    if (bookmarkItem.BookmarkItemStatus != BookmarkItemStatus.Downloading)
                    {
                        return;
                    }

                    var task = mSparePartsSearchService.SearchSparePartById(sparePartsKey).WithCancellation(bookmarkItem.DownloadCancellationTokenSource.Token, true);
                    if (task == null)
                    {
                        return;
                    }
                    // Result blocks this worker thread until the search ends; any exception goes
                    // to the catch and is reported as a failure.
                    var result = task.Result;

                    if (bookmarkItem.BookmarkItemStatus != BookmarkItemStatus.Downloading)
                    {
                        return;
                    }

                    // The result is stored as "<sparePartsKey>.json" in the item's folder.
                    var relativePath = GetRelativeDownloadFileName(saveItemId, sparePartsKey) + ".json";
                    Save(relativePath, result);
                    downloadAction?.Invoke(new AsyncCompletedEventArgs(null, false, null));
                }
                catch (Exception ex)
                {
                    downloadAction?.Invoke(new AsyncCompletedEventArgs(ex, true, null));
                }
            });
        }

        protected override string GetSaveItemId(IBookmarkItem bookmarkItem)
        {
            // The save id is the product key of the wrapped definition.
            return GetSaveItemId((bookmarkItem as BookmarkItem<ProductDefinition>)?.SaveItem);
        }

        private static string GetSaveItemId(ProductDefinition saveItem)
        {
            return saveItem.Key;
        }
    }
}
