/*
 * Video entry in the bookmark list that reuses VideoKnowHowItemViewModel unchanged, adding its own
 * tutorial title and text, no status icon, no download indicator, and non-adjustable text size.
 */
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Resources;
using LandeRel.Search.Product;

namespace LandeRel.MyStuff
{
	public class VideoItemViewModel : VideoKnowHowItemViewModel
	{
		public VideoItemViewModel(
			IApp app,
			IPageInteractionContext context,
			Common.Services.IBookmarkItemService<Video, Common.Models.ProductRelatedMaterial<Video>> bookmarkService,
			string productName,
			Video video)
			: base(app, context, bookmarkService, productName, video)
		{
		}

		public override string TutorialKnowHowItemTitle => Strings.TutorialMyWeltaviaOtherMenuTitle;

		public override string TutorialKnowHowItemText => Strings.TutorialMyWeltaviaOtherMenuDesc;

		public string StateImageSource => null;

		public bool ShowDownloadIndicator => false;

		public override bool IsTextSizeAdjustable => false;
	}
}
