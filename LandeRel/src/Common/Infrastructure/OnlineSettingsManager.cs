/*
 * Holds the settings from IOnlineSettingsService as parsed JSON objects and hands single values
 * out through typed accessors. The global set is loaded synchronously under sLock. Market and
 * catalog market settings are loaded asynchronously into two dictionaries, keyed by the current
 * market code. Every load passes through Parse, which turns the service result's bytes into a
 * JObject or into null. Only non-null objects are stored, so a failed load is retried on the next
 * call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using LandeRel.Common.Models;
using LandeRel.Common.Models.SparePartsApi;
using LandeRel.Common.Services;
using LandeRel.Resources;
using Newtonsoft.Json.Linq;

namespace LandeRel.Common.Infrastructure
{
    /// <summary>
    /// The settings the mobile-apps API serves (API addresses and keys, per-market links, tools,
    /// apps), read through IOnlineSettingsService. A loaded settings set is kept for the run (per
    /// market for market settings); one that could not be loaded is asked for again on the next
    /// use. An absent setting gives null, the API addresses "".
    /// </summary>
    public static class OnlineSettingsManager
    {
        /// <summary>
        /// Guards sSettings only; each market dictionary is locked on itself.
        /// </summary>
        private static readonly object sLock = new object();
        /// <summary>
        /// Null until a load succeeds; GetSettings calls the service again for as long as it stays
        /// null.
        /// </summary>
        private static JObject sSettings;
        /// <summary>
        /// Keyed by market code, so changing market loads that market's settings once and keeps the
        /// earlier market's entry.
        /// </summary>
        private static readonly Dictionary<string, JObject> sMarketSettings = new Dictionary<string, JObject>();
        /// <summary>
        /// Separate from sMarketSettings because it is filled by a different service call.
        /// </summary>
        private static readonly Dictionary<string, JObject> sCatalogMarketSettings = new Dictionary<string, JObject>();

        #region Global settings

        public static string GetCatalogBaseUrl() => GetSetting("CatalogBaseUrl") ?? string.Empty;

        public static string GetCatalogDataApiBaseUrl() => GetSetting("CatalogDataApiBaseUrl") ?? string.Empty;

        public static string GetCatalogServicesApiBaseUrl() => GetSetting("CatalogServicesApiBaseUrl") ?? string.Empty;

        public static string GetSparePartsApiUrl() => GetSetting("SparePartsApiUrl") ?? string.Empty;

        public static string GetImageRecognitionApiUrl() => GetSetting("ImageRecognitionApiUrl") ?? string.Empty;

        /// <summary>
        /// Unlike the API addresses, this has no fallback and is null when absent.
        /// </summary>
        public static string GetApiKey() => GetSetting("ApiKey");

        public static string GetImageRecognitionUserName() => GetSetting("ImageRecognitionUserName");

        public static string GetImageRecognitionPw() => GetSetting("ImageRecognitionPw");

        public static string GetImageRecognitionAppName() => GetSetting("ImageRecognitionAppName");

        /// <summary>
        /// Loads on a worker thread, so a caller may block on the result.
        /// </summary>
        public static Task<string> GetLiveChatSnippetAsync() => Task.Run(() => GetSetting("LiveChatSnippet"));

        /// <summary>
        /// The cast gives the lambda the declared element type, so Task.Run yields
        /// Task&lt;IEnumerable&lt;WeltaviaApp&gt;&gt;; a missing "Apps" key or failed load gives
        /// null, not an empty list.
        /// </summary>
        public static Task<IEnumerable<WeltaviaApp>> GetAppsAsync() =>
            Task.Run(() => (IEnumerable<WeltaviaApp>)GetSettings()?["Apps"]?.ToObject<List<WeltaviaApp>>());

        #endregion

        #region Market settings

        public static async Task<string> GetImprintUrlAsync() => (string)(await GetMarketSettingsAsync())?["ImprintUrl"];

        public static async Task<string> GetTermsOfUseUrlAsync() => (string)(await GetMarketSettingsAsync())?["TermsOfUseUrl"];

        public static async Task<string> GetDataProtectionUrlAsync() => (string)(await GetMarketSettingsAsync())?["DataProtectionUrl"];

        /// <summary>
        /// A missing "Tools" key gives null rather than an empty sequence.
        /// </summary>
        public static async Task<IEnumerable<ToolSettings>> GetToolSettingsAsync() =>
            (await GetMarketSettingsAsync())?["Tools"]?.ToObject<List<ToolSettings>>();

        /// <summary>
        /// Read from the catalog market settings, which are loaded and cached apart from the other
        /// market settings.
        /// </summary>
        public static async Task<string> GetExternalWebCatalogUrlAsync() =>
            (string)(await GetCatalogMarketSettingsAsync())?["ExternalWebCatalogUrl"];

        public static async Task<string> GetExternalWebCatalogDisplayNameAsync() =>
            (string)(await GetCatalogMarketSettingsAsync())?["ExternalWebCatalogDisplayName"];

        /// <summary>
        /// The web catalog page of a product ("{0}" in the setting takes the product number).
        /// </summary>
        public static async Task<string> GetCatalogUrlAsync(string productNumber)
        {
            var catalogUrl = (string)(await GetCatalogMarketSettingsAsync())?["CatalogUrl"];
            // For example, a setting "p/{0}" and product number "4711" give "p/4711"; a missing
            // setting returns null without formatting.
            return catalogUrl == null ? null : string.Format(catalogUrl, productNumber);
        }

        #endregion

        #region Loading

        /// <summary>
        /// Resolved from the container on each access instead of being stored, so this class always
        /// uses whatever is registered at that moment.
        /// </summary>
        private static IOnlineSettingsService OnlineSettingsService => App.Current.Services.GetService<IOnlineSettingsService>();

        private static string GetSetting(string key) => (string)GetSettings()?[key];

        private static JObject GetSettings()
        {
            // The synchronous service call runs inside the lock, so concurrent first callers wait
            // for one load instead of each starting their own.
            lock (sLock)
            {
                if (sSettings == null)
                {
                    var result = OnlineSettingsService.GetOnlineSettings();
                    // A non-empty error or missing data stores null, which keeps the next call
                    // retrying.
                    sSettings = Parse(result?.Error, result?.Data?.Data);
                }

                return sSettings;
            }
        }

        private static Task<JObject> GetMarketSettingsAsync() =>
            GetMarketSettingsAsync(sMarketSettings, marketCode => OnlineSettingsService.GetOnlineSettingsAsync(marketCode));

        private static Task<JObject> GetCatalogMarketSettingsAsync() =>
            GetMarketSettingsAsync(sCatalogMarketSettings, marketCode => OnlineSettingsService.GetCatalogMarketSettingAsync(marketCode));

        /// <summary>
        /// The market code is read once before awaiting, so the result is stored under the market
        /// it was loaded for even if the market changes meanwhile.
        /// </summary>
        private static async Task<JObject> GetMarketSettingsAsync(Dictionary<string, JObject> cache, Func<string, Task<MarketOnlineSettingsResult>> load)
        {
            var marketCode = MarketManager.CurrentMarketCode;
            // The lock covers only dictionary access, not the load; two callers that miss at once
            // both load, and the later write wins.
            lock (cache)
            {
                if (cache.TryGetValue(marketCode, out var cachedSettings))
                {
                    return cachedSettings;
                }
            }

            // Continues on a pool thread; nothing after this touches the UI.
            var result = await load(marketCode).ConfigureAwait(false);
            var settings = Parse(result?.Error, result?.Data?.Data);
            // Failed loads are not cached, so the next call asks the service again.
            if (settings != null)
            {
                lock (cache)
                {
                    cache[marketCode] = settings;
                }
            }

            return settings;
        }

        /// <summary>
        /// The settings object inside a result's UTF-8 JSON data; null for a missing or failed result.
        /// </summary>
        private static JObject Parse(string error, byte[] data)
        {
            // JObject.Parse throws on invalid JSON or on a top-level value that is not an object,
            // and nothing here catches it, so the exception reaches the caller.
            return string.IsNullOrEmpty(error) && data != null ? JObject.Parse(Encoding.UTF8.GetString(data)) : null;
        }

        #endregion
    }
}
