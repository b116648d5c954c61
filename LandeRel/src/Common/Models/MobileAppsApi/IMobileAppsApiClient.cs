/*
 * Refit interface that loads versioned settings JSON: app settings globally or for one market, and
 * a per-market catalog settings file.
 */
using System;
using System.Threading.Tasks;
using Refit;

namespace LandeRel.Common.Models.MobileAppsApi
{
    [Headers("Content-Type: application/json")]
    public interface IMobileAppsApiClient
    {
        [Get("/markets/app/settings/{settingsVersion}")]
        Task<SettingsJson> GetAppSettings(long settingsVersion);

        /// <summary>
        /// Overload picked when a market code is supplied; the version stays part of the route.
        /// </summary>
        [Get("/markets/{marketCode}/app/settings/{settingsVersion}")]
        Task<SettingsJson> GetAppSettings(long settingsVersion, string marketCode);

        [Get("/markets/{marketCode}/{settingsVersion}/settings.json")]
        Task<SettingsJson> GetCatalogMarketSetting(long settingsVersion, string marketCode);
    }
}
