/*
 * Result carrying SettingsJson; the parameterless constructor, used for error results, leaves Data
 * null.
 */
using LandeRel.Common.Models.MobileAppsApi;

namespace LandeRel.Common.Models
{
    public class MarketOnlineSettingsResult : BaseResult<MarketOnlineSettingsResult>
    {
        public MarketOnlineSettingsResult()
        {
        }

        public MarketOnlineSettingsResult(SettingsJson settings)
        {
            Data = settings;
        }

        public SettingsJson Data { get; }
    }
}
