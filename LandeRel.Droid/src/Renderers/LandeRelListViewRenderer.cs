/*
 * Connects LandeRelListView's ScrollToTopRequested event to the native Android list. The handler
 * moves the list to the first row, either smoothly or at once. It is unsubscribed from the old
 * element when the element changes and from the current element on dispose, so a replaced element
 * does not keep scrolling this renderer.
 */
using Android.Content;
using LandeRel.Common.Views;
using LandeRel.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(LandeRelListView), typeof(LandeRelListViewRenderer))]

namespace LandeRel.Droid.Renderers
{
    /// <summary>
    /// ListView renderer that lets LandeRelListView request a scroll back to the first row.
    /// </summary>
    public class LandeRelListViewRenderer : ListViewRenderer
    {
        public LandeRelListViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement is LandeRelListView oldListView)
            {
                oldListView.ScrollToTopRequested -= OnScrollToTopRequested;
            }

            if (Element is LandeRelListView listView)
            {
                // Removing before adding keeps a single subscription if the same element is
                // attached again.
                listView.ScrollToTopRequested -= OnScrollToTopRequested;
                listView.ScrollToTopRequested += OnScrollToTopRequested;
            }
        }

        private void OnScrollToTopRequested(object sender, bool animated)
        {
            // Control is null before the native list exists; a request then is dropped.
            if (Control != null)
            {
                if (animated)
                {
                    // Scrolls smoothly to position 0 with its top at offset 0.
                    Control.SmoothScrollToPositionFromTop(0, 0);
                }
                else
                {
                    // Jumps to the first item after any header views, with no animation.
                    Control.SetSelectionAfterHeaderView();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element is LandeRelListView listView)
            {
                // Only the current element needs this; old elements were unsubscribed in
                // OnElementChanged.
                listView.ScrollToTopRequested -= OnScrollToTopRequested;
            }

            base.Dispose(disposing);
        }
    }
}
