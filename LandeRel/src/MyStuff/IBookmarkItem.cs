namespace LandeRel.MyStuff
{
    public interface IBookmarkItem
    {
        /// <summary>
        /// The timestamp when an item was saved
        /// </summary>
        long Timestamp { get; set; }

        /// <summary>
        /// Identifies the bookmark in storage.
        /// </summary>
        string SaveItemId { get; set; }

        BookmarkItemStatus BookmarkItemStatus { get; set; }

        /// <summary>
        /// Cancels the bookmark's running download, if any.
        /// </summary>
        void CancellationTokenSourceCancel();
    }
}
