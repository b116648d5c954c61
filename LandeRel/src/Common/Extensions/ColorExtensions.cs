using Xamarin.Forms;

namespace LandeRel.Common.Extensions
{
    /// <summary>
    /// Colour helpers.
    /// </summary>
    public static class ColorExtensions
    {
        /// <summary>
        /// "#RRGGBB" (alpha left out), e.g. for an HTML style attribute.
        /// </summary>
        public static string ToRgbHex(this Color color)
        {
            return $"#{(int)(color.R * 255):X2}{(int)(color.G * 255):X2}{(int)(color.B * 255):X2}";
        }
    }
}
