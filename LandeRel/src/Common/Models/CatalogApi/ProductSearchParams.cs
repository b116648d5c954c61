/*
 * Refit query parameters for product search; AliasAs maps each property to its query key, so
 * SearchTerm is sent as "text" and FilterQuery as "filter.query". Every value is nullable.
 */
using Refit;

namespace LandeRel.Common.Models.CatalogApi
{
    public class ProductSearchParams
    {
        [AliasAs("text")]
        public string SearchTerm { get; set; }

        [AliasAs("limit")]
        public int? Limit { get; set; }

        [AliasAs("offset")]
        public int? Offset { get; set; }

        [AliasAs("fuzzy")]
        public bool? Fuzzy { get; set; }

        [AliasAs("filter")]
        public string Filter { get; set; }

        [AliasAs("filter.query")]
        public string FilterQuery { get; set; }

        [AliasAs("eanCode")]
        public string EanCode { get; set; }

        [AliasAs("sort")]
        public string Sort { get; set; }
    }
}
