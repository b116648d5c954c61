// Stand-in for Xamarin.Essentials.AppInfo (platform half): the Android head's package name and version (LandeRel.Droid csproj).
namespace Xamarin.Essentials
{
    /// <summary>
    /// Facts about the installed app.
    /// </summary>
    public static class AppInfo
    {
        /// <summary>The version shown to users.</summary>
        public static string VersionString => "1.0";

        /// <summary>The build number.</summary>
        public static string BuildString => "1";

        /// <summary>
        /// Opens the system settings page of this app (recorded in DesktopPlatform.Opened).
        /// </summary>
        public static void ShowSettingsUI() => DesktopPlatform.Open("app-settings:com.landerel.droid");
    }
}
