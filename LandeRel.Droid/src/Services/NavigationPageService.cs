/*
 * Computes where the navigation bar ends on the main activity's window, in density-independent
 * units. The result is the top of the visible display frame, plus the action bar height when the
 * element shows a navigation bar.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using LandeRel.Common.Services;
using LandeRel.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace LandeRel.Droid.Services
{
    public class NavigationPageService : INavigationPageService
    {
        public double GetNavigationBarBottom(VisualElement visualElement)
        {
            if (NavigationPage.GetHasNavigationBar(visualElement))
            {
                // Example: at density 2.75, a frame top of 66 px gives 24 and a 154 px action bar
                // gives 56, so the result is 80.
                return GetPageTop() + GetNavigationBarHeight();
            }

            return GetPageTop();
        }

        internal static double GetPageTop()
        {
            var context = MainActivity.Instance;

            var density = context.Resources.DisplayMetrics.Density;
            var view = context.Window.DecorView;
            var outRect = new Android.Graphics.Rect();

            view.GetWindowVisibleDisplayFrame(outRect);

            // The frame top is in pixels; dividing by the density converts it into the units
            // Xamarin.Forms layouts use.
            return outRect.Top / density;
        }

        private static double GetNavigationBarHeight()
        {
            var context = MainActivity.Instance;
            var density = context.Resources.DisplayMetrics.Density;
            return GetNavigationBarHeight(density);
        }

        private static double GetNavigationBarHeight(float displayMetricsDensity)
        {
            return GetScaledDimensionPixelSize(Resource.Dimension.action_bar_height, displayMetricsDensity);
        }

        private static double GetScaledDimensionPixelSize(int resourceId, float displayMetricsDensity)
        {
            var context = MainActivity.Instance;
            return context.Resources.GetDimensionPixelSize(resourceId) / displayMetricsDensity;
        }
    }
}
