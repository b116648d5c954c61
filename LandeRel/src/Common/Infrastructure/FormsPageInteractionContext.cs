using System.Threading.Tasks;
using Xamarin.Forms;

namespace LandeRel.Common.Infrastructure
{
    /// <summary>
    /// Dialogs and navigation of the page that holds the navigable element. The page is looked up
    /// on each use, because tab views register themselves before they are parented.
    /// </summary>
    public sealed class FormsPageInteractionContext : IPageInteractionContext
    {
        private Element mElement;

        /// <summary>
        /// The navigation of the element's page, or of the main page while the element has none.
        /// </summary>
        public INavigation Navigation => GetPage().Navigation;

        public Task DisplayAlert(string title, string message, string cancel)
        {
            return GetPage().DisplayAlert(title, message, cancel);
        }

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            return GetPage().DisplayActionSheet(title, cancel, destruction, buttons);
        }

        public void SetNavigableElement(Page page)
        {
            mElement = page;
        }

        public void SetNavigableElement(ContentView view)
        {
            mElement = view;
        }

        private Page GetPage()
        {
            var element = mElement;
            while (element != null && !(element is Page))
            {
                element = element.Parent;
            }

            return element as Page ?? App.Current.MainPage;
        }
    }
}
