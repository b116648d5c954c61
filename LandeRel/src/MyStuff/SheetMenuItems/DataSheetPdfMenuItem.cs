/*
 * Menu entry that opens a product or spare part data sheet PDF in a PdfDocumentPage. The static
 * GetUrl overloads choose the source: the online URL whenever the catalog is reachable, otherwise
 * an existing downloaded file for offline-available bookmarks, else (null, null) for the caller to
 * handle.
 */
using System;
using LandeRel.Common.Extensions;
using LandeRel.Common.Models;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Common.Services;
using LandeRel.Resources;
using LandeRel.Search.Product;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LandeRel.MyStuff
{
    public sealed class DataSheetPdfMenuItem : BaseSheetMenuItem
    {
        private readonly Func<Task> mExecute;

        public DataSheetPdfMenuItem(INavigation navigation, string url,
            string shareLink)
        {
            // Built once here; Execute starts it without awaiting, so the page push happens after
            // Execute has returned.
            mExecute = async () =>
            {
                // workaround for hiding bottom sheet before push
                await Task.Delay(100);
                await navigation.PushAsync(new PdfDocumentPage(url, shareLink));
            };
        }

        /// <summary>
        /// Product overload: offline, it returns (local file, online URL) only when the bookmark is
        /// offline-available and its file exists; every other offline case yields (null, null).
        /// </summary>
        internal static (string url, string shareLink) GetUrl(
            IBookmarkItemService<ProductDefinition, BookmarkItem<ProductDefinition>> bookmarkService,
            BookmarkItem<ProductDefinition> bookmarkItem)
        {
            string defaultUrl = bookmarkItem.SaveItem.GetProductDataSheetPdfUrl();
            // Online wins regardless of bookmark status, so a downloaded copy is ignored while the
            // catalog is reachable.
            if (ConnectivityProvider.IsCatalogReachable())
            {
                return (defaultUrl, defaultUrl);
            }

            switch (bookmarkItem.BookmarkItemStatus)
            {
                case BookmarkItemStatus.OfflineAvailable:
                    // Local path the bookmark service derives from the bookmark and its online
                    // URL.
                    string downloadFilename =
                        bookmarkService.GetDownloadFileName(bookmarkItem,
                            defaultUrl);

                    if (LocalStorage.IsFile(downloadFilename))
                    {
                        return (downloadFilename, defaultUrl);
                    }

                    // Status says offline-available but no file exists at that path; falls through
                    // to the null pair below.
                    break;
                case BookmarkItemStatus.OnlyOnlineAvailable:
                case BookmarkItemStatus.Broken:
                default:
                    return (null, null);
            }

            return (null, null);
        }

        /// <summary>
        /// Spare part overload with the same decision order as the product one; only the source of
        /// the online URL differs.
        /// </summary>
        internal static (string url, string shareLink) GetUrl(
            IBookmarkItemService<SparePartDefinition, BookmarkItem<SparePartDefinition>> bookmarkService,
            BookmarkItem<SparePartDefinition> bookmarkItem)
        {
            string defaultUrl = bookmarkItem.SaveItem.GetSparepartDataSheetPdfUrl();

            if (ConnectivityProvider.IsCatalogReachable())
            {
                return (defaultUrl, defaultUrl);
            }

            switch (bookmarkItem.BookmarkItemStatus)
            {
                case BookmarkItemStatus.OfflineAvailable:
                    string downloadFilename =
                        bookmarkService.GetDownloadFileName(bookmarkItem,
                            defaultUrl);

                    if (LocalStorage.IsFile(downloadFilename))
                    {
                        return (downloadFilename, defaultUrl);
                    }

                    break;
                case BookmarkItemStatus.OnlyOnlineAvailable:
                case BookmarkItemStatus.Broken:
                default:
                    return (null, null);
            }

            return (null, null);
        }

        protected override string GetText()
        {
            return Strings.ViewDataSheetPdfMenuItem;
        }

        /// <summary>
        /// Starts the navigation task and returns at once.
        /// </summary>
        public override void Execute()
        {
            mExecute();
        }
    }
}
