/*
 * Builds the "More" tab by giving several menu items a shared row layout, made in code, with the
 * support item getting its own template. CreateItemTemplate returns a ControlTemplate whose grid
 * binds its texts and tap command to the BindingContext of the item it is applied to. Resource
 * lookups for styles, colors, fonts and the converter go through FindResource, which checks this
 * view's resources before the application's.
 */
using LandeRel.Common.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.More
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoreTab : BaseTabContentView
    {
        public MoreTab()
        {
            InitializeComponent();

            // One template object serves all seven items; its factory lambda runs for each
            // templated item, so each gets its own grid, labels and gesture recognizer.
            var itemTemplate = CreateItemTemplate();
            foreach (var item in new[] { mCountryItem, mLanguageItem, mFeedbackItem, mAppsItem, mImpressumItem, mLegalInformationItem, mPrivacyPolicyItem })
                item.ControlTemplate = itemTemplate;
            mSupportItem.ControlTemplate = new ControlTemplate(LoadDataTemplate);
        }

        private ControlTemplate CreateItemTemplate()
        {
            // The lambda is deferred, so FindResource lookups happen when a templated item is
            // built, not when the template is created.
            return new ControlTemplate(() =>
            {
                var itemGrid = new Grid
                {
                    BackgroundColor = (Color)FindResource("LightBackgroundColor")
                };
                // Auto, star, auto: the first label and the arrow take their natural width, and
                // the second label fills the rest, truncating at its tail when space runs out.
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var tapGesture = new TapGestureRecognizer();
                // TemplateBinding resolves against the templated item, so taps reach the
                // TapGestureCommand on that item's BindingContext.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new TemplateBinding("BindingContext.TapGestureCommand"));
                itemGrid.GestureRecognizers.Add(tapGesture);

                var firstLabel = new Label
                {
                    Style = (Style)FindResource("ItemLabelStyle"),
                    Margin = new Thickness(16, 13, 16, 13),
                    TextColor = Color.Black,
                    FontSize = 14,
                    FontFamily = (OnPlatform<string>)FindResource("WeltaviaRegularFont")
                };
                Grid.SetRow(firstLabel, 0);
                Grid.SetColumn(firstLabel, 0);
                firstLabel.SetBinding(Label.TextProperty, new TemplateBinding("BindingContext.FirstText"));
                itemGrid.Children.Add(firstLabel);

                var secondLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.End,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(12, 13, 0, 13),
                    Style = (Style)FindResource("ItemLabelStyle"),
                    TextColor = (Color)FindResource("WeltaviaMidGrayColor")
                };
                Grid.SetRow(secondLabel, 0);
                Grid.SetColumn(secondLabel, 1);
                secondLabel.SetBinding(Label.TextProperty, new TemplateBinding("BindingContext.SecondText"));
                // Visibility comes from SecondText passed through the AvailableBooleanConverter
                // resource.
                secondLabel.SetBinding(VisualElement.IsVisibleProperty,
                    new TemplateBinding("BindingContext.SecondText", converter: (IValueConverter)FindResource("AvailableBooleanConverter")));
                itemGrid.Children.Add(secondLabel);

                var arrowImage = new Image
                {
                    Margin = new Thickness(12, 0, 16, 0),
                    Source = "icon_arrow_right",
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(arrowImage, 0);
                Grid.SetColumn(arrowImage, 2);
                itemGrid.Children.Add(arrowImage);

                return itemGrid;
            });
        }

        /// <summary>
        /// Looks up the key locally first, so an entry in this view's Resources takes precedence
        /// over one with the same key in Application.Current.Resources.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            // Reached when neither dictionary holds the key or no application is current.
            return null;
        }
    }
}
