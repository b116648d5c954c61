/*
 * One page of spare part search results: nullable offset, total, count and first/last flags, plus
 * SparePartDefinition results.
 */
using System.Collections.Generic;

namespace LandeRel.Common.Models.CatalogApi
{
    public class SparePartSearch
    {
        public int? Offset { get; set; }

        public int? Total { get; set; }

        public int? Count { get; set; }

        public bool? First { get; set; }

        public bool? Last { get; set; }

        public IList<SparePartDefinition> Results { get; set; }
    }
}
