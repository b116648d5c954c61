using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace LandeRel.Common.Views
{
    /// <summary>
    /// Page that holds the tab pages and the bottom tab bar side by side. The XAML content takes
    /// both kinds of element, which is why this is not a TabbedPage: its Children accept pages only.
    /// </summary>
    [ContentProperty(nameof(Items))]
    public class BaseBottomNavigationPage : Page, IPageContainer<Page>
    {
        public static readonly BindableProperty CurrentPageProperty = BindableProperty.Create(
            nameof(CurrentPage), typeof(Page), typeof(BaseBottomNavigationPage));

        public BaseBottomNavigationPage()
        {
            InternalChildren.CollectionChanged += OnItemsChanged;
        }

        /// <summary>
        /// Every child of the XAML content: the tab pages and the tab bar, in XAML order.
        /// </summary>
        public IList<Element> Items => InternalChildren;

        /// <summary>
        /// The tab pages, in XAML order.
        /// </summary>
        public IReadOnlyList<Page> Children => InternalChildren.OfType<Page>().ToList();

        /// <summary>
        /// The shown tab page; the first tab page until another is set.
        /// </summary>
        public Page CurrentPage
        {
            get => (Page)GetValue(CurrentPageProperty);
            set => SetValue(CurrentPageProperty, value);
        }

        /// <summary>
        /// Back goes to the shown tab page first, so a page pushed inside a tab is popped, as in a TabbedPage.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return CurrentPage?.SendBackButtonPressed() == true || base.OnBackButtonPressed();
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (CurrentPage == null)
            {
                CurrentPage = Children.FirstOrDefault();
            }
        }
    }
}
