using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
// The rest of this file, apart from the item templates, is a screen of another program (car
// brands, basket) and is left out of the build.
#if CAR_CATALOG
using LandeRel.Articles;
using LandeRel.CartBasket;
using LandeRel.Common.Helpers;
using LandeRel.Common.Services.Dependency;
using LandeRel.Common.Services.Location;
using LandeRel.Common.Services.Rest;
#endif
using LandeRel.Common.Views;
#if CAR_CATALOG
using LandeRel.Helpers;
using LandeRel.Models;
#endif
using LandeRel.Search;
#if CAR_CATALOG
using LandeRel.Services.SecureStorage;
using LandeRel.Services.Token;
#endif
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.SpareParts
{
#if CAR_CATALOG
	[XamlCompilation(XamlCompilationOptions.Compile)]
#endif
	public partial class SparePartsView : ContentView
	{
#if CAR_CATALOG
		private const double NAVIGATION_ITEM_WIDTH = 140;
		private IRestService _restService;
		private string _carBrand;
		private string _title;
		private bool _isInfoButtonTransaction;
#endif

		private DataTemplate SubCategoryTemplate => new DataTemplate(() =>
		{
			Label label = new Label()
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				LineBreakMode = LineBreakMode.WordWrap,
				HorizontalTextAlignment = TextAlignment.Center
			};
			label.SetBinding(Label.TextProperty, "Text");

			return label;
		});

		private DataTemplate CharacteristicsTemplate => new DataTemplate(() => new CharacteristicsItemView());

		private DataTemplate SearchItemTemplate => new DataTemplate(() =>
		{
			TapGestureRecognizer tapGesture = new TapGestureRecognizer();
			SearchItemView searchItem = new SearchItemView();
			tapGesture.Tapped += ItemSelectedHandler;
			searchItem.GestureRecognizers.Add(tapGesture);

			return searchItem;
		});
#if CAR_CATALOG

		public SparePartsView()
		{
			InitializeComponent();

			BindingContext = this;

			_restService = DependencyService.Resolve<IRestService>();

			mTabBarControl.OnSelectedTab += MTabBarControlOnOnSelectedTab;
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			// Runs only on the first layout pass after LoadData sets the flag, so tab widths are
			// recomputed once per brand change and not on every resize.
			if (_isInfoButtonTransaction)
			{
				// Tab width is the available width less 30, split evenly across the tabs; the
				// NAVIGATION_ITEM_WIDTH factors cancel. Example: width 450 with 3 tabs gives (450
				// - 30) / 3 = 140.
				double actualItemWidth = (width - 30) / NAVIGATION_ITEM_WIDTH * (NAVIGATION_ITEM_WIDTH / mTabBarControl.TabsCount);
				mTabBarControl.itemWidth = actualItemWidth;
				_isInfoButtonTransaction = false;
			}

		}

		async Task LoadData(string carBrand, string title = null)
		{
			// Reloading the same brand is a no-op, so tabs and title stay as they are; a new title
			// passed with an unchanged brand is ignored.
			if (_carBrand != carBrand)
			{
				_carBrand = carBrand;
				_title = title;
				await mTabBarControl.AsyncTabsInitialize(() => _restService.GetCategoriesAsync(_carBrand), (a, b) => a.CategoryID == b.CategoryID);

				// Set before the scroll and tab selection so the next size allocation resizes the
				// freshly built tabs.
				_isInfoButtonTransaction = true;
				await mScrollView.ScrollToAsync(0, 0, true);
				mTabBarControl.InitSelectedTab(0);
			}
		}

		public async void LoadGridData(List<Brand_Category> grid)
		{
			mArticleGrid.Children.Clear();
			mArticleGrid.ColumnDefinitions.Clear();
			mArticleGrid.RowDefinitions.Clear();

			int maxColums = 3;
			DataTemplate subCategoryTemplate = new DataTemplate(() =>
			{
				Label label = new Label()
				{
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					LineBreakMode = LineBreakMode.WordWrap,
					HorizontalTextAlignment = TextAlignment.Center
				};
				label.SetBinding(Label.TextProperty, "Text");

				return label;
			});

			// Each subcategory gets its own star-width column and a header label in row 0 of that
			// column.
			foreach (var graphic in grid)
			{
				await mArticleGrid.AddColumnAsync(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

				Label mSubCategoryName = subCategoryTemplate.CreateContent() as Label;
				mSubCategoryName.Text = graphic.SubCategoryName;
				await mArticleGrid.AddAsync(mSubCategoryName, await mArticleGrid.ColumnDefinitions.CountAsync() - 1);
			}

			// Graphic columns are 1-based, so column i lands in grid column i - 1; graphics with a
			// Col outside 1..3 are never shown.
			for (int i = 1; i <= maxColums; i++)
			{
				List<Graphic> graphics = grid.SelectMany(item => item.Graphics.Where(c => c.Col == i)).ToList();

				int rowCount = graphics.Count;
				for (int j = 0; j < rowCount; j++)
				{
					// Every graphic appends a new row, so rows from different columns are not
					// shared and the grid grows by the total graphic count.
					await mArticleGrid.AddRowAsync(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
					CharacteristicsItemView characteristicsItem = new CharacteristicsItemView();
					characteristicsItem.BindingContext = graphics[j];
					await mArticleGrid.AddAsync(characteristicsItem, i - 1, await mArticleGrid.RowDefinitions.CountAsync() - 1);
				}
			}

			mScrollView.ScrollToAsync(0, 0, true);
		}


		private void MTabBarControlOnOnSelectedTab(object sender, TabChangedEventArgs e)
		{
			// SelectedIndex of -1 means no tab is selected, so nothing is loaded.
			if (e.SelectedIndex != -1)
			{
				var item = (sender as TabBarControl).Tabs[e.SelectedIndex];

				// The request runs off the UI thread; only the grid rebuild is marshalled back to
				// the main thread.
				Task.Run(async () =>
				{
					var result = await _restService.GetBrand_Category(_carBrand, _title, item.CategoryID);
					// A failed or empty response leaves the previous grid on screen.
					if (result.IsSuccess && result.Value != null)
					{
						List<Brand_Category> list = result.Value.ToList();
						await MainThread.InvokeOnMainThreadAsync(() => LoadGridData(list));
					}
				});
			}
		}

		async void ItemSelectedHandler(object sender, EventArgs e)
		{
			if (sender is SearchItemView view)
			{
				await view.ScaleAsFeedbackAsync();
				if (view.BindingContext is Search_Article search)
				{
					var manufacturers = search.Manufacturers;
					// Articles without manufacturers do not open the list.
					if (manufacturers != null && manufacturers.Count > 0)
					{
						stUser stUser = EleCustomerSecureStorage.GetStUser();
						// Both counts are started before either is awaited, so the two lookups run
						// concurrently.
						var taskArticles = EleCustomerSecureStorage.CountArticlesAsync(search.ArticleID, stUser.UserID, _carBrand);
						var taskCarts = EleCustomerSecureStorage.CountCartsAsync(search.ArticleID, stUser.UserID, _carBrand);

						await taskArticles;
						await taskCarts;

						search.Quantity = taskArticles.Result.Value;
						search.QuantityActual = taskCarts.Result.Value;

						ArticlesView.LoadData(_carBrand, search.Manufacturers.Select(c => c.ToString()).ToArray(), _title, search);
						ArticlesView articlesView = new ArticlesView();
						Navigation.PushAsync(articlesView);
					}
				}
			}
		}
#endif
	}
}
