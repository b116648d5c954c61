/*
 * Shows one product's details. The constructor builds a view model from app services, the product
 * and an optional bookmark, and binds it to the page. It then selects the starting tab, listens
 * for tab changes, adds the menu items, and marks one toolbar item as a tutorial tooltip target.
 * Tab changes and scrolling decide whether the sticky view is shown, and scrolling also sets
 * whether the view model shows the title.
 */
using LandeRel.Common.Extensions;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Common.Views;
using LandeRel.MyStuff;
using LandeRel.Resources;
using LandeRel.SpareParts;
using LandeRel.Tutorial;
using LandeRel.Tutorial.Effects;

using System;
using System.Linq;
using System.ComponentModel;

using Xamarin.Forms;

namespace LandeRel.Search.Product
{
	/// <summary>
	/// Page that shows details of the product in the portal.
	/// </summary>
	public partial class ProductPage : FontSizeAdjustablePage
	{
		readonly ProductPageViewModel mViewModel;

		/// <summary>
		/// Designer-only constructor.
		/// </summary>
		public ProductPage()
		{
		}

		/// <summary>
		/// App constructor.
		/// </summary>
		public ProductPage(ProductDefinition productDefinition, int defaultTabIndex = 0, BookmarkItem<ProductDefinition> bookmarkItem = null)
		{
			InitializeComponent();

			IApp app = Get<IApp>();
			IPageInteractionContext context = Get<IPageInteractionContext>();

			mViewModel = new ProductPageViewModel(app, context, productDefinition, bookmarkItem);
			BindingContext = mViewModel;

			// The tab is set before subscribing, so the starting tab does not run OnTabChanged's
			// scroll reset.
			mViewModel.SelectedTabIndex = defaultTabIndex;
			mViewModel.PropertyChanged += OnTabChanged;

			ToolbarItems.AddMenuItems(mViewModel);

			UpdateFontSizeControl(mTextSizeItem);

			// On Android this picks the first Secondary item; elsewhere it picks the last item. It
			// is null when no item matches.
			ToolbarItem lastToolbarItem = Device.RuntimePlatform == Device.Android ? ToolbarItems.Where(toolbarItem => toolbarItem.Order == ToolbarItemOrder.Secondary).FirstOrDefault() : ToolbarItems.LastOrDefault();

			if (lastToolbarItem != null)
			{
				TutorialOverlayEffect.SetToolTipId(lastToolbarItem, "EllipsisId");
				TutorialOverlayEffect.SetToolTipOrderId(lastToolbarItem, 1);

				TutorialOverlayEffect.SetTitle(lastToolbarItem, Strings.TutorialProductPageOtherMenuTitle);
				TutorialOverlayEffect.SetFormattedText(lastToolbarItem, Strings.TutorialProductPageOtherMenuDesc);
				TutorialOverlayEffect.SetToolTipControlShape(lastToolbarItem, ToolTipControlShape.Circle);
			}
		}

		protected override View BubbleView => mSpeechBubbleView;

		void OnTabChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(ProductPageViewModel.SelectedTabIndex))
			{
				// The reset is not awaited, so the next line runs before the scroll finishes.
				mScrollView.ScrollToAsync(0, 0, false);
				mStickyView.IsVisible = mViewModel.IsSparePartsTabSelected;
			}
		}

		void OnScrolled(object sender, ScrolledEventArgs e)
		{
			// The sticky view appears once the scroll offset reaches the tab bar's top. For
			// example, with the tab bar at Y 300, a ScrollY of 300 shows it.
			mStickyView.IsVisible = e.ScrollY >= mTabBarControl.Y;
			mViewModel.IsTitleVisible = mStickyView.IsVisible;
		}

		async void OnTopButtonClicked(object sender, EventArgs e)
		{
			await mScrollView.ScrollToAsync(0, 0, true);
		}
	}
}
