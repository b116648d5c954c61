/*
 * Stores bookmarked documents on the shared BookmarkService base, identifying each by a hash of
 * its URL and product name. Construction runs a migration. Items from the old My Stuff file are
 * re-saved and that file is removed. When the stored convert version is older than
 * AppSettings.BookmarkSaveItemIdConvertVersion, every bookmark whose stored id differs from the
 * current hash gets its folder and JSON file renamed. Each document has a single PDF download.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using LandeRel.Common.Extensions;
using LandeRel.Common.Models;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.MyStuff;

namespace LandeRel.Common.Services
{
	internal sealed class DocumentBookmarkService
		: BookmarkService<Document, ProductRelatedMaterial<Document>>
	{
        public DocumentBookmarkService(ILocalStorage localStorage, 
            IConnectivityProvider connectivityProvider) : base(localStorage, connectivityProvider)
        {
            Convert();
        }

        /// <summary>
        /// Stored as the text of the bool and read back with GetBoolean, which yields false when
        /// the key is unset.
        /// </summary>
        internal static bool DownloadItem
        {
            get => PreferencesProvider.GetBoolean(PreferenceKeys.BookmarkDocumentDownloadKey, false);
            set => PreferencesProvider.Set(PreferenceKeys.BookmarkDocumentDownloadKey,
                value.ToString());
        }
        
        /// <summary>
        /// Used as a folder suffix, so a bookmark with id X is kept under the folder "X.documents".
        /// </summary>
        protected override string StorageTypeName => "documents";

        protected override string ConvertVersionKey =>
            PreferenceKeys.BookmarkDocumentConvertVersionKey;

        protected override void Convert()
        {
            foreach (var document in GetOldBookmarkedItems<ProductRelatedMaterial<Document>>(
                      AppSettings.OldMyStuffDocumentsStorageFileName))
            {
                Save(document);
            }

            RemoveOldBookmarkedItems(AppSettings.OldMyStuffDocumentsStorageFileName);

            // Gated on the stored convert version, which SetLastConvertVersion updates at the end
            // of Convert.
            if (AppSettings.BookmarkSaveItemIdConvertVersion > GetLastConvertVersion())
            {
                foreach (var bookmarkedItem in GetBookmarkedItems())
                {
                    var oldSaveItemId = bookmarkedItem.SaveItemId;
                    // The comparison below ignores case, so a stored id that differs from the new
                    // hash only in letter case is left where it is.
                    var saveItemId = GetSaveItemId(bookmarkedItem);
                    // only change anything if needed
                    if (!oldSaveItemId.Equals(saveItemId, System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        // move directories
                        string relativeOldPath = oldSaveItemId + "." + StorageTypeName;
                        string relativeNewPath = saveItemId + "." + StorageTypeName;
                        // The folder must move first, because the file move below looks for the
                        // old file name inside the already renamed folder.
                        MoveBookmarkFolder(relativeOldPath, relativeNewPath);
                        
                        // move file
                        string oldFilePath = Path.Combine(relativeNewPath, oldSaveItemId + ".json");
                        string newFilePath = Path.Combine(relativeNewPath, saveItemId + ".json");
                        MoveBookmarkFile(oldFilePath, newFilePath);
                        
                        // save item
                        bookmarkedItem.SaveItemId = saveItemId;
                    }
                }
            }
            
            SetLastConvertVersion();
        }

        protected override string GetSaveItemId(IBookmarkItem bookmarkItem)
        {
            return GetSaveItemId(bookmarkItem as ProductRelatedMaterial<Document>);
        }

        private static string GetSaveItemId(ProductRelatedMaterial<Document> bookmarkItem)
        {
            // Example: URL "a.pdf" and product "Drive" are hashed as the string "a.pdf|Drive"; a
            // null item is hashed as "|".
            return ObjectExtensions.GetMd5Hash((bookmarkItem?.Material.Url ?? string.Empty) + "|" +
                   (bookmarkItem?.ProductName ?? string.Empty));
        }
        
        protected override Dictionary<string, string> GetDownloads(Document saveItem)
        {
            var url = saveItem.Url;
            // Maps one local file key, derived from the URL with a .pdf extension, to the URL to
            // fetch.
            var urlKey = GetFileKey(url, ".pdf");
            return new Dictionary<string, string> { { urlKey, url} };
        }

		protected override void DownloadItems(BookmarkItem<Document> bookmarkItem, 
            string saveItemId)
        {
            // Counts finished downloads, and each completion passes the new count to
            // UpdateDownloadState. Completions that arrive after the item has left the Downloading
            // state are ignored and not counted.
            var downloadCounter = 0;
            foreach (var download in bookmarkItem.Downloads)
            {
                DownloadItemAsync(bookmarkItem, saveItemId, download, asyncCompletedEventArgs =>
                {
                    if (bookmarkItem.BookmarkItemStatus != BookmarkItemStatus.Downloading)
                    {
                        return;
                    }
                    UpdateDownloadState(bookmarkItem, saveItemId, ++downloadCounter);
                });
            }
        }
    }
}
