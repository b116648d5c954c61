/*
 * Code-behind for the search tab, linking Xamarin.Forms messages, search-bar focus and keyboard
 * events to a SearchTabViewModel, and sliding the barcode and identifier views up above the
 * keyboard. The constructor's MessagingCenter subscriptions open the tab with a preset query, send
 * the user back to the originating tab on cancel, clear the text when the market changes and focus
 * the bar on activation. Dispose removes all four subscriptions. The view model arrives through
 * the binding context and receives two callbacks from this view. Every slide runs as one keyed
 * animation, with separate offset formulas for iOS and Android.
 */
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Views;
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.Search
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchTab : BaseTabContentView
    {
        /// <summary>
        /// TranslateViews aborts any animation under this key before committing a new one, so only
        /// one slide runs at a time.
        /// </summary>
        private const string AnimationKey = "translation";

        /// <summary>
        /// Captured once after InitializeComponent so TranslateViewsDown on Android can restore the
        /// footer height that TranslateButtonsUpAndroid enlarges.
        /// </summary>
        private readonly double mListViewFooterInitialHeight;

        /// <summary>
        /// Stays null until OnBindingContextChanged sees a SearchTabViewModel; the handlers that
        /// call it assume that has happened.
        /// </summary>
        private SearchTabViewModel mViewModel;
        private readonly View[] mViewsToTranslate;
        private bool mNavigating;
        /// <summary>
        /// Cleared on the first OnContextActivatedAction call that reaches its end, so the old-iOS
        /// margin change is tried at most once.
        /// </summary>
        private bool mUpdateOldiOSMargin = true;
        /// <summary>
        /// The starting value of 20 is used by TranslateButtonsUpIos until OnContextActivatedAction
        /// replaces it with the measured inset.
        /// </summary>
        private double mSafeAreaInsetTop = 20;

        /// <summary>
        /// Records which tab asked for the search so a cancel can return there; it is reset to
        /// SearchTab after each cancel.
        /// </summary>
        private BottomNavigationTab mOpenFromBottomNavigationTab = BottomNavigationTab.SearchTab;


        public SearchTab()
        {
            InitializeComponent();

            // Must follow InitializeComponent, which assigns these named elements.
            mViewsToTranslate = new View[] { mBarcodeContainer, mBarcodeButton, mIdentifierContainer, mIdentifierButton };

            mListViewFooterInitialHeight = mListViewFooter.HeightRequest;

            MessagingCenter.Subscribe<MarketChangedMessage>(
                this,
                "MarketChangedMessage",
                message => { mSearchBar.Text = null; });

            MessagingCenter.Subscribe<OpenSearchMessage>(
                this,
                "OpenSearchMessage",
                async message =>
                {
                    // Set before the tab-switch message, so if OnActivated runs during the switch
                    // it sees a pending query and does not focus the bar.
                    FullSearchInitialParameter = message.SearchText;

                    MessagingCenter.Send(new BottomNavigationTabMessage(BottomNavigationTab.SearchTab), "BottomNavigationTabMessage");
                    mOpenFromBottomNavigationTab = message.OpenFromBottomNavigationTab;

                    // Puts the buttons straight back at rest, with no animation.
                    TranslateViewsDown(false);

                    mSearchBar.Text = message.SearchText;
                    // Cleared once the text is in place, so later activations focus the bar again.
                    FullSearchInitialParameter = string.Empty;

                    await mViewModel.Search(mSearchBar.Text);
                });

            MessagingCenter.Subscribe<CancelSearchMessage>(
                this,
                "CancelSearchMessage",
                message =>
                {
                    // Cancels raised by other tabs are ignored.
                    if (message.CancelFromBottomNavigationTabTab != BottomNavigationTab.SearchTab)
                    {
                        return;
                    }

                    // If the search was opened from another tab, the cancel sends a navigation
                    // message that returns the user to that tab.
                    if (mOpenFromBottomNavigationTab != BottomNavigationTab.SearchTab)
                    {
                        MessagingCenter.Send(new BottomNavigationTabMessage(mOpenFromBottomNavigationTab), "BottomNavigationTabMessage");
                    }

                    mOpenFromBottomNavigationTab = BottomNavigationTab.SearchTab;
                });

            MessagingCenter.Subscribe<OnActivatedMessage>(
                this,
                "OnActivatedMessage",
                message =>
                {
                    switch (message.BottomNavigationTab)
                    {
                        case BottomNavigationTab.SearchTab:
                            OnActivated();
                            break;
                    }
                });
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The as-cast yields null for any other binding context, and then nothing is
            // initialised.
            mViewModel = BindingContext as SearchTabViewModel;
            if (mViewModel == null)
            {
                return;
            }

            // Hands the view model its unfocus callback and the iOS safe-area callback.
            mViewModel.Init(RemoveFocusOnSearchBar, OnContextActivatedAction);
            mViewModel.Context = this.Get<IPageInteractionContext>();
        }

        public string FullSearchInitialParameter { get; set; }

        private void OnItemTapped(object sender, ItemTappedEventArgs itemTappedEventArgs)
        {
            // mNavigating is reset once NavigateToItemPageAsync completes, so a second tap while
            // the item page opens is ignored.
            if (mNavigating)
            {
                return;
            }

            var viewModelItem = itemTappedEventArgs.Item as SearchItemViewModel;
            if (viewModelItem != null)
            {
                mNavigating = true;
                // ContinueWith runs however the task ends, so the flag is cleared after success or
                // failure alike.
                viewModelItem.NavigateToItemPageAsync().ContinueWith(_ => mNavigating = false);
            }
        }

        private void ItemAppearingHandler(object sender, ItemVisibilityEventArgs itemVisibilityEventArgs)
        {
            // Runs on a thread-pool task without being awaited, so the appearing event returns at
            // once; the view model uses the item to decide whether to load more.
            Task.Run(async () => await mViewModel.CheckAndAddNewItemsAsync(itemVisibilityEventArgs.Item as SearchItemViewModel));
        }

        private void SearchTextChangedHandler(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            // Also fires when MarketChangedMessage sets the text to null.
            Task.Run(async () => await mViewModel.OnSearchTextChanged(textChangedEventArgs.NewTextValue));
        }

        private void OnSearchBarFocused(object sender, FocusEventArgs focusEventArgs)
        {
            // Focus and unfocus share one handler, and IsFocused picks the direction.
            SearchBarFocusHandler((LandeRelSearchBar)sender, focusEventArgs.IsFocused);
        }

        private void OnSearchBarUnfocused(object sender, FocusEventArgs focusEventArgs)
        {
            SearchBarFocusHandler((LandeRelSearchBar)sender, focusEventArgs.IsFocused);
        }

        private void OnKeyboardHeightChangedHandler(object sender, int keyboardHeight)
        {
            // A zero or negative height (no keyboard) or a hidden tab is ignored; lowering the
            // views is left to the unfocus path.
            if (keyboardHeight <= 0 || !IsVisible)
            {
                return;
            }

            TranslateViewsUp();
        }

        private void OnActivated()
        {
            if (string.IsNullOrEmpty(FullSearchInitialParameter))
            {
                SetFocusOnSearchBar();
            }

            FullSearchInitialParameter = string.Empty;
        }

        private void OnTabSelectedIndexChanged(object sender, int index)
        {
            // Each tab index change scrolls the list back to the top without animation.
            mListView.ScrollToTop(false);
        }

        private void NothingFoundTapped(object sender, EventArgs e)
        {
            RemoveFocusOnSearchBar();
        }

        private void SearchBarFocusHandler(LandeRelSearchBar searchBar, bool isFocused)
        {
            if (isFocused)
            {
                // Focusing the bar clears any general error the view model is showing.
                mViewModel.ResetGeneralError();
            }

            // With a focused bar but a KeyboardHeight of -1, the views are lowered, and raising
            // them waits for OnKeyboardHeightChangedHandler.
            if (isFocused && searchBar.KeyboardHeight != -1)
            {
                TranslateViewsUp();
                return;
            }

            TranslateViewsDown();
        }

        private void TranslateViewsDown(bool animated = true)
        {
            TranslateViews(0, animated);

            if (Device.RuntimePlatform == Device.Android)
            {
                // resets listview footer back to normal
                mListViewFooter.HeightRequest = mListViewFooterInitialHeight;
            }
        }

        private void TranslateViewsUp()
        {
            // On other platforms the views are not moved.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    TranslateButtonsUpIos();
                    break;
                case Device.Android:
                    TranslateButtonsUpAndroid();
                    break;
            }
        }

        private void TranslateButtonsUpIos(bool animated = true)
        {
            // A negative TranslationY moves the views up. Example: keyboard 300, bottom margin 20,
            // inset 20 gives -260.
            double distanceFromKeyboard = -mSearchBar.KeyboardHeight + mIdentifierButton.Margin.Bottom + mSafeAreaInsetTop;
            TranslateViews(distanceFromKeyboard, animated);
        }

        private void TranslateButtonsUpAndroid(bool animated = true)
        {
            // lowest button margin - right margin
            double lowestButtonBottomOffset = mIdentifierButton.Margin.Bottom - mIdentifierButton.Margin.Right;

            // Example: page height 800 and coefficient 0.4 give -320; with bottom margin 30 and
            // right margin 10 the offset is 20, so the target is -300.
            double pageHeightDiff = -Application.Current.MainPage.Height * mSearchBar.KeyboardCoefficient;

            double distanceFromKeyboard = pageHeightDiff + lowestButtonBottomOffset;

            TranslateViews(distanceFromKeyboard, animated);

            // increase height of list footer so unexpected padding won't appear
            mListViewFooter.HeightRequest = Math.Abs(pageHeightDiff);
        }

        private void TranslateViews(double translateTo, bool animated)
        {
            // A zero duration makes the views jump straight to the target.
            uint duration = (uint)(animated ? 350 : 0);

            this.AbortAnimation(AnimationKey);

            var animation = new Animation();
            foreach (var view in mViewsToTranslate)
            {
                // Each child animation covers the whole 0 to 1 span and starts from the view's
                // current TranslationY, so an interrupted slide continues from where it stopped.
                animation.Add(0, 1,
                    new Animation(x => view.TranslationY = x, view.TranslationY, translateTo));
            }

            // Ticks every 16 ms with CubicOut easing, under this view as owner.
            animation.Commit(this, AnimationKey, 16, duration, Easing.CubicOut);
        }

        private void SetFocusOnSearchBar()
        {
            mSearchBar.Focus();
        }

        private void RemoveFocusOnSearchBar()
        {
            mSearchBar.Unfocus();
        }

        private void OnContextActivatedAction()
        {
            // Only iOS adjusts for safe areas; on other platforms the method returns before
            // clearing the one-time flag.
            if (Device.RuntimePlatform != Device.iOS)
            {
                return;
            }

            if (Parent is NavigationContentPage navigationContentPage)
            {
                var insets = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.GetSafeAreaInsets(navigationContentPage);
                var heightDifference = navigationContentPage.Height - Height;
                mSafeAreaInsetTop = insets.Top;
                // Example: inset 44 with no height difference stays 44, while inset 20 with a
                // difference of 49 becomes -29.
                mSafeAreaInsetTop = mSafeAreaInsetTop - heightDifference;

                // Update margin for old iOS devices, which don't support SafeArea.
                // (e.g. iPod 6, 6S, iPhone  6, 6S, SE)
                // On such devices heightDifference equals bottom bar height.
                // When SafeArea is supported, heightDifference equals zero.
                // This needs to be done once.
                if (mUpdateOldiOSMargin && heightDifference > 0)
                {
                    // Adds the height difference to the bottom margin of each translated view.
                    foreach (var view in mViewsToTranslate)
                    {
                        view.Margin = new Thickness(
                            view.Margin.Left,
                            view.Margin.Top,
                            view.Margin.Right,
                            view.Margin.Bottom + heightDifference);
                    }
                }
            }

            // Cleared even when the parent is not a NavigationContentPage or no difference was
            // found, so only the first iOS activation can change the margins.
            mUpdateOldiOSMargin = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removes the same four subscriptions made in the constructor.
                MessagingCenter.Unsubscribe<OpenSearchMessage>(this, "OpenSearchMessage");
                MessagingCenter.Unsubscribe<CancelSearchMessage>(this, "CancelSearchMessage");
                MessagingCenter.Unsubscribe<OnActivatedMessage>(this, "OnActivatedMessage");
                MessagingCenter.Unsubscribe<MarketChangedMessage>(this, "MarketChangedMessage");
            }

            base.Dispose(disposing);
        }
    }
}
