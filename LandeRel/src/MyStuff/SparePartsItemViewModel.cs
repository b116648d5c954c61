/*
 * Backs one bookmarked spare part in a list, following the same flow as the product version. It
 * shows title, manufacturer text, article count and status, and opening prefers a fresh online
 * fetch before falling back to the cached copy or a retry callback. The bookmark item's status
 * drives availability, the download indicator and the menu, and status changes refresh the
 * bindings. Unlike products, a null fetch result counts as an unreachable API, and downloads use
 * the saved item as it is.
 */
using LandeRel.Common.Extensions;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Common.Services;
using LandeRel.Resources;
using LandeRel.SpareParts;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LandeRel.MyStuff
{
	public class SparePartsItemViewModel : BaseAvailableViewModel, IBookmarkItemViewModel
	{
		private readonly BookmarkItem<SparePartDefinition> mBookmarkItem;
		private readonly IBookmarkItemService<SparePartDefinition, BookmarkItem<SparePartDefinition>> mBookmarkService;
		private string mFormattedTitle;
		private string mImagePath;
		private string mInfo;
		
		public SparePartsItemViewModel(
			BookmarkItem<SparePartDefinition> sparePartBookmarkItem, 
			IApp app, 
			IPageInteractionContext context,
			IBookmarkItemService<SparePartDefinition, BookmarkItem<SparePartDefinition>> bookmarkService)
			: base(app, context)
		{
			mBookmarkItem = sparePartBookmarkItem;
			mBookmarkService = bookmarkService;

			SpareParts = sparePartBookmarkItem.SaveItem;
			// The name, image and article count all tolerate a null SparePartOverview, but sharing
			// and the online fetch read its Key directly.
			FormattedTitle = SpareParts.SparePartOverview?.Name;
			BeforeInfo = SpareParts.GetManufactureText();
			// A missing list counts as 0 and takes the plural term; exactly 1 takes
			// TermSparePartArticle.
			var count = SpareParts.SparePartOverview?.SparePartArticles?.SparePartArticlesList?.Count ?? 0;
			var term = count == 1 ? Strings.TermSparePartArticle : Strings.TermSparePartArticles;
			Info = $"{count} {term}";

			mBookmarkItem.BookmarkItemStatusChangedAction += () => UpdateVisualization(false);
		}

		// ------------------------------------------------------------------
		// ViewModel properties
		// ------------------------------------------------------------------

		public Action<SparePartDefinition> OnDeleteAction { get; set; }

		public SparePartDefinition SpareParts { get; }

		public bool IsTextSizeAdjustable => false;

		/// <summary>
		/// Resolved through the bookmark service on each read, which is why mImagePath is never
		/// assigned.
		/// </summary>
		public string ImagePath => GetImagePath(SpareParts.SparePartOverview?.Image?.Small);

		public string FormattedTitle
		{
			get => mFormattedTitle;
			set => SetValue(ref mFormattedTitle, value);
		}

		public bool IsMultilineInfo => false;

		public string BeforeInfo { get; }

		public string Info
		{
			get => mInfo;
			set => SetValue(ref mInfo, value);
		}

		public string StateImageSource => mBookmarkItem.GetStateImageSource();

		public bool ShowDownloadIndicator
		{
			get
			{
				switch (mBookmarkItem.BookmarkItemStatus)
				{
					case BookmarkItemStatus.OfflineAvailable:
					case BookmarkItemStatus.OnlyOnlineAvailable:
					case BookmarkItemStatus.DownloadCancelled:
					case BookmarkItemStatus.Broken:
						return false;
					case BookmarkItemStatus.Downloading:
						return true;
					default:
						return false;
				}
			}
		}

		public IBookmarkItem BookmarkItem => mBookmarkItem;

		private string GetImagePath(string imageUri) => mBookmarkService.GetImagePath(mBookmarkItem, imageUri);

		public override bool IsAvailable
		{
			get
			{
				// OfflineAvailable is available regardless of the base state because the cached
				// copy can be opened; every other status uses the base value.
				switch (mBookmarkItem.BookmarkItemStatus)
				{
					case BookmarkItemStatus.OfflineAvailable:
						return true;
					case BookmarkItemStatus.Downloading:
					case BookmarkItemStatus.OnlyOnlineAvailable:
					case BookmarkItemStatus.DownloadCancelled:
					case BookmarkItemStatus.Broken:
						return base.IsAvailable;
					default:
						return base.IsAvailable;
				}			
			}
			set => base.IsAvailable = value;
		}

		public async Task<bool> NavigateToItemPageAsync()
		{
			try
			{
				// See TryOpenSparePartOnline for the meaning of the pair. An unreachable catalog
				// yields (false, false) and lets an OfflineAvailable item open from cache.
				var (sparePartOpened, catalogApiUnreachable) = await TryOpenSparePartOnline();
				if (!sparePartOpened)
				{
					// Reaching the catalog while the online open failed implies the cached data is
					// unusable, so the status is set to Broken before the switch, which then takes
					// the retry path.
					if (ConnectivityProvider.IsCatalogReachable()
						&& mBookmarkItem.BookmarkItemStatus == BookmarkItemStatus.OfflineAvailable)
					{
						// catalog API is available but bookmark cache data is broken, since the spare part couldn't be opened online
						mBookmarkItem.BookmarkItemStatus = BookmarkItemStatus.Broken;
					}

					switch (mBookmarkItem.BookmarkItemStatus)
					{
						case BookmarkItemStatus.OfflineAvailable:
							await NavigateToPageAsync(new SparePartsPage(SpareParts, mBookmarkItem), true);
							break;
						case BookmarkItemStatus.OnlyOnlineAvailable:
						case BookmarkItemStatus.DownloadCancelled:
						case BookmarkItemStatus.Broken:
							if (IsAvailable || catalogApiUnreachable)
							{
								OnApiUnreachableAction?.Invoke(NavigateToItemPageAsync);
								return false;
							}
							break;
					}
				}

				return true;
			}
			catch (Exception)
			{
				OnApiUnreachableAction?.Invoke(NavigateToItemPageAsync);
				return false;
			}
		}

		/// <summary>
		/// Unlike the product version, a null result is reported as (false, true) and triggers the
		/// retry callback, the same as a thrown error. SaveItem is replaced only after navigation
		/// succeeds.
		/// </summary>
		private async Task<(bool successfullyOpen, bool catalogApiUnreachable)> TryOpenSparePartOnline()
		{
			try
			{
				if (!ConnectivityProvider.IsCatalogReachable())
				{
					return (false, false);
				}

				var sparePart = await GetSparePartAsync(SpareParts.SparePartOverview.Key);
				if (sparePart == null)
				{
					return (false, true);
				}

				await NavigateToPageAsync(new SparePartsPage(sparePart, null), true);
				mBookmarkItem.SaveItem = sparePart;
				TryDownloadBookmarkItem();

				return (true, false);
			}
			catch (Exception)
			{
				return (false, true);
			}
		}

		/// <summary>
		/// DownloadBookmarkItem is called only when the bookmark itself agrees; any error is
		/// dropped so that a successful open stays successful.
		/// </summary>
		private void TryDownloadBookmarkItem()
		{
			try
			{
				if (mBookmarkItem.TryDownloadBookmarkItem())
				{
					DownloadBookmarkItem();
				}
			}
			catch (Exception)
			{
				// ignore
			}
		}

		public void DownloadBookmarkItem()
		{
			mBookmarkService.Download(mBookmarkItem);
		}

		public void ClearBookmarkCache()
		{
			// IsRefreshing is true only for the duration of the synchronous clear.
			UpdateVisualization(true);
			mBookmarkService.ClearBookmarkCache(mBookmarkItem);
			UpdateVisualization(false);
		}

		private void UpdateVisualization(bool isRefreshing)
		{
			IsRefreshing = isRefreshing;
			RaisePropertyChanged(nameof(StateImageSource));
			RaisePropertyChanged(nameof(IsAvailable));
			RaisePropertyChanged(nameof(FormattedTitle));
			RaisePropertyChanged(nameof(ShowDownloadIndicator));
		}
		
		// ------------------------------------------------------------------

		protected override void OnAvailabilityChanged(bool isAvailable)
		{
			base.OnAvailabilityChanged(isAvailable);
			RaisePropertyChanged(nameof(FormattedTitle));
		}

		/// <summary>
		/// Builds the same menu as for products: remove and share always, the data sheet only with
		/// a non-empty URL, download for non-offline statuses when the base is available, and clear
		/// cache for OfflineAvailable.
		/// </summary>
		public override System.Collections.Generic.IList<BaseSheetMenuItem> GetMenuItems()
		{
			var menuItems = new System.Collections.Generic.List<BaseSheetMenuItem>
			{
				new RemoveBookmarkSheetMenuItem<SparePartDefinition, BookmarkItem<SparePartDefinition>>(mBookmarkService, mBookmarkItem, () => OnDeleteAction?.Invoke(SpareParts))
				{
					UppercaseOnAndroid = true
				},
				new ProductNumberShareMenuItem(App.Services.GetService<IShareService>(), SpareParts.SparePartOverview.Key)
				{
					UppercaseOnAndroid = true
				}
			};

			var pdfUrl = DataSheetPdfMenuItem.GetUrl(mBookmarkService, mBookmarkItem);
			var dataSheetPlainUrl = pdfUrl.url;
			if (!string.IsNullOrEmpty(dataSheetPlainUrl))
			{
				menuItems.Add(new DataSheetPdfMenuItem(Context.Navigation, dataSheetPlainUrl, pdfUrl.shareLink)
				{
					UppercaseOnAndroid = true
				});
			}

			switch (mBookmarkItem.BookmarkItemStatus)
			{
				case BookmarkItemStatus.OnlyOnlineAvailable:
				case BookmarkItemStatus.DownloadCancelled:
				case BookmarkItemStatus.Broken:
					if (base.IsAvailable)
					{
						menuItems.Add(new DownloadBookmarkSheetMenuItem(DownloadBookmarkItem)
						{
							UppercaseOnAndroid = true
						});
					}

					break;
				case BookmarkItemStatus.OfflineAvailable:
					menuItems.Add(new ClearBookmarkCacheSheetMenuItem(ClearBookmarkCache)
					{
						UppercaseOnAndroid = true
					});
					break;
			}

			return menuItems;
		}
	}
}
