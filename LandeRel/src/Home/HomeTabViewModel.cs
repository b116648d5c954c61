/*
 * Drives the home tab. It shows a welcome header, a root catalog list and recent items, and it
 * sends barcode scans, product finders, search and catalog browsing on to other pages. Recent
 * items and the root catalog are loaded when the tab is activated or when HasError turns false.
 * LoadRootCatalog fills CategoriesRootList and then skips until the list is set back to null,
 * which happens on a market change. mShouldUpdateRecentItems is set on deactivation and on catalog
 * navigation, so the next activation rebuilds recent items. A BrowseCatalogMessage switches to
 * this tab and opens the catalog root, and Dispose removes that subscription.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using LandeRel.Catalog;
using LandeRel.Common;
using LandeRel.Common.Extensions;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models;
using LandeRel.Common.Services;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Common.Views;
using LandeRel.Resources;
using LandeRel.Search;
using LandeRel.Tutorial;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LandeRel.Home
{
    /// <summary>
    /// Search text, result visibility, HasError, CanNavigate, IsActive and the tutorial calls come
    /// from BaseSearchViewModel. This class overrides the base hooks for market, connectivity,
    /// error and context changes.
    /// </summary>
    public sealed class HomeTabViewModel : BaseSearchViewModel
    {
        /// <summary>
        /// Category ids for the catalog search. The root list is fetched from RootCategoryId, and
        /// the series entry is found as the child SeriesCategoryId under SeriesParentCategoryId.
        /// </summary>
        private const string RootCategoryId = "ROC_374547";
        private const string SeriesParentCategoryId = "SRC_374549";
        private const string SeriesCategoryId = "BRC_378836";
        /// <summary>
        /// Id given to the web catalog entry built in CreateWebCatalogItemViewModelAsync. That
        /// entry is built locally and is never fetched from the category service.
        /// </summary>
        private const string WebCatalogId = "WebCatalog";

        private readonly ICategorySearchService mCategorySearchService;
        private readonly IRecentSearchService mRecentSearchService;
        /// <summary>
        /// Replaced by a fresh source through ExchangeNewCancellationTokenSource each time a
        /// catalog page is opened, and cancelled on deactivation and in Dispose.
        /// </summary>
        private CancellationTokenSource mCategoriesFetchTaskTokenSource;
        
        private ObservableCollection<CatalogItemViewModel> mCategoriesRootList;
        private bool mIsCategoriesLoading;
        private ObservableCollection<SearchItemViewModel> mRecentItems;
        private bool mShowSearch;
        /// <summary>
        /// Starts true so the first activation builds RecentItems. It is set back to true when the
        /// tab is deactivated or a catalog page is opened, so the next activation rebuilds the
        /// list.
        /// </summary>
        private bool mShouldUpdateRecentItems = true;
        
        public HomeTabViewModel(IApp app, IPageInteractionContext context) : base(app, context)
        {
            // Preset to the no-connection popover so the error view has content from the start.
            // LoadRootCatalog and OnConnectivityChanged assign it again.
            ErrorPopover = ErrorPopover.GetNoConnectionPopover();
            
            mCategorySearchService = app.Services.GetService<ICategorySearchService>();
            mRecentSearchService = app.Services.GetService<IRecentSearchService>();
            
            NavigateCatalogCommand = new CanNavigateAsyncCommand<CatalogItemViewModel>(this, OnNavigateCatalog);
            BarcodeScanCommand = new CanNavigateAsyncCommand(this, BarcodeScan);
            SearchCommand = new Command(OpenSearch);
            CancelCommand = new Command(CancelSearch);
            CameraScanCommand = new CanNavigateAsyncCommand(this, OpenProductFindersAsync);
            CatalogShowAllCommand = new CanNavigateAsyncCommand(this, CatalogShowAll);
            // The handler switches the bottom navigation to this tab first and then opens the
            // catalog root. The subscription is keyed on this instance and removed in Dispose.
            MessagingCenter.Subscribe<BrowseCatalogMessage>(this, nameof(BrowseCatalogMessage), async message =>
            {
                BottomNavigationService.OpenTab(BottomNavigationTab.HomeTab);
                await BrowseCatalog();
            });
        }

        internal override TutorialType TutorialType => TutorialType.HomePage;
        /// <summary>
        /// Search completions on the home tab come from the combined result set, not from a single
        /// result category.
        /// </summary>
        protected override TabSearchResults CurrentTabResults => SearchResultsViewModel.AllResults;
        public string Title => Resources.Strings.HomeTitle;
        public string SearchPlaceholderText => Resources.Strings.SearchTabPlaceholderText;
        public string NoSuggestionsFoundText => Resources.Strings.SearchTabNoSearchResultText;
        public string BarcodeScannerText => Resources.Strings.SearchTabBarcodeScanner;
        public string ProductIdentifierText => Resources.Strings.SearchTabProductIdentifier;
        public string BrowseHintText => Resources.Strings.HomeBrowseHint;
        public string BrowseTitleText => Resources.Strings.HomeBrowseTitle;
        public string SeeAllLinkText => Resources.Strings.HomeBrowseSeeAllLink;
        public string RecentItemsTitle => Resources.Strings.HomeRecentItemsTitle;
        public string TutorialHomeSearchTitle => Resources.Strings.TutorialHomePageSearchTitle;
        public string TutorialHomeSearchText => Resources.Strings.TutorialHomePageSearchDesc;
        public string TutorialHomeScannerTitle => Resources.Strings.TutorialHomePageQrTitle;
        public string TutorialHomeScannerText => Resources.Strings.TutorialHomePageQrDesc;
        public string TutorialHomeProductFinderTitle => Resources.Strings.TutorialHomePageProductFinderTitle;
        public string TutorialHomeProductFinderText => Resources.Strings.TutorialHomePageProductFinderDesc;
        public string TutorialHomeCatalogTitle => Resources.Strings.TutorialHomePageCatalogTitle;
        public string TutorialHomeCatalogText => Resources.Strings.TutorialHomePageCatalogDesc;
        public string TutorialHomePageRecentItemsTitle => Resources.Strings.TutorialHomePageRecentItemsTitle;
        public string TutorialHomePageRecentItemsDesc => Resources.Strings.TutorialHomePageRecentItemsDesc;

        /// <summary>
        /// Rebuilt on every read. Raising PropertyChanged for WelcomeText after a market change
        /// therefore makes the view read the title and hint from Resources.Strings again.
        /// </summary>
        public FormattedString WelcomeText => new FormattedString
        {
            Spans =
            {
                new Span
                {
                    Text = Title,
                    FontFamily = WeltaviaFonts.GetFontFamily("WeltaviaBoldFont"),
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.Black,
                    FontSize = 27
                },
                new Span {Text = "\n"},
                new Span
                {
                    Text = BrowseHintText,
                    FontFamily = WeltaviaFonts.GetFontFamily("WeltaviaRegularFont"),
                    TextColor = Colors.WeltaviaMidGray,
                    FontSize = 14
                }
            }
        };

        public ObservableCollection<SearchItemViewModel> RecentItems
        {
            get => mRecentItems;

            // Setting a new collection also raises HasRecentItems, because that value depends on
            // this one.
            set => SetValue(ref mRecentItems, value, nameof(RecentItems), () => RaisePropertyChanged(nameof(HasRecentItems)));
        }

        /// <summary>
        /// False when RecentItems is null or empty, and false whenever HasError is set, so recent
        /// items are hidden while an error shows. OnHasErrorChanged raises this property for that
        /// reason.
        /// </summary>
        public bool HasRecentItems => RecentItems?.Any() == true && !HasError;

        public ObservableCollection<CatalogItemViewModel> CategoriesRootList
        {
            get => mCategoriesRootList;
            set => SetValue(ref mCategoriesRootList, value, nameof(CategoriesRootList));
        }

        public bool IsCategoriesLoading
        {
            get => mIsCategoriesLoading;
            set => SetValue(ref mIsCategoriesLoading, value, nameof(IsCategoriesLoading));
        }

        /// <summary>
        /// The error shows on the home screen only while the search view is closed. ShowSearch and
        /// OnHasErrorChanged both raise this property.
        /// </summary>
        public bool ShowErrorOnHomeScreen => !ShowSearch && HasError;

        public bool ShowSearch
        {
            get => mShowSearch;
            set => SetValue(ref mShowSearch, value, nameof(ShowSearch), () => RaisePropertyChanged(nameof(ShowErrorOnHomeScreen)));
        }

        public bool IsHomeVisible => true;

        public ICommand BarcodeScanCommand { get; }
        public ICommand CameraScanCommand { get; }
        public ICommand SearchCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand NavigateCatalogCommand { get; }
        public ICommand CatalogShowAllCommand { get; }

        /// <summary>
        /// The pop is not awaited, so callers go on before the stack has returned to the root.
        /// </summary>
        private void ShowHome()
        {
            Context.Navigation.PopToRootAsync();
        }

        private async Task BarcodeScan()
        {
            // A refused camera permission ends the method with no message and no navigation.
            var isPermittedToCaptureVideo = await Common.Infrastructure.Permissions.RequestCameraPermission(Context);
            if (!isPermittedToCaptureVideo)
            {
                return ;
            }
            
            ShowHome();
            // The scanner page gets this source and sets the scan outcome on it.
            // PushModalWithResultAsync resumes once that outcome is set.
            var taskCompletionSource = new TaskCompletionSource<EanSearchResult>();
            
            var barCodeScannerPage = new BarcodeScannerPage(taskCompletionSource);
            var eanSearchResult = await this.PushModalWithResultAsync(barCodeScannerPage, taskCompletionSource, false);

            // A cancelled scan clears any general error and stays on the current page.
            if (eanSearchResult.Cancelled)
            {
                ResetGeneralError();
                return;
            }

            // When OpenBarcodeScanResult returns true, the scan's Error is shown in a popover
            // whose retry runs BarcodeScan again. Otherwise, a result with a WebUrl clears the
            // error, and a result with neither a WebUrl nor a Product opens NothingFoundPage.
            if (await OpenBarcodeScanResult(eanSearchResult))
            {
                CreateErrorPopover(eanSearchResult.Error, BarcodeScan);
                HasError = true;
            }
            else if(!string.IsNullOrEmpty(eanSearchResult.WebUrl))
            {
                HasError = false;
            }
            else
            {
                if (eanSearchResult.Product == null)
                { 
                    // The page's three actions lead back into this class: scan again, open the
                    // product finders, or browse the catalog root.
                    var nothingFoundPage = new NothingFoundPage
                    {
                        BindingContext = new NothingFoundViewModel(App, Context, async () => await BarcodeScan(), async () => await OpenProductFindersAsync(), async () => await BrowseCatalog())
                    };
                    // HasError is cleared after the page is pushed, so the home tab shows no error
                    // behind it.
                    await NavigateToPageAsync(nothingFoundPage, false);

                    HasError = false;
                }
            }
        }

        /// <summary>
        /// Shared entry point for the BrowseCatalogMessage handler and the NothingFoundPage
        /// callback. It opens the catalog at its root.
        /// </summary>
        internal async Task BrowseCatalog()
        {
            await NavigateCatalog(null);
        }
        
        private Task CatalogShowAll()
        {
            // The tracking call is not awaited, so navigation starts without waiting for
            // analytics.
            App.TrackMarketEventAsync(AnalyticsKeys.CatalogEventName, AnalyticsKeys.CatalogShowAllMarketEventName);
            
            return NavigateCatalog(null);
        }
        
        private async Task OnNavigateCatalog(CatalogItemViewModel catalogItemViewModel)
        {
            await NavigateCatalog(catalogItemViewModel);
        }
        
        private async Task NavigateCatalog(CatalogItemViewModel catalogItemViewModel)
        {
            // A web entry opens the configured url in the external browser instead of pushing a
            // page, and nothing happens if no url is set. A null item, as passed by BrowseCatalog
            // and CatalogShowAll, makes the null-conditional comparison false, so it takes the
            // CatalogPage branch.
            if (catalogItemViewModel?.CatalogType == CatalogType.Web)
            {
                var url = await OnlineSettingsManager.GetExternalWebCatalogUrlAsync();
                if (string.IsNullOrEmpty(url))
                {
                    return;
                }

                // Not awaited, so the method returns while the browser opens.
                BrowserEx.OpenExternalAsync(url);
            }
            else
            {
                // Opening a catalog page marks recent items as stale and swaps in a new token
                // source before the page is pushed.
                mShouldUpdateRecentItems = true;
                ObjectExtensions.ExchangeNewCancellationTokenSource(ref mCategoriesFetchTaskTokenSource);

                var catalogPage = new CatalogPage
                {
                    BindingContext = new CatalogViewModel(App, Context, catalogItemViewModel)
                };
                await NavigateToPageAsync(catalogPage, false);
            }
        }
        
        /// <summary>
        /// Returns at once when a list already exists or a load is running, so repeated activations
        /// do not start parallel loads. A failed load leaves the list null, and the next call tries
        /// again. Callers do not await this method.
        /// </summary>
        private async void LoadRootCatalog()
        {
            if (CategoriesRootList != null || IsCategoriesLoading)
            {
                return;
            }
            
            IsCategoriesLoading = true;
            
            // Requests the root category two levels deep, filtered to products. When the series
            // and web entries exist, they are appended after the regular subcategories.
            var categorySearchResult = await mCategorySearchService.SearchCategory(RootCategoryId, 2, CategoryContentFilter.Products);
            
            // An empty Error means success. If Subcategories is null on success,
            // CategoriesRootList stays null and a later call loads again.
            if (string.IsNullOrEmpty(categorySearchResult.Error))
            {
                HasError = false;
                if (categorySearchResult.Category.Subcategories != null)
                {
                    var subcategoriesViewModels = categorySearchResult.Category.Subcategories.Select(categoryDefinition =>
                        new CatalogItemViewModel(App, Context, categoryDefinition, CatalogType.Root)).ToList();

                    var seriesViewModel = await CreateWeltaviaSeriesCatalogItemViewModel(RootCategoryId);
                    if (seriesViewModel != null)
                    {
                        subcategoriesViewModels.Add(seriesViewModel);
                    }

                    var webCatalogViewModel = await CreateWebCatalogItemViewModelAsync(RootCategoryId);
                    if (webCatalogViewModel != null)
                    {
                        subcategoriesViewModels.Add(webCatalogViewModel);
                    }

                    CategoriesRootList = new ObservableCollection<CatalogItemViewModel>(subcategoriesViewModels);
                }
            }
            else
            {
                // On failure, HasError follows the current network state, and the popover's
                // primary button reruns this load. IsCategoriesLoading is still cleared below, so
                // that retry is not blocked by the guard.
                UpdateHasError(Connectivity.NetworkAccess);
                ErrorPopover = ErrorPopover.GetNoConnectionPopover();
                ErrorPopover.PrimaryButtonCommand = new CanNavigateCommand(this, LoadRootCatalog);
            }

            IsCategoriesLoading = false;
        }

        /// <summary>
        /// Applies only to the root id; any other id gives null. The entry is the child with
        /// SeriesCategoryId, and it is returned only when that child has subcategories. Its name is
        /// taken from the parent category, not from the child.
        /// </summary>
        private async Task<CatalogItemViewModel> CreateWeltaviaSeriesCatalogItemViewModel(string categoryId)
        {
            if (categoryId != RootCategoryId)
            {
                return null;
            }
            
            var categorySearchResult = await mCategorySearchService.SearchCategory(SeriesParentCategoryId, 2, CategoryContentFilter.Products);
            
            if (string.IsNullOrEmpty(categorySearchResult.Error))
            {
                var seriesSubcategory = categorySearchResult.Category.Subcategories?.FirstOrDefault(subcategory => subcategory.Id == SeriesCategoryId);
                if (seriesSubcategory?.Subcategories != null)
                {
                    return new CatalogItemViewModel(App, Context, seriesSubcategory, CatalogType.Series)
                    {
                        Name = categorySearchResult.Category.Name
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Builds an entry with no category data behind it. Its id is WebCatalogId, and its name
        /// comes from online settings. With no url configured there is no entry, so the web tile
        /// appears only when NavigateCatalog has a url to open.
        /// </summary>
        private async Task<CatalogItemViewModel> CreateWebCatalogItemViewModelAsync(string categoryId)
        {
            if (categoryId != RootCategoryId)
            {
                return null;
            }

            var url = await OnlineSettingsManager.GetExternalWebCatalogUrlAsync();
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            var catalog = new CategoryDefinition
            {
                Id = WebCatalogId,
                Name = await OnlineSettingsManager.GetExternalWebCatalogDisplayNameAsync()
            };

            return new CatalogItemViewModel(App, Context, catalog, CatalogType.Web);
        }
        
        /// <summary>
        /// CanNavigate guards against a second tap. It is cleared before navigation and set back in
        /// a continuation once the item's navigation task ends, whether that task succeeded or
        /// faulted. Any open search is closed first. The method returns before navigation
        /// completes.
        /// </summary>
        public void NavigateToItemPageAsync(SearchItemViewModel searchItem)
        {
            if (!CanNavigate) return;

            CanNavigate = false;
            CancelCommand?.Execute(null);
            searchItem.NavigateToItemPageAsync().ContinueWith(_ =>
            {
                CanNavigate = true;
            });
        }

        private void UpdateRecentItems()
        {
            // Entries that CreateRecentItemViewModel cannot map come back null, and OfType drops
            // those nulls.
            RecentItems = new ObservableCollection<SearchItemViewModel>(mRecentSearchService.GetRecentItems().Select(CreateRecentItemViewModel).OfType<SearchItemViewModel>());
        }

        /// <summary>
        /// Maps each entry by SearchResultType and requires the matching payload: Product for
        /// products and know-how, SpareParts for spare parts. Any other type, or a missing payload,
        /// yields null.
        /// </summary>
        private SearchItemViewModel CreateRecentItemViewModel(RecentSearchItem recentSearchItem)
        {
            if (recentSearchItem.SearchResultType == SearchResultTypes.Product && recentSearchItem.Product != null)
            {
                return new ProductSearchItemViewModel(recentSearchItem.Product, "", App, Context, ItemTyp.RecentItem);
            }

            if (recentSearchItem.SearchResultType == SearchResultTypes.SpareParts && recentSearchItem.SpareParts != null)
            {
                var spareParts = recentSearchItem.SpareParts.SparePartOverview;
                // The small image is read null-safely, so an overview without an image passes
                // null.
                return new SparePartsSearchItemViewModel(App, Context, spareParts, spareParts?.Image?.Small, ItemTyp.RecentItem);
            }
            
            if (recentSearchItem.SearchResultType == SearchResultTypes.KnowHow  && recentSearchItem.Product != null)
            {
                return new KnowHowSearchItemViewModel(recentSearchItem.Product, "", App, Context, ItemTyp.RecentItem);
            }

            return null;
        }
        
        private void OpenSearch()
        {
            SearchResultsVisible = false;
            // Passes the current SearchText on to the bottom navigation for the home tab. The call
            // is skipped when no navigation service is set.
            BottomNavigationService?.OpenSearch(BottomNavigationTab.HomeTab, SearchText);
        }

        private void CancelSearch()
        {
            SearchResultsVisible = false;
            BottomNavigationService.CancelSearch(BottomNavigationTab.HomeTab);
        }
        
        /// <summary>
        /// Completions on this tab show every item from the combined results, copied into a new
        /// collection.
        /// </summary>
        protected override void SearchForTextCompletion()
        {
            var searchResults = SearchResultsViewModel.AllResults.Items;
            CurrentSearchResults = new ObservableCollection<SearchItemViewModel>(searchResults);
        }

        /// <summary>
        /// The recent list is cleared and rebuilt from the now-empty service, and the welcome text
        /// is read again. The root list is reset to null, so the next LoadRootCatalog fetches
        /// categories for the new market. The tab then pops to its root.
        /// </summary>
        protected override void OnMarketChanged(MarketChangedEventArgs marketChangedEventArgs)
        {
            base.OnMarketChanged(marketChangedEventArgs);

            mRecentSearchService.Clear();
            UpdateRecentItems();
            RaisePropertyChanged(nameof(WelcomeText));
            CategoriesRootList = null;
            ShowHome();
        }

        protected override void OnConnectivityChanged(ConnectivityChangedEventArgs connectivityChangedEventArgs)
        {
            base.OnConnectivityChanged(connectivityChangedEventArgs);
            // Only a state other than internet access resets the popover to the no-connection
            // message. HasError is updated on every change.
            if (connectivityChangedEventArgs.NetworkAccess != NetworkAccess.Internet)
            {
                ErrorPopover = ErrorPopover.GetNoConnectionPopover();
            }

            UpdateHasError(connectivityChangedEventArgs.NetworkAccess);
        }

        protected override void OnHasErrorChanged(bool value)
        {
            base.OnHasErrorChanged(value);
            
            RaisePropertyChanged(nameof(HasRecentItems));
            RaisePropertyChanged(nameof(ShowErrorOnHomeScreen));
            // Clearing an error reloads recent items and retries the root catalog, which returns
            // early if it is already loaded.
            if (!value)
            {
                UpdateRecentItems();
                LoadRootCatalog();
            }
            
            CheckTutorial();
        }

        public override void OnContextShowRoot()
        {
            base.OnContextShowRoot();
            // Returning to the root also closes any visible search results.
            if (IsSearchResultsVisible)
            {
                CancelSearch();
            }
        }

        public override void OnContextActivated()
        {
            // Recent items are rebuilt only when flagged as stale. The root catalog load is
            // attempted on every activation.
            if (mShouldUpdateRecentItems)
            {
                mShouldUpdateRecentItems = false;
                UpdateRecentItems();
            }

            LoadRootCatalog();
            
            base.OnContextActivated();
            
            CheckTutorial();
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName.Equals(nameof(IsHomeVisible)))
            {
                CheckTutorial();
            }
        }
        
        private void CheckTutorial()
        {
            // Does nothing while the view model is inactive, so calls from OnHasErrorChanged and
            // OnPropertyChanged have no effect while the tab is not active.
            if (!IsActive)
            {
                return;
            }
            if (IsHomeVisible)
            {
                ShowTutorial();
            }
            else
            {
                CancelTutorial();
            }
        }

        public override void OnContextDeactivated()
        {
            base.OnContextDeactivated();

            // Marks recent items as stale for the next activation and cancels the current token
            // source.
            mShouldUpdateRecentItems = true;
            mCategoriesFetchTaskTokenSource?.Cancel();
        }

        protected override void Dispose(bool disposing)
        {
            // Removes the MessagingCenter subscription so later messages no longer reach this
            // instance. It then empties both collections, cancels and disposes the token source,
            // and clears the field.
            if (disposing)
            {
                MessagingCenter.Unsubscribe<BrowseCatalogMessage>(this, nameof(BrowseCatalogMessage));
                mCategoriesRootList?.Clear();
                mRecentItems?.Clear();

                mCategoriesFetchTaskTokenSource?.Cancel();
                mCategoriesFetchTaskTokenSource?.Dispose();
                mCategoriesFetchTaskTokenSource = null;
            }

            base.Dispose(disposing);
        }
    }
}
