// Stand-in for Xamarin.Essentials.MainThread (platform half): runs on DesktopPlatform.MainThreadInvoker's thread, inline by default.
using System;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Runs code on the UI thread.
    /// </summary>
    public static class MainThread
    {
        /// <summary>Whether the caller is on the UI thread.</summary>
        public static bool IsMainThread => DesktopPlatform.MainThreadInvoker == null || Environment.CurrentManagedThreadId == DesktopPlatform.MainThreadId;

        /// <summary>Runs the action on the UI thread: at once when already there, else queued.</summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread)
                action();
            else
                DesktopPlatform.MainThreadInvoker(action);
        }
    }
}
