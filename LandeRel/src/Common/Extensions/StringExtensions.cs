using System.Text.RegularExpressions;

namespace LandeRel.Common.Extensions
{
    /// <summary>
    /// Text helpers.
    /// </summary>
    public static class StringExtensions
    {
        private static readonly Regex sLineBreakRegex = new Regex(@"\\n|<br\s*/?>", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Lower-case hex MD5 of the UTF-8 text.
        /// </summary>
        public static string GetLowerInvariantMd5Hash(this string value)
        {
            return ObjectExtensions.GetMd5Hash(value).ToLowerInvariant();
        }

        /// <summary>
        /// Turns the line-break marks of localized texts ("\n" written out, &lt;br&gt;) into line
        /// breaks.
        /// </summary>
        public static string ReplaceLineBreaks(this string text)
        {
            return text == null ? null : sLineBreakRegex.Replace(text, "\n");
        }
    }
}
