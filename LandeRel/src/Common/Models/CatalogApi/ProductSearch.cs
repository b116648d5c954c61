/*
 * One page of product search results: nullable offset, count, total and first/last page flags,
 * plus the ProductDefinition list.
 */
using System.Collections.Generic;

namespace LandeRel.Common.Models.CatalogApi
{
    public class ProductSearch
    {
        public int? Offset { get; set; }

        public int? Count { get; set; }

        public int? Total { get; set; }

        public bool? First { get; set; }

        public bool? Last { get; set; }

        public IList<ProductDefinition> Results { get; set; }
    }
}
