// Stand-in for Microsoft.AppCenter (AppCenter SDK core): AppCenter.Start, the one member LandeRel calls.
using System;
using System.Linq;

namespace Microsoft.AppCenter
{
    /// <summary>
    /// Starts the given App Center services; events reach Analytics only after it has been started here.
    /// </summary>
    public static class AppCenter
    {
        #region Properties

        /// <summary>
        /// True once <see cref="Start"/> has been called with an app secret.
        /// </summary>
        public static bool Configured { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Configures App Center with the app secret and starts the given services (e.g. typeof(Analytics)).
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            Configured = !string.IsNullOrEmpty(appSecret);
            if (!Configured)
                return;
            services = services ?? Type.EmptyTypes;
            if (services.Contains(typeof(Analytics.Analytics)))
                Analytics.Analytics.OnStarted();
            if (services.Contains(typeof(Crashes.Crashes)))
                Crashes.Crashes.OnStarted();
            Console.WriteLine($"[appcenter] started {string.Join(", ", services.Select(s => s?.Name))}");
        }

        #endregion
    }
}
