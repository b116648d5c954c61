/*
 * Models the region picker as countries, each holding a list of markets that carry language,
 * contact, support, onboarding and live chat data. The Markets class wraps the country list, and a
 * country's display text can come from its first market.
 */
using System.Collections.Generic;
using System.Linq;

namespace LandeRel.Common.Models
{
    public class Country
    {
        public string CountryCode { get; set; }

        private string mCountryText;

        /// <summary>
        /// Returns the explicitly set text if non-empty, otherwise the first market's name, e.g. no
        /// text and markets "A", "B" gives "A"; with an empty or null Markets list this getter
        /// throws.
        /// </summary>
        public string Countrytext
        {
            get
            {
                if (!string.IsNullOrEmpty(mCountryText))
                {
                    return mCountryText;
                }
                return Markets.First().MarketName;
            }
            set
            {
                mCountryText = value;
            }
        }

        public List<Market> Markets{ get; set; }

        /// <summary>
        /// True only for two or more markets; throws when Markets is null.
        /// </summary>
        public bool HasMultipleMarkets => Markets.Count > 1;
    }

    public class Markets
    {
        public List<Country> Countries { get; set; }
    }

    public class Market
    {
        public string MarketCode { get; set; }
        public string LanguageCode { get; set; }
        public string MarketName { get; set; }
        public string Phone { get; set; }
        public string EMail { get; set; }
        public string FeedbackEMail { get; set; }
        public string SupportLink { get; set; }
        public bool HasOnboarding { get; set; }
        public List<SupportItem> Items { get; set; }
        public string LiveChatLicenseId { get; set; }
        public string LiveChatGroupId { get; set; }
    }
}
