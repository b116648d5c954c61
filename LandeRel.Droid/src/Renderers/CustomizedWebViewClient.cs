/*
 * Web client for the browser view that intercepts links, prints solution PDFs and keeps the
 * element's title and navigation events current. Each link is checked in a fixed order. External
 * links go to the system and PDF links open a PDF page. Solution PDF links are loaded in a
 * separate web view and sent to the print service once loaded. Catalog article pages run the
 * element's open-article command, and anything else loads normally. Page finish and main-frame
 * errors refresh the element's title.
 */
using System;
using System.IO;
using AndroidX.Collection;
using Android.Content;
using Android.OS;
using Android.Print;
using Android.Webkit;
using Android.Widget;
using LandeRel.Calculators;
using LandeRel.Common.Extensions;
using LandeRel.Search.Product;
using LandeRel.Droid.Renderers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using WebView = Android.Webkit.WebView;

namespace LandeRel.Droid.Renderers
{
    public sealed class CustomizedWebViewClient : FormsWebViewClient
    {
        private BrowserWebView mBrowserWebView;
        private BrowserWebViewRenderer mBrowserWebViewRenderer;

        public CustomizedWebViewClient(BrowserWebView browserWebView, BrowserWebViewRenderer browserWebViewRenderer) : base(browserWebViewRenderer)
        {
            browserWebViewRenderer = browserWebViewRenderer ?? throw new ArgumentNullException(nameof(browserWebViewRenderer));

            mBrowserWebView = browserWebView;
            mBrowserWebViewRenderer = browserWebViewRenderer;
        }
		public CustomizedWebViewClient(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

        // https://developer.android.com/reference/android/webkit/WebViewClient#shouldOverrideUrlLoading(android.webkit.WebView,%20android.webkit.WebResourceRequest)
#pragma warning disable CS0618 // Method shouldOverrideUrlLoading(WebView, String) is no longer use.
        [Obsolete("ShouldOverrideUrlLoading(view,url) is obsolete as of version 4.0.0. This method was deprecated in API level 24.")]
        public override bool ShouldOverrideUrlLoading(WebView webView, string url)
        {
            return CheckUrlLoading(webView, url);
        }
#pragma warning restore CS0618

        public override bool ShouldOverrideUrlLoading(WebView webView, IWebResourceRequest webResourceRequest)
        {
            // Both overloads share CheckUrlLoading, so older and newer Android versions apply the
            // same rules.
            return CheckUrlLoading(webView, webResourceRequest?.Url?.ToString());
        }

        /// <summary>
        /// Returning true tells the WebView the link was handled and must not be loaded; false lets
        /// it load.
        /// </summary>
        private bool CheckUrlLoading(WebView webView, string url)
        {
            if (mBrowserWebView.OpenExternalLinks && url.ShouldOpenUri())
            {
                url.OpenUri();

                return true;
            }

            // GetPdfUrl yields a non-empty value only for links it recognizes. That value is
            // passed twice to PdfDocumentPage.
            var pdfUrl = url.GetPdfUrl();

            if (!string.IsNullOrEmpty(pdfUrl))
            {
                mBrowserWebView.Navigation.PushAsync(new PdfDocumentPage(pdfUrl, pdfUrl));

                return true;
            }
            if (url.Contains("templateId=SolutionPdf"))
            {
                var printManager = (PrintManager)webView.Context.GetSystemService(Context.PrintService);

                // Without a print service the link falls through to a normal load.
                if (printManager == null) return false;

                OnWebViewNavigating(url);

                // A separate WebView loads the link so the visible page stays where it is. Its
                // client calls back once that page has finished loading. Only then is the PDF
                // printed, the title refreshed and a successful navigation reported.
                var printWebView = new WebView(webView.Context);

                printWebView.Settings.SetAppCacheEnabled(true);
                printWebView.Settings.JavaScriptEnabled = true;
                printWebView.Settings.AllowFileAccess = true;
                printWebView.Settings.AllowFileAccessFromFileURLs = true;
                printWebView.LoadUrl(url);
                printWebView.SetWebViewClient(new BaseWebViewClient(() =>
                {
                    CreatePdf(printWebView, url);
                    UpdateBrowserTitle(webView);
                    OnWebViewNavigated(webView, true);
                }));

                return true;
            }
            if (url.Contains("catalog.weltavia") && url.EndsWith(".html"))
            {
                // The file name without extension becomes the article id; for example,
                // .../ABC123.html gives ABC123.
                var uniqueId = Path.GetFileNameWithoutExtension(url);

                mBrowserWebView.OpenArticleCommand.Execute(uniqueId);

                return true;
            }

            return false;
        }

        private static void EvaluateJavascript(WebView webView, string script)
        {
            // Devices before KitKat lack EvaluateJavascript, so the script is run as a javascript:
            // URL instead.
            if(Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
            {
                webView.EvaluateJavascript(script, null);
            }
            else
            {
                webView.LoadUrl(script);
            }
        }
        /// <summary>
        /// Prints the loaded page as an ISO A4 document named after the link's fileName query
        /// value, which is empty when the link has none.
        /// </summary>
        private static void CreatePdf(WebView printWebView, string url)
        {
            var printManager = (PrintManager)printWebView.Context.GetSystemService(Context.PrintService);
            var fileName = GetQueryParameter(url, "fileName");
            var printAdapter = printWebView.CreatePrintDocumentAdapter(fileName);
            var printAttributes = new Android.Print.PrintAttributes.Builder();

            printAttributes.SetMediaSize(PrintAttributes.MediaSize.IsoA4);

            printManager.Print(fileName, printAdapter, printAttributes.Build());
        }

        /// <summary>
        /// Takes the text after the last '?' and, when it contains '#', keeps only the part after
        /// the first '#'. It splits that on '&amp;' and returns the value of the first item whose
        /// name matches the key, ignoring case. Example: for a?x=1&amp;FileName=Doc.pdf and key
        /// fileName, the items are x=1 and FileName=Doc.pdf, giving Doc.pdf. A missing key gives an
        /// empty string.
        /// </summary>
        private static string GetQueryParameter(string url, string key)
        {            
            var parameterValue = string.Empty;
            var parts = url.Split('?');
            
            if (parts.Length == 0)
            {
                return parameterValue;
            }

            var parameters = parts[parts.Length - 1];

            var hashParts = parameters.Split('#');

            if (hashParts.Length > 1)
            {
                parameters = hashParts[1];
            }

            var items = parameters.Split('&');

            foreach (var item in items)
            {
                if (item.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase))
                {
                    var index = item.IndexOf('=');

                    parameterValue = item.Substring(index + 1);

                    break;
                }
            }

            return parameterValue;
        }

        public override void OnPageFinished(WebView webView, string url)
        {
            // Skips all work once the renderer has dropped its element, and for the bare asset
            // folder URL.
            if (mBrowserWebViewRenderer?.Element == null || url == "file:///android_asset/") return;

            if (url.Contains("templateId=Solutions"))
            {
                var printManager = (PrintManager)webView.Context.GetSystemService(Context.PrintService);

                // On Solutions pages without a print service, the PDF links are hidden when
                // offline. When online, they are marked with a web attribute instead.
                if (printManager == null)
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.None)
                    {
                        EvaluateJavascript(webView, "javascript:$('.a-pdf').hide();");
                    }
                    else
                    {
                        EvaluateJavascript(webView, $"javascript:$('.a-pdf').attr('web', true)");
                    }
                }
            }

