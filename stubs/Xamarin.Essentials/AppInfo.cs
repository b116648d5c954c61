// Stand-in for Xamarin.Essentials.AppInfo (platform half): the Android head's package name and version (002_LandeRelDroid csproj).
using System;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Facts about the installed app.
    /// </summary>
    public static class AppInfo
    {
        /// <summary>The package name.</summary>
        public static string PackageName => "com.landerel.droid";

        /// <summary>The app's display name.</summary>
        public static string Name => "LandeRel";

        /// <summary>The version shown to users.</summary>
        public static string VersionString => "1.0";

        /// <summary>The version as a Version.</summary>
        public static Version Version => Version.Parse(VersionString);

        /// <summary>The build number.</summary>
        public static string BuildString => "1";

        /// <summary>
        /// Opens the system settings page of this app (recorded in DesktopPlatform.Opened).
        /// </summary>
        public static void ShowSettingsUI() => DesktopPlatform.Open("app-settings:" + PackageName);
    }
}
