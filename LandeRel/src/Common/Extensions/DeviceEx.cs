using System;
using Xamarin.Forms;

namespace LandeRel.Common.Extensions
{
    /// <summary>
    /// Main-thread helpers.
    /// </summary>
    public static class DeviceEx
    {
        /// <summary>
        /// Queues the action on the main thread; without a Forms platform (unit tests) it runs at
        /// once on the calling thread.
        /// </summary>
        public static void BeginInvokeOnMainThreadTestSafe(Action action)
        {
            try
            {
                Device.BeginInvokeOnMainThread(action);
            }
            catch (InvalidOperationException)
            {
                action();
            }
        }
    }
}
