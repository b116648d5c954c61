/*
 * Tracks the device's network access through Xamarin.Essentials, relays its change events and
 * offers a synchronous reachability probe for the catalog. The current access is kept in a static
 * field, so all instances and the static probe share it. Each constructor resets that field from
 * Connectivity.NetworkAccess and subscribes to platform changes.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Essentials;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Extensions;

namespace LandeRel.Common.Services
{
	public class ConnectivityProvider : IConnectivityProvider
	{
        private static NetworkAccess sCurrentNetworkAccess;
        
        public ConnectivityProvider()
        {
            sCurrentNetworkAccess = Connectivity.NetworkAccess;
            Connectivity.ConnectivityChanged += OnConnectivityChanged;
        }

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public NetworkAccess NetworkAccess => sCurrentNetworkAccess;

        void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Updated before listeners are notified, so a handler that reads NetworkAccess already
            // sees the new value.
            sCurrentNetworkAccess = e.NetworkAccess;
            ConnectivityChanged?.Invoke(sender, e);
        }

        public static bool IsCatalogReachable()
        {
            return IsUrlReachable(OnlineSettingsManager.GetCatalogBaseUrl());
        }

        /// <summary>
        /// Returns false without sending a request unless access is Internet. Otherwise it sends a
        /// GET and blocks until the response arrives or the 2-second timeout expires. Any
        /// exception, including the timeout, yields false, and only a success status yields true.
        /// </summary>
        internal static bool IsUrlReachable(string requestUrl)
        {
            try
            {
                if (sCurrentNetworkAccess != NetworkAccess.Internet)
                {
                    return false;
                }
                
                using (var httpClient = ApiServices.GetHttpClient(requestUrl))
                {
                    httpClient.Timeout = TimeSpan.FromMilliseconds(2000);
                    var httpResponseMessage = httpClient.GetAsync(requestUrl).Result;
                    return httpResponseMessage.IsSuccessStatusCode;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
