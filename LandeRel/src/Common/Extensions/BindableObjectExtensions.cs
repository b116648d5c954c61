using LandeRel.Common.Infrastructure;
using Xamarin.Forms;

namespace LandeRel.Common.Extensions
{
    /// <summary>
    /// Passes a page's appearing and disappearing to its navigation-aware binding context.
    /// </summary>
    public static class BindableObjectExtensions
    {
        public static void BindingContextActivated(this BindableObject bindableObject)
        {
            (bindableObject.BindingContext as INavigationAwareContext)?.OnContextActivated();
        }

        public static void BindingContextDeactivated(this BindableObject bindableObject)
        {
            (bindableObject.BindingContext as INavigationAwareContext)?.OnContextDeactivated();
        }
    }
}
