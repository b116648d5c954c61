/*
 * Backs a product detail screen with a product tab, a know-how tab, a spare-parts tab, an image
 * gallery and a sheet of menu actions. When it is built with a bookmark item, spare-part data and
 * image paths come from that bookmark's saved downloads. Otherwise images come from the product
 * gallery, and spare parts are fetched later by key. Navigation drives the lifecycle:
 * OnContextActivated records the product as a recent search, starts the spare-parts load and asks
 * for the product-page tutorial, and OnContextDeactivated cancels that tutorial. The selected tab
 * is held as an index, and the tab flags and the know-how tutorial check follow from its change
 * notifications.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Common.Services;
using LandeRel.Common.Views;
using LandeRel.MyStuff;
using LandeRel.SpareParts;
using LandeRel.Tutorial;
using Xamarin.Forms;

namespace LandeRel.Search.Product
{
    /// <summary>
    /// IsActive is true only between OnContextActivated and OnContextDeactivated, and the tutorial
    /// check does nothing outside that window.
    /// </summary>
    public class ProductPageViewModel : FontSizeAdjustableViewModel, INavigationAwareContext
    {
        readonly BookmarkItem<ProductDefinition> mBookmarkItem;
        readonly IBookmarkService mBookmarkService;
        readonly IRecentSearchService mRecentSearchService;
        /// <summary>
        /// Key of the first entry in the product's spare-parts list, or null when there is none; it
        /// decides HasSpareParts and what LoadSparePartsDetails fetches.
        /// </summary>
        readonly string mSparePartsKey;
        ObservableCollection<string> mImageSources;
        bool mIsTitleVisible;
        KnowHowTabViewModel mKnowHowDetails;
        ProductTabViewModel mProductDetails;
        int mSelectedTabIndex;
        /// <summary>
        /// Holds saved spare-part data for a bookmarked product; otherwise it stays null until
        /// LoadSparePartsDetails fetches it.
        /// </summary>
        SparePartDefinition mSparePartDefinition;
        SparePartsPageViewModel mSparePartsDetails;
        bool mIsSparePartsRefreshing;
        int mCurrentPosition;

        public ProductPageViewModel(IApp app, IPageInteractionContext context, ProductDefinition product, BookmarkItem<ProductDefinition> bookmarkItem) : base(app, context)
        {
            mBookmarkItem = bookmarkItem;
            Product = product;
            mSparePartsKey = product.SpareParts?.List?.FirstOrDefault()?.Key;
            mBookmarkService = app.Services.GetService<IBookmarkService>();
            mRecentSearchService = app.Services.GetService<IRecentSearchService>();

            // This local function reads mBookmarkService, so it must run after the service is
            // resolved above.
            mSparePartDefinition = GetSparePartDefinition();
            ProductDetails = bookmarkItem != null ? new ProductTabViewModel(app, context, bookmarkItem) : new ProductTabViewModel(app, context, product);
            KnowHowDetails = mBookmarkItem != null ? new KnowHowTabViewModel(app, context, bookmarkItem) : new KnowHowTabViewModel(App, Context, product);

            ImageSources = new ObservableCollection<string>(GetLargeImagePaths());

            // The command can execute only while HasImages is true, that is, while ImageSources
            // holds at least one path.
            OpenGalleryCommand = new CanNavigateAsyncCommand(this, OpenFullscreenGallery, () => HasImages);

            // Reads the spare-part definition saved with the bookmark under the key plus ".json".
            // It returns null when there is no bookmark or no key, which leaves fetching to
            // LoadSparePartsDetails.
            SparePartDefinition GetSparePartDefinition()
            {
                if (bookmarkItem == null)
                {
                    return null;
                }

                var sparePartsKey = product?.SpareParts?.List?.FirstOrDefault()?.Key;
                if (string.IsNullOrEmpty(sparePartsKey))
                {
                    return null;
                }

                return mBookmarkService.ProductSaveItems.GetDownloadFile<SparePartDefinition>(bookmarkItem, sparePartsKey + ".json");
            }

            // Without a bookmark the large gallery paths are used as they are, or an empty list
            // when there is no gallery; with one, the bookmark service maps them to its saved
            // image file names.
            IEnumerable<string> GetLargeImagePaths()
            {
                IEnumerable<string> imagePaths = product?.Gallery?.GetLargeImagePaths() ?? new List<string>();
                if (bookmarkItem == null)
                {
                    return imagePaths;
                }

                return mBookmarkService.ProductSaveItems.GetImageFileNames(bookmarkItem, imagePaths);
            }
        }

        public string ProductPageFontsizeTitle => LandeRel.Resources.Strings.TutorialProductPageFontSizeTitle;
        public string ProductPageFontsizeText => LandeRel.Resources.Strings.TutorialProductPageFontSizeDesc;
        public string TutorialTabTitle => LandeRel.Resources.Strings.TutorialTabTitle;
        public string TutorialTabText => LandeRel.Resources.Strings.TutorialTabDesc;
        public ProductDefinition Product { get; }
        public ICommand OpenGalleryCommand { get; }
        public bool HasImages => ImageSources?.Any() == true;

        public int CurrentPosition
        {
            get => mCurrentPosition;
            set => SetValue(ref mCurrentPosition, value);
        }

        public ProductTabViewModel ProductDetails
        {
            get => mProductDetails;
            set => SetValue(ref mProductDetails, value);
        }

        public SparePartsPageViewModel SparePartsDetails
        {
            get => mSparePartsDetails;
            set => SetValue(ref mSparePartsDetails, value);
        }

        public KnowHowTabViewModel KnowHowDetails
        {
            get => mKnowHowDetails;
            set => SetValue(ref mKnowHowDetails, value);
        }

        public ObservableCollection<string> ImageSources
        {
            get => mImageSources;
            set => SetValue(ref mImageSources, value);
        }

        public string Name => Product.Name;

        /// <summary>
        /// The three tab flags are computed from this index and have no setters, so each change
        /// raises their notifications here. OnPropertyChanged relies on the IsKnowHowTabSelected
        /// notification to rerun the tutorial check.
        /// </summary>
        public int SelectedTabIndex
        {
            get => mSelectedTabIndex;
            set
            {
                SetValue(ref mSelectedTabIndex, value);

                RaisePropertyChanged(nameof(IsProductTabSelected));
                RaisePropertyChanged(nameof(IsKnowHowTabSelected));
                RaisePropertyChanged(nameof(IsSparePartsTabSelected));
            }
        }

        bool IsActive { get; set; }


        internal override TutorialType TutorialType => TutorialType.ProductPage;

        public bool IsTitleVisible
        {
            get => mIsTitleVisible;
            set => SetValue(ref mIsTitleVisible, value);
        }

        public bool IsProductTabSelected => SelectedTabIndex == 0;

        public bool IsSparePartsTabSelected => SelectedTabIndex == 1;

        /// <summary>
        /// Spare-parts content is shown only when a key exists and no refresh is running; the
        /// IsSparePartsRefreshing setter raises this property's change.
        /// </summary>
        public bool ShowSparePartsDetails => HasSpareParts && !IsSparePartsRefreshing;

        public bool HasSpareParts => !string.IsNullOrEmpty(mSparePartsKey);

        public bool IsKnowHowTabSelected => SelectedTabIndex == ProductTabs.KnowHow;

        /// <summary>
        /// Relies on KnowHowDetails being non-null, which the constructor ensures.
        /// </summary>
        public bool HasDocuments => KnowHowDetails.HasKnowHowItems;

        public bool IsSparePartsRefreshing
        {
            get => mIsSparePartsRefreshing;
            set
            {
                SetValue(ref mIsSparePartsRefreshing, value);
                RaisePropertyChanged(nameof(ShowSparePartsDetails));
            }
        }

        /// <summary>
        /// Builds the spare-parts view model at most once: it returns at once when there is no key
        /// or SparePartsDetails already exists. The fetch runs on a thread-pool task, so activation
        /// does not wait for it.
        /// </summary>
        void LoadSparePartsDetails()
        {
            if (!HasSpareParts || SparePartsDetails != null)
            {
                return;
            }

            Task.Run(async () =>
            {
                IsSparePartsRefreshing = true;

                // A bookmarked product reuses its saved definition; otherwise GetSparePartAsync
                // fetches it by key. If the result is null, the flag is cleared and
                // SparePartsDetails stays null, so the next activation tries again.
                if (mSparePartDefinition == null)
                {
                    mSparePartDefinition = await GetSparePartAsync(mSparePartsKey);
                }

                if (mSparePartDefinition == null)
                {
                    IsSparePartsRefreshing = false;
                    return;
                }

                // The callback forwards the child's later refreshing changes, and the next line
                // copies its current state so the flag matches even if the callback has not fired
                // yet.
                SparePartsDetails = new SparePartsPageViewModel(App, Context, mSparePartDefinition, null, isSparePartsRefreshing =>
                {
                    IsSparePartsRefreshing = isSparePartsRefreshing;
                }, false);

                IsSparePartsRefreshing = SparePartsDetails.IsSparePartsRefreshing;
            });
        }

        void SaveToRecentItems()
        {
            // The item is recorded as a know-how result when that tab is selected at activation,
            // and as a product result otherwise.
            var searchResultType = IsKnowHowTabSelected
                ? SearchResultTypes.KnowHow
                : SearchResultTypes.Product;

            var recentSearchItem = new RecentSearchItem
            {
                Key = Product.Key,
                SearchResultType = searchResultType,
                Product = Product
            };

            mRecentSearchService.SaveItem(recentSearchItem);
        }

        async Task OpenFullscreenGallery()
        {
            await NavigateToModalPageAsync(new FullscreenGalleryPage(ImageSources, CurrentPosition));
        }

        public override IList<BaseSheetMenuItem> GetMenuItems()
        {
            // Without a saved bookmark item, a new one wrapping Product is made, so the bookmark
            // check, the save or remove action and the data-sheet lookup all use the same item.
            var bookmarkItem = mBookmarkItem ?? new BookmarkItem<ProductDefinition>(Product);

            BaseSheetMenuItem saveBookmarkSheetMenuItem = !mBookmarkService.ProductSaveItems.IsBookmarked(bookmarkItem)
                ? new SaveBookmarkSheetMenuItem<ProductDefinition, BookmarkItem<ProductDefinition>>(mBookmarkService.ProductSaveItems, bookmarkItem, () =>
                {
                    // After saving, the download starts only when
                    // ProductBookmarkService.DownloadItem is set.
                    if (!ProductBookmarkService.DownloadItem)
                    {
                        return;
                    }

                    mBookmarkService.ProductSaveItems.Download(bookmarkItem);
                })
                : new RemoveBookmarkSheetMenuItem<ProductDefinition, BookmarkItem<ProductDefinition>>(mBookmarkService.ProductSaveItems, bookmarkItem);

            var menuItems = new List<BaseSheetMenuItem>
            {
                saveBookmarkSheetMenuItem,
                new ProductNumberShareMenuItem(App.Services.GetService<IShareService>(), Product.Key)
            };

            var (file, fileName) = DataSheetPdfMenuItem.GetUrl(mBookmarkService.ProductSaveItems, bookmarkItem);
            // The data-sheet entry is added only when GetUrl yields a non-empty file.
            if (!string.IsNullOrEmpty(file))
            {
                menuItems.Add(new DataSheetPdfMenuItem(Context.Navigation, file, fileName));
            }

            return menuItems;
        }

        public void OnContextActivated()
        {
            // This must be set before CheckTutorial, which returns early while the page is
            // inactive.
            IsActive = true;

            SaveToRecentItems();
            LoadSparePartsDetails();
            CheckTutorial();
        }

        void CheckTutorial()
        {
            if (!IsActive || HasError)
            {
                return;
            }

            // The tutorial is posted to the main thread, and ShowTutorial checks CanNavigate when
            // it actually runs.
            Device.BeginInvokeOnMainThread(ShowTutorial);
        }

        void ShowTutorial()
        {
            if (!CanNavigate)
            {
                return;
            }

            ShowTutorial(TutorialType.ProductPage, null);
        }

        public void OnContextDeactivated()
        {
            // The tutorial is cancelled before IsActive is cleared.
            CancelTutorial();

            IsActive = false;
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            // Switching to the know-how tab reruns the tutorial check, which still requires the
            // page to be active and free of errors. The base call follows so that listeners get
            // every notification.
            if (IsKnowHowTabSelected && propertyName.Equals(nameof(IsKnowHowTabSelected)))
            {
                CheckTutorial();
            }

            base.OnPropertyChanged(propertyName);
        }
    }
}
