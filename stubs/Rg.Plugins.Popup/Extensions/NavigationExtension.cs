// Stand-in for Rg.Plugins.Popup.Extensions.NavigationExtension (Rg.Plugins.Popup): BottomNavigationService imports this namespace.
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Extensions
{
    /// <summary>
    /// Popup navigation from a page's INavigation.
    /// </summary>
    public static class NavigationExtension
    {
        /// <summary>
        /// Shows the popup on top of the popup stack.
        /// </summary>
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true) => PopupNavigation.Instance.PushAsync(page, animate);
    }
}
