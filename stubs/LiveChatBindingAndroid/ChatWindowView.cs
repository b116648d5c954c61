// Stand-in for LiveChatBindingAndroid.ChatWindowView of the LiveChat chat-window Android binding (not served): a
// full-screen WebView over the activity that opens the LiveChat chat page for the configured licence, group and visitor.
using System;
using System.Net.Http;
using System.Text.Json;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Java.Interop;
using LiveChatBindingAndroid.Models;
using AUri = Android.Net.Uri;

namespace LiveChatBindingAndroid
{
    /// <summary>
    /// The chat window: hidden until shown; Initialize loads the chat page named by the LiveChat mobile URL list.
    /// </summary>
    public class ChatWindowView : FrameLayout
    {
        /// <summary>
        /// What the hosting activity learns from the chat window.
        /// </summary>
        public interface IChatWindowEventsListener
        {
            void OnChatWindowVisibilityChanged(bool visible);

            void OnNewMessage(NewMessageModel message, bool windowVisible);

            /// <summary>
            /// The activity starts the picker for a result and passes the result back to OnActivityResult.
            /// </summary>
            void OnStartFilePickerActivity(Intent intent, int requestCode);

            /// <summary>
            /// A link that leaves the chat; true means the app handled it, false opens it in the app that views it.
            /// </summary>
            bool HandleUri(AUri uri);
        }

        private const string UrlListAddress = "https://cdn.livechatinc.com/app/mobile/urls.json";
        private const int FileUploadRequestCode = 21354;

        private readonly WebView mWebView;
        private ChatWindowConfiguration mConfiguration;
        private IChatWindowEventsListener mListener;
        private IValueCallback mFilePathCallback;

        public ChatWindowView(Context context) : base(context)
        {
            Visibility = ViewStates.Gone;
            mWebView = new WebView(context);
            mWebView.Settings.JavaScriptEnabled = true;
            mWebView.Settings.DomStorageEnabled = true;
            mWebView.SetWebViewClient(new ChatWebViewClient(this));
            mWebView.SetWebChromeClient(new ChatWebChromeClient(this));
            // The chat page posts its events to window.androidMobileWidget.postMessage(json).
            mWebView.AddJavascriptInterface(new ChatJsInterface(this), "androidMobileWidget");
            AddView(mWebView, new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        }

        /// <summary>
        /// Creates a chat window over the whole content area of the activity.
        /// </summary>
        public static ChatWindowView CreateAndAttachChatWindowInstance(Activity activity)
        {
            var contentView = activity.Window.DecorView.FindViewById<ViewGroup>(Android.Resource.Id.Content);
            var chatWindowView = new ChatWindowView(activity);
            contentView.AddView(chatWindowView, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            return chatWindowView;
        }

        public void SetUpWindow(ChatWindowConfiguration configuration) => mConfiguration = configuration;

        public void SetUpListener(IChatWindowEventsListener listener) => mListener = listener;

        /// <summary>
        /// Reads the chat URL template and loads the chat page; a failure is logged and leaves the window empty.
        /// </summary>
        public async void Initialize()
        {
            try
            {
                using var httpClient = new HttpClient();
                using var urlList = JsonDocument.Parse(await httpClient.GetStringAsync(UrlListAddress));
                mWebView.LoadUrl(mConfiguration.GetChatUrl(urlList.RootElement.GetProperty("chat_url").GetString()));
            }
            catch (Exception exception)
            {
                Log.Error(nameof(ChatWindowView), exception.ToString());
            }
        }

        public void ShowChatWindow() => SetChatWindowVisible(true);

        public void HideChatWindow() => SetChatWindowVisible(false);

        /// <summary>
        /// Hands a file picker result to the chat page; false when the result is not the picker's.
        /// </summary>
        public bool OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            if (requestCode != FileUploadRequestCode) return false;

            mFilePathCallback?.OnReceiveValue(WebChromeClient.FileChooserParams.ParseResult(resultCode, data));
            mFilePathCallback = null;
            return true;
        }

        private void SetChatWindowVisible(bool visible)
        {
            Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
            Post(() => mListener?.OnChatWindowVisibilityChanged(visible));
        }

        /// <summary>
        /// The chat's own hosts load in the window; other links go to the listener, else to the app that views them.
        /// </summary>
        private bool OverrideUrlLoading(WebView webView, AUri uri)
        {
            var host = uri.Host ?? string.Empty;
            if (uri.ToString() == webView.OriginalUrl || host.EndsWith("livechatinc.com", StringComparison.OrdinalIgnoreCase)
                || host.EndsWith("livechat.com", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (mListener?.HandleUri(uri) != true)
            {
                Context.StartActivity(new Intent(Intent.ActionView, uri));
            }

            return true;
        }

        private bool StartFilePicker(IValueCallback filePathCallback)
        {
            if (mListener == null) return false;

            // An unanswered earlier request is cancelled, as the page asks again.
            mFilePathCallback?.OnReceiveValue(null);
            mFilePathCallback = filePathCallback;
            var intent = new Intent(Intent.ActionGetContent).AddCategory(Intent.CategoryOpenable).SetType("*/*");
            mListener.OnStartFilePickerActivity(intent, FileUploadRequestCode);
            return true;
        }

        private sealed class ChatWebViewClient : WebViewClient
        {
            private readonly ChatWindowView mChatWindowView;

            public ChatWebViewClient(ChatWindowView chatWindowView)
            {
                mChatWindowView = chatWindowView;
            }

            public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
            {
                return mChatWindowView.OverrideUrlLoading(view, request.Url);
            }
        }

        private sealed class ChatWebChromeClient : WebChromeClient
        {
            private readonly ChatWindowView mChatWindowView;

            public ChatWebChromeClient(ChatWindowView chatWindowView)
            {
                mChatWindowView = chatWindowView;
            }

            public override bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams)
            {
                return mChatWindowView.StartFilePicker(filePathCallback);
            }
        }

        private sealed class ChatJsInterface : Java.Lang.Object
        {
            private readonly ChatWindowView mChatWindowView;

            public ChatJsInterface(ChatWindowView chatWindowView)
            {
                mChatWindowView = chatWindowView;
            }

            /// <summary>
            /// Runs on the WebView's script thread, so the view is changed through Post.
            /// </summary>
            [Export("postMessage")]
            [JavascriptInterface]
            public void PostMessage(string messageJson)
            {
                using var message = JsonDocument.Parse(messageJson);
                if (!message.RootElement.TryGetProperty("messageType", out var messageType)) return;

                switch (messageType.GetString())
                {
                    case "hideChatWindow":
                        mChatWindowView.Post(mChatWindowView.HideChatWindow);
                        break;
                    case "newMessage":
                        mChatWindowView.Post(() => mChatWindowView.mListener?.OnNewMessage(new NewMessageModel(), mChatWindowView.IsShown));
                        break;
                }
            }
        }
    }
}
