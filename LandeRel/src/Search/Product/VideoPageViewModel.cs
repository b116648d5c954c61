/*
 * View model for the video page. It holds the YouTube link and the load state as bindable
 * properties. It builds the page menu from a bookmark action and a share action. The bookmark
 * action depends on whether the product/video pair is already saved.
 */
using System.Collections.Generic;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Common.Services;
using LandeRel.MyStuff;

namespace LandeRel.Search.Product
{
    public class VideoPageViewModel : BaseViewModel
    {
        private readonly IBookmarkService mBookmarkService;
        private readonly IShareService mShareService;
        private readonly string mProductName;
        private readonly Video mVideo;

        private bool mIsVideoLoaded;

        private string mYoutubeLink;

        public VideoPageViewModel(IApp app, IPageInteractionContext context,
            string youtubeLink,
            Video video,
            string productName)
            :
            base(app, context)
        {
            // Starts false; the page sets it to true once the video view reports that the video
            // has loaded.
            IsVideoLoaded = false;
            YoutubeLink = youtubeLink;
            mVideo = video;
            mProductName = productName;
            // Both services come from the app's service container rather than from constructor
            // parameters.
            mBookmarkService = App.Services.GetService<IBookmarkService>();
            mShareService = App.Services.GetService<IShareService>();
        }

        public string YoutubeLink
        {
            get => mYoutubeLink;
            set => SetValue(ref mYoutubeLink, value);
        }

        public bool IsVideoLoaded
        {
            get => mIsVideoLoaded;
            set => SetValue(ref mIsVideoLoaded, value);
        }

        /// <summary>
        /// Returns exactly two items. The first is remove-bookmark if the pair is already
        /// bookmarked, otherwise save-bookmark. The second shares the YouTube link. The bookmark
        /// check runs again on every call.
        /// </summary>
        public override IList<BaseSheetMenuItem> GetMenuItems()
        {
            // The same data object is used for the bookmark check, for the save or remove item,
            // and for the download.
            var bookmarkData = new ProductRelatedMaterial<Video>(mProductName, mVideo);
            var bookmarkMenuItem = mBookmarkService.VideoSaveItems.IsBookmarked(bookmarkData)
                ? (BaseSheetMenuItem) new RemoveBookmarkSheetMenuItem<Video, ProductRelatedMaterial<Video>>(
                    mBookmarkService.VideoSaveItems, bookmarkData)
                : new SaveBookmarkSheetMenuItem<Video, ProductRelatedMaterial<Video>>(
                    mBookmarkService.VideoSaveItems, bookmarkData, () =>
                    {
                        // The callback given to the save item downloads the video only when the
                        // static VideoBookmarkService.DownloadItem flag is set. Otherwise it does
                        // nothing beyond the bookmark itself.
                        if (!VideoBookmarkService.DownloadItem)
                        {
                            return;
                        }

                        mBookmarkService.VideoSaveItems.Download(bookmarkData);
                    });
            return new[]
            {
                bookmarkMenuItem,
                new ShareMenuItem(mShareService, YoutubeLink)
            };
        }
    }
}
