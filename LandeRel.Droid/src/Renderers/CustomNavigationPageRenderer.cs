/*
 * Navigation page renderer that can skip one dispose. After StartRemovingFragments, the next
 * Dispose call only resets the flag and returns, without running the base dispose.
 */
using Android.Content;
using LandeRel.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;
using NavigationPage = Xamarin.Forms.NavigationPage;

[assembly: ExportRenderer(typeof(NavigationPage), typeof(CustomNavigationPageRenderer))]
namespace LandeRel.Droid.Renderers
{
    public class CustomNavigationPageRenderer : NavigationPageRenderer
    {
        private bool mRemovingFragments;

        public CustomNavigationPageRenderer(Context context) : base(context)
        {
        }

        public void StartRemovingFragments()
        {
            mRemovingFragments = true;
        }
        protected override void Dispose(bool disposing)
        {
            if (mRemovingFragments)
            {
                mRemovingFragments = false;

                return;
            }
            else
            {
                // On a normal dispose, the current page's renderer is told via RemovingFragments
                // before the base disposes, when it is a BaseBottomNavigationPageRenderer.
                if (disposing)
                {
                    ((Platform.GetRenderer(Element.CurrentPage) as BaseBottomNavigationPageRenderer))?.RemovingFragments();
                }
            }

            base.Dispose(disposing);
        }
    }
}
