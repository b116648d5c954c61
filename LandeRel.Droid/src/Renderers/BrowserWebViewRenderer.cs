/*
 * Renders the app's browser view on Android. For BrowserWebView elements it picks a custom web
 * client and enables JavaScript. It also exposes a JavaScript bridge that lets a page ask the
 * element to close. It switches the activity's keyboard adjustment on for elements that request it
 * and off on dispose. The current element is kept in a field that the client factory reads, so
 * that field must be set before the base setup runs.
 */
using Android.Content;
using Android.Webkit;
using Java.Interop;
using LandeRel.Calculators;
using LandeRel.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using WebView = Xamarin.Forms.WebView;

[assembly: ExportRenderer(typeof(BrowserWebView), typeof(BrowserWebViewRenderer))]
namespace LandeRel.Droid.Renderers
{
    public sealed class BrowserWebViewRenderer : WebViewRenderer
    {
        private bool mIsDisposed;
        private BrowserWebView mBrowserWebView;

        private const string JavascriptInterfaceName = "LandeRelJSInterface";
        public BrowserWebViewRenderer(Context context) : base(context)
        {
        }

		protected override void Dispose(bool disposing)
        {
            // Guards against a second dispose, which would call the activity and the control
            // again.
            if (mIsDisposed) return;

            mIsDisposed = true;

            if (disposing)
            {
                mBrowserWebView = null;

                (Context as MainActivity)?.DisableKeyboardAdjustment();
                Control?.RemoveJavascriptInterface(JavascriptInterfaceName);
            }

            base.Dispose(disposing);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> elementChangedEventArgs)
        {
            // Cleared first so a non-browser element never gets the custom client from
            // GetWebViewClient.
            mBrowserWebView = null;

            if (elementChangedEventArgs.OldElement != null)
            {
                Control?.RemoveJavascriptInterface(JavascriptInterfaceName);
            }

            // Without a browser element the base still runs, so it unhooks the old element.
            if (!(elementChangedEventArgs.NewElement is BrowserWebView browserWebView))
            {
                base.OnElementChanged(elementChangedEventArgs);
                return;
            }

            // Set before the base call because the base sets up the control and asks
            // GetWebViewClient, which reads this field.
            mBrowserWebView = browserWebView;

            base.OnElementChanged(elementChangedEventArgs);

            if (Control == null) return;

            if (browserWebView.EnableKeyboardAdjustment)
            {
                (Context as MainActivity)?.EnableKeyboardAdjustment();
            }

            Control.Settings.JavaScriptEnabled = true;

            // Pages call window.LandeRelJSInterface.closeWebView(); the name must match the one
            // removed on dispose.
            Control.AddJavascriptInterface(new LandeRelJsInterface(browserWebView), JavascriptInterfaceName);
        }

        protected override WebViewClient GetWebViewClient()
        {
            return mBrowserWebView == null ? null : new CustomizedWebViewClient(mBrowserWebView, this);
        }

        /// <summary>
        /// Java-visible object registered on the web view; it holds the element so the page's
        /// closeWebView call reaches it.
        /// </summary>
        private sealed class LandeRelJsInterface : Java.Lang.Object
        {
            private BrowserWebView mBrowserWebView;

            public LandeRelJsInterface(BrowserWebView browserWebView)
            {
                mBrowserWebView = browserWebView;
            }

            [Export("closeWebView")]
            [JavascriptInterface]
            public void CloseWebView()
            {
                // Android calls bridge methods on a background thread of the web view, so this
                // runs off the UI thread.
                mBrowserWebView.CloseWebView();
            }

            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);

                if (disposing)
                {
                    mBrowserWebView = null;
                }
            }
        }
    }
}
