// Stand-in for the platform (Android) half of Xamarin.Essentials 1.8.1: what the phone provides, as hooks for the host and tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The desktop "phone" behind this Xamarin.Essentials: its data folder, network, display, main thread and
    /// the record of everything the app asked it to open.
    /// </summary>
    public static class DesktopPlatform
    {
        #region Fields

        private static string sDataDirectory = Path.GetFullPath(Environment.GetEnvironmentVariable("LANDEREL_DATA") ?? "landerel-data");
        private static Action<Action> sMainThreadInvoker;

        #endregion

        #region Properties

        /// <summary>
        /// Root of the app's storage: FileSystem.AppDataDirectory ("files") and the preferences file.
        /// Defaults to the env var LANDEREL_DATA, else ./landerel-data.
        /// </summary>
        public static string DataDirectory
        {
            get => sDataDirectory;
            set => sDataDirectory = Path.GetFullPath(value);
        }

        /// <summary>
        /// Every URL, mail, dial or settings request the app asked the phone to open, in order (lock the list to read it from another thread).
        /// </summary>
        public static List<string> Opened { get; } = new List<string>();

        /// <summary>
        /// Posts an action to the UI thread; the thread that sets it counts as the main thread. Null (the default): everything runs inline
        /// and every thread counts as the main thread.
        /// </summary>
        public static Action<Action> MainThreadInvoker
        {
            get => sMainThreadInvoker;
            set
            {
                sMainThreadInvoker = value;
                MainThreadId = Environment.CurrentManagedThreadId;
            }
        }

        internal static int MainThreadId { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Switches the network: updates Connectivity.NetworkAccess (and ConnectionProfiles: WiFi, none without network) and raises
        /// Connectivity.ConnectivityChanged on the main thread when that changed anything.
        /// </summary>
        public static void SetNetworkAccess(NetworkAccess access) =>
            Connectivity.Change(access, access == NetworkAccess.None ? new ConnectionProfile[0] : new[] { ConnectionProfile.WiFi });

        /// <summary>
        /// Changes the main display (e.g. turns the phone) and raises DeviceDisplay.MainDisplayInfoChanged on the main thread when it changed.
        /// </summary>
        public static void SetMainDisplayInfo(DisplayInfo displayInfo) => DeviceDisplay.Change(displayInfo);

        internal static void Open(string what)
        {
            lock (Opened)
                Opened.Add(what);
            Console.WriteLine("[opened] " + what);
        }

        internal static string CreatedDirectory(string name) => Directory.CreateDirectory(Path.Combine(DataDirectory, name)).FullName;

        #endregion
    }
}