            base.OnPageFinished(webView, url);

            UpdateBrowserTitle(webView);
        }

        public override void OnReceivedError(WebView webView, IWebResourceRequest request, WebResourceError error)
        {
			// Unsupported-scheme errors are ignored so custom-scheme links do not stop the page or
			// change the title, and so are errors of sub-resources such as images or scripts.
			if (error.ErrorCode.Equals(ClientError.UnsupportedScheme) || !request.IsForMainFrame)
			{
				return;
			}

			// Any exception from stopping is ignored so the base error handling and the title
			// refresh still run.
			try
			{
				webView.StopLoading();
			}
			catch (Exception)
			{
			}
			base.OnReceivedError(webView, request, error);

            UpdateBrowserTitle(webView);
        }

        private void OnWebViewNavigating(string url)
        {
            mBrowserWebView.SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, url));
        }

        private void OnWebViewNavigated(WebView webView, bool successful)
        {
            var result = successful ? WebNavigationResult.Success : WebNavigationResult.Failure;

            mBrowserWebView.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, null, webView.Url, result));
        }

        private void UpdateBrowserTitle(WebView webView)
        {
            var webViewTitle = webView.Title;
            // A blank title, or one equal to the URL, is shown as empty, so the address is never
            // displayed as a title.
            var title = string.IsNullOrWhiteSpace(webViewTitle) || webViewTitle.Equals(webView.Url) ? string.Empty : webViewTitle;

            mBrowserWebView.Title = title;
        }

        /// <summary>
        /// Drops the element and renderer references, so the null check in OnPageFinished stops
        /// later work.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                mBrowserWebView = null;
                mBrowserWebViewRenderer = null;
            }

            base.Dispose(disposing);
        }

		/// <summary>
		/// Minimal client for the separate print web view; it runs the callback after each finished
		/// page load.
		/// </summary>
		private sealed class BaseWebViewClient : WebViewClient
		{
			private readonly Action mOnPageLoaded;

			public BaseWebViewClient(Action onPageLoaded)
			{
				mOnPageLoaded = onPageLoaded;
			}

			public override void OnPageFinished(WebView view, string url)
			{
				base.OnPageFinished(view, url);

                mOnPageLoaded();
			}
		}
    }
}
