/*
 * View model for one bookmark: exposes its item, downloads it, and clears its cache.
 */
namespace LandeRel.MyStuff
{
    public interface IBookmarkItemViewModel
    {
        void DownloadBookmarkItem();

        void ClearBookmarkCache();

        IBookmarkItem BookmarkItem { get; }
    }
}
