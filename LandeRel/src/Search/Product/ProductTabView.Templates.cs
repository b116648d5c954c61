/*
 * Builds the item templates for the product tab: one for bullet-list entries and one for tappable
 * document rows that show a tinted PDF icon and a name label. Each template creates fresh views
 * for every item and binds them to that item. The document template looks up its colour and font
 * by key, first in this view's resources and then in the application's.
 */
using LandeRel.Common.Views;
using Xamarin.Forms;

namespace LandeRel.Search.Product
{
    public partial class ProductTabView : StackLayout
    {
        private DataTemplate CreateBulletItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var bulletItem = new BulletListItemView
                {
                    Margin = new Thickness(0, VerticalItemSpacing, HorizontalItemSpacing, 0)
                };
                // Binding to "." passes the whole item as the bullet view's binding context, so
                // the view binds its own content from it.
                bulletItem.SetBinding(BindingContextProperty, ".");
                return bulletItem;
            });
        }

        private DataTemplate CreateDocumentItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var layout = new StackLayout
                {
                    Margin = new Thickness(0, 12, 10, 10),
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.Center
                };

                var tapGesture = new TapGestureRecognizer();
                // The command path is resolved against each document item, so tapping the row runs
                // that item's own TapGestureCommand.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, "TapGestureCommand");
                layout.GestureRecognizers.Add(tapGesture);

                var icon = new TintedImage
                {
                    HeightRequest = 24,
                    Margin = new Thickness(0, 0, 10, 0),
                    Source = ImageSource.FromFile("icon_pdf"),
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Start,
                    TintColor = (Color)FindResource("WeltaviaBlueColor"),
                    VerticalOptions = LayoutOptions.Center
                };
                layout.Children.Add(icon);

                var nameLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = (Color)FindResource("WeltaviaBlueColor"),
                    FontFamily = (OnPlatform<string>)FindResource("WeltaviaRegularFont")
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                layout.Children.Add(nameLabel);

                return layout;
            });
        }

        /// <summary>
        /// Resources on this view take precedence. If the key is in neither dictionary, the
        /// application dictionary's indexer throws.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }
    }
}
