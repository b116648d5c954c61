/*
 * Wraps a saved catalog item of any type with bookmark data: a version string computed once from
 * the item's JSON serialization, download entries, a timestamp and a status whose every assignment
 * fires a change callback. Three methods create, cancel and release one shared, nullable download
 * cancellation source.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;
using LandeRel.Common.Extensions;
using LandeRel.Common.Models.CatalogApi;

namespace LandeRel.MyStuff
{
    public class BookmarkItem<T> : IBookmarkItem
    {
        [JsonIgnore]
        public Action BookmarkItemStatusChangedAction;

        public BookmarkItem(T saveItem)
        {
            // Version is fixed here, so assigning SaveItem later does not recompute it.
            Version = GetVersion(saveItem);
            SaveItem = saveItem;
        }

        public string Version { get; }

        [JsonIgnore]
        public string SaveItemId { get; set; }

        [JsonIgnore]
        public CancellationTokenSource DownloadCancellationTokenSource { get; private set; }

        public T SaveItem { get; set; }

        public Dictionary<string, string> Downloads { get; set; }

        public long Timestamp { get; set; }

        BookmarkItemStatus mBookmarkItemStatus;

        public BookmarkItemStatus BookmarkItemStatus
        {
            get => mBookmarkItemStatus;
            set
            {
                mBookmarkItemStatus = value;
                // The callback fires on every assignment, even when the value is unchanged.
                BookmarkItemStatusChangedAction?.Invoke();
            }
        }

        public void CreateCancellationTokenSource() => DownloadCancellationTokenSource = new CancellationTokenSource();

        public void CancellationTokenSourceCancel()
        {
            DownloadCancellationTokenSource?.Cancel(true);
            CancellationTokenSourceDispose();
        }

        public void CancellationTokenSourceDispose()
        {
            DownloadCancellationTokenSource?.Dispose();
            // Clearing the reference turns later cancel or dispose calls into no-ops through the
            // null-conditional.
            DownloadCancellationTokenSource = null;
        }

        string GetVersion(T saveItem) => JsonConvert.SerializeObject(saveItem).GetLowerInvariantMd5Hash();
    }
}
