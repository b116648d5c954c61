using System;
using Xamarin.Forms;

namespace LandeRel.Common.Views
{
    /// <summary>
    /// ListView whose platform renderer can be asked to scroll back to the first row.
    /// </summary>
    public class LandeRelListView : ListView
    {
        /// <summary>
        /// Raised by ScrollToTop; the argument tells whether the scroll is animated.
        /// </summary>
        public event EventHandler<bool> ScrollToTopRequested;

        public void ScrollToTop(bool animated)
        {
            ScrollToTopRequested?.Invoke(this, animated);
        }
    }
}
