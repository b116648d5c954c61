/*
 * Result carrying SettingsJson, shaped like MarketOnlineSettingsResult; error results built
 * through the parameterless constructor have null Data.
 */
using LandeRel.Common.Models.MobileAppsApi;

namespace LandeRel.Common.Models
{
    public class OnlineSettingsResult : BaseResult<OnlineSettingsResult>
    {
        public OnlineSettingsResult()
        {
        }

        public OnlineSettingsResult(SettingsJson settings)
        {
            Data = settings;
        }

        public SettingsJson Data { get; }
    }
}
