using System;
using System.Linq;
using Xamarin.Essentials;

namespace LandeRel.Common.Extensions
{
    /// <summary>
    /// Decides what a web view does with a link it is asked to load.
    /// </summary>
    public static class UrlExtensions
    {
        private static readonly string[] sWebViewSchemes = { "http", "https", "file", "about", "data", "javascript", "blob" };

        /// <summary>
        /// True for an absolute URL whose scheme a web view cannot load itself (it fails with an
        /// unsupported-scheme error), e.g. mailto:, tel:, sms: or geo:. The caller passes only the
        /// URL, not the tool's host, so the scheme is the rule: http(s) links stay in the web view,
        /// and tools meant for the system browser are opened there from the start
        /// (ToolType.Browser).
        /// </summary>
        public static bool ShouldOpenUri(this string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out var uri)
                && !sWebViewSchemes.Contains(uri.Scheme, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Hands the URL to the app registered for its scheme (mail, dialer, maps, ...); a URL no
        /// app handles is dropped.
        /// </summary>
        public static void OpenUri(this string url)
        {
            _ = Launcher.TryOpenAsync(url);
        }

        /// <summary>
        /// The URL itself when its path names a PDF document (ends in ".pdf", query and fragment
        /// ignored, e.g. ".../datasheet.pdf?v=2"); otherwise null.
        /// </summary>
        public static string GetPdfUrl(this string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out var uri)
                && uri.AbsolutePath.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) ? url : null;
        }
    }
}
