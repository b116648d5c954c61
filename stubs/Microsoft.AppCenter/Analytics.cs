// Stand-in for Microsoft.AppCenter.Analytics: Analytics.TrackEvent keeps and prints each event instead of sending it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Analytics
{
    /// <summary>
    /// The App Center analytics service; events tracked before it is started through AppCenter.Start are dropped.
    /// </summary>
    public static class Analytics
    {
        #region Fields

        private static bool sStarted;

        #endregion

        #region Properties

        /// <summary>
        /// Every event tracked while started (lock the list to read it while events may still arrive).
        /// </summary>
        public static List<(string Name, IDictionary<string, string> Properties)> TrackedEvents { get; } = new List<(string, IDictionary<string, string>)>();

        #endregion

        #region Methods

        /// <summary>
        /// Tracks a named event with optional properties.
        /// </summary>
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            var text = $"{name} {string.Join(", ", (properties ?? new Dictionary<string, string>()).Select(p => p.Key + "=" + p.Value))}";
            if (!sStarted || string.IsNullOrEmpty(name))
            {
                Console.WriteLine($"[analytics] dropped (not started): {text}");
                return;
            }
            lock (TrackedEvents)
                TrackedEvents.Add((name, properties == null ? null : new Dictionary<string, string>(properties)));
            Console.WriteLine($"[analytics] {text}");
        }

        internal static void OnStarted() => sStarted = true;

        #endregion
    }
}
