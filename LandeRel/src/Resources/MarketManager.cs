using LandeRel.Common;
using LandeRel.Common.Extensions;
using LandeRel.Common.Models;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Services;
using System;
using System.Linq;
using Xamarin.Forms;

namespace LandeRel.Resources
{
    /// <summary>
    /// Provides support for resolving of markets and applies localization resouces from Markets.json
    /// </summary>
    public static class MarketManager
    {
        private static IPreferencesProvider sPreferences;

        /// <summary>
        /// Runs on first use of any member, so App.Current and its services must exist before
        /// MarketManager is touched.
        /// </summary>
        static MarketManager()
        {
            InitPreferences();
        }

        /// <summary>
        /// Public so the preferences provider can be resolved again later; every read and write in
        /// this class goes through sPreferences.
        /// </summary>
        public static void InitPreferences()
        {
            sPreferences = App.Current.Services.GetService<IPreferencesProvider>();
        }

        /// <summary>
        /// Get list of countries supported by assembly data
        /// </summary>
        public static Markets Markets
        {
            // The bundled file is read and parsed again on every access, so each lookup below
            // works on a fresh Markets instance.
            get
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<Markets>(JsonResourceReader.GetJsonText("LandeRel.Resources.markets.json"));
            }
        }

        /// <summary>
        /// Methods provides current market code for consumer or use choose blank string if market were not selected before
        /// </summary>
        /// <returns>returns current market code</returns>
        public static string CurrentMarketCode
        {
            // Goes through the version check in GetCurrentMarketCode, so it can return empty even
            // when a code is stored; SavedMarketCode gives the raw value.
            get
            {
                return GetCurrentMarketCode();
            }
            // Writes only the preference and raises no message; SaveMarket is the path that
            // notifies subscribers.
            private set
            {
                sPreferences.Set(PreferenceKeys.MarketCode, value);
            }
        }

        /// <summary>
        /// Stored code without the version check: a stored "en-NT" is returned here as is.
        /// </summary>
        internal static string SavedMarketCode
        {
            get
            {
                // get back current market code
                return sPreferences.Get(PreferenceKeys.MarketCode, "");
            }
        }

        /// <summary>
        /// Empty string means no market is selected, both when nothing is stored and when the check
        /// below discards the stored code.
        /// </summary>
        private static string GetCurrentMarketCode()
        {
            // get back current market code
            string marketCode = sPreferences.Get(PreferenceKeys.MarketCode, "");

            // A stored "en-NT" counts as unselected while the version saved by SaveMarket is older
            // than AppSettings.GisaMarketConvertVersion. After SaveMarket stores a version at
            // least that high, the code is returned again.
            if (AppSettings.GisaMarketConvertVersion > GetMarketCodeVersion() &&
                "en-NT".Equals(marketCode))
            {
                return string.Empty;
            }

            return marketCode;
        }

        /// <summary>
        /// Get/Set Show/Hide market code in UI
        /// Iphone can only support just simply hide the market code
        /// </summary>
        public static bool ShowMarketCode
        {
            get
            {
                return sPreferences.GetBoolean(PreferenceKeys.ShowMarketCode, false);
            }
            set
            {
                sPreferences.Set(PreferenceKeys.ShowMarketCode, value.ToString());
                // Old and new codes are the same, so subscribers refresh without a real market
                // switch.
                RaiseOnMarketChanged(new MarketChangedEventArgs { OldMarketCode = MarketManager.CurrentMarketCode, NewMarketCode = MarketManager.CurrentMarketCode });
            }
        }

        /// <summary>
        /// Get if current market is blank or not
        /// </summary>
        public static bool IsMarketSetAndValid
        {
            // A code counts as valid only if some country in the markets file produces it through
            // ToMarketCode; an unknown code fails, just like an empty one.
            get { return (!string.IsNullOrEmpty(CurrentMarketCode) && IsValidCode(CurrentMarketCode)); }
        }

        /// <summary>
        /// Get current market for user.
        /// </summary>
        public static Market CurrentMarket
        {
            get
            {
                // Null when the current code is empty or matches no market.
                return GetMarket(CurrentMarketCode);
            }
        }

        /// <summary>
        /// Get current country for user.
        /// </summary>
        public static Country CurrentCountry
        {
            get
            {
                // Null when no country has a market producing the current code.
                return GetCountry(CurrentMarketCode);
            }
        }

        /// <summary>
        /// Get FeedbackEMail of current market
        /// </summary>
        public static string CurrentFeedbackEMail
        {
            get
            {
                // Requires a valid current market, because CurrentMarket is null otherwise.
                return CurrentMarket.FeedbackEMail;
            }
        }

