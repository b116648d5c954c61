using System;
using Xamarin.Essentials;

namespace LandeRel.Common.Extensions
{
    /// <summary>
    /// Version helpers over Xamarin.Essentials' AppInfo.
    /// </summary>
    public static class AppInfoEx
    {
        /// <summary>
        /// Parses "major.minor[.build[.revision]]"; empty or unreadable text gives 0.0, which is
        /// lower than every real version.
        /// </summary>
        public static Version ParseVersion(string versionString)
        {
            return Version.TryParse(versionString, out var version) ? version : new Version();
        }

        /// <summary>
        /// The app version, e.g. "3.2.1"; with the build number for display, e.g. "3.2.1 (321)".
        /// </summary>
        public static string GetVersionString(bool withBuildNumber)
        {
            return withBuildNumber ? $"{AppInfo.VersionString} ({AppInfo.BuildString})" : AppInfo.VersionString;
        }
    }
}
