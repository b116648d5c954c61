/*
 * Combined text search result holding product and spare part pages with their totals and last-page
 * flags.
 */
using System.Collections.Generic;
using LandeRel.Common.Models.CatalogApi;

namespace LandeRel.Common.Models
{
    public class TextSearchResult : BaseResult<TextSearchResult>
    {
        public IList<ProductDefinition> Products { get; set; }

        public IList<SparePartDefinition> SpareParts { get; set; }

        public int? TotalProducts { get; set; }

        public int? TotalSpareParts { get; set; }

        public bool? IsProductsLastPage { get; set; }

        public bool? IsSparePartsLastPage { get; set; }

        public bool NotFound { get; set; }

        /// <summary>
        /// Builds a new instance on every access, with empty arrays instead of null lists and
        /// NotFound set; the arrays are fixed size, so Add on them throws.
        /// </summary>
        public static TextSearchResult NotFoundResult => new TextSearchResult()
        {
            Products = new ProductDefinition[0],
            SpareParts = new SparePartDefinition[0],
            NotFound = true
        };
    }
}
