/*
 * Result form of a spare part search page, with nullable paging fields and SparePartDefinition
 * results.
 */
using System.Collections.Generic;
using LandeRel.Common.Models.CatalogApi;

namespace LandeRel.Common.Models
{
    public class SparePartsSearchResult : BaseResult<SparePartsSearchResult>
    {
        public int? Offset { get; set; }

        public int? Total { get; set; }

        public int? Count { get; set; }

        public bool? First { get; set; }

        public bool? Last { get; set; }

        public IList<SparePartDefinition> Results { get; set; }

        /// <summary>
        /// Copies each paging field and the results from the API response; Results keeps the same
        /// list reference rather than a copy, and a null argument throws NullReferenceException.
        /// </summary>
        public static SparePartsSearchResult CreateWithSearch(SparePartSearch sparePartSearch)
        {
            return new SparePartsSearchResult
            {
                Offset = sparePartSearch.Offset,
                Total = sparePartSearch.Total,
                Count = sparePartSearch.Count,
                First = sparePartSearch.First,
                Last = sparePartSearch.Last,
                Results = sparePartSearch.Results
            };
        }
    }
}
