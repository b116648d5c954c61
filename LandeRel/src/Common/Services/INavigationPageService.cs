/*
 * Returns the bottom edge of the navigation bar for a visual element.
 */
using PropertyChanged;
using Xamarin.Forms;

namespace LandeRel.Common.Services
{
    public interface INavigationPageService
    {
        double GetNavigationBarBottom(VisualElement visualElement);
    }
}
