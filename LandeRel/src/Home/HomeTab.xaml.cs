/*
 * Code-behind for a home tab whose scroll view holds an inline placeholder search bar and a sticky
 * search bar that is shown once scrolling reaches the placeholder's position. When the search bar
 * gets focus, spacer boxes are sized to the keyboard height, and the page then scrolls so the
 * search bar sits at the top. Losing focus shrinks the spacers back to zero. Open and cancel
 * messages for the home tab clear the query and scroll back to the offset last saved by
 * ScrollToSearchBar. The view model comes from BindingContext and receives search text and item
 * taps.
 */
using System;
using System.Threading.Tasks;
using LandeRel.Common.Extensions;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Views;
using LandeRel.Home;
using LandeRel.Search;
using Xamarin.Forms;

namespace LandeRel.Home
{
	public partial class HomeTab : BaseTabContentView
	{
		/// <summary>
		/// Set from BindingContext; the scroll, focus and text handlers read it without a null
		/// check.
		/// </summary>
		private HomeTabViewModel mViewModel;
		/// <summary>
		/// Saved by ScrollToSearchBar and restored by CancelSearch; it stays 0 until the first
		/// save.
		/// </summary>
		private double mPreviousScrollYPosition;
		/// <summary>
		/// True during ScrollToSearchBar's scroll, so ShowSearch leaves the search bar focused
		/// while the page moves.
		/// </summary>
		private bool mScrollingToSearchBar;
		private bool mNavigating;

		public HomeTab()
		{
			InitializeComponent();

			mCatalogListView.ItemTemplate = CreateCategoryItemTemplate();
			mRecentItemsListView.ItemTemplate = CreateSearchItemTemplate();
			mSearchResultListView.ItemTemplate = CreateSearchItemCellTemplate();
			mScrollView.Scrolled += OnScrolled;
			
			// Messages for other tabs are ignored, and both message types for this tab lead to
			// CancelSearch.
			MessagingCenter.Subscribe<OpenSearchMessage>(this, "OpenSearchMessage", (message) =>
			{
				if (message.OpenFromBottomNavigationTab != BottomNavigationTab.HomeTab)
				{
					return;
				}

				CancelSearch();
			});

			MessagingCenter.Subscribe<CancelSearchMessage>(this, "CancelSearchMessage", (message) =>
			{
				if (message.CancelFromBottomNavigationTabTab != BottomNavigationTab.HomeTab)
				{
					return;
				}

				CancelSearch();
			});
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			
			mViewModel = BindingContext as HomeTabViewModel;

			if (mViewModel == null)
			{
				return;
			}

			mViewModel.Context = this.Get<IPageInteractionContext>();
		}

		private void OnItemTapped(object sender, ItemTappedEventArgs itemTappedEventArgs)
		{
			if (mNavigating) {
				return;
			}

			// Only SearchItemViewModel taps navigate; other items are ignored.
			if (!(itemTappedEventArgs.Item is SearchItemViewModel viewModel)) {
				return;
			}

			mNavigating = true;
			mViewModel.NavigateToItemPageAsync(viewModel);
			mNavigating = false;
		}

		private void OnScrolled(object sender, ScrolledEventArgs scrolledEventArgs)
		{
			if (mViewModel.IsSearchResultsVisible)
			{
				return;
			}

			// Example: placeholder top 120.4 with top margin 8 gives Floor(112.4) = 112, so
			// ScrollY 112 shows the sticky bar and 111.9 hides it.
			var visible = scrolledEventArgs.ScrollY >= Math.Floor(GetScrollY());
			ShowSearch(visible);
		}

		private void ShowSearch(bool visible)
		{
			mViewModel.ShowSearch = visible;
			mStickySearchBarHolder.Opacity = visible ? 1 : 0;
			// Zero opacity alone would still take touches, so input is blocked while it is hidden.
			mStickySearchBarHolder.InputTransparent = !visible;

			if (mScrollingToSearchBar)
			{
				return;
			}

			mSearchBar.Unfocus();
		}

		private void HandleSearchBarFocused(object sender, EventArgs eventArgs)
		{
			if (mViewModel.HasError)
			{
				return;
			}

			mSearchBar.Text = string.Empty;
			UpdateKeyboardHeightBoxView();
		}

		private void HandleUnfocused(object sender, FocusEventArgs focusEventArgs)
		{
			if (!IsVisible)
			{
				return;
			}

			ResetSpaceBoxes();
			mOverlayButton.InputTransparent = false;
		}

		private void SearchTextChangedHandler(object sender, TextChangedEventArgs textChangedEventArgs)
		{
			// The search runs on a pool thread, and this handler returns without waiting for it.
			Task.Run(async () =>
			{
				await mViewModel.OnSearchTextChanged(textChangedEventArgs.NewTextValue);
			});
		}

