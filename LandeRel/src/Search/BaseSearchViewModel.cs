using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using LandeRel.Common.Extensions;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models;
using LandeRel.Common.Services;
using LandeRel.Resources;
using LandeRel.Search.Product;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LandeRel.Search
{
    /// <summary>
    /// Text search of the Home and Search tabs: instant suggestions while typing, a full search on
    /// submit, paging of full results and opening barcode results.
    /// </summary>
    public abstract class BaseSearchViewModel : BaseTabContentViewModel
    {
        private const int MinSearchTextLength = 3;

        /// <summary>
        /// Instant suggestions show at most 5 of each kind; full results load a page at a time.
        /// </summary>
        private const int InstantSearchLimit = 5;
        private const int PageSize = 20;

        private readonly ITextSearchService mTextSearchService;
        private ObservableCollection<SearchItemViewModel> mCurrentSearchResults = new ObservableCollection<SearchItemViewModel>();
        private SearchMode mCurrentSearchMode;
        private SearchMode mCurrentSearchResultsMode;
        private int mCurrentTabTotal;
        private bool mIsPagedLoading;
        private bool mNoResultsViewVisible;
        private bool mNoSuggestionsFoundVisible;
        private int mOffset;
        private bool mSearchResultsVisible;
        private string mSearchText;

        /// <summary>
        /// Counts searches and clears; a result that arrives after a newer one started is dropped.
        /// </summary>
        private int mSearchVersion;

        protected BaseSearchViewModel(IApp app, IPageInteractionContext context) : base(app, context)
        {
            mTextSearchService = app.Services.GetService<ITextSearchService>();
            BottomNavigationService = app.Services.GetService<IBottomNavigationService>();
            SearchResultsViewModel = new SearchResultsViewModel(app, context);
        }

        #region Properties

        /// <summary>
        /// The results of the tab the list shows.
        /// </summary>
        protected abstract TabSearchResults CurrentTabResults { get; }

        public IBottomNavigationService BottomNavigationService { get; }

        public SearchResultsViewModel SearchResultsViewModel { get; }

        public string SearchText
        {
            get => mSearchText;
            set => SetValue(ref mSearchText, value);
        }

        public ObservableCollection<SearchItemViewModel> CurrentSearchResults
        {
            get => mCurrentSearchResults;
            set => SetValue(ref mCurrentSearchResults, value);
        }

        public int CurrentTabTotal
        {
            get => mCurrentTabTotal;
            set => SetValue(ref mCurrentTabTotal, value, nameof(CurrentTabTotal), () => RaisePropertyChanged(nameof(CurrentTabTotalText)));
        }

        public string CurrentTabTotalText => $"{CurrentTabTotal} {Strings.SearchTabResultText}";

        /// <summary>
        /// The mode of the search whose results are shown; None hides tabs and totals.
        /// </summary>
        public SearchMode CurrentSearchResultsMode
        {
            get => mCurrentSearchResultsMode;
            set => SetValue(ref mCurrentSearchResultsMode, value);
        }

        /// <summary>
        /// The mode of the latest search, also while it still runs.
        /// </summary>
        public SearchMode CurrentSearchMode
        {
            get => mCurrentSearchMode;
            private set => SetValue(ref mCurrentSearchMode, value);
        }

        public bool NoResultsViewVisible
        {
            get => mNoResultsViewVisible;
            set => SetValue(ref mNoResultsViewVisible, value);
        }

        /// <summary>
        /// Set when a search finished and hidden when the results are cleared or closed.
        /// </summary>
        public bool SearchResultsVisible
        {
            get => mSearchResultsVisible;
            set => SetValue(ref mSearchResultsVisible, value, nameof(SearchResultsVisible), () =>
            {
                RaisePropertyChanged(nameof(IsSearchResultsVisible));
                RaisePropertyChanged(nameof(ShowSearchResults));
            });
        }

        public bool IsSearchResultsVisible => SearchResultsVisible;

        /// <summary>
        /// The result list shows unless an error is shown instead.
        /// </summary>
        public bool ShowSearchResults => SearchResultsVisible && !HasError;

        /// <summary>
        /// Loading the next page of full results.
        /// </summary>
        public bool IsPagedLoading
        {
            get => mIsPagedLoading;
            set => SetValue(ref mIsPagedLoading, value);
        }

        /// <summary>
        /// An instant search found nothing.
        /// </summary>
        public bool NoSuggestionsFoundVisible
        {
            get => mNoSuggestionsFoundVisible;
            set => SetValue(ref mNoSuggestionsFoundVisible, value);
        }

        #endregion

        #region Search

        /// <summary>
        /// Instant search for the typed text. The text box raises this from a worker thread, so
        /// the search runs on the main thread.
        /// </summary>
        public Task OnSearchTextChanged(string searchText)
        {
            return Device.InvokeOnMainThreadAsync(() =>
            {
                // The full search for this text has already started, e.g. when a search was opened
                // with a text.
                if (CurrentSearchMode == SearchMode.Full && searchText == SearchText)
                {
                    return Task.CompletedTask;
                }

                return SearchAsync(searchText, SearchMode.Instant);
            });
        }

        /// <summary>
        /// Full search for the submitted text.
        /// </summary>
        public Task Search(string searchText)
        {
            return SearchAsync(searchText, SearchMode.Full);
        }

        /// <summary>
        /// Retry of the error popover: searches again once the network is back.
        /// </summary>
        public async Task CheckConnectionAndSearch()
        {
            UpdateHasError(Connectivity.NetworkAccess);
            if (!HasError)
            {
                await SearchAsync(SearchText, CurrentSearchMode == SearchMode.Instant ? SearchMode.Instant : SearchMode.Full);
            }
        }

        /// <summary>
        /// Texts shorter than three characters (spaces aside) are not searched.
        /// </summary>
        public bool ShouldSearch(string searchText)
        {
            return searchText?.Trim().Length >= MinSearchTextLength;
        }

        private async Task SearchAsync(string searchText, SearchMode searchMode)
        {
            var searchVersion = ++mSearchVersion;
            SearchText = searchText;
            CurrentSearchMode = searchMode;
            if (!ShouldSearch(searchText))
            {
                ClearResults();
                return;
            }

            // The not-found view of the previous search is hidden while this one runs.
            NoResultsViewVisible = false;
            IsRefreshing = true;
            var result = await mTextSearchService.Search(searchText.Trim(), searchMode == SearchMode.Instant ? InstantSearchLimit : PageSize, 0);
            if (searchVersion != mSearchVersion)
            {
                return;
            }

            IsRefreshing = false;
            if (!string.IsNullOrEmpty(result.Error))
            {
                CreateErrorPopover(result.Error, new CanNavigateAsyncCommand(this, CheckConnectionAndSearch));
                HasError = true;
                return;
            }

            mOffset = 0;
            SearchResultsViewModel.Update(result, searchText, searchMode);
            CurrentSearchResultsMode = searchMode;
            SearchResultsVisible = true;
            SearchForTextCompletion();
            NoSuggestionsFoundVisible = searchMode == SearchMode.Instant && !CurrentTabResults.Items.Any();
        }

        /// <summary>
        /// Shows the results of a finished search.
        /// </summary>
        protected abstract void SearchForTextCompletion();

        /// <summary>
        /// Loads the next page of full results when the last shown item appears. The list raises
        /// this from a worker thread, so it runs on the main thread.
        /// </summary>
        public Task CheckAndAddNewItemsAsync(SearchItemViewModel searchItemViewModel)
        {
            return Device.InvokeOnMainThreadAsync(async () =>
            {
                if (searchItemViewModel == null || IsPagedLoading || CurrentSearchResultsMode != SearchMode.Full
                    || CurrentTabResults.IsLastPage != false || CurrentSearchResults?.LastOrDefault() != searchItemViewModel)
                {
                    return;
                }

                var searchVersion = mSearchVersion;
                IsPagedLoading = true;
                var result = await mTextSearchService.Search(SearchText.Trim(), PageSize, mOffset + PageSize);
                IsPagedLoading = false;
                if (searchVersion == mSearchVersion && string.IsNullOrEmpty(result.Error))
                {
                    mOffset += PageSize;
                    SearchResultsViewModel.Append(result, SearchText, SearchMode.Full);
                    SearchForTextCompletion();
                }
            });
        }

        /// <summary>
        /// Drops all results and any search still running.
        /// </summary>
        public void ClearResults()
        {
            mSearchVersion++;
            SearchResultsViewModel.Clear();
            CurrentSearchResults = new ObservableCollection<SearchItemViewModel>();
            CurrentTabTotal = 0;
            CurrentSearchResultsMode = SearchMode.None;
            IsRefreshing = false;
            IsPagedLoading = false;
            NoResultsViewVisible = false;
            NoSuggestionsFoundVisible = false;
            SearchResultsVisible = false;
        }

        /// <summary>
        /// Opens what a barcode found: a web link in the browser or the product page. Returns true
        /// when the scan failed with an error, which the caller shows.
        /// </summary>
        public async Task<bool> OpenBarcodeScanResult(EanSearchResult eanSearchResult)
        {
            App.TrackMarketEventAsync(AnalyticsKeys.BarcodeScannerEventName);
            if (!string.IsNullOrEmpty(eanSearchResult.Error))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(eanSearchResult.WebUrl))
            {
                await BrowserEx.OpenExternalAsync(eanSearchResult.WebUrl);
            }
            else if (eanSearchResult.Product != null)
            {
                await NavigateToPageAsync(new ProductPage(eanSearchResult.Product), true);
            }

            return false;
        }

        #endregion

        protected override void OnHasErrorChanged(bool value)
        {
            base.OnHasErrorChanged(value);
            RaisePropertyChanged(nameof(ShowSearchResults));
        }
    }
}
