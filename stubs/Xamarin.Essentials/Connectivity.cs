// Stand-in for Xamarin.Essentials.Connectivity (platform half), ConnectivityChangedEventArgs, NetworkAccess and ConnectionProfile.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The phone's network state; DesktopPlatform.SetNetworkAccess changes it.
    /// </summary>
    public static class Connectivity
    {
        private static NetworkAccess sNetworkAccess = NetworkAccess.Internet;
        private static ConnectionProfile[] sProfiles = { ConnectionProfile.WiFi };

        /// <summary>The current network access (Internet unless changed).</summary>
        public static NetworkAccess NetworkAccess => sNetworkAccess;

        /// <summary>The active connection types (WiFi unless changed).</summary>
        public static IEnumerable<ConnectionProfile> ConnectionProfiles => sProfiles;

        /// <summary>Raised on the main thread when the network access or the profiles change.</summary>
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        internal static void Change(NetworkAccess access, ConnectionProfile[] profiles)
        {
            if (access == sNetworkAccess && profiles.SequenceEqual(sProfiles))
                return;
            sNetworkAccess = access;
            sProfiles = profiles;
            var e = new ConnectivityChangedEventArgs(access);
            MainThread.BeginInvokeOnMainThread(() => ConnectivityChanged?.Invoke(null, e));
        }
    }

    /// <summary>
    /// The network state after a change.
    /// </summary>
    public class ConnectivityChangedEventArgs : EventArgs
    {
        /// <summary>Creates the arguments.</summary>
        public ConnectivityChangedEventArgs(NetworkAccess access) => NetworkAccess = access;

        /// <summary>The new network access.</summary>
        public NetworkAccess NetworkAccess { get; }
    }

    /// <summary>How far the network reaches.</summary>
    public enum NetworkAccess
    {
        /// <summary>No network.</summary>
        None = 1,
        /// <summary>Internet.</summary>
        Internet = 4
    }

    /// <summary>A type of connection.</summary>
    public enum ConnectionProfile
    {
        /// <summary>Mobile data.</summary>
        Cellular = 2,
        /// <summary>WiFi.</summary>
        WiFi = 4
    }
}
