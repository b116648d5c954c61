using System;
using LandeRel.Common;
using LandeRel.Common.Views;
using LandeRel.Search;
using LandeRel.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.SpareParts
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SparePartsView : ContentView
	{
		private const int MainArticlesLimit = 6;

		private bool mMainArticlesExpanded;
		private bool mNavigating;

		// cf. OnBindingContextChanged for explanation
		private SparePartsPageViewModel mViewModel;

		public event EventHandler TopButtonClicked;

		public SparePartsView()
		{
			InitializeComponent();
			mAdditionalInformationListView.ItemTemplate = SubCategoryTemplate;
			mCharacteristicsListView.ItemTemplate = CharacteristicsTemplate;
			mRelatedSparePartsListView.ItemTemplate = SearchItemTemplate;

			// Rebuilds the main articles when the orientation changes, because the limit depends
			// on it; Unknown orientations are skipped so the grid is not rebuilt with the portrait
			// limit by mistake. The static event reaches this view only through a weak reference,
			// so the view of a closed page can be collected; the handler then removes itself.
			var weakSelf = new WeakReference<SparePartsView>(this);
			EventHandler<DisplayInfoChangedEventArgs> handler = null;
			handler = (sender, args) =>
            {
                if (!weakSelf.TryGetTarget(out var self))
                    DeviceDisplay.MainDisplayInfoChanged -= handler;
                else if (args.DisplayInfo.Orientation != DisplayOrientation.Unknown)
                    RunOnMainThread(self.UpdateMainArticles);
            };
			DeviceDisplay.MainDisplayInfoChanged += handler;
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// unregister event listeners and dispose of bindable properties of previous view model
			if (mViewModel != null)
			{
				mViewModel.PropertyChanged -= OnPropertyChanged;
				mViewModel.Dispose();
				mViewModel = null;
			}

			// return if no new view model is available
			if (!(BindingContext is SparePartsPageViewModel viewModel))
			{
				return;
			}

			// set new view model
			mViewModel = viewModel;

			// show indicator
			mViewModel.IsSparePartsRefreshing = true;

			// register event listeners
			mViewModel.PropertyChanged += OnPropertyChanged;

			// The grid is rebuilt on the main thread after the refresh indicator is set, so the
			// indicator stays visible until both layouts are filled.
			RunOnMainThread(() =>
            {
                UpdateArticleGrid();
                UpdateMainArticles();

                // hide indicator
                mViewModel.IsSparePartsRefreshing = false;
            });
		}

		private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
		{
			if (propertyChangedEventArgs.PropertyName == "SelectedTabIndex")
			{
				// Tab changes jump to the top without animation.
				mScrollView.ScrollToAsync(0, 0, false);
			}
		}

		// ReSharper disable once UnusedMember.Local
		private void OnScrolled(object sender, ScrolledEventArgs scrolledEventArgs)
		{
			if (mViewModel == null)
			{
				return;
			}

			// Update title visibility
			mViewModel.IsTitleVisible = scrolledEventArgs.ScrollY >= mTitleStack.Bounds.Bottom;
			// The sticky header appears once the tab bar has scrolled out of view, and the title
			// once the title stack has.
			mViewModel.IsStickyHeaderVisible = scrolledEventArgs.ScrollY >= mTabBarControl.Y;
		}

		private void UpdateArticleGrid()
		{
			mArticleGrid.Children.Clear();

			// set row definitions to number of articles plus header
			mArticleGrid.RowDefinitions = CreateRowDefinitions();

			// column definitions are the same for all cells
			mArticleGrid.ColumnDefinitions = new ColumnDefinitionCollection
			{
				new ColumnDefinition { Width = GridLength.Auto },
				new ColumnDefinition { Width = GridLength.Star }
			};

			// showing header in grid
			var headerStyle = (Style)Resources["ArticleHeaderStyle"];

			// background
			var headerBackground = new BoxView { BackgroundColor = Colors.WeltaviaExtraLightGray };

			// labels header
			var headerPositionLabel = new Label
			{
				Text = mViewModel.TableHeader.Position,
				Style = headerStyle,
				Margin = new Thickness(16, 0, 0, 0)
			};

			var headerNameLabel = new Label
			{
				Text = mViewModel.TableHeader.Name,
				Style = headerStyle,
			};

			mArticleGrid.Children.Add(headerBackground, 0, 0);
			Grid.SetColumnSpan(headerBackground, 2);

			mArticleGrid.Children.Add(headerPositionLabel, 0, 0);
			mArticleGrid.Children.Add(headerNameLabel, 1, 0);

			// add border below header
			var separator = new BoxView
			{
				Style = (Style)App.Current.Resources["SeparatorStyle"]
			};

			// The separator shares row 0 with the header and spans both columns.
			mArticleGrid.Children.Add(separator, 0, 0);
			Grid.SetColumnSpan(separator, 2);

			// showing article items in grid
			for (var j = 0; j < mViewModel.Articles.Count; j++)
			{
				// Row 0 holds the header, so article j goes into row j + 1.
				var row = j + 1;
				var item = mViewModel.Articles[j];
				var articleView = new ArticleItemView
				{
					BindingContext = item
				};

				// highlight every other cell
				if (row % 2 == 0)
				{
					var evenGridBackground = new BoxView { BackgroundColor = Colors.WeltaviaExtraLightGray };
					mArticleGrid.Children.Add(evenGridBackground, 0, row);
					Grid.SetColumnSpan(evenGridBackground, 2);
				}

				mArticleGrid.Children.Add(
					new Label
					{
						Text = item.Position,
						TextColor = Colors.WeltaviaMidGray,
                        Margin = new Thickness(16, 8, 0, 8)
					}, 0, row);

				mArticleGrid.Children.Add(articleView, 1, row);
			}
		}

		private RowDefinitionCollection CreateRowDefinitions()
		{
			var rowDefinitions = new RowDefinitionCollection();
			// One Auto row per article plus one for the header; with no articles only the header
			// row remains.
			for (var i = 0; i < mViewModel.Articles.Count + 1; i++)
			{
				rowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			}

			return rowDefinitions;
		}

		private void UpdateMainArticles()
		{
			if (mViewModel == null)
			{
				return;
			}

			mWrapLayout.Children.Clear();

			// Landscape shows up to 12 main articles, portrait up to MainArticlesLimit (6).
			var articleLimit = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape
				? 12
				: MainArticlesLimit;

			// When expanded, the limit is ignored and every main article is added; the Count check
			// alone ends the loop.
			for (var i = 0; i < mViewModel.MainArticles.Count && (i < articleLimit || mMainArticlesExpanded); i++)
			{
				mWrapLayout.Children.Add(new MainArticleItemView(mViewModel.MainArticles[i]));
			}

			// The expand button is offered only when there are more main articles than the current
			// limit, e.g. 8 articles show 6 in portrait with the button, but all 8 in landscape
			// (limit 12) without it.
			mViewModel.MainArticlesExpandable = mViewModel.MainArticles.Count > articleLimit;
        }

		private void ExpandMainArticlesClicked(object sender, EventArgs e)
		{
			if (!(sender is ExpandButtonView button))
				return;

			mMainArticlesExpanded = button.Expanded;
			RunOnMainThread(UpdateMainArticles);
		}

		private static void RunOnMainThread(Action action)
		{
			Device.BeginInvokeOnMainThread(action);
		}

		private void OnTopButtonClicked(object sender, EventArgs e)
		{
			// A subscriber takes over the top button; otherwise the view scrolls itself to the top
			// with animation.
			if (TopButtonClicked != null)
				TopButtonClicked(sender, e);
			else
				mScrollView.ScrollToAsync(0, 0, true);
		}

		private async void ItemSelectedHandler(object sender, EventArgs e)
		{
			// Ignores taps while a navigation is still awaited, so repeated taps cannot push the
			// same detail page twice. The flag is only cleared after a normal return from
			// NavigateToItemPageAsync.
			if (mNavigating || !mViewModel.IsAvailable)
				return;

			var view = sender as SearchItemView;
			if (!(view?.BindingContext is SearchItemViewModel search))
				return;

			mNavigating = true;

			await search.NavigateToItemPageAsync();

			mNavigating = false;
		}
    }
}
