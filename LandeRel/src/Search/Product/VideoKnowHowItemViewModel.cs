/*
 * Represents one product video in a know-how list. The constructor builds a YouTube embed link
 * from the video's YoutubeId, with the related-videos parameter appended. Selecting the item opens
 * that link in a VideoPage only when it is reachable. The link is also the share target. The
 * bookmark menu works the same way as for documents, with the download after saving gated by
 * VideoBookmarkService.DownloadItem.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Common.Services;
using LandeRel.MyStuff;

namespace LandeRel.Search.Product
{
    public class VideoKnowHowItemViewModel : KnowHowItemViewModel
    {
        private readonly IBookmarkItemService<Video, ProductRelatedMaterial<Video>> mBookmarkService;
        private readonly Video mVideo;
        /// <summary>
        /// Combined with the video id and the query below to form the embed link.
        /// </summary>
        private const string YoutubeBaseUrl = "https://www.youtube.com/embed/";

        private const string DisableRelatedVideos = "rel=0";

        public VideoKnowHowItemViewModel(IApp app, IPageInteractionContext context,
            IBookmarkItemService<Video, ProductRelatedMaterial<Video>> bookmarkService, string productName,
            Video video)
            : base(app, context, productName)
        {
            mBookmarkService = bookmarkService;
            IconName = "icon_video";
            mVideo = video;
            YoutubeLink = YoutubeBaseUrl + video.YoutubeId + "?" + DisableRelatedVideos;
        }
        
        public Video Video => mVideo;
        public Action<ProductRelatedMaterial<Video>> OnDeleteAction { get; set; }
        protected string YoutubeLink { get; }
        /// <summary>
        /// Shares the embed URL rather than a regular watch page.
        /// </summary>
        private string ShareLink => YoutubeLink;
        public override bool IsDocumentItem => false;
        
        protected override async Task<bool> ItemSelected()
        {
            try
            {
                // An unreachable link opens nothing but still returns true. Only an exception
                // leads to the unreachable callback.
                if (ConnectivityProvider.IsUrlReachable(YoutubeLink))
                    await NavigateToPageAsync(new VideoPage(YoutubeLink, mVideo, ProductName), true);
                return true;
            }
            catch (Exception)
            {
                // Hands this same method over so the handler can retry the selection.
                OnApiUnreachableAction?.Invoke(ItemSelected);
                return false;
            }
        }
        
        public override IList<BaseSheetMenuItem> GetMenuItems()
        {
            // A new product/video pair is created on each call and used for both the bookmark
            // check and the save or remove actions.
            var newItem = new ProductRelatedMaterial<Video>(ProductName, mVideo);

            BaseSheetMenuItem bookmarkItem;
            if (mBookmarkService.IsBookmarked(newItem))
                bookmarkItem = new RemoveBookmarkSheetMenuItem<Video, ProductRelatedMaterial<Video>>(mBookmarkService, newItem, () =>
                {
                    // Lets the owner react, for example by taking the item out of a bookmark list
                    // after removal.
                    OnDeleteAction?.Invoke(newItem);
                });
            else
                bookmarkItem = new SaveBookmarkSheetMenuItem<Video, ProductRelatedMaterial<Video>>(mBookmarkService, newItem, () =>
                {
                    // A download follows a save only while this static flag is true.
                    if (!VideoBookmarkService.DownloadItem) return;                    
                    mBookmarkService.Download(newItem);
                });
            bookmarkItem.UppercaseOnAndroid = true;

            // A fixed-size array, so callers cannot add or remove entries in the returned IList.
            return new[]
            {
                bookmarkItem,
                new ShareMenuItem(App.Services.GetService<IShareService>(), ShareLink)
                {
                    UppercaseOnAndroid = true
                }
            };
        }
    }
}
