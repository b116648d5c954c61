/*
 * Android renderer for BaseBottomNavigationPage that strips every fragment from its context's
 * fragment manager on teardown. Before removal it asks the renderer of each NavigationPage child
 * to start its own fragment removal. A flag keeps the work from running again after it has begun,
 * whether from Dispose or from an outside call.
 */
using Android.Content;
using AndroidX.Fragment.App;
using LandeRel.Common.Views;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AndroidView = Android.Views.View;

[assembly: ExportRenderer(typeof(BaseBottomNavigationPage), typeof(LandeRel.Droid.Renderers.BaseBottomNavigationPageRenderer))]
namespace LandeRel.Droid.Renderers
{
    public class BaseBottomNavigationPageRenderer : VisualElementRenderer<BaseBottomNavigationPage>
    {
        /// <summary>
        /// Set at the start of RemovingFragments, even when the manager turns out to be destroyed,
        /// so Dispose does not start a second run.
        /// </summary>
        private bool mRemovingFragments;

        public BaseBottomNavigationPageRenderer(Context context) : base(context)
        {
        }

        public void RemovingFragments()
        {
            this.mRemovingFragments = true;
            var fragmentManager = this.Context.GetFragmentManager();
            // A destroyed manager cannot take transactions, so in that case nothing is removed.
            if (!fragmentManager.IsDestroyed)
            {
                var transaction = fragmentManager.BeginTransaction();

                var navigationPages = this.Element.Children
                    .OfType<NavigationPage>()
                    .ToList();

                foreach (var navigationPage in navigationPages)
                {
                    var renderer = Platform.GetRenderer(navigationPage) as CustomNavigationPageRenderer;
                    renderer?.StartRemovingFragments();
                }

                foreach (var fragment in fragmentManager.Fragments)
                {
                    transaction.Remove(fragment);
                }

                // Committing with state loss allowed lets teardown proceed after the activity has
                // saved its state; executing pending transactions then applies the removal at once
                // instead of leaving it queued.
                transaction.CommitAllowingStateLoss();
                fragmentManager.ExecutePendingTransactions();

            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.Element != null && this.Element.Children.Count > 0 && !this.mRemovingFragments)
            {
                this.RemovingFragments();
            }

            base.Dispose(disposing);
        }
    }
}
