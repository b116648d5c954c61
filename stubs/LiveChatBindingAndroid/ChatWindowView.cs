// Stand-in for LiveChatBindingAndroid.ChatWindowView of the live-chat Android binding library (not served here), written
// from its one caller, LiveChatActivity in LandeRel.Droid: a full-screen WebView over the activity that shows a page
// saying the chat is a stand-in; closing that page reports the window hidden, and the activity then leaves.
using System.Net;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace LiveChatBindingAndroid
{
    /// <summary>
    /// The chat window: hidden until shown.
    /// </summary>
    public class ChatWindowView : FrameLayout
    {
        /// <summary>
        /// What the hosting activity learns from the chat window.
        /// </summary>
        public interface IChatWindowEventsListener
        {
            /// <summary>
            /// The window was shown (true) or closed (false).
            /// </summary>
            void OnChatWindowVisibilityChanged(bool visible);
        }

        private const string CloseUrl = "chatwindow:close";

        private readonly WebView mWebView;
        private ChatWindowConfiguration mConfiguration;
        private IChatWindowEventsListener mListener;

        private ChatWindowView(Context context) : base(context)
        {
            Visibility = ViewStates.Gone;
            mWebView = new WebView(context);
            mWebView.SetWebViewClient(new CloseLinkClient(this));
            AddView(mWebView, new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        }

        /// <summary>
        /// Creates a chat window over the whole content area of the activity.
        /// </summary>
        public static ChatWindowView CreateAndAttachChatWindowInstance(Activity activity)
        {
            var chatWindowView = new ChatWindowView(activity);
            activity.FindViewById<ViewGroup>(Android.Resource.Id.Content)
                .AddView(chatWindowView, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            return chatWindowView;
        }

        /// <summary>
        /// Sets the licence, group and visitor that the page shows.
        /// </summary>
        public void SetUpWindow(ChatWindowConfiguration configuration) => mConfiguration = configuration;

        /// <summary>
        /// Sets who learns when the window is shown or closed.
        /// </summary>
        public void SetUpListener(IChatWindowEventsListener listener) => mListener = listener;

        /// <summary>
        /// Loads the stand-in page for the configuration set by SetUpWindow.
        /// </summary>
        public void Initialize()
        {
            string Html(string value) => WebUtility.HtmlEncode(value ?? string.Empty);

            mWebView.LoadDataWithBaseURL(null,
                "<html><body style=\"font-family:sans-serif;padding:16px\"><h3>Chat stand-in</h3>"
                + "<p>This build has no chat service; this window stands in for it.</p>"
                + $"<p>Licence {Html(mConfiguration.LicenceNumber)}, group {Html(mConfiguration.GroupId)}<br>"
                + $"Visitor {Html(mConfiguration.VisitorName)} {Html(mConfiguration.VisitorEmail)}</p>"
                + $"<p><a href=\"{CloseUrl}\">Close</a></p></body></html>",
                "text/html", "utf-8", null);
        }

        /// <summary>
        /// Shows the window and tells the listener.
        /// </summary>
        public void ShowChatWindow() => SetChatWindowVisible(true);

        /// <summary>
        /// The stand-in page starts no activity, so no result is its: always false.
        /// </summary>
        public bool OnActivityResult(int requestCode, int resultCode, Intent data) => false;

        private void SetChatWindowVisible(bool visible)
        {
            Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
            mListener?.OnChatWindowVisibilityChanged(visible);
        }

        /// <summary>
        /// The page's Close link hides the window; the page has no other link.
        /// </summary>
        private sealed class CloseLinkClient : WebViewClient
        {
            private readonly ChatWindowView mChatWindowView;

            public CloseLinkClient(ChatWindowView chatWindowView)
            {
                mChatWindowView = chatWindowView;
            }

            // The url overload: the request overload (API 24) calls it by default, and API 23 knows only this one.
            [System.Obsolete("Deprecated in API level 24, yet still called on every level.")]
            public override bool ShouldOverrideUrlLoading(WebView view, string url)
            {
                if (url == CloseUrl)
                {
                    mChatWindowView.SetChatWindowVisible(false);
                }

                return true;
            }
        }
    }
}