        /// <summary>
        /// Will return market for spesified marketCode
        /// </summary>
        /// <param name="marketCode">market code to resolve</param>
        public static Market GetMarket(string marketCode)
        {
            // Flattens all markets of all countries; the first match in file order wins if two
            // markets build the same code.
            return (from c in Markets.Countries
                    from m in c.Markets
                    where m.ToMarketCode(c.CountryCode).Equals(marketCode)
                    select m)
                    .FirstOrDefault();
        }

        /// <summary>
        /// Will return country for spesified marketCode
        /// </summary>
        /// <param name="marketCode">market code to resolve</param>
        public static Country GetCountry(string marketCode)
        {
            // Same matching rule as GetMarket, but returns the country that holds the market.
            return Markets.Countries.FirstOrDefault(c => c.Markets.Any(m => m.ToMarketCode(c.CountryCode).Equals(marketCode)));
        }

        /// <summary>
        /// Method can be used to save newly selected market, the method will raise MarketChanging event
        /// </summary>
        /// <param name="marketCode"></param>
        public static void SaveMarket(string marketCode)
        {
            // OldMarketCode is read before anything is saved, so it is the code in effect before
            // this call, possibly empty because of the version check.
            var args = new MarketChangedEventArgs { OldMarketCode = MarketManager.CurrentMarketCode, NewMarketCode = marketCode };

            // save new gisa content version for tracking, has to be done before RaiseOnMarketChanging() because UpdateContent() will need it for checking
            SetMarketCodeVersion();

            // notify subscribers that market changing started
            RaiseOnMarketChanging(args);

            // First start, CurrentMarketCode was empty, so no OnMarketChanged Event was generated for the import
            // So move bookmarks from initial saved value to first defined market
            if (string.IsNullOrEmpty(args.OldMarketCode))
            {
                // Reads the raw preference rather than CurrentMarketCode, so a stored code hidden
                // by the version check still counts as the bookmark source. This must run before
                // CurrentMarketCode is overwritten below.
                var savedMarketCode = sPreferences.Get(PreferenceKeys.MarketCode, "");
                // Bookmarks are moved only when a code was stored; a missing bookmark service
                // skips the move.
                if (!string.IsNullOrEmpty(savedMarketCode))
                    App.Current.Services.GetService<IBookmarkService>()?.MoveTo(savedMarketCode, marketCode);
            }

            // save selected CurrentMarketCode
            CurrentMarketCode = marketCode;

            // notify subscribers that market changed and logic has to be refreshed
            RaiseOnMarketChanged(args);
        }

        /// <summary>
        /// Subscribers match on the message type and the nameof string used as the key.
        /// </summary>
        private static void RaiseOnMarketChanging(MarketChangedEventArgs marketChangedEventArgs)
        {
            MessagingCenter.Send(new MarketChangingMessage(marketChangedEventArgs.OldMarketCode, marketChangedEventArgs.NewMarketCode), nameof(MarketChangingMessage));
        }

        /// <summary>
        /// Public so the same message can be sent from outside SaveMarket.
        /// </summary>
        public static void RaiseOnMarketChanged(MarketChangedEventArgs marketChangedEventArgs)
        {
            MessagingCenter.Send(new MarketChangedMessage(marketChangedEventArgs.OldMarketCode, marketChangedEventArgs.NewMarketCode), nameof(MarketChangedMessage));
        }

        /// <summary>
        /// The saved version is empty until SaveMarket first runs, and that value is still handed
        /// to ParseVersion.
        /// </summary>
        private static Version GetMarketCodeVersion()
        {
            // Get read Gisa version
            return AppInfoEx.ParseVersion(sPreferences.Get(PreferenceKeys.MarketCodeVersion, ""));
        }

        /// <summary>
        /// Stores the app version at the time of selection. GetCurrentMarketCode compares it with
        /// GisaMarketConvertVersion.
        /// </summary>
        private static void SetMarketCodeVersion()
        {
            // Save copy of Gisa version for Content readiness check in front
            var version = AppInfoEx.GetVersionString(false);
            // Overwritten on every SaveMarket, even when the code stays the same.
            sPreferences.Set(PreferenceKeys.MarketCodeVersion, version);
        }

        /// <summary>
        /// Each call parses the markets file again through GetMarket.
        /// </summary>
        private static bool IsValidCode(string marketCode)
        {
            return GetMarket(marketCode) != null;
        }
    }

    /// <summary>
    /// The fields are copied into the changing and changed messages; OldMarketCode is empty on the
    /// first selection.
    /// </summary>
    public class MarketChangedEventArgs : EventArgs
    {
        public string OldMarketCode;
        public string NewMarketCode;
    }
}
