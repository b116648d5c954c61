/*
 * Backs one bookmarked product in a list: it shows the saved product's title, article count,
 * thumbnail and bookmark status, and opens, downloads or clears the bookmark. Opening first tries
 * to fetch the current product from the catalog service and navigate to it, which also replaces
 * the saved item and may start a download. If that fails, it falls back to the cached copy or
 * passes a retry callback to OnApiUnreachableAction. The bookmark item's status is shared state
 * that drives IsAvailable, ShowDownloadIndicator and the menu, and its status-changed event
 * refreshes those bindings.
 */
using LandeRel.Common.Extensions;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Common.Services;
using LandeRel.Resources;
using LandeRel.Search.Product;
using System;
using System.Threading.Tasks;

namespace LandeRel.MyStuff
{
	public class ProductItemViewModel : BaseAvailableViewModel, IBookmarkItemViewModel
	{
		private readonly BookmarkItem<ProductDefinition> mBookmarkItem;
		private readonly IBookmarkItemService<ProductDefinition, BookmarkItem<ProductDefinition>> mBookmarkService;
		private string mFormattedTitle;
		private string mInfo;

		public ProductItemViewModel(
			BookmarkItem<ProductDefinition> productBookmarkItem, 
			IApp app, 
			IPageInteractionContext context,
			IBookmarkItemService<ProductDefinition, BookmarkItem<ProductDefinition>> bookmarkService)
			: base(app, context)
		{
			mBookmarkItem = productBookmarkItem;
			mBookmarkService = bookmarkService;

			Product = productBookmarkItem.SaveItem;
			FormattedTitle = Product.Name;
			// A missing article list counts as 0 and takes the plural term; only a count of
			// exactly 1 takes the singular, giving for example "1 " followed by
			// TermProductArticle.
			var count = Product?.Articles?.ArticlesListSize ?? 0;
			var term = count == 1 ? Strings.TermProductArticle : Strings.TermProductArticles;
			Info = $"{count} {term}";

			// The handler is attached for the lifetime of the bookmark item, so any status change,
			// including ones made elsewhere, refreshes the bound icon, availability and indicator.
			mBookmarkItem.BookmarkItemStatusChangedAction += () => UpdateVisualization(false);
		}

		// ------------------------------------------------------------------
		// ViewModel properties
		// ------------------------------------------------------------------

		public ProductDefinition Product { get; }

		public Action<ProductDefinition> OnDeleteAction { get; set; }

		public bool IsMultilineInfo => false;

		public string StateImageSource => mBookmarkItem.GetStateImageSource();

