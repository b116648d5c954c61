using System;
using LandeRel.Common.Services;

namespace LandeRel.Common.Extensions
{
    /// <summary>
    /// App versions stored in the preferences.
    /// </summary>
    public static class PreferencesProviderExtensions
    {
        /// <summary>
        /// The version stored under the key; 0.0 when none is stored.
        /// </summary>
        public static Version GetVersion(this IPreferencesProvider preferencesProvider, string key)
        {
            return AppInfoEx.ParseVersion(preferencesProvider.Get(key));
        }

        /// <summary>
        /// Stores the running app's version under the key.
        /// </summary>
        public static void SetCurrentVersion(this IPreferencesProvider preferencesProvider, string key)
        {
            preferencesProvider.Set(key, AppInfoEx.GetVersionString(false));
        }
    }
}
