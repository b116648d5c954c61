/*
 * Tracks a bookmarked item's state: online only, available offline, downloading, cancelled or
 * broken.
 */
using System;

namespace LandeRel.MyStuff
{
    [Flags]
    public enum BookmarkItemStatus
    {
        OnlyOnlineAvailable,
        OfflineAvailable = 1,
        Downloading = 2,
        DownloadCancelled = 3,
        Broken = 4
    }
}
