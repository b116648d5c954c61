using LandeRel.Common.Models;

namespace LandeRel.Common.Extensions
{
    /// <summary>
    /// Market codes "&lt;language&gt;-&lt;country&gt;", e.g. "de-DE"; the code also names the
    /// localization file.
    /// </summary>
    public static class MarketExtensions
    {
        public static string ToMarketCode(this Market market, string countryCode)
        {
            return $"{market.LanguageCode}-{countryCode}";
        }

        /// <summary>
        /// The code of the country's first market.
        /// </summary>
        public static string ToMarketCode(this Country country)
        {
            return country.Markets[0].ToMarketCode(country.CountryCode);
        }
    }
}