		/// <summary>
		/// Retorna la posición y sobre el scroll para posicionar el Search Bar arriba de todo
		/// </summary>
		/// <returns>The scroll y.</returns>
		private double GetScrollY()
		{
			// Subtracting the margin puts the bar's margin edge at the viewport top.
			return mFakeSearchBar.Bounds.Top - mFakeSearchBar.Margin.Top;
		}

		private async Task ScrollToSearchBar()
		{
			mPreviousScrollYPosition = mScrollView.ScrollY;
			var y = GetScrollY();

			// If the offset is already within 1e-6, no scroll happens and the flag is never set.
			if (mPreviousScrollYPosition.IsEqual(y, 0.000001))
			{
				return;
			}

			mScrollingToSearchBar = true;
			await ScrollTo(y);
			mScrollingToSearchBar = false;
		}

		private async void CancelSearch()
		{
			mSearchBar.Text = mViewModel.SearchText = string.Empty;
			mOverlayButton.InputTransparent = false;
			await ScrollTo(mPreviousScrollYPosition);
		}

		private async Task ScrollTo(double y)
		{
			await mScrollView.ScrollToAsync(0, y, Device.RuntimePlatform != Device.Android);
		}

		private void OnKeyboardHeightChangedHandler(object sender, int keyboardHeight)
		{
			// A zero or negative height is ignored, as is a change while the tab is hidden.
			if (keyboardHeight <= 0 || !IsVisible)
			{
				return;
			}

			UpdateKeyboardHeightBoxView();
		}

		private void UpdateKeyboardHeightBoxView()
		{
			switch (Device.RuntimePlatform)
			{
				case nameof(Device.iOS):
					UpdateKeyboardHeightBoxViewHeight();
					break;
				case nameof(Device.Android):
					UpdateKeyboardHeightBoxViewHeightForAndroid();
					break;
				default:
					return;
			}
		}

		private void UpdateKeyboardHeightBoxViewHeightForAndroid()
		{
			// Example: page height 800 with coefficient 0.4 gives 320.
			var keyboardHeight = App.Current.MainPage.Height * mSearchBar.KeyboardCoefficient;
			if (keyboardHeight <= 0)
			{
				return;
			}

			var spaceBoxHeight = keyboardHeight;
			// Example: spacer Y 600, keyboard 320, page 800, scroll target 100 gives 220, so the
			// spacer becomes 540.
			var listYPosition = mSpaceBoxView.Y + keyboardHeight - App.Current.MainPage.Height + GetScrollY();
			if (listYPosition > 0)
			{
				spaceBoxHeight += listYPosition;
			}

			// An unchanged height triggers no relayout, so the scroll runs now instead of in
			// LayoutChanged.
			if (mSpaceBoxView.HeightRequest.IsEqual(spaceBoxHeight, 0.000001))
			{
				UpdateKeyboardHeightBoxViewHeight();
				return;
			}

			mSearchResultSpaceBoxView.HeightRequest = keyboardHeight;
			mSpaceBoxView.HeightRequest = spaceBoxHeight;
			// Scrolling waits until the layout applies the new heights; the handler removes
			// itself, so it runs once.
			mScrollView.LayoutChanged += ScrollViewOnLayoutChanged;
		}

		/// <summary>
		/// Scrolls the search bar to the top once the space below it is reserved; on iOS that space
		/// is the keyboard height the search bar reports.
		/// </summary>
		private void UpdateKeyboardHeightBoxViewHeight()
		{
			if (Device.RuntimePlatform == Device.iOS && mSearchBar.KeyboardHeight > 0)
			{
				mSearchResultSpaceBoxView.HeightRequest = mSearchBar.KeyboardHeight;
				mSpaceBoxView.HeightRequest = mSearchBar.KeyboardHeight;
			}

			// The scroll is started and not awaited.
			_ = ScrollTo(GetScrollY());
		}

		private void ScrollViewOnLayoutChanged(object sender, EventArgs eventArgs)
		{
			mScrollView.LayoutChanged -= ScrollViewOnLayoutChanged;
			UpdateKeyboardHeightBoxViewHeight();
		}

		private void ResetSpaceBoxes()
		{
			// Both spacers return to zero, so the content no longer extends below the search bar.
			mSearchResultSpaceBoxView.HeightRequest = 0;
			mSpaceBoxView.HeightRequest = 0;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The subscriptions capture this view, so they are removed here.
				MessagingCenter.Unsubscribe<OpenSearchMessage>(this, "OpenSearchMessage");
				MessagingCenter.Unsubscribe<CancelSearchMessage>(this, "CancelSearchMessage");
			}

			base.Dispose(disposing);
		}
	}
}
