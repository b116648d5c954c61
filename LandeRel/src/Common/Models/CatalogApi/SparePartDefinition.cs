/*
 * Full spare part record built around a SparePartOverview, adding extra information,
 * characteristics, main articles, related parts and categories.
 */
using System.Collections.Generic;

namespace LandeRel.Common.Models.CatalogApi
{
    public class SparePartDefinition
    {
        public SparePartOverview SparePartOverview { get; set; }

        public IList<string> AdditionalInformation { get; set; }

        public Characteristics Characteristics { get; set; }

        public MainArticles MainArticles { get; set; }

        public RelatedSpareParts RelatedSpareParts { get; set; }

        public IList<CategoryKey> Categories { get; set; }

        internal string GetManufactureText()
        {
            return GetManufactureText(SparePartOverview);
        }

        /// <summary>
        /// Formats "From - To" from the overview, e.g. 2010 and 2015 give "2010 - 2015"; a null
        /// value prints as blank on its side, and a null overview yields null.
        /// </summary>
        private static string GetManufactureText(SparePartOverview overview)
        {
            if (overview != null)
            {
                return $"{overview.ManufactureFrom} - {overview.ManufactureTo}";
            }

            return null;
        }
    }
}
