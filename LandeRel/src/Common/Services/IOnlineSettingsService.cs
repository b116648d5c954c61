/*
 * Provides online settings: a synchronous general result, plus asynchronous lookups by market code
 * of market settings and catalog market settings.
 */
using System.Threading.Tasks;
using LandeRel.Common.Models;
using PropertyChanged;

namespace LandeRel.Common.Services
{
    public interface IOnlineSettingsService
    {
        OnlineSettingsResult GetOnlineSettings();
        Task<MarketOnlineSettingsResult> GetOnlineSettingsAsync(string marketCode);
        Task<MarketOnlineSettingsResult> GetCatalogMarketSettingAsync(string marketCode);
    }
}
