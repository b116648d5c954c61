/*
 * Turns two bindable integers into coloured dots. A change to PagesCount rebuilds all dots, while
 * a change to SelectedPage only recolours the existing ones.
 */
using LandeRel.Resources;
using Xamarin.Forms;

namespace LandeRel.Common.Views
{
    /// <summary>
    /// A row of dots, one per page, with the selected page's dot in blue.
    /// </summary>
    public class CarouselIndicatorView : StackLayout
    {
        /// <summary>
        /// Used both as the dot diameter and as the gap between dots.
        /// </summary>
        private const double DotSize = 8;

        /// <summary>
        /// The default of 0 shows no dots; the callback runs only when the value actually changes.
        /// </summary>
        public static readonly BindableProperty PagesCountProperty = BindableProperty.Create(
            nameof(PagesCount), typeof(int), typeof(CarouselIndicatorView), 0, propertyChanged: OnPagesCountChanged);

        public static readonly BindableProperty SelectedPageProperty = BindableProperty.Create(
            nameof(SelectedPage), typeof(int), typeof(CarouselIndicatorView), 0, propertyChanged: OnSelectedPageChanged);

        public CarouselIndicatorView()
        {
            Orientation = StackOrientation.Horizontal;
            Spacing = DotSize;
        }

        public int PagesCount
        {
            get => (int)GetValue(PagesCountProperty);
            set => SetValue(PagesCountProperty, value);
        }

        public int SelectedPage
        {
            get => (int)GetValue(SelectedPageProperty);
            set => SetValue(SelectedPageProperty, value);
        }

        private static void OnPagesCountChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var indicatorView = (CarouselIndicatorView)bindable;
            // Clearing before rebuilding keeps exactly PagesCount dots; zero or a negative count
            // leaves none.
            indicatorView.Children.Clear();
            for (var i = 0; i < indicatorView.PagesCount; i++)
            {
                indicatorView.Children.Add(new BoxView
                {
                    WidthRequest = DotSize,
                    HeightRequest = DotSize,
                    CornerRadius = DotSize / 2,
                    VerticalOptions = LayoutOptions.Center
                });
            }

            // Colours the new dots at once, since SelectedPage may not change afterwards.
            indicatorView.UpdateDots();
        }

        private static void OnSelectedPageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((CarouselIndicatorView)bindable).UpdateDots();
        }

        /// <summary>
        /// For example, PagesCount 3 and SelectedPage 1 give gray, blue, gray; an out-of-range page
        /// such as -1 or 3 leaves every dot gray.
        /// </summary>
        private void UpdateDots()
        {
            // The cast requires Children to hold only the BoxView dots added above.
            for (var i = 0; i < Children.Count; i++)
            {
                ((BoxView)Children[i]).Color = i == SelectedPage ? Colors.WeltaviaBlue : Colors.SystemLightGray;
            }
        }
    }
}
