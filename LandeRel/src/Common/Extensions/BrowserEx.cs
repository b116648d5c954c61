using System.Threading.Tasks;
using Xamarin.Essentials;

namespace LandeRel.Common.Extensions
{
    /// <summary>
    /// Opens links outside the app.
    /// </summary>
    public static class BrowserEx
    {
        /// <summary>
        /// Opens the URL in the system browser.
        /// </summary>
        public static Task OpenExternalAsync(this string url)
        {
            return Browser.OpenAsync(url, BrowserLaunchMode.External);
        }
    }
}
