/*
 * Refit query parameters for category requests; AliasAs names each query key, RootId defaults to
 * "root", and ContentFilter uses a string enum converter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Refit;

namespace LandeRel.Common.Models.CatalogApi
{
    public class CategorySearchParams
    {
        [AliasAs("rootId")]
        public string RootId { get; set; } = "root";

        [AliasAs("depth")]
        public int? Depth { get; set; }

        [AliasAs("contentFilter")]
        [JsonConverter(typeof(StringEnumConverter))]
        public CategoryContentFilter ContentFilter { get; set; }
    }
}
