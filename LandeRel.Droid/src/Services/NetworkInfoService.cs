/*
 * Decides whether the device has a connection fast enough for the caller. Any connection profile
 * other than cellular reported by Xamarin.Essentials counts as fast at once. Otherwise the active
 * Android network info is checked: Wi-Fi counts as fast, and a mobile link is judged by its radio
 * technology.
 */
using System.Linq;
using Android.Content;
using Android.Net;
using Android.Telephony;
using Xamarin.Essentials;

namespace LandeRel.Droid.Services
{
    using LandeRel.Common.Services;

    public class NetworkInfoService : INetworkInfoService
    {
        private readonly Context mContext;

        public NetworkInfoService(Context context) 
        { 
            mContext = context; 
        }

        private NetworkInfo GetNetworkInfo()
        {
            var connectivityManager = (ConnectivityManager)mContext.GetSystemService(Context.ConnectivityService);
            return connectivityManager.ActiveNetworkInfo;
        }

        public bool IsConnectedFast()
        {
            // Unknown and Bluetooth profiles also pass this filter, so they count as fast too.
            var connectionProfile = Connectivity.ConnectionProfiles.Where(profile => profile != Xamarin.Essentials.ConnectionProfile.Cellular);

            if (connectionProfile.Any())
            {
                return true;
            }

            var networkInfo = GetNetworkInfo();
            // No active network, or one that is not connected, is treated as slow.
            if (networkInfo == null || networkInfo.IsConnected == false)
            {
                return false;
            }

            if (networkInfo.Type == ConnectivityType.Wifi)
            {
                return true;
            }

            if (networkInfo.Type == ConnectivityType.Mobile)
            {
                var telephonyManager = TelephonyManager.FromContext(mContext);

                // The listed 2G and 3G technologies and an unknown type count as slow; any other
                // type, such as LTE, counts as fast.
                switch (telephonyManager.NetworkType)
                {
                    case NetworkType.Cdma: 
                    case NetworkType.Edge:
                    case NetworkType.Gprs:
                    case NetworkType.Umts:
                    case NetworkType.Iden: 
                    case NetworkType.OneXrtt:
                    case NetworkType.Evdo0:
                    case NetworkType.EvdoA:
                    case NetworkType.EvdoB:
                    case NetworkType.Ehrpd:
                    case NetworkType.Hsdpa:
                    case NetworkType.Hsupa:
                    case NetworkType.Hspa: 
                    case NetworkType.Unknown: 
                        return false;
                    default:
                        return true;
                }
            }

            // Active network types other than Wi-Fi and mobile end here and count as slow.
            return false;
        }
    }
}
