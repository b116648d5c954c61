/*
 * Resolves a font family resource, declared per platform in the application resources, to the
 * value for the device's current platform.
 */
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LandeRel.Resources
{
    internal static class WeltaviaFonts
    {
        internal static string GetFontFamily(string resourceName)
        {
            App.Current.Resources.TryGetValue(resourceName, out var fontFamilyResource);

            var fontFamilyFile = string.Empty;
            // Gives an empty string when the resource is missing or is not an OnPlatform<string>.
            // Gives null when no entry matches. Only the first platform name listed in each entry
            // is compared with DeviceInfo.Platform.
            if (fontFamilyResource is OnPlatform<string> fontFamilyResourceOnPlatform)
            {
                fontFamilyFile = fontFamilyResourceOnPlatform.Platforms
                    .Where(platform => platform.Platform.FirstOrDefault() == DeviceInfo.Platform.ToString())
                    .Select(platform => platform.Value.ToString())
                    .FirstOrDefault();
            }

            return fontFamilyFile;
        }
    }
}
