/*
 * Exposes named app colors as static properties. Each property reads the running application's
 * resource dictionary on every access and does not cache the result. TryGetColor adds a second
 * path that accepts either a resource name or a color string.
 */
using Xamarin.Forms;

namespace LandeRel.Resources
{
    internal static class Colors
    {
        internal static Color WeltaviaBlue => GetResourceColor("WeltaviaBlueColor");
        internal static Color WeltaviaMidGray => GetResourceColor("WeltaviaMidGrayColor");
        internal static Color WeltaviaLightBlue => GetResourceColor("WeltaviaLightBlueColor");
        internal static Color WeltaviaDarkBlue => GetResourceColor("WeltaviaDarkBlueColor");
        internal static Color SystemLightGray => GetResourceColor("SystemLightGrayColor");
        internal static Color SystemMidGrayColor => GetResourceColor("SystemMidGrayColor");
        internal static Color WeltaviaExtraLightGray => GetResourceColor("WeltaviaExtraLightGreyColor");
        internal static Color Shadow => GetResourceColor("ShadowColor");
        internal static Color Warning => GetResourceColor("WarningColor");

        /// <summary>
        /// Any failure gives black instead of an exception, such as a missing key (the dictionary
        /// indexer throws) or a value that is not a Color.
        /// </summary>
        private static Color GetResourceColor(string colorName)
        {
            try
            {
                return (Color)App.Current.Resources[colorName];
            }
            catch
            {
                return Color.Black;
            }
        }

        /// <summary>
        /// The resource dictionary is checked first. Otherwise the name itself is parsed as a color
        /// string by ColorTypeConverter, for example "#FF0000". If parsing throws, defaultColor is
        /// returned.
        /// </summary>
        internal static Color TryGetColor(string colorName, Color defaultColor)
        {
            if (App.Current.Resources.TryGetValue(colorName, out var output))
            {
                return (Color)output;
            }

            try
            {
                output = new ColorTypeConverter().ConvertFromInvariantString(colorName);
                return (Color)output;
            }
            catch
            {
                return defaultColor;
            }
        }
    }
}
