/*
 * Presents a bookmarked document whose state comes from the status held on the bookmark item.
 * Selecting it first tries to open the document online and then falls back on that status. An
 * offline copy opens as a local PDF. Other states either finish quietly or hand the selection back
 * to the unreachable handler for a retry. The item's status-changed callback re-raises the
 * status-derived properties, and the sheet menu offers download or cache clearing depending on the
 * status.
 */
using System;
using System.Threading.Tasks;
using LandeRel.Common.Extensions;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Common.Services;
using LandeRel.Resources;
using LandeRel.Search.Product;
using Xamarin.Forms;

namespace LandeRel.MyStuff
{
    public class DocumentItemViewModel : DocumentKnowHowItemVieModel, IBookmarkItemViewModel
    {
        readonly ProductRelatedMaterial<Document> mBookmarkItem;

        public DocumentItemViewModel(IApp app,
                                     IPageInteractionContext context,
                                     IBookmarkItemService<Document, ProductRelatedMaterial<Document>> bookmarkService,
                                     string productName,
                                     ProductRelatedMaterial<Document> bookmarkItem)
            : base(app,
                   context,
                   productName,
                   bookmarkService,
                   bookmarkItem.SaveItem,
                   null)
        {
            mBookmarkItem = bookmarkItem;
            // Any status assignment, including the one ItemSelected makes, refreshes the bound
            // state image, availability and download indicator.
            mBookmarkItem.BookmarkItemStatusChangedAction += () => UpdateVisualization(false);
        }

        public override string TutorialKnowHowItemTitle => Strings.TutorialMyWeltaviaOtherMenuTitle;

        public override string TutorialKnowHowItemText => Strings.TutorialMyWeltaviaOtherMenuDesc;

        public IBookmarkItem BookmarkItem => mBookmarkItem;

        public string StateImageSource => mBookmarkItem.GetStateImageSource();

        public bool ShowDownloadIndicator
        {
            get
            {
                // Only a download in progress shows the indicator, and every other status,
                // including unlisted ones, hides it.
                switch (mBookmarkItem.BookmarkItemStatus)
                {
                    case BookmarkItemStatus.OfflineAvailable:
                        return false;
                    case BookmarkItemStatus.OnlyOnlineAvailable:
                        return false;
                    case BookmarkItemStatus.Downloading:
                        return true;
                    case BookmarkItemStatus.DownloadCancelled:
                        return false;
                    case BookmarkItemStatus.Broken:
                        return false;
                    default:
                        return false;
                }
            }
        }

        public override bool IsTextSizeAdjustable => false;

        public override bool IsAvailable
        {
            get
            {
                // An offline copy makes the item available whatever the base class reports, while
                // other statuses defer to it.
                switch (mBookmarkItem.BookmarkItemStatus)
                {
                    case BookmarkItemStatus.OfflineAvailable:
                        return true;
                    default:
                        return base.IsAvailable; 
                }
            }
            set => base.IsAvailable = value;
        }

