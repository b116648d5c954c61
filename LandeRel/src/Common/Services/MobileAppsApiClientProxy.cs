/*
 * Wraps the real mobile apps API client and forwards every call to it unchanged, unless
 * AppSettings.IsMobileAppsApiBroken is set. In that case each method throws ApplicationException
 * instead of calling the real client. The throw is synchronous, at the call, rather than a faulted
 * task, because these methods are not async. OnlineSettingsService calls these methods inside a
 * try block, so there the forced failure becomes a generic error result.
 */
using System;
using System.Threading.Tasks;
using LandeRel.Common.Models.MobileAppsApi;

namespace LandeRel.Common.Services
{
    public class MobileAppsApiClientProxy : IMobileAppsApiClient
    {
        private const string ErrorMessage = "IMobileAppsApiClient is configured to be broken in Debug mode";

        private readonly IMobileAppsApiClient mRealMobileAppsApiClient;

        public MobileAppsApiClientProxy(IMobileAppsApiClient mobileAppsApiClient)
        {
            mRealMobileAppsApiClient = mobileAppsApiClient;
        }
        public Task<SettingsJson> GetAppSettings(long settingsVersion)
        {
            if(AppSettings.IsMobileAppsApiBroken)
                throw new ApplicationException(ErrorMessage);
            return mRealMobileAppsApiClient.GetAppSettings(settingsVersion);
        }

        public Task<SettingsJson> GetAppSettings(long settingsVersion, string marketCode)
        {
            if(AppSettings.IsMobileAppsApiBroken)
                throw new ApplicationException(ErrorMessage);
            return mRealMobileAppsApiClient.GetAppSettings(settingsVersion, marketCode);
        }

        public Task<SettingsJson> GetCatalogMarketSetting(long settingsVersion, string marketCode)
        {
            if(AppSettings.IsMobileAppsApiBroken)
                throw new ApplicationException(ErrorMessage);
            return mRealMobileAppsApiClient.GetCatalogMarketSetting(settingsVersion, marketCode);
        }
    }
}
