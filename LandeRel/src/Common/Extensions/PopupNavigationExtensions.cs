using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;

namespace LandeRel.Common.Extensions
{
    /// <summary>
    /// Popup navigation helpers.
    /// </summary>
    public static class PopupNavigationExtensions
    {
        /// <summary>
        /// Pops the top popup; does nothing when no popup is open (PopAsync would throw).
        /// </summary>
        public static Task TryPopAsync(this IPopupNavigation popupNavigation)
        {
            return popupNavigation.PopupStack.Count > 0 ? popupNavigation.PopAsync() : Task.CompletedTask;
        }
    }
}
