// Stand-in for the Android renderers of LandeRel.Droid/src/Renderers that jobs need: PdfViewRenderer, VideoViewRenderer,
// BrowserWebViewRenderer (they report the page they loaded) and CameraViewRenderer (captures an image file the user names);
// also Forms' own WebViewRenderer (loads as BrowserWebView's) and ScrollViewRenderer (scrolls where asked).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LandeRel.Calculators;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Services;
using LandeRel.Common.Views;
using Xamarin.Forms;

namespace LandeRel.Host
{
    /// <summary>
    /// Creates a renderer stand-in for each PdfView, VideoView, BrowserWebView, WebView, CameraView and ScrollView the screen shows, as the
    /// platform creates renderers for the views of a page it shows.
    /// </summary>
    public sealed class Renderers
    {
        readonly ConditionalWeakTable<Element, string> mAttached = new ConditionalWeakTable<Element, string>();   // view -> what it loaded

        /// <summary>Asks the user for the image file the camera captures (null or "" = nothing captured).</summary>
        public Func<string> ChooseCameraFile { get; set; }

        /// <summary>Every page a web view loaded, in order ("pdf ...", "video ...", "web ...").</summary>
        public List<string> Loaded { get; } = new List<string>();

        internal void AttachAll(Element root)
        {
            foreach (var e in Descendants(root))
                if (!mAttached.TryGetValue(e, out _)) Attach(e);
        }

        static IEnumerable<Element> Descendants(Element root)
        {
            yield return root;
            foreach (var child in ((IElementController)root).LogicalChildren.Where(c => !(c is Page)))
                foreach (var e in Descendants(child)) yield return e;
        }

        /// <summary>What the view shows, for the text screen.</summary>
        internal string Describe(WebView view) => mAttached.TryGetValue(view, out var state) ? state : "(not loaded)";

        void Attach(Element e)
        {
            switch (e)
            {
                case PdfView pdf when pdf.Uri != null:
                    mAttached.Add(pdf, "loading " + pdf.Uri);
                    LoadPdf(pdf);
                    break;
                case VideoView video:
                    mAttached.Add(video, "");
                    LoadVideo(video);
                    video.PropertyChanged += (s, a) => { if (a.PropertyName == WebView.SourceProperty.PropertyName) LoadVideo(video); };
                    break;
                case WebView browser when !(browser is PdfView):   // BrowserWebView or Forms' plain WebView
                    mAttached.Add(browser, "");
                    LoadWeb(browser);
                    browser.PropertyChanged += (s, a) => { if (a.PropertyName == WebView.SourceProperty.PropertyName) LoadWeb(browser); };
                    break;
                case CameraView camera:
                    mAttached.Add(camera, "");
                    AttachCamera(camera);
                    break;
                case ScrollView scroll:
                    mAttached.Add(scroll, "");
                    scroll.ScrollToRequested += (sender, args) => Scroll(scroll, args);
                    break;
            }
        }

        void Report(WebView view, string what)
        {
            mAttached.AddOrUpdate(view, what);
            Loaded.Add(what);
            Console.WriteLine($"[{what.Split(' ')[0]}] {what.Substring(what.IndexOf(' ') + 1)}");
        }

        static string Url(WebViewSource source) => source switch
        {
            UrlWebViewSource u => u.Url,
            HtmlWebViewSource h => "(html " + h.Html?.Length + " chars)",
            _ => null
        };

        /// <summary>As PdfViewRenderer: a remote PDF is downloaded to Temp/temp.pdf, then shown; a local one is shown.</summary>
        void LoadPdf(PdfView pdf)
        {
            if (!pdf.Uri.StartsWith("http"))
            {
                Report(pdf, "pdf loaded " + pdf.Uri);
                pdf.SendNavigated(null);
                return;
            }
            pdf.SendNavigating(null);
            App.Current.Services.GetService<IApiServices>().DownloadItemAsync(pdf.Uri, new System.Threading.CancellationTokenSource(), args =>
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (args.Cancelled || args.HasError)
                    {
                        Report(pdf, "pdf failed " + pdf.Uri);
                        pdf.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, null, pdf.Uri, WebNavigationResult.Failure));
                        return;
                    }
                    var path = App.Current.Services.GetService<ILocalStorage>().Save(Path.Combine("Temp", "temp.pdf"), args.Content);
                    Report(pdf, $"pdf loaded {pdf.Uri} ({args.Content.Length} bytes, saved to {path})");
                    pdf.SendNavigated(null);
                }));
        }

        /// <summary>As VideoViewRenderer: tells the view its page loaded (the phone does so after every page load).</summary>
        void LoadVideo(VideoView video)
        {
            var url = Url(video.Source);
            if (url == null) return;
            Report(video, "video loaded " + url);
            video.OnVideoLoaded?.Invoke();
        }

        /// <summary>
        /// As a web view: raises Navigating, loads the page (only pages on this machine can be reached) and raises Navigated
        /// with the result; a BrowserWebView's title is the page's &lt;title&gt;.
        /// </summary>
        async void LoadWeb(WebView browser)
        {
            var source = browser.Source;
            var url = Url(source);
            if (url == null) return;
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
            browser.SendNavigating(navigating);
            if (navigating.Cancel) return;
            var result = WebNavigationResult.Failure;
            string title = null;
            if (source is HtmlWebViewSource) result = WebNavigationResult.Success;
            else if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.IsLoopback)
            {
                try
                {
                    using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
                    var html = await http.GetStringAsync(uri);
                    title = Regex.Match(html, "<title>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase).Groups[1].Value.Trim();
                    result = WebNavigationResult.Success;
                }
                catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException) { }
            }
            if (browser is BrowserWebView titled) titled.Title = title;
            Report(browser, $"web {(result == WebNavigationResult.Success ? "loaded" : "failed")} {url}{(string.IsNullOrEmpty(title) ? "" : $" \"{title}\"")}");
            browser.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, result));
        }

        /// <summary>As ScrollViewRenderer: scrolls to the position (an element's, or the one given) and reports the scroll finished.</summary>
        static void Scroll(ScrollView scroll, ScrollToRequestedEventArgs args)
        {
            var to = args.Mode == ScrollToMode.Element ? scroll.GetScrollPositionForElement((VisualElement)args.Element, args.Position) : new Point(args.ScrollX, args.ScrollY);
            ((IScrollViewController)scroll).SetScrolledPosition(to.X, to.Y);
            ((IScrollViewController)scroll).SendScrollFinished();
        }

        /// <summary>
        /// As CameraViewRenderer: this machine's camera has no flash; TakePhotoCommand captures the image file the user
        /// names (MediaCapturing, then MediaCaptured with its bytes); ChangeFlashModeCommand leaves the flash off.
        /// </summary>
        void AttachCamera(CameraView camera)
        {
            camera.FlashAvailable = false;
            camera.FlashMode = CameraFlashMode.Off;
            camera.TakePhotoCommand = new Command(() =>
            {
                var file = ChooseCameraFile?.Invoke();
                if (string.IsNullOrWhiteSpace(file))
                {
                    Console.WriteLine("[camera] nothing captured");
                    return;
                }
                var bytes = File.ReadAllBytes(file.Trim());
                Console.WriteLine($"[camera] captured {file.Trim()} ({bytes.Length} bytes)");
                camera.RaiseMediaCapturing();
                camera.RaiseMediaCaptured(new MediaCapturedEventArgs(bytes));
            });
            camera.ChangeFlashModeCommand = new Command(() => camera.FlashMode = CameraFlashMode.Off);
        }
    }
}
