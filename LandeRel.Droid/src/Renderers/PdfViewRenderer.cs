/*
 * Shows PDFs inside a web view through the bundled pdf.js viewer page. Local paths are passed
 * straight to the viewer as its file parameter. Remote addresses are first downloaded through the
 * API service and saved to Temp/temp.pdf in local storage, then opened from that path. A small web
 * client reports page start and finish to the element as navigation events.
 */
using System;
using System.IO;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Webkit;
using LandeRel.Common.Services;
using LandeRel.Common.Views;
using LandeRel.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using WebView = Xamarin.Forms.WebView;

[assembly: ExportRenderer(typeof(PdfView), typeof(PdfViewRenderer))]
namespace LandeRel.Droid.Renderers
{
    public class PdfViewRenderer : WebViewRenderer
    {
        public PdfViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement == null)
            {
                return;
            }

            if (!(e.NewElement is PdfView pdfView))
            {
                return;
            }

            // File access is on so the viewer can read the local PDF, while universal access from
            // file URLs stays off.
            Control.Settings.AllowUniversalAccessFromFileURLs = false;
            Control.Settings.AllowFileAccess = true;
            Control.Settings.AllowFileAccessFromFileURLs = true;
            Control.Settings.BuiltInZoomControls = true;
            Control.Settings.DisplayZoomControls = false;

            Control.SetWebViewClient(new PdfWebViewClient(pdfView));

            // StartsWith matches both http and https addresses.
            if (pdfView.Uri.StartsWith("http"))
            {
                // Navigating is raised before the download starts. Cancelled or failed downloads
                // end with a failed navigation and no page load.
                pdfView.SendNavigating(null);

                var apiService = App.Current.Services.GetService<IApiServices>();

                apiService.DownloadItemAsync(pdfView.Uri, new System.Threading.CancellationTokenSource(), asyncDownloadCompletedEventArgs =>
                {
                    if (asyncDownloadCompletedEventArgs.Cancelled || asyncDownloadCompletedEventArgs.HasError)
                    {
                        pdfView.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, null, pdfView.Uri, WebNavigationResult.Failure));

                        return;
                    }

                    var localStorage = App.Current.Services.GetService<ILocalStorage>();
                    // Every download is saved to the same relative path, so a new PDF replaces the
                    // previous one.
                    var filePath = localStorage.Save(System.IO.Path.Combine("Temp", "temp.pdf"), asyncDownloadCompletedEventArgs.Content);

                    // The path is escaped so it survives as a single value of the viewer's file
                    // query parameter.
                    Control.LoadUrl($"file:///android_asset/pdfjs/web/viewer.html?file={System.Uri.EscapeDataString(filePath)}");
                });
            }
            else
            {
                Control.LoadUrl($@"file:///android_asset/pdfjs/web/viewer.html?file={System.Uri.EscapeDataString(pdfView.Uri)}");
            }
        }

        /// <summary>
        /// Replaces the default client, so page start and finish are only forwarded as navigation
        /// events with null arguments.
        /// </summary>
        private sealed class PdfWebViewClient : WebViewClient
        {
            private readonly PdfView mPdfView;

            public PdfWebViewClient(PdfView pdfView)
            {
                mPdfView = pdfView;
            }

            public PdfWebViewClient(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public override void OnPageStarted(Android.Webkit.WebView view, string url, Bitmap favicon)
            {
                mPdfView.SendNavigating(null);
            }

            public override void OnPageFinished(Android.Webkit.WebView view, string url)
            {
                mPdfView.SendNavigated(null);
            }
        }
    }
}