        protected override async Task<bool> ItemSelected()
        {
            try
            {
                // isCatalogUnreachable is true only when the online attempt threw, and a catalog
                // reported unreachable beforehand yields false.
                var (isSuccess, isCatalogUnreachable) = await TryOpenDocumentOnline();
                if (isSuccess)
                {
                    return true;
                }
                // An online failure while the catalog is reachable marks an offline copy as
                // broken, so the switch below does not open it.
                if (ConnectivityProvider.IsCatalogReachable())
                {
                    if (mBookmarkItem.BookmarkItemStatus == BookmarkItemStatus.OfflineAvailable)
                    {   
                        mBookmarkItem.BookmarkItemStatus = BookmarkItemStatus.Broken;
                    }
                }

                switch (mBookmarkItem.BookmarkItemStatus)
                {
                    case BookmarkItemStatus.OfflineAvailable:
                        // The service resolves the local file name from the bookmark and the
                        // document URL, and that URL is also passed as the share link.
                        await NavigateToPdfDocumentPage(BookmarkService.GetDownloadFileName(mBookmarkItem, Document?.Url), Document?.Url);
                        break;
                    case BookmarkItemStatus.OnlyOnlineAvailable:
                    case BookmarkItemStatus.DownloadCancelled:
                    case BookmarkItemStatus.Broken:
                        // Returns true without action only for an unavailable item whose online
                        // attempt did not throw. An available item, or one whose attempt threw, is
                        // passed to the handler together with this method so the selection can be
                        // retried, and false is returned.
                        if (!IsAvailable && !isCatalogUnreachable)
                        {
                            return true;
                        } 
                        OnApiUnreachableAction?.Invoke(ItemSelected);
                        return false;
                }
                // A Downloading item and any other unlisted status end here as handled.
                return true;
            }
            catch(Exception)
            {
                OnApiUnreachableAction?.Invoke(ItemSelected);
                return false;
            }
        }

        async Task<(bool, bool)> TryOpenDocumentOnline()
        {
            try
            {
                if (!ConnectivityProvider.IsCatalogReachable())
                {
                    return (false, false);
                }
                var linkUrl = Document?.Url;  
                await NavigateToPdfDocumentPage(linkUrl, linkUrl);
                // The bookmark keeps the document that was just opened before a download is
                // attempted.
                mBookmarkItem.SaveItem = Document;
                TryDownloadBookmarkItem();
                return (true, false);
            }
            catch (Exception)
            {
                return (false, true);
            }
        }

        async Task NavigateToPdfDocumentPage(string url, string shareLink) => await NavigateToPageAsync(new PdfDocumentPage(url, shareLink, Document, ProductName), true);

        /// <summary>
        /// Exceptions are swallowed here because this runs inside TryOpenDocumentOnline's try
        /// block, where a throw would turn an already successful open into a (false, true) result.
        /// </summary>
        void TryDownloadBookmarkItem()
        {
            try
            {
                // The service download starts only when the bookmark item's own check returns
                // true.
                if (mBookmarkItem.TryDownloadBookmarkItem())
                {
                    DownloadBookmarkItem();
                }
            }
            catch (Exception)
            {
            }
        }
        
        public void DownloadBookmarkItem() => BookmarkService.Download(mBookmarkItem);

        public void ClearBookmarkCache()
        {
            // IsRefreshing stays true while the service clears the cache, and afterwards the
            // status-derived properties are raised again.
            UpdateVisualization(true);
            BookmarkService.ClearBookmarkCache(mBookmarkItem);
            UpdateVisualization(false);
        }

        void UpdateVisualization(bool isRefreshing)
        {
            IsRefreshing = isRefreshing;
            RaisePropertyChanged(nameof(StateImageSource));
            RaisePropertyChanged(nameof(IsAvailable));
            RaisePropertyChanged(nameof(ShowDownloadIndicator));
        }

        public override System.Collections.Generic.IList<BaseSheetMenuItem> GetMenuItems()
        {
            var menuItems = base.GetMenuItems();

            // A Downloading item gets neither extra entry.
            switch (mBookmarkItem.BookmarkItemStatus)
            {
                case BookmarkItemStatus.OnlyOnlineAvailable:
                case BookmarkItemStatus.DownloadCancelled:
                case BookmarkItemStatus.Broken:
                    // The download entry is offered only when the item is available.
                    if (IsAvailable)
                    {
                        menuItems.Add(new DownloadBookmarkSheetMenuItem(DownloadBookmarkItem){UppercaseOnAndroid = true});
                    }
                    break;
                case BookmarkItemStatus.OfflineAvailable:
                    menuItems.Add(new ClearBookmarkCacheSheetMenuItem(ClearBookmarkCache){UppercaseOnAndroid = true});
                    break;
            }

            return menuItems;
        }
    }
}
