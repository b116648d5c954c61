using System;
using System.Collections.Generic;
using System.Linq;
using LandeRel.Common.Infrastructure;
using LandeRel.Resources;

namespace LandeRel.Common.Models.CatalogApi
{
    /// <summary>
    /// Values derived from catalog data for the current market.
    /// </summary>
    public static class CatalogApiExtensions
    {
        /// <summary>
        /// The documents offered in the current market's language, plus those that name no
        /// language; empty when there are none (also for no documents at all).
        /// </summary>
        public static IList<Document> LanguageFilteredList(this Documents documents)
        {
            var languageCode = MarketManager.CurrentMarket?.LanguageCode;
            return (documents?.List ?? new List<Document>())
                .Where(document => document.Languages == null || document.Languages.Count == 0 ||
                                   document.Languages.Any(language => string.Equals(language, languageCode, StringComparison.OrdinalIgnoreCase)))
                .ToList();
        }

        /// <summary>
        /// The product's data sheet PDF on the catalog services API.
        /// </summary>
        public static string GetProductDataSheetPdfUrl(this ProductDefinition product)
        {
            return $"{OnlineSettingsManager.GetCatalogServicesApiBaseUrl()}/{MarketManager.CurrentMarketCode}/products/{product.Key}/datasheet.pdf";
        }

        /// <summary>
        /// The spare part's data sheet PDF on the catalog services API.
        /// </summary>
        public static string GetSparepartDataSheetPdfUrl(this SparePartDefinition sparePart)
        {
            return $"{OnlineSettingsManager.GetCatalogServicesApiBaseUrl()}/{MarketManager.CurrentMarketCode}/spare-parts/{sparePart.SparePartOverview.Key}/datasheet.pdf";
        }
    }
}
