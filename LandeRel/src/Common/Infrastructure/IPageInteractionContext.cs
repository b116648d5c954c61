/*
 * Page interactions handed to view models, as CalculatorsTabViewModel does for each one it
 * creates: alerts, an action sheet yielding a string, navigation, and setting the page or content
 * view to navigate from.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LandeRel.Common.Infrastructure
{
    public interface IPageInteractionContext
    {
        Task DisplayAlert(string title, string message, string cancel);

        Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons);

        INavigation Navigation { get; }

        void SetNavigableElement(Page page);
        void SetNavigableElement(ContentView view);
    }
}
