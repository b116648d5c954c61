/*
 * Backs the search tab. It builds the commands for searching, closing, cancelling, barcode
 * scanning, product finders and catalog browsing, and works out which parts of the screen to show
 * (total, tabs, not-found and no-content views) from the search modes, the error state and the
 * per-tab results kept by the base class. A handler on its own PropertyChanged event re-raises
 * those computed flags whenever the base class changes the modes, NoResultsViewVisible or
 * CurrentSearchResults. Switching tabs and text completion both rebuild CurrentSearchResults from
 * the selected tab and decide whether the not-found view shows. Init supplies the callbacks used
 * on activation and by the tutorial.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LandeRel.Resources;
using LandeRel.Common.Models;
using LandeRel.Tutorial;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LandeRel.Search
{
    public class SearchTabViewModel : BaseSearchViewModel
    {
        readonly ICommand mCancelCommand;
        readonly ICommand mBarcodeScanCommand;
        readonly ICommand mCameraScanCommand;
        readonly ICommand mBrowseCatalogCommand;

        Action mUnfocusSearchBarAction;
        Action mOnContextActivatedAction;

        string mNotFoundSubtitle;

        string mNotFoundTitle;

        int mSelectedTabIndex;

        public SearchTabViewModel(IApp app, IPageInteractionContext context) : base(app, context)
        {
            HasNavigationBar = false;
            HasSafeAreaInsetsTop = false;

            // The predicate ignores the query string and only checks that the device reports some
            // network access, so OnConnectivityChanged must call ChangeCanExecute for bound
            // controls to query it again.
            SearchCommand = new CanNavigateAsyncCommand<string>(this, Search,
                (str) => Connectivity.NetworkAccess != NetworkAccess.None);

            CloseCommand = new CanNavigateAsyncCommand(this, Close);
            mCancelCommand = new Command(Cancel);
            mBarcodeScanCommand = new CanNavigateAsyncCommand(this, BarcodeScan);
            mCameraScanCommand = new CanNavigateAsyncCommand(this, OpenProductFindersAsync);
            mBrowseCatalogCommand = new CanNavigateCommand(this, BrowseCatalog);

            ErrorPopover = ErrorPopover.GetNoConnectionPopover();
            // The retry button on the no-connection popover goes through CheckConnectionAndSearch
            // rather than searching directly.
            ErrorPopover.PrimaryButtonCommand = new CanNavigateAsyncCommand(this, CheckConnectionAndSearch);

            // The initial error state comes from current connectivity, because
            // OnConnectivityChanged only runs on later changes.
            UpdateHasError(Connectivity.NetworkAccess);

            SetNotFoundViewTexts(Strings.SearchTabWeCouldNotFoundAnything, Strings.SearchTabUseADifferentQuery);
            // The view model listens to its own notifications so that the computed flags below are
            // refreshed when the base class changes the properties they read.
            PropertyChanged += HandlePropertyChanged;
        }

        public void Init(Action unfocusSearchBarAction, Action onContextActivatedAction)
        {
            mUnfocusSearchBarAction = unfocusSearchBarAction;
            mOnContextActivatedAction = onContextActivatedAction;
        }

        internal override TutorialType TutorialType => TutorialType.SearchPage;

        /// <summary>
        /// In Instant mode SelectedTabIndex reports 0, so the first entry is used whatever tab was
        /// stored.
        /// </summary>
        protected override TabSearchResults CurrentTabResults => SearchResultsViewModel[SelectedTabIndex];

        /// <summary>
        /// This is true when the current results are null as well as when they are empty.
        /// </summary>
        public bool CurrentTabItemsIsEmpty => !(CurrentSearchResults?.Any() ?? false);

        public string PlaceholderText => Strings.SearchTabPlaceholderText;
        public string AllTitle => Strings.SearchTabAllTitle;
        public string ProductsTitle => Strings.SearchTabProductsTitle;
        public string SparePartsTitle => Strings.SearchTabSparePartsTitle;
        public string KnowHowTitle => Strings.SearchTabKnowHowTitle;
        public string BarcodeScannerText => Strings.SearchTabBarcodeScanner;
        public string ProductIdentifierText => Strings.SearchTabProductIdentifier;
        public string NoSuggestionsFoundText => Strings.SearchTabNoSearchResultText;
        public string NoContentText => Strings.CategoriesNoContent;
        public string TryOptionsText => Strings.SearchTabTryOptions;
        public string BrowseCatalogText => Strings.CategoriesBrowseCatalog;

        public string TutorialSearchTitle => Strings.TutorialSearchPageSearchTitle;
        public string TutorialSearchText => Strings.TutorialSearchPageSearchDesc;

        public Command SearchCommand { get; }
        public override ICommand CloseCommand { get; }
        public ICommand CancelCommand => mCancelCommand;
        public ICommand BarcodeScanCommand => mBarcodeScanCommand;
        public ICommand CameraScanCommand => mCameraScanCommand;
        public ICommand BrowseCatalogCommand => mBrowseCatalogCommand;

        /// <summary>
        /// Both modes must be Full, and both an error and the not-found view hide the total, but
        /// the not-found view does not hide the tabs (ShowTabs below).
        /// </summary>
        public bool ShowTotal =>
            CurrentSearchResultsMode == SearchMode.Full
            && CurrentSearchMode == SearchMode.Full
            && !HasError
            && !NothingFoundVisible;

        public bool ShowTabs =>
            CurrentSearchResultsMode == SearchMode.Full
            && CurrentSearchMode == SearchMode.Full
            && !HasError;

        public string NotFoundTitle
        {
            get => mNotFoundTitle;
            set => SetValue(ref mNotFoundTitle, value);
        }

        public string NotFoundSubtitle
        {
            get => mNotFoundSubtitle;
            set => SetValue(ref mNotFoundSubtitle, value);
        }

        public int SelectedTabIndex
        {
            // The stored index is kept while Instant mode reports 0, so going back to Full mode
            // restores the tab the user had chosen.
            get => CurrentSearchResultsMode == SearchMode.Instant ? 0 : mSelectedTabIndex;
            set
            {
                SetValue(ref mSelectedTabIndex, value);
                // Rebuilding the list here also re-evaluates NoResultsViewVisible, which ShowTotal
                // reads through NothingFoundVisible.
                UpdateCurrentTabResults();
                RaisePropertyChanged(nameof(ShowTotal));
            }
        }

        public bool ShowAdditionalButton => !NothingFoundVisible && !HasError;

        // Используется в том числе для скрытия кнопок
        public bool NothingFoundVisible =>
            NoResultsViewVisible
            && !HasError
            && CurrentSearchResultsMode != SearchMode.Instant
            && (SelectedTabIndex == 0
                || SearchResultsViewModel.AllResults?.Items?.Any() != true);

        public bool NoContentVisible
            => NoResultsViewVisible
               && !HasError
               && CurrentSearchResultsMode != SearchMode.Instant
               && SelectedTabIndex != 0
               && (SearchResultsViewModel.AllResults?.Items?.Any() == true);


        /// <summary>
        /// Maps each changed base property to the computed flags that read it; any other property
        /// name is ignored.
        /// </summary>
        void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CurrentSearchResultsMode)
                || e.PropertyName == nameof(CurrentSearchMode))
            {
                RaisePropertyChanged(nameof(ShowTotal));
                RaisePropertyChanged(nameof(ShowTabs));
                RaisePropertyChanged(nameof(CurrentTabItemsIsEmpty));
                RaisePropertyChanged(nameof(NothingFoundVisible));
                RaisePropertyChanged(nameof(NoContentVisible));
                RaisePropertyChanged(nameof(ShowAdditionalButton));
            }
            else if (e.PropertyName == nameof(NoResultsViewVisible))
            {
                RaisePropertyChanged(nameof(ShowTotal));
                RaisePropertyChanged(nameof(NothingFoundVisible));
                RaisePropertyChanged(nameof(NoContentVisible));
                RaisePropertyChanged(nameof(ShowAdditionalButton));
            }
            else if (e.PropertyName == nameof(CurrentSearchResults))
            {
                RaisePropertyChanged(nameof(CurrentTabItemsIsEmpty));
            }
        }

        public override void OnContextActivated()
        {
            base.OnContextActivated();
            // The view's callback runs after base activation and before the tutorial check; it is
            // skipped when Init has not been called.
            mOnContextActivatedAction?.Invoke();

            CheckTutorial();
        }

        void CheckTutorial()
        {
            ShowTutorial(mUnfocusSearchBarAction);
        }

        protected override void OnConnectivityChanged(ConnectivityChangedEventArgs connectivityChangedEventArgs)
        {
            base.OnConnectivityChanged(connectivityChangedEventArgs);
            UpdateHasError(connectivityChangedEventArgs.NetworkAccess);
            // Re-evaluates the network-only predicate of SearchCommand after connectivity changes.
            SearchCommand.ChangeCanExecute();
        }

        protected override void OnMarketChanged(MarketChangedEventArgs marketChangedEventArgs)
        {
            base.OnMarketChanged(marketChangedEventArgs);
            // Results from the previous market are dropped when the market changes.
            ClearResults();
        }

        void SetNotFoundViewTexts(string title, string subTitle)
        {
            NotFoundTitle = title;
            NotFoundSubtitle = subTitle;
        }

        protected override void OnHasErrorChanged(bool value)
        {
            base.OnHasErrorChanged(value);
            // ShowTotal and ShowAdditionalButton read HasError, so they are re-raised when it
            // changes.
            RaisePropertyChanged(nameof(ShowTotal));
            RaisePropertyChanged(nameof(ShowAdditionalButton));
        }

        protected override void SearchForTextCompletion()
        {
            // Completion refreshes the visible list from the tab results that the base class has
            // gathered.
            UpdateCurrentTabResults();
        }

        void BrowseCatalog()
        {
            // The not-found view is hidden before handing over to the catalog.
            NoResultsViewVisible = false;
            BottomNavigationService?.BrowseCatalog();
        }

        async Task BarcodeScan()
        {
            // Without camera permission the scan ends here and no state changes.
            if (!await Common.Infrastructure.Permissions.RequestCameraPermission(Context)) return;

            NoResultsViewVisible = false;

            var eanSearchTaskCompletionSource = new TaskCompletionSource<EanSearchResult>();
            var barcodeScannerPage = new BarcodeScannerPage(eanSearchTaskCompletionSource);
            // The scanner page completes the TaskCompletionSource, and the call waits for it.
            var eanSearchResult = await this.PushModalWithResultAsync(
                barcodeScannerPage, eanSearchTaskCompletionSource, animated: false);

            if (eanSearchResult.Cancelled)
            {
                // A cancelled scan only clears the general error and leaves the mode and results
                // unchanged.
                ResetGeneralError();
                return;
            }

            // With mode None the total and tabs hide, because both need Full. Since None is not
            // Instant, the not-found view can still appear below.
            CurrentSearchResultsMode = SearchMode.None;

            // A true result is treated as a failure: an error popover is shown whose action runs
            // BarcodeScan again.
            if (await OpenBarcodeScanResult(eanSearchResult))
            {
                CreateErrorPopover(eanSearchResult.Error, BarcodeScan);
                HasError = true;
                return;
            }

            if (!string.IsNullOrEmpty(eanSearchResult.WebUrl))
            {
                HasError = false;
                return;
            }

            // Only when there is no error, no web URL and no product does the not-found view show,
            // with the barcode title and an empty subtitle.
            if (eanSearchResult.Product == null)
            {
                SetNotFoundViewTexts(Strings.SearchTabBarcodeNotFound, string.Empty);
                NoResultsViewVisible = true;
            }
        }

        async Task Close()
        {
            await Context.Navigation.PopModalAsync();
        }

        void Cancel()
        {
            // Nothing happens when no bottom navigation service is available.
            BottomNavigationService?.CancelSearch(BottomNavigationTab.SearchTab);
        }

        void UpdateCurrentTabResults()
        {
            // A new collection is assigned rather than the old one being changed, so the
            // CurrentSearchResults notification fires and CurrentTabItemsIsEmpty is refreshed.
            CurrentSearchResults = new ObservableCollection<SearchItemViewModel>(CurrentTabResults.Items);
            CurrentTabTotal = CurrentTabResults.Total;

            // Example: a total of 0 on a query that ShouldSearch accepts shows the default
            // not-found texts, which also replaces any barcode text. A total of 0 on a query it
            // rejects hides the view.
            if (CurrentTabTotal == 0 && ShouldSearch(SearchText))
            {
                SetNotFoundViewTexts(Strings.SearchTabWeCouldNotFoundAnything, Strings.SearchTabUseADifferentQuery);
                NoResultsViewVisible = true;
                return;
            }

            NoResultsViewVisible = false;
        }
    }
}
