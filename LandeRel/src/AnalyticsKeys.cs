/*
 * Turns catalog categories and item types into fixed analytics event name strings.
 * GetMarketEventName maps a category id to a readable market label, and the ToEventName extension
 * maps an ItemTyp to the search, recent-item or catalog event name. Inputs that no case covers
 * give null.
 */
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models.CatalogApi;

namespace LandeRel
{
    public static class AnalyticsKeys
    {
        internal static readonly string MarketEvent = "Market";
        internal static readonly string ProductFinderEventName = "Product Identifier";
        internal static readonly string ImageRecognitionServiceEventName = "Image Recognition Service";
        internal static readonly string BarcodeScannerEventName = "Barcode Scanner";

        /// <summary>
        /// Private, so outside code reaches this name only through ToEventName with
        /// ItemTyp.RecentItem.
        /// </summary>
        private static readonly string RecentItemEventName = "Recent Items";
        internal static readonly string SearchEventName = "Search";
        internal static readonly string SearchStringEventName = "Search Text";
        internal static readonly string MyStuffEventName = "My Weltavia";
        internal static readonly string UraEventName = "URA";

        internal static readonly string CatalogEventName = "Catalog";
        internal static readonly string CatalogShowAllMarketEventName = "See All";

        /// <summary>
        /// A null category makes category?.Id null, which falls to the discard case and returns
        /// null; for example, id "MAC_100005" returns "Tools".
        /// </summary>
        internal static string GetMarketEventName(CategoryDefinition category) => category?.Id switch
        {
            "MAC_298910" => "Bathroom Systems",
            "MAC_100002" => "Installation and Flushing Systems",
            "MAC_100003" => "Supply Systems",
            "MAC_100004" => "Building Drainage Systems",
            "MAC_100005" => "Tools",
            "BRC_378836" => "Series",
            "WebCatalog" => "Web Catalog",
            _ => null
        };

        /// <summary>
        /// Any ItemTyp value other than the three listed returns null, so callers must handle null.
        /// </summary>
        public static string ToEventName(this ItemTyp searchItemTyp) => searchItemTyp switch
        {
            ItemTyp.SearchItem => SearchEventName,
            ItemTyp.RecentItem => RecentItemEventName,
            ItemTyp.CatalogItem => CatalogEventName,
            _ => null
        };
    }
}
