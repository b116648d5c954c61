// Stand-in for Microsoft.AppCenter.Crashes: the service type LandeRel passes to AppCenter.Start (typeof(Crashes)).
using System;

namespace Microsoft.AppCenter.Crashes
{
    /// <summary>
    /// The App Center crash reporting service: unhandled exceptions are printed once it is started.
    /// </summary>
    public static class Crashes
    {
        private static bool sStarted;

        internal static void OnStarted()
        {
            if (sStarted)
                return;
            sStarted = true;
            AppDomain.CurrentDomain.UnhandledException += (s, e) => Console.WriteLine($"[crashes] {e.ExceptionObject}");
        }
    }
}
