/*
 * Fetches app-wide and per-market settings from the mobile apps API and wraps them in result
 * objects. Each method has three outcomes. It returns null when there is no internet access, so no
 * request is made. It returns a GenericError result when the response is null or any exception
 * occurs. Otherwise it returns a result wrapping the settings. The settings version sent is always
 * 0.
 */
using System;
using System.Threading.Tasks;
using LandeRel.Common.Models;

namespace LandeRel.Common.Services
{
    public class OnlineSettingsService : IOnlineSettingsService
    {
        private readonly IApiServices mApiServices;

        public OnlineSettingsService(IApiServices apiServices)
        {
            mApiServices = apiServices;
        }

        /// <summary>
        /// Blocks the calling thread on .Result until the request finishes. A failure arrives as an
        /// AggregateException, which the catch below also turns into a generic error.
        /// </summary>
        public OnlineSettingsResult GetOnlineSettings()
        {
            try
            {
                if (!mApiServices.IsNetworkAccessInternet)
                {
                    // Null here means "offline", which is different from the error result returned
                    // for a failed request. Callers must check for null before reading the result.
                    return null;
                }

                var settings = mApiServices.GetMobileAppsApiClient()
                                            .GetAppSettings(
                                                0
                                                ).Result;
                if (settings == null)
                {
                    return BaseResult<OnlineSettingsResult>.GenericError();
                }
                return new OnlineSettingsResult(settings);
            }
            catch (Exception)
            {
                //handle any errors
                return BaseResult<OnlineSettingsResult>.GenericError();
            }
        }


        public async Task<MarketOnlineSettingsResult> GetOnlineSettingsAsync(string marketCode)
        {
            try
            {
                if (!mApiServices.IsNetworkAccessInternet)
                {
                    return null;
                }

                var settings = await mApiServices.GetMobileAppsApiClient()
                                            .GetAppSettings(
                                                0, 
                                                marketCode
                                                );
                if (settings == null)
                {
                    return BaseResult<MarketOnlineSettingsResult>.GenericError();
                }
                return new MarketOnlineSettingsResult(settings);
            }
            catch (Exception)
            {
                //handle any errors
                return BaseResult<MarketOnlineSettingsResult>.GenericError();
            }
        }

        /// <summary>
        /// Works like GetOnlineSettingsAsync but calls the catalog market settings endpoint. It
        /// returns the same MarketOnlineSettingsResult type.
        /// </summary>
        public async Task<MarketOnlineSettingsResult> GetCatalogMarketSettingAsync(string marketCode)
        {
            try
            {
                if (!mApiServices.IsNetworkAccessInternet)
                {
                    return null;
                }

                var settings = await mApiServices.GetMobileAppsApiClient()
                                            .GetCatalogMarketSetting(
                                                0,
                                                marketCode
                                                );
                if (settings == null)
                {
                    return BaseResult<MarketOnlineSettingsResult>.GenericError();
                }
                return new MarketOnlineSettingsResult(settings);
            }
            catch (Exception)
            {
                //handle any errors
                return BaseResult<MarketOnlineSettingsResult>.GenericError();
            }
        }
    }
}