		public bool ShowDownloadIndicator
		{
			get
			{
				// Only Downloading shows the indicator; every other status, including any not
				// listed, hides it.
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

		public bool IsTextSizeAdjustable => false;

		public IBookmarkItem BookmarkItem => mBookmarkItem;

		public override bool IsAvailable
		{
			get
			{
				// OfflineAvailable counts as available whatever the base state, because
				// NavigateToItemPageAsync can then open the cached copy; every other status defers
				// to the base value.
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
			// Writes go straight to the base, so the override changes only what is read.
			set => base.IsAvailable = value;
		}

		public string FormattedTitle
		{
			get => mFormattedTitle;
			set => SetValue(ref mFormattedTitle, value);
		}

		/// <summary>
		/// Computed on every read and not stored, so it follows whatever image path the bookmark
		/// service resolves at that moment; a missing gallery passes null to the service.
		/// </summary>
		public string ImagePath => GetImagePath(Product?.Gallery?.GetSmallPrimaryImagePath());

		public string Info
		{
			get => mInfo;
			set => SetValue(ref mInfo, value);
		}

		private string GetImagePath(string imageUri) => mBookmarkService.GetImagePath(mBookmarkItem, imageUri);

		/// <summary>
		/// Returns false only when the retry callback was handed to OnApiUnreachableAction. For
		/// example, with the catalog unreachable and status OfflineAvailable, the online attempt
		/// returns (false, false) and the cached page opens. With status OnlyOnlineAvailable, base
		/// unavailable and no fetch error, it falls through and returns true without navigating.
		/// </summary>
		public async Task<bool> NavigateToItemPageAsync()
		{
			try
			{
				var (productOpened, catalogApiUnreachable) = await TryOpenProductOnline();
				if (!productOpened)
				{
					if (ConnectivityProvider.IsCatalogReachable()
						&& mBookmarkItem.BookmarkItemStatus == BookmarkItemStatus.OfflineAvailable)
					{
						// catalog API is available but bookmark cache data is broken, since the product couldn't be opened online
						mBookmarkItem.BookmarkItemStatus = BookmarkItemStatus.Broken;
					}

					// The status is read again here because the block above may have just changed
					// OfflineAvailable to Broken, which keeps stale cache data from being opened.
					switch (mBookmarkItem.BookmarkItemStatus)
					{
						case BookmarkItemStatus.OfflineAvailable:
							await NavigateToPageAsync(new ProductPage(Product, 0, mBookmarkItem), true);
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
				// Any exception, including one thrown while navigating to the cached page, is
				// handled like an unreachable API.
				OnApiUnreachableAction?.Invoke(NavigateToItemPageAsync);
				return false;
			}
		}

		/// <summary>
		/// Returns (false, false) without any request when the catalog is unreachable, (true,
		/// false) after a successful open, and (false, true) when the fetch or navigation throws.
		/// SaveItem is replaced only after navigation succeeds, so a failure keeps the old saved
		/// data. Product stays the original object, so the title and Info set in the constructor do
		/// not change.
		/// </summary>
		private async Task<(bool successfullyOpen, bool catalogApiUnreachable)> TryOpenProductOnline()
		{
			try
			{
				if (!ConnectivityProvider.IsCatalogReachable())
				{
					return (false, false);
				}

				var productService = App.Services.GetService<IProductSearchService>();
				var product = await productService.GetProduct(MarketManager.CurrentMarketCode, Product.Key);
				await NavigateToPageAsync(new ProductPage(product, 0, null), true);
				mBookmarkItem.SaveItem = product;
				// Download errors are swallowed so that a page that already opened still counts as
				// a success.
				TryDownloadBookmarkItem();

				return (true, false);
			}
			catch (Exception)
			{
				return (false, true);
			}
		}

		private void TryDownloadBookmarkItem()
		{
			try
			{
				if (mBookmarkItem.TryDownloadBookmarkItem())
				{
					mBookmarkService.Download(mBookmarkItem);
				}
			}
			catch (Exception)
			{
				// ignore
			}
		}

		/// <summary>
		/// A null CanBeCombinedWith marks an incomplete saved item, which is refetched before
		/// downloading. A failed fetch surfaces from Result as an AggregateException, and Download
		/// is then not reached.
		/// </summary>
		public void DownloadBookmarkItem()
		{
			// the saveItem is not set, if the item is added from offline search
			// but download of the item is not possible in offline mode because the saveItem is missing
			if (mBookmarkItem.SaveItem.CanBeCombinedWith == null)
			{
				// The fetch runs on the thread pool, so waiting for it here on the UI thread cannot
				// deadlock on the UI thread's context.
				var productSearch = App.Services.GetService<IProductSearchService>();
				mBookmarkItem.SaveItem = Task.Run(() => productSearch.GetProduct(
						MarketManager.CurrentMarketCode,
						mBookmarkItem.SaveItem.Key)).Result;
			}
			
			mBookmarkService.Download(mBookmarkItem);
		}

		public void ClearBookmarkCache()
		{
			// IsRefreshing stays true while the synchronous clear runs, and the bindings are
			// refreshed on both sides of it.
			UpdateVisualization(true);
			mBookmarkService.ClearBookmarkCache(mBookmarkItem);
			UpdateVisualization(false);
		}

		private void UpdateVisualization(bool isRefreshing)
		{
			IsRefreshing = isRefreshing;
			// These properties are computed from the bookmark status and have no setters, so they
			// must be raised explicitly.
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
		/// The remove and share items are always present, and the data sheet item only when the URL
		/// is non-empty. Download is offered for non-offline statuses when the base is available,
		/// and clear cache only for OfflineAvailable. Downloading gets neither.
		/// </summary>
		public override System.Collections.Generic.IList<BaseSheetMenuItem> GetMenuItems()
		{
			var menuItems = new System.Collections.Generic.List<BaseSheetMenuItem>
			{
				new RemoveBookmarkSheetMenuItem<ProductDefinition, BookmarkItem<ProductDefinition>>(mBookmarkService, mBookmarkItem, () => OnDeleteAction?.Invoke(Product))
				{
					UppercaseOnAndroid = true
				},
				new ProductNumberShareMenuItem(App.Services.GetService<IShareService>(), Product.Key)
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
