/*
 * Builds the item templates for the home tab's category and search lists, and handles the overlay
 * tap that hands input to the search bar. Category taps call a command on the catalog list's
 * context, passing the tapped item. Search taps call a command on the item's own context. The cell
 * variant wraps the same view in a ViewCell with no tap.
 */
using System;
using LandeRel.Common.Views;
using LandeRel.Search;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeTab : BaseTabContentView
    {
        private async void OnOverlayButtonTapped(object sender, EventArgs e)
        {
            await ScrollToSearchBar();
            // The overlay is made input-transparent only after the scroll completes, so later
            // touches pass through to the views under it.
            mOverlayButton.InputTransparent = true;
            mSearchBar.Focus();
        }

        private DataTemplate CreateCategoryItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var itemView = new CategoryItemView();
                var tapGesture = new TapGestureRecognizer();
                // Using mCatalogListView as the binding source reads the command from the list's
                // context rather than from each item's context.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.NavigateCatalogCommand", source: mCatalogListView));
                // The "." path passes the item's own binding context as the command parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                itemView.GestureRecognizers.Add(tapGesture);
                return itemView;
            });
        }

        private DataTemplate CreateSearchItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var itemView = new SearchItemView();
                itemView.SetValue(SearchItemView.ShowItemTypeProperty, true);
                var tapGesture = new TapGestureRecognizer();
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("NavigateToItemPageCommand"));
                itemView.GestureRecognizers.Add(tapGesture);
                return itemView;
            });
        }

        private DataTemplate CreateSearchItemCellTemplate()
        {
            return new DataTemplate(() =>
            {
                var itemView = new SearchItemView();
                itemView.SetValue(SearchItemView.ShowItemTypeProperty, true);
                return new ViewCell { View = itemView };
            });
        }
    }
}
