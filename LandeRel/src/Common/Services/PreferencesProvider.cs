/*
 * Wraps Xamarin.Essentials Preferences as string storage behind IPreferencesProvider. GetBoolean
 * reads the stored string and parses it, falling back to the given default.
 */
using LandeRel.Common.Infrastructure;
using Xamarin.Essentials;

namespace LandeRel.Common.Services
{
    public class PreferencesProvider : IPreferencesProvider
    {
        public string Get(string key, string defaultValue = "")
        {
            return Preferences.Get(key, defaultValue);
        }

        public void Set(string key, string value)
        {
            Preferences.Set(key, value);
        }

        /// <summary>
        /// Returns defaultValue when the key is missing, empty or not "true"/"false". bool.TryParse
        /// ignores case, so "True" and "false" both parse.
        /// </summary>
        public bool GetBoolean(string key, bool defaultValue)
        {
            var value = Get(key, null);
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }

            if (!bool.TryParse(value, out bool returnValue))
            {
                return defaultValue;
            }

            return returnValue;
        }
    }
}
