using System.Collections.Generic;
using System.Linq;

using LandeRel.Common.Models.CatalogApi;

namespace LandeRel.Common.Models
{
    /// <summary>
    /// This class is used as the ApiResult in ProductSearchList.cs, if we need more info about the Products, we should put it here!
    /// </summary>
    public class ProductSearchResult : BaseResult<ProductSearchResult>
    {
        public int? Offset { get; set; }
        public int? Total { get; set; }
        public int? Count { get; set; }
        public bool? First { get; set; }
        public bool? Last { get; set; }
        public IList<ProductDefinition> Results { get; set; }


        /// <summary>
        /// Copies paging fields and shares the results list by reference; a null search argument
        /// throws.
        /// </summary>
        public static ProductSearchResult CreateWithSearch(ProductSearch productSearch)
        {
            return new ProductSearchResult
            {
                Offset = productSearch.Offset,
                Total = productSearch.Total,
                Count = productSearch.Count,
                First = productSearch.First,
                Last = productSearch.Last,
                Results = productSearch.Results
            };
        }
        
    }
}
