namespace LandeRel.MyStuff
{
    /// <summary>
    /// What a bookmark's offline state means for its display and its downloads.
    /// </summary>
    public static class BookmarkItemExtensions
    {
        /// <summary>
        /// The state icon of the bookmark; null (no icon) while only online or downloading.
        /// </summary>
        public static string GetStateImageSource(this IBookmarkItem bookmarkItem)
        {
            switch (bookmarkItem.BookmarkItemStatus)
            {
                case BookmarkItemStatus.OfflineAvailable:
                    return "icon_offline_available";
                case BookmarkItemStatus.DownloadCancelled:
                    return "icon_offline_cancelled";
                case BookmarkItemStatus.Broken:
                    return "icon_offline_broken";
                default:
                    return null;
            }
        }

        /// <summary>
        /// After the item was opened online: whether its offline copy is to be (re)loaded, i.e. the
        /// user had one (available, cancelled or broken) and no download is running.
        /// </summary>
        public static bool TryDownloadBookmarkItem(this IBookmarkItem bookmarkItem)
        {
            return bookmarkItem.BookmarkItemStatus == BookmarkItemStatus.OfflineAvailable ||
                   bookmarkItem.BookmarkItemStatus == BookmarkItemStatus.DownloadCancelled ||
                   bookmarkItem.BookmarkItemStatus == BookmarkItemStatus.Broken;
        }

        /// <summary>
        /// When the connection is back: whether the item's download was cancelled and is to be run
        /// again.
        /// </summary>
        public static bool ContinueDownloadBookmarkItem(this IBookmarkItem bookmarkItem)
        {
            return bookmarkItem.BookmarkItemStatus == BookmarkItemStatus.DownloadCancelled;
        }
    }
}
