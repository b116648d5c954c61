/*
 * Builds, in code, the visual template for one row of the More tab list. LoadDataTemplate stacks a
 * separator, a block of one or two labels, and a second separator. Every value, colour, font,
 * style and converter comes through GetResource, which prefers this page's resources over the
 * application's.
 */
using Xamarin.Forms;

namespace LandeRel.More
{
    public partial class MoreTab
    {
        #region Methods

        /// <summary>
        /// Each call creates a new element tree with three auto-height rows and everything in
        /// column 0. The template bindings resolve against the BindingContext of the templated
        /// parent, not of the grid itself.
        /// </summary>
        Grid LoadDataTemplate()
        {
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var tapGesture = new TapGestureRecognizer();
            // The tap recognizer sits on the whole grid, so a tap anywhere in the row, separators
            // included, runs the parent context's TapGestureCommand.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new TemplateBinding("BindingContext.TapGestureCommand"));
            grid.GestureRecognizers.Add(tapGesture);

            var topSeparator = new BoxView
            {
                Style = (Style)GetResource("SeparatorStyle"),
                BackgroundColor = (Color)GetResource("WeltaviaBlueColor")
            };
            Grid.SetRow(topSeparator, 0);
            Grid.SetColumn(topSeparator, 0);
            grid.Children.Add(topSeparator);

            var textStack = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(16, 12, 16, 13)
            };
            Grid.SetRow(textStack, 1);
            Grid.SetColumn(textStack, 0);

            var firstLabel = new Label
            {
                TextColor = (Color)GetResource("WeltaviaBlueColor"),
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                FontFamily = (OnPlatform<string>)GetResource("WeltaviaMediumFont")
            };
            // FirstText passes through the uppercase converter before display, so the title shows
            // in capitals whatever case the data uses.
            firstLabel.SetBinding(Label.TextProperty, new TemplateBinding("BindingContext.FirstText", converter: (IValueConverter)GetResource("UppercaseConverterKey")));
            textStack.Children.Add(firstLabel);

            var secondLabel = new Label
            {
                TextColor = (Color)GetResource("WeltaviaMidGrayColor"),
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = 14,
                FontFamily = (OnPlatform<string>)GetResource("WeltaviaRegularFont")
            };
            secondLabel.SetBinding(Label.TextProperty, new TemplateBinding("BindingContext.SecondText"));
            // Visibility binds to the same SecondText through a second converter, so this label
            // shows or hides according to what that converter returns for SecondText.
            secondLabel.SetBinding(VisualElement.IsVisibleProperty, new TemplateBinding("BindingContext.SecondText", converter: (IValueConverter)GetResource("AvailableBooleanConverter")));
            textStack.Children.Add(secondLabel);

            grid.Children.Add(textStack);

            var bottomSeparator = new BoxView
            {
                Style = (Style)GetResource("SeparatorStyle"),
                BackgroundColor = (Color)GetResource("WeltaviaBlueColor")
            };
            Grid.SetRow(bottomSeparator, 2);
            Grid.SetColumn(bottomSeparator, 0);
            grid.Children.Add(bottomSeparator);

            return grid;
        }

        /// <summary>
        /// Page resources override application-wide ones with the same key. If neither holds the
        /// key, the final indexer throws instead of returning null.
        /// </summary>
        object GetResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            return Application.Current.Resources[key];
        }

        #endregion
    }
}
