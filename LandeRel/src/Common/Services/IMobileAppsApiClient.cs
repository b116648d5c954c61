using System.Threading.Tasks;
using LandeRel.Common.Models.MobileAppsApi;
using Refit;

namespace LandeRel.Common.Services
{
    /// <summary>
    /// Refit client for app settings; settingsVersion is a long path segment of every route.
    /// </summary>
    public interface IMobileAppsApiClient
    {
        /// <summary>
        /// Gets the application settings.
        /// </summary>
        /// <param name="settingsVersion">The settings version.</param>
        /// <returns></returns>
        [Get("/settings/{settingsVersion}")]
        Task<SettingsJson> GetAppSettings(long settingsVersion);

        /// <summary>
        /// Gets the application settings.
        /// </summary>
        /// <param name="settingsVersion">The settings version.</param>
        /// <param name="marketCode">The market code.</param>
        /// <returns></returns>
        [Get("/settings/{settingsVersion}/{marketCode}")]
        Task<SettingsJson> GetAppSettings(long settingsVersion, string marketCode);

        /// <summary>
        /// Gets the catalog marketsetting.
        /// </summary>
        /// <param name="settingsVersion">The settings version.</param>
        /// <param name="marketCode">The market code.</param>
        /// <returns></returns>
        [Get("/settings/{settingsVersion}/catalogsettings/{marketCode}")]
        Task<SettingsJson> GetCatalogMarketSetting(long settingsVersion, string marketCode);
    }
}
