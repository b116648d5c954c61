/*
 * Shows a one-time alert after a market switch when the user had bookmarks under the previous
 * market. Work is split across two messages: MarketChangingMessage decides whether to alert, and
 * MarketChangedMessage shows the alert. The mShowRemovedBookmarksAlert flag carries the decision
 * between them. Nothing happens until RegisterEvents subscribes the handlers.
 */
using Xamarin.Forms;

using LandeRel.Common.Infrastructure;
using LandeRel.Resources;

namespace LandeRel.Common.Services
{
    public class MarketChangeHandler
    {
        private readonly IApp mApp;
        /// <summary>
        /// Set while a market change is in progress and cleared as soon as the alert is shown, so
        /// each change alerts at most once.
        /// </summary>
        private bool mShowRemovedBookmarksAlert;

        public MarketChangeHandler(IApp app)
        {
            mApp = app;
        }
        internal void RegisterEvents()
        {
            MessagingCenter.Subscribe<MarketChangingMessage>(this, nameof(MarketChangingMessage), (message) =>
            {
                // Only a real switch counts: the codes must differ ignoring case, and there must
                // be a previous market. The first market selection, with an empty OldMarketCode,
                // never triggers the alert. Bookmarks are checked here, before the change
                // completes, not in the changed handler.
                if (!string.Equals(message.NewMarketCode, message.OldMarketCode, System.StringComparison.InvariantCultureIgnoreCase) &&
                    !string.IsNullOrEmpty(message.OldMarketCode) &&
                        UserHasBookmarks())
                {
                    mShowRemovedBookmarksAlert = true;
                }
            });
            MessagingCenter.Subscribe<MarketChangedMessage>(this, nameof(MarketChangedMessage), (message) =>
            {
                if (mShowRemovedBookmarksAlert)
                {
                    // Cleared before showing the alert, so a further MarketChangedMessage won't
                    // show it again.
                    mShowRemovedBookmarksAlert = false;
                    ShowRemovedBookmarksAlert();
                }
            });
        }

        private bool UserHasBookmarks()
        {
            return mApp.Services.GetService<IBookmarkService>()
                .AnyBookmarkedItems();
        }

        private void ShowRemovedBookmarksAlert()
        {
            // Shows the alert with an empty title. The returned task is not awaited, so the
            // handler returns at once.
            mApp.MainPage.DisplayAlert("", Strings.RemovedBookmarksAlert, Strings.OK);
        }
    }
}
