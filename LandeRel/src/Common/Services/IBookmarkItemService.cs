using System.Collections.Generic;
using PropertyChanged;
using LandeRel.MyStuff;

namespace LandeRel.Common.Services
{
    /// <summary>
    /// A service to save items to the application storage
    /// </summary>
    public interface IBookmarkItemService<T, TBookmarkedItem>
    {
        /// <summary>
        /// Save an item to the device's storage
        /// </summary>
        /// <param name="item"></param>
        void Save(IBookmarkItem item);

        /// <summary>
        /// Remove an item from the device's storage
        /// </summary>
        /// <param name="item"></param>
        void Remove(IBookmarkItem item);

        /// <summary>
        /// Returns true if a product is bookmarked.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        bool IsBookmarked(IBookmarkItem item);

        /// <summary>
        /// Get a list of all favorite products
        /// </summary>
        /// <returns>A list of all saved products</returns>
        IList<TBookmarkedItem> GetBookmarkedItems();

        /// <summary>
        /// Reads a file already stored for the bookmark back as TSaveItem, found by its storage
        /// file name.
        /// </summary>
        TSaveItem GetDownloadFile<TSaveItem>(IBookmarkItem bookmarkItem, string storageFileName);

        /// <summary>
        /// Maps a document URL to the file name under which it is stored for this bookmark.
        /// </summary>
        string GetDownloadFileName(IBookmarkItem bookmarkItem, string documentUrl);

        /// <summary>
        /// Maps an image URL to its storage file name for this bookmark.
        /// </summary>
        string GetImageFileName(BookmarkItem<T> bookmarkItem, string imageFileUrl);

        string GetImagePath(BookmarkItem<T> bookmarkItem, string imageUri);

        /// <summary>
        /// Yields one storage file name per image URL, in the same order.
        /// </summary>
        IEnumerable<string> GetImageFileNames(BookmarkItem<T> bookmarkItem, IEnumerable<string> imageFileUrls);

        /// <summary>
        /// Download all documents and images of a specified product
        /// </summary>
        /// <param name="bookmarkItem">The specified product</param>
        void Download(BookmarkItem<T> bookmarkItem);

        /// <summary>
        /// Clear downloaded files of a specified product
        /// </summary>
        /// <param name="bookmarkItem">The specified product</param>
        void ClearBookmarkCache(IBookmarkItem bookmarkItem);
    }
}
