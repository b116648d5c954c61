/*
 * Stores bookmarked spare parts on the shared BookmarkService base, identifying each by its
 * overview key. Construction re-saves the spare parts from the old My Stuff file as bookmark items
 * and then removes that file. Offline downloads gather the data-sheet PDF plus the overview image
 * and the images of any related spare parts. A bookmark's download state advances as each file
 * finishes.
 */
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;
using LandeRel.Common.Extensions;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.MyStuff;

namespace LandeRel.Common.Services
{
    internal sealed class SparePartsBookmarkService
        : BookmarkService<SparePartDefinition, BookmarkItem<SparePartDefinition>>
    {
        public SparePartsBookmarkService(ILocalStorage localStorage,
            IConnectivityProvider connectivityProvider) : base(localStorage, connectivityProvider)
        {
            Convert();
        }

        internal static bool DownloadItem
        {
            get =>
                PreferencesProvider.GetBoolean(PreferenceKeys.BookmarkSparePartDownloadKey, false);
            // Stored as the text of the bool; GetBoolean reads it back and yields false when the
            // key is unset.
            set => PreferencesProvider.Set(PreferenceKeys.BookmarkSparePartDownloadKey,
                value.ToString());
        }

        protected override string StorageTypeName => "spareparts";

        protected override string ConvertVersionKey =>
            PreferenceKeys.BookmarkSparePartConvertVersionKey;

        protected override void Convert()
        {
            foreach (var sparePart in GetOldBookmarkedItems<SparePartDefinition>(
                AppSettings.OldMyStuffSparePartsStorageFileName))
            {
                Save(new BookmarkItem<SparePartDefinition>(sparePart));
            }

            RemoveOldBookmarkedItems(AppSettings.OldMyStuffSparePartsStorageFileName);
        }

        protected override void DownloadItems(
            BookmarkItem<SparePartDefinition> bookmarkItem, string saveItemId)
        {
            // Completions may run concurrently, so Interlocked.Increment gives each one a distinct
            // count; three finished files report 1, 2 and 3. Completions that arrive after the
            // item stops Downloading are neither counted nor reported.
            var downloadCounter = 0;
            foreach (var download in bookmarkItem.Downloads)
            {
                DownloadItemAsync(bookmarkItem, saveItemId, download, asyncCompletedEventArgs =>
                {
                    if (bookmarkItem.BookmarkItemStatus != BookmarkItemStatus.Downloading)
                    {
                        return;
                    }

                    UpdateDownloadState(bookmarkItem, saveItemId, Interlocked.Increment(ref downloadCounter));
                });
            }
        }

        protected override Dictionary<string, string> GetDownloads(SparePartDefinition saveItem)
        {
            var downloads = new Dictionary<string, string>();
            // The data sheet is added first, under a key derived from its URL with a .pdf
            // extension.
            var pdfUrl = saveItem.GetSparepartDataSheetPdfUrl();
            downloads.Add(GetFileKey(pdfUrl, ".pdf"), pdfUrl);
            AddImageImages(downloads, saveItem.SparePartOverview.Image);

            // Related spare parts are optional; a missing container or list simply adds no images.
            if (saveItem.RelatedSpareParts?.List != null)
            {
                foreach (var relatedItem in saveItem.RelatedSpareParts.List)
                {
                    AddImageImages(downloads, relatedItem.Image);
                }
            }

            return downloads;
        }
        
        protected override string GetSaveItemId(IBookmarkItem bookmarkItem)
        {
            return GetSaveItemId((bookmarkItem as BookmarkItem<SparePartDefinition>)?.SaveItem);
        }

        private static string GetSaveItemId(SparePartDefinition saveItem)
        {
            // A missing overview or key gives the empty string as the id.
            return saveItem.SparePartOverview?.Key ?? "";
        }
    }
}
