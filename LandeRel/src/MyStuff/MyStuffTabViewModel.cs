/*
 * Shows the user's saved products, spare parts and know-how items (documents and videos) in three
 * tabs, rebuilding the item view models from the bookmark service's stores, newest first, each
 * time the page is activated. Tab selection, refresh state and list contents feed computed
 * visibility flags, which are raised again together whenever any of those inputs change, so the
 * view and the tutorial check stay in step. One toggle per tab sets that tab's DownloadItem flag
 * and either downloads every item in the tab or clears its cache. Interrupted downloads are
 * resumed on background tasks whenever internet access is present.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using LandeRel.Common.Extensions;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Common.Services;
using LandeRel.Search.Product;
using LandeRel.Resources;
using LandeRel.Tutorial;

namespace LandeRel.MyStuff
{
	public class MyStuffTabViewModel : BaseTabContentViewModel
	{
		/// <summary>
		/// SelectedTabIndex is compared against these values, so at most one of the Is...Selected
		/// flags is true at a time.
		/// </summary>
		private const int ProductsTabIndex = 0;
        private const int SparePartsTabIndex = 1;
        private const int KnowHowTabIndex = 2;

		private int mSelectedTabIndex;

        private readonly IBookmarkService mBookmarkService;

        private ObservableCollection<KnowHowItemViewModel> mKnowHowItems = new ObservableCollection<KnowHowItemViewModel>();
        private ObservableCollection<ProductItemViewModel> mProductItems = new ObservableCollection<ProductItemViewModel>();
        private ObservableCollection<SparePartsItemViewModel> mSparePartsItems = new ObservableCollection<SparePartsItemViewModel>();

        public MyStuffTabViewModel(IApp app, IPageInteractionContext context) : base(app, context)
		{
            mBookmarkService = app.Services.GetService<IBookmarkService>();

            HideNavigationShadow = true;
            HasNavigationBar = true;

            // The collections are still empty here, so each resume call returns at its Any check;
            // downloads are actually resumed after LoadData fills the lists.
            ContinueDownloadBookmarkItems(Connectivity.NetworkAccess);
        }

        internal override TutorialType TutorialType => TutorialType.MyStuffPage;

        public string Title => Strings.MyStuffTitle;
        public string ProductsTabTitle => Strings.SearchTabProductsTitle;
        public string SparePartsTabTitle => Strings.SearchTabSparePartsTitle;
        public string KnowHowTabTitle => Strings.SearchTabKnowHowTitle;

        public string NoContentText => Strings.CategoriesNoContent;

        public string TutorialMyStuffDownloadItemTitle => Strings.TutorialMyWeltaviaDownloadTitle;
        public string TutorialMyStuffDownloadItemText => Strings.TutorialMyWeltaviaDownloadDesc;
        
        public ObservableCollection<ProductItemViewModel> ProductItems
        {
            get => mProductItems;
            set
            {
                // The visibility flags read the collection, so replacing it must raise them;
                // adding to or removing from the collection raises none of them, which is why the
                // delete handlers raise them by hand.
                SetValue(ref mProductItems, value);
                RaisePropertyChanged(nameof(IsProductsSelected));
                RaisePropertyChanged(nameof(IsProductsListVisible));
                RaisePropertyChanged(nameof(IsNoContentViewVisible));
            }
        }

        public ObservableCollection<SparePartsItemViewModel> SparePartsItems
        {
            get => mSparePartsItems;
            set
            {
                SetValue(ref mSparePartsItems, value);
                RaisePropertyChanged(nameof(IsSparePartsSelected));
                RaisePropertyChanged(nameof(IsSparePartsListVisible));
                RaisePropertyChanged(nameof(IsNoContentViewVisible));
            }
        }

        public ObservableCollection<KnowHowItemViewModel> KnowHowItems
        {
            get => mKnowHowItems;
            set
            {
                SetValue(ref mKnowHowItems, value);
                RaisePropertyChanged(nameof(IsKnowHowSelected));
                RaisePropertyChanged(nameof(IsKnowHowListVisible));
                RaisePropertyChanged(nameof(IsNoContentViewVisible));
            }
        }

        public bool IsProductsSelected => SelectedTabIndex == ProductsTabIndex;

        /// <summary>
        /// A list stays visible while refreshing even if it is empty, so the no-content view does
        /// not flash during a reload.
        /// </summary>
        public bool IsProductsListVisible => IsProductsSelected && (IsRefreshing || ProductItems.Any());

        public bool IsSparePartsSelected => SelectedTabIndex == SparePartsTabIndex;

        public bool IsSparePartsListVisible => IsSparePartsSelected && (IsRefreshing || SparePartsItems.Any());

        public bool IsKnowHowSelected => SelectedTabIndex == KnowHowTabIndex;

        public bool IsKnowHowListVisible => IsKnowHowSelected && (IsRefreshing || KnowHowItems.Any());

        /// <summary>
        /// With the Products tab selected, zero products and no refresh, IsProductsListVisible is
        /// false and the other two are false because their tabs are not selected, so this becomes
        /// true.
        /// </summary>
        public bool IsNoContentViewVisible => !IsRefreshing && !IsProductsListVisible && !IsSparePartsListVisible &&
                                              !IsKnowHowListVisible;

        public int SelectedTabIndex
        {
            get => mSelectedTabIndex;
            set
            {
                SetValue(ref mSelectedTabIndex, value);
                // Changing the tab changes every selection and visibility flag, so all of them are
                // raised, and the tutorial is checked again.
                UpdateTabProperties();
            }
        }

        public string OfflineAvailableText => Strings.DownloadBookmarkMenuItem;

        public bool ShouldDownloadProductItems
        {
            get => ProductBookmarkService.DownloadItem;
            set
            {
                // Returning early when the value is unchanged stops a repeated binding write from
                // starting another download or clearing the cache again.
                if (ProductBookmarkService.DownloadItem == value)
                {
                    return;
                }

                ProductBookmarkService.DownloadItem = value;
                RaisePropertyChanged(nameof(ShouldDownloadProductItems));

                if (value)
                {
					// ToList takes a snapshot, so the background loop does not enumerate the live
					// collection while items are removed from it. The call returns at once and the
					// downloads run on a Task.Run task.
					DownloadBookmarkItemsAsync(ProductItems.OfType<IBookmarkItemViewModel>().ToList());
                }
                else
                {
					// Clearing runs on the calling thread, item by item, before the setter
					// returns.
					ClearBookmarkCache(ProductItems.OfType<IBookmarkItemViewModel>().ToList());
                }
            }
        }

        public bool ShouldDownloadSparePartsItems
        {
            get => SparePartsBookmarkService.DownloadItem;
            set
            {
                if (SparePartsBookmarkService.DownloadItem == value)
                {
                    return;
                }

                SparePartsBookmarkService.DownloadItem = value;
                RaisePropertyChanged(nameof(ShouldDownloadSparePartsItems));

                if (value)
                {
					DownloadBookmarkItemsAsync(SparePartsItems.OfType<IBookmarkItemViewModel>().ToList());
                }
                else
                {
					ClearBookmarkCache(SparePartsItems.OfType<IBookmarkItemViewModel>().ToList());
                }
            }
        }

        public bool ShouldDownloadKnowHowItems
        {
            get => DocumentBookmarkService.DownloadItem;
            set
            {
                if (DocumentBookmarkService.DownloadItem == value)
                {
                    return;
                }

                DocumentBookmarkService.DownloadItem = value;
                RaisePropertyChanged(nameof(ShouldDownloadKnowHowItems));

                if (value)
                {
					DownloadBookmarkItemsAsync(KnowHowItems.OfType<IBookmarkItemViewModel>().ToList());
                }
                else
                {
					ClearBookmarkCache(KnowHowItems.OfType<IBookmarkItemViewModel>().ToList());
                }
            }
        }

        /// <summary>
        /// Data is reloaded on every activation, so bookmarks added or removed on other pages show
        /// up here.
        /// </summary>
        public override void OnContextActivated()
		{
			base.OnContextActivated();

			LoadData();
			App.TrackMarketEventAsync(AnalyticsKeys.MyStuffEventName);
			CheckTutorial();
		}

		/// <summary>
		/// IsRefreshing is an input to every visibility flag, so they are all raised again when it
		/// changes.
		/// </summary>
		protected override void OnIsRefreshingSet(bool value)
		{
			base.OnIsRefreshingSet(value);
			UpdateTabProperties();
		}

		private void UpdateTabProperties()
		{
			RaisePropertyChanged(nameof(IsProductsSelected));
			RaisePropertyChanged(nameof(IsProductsListVisible));

			RaisePropertyChanged(nameof(IsSparePartsSelected));
			RaisePropertyChanged(nameof(IsSparePartsListVisible));

			RaisePropertyChanged(nameof(IsKnowHowSelected));
			RaisePropertyChanged(nameof(IsKnowHowListVisible));

			RaisePropertyChanged(nameof(IsNoContentViewVisible));

			CheckTutorial();
		}

        private void LoadData()
        {
			// Items are sorted by Timestamp, newest first. Each view model gets the delete
			// callback and the unreachable-API callback, and these call back into this class.
			var productItemViewModels = mBookmarkService.ProductSaveItems.GetBookmarkedItems()
				.OrderByDescending(bookmarkItem => bookmarkItem.Timestamp)
				.Select(productSaveItem => new ProductItemViewModel(productSaveItem, App, Context,
					mBookmarkService.ProductSaveItems)
				{
					OnDeleteAction = OnProductDelete,
					OnApiUnreachableAction = OnApiUnreachable
				});

			var sparePartItemViewModels = mBookmarkService.SparePartSaveItems.GetBookmarkedItems()
				.OrderByDescending(bookmarkItem => bookmarkItem.Timestamp)
				.Select(sparePartSaveItem => new SparePartsItemViewModel(sparePartSaveItem, App, Context,
					mBookmarkService.SparePartSaveItems)
				{
					OnDeleteAction = OnSparePartDelete,
					OnApiUnreachableAction = OnApiUnreachable
				});

			// Documents and videos are cast to their common interface and concatenated, so they
			// are sorted into one list by Timestamp: a video saved at 10:05 comes before a
			// document saved at 10:00.
			var knowHowItemViewModels =
				mBookmarkService.DocumentSaveItems.GetBookmarkedItems().Cast<IKnowHowBookmarkItem>()
					.Concat(mBookmarkService.VideoSaveItems.GetBookmarkedItems())
					.OrderByDescending(bookmarkItem => bookmarkItem.Timestamp)
					.Select<IKnowHowBookmarkItem, KnowHowItemViewModel>(item =>
					{
						switch (item)
						{
							case ProductRelatedMaterial<Document> documentBookmarkItem:
								return new DocumentItemViewModel(App, Context, mBookmarkService.DocumentSaveItems,
									documentBookmarkItem.ProductName, documentBookmarkItem)
								{
									OnDeleteAction = OnDocumentDelete,
									OnApiUnreachableAction = OnApiUnreachable
								};


							case ProductRelatedMaterial<Video> videoBookmarkItem:
								return new VideoItemViewModel(App, Context, mBookmarkService.VideoSaveItems,
									videoBookmarkItem.ProductName, videoBookmarkItem.Material)
								{
									OnDeleteAction = OnVideoDelete,
									OnApiUnreachableAction = OnApiUnreachable
								};


							// An item of neither type becomes a null entry in KnowHowItems.
							default:
								return null;
						}
					});

			// Assigning through the setters raises the visibility flags for each tab.
			ProductItems = new ObservableCollection<ProductItemViewModel>(productItemViewModels);
			SparePartsItems = new ObservableCollection<SparePartsItemViewModel>(sparePartItemViewModels);
			KnowHowItems = new ObservableCollection<KnowHowItemViewModel>(knowHowItemViewModels);

			// The collections are filled now, so pending downloads can be resumed if the device is
			// online.
			ContinueDownloadBookmarkItems(Connectivity.NetworkAccess);
		}

        private void OnVideoDelete(ProductRelatedMaterial<Video> videoBookmarkItem)
        {
            // A video matches when both the product name and the YouTube id are equal.
            var videoItem = KnowHowItems.OfType<VideoKnowHowItemViewModel>()
                .FirstOrDefault(i => i.ProductName == videoBookmarkItem.ProductName &&
									 videoBookmarkItem.Material.YoutubeId == i.Video.YoutubeId);

            // If no matching row exists, the handler does nothing and raises no property changes.
            if (videoItem == null)
            {
                return;
            }

            KnowHowItems.Remove(videoItem);
            // Remove on the collection does not notify these computed flags, so the view would
            // keep showing the list after its last item was deleted.
            RaisePropertyChanged(nameof(IsKnowHowSelected));
            RaisePropertyChanged(nameof(IsKnowHowListVisible));
            RaisePropertyChanged(nameof(IsNoContentViewVisible));
        }

        private void OnDocumentDelete(ProductRelatedMaterial<Document> documentBookmarkItem)
        {
            var documentItemViewModel = KnowHowItems.OfType<DocumentKnowHowItemVieModel>()
                .FirstOrDefault(i => i.ProductName == documentBookmarkItem.ProductName &&
									 documentBookmarkItem.Material.Url == i.Document?.Url);

            if (documentItemViewModel == null)
            {
                return;
            }

            KnowHowItems.Remove(documentItemViewModel);
            RaisePropertyChanged(nameof(IsKnowHowSelected));
            RaisePropertyChanged(nameof(IsKnowHowListVisible));
            RaisePropertyChanged(nameof(IsNoContentViewVisible));
        }

        /// <summary>
        /// Products match on ProductId alone.
        /// </summary>
        private void OnProductDelete(ProductDefinition productDefinition)
        {
            var productItem = ProductItems.FirstOrDefault(i => i.Product.ProductId == productDefinition.ProductId);
            if (productItem == null)
            {
                return;
            }

            ProductItems.Remove(productItem);
            RaisePropertyChanged(nameof(IsProductsSelected));
            RaisePropertyChanged(nameof(IsProductsListVisible));
            RaisePropertyChanged(nameof(IsNoContentViewVisible));
        }

        private void OnSparePartDelete(SparePartDefinition sparePartDefinition)
        {
            // Spare parts match on the Key of their SparePartOverview.
            var sparePartsItem = SparePartsItems.FirstOrDefault(i => i.SpareParts.SparePartOverview.Key ==
				sparePartDefinition.SparePartOverview.Key);

            if (sparePartsItem == null)
            {
                return;
            }

            SparePartsItems.Remove(sparePartsItem);
            RaisePropertyChanged(nameof(IsSparePartsSelected));
            RaisePropertyChanged(nameof(IsSparePartsListVisible));
            RaisePropertyChanged(nameof(IsNoContentViewVisible));
        }

		protected override void OnConnectivityChanged(ConnectivityChangedEventArgs connectivityChangedEventArgs)
		{
			base.OnConnectivityChanged(connectivityChangedEventArgs);

			ContinueDownloadBookmarkItems(connectivityChangedEventArgs.NetworkAccess);
		}

		private void ContinueDownloadBookmarkItems(NetworkAccess networkAccess)
		{
			// Only full internet access resumes downloads; Local, ConstrainedInternet and None do
			// not.
			if(networkAccess != NetworkAccess.Internet) return;

			ContinueDownloadBookmarkItemsAsync(ProductItems.OfType<IBookmarkItemViewModel>().ToList());
			ContinueDownloadBookmarkItemsAsync(SparePartsItems.OfType<IBookmarkItemViewModel>().ToList());
			ContinueDownloadBookmarkItemsAsync(KnowHowItems.OfType<IBookmarkItemViewModel>().ToList());
		}

		/// <summary>
		/// Each list runs on its own background task, and its items are processed one after
		/// another. An item is downloaded only if its bookmark's ContinueDownloadBookmarkItem
		/// returns true.
		/// </summary>
		private static void ContinueDownloadBookmarkItemsAsync(IList<IBookmarkItemViewModel> bookmarkItemViewModels)
		{
			if(!bookmarkItemViewModels.Any()) return;

			Task.Run(() =>
			{
				foreach(var bookmarkItemViewModel in bookmarkItemViewModels)
				{
					if(!bookmarkItemViewModel.BookmarkItem.ContinueDownloadBookmarkItem()) continue;

					bookmarkItemViewModel.DownloadBookmarkItem();
				}
			});
		}

		/// <summary>
		/// Unlike the resume path, this downloads every item in the list, without checking
		/// ContinueDownloadBookmarkItem.
		/// </summary>
		private static void DownloadBookmarkItemsAsync(IList<IBookmarkItemViewModel> bookmarkItemViewModels)
		{
			if(!bookmarkItemViewModels.Any()) return;

			Task.Run(() =>
			{
				foreach(var bookmarkItemViewModel in bookmarkItemViewModels)
				{
					bookmarkItemViewModel.DownloadBookmarkItem();
				}
			});
		}

		private static void ClearBookmarkCache(IEnumerable<IBookmarkItemViewModel> bookmarkItemViewModels)
		{
			foreach(var bookmarkItemViewModel in bookmarkItemViewModels)
			{
				bookmarkItemViewModel.ClearBookmarkCache();
			}
		}

		/// <summary>
		/// Shows a retry popover whose command runs the item's retry function again; a false result
		/// keeps HasError set, and a true result clears it.
		/// </summary>
		private void OnApiUnreachable(Func<Task<bool>> primaryButtonFunc)
		{
			CreateGeneralRetryPopover(
				Strings.GenericErrorText,
				new AsyncCommand(async () =>
				{
					var success = await primaryButtonFunc();

					HasError = !success;
				}));

			// The error state is updated right away, before the user chooses to retry.
			UpdateHasError(NetworkAccess.None);
		}

		/// <summary>
		/// Clearing an error can make the tutorial eligible, so it is checked again.
		/// </summary>
		protected override void OnHasErrorChanged(bool value)
		{
			base.OnHasErrorChanged(value);

			CheckTutorial();
		}

		/// <summary>
		/// The tutorial is shown only when there is no error and the selected tab's list is visible
		/// and has items. A list that is visible only because a refresh is running, with zero
		/// items, fails the Any check, so no tutorial appears.
		/// </summary>
		private void CheckTutorial()
		{
			if(HasError) return;

			if(IsNoContentViewVisible) return;

			if(IsProductsSelected && IsProductsListVisible && mProductItems.Any())
			{
				ShowTutorial();
				return;
			}

			if(IsSparePartsSelected && IsSparePartsListVisible && mSparePartsItems.Any())
			{
				ShowTutorial();
				return;
			}

			if(IsKnowHowSelected && IsKnowHowListVisible && mKnowHowItems.Any())
			{
				ShowTutorial();
				return;
			}
		}
	}
}
