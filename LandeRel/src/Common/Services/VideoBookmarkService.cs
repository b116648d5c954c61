/*
 * Stores bookmarked videos on the shared BookmarkService base, identifying each by a hash of its
 * YouTube id and product name; video files are not downloaded. Construction re-saves old My Stuff
 * entries and removes the old file. When the stored convert version is below
 * AppSettings.BookmarkSaveItemIdConvertVersion, bookmarks whose stored id no longer matches the
 * hash get their "id.videos" folder and JSON file renamed. The version is then recorded.
 */
using System.IO;
using Newtonsoft.Json;
using LandeRel.Common.Extensions;
using LandeRel.Common.Models;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.MyStuff;

namespace LandeRel.Common.Services
{
    internal sealed class VideoBookmarkService
        : BookmarkService<Video, ProductRelatedMaterial<Video>>
    {
        public VideoBookmarkService(ILocalStorage localStorage,
            IConnectivityProvider connectivityProvider) : base(localStorage, connectivityProvider)
        {
            Convert();
        }

        /// <summary>
        /// Text-backed bool preference like those of the other bookmark types; it reads as false
        /// when unset.
        /// </summary>
        internal static bool DownloadItem
        {
            get => PreferencesProvider.GetBoolean(PreferenceKeys.BookmarkVideoDownloadKey, false);
            set => PreferencesProvider.Set(PreferenceKeys.BookmarkVideoDownloadKey,
                value.ToString());
        }

        protected override string StorageTypeName => "videos";

        protected override string ConvertVersionKey =>
            PreferenceKeys.BookmarkVideoConvertVersionKey;

        protected override void Convert()
        {
            foreach (var video in GetOldBookmarkedItems<ProductRelatedMaterial<Video>>(
                AppSettings.OldMyStuffVideosStorageFileName))
            {
                Save(video);
            }

            RemoveOldBookmarkedItems(AppSettings.OldMyStuffVideosStorageFileName);

            if (AppSettings.BookmarkSaveItemIdConvertVersion > GetLastConvertVersion())
            {
                foreach (var bookmarkedItem in GetBookmarkedItems())
                {
                    var oldSaveItemId = bookmarkedItem.SaveItemId;
                    // The stored id is compared with the recomputed hash ignoring case, so only a
                    // real difference triggers the rename.
                    var saveItemId = GetSaveItemId(bookmarkedItem);
                    // only change anything if needed
                    if (!oldSaveItemId.Equals(saveItemId, System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        // move directories
                        string relativeOldPath = oldSaveItemId + "." + StorageTypeName;
                        string relativeNewPath = saveItemId + "." + StorageTypeName;
                        // The folder is moved before the file, since the file move looks for the
                        // old JSON name inside the already renamed folder.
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

        /// <summary>
        /// Leaves Downloads unfetched, so this override never calls DownloadItemAsync or
        /// UpdateDownloadState.
        /// </summary>
        protected override void DownloadItems(BookmarkItem<Video> bookmarkItem, string saveItemId)
        {
            // no download
        }
        
        protected override string GetSaveItemId(IBookmarkItem bookmarkItem)
        {
            return GetSaveItemId(bookmarkItem as ProductRelatedMaterial<Video>);
        }

        private static string GetSaveItemId(ProductRelatedMaterial<Video> bookmarkItem)
        {
            // Example: YouTube id "abc" and product "Pump" are hashed as the string "abc|Pump"; a
            // null item is hashed as "|".
            return ObjectExtensions.GetMd5Hash((bookmarkItem?.Material.YoutubeId ?? string.Empty) + "|" + 
                   (bookmarkItem?.ProductName ?? string.Empty));
        }
    }
}
