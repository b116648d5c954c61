// Stand-in for Xamarin.Essentials.Browser, BrowserLaunchMode, Launcher and PhoneDialer (platform half): recorded in DesktopPlatform.Opened.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Opens web pages in the browser.
    /// </summary>
    public static class Browser
    {
        /// <summary>Opens the page in the system's preferred way.</summary>
        public static Task OpenAsync(string uri) => OpenAsync(uri, BrowserLaunchMode.SystemPreferred);

        /// <summary>Opens the page in an in-app or the external browser.</summary>
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            if (string.IsNullOrWhiteSpace(uri))
                throw new ArgumentNullException(nameof(uri), "Uri cannot be empty.");
            DesktopPlatform.Open(new Uri(uri).AbsoluteUri);
            return Task.CompletedTask;
        }
    }

    /// <summary>Where Browser opens a page.</summary>
    public enum BrowserLaunchMode
    {
        /// <summary>In the app (custom tabs).</summary>
        SystemPreferred = 0,
        /// <summary>In the external browser app.</summary>
        External = 1
    }

    /// <summary>
    /// Opens URIs (mailto:, https:, ...) in the app the phone has for them.
    /// </summary>
    public static class Launcher
    {
        /// <summary>Opens the URI if an app can handle it (any absolute URI here); returns whether it was opened.</summary>
        public static Task<bool> TryOpenAsync(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri))
                throw new ArgumentNullException(nameof(uri));
            DesktopPlatform.Open(new Uri(uri).OriginalString);
            return Task.FromResult(true);
        }
    }

    /// <summary>
    /// Opens the phone's dialer.
    /// </summary>
    public static class PhoneDialer
    {
        /// <summary>Opens the dialer with the number filled in.</summary>
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentNullException(nameof(number));
            DesktopPlatform.Open("tel:" + number);
        }
    }
}
